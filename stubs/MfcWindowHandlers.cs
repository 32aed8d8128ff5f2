// Stand-in: MFC's CWnd/CFrameWnd/CToolBar/CButton/CPreviewView base handlers and helpers, the
// handle-to-object maps (CWnd, CMenu, CDC, CGdiObject FromHandle) and the GDI object attach/select.
//
// FromHandle gives a window's owner from the handle table, else one temporary object per handle
// (CWnd, CMenu, CDC, CGdiObject), kept for the process (handles are never reused). Attached CDC and
// GDI objects are not mapped back: without destructors a map would keep freed objects.
// Toolbar button styles (ToolBarGetButtonStyle/ToolBarSetButtonStyle) are kept per toolbar and button
// index: MAKELONG(style, state). Window styles changed by WndModifyStyle/ButtonCreate are kept per
// window handle. Focus (WndSetFocus) is one handle.
// A DC's selected object (DcSelectGdiObject) is one slot per HDC.
using System.Collections.Generic;

internal unsafe partial class Module1
{
	private static readonly Dictionary<nint, nint> tempWnds = new Dictionary<nint, nint>(), tempMenus = new Dictionary<nint, nint>(),
		dcObjects = new Dictionary<nint, nint>(), gdiObjects = new Dictionary<nint, nint>(), dcSelected = new Dictionary<nint, nint>();
	private static readonly Dictionary<long, uint> toolBarButtonStyles = new Dictionary<long, uint>();
	private static readonly Dictionary<nint, uint> windowStyles = new Dictionary<nint, uint>();
	private static HWND__* focusWindow;

	// ---- FromHandle ----

	/// <summary>CWnd::FromHandle.</summary>
	internal static CWnd* WndFromHandle(HWND__* hWnd)
	{
		if (hWnd == null)
		{
			return null;
		}
		CWnd* wnd = WindowFromHandle(hWnd);
		if (wnd != null)
		{
			return wnd;
		}
		if (!tempWnds.TryGetValue((nint)hWnd, out nint temp))
		{
			wnd = ConstructWnd((CWnd*)@new(84u));
			wnd->m_hWnd = hWnd;
			tempWnds[(nint)hWnd] = temp = (nint)wnd;
		}
		return (CWnd*)temp;
	}

	internal static CWnd* WndFromHandle(int hWnd) => WndFromHandle((HWND__*)hWnd);

	/// <summary>CMenu::FromHandle: the menu attached to the handle (MenuCreate), else a temporary one.</summary>
	internal static CMenu* MenuFromHandle(HMENU__* hMenu)
	{
		if (hMenu == null)
		{
			return null;
		}
		if (!tempMenus.TryGetValue((nint)hMenu, out nint menu))
		{
			var created = ConstructMenu((CMenu*)@new(8u));
			created->m_hMenu = hMenu;
			tempMenus[(nint)hMenu] = menu = (nint)created;
		}
		return (CMenu*)menu;
	}

	internal static CMenu* MenuFromHandle(int hMenu) => MenuFromHandle((HMENU__*)hMenu);

	/// <summary>CDC::FromHandle.</summary>
	internal static CDC* DcFromHandle(HDC__* hDC)
	{
		if (hDC == null)
		{
			return null;
		}
		if (!dcObjects.TryGetValue((nint)hDC, out nint dc))
		{
			var created = (CDC*)@new(16u);
			created->m_hDC = created->m_hAttribDC = hDC;
			dcObjects[(nint)hDC] = dc = (nint)created;
		}
		return (CDC*)dc;
	}

	internal static CDC* DcFromHandle(int hDC) => DcFromHandle((HDC__*)hDC);

	/// <summary>CDC::Attach: 0 for a null handle.</summary>
	internal static int DcAttach(CDC* dc, void* hDC)
	{
		if (hDC == null)
		{
			return 0;
		}
		dc->m_hDC = dc->m_hAttribDC = (HDC__*)hDC;
		return 1;
	}

	/// <summary>CGdiObject::Attach: 0 for a null handle.</summary>
	internal static int GdiObjectAttach(CGdiObject* obj, void* hObject)
	{
		if (hObject == null)
		{
			return 0;
		}
		obj->m_hObject = (HGDIOBJ__*)hObject;
		return 1;
	}

	private static CGdiObject* GdiFromHandle(nint h)
	{
		if (h == 0)
		{
			return null;
		}
		if (!gdiObjects.TryGetValue(h, out nint obj))
		{
			var created = (CGdiObject*)@new(12u);
			created->m_hObject = (HGDIOBJ__*)h;
			gdiObjects[h] = obj = (nint)created;
		}
		return (CGdiObject*)obj;
	}

