internal unsafe partial class Module1
{
	/// <summary>
	/// The out-of-memory HRESULT becomes an MFC memory exception, and every other code becomes an
	/// OLE exception carrying hr.
	/// </summary>
	internal static void ThrowHResult(int hr)
	{
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	/// <summary>
	/// The rectangle is laid out as left, top, right and bottom ints at byte offsets 0, 4, 8 and
	/// 12. RectSet, RectCopy and RectAsTagRect rely on this layout matching tagRECT.
	/// </summary>
	internal static CRect* InitRect(CRect* a, int l, int t, int r, int b)
	{
		*(int*)a = l;
		*(int*)((nint)a + 4) = t;
		*(int*)((nint)a + 8) = r;
		*(int*)((nint)a + 12) = b;
		return a;
	}

	internal static int RectWidth(CRect* a)
	{
		// This is right minus left, so it is negative when the rectangle is not normalized.
		return *(int*)((nint)a + 8) - *(int*)a;
	}

	internal static int RectHeight(CRect* a)
	{
		return *(int*)((nint)a + 12) - *(int*)((nint)a + 4);
	}

	internal static tagRECT* RectAsTagRect(CRect* a)
	{
		return (tagRECT*)a;
	}

	internal static void ObjectSerialize(CObject* a, CArchive* ar)
	{
	}

	internal static void OperatorDelete(void* p)
	{
		delete(p);
	}

	internal static void* OperatorNew(uint nSize)
	{
		return @new(nSize);
	}

	internal static void ObjectAssertValid(CObject* a)
	{
	}

	internal static void ObjectDump(CObject* a, CDumpContext* dc)
	{
	}

	internal static CWinApp* AfxGetApp()
	{
		return *(CWinApp**)((byte*)AfxGetModuleState() + 4);
	}

	/// <summary>
	/// A null wrapper yields a null handle instead of dereferencing it. The other Get/Select
	/// helpers here follow the same rule.
	/// </summary>
	internal static void* GetSafeGdiHandle(CGdiObject* a)
	{
		HGDIOBJ__* result;
		if (a == null)
		{
			result = null;
		}
		else
		{
			result = a->m_hObject;
		}
		return result;
	}

	internal static void DcFillRect(CDC* a, tagRECT* lpRect, CBrush* pBrush)
	{
		void* result;
		if (pBrush == null)
		{
			result = null;
		}
		else
		{
			result = pBrush->m_hObject;
		}
		FillRect(a->m_hDC, lpRect, (HBRUSH__*)result);
	}

	/// <summary>
	/// Queries go to the attribute DC while drawing calls use m_hDC, so both handles must be valid.
	/// </summary>
	internal static int DcGetTextMetrics(CDC* a, tagTEXTMETRICA* lpMetrics)
	{
		return GetTextMetricsA(a->m_hAttribDC, lpMetrics);
	}

	internal static void WndInvalidateRect(CWnd* a, tagRECT* lpRect, int bErase)
	{
		InvalidateRect(a->m_hWnd, lpRect, bErase);
	}

	internal static void WndDoDataExchange(CWnd* a, CDataExchange* pDX)
	{
	}

	internal static void WndDisable(CWnd* a)
	{
		EnableWindow(a->m_hWnd, 0);
	}

	internal static void WndEnable(CWnd* a)
	{
		EnableWindow(a->m_hWnd, 1);
	}

	internal static int ComboSetCurSel(CComboBox* a, int nSelect)
	{
		return SendMessageA(a->m_hWnd, 334u, (uint)nSelect, 0);
	}

	internal static int EditGetLineCount(CEdit* a)
	{
		return SendMessageA(a->m_hWnd, 186u, 0u, 0);
	}

	internal static void EditReplaceSel(CEdit* a, sbyte* lpszNewText, int bCanUndo)
	{
		SendMessageA(a->m_hWnd, 194u, (uint)bCanUndo, lpszNewText);
	}

	internal static void EditClear(CEdit* a)
	{
		SendMessageA(a->m_hWnd, 771u, 0u, 0);
	}

	internal static CWaitCursor* InitWaitCursor(CWaitCursor* a)
	{
		WinAppBeginWaitCursor(AfxGetApp());
		return a;
	}

	internal static bool IsAppOptionSet(CDspApp* a)
	{
		return *(int*)((byte*)a + 388) != 0;
	}

	internal static void* GetDataStore(CDSPData* a)
	{
		return *(void**)((byte*)a + 24);
	}

	internal static int GetListSize(CDSPFFTDataList* a)
	{
		return *(int*)((byte*)a + 16);
	}

	internal static double GetListStep(CDSPFFTDataList* a)
	{
		return *(double*)((byte*)a + 24);
	}

	internal static int GetDocValue(CDspDoc* a)
	{
		return *(int*)((byte*)a + 156);
	}

	internal static CDspDoc* GetViewDocument(CDspView* a)
	{
		return *(CDspDoc**)((byte*)a + 84);
	}

	internal static void* GetArbFilterParam1(CArbFilterView* a)
	{
		return *(void**)((byte*)a + 1720);
	}

	internal static void* GetArbFilterParam2(CArbFilterView* a)
	{
		return *(void**)((byte*)a + 1728);
	}

	internal static void* GetArbFilterParam3(CArbFilterView* a)
	{
		return *(void**)((byte*)a + 1736);
	}

	internal static void* GetArbFilterParam4(CArbFilterView* a)
	{
		return *(void**)((byte*)a + 1744);
	}

	/// <summary>
	/// The flag becomes true only after the constructor returns. If ConstructArbFilterView throws, the finally block
	/// releases the raw 1952-byte block through OperatorDelete.
	/// </summary>
	internal static CObject* CreateArbFilterView()
	{
		CArbFilterView* value = (CArbFilterView*)@new(1952u);
		bool flag = false;
		CArbFilterView* result;
		try
		{
			if (value != null)
			{
				result = ConstructArbFilterView(value);
			}
			else
			{
				result = null;
			}
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				___CxxCallUnwindDelDtor((delegate* managed<void*, void>)(&OperatorDelete), value);
			}
		}
		return (CObject*)result;
	}

