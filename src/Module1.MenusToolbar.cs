// Menus (BCMenu / COwnerDrawMenu) and the toolbar (COOExToolBar), BXCoolBtn and CControlBars maps.
//
// BCMenu / COwnerDrawMenu (120 bytes):
//   +0 vtable, +4 m_hMenu (CMenu)
//   +8  MenuDataArray item data (BCMenuData*), one per item in menu order: +12 m_pData, +16 m_nSize, +20 m_nMaxSize, +24 m_nGrowBy
//   +28 MenuArray submenus (BCMenu*) of the popup items: +32 m_pData, +36 m_nSize, +40 m_nMaxSize, +44 m_nGrowBy
//   +48 IntArray icon command ids, +68 IntArray icon image indexes (same array layout)
//   +88 icon width (16), +92 icon height (15), +96..+119 zero
// BCMenuData (16 bytes): +0 text (wide, SetMenuDataWideString), +4 MF_ flags, +8 command id (popup:
// index in the submenu array), +12 image index (-1 none). Owner-draw items carry it as itemData.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	internal static Win32Type ShellType;
	/// <summary>XP drawing on XP (1) or classic (0).</summary>
	internal static int MenuDrawModeOnXp = 1;
	/// <summary>XP drawing on the other shells.</summary>
	internal static int MenuDrawModeOnOtherShells;
	/// <summary>The XP look switched off (IsMenuXpLookOff).</summary>
	internal static int MenuXpLookOff;
	/// <summary>Every BCMenu ConstructOwnerDrawMenu built (a MenuArray); released by ReleaseMenuList.</summary>
	static MenuArray* BcmAllMenus;
	static void** BcmVtable;
	static CRuntimeClass* BcmClass;
	static HDC__* BcmMeasureDc;
	static readonly Dictionary<uint, nint> BcmBrushes = new Dictionary<uint, nint>();
	static AFX_MSGMAP* TbMap, ControlBarsMap, CoolBtnMap;
	static void** TbVtable, ControlBarsVtable, CoolBtnVtable, StatusBarVtable;

	const uint MF_POPUP = 0x10, MF_END = 0x80, MF_OWNERDRAW = 0x100, MF_SEPARATOR = 0x800;
	// The stand-in has no system colours: the Windows defaults of the classic and XP schemes.
	const uint ClassicMenuColor = 0xC0C0C0, ClassicHighlight = 0x800000, XpFace = 0xC8D0D4, XpHighlight = 0x6A240A;

	internal static COwnerDrawMenu* ConstructOwnerDrawMenu(COwnerDrawMenu* p)
	{
		ConstructMenu((CMenu*)p);
		if (BcmVtable == null)
		{
			BcmVtable = NewVtable(VtableOf(p));
			BcmVtable[VtGetRuntimeClass] = (delegate*<void*, CRuntimeClass*>)&BcmGetRuntimeClass;
			BcmVtable[VtMeasureItem] = (delegate*<COwnerDrawMenu*, tagMEASUREITEMSTRUCT*, void>)&OwnerDrawMenuMeasureItem;
			BcmVtable[VtDrawItem] = (delegate*<BCMenu*, tagDRAWITEMSTRUCT*, void>)&DrawMenuItem;
		}
		*(void***)p = BcmVtable;
		for (int offset = 8; offset < 120; offset += 4)
		{
			*(int*)((nint)p + offset) = 0;
		}
		*(int*)((nint)p + 88) = 16;
		*(int*)((nint)p + 92) = 15;
		if (BcmAllMenus == null)
		{
			BcmAllMenus = (MenuArray*)@new(20u);
		}
		BcmAppend(BcmAllMenus, p);
		return p;
	}

	static CRuntimeClass* BcmGetRuntimeClass(void* obj)
	{
		return OwnerDrawMenuGetThisClass();
	}

	internal static CRuntimeClass* OwnerDrawMenuGetThisClass()
	{
		if (BcmClass == null)
		{
			BcmClass = NewRuntimeClass("COwnerDrawMenu", 120, &CreateOwnerDrawMenu, null);
		}
		return BcmClass;
	}

	/// <summary>Exit handler: releases the list of menus.</summary>
	internal static void ReleaseMenuList()
	{
		if (BcmAllMenus != null)
		{
			FreeBlock(BcmAllMenus->m_pData);
			OperatorDelete(BcmAllMenus);
			BcmAllMenus = null;
		}
	}

	internal static int IsMenuXpLookOff()
	{
		return MenuXpLookOff;
	}

	internal static Win32Type IsShellType()
	{
		OperatingSystem os = Environment.OSVersion;
		int major = os.Version.Major, minor = os.Version.Minor;
		switch (os.Platform)
		{
		case PlatformID.Win32S:
			return Win32Type.Win32s;
		case PlatformID.Win32Windows:
			return minor == 0 ? Win32Type.Win95 : minor < 90 ? Win32Type.Win98 : Win32Type.WinME;
		case PlatformID.Win32NT:
			if (major <= 3)
			{
				return Win32Type.WinNT3;
			}
			if (major == 4)
			{
				return Win32Type.WinNT4;
			}
			return major == 5 && minor == 0 ? Win32Type.Win2000 : Win32Type.WinXP;
		default:
			// The stand-in host (Unix) reports WinXP, the newest shell the menus know.
			return Win32Type.WinXP;
		}
	}

	// ---- arrays: CArray::SetSize for 4-byte elements (vtable +0, data +4, size +8, max +12, grow-by +16) ----

	static void BcmArraySetSize(void* a, int nNewSize, int nGrowBy)
	{
		int** data = (int**)((nint)a + 4);
		int* size = (int*)((nint)a + 8), max = (int*)((nint)a + 12), grow = (int*)((nint)a + 16);
		if (nGrowBy >= 0)
		{
			*grow = nGrowBy;
		}
		if (nNewSize < 0)
		{
			AfxThrowInvalidArgException();
			return;
		}
		if (nNewSize == 0)
		{
			FreeBlock(*data);
			*data = null;
			*size = *max = 0;
			return;
		}
		if (*data != null && nNewSize <= *max)
		{
			for (int i = *size; i < nNewSize; i++)
			{
				(*data)[i] = 0;
			}
			*size = nNewSize;
			return;
		}
		int growBy = *grow != 0 ? *grow : Math.Min(1024, Math.Max(4, *size / 8));
		int newMax = *data == null ? Math.Max(nNewSize, *grow) : Math.Max(nNewSize, *max + growBy);
		if (newMax > 0x1FFFFFFF)
		{
			AfxThrowMemoryException();
		}
		int* block = (int*)AllocateBlock((uint)newMax * 4u);
		if (block == null)
		{
			AfxThrowMemoryException();
		}
		int keep = *data == null ? 0 : *size;
		for (int i = 0; i < newMax; i++)
		{
			block[i] = i < keep ? (*data)[i] : 0;
		}
		FreeBlock(*data);
		*data = block;
		*size = nNewSize;
		*max = newMax;
	}

	static void BcmAppend(void* a, void* item)
	{
		int n = *(int*)((nint)a + 8);
		BcmArraySetSize(a, n + 1, -1);
		(*(void***)((nint)a + 4))[n] = item;
	}

	internal static void IntArraySetSize(IntArray* a, int nNewSize, int nGrowBy)
	{
		BcmArraySetSize(a, nNewSize, nGrowBy);
	}

	internal static void MenuArraySetSize(MenuArray* a, int nNewSize, int nGrowBy)
	{
		BcmArraySetSize(a, nNewSize, nGrowBy);
	}

	internal static void ValueArraySetSize(ValueArray* a, int nNewSize, int nGrowBy)
	{
		BcmArraySetSize(a, nNewSize, nGrowBy);
	}

	// ---- lookup, popup update, keyboard ----

	/// <summary>The BCMenu that is pMenu or has its (non-null) handle; null when not one of ours.</summary>
	static BCMenu* BcmFind(CMenu* pMenu)
	{
		if (pMenu == null || BcmAllMenus == null)
		{
			return null;
		}
		for (int i = 0; i < BcmAllMenus->m_nSize; i++)
		{
			BCMenu* menu = BcmAllMenus->m_pData[i];
			if (menu == (BCMenu*)pMenu || (pMenu->m_hMenu != null && ((CMenu*)menu)->m_hMenu == pMenu->m_hMenu))
			{
				return menu;
			}
		}
		return null;
	}

	internal static int IsOwnerDrawMenu(CMenu* pMenu)
	{
		return BcmFind(pMenu) != null ? 1 : 0;
	}

	internal static void UpdatePopupMenu(CMenu* pMenu)
	{
		BCMenu* menu = BcmFind(pMenu);
		if (menu == null)
		{
			return;
		}
		MenuDataArray* items = (MenuDataArray*)((nint)menu + 8);
		for (int i = 0; i < items->m_nSize; i++)
		{
			if (items->m_pData[i] != null)
			{
				*(uint*)((nint)items->m_pData[i] + 4) |= MF_OWNERDRAW;
			}
		}
	}

	/// <summary>WM_MENUCHAR: MAKELONG(index, MNC_EXECUTE) for the item whose text has "&amp;" + nChar, else 0.</summary>
	internal static int FindKeyboardShortcut(uint nChar, uint nFlags, CMenu* pMenu)
	{
		BCMenu* menu = BcmFind(pMenu);
		if (menu == null)
		{
			return 0;
		}
		char key = char.ToLowerInvariant((char)nChar);
		MenuDataArray* items = (MenuDataArray*)((nint)menu + 8);
		for (int i = 0; i < items->m_nSize; i++)
		{
			char* text = items->m_pData[i] == null ? null : *(char**)items->m_pData[i];
			for (char* c = text; c != null && *c != 0; c++)
			{
				if (*c == '&' && c[1] == '&')
				{
					c++;
				}
				else if (*c == '&')
				{
					if (char.ToLowerInvariant(c[1]) == key)
					{
						return (2 << 16) | i;
					}
					break;
				}
			}
		}
		return 0;
	}

	// ---- loading ----

	internal static int LoadMenuResource(BCMenu* menu, ushort nID)
	{
		sbyte* name = (sbyte*)(nuint)nID;
		HINSTANCE__* module = AfxFindResourceHandle(name, 4u);
		HRSRC__* res = FindResourceA(module, name, (sbyte*)4);
		if (res == null)
		{
			return 0;
		}
		void* hRes = LoadResource(module, res);
		ushort* p = hRes == null ? null : (ushort*)LockResource(hRes);
		if (p == null)
		{
			return 0;
		}
		// MENUITEMTEMPLATEHEADER: version, offset of the items.
		p = (ushort*)((byte*)p + 4 + p[1]);
		MenuCreate((CMenu*)menu, 0);
		BcmLoadItems(menu, &p);
		FreeResource(hRes);
		return 1;
	}

	/// <summary>One level of a MENUITEMTEMPLATE list (ends at the item flagged MF_END); popups recurse.
	/// Each item is also appended owner-drawn to the menu's handle, a popup as its sub-menu's handle.</summary>
	static void BcmLoadItems(BCMenu* menu, ushort** pp)
	{
		uint flags;
		do
		{
			ushort* p = *pp;
			flags = *p++;
			ushort id = (flags & MF_POPUP) == 0 ? *p++ : (ushort)0;
			char* text = (char*)p;
			while (*p != 0)
			{
				p++;
			}
			*pp = p + 1;
			var data = (BCMenuData*)@new(16u);
			SetMenuDataWideString(data, text);
			bool separator = (flags & MF_POPUP) == 0 && id == 0 && *text == 0;
			*(uint*)((nint)data + 4) = (flags & ~MF_END) | MF_OWNERDRAW | (separator ? MF_SEPARATOR : 0);
			*(int*)((nint)data + 8) = id;
			*(int*)((nint)data + 12) = -1;
			BcmAppend((nint)menu + 8, data);
			uint item = id;
			if ((flags & MF_POPUP) != 0)
			{
				var sub = (BCMenu*)ConstructOwnerDrawMenu((COwnerDrawMenu*)@new(120u));
				MenuCreate((CMenu*)sub, 1);
				BcmLoadItems(sub, pp);
				*(int*)((nint)data + 8) = ((MenuArray*)((nint)menu + 28))->m_nSize;
				BcmAppend((nint)menu + 28, sub);
				item = (uint)((CMenu*)sub)->m_hMenu;
			}
			AppendMenuA(((CMenu*)menu)->m_hMenu, *(uint*)((nint)data + 4), item, (sbyte*)data);
		}
		while ((flags & MF_END) == 0);
	}

	static void BcmAppend(nint a, void* item)
	{
		BcmAppend((void*)a, item);
	}

	// ---- drawing and measuring ----

	static CBrush* BcmBrush(uint color)
	{
		if (!BcmBrushes.TryGetValue(color, out nint brush))
		{
			brush = (nint)@new(8u);
			BrushCreateSolid((CBrush*)brush, color);
			BcmBrushes[color] = brush;
		}
		return (CBrush*)brush;
	}

	static bool BcmXpLook()
	{
		return ShellType == Win32Type.WinXP && IsMenuXpLookOff() == 0 ? MenuDrawModeOnXp == 1 : MenuDrawModeOnOtherShells == 1;
	}

	static void BcmDrawString(CDC* dc, string s, tagRECT* r, uint format)
	{
		nint ansi = Marshal.StringToHGlobalAnsi(s);
		DcDrawText(dc, (sbyte*)ansi, -1, r, format);
		Marshal.FreeHGlobal(ansi);
	}

	/// <summary>The item text left-aligned; an accelerator after a tab right-aligned.</summary>
	static void BcmDrawItemText(CDC* dc, BCMenuData* data, tagRECT r)
	{
		char* text = *(char**)data;
		if (text == null)
		{
			return;
		}
		string s = new string(text);
		int tab = s.IndexOf('\t');
		// DT_SINGLELINE | DT_VCENTER (| DT_RIGHT)
		BcmDrawString(dc, tab < 0 ? s : s.Substring(0, tab), &r, 0x24u);
		if (tab >= 0)
		{
			r.right -= 12;
			BcmDrawString(dc, s.Substring(tab + 1), &r, 0x26u);
		}
	}

	/// <summary>Classic look.</summary>
	internal static void DrawMenuItemClassic(BCMenu* menu, tagDRAWITEMSTRUCT* dis)
	{
		var data = (BCMenuData*)dis->itemData;
		if (data == null)
		{
			return;
		}
		CDC* dc = DcFromHandle(dis->hDC);
		tagRECT r = dis->rcItem;
		if ((*(uint*)((nint)data + 4) & MF_SEPARATOR) != 0)
		{
			// EDGE_ETCHED along the top of the lower half.
			r.top += (r.bottom - r.top) / 2;
			DcDrawEdge(dc, &r, 6u, 2u);
			return;
		}
		DcFillRect(dc, &r, BcmBrush((dis->itemState & 1) != 0 ? ClassicHighlight : ClassicMenuColor));
		int iconWidth = *(int*)((nint)menu + 88) + 4;
		if ((dis->itemState & 8) != 0)
		{
			// Checked: a sunken square where the icon goes (BDR_SUNKENOUTER, BF_RECT).
			tagRECT check = new tagRECT { left = r.left + 1, top = r.top + 1, right = r.left + iconWidth, bottom = r.bottom - 1 };
			DcDrawEdge(dc, &check, 2u, 15u);
		}
		r.left += iconWidth + 6;
		BcmDrawItemText(dc, data, r);
	}

	/// <summary>XP look: a face-coloured icon strip, a light body, a framed highlight.</summary>
	internal static void DrawMenuItemXp(BCMenu* menu, tagDRAWITEMSTRUCT* dis)
	{
		var data = (BCMenuData*)dis->itemData;
		if (data == null)
		{
			return;
		}
		CDC* dc = DcFromHandle(dis->hDC);
		tagRECT r = dis->rcItem;
		int stripWidth = *(int*)((nint)menu + 88) + 8;
		tagRECT strip = new tagRECT { left = r.left, top = r.top, right = r.left + stripWidth, bottom = r.bottom };
		tagRECT body = new tagRECT { left = strip.right, top = r.top, right = r.right, bottom = r.bottom };
		uint bodyColor = LightenColor(XpFace, 0.75);
		bool selected = (dis->itemState & 1) != 0;
		if (selected && (*(uint*)((nint)data + 4) & MF_SEPARATOR) == 0)
		{
			DcFillRect(dc, &r, BcmBrush((dis->itemState & 6) != 0 ? bodyColor : LightenColor(XpHighlight, 0.7)));
			FrameRect(dc, &r, BcmBrush(XpHighlight));
		}
		else
		{
			DcFillRect(dc, &strip, BcmBrush(XpFace));
			DcFillRect(dc, &body, BcmBrush(bodyColor));
		}
		if ((*(uint*)((nint)data + 4) & MF_SEPARATOR) != 0)
		{
			int middle = (r.top + r.bottom) / 2;
			tagRECT line = new tagRECT { left = body.left + 4, top = middle, right = r.right, bottom = middle + 1 };
			DcFillRect(dc, &line, BcmBrush(DarkenColor(XpFace, 0.2)));
			return;
		}
		if ((dis->itemState & 8) != 0)
		{
			tagRECT check = new tagRECT { left = r.left + 1, top = r.top + 1, right = strip.right - 1, bottom = r.bottom - 1 };
			DcFillRect(dc, &check, BcmBrush(LightenColor(XpHighlight, 0.85)));
			FrameRect(dc, &check, BcmBrush(XpHighlight));
		}
		body.left += 6;
		BcmDrawItemText(dc, data, body);
	}

	/// <summary>Text size from DrawText DT_CALCRECT, else from the text metrics (the menu font's 7×16 when
	/// the DC gives neither).</summary>
	static void BcmMeasureText(string s, int* cx, int* cy)
	{
		if (BcmMeasureDc == null)
		{
			BcmMeasureDc = CreateCompatibleDC(null);
		}
		CDC dc = default;
		dc.m_hDC = dc.m_hAttribDC = BcmMeasureDc;
		tagRECT r = default;
		// DT_CALCRECT | DT_SINGLELINE
		BcmDrawString(&dc, s, &r, 0x420u);
		byte* tm = stackalloc byte[56];
		for (int i = 0; i < 56; i++)
		{
			tm[i] = 0;
		}
		DcGetTextMetrics(&dc, (tagTEXTMETRICA*)tm);
		int height = *(int*)tm + *(int*)(tm + 16), average = *(int*)(tm + 20);
		*cx = r.right - r.left > 0 ? r.right - r.left : s.Replace("&", "").Length * (average > 0 ? average : 7);
		*cy = Math.Max(r.bottom - r.top, height > 0 ? height : 16);
	}

	internal static void MeasureMenuItem(BCMenu* menu, tagMEASUREITEMSTRUCT* mis)
	{
		var data = (BCMenuData*)mis->itemData;
		if (data == null)
		{
			return;
		}
		bool xp = BcmXpLook();
		if ((*(uint*)((nint)data + 4) & MF_SEPARATOR) != 0)
		{
			mis->itemWidth = 0;
			mis->itemHeight = xp ? 3u : 8u;
			return;
		}
		char* text = *(char**)data;
		string s = text == null ? "" : new string(text);
		int tab = s.IndexOf('\t');
		int width, height, accelWidth = 0, accelHeight;
		BcmMeasureText(tab < 0 ? s : s.Substring(0, tab), &width, &height);
		if (tab >= 0)
		{
			BcmMeasureText(s.Substring(tab + 1), &accelWidth, &accelHeight);
			accelWidth += 12;
		}
		int iconWidth = *(int*)((nint)menu + 88) + (xp ? 8 : 4);
		mis->itemWidth = (uint)(iconWidth + 6 + width + accelWidth + 12);
		mis->itemHeight = (uint)(Math.Max(height, *(int*)((nint)menu + 92)) + (xp ? 6 : 4));
	}

	// ---- toolbar, control bars, cool button, status bar ----

	internal static COOExToolBar* ConstructOOExToolBar(COOExToolBar* bar)
	{
		ConstructToolBar((CToolBar*)bar);
		*(void***)bar = DerivedTable(ref TbVtable, bar, null, (delegate*<COOExToolBar*, AFX_MSGMAP*>)&OOExToolBarGetMessageMap);
		return bar;
	}

	internal static CControlBars* ConstructControlBars(CControlBars* bars)
	{
		ConstructDialogBar((CControlBar*)bars);
		*(void***)bars = DerivedTable(ref ControlBarsVtable, bars, null, (delegate*<CControlBars*, AFX_MSGMAP*>)&GetMessageMap);
		return bars;
	}

	internal static BXCoolBtn* ConstructCoolBtn(BXCoolBtn* button)
	{
		ConstructButton((CButton*)button);
		*(void***)button = DerivedTable(ref CoolBtnVtable, button, null, (delegate*<BXCoolBtn*, AFX_MSGMAP*>)&GetMessageMap);
		return button;
	}

	/// <summary>CSystemStatusBar: a CStatusBar, a plain window in the stand-in.</summary>
	internal static CSystemStatusBar* ConstructSystemStatusBar(CSystemStatusBar* bar)
	{
		ConstructWnd((CWnd*)bar);
		*(void***)bar = DerivedTable(ref StatusBarVtable, bar, null, (delegate*<CSystemStatusBar*, AFX_MSGMAP*>)&SystemStatusBar_GetMessageMap);
		return bar;
	}

	internal static AFX_MSGMAP* OOExToolBarGetThisMessageMap()
	{
		if (TbMap == null)
		{
			TbMap = NewMessageMap(null,
				MapEntry(1u, 0u, AfxSig.ip, (delegate*<COOExToolBar*, tagCREATESTRUCTA*, int>)&OOExToolBarOnCreate),
				MapEntry(131u, 0u, AfxSig.vip, (delegate*<COOExToolBar*, int, tagNCCALCSIZE_PARAMS*, void>)&OOExToolBarOnNcCalcSize),
				MapEntry(133u, 0u, AfxSig.vv, (delegate*<COOExToolBar*, void>)&OOExToolBarOnNcPaint),
				MapEntry(70u, 0u, AfxSig.vp, (delegate*<COOExToolBar*, tagWINDOWPOS*, void>)&OOExToolBarOnWindowPosChanging));
		}
		return TbMap;
	}

	/// <summary>Button size: 23×22, wider by the longest button text when text is shown (+192).</summary>
	static void TbButtonSize(COOExToolBar* bar, int* cx, int* cy)
	{
		*cx = 23;
		*cy = 22;
		if (!*(bool*)((nint)bar + 192))
		{
			return;
		}
		int hWnd = *(int*)((nint)bar + 32);
		int count = SendMessageA(hWnd, 1048u, 0u, 0);
		byte* button = stackalloc byte[20];
		sbyte* text = stackalloc sbyte[260];
		int textWidth = 0;
		for (int i = 0; i < count; i++)
		{
			for (int b = 0; b < 20; b++)
			{
				button[b] = 0;
			}
			SendMessageA(hWnd, 1047u, (uint)i, (int)(nint)button);
			text[0] = 0;
			// TB_GETBUTTONTEXTA by command id; separators (TBSTYLE_SEP) have none.
			if ((button[9] & 1) != 0 || SendMessageA(hWnd, 1069u, *(uint*)(button + 4), (int)(nint)text) <= 0)
			{
				continue;
			}
			int w, h;
			BcmMeasureText(new string(text), &w, &h);
			textWidth = Math.Max(textWidth, w);
		}
		*cx += textWidth;
	}

	internal static void OOExToolBarApplyIconTextLayout(COOExToolBar* bar)
	{
		int hWnd = *(int*)((nint)bar + 32);
		// TB_SETMAXTEXTROWS: 0 hides the button text.
		SendMessageA(hWnd, 1084u, *(bool*)((nint)bar + 192) ? 1u : 0u, 0);
		OOExToolBarApplyImageLists(bar);
		int cx, cy;
		TbButtonSize(bar, &cx, &cy);
		// TB_SETBUTTONSIZE, TB_AUTOSIZE
		SendMessageA(hWnd, 1055u, 0u, (cy << 16) | (cx & 0xFFFF));
		SendMessageA(hWnd, 1057u, 0u, 0);
		InvalidateRect(hWnd, null, 1);
	}

	/// <summary>The layout size: buttons (separators 8 pixels) along the bar, horizontal when mode has
	/// LM_HORZ (2); a positive length wraps them into rows of that length.</summary>
	internal static void OOExToolBarCalcLayout(COOExToolBar* bar, CSize* size, uint mode, int length)
	{
		int hWnd = *(int*)((nint)bar + 32);
		int count = SendMessageA(hWnd, 1048u, 0u, 0);
		int cx, cy;
		TbButtonSize(bar, &cx, &cy);
		bool horizontal = (mode & 2u) != 0;
		byte* button = stackalloc byte[20];
		int along = 0;
		for (int i = 0; i < count; i++)
		{
			button[9] = 0;
			SendMessageA(hWnd, 1047u, (uint)i, (int)(nint)button);
			along += (button[9] & 1) != 0 ? 8 : horizontal ? cx : cy;
		}
		int across = horizontal ? cy : cx;
		if (length > 0 && along > length)
		{
			across *= (along + length - 1) / length;
			along = length;
		}
		*(int*)size = horizontal ? along : across;
		*(int*)((nint)size + 4) = horizontal ? across : along;
	}

	internal static AFX_MSGMAP* ControlBarsGetThisMessageMap()
	{
		if (ControlBarsMap == null)
		{
			ControlBarsMap = NewMessageMap(null,
				MapEntry(25u, 0u, AfxSig.hctl, (delegate*<CControlBars*, CDC*, CWnd*, uint, HBRUSH__*>)&OnCtlColor),
				MapEntry(43u, 0u, AfxSig.vip, (delegate*<CControlBars*, int, tagDRAWITEMSTRUCT*, void>)&OnDrawItem));
		}
		return ControlBarsMap;
	}

	internal static AFX_MSGMAP* CoolBtnGetThisMessageMap()
	{
		if (CoolBtnMap == null)
		{
			CoolBtnMap = NewMessageMap(null,
				MapEntry(7u, 0u, AfxSig.vp, (delegate*<BXCoolBtn*, CWnd*, void>)&OnSetFocus),
				MapEntry(0x2A3u, 0u, AfxSig.vv, (delegate*<BXCoolBtn*, void>)&OnMouseLeave),
				MapEntry(20u, 0u, AfxSig.ip, (delegate*<BXCoolBtn*, CDC*, int>)&OnEraseBkgnd));
		}
		return CoolBtnMap;
	}
}
