/*
 * Thin wrappers over objects laid out at fixed byte offsets. Getters read fields at set offsets,
 * window helpers send messages to the handle stored at WndHandleOffset, and factory functions
 * allocate a fixed number of bytes, run a constructor and release the block if that constructor
 * throws. Several dialogs route control colouring and owner drawing through the application's
 * theme, and some open a fader window before closing. CChannel turns hue, luminance and saturation
 * on a 0 to 240 scale into a packed colour. The CDSPData routines share one layout (type at offset
 * 4, count at 8, an int at 12, sample rate at 16, a double buffer at 24), so an allocator must
 * fill those fields before the smoothing, peak and distortion routines read them.
 */
using System;

internal partial class Module1 {
    internal static unsafe int ConstructDialog(CDialog* cthis, uint nIDTemplate, CWnd* pParentWnd) {
        // Casts the id to 16 bits and then to a pointer, so the numeric template id travels
        // through the pointer-typed overload; an id above 65535 loses its high bits.
        return ConstructDialog(cthis, (sbyte*)(ushort)nIDTemplate, pParentWnd);
    }

    internal static unsafe ATL.CString* GetPathName(CDocument* cthis) {
        // Returns a pointer into the document at offset 36 rather than a new string, so writes
        // through it change the document's own field.
        return (ATL.CString*)((nint)cthis + 36);
    }

    internal static unsafe void SetRange(CProgressCtrl* cthis, short nLower, short nUpper) {
        // Packs both bounds into the last argument, with nUpper in the high 16 bits and nLower in
        // the low 16 bits; 0 and 100 give 100 << 16 = 6553600.
        SendMessageA(*(HWND__**)((nint)cthis + WndHandleOffset), 1025u, 0u, (ushort)nUpper << 16 | (ushort)nLower);
    }

    internal static unsafe int SetPos(CProgressCtrl* cthis, int nPos) {
        return SendMessageA(*(HWND__**)((nint)cthis + WndHandleOffset), 1026u, (uint)nPos, 0);
    }

    internal static unsafe double GetDspDocDouble(CDspDoc* cthis) {
        return *(double*)((nint)cthis + 160);
    }

    internal static unsafe int GetDspDocInt(CDspDoc* cthis) {
        return *(int*)((nint)cthis + DocChannelCountOffset);
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CCalDlg* cthis) {
        return CalDlgGetThisMessageMap();
    }

    internal static unsafe void Destruct(CCalibrationLevelInput* cthis) {
        DestructDialog((CDialog*)cthis);
    }

