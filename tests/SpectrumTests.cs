using System;
using Xunit;

/// <summary>Spectrum measurements through CDSPData.</summary>
public unsafe class SpectrumTests
{
	/// <summary>A data part as CDSPFFTData's allocation makes one: a 32-byte object and AllocNewData.</summary>
	internal static CDSPData* NewData(int size, double rate, params (int bin, double value)[] bins)
	{
		var data = (CDSPData*)Module1.@new(32u);
		Assert.True(Module1.AllocNewData(data, 2, size, rate));
		double* values = (double*)Module1.GetDataStore(data);
		foreach (var (bin, value) in bins)
		{
			values[bin] = value;
		}
		return data;
	}

	[Fact]
	public void HarmonicDistortionOfATone()
	{
		// 256 bins at 25600 Hz: 100 Hz a bin, the tone at 1000 Hz, harmonics 3% and 4%.
		CDSPData* data = NewData(256, 25600, (10, 1.0), (20, 0.03), (30, 0.04));
		Assert.Equal(10, Module1.MaxValueIndex(data));
		Assert.Equal(10, Module1.FundFreqIndex(data, 1000));
		Assert.Equal(30, Module1.HarmonicPeakIndex(data, 10));
		Assert.Equal(3.0, Module1.DistortionSignalLevel(data, 1000, 2), 9);
		Assert.Equal(5.0, Module1.DistortionTHD(data, 1000), 9);
		Assert.Equal(5.0, Module1.DistortionTHD(data, 0), 9);
		Assert.Equal(5.0, Module1.CalcThd(data, 1000), 9);
		Assert.Equal(5.0, Module1.CalcThd(data, 0), 9);
	}

	[Fact]
	public void EachImdOrderSumsOnlyItsOwnProducts()
	{
		// Tones at bins 10 and 13; f1 + f2 (bin 23) is second order, 2f1 - f2 (bin 7) third,
		// 2f2 - 2f1 (bin 6) fourth.
		// Each is the products' root-sum-square over the tones' root-sum-square, at any level.
		CDSPData* data = NewData(256, 25600, (10, 1.0), (13, 1.0), (23, 0.01), (7, 0.02), (6, 0.02));
		for (int half = 0; half < 2; half++)
		{
			Assert.Equal(Math.Sqrt(0.5), Module1.CalcImd2(data, 1000, 1300), 9);
			Assert.Equal(Math.Sqrt(2), Module1.CalcImd3(data, 1000, 1300), 9);
			Assert.Equal(Math.Sqrt(2), Module1.CalcImd4(data, 1000, 1300), 9);
			for (int bin = 0; bin < 128; bin++) ((double*)Module1.GetDataStore(data))[bin] /= 2;
		}
		// A zero frequency finds both tones from the spectrum.
		Assert.Equal(Math.Sqrt(0.5), Module1.CalcImd2(data, 0, 1300), 9);
	}

	[Fact]
	public void AllocationCopyAndComparison()
	{
		var data = (CDSPData*)Module1.@new(32u);
		// Only types 1 and 2 allocate, but the shape is stored anyway and the rate reset.
		Assert.Equal(0, Module1.AllocData(data, 8, 3));
		Assert.Equal(96000.0, Module1.GetSampRate(data));
		Assert.Equal(8, Module1.AllocData(data, 8, 1));
		Assert.False(Module1.AllocNewData(data, 0, 8, 48000));
		// Reallocating as another type frees the buffer and keeps no pointer to it.
		Assert.Equal(0, Module1.AllocData(data, 8, 3));
		Assert.True(Module1.GetDataStore(data) == null);

		CDSPData* source = NewData(8, 48000, (1, 2.0), (5, -3.0));
		var copy = (CDSPData*)Module1.@new(32u);
		Assert.True(Module1.CopyDataIn(copy, source));
		Assert.True(Module1.IsEqual(copy, source));
		Assert.Equal(0.0, ((double*)Module1.GetDataStore(copy))[1]);
		Assert.True(Module1.Dup(copy, source));
		Assert.Equal(-3.0, ((double*)Module1.GetDataStore(copy))[5]);
		Assert.Equal(8, Module1.Invert(copy));
		Assert.Equal(3.0, ((double*)Module1.GetDataStore(copy))[5]);

		CDSPData* other = NewData(4, 44100);
		Assert.False(Module1.Dup(copy, other));
		Assert.True(Module1.IsByTypeEqual(copy, other));
		Assert.False(Module1.IsBySizeEqual(copy, other));
		Assert.False(Module1.IsBySampRateEqual(copy, other));
		Assert.False(Module1.IsEqual(copy, other));
	}

	[Fact]
	public void SmoothingAveragingAndPowers()
	{
		CDSPData* data = NewData(5, 1000, (2, 3.0));
		Assert.False(Module1.SmtDataByAvWndw(data, -1));
		Assert.True(Module1.SmtDataByAvWndw(data, 0));
		Assert.True(Module1.SmtDataByAvWndw(data, 1));
		double* values = (double*)Module1.GetDataStore(data);
		Assert.Equal(new[] { 0.0, 1.0, 1.0, 1.0, 0.0 }, new[] { values[0], values[1], values[2], values[3], values[4] });

		double input = 10, average = 4;
		Assert.Equal(10.0, Module1.RunningAvg_n(data, &input, &average, 1, 8));
		Assert.Equal(7.0, Module1.RunningAvg_n(data, &input, &average, 2, 8));
		Assert.Equal(5.0, Module1.RunningAvg_n(data, &input, &average, 8, 6));

		Assert.Equal(0.25, Module1.PowInt(2, -2));
		Assert.Equal(1.0, Module1.PowInt(3, 0));
		Assert.Equal(243.0, Module1.PowInt(3, 5));
	}

	[Fact]
	public void FundamentalIndexIsClampedToTheLowerHalf()
	{
		CDSPData* data = NewData(4096, 96000);
		Assert.Equal(43, Module1.FundFreqIndex(data, 1000));
		Assert.Equal(2048, Module1.FundFreqIndex(data, 1e9));
		Assert.Equal(0, Module1.FundFreqIndex(data, -50));
	}
}
