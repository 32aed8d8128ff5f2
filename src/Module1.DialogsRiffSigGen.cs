/*
 * Wraps native MFC-style objects by reading and writing their fields at fixed byte offsets. It
 * covers three themed dialogs that fade out before closing, a RIFF file wrapper over the Windows
 * multimedia mmio API, and a signal-generator view with its waveform functions. The dialogs send
 * control colouring and owner-draw to app-wide theme handlers, and before closing they create a
 * fader window whose duration comes from app settings. The RIFF functions keep a parent and a
 * current chunk descriptor inside the file object, and every call goes through the stored mmio
 * handle. On its first initial update the view builds one channel bar per document channel and an
 * FFT data list. Each waveform function then maps a channel's phase, in radians, to one sample
 * value, or to a fixed idle value while that channel's output is suppressed.
 */
using System;

internal unsafe partial class Module1
{
    /// <summary>
    /// Each accessor adds one of these offsets to an object's address and casts the result to the
    /// field type, so every value must match the native layout. A wrong offset silently reads or
    /// writes a different field.
    /// </summary>
    private const int ModuleStateAppOffset = 4;
    private const int AppFadeEnabledOffset = 392;
    private const int AppFadeTimeOffset = 396;
    private const int WndHandleOffset = 32;
    private const int PlugInCountOffset = 12;

    /// <summary>
    /// The current chunk descriptor starts at RiffChunkOffset, and the size and flags offsets are
    /// its cksize (+4) and dwFlags (+16) fields in the MMCKINFO layout. The parent descriptor
    /// starts at 24, and its dwFlags sits at 40.
    /// </summary>
    private const int RiffHandleOffset = 20;
    private const int RiffParentChunkOffset = 24;
    private const int RiffParentFlagsOffset = 40;
    private const int RiffChunkOffset = 44;
    private const int RiffChunkSizeOffset = 48;
    private const int RiffChunkFlagsOffset = 60;

    private const int ViewDocumentOffset = 84;
    private const int ViewCurrentChannelOffset = 1112;
    private const int ViewChannelListOffset = 1124;
    private const int ViewFftDataListOffset = 1128;
    private const int DocChannelCountOffset = 168;

    private const int ChanNumberOffset = 168;
    private const int ChanModeOffset = 184;
    private const int ChanPulseStartOffset = 216;
    private const int ChanPulseEndOffset = 224;
    private const int ChanPulsePeriodOffset = 232;
    private const int ChanPhaseOffset = 248;
    private const int ChanSampleCountOffset = 256;
    private const int ChanOutputEnabledOffset = 296;
    private const int ChanRegisterLengthOffset = 300;
    private const int ChanTapIndexOffset = 304;
    private const int ChanShiftRegisterOffset = 308;
    private const int ChanTapTableOffset = 312;
    private const int ChanOutputMaskOffset = 408;

    /// <summary>
    /// MMIO_FINDCHUNK makes mmioDescend search for a matching ckid. In a descriptor's dwFlags,
    /// MMIO_DIRTY tells mmioAscend that the chunk length may have changed and must be rewritten.
    /// </summary>
    private const uint MMIO_FINDCHUNK = 0x0010u;
    private const int MMIO_DIRTY = 0x10000000;
    private const int SEEK_SET = 0;
    private const int SEEK_END = 2;

    /// <summary>
    /// Four times atan(1) gives π to double precision, but it is recomputed on every access.
    /// </summary>
    private static double Pi => Math.Atan(1d) * 4d;