	internal static CRuntimeClass* GetArbFilterViewRuntimeClass()
	{
		return DspViewGetThisClass();
	}

	internal static AFX_MSGMAP* GetArbFilterViewMessageMap(CArbFilterView* a)
	{
		return ArbFilterViewGetThisMessageMap();
	}

	/// <summary>
	/// Only rule kind 1 prepares the filter channels. It calls czw once on each of the first count
	/// entries, where count is read at 1644, and it always reports success.
	/// </summary>
	internal static int ArbFilterPrepare(CArbFilterView* a)
	{
		if (*(int*)((byte*)a + 1668) == 1)
		{
			int num = 0;
			if (0 < *(int*)((byte*)a + 1644))
			{
				CDSPFFTDataList** ptr = (CDSPFFTDataList**)((byte*)a + 1752);
				do
				{
					UpdateChannel(*ptr, num);
					num++;
				}
				while (num < *(int*)((byte*)a + 1644));
			}
		}
		return 1;
	}

	/// <summary>
	/// The working spectrum is copied into the view's output data, then filtered, and finally the
	/// document's working pointer is replaced by the output object. After this, the document and
	/// the view hold the same object.
	/// </summary>
	internal static int ArbFilterProcess(CArbFilterView* a)
	{
		CDspDoc* m_pDocument = *(CDspDoc**)((byte*)a + 84);
		CDSPFFTDataList* workData = *(CDSPFFTDataList**)((byte*)m_pDocument + 196);
		CDSPFFTDataList* outData = *(CDSPFFTDataList**)((byte*)a + 672);
		CDSPFFTDataList* filterData = *(CDSPFFTDataList**)((byte*)a + 1752);
		int nCh1 = *(int*)((byte*)a + 1660);
		int nCh2 = *(int*)((byte*)a + 1664);
		// The sample count of working channel 0 bounds the copy of both channels. With a count of
		// zero or less, nothing is copied.
		int num = GetChannelSize(workData, 0);
		double* ptr = (double*)GetChannelTimeData(workData, 0);
		double* ptr2 = (double*)GetChannelTimeData(workData, 1);
		double* ptr3 = (double*)GetChannelTimeData(outData, 0);
		double* ptr4 = (double*)GetChannelTimeData(outData, 1);
		if (0 < num)
		{
			uint num2 = (uint)num;
			do
			{
				*ptr3 = *ptr;
				ptr3++;
				ptr++;
				*ptr4 = *ptr2;
				ptr4++;
				ptr2++;
				num2--;
			}
			while (num2 > 0);
		}
		// Rule kind 0 multiplies the output's first arrays by filter channel nCh1 or nCh2, element
		// by element, and adds the second arrays, the way a gain and a phase combine. Any kind
		// other than 0 or 1 leaves the copied data unfiltered.
		int m_rule_kind = *(int*)((byte*)a + 1668);
		if (m_rule_kind == 0)
		{
			ApplyWindow(outData, 0, 0);
			double* ptr5 = (double*)GetChannelMagnitudeData(outData, 0);
			double* ptr6 = (double*)GetChannelPhaseData(outData, 0);
			double* ptr7 = (double*)GetChannelMagnitudeData(filterData, nCh1);
			double* ptr8 = (double*)GetChannelPhaseData(filterData, nCh1);
			int num3 = 0;
			// The bound is re-read through cck on every pass. The filter channel must hold at
			// least that many elements.
			if (0 < GetChannelSize(outData, 0))
			{
				do
				{
					*ptr5 = *ptr7 * *ptr5;
					ptr7++;
					ptr5++;
					*ptr6 = *ptr8 + *ptr6;
					ptr8++;
					ptr6++;
					num3++;
				}
				while (num3 < GetChannelSize(outData, 0));
			}
			UpdateChannel(outData, 0);
			ApplyWindow(outData, 1, 0);
			double* ptr9 = (double*)GetChannelMagnitudeData(outData, 1);
			double* ptr10 = (double*)GetChannelPhaseData(outData, 1);
			double* ptr11 = (double*)GetChannelMagnitudeData(filterData, nCh2);
			double* ptr12 = (double*)GetChannelPhaseData(filterData, nCh2);
			int num4 = 0;
			if (0 < GetChannelSize(outData, 1))
			{
				do
				{
					*ptr9 = *ptr11 * *ptr9;
					ptr11++;
					ptr9++;
					*ptr10 = *ptr12 + *ptr10;
					ptr12++;
					ptr10++;
					num4++;
				}
				while (num4 < GetChannelSize(outData, 1));
			}
			UpdateChannel(outData, 1);
		}
		else if (m_rule_kind == 1)
		{
			CDSPFFTData* outCh1 = GetChannel(outData, 0);
			CDSPFFTData* filterCh1 = GetChannel(filterData, nCh1);
			Convolve(outCh1, filterCh1);
			CDSPFFTData* outCh2 = GetChannel(outData, 1);
			CDSPFFTData* filterCh2 = GetChannel(filterData, nCh2);
			Convolve(outCh2, filterCh2);
		}
		*(CDSPFFTDataList**)((byte*)m_pDocument + 196) = *(CDSPFFTDataList**)((byte*)a + 672);
		return 1;
	}

