// Stand-in for the C++ standard library shapes the program names (VC9 layouts, 32-bit): the
// iterator tags, vector<T> (+12 first, +16 last, +20 end of storage) and its iterators,
// basic_string (28 bytes: 16-byte inline buffer or pointer at +4, size +20, capacity +24), and
// the template functions the program calls but does not hold.
global using RecordBuffer = std.RecordBuffer;
global using PointerVector = std.PointerVector;
global using ElementVector = std.ElementVector;
global using Allocator3 = std.Allocator3;
global using AllocatorRef = std.AllocatorRef;
global using ElementIterator = std.ElementIterator;
global using ElementIteratorBase = std.ElementIteratorBase;
using System.Runtime.InteropServices;


namespace std
{
	internal struct random_access_iterator_tag { }
	internal struct forward_iterator_tag { }
	internal struct _Undefined_move_tag { }
	internal struct _Nonscalar_ptr_iterator_tag { }
	internal struct _Range_checked_iterator_tag { }
	internal struct _Unchanged_checked_iterator_base_type_tag { }
	internal struct _Different_checked_iterator_base_type_tag { }
	internal struct _Swap_move_tag { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct Allocator3 { }

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct VectorBase { }

	/// <summary>vector&lt;CString&gt;.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct PointerVector { }

	/// <summary>vector&lt;string&gt;.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct ElementVector { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct VectorIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct RangeIterator { }

	/// <summary>basic_string&lt;char&gt;.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct RecordBuffer { }

	// vector<SweepUnitData*> (src/Module1.SweepUnitData.cs): its allocator, aux container and holders, and
	// its iterators (+0 the aux container, +4 the element pointer).
	internal struct _Scalar_ptr_iterator_tag { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct Allocator { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AllocatorRef { }

	/// <summary>+0 the container it belongs to.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct _Aux_cont { }

	/// <summary>+0 the aux container (a vector begins with it).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct _Container_base_aux { }

