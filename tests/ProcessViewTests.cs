/*
 * Tests the signal generator, arbitrary filter and oscilloscope views by reading and writing their
 * fields at fixed byte offsets and calling the program's functions through Module1. Each view is
 * attached to a fresh document whose channel count, size and rate are set before the view's
 * OnInitialUpdate runs, so the view builds its per-channel state from them. The tests then set
 * channel bar fields, call the generator, sweep, filter or prepare functions, and compare the
 * results with values computed in managed code. The filter tests call Prepare, Process and Finish
 * in that order.
 */
using System;
using Xunit;

/// <summary>Signal generator, arbitrary filter, oscilloscope: the processing views.</summary>
public unsafe class ProcessViewTests
{
	/// <summary>A document from the program's create function, shaped by the test, with the view
	/// attached and its OnInitialUpdate called through its table as the framework does.</summary>
	static CDspDoc* Attach(CObject* view, int chans = 2, int size = 4096, double rate = 96000)
	{
		// The document fields are written before the view is added because OnInitialUpdate reads
		// them: offset 168 takes the channel count, 156 the size and 160 the rate.
		var doc = (CDspDoc*)Module1.CreateDspDocObject();
		*(int*)((nint)doc + 168) = chans;
		*(int*)((nint)doc + 156) = size;
		*(double*)((nint)doc + 160) = rate;
		Module1.DocumentAddView((CDocument*)doc, (CView*)view);
		((delegate*<void*, void>)Module1.VtableOf(view)[Module1.VtOnInitialUpdate])(view);
		return doc;
	}

	/// <summary>
	/// Reads the pointer stored at the byte offset in obj and returns it typed as T*, so a null
	/// field comes back as null.
	/// </summary>
	static T* Field<T>(void* obj, int offset) where T : unmanaged => *(T**)((nint)obj + offset);

	/// <summary>
	/// The tests write samples through this pointer and expect the views to see them.
	/// </summary>
	static double* Time(CDSPFFTDataList* list, int ch) => (double*)Module1.GetChannelTimeData(list, ch);

	/// <summary>
	/// Every generator test uses 512 samples at 48000 Hz, and only the channel count varies.
	/// </summary>
	static CSigGenView* SigGen(int chans) { var v = (CSigGenView*)Module1.CreateSigGenView(); Attach((CObject*)v, chans, 512, 48000); return v; }

	[Fact]
	public void SigGenInitialUpdateBuildsChannelBarsAndDataFromTheDocument()
	{
		CSigGenView* view = SigGen(3);
		var bars = Field<CObList>(view, 1124);
		// The bar list's int at offset 12 is checked as its count: one bar per document channel.
		Assert.Equal(3, *(int*)((nint)bars + 12));
		for (int i = 0; i < 3; i++)
		{
			// Bar i carries i + 1 at offset 168, so channel 0 holds 1.
			Assert.Equal(i + 1, *(int*)((nint)Module1.GetChannelControl(view, i) + 168));
		}
		// An index equal to the channel count yields null rather than a bar.
		Assert.True(Module1.GetChannelControl(view, 3) == null);
		Assert.Equal(3, *(int*)((nint)view + 1112));
		var data = Field<CDSPFFTDataList>(view, 1128);
		// The data list has one channel per document channel, and its last channel takes the
		// document's size and rate.
		Assert.Equal(3, *(int*)((nint)data + 44));
		Assert.Equal(512, Module1.GetChannelSize(data, 2));
		Assert.Equal(48000.0, Module1.GetChannelSampleRate(data, 2));
		Assert.True(Field<byte>(view, 672) != null && Field<byte>(view, 1100) != null);
		// A second update keeps both lists.
		Module1.SigGenViewOnInitialUpdate(view);
		// Pointer equality shows that a second update reuses both lists, and the count stays 3
		// rather than growing to 6.
		Assert.True(bars == Field<CObList>(view, 1124) && data == Field<CDSPFFTDataList>(view, 1128));
		Assert.Equal(3, *(int*)((nint)bars + 12));
		// No channels: an empty list, the current channel left as it was.
		CSigGenView* none = SigGen(0);
		Assert.Equal(0, *(int*)((nint)Field<CObList>(none, 1124) + 12));
		Assert.Equal(0, *(int*)((nint)none + 1112));
	}

	/// <summary>
	/// One generator with its expected value at phase π/4, at 3π/2, and while output is suppressed.
	/// </summary>
	struct Wave
	{
		public nint Fn;
		public double First, Second, Off;
	}

	static Wave W(delegate*<CSigGenView*, CSigGenChanDlgBar*, double> fn, double first, double second, double off) =>
		new Wave { Fn = (nint)fn, First = first, Second = second, Off = off };

