/*
 * Tests of archive serialization and of the array helpers. Data is written through an archive
 * opened over a MemoryStream and then read back through a fresh archive on the same stream, or
 * read from hand-built byte arrays. Arrays built into a menu object are reached at fixed byte
 * offsets. Failures are checked as CArchiveException causes or as CInvalidArgException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Archives and arrays.</summary>
public unsafe class ArchiveTests
{
	/// <summary>
	/// Allocates an 8-byte archive object and opens it on the stream. In these tests mode 0 is used
	/// for writing and mode 1 for reading back.
	/// </summary>
	static CArchive* Open(Stream stream, uint mode)
	{
		var ar = (CArchive*)Module1.@new(8u);
		Module1.ArchiveOpen(ar, stream, mode);
		return ar;
	}

	static CArchive* Reader(params byte[] bytes) => Open(new MemoryStream(bytes), 1u);

	/// <summary>
	/// The HGlobal buffer is never freed; each test allocates only a few of these.
	/// </summary>
	static sbyte* Ansi(string s) => (sbyte*)Marshal.StringToHGlobalAnsi(s);

	/// <summary>
	/// Returns the Cause of the CArchiveException the action must throw; these tests expect 3 when
	/// the input runs short.
	/// </summary>
	static int Cause(Action action) => Assert.Throws<CArchiveException>(action).Cause;

	[Fact]
	public void MenuArraysRoundTripThroughAnArchive()
	{
		// The int array and the menu array are members of the menu object, reached at byte offsets
		// 48 and 28.
		var menu = (nint)Module1.CreateOwnerDrawMenu();
		var ids = (IntArray*)(menu + 48);
		var subs = (MenuArray*)(menu + 28);
		var values = (ValueArray*)Module1.@new(20u);
		Module1.IntArraySetSize(ids, 3, -1);
		Module1.MenuArraySetSize(subs, 2, -1);
		Module1.ValueArraySetSize(values, 2, -1);
		(ids->m_pData[0], ids->m_pData[1], ids->m_pData[2]) = (7, -1, 1 << 30);
		subs->m_pData[0] = (BCMenu*)menu;
		(values->m_pData[0], values->m_pData[1]) = (5, 6);
		var stream = new MemoryStream();
		// Mode 0 writes; the three arrays go out in order and must be read back in the same order.
		CArchive* ar = Open(stream, 0u);
		Module1.SerializeIntArray(ids, ar);
		Module1.SerializeMenuArray(subs, ar);
		Module1.SerializeValueArray(values, ar);
		Module1.ArchiveClose(ar);
		// Each array: a 2-byte count, then 4 bytes an element.
		Assert.Equal(2 + 12 + 2 + 8 + 2 + 8, stream.Length);
		// Rewinding lets a mode-1 archive on the same stream read the 34 bytes just written.
		stream.Position = 0;
		ar = Open(stream, 1u);
		var copy = (nint)Module1.CreateOwnerDrawMenu();
		var ids2 = (IntArray*)(copy + 48);
		var subs2 = (MenuArray*)(copy + 28);
		var values2 = (ValueArray*)Module1.@new(20u);
		Module1.SerializeIntArray(ids2, ar);
		Module1.SerializeMenuArray(subs2, ar);
		Module1.SerializeValueArray(values2, ar);
		Assert.Equal((3, 7, -1, 1 << 30), (ids2->m_nSize, ids2->m_pData[0], ids2->m_pData[1], ids2->m_pData[2]));
		// The menu pointer is stored as its address value, so it reads back as the same address.
		Assert.Equal((2, menu, (nint)0), (subs2->m_nSize, (nint)subs2->m_pData[0], (nint)subs2->m_pData[1]));
		Assert.Equal((2, 5, 6), (values2->m_nSize, values2->m_pData[0], values2->m_pData[1]));
	}

	[Fact]
	public void ShortReadsThrowEndOfFile()
	{
		var menu = (nint)Module1.CreateOwnerDrawMenu();
		// A count of 3 (or 2) with one element short.
		Assert.Equal(3, Cause(() => Module1.SerializeIntArray((IntArray*)(menu + 48), Reader(3, 0, 1, 0, 0, 0, 2, 0, 0, 0))));
		Assert.Equal(3, Cause(() => Module1.SerializeMenuArray((MenuArray*)(menu + 28), Reader(2, 0, 1, 0, 0, 0))));
		// A SIZE needs 8 bytes, but only 7 are given: the int 1 and three bytes of the second
		// value.
		Assert.Equal(3, Cause(() => Module1.ReadFromArchive(Reader(1, 0, 0, 0, 2, 0, 0), (tagSIZE*)Module1.@new(8u))));
		// A RECT needs 16 bytes, and only 15 zero bytes are supplied.
		Assert.Equal(3, Cause(() => Module1.ReadFromArchive(Reader(new byte[15]), (tagRECT*)Module1.@new(16u))));
		// A null element buffer with a count of 2 is rejected before anything is read.
		Assert.Throws<CInvalidArgException>(() => Module1.SerializeIntElements(Reader(), null, 2));
	}

	[Fact]
	public void StringsIntsSizesAndRects()
	{
		var stream = new MemoryStream();
		CArchive* ar = Open(stream, 0u);
		var text = (ATL.CString*)Module1.@new(4u);
		Module1.StringSet(text, Ansi("Hi"));
		// WriteString returns the archive it was given, so calls can be chained.
		Assert.True(Module1.WriteString(ar, text) == ar);
		Module1.StringSet(text, null);
		Module1.WriteString(ar, text);
		// "Hi" is written as a length byte 2 followed by its characters; the null string then
		// writes a lone 0 length byte.
		Assert.Equal(new byte[] { 2, (byte)'H', (byte)'i', 0 }, stream.ToArray());

		var bytes = new byte[28];
		int[] numbers = { -5, 3, 4, 1, 2, 30, 40 };
		// The ints are laid out in memory order, so ReadInt takes -5, the SIZE takes 3 and 4, and
		// the RECT takes 1, 2, 30 and 40.
		Buffer.BlockCopy(numbers, 0, bytes, 0, 28);
		ar = Reader(bytes);
		int value;
		tagSIZE size;
		tagRECT rect;
		Assert.True(Module1.ReadInt(ar, &value) == ar);
		Assert.True(Module1.ReadFromArchive(ar, &size) == ar);
		Assert.True(Module1.ReadFromArchive(ar, &rect) == ar);
		Assert.Equal((-5, 3, 4), (value, size.cx, size.cy));
		Assert.Equal((1, 2, 30, 40), (rect.left, rect.top, rect.right, rect.bottom));
	}

	[Fact]
	public void RemoveElementsAtShiftsTheRestOrRejects()
	{
		var a = (ValueArray*)Module1.@new(20u);
		Module1.ValueArraySetSize(a, 10, -1);
		for (int i = 0; i < 10; i++)
		{
			a->m_pData[i] = i;
		}
		// Trace: 0..9 with 2 removed at 3 gives 0,1,2,5,6,7,8,9. Removing 2 at 6 gives
		// 0,1,2,5,6,7. A count of 0 changes nothing.
		Module1.RemoveElementsAt(a, 3, 2);
		Module1.RemoveElementsAt(a, 6, 2);
		Module1.RemoveElementsAt(a, 0, 0);
		var left = new int[a->m_nSize];
		Marshal.Copy((IntPtr)a->m_pData, left, 0, left.Length);
		Assert.Equal(new[] { 0, 1, 2, 5, 6, 7 }, left);
		// Rejected cases are a negative index, a negative count, an end past the size (5 + 2 = 7 >
		// 6), and a count whose sum with the index overflows.
		foreach (var (index, count) in new[] { (-1, 1), (0, -1), (5, 2), (1, int.MaxValue) })
		{
			Assert.Throws<CInvalidArgException>(() => Module1.RemoveElementsAt(a, index, count));
		}
		// None of the rejected calls shrank the array.
		Assert.Equal(6, a->m_nSize);
	}

	[Fact]
	public void ElementAccessIsBoundsChecked()
	{
		var menu = (nint)Module1.CreateOwnerDrawMenu();
		var items = (MenuDataArray*)(menu + 8);
		var subs = (MenuArray*)(menu + 28);
		var ids = (IntArray*)(menu + 48);
		// The item array at offset 8 is sized through the int-array setter via a cast.
		Module1.IntArraySetSize((IntArray*)items, 1, -1);
		Module1.MenuArraySetSize(subs, 1, -1);
		Module1.IntArraySetSize(ids, 2, -1);
		// Each getter returns the address of the element inside the array's buffer.
		Assert.True(Module1.GetIntAt(ids, 1) == ids->m_pData + 1);
		Assert.True(Module1.GetMenuAt(subs, 0) == subs->m_pData);
		Assert.True(Module1.GetMenuDataAt(items, 0) == items->m_pData);
		foreach (int i in new[] { -1, 2 })
		{
			Assert.Throws<CInvalidArgException>(() => Module1.GetIntAt(ids, i));
		}
		Assert.Throws<CInvalidArgException>(() => Module1.GetMenuAt(subs, 1));
		Assert.Throws<CInvalidArgException>(() => Module1.GetMenuDataAt(items, -1));
	}

	[Fact]
	public void StringArrayAddGetAndRemoveAll()
	{
		var a = (CStringArray*)Module1.@new(20u);
		var text = (ATL.CString*)Module1.@new(4u);
		Module1.StringSet(text, Ansi("two"));
		// Add returns the index of the new element, starting at 0.
		Assert.Equal(0, Module1.Add(a, Ansi("one")));
		Assert.Equal(1, Module1.Add(a, text));
		// Element 1 was stored as a copy, so changing text afterwards leaves "two" in place.
		Module1.StringSet(text, Ansi("changed"));
		Assert.Equal("one", new string(Module1.GetString((ATL.CSimpleString*)Module1.GetAt(a, 0))));
		Assert.Equal("two", new string(Module1.GetString((ATL.CSimpleString*)Module1.GetAt(a, 1))));
		Assert.Throws<CInvalidArgException>(() => Module1.GetAt(a, 2));
		// After RemoveAll, index 0 is out of range and the next Add again returns index 0.
		Module1.RemoveAll(a);
		Assert.Throws<CInvalidArgException>(() => Module1.GetAt(a, 0));
		Assert.Equal(0, Module1.Add(a, Ansi("again")));
	}
}