	// vector<CString> (src/Module1.ProgressBarAndSensorSize.cs): the owners of its aux containers, and its pointer and
	// size holders.
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AuxContainerOwner { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct ConstAuxContainerOwner { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct PointerBlock { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct SizeBlock { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AuxHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AuxHolderPtr { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AuxIndex { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct Sentinel { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct Counter { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct _Iterator_base_secure { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ListIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ElementIteratorBase { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ElementIterator { }

	/// <summary>vector&lt;CString&gt;'s aux-container holders (src/Module1.AppDocument.cs).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CStringAuxBuffer { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CStringAuxNode { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ByteIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ByteIteratorBase { }

	// vector<string>'s range and iterator-tag holders (src/Module1.MainFrameDialogs.cs).
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct ElementRange { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct ElementIteratorTag { }

	// vector<string> (ElementVector, src/Module1.HProfileDoc.cs): its allocator (+8) and aux-container holders.
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct ElementHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct StringControlBlock { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct StringBlockHolder { }

	/// <summary>vector&lt;sTIFF_IMAGE_FILE_DIRECTOR&gt; (src/Module1.HProfileView.cs): +8 the allocator,
	/// +12/+16/+20 the pointers.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct AllocatorTraits { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct Allocator2 { }

	/// <summary>Its iterators: +0 the container, +4 the pointer.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct DirectorIteratorBase { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct DirectorIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AuxContainerHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AuxPointerHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AllocatorFlagHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct AllocatorStateHolder { }

	// vector<int> (the image document's regions, src/Module1.AppDocument.cs): +0 its aux container, +8 the
	// allocator, +12/+16/+20 begin/end/end of storage; its iterators (+0 the container, +4 the
	// pointer) and holders.
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct IntVector { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct IntConstIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct IntIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct IntAllocator { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IntAuxHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IntRangeHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IntNullHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IntSentinel { }

	// vector<unsigned int> (src/Module1.GeometricCorrection.cs): +0 its aux container, +8 the
	// allocator (UIntAllocator), +12/+16/+20 begin/end/end of storage; its iterators
	// (UIntConstIterator, UIntIterator: +0 the container, +4 the pointer) and holders.
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct UIntVector { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct UIntConstIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct UIntIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct UIntAllocator { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct UIntAuxHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct UIntTagHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct UIntIteratorTagHolder { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct UIntIteratorHolder { }

	/// <summary>A stream position: +0 the offset, +8 the 64-bit base.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct PositionPair { }

	/// <summary>basic_string&lt;char&gt; as the distortion grid form names it (the layout of
	/// RecordBuffer).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal unsafe struct basic_string
	{
		/// <summary>basic_string::assign(const char*).</summary>
		internal static void Assign(basic_string* s, sbyte* text) => Module1.AssignRecordText((RecordBuffer*)s, text);
	}
}

internal partial class Module1
{
	internal static unsafe void _invalid_parameter_noinfo()
	{
		// Throws an ArgumentException here, while the CRT hands the call to its invalid-parameter
		// handler, which by default ends the process. That leaves nothing for a caller to catch.
		throw new System.ArgumentException("invalid parameter");
	}

	internal static void ThrowLengthError()
	{
		// Throws an OverflowException here, while the library's vector throws std::length_error
		// with this message.
		throw new System.OverflowException("vector<T> too long");
	}

	/// <summary>allocator&lt;int&gt;::allocate.</summary>
	internal static unsafe int* AllocateElements(std.IntAllocator* allocator, uint count) => (int*)@new(count * 4);

	/// <summary>vector&lt;int&gt;::operator[].</summary>
	internal static unsafe int* ElementAt(std.IntVector* vector, uint _Pos)
	{
		if (_Pos >= (uint)(*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12) >> 2))
		{
			_invalid_parameter_noinfo();
		}
		return (int*)(*(int*)((byte*)vector + 12) + (int)_Pos * 4);
	}

	/// <summary>vector&lt;int&gt;'s const iterator's operator+=.</summary>
	internal static unsafe void AdvanceIntIterator(std.IntConstIterator* iterator, int _Off)
	{
		*(int*)((byte*)iterator + 4) += _Off * 4;
	}

	/// <summary>allocator&lt;unsigned int&gt;::allocate.</summary>
	internal static unsafe uint* AllocateElements(std.UIntAllocator* allocator, uint count) => (uint*)@new(count * 4);

	/// <summary>vector&lt;unsigned int&gt;'s const iterator's operator+=.</summary>
	internal static unsafe void AdvanceUIntIterator(std.UIntConstIterator* iterator, int _Off)
	{
		*(int*)((byte*)iterator + 4) += _Off * 4;
	}

	/// <summary>allocator&lt;string&gt;::allocate.</summary>
	internal static unsafe RecordBuffer* AllocateElements(std.ElementHolder* allocator, uint count) => (RecordBuffer*)@new(count * 28);

	/// <summary>allocator&lt;sTIFF_IMAGE_FILE_DIRECTOR&gt;::allocate.</summary>
	internal static unsafe Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* AllocateElements(std.Allocator2* allocator, uint count) => (Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR*)@new(count * 12);

	internal static unsafe Velsalor.SweepUnitData** ElementAt(std.VectorBase* vector, uint _Pos)
	{
		if (_Pos >= (uint)(*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12) >> 2))
		{
			_invalid_parameter_noinfo();
		}
		return (Velsalor.SweepUnitData**)(*(int*)((byte*)vector + 12) + (int)_Pos * 4);
	}

	internal static unsafe ATL.PackedHandle* AllocateElements(Allocator3* allocator, uint count)
	{
		// The VC9 allocator throws bad_alloc when count times the element size does not fit in 32
		// bits. This stub has no such check, so the unsigned product wraps: 0x40000001 elements
		// ask for only 4 bytes.
		return (ATL.PackedHandle*)@new(count * 4);
	}

	/// <summary>allocator&lt;SweepUnitData*&gt;::allocate.</summary>
	internal static unsafe Velsalor.SweepUnitData** AllocateElements(std.Allocator* allocator, uint count)
	{
		return (Velsalor.SweepUnitData**)@new(count * 4);
	}

	/// <summary>The const iterator's operator+= over 4-byte elements.</summary>
	internal static unsafe void AdvanceListIterator(std.ListIterator* iterator, int _Off)
	{
		*(int*)((byte*)iterator + 4) += _Off * 4;
	}

	internal static unsafe void TidyDeallocate(PointerVector* vector)
	{
		int first = *(int*)((byte*)vector + 12);
		if (first != 0)
		{
			for (int element = first; element != *(int*)((byte*)vector + 16); element += 4)
			{
				DestroyHandle((ATL.PackedHandle*)element);
			}
			delete((void*)first);
		}
		*(int*)((byte*)vector + 12) = 0;
		*(int*)((byte*)vector + 16) = 0;
		*(int*)((byte*)vector + 20) = 0;
	}

	internal static unsafe ATL.PackedHandle* UninitCopy(PointerVector* vector, ATL.PackedHandle* _First, ATL.PackedHandle* _Last, ATL.PackedHandle* _Dest)
	{
		return CopyRange(_First, _Last, _Dest);
	}

	internal static unsafe RecordBuffer* UninitCopyRecords(ElementVector* vector, RecordBuffer* _First, RecordBuffer* _Last, RecordBuffer* _Dest)
	{
		for (; _First != _Last; _First++, _Dest++)
		{
			CopyConstructRecord(_Dest, _First);
		}
		return _Dest;
	}

	/// <summary>basic_string(): empty, in the inline buffer.</summary>
	internal static unsafe void InitString(RecordBuffer* s)
	{
		*(int*)((byte*)s + 20) = 0;
		*(int*)((byte*)s + 24) = 15;
		*((byte*)s + 4) = 0;
	}

	internal static unsafe sbyte* StringData(RecordBuffer* s)
	{
		return *(int*)((byte*)s + 24) >= 16 ? (sbyte*)*(int*)((byte*)s + 4) : (sbyte*)((byte*)s + 4);
	}

	/// <summary>basic_string::assign(ptr, count).</summary>
	internal static unsafe void AssignChars(RecordBuffer* s, sbyte* text, int count)
	{
		sbyte* old = *(int*)((byte*)s + 24) >= 16 ? (sbyte*)*(int*)((byte*)s + 4) : null;
		sbyte* dest = (sbyte*)((byte*)s + 4);
		int capacity = 15;
		// The VC9 string reuses any buffer that is already large enough and keeps a heap buffer
		// when it shrinks. This stub allocates a new heap block of (count | 15) + 1 bytes for 16
		// or more characters: 20 characters give capacity 31 and 32 bytes. Under 16 characters it
		// always goes back to the inline buffer with capacity 15.
		if (count >= 16)
		{
			capacity = count | 15;
			dest = (sbyte*)@new((uint)capacity + 1);
		}
		for (int i = 0; i < count; i++) dest[i] = text[i];
		dest[count] = 0;
		if (old != null && old != text) delete(old);
		if (count >= 16) *(int*)((byte*)s + 4) = (int)dest;
		*(int*)((byte*)s + 20) = count;
		*(int*)((byte*)s + 24) = capacity;
	}

	/// <summary>basic_string::operator=(const char*).</summary>
	internal static unsafe void AssignRecordText(RecordBuffer* s, sbyte* text)
	{
		int count = 0;
		while (text[count] != 0) count++;
		AssignChars(s, text, count);
	}

	/// <summary>basic_string::operator=(const basic_string&amp;).</summary>
	internal static unsafe void AssignRecord(RecordBuffer* dest, RecordBuffer* src)
	{
		if (dest != src)
		{
			AssignChars(dest, StringData(src), *(int*)((byte*)src + 20));
		}
	}

	/// <summary>basic_string(const basic_string&amp;).</summary>
	internal static unsafe void CopyConstructRecord(RecordBuffer* dest, RecordBuffer* src)
	{
		InitString(dest);
		AssignRecord(dest, src);
	}

	/// <summary>basic_string::swap: the characters, size and capacity (+4 to +28) change places.</summary>
	internal static unsafe void SwapRecords(RecordBuffer* left, RecordBuffer* right)
	{
		for (int i = 4; i < 28; i += 4)
		{
			int value = *(int*)((byte*)left + i);
			*(int*)((byte*)left + i) = *(int*)((byte*)right + i);
			*(int*)((byte*)right + i) = value;
		}
	}

	/// <summary>The iterators' operator+= (+4 the element pointer): string characters, TIFF
	/// directory entries (12 bytes), strings (28 bytes).</summary>
	internal static unsafe void AdvanceByteIterator(std.ByteIteratorBase* iterator, int _Off) => *(int*)((byte*)iterator + 4) += _Off;

	/// <summary>
	/// This moves the pointer with no range check. The VC9 checked iterator (_SECURE_SCL, on by
	/// default) calls the invalid-parameter handler when the result would leave the container's
	/// range.
	/// </summary>
	internal static unsafe void AdvanceDirectorIterator(std.DirectorIterator* iterator, int _Off) => *(int*)((byte*)iterator + 4) += _Off * 12;

	internal static unsafe void AdvanceElementIterator(std.ElementIteratorBase* iterator, int _Off) => *(int*)((byte*)iterator + 4) += _Off * 28;

	/// <summary>basic_string::~basic_string.</summary>
	internal static unsafe void DestroyRecord(RecordBuffer* s)
	{
		if (*(int*)((byte*)s + 24) >= 16)
		{
			delete((void*)*(int*)((byte*)s + 4));
		}
		InitString(s);
	}

	internal static double ceil(double x) => System.Math.Ceiling(x);
}