	[Fact]
	public void WavesFollowThePhaseAndOnlyModesTwoAndThreeSwitchOutputOff()
	{
		CSigGenView* view = SigGen(1);
		CSigGenChanDlgBar* bar = Module1.GetChannelControl(view, 0);
		// r is sin(π/4) = cos(π/4) ≈ 0.7071, the sine and cosine value at the first phase.
		double r = Math.Sqrt(0.5);
		// Values at phase π/4 (first half, inside the default pulse 0..0.5 of the period), at 3π/2, and when off.
		Wave[] waves =
		{
			W(&Module1.SineWave, r, -1, 0), W(&Module1.InvertedSineWave, -r, 1, 0),
			W(&Module1.CosineWave, r, 0, 1), W(&Module1.InvertedCosineWave, -r, 0, 1),
			W(&Module1.SquareWave, -1, 1, -1), W(&Module1.InvertedSquareWave, 1, -1, -1),
			W(&Module1.UnipolarSquareWave, 0, 1, 0), W(&Module1.InvertedUnipolarSquareWave, 1, 0, 0),
			W(&Module1.NegativeSquareWave, 0, -1, 0), W(&Module1.InvertedNegativeSquareWave, -1, 0, 0),
			W(&Module1.TriangleWave, 0.5, -1, 0), W(&Module1.InvertedTriangleWave, -0.5, 1, 0),
			W(&Module1.RampUpWave, -0.75, 0.5, -1), W(&Module1.RampDownWave, 0.75, -0.5, -1),
			W(&Module1.RampDownWaveIdleHigh, 0.75, -0.5, 1), W(&Module1.RampUpWaveIdleHigh, -0.75, 0.5, 1),
			W(&Module1.PulseWave, 1, -1, -1), W(&Module1.InvertedPulseWave, -1, 1, 1),
			W(&Module1.UnipolarPulseWave, 1, 0, 0), W(&Module1.InvertedUnipolarPulseWave, 0, 1, 1),
			W(&Module1.NegativePulseWave, -1, 0, 0), W(&Module1.InvertedNegativePulseWave, 0, -1, -1),
		};
		// (mode, output switch, suppressed)
		foreach (var (mode, enabled, off) in new[] { (0, 0, false), (2, 1, false), (2, 0, true), (3, 0, true) })
		{
			*(int*)((nint)bar + 184) = mode;
			*(short*)((nint)bar + 296) = (short)enabled;
			// Each of the 22 waves is checked at two phases in every mode. The phase is written to
			// bar + 248 before each call because the generator reads it from there.
			for (int i = 0; i < waves.Length; i++)
			{
				var fn = (delegate*<CSigGenView*, CSigGenChanDlgBar*, double>)waves[i].Fn;
				*(double*)((nint)bar + 248) = Math.PI / 4;
				// Example: SineWave gives r at π/4 and -1 at 3π/2. In modes 2 and 3 with the
				// switch at 0 it gives 0, while CosineWave gives 1.
				Assert.True(Math.Abs((off ? waves[i].Off : waves[i].First) - fn(view, bar)) < 1e-12, $"wave {i} mode {mode} at π/4");
				*(double*)((nint)bar + 248) = 1.5 * Math.PI;
				Assert.True(Math.Abs((off ? waves[i].Off : waves[i].Second) - fn(view, bar)) < 1e-12, $"wave {i} mode {mode} at 3π/2");
			}
			// Noise maps a 15-bit rand() onto [-1, 1].
			double noise = (Module1.NoiseWave(view, bar) + 1) * 32767 / 2;
			// The mapping (v + 1) * 32767 / 2 sends -1 to 0 and 1 to 32767, and it must land on an
			// integer. When output is suppressed the result is exactly 16383.5, which means
			// NoiseWave returned 0.
			Assert.True(off ? noise == 32767 / 2.0 : noise >= 0 && noise <= 32767 && Math.Abs(noise - Math.Round(noise)) < 1e-6);
		}
	}

