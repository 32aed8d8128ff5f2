/*
 * Tests of channel lists, which are built with CreateFFTDataList and then given channels by
 * CreateChannels (channels, type, size, rate). Each channel's time, magnitude and phase buffers
 * are written and read through raw double pointers. The checks cover the transform and writer
 * output, deep copying, compatibility tests, per-channel and all-channel setters, and the data
 * log, which holds copies of lists and splices two of them at a crossover frequency. WriteFile
 * captures a writer's output by writing to a temp file through CStdioFile and reading the lines
 * back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Channel lists (CDSPFFTDataList); the data log (CDSPFFTDataLogList).</summary>
public unsafe class ChannelListTests
{
	/// <summary>
	/// The 5-argument CreateChannels must report success for every list these tests build.
	/// </summary>
	static CDSPFFTDataList* NewList(int chans, int type, int size, double rate)
	{
		var list = (CDSPFFTDataList*)Module1.CreateFFTDataList();
		Assert.True(Module1.CreateChannels(list, chans, type, size, rate));
		return list;
	}

	static double* Mag(CDSPFFTDataList* list, int ch) => (double*)Module1.GetChannelMagnitudeData(list, ch);
	static double* Phase(CDSPFFTDataList* list, int ch) => (double*)Module1.GetChannelPhaseData(list, ch);

	/// <summary>Runs write on a CStdioFile opened for create+write, then reads the file's lines back.</summary>
	static string[] WriteFile(Func<IntPtr, int> write, int expected)
	{
		string path = Path.GetTempFileName();
		IntPtr name = Marshal.StringToHGlobalAnsi(path);
		var file = (CStdioFile*)Module1.@new(32u);
		Assert.Equal(1, Module1.StdioFileOpen(file, (sbyte*)name, 0x1001));
		Assert.Equal(expected, write((IntPtr)file));
		Module1.StdioFileClose(file);
		Marshal.FreeHGlobal(name);
		string[] lines = File.ReadAllLines(path);
		// The file is deleted before its line count is asserted, so a failed check leaves no temp
		// file behind.
		File.Delete(path);
		Assert.Equal(expected, lines.Length);
		return lines;
	}

	/// <summary>
	/// The invariant culture makes '.' the decimal separator, whatever the machine's locale is.
	/// </summary>
	static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

	[Fact]
	public void ChannelIsTransformedAndWrittenAsPlotAndSamples()
	{
		// 8 points at 8000 Hz: 1000 Hz a bin; channel 1 holds a 1000 Hz cosine of amplitude 2.
		CDSPFFTDataList* list = NewList(2, 1, 8, 8000);
		double* time = (double*)Module1.GetChannelTimeData(list, 1);
		for (int i = 0; i < 8; i++)
			time[i] = 2 * Math.Cos(2 * Math.PI * i / 8);
		Assert.Equal(1, Module1.ApplyWindow(list, 1, 0));
		// A cosine of amplitude 2 over 8 points gives 8 * 2 / 2 = 8 in bin 1. Channel 0 was never
		// filled, so its bin stays 0.
		Assert.Equal(8.0, Mag(list, 1)[1], 9);
		Assert.Equal(0.0, Mag(list, 0)[1]);

		IntPtr title = Marshal.StringToHGlobalAnsi("Level");
		string[] plot = WriteFile(f => Module1.WriteChannelPlot(list, 1, (CStdioFile*)f, (sbyte*)title, 1.0), 5);
		Assert.Equal("Level", plot[0]);
		Assert.Equal("1000\t18.0618", plot[2]);

		for (int i = 0; i < 8; i++)
			time[i] = 0;
		// The samples were zeroed, yet the written channel-1 samples are the cosine again (2, 0
		// and -2 at samples 0, 2 and 4). UpdateChannel therefore rebuilds the time samples from
		// the stored spectrum.
		Assert.Equal(1, Module1.UpdateChannel(list, 1));
		string[] samples = WriteFile(f => Module1.WriteAll(list, (CStdioFile*)f), 16);
		Assert.All(samples.Take(8), s => Assert.Equal(0.0, Num(s)));
		Assert.Equal(2.0, Num(samples[8]), 9);
		Assert.Equal(0.0, Num(samples[10]), 9);
		Assert.Equal(-2.0, Num(samples[12]), 9);

		// A window reaches the channel's samples: the triangle is 0 at both ends.
		Assert.Equal(1, Module1.ApplyWindow(list, 1, 2));
		Assert.Equal(0.0, time[0]);
	}

	[Fact]
	public void CopyIsDeepAndTransformWalksTheShorterList()
	{
		CDSPFFTDataList* src = NewList(2, 1, 8, 8000);
		for (int i = 0; i < 8; i++)
		{
			((double*)Module1.GetChannelTimeData(src, 1))[i] = i;
			Mag(src, 1)[i] = 10 + i;
			Phase(src, 1)[i] = 20 + i;
		}
		// The gain is set on the source so the copy can be shown to carry it over.
		Module1.SetGain(src, 1, 3);
		var copy = (CDSPFFTDataList*)Module1.CreateFFTDataList();
		Assert.Equal(1, Module1.IsEmpty(copy));
		Assert.True(Module1.CopyFrom(copy, src));
		Assert.Equal(0, Module1.IsEmpty(copy));
		Assert.True(Module1.IsEqualFormat(copy, src));
		Assert.Equal(3.0, Module1.GetGain(copy, 1));
		// The copy has its own magnitude buffer, not a shared pointer, but holds the same values
		// (10 + 7 = 17 at index 7).
		Assert.True(Mag(copy, 1) != Mag(src, 1));
		Assert.Equal(17.0, Mag(copy, 1)[7]);
		Assert.Equal(5.0, ((double*)Module1.GetChannelTimeData(copy, 1))[5]);

		// Three target channels, two sources: two channels of 8 lines, 8 + 8.
		CDSPFFTDataList* target = NewList(3, 1, 8, 8000);
		// The 16 counts 2 channels times 8 lines. Target channel 1 takes all three buffers from
		// the source (6, 16 and 26 at index 6). Channel 2 has no source channel and stays 0.
		Assert.Equal(16, Module1.TransformFrom(target, src));
		Assert.Equal(6.0, ((double*)Module1.GetChannelTimeData(target, 1))[6]);
		Assert.Equal(16.0, Mag(target, 1)[6]);
		Assert.Equal(26.0, Phase(target, 1)[6]);
		Assert.Equal(0.0, Mag(target, 2)[6]);
		// Transforming from an empty list transfers no lines.
		Assert.Equal(0, Module1.TransformFrom(target, (CDSPFFTDataList*)Module1.CreateFFTDataList()));
	}

	[Fact]
	public void CompatibilityChecksCompareSizesRatesAndFormat()
	{
		CDSPFFTDataList* a = NewList(2, 1, 8, 8000);
		CDSPFFTDataList* same = NewList(2, 1, 8, 8000);
		// IsCompatible returns an int flag, while the rate and format checks return bool.
		Assert.Equal(1, Module1.IsCompatible(a, same));
		Assert.True(Module1.IsCompatibleRate(a, same));
		Assert.True(Module1.IsEqualFormat(a, same));

		// Fewer channels: the shared channels agree, the format does not.
		CDSPFFTDataList* fewer = NewList(1, 1, 8, 8000);
		Assert.Equal(1, Module1.IsCompatible(a, fewer));
		Assert.True(Module1.IsCompatibleRate(a, fewer));
		Assert.False(Module1.IsEqualFormat(a, fewer));

		CDSPFFTDataList* longer = NewList(2, 1, 16, 8000);
		// A different channel size breaks compatibility; the rate check alone still passes.
		Assert.Equal(0, Module1.IsCompatible(a, longer));
		Assert.True(Module1.IsCompatibleRate(a, longer));
		Assert.False(Module1.IsEqualFormat(a, longer));

		CDSPFFTDataList* slower = NewList(2, 1, 8, 4000);
		// IsCompatible ignores the sample rate, which only IsCompatibleRate and IsEqualFormat
		// compare.
		Assert.Equal(1, Module1.IsCompatible(a, slower));
		Assert.False(Module1.IsCompatibleRate(a, slower));
		Assert.False(Module1.IsEqualFormat(a, slower));

		// The 4-argument form allocates at 96000 Hz but leaves the list's own rate at 0.
		var old = (CDSPFFTDataList*)Module1.CreateFFTDataList();
		// The 4-argument form returns 16, that is 2 channels times 8 lines. Its arguments are
		// channels, size and type.
		Assert.Equal(16, Module1.CreateChannels(old, 2, 8, 1));
		CDSPFFTDataList* at96k = NewList(2, 1, 8, 96000);
		Assert.Equal(96000.0, Module1.GetChannelSampleRate(old, 1));
		// The per-channel rate matches 96000, but the list's own rate of 0 does not, so the rates
		// are not compatible.
		Assert.False(Module1.IsCompatibleRate(old, at96k));
		Assert.True(Module1.IsCompatibleRate(at96k, NewList(2, 1, 8, 96000)));

		var empty = (CDSPFFTDataList*)Module1.CreateFFTDataList();
		// Two lists with no channels count as compatible.
		Assert.Equal(1, Module1.IsCompatible(empty, (CDSPFFTDataList*)Module1.CreateFFTDataList()));
	}

	[Fact]
	public void GainDelayAndGettersByChannelAllAndMissing()
	{
		CDSPFFTDataList* list = NewList(3, 1, 8, 8000);
		// Setters return the value they stored; the defaults are a gain of 1 and a delay of 0.
		Assert.Equal(2.5, Module1.SetGain(list, 1, 2.5));
		Assert.Equal(new[] { 1.0, 2.5, 1.0 }, new[] { Module1.GetGain(list, 0), Module1.GetGain(list, 1), Module1.GetGain(list, 2) });
		// Channel -1 applies the value to every channel. An out-of-range channel such as 3 returns
		// 0 and changes nothing.
		Assert.Equal(0.5, Module1.SetGain(list, -1, 0.5));
		Assert.Equal(0.0, Module1.SetGain(list, 3, 9));
		Assert.Equal(new[] { 0.5, 0.5, 0.5 }, new[] { Module1.GetGain(list, 0), Module1.GetGain(list, 1), Module1.GetGain(list, 2) });
		Assert.Equal(0.01, Module1.SetDelay(list, 2, 0.01));
		Assert.Equal(new[] { 0.0, 0.0, 0.01 }, new[] { Module1.GetDelay(list, 0), Module1.GetDelay(list, 1), Module1.GetDelay(list, 2) });
		Assert.Equal(0.02, Module1.SetDelay(list, -1, 0.02));
		Assert.Equal(0.0, Module1.SetDelay(list, 3, 1));
		Assert.Equal(new[] { 0.02, 0.02, 0.02 }, new[] { Module1.GetDelay(list, 0), Module1.GetDelay(list, 1), Module1.GetDelay(list, 2) });
		var empty = (CDSPFFTDataList*)Module1.CreateFFTDataList();
		// On a list with no channels even the all-channels form returns 0.
		Assert.Equal(0.0, Module1.SetGain(empty, -1, 4));
		Assert.Equal(0.0, Module1.SetDelay(empty, -1, 4));

		Module1.SetUsed(list, 6);
		// The 2-argument SetUsed sets every channel to 6; the 3-argument form then changes only
		// channel 1, to 5.
		Module1.SetUsed(list, 1, 5);
		Assert.Equal(new[] { 6, 5, 6 }, new[] { Module1.GetChannelUsed(list, 0), Module1.GetChannelUsed(list, 1), Module1.GetChannelUsed(list, 2) });
		Assert.Equal(8, Module1.GetChannelSize(list, 2));
		Assert.Equal(1, Module1.GetChannelType(list, 2));
		Assert.Equal(8000.0, Module1.GetChannelSampleRate(list, 2));
		// Getters for a missing channel return 0, and GetChannel returns null.
		Assert.Equal(0, Module1.GetChannelSize(list, 3) + Module1.GetChannelType(list, 3) + Module1.GetChannelUsed(list, 3));
		Assert.Equal(0.0, Module1.GetChannelSampleRate(list, 3));
		// The null file and title are never used, because channel 3 and channel -1 are rejected
		// first.
		Assert.Equal(0, Module1.ApplyWindow(list, 3, 0) + Module1.UpdateChannel(list, -1) + Module1.WriteChannelPlot(list, 3, null, null, 1));
		Assert.True(Module1.GetChannel(list, 3) == null);

		// Types other than 1 and 2 allocate nothing; the 5-argument form still reports success.
		var odd = (CDSPFFTDataList*)Module1.CreateFFTDataList();
		Assert.Equal(0, Module1.CreateChannels(odd, 2, 8, 3));
		// Even when nothing is allocated, the requested type is still recorded.
		Assert.Equal(3, Module1.GetChannelType(odd, 1));
		Assert.Equal(0, Module1.GetChannelSize(NewList(1, 3, 8, 8000), 0));
	}

	[Fact]
	public void LogSplicesTwoEntriesAtTheCrossoverWithTheirGains()
	{
		// Lower: magnitude i+1, phase i; upper: magnitude 10(i+1), phase 100+i, on both channels.
		CDSPFFTDataList* lower = NewList(2, 1, 8, 8000), upper = NewList(2, 1, 8, 8000);
		for (int ch = 0; ch < 2; ch++)
			for (int i = 0; i < 8; i++)
			{
				Mag(lower, ch)[i] = i + 1;
				Phase(lower, ch)[i] = i;
				Mag(upper, ch)[i] = 10 * (i + 1);
				Phase(upper, ch)[i] = 100 + i;
			}
		var log = (CDSPFFTDataLogList*)Module1.CreateDspFftDataLogList();
		// The log reports empty until the first copy is appended. Each append returns the number
		// of lines copied, 2 channels times 8.
		Assert.Equal(1, Module1.DspFftDataLogListIsEmpty(log));
		Assert.Equal(16, Module1.DspFftDataLogListAppendCopy(log, lower));
		Assert.Equal(16, Module1.DspFftDataLogListAppendCopy(log, upper));
		Assert.Equal(2, Module1.DspFftDataLogListGetCount(log));
		Assert.Equal(0, Module1.DspFftDataLogListIsEmpty(log));
		// Entry 0 channel 0 gets gain 2, so channel 1 keeps 1. Entry 1 gets 0.5 on every channel
		// through -1.
		Assert.Equal(2.0, Module1.DspFftDataLogListSetGain(log, 0, 0, 2.0));
		Assert.Equal(0.5, Module1.DspFftDataLogListSetGain(log, 1, -1, 0.5));
		Assert.Equal(0.5, Module1.DspFftDataLogListGetGain(log, 1, 1));

		// 3000 Hz is line 3. The phase shift is gain * line step (4000 / 8) * 360.
		CDSPFFTDataList* spliced = Module1.DspFftDataLogListSpliceAtCrossover(log, 0, 1, 3000);
		double[] lowerGain = { 2.0, 1.0 };
		for (int ch = 0; ch < 2; ch++)
			for (int i = 0; i < 8; i++)
			{
				bool below = i < 3;
				Assert.Equal(below ? (i + 1) * lowerGain[ch] : 10 * (i + 1) * 0.5, Mag(spliced, ch)[i]);
				Assert.Equal(below ? i + lowerGain[ch] * 500 * 360 : 100 + i + 0.5 * 500 * 360, Phase(spliced, ch)[i]);
			}

		// 0 Hz takes every line from the upper entry; beyond half the rate the crossover is line 4.
		Assert.Equal(5.0, Mag(Module1.DspFftDataLogListSpliceAtCrossover(log, 0, 1, 0), 0)[0]);
		CDSPFFTDataList* high = Module1.DspFftDataLogListSpliceAtCrossover(log, 0, 1, 1e6);
		Assert.Equal(8.0, Mag(high, 0)[3]);
		Assert.Equal(25.0, Mag(high, 0)[4]);
	}

	[Fact]
	public void LogEntriesAreCopiesAndMissingIndexesGiveNothing()
	{
		CDSPFFTDataList* src = NewList(1, 1, 4, 4000);
		double* time = (double*)Module1.GetChannelTimeData(src, 0);
		time[2] = 7;
		var log = (CDSPFFTDataLogList*)Module1.CreateDspFftDataLogList();
		Assert.Equal(4, Module1.DspFftDataLogListAppendCopy(log, src));
		CDSPFFTDataList* entry = Module1.DspFftDataLogListGetEntry(log, 0);
		// The log stores its own copy with the same format, not the list passed in.
		Assert.True(entry != src && Module1.IsEqualFormat(entry, src));
		// The log's sample getters return the entry's own buffers.
		Assert.True(Module1.DspFftDataLogListGetTimeSamples(log, 0, 0) == Module1.GetChannelTimeData(entry, 0));
		time[2] = 9;
		Mag(src, 0)[1] = 3;
		// Changing the source after the append leaves the entry's 7 in place. TransformEntryFrom
		// then copies the current time and magnitude values in (9 and 3).
		Assert.Equal(7.0, ((double*)Module1.DspFftDataLogListGetTimeSamples(log, 0, 0))[2]);
		Assert.Equal(4, Module1.DspFftDataLogListTransformEntryFrom(log, 0, src));
		Assert.Equal(9.0, ((double*)Module1.DspFftDataLogListGetTimeSamples(log, 0, 0))[2]);
		Assert.Equal(3.0, ((double*)Module1.DspFftDataLogListGetMagnitudeSamples(log, 0, 0))[1]);
		Assert.True(Module1.DspFftDataLogListGetPhaseSamples(log, 0, 0) == Module1.GetChannelPhaseData(entry, 0));

		Assert.Equal(4, Module1.DspFftDataLogListGetChannelSize(log, 0, 0));
		Assert.Equal(1, Module1.DspFftDataLogListGetChannelType(log, 0, 0));
		Assert.Equal(4000.0, Module1.DspFftDataLogListGetChannelSampleRate(log, 0, 0));
		Assert.Equal(0.25, Module1.DspFftDataLogListSetDelay(log, 0, 0, 0.25));
		Assert.Equal(0.25, Module1.DspFftDataLogListGetDelay(log, 0, 0));
		Assert.Equal(1.0, Module1.DspFftDataLogListGetGain(log, 0, 0));

		// A missing channel of an existing entry gives null, just as a missing entry does.
		Assert.True(Module1.DspFftDataLogListGetTimeSamples(log, 0, 1) == null);
		Assert.True(Module1.DspFftDataLogListGetTimeSamples(log, 1, 0) == null && Module1.DspFftDataLogListGetMagnitudeSamples(log, 1, 0) == null && Module1.DspFftDataLogListGetPhaseSamples(log, 1, 0) == null);
		Assert.True(Module1.DspFftDataLogListGetEntry(log, 1) == null && Module1.DspFftDataLogListGetEntry(log, -1) == null);
		// A splice needs both entries to exist; the log holds only entry 0, so both calls return
		// null.
		Assert.True(Module1.DspFftDataLogListSpliceAtCrossover(log, 0, 1, 100) == null && Module1.DspFftDataLogListSpliceAtCrossover(log, 1, 0, 100) == null);
		// Every numeric getter and setter returns 0 for a missing entry.
		Assert.Equal(0, Module1.DspFftDataLogListTransformEntryFrom(log, 1, src) + Module1.DspFftDataLogListGetChannelSize(log, 1, 0) + Module1.DspFftDataLogListGetChannelType(log, 1, 0));
		Assert.Equal(0.0, Module1.DspFftDataLogListGetChannelSampleRate(log, 1, 0) + Module1.DspFftDataLogListGetGain(log, 1, 0) + Module1.DspFftDataLogListGetDelay(log, 1, 0));
		Assert.Equal(0.0, Module1.DspFftDataLogListSetGain(log, 1, 0, 2) + Module1.DspFftDataLogListSetDelay(log, 1, 0, 2));
	}
}