	internal static int ArbFilterFinish(CArbFilterView* a)
	{
		return 1;
	}

	internal static void TempBufferRelease(ATL.CTempBuffer* a)
	{
		// The first field points either at the inline storage right after it or at a malloc block.
		// Only the second case is freed.
		if (*(byte**)a != (byte*)a + 4)
		{
			TempBufferFreeHeap(a);
		}
	}

	internal static bool StringNotEquals(ATL.CString* str1, sbyte* psz2)
	{
		return Compare(str1, psz2) != 0;
	}

	internal static void TempBufferFreeHeap(ATL.CTempBuffer* a)
	{
		free((void*)(*(nuint*)a));
	}

	internal static void TempBufferAllocateHeap(ATL.CTempBuffer* a, uint nBytes)
	{
		// A failed malloc throws a memory exception through ThrowHResult, so the pointer is never
		// stored as null.
		sbyte* ptr = (sbyte*)malloc(nBytes);
		if (ptr == null)
		{
			ThrowHResult(-2147024882);
		}
		*(nuint*)a = (nuint)ptr;
	}

	internal static void CheckedMemCopy(void* _S1, uint _S1max, void* _S2, uint _N)
	{
		// A result of 80 is accepted like success, 12 throws a memory exception, and any other
		// nonzero result throws an invalid-argument exception.
		switch (memcpy_s(_S1, _S1max, _S2, _N))
		{
		case 0:
		case 80:
			break;
		default:
			AfxThrowInvalidArgException();
			break;
		case 12:
			AfxThrowMemoryException();
			break;
		}
	}