	[Fact]
	public void PseudoRandomSequencesAreComplementaryMaximalLengthRegisters()
	{
		CSigGenView* view = SigGen(2);
		CSigGenChanDlgBar* a = Module1.GetChannelControl(view, 0), b = Module1.GetChannelControl(view, 1);
		// One full period of the 16-bit register (taps 0xB400, seed 1) needs a count of 65536.
		*(int*)((nint)a + 256) = *(int*)((nint)b + 256) = 65536;
		int ones = 0, period = 0;
		for (int i = 0; i < 65535; i++)
		{
			// Both bars have the same count, and at every step the sequence equals 1 minus the
			// sample, so the two outputs are complements.
			double seq = Module1.PseudoRandomSequence(view, i, a), sample = Module1.SigGenView_GetPseudoRandomSample(view, i, b);
			Assert.Equal(1.0 - sample, seq);
			// From seed 1 the feedback first sets bit 0 on the 11th step (bit 10 is a tap).
			if (i <= 10) Assert.Equal(i == 10 ? 1.0 : 0.0, sample);
			ones += (int)sample;
			// The period ends when the low 16 bits of b + 308 return to the seed 1. The expected
			// 65535 is 2^16 - 1, the longest period a 16-bit register can have.
			if (period == 0 && (*(int*)((nint)b + 308) & 0xFFFF) == 1) period = i + 1;
		}
		Assert.Equal(65535, period);
		// A maximal-length sequence of 65535 bits holds 32768 ones, one more than its zeros.
		Assert.Equal(32768, ones);
		// From the last sample (count - 1) on: fixed outputs, the register held.
		int state = *(int*)((nint)a + 308);
		// At index count - 1 = 65535 and beyond, including 70000, the sequence returns 1, the
		// sample returns 0, and neither register moves.
		Assert.Equal(1.0, Module1.PseudoRandomSequence(view, 65535, a));
		Assert.Equal(0.0, Module1.SigGenView_GetPseudoRandomSample(view, 70000, b));
		Assert.Equal(state, *(int*)((nint)a + 308));
		Assert.Equal(state, *(int*)((nint)b + 308));
	}

	[Fact]
	public void SweepValueIsTheOffsetOfEachMode()
	{
		CSigGenView* view = SigGen(1);
		CSigGenChanDlgBar* bar = Module1.GetChannelControl(view, 0);
		// Sweep 20..1000, step 50 of 100.
		*(double*)((nint)bar + 192) = 20;
		*(double*)((nint)bar + 200) = 1000;
		*(double*)((nint)bar + 280) = 50;
		*(double*)((nint)bar + 288) = 100;
		// With log10(100) = 2, log ≈ 0.8495 is the logarithmic position of step 50, and pow =
		// 10^-0.5 ≈ 0.3162.
		double log = Math.Log10(50) / 2, pow = Math.Sqrt(10) / 10;
		// The span is 1000 - 20 = 980. Mode 4 is linear (980 * 50 / 100 = 490), modes 5 to 8 are
		// the logarithmic and power curves and their mirrors, and modes 0 to 3 and 9 give 0.
		double[] expected = { 0, 0, 0, 0, 490, 980 * log, 980 * (1 - log), 980 * (1 - pow), 980 * pow, 0 };
		for (int mode = 0; mode < expected.Length; mode++)
		{
			*(int*)((nint)bar + 184) = mode;
			Assert.Equal(expected[mode], Module1.SigGenView_GetSweepValue(view, bar), 9);
		}
		*(int*)((nint)bar + 184) = -1;
		// A negative mode also yields 0.
		Assert.Equal(0.0, Module1.SigGenView_GetSweepValue(view, bar));
	}

	/// <summary>An arbitrary filter view on a new document whose working channels hold two test signals.</summary>
	static CArbFilterView* ArbFilter(int rule, out CDspDoc* doc, out double[] x0, out double[] x1)
	{
		var view = (CArbFilterView*)Module1.CreateArbFilterView();
		doc = Attach((CObject*)view);
		*(int*)((nint)view + 1668) = rule;
		x0 = new double[4096];
		x1 = new double[4096];
		// Channel 0 gets five sine cycles plus a 0.25 offset. Channel 1 gets nine cosine cycles
		// scaled by (i % 7) / 7, whose steps make a one-sample shift visible at most samples.
		var work = Field<CDSPFFTDataList>(doc, 196);
		for (int i = 0; i < 4096; i++)
		{
			Time(work, 0)[i] = x0[i] = Math.Sin(2 * Math.PI * 5 * i / 4096) + 0.25;
			Time(work, 1)[i] = x1[i] = Math.Cos(2 * Math.PI * 9 * i / 4096) * (i % 7) / 7;
		}
		return view;
	}

	static void AssertOutput(CDspDoc* doc, CArbFilterView* view, Func<int, double> ch0, Func<int, double> ch1)
	{
		var output = Field<CDSPFFTDataList>(view, 672);
		// The view's output list is the document's working list, so filtering overwrites the input
		// in place, which is why the test keeps the copies x0 and x1.
		Assert.True(output == Field<CDSPFFTDataList>(doc, 196));
		for (int i = 0; i < 4096; i++)
		{
			Assert.True(Math.Abs(Time(output, 0)[i] - ch0(i)) < 1e-9 && Math.Abs(Time(output, 1)[i] - ch1(i)) < 1e-9, $"sample {i}");
		}
	}

