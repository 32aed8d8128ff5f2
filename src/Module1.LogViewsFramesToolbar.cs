/*
 * Static helpers here work on native objects through fixed byte offsets. An FFT log list keeps its
 * entries in an object list embedded at offset 4, and every per-index accessor finds the list node
 * and reads the stored entry pointer. View, frame, toolbar and dialog handlers mostly hand off to
 * framework base handlers or to the current application object. That object is read from the
 * module state and serves as the theme painter and as the source of the close fade delay. Several
 * dialog close paths build a fader window on the dialog before ending it. Pointers are stored and
 * read as 32-bit ints, so all these offsets assume a 32-bit layout.
 */
using System;
using ATL;

internal partial class Module1
{
	/// <summary>
	/// If the constructor throws, constructed is still false and the finally block frees the raw 72-byte
	/// block through OperatorDelete. A null result from new just returns null.
	/// </summary>
	internal static unsafe CObject* CreateDspFftDataLogList()
	{
		CDSPFFTDataLogList* pMemory = (CDSPFFTDataLogList*)@new(72u);
		bool constructed = false;
		CObject* result;
		try
		{
			if (pMemory != null)
			{
				result = (CObject*)ConstructFFTDataLogList(pMemory);
				constructed = true;
			}
			else
			{
				result = null;
				constructed = true;
			}
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pMemory);
			}
		}
		return result;
	}

	/// <summary>
	/// Supplies the runtime class reported as this type's base, here the plain object class, for
	/// run-time type checks.
	/// </summary>
	internal static unsafe CRuntimeClass* DspFftDataLogListGetBaseClass()
	{
		return ObjectGetThisClass();
	}

	/// <summary>
	/// A missing index returns null, as do DspFftDataLogListGetMagnitudeSamples and DspFftDataLogListGetPhaseSamples. DspFftDataLogListGetMagnitudeSamples returns the buffer DspFftDataLogListSpliceAtCrossover scales by gain
	/// and DspFftDataLogListGetPhaseSamples the buffer it shifts by phase.
	/// </summary>
	internal static unsafe void* DspFftDataLogListGetTimeSamples(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		void* result;
		// ObListFindIndex maps iIndex to a node of the embedded list, or null when no entry has
		// that index. Offset 8 of a node holds the stored element, read as an int and cast back to
		// a data-list pointer. iChan goes through to GetChannelTimeData with no range check here.
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The same node lookup as the time-sample accessor; only the channel buffer asked for differs.
	/// </summary>
	internal static unsafe void* DspFftDataLogListGetMagnitudeSamples(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		void* result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetChannelMagnitudeData((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Same lookup again, returning the phase buffer of the entry's channel.
	/// </summary>
	internal static unsafe void* DspFftDataLogListGetPhaseSamples(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		void* result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetChannelPhaseData((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Appends a copy of the source list. It returns TransformFrom's count only when both the copy and the
	/// append succeed, and 0 otherwise.
	/// </summary>
	internal static unsafe int DspFftDataLogListAppendCopy(CDSPFFTDataLogList* pThis, CDSPFFTDataList* pSrcCDSPFFTDataList)
	{
		// A fresh 72-byte data list receives the copy. If new returns null, pCopy stays null and
		// the method returns 0 without touching the log.
		CDSPFFTDataList* pMemory = (CDSPFFTDataList*)@new(72u);
		bool constructed = false;
		CDSPFFTDataList* pCopy;
		try
		{
			if (pMemory != null)
			{
				pCopy = ConstructFFTDataList(pMemory);
				constructed = true;
			}
			else
			{
				pCopy = null;
				constructed = true;
			}
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pMemory);
			}
		}
		int result;
		if (pCopy != null)
		{
			// TransformFrom runs only after CopyFrom reports success, so it works on a list that
			// already carries the source's contents.
			if (CopyFrom(pCopy, pSrcCDSPFFTDataList))
			{
				int iCount = TransformFrom(pCopy, pSrcCDSPFFTDataList);
				// ObListAddTail returning null means the append failed, and then the count is discarded.
				result = (ObListAddTail((CObList*)((nint)pThis + 4), (CObject*)pCopy) != null) ? iCount : 0;
			}
			else
			{
				result = 0;
			}
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Returns the stored list pointer itself, not a copy, so changes made through it change the
	/// log entry.
	/// </summary>
	internal static unsafe CDSPFFTDataList* DspFftDataLogListGetEntry(CDSPFFTDataLogList* pThis, int iIndex)
	{
		CDSPFFTDataList* result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = (CDSPFFTDataList*)(*(int*)((nint)pos + 8));
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// A missing index yields 0. Otherwise the entry found is transformed in place from the given
	/// list.
	/// </summary>
	internal static unsafe int DspFftDataLogListTransformEntryFrom(CDSPFFTDataLogList* pThis, int iIndex, CDSPFFTDataList* pCDSPFFTDataList)
	{
		int result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = TransformFrom((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), pCDSPFFTDataList);
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Offset 16 is 12 bytes into the list embedded at offset 4, where that list keeps its element
	/// count. DspFftDataLogListIsEmpty reads the same field.
	/// </summary>
	internal static unsafe int DspFftDataLogListGetCount(CDSPFFTDataLogList* pThis)
	{
		return *(int*)((nint)pThis + 16);
	}

	/// <summary>
	/// Returns an int flag: 1 for a count of 0 and 0 for any other count.
	/// </summary>
	internal static unsafe int DspFftDataLogListIsEmpty(CDSPFFTDataLogList* pThis)
	{
		int result;
		if (*(int*)((nint)pThis + 16) == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Builds a new list that takes the lower log's lines below a crossover frequency and the upper
	/// log's lines from there on. Both indices must exist, or null is returned before anything is
	/// allocated. The result starts as a copy of the lower list, and the loop overwrites its
	/// magnitude and phase lines. Any other data it holds therefore comes from the lower log. The
	/// caller receives a list that is not added to the log.
	/// </summary>
	internal static unsafe CDSPFFTDataList* DspFftDataLogListSpliceAtCrossover(CDSPFFTDataLogList* pThis, int iLowerIndex, int iUpperIndex, double dFrequency)
	{
		CObList* pList = (CObList*)((nint)pThis + 4);
		__POSITION* pos = ObListFindIndex(pList, iLowerIndex);
		if (pos == null)
		{
			return null;
		}
		CDSPFFTDataList* pLower = (CDSPFFTDataList*)(*(int*)((nint)pos + 8));
		pos = ObListFindIndex(pList, iUpperIndex);
		if (pos == null)
		{
			return null;
		}
		CDSPFFTDataList* pUpper = (CDSPFFTDataList*)(*(int*)((nint)pos + 8));
		CDSPFFTDataList* pMemory = (CDSPFFTDataList*)@new(72u);
		bool constructed = false;
		CDSPFFTDataList* pResult;
		try
		{
			if (pMemory != null)
			{
				pResult = ConstructFFTDataList(pMemory);
				constructed = true;
			}
			else
			{
				pResult = null;
				constructed = true;
			}
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pMemory);
			}
		}
		if (pResult == null)
		{
			return null;
		}
		// CopyFrom's result is not used. The magnitude and phase buffers fetched below belong to
		// this copy.
		CopyFrom(pResult, pLower);
		// The int at offset 44 of the lower list bounds the channel loop, so channels are counted
		// from the lower log.
		for (int iChan = 0; iChan < *(int*)((nint)pLower + 44); iChan++)
		{
			double* pMag = (double*)GetChannelMagnitudeData(pResult, iChan);
			double* pPhase = (double*)GetChannelPhaseData(pResult, iChan);
			double* pLowerMag = (double*)GetChannelMagnitudeData(pLower, iChan);
			double* pLowerPhase = (double*)GetChannelPhaseData(pLower, iChan);
			double dLowerGain = GetGain(pLower, iChan);
			// Rate and size always come from channel 0, so every channel shares one line spacing.
			// For 48000 and 1024 this gives 24000 / 1024 = 23.4375 per line.
			double dLowerHalfRate = GetChannelSampleRate(pLower, 0) * 0.5;
			double dLowerStep = dLowerHalfRate / GetChannelSize(pLower, 0);
			// This is GetGain's value times the line spacing times 360. With a value of 0.001 and
			// 23.4375 per line it is about 8.44, and it is added to every phase taken from the
			// lower log.
			double dLowerPhaseShift = GetGain(pLower, iChan) * dLowerStep * 360.0;
			double* pUpperMag = (double*)GetChannelMagnitudeData(pUpper, iChan);
			double* pUpperPhase = (double*)GetChannelPhaseData(pUpper, iChan);
			double dUpperGain = GetGain(pUpper, iChan);
			double dUpperHalfRate = GetChannelSampleRate(pUpper, 0) * 0.5;
			double dUpperStep = dUpperHalfRate / GetChannelSize(pUpper, 0);
			// Same formula for the upper log with its own rate and size, so the two halves can use
			// different spacings.
			double dUpperPhaseShift = GetGain(pUpper, iChan) * dUpperStep * 360.0;
			// The line count comes from channel 0 of the result, which is the lower log's size
			// after CopyFrom.
			for (int iLine = 0; iLine < GetChannelSize(pResult, 0); iLine++)
			{
				if (iLine < FundFreqIndex(GetChannelFreqDataObject(pResult, iChan), dFrequency))
				{
					*pMag = *pLowerMag * dLowerGain;
					pMag++;
					pLowerMag++;
					*pPhase = dLowerPhaseShift + *pLowerPhase;
					pPhase++;
					pLowerPhase++;
					// The upper pointers step together with the lower ones here. When the switch
					// comes they point at the same line in the upper log.
					pUpperMag++;
					pUpperPhase++;
				}
				else
				{
					*pMag = *pUpperMag * dUpperGain;
					pMag++;
					pUpperMag++;
					*pPhase = *pUpperPhase + dUpperPhaseShift;
					pPhase++;
					pUpperPhase++;
				}
			}
		}
		return pResult;
	}

	/// <summary>
	/// A missing index returns 0, and so do the channel type getter and, as 0.0, the sample rate,
	/// gain and delay getters below.
	/// </summary>
	internal static unsafe int DspFftDataLogListGetChannelSize(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		int result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetChannelSize((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static unsafe int DspFftDataLogListGetChannelType(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		int result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetChannelType((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static unsafe double DspFftDataLogListGetChannelSampleRate(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		double result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetChannelSampleRate((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = 0.0;
		}
		return result;
	}

	internal static unsafe double DspFftDataLogListGetGain(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		double result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetGain((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = 0.0;
		}
		return result;
	}

	/// <summary>
	/// The setter's result is passed through from SetGain, and 0.0 means the index was missing.
	/// </summary>
	internal static unsafe double DspFftDataLogListSetGain(CDSPFFTDataLogList* pThis, int iIndex, int iChan, double dGain)
	{
		double result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = SetGain((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan, dGain);
		}
		else
		{
			result = 0.0;
		}
		return result;
	}

	internal static unsafe double DspFftDataLogListGetDelay(CDSPFFTDataLogList* pThis, int iIndex, int iChan)
	{
		double result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = GetDelay((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan);
		}
		else
		{
			result = 0.0;
		}
		return result;
	}

	/// <summary>
	/// As with the gain setter, SetDelay's return value is passed through, and 0.0 stands for a
	/// missing index.
	/// </summary>
	internal static unsafe double DspFftDataLogListSetDelay(CDSPFFTDataLogList* pThis, int iIndex, int iChan, double dDelay)
	{
		double result;
		__POSITION* pos = ObListFindIndex((CObList*)((nint)pThis + 4), iIndex);
		if (pos != null)
		{
			result = SetDelay((CDSPFFTDataList*)(*(int*)((nint)pos + 8)), iChan, dDelay);
		}
		else
		{
			result = 0.0;
		}
		return result;
	}

	/// <summary>
	/// Uses the same guarded construction as the log list factory, with a 1120-byte block for the
	/// view.
	/// </summary>
	internal static unsafe CObject* CreateDspView()
	{
		CDspView* pMemory = (CDspView*)@new(1120u);
		bool constructed = false;
		CObject* result;
		try
		{
			if (pMemory != null)
			{
				result = (CObject*)ConstructDspView(pMemory);
				constructed = true;
			}
			else
			{
				result = null;
				constructed = true;
			}
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pMemory);
			}
		}
		return result;
	}

	internal static unsafe CRuntimeClass* DspViewGetBaseClass()
	{
		return ViewGetThisClass();
	}

	internal static unsafe AFX_MSGMAP* DspViewGetMessageMap(CDspView* pThis)
	{
		return DspViewGetThisMessageMap();
	}

	/// <summary>
	/// Only a hint-less update repaints. The window handle at offset 32 is invalidated in full with
	/// a null rect and no background erase. Any non-null hint is ignored.
	/// </summary>
	internal static unsafe void DspViewOnUpdate(CDspView* pThis, CView* pSender, int lHint, CObject* pHint)
	{
		if (pHint == null)
		{
			InvalidateRect(*(int*)((nint)pThis + 32), null, 0);
		}
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static unsafe bool DspViewIsValid(CDspView* pThis)
	{
		// The base DSP view is always valid, and its Prepare, Process and Finish steps do nothing
		// and report 1. OscViewPrepare and OscViewProcess have the same shape for the scope view.
		return true;
	}

	internal static unsafe int DspViewPrepare(CDspView* pThis)
	{
		return 1;
	}

	internal static unsafe int DspViewProcess(CDspView* pThis)
	{
		return 1;
	}

	internal static unsafe int DspViewFinish(CDspView* pThis)
	{
		return 1;
	}

	internal static unsafe CChannel* DspViewGetChannel(CDspView* pThis, int iIndex)
	{
		CChannel* result;
		// Offset 1100 holds a channel list pointer stored as an int. When it is 0, null is
		// returned without calling GetChannelAt.
		uint channelList = (uint)(*(int*)((nint)pThis + 1100));
		if (channelList != 0u)
		{
			result = GetChannelAt((CChannelList*)channelList, iIndex);
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Rounds to the nearer integer, and halves go toward positive infinity. For 2.5, 3 - 2.5 = 0.5
	/// &lt;= 0.5, giving 3. For -2.5, -2 - (-2.5) = 0.5 &lt;= 0.5, giving -2. For 3.0 both
	/// distances are 0 and the result is 3.
	/// </summary>
	internal static unsafe int DspViewRound(CDspView* pThis, double dNumber)
	{
		double dFloor = System.Math.Floor(dNumber);
		int result;
		if (ceil(dNumber) - dNumber <= dNumber - dFloor)
		{
			result = (int)ceil(dNumber);
		}
		else
		{
			result = (int)dFloor;
		}
		return result;
	}

	internal static unsafe void DestructDspView(CDspView* pThis)
	{
		DestructView((CView*)pThis);
	}

	internal static unsafe HBRUSH__* DspViewOnCtlColor(CDspView* pThis, CDC* pDC, CWnd* pWnd, uint nCtlColor)
	{
		// Offset 4 of the module state is the current application object, and ThemeCtlColor
		// chooses the brush.
		return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + 4), pDC, pWnd, nCtlColor);
	}

	internal static unsafe void DspViewOnDrawItem(CDspView* pThis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
	{
		// Only control 58116 goes to the theme painter, and its result is ignored. Every other
		// control gets the window's own owner-draw handling. The dialogs below instead offer every
		// control to the theme first and fall back only when it returns false.
		if (nIDCtl == 58116)
		{
			ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + 4), 58116, lpDrawItemStruct);
		}
		else
		{
			WndOnDrawItem((CWnd*)pThis, nIDCtl, lpDrawItemStruct);
		}
	}

	/// <summary>
	/// Moves are handed to the default window procedure and nothing more.
	/// </summary>
	internal static unsafe void DspViewOnMove(CDspView* pThis, int x, int y)
	{
		WndDefault((CWnd*)pThis);
	}

	/// <summary>
	/// Zeroes the handle at offset 12, then allocates an 80-byte block at offset 24 with its size
	/// 80 at offset 28. It then sizes and reads the version resource of the file named at offset 4.
	/// The size goes to offset 16 and the buffer of that size to offset 20. If the size call
	/// returns 0, a zero-size block is requested and GetFileVersionInfoA is asked for 0 bytes.
	/// </summary>
	internal static unsafe void ExecImageVersionCreateVersionInfo(CExecImageVersion* pThis)
	{
		uint* pHandle = (uint*)((nint)pThis + 12);
		*pHandle = 0;
		*(int*)((nint)pThis + 28) = 80;
		*(int*)((nint)pThis + 24) = (int)malloc(80u);
		uint size = GetFileVersionInfoSizeA(*(int*)((nint)pThis + 4), pHandle);
		*(int*)((nint)pThis + 16) = (int)size;
		void* pData = malloc(size);
		*(int*)((nint)pThis + 20) = (int)pData;
		GetFileVersionInfoA(*(int*)((nint)pThis + 4), 0u, (uint)(*(int*)((nint)pThis + 16)), pData);
	}

	/// <summary>
	/// Returns null for a null window instead of reading through it. DcGetSafeHdc does the same for a DC.
	/// </summary>
	internal static unsafe HWND__* WndGetSafeHwnd(CWnd* pThis)
	{
		HWND__* result;
		if (pThis == null)
		{
			result = null;
		}
		else
		{
			// Offset 32 holds the window handle. The handlers here read the same offset for
			// InvalidateRect and SendMessageA.
			result = (HWND__*)(*(int*)((nint)pThis + 32));
		}
		return result;
	}

	internal static unsafe AFX_MSGMAP* FaderWndGetMessageMap(CFaderWnd* pThis)
	{
		return FaderWndGetThisMessageMap();
	}

	/// <summary>
	/// Focus is handed straight back to the window that had it, so the fader does not keep it. With
	/// no previous window nothing happens.
	/// </summary>
	internal static unsafe void FaderWndOnSetFocus(CFaderWnd* pThis, CWnd* pOldWnd)
	{
		if (pOldWnd != null)
		{
			WndSetFocus(pOldWnd);
		}
	}

	internal static unsafe void FFTOptsDlgDoDataExchange(CFFTOptsDlg* pThis, CDataExchange* pDX)
	{
		// Three combo box strings, one edit string and one check box are exchanged with the
		// members at offsets 116 to 132. The same routine serves both loading and saving, as pDX
		// decides.
		DDX_CBString(pDX, 11001, (ATL.CString*)((nint)pThis + 116));
		DDX_CBString(pDX, 11017, (ATL.CString*)((nint)pThis + 120));
		DDX_Text(pDX, 11005, (ATL.CString*)((nint)pThis + 124));
		DDX_CBString(pDX, 11002, (ATL.CString*)((nint)pThis + 128));
		DDX_Check(pDX, 11015, (int*)((nint)pThis + 132));
	}

	internal static unsafe AFX_MSGMAP* FFTOptsDlgGetMessageMap(CFFTOptsDlg* pThis)
	{
		return FFTOptsDlgGetThisMessageMap();
	}

	internal static unsafe int FFTOptsDlgOnInitDialog(CFFTOptsDlg* pThis)
	{
		// The combo boxes are filled before the base OnInitDialog runs its first data exchange.
		// DDX_CBString can then select the stored strings among the new entries.
		FFTOptsDlgFillComboBoxes(pThis);
		return DialogOnInitDialog((CDialog*)pThis);
	}

	internal static unsafe HBRUSH__* FFTOptsDlgOnCtlColor(CFFTOptsDlg* pThis, CDC* pDC, CWnd* pWnd, uint nCtlColor)
	{
		return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + 4), pDC, pWnd, nCtlColor);
	}

	internal static unsafe void FFTOptsDlgOnDrawItem(CFFTOptsDlg* pThis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
	{
		// The theme painter gets first try at every control. Only when it returns false does the
		// window's default owner-draw handling run.
		if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + 4), nIDCtl, lpDrawItemStruct))
		{
			WndOnDrawItem((CWnd*)pThis, nIDCtl, lpDrawItemStruct);
		}
	}

	internal static unsafe void FFTOptsDlgOnCancel(CFFTOptsDlg* pThis)
	{
		// A 104-byte fader is allocated on each cancel, and the pointer is not stored anywhere
		// here.
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				// The application's int at offset 392 switches the delay on. When it is 0, the
				// delay passed is 0 whatever offset 396 holds. The last argument is always 255.
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			// Unlike the factories, constructed is set even when new returned null. A failed
			// allocation skips the fader but still closes the dialog.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		// The fader is set up from the dialog window before this close call, so the window still
		// exists when ConstructFaderWnd receives it.
		DialogOnCancel((CDialog*)pThis);
	}

	/// <summary>
	/// The same fader setup as the cancel handler, followed by the base OK handling.
	/// </summary>
	internal static unsafe void FFTOptsDlgOnOK(CFFTOptsDlg* pThis)
	{
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		DialogOnOK((CDialog*)pThis);
	}

	internal static unsafe CRuntimeClass* MainFrameGetBaseClass()
	{
		return MDIFrameWndGetThisClass();
	}

	internal static unsafe AFX_MSGMAP* MainFrameGetMessageMap(CMainFrame* pThis)
	{
		return MainFrameGetThisMessageMap();
	}

	/// <summary>
	/// Runs the frame-window destructor on the MDI frame.
	/// </summary>
	internal static unsafe void MDIFrameWndForwardToFrame(CMDIFrameWnd* pThis)
	{
		DestructFrameWnd((CFrameWnd*)pThis);
	}

	internal static unsafe void MainFrameOnGetMinMaxInfo(CMainFrame* pThis, tagMINMAXINFO* lpMMI)
	{
		*(int*)((nint)lpMMI + 24) = 300;
		WndDefault((CWnd*)pThis);
	}

	internal static unsafe void DestructTechnicalSupportDlg(CTechnicalSupportDlg* pThis)
	{
		DestructDialog((CDialog*)pThis);
	}

	internal static unsafe void MainFrameOnInitMenuPopup(CMainFrame* pThis, CMenu* pPopupMenu, uint nIndex, int bSysMenu)
	{
		// The base handler fills the popup first. Only non-system menus that are owner-drawn are
		// then passed to UpdatePopupMenu.
		FrameWndOnInitMenuPopup((CFrameWnd*)pThis, pPopupMenu, nIndex, bSysMenu);
		if (bSysMenu == 0 && (IsOwnerDrawMenu(pPopupMenu) != 0 || IsOwnerDrawMenu(pPopupMenu) != 0))
		{
			UpdatePopupMenu(pPopupMenu);
		}
	}

	internal static unsafe int MainFrameOnMenuChar(CMainFrame* pThis, uint nChar, uint nFlags, CMenu* pMenu)
	{
		// Owner-drawn menus resolve menu keys through FindKeyboardShortcut. All others get the MDI
		// frame's default handling.
		if (IsOwnerDrawMenu(pMenu) == 0 && IsOwnerDrawMenu(pMenu) == 0)
		{
			return MDIFrameWndOnMenuChar((CMDIFrameWnd*)pThis, nChar, nFlags, pMenu);
		}
		else
		{
			return FindKeyboardShortcut(nChar, nFlags, pMenu);
		}
	}

	internal static unsafe void MainFrameOnUpdateControlBarMenu(CMainFrame* pThis, CCmdUI* pCmdUI)
	{
		// The window at offset 348 is invalidated without erase before the base handler updates
		// the menu item.
		InvalidateRect(*(int*)((nint)pThis + 348), null, 0);
		FrameWndOnUpdateControlBarMenu((CFrameWnd*)pThis, pCmdUI);
	}

	internal static unsafe void MainFrameOnSize(CMainFrame* pThis, uint nType, int cx, int cy)
	{
		// Base sizing runs first. The windows at offsets 696 and 512 are invalidated without
		// erase, and the frame itself with erase.
		MDIFrameWndOnSize((CMDIFrameWnd*)pThis, nType, cx, cy);
		InvalidateRect(*(int*)((nint)pThis + 696), null, 0);
		InvalidateRect(*(int*)((nint)pThis + 512), null, 0);
		InvalidateRect(*(int*)((nint)pThis + 32), null, 1);
	}

	internal static unsafe void MainFrameOnMove(CMainFrame* pThis, int x, int y)
	{
		WndDefault((CWnd*)pThis);
		InvalidateRect(*(int*)((nint)pThis + 696), null, 0);
		InvalidateRect(*(int*)((nint)pThis + 512), null, 0);
	}

	internal static unsafe int MainFrameOnEraseBkgnd(CMainFrame* pThis, CDC* pDC)
	{
		// Returns 1 to report the background as erased, after the base erase and a repaint request
		// for the two windows at offsets 696 and 512.
		FrameWndOnEraseBkgnd((CFrameWnd*)pThis, pDC);
		InvalidateRect(*(int*)((nint)pThis + 696), null, 0);
		InvalidateRect(*(int*)((nint)pThis + 512), null, 0);
		return 1;
	}

	internal static unsafe CRuntimeClass* UnidentifiedObjectClassGetBaseClass()
	{
		return ObjectGetThisClass();
	}

	internal static unsafe void MessageBoxDoDataExchange(CMessageBox* pThis, CDataExchange* pDX)
	{
		// One edit control's text is exchanged with the string at offset 740.
		DDX_Text(pDX, 14035, (ATL.CString*)((nint)pThis + 740));
	}

	internal static unsafe AFX_MSGMAP* MessageBoxGetMessageMap(CMessageBox* pThis)
	{
		return MessageBoxGetThisMessageMap();
	}

	internal static unsafe void MessageBoxOnDrawItem(CMessageBox* pThis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
	{
		if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + 4), nIDCtl, lpDrawItemStruct))
		{
			WndOnDrawItem((CWnd*)pThis, nIDCtl, lpDrawItemStruct);
		}
	}

	internal static unsafe void MessageBoxOnClose(CMessageBox* pThis)
	{
		// The same fader setup as the dialogs' cancel handlers, and closing the box counts as
		// cancel.
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		DialogOnCancel((CDialog*)pThis);
	}

	internal static unsafe void MessageBoxOnYes(CMessageBox* pThis)
	{
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		// The Win32 value passed is IDYES (6). MessageBoxOnNo passes IDNO (7) and MessageBoxOnCancel passes IDCANCEL (2).
		DialogEndDialog((CDialog*)pThis, 6);
	}

	internal static unsafe void MessageBoxOnNo(CMessageBox* pThis)
	{
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		DialogEndDialog((CDialog*)pThis, 7);
	}

	internal static unsafe void MessageBoxOnCancel(CMessageBox* pThis)
	{
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		DialogEndDialog((CDialog*)pThis, 2);
	}

	internal static unsafe CRuntimeClass* OOExToolBarGetBaseClass()
	{
		return ToolBarGetThisClass();
	}

	internal static unsafe AFX_MSGMAP* OOExToolBarGetMessageMap(COOExToolBar* pThis)
	{
		return OOExToolBarGetThisMessageMap();
	}

	/// <summary>
	/// Stores the flag at offset 192, then calls OOExToolBarApplyIconTextLayout.
	/// </summary>
	internal static unsafe void OOExToolBarSetShowIconText(COOExToolBar* pThis, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _bShowIconText)
	{
		*(bool*)((nint)pThis + 192) = _bShowIconText;
		OOExToolBarApplyIconTextLayout(pThis);
	}

	internal static unsafe void OOExToolBarApplyImageLists(COOExToolBar* pThis)
	{
		CImageList* pHotList = null;
		CImageList* pNormalList = null;
		CImageList* pDisabledList = null;
		// Mode 0 at offset 188 selects the image lists at 224, 232 and 240, and mode 1 selects
		// those at 248, 256 and 264. The handle sent is read at offset 4 of each list.
		uint nMode = (uint)(*(int*)((nint)pThis + 188));
		if (nMode == 0)
		{
			pHotList = (CImageList*)((nint)pThis + 224);
			pNormalList = (CImageList*)((nint)pThis + 232);
			pDisabledList = (CImageList*)((nint)pThis + 240);
		}
		if (nMode == 1)
		{
			pHotList = (CImageList*)((nint)pThis + 248);
			pNormalList = (CImageList*)((nint)pThis + 256);
			pDisabledList = (CImageList*)((nint)pThis + 264);
		}
		// Win32 toolbar messages TB_SETHOTIMAGELIST (1076), TB_SETIMAGELIST (1072) and
		// TB_SETDISABLEDIMAGELIST (1078) install the hot, normal and disabled lists.
		SendMessageA(*(int*)((nint)pThis + 32), 1076u, 0u, *(int*)((nint)pHotList + 4));
		SendMessageA(*(int*)((nint)pThis + 32), 1072u, 0u, *(int*)((nint)pNormalList + 4));
		SendMessageA(*(int*)((nint)pThis + 32), 1078u, 0u, *(int*)((nint)pDisabledList + 4));
	}

	internal static unsafe int OOExToolBarOnCreate(COOExToolBar* pThis, tagCREATESTRUCTA* lpCreateStruct)
	{
		if (ControlBarOnCreate((CControlBar*)pThis, lpCreateStruct) == -1)
		{
			return -1;
		}
		// Adds TBSTYLE_FLAT (0x800). The next message is TB_SETEXTENDEDSTYLE (1108) with
		// TBSTYLE_EX_DRAWDDARROWS (1).
		WndModifyStyle((CWnd*)pThis, 0u, 2048u, 0u);
		SendMessageA(*(int*)((nint)pThis + 32), 1108u, 0u, 1);
		return 0;
	}

	internal static unsafe void OOExToolBarOnNcCalcSize(COOExToolBar* pThis, int bCalcValidRects, tagNCCALCSIZE_PARAMS* lpncsp)
	{
		// While bit 1 of the style at offset 128 is clear, two edges of the first rectangle move
		// by 5. For a top or bottom aligned bar (0x2000 or 0x8000) left and right move, otherwise
		// top and bottom. A left of 0 and right of 100 become 5 and 105.
		uint nStyle = (uint)(*(int*)((nint)pThis + 128));
		if ((nStyle & 1u) == 0u)
		{
			if ((nStyle & 0xA000u) != 0u)
			{
				*(int*)lpncsp = *(int*)lpncsp + 5;
				*(int*)((nint)lpncsp + 8) = *(int*)((nint)lpncsp + 8) + 5;
			}
			else
			{
				*(int*)((nint)lpncsp + 4) = *(int*)((nint)lpncsp + 4) + 5;
				*(int*)((nint)lpncsp + 12) = *(int*)((nint)lpncsp + 12) + 5;
			}
		}
		ToolBarOnNcCalcSize((CToolBar*)pThis, bCalcValidRects, lpncsp);
	}

	internal static unsafe void OOExToolBarOnNcPaint(COOExToolBar* pThis)
	{
		ToolBarOnNcPaint((CToolBar*)pThis);
	}

	internal static unsafe void OOExToolBarOnWindowPosChanging(COOExToolBar* pThis, tagWINDOWPOS* lpwndpos)
	{
		// A nonzero ControlBarIsFloating result is folded to 1 before it is compared with the
		// stored byte.
		int iFloating;
		if (ControlBarIsFloating((CControlBar*)pThis) == 0)
		{
			iFloating = 0;
		}
		else
		{
			iFloating = 1;
		}
		bool isFloating = iFloating != 0;
		byte state = *(byte*)((nint)pThis + 184);
		// Byte 184 holds the floating state seen last time. When it changes, SWP_FRAMECHANGED (32)
		// is added so that the non-client size is worked out again and OOExToolBarOnNcCalcSize can add or drop its
		// docked margins.
		if (state != (isFloating ? 1 : 0))
		{
			*(sbyte*)((nint)pThis + 184) = (sbyte)(state == 0 ? 1 : 0);
			*(int*)((nint)lpwndpos + 24) = *(int*)((nint)lpwndpos + 24) | 32;
		}
		ToolBarOnWindowPosChanging((CToolBar*)pThis, lpwndpos);
	}

	internal static unsafe void CoolCmdUIEnable(CCoolCmdUI* pThis, int bOn)
	{
		*(int*)((nint)pThis + 24) = 1;
		CToolBar* pToolBar = (CToolBar*)(*(int*)((nint)pThis + 20));
		uint nStyle = ToolBarGetButtonStyle(pToolBar, *(int*)((nint)pThis + 8)) & 0xFFFBFFFFu;
		if (bOn == 0)
		{
			nStyle = (nStyle & 0xFFFDFFFFu) | 0x40000u;
		}
		ToolBarSetButtonStyle(pToolBar, *(int*)((nint)pThis + 8), nStyle);
	}

	internal static unsafe void CoolCmdUISetCheck(CCoolCmdUI* pThis, int nCheck)
	{
		CToolBar* pToolBar = (CToolBar*)(*(int*)((nint)pThis + 20));
		uint nOldStyle = ToolBarGetButtonStyle(pToolBar, *(int*)((nint)pThis + 8));
		// Clears bits 0x20000 and 0x100000. A check of 1 sets 0x20000, 2 sets 0x100000, and any
		// other value leaves both clear. The toolbar is only restyled and repainted with erase
		// when the style really changes, for example from 0 to 0x20000.
		uint nStyle = nOldStyle & 0xFFEDFFFFu;
		switch (nCheck)
		{
		case 1:
			nStyle |= 131072u;
			break;
		case 2:
			nStyle |= 1048576u;
			break;
		}
		if (nStyle != nOldStyle)
		{
			ToolBarSetButtonStyle(pToolBar, *(int*)((nint)pThis + 8), nStyle);
			InvalidateRect(*(int*)((nint)pToolBar + 32), null, 1);
		}
	}

	internal static unsafe void OOExToolBarGetButton(COOExToolBar* pThis, int nIndex, _TBBUTTON* pButton)
	{
		// TB_GETBUTTON (1047) fills pButton. XOR with 4 then flips TBSTATE_ENABLED in the copy's
		// fsState byte at offset 8.
		SendMessageA(*(int*)((nint)pThis + 32), 1047u, (uint)nIndex, pButton);
		*(sbyte*)((nint)pButton + 8) = (sbyte)(*(byte*)((nint)pButton + 8) ^ 4);
	}

	internal static unsafe CSize* OOExToolBarCalcFixedLayout(COOExToolBar* pThis, CSize* pSize, int bStretch, int bHorz)
	{
		// Stretch maps to 1 and horizontal to 2, matching the LM_STRETCH and LM_HORZ layout flags.
		// A stretched horizontal bar passes 3 with length -1. The caller's pSize is filled and
		// returned.
		int iStretch;
		if (bStretch == 0)
		{
			iStretch = 0;
		}
		else
		{
			iStretch = 1;
		}
		int iHorz;
		if (bHorz == 0)
		{
			iHorz = 0;
		}
		else
		{
			iHorz = 2;
		}
		OOExToolBarCalcLayout(pThis, pSize, (uint)(iHorz | iStretch), -1);
		return pSize;
	}

	internal static unsafe void OptionsThemesDlgDoDataExchange(COptionsThemesDlg* pThis, CDataExchange* pDX)
	{
		DDX_Check(pDX, 14123, (int*)((nint)pThis + 116));
		DDX_Check(pDX, 14132, (int*)((nint)pThis + 120));
		DDX_Check(pDX, 14124, (int*)((nint)pThis + 124));
		DDX_Check(pDX, 14131, (int*)((nint)pThis + 128));
		DDX_Check(pDX, 14125, (int*)((nint)pThis + 132));
		DDX_Check(pDX, 14126, (int*)((nint)pThis + 136));
		uint* pValue = (uint*)((nint)pThis + 140);
		// The value at offset 140 is range-checked right after its exchange, so entries such as 0
		// or 10001 are rejected.
		DDX_Text(pDX, 14128, pValue);
		DDV_MinMaxInt(pDX, *(int*)pValue, 1, 10000);
		DDX_Check(pDX, 14130, (int*)((nint)pThis + 144));
	}

	internal static unsafe AFX_MSGMAP* OptionsThemesDlgGetMessageMap(COptionsThemesDlg* pThis)
	{
		return OptionsThemesDlgGetThisMessageMap();
	}

	internal static unsafe int OptionsThemesDlgOnInitDialog(COptionsThemesDlg* pThis)
	{
		return DialogOnInitDialog((CDialog*)pThis);
	}

	internal static unsafe HBRUSH__* OptionsThemesDlgOnCtlColor(COptionsThemesDlg* pThis, CDC* pDC, CWnd* pWnd, uint nCtlColor)
	{
		return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + 4), pDC, pWnd, nCtlColor);
	}

	internal static unsafe void OptionsThemesDlgOnDrawItem(COptionsThemesDlg* pThis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
	{
		if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + 4), nIDCtl, lpDrawItemStruct))
		{
			WndOnDrawItem((CWnd*)pThis, nIDCtl, lpDrawItemStruct);
		}
	}

	/// <summary>
	/// The same fader setup and close as the FFT options dialog.
	/// </summary>
	internal static unsafe void OptionsThemesDlgOnCancel(COptionsThemesDlg* pThis)
	{
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		DialogOnCancel((CDialog*)pThis);
	}

	internal static unsafe void OptionsThemesDlgOnOK(COptionsThemesDlg* pThis)
	{
		CFaderWnd* pFader = (CFaderWnd*)@new(104u);
		bool constructed = false;
		try
		{
			if (pFader != null)
			{
				CWinApp* pApp = (CWinApp*)(*(int*)((nint)AfxGetModuleState() + 4));
				uint nDelay;
				if (*(int*)((nint)pApp + 392) != 0)
				{
					nDelay = (uint)(*(int*)((nint)pApp + 396));
				}
				else
				{
					nDelay = 0u;
				}
				ConstructFaderWnd(pFader, (CWnd*)pThis, nDelay, 255);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pFader);
			}
		}
		DialogOnOK((CDialog*)pThis);
	}

	internal static unsafe CObject* CreateOscView()
	{
		// Uses the same guarded construction as the DSP view factory, with a 1520-byte block.
		COscView* pMemory = (COscView*)@new(1520u);
		bool constructed = false;
		CObject* result;
		try
		{
			if (pMemory != null)
			{
				result = (CObject*)ConstructOscView(pMemory);
				constructed = true;
			}
			else
			{
				result = null;
				constructed = true;
			}
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), pMemory);
			}
		}
		return result;
	}

	internal static unsafe CRuntimeClass* OscViewGetBaseClass()
	{
		// The scope view reports the DSP view class as its base.
		return DspViewGetThisClass();
	}

	internal static unsafe AFX_MSGMAP* OscViewGetMessageMap(COscView* pThis)
	{
		return OscViewGetThisMessageMap();
	}

	/// <summary>
	/// Records the first list's channel 0 time buffer, sample count and seconds per sample at
	/// offset 1424. At 48000 per second this is about 2.083e-5. A rate of 0 stores infinity, since
	/// this is double division. The list at offset 676 is zeroed with the first list's count, so it
	/// must hold at least that many samples.
	/// </summary>
	internal static unsafe int OscViewPrepare(COscView* pThis)
	{
		*(int*)((nint)pThis + 1424) = (int)GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 0);
		*(int*)((nint)pThis + 1424 + 4) = GetChannelSize((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 0);
		*(double*)((nint)pThis + 1424 + 8) = 1.0 / GetChannelSampleRate((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 0);
		double* pFirstChan0 = (double*)GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 0);
		double* pSecondChan0 = (double*)GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pThis + 676)), 0);
		double dCount = GetChannelSize((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 0);
		for (double dPoint = 0.0; dPoint < dCount; dPoint += 1.0)
		{
			*pFirstChan0 = 0.0;
			pFirstChan0++;
			*pSecondChan0 = 0.0;
			pSecondChan0++;
		}
		*(int*)((nint)pThis + 1188) = 1;
		*(int*)((nint)pThis + 1472) = (int)GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 1);
		*(int*)((nint)pThis + 1472 + 4) = GetChannelSize((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 1);
		*(double*)((nint)pThis + 1472 + 8) = 1.0 / GetChannelSampleRate((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 1);
		double* pFirstChan1 = (double*)GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pThis + 672)), 1);
		double* pSecondChan1 = (double*)GetChannelTimeData((CDSPFFTDataList*)(*(int*)((nint)pThis + 676)), 1);
		// Channel 1 reuses the channel 0 count of the first list for both buffers. The ints at
		// offsets 1188 and 1260 are set to 1 once each channel is done.
		for (double dPoint = 0.0; dPoint < dCount; dPoint += 1.0)
		{
			*pFirstChan1 = 0.0;
			pFirstChan1++;
			*pSecondChan1 = 0.0;
			pSecondChan1++;
		}
		*(int*)((nint)pThis + 1260) = 1;
		return 1;
	}

	/// <summary>
	/// Does no work and reports 1.
	/// </summary>
	internal static unsafe int OscViewProcess(COscView* pThis)
	{
		return 1;
	}

	internal static unsafe HDC__* DcGetSafeHdc(CDC* pThis)
	{
		HDC__* result;
		if (pThis == null)
		{
			result = null;
		}
		else
		{
			// The DC handle is read from offset 4.
			result = (HDC__*)(*(int*)((nint)pThis + 4));
		}
		return result;
	}
}
