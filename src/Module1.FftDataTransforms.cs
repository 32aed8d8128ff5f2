using System;
using System.Globalization;
using System.Runtime.InteropServices;

internal partial class Module1
{
	// CDSPFFTData (72 bytes): +4 time, +8 magnitude, +12 phase CDSPData* parts; +16/+20/+24 their
	// buffers; +28, +32 ints; +40 rate copy; +48 gain; +56 delay.
	internal static unsafe CDSPFFTData* ConstructFftData(CDSPFFTData* fftData)
	{
		// CObject base: no vtable is needed, so +0 stays null.
		for (int offset = 0; offset < 72; offset += 4)
		{
			*(int*)((byte*)fftData + offset) = 0;
		}
		*(double*)((byte*)fftData + 48) = 1d;
		return fftData;
	}

	private static unsafe CDSPData* FftPart(CDSPFFTData* fftData, int index)
	{
		CDSPData** slot = (CDSPData**)((byte*)fftData + 4 + index * 4);
		if (*slot == null)
		{
			// CDSPData is 32 bytes: type +4, size +8, used +12, rate +16, buffer +24.
			*slot = (CDSPData*)@new(32u);
		}
		return *slot;
	}

	private static unsafe void FftMirrorBuffers(CDSPFFTData* fftData)
	{
		for (int index = 0; index < 3; index++)
		{
			CDSPData* part = *(CDSPData**)((byte*)fftData + 4 + index * 4);
			*(void**)((byte*)fftData + 16 + index * 4) = part != null ? *(void**)((byte*)part + 24) : null;
		}
	}

	private static unsafe void FftReleaseParts(CDSPFFTData* fftData)
	{
		for (int index = 0; index < 3; index++)
		{
			CDSPData** slot = (CDSPData**)((byte*)fftData + 4 + index * 4);
			if (*slot != null)
			{
				void* buffer = *(void**)((byte*)*slot + 24);
				if (buffer != null)
				{
					FreeBlock(buffer);
				}
				delete(*slot);
				*slot = null;
			}
			*(void**)((byte*)fftData + 16 + index * 4) = null;
		}
	}