	internal static void CheckedMemMove(void* _S1, uint _S1max, void* _S2, uint _N)
	{
		switch (memmove_s(_S1, _S1max, _S2, _N))
		{
		case 0:
		case 80:
			break;
		default:
			AfxThrowInvalidArgException();
			break;
		case 12:
			AfxThrowMemoryException();
			break;
		}
	}

	internal static CPoint* InitPoint(CPoint* a, int initX, int initY)
	{
		*(int*)a = initX;
		*(int*)((nint)a + 4) = initY;
		return a;
	}

	internal static CRect* InitRect(CRect* a)
	{
		return a;
	}

	internal static void RectSet(CRect* a, int x1, int y1, int x2, int y2)
	{
		SetRect((tagRECT*)a, x1, y1, x2, y2);
	}

	internal static void RectCopy(CRect* a, tagRECT* lpSrcRect)
	{
		CopyRect((tagRECT*)a, lpSrcRect);
	}

	internal static HINSTANCE__* GetWrappedModule(CDllIsolationWrapperBase* a)
	{
		// The handle is cached at offset 4. An already-loaded module is used first. Only a
		// successful LoadLibraryA sets the byte at offset 8 to 1, and a failed load leaves the
		// cache null so the next call tries again.
		if (*(HINSTANCE__**)((byte*)a + 4) == null)
		{
			ATL.CSimpleString* moduleName = (ATL.CSimpleString*)((byte*)a + 12);
			HINSTANCE__* ptr = GetModuleHandleA(GetString(moduleName));
			*(HINSTANCE__**)((byte*)a + 4) = ptr;
			if (ptr == null)
			{
				HINSTANCE__* ptr2 = LoadLibraryA(GetString(moduleName));
				*(HINSTANCE__**)((byte*)a + 4) = ptr2;
				int num = 0;
				if ((nint)ptr2 != 0)
				{
					num = 1;
				}
				int num2 = num;
				((byte*)a)[8] = (byte)num2;
			}
		}
		return *(HINSTANCE__**)((byte*)a + 4);
	}

	internal static int PenCreate(CPen* a, int nPenStyle, int nWidth, uint crColor)
	{
		return GdiObjectAttach((CGdiObject*)a, CreatePen(nPenStyle, nWidth, crColor));
	}

	internal static int BrushCreateSolid(CBrush* a, uint crColor)
	{
		return GdiObjectAttach((CGdiObject*)a, CreateSolidBrush(crColor));
	}

	internal static HBITMAP__* GetSafeBitmapHandle(CBitmap* a)
	{
		HGDIOBJ__* result;
		if (a == null)
		{
			result = null;
		}
		else
		{
			result = a->m_hObject;
		}
		return (HBITMAP__*)result;
	}

	internal static int BitmapLoad(CBitmap* a, uint nIDResource)
	{
		ushort num = (ushort)nIDResource;
		return GdiObjectAttach((CGdiObject*)a, LoadBitmapA(AfxFindResourceHandle((sbyte*)(nuint)num, 2u), (sbyte*)(nuint)num));
	}

	internal static int DcCreateCompatible(CDC* a, CDC* pDC)
	{
		HDC__* result;
		if (pDC == null)
		{
			result = null;
		}
		else
		{
			result = pDC->m_hDC;
		}
		return DcAttach(a, CreateCompatibleDC(result));
	}

