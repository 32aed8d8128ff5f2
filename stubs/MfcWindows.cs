// Stand-in: MFC's window classes — the window procedure that dispatches through message maps,
// AfxWinMain and its message loop, the base constructors and class tables, CDialog, CDocument and
// the multi-document template.
//
// Layouts (32-bit): CWnd 84 bytes (vtable +0, m_hWnd +32, m_hWndOwner +48, m_nFlags +52,
// m_nModalResult +60); CView: document +84 (92 bytes); CDialog 116 bytes (m_nIDHelp +84, template
// name +88, parent +104); CPrintDialog 188 bytes (m_pd pointer +116 to the PRINTDLG at +120, Flags
// at +140); CDocument: title +32, path +36, template +40, view list CObList +44, modified +72,
// auto-delete +76. The document template (24 bytes): resource id +0, document class +4, frame class
// +8, view class +12, documents opened +16, owning app +20.
// Base class tables hold GetRuntimeClass (slot 0) for every class, so IsKindOf works through the
// runtime-class chain; CWnd adds an empty DoDataExchange, CDialog its map (IDOK/IDCANCEL), its
// OnInitDialog and IsDialogMessage-like PreTranslateMessage (Enter = IDOK, Escape = IDCANCEL),
// CView an empty OnInitialUpdate, CWinApp InitInstance (1), PreTranslateMessage and ExitInstance (0).
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	internal const uint PrintDialogSize = 188u;
	private const uint WF_MODALLOOP = 0x8, WF_CONTINUEMODAL = 0x10, MaxPumpedMessages = 100000;

	private static void** vtWnd, vtView, vtPreviewView, vtDocument, vtFrameWnd, vtMDIFrameWnd, vtMDIChildWnd,
		vtWinApp, vtDialog, vtPrintDialog, vtToolBar, vtDialogBar, vtButton, vtMenu;
	private static AFX_MSGMAP* dialogMfcMap;
	private static CMDIFrameWnd* mainFrameWnd;
	private static CWnd* currentWnd;
	private static uint currentMsg;
	private static readonly List<nint> docTemplates = new List<nint>();
	private static readonly Dictionary<nint, nint> activeViews = new Dictionary<nint, nint>();
	private static readonly HashSet<nint> destroyingWindows = new HashSet<nint>();

	// ---- the window procedure ----

	/// <summary>Offers a message to the object's message map (then its base maps); 1 when an entry
	/// (or the framework's default for it) handled it. WM_COMMAND with HIWORD(wParam) 0xFFFF is an
	/// update-command-UI request (lParam: CCmdUI*) and reaches only AfxSig.vp entries; unhandled
	/// commands are routed frame → active view → document → application.</summary>
	internal static int AfxCallWndProc(CWnd* wnd, uint msg, uint wParam, int lParam, int* pResult)
	{
		int result = 0;
		CWnd* outerWnd = currentWnd;
		uint outerMsg = currentMsg;
		currentWnd = wnd;
		currentMsg = msg;
		bool handled;
		try
		{
			handled = wnd != null && (TryDispatch(wnd, msg, wParam, lParam, &result) || DefaultHandling(wnd, msg, wParam, lParam, &result));
		}
		finally
		{
			currentWnd = outerWnd;
			currentMsg = outerMsg;
		}
		if (pResult != null)
		{
			*pResult = result;
		}
		return handled ? 1 : 0;
	}

	/// <summary>CWnd::Default: the default window procedure for the message being handled — WM_CLOSE
	/// cancels a dialog and destroys other windows; every other message has nothing to do. 0.</summary>
	internal static int WndDefault(CWnd* wnd)
	{
		if (wnd != null && wnd == currentWnd && currentMsg == 16u)
		{
			CloseByDefault(wnd);
		}
		return 0;
	}

	private static void CloseByDefault(CWnd* wnd)
	{
		if (IsKindOf(wnd, DialogGetThisClass()))
		{
			int result;
			AfxCallWndProc(wnd, 273u, 2u, 0, &result);
		}
		else
		{
			DestroyWnd(wnd);
		}
	}

	private static bool TryDispatch(void* obj, uint msg, uint wParam, int lParam, int* result)
	{
		void** vt = VtableOf(obj);
		if (vt == null || vt[VtGetMessageMap] == null)
		{
			return false;
		}
		uint match = msg >= 0x132u && msg <= 0x138u ? 25u : msg; // WM_CTLCOLORxxx → WM_CTLCOLOR
		bool update = msg == 273u && (wParam >> 16) == 0xFFFFu;
		AFX_MSGMAP* map = ((delegate*<void*, AFX_MSGMAP*>)vt[VtGetMessageMap])(obj);
		for (int depth = 0; map != null && depth < 64; depth++)
		{
			for (AFX_MSGMAP_ENTRY* e = *(AFX_MSGMAP_ENTRY**)((nint)map + 4); e != null && e->nMessage != 0; e++)
			{
				if (e->nMessage != match || e->pfn == null)
				{
					continue;
				}
				if (msg == 273u ? e->nID != (wParam & 0xFFFFu) || update != (e->nSig == AfxSig.vp) : e->nID != 0)
				{
					continue;
				}
				*result = CallEntry(obj, e, msg, wParam, lParam);
				return true;
			}
			map = (AFX_MSGMAP*)CallPointerGetter(*(void**)map);
		}
		return false;
	}

	private static int CallEntry(void* obj, AFX_MSGMAP_ENTRY* e, uint msg, uint wParam, int lParam)
	{
		void* f = e->pfn;
		uint lo = wParam & 0xFFFFu, hi = wParam >> 16;
		int lLo = lParam & 0xFFFF, lHi = (lParam >> 16) & 0xFFFF;
		switch (e->nSig)
		{
			case AfxSig.vv:
				((delegate*<void*, void>)f)(obj);
				return 0;
			case AfxSig.ip:
				// WM_ERASEBKGND carries an HDC in wParam (else the CDC* in lParam).
				return ((delegate*<void*, void*, int>)f)(obj, msg == 20u && wParam != 0 ? DcFromHandle((int)wParam) : (void*)lParam);
			case AfxSig.vip:
				((delegate*<void*, int, void*, void>)f)(obj, (int)wParam, (void*)lParam);
				return 0;
			case AfxSig.hctl:
				// WM_CTLCOLOR: CDC*/CWnd* as given; WM_CTLCOLORxxx: HDC/HWND, kind from the message.
				bool real = msg != 25u;
				return (int)((delegate*<void*, CDC*, CWnd*, uint, HBRUSH__*>)f)(obj, real ? DcFromHandle((int)wParam) : (CDC*)wParam,
					real ? WndFromHandle(lParam) : (CWnd*)lParam, real ? msg - 0x132u : 0u);
			case AfxSig.vp:
				// WM_SETFOCUS/WM_KILLFOCUS carry the other window's handle in wParam.
				((delegate*<void*, void*, void>)f)(obj, (msg == 7u || msg == 8u) && lParam == 0 ? WndFromHandle((int)wParam) : (void*)lParam);
				return 0;
			case AfxSig.vuii:
				((delegate*<void*, uint, int, int, void>)f)(obj, wParam, lLo, lHi);
				return 0;
			case AfxSig.vii:
				((delegate*<void*, int, int, void>)f)(obj, (short)lLo, (short)lHi);
				return 0;
			case AfxSig.vpui:
				// WM_INITMENUPOPUP: the HMENU in wParam becomes a CMenu*.
				((delegate*<void*, void*, uint, int, void>)f)(obj, msg == 279u ? MenuFromHandle((int)wParam) : (void*)wParam, (uint)lLo, lHi);
				return 0;
			case AfxSig.iuup:
				// WM_MENUCHAR: the HMENU in lParam becomes a CMenu*.
				return ((delegate*<void*, uint, uint, void*, int>)f)(obj, lo, hi, msg == 288u ? MenuFromHandle(lParam) : (void*)lParam);
			case AfxSig.vuup:
				((delegate*<void*, uint, uint, void*, void>)f)(obj, lo, hi, (void*)lParam);
				return 0;
			case AfxSig.vi:
				((delegate*<void*, int, void>)f)(obj, (int)wParam);
				return 0;
		}
		return 0;
	}

	/// <summary>What the framework does with a message no map entry took.</summary>
	private static bool DefaultHandling(CWnd* wnd, uint msg, uint wParam, int lParam, int* result)
	{
		bool dialog = IsKindOf(wnd, DialogGetThisClass());
		if (msg == 273u)
		{
			if (dialog)
			{
				// OK and Cancel are entries of CDialog's map, the base of every dialog map.
				return false;
			}
			void* view = null;
			if (IsKindOf(wnd, ViewGetThisClass()))
			{
				view = wnd;
			}
			else if (IsKindOf(wnd, FrameWndClass()) && activeViews.TryGetValue((nint)wnd, out nint active))
			{
				view = (void*)active;
				if (TryDispatch(view, msg, wParam, lParam, result))
				{
					return true;
				}
			}
			void* doc = view != null ? *(void**)((nint)view + 84) : null;
			return (doc != null && TryDispatch(doc, msg, wParam, lParam, result)) || TryDispatch(CurrentWinApp(), msg, wParam, lParam, result);
		}
		if (msg == 16u) // WM_CLOSE
		{
			CloseByDefault(wnd);
			return true;
		}
		if (msg == 43u || msg == 44u) // WM_DRAWITEM, WM_MEASUREITEM: CWnd::OnDrawItem / OnMeasureItem
		{
			if (msg == 43u)
			{
				WndOnDrawItem(wnd, (int)wParam, (tagDRAWITEMSTRUCT*)lParam);
			}
			else
			{
				WndOnMeasureItem(wnd, (tagMEASUREITEMSTRUCT*)lParam);
			}
			return true;
		}
		return false;
	}

	// ---- AfxWinMain and the message loop ----

	private static CWinApp* CurrentWinApp() => *(CWinApp**)((nint)AfxGetModuleState() + 4);

	/// <summary>The host's start: the app's InitInstance, the loop until the queue is empty, then
	/// ExitInstance. 0 on success, 1 when there is no application or InitInstance failed.</summary>
	internal static int AfxWinMain()
	{
		CWinApp* app = CurrentWinApp();
		void** vt = VtableOf(app);
		if (vt == null || vt[VtInitInstance] == null || ((delegate*<void*, int>)vt[VtInitInstance])(app) == 0)
		{
			return 1;
		}
		PumpWaitingMessages();
		vt = VtableOf(app);
		if (vt != null && vt[VtExitInstance] != null)
		{
			((delegate*<void*, int>)vt[VtExitInstance])(app);
		}
		return 0;
	}

	/// <summary>Handles every queued message (until WM_QUIT or the queue is empty).</summary>
	internal static void PumpWaitingMessages()
	{
		for (uint count = 0; count < MaxPumpedMessages && PumpMessage(); count++)
		{
		}
	}

	/// <summary>Takes one message: the app's PreTranslateMessage, else DispatchMessageA. False when
	/// the queue was empty or the message was WM_QUIT.</summary>
	private static bool PumpMessage()
	{
		tagMSG msg;
		if (PeekMessageA(&msg, null, 0u, 0u, 1u) == 0 || msg.message == 18u)
		{
			return false;
		}
		CWinApp* app = CurrentWinApp();
		void** vt = VtableOf(app);
		if (vt == null || vt[VtPreTranslateMessage] == null || ((delegate*<void*, tagMSG*, int>)vt[VtPreTranslateMessage])(app, &msg) == 0)
		{
			DispatchMessageA(&msg);
		}
		return true;
	}

	/// <summary>CWinThread::PreTranslateMessage: offers the message to the PreTranslateMessage of its
	/// window and of each parent; 1 when one took it.</summary>
	internal static int WinThreadPreTranslateMessage(CWinThread* thread, tagMSG* pMsg)
	{
		HWND__* h = pMsg != null ? pMsg->hwnd : null;
		for (int depth = 0; h != null && depth < 64; depth++, h = GetParent(h))
		{
			CWnd* wnd = WindowFromHandle(h);
			void** vt = VtableOf(wnd);
			if (vt != null && vt[VtPreTranslateMessage] != null && ((delegate*<void*, tagMSG*, int>)vt[VtPreTranslateMessage])(wnd, pMsg) != 0)
			{
				return 1;
			}
		}
		return 0;
	}

	private static int WinAppPreTranslate(void* app, tagMSG* msg) => WinThreadPreTranslateMessage((CWinThread*)app, msg);
	private static int WinAppInitInstance(void* app) => 1;
	private static int WinAppExitInstance(void* app) => 0;

	/// <summary>Destroys the window of wnd once (re-entry during its destruction is ignored).</summary>
	private static void DestroyWnd(CWnd* wnd)
	{
		HWND__* h = wnd != null ? wnd->m_hWnd : null;
		if (h == null || !destroyingWindows.Add((nint)h))
		{
			return;
		}
		try
		{
			DestroyWindow(h);
		}
		finally
		{
			destroyingWindows.Remove((nint)h);
		}
		wnd->m_hWnd = null;
	}

	private static HWND__* MainFrameHandle() => mainFrameWnd != null ? ((CWnd*)mainFrameWnd)->m_hWnd : null;

	// ---- runtime classes ----

	private static CRuntimeClass* rcCmdTarget, rcWnd, rcView, rcPreviewView, rcDocument, rcFrameWnd, rcMDIFrameWnd,
		rcMDIChildWnd, rcDialog, rcCommonDialog, rcPrintDialog, rcControlBar, rcToolBar, rcDialogBar,
		rcButton, rcMenu;

	private static CRuntimeClass* RuntimeClass(ref CRuntimeClass* cache, string name, int size, delegate*<CRuntimeClass*> baseClass)
	{
		return cache != null ? cache : (cache = NewRuntimeClass(name, size, null, baseClass));
	}

	private static CRuntimeClass* CmdTargetClass() => RuntimeClass(ref rcCmdTarget, "CCmdTarget", 32, &ObjectGetThisClass);
	private static CRuntimeClass* WndClass() => RuntimeClass(ref rcWnd, "CWnd", 84, &CmdTargetClass);
	private static CRuntimeClass* FrameWndClass() => RuntimeClass(ref rcFrameWnd, "CFrameWnd", 308, &WndClass);
	private static CRuntimeClass* CommonDialogClass() => RuntimeClass(ref rcCommonDialog, "CCommonDialog", 116, &DialogGetThisClass);
	private static CRuntimeClass* ControlBarClass() => RuntimeClass(ref rcControlBar, "CControlBar", 164, &WndClass);
	private static CRuntimeClass* MenuClass() => RuntimeClass(ref rcMenu, "CMenu", 8, &ObjectGetThisClass);
	/// <summary>CDocument.</summary>
	internal static CRuntimeClass* DocumentGetThisClass() => RuntimeClass(ref rcDocument, "CDocument", 84, &CmdTargetClass);
	/// <summary>CView.</summary>
	internal static CRuntimeClass* ViewGetThisClass() => RuntimeClass(ref rcView, "CView", 92, &WndClass);
	/// <summary>CMDIFrameWnd.</summary>
	internal static CRuntimeClass* MDIFrameWndGetThisClass() => RuntimeClass(ref rcMDIFrameWnd, "CMDIFrameWnd", 316, &FrameWndClass);
	/// <summary>CMDIChildWnd.</summary>
	internal static CRuntimeClass* MDIChildWndGetThisClass() => RuntimeClass(ref rcMDIChildWnd, "CMDIChildWnd", 312, &FrameWndClass);
	/// <summary>CDialog.</summary>
	internal static CRuntimeClass* DialogGetThisClass() => RuntimeClass(ref rcDialog, "CDialog", 116, &WndClass);
	/// <summary>CPrintDialog.</summary>
	internal static CRuntimeClass* PrintDialogGetThisClass() => RuntimeClass(ref rcPrintDialog, "CPrintDialog", (int)PrintDialogSize, &CommonDialogClass);
	/// <summary>CPreviewView.</summary>
	internal static CRuntimeClass* PreviewViewGetThisClass() => RuntimeClass(ref rcPreviewView, "CPreviewView", 332, &ViewGetThisClass);
	/// <summary>CToolBar.</summary>
	internal static CRuntimeClass* ToolBarGetThisClass() => RuntimeClass(ref rcToolBar, "CToolBar", 184, &ControlBarClass);
	/// <summary>CDialogBar.</summary>
	internal static CRuntimeClass* DialogBarGetThisClass() => RuntimeClass(ref rcDialogBar, "CDialogBar", 172, &ControlBarClass);
	/// <summary>CButton.</summary>
	internal static CRuntimeClass* ButtonGetThisClass() => RuntimeClass(ref rcButton, "CButton", 84, &WndClass);
	/// <summary>The base class of CControlBars: CDialogBar.</summary>
	internal static CRuntimeClass* ControlBarsParentGetThisClass() => DialogBarGetThisClass();

	/// <summary>CObject::IsKindOf through the object's GetRuntimeClass (slot 0).</summary>
	private static bool IsKindOf(void* obj, CRuntimeClass* target)
	{
		void** vt = VtableOf(obj);
		CRuntimeClass* rc = vt != null && vt[VtGetRuntimeClass] != null ? ((delegate*<void*, CRuntimeClass*>)vt[VtGetRuntimeClass])(obj) : null;
		for (int depth = 0; rc != null && depth < 64; depth++)
		{
			if (rc == target)
			{
				return true;
			}
			rc = (CRuntimeClass*)CallPointerGetter(*(void**)((nint)rc + 16));
		}
		return false;
	}

	private static CRuntimeClass* RcWnd(void* o) => WndClass();
	private static CRuntimeClass* RcView(void* o) => ViewGetThisClass();
	private static CRuntimeClass* RcPreviewView(void* o) => PreviewViewGetThisClass();
	private static CRuntimeClass* RcDocument(void* o) => DocumentGetThisClass();
	private static CRuntimeClass* RcFrameWnd(void* o) => FrameWndClass();
	private static CRuntimeClass* RcMDIFrameWnd(void* o) => MDIFrameWndGetThisClass();
	private static CRuntimeClass* RcMDIChildWnd(void* o) => MDIChildWndGetThisClass();
	private static CRuntimeClass* RcDialog(void* o) => DialogGetThisClass();
	private static CRuntimeClass* RcPrintDialog(void* o) => PrintDialogGetThisClass();
	private static CRuntimeClass* RcToolBar(void* o) => ToolBarGetThisClass();
	private static CRuntimeClass* RcDialogBar(void* o) => DialogBarGetThisClass();
	private static CRuntimeClass* RcButton(void* o) => ButtonGetThisClass();
	private static CRuntimeClass* RcMenu(void* o) => MenuClass();

	// ---- class tables and base constructors ----

	/// <summary>A base class table: a copy of the base's with its own GetRuntimeClass.</summary>
	private static void** ClassTable(ref void** cache, void** baseTable, delegate*<void*, CRuntimeClass*> rc)
	{
		if (cache == null)
		{
			cache = NewVtable(baseTable);
			cache[VtGetRuntimeClass] = rc;
		}
		return cache;
	}

	private static void NoDataExchange(void* wnd, CDataExchange* pDX) { }
	/// <summary>CView::OnInitialUpdate: OnUpdate(null, 0, null).</summary>
	private static void ViewOnInitialUpdate(void* view)
	{
		void** vt = VtableOf(view);
		if (vt[VtOnUpdate] != null)
		{
			((delegate*<void*, CView*, int, CObject*, void>)vt[VtOnUpdate])(view, null, 0, null);
		}
	}
	private static int DialogOnInitDialogSlot(void* dlg) => DialogOnInitDialog((CDialog*)dlg);
	private static AFX_MSGMAP* DialogGetMessageMap(void* dlg) => DialogGetThisMessageMap();

	/// <summary>CDialog's map: OK and Cancel end the dialog; every dialog map has it as its base.</summary>
	internal static AFX_MSGMAP* DialogGetThisMessageMap()
	{
		return dialogMfcMap != null ? dialogMfcMap : (dialogMfcMap = NewMessageMap(null,
			MapEntry(273u, 1u, AfxSig.vv, (delegate*<CDialog*, void>)&DialogOnOK),
			MapEntry(273u, 2u, AfxSig.vv, (delegate*<CDialog*, void>)&DialogOnCancel)));
	}

	/// <summary>IsDialogMessage's keys: Enter is IDOK, Escape is IDCANCEL.</summary>
	private static int DialogPreTranslate(void* dlg, tagMSG* m)
	{
		if (m == null || m->message != 256u || (m->wParam != 13u && m->wParam != 27u))
		{
			return 0;
		}
		int result;
		AfxCallWndProc((CWnd*)dlg, 273u, m->wParam == 13u ? 1u : 2u, 0, &result);
		return 1;
	}

	private static void** WndTable()
	{
		if (vtWnd == null)
		{
			ClassTable(ref vtWnd, null, &RcWnd);
			vtWnd[VtDoDataExchange] = (delegate*<void*, CDataExchange*, void>)&NoDataExchange;
		}
		return vtWnd;
	}

	internal static CWnd* ConstructWnd(CWnd* wnd)
	{
		*(void***)wnd = WndTable();
		wnd->m_hWnd = null;
		*(int*)((nint)wnd + 52) = 0;
		return wnd;
	}

	internal static CView* ConstructView(CView* view)
	{
		ConstructWnd((CWnd*)view);
		if (vtView == null)
		{
			ClassTable(ref vtView, WndTable(), &RcView);
			vtView[VtOnInitialUpdate] = (delegate*<void*, void>)&ViewOnInitialUpdate;
		}
		*(void***)view = vtView;
		*(void**)((nint)view + 84) = null;
		return view;
	}

	internal static CPreviewView* ConstructPreviewView(CPreviewView* view)
	{
		ConstructView((CView*)view);
		*(void***)view = ClassTable(ref vtPreviewView, vtView, &RcPreviewView);
		return view;
	}

	internal static CDocument* ConstructDocument(CDocument* doc)
	{
		*(void***)doc = ClassTable(ref vtDocument, null, &RcDocument);
		ConstructObList((CObList*)((nint)doc + 44), 10);
		*(int*)((nint)doc + 72) = 0;
		*(int*)((nint)doc + 76) = 1;
		return doc;
	}

	internal static CFrameWnd* ConstructFrameWnd(CFrameWnd* frame)
	{
		ConstructWnd((CWnd*)frame);
		*(void***)frame = ClassTable(ref vtFrameWnd, WndTable(), &RcFrameWnd);
		return frame;
	}

	/// <summary>Also becomes the main frame (the parent of new document frames).</summary>
	internal static CMDIFrameWnd* ConstructMDIFrameWnd(CMDIFrameWnd* frame)
	{
		ConstructFrameWnd((CFrameWnd*)frame);
		*(void***)frame = ClassTable(ref vtMDIFrameWnd, vtFrameWnd, &RcMDIFrameWnd);
		mainFrameWnd = frame;
		return frame;
	}

	internal static CMDIChildWnd* ConstructMDIChildWnd(CMDIChildWnd* frame)
	{
		ConstructFrameWnd((CFrameWnd*)frame);
		*(void***)frame = ClassTable(ref vtMDIChildWnd, vtFrameWnd, &RcMDIChildWnd);
		return frame;
	}

	/// <summary>Registers the app as the module's current application (module state +4).</summary>
	internal static CWinApp* ConstructWinApp(CWinApp* app, sbyte* appName)
	{
		if (vtWinApp == null)
		{
			vtWinApp = NewVtable(null);
			vtWinApp[VtInitInstance] = (delegate*<void*, int>)&WinAppInitInstance;
			vtWinApp[VtPreTranslateMessage] = (delegate*<void*, tagMSG*, int>)&WinAppPreTranslate;
			vtWinApp[VtExitInstance] = (delegate*<void*, int>)&WinAppExitInstance;
		}
		*(void***)app = vtWinApp;
		*(CWinApp**)((nint)AfxGetModuleState() + 4) = app;
		return app;
	}

	private static void** DialogTable()
	{
		if (vtDialog == null)
		{
			ClassTable(ref vtDialog, WndTable(), &RcDialog);
			vtDialog[VtGetMessageMap] = (delegate*<void*, AFX_MSGMAP*>)&DialogGetMessageMap;
			vtDialog[VtOnInitDialog] = (delegate*<void*, int>)&DialogOnInitDialogSlot;
			vtDialog[VtPreTranslateMessage] = (delegate*<void*, tagMSG*, int>)&DialogPreTranslate;
		}
		return vtDialog;
	}

	/// <summary>CDialog(template, parent); returns the dialog (as the src overload's int).</summary>
	internal static int ConstructDialog(CDialog* dlg, sbyte* lpszTemplateName, CWnd* pParentWnd)
	{
		ConstructWnd((CWnd*)dlg);
		*(void***)dlg = DialogTable();
		*(int*)((nint)dlg + 84) = (nuint)lpszTemplateName <= 0xFFFF ? (int)lpszTemplateName : 0;
		*(sbyte**)((nint)dlg + 88) = lpszTemplateName;
		*(CWnd**)((nint)dlg + 104) = pParentWnd;
		return (int)dlg;
	}

	/// <summary>CPrintDialog: PRINTDLG (66 bytes) at +120 with m_pd (+116) pointing at it; Flags get
	/// PD_PRINTSETUP (0x40) for setup only, else PD_RETURNDC (0x100).</summary>
	internal static CPrintDialog* ConstructPrintDialog(CPrintDialog* dlg, int bPrintSetupOnly, uint flags, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, null, parent);
		*(void***)dlg = ClassTable(ref vtPrintDialog, DialogTable(), &RcPrintDialog);
		*(int*)((nint)dlg + 116) = (int)dlg + 120;
		*(int*)((nint)dlg + 120) = 66;
		*(uint*)((nint)dlg + 140) = flags | (bPrintSetupOnly != 0 ? 0x40u : 0x100u);
		return dlg;
	}

	internal static CToolBar* ConstructToolBar(CToolBar* bar)
	{
		ConstructWnd((CWnd*)bar);
		*(void***)bar = ClassTable(ref vtToolBar, WndTable(), &RcToolBar);
		return bar;
	}

	internal static CControlBar* ConstructDialogBar(CControlBar* bar)
	{
		ConstructWnd((CWnd*)bar);
		*(void***)bar = ClassTable(ref vtDialogBar, WndTable(), &RcDialogBar);
		return bar;
	}

	internal static CButton* ConstructButton(CButton* button)
	{
		ConstructWnd((CWnd*)button);
		*(void***)button = ClassTable(ref vtButton, WndTable(), &RcButton);
		return button;
	}

	internal static CMenu* ConstructMenu(CMenu* menu)
	{
		*(void***)menu = ClassTable(ref vtMenu, null, &RcMenu);
		menu->m_hMenu = null;
		return menu;
	}

	// ---- CDialog ----

	/// <summary>Runs the dialog: makes its window, OnInitDialog (slot 3), then handles queued messages
	/// until it ends. With no user, a dialog still running when the queue is empty is dismissed the
	/// way Escape would (WM_COMMAND IDCANCEL through its map, else EndDialog(IDCANCEL)).</summary>
	internal static int DialogDoModal(CDialog* dlg)
	{
		CWnd* wnd = (CWnd*)dlg;
		CWnd* parent = *(CWnd**)((nint)dlg + 104);
		HWND__* h = CreateWindowHandle(wnd, parent != null ? parent->m_hWnd : MainFrameHandle());
		if (h == null)
		{
			return -1;
		}
		wnd->m_hWnd = h;
		uint* flags = (uint*)((nint)dlg + 52);
		*(int*)((nint)dlg + 60) = -1;
		*flags |= WF_MODALLOOP | WF_CONTINUEMODAL;
		try
		{
			void** vt = VtableOf(dlg);
			if (vt != null && vt[VtOnInitDialog] != null)
			{
				((delegate*<void*, int>)vt[VtOnInitDialog])(dlg);
			}
			else
			{
				DialogOnInitDialog(dlg);
			}
			for (uint count = 0; (*flags & WF_CONTINUEMODAL) != 0 && count < MaxPumpedMessages && PumpMessage(); count++)
			{
			}
			if ((*flags & WF_CONTINUEMODAL) != 0)
			{
				int result;
				AfxCallWndProc(wnd, 273u, 2u, 0, &result);
				if ((*flags & WF_CONTINUEMODAL) != 0)
				{
					DialogEndDialog(dlg, 2);
				}
			}
		}
		finally
		{
			*flags &= ~(WF_MODALLOOP | WF_CONTINUEMODAL);
		}
		DestroyWnd(wnd);
		return *(int*)((nint)dlg + 60);
	}

	/// <summary>EndDialog: stores the result, ends the modal loop and destroys the window.</summary>
	internal static void DialogEndDialog(CDialog* dlg, int nResult)
	{
		*(int*)((nint)dlg + 60) = nResult;
		*(uint*)((nint)dlg + 52) &= ~WF_CONTINUEMODAL;
		DestroyWnd((CWnd*)dlg);
	}

	/// <summary>CDialog::OnOK: UpdateData(TRUE), then EndDialog(IDOK) when it succeeded.</summary>
	internal static void DialogOnOK(CDialog* dlg)
	{
		if (WndUpdateData((CWnd*)dlg, 1) != 0)
		{
			DialogEndDialog(dlg, 1);
		}
	}

	/// <summary>CDialog::OnCancel: EndDialog(IDCANCEL).</summary>
	internal static void DialogOnCancel(CDialog* dlg) => DialogEndDialog(dlg, 2);

	/// <summary>CDialog::OnInitDialog: UpdateData(FALSE); 1 (focus to the first control).</summary>
	internal static int DialogOnInitDialog(CDialog* dlg)
	{
		WndUpdateData((CWnd*)dlg, 0);
		return 1;
	}

	/// <summary>~CDialog: destroys the window if it is still there.</summary>
	internal static void DestructDialog(CDialog* dlg) => DestroyWnd((CWnd*)dlg);

	/// <summary>CCommonDialog::OnOK / OnCancel.</summary>
	internal static void CommonDialogOnOK(CCommonDialog* dlg) => DialogOnOK((CDialog*)dlg);
	internal static void CommonDialogOnCancel(CCommonDialog* dlg) => DialogOnCancel((CDialog*)dlg);

	// ---- documents and the template ----

	/// <summary>CDocument::AddView: appends the view to the view list and sets its document.</summary>
	internal static void DocumentAddView(CDocument* doc, CView* view)
	{
		ObListAddTail((CObList*)((nint)doc + 44), (CObject*)view);
		*(CDocument**)((nint)view + 84) = doc;
	}

	internal static void* NewMultiDocTemplate(uint idResource, CRuntimeClass* docClass, CRuntimeClass* frameClass, CRuntimeClass* viewClass)
	{
		var template = (int*)@new(24u);
		template[0] = (int)idResource;
		template[1] = (int)docClass;
		template[2] = (int)frameClass;
		template[3] = (int)viewClass;
		return template;
	}

	internal static void WinAppAddDocTemplate(CWinApp* app, void* template)
	{
		((int*)template)[5] = (int)app;
		docTemplates.Add((nint)template);
	}

	private static void* CreateFromClass(CRuntimeClass* rc) => rc != null ? CallPointerGetter(*(void**)((nint)rc + 12)) : null;

	// The function-pointer fields of CRuntimeClass (create +12, base +16) and AFX_MSGMAP (base +0) are
	// read by offset: Mono 6.8 overflows its stack laying out a struct with a delegate* field.
	private static void* CallPointerGetter(void* f) => f != null ? ((delegate*<void*>)f)() : null;

	/// <summary>File/New with the app's first template: document, frame (child of the main frame) and
	/// view (child of the frame) from the template's classes, the view attached and made the frame's
	/// active view, a default title "UntitledN", then the view's OnInitialUpdate. Null on failure.</summary>
	internal static CDocument* WinAppOpenNewDocument(CWinApp* app)
	{
		int* template = null;
		foreach (nint t in docTemplates)
		{
			if (((int*)t)[5] == (int)app)
			{
				template = (int*)t;
				break;
			}
		}
		if (template == null)
		{
			return null;
		}
		var doc = (CDocument*)CreateFromClass((CRuntimeClass*)template[1]);
		var frame = (CWnd*)CreateFromClass((CRuntimeClass*)template[2]);
		var view = (CWnd*)CreateFromClass((CRuntimeClass*)template[3]);
		if (doc == null || frame == null || view == null)
		{
			return null;
		}
		*(int**)((nint)doc + 40) = template;
		frame->m_hWnd = CreateWindowHandle(frame, MainFrameHandle());
		view->m_hWnd = CreateWindowHandle(view, frame->m_hWnd);
		DocumentAddView(doc, (CView*)view);
		activeViews[(nint)frame] = (nint)view;
		if (mainFrameWnd != null)
		{
			activeViews[(nint)mainFrameWnd] = (nint)view;
		}
		template[4]++;
		if (*(int*)((nint)doc + 32) == 0)
		{
			nint title = Marshal.StringToHGlobalAnsi("Untitled" + template[4]);
			StringSet((ATL.CString*)((nint)doc + 32), (sbyte*)title);
			Marshal.FreeHGlobal(title);
		}
		void** vt = VtableOf(view);
		if (vt != null && vt[VtOnInitialUpdate] != null)
		{
			((delegate*<void*, void>)vt[VtOnInitialUpdate])(view);
		}
		return doc;
	}
}