	/// <summary>
	/// Allocates the three parts with AllocData (rate 96000). Returns the time part's element
	/// count, 0 when nothing was allocated.
	/// </summary>
	internal static unsafe int AllocFftData(CDSPFFTData* fftData, int lSize, int iType)
	{
		int allocated = AllocData(FftPart(fftData, 0), lSize, iType);
		AllocData(FftPart(fftData, 1), lSize, iType);
		AllocData(FftPart(fftData, 2), lSize, iType);
		FftMirrorBuffers(fftData);
		*(double*)((byte*)fftData + 40) = 96000d;
		return allocated;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AllocFftData(CDSPFFTData* fftData, int iType, int lSize, double dSampRate)
	{
		bool ok = true;
		for (int index = 0; index < 3; index++)
		{
			CDSPData* part = FftPart(fftData, index);
			// AllocNewData does not release an earlier buffer, so it is freed here.
			void* old = *(void**)((byte*)part + 24);
			if (old != null)
			{
				FreeBlock(old);
				*(void**)((byte*)part + 24) = null;
			}
			ok = AllocNewData(part, iType, lSize, dSampRate) && ok;
		}
		FftMirrorBuffers(fftData);
		*(double*)((byte*)fftData + 40) = dSampRate;
		return ok;
	}

	/// <summary>
	/// Makes fftData a copy of the source: the parts' shape and samples and the fields +28..+56. A null
	/// source leaves fftData empty (no parts).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CopyFftData(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
	{
		FftReleaseParts(fftData);
		if (pSrcCDSPFFTData == null)
		{
			return false;
		}
		bool ok = true;
		for (int index = 0; index < 3; index++)
		{
			CDSPData* source = *(CDSPData**)((byte*)pSrcCDSPFFTData + 4 + index * 4);
			if (source == null)
			{
				continue;
			}
			CDSPData* part = FftPart(fftData, index);
			if (CopyDataIn(part, source))
			{
				ok = Dup(part, source) && ok;
			}
			else
			{
				// Types other than 1 and 2 have no buffer: copy the shape alone.
				AllocData(part, *(int*)((byte*)source + 8), *(int*)((byte*)source + 4));
				*(double*)((byte*)part + 16) = *(double*)((byte*)source + 16);
			}
		}
		FftMirrorBuffers(fftData);
		*(int*)((byte*)fftData + 28) = *(int*)((byte*)pSrcCDSPFFTData + 28);
		*(int*)((byte*)fftData + 32) = *(int*)((byte*)pSrcCDSPFFTData + 32);
		*(double*)((byte*)fftData + 40) = *(double*)((byte*)pSrcCDSPFFTData + 40);
		*(double*)((byte*)fftData + 48) = *(double*)((byte*)pSrcCDSPFFTData + 48);
		*(double*)((byte*)fftData + 56) = *(double*)((byte*)pSrcCDSPFFTData + 56);
		return ok;
	}

	/// <summary>
	/// In-place complex DFT, unscaled. Forward uses e^(-i2πkn/N), inverse e^(+i2πkn/N). A power
	/// of two runs a radix-2 FFT, any other size a direct DFT.
	/// </summary>
	private static void FftComplex(double[] re, double[] im, bool inverse)
	{
		int length = re.Length;
		double sign = inverse ? 1d : -1d;
		if ((length & (length - 1)) == 0)
		{
			for (int i = 1, j = 0; i < length; i++)
			{
				int bit = length >> 1;
				for (; (j & bit) != 0; bit >>= 1)
				{
					j ^= bit;
				}
				j |= bit;
				if (i < j)
				{
					double swap = re[i]; re[i] = re[j]; re[j] = swap;
					swap = im[i]; im[i] = im[j]; im[j] = swap;
				}
			}
			for (int blockLength = 2; blockLength <= length; blockLength <<= 1)
			{
				int half = blockLength >> 1;
				for (int k = 0; k < half; k++)
				{
					double twiddleRe = Math.Cos(2d * Math.PI * k / blockLength);
					double twiddleIm = sign * Math.Sin(2d * Math.PI * k / blockLength);
					for (int start = 0; start < length; start += blockLength)
					{
						int top = start + k;
						int bottom = top + half;
						double productRe = re[bottom] * twiddleRe - im[bottom] * twiddleIm;
						double productIm = re[bottom] * twiddleIm + im[bottom] * twiddleRe;
						re[bottom] = re[top] - productRe;
						im[bottom] = im[top] - productIm;
						re[top] += productRe;
						im[top] += productIm;
					}
				}
			}
			return;
		}
		double[] cos = new double[length];
		double[] sin = new double[length];
		for (int i = 0; i < length; i++)
		{
			cos[i] = Math.Cos(2d * Math.PI * i / length);
			sin[i] = sign * Math.Sin(2d * Math.PI * i / length);
		}
		double[] outRe = new double[length];
		double[] outIm = new double[length];
		for (int k = 0; k < length; k++)
		{
			double sumRe = 0d;
			double sumIm = 0d;
			for (int i = 0; i < length; i++)
			{
				int twiddleIndex = (int)((long)k * i % length);
				sumRe += re[i] * cos[twiddleIndex] - im[i] * sin[twiddleIndex];
				sumIm += re[i] * sin[twiddleIndex] + im[i] * cos[twiddleIndex];
			}
			outRe[k] = sumRe;
			outIm[k] = sumIm;
		}
		Array.Copy(outRe, re, length);
		Array.Copy(outIm, im, length);
	}

	// Convention of WindowedForwardFft/InverseFft: magnitudes are the unscaled |X[k]| for all N bins and the inverse
	// divides by N (type 1, real samples, reads bins 0..N/2 only, as the spectrum functions keep), so a unit impulse has magnitude 1 everywhere and multiplying the spectra of
	// ArbFilterProcess filters by the filter's impulse response; phases are in degrees (atan2 *
	// 180/π), as DspFftDataLogListSpliceAtCrossover adds gain*step*360 and ArbFilterProcess adds phases.
	private static unsafe bool FftReady(CDSPFFTData* fftData, out int length)
	{
		length = FFTDataLength(fftData);
		return length > 0 && FFTDataSamples(fftData, 16) != null && FFTDataSamples(fftData, 20) != null && FFTDataSamples(fftData, 24) != null;
	}

	/// <summary>
	/// Windows the time samples in place, then fills magnitude (+20) and phase (+24) from them.
	/// Window type 0 (or any unknown type) leaves the samples unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool WindowedForwardFft(CDSPFFTData* fftData, int iWndType)
	{
		if (!FftReady(fftData, out int length))
		{
			return false;
		}
		double* time = FFTDataSamples(fftData, 16);
		double[] re = new double[length];
		double[] im = new double[length];
		for (int i = 0; i < length; i++)
		{
			time[i] *= WindowCoefficient(fftData, (CDSPFFTData.WINDOW_TYPE)iWndType, i);
			re[i] = time[i];
		}
		FftComplex(re, im, false);
		double* magnitude = FFTDataSamples(fftData, 20);
		double* phase = FFTDataSamples(fftData, 24);
		for (int k = 0; k < length; k++)
		{
			magnitude[k] = Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
			phase[k] = Math.Atan2(im[k], re[k]) * (180d / Math.PI);
		}
		return true;
	}

	/// <summary>
	/// The inverse of WindowedForwardFft: time samples (+16) from magnitude and phase, taking the real part. Type 1
	/// reads bins 0..N/2, the upper bins being their mirror (conjugate); other types all N bins.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool InverseFft(CDSPFFTData* fftData)
	{
		if (!FftReady(fftData, out int length))
		{
			return false;
		}
		double* magnitude = FFTDataSamples(fftData, 20);
		double* phase = FFTDataSamples(fftData, 24);
		double[] re = new double[length];
		double[] im = new double[length];
		bool real = GetFftDataType(fftData) == 1;
		for (int k = 0; k < length; k++)
		{
			int bin = real && k > length / 2 ? length - k : k;
			double amplitude = magnitude[bin] / length;
			double angle = phase[bin] * (Math.PI / 180d) * (bin != k ? -1 : 1);
			re[k] = amplitude * Math.Cos(angle);
			im[k] = amplitude * Math.Sin(angle);
		}
		FftComplex(re, im, true);
		double* time = FFTDataSamples(fftData, 16);
		for (int i = 0; i < length; i++)
		{
			time[i] = re[i];
		}
		return true;
	}

	private static unsafe void FftWriteLine(CStdioFile* pFile, string text)
	{
		IntPtr line = Marshal.StringToHGlobalAnsi(text + "\n");
		try
		{
			StdioFileWriteString(pFile, (sbyte*)line);
		}
		finally
		{
			Marshal.FreeHGlobal(line);
		}
	}

	/// <summary>
	/// Writes every time sample, one per line. Returns the lines written.
	/// </summary>
	internal static unsafe int WriteTimeSamples(CDSPFFTData* fftData, CStdioFile* pFile)
	{
		double* time = FFTDataSamples(fftData, 16);
		if (pFile == null || time == null)
		{
			return 0;
		}
		int length = FFTDataLength(fftData);
		for (int i = 0; i < length; i++)
		{
			FftWriteLine(pFile, time[i].ToString("R", CultureInfo.InvariantCulture));
		}
		return length;
	}

	/// <summary>
	/// Writes the title line (when given), then "frequency TAB level" for each bin of the lower
	/// half, the level in dB: 20*log10(magnitude/dRefLevel). A reference of 0 or less counts as 1;
	/// a zero magnitude is written as -999. Returns the lines written.
	/// </summary>
	internal static unsafe int WriteLevelPlot(CDSPFFTData* fftData, CStdioFile* pFile, sbyte* pszPlotTitle, double dRefLevel)
	{
		double* magnitude = FFTDataSamples(fftData, 20);
		if (pFile == null || magnitude == null)
		{
			return 0;
		}
		int lines = 0;
		if (pszPlotTitle != null)
		{
			FftWriteLine(pFile, new string(pszPlotTitle));
			lines++;
		}
		int length = FFTDataLength(fftData);
		double reference = dRefLevel > 0d ? dRefLevel : 1d;
		double binWidth = GetFftSampleRate(fftData) / length;
		for (int k = 0; k < length / 2; k++)
		{
			double level = magnitude[k] > 0d ? 20d * Math.Log10(magnitude[k] / reference) : -999d;
			FftWriteLine(pFile, (k * binWidth).ToString("0.######", CultureInfo.InvariantCulture) + "\t" + level.ToString("0.######", CultureInfo.InvariantCulture));
			lines++;
		}
		return lines;
	}

	// CDSPFFTDataList (72 bytes): +8 chans, +12 type, +16 size, +24 rate, CObList at +32.
	internal static unsafe CDSPFFTDataList* ConstructFFTDataList(CDSPFFTDataList* list)
	{
		for (int offset = 0; offset < 32; offset += 4)
		{
			*(int*)((byte*)list + offset) = 0;
		}
		ConstructObList((CObList*)((nint)list + 32), 10);
		return list;
	}

	private static unsafe double* FftListBuffer(CDSPFFTDataList* list, int iChan, int offset)
	{
		if (list == null)
		{
			return null;
		}
		__POSITION* position = ObListFindIndex(ChannelList(list), iChan);
		return position != null ? FFTDataSamples(NodeData(position), offset) : null;
	}

	internal static unsafe void* GetChannelTimeData(CDSPFFTDataList* list, int iChan)
	{
		return FftListBuffer(list, iChan, 16);
	}

	internal static unsafe void* GetChannelTimeData(int listAddress, int iChan) => GetChannelTimeData((CDSPFFTDataList*)listAddress, iChan);

	internal static unsafe CDSPData* GetChannelFreqDataObject(CDSPFFTDataList* list, int iChan)
	{
		__POSITION* position = list != null ? ObListFindIndex(ChannelList(list), iChan) : null;
		return position != null ? *(CDSPData**)((byte*)NodeData(position) + 8) : null;
	}

	internal static unsafe void* GetChannelMagnitudeData(CDSPFFTDataList* list, int iChan)
	{
		return FftListBuffer(list, iChan, 20);
	}

	internal static unsafe void* GetChannelPhaseData(CDSPFFTDataList* list, int iChan)
	{
		return FftListBuffer(list, iChan, 24);
	}

	internal static unsafe double GetGain(CDSPFFTDataList* list, int iChan)
	{
		__POSITION* position = list != null ? ObListFindIndex(ChannelList(list), iChan) : null;
		return position != null ? *(double*)((byte*)NodeData(position) + 48) : 0d;
	}

	internal static unsafe double GetDelay(CDSPFFTDataList* list, int iChan)
	{
		__POSITION* position = list != null ? ObListFindIndex(ChannelList(list), iChan) : null;
		return position != null ? *(double*)((byte*)NodeData(position) + 56) : 0d;
	}

	// CDSPFFTDataLogList (72 bytes): CObList at +4, so its count is at +16.
	internal static unsafe CDSPFFTDataLogList* ConstructFFTDataLogList(CDSPFFTDataLogList* logList)
	{
		*(int*)logList = 0;
		ConstructObList((CObList*)((nint)logList + 4), 10);
		return logList;
	}
}
