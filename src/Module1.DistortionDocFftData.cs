/*
 * Computes distortion percentages (THD and second- to fourth-order intermodulation) from a
 * magnitude spectrum held in a CDSPData block, and supplies thin accessors for archives, documents
 * and a three-part FFT data container. Every CDSPData access uses fixed offsets: an int type at
 * +4, an int element count at +8, an int used count at +12, a double sample rate at +16 and a
 * pointer to the double values at +24. A CDSPFFTData holds pointers to time, frequency and phase
 * CDSPData objects at +4, +8 and +12, and their raw value arrays at +16, +20 and +24. Most
 * container methods read the type from the time object: type 1 works on all three parts, and type
 * 2 works on frequency and phase only.
 */
using System;

internal partial class Module1
{
    /// <summary>
    /// Returns the root of the summed squared magnitudes of every bin below half the size except
    /// the fundamental, divided by the fundamental's magnitude, as a percentage. Bin 0 is included
    /// in the sum.
    /// </summary>
    internal unsafe static double CalcThd(CDSPData* data, double dRefFreq)
    {
        int fundamentalBin;
        // A zero reference frequency lets MaxValueIndex choose the fundamental bin; any other
        // value is converted to the nearest bin.
        if (dRefFreq == 0.0) {
            fundamentalBin = MaxValueIndex(data);
        }
        else {
            // Bin width is sample rate divided by size. At 48000 Hz and 1024 points the width is
            // 46.875 Hz, so 1000 Hz gives 21.33.
            double binPosition = dRefFreq / (*(double*)((IntPtr)data + 16) / *(int*)((IntPtr)data + 8));
            double lowerBin = Math.Floor(binPosition);
            // Rounds to the nearest bin, and an exact half goes up. For 21.33 the ceiling is 0.67
            // away and the floor 0.33 away, so bin 21 is chosen.
            if (Math.Ceiling(binPosition) - binPosition <= binPosition - lowerBin) {
                fundamentalBin = (int)Math.Ceiling(binPosition);
            }
            else {
                fundamentalBin = (int)lowerBin;
            }
        }
        double sum = 0.0;
        double* spectrum = *(double**)((IntPtr)data + 24);
        int bin = 0;
        // With 1024 points this is 512.0, so bins 0 to 511 are summed. A size of zero skips the
        // loop, but the division by the fundamental's magnitude still runs.
        double halfSize = *(int*)((IntPtr)data + 8) * 0.5;
        if (0.0 < halfSize) {
            do {
                if (bin != fundamentalBin) {
                    sum = PowInt(spectrum[bin], 2) + sum;
                }
                bin++;
            }
            while (bin < halfSize);
        }
        return Math.Sqrt(sum) / spectrum[fundamentalBin] * 100.0;
    }