	internal static int DcGetDeviceCaps(CDC* a, int nIndex)
	{
		return GetDeviceCaps(a->m_hAttribDC, nIndex);
	}

	internal static CBitmap* DcSelectBitmap(CDC* a, CBitmap* pBitmap)
	{
		void* result;
		if (pBitmap == null)
		{
			result = null;
		}
		else
		{
			result = pBitmap->m_hObject;
		}
		return (CBitmap*)DcSelectGdiObject(a->m_hDC, result);
	}

	internal static int DcGetBkMode(CDC* a)
	{
		return GetBkMode(a->m_hAttribDC);
	}

	internal static int DcPtVisible(CDC* a, int x, int y)
	{
		return PtVisible(a->m_hDC, x, y);
	}

	internal static int DcRectVisible(CDC* a, tagRECT* lpRect)
	{
		return RectVisible(a->m_hDC, lpRect);
	}

	internal static int DcDrawEdge(CDC* a, tagRECT* lpRect, uint nEdge, uint nFlags)
	{
		return DrawEdge(a->m_hDC, lpRect, nEdge, nFlags);
	}

	internal static int DcBitBlt(CDC* a, int x, int y, int nWidth, int nHeight, CDC* pSrcDC, int xSrc, int ySrc, uint dwRop)
	{
		HDC__* result;
		if (pSrcDC == null)
		{
			result = null;
		}
		else
		{
			result = pSrcDC->m_hDC;
		}
		return BitBlt(a->m_hDC, x, y, nWidth, nHeight, result, xSrc, ySrc, dwRop);
	}

	internal static int DcTextOut(CDC* a, int x, int y, sbyte* lpszString, int nCount)
	{
		return TextOutA(a->m_hDC, x, y, lpszString, nCount);
	}

	internal static int DcExtTextOut(CDC* a, int x, int y, uint nOptions, tagRECT* lpRect, sbyte* lpszString, uint nCount, int* lpDxWidths)
	{
		return ExtTextOutA(a->m_hDC, x, y, nOptions, lpRect, lpszString, nCount, lpDxWidths);
	}

	internal static CSize* DcTabbedTextOut(CDC* a, CSize* b, int x, int y, sbyte* lpszString, int nCount, int nTabPositions, int* lpnTabStopPositions, int nTabOrigin)
	{
		// The return value packs the width in the low word and the height in the high word, each
		// sign-extended. For example, 0x00140050 gives cx 80 and cy 20.
		uint num = (uint)TabbedTextOutA(a->m_hDC, x, y, lpszString, nCount, nTabPositions, lpnTabStopPositions, nTabOrigin);
		*(int*)b = (short)num;
		*(int*)((nint)b + 4) = (short)(num >> 16);
		return b;
	}

	internal static int DcDrawText(CDC* a, sbyte* lpszString, int nCount, tagRECT* lpRect, uint nFormat)
	{
		return DrawTextA(a->m_hDC, lpszString, nCount, lpRect, nFormat);
	}

	internal static int DcDrawTextEx(CDC* a, sbyte* lpszString, int nCount, tagRECT* lpRect, uint nFormat, tagDRAWTEXTPARAMS* lpDTParams)
	{
		return DrawTextExA(a->m_hDC, lpszString, nCount, lpRect, nFormat, lpDTParams);
	}

	internal static int DcEscape(CDC* a, int nEscape, int nCount, sbyte* lpszInData, void* lpOutData)
	{
		return Escape(a->m_hDC, nEscape, nCount, lpszInData, lpOutData);
	}

	internal static void RegisterExitHandler()
	{
		// ReleaseMenuList is registered to run when the process exits.
		_atexit_m((delegate* managed<void>)(&ReleaseMenuList));
	}

	internal static void InitShellType()
	{
		ShellType = IsShellType();
	}

	internal static void DestroyArray(UnknownTypedPtrArray1* a)
	{
		DestructPtrArray((CPtrArray*)a);
	}

	internal static CRuntimeClass* GetArrayRuntimeClass()
	{
		return PtrArrayGetThisClass();
	}

	internal static void DestroyArray(MenuDataArray* a)
	{
		DestructPtrArray((CPtrArray*)a);
	}

