/*
 * Drives the DSP document through Module1 raw pointers: each test builds a document with NewDoc,
 * joins views with AddView, then reads and writes fields at fixed byte offsets to check results.
 * The document's primary and secondary passes run the joined views in order. A running, stop and
 * continuous flag at +172, +176 and +180 control a run. Later tests cover a view's channel list,
 * HLS colour conversion and rounding on a channel, and the complex-number helpers. NewDoc and
 * AddView are also used by the signal I/O tests.
 */
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Document and processing chain, channels and colours, complex numbers.</summary>
public unsafe class DocumentTests
{
	/// <summary>
	/// Creates the application object on first use, before any document, so every document made
	/// after that shares it.
	/// </summary>
	internal static CDspDoc* NewDoc()
	{
		if (Module1.DspAppObject == null)
		{
			Module1.ConstructDspAppObject();
		}
		return (CDspDoc*)Module1.CreateDspDocObject();
	}

	/// <summary>Joins a view as WinAppOpenNewDocument does: a window, the document, OnInitialUpdate.</summary>
	internal static T* AddView<T>(CDspDoc* doc, CObject* view) where T : unmanaged
	{
		// Order matters here: the view gets a window handle before it joins the document, and
		// OnInitialUpdate is called through the VtOnInitialUpdate vtable slot only once the view
		// belongs to the document.
		Module1.CreateWindowHandle((CWnd*)view, null);
		Module1.DocumentAddView((CDocument*)doc, (CView*)view);
		((delegate*<void*, void>)Module1.VtableOf(view)[Module1.VtOnInitialUpdate])(view);
		return (T*)view;
	}

	/// <summary>
	/// Returns an HGlobal ANSI copy of s for the Module1 string setters.
	/// </summary>
	internal static sbyte* Ansi(string s) => (sbyte*)Marshal.StringToHGlobalAnsi(s);

	/// <summary>
	/// Reads the channel-data handle stored at obj + offset and returns that channel's sample
	/// array: offset 672 on a view, or 196 for the document's working data.
	/// </summary>
	static double* Time(void* obj, int offset, int ch) => (double*)Module1.GetChannelTimeData(*(int*)((nint)obj + offset), ch);

	/// <summary>
	/// Compares, in order, the running, stop and continuous flags at +172, +176 and +180.
	/// </summary>
	static void Flags(CDspDoc* d, int running, int stop, int continuous) =>
		Assert.Equal(new[] { running, stop, continuous }, new[] { *(int*)((nint)d + 172), *(int*)((nint)d + 176), *(int*)((nint)d + 180) });

	/// <summary>
	/// Process replacement for a vtable slot; returning 0 is how a stage reports failure.
	/// </summary>
	static int Fail(void* view) => 0;

	[Fact]
	public void OnePassRunsEachViewAndTheFilterOutputBecomesTheWorkingData()
	{
		CDspDoc* doc = NewDoc();
		Assert.Equal((1, 4096, 96000.0, 2), (Module1.GetDspDocState(doc), Module1.GetDocValue(doc), Module1.GetDspDocDouble(doc), Module1.GetDspDocInt(doc)));
		Module1.SetModifiedFlag((CDocument*)doc, 1);
		Assert.Equal(1, Module1.GetModifiedFlag((CDocument*)doc));
		Module1.StringSet(Module1.GetTitle((CDocument*)doc), Ansi("Take 1"));
		Module1.StringSet(Module1.GetPathName((CDocument*)doc), Ansi("/tmp/take1.dsp"));
		Assert.Equal("Take 1", new string(Module1.GetString((ATL.CSimpleString*)Module1.GetTitle((CDocument*)doc))));
		Assert.Equal("/tmp/take1.dsp", new string(Module1.GetString((ATL.CSimpleString*)Module1.GetPathName((CDocument*)doc))));

		var osc = AddView<COscView>(doc, Module1.CreateOscView());
		var arb = AddView<CArbFilterView>(doc, Module1.CreateArbFilterView());
		// Marks sample 7 of the oscilloscope's first channel and sample 3 of the document's
		// working data, so the pass's effect on each can be seen.
		Time(osc, 672, 0)[7] = 5.0;
		Time(doc, 196, 0)[3] = 0.25;
		Assert.True(Module1.DspDocActionPrimary(doc));
		// After one pass the marked oscilloscope sample is back at 0. The view holds 4096 at +1428
		// and 1/96000 at +1432, the reciprocal of the document's 96000.0. The document's
		// working-data handle at +196 is now the filter view's handle from +672, and sample 3
		// there still reads 0.25.
		Assert.Equal(0.0, Time(osc, 672, 0)[7]);
		Assert.Equal(4096, *(int*)((nint)osc + 1428));
		Assert.Equal(1 / 96000.0, *(double*)((nint)osc + 1432));
		Assert.Equal(*(nint*)((nint)arb + 672), *(nint*)((nint)doc + 196));
		Assert.Equal(0.25, Time(doc, 196, 0)[3], 9);

		// After PassDocToApp, the object the module state holds at +4 points back at this document
		// from its field +400.
		Module1.PassDocToApp(doc);
		Assert.Equal((nint)doc, *(nint*)(*(nint*)((nint)Module1.AfxGetModuleState() + 4) + 400));
	}

