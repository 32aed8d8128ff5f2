using System.Runtime.InteropServices;

// The application (CDspApp), its frames (CMainFrame, CSplitter), the print preview, the status bar,
// the splash window and the module's start list.
internal unsafe partial class Module1
{
	// CDspApp (412 bytes): CWinApp base; +388 themes/option flag, +392 fade on, +396 fade time in ms,
	// +400 the active document, +404 theme colour (COLORREF), +408 theme brush (created once).
	internal const uint DspAppSize = 412u;

	/// <summary>The global application object, made by the module's start list.</summary>
	internal static CDspApp* DspAppObject;

	private static void** dspAppVtable, mainFrameVtable, splitterVtable, previewVtable, splashVtable;
	private static AFX_MSGMAP* dspAppMap, mainFrameMap, splitterMap, previewMap, statusBarMap, splashMap;
	private static CRuntimeClass* splitterClass;
	private static sbyte* dspAppName;

	/// <summary>The splash window while it is shown, else null.</summary>
	internal static CSplashWnd* SplashWndCurrent;

	/// <summary>The splash's enable flag.</summary>
	internal static int SplashWndEnabled = 1;

	/// <summary>Set while a menu is open in a splitter frame (see Splitter_OnMenuSelect).</summary>
	internal static int SplitterMenuOpen;

	internal static CDspApp* ConstructDspApp(CDspApp* app)
	{
		if (dspAppName == null)
		{
			dspAppName = (sbyte*)Marshal.StringToHGlobalAnsi("Dsp");
		}
		ConstructWinApp((CWinApp*)app, dspAppName);
		if (dspAppVtable == null)
		{
			dspAppVtable = NewVtable(VtableOf(app));
			dspAppVtable[VtGetMessageMap] = (delegate*<CDspApp*, AFX_MSGMAP*>)&GetMessageMap;
			dspAppVtable[VtInitInstance] = (delegate*<CDspApp*, int>)&InitInstance;
			dspAppVtable[VtPreTranslateMessage] = (delegate*<CDspApp*, tagMSG*, int>)&PreTranslateMessage;
		}
		*(void***)app = dspAppVtable;
		*(int*)((nint)app + 388) = 0;
		*(int*)((nint)app + 392) = 0;
		*(int*)((nint)app + 396) = 250;
		*(int*)((nint)app + 400) = 0;
		*(uint*)((nint)app + 404) = 0x00C8D0D4u; // RGB(212, 208, 200)
		*(int*)((nint)app + 408) = 0;
		return app;
	}

	/// <summary>The module's ctor-runner for the application object.</summary>
	internal static void ConstructDspAppObject()
	{
		CDspApp* memory = (CDspApp*)@new(DspAppSize);
		DspAppObject = memory == null ? null : ConstructDspApp(memory);
	}

	internal static readonly nint[] ModuleInitializerList =
	{
		(nint)(delegate*<void>)&InitShellType,
		(nint)(delegate*<void>)&RegisterExitHandler,
		(nint)(delegate*<void>)&ConstructDspAppObject,
	};

	/// <summary>The shortest start: the main frame, the document template and one new document.</summary>
	internal static int InitInstance(CDspApp* app)
	{
		CMainFrame* frame = (CMainFrame*)@new(MainFrameSize);
		if (frame == null)
		{
			return 0;
		}
		ConstructMainFrame(frame);
		((CWnd*)frame)->m_hWnd = CreateWindowHandle((CWnd*)frame, null);
		if (((CWnd*)frame)->m_hWnd == null)
		{
			return 0;
		}
		// WM_CREATE runs MainFrameOnCreate through the map.
		SendMessageA(((CWnd*)frame)->m_hWnd, 1u, 0u, 0);
		// CWinThread::m_pMainWnd.
		*(CMainFrame**)((nint)app + 28) = frame;
		ShowSplashScreen((CWnd*)frame);
		// The document's menu (the template's id) is loaded owner-drawn and shown by the frame in the
		// template's place.
		var menu = (BCMenu*)CreateOwnerDrawMenu();
		if (LoadMenuById(menu, 129) != 0)
		{
			SetMenu(((CWnd*)frame)->m_hWnd, ((CMenu*)menu)->m_hMenu);
		}
		void* template = NewMultiDocTemplate(129u, DspDocGetThisClass(), SplitterGetThisClass(), DspViewGetThisClass());
		WinAppAddDocTemplate((CWinApp*)app, template);
		// The new document becomes the app's active one (DspAppSetActiveDocument).
		PassDocToApp((CDspDoc*)WinAppOpenNewDocument((CWinApp*)app));
		return 1;
	}

