// Stand-in: the framework's types (MFC, ATL, Win32 and the C++/CLI start-up) as the 32-bit layouts
// the program reads. Fields the program names get explicit offsets; the rest are empty structs
// handled through pointers.
using System.Runtime.InteropServices;

/// <summary>
/// Empty here, so C# gives it a size of one byte, whereas MFC's CObject holds at least its vtable
/// pointer.
/// </summary>
internal struct CObject { }
internal struct CCmdTarget { }
internal struct CDumpContext { }
internal unsafe struct CDataExchange { public int m_bSaveAndValidate; public CWnd* m_pDlgWnd; public int m_idLastControl; public int m_bEditLastControl; }
internal struct CWinThread { }
internal struct CWinApp { }
internal struct CDocument { }
internal struct CFrameWnd { }
internal struct CMDIFrameWnd { }
internal struct CMDIChildWnd { }
internal struct CView { }
internal struct CPreviewView { }
internal struct CDialog { }
internal struct CCommonDialog { }
internal struct CPrintDialog { }
internal struct CControlBar { }
internal struct CToolBar { }
internal struct CCmdUI { }
internal struct CWaitCursor { }
internal struct CStdioFile { }
internal struct CObList { }
internal struct CStringArray { }
internal struct TypedPtrArray { }
internal struct CDllIsolationWrapperBase { }
internal struct CImageList { }
/// <summary>
/// Empty, unlike MFC's CPoint, which holds the x and y ints of a POINT.
/// </summary>
internal struct CPoint { }
internal struct CSize { }
internal struct CRect { }
internal struct __POSITION { }
internal struct AFX_EXCEPTION_LINK { }
internal struct HWND__ { }
internal struct HDC__ { }
internal struct HBRUSH__ { }
internal struct HBITMAP__ { }
internal struct HMENU__ { }
internal struct HINSTANCE__ { }
internal struct HMMIO__ { }
internal struct HRSRC__ { }
internal struct HGDIOBJ__ { }
internal struct tagRECT { public int left, top, right, bottom; }
internal struct tagSIZE { public int cx, cy; }
internal unsafe struct tagMSG { public HWND__* hwnd; public uint message; public uint wParam; public int lParam; public uint time; public int ptX, ptY; }
internal struct tagCREATESTRUCTA { }
internal struct tagWINDOWPOS { }
internal struct tagNCCALCSIZE_PARAMS { }
internal struct tagMINMAXINFO { }
internal struct tagMEASUREITEMSTRUCT { public uint CtlType, CtlID, itemID, itemWidth, itemHeight, itemData; }
internal struct tagDRAWTEXTPARAMS { }
/// <summary>
/// No fields here, unlike the Windows TEXTMETRICA, which names its members; only the 56-byte size
/// is kept, and GetTextMetricsA fills it through int and byte offsets.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
internal struct tagTEXTMETRICA { }
internal struct _TBBUTTON { }
internal struct _MMCKINFO { public uint ckid, cksize, fccType, dwDataOffset, dwFlags; }
internal struct wavehdr_tag { }

