// Stand-in for the C runtime's memory functions.
using System;

internal partial class Module1
{
	/// <summary>Copies count bytes, the ranges may overlap; 34 (ERANGE) when dest is too small.</summary>
	internal static unsafe int memmove_s(void* dest, uint size, void* src, uint count)
	{
		if (count > size) return 34;
		Buffer.MemoryCopy(src, dest, size, count);
		return 0;
	}
}
