using System;
using System.Globalization;
using System.Runtime.InteropServices;

internal partial class Module1
{
	// CDSPFFTData (72 bytes): +4 time, +8 magnitude, +12 phase CDSPData* parts; +16/+20/+24 their
	// buffers; +28, +32 ints; +40 rate copy; +48 gain; +56 delay.
	internal static unsafe CDSPFFTData* ConstructFftData(CDSPFFTData* a)
	{
		// CObject base: no vtable is needed, so +0 stays null.
		for (int offset = 0; offset < 72; offset += 4)
		{
			*(int*)((byte*)a + offset) = 0;
		}
		*(double*)((byte*)a + 48) = 1d;
		return a;
	}

	private static unsafe CDSPData* FftPart(CDSPFFTData* a, int index)
	{
		CDSPData** slot = (CDSPData**)((byte*)a + 4 + index * 4);
		if (*slot == null)
		{
			// CDSPData is 32 bytes: type +4, size +8, used +12, rate +16, buffer +24.
			*slot = (CDSPData*)@new(32u);
		}
		return *slot;
	}

	private static unsafe void FftMirrorBuffers(CDSPFFTData* a)
	{
		for (int index = 0; index < 3; index++)
		{
			CDSPData* part = *(CDSPData**)((byte*)a + 4 + index * 4);
			*(void**)((byte*)a + 16 + index * 4) = part != null ? *(void**)((byte*)part + 24) : null;
		}
	}

	private static unsafe void FftReleaseParts(CDSPFFTData* a)
	{
		for (int index = 0; index < 3; index++)
		{
			CDSPData** slot = (CDSPData**)((byte*)a + 4 + index * 4);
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
			*(void**)((byte*)a + 16 + index * 4) = null;
		}
	}

