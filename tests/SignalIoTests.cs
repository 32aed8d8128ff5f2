/*
 * Tests sound-level scanning and WAV file handling on views made through Module1. Sound builds an
 * unjoined sound view with bits per sample at +1332 and channels at +1340, and Header wraps a copy
 * of sample bytes as a wave header. Peak and Find turn the view's level and trigger scans into a
 * percentage and a byte offset. The WAV tests write a RIFF file through a save view's file object
 * at +1132 and read it back through an input view's file object at +1128. The last test checks how
 * closing a save view finishes the file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Sound input levels, WAV files.</summary>
public unsafe class SignalIoTests
{
	/// <summary>
	/// Chunk and form IDs passed to the mmio and Riff calls.
	/// </summary>
	const uint Fmt = 0x20746D66, Data = 0x61746164, Wave = 0x45564157;

	static CSoundIOView* Sound(ushort bits, ushort channels)
	{
		var view = (CSoundIOView*)Module1.SoundIOView_CreateObject();
		*(ushort*)((nint)view + 1332) = bits;
		*(ushort*)((nint)view + 1340) = channels;
		return view;
	}

	/// <summary>A wave header over a copy of the bytes: data +0, buffer length +4, bytes recorded +8.</summary>
	static wavehdr_tag* Header(byte[] data, int recorded = -1)
	{
		// 32 bytes for the header, of which only the first three ints are filled.
		var hdr = (int*)Module1.@new(32u);
		var buffer = Module1.@new((uint)data.Length);
		Marshal.Copy(data, 0, (IntPtr)buffer, data.Length);
		hdr[0] = (int)buffer;
		hdr[1] = data.Length;
		// A recorded count below the buffer length leaves trailing bytes that the scans must
		// ignore.
		hdr[2] = recorded < 0 ? data.Length : recorded;
		return (wavehdr_tag*)hdr;
	}

	static byte[] Shorts(params short[] s)
	{
		var bytes = new byte[s.Length * 2];
		Buffer.BlockCopy(s, 0, bytes, 0, bytes.Length);
		return bytes;
	}

	/// <summary>The byte offset of the trigger frame, -1 when none.</summary>
	static int Find(CSoundIOView* view, wavehdr_tag* h, int ch, double level)
	{
		void* p = Module1.SoundIOView_FindTriggerSample(view, h, ch, level);
		// Subtracts the buffer start held in the header's first field, so 8 means frame 2 of
		// 16-bit stereo.
		return p == null ? -1 : (int)((nint)p - *(nint*)h);
	}

	static int Peak(CSoundIOView* view, wavehdr_tag* h, int ch) => Module1.SoundIOView_GetPeakLevel(view, h, ch);

	/// <summary>
	/// Stores the mmio handle in the file object at +20 as well as returning it.
	/// </summary>
	static HMMIO__* Open(CRiffFile* file, string path, uint flags) =>
		*(HMMIO__**)((nint)file + 20) = Module1.mmioOpen(DocumentTests.Ansi(path), null, flags);

	/// <summary>Opens the view's file for writing and starts the RIFF WAVE form, as the view does.</summary>
	static CRiffFile* Create(CWavSaveView* view, string path)
	{
		var file = (CRiffFile*)((nint)view + 1132);
		// The form's chunk info sits at +24 of the file object, and the form ID is set before the
		// chunk is created.
		var riff = (_MMCKINFO*)((nint)file + 24);
		riff->fccType = Wave;
		Assert.Equal(0u, Module1.mmioCreateChunk(Open(file, path, 0x1001), riff, 0x20));
		return file;
	}

	static int Write(CRiffFile* file, byte[] bytes)
	{
		fixed (byte* p = bytes) return Module1.RiffWrite(file, p, bytes.Length);
	}

	static byte[] Read(CRiffFile* file, int count)
	{
		var bytes = new byte[count];
		fixed (byte* p = bytes) Assert.Equal(count, Module1.RiffRead(file, p, count));
		return bytes;
	}

	/// <summary>
	/// Calls the view's close through its VtClose vtable slot and returns its int result.
	/// </summary>
	static int Close(void* view) => ((delegate*<void*, int>)Module1.VtableOf(view)[Module1.VtClose])(view);

	[Fact]
	public void StereoLevelsTriggerAndClearOnAJoinedView()
	{
		var view = DocumentTests.AddView<CSoundIOView>(DocumentTests.NewDoc(), Module1.SoundIOView_CreateObject());
		// The constructor's format: 16-bit stereo.
		wavehdr_tag* h = Header(Shorts(100, -200, 5000, -20000, 30000, 1000));
		// Frames are (100,-200), (5000,-20000) and (30000,1000). The left peak of 30000 reports
		// 91, the right peak of -20000 reports -61 with its sign kept, and channel 2 does not
		// exist, so it gives 0.
		Assert.Equal((91, -61, 0), (Peak(view, h, 0), Peak(view, h, 1), Peak(view, h, 2)));
		// Thresholds are fractions of full scale. 0.5 is first reached on the left by 30000 at
		// frame 2 (offset 8), -0.5 on the right by -20000 at frame 1 (offset 4), and 0.95 is never
		// reached.
		Assert.Equal(8, Find(view, h, 0, 0.5));
		Assert.Equal(4, Find(view, h, 1, -0.5));
		Assert.Equal(-1, Find(view, h, 0, 0.95));
		double* left = (double*)Module1.GetChannelTimeData(*(int*)((nint)view + 672), 0);
		double* right = (double*)Module1.GetChannelTimeData(*(int*)((nint)view + 672), 1);
		// Marks the first and last of each channel's 4096 samples in the view's channel data at
		// +672, to show that ClearBuffers zeroes the whole range.
		left[0] = right[4095] = 1.0;
		Module1.SoundIOView_ClearBuffers(view);
		Assert.Equal((0.0, 0.0), (left[0], right[4095]));
	}

	[Fact]
	public void EightBitMonoAndUnknownFormats()
	{
		// The byte past the recorded count is scanned by neither.
		CSoundIOView* view = Sound(8, 1);
		// Eight-bit samples are offset by 128, so 128, 200 and 10 are 0, 72 and -118, and the peak
		// is -92. 200 crosses 0.5 at offset 1, and 10 crosses -0.5 at offset 2.
		wavehdr_tag* h = Header(new byte[] { 128, 200, 10, 0 }, 3);
		Assert.Equal((-92, 0), (Peak(view, h, 0), Peak(view, h, 1)));
		Assert.Equal((1, 2, -1), (Find(view, h, 0, 0.5), Find(view, h, 0, -0.5), Find(view, h, 0, -0.95)));

		view = Sound(8, 2);
		// Stereo frames are (128,255) and (0,128): left reaches -128 and right 127, which report
		// -100 and 100.
		h = Header(new byte[] { 128, 255, 0, 128 });
		Assert.Equal((-100, 100), (Peak(view, h, 0), Peak(view, h, 1)));
		// Right crosses 0.5 at frame 0 and left crosses -0.5 at frame 1 (offset 2); the left never
		// reaches 0.5.
		Assert.Equal((0, 2, -1), (Find(view, h, 1, 0.5), Find(view, h, 0, -0.5), Find(view, h, 0, 0.5)));

		view = Sound(16, 1);
		// A threshold of 0 is met by the first non-negative sample, 1000 at offset 0; -32768
		// reports -100.
		h = Header(Shorts(1000, -32768));
		Assert.Equal(-100, Peak(view, h, 0));
		Assert.Equal((0, 2, -1), (Find(view, h, 0, 0), Find(view, h, 0, -0.5), Find(view, h, 0, 0.5)));

		// 24-bit samples are not scanned, giving a peak of 0 and no trigger.
		Assert.Equal((0, -1), (Peak(Sound(24, 2), h, 0), Find(Sound(24, 2), h, 0, 0)));
	}

	[Fact]
	public void WrittenWavFileReadsBack()
	{
		string path = Path.GetTempFileName();
		var save = (CWavSaveView*)Module1.WavSaveView_CreateObject();
		Module1.StringSet((ATL.CString*)((nint)save + 1124), DocumentTests.Ansi(path));
		CRiffFile* file = Create(save, path);
		// The fmt chunk's 16 bytes and 5 sample bytes; the odd sample count leads to a pad byte.
		byte[] fmt = { 1, 0, 1, 0, 0x44, 0xAC, 0, 0, 0x88, 0x58, 1, 0, 2, 0, 16, 0 }, samples = { 1, 2, 3, 4, 5 };
		Assert.Equal(1, Module1.RiffCreateChunk(file, Fmt, 16));
		Assert.Equal(16, Write(file, fmt));
		// RiffAscend closes the fmt chunk, so the data chunk follows it instead of nesting inside.
		Module1.RiffAscend(file);
		Assert.Equal(1, Module1.RiffCreateChunk(file, Data, 0));
		Assert.Equal(5, Write(file, samples));
		Assert.Equal(1, Module1.RiffFlush(file));
		Assert.Equal(1, Close(save));
		Assert.Equal(0, Module1.RiffIsOpen(file));
		byte[] bytes = File.ReadAllBytes(path);
		// 50 bytes: 12 for the RIFF header and form ID, 8 + 16 for fmt, 8 + 5 for data, and 1 pad.
		// The RIFF size at offset 4 is 50 - 8 = 42, and the data size sits at offset 40, after 36
		// bytes and the data ID.
		Assert.Equal((50, 42, 5), (bytes.Length, BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 40)));

		var load = (CWaveFileInView*)Module1.WaveFileInView_CreateObject();
		var input = (CRiffFile*)((nint)load + 1128);
		// Descends into the RIFF form using the chunk info at +24. FindChunk then returns the
		// found chunk's size, and the next read gets its data.
		Assert.Equal(0u, Module1.mmioDescend(Open(input, path, 0), (_MMCKINFO*)((nint)input + 24), null, 0x20));
		Assert.Equal(5u, Module1.RiffFindChunk(input, Data));
		Assert.Equal(samples, Read(input, 5));
		// Seeking back to 12, just past the form header, lets FindChunk reach fmt, which lies
		// before data.
		Assert.Equal(12, Module1.RiffSeek(input, 12));
		Assert.Equal(16u, Module1.RiffFindChunk(input, Fmt));
		Assert.Equal(fmt, Read(input, 16));
		// An ID not in the file gives 0, and the next search still finds data; SeekEnd(0) then
		// returns the file length, 50.
		Assert.Equal(0u, Module1.RiffFindChunk(input, 0x5453494C));
		Assert.Equal(5u, Module1.RiffFindChunk(input, Data));
		Assert.Equal(50, Module1.RiffSeekEnd(input, 0));
		Assert.Equal(1, Close(load));
		Assert.Equal(0, Module1.RiffIsOpen(input));
		File.Delete(path);
	}

	[Fact]
	public void SaveViewFinishesOnlyANamedFileAndFreesItsBufferOnce()
	{
		string path = Path.GetTempFileName();
		var save = (CWavSaveView*)Module1.WavSaveView_CreateObject();
		CRiffFile* file = Create(save, path);
		Assert.Equal(1, Module1.RiffCreateChunk(file, Data, 0));
		Assert.Equal(3, Write(file, new byte[] { 7, 8, 9 }));
		*(int*)((nint)save + 1212) = (int)Module1.malloc(64u);
		// Without a file name at +1124, Close returns 1 but leaves the file open.
		Assert.Equal(1, Module1.WavSaveView_Close(save));
		Assert.Equal((1, 0), (Module1.RiffIsOpen(file), *(int*)((nint)save + 1212)));

		Module1.StringSet((ATL.CString*)((nint)save + 1124), DocumentTests.Ansi(path));
		// With the name set, Close finishes and closes the file, and closing again still returns
		// 1.
		Assert.Equal(1, Module1.WavSaveView_Close(save));
		Assert.Equal(0, Module1.RiffIsOpen(file));
		Assert.Equal(1, Module1.WavSaveView_Close(save));
		byte[] bytes = File.ReadAllBytes(path);
		// 24 bytes: 12 for the form, 8 for the data chunk header, 3 samples and 1 pad. That gives
		// a RIFF size of 16, and the data size 3 sits at offset 16.
		Assert.Equal((24, 16, 3), (bytes.Length, BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 16)));
		// An input view with no open file also closes with 1.
		Assert.Equal(1, Module1.WaveFileInView_Close((CWaveFileInView*)Module1.WaveFileInView_CreateObject()));
		// A file that holds only the RIFF WAVE form: no chunk to finish, the form's size is 4.
		save = (CWavSaveView*)Module1.WavSaveView_CreateObject();
		Create(save, path);
		Module1.StringSet((ATL.CString*)((nint)save + 1124), DocumentTests.Ansi(path));
		Assert.Equal(1, Module1.WavSaveView_Close(save));
		bytes = File.ReadAllBytes(path);
		Assert.Equal((12, 4), (bytes.Length, BitConverter.ToInt32(bytes, 4)));
		File.Delete(path);
	}
}
