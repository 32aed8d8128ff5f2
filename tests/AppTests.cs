/*
 * Exercises the program's application object, main frame, splash window, print preview, controls
 * and wrapper helpers by calling Module1 directly and reading its objects at raw byte offsets. App
 * makes or reuses the application object that the module state names as current, then sets its
 * fade flag and a 20 ms value. Tests that need an application, such as the splash and print
 * preview tests, call App first. WindowsMadeBy counts the windows made while one message is
 * handled. exitRuns is shared with CountExit, which the first test registers as exit work.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

/// <summary>Frames and controls, application and module.</summary>
public unsafe class AppTests
{
	/// <summary>
	/// Reset to 0 before CountExit is registered, so each count reflects only that registration.
	/// </summary>
	static int exitRuns;
	static void CountExit() => exitRuns++;
	/// <summary>
	/// Copies the text into unmanaged ANSI memory; the tests never free it.
	/// </summary>
	static sbyte* S(string s) => (sbyte*)Marshal.StringToHGlobalAnsi(s);

	/// <summary>The current application (made once), fading off or on (20 ms).</summary>
	static nint App(bool fade = false)
	{
		// The word at +4 of the module state holds the current application; it is rebuilt only
		// when DspAppObject is null or is not that current object, so repeated calls share one
		// object.
		var current = (nint*)((nint)Module1.AfxGetModuleState() + 4);
		if (Module1.DspAppObject == null || *current != (nint)Module1.DspAppObject)
		{
			Module1.ConstructDspAppObject();
		}
		*(int*)(*current + 392) = fade ? 1 : 0;
		*(int*)(*current + 396) = 20;
		return *current;
	}

	/// <summary>The windows made while the message was sent (a fade makes one).</summary>
	static int WindowsMadeBy(HWND__* h, uint msg, uint wParam)
	{
		// Each probe call to CreateWindowHandle returns a count-like value, and the second probe
		// is one of the calls counted, so one is subtracted: with 10 before and 12 after, 12 - 10
		// - 1 = 1 window came from the message.
		int before = (int)Module1.CreateWindowHandle(null, null);
		Module1.SendMessageA(h, msg, wParam, 0);
		return (int)Module1.CreateWindowHandle(null, null) - before - 1;
	}

	[Fact]
	public void StartOpensTheDocumentWithItsViewAndUnloadsOnce()
	{
		// Main returns 0 and leaves its application registered as the module's current one.
		Assert.Equal(0, Module1.Main());
		nint app = *(nint*)((nint)Module1.AfxGetModuleState() + 4);
		Assert.Equal((nint)Module1.DspAppObject, app);
		nint frame = *(nint*)(app + 28);
		Assert.True(((CWnd*)frame)->m_hWnd != null);
		nint doc = *(nint*)(app + 400);
		Assert.NotEqual(0, doc);
		Assert.Equal(1, *(int*)(doc + 56));
		// The view is read through the document's pointer at +48, whose entry at +8 points back to
		// the document at +84.
		nint view = *(nint*)(*(nint*)(doc + 48) + 8);
		Assert.Equal(doc, *(nint*)(view + 84));
		// Checks the two lists at +672 and +676: each holds 4096 entries and has 2 at +8.
		for (int at = 672; at <= 676; at += 4)
		{
			var list = *(CDSPFFTDataList**)(view + at);
			Assert.Equal(4096, Module1.GetListSize(list));
			Assert.Equal(2, *(int*)((nint)list + 8));
		}
		Assert.Equal(2, *(int*)(*(nint*)(view + 1100) + 16));

		// The splash InitInstance showed takes the first key press, then keys go on.
		var key = new tagMSG { hwnd = ((CWnd*)frame)->m_hWnd, message = 256u };
		Assert.True(Module1.SplashWndCurrent != null);
		// While the splash is up, PreTranslateMessage consumes the key (1) and clears
		// SplashWndCurrent; the same key then passes through (0).
		Assert.Equal(1, Module1.PreTranslateMessage((CDspApp*)app, &key));
		Assert.True(Module1.SplashWndCurrent == null);
		Assert.Equal(0, Module1.PreTranslateMessage((CDspApp*)app, &key));

		// Main's unload ran the exit work; another unload does not run it again.
		exitRuns = 0;
		// CountExit is registered after Main already unloaded: OnDomainUnload does not run it
		// again, but _cexit runs it exactly once.
		Module1._atexit_m(&CountExit);
		Module1.OnDomainUnload(null, EventArgs.Empty);
		Assert.Equal(0, exitRuns);
		Module1._cexit();
		Assert.Equal(1, exitRuns);
	}

	[Fact]
	public void StartMakesTheFramesBarsAsChildWindowsThatRunTheirMaps()
	{
		nint app = App();
		Assert.Equal(1, Module1.InitInstance((CDspApp*)app));
		nint frame = *(nint*)(app + 28);
		var maps = new[] { (nint)Module1.SystemStatusBarGetThisMessageMap(), (nint)Module1.ControlBarsGetThisMessageMap(), (nint)Module1.OOExToolBarGetThisMessageMap() };
		for (int i = 0; i < 3; i++)
		{
			// The three bar handles sit at frame offsets 348, 512 and 696, matched in order with
			// the maps array.
			var h = *(HWND__**)(frame + new[] { 348, 512, 696 }[i]);
			var bar = Module1.WindowFromHandle(h);
			Assert.True(bar != null && Module1.GetParent(h) == ((CWnd*)frame)->m_hWnd);
			// Calls slot 1 of each bar's vtable as its message-map getter; a match shows the
			// handle belongs to the bar class that owns that map.
			Assert.Equal(maps[i], (nint)((delegate*<void*, AFX_MSGMAP*>)(*(void***)bar)[1])(bar));
		}
		// The toolbar's WM_CREATE (OOExToolBarOnCreate) set drop-down arrows; the dialog bar colours in the app's theme.
		Assert.Equal(1, Module1.SendMessageA(*(int*)(frame + 696), 1109u, 0u, 0));
		// The dialog bar answers message 25 with a nonzero brush that matches the application's
		// field at +408.
		int brush = Module1.SendMessageA(*(int*)(frame + 512), 25u, 0u, 0);
		Assert.True(brush != 0 && brush == *(int*)(app + 408));
	}

	[Fact]
	public void NoDllIsFoundAndTheVersionBlockIsRead()
	{
		// A 16-byte wrapper block: module handle at +4, flag byte at +8, name string at +12.
		byte* w = stackalloc byte[16];
		Module1.StringSet((ATL.CString*)(w + 12), S("plugin.dll"));
		// With no handle at +4, lookup fails, returns null and clears the flag byte; the second
		// pass shows a failed lookup can be repeated.
		for (int i = 0; i < 2; i++)
		{
			w[8] = 5;
			Assert.True(Module1.GetWrappedModule((CDllIsolationWrapperBase*)w) == null);
			Assert.Equal(0, w[8]);
		}
		*(int*)(w + 4) = 0x1234;
		w[8] = 5;
		Assert.Equal(0x1234, (int)Module1.GetWrappedModule((CDllIsolationWrapperBase*)w));
		Assert.Equal(5, w[8]);

		// Version object: file name at +4, 77 at +12 before the call; afterwards +12 is 0, +16
		// holds the block size, +20 the block and +28 holds 80.
		byte* v = stackalloc byte[32];
		*(int*)(v + 4) = (int)S("Dsp.exe");
		*(int*)(v + 12) = 77;
		Module1.ExecImageVersionCreateVersionInfo((CExecImageVersion*)v);
		// The program's version block: its own length, then "VS_VERSION_INFO".
		byte* block = *(byte**)(v + 20);
		// The block's first ushort is its own length and equals the size field at +16.
		Assert.Equal((0, 80, *(int*)(v + 16)), (*(int*)(v + 12), *(int*)(v + 28), (int)*(ushort*)block));
		// The block's key starts at byte 6 as UTF-16 text.
		Assert.Equal("VS_VERSION_INFO", new string((char*)(block + 6)));
	}

	[Fact]
	public void HResultsAndCopyErrorsBecomeExceptions()
	{
		Assert.Throws<CMemoryException>(() => Module1.ThrowHResult(unchecked((int)0x8007000E)));
		// Any other failure code becomes a COleException that keeps the code.
		Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COleException>(() => Module1.ThrowHResult(unchecked((int)0x80004005))).Code);

		byte* a = stackalloc byte[] { 1, 2, 3, 4 };
		byte* b = stackalloc byte[4];
		Module1.CheckedMemCopy(b, 4, a, 4);
		Assert.Equal(4, b[3]);
		nint pa = (nint)a, pb = (nint)b;
		// Copying 4 bytes into a 2-byte destination throws instead of copying.
		Assert.Throws<CInvalidArgException>(() => Module1.CheckedMemCopy((void*)pb, 2, (void*)pa, 4));
		// Moves overlapping bytes forward by one: {1,2,3,4} becomes {1,1,2,3}, so the source is
		// read before it is overwritten.
		Module1.CheckedMemMove(a + 1, 3, a, 3);
		Assert.Equal(new byte[] { 1, 1, 2, 3 }, new[] { a[0], a[1], a[2], a[3] });
		// A null source with a nonzero count throws.
		Assert.Throws<CInvalidArgException>(() => Module1.CheckedMemMove((void*)pa, 4, null, 4));
	}

	[Fact]
	public void TempBuffersFreeOnlyHeapBlocksAndTheTimeIsNow()
	{
		// Runs the same checks on both allocate/release pairs.
		foreach (bool twin in new[] { false, true })
		{
			nint* t = stackalloc nint[2];
			if (twin) Module1.TempBufferAllocateHeap((ATL.CTempBuffer*)t, 64); else Module1.AllocateHeap((ATL.CTempBuffer*)t, 64);
			Assert.NotEqual(0, t[0]);
			if (twin) Module1.TempBufferRelease((ATL.CTempBuffer*)t); else Module1.DestructTempBuffer((ATL.CTempBuffer*)t);
			// Inline storage (right after the pointer) is not freed.
			t[0] = (nint)(t + 1);
			if (twin) Module1.TempBufferRelease((ATL.CTempBuffer*)t); else Module1.DestructTempBuffer((ATL.CTempBuffer*)t);
			nint p = (nint)t;
			Assert.Throws<CMemoryException>(() =>
			{
				// Requesting uint.MaxValue bytes fails with CMemoryException.
				if (twin) Module1.TempBufferAllocateHeap((ATL.CTempBuffer*)p, uint.MaxValue); else Module1.AllocateHeap((ATL.CTempBuffer*)p, uint.MaxValue);
			});
			// After the failed allocation, the pointer still names the inline slot at p + 4, which
			// assumes 4-byte pointers.
			Assert.Equal(p + 4, t[0]);
		}

		long time;
		// CTime holds seconds since the Unix epoch; a drift of up to 2 s from now is allowed.
		Module1.InitCurrentTime((ATL.CTime*)&time);
		Assert.InRange(time - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 2);
	}

	[Fact]
	public void MainFrameAnswersSizingPaintingAndToolbarUpdates()
	{
		var frame = (CWnd*)Module1.ConstructMainFrame((CMainFrame*)Module1.@new(Module1.MainFrameSize));
		HWND__* h = Module1.CreateWindowHandle(frame, null);
		int* info = stackalloc int[10];
		// The frame fills the info block, setting its seventh int to 300.
		Module1.SendMessageA(h, 36u, 0u, info);
		Assert.Equal(300, info[6]);
		// The frame handles message 20 with a memory DC itself and returns 1.
		Assert.Equal(1, Module1.SendMessageA(h, 20u, (uint)Module1.CreateCompatibleDC(null), 0));
		int* cmdUI = stackalloc int[12];
		// The frame updates the command block for id 59392, setting its eighth int to 1.
		Module1.SendMessageA(h, 273u, 0xFFFF0000u | 59392u, cmdUI);
		Assert.Equal(1, cmdUI[7]);
	}

	[Fact]
	public void SplashHidesOnAPressOrItsTimer()
	{
		App();
		// With the splash disabled, ShowSplashScreen makes nothing and returns null.
		Module1.HideSplashScreen();
		Module1.SplashWnd_EnableSplashScreen(0);
		Assert.True(Module1.ShowSplashScreen(null) == null);
		Module1.SplashWnd_EnableSplashScreen(1);
		HWND__* h = ((CWnd*)Module1.ShowSplashScreen(null))->m_hWnd;
		var msg = new tagMSG { hwnd = h, message = 512u };
		// Message 512 is not consumed; 513 is consumed, destroys the splash and clears
		// SplashWndCurrent, so a repeat returns 0.
		Assert.Equal(0, Module1.HandleAppMessage(&msg));
		msg.message = 513u;
		Assert.Equal(1, Module1.HandleAppMessage(&msg));
		Assert.True(Module1.SplashWndCurrent == null && Module1.WindowFromHandle(h) == null);
		Assert.Equal(0, Module1.HandleAppMessage(&msg));

		// Its timer (id 2, 1750 ms) hides it through the message loop.
		h = ((CWnd*)Module1.ShowSplashScreen(null))->m_hWnd;
		// Waits past the splash timer's 1750 ms so its message is queued.
		Thread.Sleep(1800);
		// Removes the timer message for the splash window from the queue; dispatching it runs the
		// hiding handler.
		Assert.Equal(1, Module1.PeekMessageA(&msg, h, 275u, 275u, 1u));
		Assert.Equal(2u, msg.wParam);
		Module1.DispatchMessageA(&msg);
		Assert.True(Module1.SplashWndCurrent == null && Module1.WindowFromHandle(h) == null);
	}

	[Fact]
	public void PrintPreviewMakesItsButtonsAndFadesAsItCloses()
	{
		HWND__* bar = Module1.CreateWindowHandle(null, null);
		var first = (CWnd*)Module1.SystemPrintPreview_CreateObject();
		*(int*)((nint)first + 172) = (int)bar;
		HWND__* h = Module1.CreateWindowHandle(first, null);
		Assert.Equal(0, Module1.SendMessageA(h, 1u, 0u, 0));
		int[] ids = { 58116, 58117, 58118, 58112 };
		for (int i = 0; i < 4; i++)
		{
			// Each of the four buttons sits 84 bytes after the previous one, starting at +332, and
			// its dialog id follows the order in ids.
			Assert.True(Module1.GetDlgItem(bar, ids[i]) == ((CWnd*)((nint)first + 332 + 84 * i))->m_hWnd);
		}
		App(fade: true);
		// With fade on, message 16 makes exactly one extra window and leaves the preview without a
		// handle.
		Assert.Equal(1, WindowsMadeBy(h, 16u, 0u));
		Assert.True(first->m_hWnd == null);

		var second = (CWnd*)Module1.SystemPrintPreview_CreateObject();
		h = Module1.CreateWindowHandle(second, null);
		App(fade: false);
		// With fade off, command 58112, the last button's id, closes the preview without making a
		// window.
		Assert.Equal(0, WindowsMadeBy(h, 273u, 58112u));
		Assert.True(second->m_hWnd == null);
	}

	[Fact]
	public void CoolButtonIsAnOwnerDrawChildThatHandlesFocusAndLeave()
	{
		CWnd* parent = Module1.ConstructWnd((CWnd*)Module1.@new(84u));
		HWND__* ph = Module1.CreateWindowHandle(parent, null);
		var button = (CWnd*)Module1.ConstructCoolBtn((BXCoolBtn*)Module1.@new(156u));
		tagRECT rect = default;
		// Create stores the parent at +148 and the id at +152, and the button is then found under
		// the parent by id 1001.
		Assert.Equal(1, Module1.Create((BXCoolBtn*)button, S("Go"), 0x50000000u, &rect, parent, 1001u));
		Assert.True(*(CWnd**)((nint)button + 148) == parent);
		Assert.Equal(1001, *(int*)((nint)button + 152));
		HWND__* h = button->m_hWnd;
		Assert.True(Module1.GetDlgItem(ph, 1001) == h);
		sbyte* text = stackalloc sbyte[8];
		Module1.GetWindowTextA(h, text, 8);
		Assert.Equal("Go", new string(text));
		Assert.Equal(0, Module1.WndModifyStyle(button, 0u, 11u, 0u)); // BS_OWNERDRAW is already set
		// The owner-draw button handles message 20 itself and returns 1.
		Assert.Equal(1, Module1.SendMessageA(h, 20u, (uint)Module1.CreateCompatibleDC(null), 0));
	}

	[Fact]
	public void ProgressComboAndEditKeepTheirState()
	{
		HWND__* dlg = Module1.CreateWindowHandle(null, null);
		var bar = (CProgressCtrl*)Module1.WndFromHandle(Module1.GetDlgItem(dlg, 1));
		// SetPos returns the previous position: 0 at first, then 50 because 80 was held at the
		// range's top.
		Module1.SetRange(bar, -5, 50);
		Assert.Equal(0, Module1.SetPos(bar, 80));
		Assert.Equal(50, Module1.SetPos(bar, -9));
		// Message 1032 reports the low end of the range, -5.
		Assert.Equal(-5, Module1.SendMessageA(bar->m_hWnd, 1032u, 0u, 0));

		var combo = (CComboBox*)Module1.WndFromHandle(Module1.GetDlgItem(dlg, 2));
		foreach (string item in new[] { "a", "b", "c" })
		{
			Module1.SendMessageA(combo->m_hWnd, 323u, 0u, S(item));
		}
		Assert.Equal(-1, Module1.GetCurSel(combo));
		Assert.Equal(1, Module1.ComboSetCurSel(combo, 1));
		Assert.Equal(1, Module1.GetCurSel(combo));
		// An out-of-range index returns -1 and leaves no item selected.
		Assert.Equal(-1, Module1.ComboSetCurSel(combo, 7));
		Assert.Equal(-1, Module1.GetCurSel(combo));

		var edit = (CEdit*)Module1.WndFromHandle(Module1.GetDlgItem(dlg, 3));
		Module1.SetWindowTextA(edit->m_hWnd, S("one\ntwo"));
		Assert.Equal(2, Module1.EditGetLineCount(edit));
		// Selects from index 3 to the end, "\ntwo", so the replacement gives "one\n2\n3" with 3
		// lines; clearing 0 to 4 then removes "one\n".
		Module1.SendMessageA(edit->m_hWnd, 177u, 3u, -1);
		Module1.EditReplaceSel(edit, S("\n2\n3"), 1);
		Assert.Equal(3, Module1.EditGetLineCount(edit));
		Module1.SendMessageA(edit->m_hWnd, 177u, 0u, 4);
		Module1.EditClear(edit);
		sbyte* text = stackalloc sbyte[16];
		Module1.GetWindowTextA(edit->m_hWnd, text, 16);
		Assert.Equal("2\n3", new string(text));
	}

	[Fact]
	public void GdiWrappersAttachHandlesAndDcCallsUseTheirOwnHandle()
	{
		CPen pen = default;
		CBrush brush = default;
		CRgn region = default, none = default;
		CBitmap bitmap = default;
		tagRECT rect = new tagRECT { right = 10, bottom = 10 };
		Assert.Equal(1, Module1.PenCreate(&pen, 0, 1, 0u));
		Assert.Equal(1, Module1.BrushCreateSolid(&brush, 0xFFu));
		Assert.Equal(1, Module1.CreateRectRegion(&region, &rect));
		// With a null rectangle, no region is made and CreateRectRegion returns 0; loading bitmap
		// 130 also fails.
		Assert.Equal(0, Module1.CreateRectRegion(&none, null));
		Assert.Equal(0, Module1.BitmapLoad(&bitmap, 130u));
		Assert.True(Module1.GetSafeGdiHandle((CGdiObject*)&pen) != null && Module1.GetSafeGdiHandle((CGdiObject*)&brush) != null);
		// A wrapper with no handle, or a null wrapper, gives null.
		Assert.True(Module1.GetSafeGdiHandle((CGdiObject*)&none) == null && Module1.GetSafeGdiHandle(null) == null);
		Assert.True(Module1.GetSafeBitmapHandle(&bitmap) == null && Module1.GetSafeBitmapHandle(null) == null);

		CDC memory = default;
		Assert.Equal(1, Module1.DcCreateCompatible(&memory, null));
		bitmap.m_hObject = region.m_hObject;
		// The region handle is put into the bitmap wrapper; the first select returns null, and
		// selecting null then returns a wrapper with that handle.
		Assert.True(Module1.DcSelectBitmap(&memory, &bitmap) == null);
		Assert.True(Module1.DcSelectBitmap(&memory, null)->m_hObject == region.m_hObject);

		// Queries go to the attribute DC.
		CDC drawOnly = default, attribOnly = default;
		drawOnly.m_hDC = attribOnly.m_hAttribDC = memory.m_hDC;
		// A DC with only a drawing handle returns 0 to both queries; with the attribute handle
		// set, they return 2 and 1.
		Assert.Equal(new[] { 0, 2 }, new[] { Module1.DcGetBkMode(&drawOnly), Module1.DcGetBkMode(&attribOnly) });
		byte* metrics = stackalloc byte[56];
		Assert.Equal(new[] { 0, 1 }, new[] { Module1.DcGetTextMetrics(&drawOnly, (tagTEXTMETRICA*)metrics), Module1.DcGetTextMetrics(&attribOnly, (tagTEXTMETRICA*)metrics) });
	}
}