	[Fact]
	public void SecondaryRunsUntilTheStopCommandOrAFailingStage()
	{
		CDspDoc* doc = NewDoc();
		var osc = AddView<COscView>(doc, Module1.CreateOscView());
		// The stop command is posted rather than sent, so it waits in the queue until Secondary
		// runs. Secondary returns true once it has been handled, leaving all three flags at 0.
		Module1.PostMessageA(((CWnd*)osc)->m_hWnd, 273u, Module1.DspDocCmdStop, 0);
		Assert.True(Module1.DspDocActionSecondary(doc));
		// +1188 reads 1 on a view the pass reached.
		Assert.Equal(1, *(int*)((nint)osc + 1188));
		Flags(doc, 0, 0, 0);

		// A failing Process ends the pass before the later view, and the run without a stop.
		CDspDoc* failing = NewDoc();
		var bad = AddView<CDspView>(failing, Module1.CreateDspView());
		// Points the first view at a table from NewVtable whose Process slot holds Fail, so this
		// view's stage fails.
		void** table = Module1.NewVtable(Module1.VtableOf(bad));
		table[Module1.VtProcess] = (void*)(delegate*<void*, int>)&Fail;
		*(void***)bad = table;
		var later = AddView<COscView>(failing, Module1.CreateOscView());
		Module1.PostMessageA(((CWnd*)bad)->m_hWnd, 273u, Module1.DspDocCmdStop, 0);
		// Both passes return false, the later view's +1188 stays 0, and the flags end cleared.
		Assert.False(Module1.DspDocActionSecondary(failing));
		Assert.False(Module1.DspDocActionPrimary(failing));
		Assert.Equal(0, *(int*)((nint)later + 1188));
		Flags(failing, 0, 0, 0);
		// Drains the stop message still queued for this document's view, since the failed run
		// ended before handling it.
		Module1.PumpWaitingMessages();
	}

	[Fact]
	public void StopRequestsAreKeptOnlyWhileRunning()
	{
		CDspDoc* doc = NewDoc();
		HWND__* wnd = ((CWnd*)AddView<CDspView>(doc, Module1.CreateDspView()))->m_hWnd;
		*(int*)((nint)doc + 172) = 1;
		Assert.True(Module1.RequestDspDocStop(doc));
		Flags(doc, 1, 1, 0);
		Assert.False(Module1.DspDocActionSecondary(doc));
		*(int*)((nint)doc + 176) = 0;
		// The stop command while running sets the stop flag again, as RequestDspDocStop does.
		Module1.SendMessageA(wnd, 273u, Module1.DspDocCmdStop, 0);
		Flags(doc, 1, 1, 0);

		*(int*)((nint)doc + 172) = 0;
		*(int*)((nint)doc + 180) = 1;
		// Not running but continuous: the command clears continuous too, leaving every flag at 0.
		Module1.SendMessageA(wnd, 273u, Module1.DspDocCmdStop, 0);
		Flags(doc, 0, 0, 0);
		*(int*)((nint)doc + 176) = 1;
		*(int*)((nint)doc + 180) = 1;
		// When not running, RequestDspDocStop returns false and clears both the stop and
		// continuous flags set just before.
		Assert.False(Module1.RequestDspDocStop(doc));
		Flags(doc, 0, 0, 0);
	}