	internal static int IsModernShell()
	{
		int result;
		// Shell type values of 2 and above count as modern.
		if ((int)ShellType < 2)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result;
	}

	internal static int IsXpStyleShell()
	{
		if (ShellType == (Win32Type)7)
		{
			int result;
			if (IsMenuXpLookOff() != 0)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return result;
		}
		return 0;
	}

	internal static void SetMenuDataWideString(BCMenuData* a, char* szWideString)
	{
		// The previous string is released first. A null argument leaves the field null.
		FreeBlock(*(void**)a);
		if (szWideString != null)
		{
			char* ptr = szWideString;
			if (*(ushort*)szWideString != 0)
			{
				do
				{
					ptr++;
				}
				while (*(ushort*)ptr != 0);
			}
			uint count = (uint)((ptr - szWideString) * 2 + 2);
			// The byte count saturates at uint.MaxValue instead of wrapping. A failed allocation
			// leaves the field null and skips the copy.
			uint value = count <= 2147483647u ? count << 1 : uint.MaxValue;
			void* ptr2 = AllocateBlock(value);
			*(nuint*)a = (nuint)ptr2;
			if (ptr2 != null)
			{
				ptr = szWideString;
				void* ptr3 = ptr2;
				ushort num;
				// The terminating zero is copied as well.
				do
				{
					num = *(ushort*)ptr;
					*(ushort*)ptr3 = num;
					ptr++;
					ptr3 = (void*)((nint)ptr3 + 2);
				}
				while (num != 0);
			}
		}
		else
		{
			*(nuint*)a = 0u;
		}
	}

	internal static void DrawMenuItem(BCMenu* a, tagDRAWITEMSTRUCT* b)
	{
		// When the device capability bit is set, DrawMenuItemClassic is used whatever the shell type. Otherwise MenuDrawModeOnXp
		// or MenuDrawModeOnOtherShells chooses between DrawMenuItemXp and DrawMenuItemClassic.
		HDC__* m_hAttribDC = DcFromHandle(b->hDC)->m_hAttribDC;
		if ((GetDeviceCaps(m_hAttribDC, 38) & 256) != 0)
		{
			DrawMenuItemClassic(a, b);
		}
		else if (ShellType == (Win32Type)7 && IsMenuXpLookOff() == 0)
		{
			if (MenuDrawModeOnXp == 1)
			{
				DrawMenuItemXp(a, b);
			}
			else
			{
				DrawMenuItemClassic(a, b);
			}
		}
		else if (MenuDrawModeOnOtherShells == 1)
		{
			DrawMenuItemXp(a, b);
		}
		else
		{
			DrawMenuItemClassic(a, b);
		}
	}

	internal static uint LightenColor(uint col, double factor)
	{
		// A factor outside (0, 1] returns col unchanged. Each byte moves toward 255 by factor, so
		// 100 with 0.5 becomes 177, and the top byte of the result is always zero.
		if (factor > 0.0 && factor <= 1.0)
		{
			byte value = (byte)col;
			byte value2 = (byte)(col >> 8);
			byte value3 = (byte)(col >> 16);
			col = (((uint)((255 - value3) * factor + value3) & 0xFF) << 8 | (uint)((255 - value2) * factor + value2) & 0xFF) << 8 | (uint)((255 - value) * factor + value) & 0xFF;
		}
		return col;
	}

	internal static uint DarkenColor(uint col, double factor)
	{
		// Each byte shrinks by factor, so 200 with 0.25 becomes 150. Out-of-range factors return
		// col unchanged.
		if (factor > 0.0 && factor <= 1.0)
		{
			byte value = (byte)col;
			byte value2 = (byte)(col >> 8);
			byte value3 = (byte)(col >> 16);
			col = (((uint)(value3 - value3 * factor) & 0xFF) << 8 | (uint)(value2 - value2 * factor) & 0xFF) << 8 | (uint)(value - value * factor) & 0xFF;
		}
		return col;
	}

	internal static int LoadMenuById(BCMenu* a, int nResource)
	{
		return LoadMenuResource(a, (ushort)nResource);
	}

