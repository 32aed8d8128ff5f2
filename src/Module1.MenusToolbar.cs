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

	/// <summary>
	/// Builds a BCMenu in place on top of a plain CMenu. The derived vtable is made only on the
	/// first call: the base vtable is copied and the runtime-class, measure and draw slots are
	/// overridden. Later menus share that table. Every menu built here is recorded in BcmAllMenus,
	/// so BcmFind can recognise it later.
	/// </summary>
	internal static COwnerDrawMenu* ConstructOwnerDrawMenu(COwnerDrawMenu* menu)
	{
		ConstructMenu((CMenu*)menu);
		if (BcmVtable == null)
		{
			// The copy is taken from the vtable ConstructMenu just installed, so any slot not
			// overridden here keeps the CMenu behaviour.
			BcmVtable = NewVtable(VtableOf(menu));
			BcmVtable[VtGetRuntimeClass] = (delegate*<void*, CRuntimeClass*>)&BcmGetRuntimeClass;
			BcmVtable[VtMeasureItem] = (delegate*<COwnerDrawMenu*, tagMEASUREITEMSTRUCT*, void>)&OwnerDrawMenuMeasureItem;
			BcmVtable[VtDrawItem] = (delegate*<BCMenu*, tagDRAWITEMSTRUCT*, void>)&DrawMenuItem;
		}
		*(void***)menu = BcmVtable;
		// The loop clears +8 through +119 and so empties both item arrays and both icon arrays. It
		// starts at 8, which leaves the vtable at +0 and the m_hMenu set by ConstructMenu at +4
		// untouched.
		for (int offset = 8; offset < 120; offset += 4)
		{
			*(int*)((nint)menu + offset) = 0;
		}
		*(int*)((nint)menu + 88) = 16;
		*(int*)((nint)menu + 92) = 15;
		if (BcmAllMenus == null)
		{
			// The shared list is allocated on the first construction only; 20 bytes matches the
			// array layout BcmArraySetSize expects (vtable, data, size, max, grow-by).
			BcmAllMenus = (MenuArray*)@new(20u);
		}
		BcmAppend(BcmAllMenus, menu);
		return menu;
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
		// Only the list's storage and the list object are freed here; the menus it points to are
		// not touched, and later BcmFind calls return null because the list is gone.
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
			// Minor 0 gives Win95, minors 1 to 89 give Win98 (for example 10), and 90 and above
			// give WinME.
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
			// Only 5.0 maps to Win2000; 5.1 and every later NT version, such as 6.1, are reported
			// as WinXP.
			return major == 5 && minor == 0 ? Win32Type.Win2000 : Win32Type.WinXP;
		default:
			// The stand-in host (Unix) reports WinXP, the newest shell the menus know.
			return Win32Type.WinXP;
		}
	}

	// ---- arrays: CArray::SetSize for 4-byte elements (vtable +0, data +4, size +8, max +12, grow-by +16) ----

	static void BcmArraySetSize(void* array, int nNewSize, int nGrowBy)
	{
		// Each typed SetSize wrapper below passes its array here, so all of them share this layout
		// and growth rule.
		int** data = (int**)((nint)array + 4);
		int* size = (int*)((nint)array + 8), max = (int*)((nint)array + 12), grow = (int*)((nint)array + 16);
		if (nGrowBy >= 0)
		{
			*grow = nGrowBy;
		}
		// A negative size raises the invalid-argument exception, and the return keeps the fields
		// unchanged if that call comes back.
		if (nNewSize < 0)
		{
			AfxThrowInvalidArgException();
			return;
		}
		// Size zero releases the storage completely, so the next growth takes the data == null
		// path below.
		if (nNewSize == 0)
		{
			FreeBlock(*data);
			*data = null;
			*size = *max = 0;
			return;
		}
		// The new size fits in the current capacity, so no reallocation is needed. Any slots
		// exposed by growing are zeroed; shrinking only lowers the size and keeps the capacity.
		if (*data != null && nNewSize <= *max)
		{
			for (int index = *size; index < nNewSize; index++)
			{
				(*data)[index] = 0;
			}
			*size = nNewSize;
			return;
		}
		// A grow-by of 0 means automatic growth: an eighth of the current size, clamped to
		// 4..1024. For example, size 8 and max 8 give growBy 4, so appending a ninth element sets
		// newMax to max(9, 8 + 4) = 12.
		int growBy = *grow != 0 ? *grow : Math.Min(1024, Math.Max(4, *size / 8));
		// On the first allocation the capacity is just max(nNewSize, grow-by); with grow-by 0 and
		// one element this gives newMax 1.
		int newMax = *data == null ? Math.Max(nNewSize, *grow) : Math.Max(nNewSize, *max + growBy);
		// The element limit keeps newMax * 4 bytes below 2^31.
		if (newMax > 0x1FFFFFFF)
		{
			AfxThrowMemoryException();
		}
		int* block = (int*)AllocateBlock((uint)newMax * 4u);
		if (block == null)
		{
			AfxThrowMemoryException();
		}
		// Existing elements are copied to the new block and the remaining slots are zeroed, so
		// slots between the old size and newMax always read as 0.
		int keep = *data == null ? 0 : *size;
		for (int index = 0; index < newMax; index++)
		{
			block[index] = index < keep ? (*data)[index] : 0;
		}
		FreeBlock(*data);
		*data = block;
		*size = nNewSize;
		*max = newMax;
	}

	static void BcmAppend(void* array, void* item)
	{
		// The current size at +8 is the index the new item takes. Passing -1 as grow-by keeps the
		// array's stored grow-by.
		int count = *(int*)((nint)array + 8);
		BcmArraySetSize(array, count + 1, -1);
		(*(void***)((nint)array + 4))[count] = item;
	}

	internal static void IntArraySetSize(IntArray* array, int nNewSize, int nGrowBy)
	{
		BcmArraySetSize(array, nNewSize, nGrowBy);
	}

	internal static void MenuArraySetSize(MenuArray* array, int nNewSize, int nGrowBy)
	{
		BcmArraySetSize(array, nNewSize, nGrowBy);
	}

	internal static void ValueArraySetSize(ValueArray* array, int nNewSize, int nGrowBy)
	{
		BcmArraySetSize(array, nNewSize, nGrowBy);
	}

	// ---- lookup, popup update, keyboard ----

	/// <summary>The BCMenu that is pMenu or has its (non-null) handle; null when not one of ours.</summary>
	static BCMenu* BcmFind(CMenu* pMenu)
	{
		// A null argument or a list that was never built or was already released means the menu is
		// not one of ours.
		if (pMenu == null || BcmAllMenus == null)
		{
			return null;
		}
		for (int index = 0; index < BcmAllMenus->m_nSize; index++)
		{
			BCMenu* menu = BcmAllMenus->m_pData[index];
			// A menu matches by object identity or by sharing a handle. The non-null check stops a
			// handle-less CMenu from matching every BCMenu whose handle is also null. The first
			// match in list order wins.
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
		for (int itemIndex = 0; itemIndex < items->m_nSize; itemIndex++)
		{
			// Only the stored BCMenuData flags change here; no Windows call is made, and empty
			// slots are skipped.
			if (items->m_pData[itemIndex] != null)
			{
				*(uint*)((nint)items->m_pData[itemIndex] + 4) |= MF_OWNERDRAW;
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
		// Matching ignores case, so both 'A' and 'a' find "Save &As".
		char key = char.ToLowerInvariant((char)nChar);
		MenuDataArray* items = (MenuDataArray*)((nint)menu + 8);
		for (int itemIndex = 0; itemIndex < items->m_nSize; itemIndex++)
		{
			char* text = items->m_pData[itemIndex] == null ? null : *(char**)items->m_pData[itemIndex];
			for (char* cursor = text; cursor != null && *cursor != 0; cursor++)
			{
				// "&&" is a literal ampersand, so the loop steps past both characters and keeps
				// scanning.
				if (*cursor == '&' && cursor[1] == '&')
				{
					cursor++;
				}
				else if (*cursor == '&')
				{
					// Only the first single '&' of each item is checked, because the break ends
					// that item either way. For example, with nChar 'x' and text "E&xit" at index
					// 3, the result is (2 << 16) | 3 = 0x20003.
					if (char.ToLowerInvariant(cursor[1]) == key)
					{
						return (2 << 16) | itemIndex;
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
		// The numeric id is passed where a resource name is expected, as an integer-valued
		// pointer, for resource type 4.
		sbyte* name = (sbyte*)(nuint)nID;
		HINSTANCE__* module = AfxFindResourceHandle(name, 4u);
		HRSRC__* resource = FindResourceA(module, name, (sbyte*)4);
		if (resource == null)
		{
			return 0;
		}
		void* hRes = LoadResource(module, resource);
		ushort* position = hRes == null ? null : (ushort*)LockResource(hRes);
		if (position == null)
		{
			return 0;
		}
		// MENUITEMTEMPLATEHEADER: version, offset of the items.
		position = (ushort*)((byte*)position + 4 + position[1]);
		MenuCreate((CMenu*)menu, 0);
		BcmLoadItems(menu, &position);
		// The template has already been fully copied into BCMenuData strings and Windows items, so
		// the resource can be released at this point.
		FreeResource(hRes);
		return 1;
	}

	/// <summary>One level of a MENUITEMTEMPLATE list (ends at the item flagged MF_END); popups recurse.
	/// Each item is also appended owner-drawn to the menu's handle, a popup as its sub-menu's handle.</summary>
	static void BcmLoadItems(BCMenu* menu, ushort** cursor)
	{
		// The shared cursor lets a nested popup's recursion advance past its own items, so this
		// level resumes at the item that follows the popup.
		uint flags;
		do
		{
			ushort* position = *cursor;
			flags = *position++;
			// A popup item has no id word in the template: the flags word is followed directly by
			// its text.
			ushort id = (flags & MF_POPUP) == 0 ? *position++ : (ushort)0;
			char* text = (char*)position;
			while (*position != 0)
			{
				position++;
			}
			*cursor = position + 1;
			var data = (BCMenuData*)@new(16u);
			SetMenuDataWideString(data, text);
			// A separator is a non-popup item with id 0 and empty text; it is stored with
			// MF_SEPARATOR added.
			bool separator = (flags & MF_POPUP) == 0 && id == 0 && *text == 0;
			*(uint*)((nint)data + 4) = (flags & ~MF_END) | MF_OWNERDRAW | (separator ? MF_SEPARATOR : 0);
			*(int*)((nint)data + 8) = id;
			*(int*)((nint)data + 12) = -1;
			BcmAppend((nint)menu + 8, data);
			// Windows receives the command id, or the sub-menu's handle for a popup. The
			// BCMenuData pointer goes as the last argument, which Windows hands back as itemData
			// for owner-drawn items.
			uint item = id;
			if ((flags & MF_POPUP) != 0)
			{
				// The sub-menu is built as a BCMenu too, so it lands in BcmAllMenus and draws
				// itself owner-drawn.
				var submenu = (BCMenu*)ConstructOwnerDrawMenu((COwnerDrawMenu*)@new(120u));
				MenuCreate((CMenu*)submenu, 1);
				BcmLoadItems(submenu, cursor);
				*(int*)((nint)data + 8) = ((MenuArray*)((nint)menu + 28))->m_nSize;
				BcmAppend((nint)menu + 28, submenu);
				item = (uint)((CMenu*)submenu)->m_hMenu;
			}
			AppendMenuA(((CMenu*)menu)->m_hMenu, *(uint*)((nint)data + 4), item, (sbyte*)data);
		}
		while ((flags & MF_END) == 0);
	}

	/// <summary>
	/// This overload lets callers pass an address computed from the menu's base pointer, such as
	/// menu + 8 or menu + 28.
	/// </summary>
	static void BcmAppend(nint arrayAddress, void* item)
	{
		BcmAppend((void*)arrayAddress, item);
	}

	// ---- drawing and measuring ----

	static CBrush* BcmBrush(uint color)
	{
		// Brushes are cached by colour, so repeated draws with the same colour reuse one brush.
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
		// The XP-mode setting applies only on XP with the XP look on; switching the look off on XP
		// falls back to the other-shells setting.
		return ShellType == Win32Type.WinXP && IsMenuXpLookOff() == 0 ? MenuDrawModeOnXp == 1 : MenuDrawModeOnOtherShells == 1;
	}

	static void BcmDrawString(CDC* dc, string text, tagRECT* rect, uint format)
	{
		// The text is converted to a temporary ANSI copy; count -1 lets DrawText measure it up to
		// its terminator, and the copy is freed right after.
		nint ansi = Marshal.StringToHGlobalAnsi(text);
		DcDrawText(dc, (sbyte*)ansi, -1, rect, format);
		Marshal.FreeHGlobal(ansi);
	}

	/// <summary>The item text left-aligned; an accelerator after a tab right-aligned.</summary>
	static void BcmDrawItemText(CDC* dc, BCMenuData* data, tagRECT rect)
	{
		char* text = *(char**)data;
		if (text == null)
		{
			return;
		}
		string itemText = new string(text);
		int tab = itemText.IndexOf('\t');
		// DT_SINGLELINE | DT_VCENTER (| DT_RIGHT)
		BcmDrawString(dc, tab < 0 ? itemText : itemText.Substring(0, tab), &rect, 0x24u);
		if (tab >= 0)
		{
			// rect is a by-value copy, so moving its right edge in 12 pixels affects only this
			// call. This matches the 12 pixels MeasureMenuItem adds for an accelerator.
			rect.right -= 12;
			BcmDrawString(dc, itemText.Substring(tab + 1), &rect, 0x26u);
		}
	}

	/// <summary>Classic look.</summary>
	internal static void DrawMenuItemClassic(BCMenu* menu, tagDRAWITEMSTRUCT* drawItem)
	{
		var data = (BCMenuData*)drawItem->itemData;
		if (data == null)
		{
			return;
		}
		CDC* dc = DcFromHandle(drawItem->hDC);
		tagRECT rect = drawItem->rcItem;
		if ((*(uint*)((nint)data + 4) & MF_SEPARATOR) != 0)
		{
			// EDGE_ETCHED along the top of the lower half.
			rect.top += (rect.bottom - rect.top) / 2;
			DcDrawEdge(dc, &rect, 6u, 2u);
			return;
		}
		// A set bit 1 in itemState selects the highlight colour for the whole item rectangle.
		DcFillRect(dc, &rect, BcmBrush((drawItem->itemState & 1) != 0 ? ClassicHighlight : ClassicMenuColor));
		// With the default 16-pixel icon this is 20, so for rcItem.left 0 the check square spans
		// 1..20 and the text starts at 26.
		int iconWidth = *(int*)((nint)menu + 88) + 4;
		if ((drawItem->itemState & 8) != 0)
		{
			// Checked: a sunken square where the icon goes (BDR_SUNKENOUTER, BF_RECT).
			tagRECT check = new tagRECT { left = rect.left + 1, top = rect.top + 1, right = rect.left + iconWidth, bottom = rect.bottom - 1 };
			DcDrawEdge(dc, &check, 2u, 15u);
		}
		rect.left += iconWidth + 6;
		BcmDrawItemText(dc, data, rect);
	}

	/// <summary>XP look: a face-coloured icon strip, a light body, a framed highlight.</summary>
	internal static void DrawMenuItemXp(BCMenu* menu, tagDRAWITEMSTRUCT* drawItem)
	{
		var data = (BCMenuData*)drawItem->itemData;
		if (data == null)
		{
			return;
		}
		CDC* dc = DcFromHandle(drawItem->hDC);
		tagRECT rect = drawItem->rcItem;
		// With a 16-pixel icon the strip is 24 wide, and the text starts 6 pixels into the body,
		// at 30 for rcItem.left 0.
		int stripWidth = *(int*)((nint)menu + 88) + 8;
		tagRECT strip = new tagRECT { left = rect.left, top = rect.top, right = rect.left + stripWidth, bottom = rect.bottom };
		tagRECT body = new tagRECT { left = strip.right, top = rect.top, right = rect.right, bottom = rect.bottom };
		uint bodyColor = LightenColor(XpFace, 0.75);
		bool selected = (drawItem->itemState & 1) != 0;
		// A selected separator still gets the normal strip and body, with no highlight frame.
		if (selected && (*(uint*)((nint)data + 4) & MF_SEPARATOR) == 0)
		{
			// Bits 2 and 4 of itemState mark an unavailable item; when selected it keeps the body
			// colour inside the frame instead of the lightened highlight.
			DcFillRect(dc, &rect, BcmBrush((drawItem->itemState & 6) != 0 ? bodyColor : LightenColor(XpHighlight, 0.7)));
			FrameRect(dc, &rect, BcmBrush(XpHighlight));
		}
		else
		{
			DcFillRect(dc, &strip, BcmBrush(XpFace));
			DcFillRect(dc, &body, BcmBrush(bodyColor));
		}
		if ((*(uint*)((nint)data + 4) & MF_SEPARATOR) != 0)
		{
			int middle = (rect.top + rect.bottom) / 2;
			// The line is one pixel high at the vertical middle and starts 4 pixels into the body,
			// so the icon strip stays unbroken.
			tagRECT line = new tagRECT { left = body.left + 4, top = middle, right = rect.right, bottom = middle + 1 };
			DcFillRect(dc, &line, BcmBrush(DarkenColor(XpFace, 0.2)));
			return;
		}
		if ((drawItem->itemState & 8) != 0)
		{
			tagRECT check = new tagRECT { left = rect.left + 1, top = rect.top + 1, right = strip.right - 1, bottom = rect.bottom - 1 };
			DcFillRect(dc, &check, BcmBrush(LightenColor(XpHighlight, 0.85)));
			FrameRect(dc, &check, BcmBrush(XpHighlight));
		}
		body.left += 6;
		BcmDrawItemText(dc, data, body);
	}

	/// <summary>Text size from DrawText DT_CALCRECT, else from the text metrics (the menu font's 7×16 when
	/// the DC gives neither).</summary>
	static void BcmMeasureText(string text, int* cx, int* cy)
	{
		// The measuring DC is created once and reused for every measurement.
		if (BcmMeasureDc == null)
		{
			BcmMeasureDc = CreateCompatibleDC(null);
		}
		// A CDC is built on the stack around that DC, with both handles pointing at it, so
		// DcDrawText and DcGetTextMetrics can be used.
		CDC dc = default;
		dc.m_hDC = dc.m_hAttribDC = BcmMeasureDc;
		tagRECT rect = default;
		// DT_CALCRECT | DT_SINGLELINE
		BcmDrawString(&dc, text, &rect, 0x420u);
		byte* textMetrics = stackalloc byte[56];
		// The buffer is zeroed so that a failed metrics call leaves zeros, and the fallbacks below
		// apply.
		for (int index = 0; index < 56; index++)
		{
			textMetrics[index] = 0;
		}
		DcGetTextMetrics(&dc, (tagTEXTMETRICA*)textMetrics);
		// Height is tmHeight (+0) plus tmExternalLeading (+16); +20 is tmAveCharWidth.
		int height = *(int*)textMetrics + *(int*)(textMetrics + 16), average = *(int*)(textMetrics + 20);
		*cx = rect.right - rect.left > 0 ? rect.right - rect.left : text.Replace("&", "").Length * (average > 0 ? average : 7);
		*cy = Math.Max(rect.bottom - rect.top, height > 0 ? height : 16);
	}

	internal static void MeasureMenuItem(BCMenu* menu, tagMEASUREITEMSTRUCT* measureItem)
	{
		var data = (BCMenuData*)measureItem->itemData;
		if (data == null)
		{
			return;
		}
		bool xp = BcmXpLook();
		if ((*(uint*)((nint)data + 4) & MF_SEPARATOR) != 0)
		{
			measureItem->itemWidth = 0;
			// A separator asks for no width, so the item width comes from its siblings; its height
			// is 3 in the XP look and 8 in the classic look.
			measureItem->itemHeight = xp ? 3u : 8u;
			return;
		}
		char* text = *(char**)data;
		string itemText = text == null ? "" : new string(text);
		int tab = itemText.IndexOf('\t');
		int width, height, accelWidth = 0, accelHeight;
		BcmMeasureText(tab < 0 ? itemText : itemText.Substring(0, tab), &width, &height);
		if (tab >= 0)
		{
			BcmMeasureText(itemText.Substring(tab + 1), &accelWidth, &accelHeight);
			accelWidth += 12;
		}
		int iconWidth = *(int*)((nint)menu + 88) + (xp ? 8 : 4);
		// For example, in the XP look with text 40 wide, no accelerator and a 16×15 icon: width =
		// 24 + 6 + 40 + 0 + 12 = 82, and height = max(16, 15) + 6 = 22.
		measureItem->itemWidth = (uint)(iconWidth + 6 + width + accelWidth + 12);
		measureItem->itemHeight = (uint)(Math.Max(height, *(int*)((nint)menu + 92)) + (xp ? 6 : 4));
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
		// ConstructWnd is used as the base constructor for this status bar.
		ConstructWnd((CWnd*)bar);
		*(void***)bar = DerivedTable(ref StatusBarVtable, bar, null, (delegate*<CSystemStatusBar*, AFX_MSGMAP*>)&SystemStatusBar_GetMessageMap);
		return bar;
	}

	internal static AFX_MSGMAP* OOExToolBarGetThisMessageMap()
	{
		if (TbMap == null)
		{
			// The map is built once and then returned from the cache; a null base means only these
			// four handlers are listed.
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
		// When text is hidden, every button keeps the fixed 23×22 size.
		if (!*(bool*)((nint)bar + 192))
		{
			return;
		}
		// +32 holds the window handle as an int, used for every toolbar message below.
		int hWnd = *(int*)((nint)bar + 32);
		int count = SendMessageA(hWnd, 1048u, 0u, 0);
		byte* button = stackalloc byte[20];
		sbyte* text = stackalloc sbyte[260];
		int textWidth = 0;
		for (int buttonIndex = 0; buttonIndex < count; buttonIndex++)
		{
			// The 20-byte button record is zeroed before each query, so a failed fetch reads as a
			// non-separator with command id 0.
			for (int byteIndex = 0; byteIndex < 20; byteIndex++)
			{
				button[byteIndex] = 0;
			}
			SendMessageA(hWnd, 1047u, (uint)buttonIndex, (int)(nint)button);
			text[0] = 0;
			// TB_GETBUTTONTEXTA by command id; separators (TBSTYLE_SEP) have none.
			if ((button[9] & 1) != 0 || SendMessageA(hWnd, 1069u, *(uint*)(button + 4), (int)(nint)text) <= 0)
			{
				continue;
			}
			int buttonTextWidth, buttonTextHeight;
			BcmMeasureText(new string(text), &buttonTextWidth, &buttonTextHeight);
			// Only the widest text widens the button; the height stays 22. For example, texts 30
			// and 45 wide give cx 23 + 45 = 68.
			textWidth = Math.Max(textWidth, buttonTextWidth);
		}
		*cx += textWidth;
	}

	internal static void OOExToolBarApplyIconTextLayout(COOExToolBar* bar)
	{
		int hWnd = *(int*)((nint)bar + 32);
		// TB_SETMAXTEXTROWS: 0 hides the button text.
		SendMessageA(hWnd, 1084u, *(bool*)((nint)bar + 192) ? 1u : 0u, 0);
		// The image lists are applied before the size is computed and sent, and the button size is
		// set before the auto-size call.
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
		for (int buttonIndex = 0; buttonIndex < count; buttonIndex++)
		{
			// Only the style byte is cleared before each query, since it is the only field read
			// here.
			button[9] = 0;
			SendMessageA(hWnd, 1047u, (uint)buttonIndex, (int)(nint)button);
			along += (button[9] & 1) != 0 ? 8 : horizontal ? cx : cy;
		}
		int across = horizontal ? cy : cx;
		// For example, five buttons including one separator, horizontal with cx 23, give along = 4
		// × 23 + 8 = 100. With length 40 that is (100 + 39) / 40 = 3 rows, so across = 22 × 3 = 66
		// and the size becomes 40×66.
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
		// Built on the first call and cached; only colour and owner-draw handling are mapped.
		if (ControlBarsMap == null)
		{
			ControlBarsMap = NewMessageMap(null,
				MapEntry(WM_CTLCOLOR, 0u, AfxSig.hctl, (delegate*<CControlBars*, CDC*, CWnd*, uint, HBRUSH__*>)&OnCtlColor),
				MapEntry(WM_DRAWITEM, 0u, AfxSig.vip, (delegate*<CControlBars*, int, tagDRAWITEMSTRUCT*, void>)&OnDrawItem));
		}
		return ControlBarsMap;
	}

	internal static AFX_MSGMAP* CoolBtnGetThisMessageMap()
	{
		// Built on the first call and cached; it maps focus, mouse-leave and background-erase
		// handling.
		if (CoolBtnMap == null)
		{
			CoolBtnMap = NewMessageMap(null,
				MapEntry(WM_SETFOCUS, 0u, AfxSig.vp, (delegate*<BXCoolBtn*, CWnd*, void>)&OnSetFocus),
				MapEntry(0x2A3u, 0u, AfxSig.vv, (delegate*<BXCoolBtn*, void>)&OnMouseLeave),
				MapEntry(20u, 0u, AfxSig.ip, (delegate*<BXCoolBtn*, CDC*, int>)&OnEraseBkgnd));
		}
		return CoolBtnMap;
	}
}
