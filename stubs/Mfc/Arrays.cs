// Stand-in for MFC's CStringArray and CWordArray (+4 the elements, +8 the size, +12 the allocated
// size, +16 the growth): SetSize and SetAtGrow, the elements on the native heap.
internal partial class Module1
{
	/// <summary>CArray::SetSize: the elements kept up to the new size, new ones zero (an empty
	/// CString is a null slot); a growth of -1 keeps the array's.</summary>
	private static unsafe void SetArraySize(byte* array, int nNewSize, int nGrowBy, int elementSize)
	{
		if (nGrowBy != -1)
		{
			*(int*)(array + 16) = nGrowBy;
		}
		int max = *(int*)(array + 12);
		if (nNewSize > max)
		{
			int grow = *(int*)(array + 16) > 0 ? *(int*)(array + 16) : System.Math.Max(4, System.Math.Min(1024, *(int*)(array + 8) / 8));
			int newMax = System.Math.Max(nNewSize, max + grow);
			byte* data = (byte*)@new((uint)(newMax * elementSize));
			System.Buffer.MemoryCopy((void*)*(int*)(array + 4), data, newMax * elementSize, *(int*)(array + 8) * elementSize);
			delete((void*)*(int*)(array + 4));
			*(int*)(array + 4) = (int)data;
			*(int*)(array + 12) = newMax;
		}
		byte* elements = (byte*)*(int*)(array + 4);
		for (int i = nNewSize; i < *(int*)(array + 8); i++)
		{
			if (elementSize == 4)
			{
				DestroyHandle((PackedHandle*)(elements + i * 4));
			}
		}
		for (int i = *(int*)(array + 8); i < nNewSize; i++)
		{
			for (int b = 0; b < elementSize; b++)
			{
				elements[i * elementSize + b] = 0;
			}
		}
		*(int*)(array + 8) = nNewSize;
	}

	internal static unsafe void SetStringArraySize(CStringArray* array, int nNewSize, int nGrowBy) => SetArraySize((byte*)array, nNewSize, nGrowBy, 4);

	internal static unsafe void SetWordArraySize(CWordArray* array, int nNewSize, int nGrowBy) => SetArraySize((byte*)array, nNewSize, nGrowBy, 2);

	/// <summary>CArray::SetAtGrow: the array grows to hold nIndex; the element's address.</summary>
	private static unsafe byte* ElementAtGrow(byte* array, int nIndex, int elementSize)
	{
		if (nIndex >= *(int*)(array + 8))
		{
			SetArraySize(array, nIndex + 1, -1, elementSize);
		}
		return (byte*)*(int*)(array + 4) + nIndex * elementSize;
	}

	/// <summary>CStringArray::SetAtGrow: the string at nIndex becomes a copy of newElement.</summary>
	internal static unsafe void SetStringAtGrow(CStringArray* array, int nIndex, PackedHandle* newElement) => AssignText((PackedHandle*)ElementAtGrow((byte*)array, nIndex, 4), newElement);

	internal static unsafe void SetStringAtGrow(CStringArray* array, int nIndex, sbyte* newElement) => AssignText((PackedHandle*)ElementAtGrow((byte*)array, nIndex, 4), newElement);

	internal static unsafe void SetWordAtGrow(CWordArray* array, int nIndex, ushort newElement) => *(ushort*)ElementAtGrow((byte*)array, nIndex, 2) = newElement;
}
