// The dialogs' message maps and constructors, the FFT-options combo filling and the fader window.
//
// Template ids (the stand-in loads no templates): About 100, CalDlg 101, calibration levels 102,
// FFT options 103, options/themes 104, message box 105, technical support 106, title 107,
// process select 108. Command ids: IDOK 1, IDCANCEL 2, IDYES 6, IDNO 7.
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
	/// <summary>
	/// Message numbers the map entries are keyed on. Command entries also carry a control id, and
	/// the other entries use id 0.
	/// </summary>
	private const uint WM_SETFOCUS = 7, WM_CLOSE = 16, WM_CTLCOLOR = 25, WM_DRAWITEM = 43, WM_COMMAND = 273;

	/// <summary>
	/// Message maps, each null until its GetThisMessageMap call first builds it, then returned
	/// unchanged on every later call.
	/// </summary>
	private static AFX_MSGMAP* aboutMap, calDlgMap, calLevelMap, fftOptsMap, themesMap,
		messageBoxMap, techSupportMap, titleMap, printMap, processSelectMap, faderMap;
	/// <summary>
	/// Per-class tables, 0 until SetClassVtable first builds the table for that class. Later
	/// objects constructed through it get the same table.
	/// </summary>
	private static nint aboutVt, calDlgVt, calLevelVt, fftOptsVt, themesVt, messageBoxVt, techSupportVt,
		titleVt, printVt, processSelectVt, faderVt;

	/// <summary>
	/// Builds the map once into map: the given command entries first, then one WM_CTLCOLOR and one
	/// WM_DRAWITEM entry, with DialogGetThisMessageMap as the base. Once map is set, later
	/// arguments are ignored, so a handler changed here takes effect only if the map has not been
	/// built yet.
	/// </summary>
	private static AFX_MSGMAP* DialogMap(ref AFX_MSGMAP* map, void* ctlColor, void* drawItem, params AFX_MSGMAP_ENTRY[] commands)
	{
		if (map == null)
		{
			// Two slots beyond the commands. With one command the array is [command, ctl color,
			// draw item].
			var entries = new AFX_MSGMAP_ENTRY[commands.Length + 2];
			commands.CopyTo(entries, 0);
			entries[commands.Length] = MapEntry(WM_CTLCOLOR, 0, AfxSig.hctl, ctlColor);
			entries[commands.Length + 1] = MapEntry(WM_DRAWITEM, 0, AfxSig.vip, drawItem);
			map = NewMessageMap(&DialogGetThisMessageMap, entries);
		}
		return map;
	}

	/// <summary>
	/// Keys a WM_COMMAND entry on the control id, with the vv signature that matches handlers
	/// taking only the dialog pointer.
	/// </summary>
	private static AFX_MSGMAP_ENTRY Command(uint id, void* handler)
	{
		return MapEntry(WM_COMMAND, id, AfxSig.vv, handler);
	}

	/// <summary>Gives obj its class table: a copy of the base table it holds, with the class's own functions.</summary>
	private static void SetClassVtable(ref nint cache, void* obj, void* getMap, void* doDataExchange, void* onInitDialog)
	{
		// The table is built from the first object seen. Later objects of the class reuse it
		// without looking at the base table they hold.
		if (cache == 0)
		{
			// Copies whatever table obj holds now, so the base constructor must have run first, as
			// every constructor below does.
			void** table = NewVtable(VtableOf(obj));
			table[VtGetMessageMap] = getMap;
			// A null pointer leaves the base class's entry in the copied table.
			if (doDataExchange != null)
			{
				table[VtDoDataExchange] = doDataExchange;
			}
			if (onInitDialog != null)
			{
				table[VtOnInitDialog] = onInitDialog;
			}
			cache = (nint)table;
		}
		*(void***)obj = (void**)cache;
	}

	internal static AFX_MSGMAP* AboutDlgGetThisMessageMap()
	{
		// OK goes to OnOK. Cancel has no entry here and reaches the base map's handler.
		return DialogMap(ref aboutMap, (delegate*<CAboutDlg*, CDC*, CWnd*, uint, HBRUSH__*>)&OnCtlColor,
			(delegate*<CAboutDlg*, int, tagDRAWITEMSTRUCT*, void>)&OnDrawItem,
			Command(1, (delegate*<CAboutDlg*, void>)&OnOK));
	}

	/// <summary>
	/// No command entries, so OK and Cancel both reach the base map's handlers.
	/// </summary>
	internal static AFX_MSGMAP* CalDlgGetThisMessageMap()
	{
		return DialogMap(ref calDlgMap, (delegate*<CCalDlg*, CDC*, CWnd*, uint, HBRUSH__*>)&OnCtlColor,
			(delegate*<CCalDlg*, int, tagDRAWITEMSTRUCT*, void>)&OnDrawItem);
	}

	internal static AFX_MSGMAP* CalibrationLevelInputGetThisMessageMap()
	{
		return DialogMap(ref calLevelMap, (delegate*<CCalibrationLevelInput*, CDC*, CWnd*, uint, HBRUSH__*>)&OnCtlColor,
			(delegate*<CCalibrationLevelInput*, int, tagDRAWITEMSTRUCT*, void>)&OnDrawItem,
			Command(1, (delegate*<CCalibrationLevelInput*, void>)&OnOK),
			Command(2, (delegate*<CCalibrationLevelInput*, void>)&OnCancel));
	}

	/// <summary>FFT options.</summary>
	internal static AFX_MSGMAP* FFTOptsDlgGetThisMessageMap()
	{
		return DialogMap(ref fftOptsMap, (delegate*<CFFTOptsDlg*, CDC*, CWnd*, uint, HBRUSH__*>)&FFTOptsDlgOnCtlColor,
			(delegate*<CFFTOptsDlg*, int, tagDRAWITEMSTRUCT*, void>)&FFTOptsDlgOnDrawItem,
			Command(1, (delegate*<CFFTOptsDlg*, void>)&FFTOptsDlgOnOK), Command(2, (delegate*<CFFTOptsDlg*, void>)&FFTOptsDlgOnCancel));
	}

	/// <summary>Options/themes.</summary>
	internal static AFX_MSGMAP* OptionsThemesDlgGetThisMessageMap()
	{
		return DialogMap(ref themesMap, (delegate*<COptionsThemesDlg*, CDC*, CWnd*, uint, HBRUSH__*>)&OptionsThemesDlgOnCtlColor,
			(delegate*<COptionsThemesDlg*, int, tagDRAWITEMSTRUCT*, void>)&OptionsThemesDlgOnDrawItem,
			Command(1, (delegate*<COptionsThemesDlg*, void>)&OptionsThemesDlgOnOK), Command(2, (delegate*<COptionsThemesDlg*, void>)&OptionsThemesDlgOnCancel));
	}

	/// <summary>Message box: Yes 6, No 7, Cancel 2; closing the window (MessageBoxOnClose, OnCancel) cancels too.</summary>
	internal static AFX_MSGMAP* MessageBoxGetThisMessageMap()
	{
		// Built directly rather than through DialogMap, so it has no WM_CTLCOLOR entry and control
		// colors come from the base map. Its five entries are Yes, No, Cancel, WM_CLOSE and draw
		// item.
		if (messageBoxMap == null)
		{
			messageBoxMap = NewMessageMap(&DialogGetThisMessageMap,
				Command(6, (delegate*<CMessageBox*, void>)&MessageBoxOnYes), Command(7, (delegate*<CMessageBox*, void>)&MessageBoxOnNo),
				Command(2, (delegate*<CMessageBox*, void>)&MessageBoxOnCancel), MapEntry(WM_CLOSE, 0, AfxSig.vv, (delegate*<CMessageBox*, void>)&MessageBoxOnClose),
				MapEntry(WM_DRAWITEM, 0, AfxSig.vip, (delegate*<CMessageBox*, int, tagDRAWITEMSTRUCT*, void>)&MessageBoxOnDrawItem));
		}
		return messageBoxMap;
	}

	/// <summary>Technical support.</summary>
	internal static AFX_MSGMAP* TechnicalSupportDlgGetThisMessageMap()
	{
		// Only OK is mapped. Cancel falls through to the base map.
		return DialogMap(ref techSupportMap, (delegate*<CTechnicalSupportDlg*, CDC*, CWnd*, uint, HBRUSH__*>)&TechnicalSupportDlg_OnCtlColor,
			(delegate*<CTechnicalSupportDlg*, int, tagDRAWITEMSTRUCT*, void>)&TechnicalSupportDlg_OnDrawItem,
			Command(1, (delegate*<CTechnicalSupportDlg*, void>)&TechnicalSupportDlg_FadeOutAndAccept));
	}

	/// <summary>Title.</summary>
	internal static AFX_MSGMAP* TitleOptGetThisMessageMap()
	{
		// Both OK and Cancel are mapped to fading handlers, unlike technical support, which maps
		// only OK.
		return DialogMap(ref titleMap, (delegate*<CTitleOpt*, CDC*, CWnd*, uint, HBRUSH__*>)&TitleOpt_OnCtlColor,
			(delegate*<CTitleOpt*, int, tagDRAWITEMSTRUCT*, void>)&TitleOpt_OnDrawItem,
			Command(1, (delegate*<CTitleOpt*, void>)&TitleOpt_FadeOutAndAccept),
			Command(2, (delegate*<CTitleOpt*, void>)&TitleOpt_FadeOutAndCancel));
	}

	/// <summary>Print: OK and Cancel fade the parent, so does closing the window.</summary>
	internal static AFX_MSGMAP* PrintSystemDialogGetThisMessageMap()
	{
		return DialogMap(ref printMap, (delegate*<CPrintSystemDialog*, CDC*, CWnd*, uint, HBRUSH__*>)&PrintSystemDialogOnCtlColor,
			(delegate*<CPrintSystemDialog*, int, tagDRAWITEMSTRUCT*, void>)&PrintSystemDialogOnDrawItem,
			Command(1, (delegate*<CPrintSystemDialog*, void>)&PrintSystemDialogOnOK),
			Command(2, (delegate*<CPrintSystemDialog*, void>)&PrintSystemDialogOnCancel),
			MapEntry(WM_CLOSE, 0, AfxSig.vv, (delegate*<CPrintSystemDialog*, void>)&PrintSystemDialogDismiss));
	}

	/// <summary>Process select: OK fades and accepts; Cancel is CDialog's.</summary>
	internal static AFX_MSGMAP* ProcessSelectDlgGetThisMessageMap()
	{
		return DialogMap(ref processSelectMap, (delegate*<CProcessSelectDlg*, CDC*, CWnd*, uint, HBRUSH__*>)&ProcessSelectDlgOnCtlColor,
			(delegate*<CProcessSelectDlg*, int, tagDRAWITEMSTRUCT*, void>)&ProcessSelectDlgOnDrawItem,
			Command(1, (delegate*<CProcessSelectDlg*, void>)&ProcessSelectDlgDismiss));
	}

	/// <summary>CProcessSelectDlg (208 bytes).</summary>
	internal static CProcessSelectDlg* ConstructProcessSelectDlg(CProcessSelectDlg* dlg, CWnd* parent)
	{
		// Template 108. The base constructor sets the dialog's base table, which SetClassVtable
		// then copies.
		ConstructDialog((CDialog*)dlg, 108u, parent);
		// Both nulls keep the base DoDataExchange and OnInitDialog.
		SetClassVtable(ref processSelectVt, dlg, (delegate*<CProcessSelectDlg*, AFX_MSGMAP*>)&GetProcessSelectDlgMessageMap, null, null);
		return dlg;
	}

	/// <summary>CAboutDlg (116 bytes).</summary>
	internal static CAboutDlg* ConstructAboutDlg(CAboutDlg* dlg, CWnd* parent)
	{
		// Overrides DoDataExchange but keeps the base OnInitDialog.
		ConstructDialog((CDialog*)dlg, 100u, parent);
		SetClassVtable(ref aboutVt, dlg, (delegate*<CAboutDlg*, AFX_MSGMAP*>)&GetMessageMap,
			(delegate*<CAboutDlg*, CDataExchange*, void>)&DoDataExchange, null);
		return dlg;
	}

	/// <summary>CCalDlg (116 bytes).</summary>
	internal static CCalDlg* ConstructCalDlg(CCalDlg* dlg, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 101u, parent);
		SetClassVtable(ref calDlgVt, dlg, (delegate*<CCalDlg*, AFX_MSGMAP*>)&GetMessageMap, null, null);
		return dlg;
	}

	/// <summary>CCalibrationLevelInput (136 bytes): the two levels at +120 and +128 start at 0.</summary>
	internal static CCalibrationLevelInput* ConstructCalibrationLevelInput(CCalibrationLevelInput* dlg, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 102u, parent);
		SetClassVtable(ref calLevelVt, dlg, (delegate*<CCalibrationLevelInput*, AFX_MSGMAP*>)&GetMessageMap,
			(delegate*<CCalibrationLevelInput*, CDataExchange*, void>)&DoDataExchange, null);
		*(double*)((nint)dlg + 120) = 0.0;
		*(double*)((nint)dlg + 128) = 0.0;
		return dlg;
	}

	/// <summary>CFFTOptsDlg (136 bytes): window, size, text, rate strings at +116..+128 empty, check +132 off.</summary>
	internal static CFFTOptsDlg* ConstructFFTOptsDlg(CFFTOptsDlg* dlg, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 103u, parent);
		// One of three classes here that override OnInitDialog, with options/themes and technical
		// support.
		SetClassVtable(ref fftOptsVt, dlg, (delegate*<CFFTOptsDlg*, AFX_MSGMAP*>)&FFTOptsDlgGetMessageMap,
			(delegate*<CFFTOptsDlg*, CDataExchange*, void>)&FFTOptsDlgDoDataExchange, (delegate*<CFFTOptsDlg*, int>)&FFTOptsDlgOnInitDialog);
		// Zeroes five ints, at 116, 120, 124, 128 and 132.
		for (int offset = 116; offset <= 132; offset += 4)
		{
			*(int*)((nint)dlg + offset) = 0;
		}
		return dlg;
	}

	/// <summary>COptionsThemesDlg (148 bytes): checks +116..+136 and +144 off, the value at +140 is 1.</summary>
	internal static COptionsThemesDlg* ConstructOptionsThemesDlg(COptionsThemesDlg* dlg, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 104u, parent);
		SetClassVtable(ref themesVt, dlg, (delegate*<COptionsThemesDlg*, AFX_MSGMAP*>)&OptionsThemesDlgGetMessageMap,
			(delegate*<COptionsThemesDlg*, CDataExchange*, void>)&OptionsThemesDlgDoDataExchange, (delegate*<COptionsThemesDlg*, int>)&OptionsThemesDlgOnInitDialog);
		// Zeroes eight ints from 116 to 144. The next line then overwrites +140 with 1.
		for (int offset = 116; offset <= 144; offset += 4)
		{
			*(int*)((nint)dlg + offset) = 0;
		}
		*(uint*)((nint)dlg + 140) = 1u;
		return dlg;
	}

	/// <summary>CMessageBox (744 bytes): the message text CString at +740 (null text: empty).</summary>
	internal static CMessageBox* ConstructMessageBox(CMessageBox* dlg, sbyte* text, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 105u, parent);
		SetClassVtable(ref messageBoxVt, dlg, (delegate*<CMessageBox*, AFX_MSGMAP*>)&MessageBoxGetMessageMap,
			(delegate*<CMessageBox*, CDataExchange*, void>)&MessageBoxDoDataExchange, null);
		*(int*)((nint)dlg + 740) = 0;
		// With null text the CString field stays at the 0 written just above.
		if (text != null)
		{
			StringSet((ATL.CString*)((nint)dlg + 740), text);
		}
		return dlg;
	}

	/// <summary>CTechnicalSupportDlg (116 bytes).</summary>
	internal static CTechnicalSupportDlg* ConstructTechnicalSupportDlg(CTechnicalSupportDlg* dlg, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 106u, parent);
		SetClassVtable(ref techSupportVt, dlg, (delegate*<CTechnicalSupportDlg*, AFX_MSGMAP*>)&TechnicalSupportDlg_GetMessageMap,
			(delegate*<CTechnicalSupportDlg*, CDataExchange*, void>)&TechnicalSupportDlg_DoDataExchange,
			(delegate*<CTechnicalSupportDlg*, int>)&TechnicalSupportDlg_OnInitDialog);
		return dlg;
	}

	/// <summary>CTitleOpt (120 bytes): the title CString at +116 starts empty.</summary>
	internal static CTitleOpt* ConstructTitleOpt(CTitleOpt* dlg, CWnd* parent)
	{
		ConstructDialog((CDialog*)dlg, 107u, parent);
		SetClassVtable(ref titleVt, dlg, (delegate*<CTitleOpt*, AFX_MSGMAP*>)&TitleOpt_GetMessageMap,
			(delegate*<CTitleOpt*, CDataExchange*, void>)&TitleOpt_DoDataExchange, null);
		*(int*)((nint)dlg + 116) = 0;
		return dlg;
	}

	/// <summary>CPrintSystemDialog: a CPrintDialog (its size) with this class's message map.</summary>
	internal static CPrintSystemDialog* ConstructPrintSystemDialog(CPrintSystemDialog* dlg, int bPrintSetupOnly, uint flags, CWnd* parent)
	{
		// Builds the CPrintDialog part. The class table then replaces only the message map getter.
		ConstructPrintDialog((CPrintDialog*)dlg, bPrintSetupOnly, flags, parent);
		SetClassVtable(ref printVt, dlg, (delegate*<CPrintSystemDialog*, AFX_MSGMAP*>)&GetPrintSystemDialogMessageMap, null, null);
		return dlg;
	}

	/// <summary>Fills the FFT-options combo boxes: window types (11001: "None" then the six
	/// WINDOW_TYPE members in value order), FFT sizes (11017: 256..65536) and sample rates (11002).</summary>
	internal static void FFTOptsDlgFillComboBoxes(CFFTOptsDlg* dlg)
	{
		// Reads the dialog's window handle, so the window must already exist when this is called.
		HWND__* hWnd = ((CWnd*)dlg)->m_hWnd;
		FillCombo(hWnd, 11001, "None", "Cosine Taper", "Triangle", "Hanning", "Hamming", "Blackman", "Blackman-Harris");
		FillCombo(hWnd, 11017, "256", "512", "1024", "2048", "4096", "8192", "16384", "32768", "65536");
		FillCombo(hWnd, 11002, "8000", "11025", "22050", "44100", "48000", "96000", "192000");
	}

	/// <summary>
	/// Clears the combo with CB_RESETCONTENT (331), then appends each item with CB_ADDSTRING (323)
	/// in array order, so item indexes follow array positions.
	/// </summary>
	private static void FillCombo(HWND__* dlg, int id, params string[] items)
	{
		HWND__* combo = GetDlgItem(dlg, id);
		SendMessageA(combo, 331u, 0u, 0);
		foreach (string item in items)
		{
			// Each string is converted to ANSI for the call and freed right after it.
			nint text = Marshal.StringToHGlobalAnsi(item);
			SendMessageA(combo, 323u, 0u, (int)text);
			Marshal.FreeHGlobal(text);
		}
	}

	/// <summary>Fader map: focus goes back to the window that had it.</summary>
	internal static AFX_MSGMAP* FaderWndGetThisMessageMap()
	{
		// With no base map, WM_SETFOCUS is the only message this map routes.
		return faderMap != null ? faderMap : (faderMap = NewMessageMap(null,
			MapEntry(WM_SETFOCUS, 0, AfxSig.vp, (delegate*<CFaderWnd*, CWnd*, void>)&FaderWndOnSetFocus)));
	}

	/// <summary>CFaderWnd (104 bytes: target +84, alpha +88, alpha steps +92, fade time +96). Fades the
	/// target out from startAlpha to 0 over fadeTime ms in 10 ms steps (at once when 0), then deletes
	/// itself: the returned pointer is already freed.</summary>
	internal static CFaderWnd* ConstructFaderWnd(CFaderWnd* fader, CWnd* target, uint fadeTime, byte startAlpha)
	{
		// The window base is built first, so SetClassVtable copies that table.
		ConstructWnd((CWnd*)fader);
		SetClassVtable(ref faderVt, fader, (delegate*<CFaderWnd*, AFX_MSGMAP*>)&FaderWndGetMessageMap, null, null);
		*(CWnd**)((nint)fader + 84) = target;
		*(int*)((nint)fader + 88) = startAlpha;
		*(uint*)((nint)fader + 96) = fadeTime;
		// Integer division: 25 ms gives 2 steps, and anything under 10 ms gives 0 steps, which
		// skips the window and the loop.
		int steps = (int)(fadeTime / 10u);
		// A null target also skips the whole fade and goes straight to alpha 0 and delete.
		if (steps > 0 && target != null)
		{
			((CWnd*)fader)->m_hWnd = CreateWindowHandle((CWnd*)fader, null);
			// Alpha falls linearly to 0 on the last step. With startAlpha 255 and 4 steps the
			// values are 191, 127, 63 and 0.
			for (int step = 1; step <= steps; step++)
			{
				// Sleeps on the calling thread, so the caller blocks for about steps times 10 ms
				// before this returns.
				Thread.Sleep(10);
				*(int*)((nint)fader + 88) = startAlpha * (steps - step) / steps;
				*(int*)((nint)fader + 92) = step;
			}
			// The window is destroyed before the object is deleted below.
			DestroyWindow(((CWnd*)fader)->m_hWnd);
		}
		*(int*)((nint)fader + 88) = 0;
		// The object's memory is gone after this, so callers must not read through the returned
		// pointer.
		delete(fader);
		return fader;
	}
}