	/// <summary>CSplitter's creatable runtime class (Splitter_GetRuntimeClass gives the CMDIChildWnd base).</summary>
	internal static CRuntimeClass* SplitterGetThisClass()
	{
		if (splitterClass == null)
		{
			splitterClass = NewRuntimeClass("CSplitter", 932, &Splitter_CreateObject, &Splitter_GetRuntimeClass);
		}
		return splitterClass;
	}

	/// <summary>Remembers the active document.</summary>
	internal static void DspAppSetActiveDocument(CWinApp* app, CDocument* doc)
	{
		*(CDocument**)((nint)app + 400) = doc;
	}

	internal static void DspAppSetActiveDocument(int app, CDocument* doc) => DspAppSetActiveDocument((CWinApp*)app, doc);

	private static HBRUSH__* ThemeBrush(CWinApp* app)
	{
		HBRUSH__** brush = (HBRUSH__**)((nint)app + 408);
		if (*brush == null)
		{
			*brush = CreateSolidBrush(*(uint*)((nint)app + 404));
		}
		return *brush;
	}

	/// <summary>The themed WM_CTLCOLOR answer: the app's theme brush.</summary>
	internal static HBRUSH__* ThemeCtlColor(CWinApp* app, CDC* pDC, CWnd* pWnd, uint nCtlColor)
	{
		return app == null ? null : ThemeBrush(app);
	}

