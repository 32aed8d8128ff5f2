internal unsafe partial class Module1
{
	/// <summary>
	/// One HRESULT value, the same one TempBufferAllocateHeap passes when malloc returns null, is
	/// turned into an MFC memory exception, and every other code goes to AfxThrowOleException.
	/// AfxThrowMemoryException does not return, so the OLE throw is reached only for the other
	/// codes.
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
	/// Writes the four edges as consecutive 32-bit ints at offsets 0, 4, 8 and 12, in left, top,
	/// right, bottom order. It returns the same pointer so the call can be chained. RectWidth,
	/// RectHeight and RectAsTagRect rely on that layout.
	/// </summary>
	internal static CRect* InitRect(CRect* rect, int l, int t, int r, int b)
	{
		*(int*)rect = l;
		*(int*)((nint)rect + 4) = t;
		*(int*)((nint)rect + 8) = r;
		*(int*)((nint)rect + 12) = b;
		return rect;
	}

	internal static int RectWidth(CRect* rect)
	{
		// Right minus left, with no normalization. For left 10 and right 4 the result is -6.
		return *(int*)((nint)rect + 8) - *(int*)rect;
	}

	internal static int RectHeight(CRect* rect)
	{
		// Bottom (offset 12) minus top (offset 4), with no normalization, the same as RectWidth.
		return *(int*)((nint)rect + 12) - *(int*)((nint)rect + 4);
	}

	internal static tagRECT* RectAsTagRect(CRect* rect)
	{
		// The cast works only because CRect holds exactly the four ints InitRect writes, in RECT
		// order. No copy is made.
		return (tagRECT*)rect;
	}

	internal static void ObjectSerialize(CObject* obj, CArchive* ar)
	{
	}

	internal static void OperatorDelete(void* block)
	{
		// CreateArbFilterView passes this as the deleter for a block whose constructor threw.
		delete(block);
	}

	internal static void* OperatorNew(uint nSize)
	{
		return @new(nSize);
	}

	internal static void ObjectAssertValid(CObject* obj)
	{
	}

	internal static void ObjectDump(CObject* obj, CDumpContext* dc)
	{
	}

	internal static CWinApp* AfxGetApp()
	{
		// Reads the application pointer from the current module state at ModuleStateAppOffset.
		// InitWaitCursor uses it to start the wait cursor.
		return *(CWinApp**)((byte*)AfxGetModuleState() + ModuleStateAppOffset);
	}

	internal static void* GetSafeGdiHandle(CGdiObject* gdiObject)
	{
		HGDIOBJ__* result;
		// A null wrapper yields a null handle instead of being dereferenced.
		if (gdiObject == null)
		{
			result = null;
		}
		else
		{
			result = gdiObject->m_hObject;
		}
		return result;
	}

	internal static void DcFillRect(CDC* dc, tagRECT* lpRect, CBrush* pBrush)
	{
		void* result;
		// A null brush pointer becomes a null HBRUSH that is handed to FillRect.
		if (pBrush == null)
		{
			result = null;
		}
		else
		{
			result = pBrush->m_hObject;
		}
		FillRect(dc->m_hDC, lpRect, (HBRUSH__*)result);
	}

	internal static int DcGetTextMetrics(CDC* dc, tagTEXTMETRICA* lpMetrics)
	{
		// Metrics come from the attribute DC (m_hAttribDC). DcGetDeviceCaps and DcGetBkMode do the
		// same, while the drawing wrappers use m_hDC.
		return GetTextMetricsA(dc->m_hAttribDC, lpMetrics);
	}

	internal static void WndInvalidateRect(CWnd* wnd, tagRECT* lpRect, int bErase)
	{
		InvalidateRect(wnd->m_hWnd, lpRect, bErase);
	}

	internal static void WndDoDataExchange(CWnd* wnd, CDataExchange* pDX)
	{
	}

	internal static void WndDisable(CWnd* wnd)
	{
		EnableWindow(wnd->m_hWnd, 0);
	}

	internal static void WndEnable(CWnd* wnd)
	{
		EnableWindow(wnd->m_hWnd, 1);
	}

	internal static int ComboSetCurSel(CComboBox* comboBox, int nSelect)
	{
		// nSelect is cast to uint for wParam, so -1 becomes all ones. The SendMessageA result is
		// returned unchanged.
		return SendMessageA(comboBox->m_hWnd, 334u, (uint)nSelect, 0);
	}

	internal static int EditGetLineCount(CEdit* edit)
	{
		return SendMessageA(edit->m_hWnd, 186u, 0u, 0);
	}

	internal static void EditReplaceSel(CEdit* edit, sbyte* lpszNewText, int bCanUndo)
	{
		// The text pointer goes in lParam and the undo flag in wParam. The result of the message
		// is discarded.
		SendMessageA(edit->m_hWnd, 194u, (uint)bCanUndo, lpszNewText);
	}

	internal static void EditClear(CEdit* edit)
	{
		SendMessageA(edit->m_hWnd, 771u, 0u, 0);
	}

	internal static CWaitCursor* InitWaitCursor(CWaitCursor* waitCursor)
	{
		// Starts the wait cursor through the application object and returns the same pointer.
		// Nothing is stored in waitCursor itself.
		WinAppBeginWaitCursor(AfxGetApp());
		return waitCursor;
	}

	internal static bool IsAppOptionSet(CDspApp* app)
	{
		// Reads a 32-bit flag at a fixed byte offset of the application object. Any nonzero value
		// counts as set.
		return *(int*)((byte*)app + 388) != 0;
	}

	internal static void* GetDataStore(CDSPData* data)
	{
		// These getters read fixed byte offsets of the native objects. Any change in a class
		// layout must be matched by changing the offset here.
		return *(void**)((byte*)data + 24);
	}

	internal static int GetListSize(CDSPFFTDataList* dataList)
	{
		return *(int*)((byte*)dataList + 16);
	}

	internal static double GetListStep(CDSPFFTDataList* dataList)
	{
		// The step is a double at offset 24, following the int size at offset 16.
		return *(double*)((byte*)dataList + 24);
	}

	internal static int GetDocValue(CDspDoc* doc)
	{
		return *(int*)((byte*)doc + 156);
	}

	internal static CDspDoc* GetViewDocument(CDspView* view)
	{
		return *(CDspDoc**)((byte*)view + ViewDocumentOffset);
	}

	internal static void* GetArbFilterParam1(CArbFilterView* view)
	{
		// Four pointer-sized fields lie 8 bytes apart starting at 1720. The filter data list used
		// by ArbFilterPrepare and ArbFilterProcess comes next, at 1752.
		return *(void**)((byte*)view + 1720);
	}

	internal static void* GetArbFilterParam2(CArbFilterView* view)
	{
		return *(void**)((byte*)view + 1728);
	}

	internal static void* GetArbFilterParam3(CArbFilterView* view)
	{
		return *(void**)((byte*)view + 1736);
	}

	internal static void* GetArbFilterParam4(CArbFilterView* view)
	{
		return *(void**)((byte*)view + 1744);
	}

	/// <summary>
	/// constructed becomes true only after the constructor returns. If ConstructArbFilterView throws, the finally block
	/// releases the raw 1952-byte block through OperatorDelete.
	/// </summary>
	internal static CObject* CreateArbFilterView()
	{
		// A null allocation gives a null result, and the constructor is never run.
		CArbFilterView* memory = (CArbFilterView*)@new(1952u);
		bool constructed = false;
		CArbFilterView* result;
		try
		{
			if (memory != null)
			{
				result = ConstructArbFilterView(memory);
			}
			else
			{
				result = null;
			}
			// This is set only after the constructor returns, so the finally block can tell a
			// normal exit from an exception.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate* managed<void*, void>)(&OperatorDelete), memory);
			}
		}
		return (CObject*)result;
	}

	internal static CRuntimeClass* GetArbFilterViewRuntimeClass()
	{
		// The runtime class returned is the one DspViewGetThisClass gives.
		return DspViewGetThisClass();
	}

	internal static AFX_MSGMAP* GetArbFilterViewMessageMap(CArbFilterView* view)
	{
		return ArbFilterViewGetThisMessageMap();
	}

	/// <summary>
	/// Only rule kind 1 prepares the filter channels. It calls UpdateChannel once on each of the first count
	/// entries, where count is read at 1644, and it always reports success.
	/// </summary>
	internal static int ArbFilterPrepare(CArbFilterView* view)
	{
		// This is the rule-kind field at 1668, the same one ArbFilterProcess reads as m_rule_kind.
		if (*(int*)((byte*)view + 1668) == 1)
		{
			int channelIndex = 0;
			// The pre-check keeps the do-while from running when the count is zero or negative.
			// The count is re-read on every pass.
			if (0 < *(int*)((byte*)view + 1644))
			{
				CDSPFFTDataList** filterDataField = (CDSPFFTDataList**)((byte*)view + 1752);
				do
				{
					// The same list pointer is passed each time, and only channelIndex changes.
					UpdateChannel(*filterDataField, channelIndex);
					channelIndex++;
				}
				while (channelIndex < *(int*)((byte*)view + 1644));
			}
		}
		return 1;
	}

	internal static int ArbFilterProcess(CArbFilterView* view)
	{
		// Time data of channels 0 and 1 is copied from the document's work list at 196 into the
		// view's output list at 672. The copy is then filtered according to the rule kind, and the
		// document's work list pointer is set to the output list.
		CDspDoc* m_pDocument = *(CDspDoc**)((byte*)view + ViewDocumentOffset);
		CDSPFFTDataList* workData = *(CDSPFFTDataList**)((byte*)m_pDocument + 196);
		CDSPFFTDataList* outData = *(CDSPFFTDataList**)((byte*)view + 672);
		CDSPFFTDataList* filterData = *(CDSPFFTDataList**)((byte*)view + 1752);
		int nCh1 = *(int*)((byte*)view + 1660);
		int nCh2 = *(int*)((byte*)view + 1664);
		// Channel 0's size of the work data bounds both copies. Channel 1 of the work list and
		// channels 0 and 1 of the output list must each hold at least that many samples.
		int sampleCount = GetChannelSize(workData, 0);
		double* workTime1 = (double*)GetChannelTimeData(workData, 0);
		double* workTime2 = (double*)GetChannelTimeData(workData, 1);
		double* outTime1 = (double*)GetChannelTimeData(outData, 0);
		double* outTime2 = (double*)GetChannelTimeData(outData, 1);
		if (0 < sampleCount)
		{
			// The counter is unsigned, and the loop is entered only for a positive count.
			uint remaining = (uint)sampleCount;
			do
			{
				*outTime1 = *workTime1;
				outTime1++;
				workTime1++;
				*outTime2 = *workTime2;
				outTime2++;
				workTime2++;
				remaining--;
			}
			while (remaining > 0);
		}
		// Any kind other than 0 or 1 skips both branches, so the output keeps only the copied time
		// data. In every case the document's work pointer at 196 is then pointed at the output
		// list, and 1 is returned.
		int m_rule_kind = *(int*)((byte*)view + 1668);
		if (m_rule_kind == 0)
		{
			// The magnitude and phase pointers are fetched after ApplyWindow, so the loop works on
			// the windowed data.
			ApplyWindow(outData, 0, 0);
			double* outMagnitude1 = (double*)GetChannelMagnitudeData(outData, 0);
			double* outPhase1 = (double*)GetChannelPhaseData(outData, 0);
			double* filterMagnitude1 = (double*)GetChannelMagnitudeData(filterData, nCh1);
			double* filterPhase1 = (double*)GetChannelPhaseData(filterData, nCh1);
			// Each bin is multiplied in magnitude and added in phase. For example, output
			// magnitude 2 and phase 0.5 with filter values 0.5 and 0.25 give magnitude 1.0 and
			// phase 0.75.
			int index1 = 0;
			// The bound is re-read through GetChannelSize on every pass. The filter channel must hold at
			// least that many elements.
			if (0 < GetChannelSize(outData, 0))
			{
				do
				{
					*outMagnitude1 = *filterMagnitude1 * *outMagnitude1;
					filterMagnitude1++;
					outMagnitude1++;
					*outPhase1 = *filterPhase1 + *outPhase1;
					filterPhase1++;
					outPhase1++;
					index1++;
				}
				while (index1 < GetChannelSize(outData, 0));
			}
			// UpdateChannel runs only after the spectrum has been changed. Channel 1 then goes
			// through the same window, multiply and update sequence.
			UpdateChannel(outData, 0);
			ApplyWindow(outData, 1, 0);
			double* outMagnitude2 = (double*)GetChannelMagnitudeData(outData, 1);
			double* outPhase2 = (double*)GetChannelPhaseData(outData, 1);
			// nCh2 (offset 1664) picks the filter channel for output channel 1, just as nCh1
			// (offset 1660) does for channel 0.
			double* filterMagnitude2 = (double*)GetChannelMagnitudeData(filterData, nCh2);
			double* filterPhase2 = (double*)GetChannelPhaseData(filterData, nCh2);
			int index2 = 0;
			if (0 < GetChannelSize(outData, 1))
			{
				do
				{
					*outMagnitude2 = *filterMagnitude2 * *outMagnitude2;
					filterMagnitude2++;
					outMagnitude2++;
					*outPhase2 = *filterPhase2 + *outPhase2;
					filterPhase2++;
					outPhase2++;
					index2++;
				}
				while (index2 < GetChannelSize(outData, 1));
			}
			UpdateChannel(outData, 1);
		}
		else if (m_rule_kind == 1)
		{
			// For rule kind 1, each output channel is handed to Convolve together with its chosen
			// filter channel. No window is applied.
			CDSPFFTData* outCh1 = GetChannel(outData, 0);
			CDSPFFTData* filterCh1 = GetChannel(filterData, nCh1);
			Convolve(outCh1, filterCh1);
			CDSPFFTData* outCh2 = GetChannel(outData, 1);
			CDSPFFTData* filterCh2 = GetChannel(filterData, nCh2);
			Convolve(outCh2, filterCh2);
		}
		*(CDSPFFTDataList**)((byte*)m_pDocument + 196) = *(CDSPFFTDataList**)((byte*)view + 672);
		return 1;
	}

	internal static int ArbFilterFinish(CArbFilterView* view)
	{
		return 1;
	}

	internal static void TempBufferRelease(ATL.CTempBuffer* buffer)
	{
		// The first field points at the inline storage beginning at byte 4 unless a heap block was
		// allocated. Only a pointer elsewhere is freed.
		if (*(byte**)buffer != (byte*)buffer + 4)
		{
			TempBufferFreeHeap(buffer);
		}
	}

	internal static bool StringNotEquals(ATL.CString* str1, sbyte* psz2)
	{
		// True for any nonzero Compare result.
		return Compare(str1, psz2) != 0;
	}

	internal static void TempBufferFreeHeap(ATL.CTempBuffer* buffer)
	{
		// Frees the pointer stored in the buffer's first field.
		free((void*)(*(nuint*)buffer));
	}

	internal static void TempBufferAllocateHeap(ATL.CTempBuffer* buffer, uint nBytes)
	{
		// On failure ThrowHResult raises a memory exception before the store, so a null is never
		// written into the buffer.
		sbyte* allocation = (sbyte*)malloc(nBytes);
		if (allocation == null)
		{
			ThrowHResult(-2147024882);
		}
		*(nuint*)buffer = (nuint)allocation;
	}

	internal static void CheckedMemCopy(void* _S1, uint _S1max, void* _S2, uint _N)
	{
		// Results 0 and 80 return normally, 12 raises a memory exception, and any other result
		// raises an invalid-argument exception.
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
		// Uses the same result mapping as CheckedMemCopy.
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

	internal static CPoint* InitPoint(CPoint* point, int initX, int initY)
	{
		*(int*)point = initX;
		*(int*)((nint)point + 4) = initY;
		// X is stored at offset 0 and y at offset 4.
		return point;
	}

	internal static CRect* InitRect(CRect* rect)
	{
		return rect;
	}

	internal static void RectSet(CRect* rect, int x1, int y1, int x2, int y2)
	{
		// SetRect writes through the tagRECT cast, which relies on the layout InitRect uses.
		SetRect((tagRECT*)rect, x1, y1, x2, y2);
	}

	internal static void RectCopy(CRect* rect, tagRECT* lpSrcRect)
	{
		CopyRect((tagRECT*)rect, lpSrcRect);
	}

	internal static HINSTANCE__* GetWrappedModule(CDllIsolationWrapperBase* wrapper)
	{
		// The handle is cached at offset 4. GetModuleHandleA is tried first, and LoadLibraryA only
		// if that returns null. The byte at 8 is written only on the LoadLibraryA path, as 1 on
		// success and 0 on failure. A failed load leaves the handle null, so the next call tries
		// again.
		if (*(HINSTANCE__**)((byte*)wrapper + 4) == null)
		{
			ATL.CSimpleString* moduleName = (ATL.CSimpleString*)((byte*)wrapper + 12);
			HINSTANCE__* module = GetModuleHandleA(GetString(moduleName));
			*(HINSTANCE__**)((byte*)wrapper + 4) = module;
			if (module == null)
			{
				HINSTANCE__* loadedModule = LoadLibraryA(GetString(moduleName));
				*(HINSTANCE__**)((byte*)wrapper + 4) = loadedModule;
				int loaded = 0;
				if ((nint)loadedModule != 0)
				{
					loaded = 1;
				}
				((byte*)wrapper)[8] = (byte)loaded;
			}
		}
		return *(HINSTANCE__**)((byte*)wrapper + 4);
	}

	internal static int PenCreate(CPen* pen, int nPenStyle, int nWidth, uint crColor)
	{
		// Returns GdiObjectAttach's result for the new handle.
		return GdiObjectAttach((CGdiObject*)pen, CreatePen(nPenStyle, nWidth, crColor));
	}

	internal static int BrushCreateSolid(CBrush* brush, uint crColor)
	{
		return GdiObjectAttach((CGdiObject*)brush, CreateSolidBrush(crColor));
	}

	internal static HBITMAP__* GetSafeBitmapHandle(CBitmap* bitmap)
	{
		HGDIOBJ__* result;
		if (bitmap == null)
		{
			result = null;
		}
		else
		{
			result = bitmap->m_hObject;
		}
		return (HBITMAP__*)result;
	}

	internal static int BitmapLoad(CBitmap* bitmap, uint nIDResource)
	{
		// The ID is cut to 16 bits and passed as an integer-valued resource pointer. Type value 2
		// is used, as in LoadSixteenColorBitmap.
		ushort resourceId = (ushort)nIDResource;
		return GdiObjectAttach((CGdiObject*)bitmap, LoadBitmapA(AfxFindResourceHandle((sbyte*)(nuint)resourceId, 2u), (sbyte*)(nuint)resourceId));
	}

	internal static int DcCreateCompatible(CDC* dc, CDC* pDC)
	{
		HDC__* result;
		// A null pDC results in a null handle being passed to CreateCompatibleDC.
		if (pDC == null)
		{
			result = null;
		}
		else
		{
			result = pDC->m_hDC;
		}
		return DcAttach(dc, CreateCompatibleDC(result));
	}

	internal static int DcGetDeviceCaps(CDC* dc, int nIndex)
	{
		return GetDeviceCaps(dc->m_hAttribDC, nIndex);
	}

	internal static CBitmap* DcSelectBitmap(CDC* dc, CBitmap* pBitmap)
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
		// A null bitmap selects a null handle. The previous object from DcSelectGdiObject is
		// returned cast to CBitmap*.
		return (CBitmap*)DcSelectGdiObject(dc->m_hDC, result);
	}

	internal static int DcGetBkMode(CDC* dc)
	{
		return GetBkMode(dc->m_hAttribDC);
	}

	internal static int DcPtVisible(CDC* dc, int x, int y)
	{
		return PtVisible(dc->m_hDC, x, y);
	}

	internal static int DcRectVisible(CDC* dc, tagRECT* lpRect)
	{
		return RectVisible(dc->m_hDC, lpRect);
	}

	internal static int DcDrawEdge(CDC* dc, tagRECT* lpRect, uint nEdge, uint nFlags)
	{
		return DrawEdge(dc->m_hDC, lpRect, nEdge, nFlags);
	}

	internal static int DcBitBlt(CDC* dc, int x, int y, int nWidth, int nHeight, CDC* pSrcDC, int xSrc, int ySrc, uint dwRop)
	{
		HDC__* result;
		// A null source DC becomes a null handle for BitBlt.
		if (pSrcDC == null)
		{
			result = null;
		}
		else
		{
			result = pSrcDC->m_hDC;
		}
		return BitBlt(dc->m_hDC, x, y, nWidth, nHeight, result, xSrc, ySrc, dwRop);
	}

	internal static int DcTextOut(CDC* dc, int x, int y, sbyte* lpszString, int nCount)
	{
		return TextOutA(dc->m_hDC, x, y, lpszString, nCount);
	}

	internal static int DcExtTextOut(CDC* dc, int x, int y, uint nOptions, tagRECT* lpRect, sbyte* lpszString, uint nCount, int* lpDxWidths)
	{
		return ExtTextOutA(dc->m_hDC, x, y, nOptions, lpRect, lpszString, nCount, lpDxWidths);
	}

	internal static CSize* DcTabbedTextOut(CDC* dc, CSize* extent, int x, int y, sbyte* lpszString, int nCount, int nTabPositions, int* lpnTabStopPositions, int nTabOrigin)
	{
		// The extent comes back packed, with width in the low 16 bits and height in the high 16.
		// Each half is sign-extended through short. For 0x00100050 the result is cx 80 and cy 16.
		uint packedExtent = (uint)TabbedTextOutA(dc->m_hDC, x, y, lpszString, nCount, nTabPositions, lpnTabStopPositions, nTabOrigin);
		*(int*)extent = (short)packedExtent;
		*(int*)((nint)extent + 4) = (short)(packedExtent >> 16);
		return extent;
	}

	internal static int DcDrawText(CDC* dc, sbyte* lpszString, int nCount, tagRECT* lpRect, uint nFormat)
	{
		return DrawTextA(dc->m_hDC, lpszString, nCount, lpRect, nFormat);
	}

	internal static int DcDrawTextEx(CDC* dc, sbyte* lpszString, int nCount, tagRECT* lpRect, uint nFormat, tagDRAWTEXTPARAMS* lpDTParams)
	{
		return DrawTextExA(dc->m_hDC, lpszString, nCount, lpRect, nFormat, lpDTParams);
	}

	internal static int DcEscape(CDC* dc, int nEscape, int nCount, sbyte* lpszInData, void* lpOutData)
	{
		return Escape(dc->m_hDC, nEscape, nCount, lpszInData, lpOutData);
	}

	internal static void RegisterExitHandler()
	{
		// ReleaseMenuList is registered to run when the process exits.
		_atexit_m((delegate* managed<void>)(&ReleaseMenuList));
	}

	internal static void InitShellType()
	{
		// Caches the shell type that IsModernShell, IsXpStyleShell and DrawMenuItem read, so it
		// must run before them.
		ShellType = IsShellType();
	}

	internal static void DestroyArray(UnknownTypedPtrArray1* array)
	{
		DestructPtrArray((CPtrArray*)array);
	}

	internal static CRuntimeClass* GetArrayRuntimeClass()
	{
		return PtrArrayGetThisClass();
	}

	internal static void DestroyArray(MenuDataArray* array)
	{
		DestructPtrArray((CPtrArray*)array);
	}

	internal static int IsModernShell()
	{
		int result;
		// Returns 1 when the ShellType enum value is 2 or more.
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
		// Returns 1 only on the XP shell type when IsMenuXpLookOff returns 0.
		if (ShellType == Win32Type.WinXP)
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

	internal static void SetMenuDataWideString(BCMenuData* menuData, char* szWideString)
	{
		// The old string is freed first. A null input then leaves the field zeroed.
		FreeBlock(*(void**)menuData);
		if (szWideString != null)
		{
			char* position = szWideString;
			if (*(ushort*)szWideString != 0)
			{
				do
				{
					position++;
				}
				while (*(ushort*)position != 0);
			}
			// position - szWideString is the character count. For a 2-character string, count is 6
			// and byteCount is 12, while the copy writes 3 chars, or 6 bytes. A count above
			// int.MaxValue requests uint.MaxValue bytes instead of wrapping.
			uint count = (uint)((position - szWideString) * 2 + 2);
			uint byteCount = count <= 2147483647u ? count << 1 : uint.MaxValue;
			void* copy = AllocateBlock(byteCount);
			*(nuint*)menuData = (nuint)copy;
			// A failed allocation leaves the field null, and nothing is copied.
			if (copy != null)
			{
				position = szWideString;
				void* destination = copy;
				ushort character;
				// The do-while copies the terminating zero as well.
				do
				{
					character = *(ushort*)position;
					*(ushort*)destination = character;
					position++;
					destination = (void*)((nint)destination + 2);
				}
				while (character != 0);
			}
		}
		else
		{
			*(nuint*)menuData = 0u;
		}
	}

	internal static void DrawMenuItem(BCMenu* menu, tagDRAWITEMSTRUCT* drawItem)
	{
		// When the device capability bit is set, DrawMenuItemClassic is used whatever the shell type. Otherwise MenuDrawModeOnXp
		// or MenuDrawModeOnOtherShells chooses between DrawMenuItemXp and DrawMenuItemClassic.
		if ((GetDeviceCaps(DcFromHandle(drawItem->hDC)->m_hAttribDC, 38) & 256) != 0)
		{
			DrawMenuItemClassic(menu, drawItem);
		}
		else if (ShellType == Win32Type.WinXP && IsMenuXpLookOff() == 0)
		{
			// A value of 1 selects XP drawing. Any other value selects classic drawing.
			if (MenuDrawModeOnXp == 1)
			{
				DrawMenuItemXp(menu, drawItem);
			}
			else
			{
				DrawMenuItemClassic(menu, drawItem);
			}
		}
		else if (MenuDrawModeOnOtherShells == 1)
		{
			DrawMenuItemXp(menu, drawItem);
		}
		else
		{
			DrawMenuItemClassic(menu, drawItem);
		}
	}

	internal static uint LightenColor(uint col, double factor)
	{
		// Each channel moves toward 255 by the given fraction. Red 100 with factor 0.5 gives 155 *
		// 0.5 + 100 = 177.5, stored as 177. A factor outside (0, 1] returns col unchanged. On the
		// rebuilt value the top byte is zero.
		if (factor > 0.0 && factor <= 1.0)
		{
			byte red = (byte)col;
			byte green = (byte)(col >> 8);
			byte blue = (byte)(col >> 16);
			col = (((uint)((255 - blue) * factor + blue) & 0xFF) << 8 | (uint)((255 - green) * factor + green) & 0xFF) << 8 | (uint)((255 - red) * factor + red) & 0xFF;
		}
		return col;
	}

	internal static uint DarkenColor(uint col, double factor)
	{
		// Each channel is reduced by its own fraction. Red 100 with factor 0.25 becomes 75, and
		// factor 1 gives black. A factor outside (0, 1] returns col unchanged.
		if (factor > 0.0 && factor <= 1.0)
		{
			byte red = (byte)col;
			byte green = (byte)(col >> 8);
			byte blue = (byte)(col >> 16);
			col = (((uint)(blue - blue * factor) & 0xFF) << 8 | (uint)(green - green * factor) & 0xFF) << 8 | (uint)(red - red * factor) & 0xFF;
		}
		return col;
	}

	internal static int LoadMenuById(BCMenu* menu, int nResource)
	{
		// The resource ID is cut to 16 bits before loading.
		return LoadMenuResource(menu, (ushort)nResource);
	}

	internal static void DestroyArray(UnknownTypedPtrArray2* array)
	{
		DestructPtrArray((CPtrArray*)array);
	}

	internal static ushort DibNumColors(tagBITMAPINFOHEADER* lpBitmap)
	{
		// A nonzero biClrUsed wins and is cut to 16 bits. Otherwise 1 bit gives 2 colors, 4 bits
		// give 16, 8 bits give 256, and any other depth gives 0.
		uint biClrUsed = lpBitmap->biClrUsed;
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
		ushort resourceId = (ushort)nResourceId;
		HINSTANCE__* instance = AfxFindResourceHandle((sbyte*)(nuint)resourceId, 2u);
		HRSRC__* resourceInfo = FindResourceA(instance, (sbyte*)(nuint)resourceId, (sbyte*)2uL);
		if (resourceInfo == null)
		{
			// When the lookup through AfxFindResourceHandle fails, the search is retried with a
			// null module. instance is cleared so that LoadResource and AfxLoadSysColorBitmap use
			// the module where the resource was found.
			instance = null;
			resourceInfo = FindResourceA(null, (sbyte*)(nuint)resourceId, (sbyte*)2uL);
			if (resourceInfo == null)
			{
				return null;
			}
		}
		void* resourceData = LoadResource(instance, resourceInfo);
		if (resourceData == null)
		{
			return null;
		}
		tagBITMAPINFOHEADER* header = (tagBITMAPINFOHEADER*)LockResource(resourceData);
		if (header == null)
		{
			return null;
		}
		ushort colorCount = DibNumColors(header);
		// The header is released once the color count has been read. Only a 16-color bitmap goes
		// on to AfxLoadSysColorBitmap.
		FreeResource(resourceData);
		if (colorCount != 16)
		{
			return null;
		}
		return AfxLoadSysColorBitmap(instance, resourceInfo, 0);
	}

	internal static CMenu* GetSubMenuAt(BCMenu* menu, int nPos)
	{
		// The submenu handle is wrapped through MenuFromHandle.
		return MenuFromHandle(GetSubMenu(((CMenu*)menu)->m_hMenu, nPos));
	}

	internal static bool StringEquals(ATL.CString* str1, sbyte* psz2)
	{
		return Compare(str1, psz2) == 0;
	}

	internal static BCMenuData** GetMenuDataAt(MenuDataArray* array, int nIndex)
	{
		// An index outside [0, m_nSize) throws an invalid-argument exception, so the null return
		// is not reached.
		if (nIndex >= 0 && nIndex < array->m_nSize)
		{
			return array->m_pData + (nuint)nIndex;
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static int* GetIntAt(IntArray* array, int nIndex)
	{
		if (nIndex >= 0 && nIndex < array->m_nSize)
		{
			return array->m_pData + (nuint)nIndex;
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static void SerializeIntArray(IntArray* array, CArchive* ar)
	{
		// Mode bit 1 clear means storing, and only the size is written. When loading, the array is
		// resized to the read count before its elements are read into m_pData.
		if ((ar->m_nMode & 1) == 0)
		{
			ArchiveWriteCount(ar, (uint)array->m_nSize);
		}
		else
		{
			IntArraySetSize(array, (int)ArchiveReadCount(ar), -1);
		}
		SerializeIntElements(ar, array->m_pData, array->m_nSize);
	}

	internal static BCMenu** GetMenuAt(MenuArray* array, int nIndex)
	{
		if (nIndex >= 0 && nIndex < array->m_nSize)
		{
			return array->m_pData + (nuint)nIndex;
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal static void SerializeMenuArray(MenuArray* array, CArchive* ar)
	{
		if ((ar->m_nMode & 1) == 0)
		{
			ArchiveWriteCount(ar, (uint)array->m_nSize);
		}
		else
		{
			MenuArraySetSize(array, (int)ArchiveReadCount(ar), -1);
		}
		SerializeMenuElements(ar, array->m_pData, array->m_nSize);
	}

	internal static void RemoveElementsAt(ValueArray* array, int nIndex, int nCount)
	{
		// The checks endIndex >= nIndex and endIndex >= nCount catch int overflow in the sum. For example,
		// with size 10, removing 2 at index 3 moves 5 ints from index 5 down to 3 and leaves size
		// 8.
		int endIndex = nIndex + nCount;
		if (nIndex >= 0 && nCount >= 0)
		{
			int m_nSize = array->m_nSize;
			if (endIndex <= m_nSize && endIndex >= nIndex && endIndex >= nCount)
			{
				// moveBytes is passed both as the destination size and as the byte count.
				int moveCount = array->m_nSize - endIndex;
				if (moveCount != 0)
				{
					uint moveBytes = (uint)(moveCount * 4);
					int* m_pData = array->m_pData;
					CheckedMemMove(m_pData + nIndex, moveBytes, m_pData + endIndex, moveBytes);
				}
				array->m_nSize -= nCount;
				return;
			}
		}
		AfxThrowInvalidArgException();
	}

	internal static void SerializeValueArray(ValueArray* array, CArchive* ar)
	{
		if ((ar->m_nMode & 1) == 0)
		{
			ArchiveWriteCount(ar, (uint)array->m_nSize);
		}
		else
		{
			ValueArraySetSize(array, (int)ArchiveReadCount(ar), -1);
		}
		SerializeIntElements(ar, array->m_pData, array->m_nSize);
	}

	internal static void SerializeIntElements(CArchive* ar, int* pElements, int nCount)
	{
		// A nonzero count with a null pointer throws an invalid-argument exception before any I/O.
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((ar->m_nMode & 1) == 0)
		{
			uint remainingToWrite = (uint)nCount;
			int* writePosition = pElements;
			if ((uint)nCount > 0)
			{
				do
				{
					// Chunks are capped at 536870911 elements so that chunk * 4 still fits in a
					// uint.
					uint chunkToWrite = ((remainingToWrite >= 536870911) ? 536870911u : remainingToWrite);
					ArchiveWrite(ar, writePosition, chunkToWrite * 4u);
					remainingToWrite -= chunkToWrite;
					writePosition = (int*)(chunkToWrite * 4u + (nuint)writePosition);
				}
				while (remainingToWrite > 0);
			}
			return;
		}
		uint remainingToRead = (uint)nCount;
		int* readPosition = pElements;
		if ((uint)nCount > 0)
		{
			do
			{
				uint chunkToRead = ((remainingToRead >= 536870911) ? 536870911u : remainingToRead);
				uint chunkBytes = chunkToRead * 4u;
				// A short read raises an archive exception with code 3. The break is not reached
				// after that exception.
				if (ArchiveRead(ar, readPosition, chunkBytes) != chunkBytes)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				remainingToRead -= chunkToRead;
				readPosition = (int*)(chunkToRead * 4u + (nuint)readPosition);
			}
			while (remainingToRead > 0);
		}
	}

	internal static void SerializeMenuElements(CArchive* ar, BCMenu** pElements, int nCount)
	{
		// The chunking and checks are the same as in SerializeIntElements, with each element
		// counted as 4 bytes.
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((ar->m_nMode & 1) == 0)
		{
			uint remainingToWrite = (uint)nCount;
			BCMenu** writePosition = pElements;
			if ((uint)nCount > 0)
			{
				do
				{
					uint chunkToWrite = ((remainingToWrite >= 536870911) ? 536870911u : remainingToWrite);
					ArchiveWrite(ar, writePosition, chunkToWrite * 4u);
					remainingToWrite -= chunkToWrite;
					writePosition = (BCMenu**)(chunkToWrite * 4u + (nuint)writePosition);
				}
				while (remainingToWrite > 0);
			}
			return;
		}
		uint remainingToRead = (uint)nCount;
		BCMenu** readPosition = pElements;
		if ((uint)nCount > 0)
		{
			do
			{
				uint chunkToRead = ((remainingToRead >= 536870911) ? 536870911u : remainingToRead);
				uint chunkBytes = chunkToRead * 4u;
				if (ArchiveRead(ar, readPosition, chunkBytes) != chunkBytes)
				{
					AfxThrowArchiveException(3, null);
					break;
				}
				remainingToRead -= chunkToRead;
				readPosition = (BCMenu**)(chunkToRead * 4u + (nuint)readPosition);
			}
			while (remainingToRead > 0);
		}
	}

	internal static ATL.CTime* InitCurrentTime(ATL.CTime* time)
	{
		*(long*)time = _time64(null);
		return time;
	}
}
