// Stand-in: MFC's data classes (CObject, CObList, CPtrArray, CString, CStringArray, CArchive, CStdioFile)
// and dialog data exchange (DDX/DDV, CWnd::UpdateData).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

internal unsafe partial class Module1
{
	// CObject and CPtrArray runtime classes.
	private static CRuntimeClass* mfcObjectClass, mfcPtrArrayClass;

	internal static CRuntimeClass* ObjectGetThisClass() =>
		mfcObjectClass != null ? mfcObjectClass : (mfcObjectClass = NewRuntimeClass("CObject", 4, null, null));

	internal static CRuntimeClass* PtrArrayGetThisClass() =>
		mfcPtrArrayClass != null ? mfcPtrArrayClass : (mfcPtrArrayClass = NewRuntimeClass("CPtrArray", 20, null, &ObjectGetThisClass));

	/// <summary>CPtrArray destructor: frees the pointer block (not the pointed-to objects).</summary>
	internal static void DestructPtrArray(CPtrArray* a)
	{
		FreeBlock(a->m_pData);
		a->m_pData = null;
		a->m_nSize = a->m_nMaxSize = 0;
	}

	// CObList: head +4, tail +8, count +12, block size +24; a node: next +0, prev +4, data +8.
	internal static CObList* ConstructObList(CObList* list, int nBlockSize)
	{
		RtZero((byte*)list + 4, 24);
		*(int*)((nint)list + 24) = nBlockSize;
		return list;
	}

	internal static __POSITION* ObListAddTail(CObList* list, CObject* item)
	{
		// Each node is its own 12-byte allocation, and the block size kept at +24 is never read
		// here. MFC's CObList instead takes nodes from a free list that it fills in blocks of that
		// many nodes.
		byte* node = (byte*)@new(12);
		int tail = *(int*)((nint)list + 8);
		*(int*)(node + 4) = tail;
		*(int*)(node + 8) = (int)item;
		if (tail != 0)
		{
			*(int*)tail = (int)node;
		}
		else
		{
			*(int*)((nint)list + 4) = (int)node;
		}
		*(int*)((nint)list + 8) = (int)node;
		*(int*)((nint)list + 12) += 1;
		return (__POSITION*)node;
	}

	/// <summary>The node at the 0-based index, or null when out of range.</summary>
	internal static __POSITION* ObListFindIndex(CObList* list, int index)
	{
		if (index < 0 || index >= *(int*)((nint)list + 12))
		{
			return null;
		}
		int node = *(int*)((nint)list + 4);
		while (index-- > 0)
		{
			node = *(int*)node;
		}
		return (__POSITION*)node;
	}

	// CString: +0 points to a zero-terminated ANSI buffer (null = empty).
	private static sbyte* mfcEmptyText;

	/// <summary>
	/// Here a null buffer pointer stands for the empty string. ATL's CString never holds a null
	/// data pointer.
	/// </summary>
	private static sbyte* MfcText(void* str)
	{
		sbyte* text = *(sbyte**)str;
		return text != null ? text : MfcEmpty();
	}

	private static sbyte* MfcEmpty() => mfcEmptyText != null ? mfcEmptyText : (mfcEmptyText = (sbyte*)@new(1));

	private static int MfcStrLen(sbyte* s)
	{
		int n = 0;
		while (s[n] != 0) n++;
		return n;
	}

	private static void MfcSetText(void* str, sbyte* text)
	{
		sbyte* old = *(sbyte**)str;
		sbyte* copy = null;
		if (text != null && *text != 0)
		{
			uint n = (uint)MfcStrLen(text);
			copy = (sbyte*)@new(n + 1);
			RtMove((byte*)copy, (byte*)text, n);
		}
		*(sbyte**)str = copy;
		free(old);
	}

	private static void MfcSetText(void* str, string text)
	{
		IntPtr ansi = Marshal.StringToHGlobalAnsi(text);
		MfcSetText(str, (sbyte*)ansi);
		Marshal.FreeHGlobal(ansi);
	}

	private static int MfcCompare(void* str, sbyte* psz)
	{
		byte* a = (byte*)MfcText(str);
		byte* b = (byte*)(psz != null ? psz : MfcEmpty());
		while (*a != 0 && *a == *b)
		{
			a++;
			b++;
		}
		return *a == *b ? 0 : *a < *b ? -1 : 1;
	}

	internal static int Compare(ATL.CString* str, sbyte* psz) => MfcCompare(str, psz);
	internal static sbyte* GetString(ATL.CSimpleString* str) => MfcText(str);
	internal static int GetLength(ATL.CSimpleString* str) => MfcStrLen(MfcText(str));
	internal static bool StringIsEmpty(ATL.CSimpleString* str) => *(sbyte**)str == null || **(sbyte**)str == 0;
	internal static void StringSet(ATL.CString* str, sbyte* text) => MfcSetText(str, text);

