// The document (CDspDoc), the processing views (CDspView and the views deriving from it), the
// signal generator's channel bar, the RIFF file's finish/close, and the CChannel/CCalibration ctors.
//
// Layouts decided here (32-bit offsets):
//   CDspDoc 288: CDocument base; +152 data type (1), +156 size (4096), +160 sample rate (96000.0),
//     +168 channels (2), +172 running, +176 stop requested, +180 continuous, +196 working list.
//   CDspView 1120: CView base (document +84); +672 output list, +676 second list, +1100 CChannelList*.
//   CChannelList 32: CObList at +4. CChannel 424, CCalibration 216: class table at +0, no fields read.
//   CArbFilterView 1952: +1644 filter channel count, +1660/+1664 filter channels for outputs 0/1,
//     +1668 rule kind (0 = multiply spectra, 1 = convolve), +1752 the filter list (flat response,
//     made by its OnInitialUpdate).
//   CSoundIOView 1400: +1332 bits per sample (16), +1340 channels (2).
//   CWaveFileInView 1416: CRiffFile at +1128. CWavSaveView 1264: CString +1124, CRiffFile +1132,
//     buffer +1212. CSigGenView 1132: +1112 current channel, +1124 channel bars, +1128 data list.
//   CRiffFile 80 (embedded, zero = closed): HMMIO +20, RIFF chunk +24, current chunk +44.
//   CSigGenChanDlgBar 416: CDialogBar base; see ConstructSigGenChanDlgBar.
internal unsafe partial class Module1
{
	/// <summary>Command ids of the document's Stop / Primary / Secondary actions.</summary>
	internal const uint DspDocCmdStop = 32771, DspDocCmdActionPrimary = 32772, DspDocCmdActionSecondary = 32773;

	/// <summary>
	/// Method tables for the document and each view class. Each is built on the first construction
	/// of that class and then shared by every later instance, so changing a slot changes it for all
	/// objects of that class.
	/// </summary>
	static void** s_dspDocVt, s_dspViewVt, s_arbFilterVt, s_oscVt, s_soundIoVt, s_specVt, s_waveInVt, s_wavSaveVt,
		s_dataLoggerVt, s_sigGenVt, s_sigGenBarVt, s_channelVt, s_calibrationVt;
	/// <summary>
	/// Message maps, built on first query and then reused.
	/// </summary>
	static AFX_MSGMAP* s_dspDocMap, s_dspViewMap, s_arbFilterMap, s_oscMap, s_soundIoMap, s_specMap, s_waveInMap, s_wavSaveMap, s_dataLoggerMap, s_sigGenBarMap;
	static CRuntimeClass* s_rcDspView;
	/// <summary>
	/// Runtime class records stored as addresses, with 0 meaning not yet created. CachedClass fills
	/// them.
	/// </summary>
	static nint s_rcDspDoc, s_rcArbFilter, s_rcOsc, s_rcSoundIo, s_rcSpec, s_rcWaveIn, s_rcWavSave, s_rcDataLogger,
		s_rcSigGen, s_rcSigGenBar, s_rcChannel, s_rcCalibration;

	/// <summary>
	/// Creates the runtime class record on the first call and stores its address in cache. Later
	/// calls return that same record, so every instance of a class reports one descriptor, and the
	/// arguments only matter the first time.
	/// </summary>
	static CRuntimeClass* CachedClass(ref nint cache, string name, int size, delegate*<CObject*> create, delegate*<CRuntimeClass*> baseClass)
	{
		if (cache == 0)
		{
			cache = (nint)NewRuntimeClass(name, size, create, baseClass);
		}
		return (CRuntimeClass*)cache;
	}