	[Fact]
	public void ViewChannelsComeFromTheDocumentAndGrowOnRequest()
	{
		var view = AddView<CDspView>(NewDoc(), Module1.CreateDspView());
		// The view's channel list pointer sits at +1100; the channels at indexes 0 and 1 are
		// distinct.
		var list = *(CChannelList**)((nint)view + 1100);
		CChannel* first = Module1.DspViewGetChannel(view, 0);
		Assert.True(first != null && Module1.DspViewGetChannel(view, 1) != null && Module1.DspViewGetChannel(view, 1) != first);
		Assert.True(Module1.DspViewGetChannel(view, 2) == null);
		// AllocNewChannels returns 1 even for a count of 0, which adds nothing. A count of 2 adds
		// indexes 2 and 3, and GetChannelAt gives null past the end (4) or for -1.
		Assert.Equal(1, Module1.AllocNewChannels(list, 0));
		Assert.True(Module1.DspViewGetChannel(view, 2) == null);
		Assert.Equal(1, Module1.AllocNewChannels(list, 2));
		Assert.True(Module1.DspViewGetChannel(view, 3) != null && Module1.GetChannelAt(list, 3) == Module1.DspViewGetChannel(view, 3));
		Assert.True(Module1.GetChannelAt(list, 4) == null && Module1.GetChannelAt(list, -1) == null);
		// A view never joined to a document has no channels.
		Assert.True(Module1.DspViewGetChannel((CDspView*)Module1.CreateDspView(), 0) == null);
	}

	[Fact]
	public void HlsColoursAndRounding()
	{
		var ch = (CChannel*)Module1.CreateChannel();
		// Results are COLORREF values with red in the low byte. Hue 0 gives red and hue 160 gives
		// blue, luminance 180 moves toward white, and saturation 0 gives grey whatever the hue.
		Assert.Equal(0x0000FFu, Module1.RgbHls(ch, 0, 120, 240));
		Assert.Equal(0xFF0000u, Module1.RgbHls(ch, 160, 120, 240));
		Assert.Equal(0x8080FFu, Module1.RgbHls(ch, 0, 180, 240));
		Assert.Equal(0x7F7F7Fu, Module1.RgbHls(ch, 50, 120, 0));
		// HueToRGB with levels 0 and 240 on a 0–240 hue scale: 20 gives 120, 100 gives 240, 140
		// gives 120 and 200 gives 0. 250 behaves as 10 and gives 60.
		foreach (var (hue, expected) in new (ushort, int)[] { (20, 120), (100, 240), (140, 120), (200, 0), (250, 60) })
		{
			Assert.Equal(expected, Module1.HueToRGB(ch, 0, 240, hue));
		}
		// Halves round upward, so 2.5 goes to 3 and -2.5 to -2. The view's Round gives the same
		// results and works with a null view.
		foreach (var (x, expected) in new[] { (2.5, 3), (-2.5, -2), (2.4, 2) })
		{
			Assert.Equal(expected, Module1.Round(ch, x));
			Assert.Equal(expected, Module1.DspViewRound(null, x));
		}
	}

	[Fact]
	public void ComplexMagnitudePhaseAndRealPart()
	{
		// Two 24-byte objects; the real part sits at +8.
		var a = (CComplex*)Module1.@new(24u);
		var b = (CComplex*)Module1.@new(24u);
		// No setter exists for the imaginary part (+16).
		*(double*)((nint)a + 8) = 3;
		*(double*)((nint)a + 16) = -4;
		// ConstructCComplex fills b from a and returns b. Here 3 and -4 give magnitude 5 and a
		// phase of about -53.13, in degrees.
		Assert.True(Module1.ConstructCComplex(b, a) == b);
		Assert.Equal((5.0, -53.130102354, 3.0), (Module1.GetMagnitude(b), System.Math.Round(Module1.GetPhase(b), 9), Module1.GetRealPart(b)));
		double real = -2;
		// Built from a lone double, b loses its imaginary -4: magnitude 2 and phase 180 fit an
		// imaginary part of 0.
		Module1.ConstructCComplex(b, &real);
		Assert.Equal((2.0, 180.0, -2.0), (Module1.GetMagnitude(b), System.Math.Round(Module1.GetPhase(b), 9), Module1.GetRealPart(b)));
	}
}