	// CStringArray: m_pData +4 (4-byte CStrings), m_nSize +8, m_nMaxSize +12, m_nGrowBy +16.
	internal static void StringArraySetSize(CStringArray* a, int nNewSize, int nGrowBy)
	{
		if (nNewSize < 0)
		{
			AfxThrowInvalidArgException();
		}
		if (nGrowBy >= 0)
		{
			*(int*)((nint)a + 16) = nGrowBy;
		}
		int* data = *(int**)((nint)a + 4);
		int size = *(int*)((nint)a + 8), max = *(int*)((nint)a + 12);
		for (int i = nNewSize; i < size; i++)
		{
			MfcSetText(data + i, (sbyte*)null);
		}
		if (nNewSize == 0)
		{
			FreeBlock(data);
			data = null;
			max = 0;
		}
		else if (nNewSize > max)
		{
			int grow = *(int*)((nint)a + 16);
			int newMax = Math.Max(nNewSize, max + (grow > 0 ? grow : Math.Min(1024, Math.Max(4, size / 8))));
			int* block = (int*)AllocateBlock((uint)newMax * 4u);
			RtMove((byte*)block, (byte*)data, (uint)size * 4u);
			FreeBlock(data);
			data = block;
			max = newMax;
		}
		*(int**)((nint)a + 4) = data;
		*(int*)((nint)a + 8) = nNewSize;
		*(int*)((nint)a + 12) = max;
	}

	internal static void StringArraySetAtGrow(CStringArray* a, int index, sbyte* text)
	{
		if (index < 0)
		{
			AfxThrowInvalidArgException();
		}
		if (index >= *(int*)((nint)a + 8))
		{
			StringArraySetSize(a, index + 1, -1);
		}
		MfcSetText(*(int**)((nint)a + 4) + index, text);
	}

	internal static void StringArraySetAtGrow(CStringArray* a, int index, ATL.CString* str) => StringArraySetAtGrow(a, index, MfcText(str));

	// CArchive (m_nMode +4, bit 1 = load) over a stream kept by the archive's address.
	private static readonly Dictionary<nint, Stream> mfcArchives = new Dictionary<nint, Stream>();

	internal static void ArchiveOpen(CArchive* ar, Stream stream, uint mode)
	{
		ar->m_nMode = mode;
		mfcArchives[(nint)ar] = stream;
	}

	internal static void ArchiveClose(CArchive* ar)
	{
		if (mfcArchives.TryGetValue((nint)ar, out Stream stream))
		{
			stream.Flush();
			mfcArchives.Remove((nint)ar);
		}
	}

	private static Stream MfcArchiveStream(CArchive* ar, bool load)
	{
		if (!mfcArchives.TryGetValue((nint)ar, out Stream stream))
		{
			AfxThrowInvalidArgException();
		}
		if (((ar->m_nMode & 1) != 0) != load)
		{
			AfxThrowArchiveException(load ? 4 : 2, null); // writeOnly / readOnly
		}
		return stream;
	}

	internal static void ArchiveWrite(CArchive* ar, void* buf, uint count)
	{
		Stream stream = MfcArchiveStream(ar, false);
		var bytes = new byte[count];
		Marshal.Copy((IntPtr)buf, bytes, 0, (int)count);
		stream.Write(bytes, 0, (int)count);
	}

	/// <summary>CArchive::Read: the bytes read (fewer at the end of the stream).</summary>
	internal static uint ArchiveRead(CArchive* ar, void* buf, uint count)
	{
		Stream stream = MfcArchiveStream(ar, true);
		var bytes = new byte[count];
		int total = 0, got;
		while (total < (int)count && (got = stream.Read(bytes, total, (int)count - total)) > 0)
		{
			total += got;
		}
		Marshal.Copy(bytes, 0, (IntPtr)buf, total);
		return (uint)total;
	}

	private static void MfcReadExact(CArchive* ar, void* buf, uint count)
	{
		if (ArchiveRead(ar, buf, count) != count)
		{
			AfxThrowArchiveException(3, null); // endOfFile
		}
	}

	/// <summary>CArchive::ReadCount: a WORD, or 0xFFFF then a DWORD.</summary>
	internal static uint ArchiveReadCount(CArchive* ar)
	{
		ushort word;
		MfcReadExact(ar, &word, 2);
		if (word != 0xFFFF)
		{
			return word;
		}
		uint dword;
		MfcReadExact(ar, &dword, 4);
		return dword;
	}