	/// <summary>A new CDSPFFTDataList shaped like the document's data.</summary>
	static CDSPFFTDataList* NewDocSizedList(CDspDoc* doc)
	{
		// The list is shaped by the document's channel count (+168), data type (+152), size (+156)
		// and sample rate (+160). With the constructor's defaults that is 2 channels of type 1,
		// 4096 long, at 96000.0. A failed creation is returned as null, and callers store that
		// null as is.
		var list = (CDSPFFTDataList*)CreateFFTDataList();
		if (list != null)
		{
			CreateChannels(list, *(int*)((nint)doc + DocChannelCountOffset), *(int*)((nint)doc + 152), *(int*)((nint)doc + 156), *(double*)((nint)doc + 160));
		}
		return list;
	}

	// ---- CDspDoc ----

	internal static CRuntimeClass* DspDocGetThisClass()
	{
		return CachedClass(ref s_rcDspDoc, "CDspDoc", 288, &CreateDspDocObject, &GetDspDocRuntimeClass);
	}

	/// <summary>
	/// Ignores obj, so every CDspDoc reports the cached class.
	/// </summary>
	static CRuntimeClass* DspDocClassOf(void* obj) => DspDocGetThisClass();

	/// <summary>
	/// ConstructDocument must run first: DerivedTable copies the table that CDocument's constructor
	/// installed. The working list at +196 is created last because NewDocSizedList reads the size,
	/// type, rate and channel fields set just before it.
	/// </summary>
	internal static CDspDoc* ConstructDspDoc(CDspDoc* doc)
	{
		ConstructDocument((CDocument*)doc);
		*(void***)doc = DerivedTable(ref s_dspDocVt, doc, &DspDocClassOf, (delegate*<CDspDoc*, AFX_MSGMAP*>)&GetDspDocMessageMap);
		*(int*)((nint)doc + 152) = 1;
		*(int*)((nint)doc + 156) = 4096;
		*(double*)((nint)doc + 160) = 96000.0;
		*(int*)((nint)doc + DocChannelCountOffset) = 2;
		*(int*)((nint)doc + 172) = 0;
		*(int*)((nint)doc + 176) = 0;
		*(int*)((nint)doc + 180) = 0;
		*(CDSPFFTDataList**)((nint)doc + 196) = NewDocSizedList(doc);
		return doc;
	}

	internal static AFX_MSGMAP* DspDocGetThisMessageMap()
	{
		// The three commands have no base map (null), so the map is exactly these entries, each a
		// void handler taking no arguments.
		return s_dspDocMap != null ? s_dspDocMap : (s_dspDocMap = NewMessageMap(null,
			MapEntry(WM_COMMAND, DspDocCmdStop, AfxSig.vv, (delegate*<CDspDoc*, void>)&OnDspDocStop),
			MapEntry(WM_COMMAND, DspDocCmdActionPrimary, AfxSig.vv, (delegate*<CDspDoc*, void>)&OnDspDocActionPrimary),
			MapEntry(WM_COMMAND, DspDocCmdActionSecondary, AfxSig.vv, (delegate*<CDspDoc*, void>)&OnDspDocActionSecondary)));
	}