	internal static void DestroyArray(UnknownTypedPtrArray2* a)
	{
		DestructPtrArray((CPtrArray*)a);
	}

	internal static ushort DibNumColors(tagBITMAPINFOHEADER* lpBitmap)
	{
		uint biClrUsed = lpBitmap->biClrUsed;
		// A nonzero biClrUsed wins and is truncated to 16 bits. Otherwise 1, 4 and 8 bits give 2,
		// 16 and 256 colours, and any other depth gives 0.
		if (biClrUsed != 0)
		{
			return (ushort)biClrUsed;
		}
		switch (lpBitmap->biBitCount)
		{
		default:
		{
			ushort result = 256;
			if (lpBitmap->biBitCount != 8)
			{
				result = 0;
			}
			return result;
		}
		case 1:
			return 2;
		case 4:
			return 16;
		}
	}

	internal static HBITMAP__* LoadSixteenColorBitmap(int nResourceId)
	{
		ushort num = (ushort)nResourceId;
		HINSTANCE__* ptr = AfxFindResourceHandle((sbyte*)(nuint)num, 2u);
		HRSRC__* ptr2 = FindResourceA(ptr, (sbyte*)(nuint)num, (sbyte*)2uL);
		// If the resource handle lacks the bitmap, the search falls back to the executable module.
		// That module handle is then used to load it.
		if (ptr2 == null)
		{
			ptr = null;
			ptr2 = FindResourceA(null, (sbyte*)(nuint)num, (sbyte*)2uL);
			if (ptr2 == null)
			{
				return null;
			}
		}
		void* ptr3 = LoadResource(ptr, ptr2);
		if (ptr3 == null)
		{
			return null;
		}
		tagBITMAPINFOHEADER* ptr4 = (tagBITMAPINFOHEADER*)LockResource(ptr3);
		if (ptr4 == null)
		{
			return null;
		}
		ushort num2 = DibNumColors(ptr4);
		// The header is no longer used once its colour count is read. Only 16-colour bitmaps are
		// loaded, and anything else returns null.
		FreeResource(ptr3);
		if (num2 != 16)
		{
			return null;
		}
		return AfxLoadSysColorBitmap(ptr, ptr2, 0);
	}

	internal static CMenu* GetSubMenuAt(BCMenu* a, int nPos)
	{
		return MenuFromHandle(GetSubMenu(((CMenu*)a)->m_hMenu, nPos));
	}

	internal static bool StringEquals(ATL.CString* str1, sbyte* psz2)
	{
		return Compare(str1, psz2) == 0;
	}

