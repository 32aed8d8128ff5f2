/*
 * Tests of the dialogs, the message box, the print dialog and the fader window. Each test first
 * configures the application object through App, setting its theme flag, fade flag and fade time
 * at fixed offsets. Dialogs are given real windows by CreateWindowHandle and initialised by
 * calling OnInitDialog through the object's function table. They are then driven with window
 * messages and checked through the modal result at offset 60 and whether the window handle was
 * cleared. Faders are counted as windows created during an action, using the window counter that
 * CreateWindowHandle returns.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Calibration, dialogs and fading.</summary>
public unsafe class DialogTests
{
	/// <summary>The current application (made once), with fading (20 ms) and themes on or off.</summary>
	static CWinApp* App(bool fade, bool themes = false)
	{
		// The current application pointer sits 4 bytes into the module state. The app object is
		// constructed only when it is missing or not the current one.
		var current = (CWinApp**)((nint)Module1.AfxGetModuleState() + 4);
		if (Module1.DspAppObject == null || *current != (CWinApp*)Module1.DspAppObject)
		{
			Module1.ConstructDspAppObject();
		}
		// Offsets 388, 392 and 396 hold the themes flag, the fade flag and the fade time.
		nint app = (nint)(*current);
		*(int*)(app + 388) = themes ? 1 : 0;
		*(int*)(app + 392) = fade ? 1 : 0;
		*(int*)(app + 396) = 20;
		return (CWinApp*)app;
	}

	static HWND__* H(void* wnd) => ((CWnd*)wnd)->m_hWnd;

	static void* Window(void* wnd, HWND__* parent = null)
	{
		Module1.CreateWindowHandle((CWnd*)wnd, parent);
		return wnd;
	}

	/// <summary>OnInitDialog through the class table, as DialogDoModal calls it.</summary>
	static int Init(void* dlg) => ((delegate*<void*, int>)(*(void***)dlg)[Module1.VtOnInitDialog])(dlg);

	/// <summary>The windows made while the action ran (each fade makes one).</summary>
	static int Windows(Action action)
	{
		// A call with null arguments returns the window count and makes a window of its own. The
		// minus one removes the second probe, so only the action's windows are counted.
		int before = (int)Module1.CreateWindowHandle(null, null);
		action();
		return (int)Module1.CreateWindowHandle(null, null) - before - 1;
	}

	/// <summary>Sends the message (WM_COMMAND id by default) to the window; returns the faders made.</summary>
	static int Send(void* wnd, uint id, uint msg = 273u)
	{
		nint h = (nint)H(wnd);
		return Windows(() => Module1.SendMessageA((HWND__*)h, msg, id, 0));
	}

	/// <summary>
	/// The modal result, which stays 0 while the dialog has not ended.
	/// </summary>
	static int Result(void* dlg) => *(int*)((nint)dlg + 60);

	static HWND__* Item(void* dlg, int id) => Module1.GetDlgItem(H(dlg), id);

	static string Text(void* dlg, int id)
	{
		// The 256-byte buffer caps the control text that can be read.
		sbyte* buffer = stackalloc sbyte[256];
		Module1.GetWindowTextA(Item(dlg, id), buffer, 256);
		return new string(buffer);
	}

	static sbyte* Ansi(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);

	static void SetText(void* dlg, int id, string text) => Module1.SetWindowTextA(Item(dlg, id), Ansi(text));

	/// <summary>
	/// Reads a CString member of the dialog at the given byte offset.
	/// </summary>
	static string Field(void* dlg, int offset) => new string(Module1.GetString((ATL.CSimpleString*)((nint)dlg + offset)));

	static int Control(void* dlg, int id, uint msg, uint wParam = 0) => Module1.SendMessageA(Item(dlg, id), msg, wParam, 0);

	[Fact]
	public void CalibrationLevelsAreEnteredAndAcceptedWithAFade()
	{
		App(fade: true);
		Assert.True(Module1.CreateCalibration() != null);
		void* dlg = Window(Module1.ConstructCalibrationLevelInput((CCalibrationLevelInput*)Module1.@new(136u), null));
		*(double*)((nint)dlg + 120) = 12.5;
		Assert.Equal(1, Init(dlg));
		Assert.Equal("12.5", Text(dlg, 14155));
		Assert.Equal("0", Text(dlg, 14156));
		SetText(dlg, 14156, "99.999999");
		// OK with valid levels makes one fader window, stores both levels, ends with result 1 and
		// clears the handle.
		Assert.Equal(1, Send(dlg, 1));
		Assert.Equal(1, Result(dlg));
		Assert.Equal(12.5, *(double*)((nint)dlg + 120));
		Assert.Equal(99.999999, *(double*)((nint)dlg + 128));
		Assert.True(H(dlg) == null);
	}

	[Fact]
	public void CalibrationLevelsOutsideTheRangeAreRefused()
	{
		App(fade: false);
		void* dlg = Window(Module1.ConstructCalibrationLevelInput((CCalibrationLevelInput*)Module1.@new(136u), null));
		Init(dlg);
		foreach (var (first, second, ok) in new[] { ("-0.000002", "1", 0), ("100", "1", 0), ("1", "-0.000002", 0),
			("1", "100", 0), ("-0.000001", "0.5", 1) })
		{
			SetText(dlg, 14155, first);
			SetText(dlg, 14156, second);
			// Values that pass are -0.000001, 0.5, 1 and 99.999999; values refused are -0.000002,
			// 100 and 100.5. Only the last accepted pair remains stored.
			Assert.Equal(ok, Module1.WndUpdateData((CWnd*)dlg, 1));
		}
		Assert.Equal(-1e-6, *(double*)((nint)dlg + 120));
		Assert.Equal(0.5, *(double*)((nint)dlg + 128));
		// OK on a refused level leaves the dialog open; with fading off nothing fades.
		SetText(dlg, 14156, "100.5");
		// The refused value keeps the dialog open with result 0. Cancel (id 2) then ends it with
		// result 2.
		Assert.Equal(0, Send(dlg, 1));
		Assert.Equal(0, Result(dlg));
		Assert.True(H(dlg) != null);
		Assert.Equal(0, Send(dlg, 2));
		Assert.Equal(2, Result(dlg));
		Assert.True(H(dlg) == null);
	}

	[Fact]
	public void CalDlgColoursWithTheAppBrushAndDrawsInThemeOnlyWhenThemesAreOn()
	{
		CWinApp* app = App(fade: false, themes: true);
		void* dlg = Window(Module1.ConstructCalDlg((CCalDlg*)Module1.@new(116u), null));
		// Message 25 asks for the dialog's colour brush, which must be the app's brush at offset
		// 408.
		var brush = (HBRUSH__*)Module1.SendMessageA(H(dlg), 25u, 0u, 0);
		Assert.True(brush != null && brush == *(HBRUSH__**)((nint)app + 408));
		var item = new tagDRAWITEMSTRUCT { CtlType = 4u, hwndItem = (int)Item(dlg, 1000), hDC = (int)Module1.CreateCompatibleDC(null) };
		// The theme draws with its brush (made on first use); the default drawing does not need it.
		foreach (bool themes in new[] { true, false })
		{
			App(fade: false, themes);
			*(int*)((nint)app + 408) = 0;
			Module1.SendMessageA(H(dlg), 43u, 1000u, (int)&item);
			Assert.Equal(themes, *(int*)((nint)app + 408) != 0);
		}
	}

	[Fact]
	public void MessageBoxAnswersEndItWithTheirCodes()
	{
		App(fade: true);
		void* box = Module1.ConstructMessageBox((CMessageBox*)Module1.@new(744u), Ansi("Save changes?"), null);
		// Run modally with nobody to answer, it is cancelled through its map: its window, text control, a fader.
		Assert.Equal(3, Windows(() => Assert.Equal(2, Module1.DialogDoModal((CDialog*)box))));
		// Commands 6 and 7 (IDYES, IDNO) and 2 end the box with their own ids, and WM_CLOSE (16)
		// ends it as 2; each answer makes one fader.
		foreach (var (msg, id, result) in new[] { (273u, 6u, 6), (273u, 7u, 7), (273u, 2u, 2), (16u, 0u, 2) })
		{
			box = Window(Module1.ConstructMessageBox((CMessageBox*)Module1.@new(744u), Ansi("Save changes?"), null));
			Assert.Equal(1, Init(box));
			Assert.Equal("Save changes?", Text(box, 14035));
			Assert.Equal(1, Send(box, id, msg));
			Assert.Equal(result, Result(box));
			Assert.True(H(box) == null);
		}
	}

	[Fact]
	public void FftOptionsFillTheCombosAndExchangeTheChoices()
	{
		App(fade: true);
		void* dlg = Window(Module1.ConstructFFTOptsDlg((CFFTOptsDlg*)Module1.@new(136u), null));
		string[] fields = { "hanning", "1024", "Plot", "48000" };
		for (int i = 0; i < 4; i++)
		{
			// The four CString fields at 116 to 128 pick the initial combo selections and the text
			// in control 11005.
			Module1.StringSet((ATL.CString*)((nint)dlg + 116 + 4 * i), Ansi(fields[i]));
		}
		*(int*)((nint)dlg + 132) = 1;
		Assert.Equal(1, Init(dlg));
		// CB_GETCOUNT (326) expects the three combos to hold 7, 9 and 7 entries.
		Assert.Equal(new[] { 7, 9, 7 }, new[] { Control(dlg, 11001, 326u), Control(dlg, 11017, 326u), Control(dlg, 11002, 326u) });
		// CB_GETCURSEL (327) expects the field strings to select entries 3, 2 and 4.
		Assert.Equal(new[] { 3, 2, 4 }, new[] { Control(dlg, 11001, 327u), Control(dlg, 11017, 327u), Control(dlg, 11002, 327u) });
		Assert.Equal("Plot", Text(dlg, 11005));
		Assert.Equal(1, Control(dlg, 11015, 240u));
		// CB_SETCURSEL (334) picks entry 8 of the size combo, and BM_SETCHECK (241) clears the
		// check.
		Control(dlg, 11017, 334u, 8u);
		Control(dlg, 11015, 241u, 0u);
		Assert.Equal(1, Send(dlg, 1));
		Assert.Equal(1, Result(dlg));
		// On OK the fields take the combo text: "Hanning" and "65536" for entry 8. The flag at 132
		// follows the cleared check box.
		Assert.Equal(new[] { "Hanning", "65536", "Plot", "48000" }, new[] { Field(dlg, 116), Field(dlg, 120), Field(dlg, 124), Field(dlg, 128) });
		Assert.Equal(0, *(int*)((nint)dlg + 132));
	}

	[Fact]
	public void ThemeOptionsAcceptOneToTenThousand()
	{
		App(fade: true);
		void* dlg = Window(Module1.ConstructOptionsThemesDlg((COptionsThemesDlg*)Module1.@new(148u), null));
		*(int*)((nint)dlg + 116) = 1;
		Assert.Equal(1, Init(dlg));
		Assert.Equal("1", Text(dlg, 14128));
		Assert.Equal(1, Control(dlg, 14123, 240u));
		foreach (var (text, ok) in new[] { ("0", 0), ("10001", 0), ("1", 1), ("10000", 1) })
		{
			SetText(dlg, 14128, text);
			// 0 and 10001 are refused, while 1 and 10000 pass, and the last accepted value is
			// stored at offset 140.
			Assert.Equal(ok, Module1.WndUpdateData((CWnd*)dlg, 1));
		}
		Assert.Equal(10000u, *(uint*)((nint)dlg + 140));
		// OK with a refused value fades but the dialog stays.
		SetText(dlg, 14128, "0");
		// This OK still makes a fader, unlike the refused OK in the calibration dialog, but the
		// result stays 0.
		Assert.Equal(1, Send(dlg, 1));
		Assert.Equal(0, Result(dlg));
		Assert.True(H(dlg) != null);
	}

	[Fact]
	public void EachDialogsButtonsEndItThroughItsMap()
	{
		App(fade: true);
		// (dialog, command, modal result, faders): buttons without a handler of the class end it unfaded.
		var cases = new (Func<nint> make, uint id, int result, int faders)[]
		{
			(() => (nint)Module1.ConstructAboutDlg((CAboutDlg*)Module1.@new(116u), null), 1u, 1, 1),
			(() => (nint)Module1.ConstructAboutDlg((CAboutDlg*)Module1.@new(116u), null), 2u, 2, 0),
			(() => (nint)Module1.ConstructCalibrationLevelInput((CCalibrationLevelInput*)Module1.@new(136u), null), 2u, 2, 1),
			(() => (nint)Module1.ConstructFFTOptsDlg((CFFTOptsDlg*)Module1.@new(136u), null), 2u, 2, 1),
			(() => (nint)Module1.ConstructOptionsThemesDlg((COptionsThemesDlg*)Module1.@new(148u), null), 1u, 1, 1),
			(() => (nint)Module1.ConstructOptionsThemesDlg((COptionsThemesDlg*)Module1.@new(148u), null), 2u, 2, 1),
			(() => (nint)Module1.ConstructTechnicalSupportDlg((CTechnicalSupportDlg*)Module1.@new(116u), null), 1u, 1, 1),
			(() => (nint)Module1.ConstructTechnicalSupportDlg((CTechnicalSupportDlg*)Module1.@new(116u), null), 2u, 2, 0),
			(() => (nint)Module1.ConstructTitleOpt((CTitleOpt*)Module1.@new(120u), null), 1u, 1, 1),
			(() => (nint)Module1.ConstructTitleOpt((CTitleOpt*)Module1.@new(120u), null), 2u, 2, 1),
			(() => (nint)Module1.CreateProcessSelectDlg(), 1u, 1, 1),
			(() => (nint)Module1.CreateProcessSelectDlg(), 2u, 2, 0),
		};
		foreach (var c in cases)
		{
			void* dlg = Window((void*)c.make());
			Assert.Equal(1, Init(dlg));
			Assert.Equal(c.faders, Send(dlg, c.id));
			Assert.Equal(c.result, Result(dlg));
			Assert.True(H(dlg) == null);
		}
		// The title moves between its field and control 13000.
		void* title = Window(Module1.ConstructTitleOpt((CTitleOpt*)Module1.@new(120u), null));
		Init(title);
		SetText(title, 13000, "Left channel");
		Send(title, 1);
		// OK copies the text of control 13000 into the CString at offset 116.
		Assert.Equal("Left channel", Field(title, 116));
	}

	[Fact]
	public void PrintDialogFadesItsParent()
	{
		App(fade: true);
		// A plain window serves as the print dialog's parent.
		void* parent = Window(Module1.ConstructWnd((CWnd*)Module1.@new(84u)));
		// Closing fades the parent, then the default close cancels through the map: a second fade.
		foreach (var (msg, id, result, faders) in new[] { (273u, 1u, 1, 1), (273u, 2u, 2, 1), (16u, 0u, 2, 2) })
		{
			void* dlg = Window(Module1.ConstructPrintSystemDialog((CPrintSystemDialog*)Module1.@new(Module1.PrintDialogSize), 0, 0u, (CWnd*)parent), H(parent));
			Assert.Equal(faders, Send(dlg, id, msg));
			Assert.Equal(result, Result(dlg));
			Assert.True(H(dlg) == null);
		}
		// Without a parent window nothing fades.
		void* lone = Window(Module1.ConstructPrintSystemDialog((CPrintSystemDialog*)Module1.@new(Module1.PrintDialogSize), 0, 0u, null));
		// With no parent, OK still ends the dialog with result 1.
		Assert.Equal(0, Send(lone, 1));
		Assert.Equal(1, Result(lone));
	}

	[Fact]
	public void FaderMakesAWindowAndGivesTheFocusBack()
	{
		var target = (CWnd*)Window(Module1.ConstructWnd((CWnd*)Module1.@new(84u)));
		// (target, time, windows): a fade makes a window; none at 0 ms or without a target.
		foreach (var (wnd, time, windows) in new[] { ((nint)target, 50u, 1), ((nint)target, 0u, 0), (0, 50u, 0) })
		{
			// A fader makes one window for a target with 50 ms. It makes none with a fade time of
			// 0 or a null target.
			Assert.Equal(windows, Windows(() => Module1.ConstructFaderWnd((CFaderWnd*)Module1.@new(104u), (CWnd*)wnd, time, 255)));
		}
		var other = (CWnd*)Window(Module1.ConstructWnd((CWnd*)Module1.@new(84u)));
		// After the focus handler runs, WndSetFocus on the other window returns the window that
		// held focus before, so target must have received it.
		Module1.FaderWndOnSetFocus(null, target);
		Assert.True(Module1.WndSetFocus(other) == target);
	}
}
