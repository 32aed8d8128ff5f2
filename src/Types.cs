// The program's own classes. Each is an empty struct handled through pointers; its size is the one
// its @new(N) gives, and its fields are read and written at byte offsets.
internal struct BCMenu { }
internal struct BCMenuData { }
internal struct BXCoolBtn { }
internal struct CAboutDlg { }
internal struct CArbFilterView { }
internal struct CCalDlg { }
internal struct CCalibration { }
internal struct CCalibrationLevelInput { }
internal struct CChannel { }
internal struct CChannelList { }
internal struct CComplex { }
internal struct CControlBars { }
internal struct CCoolCmdUI { }
internal struct CDSPData { }
internal struct CDSPFFTData
{
	internal enum WINDOW_TYPE
	{
		WND_COSINE_TAPER = 1,
		WND_TRIANGLE,
		WND_HANNING,
		WND_HAMMING,
		WND_BLACKMAN,
		WND_BLACKMAN_HARRIS
	}
}
internal struct CDSPFFTDataList { }
internal struct CDSPFFTDataLogList { }
internal struct CDataLoggerView { }
internal struct CDspApp { }
internal struct CDspDoc { }
internal struct CDspView { }
internal struct CExecImageVersion { }
internal struct CFFTOptsDlg { }
internal struct CFaderWnd { }
internal struct CMainFrame { }
internal struct CMessageBox { }
internal struct COOExToolBar { }
internal struct COptionsThemesDlg { }
internal struct COscView { }
internal struct COwnerDrawMenu { }
internal struct CPlugInManager { }
internal struct CPrintPreviewButton { }
internal struct CPrintSystemDialog { }
internal struct CProcessSelectDlg { }
internal struct CRiffFile { }
internal struct CSigGenChanDlgBar { }
internal struct CSigGenView { }
internal struct CSoundIOView { }
internal struct CSpecView { }
internal struct CSplashWnd { }
internal struct CSplitter { }
internal struct CSystemPrintPreview { }
internal struct CSystemStatusBar { }
internal struct CTechnicalSupportDlg { }
internal struct CTitleOpt { }
internal struct CWaveFileInView { }
internal struct CWavSaveView { }

/// <summary>The shell the menus draw for; IsShellType tells it.</summary>
internal enum Win32Type
{
	Win32s,
	WinNT3,
	Win95,
	Win98,
	WinME,
	WinNT4,
	Win2000,
	WinXP
}
