internal partial class Module1
{
    /// <summary>
    /// Counts elements as the byte distance from the begin pointer (offset 12) to the end pointer
    /// (offset 16), divided by 4 because each slot holds one 4-byte pointer. Example: begin 0x1000,
    /// end 0x100C gives 12 bytes, so 3 elements.
    /// </summary>
    internal static unsafe uint GetElementCount(std.VectorBase* vector)
    {
        return (uint)(*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12) >> 2);
    }

    /// <summary>
    /// Drops the last slot by moving the end pointer back 4 bytes. Nothing is destroyed because the
    /// slots hold raw pointers. An empty vector is left unchanged.
    /// </summary>
    internal static unsafe void RemoveLastSlot(std.VectorBase* vector)
    {
        int last = *(int*)((nint)vector + 16);
        // Masking the byte span with -4 clears the low two bits, so any span shorter than one slot
        // counts as empty and the end pointer is not moved.
        if ((byte)((last - *(int*)((nint)vector + 12) & -4) == 0 ? 1 : 0) == 0)
        {
            *(int*)((nint)vector + 16) = last - 4;
        }
    }

    /// <summary>
    /// Clears both words of the iterator, the owning-container word and the position pointer, so it
    /// refers to no container.
    /// </summary>
    internal static unsafe std.VectorIterator* ResetIterator(std.VectorIterator* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsListIteratorNotEqual(std.ListIterator* iterator, std.ListIterator* _Right)
    {
        // The first word of a checked iterator names its owning container. Zero means the iterator
        // is not attached to any container.
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0u)
        {
            valid = 0;
        }
        else
        {
            valid = 1;
        }
        // Comparing iterators is only meaningful when both belong to the same non-null container.
        // Otherwise the runtime invalid-parameter handler is called before the positions are
        // compared.
        if ((byte)valid == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
        {
            _invalid_parameter_noinfo();
        }
        // Only the position words at offset 4 decide the result. The container words were already
        // required to match.
        return (byte)((byte)(*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) == 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// Frees the block whose address is stored in the holder's first word. The holder itself is not
    /// cleared.
    /// </summary>
    internal static unsafe void FreeAuxHolderPtr(std.AuxHolderPtr* a)
    {
        delete((void*)*(int*)a);
    }

    /// <summary>
    /// Builds an iterator at the vector's begin pointer, copying the vector's first word as the
    /// iterator's container tag so later comparisons can confirm both iterators share it.
    /// </summary>
    internal static unsafe std.ElementIteratorBase* GetRangeBegin(std.ElementVector* vector, std.ElementIteratorBase* iterator)
    {
        std.RecordBuffer* first = (std.RecordBuffer*)(*(int*)((nint)vector + 12));
        *(int*)iterator = 0;
        // A begin pointer above the end pointer means the vector's bookkeeping is inconsistent.
        // That case is routed to the invalid-parameter handler before the iterator is filled in.
        bool isValid = (nuint)(nint)first <= (uint)(*(int*)((nint)vector + 16));
        if (!isValid)
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(int*)((nint)iterator + 4) = (int)first;
        return iterator;
    }

    /// <summary>
    /// Same construction as GetRangeBegin, but the iterator is placed at the end pointer, one past
    /// the last element.
    /// </summary>
    internal static unsafe std.ElementIteratorBase* GetRangeEnd(std.ElementVector* vector, std.ElementIteratorBase* iterator)
    {
        std.RecordBuffer* last = (std.RecordBuffer*)(*(int*)((nint)vector + 16));
        *(int*)iterator = 0;
        bool isValid = (uint)(*(int*)((nint)vector + 12)) <= (nuint)(nint)last;
        if (!isValid)
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(int*)((nint)iterator + 4) = (int)last;
        return iterator;
    }

    /// <summary>
    /// Capacity is measured from begin to the storage limit at offset 20, not to the end pointer.
    /// Example: begin 0x2000, limit 0x2020 gives 32 bytes, so 8 slots. A vector with no storage
    /// reports 0 without reading the limit.
    /// </summary>
    internal static unsafe uint GetCapacity(std.VectorBase* vector)
    {
        uint first = (uint)(*(int*)((nint)vector + 12));
        int capacity;
        if (first == 0u)
        {
            capacity = 0;
        }
        else
        {
            capacity = *(int*)((nint)vector + 20) - (int)first >> 2;
        }
        return (uint)capacity;
    }

    /// <summary>
    /// Uses the same masked span test as RemoveLastSlot. Begin equal to end, including both being
    /// zero, reports empty.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsVectorEmpty(std.VectorBase* vector)
    {
        return (byte)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12) & -4) == 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// Gives the vector fresh storage for the requested number of slots. It starts empty, with
    /// begin and end at the block start and the limit capacity slots later.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AllocateCapacity(std.VectorBase* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        // With zero capacity the three pointers are already cleared, so the vector is left with no
        // storage and the call reports false.
        if (_Capacity == 0u)
        {
            return false;
        }
        // The limit 1073741823 is the largest count whose byte size, count times 4 = 4294967292,
        // still fits in 32 bits. GetMaxVectorSize and GetMaxAllocSize return the same value.
        if (1073741823u < _Capacity)
        {
            ThrowLengthError();
        }
        // Begin and end both start at the new block, so the vector is empty. The limit sits
        // capacity*4 bytes further on. Example: capacity 8 at 0x3000 gives a limit of 0x3020.
        Velsalor.SweepUnitData** storage = AllocateElements((std.Allocator*)((nint)vector + 8), _Capacity);
        *(int*)((nint)vector + 12) = (int)storage;
        *(int*)((nint)vector + 16) = (int)storage;
        *(int*)((nint)vector + 20) = (int)(_Capacity * 4 + (nint)storage);
        return true;
    }

    /// <summary>
    /// Does nothing. The slots are raw pointers, so releasing a range leaves the pointed-to objects
    /// untouched.
    /// </summary>
    internal static unsafe void ReleaseRange(std.VectorBase* a, Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last)
    {
    }

    /// <summary>
    /// Frees the storage block if there is one, then zeroes all three pointers. Afterwards
    /// GetCapacity returns 0, IsVectorEmpty returns true, and a second call frees nothing.
    /// </summary>
    internal static unsafe void ReleaseStorage(std.VectorBase* vector)
    {
        uint first = (uint)(*(int*)((nint)vector + 12));
        if (first != 0u)
        {
            delete((void*)first);
        }
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Writes _Count copies of the pointer held in *_Val into consecutive slots from _Ptr. It
    /// returns the slot just past the last one written.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** FillCountFromValue(std.VectorBase* a, Velsalor.SweepUnitData** _Ptr, uint _Count, Velsalor.SweepUnitData** _Val)
    {
        Velsalor.SweepUnitData** ptr;
        uint num = _Count;
        ptr = _Ptr;
        if (0u < _Count)
        {
            do
            {
                *(int*)ptr = *(int*)_Val;
                num -= 1u;
                ptr = (Velsalor.SweepUnitData**)((nint)ptr + 4);
            } while (num > 0u);
        }
        // The return value is computed directly from _Count rather than from the loop pointer.
        // With _Count 0 nothing is written and _Ptr itself comes back.
        return (Velsalor.SweepUnitData**)((int)(_Count * 4u) + (nint)_Ptr);
    }

    /// <summary>
    /// Allocates a 4-byte companion block and stores the holder's own address in it as a
    /// back-pointer. The holder's first word is then set to the block, or to null if the allocation
    /// returned null.
    /// </summary>
    internal static unsafe std.AuxHolderPtr* AllocateAuxCont(std.AuxHolderPtr* a, std.Allocator* _Al)
    {
        void* ptr = @new(4u);
        std._Aux_cont* ptr2;
        std._Aux_cont* _Ptr = (std._Aux_cont*)ptr;
        bool flag = false;
        try
        {
            if (ptr != null)
            {
                *(int*)ptr = (int)a;
                ptr2 = (std._Aux_cont*)ptr;
            }
            else
            {
                ptr2 = null;
            }
            // The flag becomes true only after the body finishes. If an exception leaves the try
            // block earlier, the finally clause frees the new block so it is not left
            // unreferenced.
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)_Ptr, ptr);
            }
        }
        *(int*)a = (int)ptr2;
        return a;
    }

    /// <summary>
    /// Frees the companion block whose address is in the holder's first word, the same block
    /// AllocateAuxHolder stored there.
    /// </summary>
    internal static unsafe void FreeAuxHolder(std.AuxHolder* a)
    {
        delete((void*)*(int*)a);
    }

    /// <summary>
    /// Returns the allocator it was given. There is no other allocator to choose.
    /// </summary>
    internal static unsafe std.Allocator* SelectAllocator(std.Allocator* a)
    {
        return a;
    }

    /// <summary>
    /// Merging keeps the first operand and ignores the second.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.Allocator* MergeAllocator(std.Allocator* a, std.Allocator* b)
    {
        return a;
    }

    /// <summary>
    /// Builds an iterator for _Ptr within the container. _Ptr must lie between the begin pointer
    /// (offset 12) and the end pointer (offset 16), both bounds included, so pointing exactly at
    /// end is accepted.
    /// </summary>
    internal static unsafe std.VectorIterator* MakeIteratorAt(std.VectorIterator* a, Velsalor.SweepUnitData** _Ptr, std._Container_base_aux* _Pvector)
    {
        *(int*)a = 0;
        // A null container or a pointer outside the range goes to the invalid-parameter handler
        // before the iterator is filled in.
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 12)) > (nuint)(nint)_Ptr || !((nuint)(nint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)a = *(int*)_Pvector;
        *(int*)((nint)a + 4) = (int)_Ptr;
        return a;
    }

    /// <summary>
    /// Clears the container and position words, the same as ResetIterator, but for the list
    /// iterator layout.
    /// </summary>
    internal static unsafe std.ListIterator* ResetListIterator(std.ListIterator* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsListIteratorEqual(std.ListIterator* iterator, std.ListIterator* _Right)
    {
        // The validity check matches IsListIteratorNotEqual: the container word must be nonzero
        // and must match the right iterator's container.
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0u)
        {
            valid = 0;
        }
        else
        {
            valid = 1;
        }
        if ((byte)valid == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
        {
            _invalid_parameter_noinfo();
        }
        return (byte)(*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Clears the single word of the index so it starts at zero.
    /// </summary>
    internal static unsafe std.AuxIndex* ResetAuxIndex(std.AuxIndex* a)
    {
        *(int*)a = 0;
        return a;
    }

    /// <summary>
    /// Clears the single word of the sentinel.
    /// </summary>
    internal static unsafe std.Sentinel* ResetSentinel(std.Sentinel* a)
    {
        *(int*)a = 0;
        return a;
    }

    /// <summary>
    /// Returns the fixed largest element count, the same bound AllocateCapacity enforces. The
    /// vector argument is not read.
    /// </summary>
    internal static unsafe uint GetMaxVectorSize(std.VectorBase* a)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Same procedure as AllocateAuxCont, applied to an AuxHolder: a 4-byte block holding a
    /// back-pointer to the holder, whose first word then points at the block.
    /// </summary>
    internal static unsafe std.AuxHolder* AllocateAuxHolder(std.AuxHolder* a, std.Allocator* _Al)
    {
        void* ptr = @new(4u);
        std._Aux_cont* ptr2;
        std._Aux_cont* _Ptr = (std._Aux_cont*)ptr;
        bool flag = false;
        try
        {
            if (ptr != null)
            {
                *(int*)ptr = (int)a;
                ptr2 = (std._Aux_cont*)ptr;
            }
            else
            {
                ptr2 = null;
            }
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete((void*)_Ptr, ptr);
            }
        }
        *(int*)a = (int)ptr2;
        return a;
    }

    /// <summary>
    /// The count is ignored. The whole block is freed at once from its start address.
    /// </summary>
    internal static unsafe void DeallocateBlock(std.Allocator* a, Velsalor.SweepUnitData** _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    /// <summary>
    /// Reinterprets the vector iterator as a list iterator and lets AdvanceListIterator move it.
    /// This relies on the two iterator types sharing a layout.
    /// </summary>
    internal static unsafe std.VectorIterator* AdvanceIterator(std.VectorIterator* a, int _Off)
    {
        AdvanceListIterator((std.ListIterator*)a, _Off);
        return a;
    }

    internal static unsafe std.VectorIterator* RetreatIterator(std.VectorIterator* a, int _Off)
    {
        // Retreating is done by advancing by the negated offset.
        AdvanceListIterator((std.ListIterator*)a, -_Off);
        return a;
    }

    /// <summary>
    /// Same range check and construction as MakeIteratorAt, for the list iterator type.
    /// </summary>
    internal static unsafe std.ListIterator* MakeListIteratorAt(std.ListIterator* a, Velsalor.SweepUnitData** _Ptr, std._Container_base_aux* _Pvector)
    {
        *(int*)a = 0;
        if (_Pvector == null || (uint)(*(int*)((nint)_Pvector + 12)) > (nuint)(nint)_Ptr || !((nuint)(nint)_Ptr <= (uint)(*(int*)((nint)_Pvector + 16))))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)a = *(int*)_Pvector;
        *(int*)((nint)a + 4) = (int)_Ptr;
        return a;
    }

    /// <summary>
    /// Returns how many slots the left iterator is past the right one. It first requires both to
    /// belong to the same non-null container.
    /// </summary>
    internal static unsafe int GetListIteratorDistance(std.ListIterator* iterator, std.ListIterator* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        int valid;
        if (container == 0u)
        {
            valid = 0;
        }
        else
        {
            valid = 1;
        }
        if ((byte)valid == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
        {
            _invalid_parameter_noinfo();
        }
        // The arithmetic right shift keeps the sign. Example: left 0x1000 and right 0x1010 give
        // -16 >> 2 = -4.
        return *(int*)((nint)iterator + 4) - *(int*)((nint)_Right + 4) >> 2;
    }

    /// <summary>
    /// Same fixed limit as GetMaxVectorSize. The allocator argument is not read.
    /// </summary>
    internal static unsafe uint GetMaxAllocSize(std.Allocator* a)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Does nothing. The slots are raw pointers with nothing to destroy.
    /// </summary>
    internal static unsafe void ReleaseRangeAlloc(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, std.Allocator* _Al)
    {
    }

    /// <summary>
    /// Fills _Count consecutive slots with *_Val, like FillCountFromValue, but returns nothing.
    /// </summary>
    internal static unsafe void FillCountAlloc(Velsalor.SweepUnitData** _First, uint _Count, Velsalor.SweepUnitData** _Val, std.Allocator* _Al)
    {
        Velsalor.SweepUnitData** ptr;
        uint num = _Count;
        ptr = _First;
        if (0u < _Count)
        {
            do
            {
                *(int*)ptr = *(int*)_Val;
                num -= 1u;
                ptr = (Velsalor.SweepUnitData**)((nint)ptr + 4);
            } while (num > 0u);
        }
    }

    /// <summary>
    /// Copies the pointers in [_First, _Last) to _Ptr and returns the slot just past the last one
    /// copied. memmove_s is given the same size for destination and source, and it tolerates
    /// overlapping ranges.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** CopyRangeToPtr(std.VectorBase* a, Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Ptr)
    {
        int num;
        // The byte span is turned into a slot count and back, so any partial trailing bytes are
        // dropped. Example: a 12-byte span gives 3 slots and copies 12 bytes.
        uint num2 = (uint)(int)((nint)_Last - (nint)_First >> 2);
        num = (int)num2 * 4;
        nint result = num + (nint)_Ptr;
        if (num2 > 0u)
        {
            memmove_s((void*)_Ptr, (uint)num, (void*)_First, (uint)num);
        }
        return (Velsalor.SweepUnitData**)result;
    }

    /// <summary>
    /// Writes *_Val into every slot from _First up to, but not including, _Last. Because the loop
    /// stops only on exact equality, _Last must be a whole number of 4-byte steps from _First.
    /// </summary>
    internal static unsafe void FillRangeWith(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Val)
    {
        Velsalor.SweepUnitData** current = _First;
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                *(int*)current = *(int*)_Val;
                current = (Velsalor.SweepUnitData**)((nint)current + 4);
            } while ((nint)current != (nint)_Last);
        }
    }

    /// <summary>
    /// Copies [_First, _Last) so that the copy ends exactly at _Dest, and returns where the copy
    /// begins. This is what shifts elements toward higher addresses inside one buffer, which
    /// memmove_s allows even when the ranges overlap.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** MoveRangeBackward(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest)
    {
        int num;
        Velsalor.SweepUnitData** ptr;
        int num2 = (int)((nint)_Last - (nint)_First >> 2);
        num = num2 * 4;
        // Example: 3 slots (12 bytes) with _Dest at 0x4020 are copied to start at 0x4014, and
        // 0x4014 is returned.
        ptr = (Velsalor.SweepUnitData**)((nint)_Dest - num);
        if (num2 > 0)
        {
            memmove_s((void*)ptr, (uint)num, (void*)_First, (uint)num);
        }
        return ptr;
    }

    /// <summary>
    /// Returns the reference it was given. The allocator argument is not read.
    /// </summary>
    internal static unsafe std.AllocatorRef* PassThroughAlloc(std.AllocatorRef* a, std.Allocator* b)
    {
        return a;
    }

    /// <summary>
    /// Returns an empty tag value that only serves to pick the scalar-pointer overloads. Neither
    /// argument is read.
    /// </summary>
    internal static unsafe std._Scalar_ptr_iterator_tag GetScalarIteratorTag(Velsalor.SweepUnitData*** a, Velsalor.SweepUnitData*** b)
    {
        std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
        return result;
    }

    /// <summary>
    /// Does nothing. There is nothing to destroy for raw pointer slots.
    /// </summary>
    internal static unsafe void ReleaseRangeTagged(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, std.Allocator* _Al, std._Scalar_ptr_iterator_tag ptrTag)
    {
    }

    /// <summary>
    /// Fills _Count slots with *_Val, the same as FillCountAlloc. The tag parameters only choose
    /// this overload.
    /// </summary>
    internal static unsafe void FillCountTagged(Velsalor.SweepUnitData** _First, uint _Count, Velsalor.SweepUnitData** _Val, std.Allocator* allocator, std._Scalar_ptr_iterator_tag ptrTag, std._Range_checked_iterator_tag rangeTag)
    {
        Velsalor.SweepUnitData** ptr;
        uint num = _Count;
        ptr = _First;
        if (0u < _Count)
        {
            do
            {
                *(int*)ptr = *(int*)_Val;
                num -= 1u;
                ptr = (Velsalor.SweepUnitData**)((nint)ptr + 4);
            } while (num > 0u);
        }
    }

    /// <summary>
    /// Same copy as CopyRangeToPtr: slot-count rounding, an overlap-tolerant move, and a return
    /// value one past the last written slot.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** UninitCopyRange(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest, std.Allocator* _Al)
    {
        int num;
        uint num2 = (uint)(int)((nint)_Last - (nint)_First >> 2);
        num = (int)num2 * 4;
        nint result = num + (nint)_Dest;
        if (num2 > 0u)
        {
            memmove_s((void*)_Dest, (uint)num, (void*)_First, (uint)num);
        }
        return (Velsalor.SweepUnitData**)result;
    }

    /// <summary>
    /// The iterator here is a plain pointer, so dereferencing returns the pointer value stored at
    /// _It.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** DereferenceIterator(Velsalor.SweepUnitData*** _It)
    {
        return (Velsalor.SweepUnitData**)(*(int*)_It);
    }

    /// <summary>
    /// Same fill as FillRangeWith, except that it advances _First itself instead of a local copy.
    /// </summary>
    internal static unsafe void FillRangeValue(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Val)
    {
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                *(int*)_First = *(int*)_Val;
                _First = (Velsalor.SweepUnitData**)((nint)_First + 4);
            } while ((nint)_First != (nint)_Last);
        }
    }

    /// <summary>
    /// Returns the tag pointer it was given. The other arguments only choose the overload.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* SelectRandomAccessTag(std.random_access_iterator_tag* a, Velsalor.SweepUnitData*** b, Velsalor.SweepUnitData*** other)
    {
        return a;
    }

    /// <summary>
    /// Returns an empty move tag used for overload selection only.
    /// </summary>
    internal static unsafe std._Undefined_move_tag GetUndefinedMoveTag(Velsalor.SweepUnitData*** a)
    {
        std._Undefined_move_tag result = default(std._Undefined_move_tag);
        return result;
    }

    /// <summary>
    /// Same backward-ending copy as MoveRangeBackward, returning the start of the destination
    /// range. The tags only choose this overload.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** MoveRangeBackwardTagged(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest, std.random_access_iterator_tag _First_dest_cat, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag rangeTag)
    {
        int num;
        Velsalor.SweepUnitData** ptr;
        int num2 = (int)((nint)_Last - (nint)_First >> 2);
        num = num2 * 4;
        ptr = (Velsalor.SweepUnitData**)((nint)_Dest - num);
        if (num2 > 0)
        {
            memmove_s((void*)ptr, (uint)num, (void*)_First, (uint)num);
        }
        return ptr;
    }

    /// <summary>
    /// Returns the position pointer stored at offset 4 of the element iterator.
    /// </summary>
    internal static unsafe std.RecordBuffer* GetIteratorPointer(std.ElementIteratorBase* _It)
    {
        return (std.RecordBuffer*)(*(int*)((nint)_It + 4));
    }

    /// <summary>
    /// Returns an empty non-scalar tag for overload selection.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetNonscalarIteratorTag(std.ElementIteratorBase* a, std.RecordBuffer** b)
    {
        std._Nonscalar_ptr_iterator_tag result = default(std._Nonscalar_ptr_iterator_tag);
        return result;
    }

    /// <summary>
    /// Another fill of _Count slots with *_Val. A zero count writes nothing.
    /// </summary>
    internal static unsafe void FillCountValue(Velsalor.SweepUnitData** _First, uint _Count, Velsalor.SweepUnitData** _Val)
    {
        Velsalor.SweepUnitData** ptr;
        uint num = _Count;
        ptr = _First;
        if (0u < _Count)
        {
            do
            {
                *(int*)ptr = *(int*)_Val;
                num -= 1u;
                ptr = (Velsalor.SweepUnitData**)((nint)ptr + 4);
            } while (num > 0u);
        }
    }

    /// <summary>
    /// Same copy logic as UninitCopyRange. The allocator and tags are not used.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** UninitCopyRangeTagged(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest, std.Allocator* _Al, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag rangeTag)
    {
        int num;
        uint num2 = (uint)(int)((nint)_Last - (nint)_First >> 2);
        num = (int)num2 * 4;
        nint result = num + (nint)_Dest;
        if (num2 > 0u)
        {
            memmove_s((void*)_Dest, (uint)num, (void*)_First, (uint)num);
        }
        return (Velsalor.SweepUnitData**)result;
    }

    /// <summary>
    /// Same as DereferenceIterator. The base-type tag only picks this overload.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** DereferenceCheckedIterator(Velsalor.SweepUnitData*** _It, std._Unchanged_checked_iterator_base_type_tag baseTag)
    {
        return (Velsalor.SweepUnitData**)(*(int*)_It);
    }

    /// <summary>
    /// Same backward-ending copy as MoveRangeBackward, selected for scalar pointers.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** MoveRangeBackwardScalar(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest, std.random_access_iterator_tag iteratorCategory, std._Scalar_ptr_iterator_tag ptrTag, std._Range_checked_iterator_tag rangeTag)
    {
        int num;
        Velsalor.SweepUnitData** ptr;
        int num2 = (int)((nint)_Last - (nint)_First >> 2);
        num = num2 * 4;
        ptr = (Velsalor.SweepUnitData**)((nint)_Dest - num);
        if (num2 > 0)
        {
            memmove_s((void*)ptr, (uint)num, (void*)_First, (uint)num);
        }
        return ptr;
    }

    /// <summary>
    /// Same read of the offset-4 position pointer as GetIteratorPointer.
    /// </summary>
    internal static unsafe std.RecordBuffer* GetCheckedIteratorPointer(std.ElementIteratorBase* _It, std._Different_checked_iterator_base_type_tag baseTag)
    {
        return (std.RecordBuffer*)(*(int*)((nint)_It + 4));
    }

    /// <summary>
    /// Returns the tag pointer unchanged.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* SelectIteratorTag(std.random_access_iterator_tag* a, Velsalor.SweepUnitData*** b)
    {
        return a;
    }

    /// <summary>
    /// Fills _Count slots with *_Val. The category and range tags are not used.
    /// </summary>
    internal static unsafe void FillCountRandomAccess(Velsalor.SweepUnitData** _First, uint _Count, Velsalor.SweepUnitData** _Val, std.random_access_iterator_tag iteratorCategory, std._Range_checked_iterator_tag rangeTag)
    {
        Velsalor.SweepUnitData** ptr;
        uint num = _Count;
        ptr = _First;
        if (0u < _Count)
        {
            do
            {
                *(int*)ptr = *(int*)_Val;
                num -= 1u;
                ptr = (Velsalor.SweepUnitData**)((nint)ptr + 4);
            } while (num > 0u);
        }
    }

    /// <summary>
    /// Same forward copy as CopyRangeToPtr, with the end of the destination range as the result.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** CopyRangeAlloc(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest, std.Allocator* _Al)
    {
        int num;
        uint num2 = (uint)(int)((nint)_Last - (nint)_First >> 2);
        num = (int)num2 * 4;
        nint result = num + (nint)_Dest;
        if (num2 > 0u)
        {
            memmove_s((void*)_Dest, (uint)num, (void*)_First, (uint)num);
        }
        return (Velsalor.SweepUnitData**)result;
    }

    /// <summary>
    /// Returns the position pointer at offset 4, the same word GetIteratorPointer reads.
    /// </summary>
    internal static unsafe std.RecordBuffer* GetIteratorNode(std.ElementIteratorBase* a)
    {
        return (std.RecordBuffer*)(*(int*)((nint)a + 4));
    }

    /// <summary>
    /// Fills _Count slots by advancing _First and decrementing _Count in place. Zero writes
    /// nothing.
    /// </summary>
    internal static unsafe void FillCountChecked(Velsalor.SweepUnitData** _First, uint _Count, Velsalor.SweepUnitData** _Val, std._Range_checked_iterator_tag rangeTag)
    {
        if (0u < _Count)
        {
            do
            {
                *(int*)_First = *(int*)_Val;
                _Count -= 1u;
                _First = (Velsalor.SweepUnitData**)((nint)_First + 4);
            } while (_Count > 0u);
        }
    }

    /// <summary>
    /// The last variant of the forward copy. The allocator and tags are ignored.
    /// </summary>
    internal static unsafe Velsalor.SweepUnitData** CopyRangeScalar(Velsalor.SweepUnitData** _First, Velsalor.SweepUnitData** _Last, Velsalor.SweepUnitData** _Dest, std.Allocator* allocator, std._Scalar_ptr_iterator_tag ptrTag, std._Range_checked_iterator_tag rangeTag)
    {
        int num;
        uint num2 = (uint)(int)((nint)_Last - (nint)_First >> 2);
        num = (int)num2 * 4;
        nint result = num + (nint)_Dest;
        if (num2 > 0u)
        {
            memmove_s((void*)_Dest, (uint)num, (void*)_First, (uint)num);
        }
        return (Velsalor.SweepUnitData**)result;
    }

    /// <summary>
    /// Reads the 32-bit value at offset 8 of the record.
    /// </summary>
    internal static unsafe int GetSweepUnitDataId(Velsalor.SweepUnitData* a)
    {
        return *(int*)((nint)a + 8);
    }

    /// <summary>
    /// Reads the 32-bit value at offset 4 of the record.
    /// </summary>
    internal static unsafe int GetSweepUnitDataType(Velsalor.SweepUnitData* a)
    {
        return *(int*)((nint)a + 4);
    }

    /// <summary>
    /// Each of the two words at offsets 112 and 116 is first reduced to 0 or 1, so the OR returns
    /// exactly 1 when either is set and 0 when neither is.
    /// </summary>
    internal static unsafe int HasImage(CSXButton* a)
    {
        int num;
        if (*(int*)((nint)a + 112) == 0)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        int hasBitmap;
        if (*(int*)((nint)a + 116) == 0)
        {
            hasBitmap = 0;
        }
        else
        {
            hasBitmap = 1;
        }
        return hasBitmap | num;
    }

    /// <summary>
    /// The same message map is returned for every button. The instance is not read.
    /// </summary>
    internal static unsafe AFX_MSGMAP* GetMessageMap(CSXButton* a)
    {
        return GetTabButtonThisMessageMap();
    }

    /// <summary>
    /// The window handle lives at offset 32. A repaint of the whole client area, with background
    /// erase, is requested only when the window exists.
    /// </summary>
    internal static unsafe void InvalidateButton(CSXButton* a)
    {
        uint handle = (uint)(*(int*)((nint)a + 32));
        if (handle != 0u)
        {
            InvalidateRect(handle, 0, 1);
        }
    }

    /// <summary>
    /// Delegates to LoadButtonBitmaps with a zero mask colour and the mask flag off.
    /// </summary>
    internal static unsafe int SetBitmaps(CSXButton* a, uint nID, int nWidth, int nHeight)
    {
        return LoadButtonBitmaps(a, nID, nWidth, nHeight, 0u, 0);
    }

    /// <summary>
    /// Same loader, but passes the transparent colour and turns the mask flag on.
    /// </summary>
    internal static unsafe int SetBitmapsWithMask(CSXButton* a, uint nID, int nWidth, int nHeight, uint crTransparentMask)
    {
        return LoadButtonBitmaps(a, nID, nWidth, nHeight, crTransparentMask, 1);
    }

    /// <summary>
    /// Sets the flag at offset 132 and stores the colour at offset 136 before repainting, so the
    /// next paint can see the new colour.
    /// </summary>
    internal static unsafe void SetTabColor(CSXButton* a, uint crTab)
    {
        *(sbyte*)((nint)a + 132) = 1;
        *(int*)((nint)a + 136) = (int)crTab;
        uint handle = (uint)(*(int*)((nint)a + 32));
        if (handle != 0u)
        {
            InvalidateRect(handle, 0, 1);
        }
    }

    /// <summary>
    /// Notifies the owner window, then stores the new state at offset 140, repaints, and returns
    /// the previous state.
    /// </summary>
    internal static unsafe int SetButtonState(CSXButton* button, int bState)
    {
        int handle;
        // Uses the owner handle at offset 56 if set, otherwise the parent of the button's own
        // window. GetOwnerWindow resolves the owner the same way.
        uint ownerHandle = (uint)(*(int*)((nint)button + 56));
        CWnd* owner;
        if (ownerHandle != 0u)
        {
            owner = WindowFromHandle(ownerHandle);
        }
        else
        {
            owner = WindowFromHandle(GetParent(*(int*)((nint)button + 32)));
        }
        uint controlId = (uint)GetDlgCtrlID((CWnd*)button);
        // Sends message 1025, one above WM_USER (1024), with the control ID as wParam.
        // SendMessageA does not return until the owner has handled it, and the old state is still
        // stored while it does.
        SendMessageA(*(int*)((nint)owner + 32), 1025u, controlId, 0);
        int previousState = *(int*)((nint)button + 140);
        *(int*)((nint)button + 140) = bState;
        handle = *(int*)((nint)button + 32);
        if (handle != 0)
        {
            InvalidateRect(handle, 0, 1);
        }
        return previousState;
    }

    /// <summary>
    /// Marks the margin flag at offset 84 and stores the horizontal margin at offset 104, repaints
    /// if a window exists, and returns the old margin.
    /// </summary>
    internal static unsafe int SetMarginX(CSXButton* a, int nPixels)
    {
        int previousMargin = *(int*)((nint)a + 104);
        *(int*)((nint)a + 84) = 1;
        *(int*)((nint)a + 104) = nPixels;
        uint handle = (uint)(*(int*)((nint)a + 32));
        if (handle != 0u)
        {
            InvalidateRect(handle, 0, 1);
        }
        return previousMargin;
    }

    /// <summary>
    /// Vertical counterpart of SetMarginX. It sets the same flag at offset 84 but stores the margin
    /// at offset 108.
    /// </summary>
    internal static unsafe int SetMarginY(CSXButton* a, int nPixels)
    {
        int previousMargin = *(int*)((nint)a + 108);
        *(int*)((nint)a + 84) = 1;
        *(int*)((nint)a + 108) = nPixels;
        uint handle = (uint)(*(int*)((nint)a + 32));
        if (handle != 0u)
        {
            InvalidateRect(handle, 0, 1);
        }
        return previousMargin;
    }

    /// <summary>
    /// Adds the offsets to the x word (offset 0) and the y word (offset 4) of the point in place.
    /// </summary>
    internal static unsafe void OffsetPoint(CPoint* a, int xOffset, int yOffset)
    {
        *(int*)a = *(int*)a + xOffset;
        *(int*)((nint)a + 4) = *(int*)((nint)a + 4) + yOffset;
    }

    /// <summary>
    /// Draws on the device-context handle stored at offset 4 of the CDC wrapper.
    /// </summary>
    internal static unsafe int DrawButtonFrame(CDC* a, tagRECT* lpRect, uint nType, uint nState)
    {
        return DrawFrameControl(*(int*)((nint)a + 4), lpRect, nType, nState);
    }

    /// <summary>
    /// Calls InflateRect with negated amounts so each side moves inward. Example: a 10-wide
    /// rectangle with x = 2 becomes 6 wide.
    /// </summary>
    internal static unsafe void DeflateRectangle(CRect* a, int x, int y)
    {
        InflateRect((tagRECT*)a, -x, -y);
    }

    /// <summary>
    /// Copies the source rectangle into a and returns a so the call can be chained.
    /// </summary>
    internal static unsafe CRect* CopyRectangle(CRect* a, tagRECT* srcRect)
    {
        CopyRect((tagRECT*)a, srcRect);
        return a;
    }

    /// <summary>
    /// Sends the same 1025 message SetButtonState uses, to the dialog's own window handle at offset
    /// 32.
    /// </summary>
    internal static unsafe void SendCommandMessage(CDialog* a, uint nID)
    {
        SendMessageA(*(int*)((nint)a + 32), 1025u, nID, 0);
    }

    /// <summary>
    /// Prefers the owner handle at offset 56. When that is zero it falls back to the parent of the
    /// window handle at offset 32.
    /// </summary>
    internal static unsafe CWnd* GetOwnerWindow(CWnd* a)
    {
        uint ownerHandle = (uint)(*(int*)((nint)a + 56));
        CWnd* result;
        if (ownerHandle != 0u)
        {
            result = WindowFromHandle(ownerHandle);
        }
        else
        {
            result = WindowFromHandle(GetParent(*(int*)((nint)a + 32)));
        }
        return result;
    }

    /// <summary>
    /// Clears the flag byte at offset 153, then keeps signalling the event at offset 40 until the
    /// word at offset 36 reads zero. This code never changes that word, so another thread has to
    /// clear it for the loop to end.
    /// </summary>
    internal static unsafe int CloseSerialPort(CTDCSerialPort* port)
    {
        *(sbyte*)((nint)port + 153) = 0;
        uint handle;
        CTDCSerialPort* monitorThread;
        CTDCSerialPort* stopEvent = (CTDCSerialPort*)((nint)port + 40);
        monitorThread = (CTDCSerialPort*)((nint)port + 36);
        do
        {
            SetEvent(*(int*)stopEvent);
        } while (*(int*)monitorThread != 0);
        // If the port handle at offset 44 is open, it is closed, followed by a 2-second pause, and
        // then zeroed so that a later call skips this step. The function always returns 1.
        handle = (uint)(*(int*)((nint)port + 44));
        if (handle != 0u)
        {
            CloseHandle(handle);
            Sleep(2000u);
            *(int*)((nint)port + 44) = 0;
        }
        return 1;
    }

    /// <summary>
    /// Returns the stored receive size at offset 144.
    /// </summary>
    internal static unsafe uint GetRxBufferSize(CTDCSerialPort* a)
    {
        return (uint)(*(int*)((nint)a + 144));
    }

    /// <summary>
    /// Returns the stored transmit size at offset 148.
    /// </summary>
    internal static unsafe uint GetTxBufferSize(CTDCSerialPort* a)
    {
        return (uint)(*(int*)((nint)a + 148));
    }

    /// <summary>
    /// The ready flag is the byte at offset 56. UpdateReadyState sets it, and StopTdc and
    /// StopInternalDelay clear it.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsDeviceReady(Hardware.TimingController.TCBase* a)
    {
        return *(byte*)((nint)a + 56) != 0;
    }

    /// <summary>
    /// Returns the 32-bit value at offset 32.
    /// </summary>
    internal static unsafe uint GetDeviceId(Hardware.TimingController.TCDeviceType* a)
    {
        return (uint)(*(int*)((nint)a + 32));
    }

    /// <summary>
    /// Clears the single container word.
    /// </summary>
    internal static unsafe std._Iterator_base_secure* ResetSecureIterator(std._Iterator_base_secure* a)
    {
        *(int*)a = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsSecureIteratorEqual(std._Iterator_base_secure* a, std._Iterator_base_secure* _Other)
    {
        // Only the first words are compared. No position word is involved.
        return (byte)(*(int*)a == *(int*)_Other ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool UpdateReadyState(Hardware.TimingController.TCDG645* dg645)
    {
        // The connection is checked only when the port is open. The combined result is cached in
        // the offset-56 ready byte that IsDeviceReady reads.
        bool ready = IsDG645PortOpen(dg645);
        if (ready)
        {
            ready = IsDG645Connected(dg645);
        }
        *(bool*)((nint)dg645 + 56) = ready;
        return ready;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsDelayReady(Hardware.TimingController.TCDG645* a)
    {
        // Delegates entirely to AreDG645DelaysSet.
        return AreDG645DelaysSet(a);
    }

    internal static unsafe void LockDelaySection(Hardware.TimingController.TCDG645* a)
    {
        // Enters the critical section embedded at offset 136. Every call must be matched by
        // UnlockDelaySection on the same thread.
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((nint)a + 136));
    }

    internal static unsafe void UnlockDelaySection(Hardware.TimingController.TCDG645* a)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((nint)a + 136));
    }

    /// <summary>
    /// Reports fixed bounds and always succeeds. The device is not read.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool GetDelayRange(Hardware.TimingController.TCDG645* a, long* minDelay, long* maxDelay)
    {
        *minDelay = 0L;
        *maxDelay = 1999999999999995L;
        return true;
    }

    /// <summary>
    /// Same fixed bounds and unconditional success as GetDelayRange.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool GetPulseWidthRange(Hardware.TimingController.TCDG645* a, long* minPulseWidth, long* maxPulseWidth)
    {
        *minPulseWidth = 0L;
        *maxPulseWidth = 1999999999999995L;
        return true;
    }

    /// <summary>
    /// Clears the container and position words.
    /// </summary>
    internal static unsafe std.ByteIterator* ResetByteIterator(std.ByteIterator* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsByteIteratorNotEqual(std.ByteIteratorBase* iterator, std.ByteIteratorBase* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        // When the container word equals 4294967292 the container checks are skipped and only the
        // positions are compared.
        if (container != 4294967292u)
        {
            int valid;
            if (container == 0u)
            {
                valid = 0;
            }
            else
            {
                valid = 1;
            }
            if ((byte)valid == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
            {
                _invalid_parameter_noinfo();
            }
        }
        // Returns true when the position words at offset 4 differ.
        return (byte)((byte)(*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) == 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// Clears both words of the iterator base.
    /// </summary>
    internal static unsafe std.ByteIteratorBase* ResetByteIteratorBase(std.ByteIteratorBase* a)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        return a;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsByteIteratorEqual(std.ByteIteratorBase* iterator, std.ByteIteratorBase* _Right)
    {
        uint container = (uint)(*(int*)iterator);
        // Same bypass value as IsByteIteratorNotEqual. Any other container word must be nonzero
        // and must match the right iterator's container.
        if (container != 4294967292u)
        {
            int valid;
            if (container == 0u)
            {
                valid = 0;
            }
            else
            {
                valid = 1;
            }
            if ((byte)valid == 0 || (byte)((int)container == *(int*)_Right ? 1 : 0) == 0)
            {
                _invalid_parameter_noinfo();
            }
        }
        return (byte)(*(int*)((nint)iterator + 4) == *(int*)((nint)_Right + 4) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Clears the counter's single word.
    /// </summary>
    internal static unsafe std.Counter* ResetCounter(std.Counter* a)
    {
        *(int*)a = 0;
        return a;
    }

    /// <summary>
    /// Clears the shared ready byte at offset 56 and reports success without any other action.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool StopInternalDelay(Hardware.TimingController.TCInternalDelay* a)
    {
        *(sbyte*)((nint)a + 56) = 0;
        return true;
    }

    /// <summary>
    /// Fixed range of 0 to 10000, which fits the 16-bit value SetInternalDelay passes on.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool GetInternalDelayRange(Hardware.TimingController.TCInternalDelay* a, int* minDelay, int* maxDelay)
    {
        *minDelay = 0;
        *maxDelay = 10000;
        return true;
    }

    /// <summary>
    /// Succeeds only when a camera pointer is stored at offset 120 and that camera reports it is
    /// linked. Otherwise it returns false without calling SetDelay.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetInternalDelay(Hardware.TimingController.TCInternalDelay* device, int delay)
    {
        bool result;
        uint camera = (uint)(*(int*)((nint)device + 120));
        if (camera != 0u && IsLinked((StreakCamera*)camera))
        {
            // Both the word at offset 4 and the delay are truncated to 16 bits. Example: a delay
            // of 70000 would arrive as 4464.
            result = (byte)(SetDelay((StreakCamera*)(*(int*)((nint)device + 120)), (ushort)(*(int*)((nint)device + 4)), (ushort)delay) == true ? 1 : 0) != 0;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Holds the lock while closing the port embedded at offset 112, but only when the device is
    /// marked ready. An already stopped device counts as stopped.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool StopTdc(Hardware.TimingController.TCTDC* tdc)
    {
        bool stopped = true;
        LockTdc(tdc);
        if (*(byte*)((nint)tdc + 56) != 0)
        {
            // A stop counts as successful only when CloseSerialPort returns exactly 1. The ready
            // byte is cleared only in that case.
            stopped = (byte)(CloseSerialPort((CTDCSerialPort*)((nint)tdc + 112)) == 1 ? 1 : 0) != 0;
        }
        if (stopped)
        {
            *(sbyte*)((nint)tdc + 56) = 0;
        }
        UnlockTdc(tdc);
        return stopped;
    }

    internal static unsafe void LockTdc(Hardware.TimingController.TCTDC* a)
    {
        // Enters the critical section embedded at offset 328. StopTdc pairs it with UnlockTdc.
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((nint)a + 328));
    }

    internal static unsafe void UnlockTdc(Hardware.TimingController.TCTDC* a)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((nint)a + 328));
    }

    internal static float pow(float _X, int _Y)
    {
        // A float power with an integer exponent, computed by repeated squaring in
        // RaiseToIntPower.
        return RaiseToIntPower(_X, _Y);
    }

    internal static double RoundToDigits(ushort digits, double value)
    {
        // Scales by 10^digits, adds 0.5, floors, and scales back. Example: digits 2 and 3.14159
        // give 314.659, floor 314, result 3.14. Halves round upward, so -2.345 becomes -2.34.
        return System.Math.Floor(System.Math.Pow(10.0, (int)digits) * value + 0.5) * System.Math.Pow(10.0, -(int)digits);
    }

    internal static float RoundToDigits(ushort digits, float value)
    {
        // Same rounding in float, with both powers of ten from RaiseToIntPower. The intermediate
        // sum is formed in double and narrowed to float before the floor.
        value = (float)System.Math.Floor((double)(float)((double)RaiseToIntPower(10f, (int)digits) * value + 0.5));
        return (float)((double)RaiseToIntPower(10f, -(int)digits) * value);
    }

    internal static float RaiseToIntPower(float _X, int _Y)
    {
        // The sign of the exponent is removed first, and a reciprocal is taken at the end for
        // negative exponents.
        uint exponent;
        if (_Y >= 0)
        {
            exponent = (uint)_Y;
        }
        else
        {
            exponent = (uint)(-_Y);
        }
        float product = 1f;
        float result;
        // Exponentiation by squaring: each set bit of the exponent multiplies the current power
        // into the product. Example: 3^5, exponent 101b, gives product 3, then 3·81 = 243. An
        // exponent of 0 gives 1.
        while (true)
        {
            if ((exponent & 1u) != 0u)
            {
                product *= _X;
            }
            exponent >>= 1;
            if (exponent == 0u)
            {
                break;
            }
            // The square is formed in double and narrowed back to float before the next bit is
            // examined.
            _X = (float)((double)_X * (double)_X);
        }
        if (_Y < 0)
        {
            result = 1f / product;
        }
        else
        {
            result = product;
        }
        return result;
    }

    internal static unsafe uint GetCorrectionOffset(TransitTimeCorrectionData* a)
    {
        // Returns the first 32-bit word of the correction data.
        return (uint)(*(int*)a);
    }

    internal static unsafe uint GetCorrectionScale(TransitTimeCorrectionData* a)
    {
        // Returns the second 32-bit word, at offset 4.
        return (uint)(*(int*)((nint)a + 4));
    }
}