    /// <summary>
    /// Called from finally blocks after construction into raw memory. If the constructor threw,
    /// constructed is still false and the block is released through the unwind helper with
    /// OperatorDelete. On success nothing is freed, and the object belongs to the caller.
    /// </summary>
    private static void FreeIfNotConstructed(bool constructed, void* memory)
    {
        if (!constructed)
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
        }
    }

    private static CWinApp* CurrentApp()
    {
        // The current application pointer is stored at offset 4 of the MFC module state.
        return *(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset);
    }

    /// <summary>
    /// Allocates and constructs a 104-byte fader window over target, and returns silently without
    /// fading if the allocation fails. The fade time is taken from the app only when its enabled
    /// flag is nonzero; otherwise 0 is passed.
    /// </summary>
    private static void FadeOut(CWnd* target)
    {
        var fader = (CFaderWnd*)@new(104u);
        if (fader == null)
        {
            return;
        }
        bool constructed = false;
        try
        {
            CWinApp* app = CurrentApp();
            uint fadeTime = *(int*)((nint)app + AppFadeEnabledOffset) != 0
                ? (uint)*(int*)((nint)app + AppFadeTimeOffset)
                : 0u;
            ConstructFaderWnd(fader, target, fadeTime, 255);
            constructed = true;
        }
        finally
        {
            FreeIfNotConstructed(constructed, fader);
        }
    }

    private static CWnd* ParentOf(CWnd* window)
    {
        // Reads the window's HWND at WndHandleOffset, asks Windows for its parent, and maps that
        // handle back to a CWnd.
        return WndFromHandle(GetParent(*(HWND__**)((nint)window + WndHandleOffset)));
    }

    /// <summary>
    /// Allocate-then-construct pattern used by every Create function here. It returns null if
    /// allocation fails, and otherwise returns the constructed object typed as CObject.
    /// </summary>
    internal static CObject* CreateOwnerDrawMenu()
    {
        var memory = (COwnerDrawMenu*)@new(120u);
        if (memory == null)
        {
            return null;
        }
        COwnerDrawMenu* menu = null;
        bool constructed = false;
        try
        {
            menu = ConstructOwnerDrawMenu(memory);
            constructed = true;
        }
        finally
        {
            FreeIfNotConstructed(constructed, memory);
        }
        return (CObject*)menu;
    }

    internal static CRuntimeClass* GetOwnerDrawMenuClass()
    {
        return OwnerDrawMenuGetThisClass();
    }

    /// <summary>
    /// The cast assumes the owner-draw menu begins with a BCMenu layout, so measuring is delegated
    /// unchanged.
    /// </summary>
    internal static void OwnerDrawMenuMeasureItem(COwnerDrawMenu* menu, tagMEASUREITEMSTRUCT* lpMIS)
    {
        MeasureMenuItem((BCMenu*)menu, lpMIS);
    }

    internal static int GetPlugInCount(CPlugInManager* manager)
    {
        return *(int*)((nint)manager + PlugInCountOffset);
    }

    internal static CRuntimeClass* GetPrintSystemDialogClass()
    {
        return PrintDialogGetThisClass();
    }

    internal static AFX_MSGMAP* GetPrintSystemDialogMessageMap(CPrintSystemDialog* dialog)
    {
        return PrintSystemDialogGetThisMessageMap();
    }

    /// <summary>
    /// All three dialog types send colouring to the same app-level ThemeCtlColor, so a theme change
    /// affects each of them alike.
    /// </summary>
    internal static HBRUSH__* PrintSystemDialogOnCtlColor(CPrintSystemDialog* dialog, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        return ThemeCtlColor(CurrentApp(), pDC, pWnd, nCtlColor);
    }

    internal static void PrintSystemDialogOnDrawItem(CPrintSystemDialog* dialog, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
    {
        // WndOnDrawItem runs only when the app-wide handler returns false.
        if (!ThemeDrawItem(CurrentApp(), nIDCtl, lpDrawItemStruct))
        {
            WndOnDrawItem((CWnd*)dialog, nIDCtl, lpDrawItemStruct);
        }
    }

    /// <summary>
    /// The fade is started over the parent window before WndDefault performs the default message
    /// handling. OnOK and OnCancel below follow the same order.
    /// </summary>
    internal static void PrintSystemDialogDismiss(CPrintSystemDialog* dialog)
    {
        FadeOut(ParentOf((CWnd*)dialog));
        WndDefault((CWnd*)dialog);
    }

    internal static void PrintSystemDialogOnOK(CPrintSystemDialog* dialog)
    {
        FadeOut(ParentOf((CWnd*)dialog));
        CommonDialogOnOK((CCommonDialog*)dialog);
    }

    internal static void PrintSystemDialogOnCancel(CPrintSystemDialog* dialog)
    {
        FadeOut(ParentOf((CWnd*)dialog));
        CommonDialogOnCancel((CCommonDialog*)dialog);
    }

    internal static CObject* CreateProcessSelectDlg()
    {
        var memory = (CProcessSelectDlg*)@new(208u);
        if (memory == null)
        {
            return null;
        }
        CProcessSelectDlg* dialog = null;
        bool constructed = false;
        try
        {
            dialog = ConstructProcessSelectDlg(memory, null);
            constructed = true;
        }
        finally
        {
            FreeIfNotConstructed(constructed, memory);
        }
        return (CObject*)dialog;
    }

    internal static CRuntimeClass* GetProcessSelectDlgClass()
    {
        return DialogGetThisClass();
    }

    internal static AFX_MSGMAP* GetProcessSelectDlgMessageMap(CProcessSelectDlg* dialog)
    {
        return ProcessSelectDlgGetThisMessageMap();
    }

    /// <summary>
    /// Unlike the print dialog, this dialog fades out itself rather than its parent, then closes
    /// through DialogOnOK.
    /// </summary>
    internal static void ProcessSelectDlgDismiss(CProcessSelectDlg* dialog)
    {
        FadeOut((CWnd*)dialog);
        DialogOnOK((CDialog*)dialog);
    }

    internal static HBRUSH__* ProcessSelectDlgOnCtlColor(CProcessSelectDlg* dialog, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        return ThemeCtlColor(CurrentApp(), pDC, pWnd, nCtlColor);
    }

    internal static void ProcessSelectDlgOnDrawItem(CProcessSelectDlg* dialog, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
    {
        if (!ThemeDrawItem(CurrentApp(), nIDCtl, lpDrawItemStruct))
        {
            WndOnDrawItem((CWnd*)dialog, nIDCtl, lpDrawItemStruct);
        }
    }

    internal static CRuntimeClass* GetRiffFileClass()
    {
        return ObjectGetThisClass();
    }

    private static HMMIO__* RiffHandle(CRiffFile* file)
    {
        return *(HMMIO__**)((nint)file + RiffHandleOffset);
    }

    internal static int RiffIsOpen(CRiffFile* file)
    {
        // Returns a BOOL-style 1 or 0 depending only on whether an mmio handle is stored.
        return RiffHandle(file) == null ? 0 : 1;
    }

    /// <summary>
    /// Writes chunkid into the ckid of the current descriptor, then descends within the parent
    /// chunk with MMIO_FINDCHUNK. It returns the found chunk's size, or 0 if mmioDescend fails, so
    /// a found chunk of size 0 also yields 0.
    /// </summary>
    internal static uint RiffFindChunk(CRiffFile* file, uint chunkid)
    {
        var chunk = (_MMCKINFO*)((nint)file + RiffChunkOffset);
        *(uint*)chunk = chunkid;
        if (mmioDescend(RiffHandle(file), chunk, (_MMCKINFO*)((nint)file + RiffParentChunkOffset), MMIO_FINDCHUNK) != 0u)
        {
            return 0u;
        }
        return *(uint*)((nint)file + RiffChunkSizeOffset);
    }

    /// <summary>
    /// Presets cksize and ckid in the current descriptor. Flags 0 create a plain chunk rather than
    /// a RIFF or LIST chunk, and the function returns 1 when mmioCreateChunk reports 0.
    /// </summary>
    internal static int RiffCreateChunk(CRiffFile* file, uint chunkid, int lSize)
    {
        *(int*)((nint)file + RiffChunkSizeOffset) = lSize;
        var chunk = (_MMCKINFO*)((nint)file + RiffChunkOffset);
        *(uint*)chunk = chunkid;
        return mmioCreateChunk(RiffHandle(file), chunk, 0u) == 0u ? 1 : 0;
    }

    internal static void RiffAscend(CRiffFile* file)
    {
        // Leaves the current chunk, and the mmioAscend result is discarded. If RiffWrite has set
        // the dirty flag, mmioAscend rewrites the chunk size to cover the data actually written.
        mmioAscend(RiffHandle(file), (_MMCKINFO*)((nint)file + RiffChunkOffset), 0u);
    }

    /// <summary>
    /// Identical to RiffSeekBegin: the offset counts from the start of the file, and mmioSeek
    /// returns the new position or -1.
    /// </summary>
    internal static int RiffSeek(CRiffFile* file, int lOffSet)
    {
        return mmioSeek(RiffHandle(file), lOffSet, SEEK_SET);
    }

    internal static int RiffSeekBegin(CRiffFile* file, int lOffSet)
    {
        return mmioSeek(RiffHandle(file), lOffSet, SEEK_SET);
    }

    internal static int RiffSeekEnd(CRiffFile* file, int lOffSet)
    {
        // The offset counts from the end of the file, so 0 positions just past the last byte.
        return mmioSeek(RiffHandle(file), lOffSet, SEEK_END);
    }

    internal static int RiffRead(CRiffFile* file, void* pData, int lSize)
    {
        // Returns mmioRead's result: bytes read, 0 at end of file, or -1 on error.
        return mmioRead(RiffHandle(file), (sbyte*)pData, lSize);
    }

    internal static int RiffWrite(CRiffFile* file, void* pData, int lSize)
    {
        // Both the parent and the current descriptor are marked dirty, so that ascending out of
        // them fixes their stored sizes. The flags are set even when mmioWrite fails.
        int written = mmioWrite(RiffHandle(file), (sbyte*)pData, lSize);
        *(int*)((nint)file + RiffParentFlagsOffset) |= MMIO_DIRTY;
        *(int*)((nint)file + RiffChunkFlagsOffset) |= MMIO_DIRTY;
        return written;
    }

    internal static int RiffFlush(CRiffFile* file)
    {
        // mmioFlush reports success as 0, which becomes the BOOL-style 1.
        return mmioFlush(RiffHandle(file), 0u) == 0u ? 1 : 0;
    }

    internal static CObject* CreateSigGenChanDlgBar()
    {
        var memory = (CSigGenChanDlgBar*)@new(416u);
        if (memory == null)
        {
            return null;
        }
        CSigGenChanDlgBar* bar = null;
        bool constructed = false;
        try
        {
            bar = ConstructSigGenChanDlgBar(memory);
            constructed = true;
        }
        finally
        {
            FreeIfNotConstructed(constructed, memory);
        }
        return (CObject*)bar;
    }

    internal static CRuntimeClass* GetSigGenChanDlgBarClass()
    {
        return DialogBarGetThisClass();
    }

    internal static AFX_MSGMAP* GetSigGenChanDlgBarMessageMap(CSigGenChanDlgBar* bar)
    {
        return SigGenChanDlgBarGetThisMessageMap();
    }

    internal static HBRUSH__* SigGenChanDlgBarOnCtlColor(CSigGenChanDlgBar* bar, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        return ThemeCtlColor(CurrentApp(), pDC, pWnd, nCtlColor);
    }

    internal static void SigGenChanDlgBarOnDrawItem(CSigGenChanDlgBar* bar, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
    {
        if (!ThemeDrawItem(CurrentApp(), nIDCtl, lpDrawItemStruct))
        {
            WndOnDrawItem((CWnd*)bar, nIDCtl, lpDrawItemStruct);
        }
    }

    internal static CRuntimeClass* GetSigGenViewClass()
    {
        return DspViewGetThisClass();
    }

    private static CDspDoc* DocumentOf(CSigGenView* view)
    {
        return *(CDspDoc**)((nint)view + ViewDocumentOffset);
    }

    /// <summary>
    /// Runs the base view initialisation first, then creates the channel list and the FFT list only
    /// if they are still null. A repeated initial update therefore adds no further bars or
    /// channels.
    /// </summary>
    internal static void SigGenViewOnInitialUpdate(CSigGenView* view)
    {
        DspViewOnInitialUpdate((CDspView*)view);

        if (*(CObList**)((nint)view + ViewChannelListOffset) == null)
        {
            var listMemory = (CObList*)@new(28u);
            CObList* channelList = null;
            if (listMemory != null)
            {
                bool listConstructed = false;
                try
                {
                    // The argument 10 is the list's block size, the number of nodes it allocates
                    // at a time.
                    channelList = ConstructObList(listMemory, 10);
                    listConstructed = true;
                }
                finally
                {
                    FreeIfNotConstructed(listConstructed, listMemory);
                }
            }
            *(CObList**)((nint)view + ViewChannelListOffset) = channelList;

            // Channels are numbered from 1 to the document's channel count inclusive, and the
            // count is re-read on each pass. With a count of 3, bars 1, 2 and 3 are appended and
            // the current channel ends as 3. With a count of 0 the list stays empty and the
            // current channel is left untouched.
            for (int channel = 1; channel <= *(int*)((nint)DocumentOf(view) + DocChannelCountOffset); channel++)
            {
                var bar = (CSigGenChanDlgBar*)CreateSigGenChanDlgBar();
                ObListAddTail(*(CObList**)((nint)view + ViewChannelListOffset), (CObject*)bar);
                *(int*)((nint)bar + ChanNumberOffset) = channel;
                *(int*)((nint)view + ViewCurrentChannelOffset) = channel;
            }
        }

        // The document is read after DspViewOnInitialUpdate has run.
        CDspDoc* document = DocumentOf(view);
        // The FFT channels are created only if the allocation succeeded. They receive the
        // document's channel count and three further document fields.
        if (*(CDSPFFTDataList**)((nint)view + ViewFftDataListOffset) == null)
        {
            var fftMemory = (CDSPFFTDataList*)@new(72u);
            CDSPFFTDataList* fftData = null;
            if (fftMemory != null)
            {
                bool fftConstructed = false;
                try
                {
                    fftData = ConstructFFTDataList(fftMemory);
                    fftConstructed = true;
                }
                finally
                {
                    FreeIfNotConstructed(fftConstructed, fftMemory);
                }
            }
            *(CDSPFFTDataList**)((nint)view + ViewFftDataListOffset) = fftData;
            if (fftData != null)
            {
                CreateChannels(fftData,
                    *(int*)((nint)document + DocChannelCountOffset),
                    *(int*)((nint)document + 152),
                    *(int*)((nint)document + 156),
                    *(double*)((nint)document + 160));
            }
        }
    }

    internal static int SigGenViewIsValid(CSigGenView* view)
    {
        // Always reports the view as valid.
        return 1;
    }

    /// <summary>
    /// Returns the element stored in the list node that ObListFindIndex finds for iIndex, reading
    /// it at offset 8 of that node. It returns null when there is no list or no node for that
    /// index.
    /// </summary>
    internal static CSigGenChanDlgBar* GetChannelControl(CSigGenView* view, int iIndex)
    {
        var channelList = *(CObList**)((nint)view + ViewChannelListOffset);
        if (channelList != null)
        {
            __POSITION* position = ObListFindIndex(channelList, iIndex);
            if (position != null)
            {
                return *(CSigGenChanDlgBar**)((nint)position + 8);
            }
        }
        return null;
    }

    /// <summary>
    /// Suppression applies only in modes 2 and 3 while the short output-enabled field is 0. Each
    /// waveform below then returns its own fixed idle value instead of computing from the phase.
    /// </summary>
    private static bool IsOutputSuppressed(CSigGenChanDlgBar* channel)
    {
        int mode = *(int*)((nint)channel + ChanModeOffset);
        return (mode == 2 || mode == 3) && *(short*)((nint)channel + ChanOutputEnabledOffset) == 0;
    }

    private static double PhaseOf(CSigGenChanDlgBar* channel)
    {
        return *(double*)((nint)channel + ChanPhaseOffset);
    }

    private static bool IsInSecondHalf(CSigGenChanDlgBar* channel)
    {
        double pi = Pi;
        // True for π ≤ phase < 2π. A phase of 2π or more gives false, and so does any phase below
        // π.
        return !(PhaseOf(channel) < pi) && !(PhaseOf(channel) >= pi * 2d);
    }

    /// <summary>
    /// Pulse start and end share the period's units and are scaled into radians. For example, start
    /// 0, end 2.5 and period 10 give the window [0, π/2), which includes 0 but excludes π/2.
    /// </summary>
    private static bool IsInPulse(CSigGenChanDlgBar* channel)
    {
        double fullCycle = Pi * 2d;
        double phase = PhaseOf(channel);
        double period = *(double*)((nint)channel + ChanPulsePeriodOffset);
        return phase >= *(double*)((nint)channel + ChanPulseStartOffset) / period * fullCycle
            && phase < *(double*)((nint)channel + ChanPulseEndOffset) / period * fullCycle;
    }

    /// <summary>
    /// Piecewise-linear triangle: it rises from 0 to peak on [0, π/2), falls from peak to -peak on
    /// [π/2, 3π/2), and rises back to 0 up to 2π. A phase past 2π extends the last segment.
    /// </summary>
    private static double Triangle(CSigGenChanDlgBar* channel, double peak)
    {
        double pi = Pi;
        double quarter = pi * 0.5;
        double phase = PhaseOf(channel);
        double startPhase, startValue, endPhase, endValue;
        if (phase < quarter)
        {
            startPhase = 0d;
            startValue = 0d;
            endPhase = quarter;
            endValue = peak;
        }
        else
        {
            double threeQuarters = pi * 3d * 0.5;
            if (phase < threeQuarters)
            {
                startPhase = quarter;
                startValue = peak;
                endPhase = threeQuarters;
                endValue = -peak;
            }
            else
            {
                startPhase = threeQuarters;
                startValue = -peak;
                endPhase = pi * 2d;
                endValue = 0d;
            }
        }
        double slope = (endValue - startValue) / (endPhase - startPhase);
        // Evaluates the line through (startPhase, startValue). For peak 1 and phase π, the slope
        // is -2/π and the result is 1 + 1 - 2 = 0.
        return startValue - slope * startPhase + phase * slope;
    }

    /// <summary>
    /// Linear over one cycle, from startValue at phase 0 to startValue + rise at 2π. For example,
    /// RampUpWave gives -1 + π·(2/2π) = 0 at phase π.
    /// </summary>
    private static double Ramp(CSigGenChanDlgBar* channel, double startValue, double rise)
    {
        double slope = rise / (Pi * 2d);
        return startValue + PhaseOf(channel) * slope;
    }

    internal static double SineWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            // A suppressed sine holds 0, which is sin(0).
            return 0d;
        }
        return Math.Sin(PhaseOf(pSigGenChanCtrl));
    }

    internal static double InvertedSineWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        // sin(π + φ) equals -sin φ, so this is the sine mirrored about zero.
        return Math.Sin(Pi + PhaseOf(pSigGenChanCtrl));
    }

    internal static double CosineWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            // A suppressed cosine holds 1, which is cos(0).
            return 1d;
        }
        return Math.Cos(PhaseOf(pSigGenChanCtrl));
    }

    internal static double InvertedCosineWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 1d;
        }
        return Math.Cos(Pi + PhaseOf(pSigGenChanCtrl));
    }

    internal static double SquareWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -1d;
        }
        // Gives -1 in the first half-cycle and +1 from π up to, but not including, 2π.
        return IsInSecondHalf(pSigGenChanCtrl) ? 1d : -1d;
    }

    internal static double InvertedSquareWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -1d;
        }
        // Tests only phase ≥ π. At 2π or more, this function and SquareWave therefore both return
        // -1.
        return PhaseOf(pSigGenChanCtrl) >= Pi ? -1d : 1d;
    }

    internal static double UnipolarSquareWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        return IsInSecondHalf(pSigGenChanCtrl) ? 1d : 0d;
    }

    internal static double InvertedUnipolarSquareWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        return PhaseOf(pSigGenChanCtrl) >= Pi ? 0d : 1d;
    }

    internal static double NegativeSquareWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            // Returns negative zero, which compares equal to 0.
            return -0d;
        }
        return IsInSecondHalf(pSigGenChanCtrl) ? -1d : 0d;
    }

    internal static double InvertedNegativeSquareWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -0d;
        }
        return PhaseOf(pSigGenChanCtrl) >= Pi ? 0d : -1d;
    }

    internal static double TriangleWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        return Triangle(pSigGenChanCtrl, 1d);
    }

    internal static double InvertedTriangleWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        return Triangle(pSigGenChanCtrl, -1d);
    }

    internal static double RampUpWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -1d;
        }
        return Ramp(pSigGenChanCtrl, -1d, 2d);
    }

    internal static double RampDownWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -1d;
        }
        return Ramp(pSigGenChanCtrl, 1d, -2d);
    }

    internal static double RampDownWaveIdleHigh(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 1d;
        }
        return Ramp(pSigGenChanCtrl, 1d, -2d);
    }

    internal static double RampUpWaveIdleHigh(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 1d;
        }
        return Ramp(pSigGenChanCtrl, -1d, 2d);
    }

    internal static double PulseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -1d;
        }
        return IsInPulse(pSigGenChanCtrl) ? 1d : -1d;
    }

    internal static double InvertedPulseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 1d;
        }
        return IsInPulse(pSigGenChanCtrl) ? -1d : 1d;
    }

    internal static double UnipolarPulseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        return IsInPulse(pSigGenChanCtrl) ? 1d : 0d;
    }

    internal static double InvertedUnipolarPulseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 1d;
        }
        return IsInPulse(pSigGenChanCtrl) ? 0d : 1d;
    }

    internal static double NegativePulseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        return IsInPulse(pSigGenChanCtrl) ? -1d : 0d;
    }

    internal static double InvertedNegativePulseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return -1d;
        }
        return IsInPulse(pSigGenChanCtrl) ? 0d : -1d;
    }

    internal static double NoiseWave(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (IsOutputSuppressed(pSigGenChanCtrl))
        {
            return 0d;
        }
        // Masks rand() to 0…32767 and scales it linearly to [-1, 1], so 0 maps to -1 and 32767
        // maps to +1.
        return (rand() & 32767) * 2d / 32767d - 1d;
    }

    /// <summary>
    /// Steps a shift register that lives in the channel object, so each call after the first
    /// advances the sequence by one bit. Once lSample reaches the channel's sample count minus 1,
    /// it returns 1 and leaves the register unchanged.
    /// </summary>
    internal static double PseudoRandomSequence(CSigGenView* view, int lSample, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        nint channel = (nint)pSigGenChanCtrl;
        if (lSample >= *(int*)(channel + ChanSampleCountOffset) - 1)
        {
            return 1d;
        }

        uint state = (uint)*(int*)(channel + ChanShiftRegisterOffset);
        // Selects the 32-bit tap mask at the channel's tap index in its table, four bytes per
        // entry, and keeps only the register bits under that mask.
        uint tappedBits = (uint)*(int*)(channel + ChanTapTableOffset + *(int*)(channel + ChanTapIndexOffset) * 4) & state;

        uint setBitCount = 0u;
        uint bit = 1u;
        // Parity is counted over the lowest register-length + 1 bits. A length of 0 checks bit 0
        // only.
        uint remaining = (uint)(*(int*)(channel + ChanRegisterLengthOffset) + 1);
        do
        {
            if ((bit & tappedBits) != 0u)
            {
                setBitCount++;
            }
            bit *= 2u;
            remaining--;
        } while (remaining > 0u);

        // Shifts the register left by one and puts the parity into bit 0: odd gives 1, even gives
        // 0. Example: state 0b101, taps 0b110 and length 2 leave one tapped bit, so the new state
        // is 0b1011.
        uint shifted = state * 2u;
        *(int*)(channel + ChanShiftRegisterOffset) = (setBitCount & 1u) == 0u
            ? (int)(shifted & ~1u)
            : (int)(shifted | 1u);

        // The output is 0 when the new register shares any bit with the output mask, and 1
        // otherwise.
        if ((*(int*)(channel + ChanOutputMaskOffset) & *(int*)(channel + ChanShiftRegisterOffset)) != 0)
        {
            return 0d;
        }
        return 1d;
    }
}