    /// <summary>
    /// Measures second-order intermodulation. It flags the bins of f1+f2, |f1-f2|, 2f1 and 2f2,
    /// sums the squared magnitudes of the flagged bins below half the size, and divides the root of
    /// that sum by the root of the two tones' combined power.
    /// </summary>
    internal unsafe static double CalcImd2(CDSPData* data, double dFreq1, double dFreq2)
    {
        double freq1 = dFreq1;
        double freq2 = dFreq2;
        // One flag per bin, cleared by the loop below. The block is released by FreeBlock before
        // the tone powers are read.
        bool* isProduct = (bool*)AllocateBlock((uint)*(int*)((IntPtr)data + 8));
        for (int index = 0; index < *(int*)((IntPtr)data + 8); index++) {
            isProduct[index] = false;
        }
        // If either frequency is zero, both are replaced by values derived from the spectrum, so a
        // single given frequency is discarded.
        if (dFreq1 == 0.0 || dFreq2 == 0.0) {
            double* peakSearch = *(double**)((IntPtr)data + 24);
            int size = *(int*)((IntPtr)data + 8);
            int halfSize = size / 2;
            int firstPeakBin = 0;
            // The scan starts from a tiny positive value, so only bins above it can win. If none
            // does, bin 0 is kept and freq1 becomes 0.
            double firstPeak = 2.2250738585072014E-308;
            for (int bin = 0; bin < halfSize; bin++) {
                if (peakSearch[bin] > firstPeak) {
                    firstPeakBin = bin;
                    firstPeak = peakSearch[bin];
                }
            }
            // Bin width in Hz. A peak at bin 21 with 46.875 Hz bins gives freq1 = 984.375.
            double binWidth = *(double*)((IntPtr)data + 16) / size;
            freq1 = firstPeakBin * binWidth;
            int secondPeakBin = 0;
            double secondPeak = 2.2250738585072014E-308;
            // A second scan over the same range, whose winning bin is passed to HarmonicPeakIndex
            // to derive freq2.
            for (int bin = 0; bin < halfSize; bin++) {
                if (peakSearch[bin] > secondPeak) {
                    secondPeakBin = bin;
                    secondPeak = peakSearch[bin];
                }
            }
            freq2 = HarmonicPeakIndex(data, secondPeakBin) * binWidth;
        }
        // Each product frequency is mapped to a bin through FundFreqIndex. Products that land on
        // the same bin set the same flag, so that bin is counted once.
        isProduct[FundFreqIndex(data, Math.Abs(freq2 + freq1))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1 - freq2))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1 * 2.0))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq2 * 2.0))] = true;
        // The tone bins are cleared after all products are marked, so a product that falls on a
        // tone bin never adds the tone itself to the distortion sum.
        isProduct[FundFreqIndex(data, freq1)] = false;
        isProduct[FundFreqIndex(data, freq2)] = false;
        double* spectrum = *(double**)((IntPtr)data + 24);
        double sum = 0.0;
        int spectrumBin = 0;
        double halfLength = *(int*)((IntPtr)data + 8) * 0.5;
        if (0.0 < halfLength) {
            do {
                if (isProduct[spectrumBin]) {
                    sum = PowInt(spectrum[spectrumBin], 2) + sum;
                }
                spectrumBin++;
            }
            while (spectrumBin < halfLength);
        }
        // Only the flag block is freed here. The spectrum belongs to data and is still read below.
        if (isProduct != null) {
            FreeBlock(isProduct);
        }
        double tone1Power = PowInt(spectrum[FundFreqIndex(data, freq1)], 2);
        double tone2Power = PowInt(spectrum[FundFreqIndex(data, freq2)], 2);
        // The root of the summed product powers over the root of the summed tone powers.
        // Products totalling 0.01 in amplitude with two tones of 1.0 give 0.01 / sqrt(2) * 100.
        return Math.Sqrt(sum) / Math.Sqrt(tone2Power + tone1Power) * 100.0;
    }

    /// <summary>
    /// Measures third-order intermodulation in the same way as CalcImd2, but flags 3f1, 3f2, 2f1±f2
    /// and f1±2f2 (as absolute values).
    /// </summary>
    internal unsafe static double CalcImd3(CDSPData* data, double dFreq1, double dFreq2)
    {
        double freq1 = dFreq1;
        double freq2 = dFreq2;
        bool* isProduct = (bool*)AllocateBlock((uint)*(int*)((IntPtr)data + 8));
        for (int index = 0; index < *(int*)((IntPtr)data + 8); index++) {
            isProduct[index] = false;
        }
        if (dFreq1 == 0.0 || dFreq2 == 0.0) {
            double* peakSearch = *(double**)((IntPtr)data + 24);
            int size = *(int*)((IntPtr)data + 8);
            int halfSize = size / 2;
            int firstPeakBin = 0;
            double firstPeak = 2.2250738585072014E-308;
            for (int bin = 0; bin < halfSize; bin++) {
                if (peakSearch[bin] > firstPeak) {
                    firstPeakBin = bin;
                    firstPeak = peakSearch[bin];
                }
            }
            double binWidth = *(double*)((IntPtr)data + 16) / size;
            freq1 = firstPeakBin * binWidth;
            int secondPeakBin = 0;
            double secondPeak = 2.2250738585072014E-308;
            for (int bin = 0; bin < halfSize; bin++) {
                if (peakSearch[bin] > secondPeak) {
                    secondPeakBin = bin;
                    secondPeak = peakSearch[bin];
                }
            }
            freq2 = HarmonicPeakIndex(data, secondPeakBin) * binWidth;
        }
        // With f1 = 1000 and f2 = 1200 the flagged frequencies are 3600, 3400, 1400, 3200, 800 and
        // 3000 Hz.
        isProduct[FundFreqIndex(data, Math.Abs(freq2 * 3.0))] = true;
        double freq2Double = freq2 * 2.0;
        isProduct[FundFreqIndex(data, Math.Abs(freq2Double + freq1))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1 - freq2Double))] = true;
        double freq1Double = freq1 * 2.0;
        isProduct[FundFreqIndex(data, Math.Abs(freq1Double + freq2))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1Double - freq2))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1 * 3.0))] = true;
        // Clearing the tone bins last keeps the tones out of the sum even if a product coincides
        // with them.
        isProduct[FundFreqIndex(data, freq1)] = false;
        isProduct[FundFreqIndex(data, freq2)] = false;
        double* spectrum = *(double**)((IntPtr)data + 24);
        double sum = 0.0;
        int spectrumBin = 0;
        double halfLength = *(int*)((IntPtr)data + 8) * 0.5;
        if (0.0 < halfLength) {
            do {
                if (isProduct[spectrumBin]) {
                    sum = PowInt(spectrum[spectrumBin], 2) + sum;
                }
                spectrumBin++;
            }
            while (spectrumBin < halfLength);
        }
        if (isProduct != null) {
            FreeBlock(isProduct);
        }
        double tone1Power = PowInt(spectrum[FundFreqIndex(data, freq1)], 2);
        double tone2Power = PowInt(spectrum[FundFreqIndex(data, freq2)], 2);
        // Same ratio as the other orders: root of product power over root of tone power, times
        // 100.
        return Math.Sqrt(sum) / Math.Sqrt(tone2Power + tone1Power) * 100.0;
    }

    /// <summary>
    /// Measures fourth-order intermodulation in the same way as CalcImd2, flagging 4f1, 4f2,
    /// 3f1±f2, 2f1±2f2 and f1±3f2.
    /// </summary>
    internal unsafe static double CalcImd4(CDSPData* data, double dFreq1, double dFreq2)
    {
        double freq1 = dFreq1;
        double freq2 = dFreq2;
        bool* isProduct = (bool*)AllocateBlock((uint)*(int*)((IntPtr)data + 8));
        for (int index = 0; index < *(int*)((IntPtr)data + 8); index++) {
            isProduct[index] = false;
        }
        if (dFreq1 == 0.0 || dFreq2 == 0.0) {
            double* peakSearch = *(double**)((IntPtr)data + 24);
            int size = *(int*)((IntPtr)data + 8);
            int halfSize = size / 2;
            int firstPeakBin = 0;
            double firstPeak = 2.2250738585072014E-308;
            for (int bin = 0; bin < halfSize; bin++) {
                if (peakSearch[bin] > firstPeak) {
                    firstPeakBin = bin;
                    firstPeak = peakSearch[bin];
                }
            }
            double binWidth = *(double*)((IntPtr)data + 16) / size;
            freq1 = firstPeakBin * binWidth;
            int secondPeakBin = 0;
            double secondPeak = 2.2250738585072014E-308;
            for (int bin = 0; bin < halfSize; bin++) {
                if (peakSearch[bin] > secondPeak) {
                    secondPeakBin = bin;
                    secondPeak = peakSearch[bin];
                }
            }
            freq2 = HarmonicPeakIndex(data, secondPeakBin) * binWidth;
        }
        // With f1 = 1000 and f2 = 1200 the flagged frequencies are 4800, 4600, 2600, 4400, 400,
        // 4200, 1800 and 4000 Hz.
        isProduct[FundFreqIndex(data, Math.Abs(freq2 * 4.0))] = true;
        double freq2Triple = freq2 * 3.0;
        isProduct[FundFreqIndex(data, Math.Abs(freq2Triple + freq1))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1 - freq2Triple))] = true;
        double freq2Double = freq2 * 2.0;
        double freq1Double = freq1 * 2.0;
        isProduct[FundFreqIndex(data, Math.Abs(freq1Double + freq2Double))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1Double - freq2Double))] = true;
        double freq1Triple = freq1 * 3.0;
        isProduct[FundFreqIndex(data, Math.Abs(freq1Triple + freq2))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1Triple - freq2))] = true;
        isProduct[FundFreqIndex(data, Math.Abs(freq1 * 4.0))] = true;
        // Done after marking, for the same reason as in CalcImd2.
        isProduct[FundFreqIndex(data, freq1)] = false;
        isProduct[FundFreqIndex(data, freq2)] = false;
        double* spectrum = *(double**)((IntPtr)data + 24);
        double sum = 0.0;
        int spectrumBin = 0;
        double halfLength = *(int*)((IntPtr)data + 8) * 0.5;
        if (0.0 < halfLength) {
            do {
                if (isProduct[spectrumBin]) {
                    sum = PowInt(spectrum[spectrumBin], 2) + sum;
                }
                spectrumBin++;
            }
            while (spectrumBin < halfLength);
        }
        if (isProduct != null) {
            FreeBlock(isProduct);
        }
        double tone1Power = PowInt(spectrum[FundFreqIndex(data, freq1)], 2);
        double tone2Power = PowInt(spectrum[FundFreqIndex(data, freq2)], 2);
        return Math.Sqrt(sum) / Math.Sqrt(tone2Power + tone1Power) * 100.0;
    }

    /// <summary>
    /// Raises a double to an integer power by repeated squaring, reading the exponent's bits from
    /// lowest to highest. A negative exponent returns the reciprocal.
    /// </summary>
    internal static double PowInt(double baseValue, int exponent)
    {
        // Casting to uint keeps the right magnitude even for int.MinValue, whose negation wraps
        // but reads as 2147483648 unsigned.
        uint remaining = (uint)((exponent >= 0) ? exponent : (-exponent));
        double product = 1.0;
        // For base 3 and exponent 5 (binary 101): product becomes 3, the base squares to 9, bit 0
        // is skipped, the base squares to 81, and the product becomes 243. Exponent 0 leaves the
        // product at 1.
        while (true) {
            if ((remaining & 1u) != 0u) {
                product *= baseValue;
            }
            remaining >>= 1;
            if (remaining == 0) {
                break;
            }
            // Squaring happens only after the break test, so the base is never squared once no
            // bits remain.
            baseValue *= baseValue;
        }
        double result;
        // A zero base with a negative exponent divides 1.0 by 0.0 and yields infinity.
        if (exponent < 0) {
            result = 1.0 / product;
        }
        else {
            result = product;
        }
        return result;
    }

    /// <summary>
    /// Passes straight through to GetClassNameA.
    /// </summary>
    internal unsafe static int GetClassName(HWND__* hWnd, sbyte* lpClassName, int nMaxCount)
    {
        return GetClassNameA(hWnd, lpClassName, nMaxCount);
    }

    /// <summary>
    /// The link argument is not used; only AfxTryCleanup is called.
    /// </summary>
    internal unsafe static void AfxExceptionLinkCleanup(AFX_EXCEPTION_LINK* link)
    {
        AfxTryCleanup();
    }

    /// <summary>
    /// Reads exactly 8 bytes into the size. A short read raises an archive exception. The archive
    /// is returned so reads can be chained.
    /// </summary>
    internal unsafe static CArchive* ReadFromArchive(CArchive* ar, tagSIZE* size)
    {
        if (ArchiveRead(ar, size, 8u) != 8u) {
            AfxThrowArchiveException(3, 0);
        }
        return ar;
    }

    /// <summary>
    /// Same as the size overload, but with 16 bytes for a rectangle.
    /// </summary>
    internal unsafe static CArchive* ReadFromArchive(CArchive* ar, tagRECT* rect)
    {
        if (ArchiveRead(ar, rect, 16u) != 16u) {
            AfxThrowArchiveException(3, 0);
        }
        return ar;
    }

    /// <summary>
    /// The document's modified flag is the int at offset 72, which SetModifiedFlag writes.
    /// </summary>
    internal unsafe static int GetModifiedFlag(CDocument* doc)
    {
        return *(int*)((IntPtr)doc + 72);
    }

    internal unsafe static void SetModifiedFlag(CDocument* doc, int bModified)
    {
        *(int*)((IntPtr)doc + 72) = bModified;
    }

    internal unsafe static bool DspDocActionPrimary(CDspDoc* doc)
    {
        return DspDocProcessOnePass(doc);
    }

    /// <summary>
    /// If the int at +172 is nonzero, the field at +176 is set to 1 and true is returned. Otherwise
    /// the fields at +176, +172 and +180 are all reset to zero and false is returned.
    /// </summary>
    internal unsafe static bool RequestDspDocStop(CDspDoc* doc)
    {
        if (*(int*)((IntPtr)doc + 172) != 0) {
            *(int*)((IntPtr)doc + 176) = 1;
            return true;
        }
        *(int*)((IntPtr)doc + 176) = 0;
        *(int*)((IntPtr)doc + 172) = 0;
        *(int*)((IntPtr)doc + 180) = 0;
        return false;
    }

    /// <summary>
    /// Returns DspDocProcessUntilStopped's result; the On… handler below discards it.
    /// </summary>
    internal unsafe static bool DspDocActionSecondary(CDspDoc* doc)
    {
        return DspDocProcessUntilStopped(doc);
    }

    /// <summary>
    /// Reads the int at offset 152 of the document.
    /// </summary>
    internal unsafe static int GetDspDocState(CDspDoc* doc)
    {
        return *(int*)((IntPtr)doc + 152);
    }

    /// <summary>
    /// Allocates 288 bytes and constructs the document in place. If ConstructDspDoc throws,
    /// constructed stays false, so the finally block releases the memory through the unwind helper
    /// before the exception propagates.
    /// </summary>
    internal unsafe static CObject* CreateDspDocObject()
    {
        CDspDoc* memory = (CDspDoc*)@new(288u);
        bool constructed = false;
        CDspDoc* result;
        try {
            if (memory != null) {
                result = ConstructDspDoc(memory);
                constructed = true;
            }
            else {
                // A failed allocation yields a null result and is marked as handled, so nothing is
                // freed.
                result = null;
                constructed = true;
            }
        }
        finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
            }
        }
        return (CObject*)result;
    }

    internal unsafe static CRuntimeClass* GetDspDocRuntimeClass()
    {
        return DocumentGetThisClass();
    }

    internal unsafe static AFX_MSGMAP* GetDspDocMessageMap(CDspDoc* doc)
    {
        return DspDocGetThisMessageMap();
    }

    internal unsafe static void PassDocToApp(CDspDoc* doc)
    {
        // The int at offset 4 of the module state is passed along with the document to
        // DspAppSetActiveDocument.
        DspAppSetActiveDocument(*(int*)((uint)AfxGetModuleState() + 4u), (CDocument*)doc);
    }

    /// <summary>
    /// Same field logic as RequestDspDocStop, without returning which branch ran.
    /// </summary>
    internal unsafe static void OnDspDocStop(CDspDoc* doc)
    {
        if (*(int*)((IntPtr)doc + 172) != 0) {
            *(int*)((IntPtr)doc + 176) = 1;
        }
        else {
            *(int*)((IntPtr)doc + 176) = 0;
            *(int*)((IntPtr)doc + 172) = 0;
            *(int*)((IntPtr)doc + 180) = 0;
        }
    }

    internal unsafe static void OnDspDocActionSecondary(CDspDoc* doc)
    {
        DspDocProcessUntilStopped(doc);
    }

    internal unsafe static void OnDspDocActionPrimary(CDspDoc* doc)
    {
        DspDocProcessOnePass(doc);
    }

    /// <summary>
    /// The three getters return the stored part pointers as they are, which may be null.
    /// </summary>
    internal unsafe static CDSPData* GetTimeDataObject(CDSPFFTData* fftData)
    {
        return *(CDSPData**)((IntPtr)fftData + 4);
    }

    internal unsafe static CDSPData* GetFreqDataObject(CDSPFFTData* fftData)
    {
        return *(CDSPData**)((IntPtr)fftData + 8);
    }

    internal unsafe static CDSPData* GetPhaseDataObject(CDSPFFTData* fftData)
    {
        return *(CDSPData**)((IntPtr)fftData + 12);
    }

    /// <summary>
    /// Stores the gain at +48 and echoes it back; SetDelay does the same at +56.
    /// </summary>
    internal unsafe static double SetGain(CDSPFFTData* fftData, double dGain)
    {
        *(double*)((IntPtr)fftData + 48) = dGain;
        return dGain;
    }

    internal unsafe static double SetDelay(CDSPFFTData* fftData, double dDelay)
    {
        *(double*)((IntPtr)fftData + 56) = dDelay;
        return dDelay;
    }

    /// <summary>
    /// Same construct-or-free pattern as CreateDspDocObject, using a 72-byte block.
    /// </summary>
    internal unsafe static CObject* CreateFftDataObject()
    {
        CDSPFFTData* memory = (CDSPFFTData*)@new(72u);
        bool constructed = false;
        CDSPFFTData* result;
        try {
            if (memory != null) {
                result = ConstructFftData(memory);
                constructed = true;
            }
            else {
                result = null;
                constructed = true;
            }
        }
        finally {
            if (!constructed) {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
            }
        }
        return (CObject*)result;
    }

    internal unsafe static CRuntimeClass* GetFftDataRuntimeClass()
    {
        return ObjectGetThisClass();
    }

    /// <summary>
    /// Copies caller arrays into the container's raw value buffers and returns lNumElem, or 0 when
    /// there is no time object or its type is neither 1 nor 2.
    /// </summary>
    internal unsafe static int SetFftData(CDSPFFTData* fftData, int lNumElem, double* pTimeData, double* pFreqData, double* pPhaseData)
    {
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData == null) {
            return 0;
        }
        // The type of the time object decides which buffers are filled.
        int dataType = *(int*)((IntPtr)timeData + 4);
        if (dataType == 1) {
            double* timeValues = *(double**)((IntPtr)fftData + 16);
            // A null source or a non-positive count skips that buffer. lNumElem values are written
            // without comparing them to the stored size, so the buffers must hold at least that
            // many.
            if (pTimeData != null && 0 < lNumElem) {
                for (int index = 0; index < lNumElem; index++) {
                    timeValues[index] = pTimeData[index];
                }
            }
            double* freqValues = *(double**)((IntPtr)fftData + 20);
            if (pFreqData != null && 0 < lNumElem) {
                for (int index = 0; index < lNumElem; index++) {
                    freqValues[index] = pFreqData[index];
                }
            }
            double* phaseValues = *(double**)((IntPtr)fftData + 24);
            if (pPhaseData != null && 0 < lNumElem) {
                for (int index = 0; index < lNumElem; index++) {
                    phaseValues[index] = pPhaseData[index];
                }
            }
            return lNumElem;
        }
        // Type 2 copies only frequency and phase. Any pTimeData is ignored, yet lNumElem is still
        // returned.
        if (dataType == 2) {
            double* freqValues = *(double**)((IntPtr)fftData + 20);
            if (pFreqData != null && 0 < lNumElem) {
                for (int index = 0; index < lNumElem; index++) {
                    freqValues[index] = pFreqData[index];
                }
            }
            double* phaseValues = *(double**)((IntPtr)fftData + 24);
            if (pPhaseData != null && 0 < lNumElem) {
                for (int index = 0; index < lNumElem; index++) {
                    phaseValues[index] = pPhaseData[index];
                }
            }
            return lNumElem;
        }
        return 0;
    }

    /// <summary>
    /// Requires types and sizes to match first, then calls Dup on each part pair and fails on any
    /// null part or false result. Type 1 checks time, frequency and phase; type 2 checks frequency
    /// and phase only.
    /// </summary>
    internal unsafe static bool FftDataEquals(CDSPFFTData* fftData, CDSPFFTData* srcCDSPFFTData)
    {
        if (!FftDataTypesMatch(fftData, srcCDSPFFTData) || !FftDataSizesMatch(fftData, srcCDSPFFTData)) {
            return false;
        }
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData != null && *(int*)((IntPtr)timeData + 4) == 1) {
            CDSPData* srcTimeData = *(CDSPData**)((IntPtr)srcCDSPFFTData + 4);
            if (srcTimeData == null || !Dup(timeData, srcTimeData)) {
                return false;
            }
            CDSPData* freqData = *(CDSPData**)((IntPtr)fftData + 8);
            if (freqData == null) {
                return false;
            }
            CDSPData* srcFreqData = *(CDSPData**)((IntPtr)srcCDSPFFTData + 8);
            if (srcFreqData == null || !Dup(freqData, srcFreqData)) {
                return false;
            }
            CDSPData* phaseData = *(CDSPData**)((IntPtr)fftData + 12);
            if (phaseData == null) {
                return false;
            }
            CDSPData* srcPhaseData = *(CDSPData**)((IntPtr)srcCDSPFFTData + 12);
            if (srcPhaseData == null || !Dup(phaseData, srcPhaseData)) {
                return false;
            }
            return true;
        }
        // A null time object or any other type falls through to false.
        if (timeData != null && *(int*)((IntPtr)timeData + 4) == 2) {
            CDSPData* freqData = *(CDSPData**)((IntPtr)fftData + 8);
            if (freqData != null) {
                CDSPData* srcFreqData = *(CDSPData**)((IntPtr)srcCDSPFFTData + 8);
                if (srcFreqData != null && Dup(freqData, srcFreqData)) {
                    CDSPData* phaseData = *(CDSPData**)((IntPtr)fftData + 12);
                    if (phaseData != null) {
                        CDSPData* srcPhaseData = *(CDSPData**)((IntPtr)srcCDSPFFTData + 12);
                        if (srcPhaseData != null && Dup(phaseData, srcPhaseData)) {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Type, size and used count all come from the time object alone, and each getter returns 0
    /// when it is absent.
    /// </summary>
    internal unsafe static int GetFftDataType(CDSPFFTData* fftData)
    {
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData != null) {
            return *(int*)((IntPtr)timeData + 4);
        }
        return 0;
    }

    internal unsafe static int GetFftDataSize(CDSPFFTData* fftData)
    {
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData != null) {
            return *(int*)((IntPtr)timeData + 8);
        }
        return 0;
    }

    internal unsafe static int GetFftDataUsed(CDSPFFTData* fftData)
    {
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData != null) {
            return *(int*)((IntPtr)timeData + 12);
        }
        return 0;
    }

    /// <summary>
    /// Writes the used count into time, then frequency, then phase, and stops at the first null
    /// part, so later parts keep their old value.
    /// </summary>
    internal unsafe static void SetFftDataUsed(CDSPFFTData* fftData, int lUsed)
    {
        CDSPData* part = *(CDSPData**)((IntPtr)fftData + 4);
        if (part != null) {
            *(int*)((IntPtr)part + 12) = lUsed;
            part = *(CDSPData**)((IntPtr)fftData + 8);
            if (part != null) {
                *(int*)((IntPtr)part + 12) = lUsed;
                part = *(CDSPData**)((IntPtr)fftData + 12);
                if (part != null) {
                    *(int*)((IntPtr)part + 12) = lUsed;
                }
            }
        }
    }

    internal unsafe static double GetFftSampleRate(CDSPFFTData* fftData)
    {
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData != null) {
            return *(double*)((IntPtr)timeData + 16);
        }
        return 0.0;
    }

    /// <summary>
    /// Writes the rate into each part in turn and also into the copy at +40 only when all three
    /// parts exist. If a part is missing, it returns 0, although the earlier parts have already
    /// been updated.
    /// </summary>
    internal unsafe static double SetFftSampleRate(CDSPFFTData* fftData, double dSampRate)
    {
        CDSPData* part = *(CDSPData**)((IntPtr)fftData + 4);
        if (part != null) {
            *(double*)((IntPtr)part + 16) = dSampRate;
            part = *(CDSPData**)((IntPtr)fftData + 8);
            if (part != null) {
                *(double*)((IntPtr)part + 16) = dSampRate;
                part = *(CDSPData**)((IntPtr)fftData + 12);
                if (part != null) {
                    *(double*)((IntPtr)part + 16) = dSampRate;
                    *(double*)((IntPtr)fftData + 40) = dSampRate;
                    return dSampRate;
                }
            }
        }
        return 0.0;
    }

    /// <summary>
    /// All three part pairs must pass IsByTypeEqual. The first failure returns false without
    /// checking the rest.
    /// </summary>
    internal unsafe static bool FftDataTypesMatch(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
    {
        CDSPData* srcTimeData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 4);
        if (!IsByTypeEqual(*(CDSPData**)((IntPtr)fftData + 4), srcTimeData)) {
            return false;
        }
        CDSPData* srcFreqData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 8);
        if (!IsByTypeEqual(*(CDSPData**)((IntPtr)fftData + 8), srcFreqData)) {
            return false;
        }
        CDSPData* srcPhaseData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 12);
        return IsByTypeEqual(*(CDSPData**)((IntPtr)fftData + 12), srcPhaseData);
    }

    /// <summary>
    /// Same pattern as the type check, using IsBySizeEqual.
    /// </summary>
    internal unsafe static bool FftDataSizesMatch(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
    {
        CDSPData* srcTimeData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 4);
        if (!IsBySizeEqual(*(CDSPData**)((IntPtr)fftData + 4), srcTimeData)) {
            return false;
        }
        CDSPData* srcFreqData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 8);
        if (!IsBySizeEqual(*(CDSPData**)((IntPtr)fftData + 8), srcFreqData)) {
            return false;
        }
        CDSPData* srcPhaseData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 12);
        return IsBySizeEqual(*(CDSPData**)((IntPtr)fftData + 12), srcPhaseData);
    }

    /// <summary>
    /// Besides each part's IsBySampRateEqual, the container's own rate copy at +40 must be exactly
    /// equal.
    /// </summary>
    internal unsafe static bool FftDataRatesMatch(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
    {
        CDSPData* srcTimeData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 4);
        if (!IsBySampRateEqual(*(CDSPData**)((IntPtr)fftData + 4), srcTimeData)) {
            return false;
        }
        CDSPData* srcFreqData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 8);
        if (!IsBySampRateEqual(*(CDSPData**)((IntPtr)fftData + 8), srcFreqData)) {
            return false;
        }
        CDSPData* srcPhaseData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 12);
        if (!IsBySampRateEqual(*(CDSPData**)((IntPtr)fftData + 12), srcPhaseData)) {
            return false;
        }
        if (*(double*)((IntPtr)fftData + 40) != *(double*)((IntPtr)pSrcCDSPFFTData + 40)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Requires IsEqual on all three parts, then exact equality of the ints at +28 and +32 and the
    /// double at +40.
    /// </summary>
    internal unsafe static bool FftDataSettingsMatch(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
    {
        CDSPData* srcTimeData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 4);
        if (!IsEqual(*(CDSPData**)((IntPtr)fftData + 4), srcTimeData)) {
            return false;
        }
        CDSPData* srcFreqData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 8);
        if (!IsEqual(*(CDSPData**)((IntPtr)fftData + 8), srcFreqData)) {
            return false;
        }
        CDSPData* srcPhaseData = *(CDSPData**)((IntPtr)pSrcCDSPFFTData + 12);
        if (!IsEqual(*(CDSPData**)((IntPtr)fftData + 12), srcPhaseData)) {
            return false;
        }
        if (*(int*)((IntPtr)fftData + 28) == *(int*)((IntPtr)pSrcCDSPFFTData + 28)
            && *(int*)((IntPtr)fftData + 32) == *(int*)((IntPtr)pSrcCDSPFFTData + 32)
            && *(double*)((IntPtr)fftData + 40) == *(double*)((IntPtr)pSrcCDSPFFTData + 40)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Replaces magnitudes with their reciprocals and applies Invert to the phase object, then
    /// returns the time object's size. It returns 0 if that object is absent or its type is neither
    /// 1 nor 2.
    /// </summary>
    internal unsafe static int InvertFreqMagnitudes(CDSPFFTData* fftData)
    {
        CDSPData* timeData = *(CDSPData**)((IntPtr)fftData + 4);
        if (timeData != null && *(int*)((IntPtr)timeData + 4) == 1) {
            // Type 1 also passes the time object to Invert.
            Invert(timeData);
            double* freqValues = *(double**)((IntPtr)fftData + 20);
            // Only the first size/2+1 magnitudes are inverted, for example 513 of 1024. A zero
            // magnitude becomes infinity.
            for (int index = 0; index < GetFftDataSize(fftData) / 2 + 1; index++) {
                freqValues[index] = 1.0 / freqValues[index];
            }
            Invert(*(CDSPData**)((IntPtr)fftData + 12));
            CDSPData* current = *(CDSPData**)((IntPtr)fftData + 4);
            if (current != null) {
                return *(int*)((IntPtr)current + 8);
            }
            return 0;
        }
        // Type 2 skips the time object and inverts all size frequency values.
        if (timeData != null && *(int*)((IntPtr)timeData + 4) == 2) {
            double* freqValues = *(double**)((IntPtr)fftData + 20);
            for (int index = 0; index < GetFftDataSize(fftData); index++) {
                freqValues[index] = 1.0 / freqValues[index];
            }
            Invert(*(CDSPData**)((IntPtr)fftData + 12));
            CDSPData* current = *(CDSPData**)((IntPtr)fftData + 4);
            if (current != null) {
                return *(int*)((IntPtr)current + 8);
            }
            return 0;
        }
        return 0;
    }
}
