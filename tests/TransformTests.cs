/*
 * Tests of transform items through Module1. NewFft creates an item, allocates it with a type, size
 * and rate, then loads time samples, and the Time, Freq and Phase helpers read the raw double
 * buffers of its three data parts. Most tests then call one transform, checking operation (forward
 * and inverse transforms, copying and comparison, magnitude inversion, normalization, MLS impulse
 * recovery, convolution, correlation, window coefficients) and read those buffers directly to
 * check results and which buffers each item type fills. AllocFftData must succeed before
 * SetFftData or any transform.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>Transform data, MLS impulse response, time-domain operations.</summary>
public unsafe class TransformTests
{
	/// <summary>
	/// Only the time samples are loaded; freq and phase are passed as null, and the tests read
	/// samples past the given count as zero.
	/// </summary>
	static CDSPFFTData* NewFft(int size, double rate = 48000, int type = 1, params double[] time)
	{
		var item = (CDSPFFTData*)Module1.CreateFftDataObject();
		Assert.True(Module1.AllocFftData(item, type, size, rate));
		fixed (double* t = time) Module1.SetFftData(item, time.Length, t, null, null);
		return item;
	}

	/// <summary>
	/// The pointers alias the item's own buffers, so writing through them changes the item.
	/// </summary>
	static double* Time(CDSPFFTData* d) => (double*)Module1.GetDataStore(Module1.GetTimeDataObject(d));
	static double* Freq(CDSPFFTData* d) => (double*)Module1.GetDataStore(Module1.GetFreqDataObject(d));
	static double* Phase(CDSPFFTData* d) => (double*)Module1.GetDataStore(Module1.GetPhaseDataObject(d));

	[Fact]
	public void SineShowsItsPeakAtBinKAndComesBack()
	{
		// Five whole cycles in 64 samples put all energy in bin 5; with window 0 the magnitude
		// there is 0.8 * 64 / 2 = 25.6, so the forward transform does not scale it.
		const int n = 64, k = 5;
		var sine = new double[n];
		for (int i = 0; i < n; i++) sine[i] = 0.8 * Math.Sin(2 * Math.PI * k * i / n);
		CDSPFFTData* item = NewFft(n, 48000, 1, sine);
		Assert.True(Module1.WindowedForwardFft(item, 0));
		Assert.Equal(k, Module1.MaxValueIndex(Module1.GetFreqDataObject(item)));
		Assert.Equal(0.8 * n / 2, Freq(item)[k], 9);
		// Clearing the time buffer shows InverseFft rebuilds the samples from magnitudes and
		// phases alone.
		for (int i = 0; i < n; i++) Time(item)[i] = 0;
		Assert.True(Module1.InverseFft(item));
		for (int i = 0; i < n; i++) Assert.Equal(sine[i], Time(item)[i], 9);
	}

	[Fact]
	public void WindowedTransformOfAnySizeAndEmptyItems()
	{
		// 48 is not a power of two, so the transform must accept any size.
		const int n = 48, k = 7;
		var sine = new double[n];
		for (int i = 0; i < n; i++) sine[i] = Math.Cos(2 * Math.PI * k * i / n);
		CDSPFFTData* item = NewFft(n, 48000, 1, sine);
		Assert.True(Module1.WindowedForwardFft(item, (int)CDSPFFTData.WINDOW_TYPE.WND_HANNING));
		// The window is applied in place: the time buffer holds the windowed samples, which start
		// at zero.
		Assert.Equal(0.0, Time(item)[0], 12);
		Assert.Equal(k, Module1.MaxValueIndex(Module1.GetFreqDataObject(item)));
		var windowed = new double[n];
		// The windowed samples are saved and cleared, so the inverse must reproduce the windowed,
		// not the original, signal.
		for (int i = 0; i < n; i++) { windowed[i] = Time(item)[i]; Time(item)[i] = 0; }
		Assert.True(Module1.InverseFft(item));
		for (int i = 0; i < n; i++) Assert.Equal(windowed[i], Time(item)[i], 9);
		// An item never allocated makes both transforms return false.
		var empty = (CDSPFFTData*)Module1.CreateFftDataObject();
		Assert.False(Module1.WindowedForwardFft(empty, 0));
		Assert.False(Module1.InverseFft(empty));
	}

	[Fact]
	public void SetFftDataFillsTheBuffersItsTypeOwns()
	{
		double[] a = { 1, 2, 3, 4 }, b = { 5, 6, 7, 8 };
		fixed (double* pa = a, pb = b)
		{
			CDSPFFTData* t1 = NewFft(4);
			// For type 1 only the first three time and freq entries are copied, and a null phase
			// leaves phase at zero.
			Assert.Equal(3, Module1.SetFftData(t1, 3, pa, pb, null));
			Assert.Equal(new[] { 3.0, 0.0, 7.0, 0.0 }, new[] { Time(t1)[2], Time(t1)[3], Freq(t1)[2], Phase(t1)[0] });
			CDSPFFTData* t2 = NewFft(4, type: 2);
			// Type 2 fills freq and phase but not time, even with a time source given.
			Assert.Equal(4, Module1.SetFftData(t2, 4, pa, pb, pa));
			Assert.Equal(new[] { 0.0, 8.0, 4.0 }, new[] { Time(t2)[0], Freq(t2)[3], Phase(t2)[3] });
			var t3 = (CDSPFFTData*)Module1.CreateFftDataObject();
			Assert.Equal(0, Module1.SetFftData(t3, 4, pa, pb, pa));
			// The three-argument form takes size then type; type 3 allocates nothing and returns
			// 0, but the type is still recorded.
			Assert.Equal(0, Module1.AllocFftData(t3, 4, 3));
			Assert.Equal(3, Module1.GetFftDataType(t3));
			Assert.Equal(0, Module1.SetFftData(t3, 4, pa, pb, pa));
		}
	}

	[Fact]
	public void CopyTakesShapeSamplesAndSettings()
	{
		CDSPFFTData* source = NewFft(8, 44100, 1, 1, -2, 3);
		Module1.SetGain(source, 0.5);
		Module1.SetDelay(source, 2.5);
		var copy = (CDSPFFTData*)Module1.CreateFftDataObject();
		Assert.True(Module1.CopyFftData(copy, source));
		Assert.True(Module1.FftDataSettingsMatch(copy, source));
		// Gain and delay sit at byte offsets 48 and 56 of the item.
		Assert.Equal(0.5, *(double*)((byte*)copy + 48));
		Assert.Equal(2.5, *(double*)((byte*)copy + 56));
		// The copy owns separate buffers, so changing it leaves the source as it was.
		Time(copy)[1] = 9;
		Assert.Equal(-2.0, Time(source)[1]);
		// FftDataEquals copies the samples of a source of the same type and size.
		Assert.True(Module1.FftDataEquals(copy, source));
		Assert.Equal(-2.0, Time(copy)[1]);

		// A type 3 item has no buffers, yet copying it still passes on its type and size.
		var shapeOnly = (CDSPFFTData*)Module1.CreateFftDataObject();
		Module1.AllocFftData(shapeOnly, 16, 3);
		Assert.True(Module1.CopyFftData(copy, shapeOnly));
		Assert.Equal(3, Module1.GetFftDataType(copy));
		Assert.Equal(16, Module1.GetFftDataSize(copy));
		// A null source fails and resets the destination to type 0.
		Assert.False(Module1.CopyFftData(copy, null));
		Assert.Equal(0, Module1.GetFftDataType(copy));
	}

	[Fact]
	public void ChecksCompareTypeSizeAndRate()
	{
		CDSPFFTData* a = NewFft(8), b = NewFft(8), bigger = NewFft(16), type2 = NewFft(8, type: 2);
		Assert.True(Module1.FftDataSizesMatch(a, b) && Module1.FftDataRatesMatch(a, b) && Module1.FftDataSettingsMatch(a, b));
		// Type matching ignores size.
		Assert.True(Module1.FftDataTypesMatch(a, bigger));
		Assert.False(Module1.FftDataSizesMatch(a, bigger));
		Assert.False(Module1.FftDataEquals(a, bigger));
		Assert.False(Module1.FftDataTypesMatch(a, type2));
		Assert.Equal(44100.0, Module1.SetFftSampleRate(b, 44100));
		// The new rate is passed down to the phase part as well.
		Assert.Equal(44100.0, Module1.GetSampRate(Module1.GetPhaseDataObject(b)));
		Assert.False(Module1.FftDataRatesMatch(a, b));
		Assert.False(Module1.FftDataSettingsMatch(a, b));
		Assert.True(Module1.FftDataSizesMatch(a, b));

		CDSPFFTData* other2 = NewFft(8, type: 2);
		Time(other2)[0] = 1;
		Phase(other2)[7] = 1;
		// Between type 2 items only phase is copied; the time buffer keeps its zero.
		Assert.True(Module1.FftDataEquals(type2, other2));
		Assert.Equal(new[] { 0.0, 1.0 }, new[] { Time(type2)[0], Phase(type2)[7] });

		Module1.SetFftDataUsed(a, 5);
		Assert.Equal(5, Module1.GetFftDataUsed(a));
		// The used count is stored in each part, at offset 12 of the phase part.
		Assert.Equal(5, *(int*)((byte*)Module1.GetPhaseDataObject(a) + 12));
		var empty = (CDSPFFTData*)Module1.CreateFftDataObject();
		Module1.SetFftDataUsed(empty, 5);
		// On an empty item the used count is ignored and the rate stays 0.
		Assert.Equal(0.0, Module1.SetFftSampleRate(empty, 44100));
		Assert.Equal(0.0, Module1.GetFftSampleRate(empty));
	}

	[Fact]
	public void InvertFreqMagnitudesCountsByType()
	{
		double[] mag = { 2, 4, 5, 8 }, ph = { 10, -20, 30, 40 };
		fixed (double* m = mag, p = ph)
		{
			CDSPFFTData* t1 = NewFft(4, 48000, 1, 1, 2, 3, 4);
			Module1.SetFftData(t1, 4, null, m, p);
			// For type 1, time samples are negated, magnitudes in bins 0..N/2 become reciprocals
			// (2 to 0.5, 5 to 0.2, bin 3 keeps 8) and phases are negated; the count returned is
			// the size.
			Assert.Equal(4, Module1.InvertFreqMagnitudes(t1));
			Assert.Equal(new[] { -1.0, -4.0, 0.5, 0.2, 8.0, -10.0, 20.0 },
				new[] { Time(t1)[0], Time(t1)[3], Freq(t1)[0], Freq(t1)[2], Freq(t1)[3], Phase(t1)[0], Phase(t1)[1] });
			CDSPFFTData* t2 = NewFft(4, type: 2);
			Module1.SetFftData(t2, 4, null, m, p);
			Time(t2)[0] = 1;
			// Type 2 leaves time alone but inverts all four magnitudes, so bin 3 gives 1/8 =
			// 0.125.
			Assert.Equal(4, Module1.InvertFreqMagnitudes(t2));
			Assert.Equal(new[] { 1.0, 0.125, -40.0 }, new[] { Time(t2)[0], Freq(t2)[3], Phase(t2)[3] });
		}
		Assert.Equal(0, Module1.InvertFreqMagnitudes((CDSPFFTData*)Module1.CreateFftDataObject()));
	}

	[Fact]
	public void InvertedSpectrumGivesTheInverseFilter()
	{
		// h = [1, 0.5]: the inverse filter is (-0.5)^i; only bins 0..N/2 are inverted.
		CDSPFFTData* h = NewFft(64, 48000, 1, 1, 0.5);
		// Reciprocal magnitudes with negated phases give 1/(1 + 0.5 z^-1), whose series is
		// (-0.5)^i; the wrap-around term over 64 samples is 0.5^64, far below the 9-digit
		// tolerance.
		Assert.True(Module1.WindowedForwardFft(h, 0));
		Module1.InvertFreqMagnitudes(h);
		Assert.True(Module1.InverseFft(h));
		for (int i = 0; i < 8; i++) Assert.Equal(Math.Pow(-0.5, i), Time(h)[i], 9);
	}

	[Fact]
	public void NormalizeToReferenceScalesByTheReferenceBin()
	{
		double[] mag = { 2, 2, 2, 2 }, refMag = { 1, 2, 4, 8 }, ph = { 30, 30, 30, 30 }, refPh = { 10, 20, 30, 40 };
		fixed (double* m = mag, r = refMag, p = ph, rp = refPh)
		{
			CDSPFFTData* item = NewFft(4, 4000), reference = NewFft(4, 4000), plain = NewFft(4, 4000);
			Module1.SetFftData(item, 4, null, m, p);
			Module1.SetFftData(plain, 4, null, m, p);
			Module1.SetFftData(reference, 4, null, r, rp);
			// At 2500 Hz the reference bin is 2, magnitude 4, so each bin becomes 2 * 4 / ref,
			// e.g. 2 * 4 / 1 = 8, and phase becomes own minus reference, 30 - 10 = 20.
			Assert.True(Module1.NormalizeToReference(item, reference, 2500));
			Assert.Equal(new[] { 8.0, 4.0, 2.0, 1.0, 20.0, -10.0 },
				new[] { Freq(item)[0], Freq(item)[1], Freq(item)[2], Freq(item)[3], Phase(item)[0], Phase(item)[3] });
			// A zero frequency divides by the reference alone: 2 / 1 = 2 and 2 / 8 = 0.25.
			Assert.True(Module1.NormalizeToReference(plain, reference, 0));
			Assert.Equal(new[] { 2.0, 0.25 }, new[] { Freq(plain)[0], Freq(plain)[3] });
		}
	}

	// A maximum-length sequence of period 2^10 - 1 from the LFSR a[k+10] = a[k+3] ^ a[k], as ±1.
	static double[] Mls(int n)
	{
		// For n = 10 the period is 1023; a single seeded 1 starts the register.
		int len = (1 << n) - 1;
		var bits = new int[len + n];
		bits[0] = 1;
		for (int k = 0; k + n < bits.Length; k++) bits[k + n] = bits[k + 3] ^ bits[k];
		var s = new double[len];
		// Bit 0 maps to +1 and bit 1 to -1.
		for (int i = 0; i < len; i++) s[i] = 1 - 2 * bits[i];
		return s;
	}

	static double[] Impulse(double[] response)
	{
		// Items are one sample longer than the 1023-sample sequence.
		int n = response.Length + 1;
		CDSPFFTData* stimulus = NewFft(n, 48000, 1, Mls(10)), measured = NewFft(n, 48000, 1, response);
		int[] inTable = new int[n], outTable = new int[n];
		fixed (int* ti = inTable, to = outTable)
		{
			// The tables built from the stimulus let MlsTransform turn the measured response into
			// an impulse response in its time buffer.
			Assert.True(Module1.GenerateMlsTables(measured, ti, to, stimulus));
			Assert.True(Module1.MlsTransform(measured, ti, to));
		}
		var h = new double[n];
		for (int i = 0; i < n; i++) h[i] = Time(measured)[i];
		return h;
	}

	[Fact]
	public void MlsShowsTheDelayAndGainOfTheResponse()
	{
		double[] s = Mls(10), y = new double[s.Length];
		// The response is the stimulus delayed by 7 samples at half level, so the impulse is 0.5
		// at index 7.
		for (int i = 0; i < s.Length; i++) y[(i + 7) % s.Length] = 0.5 * s[i];
		double[] h = Impulse(y);
		Assert.Equal(7, Array.IndexOf(h, h.Max()));
		Assert.Equal(0.5, h[7], 9);
		// The sample past the period repeats the one before it.
		Assert.Equal(h[1022], h[1023]);
	}

	[Fact]
	public void ConvolveFiltersTheSamplesWithTheKernel()
	{
		CDSPFFTData* signal = NewFft(8, 48000, 1, 1, 2, 3), kernel = NewFft(8, 48000, 1, 1, -1);
		Assert.True(Module1.Convolve(signal, kernel));
		// Convolving 1, 2, 3 with 1, -1 gives differences 1, 1, 1, -3, which fit in 8 samples
		// without wrapping.
		for (int i = 0; i < 8; i++) Assert.Equal(new[] { 1.0, 1, 1, -3, 0, 0, 0, 0 }[i], Time(signal)[i]);
		// A size mismatch fails and leaves the signal unchanged.
		Assert.False(Module1.Convolve(signal, NewFft(4, 48000, 1, 1)));
		Assert.Equal(-3.0, Time(signal)[3]);
	}

	[Fact]
	public void CrossCorrelationIsCircularOverAllButTheLastSample()
	{
		CDSPFFTData* own = NewFft(8, 48000, 1, 0, 0, 0, 0, 0, 1, 0, 5), other = NewFft(8, 48000, 1, 0, 0, 1, 0, 0, 0, 0, 5);
		Assert.True(Module1.CrossCorrelate(own, other));
		// Only the first 7 samples are used: the peaks at 5 and 2 meet at lag (2 - 5) mod 7 = 4,
		// and the sum is divided by 7.
		for (int lag = 0; lag < 7; lag++) Assert.Equal(lag == 4 ? 1.0 / 7 : 0.0, Time(own)[lag], 12);
		Assert.Equal(Time(own)[6], Time(own)[7]);
		Assert.False(Module1.CrossCorrelate(own, NewFft(4)));
	}

	[Fact]
	public void WindowCoefficientsAtTheEndsAndTheMiddle()
	{
		CDSPFFTData* item = NewFft(21);
		double W(int type, int sample) => Module1.WindowCoefficient(item, (CDSPFFTData.WINDOW_TYPE)type, sample);
		// A sample outside 0..20 gives 0; type 0 and an unknown type 99 give 1.
		Assert.Equal(new[] { 0.0, 0.0, 1.0, 1.0 }, new[] { W(3, -1), W(0, 21), W(0, 0), W(99, 20) });
		double[][] expected =
		{
			new[] { 0.0, 0.5, 1.0, 0.5, 0.0 },
			new[] { 0.0, 0.5, 1.0, 0.5, 0.0 },
			new[] { 0.0, 0.5, 1.0, 0.5, 0.0 },
			new[] { 0.07672, 0.53836, 1.0, 0.53836, 0.07672 },
			new[] { 0.0, 0.34, 1.0, 0.34, 0.0 },
			new[] { 0.00006, 0.21747, 1.0, 0.21747, 0.00006 },
		};
		for (int type = 1; type <= 6; type++)
		{
			// Each window is 1 at the centre sample 10 and symmetric; type 1 is sampled nearer its
			// ends because it already reaches 0.5 at samples 1 and 19.
			double[] at = { W(type, 0), W(type, type == 1 ? 1 : 5), W(type, 10), W(type, type == 1 ? 19 : 15), W(type, 20) };
			for (int i = 0; i < 5; i++) Assert.Equal(expected[type - 1][i], at[i], 5);
		}
	}
}