	/// <summary>CArchive::WriteCount.</summary>
	internal static void ArchiveWriteCount(CArchive* ar, uint count)
	{
		ushort word = (ushort)(count < 0xFFFF ? count : 0xFFFF);
		ArchiveWrite(ar, &word, 2);
		if (count >= 0xFFFF)
		{
			ArchiveWrite(ar, &count, 4);
		}
	}

	internal static CArchive* ReadLong(CArchive* ar, int* value)
	{
		MfcReadExact(ar, value, 4);
		return ar;
	}

	/// <summary>MFC's string length prefix: a byte, 0xFF + WORD, or 0xFF + 0xFFFF + DWORD (after 0xFF 0xFFFE for Unicode).</summary>
	internal static void AfxWriteStringLength(CArchive* ar, uint len, int bUnicode)
	{
		byte b = 0xFF;
		ushort w = 0xFFFE;
		if (bUnicode != 0)
		{
			ArchiveWrite(ar, &b, 1);
			ArchiveWrite(ar, &w, 2);
		}
		if (len < 255)
		{
			b = (byte)len;
			ArchiveWrite(ar, &b, 1);
			return;
		}
		ArchiveWrite(ar, &b, 1);
		w = (ushort)(len < 0xFFFE ? len : 0xFFFF);
		ArchiveWrite(ar, &w, 2);
		if (len >= 0xFFFE)
		{
			ArchiveWrite(ar, &len, 4);
		}
	}

	// CStdioFile: a real file kept by the object's address; text lines end with "\n".
	private static readonly Dictionary<nint, FileStream> mfcFiles = new Dictionary<nint, FileStream>();