[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct CGdiObject { [FieldOffset(4)] public HGDIOBJ__* m_hObject; }
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CBitmap { [FieldOffset(4)] public HGDIOBJ__* m_hObject; }
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CBrush { [FieldOffset(4)] public HGDIOBJ__* m_hObject; }
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CPen { [FieldOffset(4)] public HGDIOBJ__* m_hObject; }
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CRgn { [FieldOffset(4)] public HGDIOBJ__* m_hObject; }
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CMenu { [FieldOffset(4)] public HMENU__* m_hMenu; }
[StructLayout(LayoutKind.Explicit, Size = 16)]
internal unsafe struct CDC { [FieldOffset(4)] public HDC__* m_hDC; [FieldOffset(8)] public HDC__* m_hAttribDC; }
[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CWnd { [FieldOffset(32)] public HWND__* m_hWnd; }
[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CProgressCtrl { [FieldOffset(32)] public HWND__* m_hWnd; }
[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CEdit { [FieldOffset(32)] public HWND__* m_hWnd; }
[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CComboBox { [FieldOffset(32)] public HWND__* m_hWnd; }
[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CButton { [FieldOffset(32)] public HWND__* m_hWnd; }
[StructLayout(LayoutKind.Explicit, Size = 48)]
internal unsafe struct CArchive { [FieldOffset(4)] public uint m_nMode; }
[StructLayout(LayoutKind.Explicit, Size = 48)]
internal struct tagDRAWITEMSTRUCT
{
	[FieldOffset(0)] public uint CtlType;
	[FieldOffset(4)] public uint CtlID;
	[FieldOffset(8)] public uint itemID;
	[FieldOffset(12)] public uint itemAction;
	[FieldOffset(16)] public uint itemState;
	[FieldOffset(20)] public int hwndItem;
	[FieldOffset(24)] public int hDC;
	[FieldOffset(28)] public tagRECT rcItem;
	[FieldOffset(44)] public uint itemData;
}
internal struct tagBITMAPINFOHEADER
{
	public uint biSize;
	public int biWidth, biHeight;
	public ushort biPlanes, biBitCount;
	public uint biCompression, biSizeImage;
	public int biXPelsPerMeter, biYPelsPerMeter;
	public uint biClrUsed, biClrImportant;
}

/// <summary>CArray and CPtrArray layouts: vtable +0, m_pData +4, m_nSize +8, m_nMaxSize +12, m_nGrowBy +16.</summary>
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct CPtrArray { [FieldOffset(4)] public void** m_pData; [FieldOffset(8)] public int m_nSize; [FieldOffset(12)] public int m_nMaxSize; }
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct IntArray { [FieldOffset(4)] public int* m_pData; [FieldOffset(8)] public int m_nSize; [FieldOffset(12)] public int m_nMaxSize; }
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct ValueArray { [FieldOffset(4)] public int* m_pData; [FieldOffset(8)] public int m_nSize; [FieldOffset(12)] public int m_nMaxSize; }
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct MenuArray { [FieldOffset(4)] public BCMenu** m_pData; [FieldOffset(8)] public int m_nSize; [FieldOffset(12)] public int m_nMaxSize; }
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal unsafe struct MenuDataArray { [FieldOffset(4)] public BCMenuData** m_pData; [FieldOffset(8)] public int m_nSize; [FieldOffset(12)] public int m_nMaxSize; }
internal struct UnknownTypedPtrArray1 { }
internal struct UnknownTypedPtrArray2 { }

/// <summary>Function pointers are kept as void*: the 32-bit Mono fails on structs with function-pointer fields.
/// The runtime class: name +0, object size +4, schema +8, create function +12, base-class function +16.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
internal unsafe struct CRuntimeClass
{
	[FieldOffset(0)] public sbyte* m_lpszClassName;
	[FieldOffset(4)] public int m_nObjectSize;
	[FieldOffset(8)] public uint m_wSchema;
	[FieldOffset(12)] public void* m_pfnCreateObject;
	[FieldOffset(16)] public void* m_pfnGetBaseClass;
}

/// <summary>A message map: the base map function and the entries, ended by one with message 0.</summary>
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct AFX_MSGMAP
{
	[FieldOffset(0)] public void* pfnGetBaseMap;
	[FieldOffset(4)] public AFX_MSGMAP_ENTRY* lpEntries;
}

namespace ATL
{
	internal struct CSimpleString { }
	/// <summary>
	/// Empty here, while ATL's CString holds one pointer to its character data.
	/// </summary>
	internal struct CString { }
	internal struct CTempBuffer { }
	internal struct CTime { }
}

internal struct GcRootString { }
internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

namespace CrtImplementationDetails
{
	internal struct LanguageSupport { }
	internal struct Progress
	{
		internal enum State { NotStarted, Started, Finished }
	}
}
