/*
 * Holds native-style handlers for several views, dialogs and frames of a signal-processing
 * application, plus the module's startup and shutdown routines. Signal helpers build a
 * shift-register bit stream and sweep values from channel fields read at fixed byte offsets, and
 * the sound view scans a recorded buffer for a trigger point or peak level. Window classes follow
 * a shared pattern: CreateObject allocates raw memory and constructs in place, GetRuntimeClass and
 * GetMessageMap return static tables, and close handlers first start a fader window and then run
 * the framework's close step. The startup part counts initialised domains in AllDomainsCount,
 * keeps its current failure message in a GC handle, and lets exit work run once.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Produces the next bit of a shift-register sequence as 1.0 or 0.0 and advances the register
    /// stored in the channel control. The register only advances while lSample is below the sample
    /// count minus one, so the last sample and any later index give 0.0 and leave the register
    /// untouched.
    /// </summary>
    internal static unsafe double SigGenView_GetPseudoRandomSample(CSigGenView* view, int lSample, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        if (lSample < *(int*)((IntPtr)pSigGenChanCtrl + ChanSampleCountOffset) - 1)
        {
            uint shiftRegister = (uint)(*(int*)((IntPtr)pSigGenChanCtrl + ChanShiftRegisterOffset));
            // The tap mask is chosen from a table of 4-byte entries at ChanTapTableOffset, indexed
            // by the value at ChanTapIndexOffset, and ANDed with the register so only tapped bits
            // that are set remain.
            uint tappedBits = (uint)(*(int*)((IntPtr)pSigGenChanCtrl + ChanTapTableOffset + *(int*)((IntPtr)pSigGenChanCtrl + ChanTapIndexOffset) * 4)) & shiftRegister;
            uint bit = 1u;
            uint setBits = 0u;
            // The loop checks register length plus one bits, from bit 0 upward; as a do-while it
            // always checks at least bit 0.
            uint remaining = (uint)(*(int*)((IntPtr)pSigGenChanCtrl + ChanRegisterLengthOffset) + 1);
            do
            {
                if ((bit & tappedBits) != 0u)
                {
                    setBits = setBits + 1u;
                }
                bit = bit * 2u;
                remaining = remaining - 1u;
            }
            while (remaining > 0u);
            // The feedback bit is the parity of the tapped bits: an odd count sets the new bit 0,
            // an even count clears it. Example: register 1011b with taps 1001b leaves 1001b, two
            // bits set, so the new register is 10110b.
            uint shifted = shiftRegister * 2u;
            *(int*)((IntPtr)pSigGenChanCtrl + ChanShiftRegisterOffset) = (int)shifted;
            if ((setBits & 1u) == 0u)
            {
                *(int*)((IntPtr)pSigGenChanCtrl + ChanShiftRegisterOffset) = (int)shifted & -2;
            }
            else
            {
                *(int*)((IntPtr)pSigGenChanCtrl + ChanShiftRegisterOffset) = (int)shifted | 1;
            }
            // The output is 1.0 when any bit of the output mask is set in the register after the
            // shift, so a single-bit mask picks one stage of the register.
            if ((*(int*)((IntPtr)pSigGenChanCtrl + ChanOutputMaskOffset) & *(int*)((IntPtr)pSigGenChanCtrl + ChanShiftRegisterOffset)) != 0)
            {
                return 1.0;
            }
            return 0.0;
        }
        return 0.0;
    }

    /// <summary>
    /// Returns a sweep position chosen by the mode at ChanModeOffset, scaled by the span between
    /// the doubles at +200 and +192. Modes 0 to 3 and any unknown mode give 0.0.
    /// </summary>
    internal static unsafe double SigGenView_GetSweepValue(CSigGenView* view, CSigGenChanDlgBar* pSigGenChanCtrl)
    {
        unsafe
        {
            double result = default(double);
            switch (*(int*)((IntPtr)pSigGenChanCtrl + ChanModeOffset))
            {
                case 0:
                    result = 0.0;
                    break;
                case 1:
                    result = 0.0;
                    break;
                case 2:
                    result = 0.0;
                    break;
                case 3:
                    result = 0.0;
                    break;
                case 4:
                    // Linear: the ratio of the doubles at +280 and +288 times the span. Example:
                    // 25 and 100 with a span of 1000 give 250.
                    result = *(double*)((IntPtr)pSigGenChanCtrl + 280) / *(double*)((IntPtr)pSigGenChanCtrl + 288) * (*(double*)((long)pSigGenChanCtrl + 200L) - *(double*)((long)pSigGenChanCtrl + 192L));
                    break;
                case 5:
                    // Logarithmic: log10(25)/log10(100) is about 0.699, so a span of 1000 gives
                    // about 699.
                    result = Math.Log10(*(double*)((IntPtr)pSigGenChanCtrl + 280)) / Math.Log10(*(double*)((IntPtr)pSigGenChanCtrl + 288)) * (*(double*)((long)pSigGenChanCtrl + 200L) - *(double*)((long)pSigGenChanCtrl + 192L));
                    break;
                case 6:
                    // Mirror of mode 5: with the same numbers it gives about 301.
                    result = (1.0 - Math.Log10(*(double*)((IntPtr)pSigGenChanCtrl + 280)) / Math.Log10(*(double*)((IntPtr)pSigGenChanCtrl + 288))) * (*(double*)((long)pSigGenChanCtrl + 200L) - *(double*)((long)pSigGenChanCtrl + 192L));
                    break;
                case 7:
                    // Exponential mirror: 10^(25/100)/10 is about 0.178, so a span of 1000 gives
                    // about 822.
                    result = (1.0 - Math.Pow(10.0, *(double*)((IntPtr)pSigGenChanCtrl + 280) / *(double*)((IntPtr)pSigGenChanCtrl + 288)) / 10.0) * (*(double*)((long)pSigGenChanCtrl + 200L) - *(double*)((long)pSigGenChanCtrl + 192L));
                    break;
                case 8:
                    // Exponential: with the same numbers it gives about 178, the complement of
                    // mode 7.
                    result = Math.Pow(10.0, *(double*)((IntPtr)pSigGenChanCtrl + 280) / *(double*)((IntPtr)pSigGenChanCtrl + 288)) / 10.0 * (*(double*)((long)pSigGenChanCtrl + 200L) - *(double*)((long)pSigGenChanCtrl + 192L));
                    break;
                default:
                    result = 0.0;
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Has an empty body, so calling it has no effect.
    /// </summary>
    internal static unsafe void SigGenView_DoNothing(CSigGenView* view)
    {
    }

    internal static unsafe void Button_SetCheck(CButton* button, int nCheck)
    {
        // Sends message 241 to the window handle stored at WndHandleOffset, with nCheck as the
        // first parameter and 0 as the second; the reply is discarded.
        SendMessageA(*(int*)((IntPtr)button + WndHandleOffset), 241u, (uint)nCheck, 0);
    }

    internal static unsafe CObject* SoundIOView_CreateObject()
    {
        // Allocates 1400 bytes and constructs the view in place; a failed allocation returns null
        // without calling the constructor.
        CSoundIOView* view = (CSoundIOView*)new IntPtr(@new(1400u)).ToPointer();
        try
        {
            return view == null ? null : ((CObject*)ConstructSoundIOView(view));
        }
        catch
        {
            // If the constructor throws, the raw memory is released with OperatorDelete before the
            // exception is rethrown, so a failed construction does not leave the allocation
            // behind.
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), view);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* SoundIOView_GetRuntimeClass()
    {
        // Returns the class shared by the DSP views, not a class of its own.
        return DspViewGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* SoundIOView_GetMessageMap(CSoundIOView* view)
    {
        return SoundIOViewGetThisMessageMap();
    }

    /// <summary>
    /// Sets both channel buffers of the data list at +672 to 0.0, one double per step. The count
    /// comes from channel 0 only, so channel 1 is cleared for the same number of samples.
    /// </summary>
    internal static unsafe void SoundIOView_ClearBuffers(CSoundIOView* view)
    {
        double* left = (double*)GetChannelTimeData(*(int*)((IntPtr)view + 672), 0);
        double* right = (double*)GetChannelTimeData(*(int*)((IntPtr)view + 672), 1);
        int count = GetChannelSize((CDSPFFTDataList*)*(int*)((IntPtr)view + 672), 0);
        // The early return is needed because the do-while would otherwise run once and then
        // decrement a zero count to -1, which never reaches zero again.
        if (count == 0)
        {
            return;
        }
        do
        {
            *left = 0.0;
            left = (double*)((IntPtr)left + 8);
            *right = 0.0;
            right = (double*)((IntPtr)right + 8);
            count--;
        }
        while (count != 0);
    }

    /// <summary>
    /// Searches a recorded buffer for the first frame whose chosen channel crosses a level,
    /// returning a pointer to the start of that frame, or null when nothing matches. The field at
    /// +1332 selects 8- or 16-bit samples and the one at +1340 selects one or two channels; the
    /// four blocks exclude each other, so at most one runs. The data pointer is read from the start
    /// of the header and the byte count from offset 8.
    /// </summary>
    internal static unsafe void* SoundIOView_FindTriggerSample(CSoundIOView* view, wavehdr_tag* pRecHdr, int iChan, double dLevel)
    {
        if (*(ushort*)((IntPtr)view + 1332) == 8 && *(ushort*)((IntPtr)view + 1340) == 1)
        {
            byte* data = (byte*)new IntPtr(*(int*)pRecHdr).ToPointer();
            // Maps dLevel onto the unsigned 8-bit scale as 127*dLevel+127. Example: 0.5 gives
            // 190.5, above 128, so the search looks for a sample above it; -0.5 gives 63.5 and
            // looks for one below it.
            double threshold = 127.0 / (1.0 / dLevel) + 127.0;
            int count = *(int*)((IntPtr)pRecHdr + 8);
            for (int frame = 1; frame <= count; frame++)
            {
                // In mono only channel 0 reads data; any other channel index reads 0.0, which
                // matches only when the threshold is above 0.
                double sample = (iChan != 0) ? 0.0 : *data;
                // A threshold of exactly 128 matches the first frame at once.
                if ((threshold > 128.0 && sample > threshold) || (threshold < 128.0 && sample < threshold) || threshold == 128.0)
                {
                    return data;
                }
                data = (byte*)((IntPtr)data + 1);
            }
        }
        if (*(ushort*)((IntPtr)view + 1332) == 16 && *(ushort*)((IntPtr)view + 1340) == 1)
        {
            short* data = (short*)new IntPtr(*(int*)pRecHdr).ToPointer();
            // 16-bit samples are signed, so the threshold is 32767*dLevel with no offset, and a
            // threshold of 0 matches the first frame. Example: 0.25 gives about 8191.75.
            double threshold = 32767.0 / (1.0 / dLevel);
            // The byte count is halved to give the number of 2-byte frames.
            int count = (int)((uint)(*(int*)((IntPtr)pRecHdr + 8)) >> 1);
            for (int frame = 1; frame <= count; frame++)
            {
                double sample = (iChan != 0) ? 0.0 : *data;
                if ((threshold > 0.0 && sample > threshold) || (threshold < 0.0 && sample < threshold) || threshold == 0.0)
                {
                    return data;
                }
                data = (short*)((IntPtr)data + 2);
            }
        }
        if (*(ushort*)((IntPtr)view + 1332) == 8 && *(ushort*)((IntPtr)view + 1340) == 2)
        {
            byte* data = (byte*)new IntPtr(*(int*)pRecHdr).ToPointer();
            double threshold = 127.0 / (1.0 / dLevel) + 127.0;
            // Stereo 8-bit frames are two bytes, left then right, so the count is halved and the
            // pointer steps by 2.
            int count = (int)((uint)(*(int*)((IntPtr)pRecHdr + 8)) >> 1);
            for (int frame = 1; frame <= count; frame++)
            {
                double sample;
                if (iChan == 0)
                {
                    sample = *data;
                }
                else if (iChan == 1)
                {
                    sample = *(byte*)((IntPtr)data + 1);
                }
                else
                {
                    sample = 0.0;
                }
                if ((threshold > 128.0 && sample > threshold) || (threshold < 128.0 && sample < threshold) || threshold == 128.0)
                {
                    // The returned pointer is the frame start, so for channel 1 it points at the
                    // channel 0 byte of the matching frame.
                    return data;
                }
                data = (byte*)((IntPtr)data + 2);
            }
        }
        if (*(ushort*)((IntPtr)view + 1332) == 16 && *(ushort*)((IntPtr)view + 1340) == 2)
        {
            short* data = (short*)new IntPtr(*(int*)pRecHdr).ToPointer();
            double threshold = 32767.0 / (1.0 / dLevel);
            // Stereo 16-bit frames are four bytes, so the byte count is divided by 4.
            int count = (int)((uint)(*(int*)((IntPtr)pRecHdr + 8)) >> 2);
            for (int frame = 1; frame <= count; frame++)
            {
                double sample;
                if (iChan == 0)
                {
                    sample = *data;
                }
                else if (iChan == 1)
                {
                    sample = *(short*)((IntPtr)data + 2);
                }
                else
                {
                    sample = 0.0;
                }
                if ((threshold > 0.0 && sample > threshold) || (threshold < 0.0 && sample < threshold) || threshold == 0.0)
                {
                    return data;
                }
                data = (short*)((IntPtr)data + 4);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the signed sample of greatest magnitude in the chosen channel as a percentage of
    /// full scale, truncated to an int. Unknown formats, an empty buffer or an unused channel give
    /// 0.
    /// </summary>
    internal static unsafe int SoundIOView_GetPeakLevel(CSoundIOView* view, wavehdr_tag* pRecHdr, int iChan)
    {
        double level = 0.0;
        double peak = 0.0;
        if (*(ushort*)((IntPtr)view + 1332) == 8 && *(ushort*)((IntPtr)view + 1340) == 1)
        {
            byte* data = (byte*)new IntPtr(*(int*)pRecHdr).ToPointer();
            uint bytesRecorded = (uint)(*(int*)((IntPtr)pRecHdr + 8));
            for (int frame = 1; frame <= (int)bytesRecorded; frame++)
            {
                // Unsigned 8-bit samples are centred on 128. Example: byte 255 gives about 100.39
                // and byte 0 about -100.79, which truncate to 100 and -100.
                level = (iChan != 0) ? 0.0 : ((*data - 128.0) / 127.0 * 100.0);
                // The strict comparison keeps the earlier sample when two have equal magnitude,
                // and the stored peak keeps its sign.
                if (Math.Abs(level) > Math.Abs(peak))
                {
                    peak = level;
                }
                data = (byte*)((IntPtr)data + 1);
            }
        }
        if (*(ushort*)((IntPtr)view + 1332) == 16 && *(ushort*)((IntPtr)view + 1340) == 1)
        {
            short* data = (short*)new IntPtr(*(int*)pRecHdr).ToPointer();
            int index = 1;
            uint bytesRecorded = (uint)(*(int*)((IntPtr)pRecHdr + 8));
            while (index <= (int)(bytesRecorded >> 1))
            {
                // Signed 16-bit samples are divided by 32767, so -32768 gives about -100.003,
                // returned as -100.
                level = (iChan != 0) ? 0.0 : (*data / 32767.0 * 100.0);
                if (Math.Abs(level) > Math.Abs(peak))
                {
                    peak = level;
                }
                data = (short*)((IntPtr)data + 2);
                index = index + 1;
            }
        }
        if (*(ushort*)((IntPtr)view + 1332) == 8 && *(ushort*)((IntPtr)view + 1340) == 2)
        {
            byte* data = (byte*)new IntPtr(*(int*)pRecHdr).ToPointer();
            int index = 1;
            uint bytesRecorded = (uint)(*(int*)((IntPtr)pRecHdr + 8));
            while (index <= (int)(bytesRecorded >> 1))
            {
                // For stereo, channel 0 is the first byte of each frame and channel 1 the second;
                // any other index scores 0.
                level = ((iChan != 0) ? ((iChan != 1) ? 0.0 : ((*(byte*)((IntPtr)data + 1) - 128.0) / 127.0 * 100.0)) : ((*data - 128.0) / 127.0 * 100.0));
                if (Math.Abs(level) > Math.Abs(peak))
                {
                    peak = level;
                }
                data = (byte*)((IntPtr)data + 2);
                index = index + 1;
            }
        }
        if (*(ushort*)((IntPtr)view + 1332) == 16 && *(ushort*)((IntPtr)view + 1340) == 2)
        {
            short* data = (short*)new IntPtr(*(int*)pRecHdr).ToPointer();
            int index = 1;
            uint bytesRecorded = (uint)(*(int*)((IntPtr)pRecHdr + 8));
            // The byte count divided by 4 gives the number of stereo 16-bit frames.
            while (index <= (int)(bytesRecorded >> 2))
            {
                level = ((iChan != 0) ? ((iChan != 1) ? 0.0 : (*(short*)((IntPtr)data + 2) / 32767.0 * 100.0)) : (*data / 32767.0 * 100.0));
                if (Math.Abs(level) > Math.Abs(peak))
                {
                    peak = level;
                }
                data = (short*)((IntPtr)data + 4);
                index = index + 1;
            }
        }
        // The cast truncates toward zero, so 99.9 is returned as 99.
        return (int)peak;
    }

    internal static unsafe CObject* SpecView_CreateObject()
    {
        // Same allocate-then-construct pattern as the other views, with 1408 bytes.
        CSpecView* view = (CSpecView*)new IntPtr(@new(1408u)).ToPointer();
        try
        {
            return view == null ? null : ((CObject*)ConstructSpecView(view));
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), view);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* SpecView_GetRuntimeClass()
    {
        return DspViewGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* SpecView_GetMessageMap(CSpecView* view)
    {
        return SpecViewGetThisMessageMap();
    }

    /// <summary>
    /// Reports success and does nothing else.
    /// </summary>
    internal static unsafe int SpecView_Close(CSpecView* view)
    {
        return 1;
    }

    internal static unsafe AFX_MSGMAP* SplashWnd_GetMessageMap(CSplashWnd* splash)
    {
        return SplashWndGetThisMessageMap();
    }

    internal static void SplashWnd_EnableSplashScreen(int bEnable)
    {
        // Stores the flag in shared state; nothing in this method shows or hides a window.
        SplashWndEnabled = bEnable;
    }

    internal static unsafe int SplashWnd_OnCreate(CSplashWnd* splash, tagCREATESTRUCTA* lpCreateStruct)
    {
        // A result of -1 from the default handler stops creation and is passed on.
        if (WndDefault(((CWnd*)splash)) == -1)
        {
            return -1;
        }
        WndCenterWindow(((CWnd*)splash), 0);
        // Starts timer id 2 on the splash window with a 1750 ms interval; 0 is then returned to
        // let creation go on.
        SetTimer(*(int*)((IntPtr)splash + WndHandleOffset), 2u, 1750u, 0);
        return 0;
    }

    internal static unsafe CObject* Splitter_CreateObject()
    {
        // Allocates 932 bytes for the splitter frame and constructs it in place.
        CSplitter* splitter = (CSplitter*)new IntPtr(@new(932u)).ToPointer();
        try
        {
            return splitter == null ? null : ((CObject*)ConstructSplitter(splitter));
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), splitter);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* Splitter_GetRuntimeClass()
    {
        // Returns the class of the MDI child frame.
        return MDIChildWndGetThisClass();
    }

    internal static unsafe void MDIChildWnd_ForwardToFrame(CMDIChildWnd* frame)
    {
        // Runs the frame-window destructor on the child frame.
        DestructFrameWnd(((CFrameWnd*)frame));
    }

    internal static unsafe AFX_MSGMAP* Splitter_GetMessageMap(CSplitter* splitter)
    {
        return SplitterGetThisMessageMap();
    }

    /// <summary>
    /// After the frame's own handling, reposts the popup event to the parent frame. The menu handle
    /// is read from offset 4 of the menu object, or null when no menu is given.
    /// </summary>
    internal static unsafe void Splitter_OnInitMenuPopup(CSplitter* splitter, CMenu* pPopupMenu, uint nIndex, int bSysMenu)
    {
        FrameWndOnInitMenuPopup(((CFrameWnd*)splitter), pPopupMenu, nIndex, bSysMenu);
        HMENU__* hMenu = pPopupMenu == null ? null : (HMENU__*)(*(int*)((IntPtr)pPopupMenu + 4));
        // Posts message 279 to the parent frame with the system-menu flag in the high word and the
        // index in the low word. Example: index 3 with bSysMenu 1 gives 0x00010003. Posting does
        // not wait for the parent to handle it.
        PostMessageA(*(int*)((IntPtr)WndGetParentFrame(((CWnd*)splitter)) + WndHandleOffset), 279u, hMenu, ((ushort)bSysMenu << 16) | (ushort)nIndex);
    }

    internal static unsafe void Splitter_OnMenuSelect(CSplitter* splitter, uint nItemID, uint nFlags, HMENU__* hSysMenu)
    {
        FrameWndOnMenuSelect(((CFrameWnd*)splitter), nItemID, nFlags, hSysMenu);
        // SplitterMenuOpen stays set while a menu is present, so the first WM_MENUSELECT (287) with a null menu
        // is still forwarded once before SplitterMenuOpen is cleared. Later selections with a null menu are
        // then dropped.
        if (SplitterMenuOpen != 0 || hSysMenu != null)
        {
            // Packs the flags into the high word and the item id into the low word. Example: item
            // 0x8001 with flags 0x0080 gives 0x00808001.
            PostMessageA(*(int*)((IntPtr)WndGetParentFrame(((CWnd*)splitter)) + WndHandleOffset), 287u, ((uint)(ushort)nFlags << 16) | (ushort)nItemID, hSysMenu);
            if (hSysMenu != null)
            {
                SplitterMenuOpen = 1;
                return;
            }
        }
        SplitterMenuOpen = 0;
    }

    internal static unsafe void Splitter_FadeOutFrame(CSplitter* splitter)
    {
        // Allocates a 104-byte fader for this frame before closing it; a null allocation skips the
        // fader but still closes.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                // The fade time is read from the application object reached through the module
                // state, and is 0 when the fade setting is off.
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)splitter), fadeTime, 255);
            }
        }
        catch
        {
            // If the fader's constructor throws, its memory is freed and the exception propagates,
            // so the close step below is skipped.
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        // The close step runs only after the fader was started or skipped.
        FrameWndOnClose(((CFrameWnd*)splitter));
    }

    internal static unsafe void Splitter_FadeOutChildFrame(CSplitter* splitter)
    {
        // Same fader step as Splitter_FadeOutFrame, followed by the child frame's destroy handler
        // instead of the close handler.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)splitter), fadeTime, 255);
            }
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        MDIChildWndOnDestroy(((CMDIChildWnd*)splitter));
    }

    internal static unsafe void PrintPreviewButton_ForwardToButton(CPrintPreviewButton* button)
    {
        // Runs the button destructor on the print preview button.
        DestructButton(((CButton*)button));
    }

    internal static unsafe CRuntimeClass* PrintPreviewButton_GetRuntimeClass()
    {
        return ButtonGetThisClass();
    }

    internal static unsafe void PrintPreviewButton_DrawItem(CPrintPreviewButton* button, tagDRAWITEMSTRUCT* lpDrawItemStruct)
    {
        // The theme gets the first chance to draw, with control id 0; the button's own drawing
        // runs only when the theme returns false.
        if (!ThemeDrawItem(*(CWinApp**)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset), 0, lpDrawItemStruct))
        {
            ButtonDrawItem(((CButton*)button), lpDrawItemStruct);
        }
    }

    internal static unsafe CObject* SystemPrintPreview_CreateObject()
    {
        // Allocates 668 bytes and constructs the preview in place.
        CSystemPrintPreview* preview = (CSystemPrintPreview*)new IntPtr(@new(668u)).ToPointer();
        try
        {
            return preview == null ? null : ((CObject*)ConstructSystemPrintPreview(preview));
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), preview);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* SystemPrintPreview_GetRuntimeClass()
    {
        return PreviewViewGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* SystemPrintPreview_GetMessageMap(CSystemPrintPreview* preview)
    {
        return SystemPrintPreviewGetThisMessageMap();
    }

    internal static unsafe int SystemPrintPreview_OnCreate(CSystemPrintPreview* preview, tagCREATESTRUCTA* lpCreateStruct)
    {
        // A -1 from the base preview creation stops creation before any child is subclassed.
        if (PreviewViewOnCreate(((CPreviewView*)preview), lpCreateStruct) == -1)
        {
            return -1;
        }
        // Attaches four dialog items of the window whose handle is at +172 to CWnd objects
        // embedded 84 bytes apart, from +332 to +584.
        WndSubclassDlgItem(((CWnd*)((IntPtr)preview + 332)), 58116u, *(int*)((IntPtr)preview + 172));
        WndSubclassDlgItem(((CWnd*)((IntPtr)preview + 416)), 58117u, *(int*)((IntPtr)preview + 172));
        WndSubclassDlgItem(((CWnd*)((IntPtr)preview + 500)), 58118u, *(int*)((IntPtr)preview + 172));
        WndSubclassDlgItem(((CWnd*)((IntPtr)preview + 584)), 58112u, *(int*)((IntPtr)preview + 172));
        return 0;
    }

    internal static unsafe void SystemPrintPreview_FadeOutView(CSystemPrintPreview* preview)
    {
        // Same fader step as the frame close handlers, then the preview's close handling.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)preview), fadeTime, 255);
            }
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        PreviewViewOnPreviewClose(((CView*)preview));
    }

    internal static unsafe void SystemPrintPreview_FadeOutWindow(CSystemPrintPreview* preview)
    {
        // Same fader step, then the window's default handling.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)preview), fadeTime, 255);
            }
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        WndDefault(((CWnd*)preview));
    }

    internal static unsafe AFX_MSGMAP* SystemStatusBar_GetMessageMap(CSystemStatusBar* statusBar)
    {
        return SystemStatusBarGetThisMessageMap();
    }

    /// <summary>
    /// Has an empty body, so the dialog exchanges no control data.
    /// </summary>
    internal static unsafe void TechnicalSupportDlg_DoDataExchange(CTechnicalSupportDlg* dialog, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* TechnicalSupportDlg_GetMessageMap(CTechnicalSupportDlg* dialog)
    {
        return TechnicalSupportDlgGetThisMessageMap();
    }

    internal static unsafe int TechnicalSupportDlg_OnInitDialog(CTechnicalSupportDlg* dialog)
    {
        return DialogOnInitDialog(((CDialog*)dialog));
    }

    internal static unsafe HBRUSH__* TechnicalSupportDlg_OnCtlColor(CTechnicalSupportDlg* dialog, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        // The brush comes only from the application's theme handler, with no default fallback
        // here.
        return ThemeCtlColor(*(CWinApp**)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset), pDC, pWnd, nCtlColor);
    }

    internal static unsafe void TechnicalSupportDlg_OnDrawItem(CTechnicalSupportDlg* dialog, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
    {
        // Theme drawing first; the window's default drawing runs only when the theme returns
        // false.
        if (!ThemeDrawItem(*(CWinApp**)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset), nIDCtl, lpDrawItemStruct))
        {
            WndOnDrawItem(((CWnd*)dialog), nIDCtl, lpDrawItemStruct);
        }
    }

    internal static unsafe void TechnicalSupportDlg_FadeOutAndAccept(CTechnicalSupportDlg* dialog)
    {
        // Starts a fader with the same timing rule as the other close handlers, then ends the
        // dialog through its OK handler.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)dialog), fadeTime, 255);
            }
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        DialogOnOK(((CDialog*)dialog));
    }

    internal static unsafe void TitleOpt_DoDataExchange(CTitleOpt* dialog, CDataExchange* pDX)
    {
        // Exchanges the text of control 13000 with the string held at +116; the direction follows
        // pDX.
        DDX_Text(pDX, 13000, (ATL.CString*)((IntPtr)dialog + 116));
    }

    internal static unsafe AFX_MSGMAP* TitleOpt_GetMessageMap(CTitleOpt* dialog)
    {
        return TitleOptGetThisMessageMap();
    }

    internal static unsafe void TitleOpt_FadeOutAndCancel(CTitleOpt* dialog)
    {
        // Fader step, then the dialog's Cancel handler.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)dialog), fadeTime, 255);
            }
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        DialogOnCancel(((CDialog*)dialog));
    }

    internal static unsafe void TitleOpt_FadeOutAndAccept(CTitleOpt* dialog)
    {
        // Fader step, then the dialog's OK handler.
        CFaderWnd* fader = (CFaderWnd*)new IntPtr(@new(104u)).ToPointer();
        try
        {
            if (fader != null)
            {
                IntPtr app = new IntPtr(*(int*)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset));
                uint fadeTime = 0u;
                if (*(int*)((IntPtr)app + AppFadeEnabledOffset) != 0)
                {
                    fadeTime = (uint)(*(int*)((IntPtr)app + AppFadeTimeOffset));
                }
                ConstructFaderWnd(fader, ((CWnd*)dialog), fadeTime, 255);
            }
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            throw;
        }
        DialogOnOK(((CDialog*)dialog));
    }

    internal static unsafe HBRUSH__* TitleOpt_OnCtlColor(CTitleOpt* dialog, CDC* pDC, CWnd* pWnd, uint nCtlColor)
    {
        return ThemeCtlColor(*(CWinApp**)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset), pDC, pWnd, nCtlColor);
    }

    internal static unsafe void TitleOpt_OnDrawItem(CTitleOpt* dialog, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct)
    {
        if (!ThemeDrawItem(*(CWinApp**)((IntPtr)AfxGetModuleState() + ModuleStateAppOffset), nIDCtl, lpDrawItemStruct))
        {
            WndOnDrawItem(((CWnd*)dialog), nIDCtl, lpDrawItemStruct);
        }
    }

    internal static unsafe CObject* WaveFileInView_CreateObject()
    {
        // Allocates 1416 bytes and constructs the view in place.
        CWaveFileInView* view = (CWaveFileInView*)new IntPtr(@new(1416u)).ToPointer();
        try
        {
            return view == null ? null : ((CObject*)ConstructWaveFileInView(view));
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), view);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* WaveFileInView_GetRuntimeClass()
    {
        return DspViewGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* WaveFileInView_GetMessageMap(CWaveFileInView* view)
    {
        return WaveFileInViewGetThisMessageMap();
    }

    internal static unsafe int WaveFileInView_Close(CWaveFileInView* view)
    {
        // Closes the RIFF file embedded at +1128 and reports success.
        RiffClose((CRiffFile*)((IntPtr)view + 1128));
        return 1;
    }

    internal static unsafe CObject* WavSaveView_CreateObject()
    {
        // Allocates 1264 bytes and constructs the view in place.
        CWavSaveView* view = (CWavSaveView*)new IntPtr(@new(1264u)).ToPointer();
        try
        {
            return view == null ? null : ((CObject*)ConstructWavSaveView(view));
        }
        catch
        {
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), view);
            throw;
        }
    }

    internal static unsafe CRuntimeClass* WavSaveView_GetRuntimeClass()
    {
        return DspViewGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* WavSaveView_GetMessageMap(CWavSaveView* view)
    {
        return WavSaveViewGetThisMessageMap();
    }

    internal static unsafe int WavSaveView_Close(CWavSaveView* view)
    {
        // The RIFF file at +1132 is finished only when the string at +1124 is not empty and RiffIsOpen
        // reports nonzero.
        if (!StringIsEmpty(((ATL.CSimpleString*)((IntPtr)view + 1124))))
        {
            CWavSaveView* riffFile = (CWavSaveView*)((IntPtr)view + 1132);
            if (RiffIsOpen((CRiffFile*)riffFile) != 0)
            {
                RiffFinish((CRiffFile*)riffFile);
                RiffClose((CRiffFile*)riffFile);
            }
        }
        // The buffer at +1212 is freed and its field set to 0, so a second close finds 0 and does
        // not free it again.
        uint buffer = (uint)(*(int*)((IntPtr)view + 1212));
        if (buffer != 0)
        {
            free(buffer);
            *(int*)((IntPtr)view + 1212) = 0;
        }
        return 1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        // uint.MaxValue marks a reason that was never set, which counts as needing native
        // initialisation.
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        // Reasons 0 and 1 need no initialisation here; any other value does. Example: dllmain
        // reason 1 with the vcclrit reason unset gives false.
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        // Ignores the cookie and only keeps a boxed value alive through the call; it always
        // returns 0.
        GC.KeepAlive(Int32.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsManagedInitialization()
    {
        // True when a per-process part exists and has not run, or when a native part exists, has
        // not run, and native startup is still uninitialized.
        return (DefaultDomain_HasPerProcess() && !DefaultDomainInitializedPerProcess) || (DefaultDomain_HasNative() && !DefaultDomainInitializedNative && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    internal static void ResetInitializedFlag()
    {
        ModuleInitialized = 0;
    }

    internal static void ResetUninitializedFlag()
    {
        ModuleUninitialized = 0;
    }

    internal static void ResetIsDefaultDomainFlag()
    {
        IsDefaultDomain = false;
    }

    internal static void ResetVtableProgress()
    {
        InitializedVtables = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
        InitializedNative = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void ResetPerProcessProgress()
    {
        InitializedPerProcess = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static void ResetPerAppDomainProgress()
    {
        InitializedPerAppDomain = CrtImplementationDetails.Progress.State.NotStarted;
    }

    internal static unsafe void LanguageSupport_InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* support)
    {
        // The message is set before the step it describes, so a failure inside
        // DefaultDomain_Initialize is reported with this text.
        GcRoot_Assign((GcRootString*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        DefaultDomain_Initialize();
    }

    [DebuggerStepThrough]
    internal static unsafe void LanguageSupport_InitializeUninitializer(CrtImplementationDetails.LanguageSupport* support)
    {
        GcRoot_Assign((GcRootString*)support, "The C++ module failed to load during registration for the unload events.\n");
        // Registers OnDomainUnload so exit work runs when the module unloads.
        ModuleUninitializer_AddHandler(new EventHandler(OnDomainUnload));
    }

    internal static void InvokeAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Clears the startup flags so that a later load can initialise again. _cexit runs only when
    /// DefaultDomainInitializedNativeFromCctor shows it has not run yet.
    /// </summary>
    internal static unsafe int NativeExitCallback(void* cookie)
    {
        // The exit callback runs first; the flags are cleared after it.
        _exit_callback();
        DefaultDomainInitializedPerProcess = false;
        if (DefaultDomainInitializedNativeFromCctor)
        {
            _cexit();
            // Native startup is marked uninitialized again only on the path that called _cexit.
            __native_startup_state = __enative_startup_state.__uninitialized;
            DefaultDomainInitializedNativeFromCctor = false;
        }
        DefaultDomainInitializedNative = false;
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        // Interlocked.Exchange on ModuleUninitialized lets only the first unload run the exit work, and only once
        // ModuleInitialized shows initialisation happened. AllDomainsCount counts live initialisations, and the last one to
        // reach zero also runs LanguageSupport_UninitializeDefaultDomain.
        if (ModuleInitialized != 0 && Interlocked.Exchange(ref ModuleUninitialized, 1) == 0)
        {
            // The decrement happens before the exit callback, so whether this is the last domain
            // is fixed first.
            bool isLastDomain = Interlocked.Decrement(ref AllDomainsCount) == 0;
            _app_exit_callback();
            if (isLastDomain)
            {
                LanguageSupport_UninitializeDefaultDomain();
            }
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void LanguageSupport_Cleanup(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
    {
        try
        {
            bool isLastDomain = Interlocked.Decrement(ref AllDomainsCount) == 0;
            InvokeAppExitCallback();
            if (isLastDomain)
            {
                LanguageSupport_UninitializeDefaultDomain();
            }
        }
        catch (Exception ex)
        {
            ThrowModuleLoadExceptionHandlerException(innerException, ex);
        }
        catch
        {
            ThrowModuleLoadExceptionHandlerException(innerException, null);
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void LanguageSupport_Initialize(CrtImplementationDetails.LanguageSupport* support)
    {
        // Records whether the count was raised, so cleanup decrements only a count that this call
        // incremented.
        bool domainCountIncremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Sets the generic failure text; later stages replace it, so the catch blocks report
            // the last stage that began.
            GcRoot_Assign((GcRootString*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The empty try with the increment in its finally runs the increment and the flag
            // update in a constrained region, so they are not separated by an asynchronous
            // interruption.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref AllDomainsCount);
                domainCountIncremented = true;
            }
            LanguageSupport_InitializeCore(support);
        }
        catch (Exception ex)
        {
            if (domainCountIncremented)
            {
                LanguageSupport_Cleanup(support, ex);
            }
            // Reads the current message from the GC handle and throws a module load exception
            // carrying it and the cause.
            ThrowModuleLoadException(GcRoot_GetTarget((GcRootString*)support), ex);
        }
        catch
        {
            if (domainCountIncremented)
            {
                LanguageSupport_Cleanup(support, null);
            }
            ThrowModuleLoadException(GcRoot_GetTarget((GcRootString*)support), null);
        }
    }

    internal static unsafe CrtImplementationDetails.LanguageSupport* LanguageSupport_Construct(CrtImplementationDetails.LanguageSupport* support)
    {
        // The GC root sits at the start of the support structure, so constructing the structure
        // allocates its handle.
        GcRoot_Construct((GcRootString*)support);
        return support;
    }

    internal static unsafe void LanguageSupport_Destruct(CrtImplementationDetails.LanguageSupport* support)
    {
        GcRoot_Destruct((GcRootString*)support);
    }

    [DebuggerStepThrough]
    internal static unsafe GcRootString* GcRoot_Construct(GcRootString* gcRoot)
    {
        // Allocates a normal GC handle with a null target and stores its value as a 32-bit int in
        // the first field.
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *(int*)gcRoot = (int)handle;
        return gcRoot;
    }

    [DebuggerStepThrough]
    internal static unsafe void GcRoot_Destruct(GcRootString* gcRoot)
    {
        IntPtr handleValue = new IntPtr((*(int*)gcRoot));
        GCHandle handle = (GCHandle)handleValue;
        // Frees the handle and zeroes the field; the handle must have come from GcRoot_Construct.
        handle.Free();
        *(int*)gcRoot = default(int);
    }

    [DebuggerStepThrough]
    internal static unsafe GcRootString* GcRoot_Assign(GcRootString* gcRoot, string target)
    {
        IntPtr handleValue = new IntPtr((*(int*)gcRoot));
        GCHandle handle = (GCHandle)handleValue;
        // Replaces the handle's target with the new string; the handle value stored in the field
        // stays the same.
        handle.Target = target;
        return gcRoot;
    }
}