	/// <summary>Draws an owner-drawn button in the theme when themes are on; true when it drew.</summary>
	internal static bool ThemeDrawItem(CWinApp* app, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
	{
		// ODT_BUTTON = 4.
		if (app == null || lpDrawItemStruct == null || *(int*)((nint)app + 388) == 0 || lpDrawItemStruct->CtlType != 4u)
		{
			return false;
		}
		CDC* dc = DcFromHandle(lpDrawItemStruct->hDC);
		if (dc == null)
		{
			return false;
		}
		tagRECT rect = lpDrawItemStruct->rcItem;
		CBrush brush = default;
		brush.m_hObject = (HGDIOBJ__*)ThemeBrush(app);
		DcFillRect(dc, &rect, &brush);
		// ODS_SELECTED (1): sunken edge (EDGE_SUNKEN 10), else raised (EDGE_RAISED 5); BF_RECT 15.
		DcDrawEdge(dc, &rect, (lpDrawItemStruct->itemState & 1u) != 0 ? 10u : 5u, 15u);
		sbyte* text = stackalloc sbyte[256];
		text[0] = 0;
		if (lpDrawItemStruct->hwndItem != 0)
		{
			GetWindowTextA((HWND__*)lpDrawItemStruct->hwndItem, text, 256);
		}
		// DT_CENTER | DT_VCENTER | DT_SINGLELINE.
		DcDrawText(dc, text, -1, &rect, 37u);
		return true;
	}

	internal static AFX_MSGMAP* DspAppGetThisMessageMap()
	{
		return dspAppMap != null ? dspAppMap : (dspAppMap = NewMessageMap(null));
	}

	// CSplashWnd (92 bytes: CWnd base, bitmap at +84).

	/// <summary>Shows the splash window when enabled (SplashWndEnabled) and not shown yet.</summary>
	internal static CSplashWnd* ShowSplashScreen(CWnd* parent)
	{
		if (SplashWndEnabled == 0 || SplashWndCurrent != null)
		{
			return SplashWndCurrent;
		}
		CSplashWnd* splash = (CSplashWnd*)@new(92u);
		if (splash == null)
		{
			return null;
		}
		ConstructWnd((CWnd*)splash);
		*(void***)splash = DerivedTable(ref splashVtable, splash, null, (delegate*<CSplashWnd*, AFX_MSGMAP*>)&SplashWnd_GetMessageMap);
		HWND__* hwnd = CreateWindowHandle((CWnd*)splash, parent == null ? null : parent->m_hWnd);
		((CWnd*)splash)->m_hWnd = hwnd;
		SplashWndCurrent = splash;
		// WM_CREATE runs SplashWnd_OnCreate through the map.
		SendMessageA(hwnd, 1u, 0u, 0);
		return splash;
	}

	/// <summary>Destroys the splash window and forgets it.</summary>
	internal static void HideSplashScreen()
	{
		CSplashWnd* splash = SplashWndCurrent;
		if (splash == null)
		{
			return;
		}
		SplashWndCurrent = null;
		if (((CWnd*)splash)->m_hWnd != null)
		{
			DestroyWindow(((CWnd*)splash)->m_hWnd);
		}
		delete(splash);
	}

	/// <summary>The splash's PreTranslateAppMessage: a key or mouse press hides it and is consumed.</summary>
	internal static int HandleAppMessage(tagMSG* pMsg)
	{
		if (SplashWndCurrent == null || SplashWndEnabled == 0 || pMsg == null)
		{
			return 0;
		}
		switch (pMsg->message)
		{
			case 256u: // WM_KEYDOWN
			case 260u: // WM_SYSKEYDOWN
			case 513u: // WM_LBUTTONDOWN
			case 516u: // WM_RBUTTONDOWN
			case 519u: // WM_MBUTTONDOWN
			case 161u: // WM_NCLBUTTONDOWN
			case 164u: // WM_NCRBUTTONDOWN
			case 167u: // WM_NCMBUTTONDOWN
				HideSplashScreen();
				return 1;
		}
		return 0;
	}

	internal static AFX_MSGMAP* SplashWndGetThisMessageMap()
	{
		return splashMap != null ? splashMap : (splashMap = NewMessageMap(null,
			MapEntry(1u, 0u, AfxSig.ip, (delegate*<CSplashWnd*, tagCREATESTRUCTA*, int>)&SplashWnd_OnCreate),
			MapEntry(275u, 0u, AfxSig.vi, (delegate*<CSplashWnd*, int, void>)&SplashWndOnTimer)));
	}

	/// <summary>WM_TIMER: the timer SplashWnd_OnCreate set hides the splash.</summary>
	static void SplashWndOnTimer(CSplashWnd* splash, int nIDEvent) => HideSplashScreen();

	// CMainFrame (936 bytes: CMDIFrameWnd base; the status bar at +316, the dialog bar at +480 and the
	// 272-byte toolbar at +664, with their window handles at +348, +512, +696, read by the handlers).
	internal const uint MainFrameSize = 936u;

	internal static CMainFrame* ConstructMainFrame(CMainFrame* frame)
	{
		ConstructMDIFrameWnd((CMDIFrameWnd*)frame);
		*(void***)frame = DerivedTable(ref mainFrameVtable, frame, null, (delegate*<CMainFrame*, AFX_MSGMAP*>)&MainFrameGetMessageMap);
		return frame;
	}

	internal static AFX_MSGMAP* MainFrameGetThisMessageMap()
	{
		return mainFrameMap != null ? mainFrameMap : (mainFrameMap = NewMessageMap(null,
			MapEntry(1u, 0u, AfxSig.ip, (delegate*<CMainFrame*, tagCREATESTRUCTA*, int>)&MainFrameOnCreate),
			MapEntry(36u, 0u, AfxSig.vp, (delegate*<CMainFrame*, tagMINMAXINFO*, void>)&MainFrameOnGetMinMaxInfo),
			MapEntry(5u, 0u, AfxSig.vuii, (delegate*<CMainFrame*, uint, int, int, void>)&MainFrameOnSize),
			MapEntry(3u, 0u, AfxSig.vii, (delegate*<CMainFrame*, int, int, void>)&MainFrameOnMove),
			MapEntry(20u, 0u, AfxSig.ip, (delegate*<CMainFrame*, CDC*, int>)&MainFrameOnEraseBkgnd),
			MapEntry(279u, 0u, AfxSig.vpui, (delegate*<CMainFrame*, CMenu*, uint, int, void>)&MainFrameOnInitMenuPopup),
			MapEntry(288u, 0u, AfxSig.iuup, (delegate*<CMainFrame*, uint, uint, CMenu*, int>)&MainFrameOnMenuChar),
			// Update-command UI of ID_VIEW_TOOLBAR (0xE800): MainFrameOnUpdateControlBarMenu ends in CFrameWnd::OnUpdateControlBarMenu.
			MapEntry(WM_COMMAND, 59392u, AfxSig.vp, (delegate*<CMainFrame*, CCmdUI*, void>)&MainFrameOnUpdateControlBarMenu)));
	}

	/// <summary>WM_CREATE: the three control bars are made in place as the frame's child windows, and
	/// each bar's own map handles its WM_CREATE.</summary>
	static int MainFrameOnCreate(CMainFrame* frame, tagCREATESTRUCTA* lpCreateStruct)
	{
		ConstructSystemStatusBar((CSystemStatusBar*)((nint)frame + 316));
		ConstructControlBars((CControlBars*)((nint)frame + 480));
		ConstructOOExToolBar((COOExToolBar*)((nint)frame + 664));
		foreach (int offset in new[] { 316, 480, 664 })
		{
			SendMessageA(CreateWindowHandle((CWnd*)((nint)frame + offset), ((CWnd*)frame)->m_hWnd), 1u, 0u, 0);
		}
		return 0;
	}

	// CSplitter (932 bytes: CMDIChildWnd base).
	internal static CSplitter* ConstructSplitter(CSplitter* splitter)
	{
		ConstructMDIChildWnd((CMDIChildWnd*)splitter);
		*(void***)splitter = DerivedTable(ref splitterVtable, splitter, null, (delegate*<CSplitter*, AFX_MSGMAP*>)&Splitter_GetMessageMap);
		return splitter;
	}

	internal static AFX_MSGMAP* SplitterGetThisMessageMap()
	{
		return splitterMap != null ? splitterMap : (splitterMap = NewMessageMap(null,
			MapEntry(279u, 0u, AfxSig.vpui, (delegate*<CSplitter*, CMenu*, uint, int, void>)&Splitter_OnInitMenuPopup),
			MapEntry(287u, 0u, AfxSig.vuup, (delegate*<CSplitter*, uint, uint, HMENU__*, void>)&Splitter_OnMenuSelect),
			// WM_CLOSE ends in CFrameWnd::OnClose, WM_DESTROY (2) in CMDIChildWnd::OnDestroy.
			MapEntry(WM_CLOSE, 0u, AfxSig.vv, (delegate*<CSplitter*, void>)&Splitter_FadeOutFrame),
			MapEntry(2u, 0u, AfxSig.vv, (delegate*<CSplitter*, void>)&Splitter_FadeOutChildFrame)));
	}

	// CSystemPrintPreview (668 bytes: CPreviewView base; four CPrintPreviewButton of 84 bytes at
	// +332, +416, +500, +584).
	internal static CSystemPrintPreview* ConstructSystemPrintPreview(CSystemPrintPreview* preview)
	{
		ConstructPreviewView((CPreviewView*)preview);
		for (int offset = 332; offset <= 584; offset += 84)
		{
			ConstructButton((CButton*)((nint)preview + offset));
		}
		*(void***)preview = DerivedTable(ref previewVtable, preview, null, (delegate*<CSystemPrintPreview*, AFX_MSGMAP*>)&SystemPrintPreview_GetMessageMap);
		return preview;
	}

	internal static AFX_MSGMAP* SystemPrintPreviewGetThisMessageMap()
	{
		return previewMap != null ? previewMap : (previewMap = NewMessageMap(null,
			MapEntry(1u, 0u, AfxSig.ip, (delegate*<CSystemPrintPreview*, tagCREATESTRUCTA*, int>)&SystemPrintPreview_OnCreate),
			// AFX_ID_PREVIEW_CLOSE (0xE300) ends in CPreviewView::OnPreviewClose; WM_CLOSE in the default.
			MapEntry(WM_COMMAND, 58112u, AfxSig.vv, (delegate*<CSystemPrintPreview*, void>)&SystemPrintPreview_FadeOutView),
			MapEntry(WM_CLOSE, 0u, AfxSig.vv, (delegate*<CSystemPrintPreview*, void>)&SystemPrintPreview_FadeOutWindow)));
	}

	/// <summary>CSystemStatusBar holds no handlers of its own.</summary>
	internal static AFX_MSGMAP* SystemStatusBarGetThisMessageMap()
	{
		return statusBarMap != null ? statusBarMap : (statusBarMap = NewMessageMap(null));
	}
}