    internal static unsafe HBRUSH__* OnCtlColor(CCalDlg* cthis, CDC* pDC, CWnd* pWnd, uint nCtlColor) {
        // Colour choice goes to the theme held by the application object read from the module
        // state; nothing in the dialog itself is consulted.
        return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), pDC, pWnd, nCtlColor);
    }

    internal static unsafe void OnDrawItem(CCalDlg* cthis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct) {
        // The theme gets the first chance to draw the control, and the default window drawing runs
        // only when it returns false.
        if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), nIDCtl, lpDrawItemStruct)) {
            WndOnDrawItem((CWnd*)cthis, nIDCtl, lpDrawItemStruct);
        }
    }

    internal static unsafe CArchive* ReadInt(CArchive* cthis, int* value) {
        return ReadLong(cthis, value);
    }

    internal static unsafe ATL.CString* GetTitle(CDocument* cthis) {
        return (ATL.CString*)((nint)cthis + 32);
    }

    internal static unsafe CObject* CreateCalibration() {
        // Allocates 216 bytes; a null result skips the constructor and the function returns null.
        // If ConstructCalibration throws, constructed stays false and the finally block frees the
        // block through OperatorDelete before the exception moves on.
        CCalibration* memory = (CCalibration*)@new(216u);
        CCalibration* calibration = null;
        bool constructed = false;
        try {
            if (memory != null) {
                calibration = ConstructCalibration(memory);
            }
            constructed = true;
        } finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
            }
        }
        return (CObject*)calibration;
    }

    internal static unsafe CRuntimeClass* CalibrationGetBaseClass() {
        return ObjectGetThisClass();
    }

    internal static unsafe void DestructTempBuffer(ATL.CTempBuffer* cthis) {
        // The first field points either at inline storage starting at offset 4 or at a block
        // stored by AllocateHeap; only the second case is freed.
        if (*(nint*)cthis != (nint)cthis + 4) {
            FreeHeap(cthis);
        }
    }

    internal static unsafe bool NotEqual(ATL.CString* str1, ATL.CString* str2) {
        // True whenever Compare returns a nonzero result.
        return Compare(str1, GetString((ATL.CSimpleString*)str2)) != 0;
    }

    internal static unsafe void FreeHeap(ATL.CTempBuffer* cthis) {
        free(*(void**)cthis);
    }

    internal static unsafe void AllocateHeap(ATL.CTempBuffer* cthis, uint nBytes) {
        char* block = (char*)malloc(nBytes);
        if (block == null) {
            // A null malloc result goes to ThrowHResult before the buffer pointer at offset 0 is
            // written.
            ThrowHResult(-2147024882);
        }
        *(char**)cthis = block;
    }

    internal static unsafe CArchive* WriteString(CArchive* cthis, ATL.CString* str) {
        // Writes the length prefix first and then exactly that many raw characters, so a reader
        // must take the prefix before the body.
        AfxWriteStringLength(cthis, (uint)GetLength((ATL.CSimpleString*)str), 0);
        ArchiveWrite(cthis, GetString((ATL.CSimpleString*)str), (uint)GetLength((ATL.CSimpleString*)str));
        return cthis;
    }

    internal static unsafe void DoDataExchange(CCalibrationLevelInput* cthis, CDataExchange* pDX) {
        // Each level is bound to its control and then checked against the range -1e-06 to
        // 99.999999, so 0 is accepted and 100 is rejected.
        double* firstLevel = (double*)((nint)cthis + 120);
        DDX_Text(pDX, 14155, firstLevel);
        DDV_MinMaxDouble(pDX, firstLevel, -1e-06, 99.999999);
        double* secondLevel = (double*)((nint)cthis + 128);
        DDX_Text(pDX, 14156, secondLevel);
        DDV_MinMaxDouble(pDX, secondLevel, -1e-06, 99.999999);
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CCalibrationLevelInput* cthis) {
        return CalibrationLevelInputGetThisMessageMap();
    }

    internal static unsafe void OnOK(CCalibrationLevelInput* cthis) {
        // Before the dialog closes, a 104-byte fader is built over it; its fade time is the
        // application's stored time when the fade flag is nonzero and 0 otherwise. The fader
        // pointer is not kept here, and a throwing constructor frees the block as in
        // CreateCalibration.
        CFaderWnd* fader = (CFaderWnd*)@new(104u);
        bool constructed = false;
        try {
            if (fader != null) {
                uint fadeTime;
                CWinApp* app = *(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset);
                if (*(int*)((nint)app + AppFadeEnabledOffset) != 0) {
                    fadeTime = (uint)(*(int*)((nint)app + AppFadeTimeOffset));
                } else {
                    fadeTime = 0u;
                }
                ConstructFaderWnd(fader, (CWnd*)cthis, fadeTime, 255);
            }
            constructed = true;
        } finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            }
        }
        // The dialog is closed only after the fader has been set up.
        DialogOnOK((CDialog*)cthis);
    }

    internal static unsafe void OnCancel(CCalibrationLevelInput* cthis) {
        // Same fader setup as OnOK, followed by the cancel path.
        CFaderWnd* fader = (CFaderWnd*)@new(104u);
        bool constructed = false;
        try {
            if (fader != null) {
                uint fadeTime;
                CWinApp* app = *(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset);
                if (*(int*)((nint)app + AppFadeEnabledOffset) != 0) {
                    fadeTime = (uint)(*(int*)((nint)app + AppFadeTimeOffset));
                } else {
                    fadeTime = 0u;
                }
                ConstructFaderWnd(fader, (CWnd*)cthis, fadeTime, 255);
            }
            constructed = true;
        } finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            }
        }
        DialogOnCancel((CDialog*)cthis);
    }

    internal static unsafe HBRUSH__* OnCtlColor(CCalibrationLevelInput* cthis, CDC* pDC, CWnd* pWnd, uint nCtlColor) {
        return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), pDC, pWnd, nCtlColor);
    }

    internal static unsafe void OnDrawItem(CCalibrationLevelInput* cthis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct) {
        if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), nIDCtl, lpDrawItemStruct)) {
            WndOnDrawItem((CWnd*)cthis, nIDCtl, lpDrawItemStruct);
        }
    }

    internal static unsafe int CreateRectRegion(CRgn* cthis, tagRECT* lpRect) {
        // Attaches the handle returned by CreateRectRgnIndirect to this GDI object and returns the
        // result of the attach.
        return GdiObjectAttach((CGdiObject*)cthis, CreateRectRgnIndirect(lpRect));
    }

    internal static unsafe CObject* CreateChannel() {
        // Same allocation pattern as CreateCalibration, with 424 bytes.
        CChannel* memory = (CChannel*)@new(424u);
        CChannel* channel = null;
        bool constructed = false;
        try {
            if (memory != null) {
                channel = ConstructChannel(memory);
            }
            constructed = true;
        } finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
            }
        }
        return (CObject*)channel;
    }

    internal static unsafe CRuntimeClass* ChannelGetBaseClass() {
        return ObjectGetThisClass();
    }

    internal static unsafe int Round(CChannel* cthis, double dNumber)
    {
        // Rounds to nearest with ties going up, because the distance to the ceiling wins ties: 2.5
        // gives 3 and -2.5 gives -2.
        double dFloor = Math.Floor(dNumber);
        return Math.Ceiling(dNumber) - dNumber <= dNumber - dFloor
            ? (int)Math.Ceiling(dNumber)
            : (int)dFloor;
    }

    /// <summary>
    /// Hue is on a 0 to 240 scale, and only one period is subtracted above 240. The value ramps
    /// from lowerBound to upperBound over 0 to 40, holds upperBound up to 120, and falls back over
    /// 120 to 160.
    /// </summary>
    internal static unsafe ushort HueToRGB(CChannel* cthis, ushort lowerBound, ushort upperBound, ushort hue)
    {
        if (hue > 240)
        {
            hue = (ushort)(hue - 240);
        }

        if (hue < 40)
        {
            // The +20 rounds the division by 40. With lowerBound = 0, upperBound = 240 and hue 20,
            // this gives 120.
            return (ushort)(((upperBound - lowerBound) * hue + 20) / 40 + lowerBound);
        }
        else if (hue < 120)
        {
            return upperBound;
        }
        else if (hue < 160)
        {
            // Mirror of the rising ramp; with bounds 0 and 240, hue 140 gives (240 * 20 + 20) / 40
            // = 120.
            return (ushort)(((upperBound - lowerBound) * (160 - hue) + 20) / 40 + lowerBound);
        }
        else
        {
            return lowerBound;
        }
    }

    /// <summary>
    /// Produces three 0 to 255 channel values: the low byte comes from hue + 80, the next from hue,
    /// the third from hue - 80, and the top byte stays 0.
    /// </summary>
    internal static unsafe uint RgbHls(CChannel* cthis, ushort hue, ushort lum, ushort sat)
    {
        ushort redVal, greenVal, blueVal, lowerBound;

        if (sat == 0)
        {
            // With no saturation every channel is the same grey, scaled from 0..240 to 0..255 with
            // truncation; lum 240 gives 255 and lum 120 gives 127.
            greenVal = (ushort)((lum * 255) / 240);
            blueVal = greenVal;
            redVal = greenVal;
        }
        else
        {
            // lowerBound is 2 * lum - upperBound. With lum 120 and sat 240, upperBound is 240 and
            // lowerBound is 0.
            ushort upperBound = lum <= 120
                ? (ushort)(((sat + 240) * lum + 120) / 240)
                : (ushort)(lum - (lum * sat + 120) / 240 + sat);

            // For lum above 120, upperBound is lum + sat - lum * sat / 240 rounded; lum 180 and
            // sat 240 give 240, so lowerBound becomes 360 - 240 = 120.
            lowerBound = (ushort)((lum << 1) - upperBound);
            // Each HueToRGB result is on the 0..240 scale and is rescaled to 0..255 with rounding:
            // 240 gives 255 and 120 gives (30600 + 120) / 240 = 128.
            redVal = (ushort)((HueToRGB(cthis, lowerBound, upperBound, (ushort)(hue + 80)) * 255 + 120) / 240);
            blueVal = (ushort)((HueToRGB(cthis, lowerBound, upperBound, hue) * 255 + 120) / 240);
            greenVal = (ushort)((HueToRGB(cthis, lowerBound, upperBound, (ushort)(hue - 80)) * 255 + 120) / 240);
        }

        // Puts greenVal in bits 16 to 23, blueVal in bits 8 to 15 and redVal in bits 0 to 7, each
        // cut to one byte first.
        return ((uint)(byte)greenVal << 8 | (byte)blueVal) << 8 | (byte)redVal;
    }

    internal static unsafe CRuntimeClass* ChannelListGetBaseClass() {
        return ObjectGetThisClass();
    }

    internal static unsafe int AllocNewChannels(CChannelList* cthis, int iChans) {
        // Builds iChans channels in order and appends each to the list at offset 4. A null
        // allocation returns 0 at once and leaves the channels already added in the list;
        // finishing the loop returns 1, including when iChans is zero or negative.
        for (int index = 0; index < iChans; index++) {
            CChannel* memory = (CChannel*)@new(424u);
            CChannel* channel = null;
            bool constructed = false;
            try {
                if (memory != null) {
                    channel = ConstructChannel(memory);
                }
                constructed = true;
            } finally {
                if (!constructed) {
                    ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
                }
            }
            if (channel == null) {
                return 0;
            }
            ObListAddTail((CObList*)((nint)cthis + 4), (CObject*)channel);
        }
        return 1;
    }

    internal static unsafe CChannel* GetChannelAt(CChannelList* cthis, int iIndex) {
        // The list node keeps its element pointer at offset 8; an index outside the list gives a
        // null position and so a null result.
        __POSITION* position = ObListFindIndex((CObList*)((nint)cthis + 4), iIndex);
        if (position != null) {
            return *(CChannel**)((nint)position + 8);
        }
        return null;
    }

    internal static unsafe CRuntimeClass* ComplexGetBaseClass() {
        return ObjectGetThisClass();
    }

    /// <summary>
    /// Copies the real part at offset 8 and the imaginary part at offset 16 from source.
    /// </summary>
    internal static unsafe CComplex* ConstructCComplex(CComplex* cthis, CComplex* source) {
        *(double*)((nint)cthis + 8) = *(double*)((nint)source + 8);
        *(double*)((nint)cthis + 16) = *(double*)((nint)source + 16);
        return cthis;
    }

    /// <summary>
    /// Takes the real part from realValue and sets the imaginary part to 0.
    /// </summary>
    internal static unsafe CComplex* ConstructCComplex(CComplex* cthis, double* realValue) {
        *(double*)((nint)cthis + 8) = *realValue;
        *(double*)((nint)cthis + 16) = 0d;
        return cthis;
    }

    internal static unsafe double GetMagnitude(CComplex* cthis) {
        double imaginary = *(double*)((nint)cthis + 16);
        double real = *(double*)((nint)cthis + 8);
        // Modulus of the complex value; real 3 and imaginary 4 give 5.
        return Math.Sqrt(real * real + imaginary * imaginary);
    }

    internal static unsafe double GetPhase(CComplex* cthis) {
        // Multiplies the atan2 result, in radians between -π and π, by about 180/π to give
        // degrees; real 0 and imaginary 1 give 90.
        return Math.Atan2(*(double*)((nint)cthis + 16), *(double*)((nint)cthis + 8)) * 57.29577951308;
    }

    internal static unsafe double GetRealPart(CComplex* cthis) {
        return *(double*)((nint)cthis + 8);
    }

    internal static unsafe CRuntimeClass* ControlBarsGetBaseClass() {
        return ControlBarsParentGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CControlBars* cthis) {
        return ControlBarsGetThisMessageMap();
    }

    internal static unsafe HBRUSH__* OnCtlColor(CControlBars* cthis, CDC* pDC, CWnd* pWnd, uint nCtlColor) {
        AfxGetModuleState();
        return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), pDC, pWnd, nCtlColor);
    }

    internal static unsafe void OnDrawItem(CControlBars* cthis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct) {
        if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), nIDCtl, lpDrawItemStruct)) {
            WndOnDrawItem((CWnd*)cthis, nIDCtl, lpDrawItemStruct);
        }
    }

    /// <summary>
    /// A null brush passes a null brush handle; otherwise the handle is read from offset 4 of the
    /// brush, and the device context handle likewise from offset 4 of the CDC.
    /// </summary>
    internal static unsafe void FrameRect(CDC* cthis, tagRECT* lpRect, CBrush* pBrush) {
        void* brushHandle;
        if (pBrush == null) {
            brushHandle = null;
        } else {
            brushHandle = *(void**)((nint)pBrush + 4);
        }
        FrameRect(*(HDC__**)((nint)cthis + 4), lpRect, (HBRUSH__*)brushHandle);
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(BXCoolBtn* cthis) {
        return CoolBtnGetThisMessageMap();
    }

    /// <summary>
    /// Stores the parent window at offset 148 and the id at offset 152 before creating the button,
    /// and adds fixed style bits to dwStyle.
    /// </summary>
    internal static unsafe int Create(BXCoolBtn* cthis, sbyte* lpszCaption, uint dwStyle, tagRECT* rect, CWnd* pParentWnd, uint nID) {
        *(CWnd**)((nint)cthis + 148) = pParentWnd;
        *(int*)((nint)cthis + 152) = (int)nID;
        return ButtonCreate((CButton*)cthis, lpszCaption, dwStyle | 11u, rect, pParentWnd, nID);
    }

    internal static unsafe void OnSetFocus(BXCoolBtn* cthis, CWnd* pOldWnd) {
        WndOnSetFocus((CWnd*)cthis, pOldWnd);
        // Invalidates the whole client area with erasing requested, so the button is redrawn after
        // the focus change.
        InvalidateRect(*(HWND__**)((nint)cthis + WndHandleOffset), null, 1);
    }

    internal static unsafe void OnMouseLeave(BXCoolBtn* cthis) {
        WndOnMouseLeave((CWnd*)cthis);
        InvalidateRect(*(HWND__**)((nint)cthis + WndHandleOffset), null, 1);
    }

    internal static unsafe int OnEraseBkgnd(BXCoolBtn* cthis, CDC* pDC) {
        // Returning 1 reports the background as erased without drawing anything.
        return 1;
    }

    internal static unsafe void RemoveAll(CStringArray* cthis) {
        // Setting the size to 0 empties the array; -1 leaves the grow-by setting as it is.
        StringArraySetSize(cthis, 0, -1);
    }

    internal static unsafe ATL.CString* GetAt(CStringArray* cthis, int nIndex) {
        if (nIndex >= 0 && nIndex < *(int*)((nint)cthis + 8)) {
            // Valid indexes run from 0 to size - 1, with the size at offset 8 and the element
            // array at offset 4 and elements 4 bytes apart; any other index goes to
            // AfxThrowInvalidArgException.
            return (ATL.CString*)(nIndex * 4 + *(nint*)((nint)cthis + 4));
        }
        AfxThrowInvalidArgException();
        return null;
    }

    internal static unsafe int Add(CStringArray* cthis, sbyte* newElement) {
        // Appends at the current size through SetAtGrow and returns that old size as the new
        // element's index, so an empty array returns 0.
        int index = *(int*)((nint)cthis + 8);
        StringArraySetAtGrow(cthis, index, newElement);
        return index;
    }

    internal static unsafe int Add(CStringArray* cthis, ATL.CString* newElement) {
        int index = *(int*)((nint)cthis + 8);
        StringArraySetAtGrow(cthis, index, newElement);
        return index;
    }

    internal static unsafe int GetCurSel(CComboBox* cthis) {
        return SendMessageA(*(HWND__**)((nint)cthis + WndHandleOffset), 327u, 0u, 0);
    }

    internal static unsafe CObject* CreateDataLoggerView() {
        // Same allocation pattern as CreateCalibration, with 1624 bytes.
        CDataLoggerView* memory = (CDataLoggerView*)@new(1624u);
        CDataLoggerView* view = null;
        bool constructed = false;
        try {
            if (memory != null) {
                view = ConstructDataLoggerView(memory);
            }
            constructed = true;
        } finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
            }
        }
        return (CObject*)view;
    }

    internal static unsafe CRuntimeClass* DataLoggerViewGetBaseClass() {
        return DspViewGetThisClass();
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CDataLoggerView* cthis) {
        return DataLoggerViewGetThisMessageMap();
    }

    internal static unsafe int OnPreparePrinting(CDataLoggerView* cthis) {
        // Returns 1 without any printing setup.
        return 1;
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CDspApp* cthis) {
        return DspAppGetThisMessageMap();
    }

    internal static unsafe void Destruct(TypedPtrArray* cthis) {
        DestructPtrArray((CPtrArray*)cthis);
    }

    internal static unsafe void Destruct(CPrintSystemDialog* cthis) {
        DestructDialog((CDialog*)cthis);
    }

    internal static unsafe void Destruct(CPrintDialog* cthis) {
        DestructDialog((CDialog*)cthis);
    }

    internal static unsafe void Destruct(COptionsThemesDlg* cthis) {
        DestructDialog((CDialog*)cthis);
    }

    internal static unsafe void Destruct(CAboutDlg* cthis) {
        DestructDialog((CDialog*)cthis);
    }

    internal static unsafe void DoDataExchange(CAboutDlg* cthis, CDataExchange* pDX) {
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CAboutDlg* cthis) {
        return AboutDlgGetThisMessageMap();
    }

    internal static unsafe HBRUSH__* OnCtlColor(CAboutDlg* cthis, CDC* pDC, CWnd* pWnd, uint nCtlColor) {
        return ThemeCtlColor(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), pDC, pWnd, nCtlColor);
    }

    internal static unsafe void OnDrawItem(CAboutDlg* cthis, int nIDCtl, tagDRAWITEMSTRUCT* lpDrawItemStruct) {
        if (!ThemeDrawItem(*(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset), nIDCtl, lpDrawItemStruct)) {
            WndOnDrawItem((CWnd*)cthis, nIDCtl, lpDrawItemStruct);
        }
    }

    internal static unsafe int PreTranslateMessage(CDspApp* cthis, tagMSG* pMsg) {
        // HandleAppMessage sees each message first; a nonzero result marks it handled and skips
        // the thread's default translation.
        if (HandleAppMessage(pMsg) != 0) {
            return 1;
        }
        return WinThreadPreTranslateMessage((CWinThread*)cthis, pMsg);
    }

    internal static unsafe void OnOK(CAboutDlg* cthis) {
        // Same fader setup as the level-input dialog's OnOK.
        CFaderWnd* fader = (CFaderWnd*)@new(104u);
        bool constructed = false;
        try {
            if (fader != null) {
                uint fadeTime;
                CWinApp* app = *(CWinApp**)((nint)AfxGetModuleState() + ModuleStateAppOffset);
                if (*(int*)((nint)app + AppFadeEnabledOffset) != 0) {
                    fadeTime = (uint)(*(int*)((nint)app + AppFadeTimeOffset));
                } else {
                    fadeTime = 0u;
                }
                ConstructFaderWnd(fader, (CWnd*)cthis, fadeTime, 255);
            }
            constructed = true;
        } finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), fader);
            }
        }
        DialogOnOK((CDialog*)cthis);
    }

    internal static unsafe double GetSampRate(CDSPData* cthis) {
        return *(double*)((nint)cthis + 16);
    }

    internal static unsafe CRuntimeClass* DspDataGetBaseClass() {
        return ObjectGetThisClass();
    }

    /// <summary>
    /// Frees any existing buffer, then allocates and zero-fills lNumElements doubles only for types
    /// 1 and 2. Count, type, a 0 at offset 12 and a sample rate of 96000 are written in every case,
    /// even when no buffer was made. The return is the number of zeroed elements, 0 when allocation
    /// fails or the count is not positive.
    /// </summary>
    internal static unsafe int AllocData(CDSPData* cthis, int lNumElements, int iType) {
        void* oldBuffer = *(void**)((nint)cthis + 24);
        if (oldBuffer != null) {
            FreeBlock(oldBuffer);
            *(void**)((nint)cthis + 24) = null;
        }
        int allocated = 0;
        if (iType > 0 && iType <= 2) {
            // Counts up to 536870911 keep count * 8 inside uint; larger counts, and negative ones
            // cast to uint, request uint.MaxValue bytes instead of a wrapped small size.
            uint byteCount = (uint)lNumElements <= 536870911u ? (uint)(lNumElements << 3) : uint.MaxValue;
            double* buffer = (double*)AllocateBlock(byteCount);
            *(double**)((nint)cthis + 24) = buffer;
            if (buffer != null && 0 < lNumElements) {
                allocated = lNumElements;
                for (int index = 0; index < lNumElements; index++) {
                    buffer[index] = 0d;
                }
            }
        }
        *(int*)((nint)cthis + 8) = lNumElements;
        *(int*)((nint)cthis + 12) = 0;
        *(double*)((nint)cthis + 16) = 96000d;
        *(int*)((nint)cthis + 4) = iType;
        return allocated;
    }

    /// <summary>
    /// Takes the sample rate from the caller. The pointer at offset 24 is written even when
    /// allocation fails, while type, count, rate and offset 12 change only on success.
    /// </summary>
    internal static unsafe bool AllocNewData(CDSPData* cthis, int iType, int lSize, double dSampRate) {
        if (iType > 0 && iType <= 2) {
            uint byteCount = (uint)lSize <= 536870911u ? (uint)(lSize << 3) : uint.MaxValue;
            double* buffer = (double*)AllocateBlock(byteCount);
            *(double**)((nint)cthis + 24) = buffer;
            if (buffer != null) {
                for (int index = 0; index < lSize; index++) {
                    buffer[index] = 0d;
                }
                *(int*)((nint)cthis + 4) = iType;
                *(int*)((nint)cthis + 8) = lSize;
                *(double*)((nint)cthis + 16) = dSampRate;
                *(int*)((nint)cthis + 12) = 0;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes type, count and sample rate from the source and makes a zero-filled buffer of the
    /// source's size; the source's sample values are not copied here, as Dup does that.
    /// </summary>
    internal static unsafe bool CopyDataIn(CDSPData* cthis, CDSPData* pSrcCDSPData) {
        int sourceType = *(int*)((nint)pSrcCDSPData + 4);
        if (sourceType > 0 && sourceType <= 2) {
            uint sourceCount = (uint)(*(int*)((nint)pSrcCDSPData + 8));
            double* buffer = (double*)AllocateBlock(sourceCount <= 536870911u ? sourceCount << 3 : uint.MaxValue);
            *(double**)((nint)cthis + 24) = buffer;
            if (buffer != null) {
                for (int index = 0; index < *(int*)((nint)pSrcCDSPData + 8); index++) {
                    buffer[index] = 0d;
                }
                *(int*)((nint)cthis + 4) = *(int*)((nint)pSrcCDSPData + 4);
                *(int*)((nint)cthis + 8) = *(int*)((nint)pSrcCDSPData + 8);
                *(double*)((nint)cthis + 16) = *(double*)((nint)pSrcCDSPData + 16);
                *(int*)((nint)cthis + 12) = 0;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copies sample values and rate only when both objects already have the same type and count
    /// and the type is 1 or 2; afterwards offset 12 holds the number of elements copied. No buffer
    /// is allocated here, so both must be set up beforehand.
    /// </summary>
    internal static unsafe bool Dup(CDSPData* cthis, CDSPData* srcCDSPData) {
        int type = *(int*)((nint)cthis + 4);
        if (type == *(int*)((nint)srcCDSPData + 4)) {
            int count = *(int*)((nint)cthis + 8);
            if (count == *(int*)((nint)srcCDSPData + 8)) {
                if (type == 1 || type == 2) {
                    double* source = *(double**)((nint)srcCDSPData + 24);
                    double* target = *(double**)((nint)cthis + 24);
                    int index = 0;
                    for (; index < *(int*)((nint)cthis + 8); index++) {
                        target[index] = source[index];
                    }
                    *(double*)((nint)cthis + 16) = *(double*)((nint)srcCDSPData + 16);
                    *(int*)((nint)cthis + 12) = index;
                    return true;
                }
            }
        }
        return false;
    }

    internal static unsafe bool IsByTypeEqual(CDSPData* cthis, CDSPData* pSrcCDSPData) {
        return *(int*)((nint)cthis + 4) == *(int*)((nint)pSrcCDSPData + 4);
    }

    internal static unsafe bool IsBySizeEqual(CDSPData* cthis, CDSPData* pSrcCDSPData) {
        return *(int*)((nint)cthis + 8) == *(int*)((nint)pSrcCDSPData + 8);
    }

    internal static unsafe bool IsBySampRateEqual(CDSPData* cthis, CDSPData* pSrcCDSPData) {
        // Exact floating-point comparison, so rates that differ only by rounding count as
        // different.
        if (*(double*)((nint)cthis + 16) != *(double*)((nint)pSrcCDSPData + 16)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Compares type, count and sample rate in that order; the sample values are not compared.
    /// </summary>
    internal static unsafe bool IsEqual(CDSPData* cthis, CDSPData* pSrcCDSPData) {
        if (*(int*)((nint)cthis + 4) != *(int*)((nint)pSrcCDSPData + 4)) {
            return false;
        }
        if (*(int*)((nint)cthis + 8) != *(int*)((nint)pSrcCDSPData + 8)) {
            return false;
        }
        if (*(double*)((nint)cthis + 16) != *(double*)((nint)pSrcCDSPData + 16)) {
            return false;
        }
        return true;
    }

    internal static unsafe int Invert(CDSPData* cthis) {
        double* values = *(double**)((nint)cthis + 24);
        int index = 0;
        for (; index < *(int*)((nint)cthis + 8); index++) {
            values[index] = -values[index];
        }
        // Returns the number of values negated, 0 for a zero or negative count.
        return index;
    }

    internal static unsafe double RunningAvg_n(CDSPData* cthis, double* pInData, double* pAvgData, int iRecNum, int iTotRec) {
        // The first record is returned unchanged. Middle records move the average by (input -
        // average) / PowInt(2, k), where k is the truncated Math.Log(iRecNum / Math.Log(2)) *
        // 1.44269; iRecNum 2 gives k = 1 and iRecNum 4 gives k = 2. Any other iRecNum, including
        // iTotRec itself, divides by iTotRec.
        if (iRecNum == 1) {
            return *pInData;
        }
        if (iRecNum > 1 && iRecNum < iTotRec) {
            return (*pInData - *pAvgData) / PowInt(2d, (int)(Math.Log(iRecNum / Math.Log(2d)) * 1.44269)) + *pAvgData;
        }
        return (*pInData - *pAvgData) / iTotRec + *pAvgData;
    }

    internal static unsafe bool SmtDataByAvWndw(CDSPData* cthis, int iFilterWidth) {
        // A negative width fails, and width 0 succeeds without changing the data.
        if (iFilterWidth < 0) {
            return false;
        }
        if (iFilterWidth < 1) {
            return true;
        }
        double* values = *(double**)((nint)cthis + 24);
        uint count = (uint)(*(int*)((nint)cthis + 8));
        // The smoothed copy holds the full count; if it cannot be allocated the data is left as it
        // was.
        double* smoothed = (double*)AllocateBlock(count <= 536870911u ? count << 3 : uint.MaxValue);
        if (smoothed == null) {
            return false;
        }
        for (int index = 0; index < iFilterWidth; index++) {
            smoothed[index] = values[index];
        }
        // Each window spans start to start + 2 * width and averages those 2 * width + 1 samples
        // into its centre. With width 2 and 10 samples, positions 0, 1, 8 and 9 keep their values
        // and positions 2 to 7 get the mean of the five samples around them.
        int windowEnd = iFilterWidth * 2;
        double divisor = windowEnd + 1;
        for (int start = 0; start + iFilterWidth < *(int*)((nint)cthis + 8) - iFilterWidth; start++, windowEnd++) {
            double sum = 0d;
            for (int sample = start; sample <= windowEnd; sample++) {
                sum = values[sample] + sum;
            }
            smoothed[start + iFilterWidth] = sum / divisor;
        }
        int total = *(int*)((nint)cthis + 8);
        for (int index = total - iFilterWidth; index < *(int*)((nint)cthis + 8); index++) {
            smoothed[index] = values[index];
        }
        // Values are written back only after every average is computed, so each window reads
        // unsmoothed input.
        for (int index = 0; index < *(int*)((nint)cthis + 8); index++) {
            values[index] = smoothed[index];
        }
        FreeBlock(smoothed);
        return true;
    }

    internal static unsafe int MaxValueIndex(CDSPData* cthis) {
        int maxIndex = 0;
        // The search starts at the smallest positive normal double, so only values above it can
        // win, and index 0 is returned if none does. Only the first half of the buffer is scanned,
        // and ties keep the earliest index.
        double maxValue = 2.2250738585072014e-308;
        double* values = *(double**)((nint)cthis + 24);
        int half = *(int*)((nint)cthis + 8) / 2;
        for (int index = 0; index < half; index++) {
            if (values[index] > maxValue) {
                maxIndex = index;
                maxValue = values[index];
            }
        }
        return maxIndex;
    }

    internal static unsafe int HarmonicPeakIndex(CDSPData* cthis, int iHarmonic) {
        int maxIndex = 0;
        double maxValue = 2.2250738585072014e-308;
        double* values = *(double**)((nint)cthis + 24);
        int half = *(int*)((nint)cthis + 8) / 2;
        for (int index = 0; index < half; index++) {
            // Same scan as MaxValueIndex, except that the bin equal to iHarmonic is never chosen.
            if (values[index] > maxValue && index != iHarmonic) {
                maxIndex = index;
                maxValue = values[index];
            }
        }
        return maxIndex;
    }

    internal static unsafe int FundFreqIndex(CDSPData* cthis, double dRefFreq) {
        int count = *(int*)((nint)cthis + 8);
        // Bin width is sample rate / count; the index is capped at count / 2 (integer division),
        // raised to 0 when negative or NaN, then rounded with ties up. At 96000 Hz and 1024 points
        // a bin is 93.75 Hz, so 1000 Hz maps to 10.67 and returns 11.
        double binWidth = *(double*)((nint)cthis + 16) / count;
        double index = dRefFreq / binWidth < count / 2 ? dRefFreq / binWidth : count / 2;
        if (!(index > 0d)) {
            index = 0d;
        }
        double lower = Math.Floor(index);
        return Math.Ceiling(index) - index <= index - lower
            ? (int)Math.Ceiling(index)
            : (int)lower;
    }

    internal static unsafe double DistortionSignalLevel(CDSPData* cthis, double dFreq, int iHarm) {
        int fundIndex;
        // A zero frequency falls back to the largest bin in the first half; otherwise the
        // frequency becomes a bin with the same rounding as FundFreqIndex but without its cap.
        if (dFreq == 0d) {
            fundIndex = MaxValueIndex(cthis);
        } else {
            double bin = dFreq / (*(double*)((nint)cthis + 16) / *(int*)((nint)cthis + 8));
            double lower = Math.Floor(bin);
            if (Math.Ceiling(bin) - bin <= bin - lower) {
                fundIndex = (int)Math.Ceiling(bin);
            } else {
                fundIndex = (int)lower;
            }
        }
        double* values = *(double**)((nint)cthis + 24);
        // Returns the harmonic bin as a percentage of the fundamental bin; with the fundamental at
        // 11 and iHarm 3, bin 33 is divided by bin 11 and multiplied by 100.
        return values[fundIndex * iHarm] / values[fundIndex] * 100d;
    }

    internal static unsafe double DistortionTHD(CDSPData* cthis, double dRefFreq) {
        int fundIndex;
        if (dRefFreq == 0d) {
            fundIndex = MaxValueIndex(cthis);
        } else {
            double bin = dRefFreq / (*(double*)((nint)cthis + 16) / *(int*)((nint)cthis + 8));
            double lower = Math.Floor(bin);
            if (Math.Ceiling(bin) - bin <= bin - lower) {
                fundIndex = (int)Math.Ceiling(bin);
            } else {
                fundIndex = (int)lower;
            }
        }
        double sum = 0d;
        double* values = *(double**)((nint)cthis + 24);
        // Sums the squares of bins 2f, 3f and so on below count / 2, stepping by f; a fundamental
        // of 1 starts at bin 2 and a fundamental of 0 at bin 1, both stepping by 1. With f = 11
        // and 1024 points the bins are 22, 33, up to 506.
        int firstHarmonic = fundIndex * 2 > 1 ? fundIndex * 2 : 1;
        double half = *(int*)((nint)cthis + 8) * 0.5;
        int step = fundIndex > 1 ? fundIndex : 1;
        for (int index = firstHarmonic; index < half; index += step) {
            double harmonic = values[index];
            sum = harmonic * harmonic + sum;
        }
        // The root of that sum over the fundamental bin, times 100, gives the distortion as a
        // percentage of the fundamental.
        return Math.Sqrt(sum) / values[fundIndex] * 100d;
    }
}
