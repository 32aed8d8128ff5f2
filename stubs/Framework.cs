// Stand-in: the shared conventions of the framework stand-ins (MFC's virtual tables, message maps
// and runtime classes) that the program's own classes fill in their constructors and maps.
//
// Virtual table: every class that the framework or the document calls back holds at +0 a pointer
// to a table of VtSlots function pointers, built once per class by NewVtable(baseTable) and filled
// by the class's constructor. The slot order, for all classes:
//   0 GetRuntimeClass   CRuntimeClass* f(void* obj)
//   1 GetMessageMap     AFX_MSGMAP*    f(void* obj)
//   2 DoDataExchange    void           f(void* obj, CDataExchange* pDX)
//   3 OnInitDialog      int            f(void* obj)
//   4 OnInitialUpdate   void           f(void* obj)
//   5 InitInstance      int            f(void* obj)
//   6 PreTranslateMsg   int            f(void* obj, tagMSG* msg)
//   7 IsValid           bool           f(void* obj)          (CDspView and the processes)
//   8 Prepare           int            f(void* obj)
//   9 Process           int            f(void* obj)
//  10 Finish            int            f(void* obj)
//  11 Close             int            f(void* obj)
//  12 ExitInstance      int            f(void* obj)
//  13 OnUpdate          void           f(void* obj, CView* pSender, int lHint, CObject* pHint)
//  14 MeasureItem       void           f(void* obj, tagMEASUREITEMSTRUCT* mis)   (menus)
//  15 DrawItem          void           f(void* obj, tagDRAWITEMSTRUCT* dis)      (menus)
// A slot holds null where the class has no function of that kind.
using System.Runtime.InteropServices;

/// <summary>How the window procedure calls a message map entry's handler (the first argument is
/// always the object).</summary>
internal enum AfxSig
{
	/// <summary>void f(T*) — commands (WM_COMMAND with nID) and argument-less messages.</summary>
	vv,
	/// <summary>int f(T*, void* lParam) — WM_CREATE (tagCREATESTRUCTA*), WM_ERASEBKGND (CDC*).</summary>
	ip,
	/// <summary>void f(T*, int wParam, void* lParam) — WM_DRAWITEM, WM_NCCALCSIZE.</summary>
	vip,
	/// <summary>HBRUSH__* f(T*, CDC*, CWnd*, uint) — WM_CTLCOLOR (wParam: CDC*, lParam: CWnd*, nID: kind).</summary>
	hctl,
	/// <summary>void f(T*, void* lParam) — WM_GETMINMAXINFO, WM_WINDOWPOSCHANGING, WM_SETFOCUS, update-command UI.</summary>
	vp,
	/// <summary>void f(T*, uint wParam, int loword lParam, int hiword lParam) — WM_SIZE.</summary>
	vuii,
	/// <summary>void f(T*, int loword lParam, int hiword lParam) — WM_MOVE.</summary>
	vii,
	/// <summary>void f(T*, void* wParam, uint loword lParam, int hiword lParam) — WM_INITMENUPOPUP.</summary>
	vpui,
	/// <summary>int f(T*, uint loword wParam, uint hiword wParam, void* lParam) — WM_MENUCHAR.</summary>
	iuup,
	/// <summary>void f(T*, uint loword wParam, uint hiword wParam, void* lParam) — WM_MENUSELECT.</summary>
	vuup,
	/// <summary>void f(T*, int wParam) — WM_SHOWWINDOW and the like.</summary>
	vi,
}

/// <summary>One message map entry; a map's entry array ends with an entry whose nMessage is 0.</summary>
internal unsafe struct AFX_MSGMAP_ENTRY
{
	public uint nMessage;
	public uint nID;
	public AfxSig nSig;
	public void* pfn;
}

internal unsafe partial class Module1
{
	internal const int VtSlots = 16;
	internal const int VtGetRuntimeClass = 0, VtGetMessageMap = 1, VtDoDataExchange = 2, VtOnInitDialog = 3,
		VtOnInitialUpdate = 4, VtInitInstance = 5, VtPreTranslateMessage = 6, VtIsValid = 7, VtPrepare = 8,
		VtProcess = 9, VtFinish = 10, VtClose = 11, VtExitInstance = 12, VtOnUpdate = 13,
		VtMeasureItem = 14, VtDrawItem = 15;

	/// <summary>A new class table: a copy of the base class's table, or all null.</summary>
	internal static void** NewVtable(void** baseTable)
	{
		void** table = (void**)Marshal.AllocHGlobal(VtSlots * sizeof(void*));
		for (int slot = 0; slot < VtSlots; slot++)
		{
			table[slot] = baseTable != null ? baseTable[slot] : null;
		}
		return table;
	}

	/// <summary>The object's table, or null when it has none.</summary>
	internal static void** VtableOf(void* obj)
	{
		return obj == null ? null : *(void***)obj;
	}

	/// <summary>A static message map: the base map function and the entries (a closing zero entry is
	/// added).</summary>
	internal static AFX_MSGMAP* NewMessageMap(delegate*<AFX_MSGMAP*> baseMap, params AFX_MSGMAP_ENTRY[] entries)
	{
		var map = (AFX_MSGMAP*)Marshal.AllocHGlobal(sizeof(AFX_MSGMAP));
		var list = (AFX_MSGMAP_ENTRY*)Marshal.AllocHGlobal((entries.Length + 1) * sizeof(AFX_MSGMAP_ENTRY));
		for (int index = 0; index < entries.Length; index++)
		{
			list[index] = entries[index];
		}
		list[entries.Length] = default;
		map->pfnGetBaseMap = baseMap;
		map->lpEntries = list;
		return map;
	}

	internal static AFX_MSGMAP_ENTRY MapEntry(uint nMessage, uint nID, AfxSig nSig, void* pfn)
	{
		return new AFX_MSGMAP_ENTRY { nMessage = nMessage, nID = nID, nSig = nSig, pfn = pfn };
	}

	/// <summary>A static runtime class.</summary>
	internal static CRuntimeClass* NewRuntimeClass(string name, int size, delegate*<CObject*> create, delegate*<CRuntimeClass*> baseClass)
	{
		var rc = (CRuntimeClass*)Marshal.AllocHGlobal(sizeof(CRuntimeClass));
		rc->m_lpszClassName = (sbyte*)Marshal.StringToHGlobalAnsi(name);
		rc->m_nObjectSize = size;
		rc->m_wSchema = 0xFFFF;
		rc->m_pfnCreateObject = create;
		rc->m_pfnGetBaseClass = baseClass;
		return rc;
	}
}