	/// <summary>Flags: 1 write, 2 read/write, 0x1000 create, 0x2000 no truncate. Nonzero when opened.</summary>
	internal static int StdioFileOpen(CStdioFile* file, sbyte* path, uint flags)
	{
		StdioFileClose(file);
		FileMode mode = (flags & 0x1000) == 0 ? FileMode.Open : (flags & 0x2000) != 0 ? FileMode.OpenOrCreate : FileMode.Create;
		FileAccess access = (flags & 3) == 1 ? FileAccess.Write : (flags & 3) == 2 ? FileAccess.ReadWrite : FileAccess.Read;
		try
		{
			mfcFiles[(nint)file] = new FileStream(Marshal.PtrToStringAnsi((IntPtr)path), mode, access);
			return 1;
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
		{
			return 0;
		}
	}

	internal static void StdioFileWriteString(CStdioFile* file, sbyte* text)
	{
		if (!mfcFiles.TryGetValue((nint)file, out FileStream stream))
		{
			AfxThrowInvalidArgException();
		}
		// Bytes go to the file unchanged. MFC's CStdioFile, when opened in text mode, writes each
		// "\n" as "\r\n".
		for (; *text != 0; text++)
		{
			stream.WriteByte((byte)*text);
		}
	}

	internal static void StdioFileClose(CStdioFile* file)
	{
		if (mfcFiles.TryGetValue((nint)file, out FileStream stream))
		{
			mfcFiles.Remove((nint)file);
			stream.Dispose();
		}
	}

	// Dialog data exchange: values move between the field and the dialog's control.
	private static HWND__* MfcDxControl(CDataExchange* pDX, int id, bool edit)
	{
		pDX->m_idLastControl = id;
		pDX->m_bEditLastControl = edit ? 1 : 0;
		return GetDlgItem(pDX->m_pDlgWnd->m_hWnd, id);
	}

	private static string MfcWindowText(HWND__* hwnd)
	{
		for (int size = 256; ; size *= 2)
		{
			var buf = (sbyte*)@new((uint)size);
			int n = GetWindowTextA(hwnd, buf, size);
			string text = Marshal.PtrToStringAnsi((IntPtr)buf);
			delete(buf);
			if (n < size - 1)
			{
				return text;
			}
		}
	}

	private static void MfcSetWindowText(HWND__* hwnd, string text)
	{
		IntPtr ansi = Marshal.StringToHGlobalAnsi(text);
		SetWindowTextA(hwnd, (sbyte*)ansi);
		Marshal.FreeHGlobal(ansi);
	}

	/// <summary>A value that does not parse fails the exchange like MFC's (CUserException).</summary>
	internal static void DDX_Text(CDataExchange* pDX, int id, double* value)
	{
		HWND__* hwnd = MfcDxControl(pDX, id, true);
		if (pDX->m_bSaveAndValidate == 0)
		{
			MfcSetWindowText(hwnd, value->ToString("G15", CultureInfo.InvariantCulture).Replace('E', 'e'));
		}
		else if (double.TryParse(MfcWindowText(hwnd), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
		{
			*value = v;
		}
		else
		{
			// A failed parse throws at once. MFC first shows a message box and returns focus to
			// the control before it throws CUserException.
			AfxThrowUserException();
		}
	}

	/// <summary>"%u" both ways (sscanf: leading blanks, a sign, digits).</summary>
	internal static void DDX_Text(CDataExchange* pDX, int id, uint* value)
	{
		HWND__* hwnd = MfcDxControl(pDX, id, true);
		if (pDX->m_bSaveAndValidate == 0)
		{
			MfcSetWindowText(hwnd, value->ToString(CultureInfo.InvariantCulture));
			return;
		}
		Match m = Regex.Match(MfcWindowText(hwnd), @"^\s*([+-]?)(\d+)");
		if (m.Success && uint.TryParse(m.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out uint v))
		{
			*value = m.Groups[1].Value == "-" ? unchecked(0u - v) : v;
		}
		else
		{
			AfxThrowUserException();
		}
	}

	internal static void DDX_Text(CDataExchange* pDX, int id, ATL.CString* value)
	{
		HWND__* hwnd = MfcDxControl(pDX, id, true);
		if (pDX->m_bSaveAndValidate == 0)
		{
			SetWindowTextA(hwnd, MfcText(value));
		}
		else
		{
			MfcSetText(value, MfcWindowText(hwnd));
		}
	}

	/// <summary>Save: the selected item's text (else the window text); load: select it, else set the text.</summary>
	internal static void DDX_CBString(CDataExchange* pDX, int id, ATL.CString* value)
	{
		HWND__* hwnd = MfcDxControl(pDX, id, false);
		if (pDX->m_bSaveAndValidate == 0)
		{
			if (SendMessageA(hwnd, 333u, uint.MaxValue, (int)MfcText(value)) == -1)
			{
				SetWindowTextA(hwnd, MfcText(value));
			}
			return;
		}
		// On save, this stub takes the selected list item's text and falls back to the window text
		// only when no item is selected. MFC's DDX_CBString always reads the control's own window
		// text.
		int sel = SendMessageA(hwnd, 327u, 0u, 0);
		if (sel < 0)
		{
			MfcSetText(value, MfcWindowText(hwnd));
			return;
		}
		var buf = (sbyte*)@new(4096);
		SendMessageA(hwnd, 328u, (uint)sel, (int)buf);
		MfcSetText(value, buf);
		delete(buf);
	}

	internal static void DDX_Check(CDataExchange* pDX, int id, int* value)
	{
		HWND__* hwnd = MfcDxControl(pDX, id, false);
		if (pDX->m_bSaveAndValidate != 0)
		{
			*value = SendMessageA(hwnd, 240u, 0u, 0);
			return;
		}
		if (*value < 0 || *value > 2)
		{
			*value = 0;
		}
		SendMessageA(hwnd, 241u, (uint)*value, 0);
	}

	internal static void DDV_MinMaxDouble(CDataExchange* pDX, double* value, double min, double max)
	{
		if (pDX->m_bSaveAndValidate != 0 && (*value < min || *value > max))
		{
			// No message box naming the allowed range appears here, unlike MFC's DDV_MinMaxDouble,
			// so the exception alone reports the failure.
			AfxThrowUserException();
		}
	}

	internal static void DDV_MinMaxInt(CDataExchange* pDX, int value, int min, int max)
	{
		if (pDX->m_bSaveAndValidate != 0 && (value < min || value > max))
		{
			AfxThrowUserException();
		}
	}

	/// <summary>CWnd::UpdateData: runs DoDataExchange (slot 2); 0 when it failed.</summary>
	internal static int WndUpdateData(CWnd* wnd, int bSaveAndValidate)
	{
		void** vt = VtableOf(wnd);
		var exchange = vt != null ? (delegate*<void*, CDataExchange*, void>)vt[VtDoDataExchange] : null;
		if (exchange == null)
		{
			return 1;
		}
		CDataExchange dx = default;
		dx.m_bSaveAndValidate = bSaveAndValidate;
		dx.m_pDlgWnd = wnd;
		// Only CUserException is caught, so any other exception thrown by DoDataExchange leaves
		// this function. MFC's UpdateData reports such an exception and returns 0.
		try
		{
			exchange(wnd, &dx);
			return 1;
		}
		catch (CUserException)
		{
			return 0;
		}
	}

	/// <summary>CWinApp::BeginWaitCursor: no cursor to show.</summary>
	internal static void WinAppBeginWaitCursor(CWinApp* app) { }
}
