// Vector helpers of Module1.10.cs and Module1.11.cs that Module1.12.cs calls, moved here (they
// stay here, once, now that those pieces are in the build).
using System.Runtime.InteropServices;
using ATL;
using std;

internal partial class Module1
{
  /// <summary>
  /// All three pointers are cleared first. A zero capacity therefore leaves an empty vector and
  /// returns false without allocating.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ReserveCapacity(PointerVector* a, uint _Capacity)
  {
    *(int*)((nint)a + 12) = 0;
    *(int*)((nint)a + 16) = 0;
    *(int*)((nint)a + 20) = 0;
    if (_Capacity == 0)
    {
      return false;
    }
    // 1073741823 is 0x3FFFFFFF, the largest element count whose size in bytes (4 per element)
    // still fits in 32 bits.
    if (1073741823 < _Capacity)
    {
      ThrowLengthError();
    }
    PackedHandle* m = AllocateElements((Allocator3*)((nint)a + 8), _Capacity);
    *(int*)((nint)a + 12) = (int)m;
    *(int*)((nint)a + 16) = (int)m;
    *(int*)((nint)a + 20) = (int)((int)_Capacity * 4 + (nint)m);
    return true;
  }

    internal static unsafe RecordBuffer* MoveBackwardRecords(RecordBuffer* first, RecordBuffer* last, RecordBuffer* dest)
    {
        // Records are 28 bytes; end is dest plus the same byte span as first..last, rounded to
        // whole records.
        RecordBuffer* end = (RecordBuffer*)(((nint)last - (nint)first) / 28 * 28 + (nint)dest);
        RecordBuffer* current = first;
        if (current != last)
        {
            nint offset = (nint)dest - (nint)first;
            do
            {
                // Despite the name, records are copied front to back, so an overlapping
                // destination above first would be overwritten before it is read.
                jbm((RecordBuffer*)((nint)current + offset), current);
                current = (RecordBuffer*)((nint)current + 28);
            } while (current != last);
        }
        return end;
    }
}
