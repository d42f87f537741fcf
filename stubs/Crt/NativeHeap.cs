// Stand-in for the C runtime heap (malloc/free, operator new/delete, GlobalAlloc's memory).
// One arena mapped below 2 GB, so that every address the program sees fits in the 4-byte slots
// of its 32-bit object layouts. Blocks are zeroed and carry their size in an 8-byte header;
// freed blocks are kept per size and handed out again.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal static unsafe class NativeHeap
{
	private const long ArenaSize = 512L * 1024 * 1024;
	private static byte* s_base;
	private static long s_used;
	private static readonly Dictionary<uint, Stack<IntPtr>> s_free = new Dictionary<uint, Stack<IntPtr>>();
	private static readonly object s_lock = new object();

	[DllImport("libc", SetLastError = true)]
	private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	private static void Map()
	{
		// PROT_READ|PROT_WRITE; MAP_PRIVATE|MAP_ANONYMOUS|MAP_FIXED_NOREPLACE
		for (long hint = 0x10000000; hint + ArenaSize < 0x80000000L; hint += 0x8000000)
		{
			IntPtr p = mmap(new IntPtr(hint), new UIntPtr((ulong)ArenaSize), 3, 0x100022, -1, IntPtr.Zero);
			if (p.ToInt64() == hint)
			{
				s_base = (byte*)p;
				return;
			}
		}
		throw new OutOfMemoryException("no arena below 2 GB");
	}

	internal static void* Alloc(uint size)
	{
		uint rounded = (size + 15u) & ~15u;
		lock (s_lock)
		{
			if (s_base == null) Map();
			byte* block;
			if (s_free.TryGetValue(rounded, out var stack) && stack.Count > 0)
			{
				block = (byte*)stack.Pop();
			}
			else
			{
				if (s_used + rounded + 16 > ArenaSize) return null;
				block = s_base + s_used + 8;
				s_used += rounded + 16;
			}
			*(uint*)(block - 4) = rounded;
			for (uint i = 0; i < rounded; i += 8) *(long*)(block + i) = 0;
			return block;
		}
	}

	internal static bool Owns(void* p) => s_base != null && p >= s_base + 8 && p < s_base + s_used;

	internal static void Free(void* p)
	{
		if (p == null || !Owns(p)) return;
		lock (s_lock)
		{
			uint size = *(uint*)((byte*)p - 4);
			if (!s_free.TryGetValue(size, out var stack)) s_free[size] = stack = new Stack<IntPtr>();
			if (!stack.Contains((IntPtr)p)) stack.Push((IntPtr)p);
		}
	}
}

internal partial class Module1
{
	internal static unsafe void* @new(uint size) => NativeHeap.Alloc(size == 0 ? 1u : size);

	internal static unsafe void delete(void* p) => NativeHeap.Free(p);

	internal static unsafe void* malloc(uint size) => NativeHeap.Alloc(size == 0 ? 1u : size);

	internal static unsafe void* calloc(uint count, uint size) => NativeHeap.Alloc(count * size);

	internal static unsafe void free(void* p) => NativeHeap.Free(p);

	/// <summary>The unwind helper for a constructor that threw inside new: frees the block.</summary>
	internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> pfn, void* pThis) => pfn(pThis);
}
