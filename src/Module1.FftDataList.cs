/*
 * Manages per-channel FFT data objects and a list object that holds them in an embedded CObList,
 * reading every field through fixed byte offsets. The single-object routines (MLS tables and
 * transform, window coefficients, convolution, cross-correlation and reference normalization) work
 * on double buffers whose pointers sit at offsets 16, 20 and 24 of a data object. Their length
 * comes from the info block that the data object points to. List routines either walk nodes from
 * the head pointer, following each node's first field and reading its data pointer at node offset
 * 8, or find one channel by index through ObListFindIndex. Channel creation and copying also store
 * type, size, sample rate and count in the list's fields at offsets 12, 16, 24 and 8.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	private static unsafe int FFTDataLength(CDSPFFTData* data)
	{
		// The info block pointer sits at offset 4; a null pointer yields length 0 instead of a
		// fault.
		CDSPData* info = *(CDSPData**)((byte*)data + 4);
		return info != null ? *(int*)((byte*)info + 8) : 0;
	}

	private static unsafe double* FFTDataSamples(CDSPFFTData* data, int offset)
	{
		// Callers pass offset 16, 20 or 24 to pick one of the object's three double buffers.
		return *(double**)((byte*)data + offset);
	}

	private static unsafe double* AllocDoubles(int count)
	{
		// The byte count is count * 8. Counts above 536870911 would overflow 32 bits when shifted,
		// so they become uint.MaxValue instead. A negative count casts to a large uint and takes
		// the same path. For example, 1024 doubles request 8192 bytes.
		uint bytes = (uint)count > 536870911u ? uint.MaxValue : (uint)(count << 3);
		return (double*)AllocateBlock(bytes);
	}

	private static unsafe CDSPFFTData* NewFFTData()
	{
		// The object takes 72 bytes. If the constructor throws, the finally block frees the raw
		// memory before the exception propagates. A null allocation returns null.
		CDSPFFTData* memory = (CDSPFFTData*)@new(72u);
		CDSPFFTData* item = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				item = ConstructFftData(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
			}
		}
		return item;
	}

	private static unsafe CObList* ChannelList(CDSPFFTDataList* list)
	{
		// The CObList is embedded at offset 32, so this returns an interior address and does not
		// dereference.
		return (CObList*)((byte*)list + 32);
	}

	private static unsafe __POSITION* FirstPosition(CDSPFFTDataList* list)
	{
		// The list's head node pointer is stored at offset 36.
		return *(__POSITION**)((byte*)list + 36);
	}

	private static unsafe __POSITION* NextPosition(__POSITION* position)
	{
		// A node's first field links to the next node; null ends the walk.
		return *(__POSITION**)position;
	}

	private static unsafe CDSPFFTData* NodeData(__POSITION* position)
	{
		// Each node carries its CDSPFFTData pointer at byte offset 8.
		return *(CDSPFFTData**)((byte*)position + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool GenerateMlsTables(CDSPFFTData* fftData, int* pInTable, int* pOutTable, CDSPFFTData* pSrcCDSPFFTData)
	{
		// Both tables are cleared first because the steps below only OR bits into them.
		for (int index = 0; index < GetFftDataSize(fftData); index++)
		{
			pInTable[index] = 0;
			pOutTable[index] = 0;
		}

		int length = 262144;
		int order = 18;
		int mask = 1;
		int size = GetFftDataSize(fftData);
		// This halves from 2^18 until length <= size. Size 1024 gives order 10, and size 1000
		// gives length 512 and order 9. Sizes above 262144 keep order 18.
		while (length > size)
		{
			length = length / 2;
			order = order - 1;
		}

		double* sequence = FFTDataSamples(pSrcCDSPFFTData, 16);
		for (int shift = 0; shift < order; shift++)
		{
			for (int index = 0; index < GetFftDataSize(fftData); index++)
			{
				int source = index - shift;
				if (source < 0)
				{
					// Negative indices wrap by GetFftDataSize(fftData) - 1, so the last slot is never used as a
					// source.
					source = source + GetFftDataSize(fftData) - 1;
				}
				// A non-positive sample sets bit `shift`. Bit k of pInTable[index] therefore
				// records the sign of the sample k steps earlier.
				if (sequence[source] <= 0d)
				{
					pInTable[index] = pInTable[index] | mask;
				}
			}
			mask = mask * 2;
		}

		// For each single-bit value 2^bit, this finds the first 1-based position whose input code
		// equals exactly that value. If none is found, `found` stays 0 and that bit never appears
		// in pOutTable.
		for (int bit = 0; bit <= order - 1; bit++)
		{
			int bitValue = (int)PowInt(2d, bit);
			int found = 0;
			for (int position = 1; position <= GetFftDataSize(fftData) - 1; position++)
			{
				if (pInTable[position - 1] == bitValue)
				{
					found = position;
					break;
				}
			}
			if (found != 0)
			{
				// This walks backward from the found position with the same size - 1 wrap. It sets
				// this bit in the output table wherever that sample is non-positive.
				for (int index = 0; index < GetFftDataSize(fftData) - 1; index++)
				{
					int source = found - 1 - index;
					if (source < 0)
					{
						source = source + GetFftDataSize(fftData) - 1;
					}
					if (sequence[source] <= 0d)
					{
						pOutTable[index] = pOutTable[index] | bitValue;
					}
				}
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool MlsTransform(CDSPFFTData* fftData, int* pInTable, int* pOutTable)
	{
		int length = 262144;
		int order = 18;
		int size = GetFftDataSize(fftData);
		while (length > size)
		{
			length = length / 2;
			order = order - 1;
		}

		double* data = FFTDataSamples(fftData, 16);
		// Input-table codes index this buffer directly, so it is sized by the full data length
		// rather than by `order`.
		double* work = AllocDoubles(FFTDataLength(fftData));
		for (int index = 0; index < GetFftDataSize(fftData) - 1; index++)
		{
			work[pInTable[index]] = data[index];
		}
		// Code 0 does not come from the sequence, so its slot is zeroed before the stages.
		work[0] = 0d;

		double* stageOutput = AllocDoubles(FFTDataLength(fftData));
		int half = FFTDataLength(fftData) / 2;
		// Each of the `order` stages puts the sums of adjacent pairs in the first half and their
		// differences in the second half. The next stage then reads that result back from `work`.
		for (int stage = order; stage >= 1; stage--)
		{
			for (int index = 0; index < GetFftDataSize(fftData); index++)
			{
				if (index < half)
				{
					stageOutput[index] = work[2 * index + 1] + work[2 * index];
				}
				else
				{
					int pair = index - half;
					stageOutput[index] = work[2 * pair] - work[2 * pair + 1];
				}
			}
			for (int index = 0; index < GetFftDataSize(fftData); index++)
			{
				work[index] = stageOutput[index];
			}
		}

		// Shifting left by one drops slot 0. This is why the gather below indexes with
		// pOutTable[index] - 1.
		for (int index = 0; index < GetFftDataSize(fftData) - 1; index++)
		{
			work[index] = work[index + 1];
		}

		// Results are divided by length - 1; for length 1024 the scale is 1/1023.
		double scale = 1d / (FFTDataLength(fftData) - 1d);
		for (int index = 0; index < GetFftDataSize(fftData) - 1; index++)
		{
			data[index] = work[pOutTable[index] - 1] * scale;
		}

		int dataLength = FFTDataLength(fftData);
		// The loops cover only size - 1 entries, so the final sample is filled by repeating the
		// one before it.
		data[dataLength - 1] = data[dataLength - 2];
		FreeBlock(work);
		FreeBlock(stageOutput);
		return true;
	}

	internal static unsafe double WindowCoefficient(CDSPFFTData* fftData, CDSPFFTData.WINDOW_TYPE iType, int lSample)
	{
		// Indices outside 0..size-1 return 0, and a type matched by no case returns 1.
		int size = FFTDataLength(fftData);
		if (lSample >= 0 && lSample < size)
		{
			double value = 1d;
			double pi;
			double sample;
			double span;
			switch (iType)
			{
			case CDSPFFTData.WINDOW_TYPE.WND_COSINE_TAPER:
				// The taper covers about a tenth of the samples at each end. For size 1024, taper
				// is 102: samples 0..102 rise, samples above 920 fall, and the middle stays 1.
				int taper = (size - 2) / 10;
				if (lSample <= taper)
				{
					value = (1d - Math.Cos(Math.Atan(1d) * 4d * lSample / (taper + 1d))) * 0.5;
				}
				if (lSample > size - taper - 2)
				{
					value = (1d - Math.Cos(Math.Atan(1d) * 4d * (size - lSample - 1) / (taper + 1d))) * 0.5;
				}
				break;
			case CDSPFFTData.WINDOW_TYPE.WND_TRIANGLE:
				// Math.Atan(1) * 4 used elsewhere is pi. Here lSample << 1 is 2n, so the value
				// peaks at 1 in the center and falls to 0 at both ends.
				value = 1d - Math.Abs(1d - (lSample << 1) / (size - 1d));
				break;
			case CDSPFFTData.WINDOW_TYPE.WND_HANNING:
				value = (1d - Math.Cos(Math.Atan(1d) * 4d * 2d * lSample / (size - 1d))) * 0.5;
				break;
			case CDSPFFTData.WINDOW_TYPE.WND_HAMMING:
				value = 0.53836 - Math.Cos(Math.Atan(1d) * 4d * 2d * lSample / (size - 1d)) * 0.46164;
				break;
			case CDSPFFTData.WINDOW_TYPE.WND_BLACKMAN:
				pi = Math.Atan(1d) * 4d;
				sample = lSample;
				span = size - 1d;
				value = 0.42 - Math.Cos(pi * 2d * sample / span) * 0.5 + Math.Cos(pi * 4d * sample / span) * 0.08;
				break;
			case CDSPFFTData.WINDOW_TYPE.WND_BLACKMAN_HARRIS:
				pi = Math.Atan(1d) * 4d;
				sample = lSample;
				span = size - 1d;
				value = 0.35875 - Math.Cos(pi * 2d * sample / span) * 0.48829 + Math.Cos(pi * 4d * sample / span) * 0.14128 - Math.Cos(pi * 6d * sample / span) * 0.01168;
				break;
			}
			return value;
		}
		return 0d;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool Convolve(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
	{
		// Both buffers are indexed up to GetFftDataSize(fftData), so the compatibility check must pass first.
		if (FftDataSizesMatch(fftData, pSrcCDSPFFTData))
		{
			// Output and input share one buffer. This works in place because input[sample] is read
			// into history before output[sample] is written, and earlier inputs live only in
			// history.
			double* output = FFTDataSamples(fftData, 16);
			double* input = output;
			// A failed history allocation makes the method return false with the samples
			// untouched.
			double* history = AllocDoubles(FFTDataLength(fftData));
			if (history != null)
			{
				for (int index = 0; index < GetFftDataSize(fftData); index++)
				{
					history[index] = 0d;
				}
				for (int sample = 0; sample < GetFftDataSize(fftData); sample++)
				{
					// Shifting right leaves history[k] holding the input from k samples back, so
					// the dot product below is a direct-form FIR with the source samples as taps.
					for (int index = GetFftDataSize(fftData) - 1; index >= 1; index--)
					{
						history[index] = history[index - 1];
					}
					history[0] = input[sample];
					double sum = 0d;
					double* kernel = FFTDataSamples(pSrcCDSPFFTData, 16);
					int count = GetFftDataSize(fftData);
					for (int index = 0; index < count; index++)
					{
						sum = kernel[index] * history[index] + sum;
					}
					output[sample] = sum;
				}
				FreeBlock(history);
				return true;
			}
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CrossCorrelate(CDSPFFTData* fftData, CDSPFFTData* pSrcCDSPFFTData)
	{
		if (FftDataSizesMatch(fftData, pSrcCDSPFFTData))
		{
			// Both series are copied because the results overwrite fftData's own samples.
			double* own = AllocDoubles(FFTDataLength(fftData));
			double* ownSource = FFTDataSamples(fftData, 16);
			double* other = AllocDoubles(FFTDataLength(fftData));
			double* otherSource = FFTDataSamples(pSrcCDSPFFTData, 16);
			for (int index = 0; index < GetFftDataSize(fftData); index++)
			{
				own[index] = ownSource[index];
				other[index] = otherSource[index];
			}

			double sum = 0d;
			double* output = FFTDataSamples(fftData, 16);
			// There are size - 1 lags, from 0 to size - 2. Each is an average over size - 1
			// products.
			for (int lag = 0; lag < GetFftDataSize(fftData) - 1; lag++)
			{
				sum = 0d;
				int count = GetFftDataSize(fftData) - 1;
				for (int index = 0; index < count; index++)
				{
					sum = other[index] * own[index] + sum;
				}
				*output = sum / (GetFftDataSize(fftData) - 1d);
				output++;

				// Rotates `other` left by one within its first GetFftDataSize(fftData) - 1 entries, so each pass
				// gives the next lag.
				double first = other[0];
				int shift = 0;
				for (; shift < GetFftDataSize(fftData) - 2; shift++)
				{
					other[shift] = other[shift + 1];
				}
				other[shift] = first;
			}
			*output = sum / (FFTDataLength(fftData) - 1d);
			FreeBlock(own);
			FreeBlock(other);
			return true;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NormalizeToReference(CDSPFFTData* fftData, CDSPFFTData* pSrcData, double dRef)
	{
		double* magnitude = FFTDataSamples(fftData, 20);
		double* phase = FFTDataSamples(fftData, 24);
		double* referenceMagnitude = FFTDataSamples(pSrcData, 20);
		double* referencePhase = FFTDataSamples(pSrcData, 24);
		CDSPData* info = *(CDSPData**)((byte*)fftData + 4);
		// The sample rate is read from the info block at offset 16, or 0 when there is no info
		// block.
		double sampleRate = info != null ? *(double*)((byte*)info + 16) : 0d;
		int size = FFTDataLength(fftData);
		// This maps a frequency to a bin by dividing by rate / size and truncating. For rate 48000
		// and size 1024 the bin width is 46.875, so dRef 1000 maps to bin 21. The bin is read even
		// when dRef is 0, in which case it is bin 0.
		double referenceLevel = referenceMagnitude[(int)(dRef / (sampleRate / size))];
		for (int index = 0; index < GetFftDataSize(fftData); index++)
		{
			// With dRef 0, each bin becomes the ratio to the reference magnitude. Otherwise the
			// ratio is scaled so the result is referred to the reference's level at dRef.
			if (dRef == 0d)
			{
				magnitude[index] = 1d / referenceMagnitude[index] * magnitude[index];
			}
			else
			{
				magnitude[index] = referenceLevel / referenceMagnitude[index] * magnitude[index];
			}
			// The reference phase is subtracted bin by bin to give relative phase.
			phase[index] = phase[index] - referencePhase[index];
		}
		return true;
	}

	internal static unsafe CObject* CreateFFTDataList()
	{
		// This uses the same 72-byte allocate-then-construct pattern as NewFFTData, freeing the
		// memory if construction throws.
		CDSPFFTDataList* memory = (CDSPFFTDataList*)@new(72u);
		CDSPFFTDataList* list = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				list = ConstructFFTDataList(memory);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&OperatorDelete), memory);
			}
		}
		return (CObject*)list;
	}

	internal static unsafe CRuntimeClass* GetFFTDataListRuntimeClass()
	{
		return ObjectGetThisClass();
	}

	internal static unsafe int CreateChannels(CDSPFFTDataList* list, int lChans, int lSize, int iType)
	{
		// `total` sums AllocFftData results. Channels whose allocation returns null are skipped,
		// but the count field below still stores lChans.
		int total = 0;
		for (int channel = 0; channel < lChans; channel++)
		{
			CDSPFFTData* item = NewFFTData();
			if (item != null)
			{
				total = AllocFftData(item, lSize, iType) + total;
				ObListAddTail(ChannelList(list), (CObject*)item);
			}
		}
		*(int*)((byte*)list + 12) = iType;
		*(int*)((byte*)list + 16) = lSize;
		*(int*)((byte*)list + 8) = lChans;
		return total;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CreateChannels(CDSPFFTDataList* list, int iChans, int iType, int lSize, double dSampRate)
	{
		for (int channel = 0; channel < iChans; channel++)
		{
			CDSPFFTData* item = NewFFTData();
			if (item != null)
			{
				// This overload passes type before size and adds a sample rate; the result is not
				// accumulated.
				AllocFftData(item, iType, lSize, dSampRate);
				ObListAddTail(ChannelList(list), (CObject*)item);
			}
		}
		*(int*)((byte*)list + 12) = iType;
		*(int*)((byte*)list + 16) = lSize;
		*(double*)((byte*)list + 24) = dSampRate;
		*(int*)((byte*)list + 8) = iChans;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CopyFrom(CDSPFFTDataList* list, CDSPFFTDataList* pSrcCDSPFFTDataList)
	{
		// The source count is read again on every pass. Each ObListFindIndex lookup walks the list by index.
		for (int index = 0; index < *(int*)((byte*)pSrcCDSPFFTDataList + 44); index++)
		{
			CDSPFFTData* item = NewFFTData();
			if (item != null)
			{
				__POSITION* position = ObListFindIndex(ChannelList(pSrcCDSPFFTDataList), index);
				// A missing source position passes null to CopyFftData.
				CDSPFFTData* source = position != null ? NodeData(position) : null;
				CopyFftData(item, source);
				ObListAddTail(ChannelList(list), (CObject*)item);
			}
		}
		*(int*)((byte*)list + 12) = *(int*)((byte*)pSrcCDSPFFTDataList + 12);
		*(int*)((byte*)list + 16) = *(int*)((byte*)pSrcCDSPFFTDataList + 16);
		*(double*)((byte*)list + 24) = *(double*)((byte*)pSrcCDSPFFTDataList + 24);
		*(int*)((byte*)list + 8) = *(int*)((byte*)pSrcCDSPFFTDataList + 8);
		return true;
	}

	internal static unsafe int TransformFrom(CDSPFFTDataList* list, CDSPFFTDataList* pSrcCDSPFFTDataList)
	{
		__POSITION* sourcePosition = FirstPosition(pSrcCDSPFFTDataList);
		__POSITION* targetPosition = FirstPosition(list);
		int total = 0;
		// Nodes are paired in order, and the walk stops at the end of the shorter list.
		while (sourcePosition != null && targetPosition != null)
		{
			CDSPFFTData* source = NodeData(sourcePosition);
			sourcePosition = NextPosition(sourcePosition);
			CDSPFFTData* target = NodeData(targetPosition);
			targetPosition = NextPosition(targetPosition);
			double* real = null;
			// The offset-16 buffer is passed only when the target's type is 1; otherwise
			// SetFftData receives null for it.
			if (GetFftDataType(target) == 1)
			{
				real = FFTDataSamples(source, 16);
			}
			double* magnitude = FFTDataSamples(source, 20);
			double* phase = FFTDataSamples(source, 24);
			total = SetFftData(target, GetFftDataSize(source), real, magnitude, phase) + total;
		}
		return total;
	}

	internal static unsafe int IsEmpty(CDSPFFTDataList* list)
	{
		// Returns 1 when the field at offset 44 is zero; that field is the same count CopyFrom
		// loops over.
		return *(int*)((byte*)list + 44) == 0 ? 1 : 0;
	}

	internal static unsafe int IsCompatible(CDSPFFTDataList* list, CDSPFFTDataList* pSrcCDSPFFTDataList)
	{
		__POSITION* own = FirstPosition(list);
		__POSITION* other = FirstPosition(pSrcCDSPFFTDataList);
		// Only paired channels are compared, so lists of different lengths can still return 1 if
		// their common prefix matches.
		while (own != null && other != null)
		{
			CDSPFFTData* ownData = NodeData(own);
			own = NextPosition(own);
			CDSPFFTData* otherData = NodeData(other);
			other = NextPosition(other);
			if (!FftDataSizesMatch(ownData, otherData))
			{
				return 0;
			}
		}
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsCompatibleRate(CDSPFFTDataList* list, CDSPFFTDataList* pSrcCDSPFFTDataList)
	{
		__POSITION* own = FirstPosition(list);
		__POSITION* other = FirstPosition(pSrcCDSPFFTDataList);
		while (own != null && other != null)
		{
			CDSPFFTData* ownData = NodeData(own);
			own = NextPosition(own);
			CDSPFFTData* otherData = NodeData(other);
			other = NextPosition(other);
			if (!FftDataRatesMatch(ownData, otherData))
			{
				return false;
			}
		}
		// Besides the per-channel rates, the list-level rates at offset 24 must be exactly equal.
		if (*(double*)((byte*)list + 24) != *(double*)((byte*)pSrcCDSPFFTDataList + 24))
		{
			return false;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEqualFormat(CDSPFFTDataList* list, CDSPFFTDataList* pSrcCDSPFFTDataList)
	{
		__POSITION* own = FirstPosition(list);
		__POSITION* other = FirstPosition(pSrcCDSPFFTDataList);
		while (own != null && other != null)
		{
			CDSPFFTData* ownData = NodeData(own);
			own = NextPosition(own);
			CDSPFFTData* otherData = NodeData(other);
			other = NextPosition(other);
			if (!FftDataSettingsMatch(ownData, otherData))
			{
				return false;
			}
		}
		// All channel settings must match, and then count, type, size and rate must also match
		// exactly.
		return *(int*)((byte*)list + 8) == *(int*)((byte*)pSrcCDSPFFTDataList + 8)
			&& *(int*)((byte*)list + 12) == *(int*)((byte*)pSrcCDSPFFTDataList + 12)
			&& *(int*)((byte*)list + 16) == *(int*)((byte*)pSrcCDSPFFTDataList + 16)
			&& *(double*)((byte*)list + 24) == *(double*)((byte*)pSrcCDSPFFTDataList + 24);
	}

	internal static unsafe int RoundToInt(CDSPFFTDataList* list, double dNumber)
	{
		double lower = Math.Floor(dNumber);
		// Ties go to the ceiling. 2.5 gives 3, and -2.5 gives -2 because ceil(-2.5) - (-2.5) = 0.5
		// is not greater than 0.5.
		if (ceil(dNumber) - dNumber <= dNumber - lower)
		{
			return (int)ceil(dNumber);
		}
		return (int)lower;
	}

	internal static unsafe int ApplyWindow(CDSPFFTDataList* list, int iIndex, int iWndType)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			// The windowed forward transform's bool result is mapped to 1 or 0, and an index with
			// no node also gives 0.
			return WindowedForwardFft(NodeData(position), iWndType) ? 1 : 0;
		}
		return 0;
	}

	internal static unsafe int UpdateChannel(CDSPFFTDataList* list, int iIndex)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			return InverseFft(NodeData(position)) ? 1 : 0;
		}
		return 0;
	}

	internal static unsafe CDSPFFTData* GetChannel(CDSPFFTDataList* list, int iIndex)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			return NodeData(position);
		}
		return null;
	}

	internal static unsafe int WriteChannelPlot(CDSPFFTDataList* list, int iChan, CStdioFile* pFile, sbyte* pszPlotTitle, double dRefLevel)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iChan);
		if (position != null)
		{
			return WriteLevelPlot(NodeData(position), pFile, pszPlotTitle, dRefLevel);
		}
		return 0;
	}

	internal static unsafe int WriteAll(CDSPFFTDataList* list, CStdioFile* pFile)
	{
		int total = 0;
		__POSITION* position = FirstPosition(list);
		while (position != null)
		{
			CDSPFFTData* item = NodeData(position);
			position = NextPosition(position);
			total = WriteTimeSamples(item, pFile) + total;
		}
		return total;
	}

	internal static unsafe double SetGain(CDSPFFTDataList* list, int iIndex, double dGain)
	{
		CDSPFFTData* item = null;
		__POSITION* position;
		// Index -1 sets the gain at offset 48 on every channel. It returns the value read back
		// from the last channel, or 0 for an empty list.
		if (iIndex == -1)
		{
			position = FirstPosition(list);
			while (position != null)
			{
				item = NodeData(position);
				position = NextPosition(position);
				*(double*)((byte*)item + 48) = dGain;
			}
			return item != null ? *(double*)((byte*)item + 48) : 0d;
		}
		// For any other index, a missing node returns 0, which cannot be told apart from a gain of
		// 0.
		position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			item = NodeData(position);
			*(double*)((byte*)item + 48) = dGain;
			return dGain;
		}
		return 0d;
	}

	internal static unsafe double SetDelay(CDSPFFTDataList* list, int iIndex, double dDelay)
	{
		CDSPFFTData* item = null;
		__POSITION* position;
		if (iIndex == -1)
		{
			position = FirstPosition(list);
			while (position != null)
			{
				item = NodeData(position);
				position = NextPosition(position);
				*(double*)((byte*)item + 56) = dDelay;
			}
			return item != null ? *(double*)((byte*)item + 56) : 0d;
		}
		position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			item = NodeData(position);
			*(double*)((byte*)item + 56) = dDelay;
			return dDelay;
		}
		return 0d;
	}

	internal static unsafe int GetChannelSize(CDSPFFTDataList* list, int iIndex)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			return GetFftDataSize(NodeData(position));
		}
		return 0;
	}

	internal static unsafe int GetChannelType(CDSPFFTDataList* list, int iIndex)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			return GetFftDataType(NodeData(position));
		}
		return 0;
	}

	internal static unsafe int GetChannelUsed(CDSPFFTDataList* list, int iIndex)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			return GetFftDataUsed(NodeData(position));
		}
		return 0;
	}

	internal static unsafe void SetUsed(CDSPFFTDataList* list, int lUsed)
	{
		// Every channel gets the same used count.
		__POSITION* position = FirstPosition(list);
		while (position != null)
		{
			CDSPFFTData* item = NodeData(position);
			position = NextPosition(position);
			SetFftDataUsed(item, lUsed);
		}
	}

	internal static unsafe void SetUsed(CDSPFFTDataList* list, int iIndex, int lUsed)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			SetFftDataUsed(NodeData(position), lUsed);
		}
	}

	internal static unsafe double GetChannelSampleRate(CDSPFFTDataList* list, int iIndex)
	{
		__POSITION* position = ObListFindIndex(ChannelList(list), iIndex);
		if (position != null)
		{
			return GetFftSampleRate(NodeData(position));
		}
		return 0d;
	}

	internal static unsafe double SetSampleRate(CDSPFFTDataList* list, double dSampRate)
	{
		// Each channel's rate is set first, then the list-level rate at offset 24 so the two
		// agree.
		__POSITION* position = FirstPosition(list);
		while (position != null)
		{
			CDSPFFTData* item = NodeData(position);
			position = NextPosition(position);
			SetFftSampleRate(item, dSampRate);
		}
		*(double*)((byte*)list + 24) = dSampRate;
		return dSampRate;
	}
}
