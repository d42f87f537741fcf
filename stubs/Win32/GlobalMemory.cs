// Stand-in for kernel32's global memory (GlobalAlloc, GlobalLock, GlobalUnlock, GlobalHandle,
// GlobalFree) on the native heap. A handle is the address of its block, so locking gives back the
// handle itself and GlobalHandle of a locked pointer is that pointer. Blocks are always zeroed
// (GMEM_ZEROINIT is the heap's way anyway); freeing a null or already freed handle does nothing.
internal partial class Module1
{
	internal static unsafe void* GlobalAlloc(uint uFlags, uint dwBytes) => NativeHeap.Alloc(dwBytes == 0 ? 1u : dwBytes);

	internal static unsafe void* GlobalLock(void* hMem) => NativeHeap.Owns(hMem) ? hMem : null;

	internal static unsafe int GlobalUnlock(void* hMem) => 0;

	internal static unsafe void* GlobalHandle(void* pMem) => NativeHeap.Owns(pMem) ? pMem : null;

	/// <summary>Returns null on success, as kernel32 does.</summary>
	internal static unsafe void* GlobalFree(void* hMem)
	{
		NativeHeap.Free(hMem);
		return null;
	}
}
