// Stand-in: the Win32 resource loader, menus and version information, and MFC's CMenu create and
// owner-drawn menu routing (CWnd::OnMeasureItem / OnDrawItem for ODT_MENU).
//
// Resources: the program's own (res/, embedded in Dsp.exe as the manifest resource "type/id") are
// found by integer type and id; a found resource's bytes stay in one unmanaged block for the
// process, which LoadResource returns. Menus are handles that keep their items (flags, command id or
// popup handle, item data). Version information is the VS_VERSION_INFO block (RT_VERSION) read from
// the named file's PE resource section by System.Reflection.Metadata.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.PortableExecutable;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	private sealed class W32MenuItem { public uint Flags; public int Id; public nint ItemData; }

	private static readonly Dictionary<string, int> W32Resources = new();
	private const uint MenuPopup = 0x10;

	// ---- resources ----

	/// <summary>The resource of that integer type and id in the program's module, else null.</summary>
	internal static HRSRC__* FindResourceA(HINSTANCE__* hModule, sbyte* lpName, sbyte* lpType)
	{
		if ((nuint)lpName > 0xFFFF || (nuint)lpType > 0xFFFF)
		{
			return null;
		}
		string key = (nuint)lpType + "/" + (nuint)lpName;
		if (!W32Resources.TryGetValue(key, out int handle))
		{
			using Stream stream = typeof(Module1).Assembly.GetManifestResourceStream(key);
			if (stream == null)
			{
				return null;
			}
			var obj = new W32Object { Size = (int)stream.Length, Data = Marshal.AllocHGlobal((int)stream.Length) };
			using (var copy = new UnmanagedMemoryStream((byte*)obj.Data, 0, obj.Size, FileAccess.Write))
			{
				stream.CopyTo(copy);
			}
			W32Resources[key] = handle = W32New(W32Kind.Resource, obj);
		}
		return (HRSRC__*)handle;
	}

	internal static void* LoadResource(HINSTANCE__* hModule, HRSRC__* hResInfo) => (void*)(W32Get(hResInfo, W32Kind.Resource)?.Data ?? 0);
	internal static void* LockResource(void* hResData) => hResData;
	internal static int FreeResource(void* hResData) => 0;
	internal static uint SizeofResource(HINSTANCE__* hModule, HRSRC__* hResInfo) => (uint)(W32Get(hResInfo, W32Kind.Resource)?.Size ?? 0);

	/// <summary>A bitmap from the bitmap resource (RT_BITMAP 2); null when there is none.</summary>
	internal static HBITMAP__* LoadBitmapA(HINSTANCE__* hInstance, sbyte* lpBitmapName) =>
		AfxLoadSysColorBitmap(hInstance, FindResourceA(hInstance, lpBitmapName, (sbyte*)2), 0);

	internal static HBITMAP__* AfxLoadSysColorBitmap(HINSTANCE__* hInst, HRSRC__* hRsrc, int bMono) =>
		W32Get(hRsrc, W32Kind.Resource) == null ? null : (HBITMAP__*)W32New(W32Kind.Bitmap);

	// ---- menus ----

	internal static HMENU__* CreateMenu() => (HMENU__*)W32New(W32Kind.Menu);
	internal static HMENU__* CreatePopupMenu() => (HMENU__*)W32New(W32Kind.Menu);

	/// <summary>Adds an item: uIDNewItem is the command id, or the popup's handle with MF_POPUP;
	/// lpNewItem is the item data of an owner-drawn item.</summary>
	internal static int AppendMenuA(HMENU__* hMenu, uint uFlags, uint uIDNewItem, sbyte* lpNewItem)
	{
		W32Object menu = W32Get(hMenu, W32Kind.Menu);
		menu?.MenuItems.Add(new W32MenuItem { Flags = uFlags, Id = (int)uIDNewItem, ItemData = (nint)lpNewItem });
		return menu != null ? 1 : 0;
	}

	internal static int GetMenuItemCount(HMENU__* hMenu) => W32Get(hMenu, W32Kind.Menu)?.MenuItems.Count ?? -1;

	private static W32MenuItem W32MenuItemAt(HMENU__* hMenu, int nPos)
	{
		W32Object menu = W32Get(hMenu, W32Kind.Menu);
		return menu != null && nPos >= 0 && nPos < menu.MenuItems.Count ? menu.MenuItems[nPos] : null;
	}

	/// <summary>The popup of the item at nPos; null when it is not a popup.</summary>
	internal static HMENU__* GetSubMenu(HMENU__* hMenu, int nPos)
	{
		W32MenuItem item = W32MenuItemAt(hMenu, nPos);
		return item != null && (item.Flags & MenuPopup) != 0 ? (HMENU__*)item.Id : null;
	}

	/// <summary>The command id of the item at nPos; -1 for a popup or no item.</summary>
	internal static uint GetMenuItemID(HMENU__* hMenu, int nPos)
	{
		W32MenuItem item = W32MenuItemAt(hMenu, nPos);
		return item != null && (item.Flags & MenuPopup) == 0 ? (uint)item.Id : uint.MaxValue;
	}

	internal static int SetMenu(HWND__* hWnd, HMENU__* hMenu)
	{
		W32Object wnd = W32Get(hWnd, W32Kind.Window);
		if (wnd == null)
		{
			return 0;
		}
		wnd.Menu = (int)hMenu;
		return 1;
	}

	internal static HMENU__* GetMenu(HWND__* hWnd) => (HMENU__*)(W32Get(hWnd, W32Kind.Window)?.Menu ?? 0);

	/// <summary>CMenu::CreateMenu / CreatePopupMenu: a new handle attached to the menu, which
	/// FromHandle (MenuFromHandle) then gives for it.</summary>
	internal static int MenuCreate(CMenu* menu, int popup)
	{
		menu->m_hMenu = popup != 0 ? CreatePopupMenu() : CreateMenu();
		tempMenus[(nint)menu->m_hMenu] = (nint)menu;
		return 1;
	}

	/// <summary>MFC's _AfxFindPopupMenuFromID: the menu object of the popup that holds the command.</summary>
	private static CMenu* MenuFindPopupFromId(HMENU__* hMenu, uint nID)
	{
		for (int i = 0; i < GetMenuItemCount(hMenu); i++)
		{
			HMENU__* popup = GetSubMenu(hMenu, i);
			CMenu* found = popup != null ? MenuFindPopupFromId(popup, nID) : GetMenuItemID(hMenu, i) == nID ? MenuFromHandle(hMenu) : null;
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>CWnd::OnMeasureItem: a menu item is measured by the popup of the window's menu that
	/// holds it (its MeasureItem, slot 14).</summary>
	internal static void WndOnMeasureItem(CWnd* wnd, tagMEASUREITEMSTRUCT* mis)
	{
		CMenu* menu = mis != null && mis->CtlType == 1u ? MenuFindPopupFromId(GetMenu(wnd->m_hWnd), mis->itemID) : null;
		void** vt = VtableOf(menu);
		if (vt != null && vt[VtMeasureItem] != null)
		{
			((delegate*<void*, tagMEASUREITEMSTRUCT*, void>)vt[VtMeasureItem])(menu, mis);
		}
	}

	// ---- version information ----

	/// <summary>The VS_VERSION_INFO block of the named PE file, null when there is none. A relative
	/// name is looked for beside the program, then from the current directory.</summary>
	private static byte[] W32VersionBlock(int fileName)
	{
		string name = W32Str((sbyte*)fileName);
		string beside = Path.Combine(Path.GetDirectoryName(typeof(Module1).Assembly.Location), name);
		string path = File.Exists(beside) ? beside : name;
		if (!File.Exists(path))
		{
			return null;
		}
		using var pe = new PEReader(File.OpenRead(path));
		DirectoryEntry table;
		try
		{
			table = pe.PEHeaders.PEHeader?.ResourceTableDirectory ?? default;
		}
		catch (BadImageFormatException)
		{
			return null;   // not a PE file: no version information, as on Windows
		}
		if (table.Size == 0)
		{
			return null;
		}
		byte* root = pe.GetSectionData(table.RelativeVirtualAddress).Pointer;
		// The tree: type RT_VERSION (16), the first name, the first language, then the data entry.
		uint entry = W32ResourceEntry(root, 0, 16);
		entry = entry == 0 ? 0 : W32ResourceEntry(root, entry & 0x7FFFFFFF, -1);
		entry = entry == 0 ? 0 : W32ResourceEntry(root, entry & 0x7FFFFFFF, -1);
		if (entry == 0 || (entry & 0x80000000) != 0)
		{
			return null;
		}
		uint* data = (uint*)(root + entry);
		var block = new byte[data[1]];
		Marshal.Copy((IntPtr)pe.GetSectionData((int)data[0]).Pointer, block, 0, block.Length);
		return block;
	}

	/// <summary>The offset field of the directory's entry with this id (any entry for -1); 0 when none.</summary>
	private static uint W32ResourceEntry(byte* root, uint directory, int id)
	{
		int count = *(ushort*)(root + directory + 12) + *(ushort*)(root + directory + 14);
		for (int i = 0; i < count; i++)
		{
			uint* e = (uint*)(root + directory + 16 + 8 * i);
			if (id < 0 || e[0] == id)
			{
				return e[1];
			}
		}
		return 0;
	}

	internal static uint GetFileVersionInfoSizeA(int fileName, uint* handle)
	{
		if (handle != null)
		{
			*handle = 0;
		}
		return (uint)(W32VersionBlock(fileName)?.Length ?? 0);
	}

	internal static int GetFileVersionInfoA(int fileName, uint handle, uint len, void* data)
	{
		byte[] block = W32VersionBlock(fileName);
		if (block == null || data == null)
		{
			return 0;
		}
		Marshal.Copy(block, 0, (IntPtr)data, (int)Math.Min(len, (uint)block.Length));
		return 1;
	}
}