	/// <summary>
	/// Allocates the three parts with AllocData (rate 96000). Returns the time part's element
	/// count, 0 when nothing was allocated.
	/// </summary>
	internal static unsafe int AllocFftData(CDSPFFTData* a, int lSize, int iType)
	{
		int allocated = AllocData(FftPart(a, 0), lSize, iType);
		AllocData(FftPart(a, 1), lSize, iType);
		AllocData(FftPart(a, 2), lSize, iType);
		FftMirrorBuffers(a);
		*(double*)((byte*)a + 40) = 96000d;
		return allocated;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AllocFftData(CDSPFFTData* a, int iType, int lSize, double dSampRate)
	{
		bool ok = true;
		for (int index = 0; index < 3; index++)
		{
			CDSPData* part = FftPart(a, index);
			// AllocNewData does not release an earlier buffer, so it is freed here.
			void* old = *(void**)((byte*)part + 24);
			if (old != null)
			{
				FreeBlock(old);
				*(void**)((byte*)part + 24) = null;
			}
			ok = AllocNewData(part, iType, lSize, dSampRate) && ok;
		}
		FftMirrorBuffers(a);
		*(double*)((byte*)a + 40) = dSampRate;
		return ok;
	}

	/// <summary>
	/// Makes a a copy of the source: the parts' shape and samples and the fields +28..+56. A null
	/// source leaves a empty (no parts).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CopyFftData(CDSPFFTData* a, CDSPFFTData* pSrcCDSPFFTData)
	{
		FftReleaseParts(a);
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
			CDSPData* part = FftPart(a, index);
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
		FftMirrorBuffers(a);
		*(int*)((byte*)a + 28) = *(int*)((byte*)pSrcCDSPFFTData + 28);
		*(int*)((byte*)a + 32) = *(int*)((byte*)pSrcCDSPFFTData + 32);
		*(double*)((byte*)a + 40) = *(double*)((byte*)pSrcCDSPFFTData + 40);
		*(double*)((byte*)a + 48) = *(double*)((byte*)pSrcCDSPFFTData + 48);
		*(double*)((byte*)a + 56) = *(double*)((byte*)pSrcCDSPFFTData + 56);
		return ok;
	}

	/// <summary>
	/// In-place complex DFT, unscaled. Forward uses e^(-i2πkn/N), inverse e^(+i2πkn/N). A power
	/// of two runs a radix-2 FFT, any other size a direct DFT.
	/// </summary>
	private static void FftComplex(double[] re, double[] im, bool inverse)
	{
		int n = re.Length;
		double sign = inverse ? 1d : -1d;
		if ((n & (n - 1)) == 0)
		{
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1)
				{
					j ^= bit;
				}
				j |= bit;
				if (i < j)
				{
					double t = re[i]; re[i] = re[j]; re[j] = t;
					t = im[i]; im[i] = im[j]; im[j] = t;
				}
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				int half = len >> 1;
				for (int k = 0; k < half; k++)
				{
					double wr = Math.Cos(2d * Math.PI * k / len);
					double wi = sign * Math.Sin(2d * Math.PI * k / len);
					for (int start = 0; start < n; start += len)
					{
						int p = start + k;
						int q = p + half;
						double xr = re[q] * wr - im[q] * wi;
						double xi = re[q] * wi + im[q] * wr;
						re[q] = re[p] - xr;
						im[q] = im[p] - xi;
						re[p] += xr;
						im[p] += xi;
					}
				}
			}
			return;
		}
		double[] cos = new double[n];
		double[] sin = new double[n];
		for (int i = 0; i < n; i++)
		{
			cos[i] = Math.Cos(2d * Math.PI * i / n);
			sin[i] = sign * Math.Sin(2d * Math.PI * i / n);
		}
		double[] outRe = new double[n];
		double[] outIm = new double[n];
		for (int k = 0; k < n; k++)
		{
			double sr = 0d;
			double si = 0d;
			for (int i = 0; i < n; i++)
			{
				int w = (int)((long)k * i % n);
				sr += re[i] * cos[w] - im[i] * sin[w];
				si += re[i] * sin[w] + im[i] * cos[w];
			}
			outRe[k] = sr;
			outIm[k] = si;
		}
		Array.Copy(outRe, re, n);
		Array.Copy(outIm, im, n);
	}

	// Convention of WindowedForwardFft/InverseFft: magnitudes are the unscaled |X[k]| for all N bins and the inverse
	// divides by N (type 1, real samples, reads bins 0..N/2 only, as the spectrum functions keep), so a unit impulse has magnitude 1 everywhere and multiplying the spectra of
	// ArbFilterProcess filters by the filter's impulse response; phases are in degrees (atan2 *
	// 180/π), as DspFftDataLogListSpliceAtCrossover adds gain*step*360 and ArbFilterProcess adds phases.
	private static unsafe bool FftReady(CDSPFFTData* a, out int n)
	{
		n = FFTDataLength(a);
		return n > 0 && FFTDataSamples(a, 16) != null && FFTDataSamples(a, 20) != null && FFTDataSamples(a, 24) != null;
	}

	/// <summary>
	/// Windows the time samples in place, then fills magnitude (+20) and phase (+24) from them.
	/// Window type 0 (or any unknown type) leaves the samples unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool WindowedForwardFft(CDSPFFTData* a, int iWndType)
	{
		if (!FftReady(a, out int n))
		{
			return false;
		}
		double* time = FFTDataSamples(a, 16);
		double[] re = new double[n];
		double[] im = new double[n];
		for (int i = 0; i < n; i++)
		{
			time[i] *= WindowCoefficient(a, (CDSPFFTData.WINDOW_TYPE)iWndType, i);
			re[i] = time[i];
		}
		FftComplex(re, im, false);
		double* magnitude = FFTDataSamples(a, 20);
		double* phase = FFTDataSamples(a, 24);
		for (int k = 0; k < n; k++)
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
	internal static unsafe bool InverseFft(CDSPFFTData* a)
	{
		if (!FftReady(a, out int n))
		{
			return false;
		}
		double* magnitude = FFTDataSamples(a, 20);
		double* phase = FFTDataSamples(a, 24);
		double[] re = new double[n];
		double[] im = new double[n];
		bool real = GetFftDataType(a) == 1;
		for (int k = 0; k < n; k++)
		{
			int bin = real && k > n / 2 ? n - k : k;
			double amplitude = magnitude[bin] / n;
			double angle = phase[bin] * (Math.PI / 180d) * (bin != k ? -1 : 1);
			re[k] = amplitude * Math.Cos(angle);
			im[k] = amplitude * Math.Sin(angle);
		}
		FftComplex(re, im, true);
		double* time = FFTDataSamples(a, 16);
		for (int i = 0; i < n; i++)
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
	internal static unsafe int WriteTimeSamples(CDSPFFTData* a, CStdioFile* pFile)
	{
		double* time = FFTDataSamples(a, 16);
		if (pFile == null || time == null)
		{
			return 0;
		}
		int n = FFTDataLength(a);
		for (int i = 0; i < n; i++)
		{
			FftWriteLine(pFile, time[i].ToString("R", CultureInfo.InvariantCulture));
		}
		return n;
	}

	/// <summary>
	/// Writes the title line (when given), then "frequency TAB level" for each bin of the lower
	/// half, the level in dB: 20*log10(magnitude/dRefLevel). A reference of 0 or less counts as 1;
	/// a zero magnitude is written as -999. Returns the lines written.
	/// </summary>
	internal static unsafe int WriteLevelPlot(CDSPFFTData* a, CStdioFile* pFile, sbyte* pszPlotTitle, double dRefLevel)
	{
		double* magnitude = FFTDataSamples(a, 20);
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
		int n = FFTDataLength(a);
		double reference = dRefLevel > 0d ? dRefLevel : 1d;
		double binWidth = GetFftSampleRate(a) / n;
		for (int k = 0; k < n / 2; k++)
		{
			double level = magnitude[k] > 0d ? 20d * Math.Log10(magnitude[k] / reference) : -999d;
			FftWriteLine(pFile, (k * binWidth).ToString("0.######", CultureInfo.InvariantCulture) + "\t" + level.ToString("0.######", CultureInfo.InvariantCulture));
			lines++;
		}
		return lines;
	}

	// CDSPFFTDataList (72 bytes): +8 chans, +12 type, +16 size, +24 rate, CObList at +32.
	internal static unsafe CDSPFFTDataList* ConstructFFTDataList(CDSPFFTDataList* a)
	{
		for (int offset = 0; offset < 32; offset += 4)
		{
			*(int*)((byte*)a + offset) = 0;
		}
		ConstructObList((CObList*)((nint)a + 32), 10);
		return a;
	}

	private static unsafe double* FftListBuffer(CDSPFFTDataList* a, int iChan, int offset)
	{
		if (a == null)
		{
			return null;
		}
		__POSITION* position = ObListFindIndex(ChannelList(a), iChan);
		return position != null ? FFTDataSamples(NodeData(position), offset) : null;
	}

	internal static unsafe void* GetChannelTimeData(CDSPFFTDataList* a, int iChan)
	{
		return FftListBuffer(a, iChan, 16);
	}

	internal static unsafe void* GetChannelTimeData(int a, int iChan) => GetChannelTimeData((CDSPFFTDataList*)a, iChan);

	internal static unsafe CDSPData* GetChannelFreqDataObject(CDSPFFTDataList* a, int iChan)
	{
		__POSITION* position = a != null ? ObListFindIndex(ChannelList(a), iChan) : null;
		return position != null ? *(CDSPData**)((byte*)NodeData(position) + 8) : null;
	}

	internal static unsafe void* GetChannelMagnitudeData(CDSPFFTDataList* a, int iChan)
	{
		return FftListBuffer(a, iChan, 20);
	}

	internal static unsafe void* GetChannelPhaseData(CDSPFFTDataList* a, int iChan)
	{
		return FftListBuffer(a, iChan, 24);
	}

	internal static unsafe double GetGain(CDSPFFTDataList* a, int iChan)
	{
		__POSITION* position = a != null ? ObListFindIndex(ChannelList(a), iChan) : null;
		return position != null ? *(double*)((byte*)NodeData(position) + 48) : 0d;
	}

	internal static unsafe double GetDelay(CDSPFFTDataList* a, int iChan)
	{
		__POSITION* position = a != null ? ObListFindIndex(ChannelList(a), iChan) : null;
		return position != null ? *(double*)((byte*)NodeData(position) + 56) : 0d;
	}

	// CDSPFFTDataLogList (72 bytes): CObList at +4, so its count is at +16.
	internal static unsafe CDSPFFTDataLogList* ConstructFFTDataLogList(CDSPFFTDataLogList* a)
	{
		*(int*)a = 0;
		ConstructObList((CObList*)((nint)a + 4), 10);
		return a;
	}
}