	internal static BCMenuData** GetMenuDataAt(MenuDataArray* a, int nIndex)
	{
		// Indexes outside [0, m_nSize) throw instead of returning a pointer.
		if (nIndex >= 0 && nIndex < a->m_nSize)
		{
			return a->m_pData + (nuint)nIndex;
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static int* GetIntAt(IntArray* a, int nIndex)
	{
		if (nIndex >= 0 && nIndex < a->m_nSize)
		{
			return a->m_pData + (nuint)nIndex;
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static void SerializeIntArray(IntArray* a, CArchive* b)
	{
		// A clear mode bit 1 means storing the count. Otherwise the count is read and the array is
		// resized with a grow-by of -1 before its elements are read.
		if ((b->m_nMode & 1) == 0)
		{
			ArchiveWriteCount(b, (uint)a->m_nSize);
		}
		else
		{
			uint nNewSize = ArchiveReadCount(b);
			IntArraySetSize(a, (int)nNewSize, -1);
		}
		SerializeIntElements(b, a->m_pData, a->m_nSize);
	}

	internal static BCMenu** GetMenuAt(MenuArray* a, int nIndex)
	{
		if (nIndex >= 0 && nIndex < a->m_nSize)
		{
			return a->m_pData + (nuint)nIndex;
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static void SerializeMenuArray(MenuArray* a, CArchive* b)
	{
		if ((b->m_nMode & 1) == 0)
		{
			ArchiveWriteCount(b, (uint)a->m_nSize);
		}
		else
		{
			uint nNewSize = ArchiveReadCount(b);
			MenuArraySetSize(a, (int)nNewSize, -1);
		}
		SerializeMenuElements(b, a->m_pData, a->m_nSize);
	}

	internal static void RemoveElementsAt(ValueArray* a, int nIndex, int nCount)
	{
		// The checks num >= nIndex and num >= nCount catch int overflow in the sum. For example,
		// with size 10, removing 2 at index 3 moves 5 ints from index 5 down to 3 and leaves size
		// 8.
		int num = nIndex + nCount;
		if (nIndex >= 0 && nCount >= 0)
		{
			int m_nSize = a->m_nSize;
			if (num <= m_nSize && num >= nIndex && num >= nCount)
			{
				int num2 = a->m_nSize - num;
				if (num2 != 0)
				{
					uint num3 = (uint)(num2 * 4);
					int* m_pData = a->m_pData;
					CheckedMemMove(m_pData + nIndex, num3, m_pData + num, num3);
				}
				a->m_nSize -= nCount;
				return;
			}
		}
		AfxThrowInvalidArgException();
	}

	internal static void SerializeValueArray(ValueArray* a, CArchive* b)
	{
		if ((b->m_nMode & 1) == 0)
		{
			ArchiveWriteCount(b, (uint)a->m_nSize);
		}
		else
		{
			uint nNewSize = ArchiveReadCount(b);
			ValueArraySetSize(a, (int)nNewSize, -1);
		}
		SerializeIntElements(b, a->m_pData, a->m_nSize);
	}

	internal static void SerializeIntElements(CArchive* ar, int* pElements, int nCount)
	{
		// A null buffer is allowed only when the count is zero.
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((ar->m_nMode & 1) == 0)
		{
			uint num = (uint)nCount;
			int* ptr = pElements;
			if ((uint)nCount > 0)
			{
				do
				{
					// Each chunk is capped at 536870911 elements, so its byte count of at most
					// 2147483644 fits in a uint.
					uint num2 = ((num >= 536870911) ? 536870911u : num);
					ArchiveWrite(ar, ptr, num2 * 4u);
					num -= num2;
					ptr = (int*)(num2 * 4u + (nuint)ptr);
				}
				while (num > 0);
			}
			return;
		}
		uint num3 = (uint)nCount;
		int* ptr2 = pElements;
		if ((uint)nCount > 0)
		{
			do
			{
				uint num4 = ((num3 >= 536870911) ? 536870911u : num3);
				uint num5 = num4 * 4u;
				// A short read throws an archive exception rather than leaving part of the buffer
				// stale.
				if (ArchiveRead(ar, ptr2, num5) != num5)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				num3 -= num4;
				ptr2 = (int*)(num4 * 4u + (nuint)ptr2);
			}
			while (num3 > 0);
		}
	}

	internal static void SerializeMenuElements(CArchive* ar, BCMenu** pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((ar->m_nMode & 1) == 0)
		{
			uint num = (uint)nCount;
			BCMenu** ptr = pElements;
			if ((uint)nCount > 0)
			{
				do
				{
					uint num2 = ((num >= 536870911) ? 536870911u : num);
					// Each element is written as 4 raw bytes.
					ArchiveWrite(ar, ptr, num2 * 4u);
					num -= num2;
					ptr = (BCMenu**)(num2 * 4u + (nuint)ptr);
				}
				while (num > 0);
			}
			return;
		}
		uint num3 = (uint)nCount;
		BCMenu** ptr2 = pElements;
		if ((uint)nCount > 0)
		{
			do
			{
				uint num4 = ((num3 >= 536870911) ? 536870911u : num3);
				uint num5 = num4 * 4u;
				if (ArchiveRead(ar, ptr2, num5) != num5)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				num3 -= num4;
				ptr2 = (BCMenu**)(num4 * 4u + (nuint)ptr2);
			}
			while (num3 > 0);
		}
	}

	internal static ATL.CTime* InitCurrentTime(ATL.CTime* a)
	{
		*(long*)a = _time64(null);
		return a;
	}
}