	[Fact]
	public void ArbitraryFilterRule0MultipliesMagnitudesAndAddsPhases()
	{
		CArbFilterView* view = ArbFilter(0, out CDspDoc* doc, out double[] x0, out double[] x1);
		var filter = Field<CDSPFFTDataList>(view, 1752);
		// Output 0: gain 2; output 1: a linear phase that delays by one sample (circular).
		for (int k = 0; k < 4096; k++)
		{
			((double*)Module1.GetChannelMagnitudeData(filter, 0))[k] = 2;
			((double*)Module1.GetChannelPhaseData(filter, 1))[k] = -360.0 * k / 4096;
		}
		// Prepare, Process and Finish each report success as 1.
		Assert.Equal(1, Module1.ArbFilterPrepare(view));
		// Rule 0 does not rebuild the filter's time samples (still the flat response's impulse).
		Assert.Equal(1.0, Time(filter, 0)[0]);
		Assert.Equal(1, Module1.ArbFilterProcess(view));
		Assert.Equal(1, Module1.ArbFilterFinish(view));
		// (i + 4095) % 4096 is i - 1 wrapped, so sample 0 reads x1[4095]: the phase-only delay is
		// circular.
		AssertOutput(doc, view, i => 2 * x0[i], i => x1[(i + 4095) % 4096]);
	}

	[Fact]
	public void ArbitraryFilterRule1ConvolvesWithTheFilterAndOtherRulesOnlyCopy()
	{
		CArbFilterView* view = ArbFilter(1, out CDspDoc* doc, out double[] x0, out double[] x1);
		var filter = Field<CDSPFFTDataList>(view, 1752);
		// Spectra of the kernels 2δ[n] and δ[n-1] (phases in degrees) for Prepare to invert.
		for (int k = 0; k < 4096; k++)
		{
			((double*)Module1.GetChannelMagnitudeData(filter, 0))[k] = 2;
			((double*)Module1.GetChannelMagnitudeData(filter, 1))[k] = 1;
			((double*)Module1.GetChannelPhaseData(filter, 1))[k] = -360.0 * k / 4096;
		}
		// Under rule 1, Prepare turns these spectra back into time-domain kernels.
		Assert.Equal(1, Module1.ArbFilterPrepare(view));
		Assert.Equal(1, Module1.ArbFilterProcess(view));
		Assert.Equal(1, Module1.ArbFilterFinish(view));
		// Linear convolution: the delayed channel starts from silence.
		AssertOutput(doc, view, i => 2 * x0[i], i => i == 0 ? 0 : x1[i - 1]);

		// Rule 2 runs Process alone and leaves the working channels equal to the input.
		view = ArbFilter(2, out doc, out x0, out x1);
		Assert.Equal(1, Module1.ArbFilterProcess(view));
		AssertOutput(doc, view, i => x0[i], i => x1[i]);
	}

	[Fact]
	public void OscilloscopePrepareClearsBuffersAndStoresSamplePeriods()
	{
		var view = (COscView*)Module1.CreateOscView();
		Attach((CObject*)view, 2, 256, 48000);
		// Both lists are filled with i + 1 so that any sample Prepare fails to zero stays
		// non-zero.
		CDSPFFTDataList* first = Field<CDSPFFTDataList>(view, 672), second = Field<CDSPFFTDataList>(view, 676);
		for (int i = 0; i < 256; i++)
		{
			Time(first, 0)[i] = Time(first, 1)[i] = Time(second, 0)[i] = Time(second, 1)[i] = i + 1;
		}
		// OscViewPrepare is the view's Prepare.
		Assert.Equal(1, ((delegate*<void*, int>)Module1.VtableOf(view)[Module1.VtPrepare])(view));
		for (int ch = 0; ch < 2; ch++)
		{
			// Per-channel blocks start at 1424 and are 48 bytes apart. Each holds the first list's
			// time data pointer, the sample count at +4 and the sample period at +8.
			nint block = (nint)view + 1424 + ch * 48;
			Assert.True(*(double**)block == Time(first, ch));
			Assert.Equal(256, *(int*)(block + 4));
			// The period is 1 / 48000 s, about 20.83 µs.
			Assert.Equal(1 / 48000.0, *(double*)(block + 8));
			for (int i = 0; i < 256; i++)
			{
				Assert.True(Time(first, ch)[i] == 0 && Time(second, ch)[i] == 0, $"channel {ch} sample {i}");
			}
		}
		// Prepare also leaves 1 in the view's ints at 1188 and 1260.
		Assert.Equal(1, *(int*)((nint)view + 1188));
		Assert.Equal(1, *(int*)((nint)view + 1260));
	}
}