	/// <summary>CDC::SelectGdiObject: selects the handle into the DC and returns the object that was
	/// selected before (null the first time).</summary>
	internal static CGdiObject* DcSelectGdiObject(HDC__* hDC, void* hObject)
	{
		dcSelected.TryGetValue((nint)hDC, out nint old);
		dcSelected[(nint)hDC] = (nint)hObject;
		return GdiFromHandle(old);
	}

	// ---- CWnd ----

	/// <summary>CWnd::CenterWindow: no geometry is kept, nothing to move.</summary>
	internal static void WndCenterWindow(CWnd* wnd, int pAlternateOwner) { }

	/// <summary>CWnd::OnDrawItem: a menu item is drawn by the menu of its handle (hwndItem; its
	/// DrawItem, slot 15); a control's item is reflected to the control (WM_REFLECT_BASE + WM_DRAWITEM).</summary>
	internal static void WndOnDrawItem(CWnd* wnd, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
	{
		if (lpDrawItemStruct != null && lpDrawItemStruct->CtlType == 1u)
		{
			CMenu* menu = MenuFromHandle(lpDrawItemStruct->hwndItem);
			void** vt = VtableOf(menu);
			if (vt != null && vt[VtDrawItem] != null)
			{
				((delegate*<void*, tagDRAWITEMSTRUCT*, void>)vt[VtDrawItem])(menu, lpDrawItemStruct);
			}
			return;
		}
		if (lpDrawItemStruct == null || lpDrawItemStruct->hwndItem == 0)
		{
			return;
		}
		CWnd* control = WindowFromHandle((HWND__*)lpDrawItemStruct->hwndItem);
		if (control != null && control != wnd)
		{
			int result;
			AfxCallWndProc(control, 0xBC00u + 43u, (uint)nIDCtl, (int)lpDrawItemStruct, &result);
		}
	}

	/// <summary>CWnd::OnMouseLeave / OnSetFocus: Default.</summary>
	internal static void WndOnMouseLeave(CWnd* wnd) { }
	internal static void WndOnSetFocus(CWnd* wnd, CWnd* pOldWnd) { }

	/// <summary>CWnd::SetFocus: the window gets the focus (and WM_SETFOCUS with the old one); returns
	/// the window that had it.</summary>
	internal static CWnd* WndSetFocus(CWnd* wnd)
	{
		HWND__* old = focusWindow;
		HWND__* h = wnd != null ? wnd->m_hWnd : null;
		focusWindow = h;
		if (h != null && h != old)
		{
			SendMessageA(h, 7u, (uint)old, 0);
		}
		return WndFromHandle(old);
	}

	/// <summary>CWnd::ModifyStyle: 1 when the style changed.</summary>
	internal static int WndModifyStyle(CWnd* wnd, uint dwRemove, uint dwAdd, uint nFlags)
	{
		if (wnd == null || wnd->m_hWnd == null)
		{
			return 0;
		}
		windowStyles.TryGetValue((nint)wnd->m_hWnd, out uint style);
		uint changed = (style & ~dwRemove) | dwAdd;
		windowStyles[(nint)wnd->m_hWnd] = changed;
		return changed != style ? 1 : 0;
	}

	/// <summary>CWnd::GetParentFrame: the first frame among the parents, else the main frame.</summary>
	internal static CFrameWnd* WndGetParentFrame(CWnd* wnd)
	{
		HWND__* h = wnd != null && wnd->m_hWnd != null ? GetParent(wnd->m_hWnd) : null;
		for (int depth = 0; h != null && depth < 64; depth++, h = GetParent(h))
		{
			CWnd* parent = WindowFromHandle(h);
			if (IsKindOf(parent, FrameWndClass()))
			{
				return (CFrameWnd*)parent;
			}
		}
		return (CFrameWnd*)mainFrameWnd;
	}

	/// <summary>CButton::Create: a window for the button under the parent, with its caption and style.</summary>
	internal static int ButtonCreate(CButton* button, sbyte* lpszCaption, uint dwStyle, tagRECT* rect, CWnd* pParentWnd, uint nID)
	{
		HWND__* h = CreateWindowHandle((CWnd*)button, pParentWnd != null ? pParentWnd->m_hWnd : null, (int)nID);
		if (h == null)
		{
			return 0;
		}
		windowStyles[(nint)h] = dwStyle;
		if (lpszCaption != null)
		{
			SetWindowTextA(h, lpszCaption);
		}
		return 1;
	}

	/// <summary>The preview's button (CWnd::SubclassDlgItem-like): gives the button a window that is
	/// the parent's dialog item nID; 1 when it has one.</summary>
	internal static int WndSubclassDlgItem(CWnd* button, uint nID, int hParent)
	{
		if (button->m_hWnd == null)
		{
			CreateWindowHandle(button, (HWND__*)hParent, (int)nID);
		}
		return button->m_hWnd != null ? 1 : 0;
	}

	// ---- CFrameWnd, CMDIFrameWnd, CMDIChildWnd ----

	/// <summary>CFrameWnd's destructor and CFrameWnd::OnClose: the frame's window is destroyed.</summary>
	internal static void DestructFrameWnd(CFrameWnd* frame) => DestroyWnd((CWnd*)frame);
	internal static void FrameWndOnClose(CFrameWnd* frame) => DestroyWnd((CWnd*)frame);

	/// <summary>CMDIChildWnd::OnDestroy: nothing left to do once the window goes.</summary>
	internal static void MDIChildWndOnDestroy(CMDIChildWnd* frame) { }

	/// <summary>CFrameWnd::OnInitMenuPopup: no menu items to update here.</summary>
	internal static void FrameWndOnInitMenuPopup(CFrameWnd* frame, CMenu* pPopupMenu, uint nIndex, int bSysMenu) { }

	/// <summary>CFrameWnd::OnEraseBkgnd: erased.</summary>
	internal static int FrameWndOnEraseBkgnd(CFrameWnd* frame, CDC* pDC) => 1;

	/// <summary>CFrameWnd::OnUpdateControlBarMenu: no bar of that id here, so routing continues
	/// (CCmdUI::m_bContinueRouting +28).</summary>
	internal static void FrameWndOnUpdateControlBarMenu(CFrameWnd* frame, CCmdUI* pCmdUI)
	{
		if (pCmdUI != null)
		{
			*(int*)((nint)pCmdUI + 28) = 1;
		}
	}

	/// <summary>CMDIFrameWnd::OnSize: no client area to lay out.</summary>
	internal static void MDIFrameWndOnSize(CMDIFrameWnd* frame, uint nType, int cx, int cy) { }

	/// <summary>CMDIFrameWnd::OnMenuChar: MNC_IGNORE (0).</summary>
	internal static int MDIFrameWndOnMenuChar(CMDIFrameWnd* frame, uint nChar, uint nFlags, CMenu* pMenu) => 0;

	/// <summary>CFrameWnd::OnMenuSelect: no status-bar prompt to show.</summary>
	internal static void FrameWndOnMenuSelect(CFrameWnd* frame, uint nItemID, uint nFlags, HMENU__* hSysMenu) { }

	// ---- CControlBar, CToolBar ----

	private static long ButtonKey(CToolBar* bar, int nIndex) => ((long)(nint)bar << 32) | (uint)nIndex;

	/// <summary>CToolBar::GetButtonStyle: MAKELONG(style, state) of the button (0 when never set).</summary>
	internal static uint ToolBarGetButtonStyle(CToolBar* bar, int nIndex)
	{
		toolBarButtonStyles.TryGetValue(ButtonKey(bar, nIndex), out uint style);
		return style;
	}

	/// <summary>CToolBar::SetButtonStyle.</summary>
	internal static void ToolBarSetButtonStyle(CToolBar* bar, int nIndex, uint nStyle) => toolBarButtonStyles[ButtonKey(bar, nIndex)] = nStyle;

	/// <summary>CToolBar::OnNcCalcSize / OnWindowPosChanging / OnNcPaint: no frame to compute or paint.</summary>
	internal static void ToolBarOnNcCalcSize(CToolBar* bar, int bCalcValidRects, tagNCCALCSIZE_PARAMS* lpncsp) { }
	internal static void ToolBarOnWindowPosChanging(CToolBar* bar, tagWINDOWPOS* lpWndPos) { }
	internal static void ToolBarOnNcPaint(CToolBar* bar) { }

	/// <summary>CControlBar::IsFloating: CBRS_FLOATING (bit 0) of m_dwStyle (+128).</summary>
	internal static int ControlBarIsFloating(CControlBar* bar) => (*(uint*)((nint)bar + 128) & 1u) != 0 ? 1 : 0;

	/// <summary>CControlBar::OnCreate: 0.</summary>
	internal static int ControlBarOnCreate(CControlBar* bar, tagCREATESTRUCTA* lpCreateStruct) => 0;

	// ---- CButton, CView, CPreviewView ----

	/// <summary>CButton's destructor and DrawItem: nothing to draw in the base class.</summary>
	internal static void DestructButton(CButton* button) { }
	internal static void ButtonDrawItem(CButton* button, tagDRAWITEMSTRUCT* lpDrawItemStruct) { }

	/// <summary>CView's destructor: nothing to do.</summary>
	internal static void DestructView(CView* view) { }

	/// <summary>CPreviewView::OnCreate: 0.</summary>
	internal static int PreviewViewOnCreate(CPreviewView* view, tagCREATESTRUCTA* lpCreateStruct) => 0;

	/// <summary>CPreviewView::OnPreviewClose: the preview's window is destroyed.</summary>
	internal static void PreviewViewOnPreviewClose(CView* view) => DestroyWnd((CWnd*)view);
}
