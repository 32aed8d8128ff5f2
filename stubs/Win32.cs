// Stand-in: Win32 (window handles, messages, control states, GDI, resources, mmio RIFF files).
// Handles are small integers from one table (never 0). Windows keep the control state the callers
// read back; drawing calls succeed and draw nothing; mmio* work on real files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	private enum W32Kind { Window, Pen, Brush, Region, Dc, Module, File, Resource, Menu, Bitmap }

	/// <summary>One entry of the handle table.</summary>
	private sealed class W32Object
	{
		public W32Kind Kind;
		public nint Owner;              // the owning CWnd*, 0 for a plain control
		public int Parent, Id;
		public bool Disabled;
		public string ClassName = "Static";
		public string Text = "";
		public int SelStart, SelEnd;     // edit selection
		public readonly List<string> Items = new();
		public int CurSel = -1, Check, RangeLow, RangeHigh = 100, Pos;
		public readonly Dictionary<int, int> Children = new();   // control id -> handle
		public List<byte[]> Buttons;     // toolbar: 20-byte TBBUTTONs
		public readonly List<string> Strings = new();
		public readonly Dictionary<uint, int> ImageLists = new();
		public int ExtendedStyle;
		public FileStream File;
		public nint Data;                // resource: its bytes
		public int Size, Menu;           // resource: byte count; window: its menu
		public readonly List<W32MenuItem> MenuItems = new();
	}

	private sealed class W32Timer { public int Window; public uint Id, Elapse; public int Proc, Due; }

	private static readonly Dictionary<int, W32Object> W32Handles = new();
	private static readonly List<tagMSG> W32Queue = new();
	private static readonly List<W32Timer> W32Timers = new();
	private static int W32NextHandle = 0x100;
	private static int W32ModuleHandle;

	private static int W32New(W32Kind kind, W32Object obj = null)
	{
		obj ??= new W32Object();
		obj.Kind = kind;
		int handle = W32NextHandle++;
		W32Handles[handle] = obj;
		return handle;
	}

	private static W32Object W32Get(void* handle, W32Kind kind)
	{
		return W32Handles.TryGetValue((int)handle, out var obj) && obj.Kind == kind ? obj : null;
	}

	/// <summary>ANSI text, one char per byte (round-trips every byte).</summary>
	private static string W32Str(sbyte* text, int count = -1)
	{
		if (text == null)
		{
			return "";
		}
		if (count < 0)
		{
			count = 0;
			while (text[count] != 0)
			{
				count++;
			}
		}
		var chars = new char[count];
		for (int i = 0; i < count; i++)
		{
			chars[i] = (char)(byte)text[i];
		}
		return new string(chars);
	}

	/// <summary>Copies at most max - 1 chars and a terminator; returns the chars copied.</summary>
	private static int W32Copy(string text, sbyte* buffer, int max)
	{
		if (buffer == null || max <= 0)
		{
			return 0;
		}
		int count = Math.Min(text.Length, max - 1);
		for (int i = 0; i < count; i++)
		{
			buffer[i] = (sbyte)(byte)text[i];
		}
		buffer[count] = 0;
		return count;
	}

	// ---- windows ----

	/// <summary>A new window handle for a CWnd (its m_hWnd is set); a nonzero id registers it as
	/// the parent's dialog item.</summary>
	internal static HWND__* CreateWindowHandle(CWnd* owner, HWND__* parent, int id = 0)
	{
		var obj = new W32Object { Owner = (nint)owner, Parent = (int)parent, Id = id, ClassName = owner != null ? "AfxWnd42s" : "Static" };
		int handle = W32New(W32Kind.Window, obj);
		if (id != 0 && W32Get(parent, W32Kind.Window) is W32Object p)
		{
			p.Children[id] = handle;
		}
		if (owner != null)
		{
			owner->m_hWnd = (HWND__*)handle;
		}
		return (HWND__*)handle;
	}

	internal static CWnd* WindowFromHandle(HWND__* hWnd)
	{
		return (CWnd*)(W32Get(hWnd, W32Kind.Window)?.Owner ?? 0);
	}

	/// <summary>Sends WM_DESTROY, destroys the child windows, drops the window's timers and queued
	/// messages; the owner forgets the handle.</summary>
	internal static int DestroyWindow(HWND__* hWnd)
	{
		W32Object w = W32Get(hWnd, W32Kind.Window);
		if (w == null)
		{
			return 0;
		}
		SendMessageA(hWnd, 2u, 0u, 0);
		var children = new List<int>();
		foreach (var entry in W32Handles)
		{
			if (entry.Value.Kind == W32Kind.Window && entry.Value.Parent == (int)hWnd)
			{
				children.Add(entry.Key);
			}
		}
		foreach (int child in children)
		{
			DestroyWindow((HWND__*)child);
		}
		W32Handles.Remove((int)hWnd);
		if (W32Get((void*)w.Parent, W32Kind.Window) is W32Object p && w.Id != 0)
		{
			p.Children.Remove(w.Id);
		}
		W32Queue.RemoveAll(m => m.hwnd == hWnd);
		W32Timers.RemoveAll(t => t.Window == (int)hWnd);
		if (w.Owner != 0 && ((CWnd*)w.Owner)->m_hWnd == hWnd)
		{
			((CWnd*)w.Owner)->m_hWnd = null;
		}
		return 1;
	}

	/// <summary>The dialog's control with this id, made on first use (null for an invalid dialog).</summary>
	internal static HWND__* GetDlgItem(HWND__* hDlg, int nIDDlgItem)
	{
		W32Object dlg = W32Get(hDlg, W32Kind.Window);
		if (dlg == null)
		{
			return null;
		}
		if (!dlg.Children.TryGetValue(nIDDlgItem, out int handle))
		{
			handle = (int)CreateWindowHandle(null, hDlg, nIDDlgItem);
		}
		return (HWND__*)handle;
	}

	internal static HWND__* GetParent(HWND__* hWnd)
	{
		W32Object w = W32Get(hWnd, W32Kind.Window);
		return w != null && W32Get((void*)w.Parent, W32Kind.Window) != null ? (HWND__*)w.Parent : null;
	}

	internal static int SetWindowTextA(HWND__* hWnd, sbyte* lpString)
	{
		return SendMessageA(hWnd, 12u, 0u, lpString) != 0 ? 1 : 0;
	}

	internal static int GetWindowTextA(HWND__* hWnd, sbyte* lpString, int nMaxCount)
	{
		return SendMessageA(hWnd, 13u, (uint)nMaxCount, lpString);
	}

	/// <summary>Returns nonzero when the window was disabled before; WM_ENABLE goes out on a change.</summary>
	internal static int EnableWindow(HWND__* hWnd, int bEnable)
	{
		W32Object w = W32Get(hWnd, W32Kind.Window);
		if (w == null)
		{
			return 0;
		}
		bool wasDisabled = w.Disabled;
		w.Disabled = bEnable == 0;
		if (wasDisabled != w.Disabled)
		{
			SendMessageA(hWnd, 10u, (uint)(bEnable != 0 ? 1 : 0), 0);
		}
		return wasDisabled ? 1 : 0;
	}

	internal static int GetClassNameA(HWND__* hWnd, sbyte* lpClassName, int nMaxCount)
	{
		W32Object w = W32Get(hWnd, W32Kind.Window);
		return w == null ? 0 : W32Copy(w.ClassName, lpClassName, nMaxCount);
	}

	/// <summary>Nothing is painted, so there is nothing to repaint.</summary>
	internal static int InvalidateRect(HWND__* hWnd, tagRECT* lpRect, int bErase)
	{
		return hWnd == null || W32Get(hWnd, W32Kind.Window) != null ? 1 : 0;
	}
	internal static int InvalidateRect(int hWnd, tagRECT* lpRect, int bErase) => InvalidateRect((HWND__*)hWnd, lpRect, bErase);

	// ---- messages ----

	/// <summary>Offers the message to the owning CWnd's message map first, else the control state
	/// answers it.</summary>
	internal static int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		W32Object w = W32Get(hWnd, W32Kind.Window);
		if (w == null)
		{
			return 0;
		}
		if (w.Owner != 0)
		{
			int result = 0;
			if (AfxCallWndProc((CWnd*)w.Owner, Msg, wParam, lParam, &result) != 0)
			{
				return result;
			}
		}
		return W32ControlMessage(w, Msg, wParam, lParam);
	}
	internal static int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, void* lParam) => SendMessageA(hWnd, Msg, wParam, (int)lParam);
	internal static int SendMessageA(int hWnd, uint Msg, uint wParam, int lParam) => SendMessageA((HWND__*)hWnd, Msg, wParam, lParam);
	internal static int SendMessageA(int hWnd, uint Msg, uint wParam, void* lParam) => SendMessageA((HWND__*)hWnd, Msg, wParam, (int)lParam);

	private static int W32ControlMessage(W32Object w, uint msg, uint wParam, int lParam)
	{
		switch (msg)
		{
		case 12: // WM_SETTEXT
			w.Text = W32Str((sbyte*)lParam);
			w.SelStart = w.SelEnd = 0;
			return 1;
		case 13: // WM_GETTEXT
			return W32Copy(w.Text, (sbyte*)lParam, (int)wParam);
		case 14: // WM_GETTEXTLENGTH
			return w.Text.Length;
		case 176: // EM_GETSEL
			if (wParam != 0) *(int*)wParam = w.SelStart;
			if (lParam != 0) *(int*)lParam = w.SelEnd;
			return (w.SelEnd << 16) | (w.SelStart & 0xFFFF);
		case 177: // EM_SETSEL: start -1 removes the selection, end -1 is the end of the text
		{
			int start = (int)wParam, end = lParam;
			if (start == -1)
			{
				w.SelStart = w.SelEnd;
				return 1;
			}
			end = end < 0 || end > w.Text.Length ? w.Text.Length : end;
			start = Math.Min(Math.Max(start, 0), w.Text.Length);
			w.SelStart = Math.Min(start, end);
			w.SelEnd = Math.Max(start, end);
			return 1;
		}
		case 186: // EM_GETLINECOUNT
			return w.Text.Split('\n').Length;
		case 194: // EM_REPLACESEL
		case 771: // WM_CLEAR
		{
			string insert = msg == 194 ? W32Str((sbyte*)lParam) : "";
			w.Text = w.Text.Substring(0, w.SelStart) + insert + w.Text.Substring(w.SelEnd);
			w.SelStart = w.SelEnd = w.SelStart + insert.Length;
			return msg == 194 ? 0 : 1;
		}
		case 240: // BM_GETCHECK
			return w.Check;
		case 241: // BM_SETCHECK
			w.Check = (int)wParam;
			return 0;
		case 323: // CB_ADDSTRING
			w.Items.Add(W32Str((sbyte*)lParam));
			return w.Items.Count - 1;
		case 326: // CB_GETCOUNT
			return w.Items.Count;
		case 327: // CB_GETCURSEL
			return w.CurSel;
		case 328: // CB_GETLBTEXT
			return (int)wParam < w.Items.Count ? W32Copy(w.Items[(int)wParam], (sbyte*)lParam, int.MaxValue) : -1;
		case 329: // CB_GETLBTEXTLEN
			return (int)wParam < w.Items.Count ? w.Items[(int)wParam].Length : -1;
		case 331: // CB_RESETCONTENT
			w.Items.Clear();
			w.CurSel = -1;
			w.Text = "";
			return 1;
		case 333: // CB_SELECTSTRING: case-insensitive prefix, after the start index, wrapping
		{
			string prefix = W32Str((sbyte*)lParam);
			int count = w.Items.Count;
			for (int n = 1; n <= count; n++)
			{
				int index = ((wParam == uint.MaxValue ? -1 : (int)wParam) + n + count) % count;
				if (w.Items[index].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					w.CurSel = index;
					w.Text = w.Items[index];
					return index;
				}
			}
			return -1;
		}
		case 334: // CB_SETCURSEL
			if ((int)wParam < 0 || (int)wParam >= w.Items.Count)
			{
				w.CurSel = -1;
				w.Text = "";
				return -1;
			}
			w.CurSel = (int)wParam;
			w.Text = w.Items[w.CurSel];
			return w.CurSel;
		case 1025: // PBM_SETRANGE: previous range, low word low bound
		{
			int previous = (w.RangeHigh << 16) | (w.RangeLow & 0xFFFF);
			w.RangeLow = (short)lParam;
			w.RangeHigh = (short)(lParam >> 16);
			w.Pos = Math.Min(Math.Max(w.Pos, w.RangeLow), w.RangeHigh);
			return previous;
		}
		case 1026: // PBM_SETPOS: previous position
		{
			int previous = w.Pos;
			w.Pos = Math.Min(Math.Max((int)wParam, w.RangeLow), w.RangeHigh);
			return previous;
		}
		case 1032: // PBM_GETPOS
			return w.Pos;
		}
		return msg >= 1041 && msg <= 1109 ? W32ToolbarMessage(w, msg, wParam, lParam) : 0;
	}

	/// <summary>Toolbar messages on a list of 20-byte TBBUTTONs (command +4, state +8, style +9,
	/// string +16).</summary>
	private static int W32ToolbarMessage(W32Object w, uint msg, uint wParam, int lParam)
	{
		var buttons = w.Buttons ??= new List<byte[]>();
		int byCommand = buttons.FindIndex(b => BitConverter.ToInt32(b, 4) == (int)wParam);
		switch (msg)
		{
		case 1041: // TB_SETSTATE
			if (byCommand < 0) return 0;
			buttons[byCommand][8] = (byte)lParam;
			return 1;
		case 1042: // TB_GETSTATE
			return byCommand < 0 ? -1 : buttons[byCommand][8];
		case 1044: // TB_ADDBUTTONSA
		case 1045: // TB_INSERTBUTTONA
		{
			int count = msg == 1044 ? (int)wParam : 1;
			int at = msg == 1044 || (int)wParam < 0 || (int)wParam > buttons.Count ? buttons.Count : (int)wParam;
			for (int i = 0; i < count; i++)
			{
				var button = new byte[20];
				Marshal.Copy((IntPtr)(lParam + 20 * i), button, 0, 20);
				buttons.Insert(at + i, button);
			}
			return 1;
		}
		case 1046: // TB_DELETEBUTTON
			if (wParam >= (uint)buttons.Count) return 0;
			buttons.RemoveAt((int)wParam);
			return 1;
		case 1047: // TB_GETBUTTON
			if (wParam >= (uint)buttons.Count) return 0;
			Marshal.Copy(buttons[(int)wParam], 0, (IntPtr)lParam, 20);
			return 1;
		case 1048: // TB_BUTTONCOUNT
			return buttons.Count;
		case 1049: // TB_COMMANDTOINDEX
			return byCommand;
		case 1052: // TB_ADDSTRINGA: from a resource (none exist) or a double-zero-ended list
		{
			if (wParam != 0) return -1;
			int first = w.Strings.Count;
			for (sbyte* s = (sbyte*)lParam; s != null && *s != 0; s += w.Strings[w.Strings.Count - 1].Length + 1)
			{
				w.Strings.Add(W32Str(s));
			}
			return first;
		}
		case 1055: // TB_SETBUTTONSIZE
		case 1084: // TB_SETMAXTEXTROWS
			return 1;
		case 1069: // TB_GETBUTTONTEXTA: iString is an index into the strings or a text pointer
		{
			if (byCommand < 0) return -1;
			int str = BitConverter.ToInt32(buttons[byCommand], 16);
			string text = str >= 0 && str < w.Strings.Count ? w.Strings[str] : str >= 0x10000 ? W32Str((sbyte*)str) : null;
			if (text == null) return -1;
			return lParam == 0 ? text.Length : W32Copy(text, (sbyte*)lParam, int.MaxValue);
		}
		case 1072: // TB_SETIMAGELIST
		case 1076: // TB_SETHOTIMAGELIST
		case 1078: // TB_SETDISABLEDIMAGELIST
		{
			w.ImageLists.TryGetValue(msg, out int previous);
			w.ImageLists[msg] = lParam;
			return previous;
		}
		case 1073: // TB_GETIMAGELIST
		case 1077: // TB_GETHOTIMAGELIST
		case 1079: // TB_GETDISABLEDIMAGELIST
			return w.ImageLists.TryGetValue(msg - 1, out int list) ? list : 0;
		case 1108: // TB_SETEXTENDEDSTYLE: wParam masks the bits (0 = all)
		{
			int previous = w.ExtendedStyle;
			int mask = wParam == 0 ? -1 : (int)wParam;
			w.ExtendedStyle = (previous & ~mask) | (lParam & mask);
			return previous;
		}
		case 1109: // TB_GETEXTENDEDSTYLE
			return w.ExtendedStyle;
		}
		return 0;
	}

	/// <summary>Queues the message (a null window posts a thread message); 0 for an invalid window.</summary>
	internal static int PostMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		if (hWnd != null && W32Get(hWnd, W32Kind.Window) == null)
		{
			return 0;
		}
		W32Queue.Add(new tagMSG { hwnd = hWnd, message = Msg, wParam = wParam, lParam = lParam, time = (uint)Environment.TickCount });
		return 1;
	}
	internal static int PostMessageA(int hWnd, uint Msg, void* wParam, int lParam) => PostMessageA((HWND__*)hWnd, Msg, (uint)wParam, lParam);
	internal static int PostMessageA(int hWnd, uint Msg, uint wParam, void* lParam) => PostMessageA((HWND__*)hWnd, Msg, wParam, (int)lParam);

	private static bool W32MessageMatches(HWND__* msgWnd, uint message, HWND__* filter, uint min, uint max)
	{
		if (min != 0 || max != 0)
		{
			if (message < min || message > max)
			{
				return false;
			}
		}
		if (filter == null)
		{
			return true;
		}
		if ((int)filter == -1)
		{
			return msgWnd == null;
		}
		// The window or one of its descendants.
		for (int h = (int)msgWnd; h != 0; h = W32Handles.TryGetValue(h, out var w) ? w.Parent : 0)
		{
			if (h == (int)filter)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>1 when a posted message (or else a due WM_TIMER) is there; remove 1 (PM_REMOVE)
	/// takes it.</summary>
	internal static int PeekMessageA(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg)
	{
		for (int i = 0; i < W32Queue.Count; i++)
		{
			tagMSG m = W32Queue[i];
			if (W32MessageMatches(m.hwnd, m.message, hWnd, wMsgFilterMin, wMsgFilterMax))
			{
				*lpMsg = m;
				if ((wRemoveMsg & 1) != 0)
				{
					W32Queue.RemoveAt(i);
				}
				return 1;
			}
		}
		int now = Environment.TickCount;
		foreach (W32Timer t in W32Timers)
		{
			if (now - t.Due >= 0 && W32MessageMatches((HWND__*)t.Window, 275u, hWnd, wMsgFilterMin, wMsgFilterMax))
			{
				*lpMsg = new tagMSG { hwnd = (HWND__*)t.Window, message = 275u, wParam = t.Id, lParam = t.Proc, time = (uint)now };
				if ((wRemoveMsg & 1) != 0)
				{
					t.Due = now + (int)t.Elapse;
				}
				return 1;
			}
		}
		return 0;
	}

	/// <summary>Sends the message to its window (thread messages go nowhere).</summary>
	internal static int DispatchMessageA(tagMSG* lpMsg)
	{
		return lpMsg == null || lpMsg->hwnd == null ? 0 : SendMessageA(lpMsg->hwnd, lpMsg->message, lpMsg->wParam, lpMsg->lParam);
	}

	/// <summary>WM_TIMER comes through PeekMessageA once the time has passed; returns the id.</summary>
	internal static uint SetTimer(HWND__* hWnd, uint nIDEvent, uint uElapse, void* lpTimerFunc)
	{
		if (hWnd != null && W32Get(hWnd, W32Kind.Window) == null)
		{
			return 0;
		}
		if (hWnd == null)
		{
			nIDEvent = (uint)W32NextHandle++;
		}
		W32Timers.RemoveAll(t => t.Window == (int)hWnd && t.Id == nIDEvent);
		W32Timers.Add(new W32Timer { Window = (int)hWnd, Id = nIDEvent, Elapse = uElapse, Proc = (int)lpTimerFunc, Due = Environment.TickCount + (int)uElapse });
		return nIDEvent;
	}
	internal static uint SetTimer(int hWnd, uint nIDEvent, uint uElapse, int lpTimerFunc) => SetTimer((HWND__*)hWnd, nIDEvent, uElapse, (void*)lpTimerFunc);

	// ---- GDI: objects get handles, drawing draws nothing ----

	internal static HGDIOBJ__* CreatePen(int iStyle, int cWidth, uint color) => (HGDIOBJ__*)W32New(W32Kind.Pen);
	internal static HBRUSH__* CreateSolidBrush(uint color) => (HBRUSH__*)W32New(W32Kind.Brush);
	internal static HGDIOBJ__* CreateRectRgnIndirect(tagRECT* lprect) => lprect == null ? null : (HGDIOBJ__*)W32New(W32Kind.Region);
	internal static HDC__* CreateCompatibleDC(HDC__* hdc) => (HDC__*)W32New(W32Kind.Dc);

	/// <summary>A 32-bit 1024×768 display at 96 dpi; 0 for other indexes.</summary>
	internal static int GetDeviceCaps(HDC__* hdc, int index)
	{
		switch (index)
		{
		case 2: return 1;        // TECHNOLOGY: DT_RASDISPLAY
		case 4: return 271;      // HORZSIZE (mm)
		case 6: return 203;      // VERTSIZE (mm)
		case 8: return 1024;     // HORZRES
		case 10: return 768;     // VERTRES
		case 12: return 32;      // BITSPIXEL
		case 14: return 1;       // PLANES
		case 24: return -1;      // NUMCOLORS
		case 38: return 0x2A89;  // RASTERCAPS: BITBLT, BITMAP64, DI_BITMAP, DIBTODEV, STRETCHBLT, STRETCHDIB (no PALETTE)
		case 88: return 96;      // LOGPIXELSX
		case 90: return 96;      // LOGPIXELSY
		}
		return 0;
	}

	internal static int GetBkMode(HDC__* hdc) => hdc == null ? 0 : 2;   // OPAQUE

	/// <summary>A fixed 16-pixel font, 7 pixels average width.</summary>
	internal static int GetTextMetricsA(HDC__* hdc, tagTEXTMETRICA* lptm)
	{
		if (hdc == null || lptm == null)
		{
			return 0;
		}
		var m = (int*)lptm;
		for (int i = 0; i < 14; i++)
		{
			m[i] = 0;
		}
		m[0] = 16;   // tmHeight
		m[1] = 13;   // tmAscent
		m[2] = 3;    // tmDescent
		m[3] = 3;    // tmInternalLeading
		m[5] = 7;    // tmAveCharWidth
		m[6] = 14;   // tmMaxCharWidth
		m[7] = 400;  // tmWeight
		m[9] = 96;   // tmDigitizedAspectX
		m[10] = 96;  // tmDigitizedAspectY
		var b = (byte*)lptm + 44;
		b[0] = 0x20; b[1] = 0xFF; b[2] = 0x1F; b[3] = 0x20;  // first, last, default, break char
		b[7] = 0x20 | 0x06;                                     // FF_SWISS | TMPF_VECTOR | TMPF_TRUETYPE
		return 1;
	}

	/// <summary>The text's extent at 7 px per char and 16 px per line.</summary>
	private static void W32TextExtent(sbyte* text, int count, bool singleLine, out int width, out int height)
	{
		string s = W32Str(text, count).Replace("\r", "");
		string[] lines = singleLine ? new[] { s.Replace("\n", "") } : s.Split('\n');
		width = 0;
		foreach (string line in lines)
		{
			width = Math.Max(width, 7 * line.Length);
		}
		height = 16 * lines.Length;
	}

	/// <summary>Returns the text height; DT_CALCRECT (0x400) sets the rect to the text's extent.</summary>
	internal static int DrawTextA(HDC__* hdc, sbyte* lpchText, int cchText, tagRECT* lprc, uint format)
	{
		if (hdc == null || lprc == null)
		{
			return 0;
		}
		W32TextExtent(lpchText, cchText, (format & 0x20) != 0, out int width, out int height);
		if ((format & 0x400) != 0)
		{
			lprc->right = lprc->left + width;
			lprc->bottom = lprc->top + height;
		}
		return height;
	}

	internal static int DrawTextExA(HDC__* hdc, sbyte* lpchText, int cchText, tagRECT* lprc, uint format, tagDRAWTEXTPARAMS* lpdtp)
	{
		return DrawTextA(hdc, lpchText, cchText, lprc, format);
	}

	/// <summary>Returns the extent (height high word, width low word); tabs go to the next stop
	/// (every 8 chars, one interval, or the listed positions).</summary>
	internal static int TabbedTextOutA(HDC__* hdc, int x, int y, sbyte* lpString, int chCount, int nTabPositions, int* lpnTabStopPositions, int nTabOrigin)
	{
		if (hdc == null)
		{
			return 0;
		}
		int width = 0;
		int interval = nTabPositions == 1 && lpnTabStopPositions != null && lpnTabStopPositions[0] > 0 ? lpnTabStopPositions[0] : 56;
		for (int i = 0; i < chCount; i++)
		{
			if (lpString[i] != '\t')
			{
				width += 7;
				continue;
			}
			int at = x + width - nTabOrigin, stop = -1;
			for (int k = 0; nTabPositions > 1 && lpnTabStopPositions != null && k < nTabPositions; k++)
			{
				if (lpnTabStopPositions[k] > at)
				{
					stop = lpnTabStopPositions[k];
					break;
				}
			}
			width = (stop >= 0 ? stop : (at / interval + 1) * interval) + nTabOrigin - x;
		}
		return (16 << 16) | (width & 0xFFFF);
	}

	internal static int TextOutA(HDC__* hdc, int x, int y, sbyte* lpString, int c) => hdc == null ? 0 : 1;
	internal static int ExtTextOutA(HDC__* hdc, int x, int y, uint options, tagRECT* lprect, sbyte* lpString, uint c, int* lpDx) => hdc == null ? 0 : 1;
	internal static int BitBlt(HDC__* hdc, int x, int y, int cx, int cy, HDC__* hdcSrc, int x1, int y1, uint rop) => hdc == null ? 0 : 1;
	internal static int DrawEdge(HDC__* hdc, tagRECT* qrc, uint edge, uint grfFlags) => hdc == null || qrc == null ? 0 : 1;
	internal static int FillRect(HDC__* hDC, tagRECT* lprc, HBRUSH__* hbr) => hDC == null || lprc == null ? 0 : 1;
	internal static int FrameRect(HDC__* hDC, tagRECT* lprc, HBRUSH__* hbr) => hDC == null || lprc == null ? 0 : 1;
	internal static int PtVisible(HDC__* hdc, int x, int y) => hdc == null ? 0 : 1;
	internal static int RectVisible(HDC__* hdc, tagRECT* lprect) => hdc == null || lprect == null ? 0 : 1;

	/// <summary>No printer escapes are supported (0, as Windows for an unknown escape).</summary>
	internal static int Escape(HDC__* hdc, int iEscape, int cjIn, sbyte* pvIn, void* pvOut) => 0;

	internal static int SetRect(tagRECT* lprc, int xLeft, int yTop, int xRight, int yBottom)
	{
		if (lprc == null)
		{
			return 0;
		}
		*lprc = new tagRECT { left = xLeft, top = yTop, right = xRight, bottom = yBottom };
		return 1;
	}

	internal static int CopyRect(tagRECT* lprcDst, tagRECT* lprcSrc)
	{
		if (lprcDst == null || lprcSrc == null)
		{
			return 0;
		}
		*lprcDst = *lprcSrc;
		return 1;
	}

	// ---- resources (the loader is in stubs/Resources.cs) ----

	/// <summary>The module's instance handle (the only resource module).</summary>
	internal static HINSTANCE__* AfxFindResourceHandle(sbyte* lpszName, uint lpszType)
	{
		if (W32ModuleHandle == 0)
		{
			W32ModuleHandle = W32New(W32Kind.Module);
		}
		return (HINSTANCE__*)W32ModuleHandle;
	}

	// ---- mmio: RIFF files ----

	private const uint MmioRiff = 0x46464952, MmioList = 0x5453494C;   // "RIFF", "LIST"
	private const uint MmioDirty = 0x10000000;

	private static FileStream W32File(HMMIO__* hmmio) => W32Get(hmmio, W32Kind.File)?.File;

	/// <summary>MMIO_READ 0, MMIO_WRITE 1, MMIO_READWRITE 2, MMIO_CREATE 0x1000 (create or truncate).
	/// Null on failure, with the error in the MMIOINFO's wErrorRet (+12).</summary>
	internal static HMMIO__* mmioOpen(sbyte* pszFileName, void* pmmioinfo, uint fdwOpen)
	{
		uint error = 0;
		HMMIO__* handle = null;
		try
		{
			FileAccess access = (fdwOpen & 3) switch { 1 => FileAccess.Write, 2 => FileAccess.ReadWrite, _ => FileAccess.Read };
			bool create = (fdwOpen & 0x1000) != 0;
			var stream = new FileStream(Marshal.PtrToStringAnsi((IntPtr)pszFileName), create ? FileMode.Create : FileMode.Open,
				create && access == FileAccess.Read ? FileAccess.ReadWrite : access, FileShare.Read);
			handle = (HMMIO__*)W32New(W32Kind.File, new W32Object { File = stream });
		}
		catch (FileNotFoundException) { error = 257; }      // MMIOERR_FILENOTFOUND
		catch (DirectoryNotFoundException) { error = 267; } // MMIOERR_PATHNOTFOUND
		catch (UnauthorizedAccessException) { error = 268; } // MMIOERR_ACCESSDENIED
		catch (Exception) { error = 259; }                  // MMIOERR_CANNOTOPEN
		if (pmmioinfo != null)
		{
			*(uint*)((nint)pmmioinfo + 12) = error;
		}
		return handle;
	}

	internal static uint mmioClose(HMMIO__* hmmio, uint fuClose)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null)
		{
			return 5;   // MMSYSERR_INVALHANDLE
		}
		W32Handles.Remove((int)hmmio);
		try
		{
			stream.Dispose();
			return 0;
		}
		catch (IOException)
		{
			return 260;   // MMIOERR_CANNOTCLOSE
		}
	}

	/// <summary>The bytes read (0 at the end), -1 on error.</summary>
	internal static int mmioRead(HMMIO__* hmmio, sbyte* pch, int cch)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null || cch < 0 || !stream.CanRead)
		{
			return -1;
		}
		try
		{
			var buffer = new byte[cch];
			int total = 0, n;
			while (total < cch && (n = stream.Read(buffer, total, cch - total)) > 0)
			{
				total += n;
			}
			Marshal.Copy(buffer, 0, (IntPtr)pch, total);
			return total;
		}
		catch (IOException)
		{
			return -1;
		}
	}

	/// <summary>The bytes written, -1 on error.</summary>
	internal static int mmioWrite(HMMIO__* hmmio, sbyte* pch, int cch)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null || cch < 0 || !stream.CanWrite)
		{
			return -1;
		}
		try
		{
			var buffer = new byte[cch];
			Marshal.Copy((IntPtr)pch, buffer, 0, cch);
			stream.Write(buffer, 0, cch);
			return cch;
		}
		catch (IOException)
		{
			return -1;
		}
	}

	/// <summary>SEEK_SET 0, SEEK_CUR 1, SEEK_END 2; the new position or -1.</summary>
	internal static int mmioSeek(HMMIO__* hmmio, int lOffset, int iOrigin)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null || iOrigin < 0 || iOrigin > 2)
		{
			return -1;
		}
		long position = lOffset + (iOrigin == 1 ? stream.Position : iOrigin == 2 ? stream.Length : 0);
		if (position < 0 || position > int.MaxValue)
		{
			return -1;
		}
		stream.Position = position;
		return (int)position;
	}

	internal static uint mmioFlush(HMMIO__* hmmio, uint fuFlush)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null)
		{
			return 5;
		}
		try
		{
			stream.Flush();
			return 0;
		}
		catch (IOException)
		{
			return 262;   // MMIOERR_CANNOTWRITE
		}
	}

	private static bool W32WriteUInt(FileStream stream, uint value)
	{
		try
		{
			stream.Write(BitConverter.GetBytes(value), 0, 4);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>Writes the chunk header (MMIO_CREATERIFF 0x20 / MMIO_CREATELIST 0x40 set the id and
	/// add the form type) with the given cksize; dwDataOffset is after the 8-byte header and the
	/// chunk is marked MMIO_DIRTY so mmioAscend fixes the size.</summary>
	internal static uint mmioCreateChunk(HMMIO__* hmmio, _MMCKINFO* pmmcki, uint fuCreate)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null)
		{
			return 5;
		}
		if (pmmcki == null)
		{
			return 11;   // MMSYSERR_INVALPARAM
		}
		if (!stream.CanWrite)
		{
			return 262;
		}
		if ((fuCreate & 0x20) != 0) pmmcki->ckid = MmioRiff;
		if ((fuCreate & 0x40) != 0) pmmcki->ckid = MmioList;
		pmmcki->dwDataOffset = (uint)stream.Position + 8;
		pmmcki->dwFlags = MmioDirty;
		bool list = pmmcki->ckid == MmioRiff || pmmcki->ckid == MmioList;
		if (!W32WriteUInt(stream, pmmcki->ckid) || !W32WriteUInt(stream, pmmcki->cksize) || (list && !W32WriteUInt(stream, pmmcki->fccType)))
		{
			return 262;
		}
		return 0;
	}

	/// <summary>Leaves the chunk: when it is MMIO_DIRTY the size becomes the bytes up to the current
	/// position (patched in the header when it differs, an odd size padded with a zero byte); then
	/// the position goes past the (even-padded) chunk.</summary>
	internal static uint mmioAscend(HMMIO__* hmmio, _MMCKINFO* pmmcki, uint fuAscend)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null)
		{
			return 5;
		}
		if (pmmcki == null)
		{
			return 11;
		}
		try
		{
			if ((pmmcki->dwFlags & MmioDirty) != 0)
			{
				uint size = (uint)(stream.Position - pmmcki->dwDataOffset);
				if ((size & 1) != 0)
				{
					stream.WriteByte(0);
				}
				if (size != pmmcki->cksize)
				{
					pmmcki->cksize = size;
					stream.Position = pmmcki->dwDataOffset - 4;
					stream.Write(BitConverter.GetBytes(size), 0, 4);
				}
				pmmcki->dwFlags = 0;
			}
			stream.Position = pmmcki->dwDataOffset + ((pmmcki->cksize + 1L) & ~1L);
			return 0;
		}
		catch (Exception)
		{
			return 262;
		}
	}

	/// <summary>Reads the chunk at the current position or, with MMIO_FINDCHUNK 0x10 / MMIO_FINDRIFF
	/// 0x20 / MMIO_FINDLIST 0x40, searches from the current position up to the parent's end (or
	/// the file's). Found: the position is at the data (after the form type of a RIFF/LIST).
	/// Not found: MMIOERR_CHUNKNOTFOUND (265), the position unchanged.</summary>
	internal static uint mmioDescend(HMMIO__* hmmio, _MMCKINFO* pmmcki, _MMCKINFO* pmmckiParent, uint fuDescend)
	{
		FileStream stream = W32File(hmmio);
		if (stream == null)
		{
			return 5;
		}
		if (pmmcki == null)
		{
			return 11;
		}
		long start = stream.Position;
		long end = pmmckiParent != null ? (long)pmmckiParent->dwDataOffset + pmmckiParent->cksize : long.MaxValue;
		uint wantId = (fuDescend & 0x20) != 0 ? MmioRiff : (fuDescend & 0x40) != 0 ? MmioList : pmmcki->ckid;
		uint wantType = pmmcki->fccType;
		var header = new byte[12];
		for (long position = start; position + 8 <= end; )
		{
			stream.Position = position;
			int n = stream.Read(header, 0, 12);
			if (n < 8)
			{
				break;
			}
			uint id = BitConverter.ToUInt32(header, 0), size = BitConverter.ToUInt32(header, 4);
			bool list = id == MmioRiff || id == MmioList;
			uint type = list && n == 12 ? BitConverter.ToUInt32(header, 8) : 0;
			bool match = (fuDescend & 0x70) == 0
				|| (id == wantId && ((fuDescend & 0x60) == 0 || (list && (wantType == 0 || type == wantType))));
			if (match)
			{
				pmmcki->ckid = id;
				pmmcki->cksize = size;
				pmmcki->fccType = type;
				pmmcki->dwDataOffset = (uint)position + 8;
				pmmcki->dwFlags = 0;
				stream.Position = position + (list ? 12 : 8);
				return 0;
			}
			position += 8 + ((size + 1L) & ~1L);
		}
		stream.Position = start;
		return 265;
	}
}
