/*
 * Tests the owner-drawn menu and toolbar code through Module1. Menu items are built as BCMenuData,
 * drawn and measured under each shell look, and the look is read back from the brush colours the
 * drawing requested. Shell type and the three draw-mode settings are static, so Dispose puts them
 * back after every test. Other tests start the whole application to route menu messages through
 * the main frame, check a splitter passing menu messages to its frame, and drive a toolbar with
 * window messages to check layout, margins, frame changes and button states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

/// <summary>Menus and the toolbar.</summary>
public unsafe class MenuToolbarTests : IDisposable
{
	// The brushes the menu drawing asked for, by colour: tells which look drew an item.
	static readonly Dictionary<uint, nint> Brushes = (Dictionary<uint, nint>)typeof(Module1).GetField("BcmBrushes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	/// <summary>
	/// Saved per test instance; Dispose writes it back, together with XP mode 1 and the other two
	/// settings at 0.
	/// </summary>
	readonly Win32Type shell = Module1.ShellType;

	public void Dispose()
	{
		Module1.ShellType = shell;
		Module1.MenuDrawModeOnXp = 1;
		Module1.MenuDrawModeOnOtherShells = Module1.MenuXpLookOff = 0;
	}

	static BCMenuData* Item(string text)
	{
		// A 16-byte BCMenuData with its text pointer at +0 and flags at +4.
		var data = (BCMenuData*)Module1.@new(16u);
		fixed (char* s = text)
		{
			Module1.SetMenuDataWideString(data, s);
		}
		return data;
	}

	static string Drawn(BCMenu* menu, BCMenuData* data)
	{
		// The device context is a memory DC, so drawing needs no screen; the item rectangle is 99
		// by 20.
		var dis = new tagDRAWITEMSTRUCT { CtlType = 1, hDC = (int)Module1.CreateCompatibleDC(null), rcItem = new tagRECT { right = 99, bottom = 20 }, itemData = (uint)data };
		// Clearing first makes the answer depend only on this DrawMenuItem call. 0xC8D0D4 marks
		// the XP look, 0xC0C0C0 the classic one, and neither means no brush of either colour was
		// asked for.
		Brushes.Clear();
		Module1.DrawMenuItem(menu, &dis);
		return Brushes.ContainsKey(0xC8D0D4) ? "xp" : Brushes.ContainsKey(0xC0C0C0) ? "classic" : "none";
	}

	static uint[] Measure(BCMenu* menu, BCMenuData* data)
	{
		var mis = new tagMEASUREITEMSTRUCT { CtlType = 1, itemData = (uint)data };
		// Returns width then height, as the menu's measure wrote them into the struct.
		Module1.OwnerDrawMenuMeasureItem((COwnerDrawMenu*)menu, &mis);
		return new[] { mis.itemWidth, mis.itemHeight };
	}

	[Fact]
	public void OwnerDrawMenuDrawsAndMeasuresInTheShellsLook()
	{
		var menu = (BCMenu*)Module1.CreateOwnerDrawMenu();
		BCMenuData* open = Item("&Open\tCtrl+O");
		// InitShellType reports WinXP here, so with the default settings the XP look draws.
		Module1.InitShellType();
		Assert.Equal(Win32Type.WinXP, Module1.ShellType);
		Assert.Equal("xp", Drawn(menu, open));
		// Icon 16 + 8, gap 6, "&Open" 5 × 7, accelerator 6 × 7 + 12, margin 12; text 16 high + 6.
		Assert.Equal(new[] { 131u, 22u }, Measure(menu, open));
		BCMenuData* separator = Item("");
		*(uint*)((nint)separator + 4) = 0x800;
		Assert.Equal(new[] { 0u, 3u }, Measure(menu, separator));
		Module1.MenuDrawModeOnXp = 0;
		Assert.Equal("classic", Drawn(menu, open));
		// The classic look measures the same item 4 narrower and 2 lower than the XP look.
		Assert.Equal(new[] { 127u, 20u }, Measure(menu, open));
		Assert.Equal(new[] { 0u, 8u }, Measure(menu, separator));
		Assert.Equal("none", Drawn(menu, separator));
	}

	[Fact]
	public void LookFollowsShellTypeAndSettings()
	{
		var menu = (BCMenu*)Module1.CreateOwnerDrawMenu();
		BCMenuData* item = Item("Save");
		// (shell, XP mode, other mode, XP look off) → look: on XP the XP mode decides, else (or with the XP look off) the other.
		var cases = new (Win32Type, int, int, int, string, int, int)[]
		{
			(Win32Type.WinXP, 1, 0, 0, "xp", 1, 1), (Win32Type.WinXP, 0, 1, 0, "classic", 1, 1),
			(Win32Type.WinXP, 0, 1, 1, "xp", 1, 0), (Win32Type.WinXP, 1, 0, 1, "classic", 1, 0),
			(Win32Type.Win2000, 0, 1, 0, "xp", 1, 0), (Win32Type.Win95, 1, 0, 0, "classic", 1, 0),
			(Win32Type.WinNT3, 1, 0, 0, "classic", 0, 0),
		};
		// Each case sets all four statics at once, then checks the look and both shell tests.
		// IsModernShell is 1 for every shell here except WinNT3. IsXpStyleShell is 1 only on XP
		// with the XP look on.
		foreach (var (os, xp, other, off, look, modern, xpStyle) in cases)
		{
			(Module1.ShellType, Module1.MenuDrawModeOnXp, Module1.MenuDrawModeOnOtherShells, Module1.MenuXpLookOff) = (os, xp, other, off);
			Assert.Equal((look, modern, xpStyle), (Drawn(menu, item), Module1.IsModernShell(), Module1.IsXpStyleShell()));
		}
	}

	[Fact]
	public void StartShowsTheDocumentMenuOwnerDrawnAndItsMessagesReachIt()
	{
		// Main's start and message loop, without the exit that releases the menus.
		int block = 0;
		// The language support object is constructed in a local int and initialized before
		// AfxWinMain, which returns 0 here.
		Module1.LanguageSupport_Construct((CrtImplementationDetails.LanguageSupport*)&block);
		Module1.LanguageSupport_Initialize((CrtImplementationDetails.LanguageSupport*)&block);
		Assert.Equal(0, Module1.AfxWinMain());
		// The module state's object at +4 holds the main frame at +28. The first popup of that
		// frame's menu bar is the one checked below.
		var frame = *(CWnd**)(*(nint*)((nint)Module1.AfxGetModuleState() + 4) + 28);
		HWND__* h = frame->m_hWnd;
		HMENU__* bar = Module1.GetMenu(h), popup = Module1.GetSubMenu(bar, 0);
		var menu = (BCMenu*)Module1.MenuFromHandle(popup);
		Assert.Equal(1, Module1.IsOwnerDrawMenu(Module1.MenuFromHandle(bar)));
		Assert.True(Module1.GetSubMenuAt((BCMenu*)Module1.MenuFromHandle(bar), 0) == menu);
		// The popup's item IDs are 32772 and 32773, then a separator with ID 0, then 32771. Item 3
		// of the data array at +8 holds the text S&top.
		Assert.Equal(new[] { 32772u, 32773u, 0u, 32771u }, new[] { 0, 1, 2, 3 }.Select(i => Module1.GetMenuItemID(popup, i)));
		var items = (MenuDataArray*)((nint)menu + 8);
		BCMenuData* stop = items->m_pData[3];
		Assert.Equal("S&top", new string(*(char**)stop));

		// WM_INITMENUPOPUP (MainFrameOnInitMenuPopup) marks the popup's items owner-drawn.
		*(uint*)((nint)stop + 4) &= ~0x100u;
		// The owner-draw bit was cleared just before, which shows that this message's handler sets
		// it, not the menu's creation.
		Module1.SendMessageA(h, 279u, (uint)popup, 0);
		Assert.Equal(0x100u, *(uint*)((nint)stop + 4) & 0x100u);
		// WM_MEASUREITEM and WM_DRAWITEM reach the popup's measure and DrawMenuItem.
		var mis = new tagMEASUREITEMSTRUCT { CtlType = 1, itemID = 32771, itemData = (uint)stop };
		Module1.SendMessageA(h, 44u, 0u, &mis);
		// The frame fills the struct the same way as measuring the item directly.
		Assert.Equal(Measure(menu, stop), new[] { mis.itemWidth, mis.itemHeight });
		var dis = new tagDRAWITEMSTRUCT { CtlType = 1, hwndItem = (int)popup, hDC = (int)Module1.CreateCompatibleDC(null), itemData = (uint)stop };
		Brushes.Clear();
		Module1.SendMessageA(h, 43u, 0u, &dis);
		// Any recorded brush shows that the draw request reached DrawMenuItem.
		Assert.NotEmpty(Brushes);
		// WM_MENUCHAR (MainFrameOnMenuChar): a shortcut letter of the popup executes its item (MNC_EXECUTE, index 3).
		Assert.Equal(0x20003, Module1.SendMessageA(h, 288u, 't' | (0x10u << 16), popup));

		// Resource 128 loads as a bitmap; 130 gives null.
		Assert.True(Module1.LoadSixteenColorBitmap(128) != null);
		Assert.True(Module1.LoadSixteenColorBitmap(130) == null);
	}

	[Fact]
	public void ColourAndBitmapHelpers()
	{
		// Lighten moves each channel toward 255 by the factor and truncates. Red 0x64 (100)
		// becomes 177 (0xB1), green 0xFF stays and blue 0 becomes 127 (0x7F). The high byte 0x01
		// is dropped.
		Assert.Equal(0x7FFFB1u, Module1.LightenColor(0x0100FF64, 0.5));
		// Darken scales each channel by 1 minus the factor: 0xC8 (200) goes to 150 (0x96), 0x80 to
		// 0x60 and 0xFF to 191 (0xBF).
		Assert.Equal(0xBF6096u, Module1.DarkenColor(0x01FF80C8, 0.25));
		// With a factor of 0 for lighten or 1.5 for darken the input comes back whole, high byte
		// included.
		Assert.Equal(0x01123456u, Module1.LightenColor(0x01123456, 0.0));
		Assert.Equal(0x01123456u, Module1.DarkenColor(0x01123456, 1.5));
		var header = new tagBITMAPINFOHEADER { biBitCount = 8, biClrUsed = 0x10005 };
		// Only the low word of biClrUsed counts, so 0x10005 gives 5.
		Assert.Equal(5, Module1.DibNumColors(&header));
		header.biClrUsed = 0;
		// With biClrUsed at 0 the count follows the bit depth, and 24 bits has no colour table.
		foreach (var (bits, colours) in new[] { (1, 2), (4, 16), (8, 256), (24, 0) })
		{
			header.biBitCount = (ushort)bits;
			Assert.Equal(colours, Module1.DibNumColors(&header));
		}
	}

	[Fact]
	public void MenuDataKeepsItsOwnCopyOfTheText()
	{
		char[] text = { 'A', 'b', '\0' };
		// SetMenuDataWideString keeps its own buffer: the pointer differs from the source, later
		// changes to the source don't show, and null clears the text pointer to null.
		var data = (BCMenuData*)Module1.@new(16u);
		fixed (char* s = text)
		{
			Module1.SetMenuDataWideString(data, s);
			Assert.True(*(char**)data != s);
		}
		text[0] = 'X';
		Assert.Equal("Ab", new string(*(char**)data));
		Module1.SetMenuDataWideString(data, null);
		Assert.True(*(char**)data == null);
	}

	/// <summary>
	/// Removes every queued message of one type for h (PeekMessageA flag 1) and returns how many
	/// there were.
	/// </summary>
	static int Take(HWND__* h, uint message, tagMSG* msg)
	{
		int n = 0;
		while (Module1.PeekMessageA(msg, h, message, message, 1u) != 0)
		{
			n++;
		}
		return n;
	}

	[Fact]
	public void SplitterPassesMenuMessagesToTheMainFrame()
	{
		// A main frame with a splitter as its child window; what the splitter forwards is seen in
		// the frame's message queue.
		var frame = Module1.ConstructMainFrame((CMainFrame*)Module1.@new(Module1.MainFrameSize));
		HWND__* hFrame = Module1.CreateWindowHandle((CWnd*)frame, null);
		HWND__* hSplitter = Module1.CreateWindowHandle((CWnd*)Module1.Splitter_CreateObject(), hFrame);
		var menu = (BCMenu*)Module1.CreateOwnerDrawMenu();
		const int hMenu = 0x4D454E55;
		*(int*)((nint)menu + 4) = hMenu;
		// The menu gets hMenu at +4 and a one-item data array at +8 holding &Edit.
		Module1.IntArraySetSize((IntArray*)((nint)menu + 8), 1, -1);
		BCMenuData* item = Item("&Edit");
		((MenuDataArray*)((nint)menu + 8))->m_pData[0] = item;
		tagMSG msg;
		// The system menu (bSysMenu 1) is left alone; the frame marks its own popup's items owner-drawn.
		foreach (int sys in new[] { 1, 0 })
		{
			// The splitter posts the message to the frame with wParam and lParam unchanged.
			// Dispatching it marks the item owner-drawn only when the high word of lParam is 0.
			Module1.SendMessageA(hSplitter, 279u, (uint)hMenu, 2 | (sys << 16));
			Assert.Equal(1, Module1.PeekMessageA(&msg, hFrame, 279u, 279u, 1u));
			Assert.Equal(((uint)hMenu, 2 | (sys << 16)), (msg.wParam, msg.lParam));
			Module1.DispatchMessageA(&msg);
			Assert.Equal(sys == 0 ? 0x100u : 0u, *(uint*)((nint)item + 4) & 0x100u);
		}
		// WM_MENUSELECT: forwarded while a menu is open and once when it closes, then dropped.
		Module1.SendMessageA(hSplitter, 287u, 0x00100005u, hMenu);
		// A select of item 5 with flags 0x10 while the menu is open arrives once, unchanged.
		// 0xFFFF0000 with a null menu signals closing and is forwarded the first time only.
		Assert.Equal(1, Take(hFrame, 287u, &msg));
		Assert.Equal((0x00100005u, hMenu), (msg.wParam, msg.lParam));
		Module1.SendMessageA(hSplitter, 287u, 0xFFFF0000u, 0);
		Assert.Equal(1, Take(hFrame, 287u, &msg));
		Module1.SendMessageA(hSplitter, 287u, 0xFFFF0000u, 0);
		Assert.Equal(0, Take(hFrame, 287u, &msg));
	}

	static COOExToolBar* NewBar()
	{
		// 272 bytes for the toolbar object; Send reads its window handle back from +32.
		var bar = Module1.ConstructOOExToolBar((COOExToolBar*)Module1.@new(272u));
		Module1.CreateWindowHandle((CWnd*)bar, null);
		return bar;
	}

	static int Send(COOExToolBar* bar, uint message, uint wParam = 0, void* lParam = null) => Module1.SendMessageA(*(int*)((nint)bar + 32), message, wParam, lParam);

	static (int, int) Layout(COOExToolBar* bar, int horizontal)
	{
		// CalcFixedLayout writes width and height into the caller's buffer and returns that same
		// pointer.
		int* size = stackalloc int[2];
		Assert.True(Module1.OOExToolBarCalcFixedLayout(bar, (CSize*)size, 0, horizontal) == size);
		return (size[0], size[1]);
	}

	[Fact]
	public void ToolbarShowsTextAndLaysOutItsButtons()
	{
		COOExToolBar* bar = NewBar();
		Assert.Equal(0, Send(bar, 1u));
		Assert.Equal(1, Send(bar, 1109u));
		// Adds the strings Open and Save, which become text indexes 0 and 1; the extra null ends
		// the list.
		fixed (byte* names = System.Text.Encoding.ASCII.GetBytes("Open\0Save\0\0"))
		{
			Send(bar, 1052u, 0u, names);
		}
		// Open (command 1, text 0), a separator, Save (command 2, text 1).
		var buttons = (int*)Module1.@new(60u);
		(buttons[1], buttons[2], buttons[4]) = (1, 4, 0);
		// Three 20-byte button records of five ints each: command at +4, state and style bytes at
		// +8, text index at +16. Shifting 1 by 8 puts style 1 into the second record, the
		// separator.
		buttons[7] = 1 << 8;
		(buttons[11], buttons[12], buttons[14]) = (2, 4, 1);
		Send(bar, 1044u, 3u, buttons);
		// Two buttons 23 wide on either side of the 8-wide separator, 22 high.
		Assert.Equal((23 + 8 + 23, 22), Layout(bar, 1));
		// Six image-list values at +228 with an 8-byte stride; setting +188 to 1 selects mode 1.
		for (int i = 0; i < 6; i++)
		{
			*(int*)((nint)bar + 228 + 8 * i) = 0x500 + i;
		}
		*(int*)((nint)bar + 188) = 1;
		Module1.OOExToolBarSetShowIconText(bar, true);
		// Each button widens by the longest text (4 × 7); image lists are those of mode 1.
		Assert.Equal((51 + 8 + 51, 22), Layout(bar, 1));
		// The vertical layout stacks the same pieces: 51 wide, heights 22, 8 and 22.
		Assert.Equal((51, 22 + 8 + 22), Layout(bar, 0));
		// In mode 1 the three queries return 0x503 to 0x505; back in mode 0 they return 0x500 to
		// 0x502.
		Assert.Equal((0x503, 0x504, 0x505), (Send(bar, 1077u), Send(bar, 1073u), Send(bar, 1079u)));
		*(int*)((nint)bar + 188) = 0;
		Module1.OOExToolBarSetShowIconText(bar, false);
		// Turning the text off brings the buttons back to 23 wide.
		Assert.Equal((23 + 8 + 23, 22), Layout(bar, 1));
		Assert.Equal((0x500, 0x501, 0x502), (Send(bar, 1077u), Send(bar, 1073u), Send(bar, 1079u)));
	}

	[Fact]
	public void DockedMarginsAndFloatingChanges()
	{
		COOExToolBar* bar = NewBar();
		// The style word at +128 decides what message 131 with wParam 1 writes into the rectangle:
		// 0x2000 gives (5,0,5,0), 0x1000 gives (0,5,0,5) and 0x2001 leaves it at zero.
		uint* style = (uint*)((nint)bar + 128);
		int* r = stackalloc int[4];
		var margins = new List<(int, int, int, int)>();
		foreach (uint s in new uint[] { 0x2000, 0x1000, 0x2001 })
		{
			*style = s;
			r[0] = r[1] = r[2] = r[3] = 0;
			Send(bar, 131u, 1u, r);
			margins.Add((r[0], r[1], r[2], r[3]));
		}
		Assert.Equal(new[] { (5, 0, 5, 0), (0, 5, 0, 5), (0, 0, 0, 0) }, margins);
		// WINDOWPOS flags (+24) get SWP_FRAMECHANGED only when the floating state changes.
		int* pos = stackalloc int[7];
		var reframed = new List<(int, byte)>();
		// The byte at +184 tracks the last floating state. Style 1 first sets it and adds 32 to
		// the flags, repeating style 1 adds nothing, and 0x2000 clears it and adds 32 again.
		// pos[6] is reset each time so every message's flags are seen fresh.
		foreach (uint s in new uint[] { 1, 1, 0x2000 })
		{
			*style = s;
			pos[6] = 0;
			Send(bar, 70u, 0u, pos);
			reframed.Add((pos[6], *(byte*)((nint)bar + 184)));
		}
		Assert.Equal(new[] { (32, (byte)1), (0, (byte)1), (32, (byte)0) }, reframed);
	}

	[Fact]
	public void CommandUiAndButtonStates()
	{
		COOExToolBar* bar = NewBar();
		// The command UI holds button index 2 at +8 and the toolbar at +20.
		var ui = (CCoolCmdUI*)Module1.@new(32u);
		*(int*)((nint)ui + 8) = 2;
		*(int*)((nint)ui + 20) = (int)bar;
		// Starts at 0x60008: style 8 in the low word and the state bits 0x20000 and 0x40000 above
		// it.
		Module1.ToolBarSetButtonStyle((CToolBar*)bar, 2, 0x60008u);
		var styles = new List<uint>();
		Module1.CoolCmdUIEnable(ui, 1);
		styles.Add(Module1.ToolBarGetButtonStyle((CToolBar*)bar, 2));
		Module1.CoolCmdUIEnable(ui, 0);
		styles.Add(Module1.ToolBarGetButtonStyle((CToolBar*)bar, 2));
		foreach (int check in new[] { 1, 2, 3 })
		{
			Module1.CoolCmdUISetCheck(ui, check);
			styles.Add(Module1.ToolBarGetButtonStyle((CToolBar*)bar, 2));
		}
		// Enabled drops the disabled bit; disabled drops pressed; checks 1 and 2 press or gray it.
		Assert.Equal(new uint[] { 0x20008, 0x40008, 0x60008, 0x140008, 0x40008 }, styles);
		// +24 of the command UI reads 1 after these calls.
		Assert.Equal(1, *(int*)((nint)ui + 24));
		// OOExToolBarGetButton reports TBSTATE_ENABLED (4) inverted.
		var buttons = (int*)Module1.@new(40u);
		(buttons[1], buttons[2], buttons[6]) = (1, 5, 2);
		// Two buttons: command 1 with state byte 5, and command 2 with state 0.
		Send(bar, 1044u, 2u, buttons);
		byte* got = stackalloc byte[20];
		Module1.OOExToolBarGetButton(bar, 0, (_TBBUTTON*)got);
		// State 5 reports 1 and state 0 reports 4, because bit 4 is inverted; the command ID sits
		// at +4.
		Assert.Equal(1, got[8]);
		Module1.OOExToolBarGetButton(bar, 1, (_TBBUTTON*)got);
		Assert.Equal(4, got[8]);
		Assert.Equal(2, got[4]);
	}
}