	/// <summary>One pass: Prepare, Process, Finish of each view in list order; false at the first
	/// stage that returns 0.</summary>
	internal static bool DspDocProcessOnePass(CDspDoc* doc)
	{
		// Walks the list whose head is read at document +48. Each node holds the next node at +0
		// and the view at +8.
		nint node = *(nint*)((nint)doc + 48);
		while (node != 0)
		{
			void* view = *(void**)(node + 8);
			// The next node is read before the view's stages run, so the walk does not read the
			// node again after calling into the view.
			node = *(nint*)node;
			void** vtable = VtableOf(view);
			// Runs the slots VtPrepare through VtFinish in table order. A null slot is skipped,
			// and a view without a table runs nothing. For example, with views A and B, if B's
			// Process returns 0, then A's three stages and B's Prepare have run and B's Finish
			// does not.
			for (int slot = VtPrepare; vtable != null && slot <= VtFinish; slot++)
			{
				if (vtable[slot] != null && ((delegate*<void*, int>)vtable[slot])(view) == 0)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>Passes until a stop request (+176) or a failing stage; waiting messages are handled
	/// between passes. True when stopped by request, false on failure or when already running.</summary>
	internal static bool DspDocProcessUntilStopped(CDspDoc* doc)
	{
		// Running (+172) already set, for example by a call made while a pass handles waiting
		// messages: returns false without touching any flag, so the outer loop keeps its state.
		if (*(int*)((nint)doc + 172) != 0)
		{
			return false;
		}
		// Clears any old stop request, then marks the document running and continuous for the
		// whole loop.
		bool ok = true;
		*(int*)((nint)doc + 176) = 0;
		*(int*)((nint)doc + 172) = 1;
		*(int*)((nint)doc + 180) = 1;
		try
		{
			// The loop ends only when +176 becomes nonzero during a pass or while messages are
			// handled, or when a stage fails.
			while (*(int*)((nint)doc + 176) == 0)
			{
				if (!DspDocProcessOnePass(doc))
				{
					ok = false;
					break;
				}
				// Handling waiting messages between passes is what lets a handler set the stop
				// request while the loop runs. Without it only a failing stage could end the loop.
				PumpWaitingMessages();
			}
		}
		finally
		{
			*(int*)((nint)doc + 172) = 0;
			*(int*)((nint)doc + 176) = 0;
			*(int*)((nint)doc + 180) = 0;
		}
		// The finally block has already reset running, stop and continuous, including when a stage
		// throws. So the document can be started again afterwards.
		return ok;
	}

	// ---- CDspView ----

	internal static CRuntimeClass* DspViewGetThisClass()
	{
		// Same caching as CachedClass, but kept as a typed pointer.
		return s_rcDspView != null ? s_rcDspView : (s_rcDspView = NewRuntimeClass("CDspView", 1120, &CreateDspView, &DspViewGetBaseClass));
	}

	static CRuntimeClass* DspViewClassOf(void* obj) => DspViewGetThisClass();

	/// <summary>
	/// The base Close does nothing and reports success with 1.
	/// </summary>
	static int DspViewClose(CDspView* view) => 1;

	/// <summary>
	/// ConstructView must run first: the CDspView table is a copy of the CView table it installs.
	/// The three list pointers are zeroed so that OnInitialUpdate knows to create them.
	/// </summary>
	internal static CDspView* ConstructDspView(CDspView* view)
	{
		ConstructView((CView*)view);
		if (s_dspViewVt == null)
		{
			// Built once. Because derived constructors call ConstructDspView before DerivedTable,
			// every derived table starts as a copy of this one and inherits these slots unless it
			// replaces them.
			void** table = NewVtable(VtableOf(view));
			table[VtGetRuntimeClass] = (delegate*<void*, CRuntimeClass*>)&DspViewClassOf;
			table[VtGetMessageMap] = (delegate*<CDspView*, AFX_MSGMAP*>)&DspViewGetMessageMap;
			table[VtOnInitialUpdate] = (delegate*<CDspView*, void>)&DspViewOnInitialUpdate;
			table[VtOnUpdate] = (delegate*<CDspView*, CView*, int, CObject*, void>)&DspViewOnUpdate;
			table[VtIsValid] = (delegate*<CDspView*, bool>)&DspViewIsValid;
			table[VtPrepare] = (delegate*<CDspView*, int>)&DspViewPrepare;
			table[VtProcess] = (delegate*<CDspView*, int>)&DspViewProcess;
			table[VtFinish] = (delegate*<CDspView*, int>)&DspViewFinish;
			table[VtClose] = (delegate*<CDspView*, int>)&DspViewClose;
			s_dspViewVt = table;
		}
		*(void***)view = s_dspViewVt;
		*(nint*)((nint)view + 672) = 0;
		*(nint*)((nint)view + 676) = 0;
		*(nint*)((nint)view + 1100) = 0;
		return view;
	}

	internal static AFX_MSGMAP* DspViewGetThisMessageMap()
	{
		// WM_CTLCOLOR 25, WM_DRAWITEM 43, WM_MOVE 3 (DspViewOnMove calls Default).
		return s_dspViewMap != null ? s_dspViewMap : (s_dspViewMap = NewMessageMap(null,
			MapEntry(WM_CTLCOLOR, 0u, AfxSig.hctl, (delegate*<CDspView*, CDC*, CWnd*, uint, HBRUSH__*>)&DspViewOnCtlColor),
			MapEntry(WM_DRAWITEM, 0u, AfxSig.vip, (delegate*<CDspView*, int, tagDRAWITEMSTRUCT*, void>)&DspViewOnDrawItem),
			MapEntry(3u, 0u, AfxSig.vii, (delegate*<CDspView*, int, int, void>)&DspViewOnMove)));
	}

	/// <summary>OnInitialUpdate: the two data lists and the channel list, sized from the document,
	/// where still null; then CView's (OnUpdate).</summary>
	internal static void DspViewOnInitialUpdate(CDspView* view)
	{
		CDspDoc* doc = GetViewDocument(view);
		// Visits +672 and then +676 (offset steps by 4). A list that already exists is kept, and a
		// null document skips both.
		for (int offset = 672; doc != null && offset <= 676; offset += 4)
		{
			if (*(nint*)((nint)view + offset) == 0)
			{
				*(CDSPFFTDataList**)((nint)view + offset) = NewDocSizedList(doc);
			}
		}
		if (doc != null && *(nint*)((nint)view + 1100) == 0)
		{
			// Allocates 32 bytes and constructs a CObList at +4 with a block size of 10, then adds
			// one channel per document channel (2 by default).
			var channels = (CChannelList*)@new(32u);
			// On a failed allocation, null is stored at +1100, so the next OnInitialUpdate tries
			// again.
			if (channels != null)
			{
				ConstructObList((CObList*)((nint)channels + 4), 10);
				AllocNewChannels(channels, *(int*)((nint)doc + DocChannelCountOffset));
			}
			*(CChannelList**)((nint)view + 1100) = channels;
		}
		// CView's handler runs last, so OnUpdate already sees the lists and channels.
		ViewOnInitialUpdate(view);
	}

	/// <summary>A derived class's table: a copy of the base table obj holds, with the class's own
	/// slots (a null runtime class keeps the base's).</summary>
	static void** DerivedTable(ref void** cache, void* obj, delegate*<void*, CRuntimeClass*> classOf, void* map,
		void* prepare = null, void* process = null, void* finish = null, void* close = null)
	{
		// Only the first call builds the table. Later calls return the cache and ignore every
		// other argument, so the table copied is the one held by the first object constructed.
		if (cache == null)
		{
			void** table = NewVtable(VtableOf(obj));
			// The message map slot is always replaced. The runtime class and the four stage slots
			// are replaced only when given, otherwise the copied base entries stay.
			if (classOf != null) table[VtGetRuntimeClass] = classOf;
			table[VtGetMessageMap] = map;
			if (prepare != null) table[VtPrepare] = prepare;
			if (process != null) table[VtProcess] = process;
			if (finish != null) table[VtFinish] = finish;
			if (close != null) table[VtClose] = close;
			cache = table;
		}
		return cache;
	}

	// ---- CArbFilterView ----

	static CRuntimeClass* ArbFilterClassOf(void* obj) => CachedClass(ref s_rcArbFilter, "CArbFilterView", 1952, &CreateArbFilterView, &GetArbFilterViewRuntimeClass);

	internal static CArbFilterView* ConstructArbFilterView(CArbFilterView* view)
	{
		// Must come first so that DerivedTable copies the CDspView table.
		ConstructDspView((CDspView*)view);
		void** table = DerivedTable(ref s_arbFilterVt, view, &ArbFilterClassOf, (delegate*<CArbFilterView*, AFX_MSGMAP*>)&GetArbFilterViewMessageMap,
			(delegate*<CArbFilterView*, int>)&ArbFilterPrepare, (delegate*<CArbFilterView*, int>)&ArbFilterProcess,
			(delegate*<CArbFilterView*, int>)&ArbFilterFinish);
		// Set on the shared table on every construction. The value is the same each time, so this
		// is harmless after the first.
		table[VtOnInitialUpdate] = (delegate*<CArbFilterView*, void>)&ArbFilterViewOnInitialUpdate;
		*(void***)view = table;
		*(int*)((nint)view + 1644) = 0;
		*(int*)((nint)view + 1660) = 0;
		*(int*)((nint)view + 1664) = 1;
		*(int*)((nint)view + 1668) = 0;
		*(nint*)((nint)view + 1752) = 0;
		return view;
	}

	/// <summary>DspViewOnInitialUpdate, then the filter list (+1752) where still null: the document's shape with a flat
	/// response (magnitude 1, phase 0, a unit impulse in time); +1644 its channel count.</summary>
	internal static void ArbFilterViewOnInitialUpdate(CArbFilterView* view)
	{
		DspViewOnInitialUpdate((CDspView*)view);
		CDspDoc* doc = GetViewDocument((CDspView*)view);
		// An existing filter list is kept as it is, and so is its channel count at +1644.
		if (doc == null || *(nint*)((nint)view + 1752) != 0)
		{
			return;
		}
		CDSPFFTDataList* filter = NewDocSizedList(doc);
		*(CDSPFFTDataList**)((nint)view + 1752) = filter;
		// A failed creation leaves +1752 null, so a later OnInitialUpdate tries again, and +1644
		// is left unchanged.
		if (filter == null)
		{
			return;
		}
		int channels = *(int*)((nint)doc + DocChannelCountOffset);
		for (int channelIndex = 0; channelIndex < channels; channelIndex++)
		{
			CDSPFFTData* item = GetChannel(filter, channelIndex);
			// Fills the three data blocks at item +4, +8 and +12.
			for (int part = 4; item != null && part <= 12; part += 4)
			{
				CDSPData* data = *(CDSPData**)((nint)item + part);
				// Each block's sample array is read at +24 and its length at +8. A null block or
				// array gives a count of 0, so nothing is written.
				double* samples = data == null ? null : *(double**)((nint)data + 24);
				int count = samples == null ? 0 : *(int*)((nint)data + 8);
				for (int sampleIndex = 0; sampleIndex < count; sampleIndex++)
				{
					// With 4096 samples: part +4 becomes 1, 0, 0, … (the impulse), part +8 is all
					// 1.0, and part +12 is all 0.0.
					samples[sampleIndex] = part == 8 || (part == 4 && sampleIndex == 0) ? 1.0 : 0.0;
				}
			}
		}
		*(int*)((nint)view + 1644) = channels;
	}

	/// <summary>
	/// No entries of its own. Messages go to the CDspView map given as its base.
	/// </summary>
	internal static AFX_MSGMAP* ArbFilterViewGetThisMessageMap() => s_arbFilterMap != null ? s_arbFilterMap : (s_arbFilterMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- COscView ----

	static CRuntimeClass* OscClassOf(void* obj) => CachedClass(ref s_rcOsc, "COscView", 1520, &CreateOscView, &OscViewGetBaseClass);

	internal static COscView* ConstructOscView(COscView* view)
	{
		// Replaces Prepare and Process only. Finish and Close come from CDspView.
		ConstructDspView((CDspView*)view);
		*(void***)view = DerivedTable(ref s_oscVt, view, &OscClassOf, (delegate*<COscView*, AFX_MSGMAP*>)&OscViewGetMessageMap,
			(delegate*<COscView*, int>)&OscViewPrepare, (delegate*<COscView*, int>)&OscViewProcess);
		return view;
	}

	internal static AFX_MSGMAP* OscViewGetThisMessageMap() => s_oscMap != null ? s_oscMap : (s_oscMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- CSoundIOView ----

	static CRuntimeClass* SoundIoClassOf(void* obj) => CachedClass(ref s_rcSoundIo, "CSoundIOView", 1400, &SoundIOView_CreateObject, &SoundIOView_GetRuntimeClass);

	internal static CSoundIOView* ConstructSoundIOView(CSoundIOView* view)
	{
		// No stage overrides. Bits per sample and channels are written as 16-bit values: 16 and 2.
		ConstructDspView((CDspView*)view);
		*(void***)view = DerivedTable(ref s_soundIoVt, view, &SoundIoClassOf, (delegate*<CSoundIOView*, AFX_MSGMAP*>)&SoundIOView_GetMessageMap);
		*(ushort*)((nint)view + 1332) = 16;
		*(ushort*)((nint)view + 1340) = 2;
		return view;
	}

	internal static AFX_MSGMAP* SoundIOViewGetThisMessageMap() => s_soundIoMap != null ? s_soundIoMap : (s_soundIoMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- CSpecView ----

	static CRuntimeClass* SpecClassOf(void* obj) => CachedClass(ref s_rcSpec, "CSpecView", 1408, &SpecView_CreateObject, &SpecView_GetRuntimeClass);

	internal static CSpecView* ConstructSpecView(CSpecView* view)
	{
		// Only Close is replaced. The processing stages stay those of CDspView.
		ConstructDspView((CDspView*)view);
		*(void***)view = DerivedTable(ref s_specVt, view, &SpecClassOf, (delegate*<CSpecView*, AFX_MSGMAP*>)&SpecView_GetMessageMap,
			close: (delegate*<CSpecView*, int>)&SpecView_Close);
		return view;
	}

	internal static AFX_MSGMAP* SpecViewGetThisMessageMap() => s_specMap != null ? s_specMap : (s_specMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- CWaveFileInView ----

	static CRuntimeClass* WaveInClassOf(void* obj) => CachedClass(ref s_rcWaveIn, "CWaveFileInView", 1416, &WaveFileInView_CreateObject, &WaveFileInView_GetRuntimeClass);

	internal static CWaveFileInView* ConstructWaveFileInView(CWaveFileInView* view)
	{
		// A zero handle marks the embedded RIFF file (+1128) as closed, which RiffFinish and
		// RiffClose test before doing anything.
		ConstructDspView((CDspView*)view);
		*(void***)view = DerivedTable(ref s_waveInVt, view, &WaveInClassOf, (delegate*<CWaveFileInView*, AFX_MSGMAP*>)&WaveFileInView_GetMessageMap,
			close: (delegate*<CWaveFileInView*, int>)&WaveFileInView_Close);
		*(nint*)((nint)view + 1128 + RiffHandleOffset) = 0;
		return view;
	}

	internal static AFX_MSGMAP* WaveFileInViewGetThisMessageMap() => s_waveInMap != null ? s_waveInMap : (s_waveInMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- CWavSaveView ----

	static CRuntimeClass* WavSaveClassOf(void* obj) => CachedClass(ref s_rcWavSave, "CWavSaveView", 1264, &WavSaveView_CreateObject, &WavSaveView_GetRuntimeClass);

	internal static CWavSaveView* ConstructWavSaveView(CWavSaveView* view)
	{
		// Zeroes the CString at +1124, marks the RIFF file at +1132 closed, and clears the buffer
		// pointer at +1212.
		ConstructDspView((CDspView*)view);
		*(void***)view = DerivedTable(ref s_wavSaveVt, view, &WavSaveClassOf, (delegate*<CWavSaveView*, AFX_MSGMAP*>)&WavSaveView_GetMessageMap,
			close: (delegate*<CWavSaveView*, int>)&WavSaveView_Close);
		*(nint*)((nint)view + 1124) = 0;
		*(nint*)((nint)view + 1132 + RiffHandleOffset) = 0;
		*(nint*)((nint)view + 1212) = 0;
		return view;
	}

	internal static AFX_MSGMAP* WavSaveViewGetThisMessageMap() => s_wavSaveMap != null ? s_wavSaveMap : (s_wavSaveMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- CDataLoggerView ----

	static CRuntimeClass* DataLoggerClassOf(void* obj) => CachedClass(ref s_rcDataLogger, "CDataLoggerView", 1624, &CreateDataLoggerView, &DataLoggerViewGetBaseClass);

	internal static CDataLoggerView* ConstructDataLoggerView(CDataLoggerView* view)
	{
		ConstructDspView((CDspView*)view);
		*(void***)view = DerivedTable(ref s_dataLoggerVt, view, &DataLoggerClassOf, (delegate*<CDataLoggerView*, AFX_MSGMAP*>)&GetMessageMap);
		return view;
	}

	internal static AFX_MSGMAP* DataLoggerViewGetThisMessageMap() => s_dataLoggerMap != null ? s_dataLoggerMap : (s_dataLoggerMap = NewMessageMap(&DspViewGetThisMessageMap));

	// ---- CSigGenView ----

	static CRuntimeClass* SigGenClassOf(void* obj) => CachedClass(ref s_rcSigGen, "CSigGenView", 1132, &CreateSigGenView, &GetSigGenViewClass);

	/// <summary>
	/// Adapts SigGenViewIsValid's integer result to the bool the IsValid slot uses. Nonzero means
	/// true.
	/// </summary>
	static bool SigGenViewIsValidSlot(CSigGenView* view) => SigGenViewIsValid(view) != 0;

	internal static CSigGenView* ConstructSigGenView(CSigGenView* view)
	{
		ConstructDspView((CDspView*)view);
		// Uses the CDspView message map, not one of its own.
		void** table = DerivedTable(ref s_sigGenVt, view, &SigGenClassOf, (delegate*<CDspView*, AFX_MSGMAP*>)&DspViewGetMessageMap);
		table[VtIsValid] = (delegate*<CSigGenView*, bool>)&SigGenViewIsValidSlot;
		table[VtOnInitialUpdate] = (delegate*<CSigGenView*, void>)&SigGenViewOnInitialUpdate;
		*(void***)view = table;
		*(int*)((nint)view + ViewCurrentChannelOffset) = 0;
		*(nint*)((nint)view + ViewChannelListOffset) = 0;
		*(nint*)((nint)view + ViewFftDataListOffset) = 0;
		return view;
	}

	/// <summary>
	/// Null allocation: returns null without constructing.
	/// </summary>
	internal static CObject* CreateSigGenView()
	{
		var memory = (CSigGenView*)@new(1132u);
		CSigGenView* view = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				view = ConstructSigGenView(memory);
			}
			constructed = true;
		}
		finally
		{
			// If construction throws, constructed stays false and the memory is freed here before
			// the exception continues.
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
			}
		}
		return (CObject*)view;
	}

	// ---- CSigGenChanDlgBar ----

	static CRuntimeClass* SigGenBarClassOf(void* obj) => CachedClass(ref s_rcSigGenBar, "CSigGenChanDlgBar", 416, &CreateSigGenChanDlgBar, &GetSigGenChanDlgBarClass);

	/// <summary>Starting values: mode 0, output on (+296), pulse 0..0.5 of a period of 1 (+216,
	/// +224, +232), sweep step 0 of 1 (+280, +288), and a maximal-length 16-bit pseudo-random
	/// sequence: register bits 0..15 (+300), tap mask 0xB400 (table +312, index +304 = 0), seed 1
	/// (+308), output bit mask 1 (+408), 65535 samples (+256).</summary>
	internal static CSigGenChanDlgBar* ConstructSigGenChanDlgBar(CSigGenChanDlgBar* bar)
	{
		// The dialog bar base must be constructed before DerivedTable copies its table.
		ConstructDialogBar((CControlBar*)bar);
		*(void***)bar = DerivedTable(ref s_sigGenBarVt, bar, &SigGenBarClassOf, (delegate*<CSigGenChanDlgBar*, AFX_MSGMAP*>)&GetSigGenChanDlgBarMessageMap);
		nint barAddress = (nint)bar;
		*(int*)(barAddress + ChanModeOffset) = 0;
		*(double*)(barAddress + ChanPulseStartOffset) = 0.0;
		*(double*)(barAddress + ChanPulseEndOffset) = 0.5;
		*(double*)(barAddress + ChanPulsePeriodOffset) = 1.0;
		*(double*)(barAddress + ChanPhaseOffset) = 0.0;
		*(int*)(barAddress + ChanSampleCountOffset) = 65535;
		*(double*)(barAddress + 280) = 0.0;
		*(double*)(barAddress + 288) = 1.0;
		*(short*)(barAddress + ChanOutputEnabledOffset) = 1;
		*(int*)(barAddress + ChanRegisterLengthOffset) = 15;
		*(int*)(barAddress + ChanTapIndexOffset) = 0;
		*(int*)(barAddress + ChanShiftRegisterOffset) = 1;
		*(int*)(barAddress + ChanTapTableOffset) = 0xB400;
		*(int*)(barAddress + ChanOutputMaskOffset) = 1;
		return bar;
	}

	internal static AFX_MSGMAP* SigGenChanDlgBarGetThisMessageMap()
	{
		// No base map. The bar handles control coloring and owner drawing itself.
		return s_sigGenBarMap != null ? s_sigGenBarMap : (s_sigGenBarMap = NewMessageMap(null,
			MapEntry(WM_CTLCOLOR, 0u, AfxSig.hctl, (delegate*<CSigGenChanDlgBar*, CDC*, CWnd*, uint, HBRUSH__*>)&SigGenChanDlgBarOnCtlColor),
			MapEntry(WM_DRAWITEM, 0u, AfxSig.vip, (delegate*<CSigGenChanDlgBar*, int, tagDRAWITEMSTRUCT*, void>)&SigGenChanDlgBarOnDrawItem)));
	}

	// ---- CRiffFile ----

	/// <summary>Finish: ascend out of the current (data) chunk and the RIFF chunk so that their sizes
	/// are written.</summary>
	internal static void RiffFinish(CRiffFile* file)
	{
		// Closed file (null handle): nothing is written.
		var handle = *(HMMIO__**)((nint)file + RiffHandleOffset);
		if (handle != null)
		{
			// +44 is ascended only when a chunk was created or found there (its data offset set).
			if (((_MMCKINFO*)((nint)file + RiffChunkOffset))->dwDataOffset != 0)
			{
				// The inner chunk is ascended before its parent. The RIFF chunk's size is then
				// fixed with the position at the end of the data chunk, covering all of it.
				mmioAscend(handle, (_MMCKINFO*)((nint)file + RiffChunkOffset), 0u);
			}
			// The RIFF chunk at +24 is always ascended while the file is open.
			mmioAscend(handle, (_MMCKINFO*)((nint)file + RiffParentChunkOffset), 0u);
		}
	}

	internal static void RiffClose(CRiffFile* file)
	{
		var handle = *(HMMIO__**)((nint)file + RiffHandleOffset);
		if (handle != null)
		{
			// The handle is set back to null, so a second close, or a later RiffFinish, does
			// nothing.
			mmioClose(handle, 0u);
			*(HMMIO__**)((nint)file + RiffHandleOffset) = null;
		}
	}

	// ---- CChannel, CCalibration (no fields read by the callers) ----

	static CRuntimeClass* ChannelClassOf(void* obj) => CachedClass(ref s_rcChannel, "CChannel", 424, &CreateChannel, &ChannelGetBaseClass);
	static CRuntimeClass* CalibrationClassOf(void* obj) => CachedClass(ref s_rcCalibration, "CCalibration", 216, &CreateCalibration, &CalibrationGetBaseClass);

	/// <summary>CObject base: only the class table.</summary>
	internal static CChannel* ConstructChannel(CChannel* channel)
	{
		*(void***)channel = ClassTable(ref s_channelVt, null, &ChannelClassOf);
		return channel;
	}

	internal static CCalibration* ConstructCalibration(CCalibration* calibration)
	{
		*(void***)calibration = ClassTable(ref s_calibrationVt, null, &CalibrationClassOf);
		return calibration;
	}
}
