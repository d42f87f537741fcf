using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Straightens an image of width by height fixed-point pixels by shifting each column
    /// (direction 1) or row (direction 0) along a quadratic, with linear interpolation; image is
    /// overwritten in place.
    /// </summary>
    internal static unsafe void ResamplePolynomialImage(COpto32View* view, int* image, double* polynom, int direction, int width, int height)
    {
        // Both extreme indices are declared outside the branches and keep these starting values
        // unless the scan finds a strictly larger or smaller entry. For a trace of 0, 2, 5 the
        // scan moves maxIndex to 2 and leaves minIndex at 0, so the middle value is taken at index
        // 1.
        int maxIndex = 1;
        int minIndex = 0;
        // width * height is computed in int before the cast, so the product must fit in an int; a
        // zero or negative size leaves total at or below zero and every copy loop is skipped.
        uint count = (uint)(width * height);
        // Pixel values are fixed-point with three decimals: an int of 1234 becomes 1.234 here and
        // is scaled back by 1000 on write-back, truncating toward zero, so 1.2349 returns as 1234.
        double* source = (double*)malloc(count * sizeof(double));
        // The result goes into its own buffer so that every interpolation reads original pixels
        // from source and never reads pixels already shifted in this call.
        double* result = (double*)malloc(count * sizeof(double));
        int total = (int)count;
        int index = 0;

        // we need a copy of the data passed in image since we will write
        // modified data into image.
        if (0 < total)
        {
            do
            {
                source[index] = image[index] / 1000d;
                index++;
            } while (index < total);
        }

        // direction 0 resamples each row horizontally, 1 resamples each column vertically; any
        // other value leaves result unwritten, so the write-back copies uninitialised memory into
        // image.
        if (direction != 0)
        {
            if (direction == 1)
            {
                // do horizontal
                double* trace = (double*)malloc((uint)(width * sizeof(double)));
                // In this branch trace holds one raw shift per column, with the column index used
                // as x. With coefficients 0.01, 0 and 0, column 10 gets a raw shift of 1.0 before
                // centring.
                int col = 0;
                if (0 < width)
                {
                    do
                    {
                        double pos = col;
                        // The shift curve is the quadratic polynom[0]*x^2 + polynom[1]*x +
                        // polynom[2]; polynom must hold at least three coefficients.
                        trace[col] = polynom[0] * pos * pos + polynom[1] * pos + polynom[2];
                        col++;
                    } while (col < width);
                }

                // find max and min of trace
                int i = 0;
                if (0 < width)
                {
                    int minPos = 0;
                    // maxPos starts at 1 and maxIndex at 1, so trace[1] is read even when width is
                    // 1, and index 0 can only become the maximum if it is strictly greater than
                    // trace[1].
                    int maxPos = 1; // start at position 1
                    do
                    {
                        // Both comparisons are strict, so a later entry equal to the stored
                        // extreme never replaces it.
                        if (trace[i] > trace[maxPos])
                        {
                            maxIndex = i;
                            maxPos = i;
                        }
                        if (trace[i] < trace[minPos])
                        {
                            minIndex = i;
                            minPos = i;
                        }
                        i++;
                    } while (i < width);
                }
                // The reference value is taken at the position midway between the minimum and
                // maximum of the curve, so after subtraction the trace is zero there and rows near
                // that point move least.
                double middle = trace[(minIndex + maxIndex) / 2];

                // subtract middle value
                col = 0;
                // Centring example: a trace of 0, 2, 5 with middle trace[1] = 2 becomes -2, 0, 3,
                // so the middle column stays in place and the outer columns move in opposite
                // directions.
                if (0 < width)
                {
                    do
                    {
                        trace[col] = trace[col] - middle;
                        col++;
                    } while (col < width);
                }

                int column = 0;
                if (0 < width)
                {
                    do
                    {
                        int row = 0;
                        if (0 < height)
                        {
                            // result is row-major, so target starts at this column's entry in row
                            // 0 and steps by width per row, visiting result[row * width + column].
                            double* target = result + column;
                            // With a shift of -1.5, rows 0 and 1 map below 0 and become 0, and row
                            // 2 reads position 0.5, which is half of source row 0 plus half of row
                            // 1. The column's content therefore moves down by one and a half rows.
                            do
                            {
                                // Each column is shifted vertically by its own trace value, so
                                // direction 1 straightens a curve that runs across the columns.
                                double shifted = row + trace[column];
                                // Shifts that fall outside the image give 0 rather than reading
                                // outside the buffer.
                                if (shifted < 0d)
                                {
                                    *target = 0d;
                                }
                                else if (shifted >= height)
                                {
                                    *target = 0d;
                                }
                                else
                                {
                                    // shifted is known to be at least 0 here, so the int cast
                                    // truncates to the same value as floor.
                                    int lower = (int)shifted;
                                    // weight is the share of the lower neighbour: shifted 3.25
                                    // gives lower 3 and weight 0.75, so the result is 0.25 of row
                                    // 4 plus 0.75 of row 3.
                                    double weight = lower + 1 - shifted;
                                    // Past the last full interval there is no upper neighbour to
                                    // read, so only the weighted lower sample is used; at shifted
                                    // exactly height - 1 the weight is 1 and the value is copied
                                    // unchanged.
                                    if (shifted >= height - 1)
                                    {
                                        *target = source[lower * width + column] * weight;
                                    }
                                    else
                                    {
                                        *target = source[(int)(shifted + 1d) * width + column] * (1d - weight) + source[lower * width + column] * weight;
                                    }
                                }
                                row++;
                                target = target + width;
                            } while (row < height);
                        }
                        column++;
                    } while (column < width);
                }
                // trace is only needed while the columns are resampled, so it is freed here,
                // before the shared write-back.
                free((void*)trace);
            }
        }
        else
        {
            // do vertical
            double* trace = (double*)malloc((uint)(height * sizeof(double)));
            // In this branch trace is sized by height and the same quadratic is evaluated at row
            // indices 0 to height-1.
            int row = 0;
            if (0 < height)
            {
                do
                {
                    double pos = row;
                    trace[row] = polynom[0] * pos * pos + polynom[1] * pos + polynom[2];
                    row++;
                } while (row < height);
            }

            // find max and min of trace
            int i = 0;
            // The extreme search and the centring below repeat the direction 1 steps over height
            // entries, starting from the same shared minIndex and maxIndex values.
            if (0 < height)
            {
                int minPos = 0;
                int maxPos = 1; // start at position 1
                do
                {
                    if (trace[i] > trace[maxPos])
                    {
                        maxIndex = i;
                        maxPos = i;
                    }
                    if (trace[i] < trace[minPos])
                    {
                        minIndex = i;
                        minPos = i;
                    }
                    i++;
                } while (i < height);
            }

            double middle = trace[(minIndex + maxIndex) / 2];
            row = 0;
            if (0 < height)
            {
                // subtract middle value
                do
                {
                    trace[row] = trace[row] - middle;
                    row++;
                } while (row < height);
            }

            if (0 < height)
            {
                // Four cursors advance together once per row: rowStart is the row's first index in
                // source, rowShift is the row's entry in trace, rowTarget is the row's first entry
                // in result, and rowsLeft counts down from height.
                int rowStart = 0;
                double* rowShift = trace;
                double* rowTarget = result;
                int rowsLeft = height;
                do
                {
                    int col = 0;
                    if (0 < width)
                    {
                        double* target = rowTarget;
                        do
                        {
                            // In this direction the trace is indexed by row, so every pixel of one
                            // row moves by the same horizontal amount.
                            double shifted = col + *rowShift;
                            if (shifted < 0d)
                            {
                                *target = 0d;
                            }
                            else if (shifted >= width)
                            {
                                *target = 0d;
                            }
                            else
                            {
                                // A row shift of 0.25 makes column 4 read position 4.25, which
                                // gives 0.75 of column 4 plus 0.25 of column 5. Every pixel in
                                // that row moves left by a quarter pixel.
                                int lower = (int)shifted;
                                double weight = lower + 1 - shifted;
                                if (shifted >= width - 1)
                                {
                                    *target = source[lower + rowStart] * weight;
                                }
                                else
                                {
                                    *target = source[(int)(shifted + 1d) + rowStart] * (1d - weight) + source[lower + rowStart] * weight;
                                }
                            }
                            col++;
                            target++;
                        } while (col < width);
                    }
                    rowShift++;
                    // rowStart and rowTarget step by width to stay at the start of the current row
                    // in source and result.
                    rowStart = width + rowStart;
                    rowTarget = rowTarget + width;
                    rowsLeft--;
                } while (rowsLeft > 0);
            }
            free((void*)trace);
        }

        // result is written back to the caller's image only after all rows or columns are done,
        // which is why the input was copied to source first.
        index = 0;
        if (0 < total)
        {
            do
            {
                // The int cast truncates toward zero, so the same 1000 scale used on input is
                // undone here with values rounded toward zero.
                image[index] = (int)(result[index] * 1000d);
                index++;
            } while (index < total);
        }
        // Both buffers are freed only after the write-back loop has finished reading result.
        free((void*)source);
        free((void*)result);
    }

    /// <summary>
    /// Like the polynomial version, but the shift comes from line: each pixel takes its value from
    /// the absolute position line[row] or line[col], not an offset from its own position, so every
    /// column or row receives the same profile.
    /// </summary>
    internal static unsafe void ResampleImageByLine(COpto32View* view, int* image, double* line, int direction, int width, int height)
    {
        // Buffer setup, the 1000 scaling and the write-back are the same as in
        // ResamplePolynomialImage. Only the way the source position is found differs.
        uint count = (uint)(width * height);
        double* source = (double*)malloc(count * sizeof(double));
        double* result = (double*)malloc(count * sizeof(double));
        int total = (int)count;
        int index = 0;
        if (0 < total)
        {
            do
            {
                source[index] = image[index] / 1000d;
                index++;
            } while (index < total);
        }
        // Only direction values 0 and 1 reach a loop that fills result.
        if (direction != 0)
        {
            if (direction == 1)
            {
                int column = 0;
                if (0 < width)
                {
                    // columnTarget moves one entry to the right per column, and inside it target
                    // steps down that column by width per row.
                    double* columnTarget = result;
                    do
                    {
                        int row = 0;
                        if (0 < height)
                        {
                            double* target = columnTarget;
                            do
                            {
                                // line must hold at least height entries here and width entries in
                                // the row direction.
                                double position = line[row];
                                // Because the position depends only on row, every column reads the
                                // same source rows. Setting line[row] = row reproduces the image
                                // unchanged, since integer positions give weight 1 and the upper
                                // neighbour is multiplied by 0.
                                if (position < 0d)
                                {
                                    *target = 0d;
                                }
                                else if (position >= height)
                                {
                                    *target = 0d;
                                }
                                else
                                {
                                    // Same interpolation as above: position 2.6 gives 0.4 of index
                                    // 2 plus 0.6 of index 3.
                                    double weight = (int)position + 1 - position;
                                    // Positions from height-1 up to height read only the last row,
                                    // scaled by its weight, because there is no row after it.
                                    if (position >= height - 1)
                                    {
                                        *target = source[(int)position * width + column] * weight;
                                    }
                                    else
                                    {
                                        *target = source[(int)(position + 1d) * width + column] * (1d - weight) + source[(int)position * width + column] * weight;
                                    }
                                }
                                row++;
                                target = target + width;
                            } while (row < height);
                        }
                        column++;
                        columnTarget++;
                    } while (column < width);
                }
            }
        }
        else if (0 < height)
        {
            // In direction 0 each row is walked left to right, and line[col] gives the source
            // column within that same row.
            int rowStart = 0;
            double* rowTarget = result;
            int rowsLeft = height;
            do
            {
                int col = 0;
                if (0 < width)
                {
                    double* target = rowTarget;
                    do
                    {
                        // For example, line[col] = col + 1 shifts every row left by one pixel, and
                        // the last column, whose position equals width, becomes 0.
                        double position = line[col];
                        if (position < 0d)
                        {
                            *target = 0d;
                        }
                        else if (position >= width)
                        {
                            *target = 0d;
                        }
                        else
                        {
                            double weight = (int)position + 1 - position;
                            if (position >= width - 1)
                            {
                                *target = source[(int)position + rowStart] * weight;
                            }
                            else
                            {
                                *target = source[(int)(position + 1d) + rowStart] * (1d - weight) + source[(int)position + rowStart] * weight;
                            }
                        }
                        col++;
                        target++;
                    } while (col < width);
                }
                // rowStart and rowTarget both step by width, so they point to the same row in
                // source and result.
                rowStart = width + rowStart;
                rowTarget = rowTarget + width;
                rowsLeft--;
            } while (rowsLeft > 0);
        }
        index = 0;
        if (0 < total)
        {
            do
            {
                // This is the same fixed-point write-back as in the polynomial version, truncating
                // toward zero.
                image[index] = (int)(result[index] * 1000d);
                index++;
            } while (index < total);
        }
        free((void*)source);
        free((void*)result);
    }

    /// <summary>
    /// Returns -1 when the view has no document, otherwise the region index for unitNo.
    /// </summary>
    internal static unsafe int FindUnitChannel(COpto32View* view, uint unitNo)
    {
        // The result stays -1 when the pointer word at byte offset 84 of the view is null, so
        // GetRegionIndex is only called when there is a document.
        int channel = -1;
        COpto32Doc* doc = *(COpto32Doc**)((nint)view + 84);
        if (doc != null)
        {
            channel = GetRegionIndex(doc, unitNo);
        }
        return channel;
    }

    /// <summary>
    /// The handle is stored as a 32-bit int, so this layout assumes a 32-bit process; the handle
    /// keeps target alive until ReleaseGcHandle frees it.
    /// </summary>
    internal static unsafe GcHandleSlot* StoreGcHandle(GcHandleSlot* slot, Opto32.FormGeometricalCorrectionSetup target)
    {
        // GCHandle.Alloc without a type argument creates a Normal handle, which keeps target from
        // being collected but does not pin it. The handle's IntPtr is then narrowed with ToInt32
        // to fit the slot.
        IntPtr handle = (IntPtr)GCHandle.Alloc((object)target);
        *(int*)slot = handle.ToInt32();
        return slot;
    }

    [DebuggerStepThrough]
    internal static unsafe void ReleaseGcHandle(GcHandleSlot* slot)
    {
        // The slot is zeroed after freeing so a stale handle value is not reused from this slot.
        GCHandle handle = (GCHandle)new IntPtr(*(int*)slot);
        // Call this once for each StoreGcHandle. Afterwards the slot holds 0.
        handle.Free();
        *(int*)slot = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe GcHandleSlot* SetHandleTarget(GcHandleSlot* slot, Opto32.FormGeometricalCorrectionSetup target)
    {
        // The handle already in the slot is pointed at a new object instead of allocating another
        // handle, so the slot value does not change.
        GCHandle handle = (GCHandle)new IntPtr(*(int*)slot);
        handle.Target = (object)target;
        return slot;
    }

    internal static unsafe Opto32.FormGeometricalCorrectionSetup GetHandleTarget(GcHandleSlot* slot)
    {
        // The handle is rebuilt from the 32-bit slot value and its target is cast to the setup
        // form type. A target of another type throws InvalidCastException.
        GCHandle handle = (GCHandle)new IntPtr(*(int*)slot);
        return (Opto32.FormGeometricalCorrectionSetup)handle.Target;
    }

    internal static unsafe Opto32.FormGeometricalCorrectionSetup ReadHandleTarget(GcHandleSlot* slot)
    {
        // This performs the same read as GetHandleTarget.
        GCHandle handle = (GCHandle)new IntPtr(*(int*)slot);
        return (Opto32.FormGeometricalCorrectionSetup)handle.Target;
    }

    internal static unsafe uint GetElementCount(std.UIntVector* vector)
    {
        // Element count is (last - first) / 4, the slot size being four bytes: a 40-byte span
        // gives 10.
        return (uint)(*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12) >> 2);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CompareVectorOrder(PointIterator* left, PointIterator* right)
    {
        // The positions are compared as unsigned 32-bit values, so the result is true only when
        // left points strictly before right.
        int container = *(int*)left;
        if (container == 0 || container != *(int*)right)
        {
            _invalid_parameter_noinfo();
        }
        // Both iterators must belong to the same non-null container before their positions are
        // compared.
        return (uint)(*(int*)((nint)left + 4)) < (uint)(*(int*)((nint)right + 4));
    }

    internal static unsafe void FreeBuffer(std.UIntAuxHolder* holder)
    {
        // The pointer stored in the holder's first word is released with delete.
        delete(*(void**)holder);
    }

    internal static unsafe uint GetCapacity(std.UIntVector* vector)
    {
        uint first = (uint)(*(int*)((nint)vector + 12));
        uint capacity;
        if (first == 0u)
        {
            capacity = 0u;
        }
        else
        {
            // Capacity is measured from the first slot to the end of storage, not to the last used
            // slot; an unallocated vector reports 0.
            capacity = (uint)(*(int*)((nint)vector + 20) - (int)first >> 2);
        }
        return capacity;
    }

    internal static unsafe std.UIntIterator* MakeBeginIterator(std.UIntVector* vector, std.UIntIterator* iterator)
    {
        // The iterator takes the vector's first word as its container word and the first element
        // as its position. If the first pointer is above the last pointer, this is reported
        // through _invalid_parameter_noinfo before the iterator is filled.
        uint* first = *(uint**)((nint)vector + 12);
        *(int*)iterator = 0;
        if ((uint)first > (uint)(*(int*)((nint)vector + 16)))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(uint**)((nint)iterator + 4) = first;
        return iterator;
    }

    internal static unsafe std.UIntIterator* MakeEndIterator(std.UIntVector* vector, std.UIntIterator* iterator)
    {
        // This builds the same kind of iterator as MakeBeginIterator, but positioned at the end of
        // the used elements, the word at offset 16.
        uint* last = *(uint**)((nint)vector + 16);
        *(int*)iterator = 0;
        if ((uint)(*(int*)((nint)vector + 12)) > (uint)last)
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(uint**)((nint)iterator + 4) = last;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocateVector(std.UIntVector* vector, uint capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        // A capacity of 0 leaves all three pointers null and returns false. GetCapacity then
        // reports 0 for that vector.
        if (capacity == 0u)
        {
            return false;
        }
        // 1073741823 is the largest count whose byte size (count * 4) still fits in 32 bits.
        if (1073741823u < capacity)
        {
            ThrowLengthError();
        }
        // Storage comes from the allocator at offset 8. The used end starts equal to first, so the
        // vector holds no elements but has room for capacity of them. For example, a capacity of
        // 10 places the end of storage 40 bytes past buffer.
        uint* buffer = AllocateElements((std.UIntAllocator*)((nint)vector + 8), capacity);
        *(uint**)((nint)vector + 12) = buffer;
        *(uint**)((nint)vector + 16) = buffer;
        *(uint**)((nint)vector + 20) = buffer + capacity;
        return true;
    }

    internal static unsafe void ReleaseVectorStorage(std.UIntVector* vector)
    {
        // Storage is deleted only when it is non-null, and all three pointers are cleared
        // afterwards. A second call therefore deletes nothing.
        void* first = *(void**)((nint)vector + 12);
        if (first != null)
        {
            delete(first);
        }
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    internal static unsafe uint* FillRangeFromValue(std.UIntVector* vector, uint* first, uint count, uint* value)
    {
        // The value is read through its pointer once per element. With count 3, slots first[0] to
        // first[2] are written and first + 3 is returned. A count of 0 writes nothing and returns
        // first.
        uint* current = first;
        uint remaining = count;
        if (0u < count)
        {
            do
            {
                *current = *value;
                remaining--;
                current++;
            } while (remaining > 0u);
        }
        return first + count;
    }

    internal static unsafe std.UIntAuxHolder* AllocateAuxContainer(std.UIntAuxHolder* holder, std.UIntAllocator* allocator)
    {
        // A four-byte block is allocated and its first word is set to point back at holder. Then
        // holder's first word is set to the block, or to null if @new returned null.
        void* block = @new(4u);
        std._Aux_cont* auxiliary;
        bool constructed = false;
        try
        {
            if (block != null)
            {
                *(void**)block = holder;
                auxiliary = (std._Aux_cont*)block;
            }
            else
            {
                auxiliary = null;
            }
            // constructed is set at the end of the try, so the delete in finally runs only when an
            // exception leaves the try before this line.
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, block);
            }
        }
        *(std._Aux_cont**)holder = auxiliary;
        return holder;
    }

    internal static unsafe void FreeAllocatorHolder(std.UIntTagHolder* holder)
    {
        // The pointer in the holder's first word is released with delete.
        delete(*(void**)holder);
    }

    internal static unsafe std.UIntAllocator* ReturnAllocator(std.UIntAllocator* allocator)
    {
        // The allocator passed in is returned without being read.
        return allocator;
    }

    internal static unsafe std.UIntAllocator* AssignAllocator(std.UIntAllocator* allocator, std.UIntAllocator* other)
    {
        // The first argument is returned unchanged, and other is never read.
        return allocator;
    }

    internal static unsafe uint GetMaxSize(std.UIntVector* vector)
    {
        // This is the same element limit that AllocateVector checks. The vector itself is not
        // read.
        return 1073741823u;
    }

    internal static unsafe void ValidateRange(std.UIntVector* vector, uint* first, uint* last)
    {
    }

    internal static unsafe std.UIntTagHolder* AllocateTagHolder(std.UIntTagHolder* holder, std.UIntAllocator* allocator)
    {
        // The construction is the same as in AllocateAuxContainer, here applied to a tag holder: a
        // back-pointing block whose address is stored in holder's first word.
        void* block = @new(4u);
        std._Aux_cont* auxiliary;
        bool constructed = false;
        try
        {
            if (block != null)
            {
                *(void**)block = holder;
                auxiliary = (std._Aux_cont*)block;
            }
            else
            {
                auxiliary = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(block, block);
            }
        }
        *(std._Aux_cont**)holder = auxiliary;
        return holder;
    }

    internal static unsafe void DeallocateBuffer(std.UIntAllocator* allocator, uint* buffer, uint count)
    {
        // count and allocator are not read. The buffer is released with delete whatever its size.
        delete((void*)buffer);
    }

    internal static unsafe std.UIntIterator* MakeIteratorAt(std.UIntIterator* iterator, uint* position, std._Container_base_aux* container)
    {
        *(int*)iterator = 0;
        // position must lie between the container's first and last pointers, inclusive, so the
        // last pointer itself is accepted as an end position. A null container or a position
        // outside that range goes to _invalid_parameter_noinfo.
        if (container == null || (uint)(*(int*)((nint)container + 12)) > (uint)position || (uint)position > (uint)(*(int*)((nint)container + 16)))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)container;
        *(uint**)((nint)iterator + 4) = position;
        return iterator;
    }

    internal static unsafe std.UIntIterator* OffsetIterator(std.UIntIterator* iterator, int offset)
    {
        // The mutable iterator is advanced by the const-iterator routine. Both kinds are built
        // here with the same layout: a container word followed by a position pointer.
        AdvanceUIntIterator((std.UIntConstIterator*)iterator, offset);
        return iterator;
    }

    internal static unsafe int DiffIterators(std.UIntConstIterator* left, std.UIntConstIterator* right)
    {
        int container = *(int*)left;
        if (container == 0 || container != *(int*)right)
        {
            _invalid_parameter_noinfo();
        }
        // The byte difference between the positions is shifted right by 2 to count four-byte
        // elements. Positions 40 bytes apart give 10, and a left position before right gives a
        // negative count.
        return *(int*)((nint)left + 4) - *(int*)((nint)right + 4) >> 2;
    }

    internal static unsafe uint GetAllocatorMaxSize(std.UIntAllocator* allocator)
    {
        // This is the same fixed element limit as GetMaxSize. The allocator is not read.
        return 1073741823u;
    }

    internal static unsafe std.UIntConstIterator* MakeIteratorAtPointer(std.UIntConstIterator* iterator, uint* position, std._Container_base_aux* container)
    {
        *(int*)iterator = 0;
        // This applies the same range check and filling as MakeIteratorAt, for a const iterator.
        if (container == null || (uint)(*(int*)((nint)container + 12)) > (uint)position || (uint)position > (uint)(*(int*)((nint)container + 16)))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)container;
        *(uint**)((nint)iterator + 4) = position;
        return iterator;
    }

    internal static unsafe std.UIntIteratorTagHolder* ClearIteratorTagHolder(std.UIntIteratorTagHolder* holder)
    {
        *(int*)holder = 0;
        // Only the holder's first word is cleared to 0, and the same pointer is returned.
        return holder;
    }

    internal static unsafe std.UIntIteratorHolder* ClearIteratorHolder(std.UIntIteratorHolder* holder)
    {
        *(int*)holder = 0;
        // Only the holder's first word is cleared to 0.
        return holder;
    }

    internal static unsafe RecordBuffer* CopyRecords(RecordBuffer* first, RecordBuffer* last, RecordBuffer* dest)
    {
        // Records are 28 bytes; end is dest plus the same byte span as first..last, rounded to
        // whole records.
        RecordBuffer* end = (RecordBuffer*)(((nint)last - (nint)first) / 28 * 28 + (nint)dest);
        RecordBuffer* current = first;
        if (current != last)
        {
            // offset is the fixed distance from each source record to its destination, so each
            // destination is found by adding it to current.
            nint offset = (nint)dest - (nint)first;
            do
            {
                // Records are copied front to back, so an overlapping
                // destination above first would be overwritten before it is read.
                AssignRecord((RecordBuffer*)((nint)current + offset), current);
                current = (RecordBuffer*)((nint)current + 28);
            } while (current != last);
        }
        return end;
    }

    internal static unsafe int* CopyInts(int* first, int* last, int* dest)
    {
        // count is measured in elements and bytes is count times 4. bytes is passed to memmove_s
        // as both the destination size and the copy length, so 5 ints move 20 bytes and dest + 5
        // is returned.
        int count = (int)(last - first);
        int bytes = count * 4;
        int* end = dest + count;
        if (count > 0)
        {
            // memmove_s handles overlapping source and destination.
            memmove_s((void*)dest, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe void FillUIntRangeWithAllocator(uint* first, uint count, uint* value, std.UIntAllocator* allocator)
    {
        // This is the same count-driven fill as FillRangeFromValue, but it returns nothing.
        uint* current = first;
        uint remaining = count;
        if (0u < count)
        {
            do
            {
                *current = *value;
                remaining--;
                current++;
            } while (remaining > 0u);
        }
    }

    internal static unsafe void DestroyRange(uint* first, uint* last, std.UIntAllocator* allocator)
    {
    }

    internal static unsafe uint* MoveCopyUIntsToBuffer(std.UIntVector* vector, uint* first, uint* last, uint* target)
    {
        // This copies with memmove_s like CopyInts, but for unsigned elements. The vector argument
        // is not read.
        uint count = (uint)(last - first);
        int bytes = (int)count * 4;
        uint* end = target + count;
        if (count > 0u)
        {
            memmove_s((void*)target, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe void FillUIntRangeWithValue(uint* first, uint* last, uint* value)
    {
        // The loop stops when the pointers meet rather than counting down, so first equal to last
        // writes nothing.
        uint* current = first;
        if (current != last)
        {
            do
            {
                *current = *value;
                current++;
            } while (current != last);
        }
    }

    internal static unsafe uint* MoveBackwardUInts(uint* first, uint* last, uint* dest)
    {
        int count = (int)(last - first);
        int bytes = count * 4;
        // The range is placed so it ends at dest; the returned start is dest minus the element
        // count.
        uint* start = dest - count;
        // Example: three elements with dest at slot 7 are written to slots 4 to 6, and slot 4's
        // address is returned. memmove_s allows this to shift a range toward higher addresses in
        // place.
        if (count > 0)
        {
            memmove_s((void*)start, (uint)bytes, (void*)first, (uint)bytes);
        }
        return start;
    }

    internal static unsafe AllocatorRef* ReturnAllocatorRef(AllocatorRef* reference, std.UIntAllocator* allocator)
    {
        // The reference is returned unchanged and the allocator is not read.
        return reference;
    }

    internal static unsafe RecordBuffer* CopyRecordsTagged(RecordBuffer* first, RecordBuffer* last, RecordBuffer* dest, std.random_access_iterator_tag category, std._Nonscalar_ptr_iterator_tag pointerKind, std._Range_checked_iterator_tag checkedKind)
    {
        // The copy is the same as CopyRecords. The three tag arguments only pick this overload and
        // are never read.
        RecordBuffer* end = (RecordBuffer*)(((nint)last - (nint)first) / 28 * 28 + (nint)dest);
        RecordBuffer* current = first;
        if (current != last)
        {
            nint offset = (nint)dest - (nint)first;
            do
            {
                AssignRecord((RecordBuffer*)((nint)current + offset), current);
                current = (RecordBuffer*)((nint)current + 28);
            } while (current != last);
        }
        return end;
    }

    internal static unsafe int* CopyIntsTagged(int* first, int* last, int* dest, std.random_access_iterator_tag category, std._Scalar_ptr_iterator_tag pointerKind, std._Range_checked_iterator_tag checkedKind)
    {
        int count = (int)(last - first);
        int bytes = count * 4;
        int* end = dest + count;
        if (count > 0)
        {
            // This is the same memmove_s copy as CopyInts. The tag arguments are not read.
            memmove_s((void*)dest, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe std._Scalar_ptr_iterator_tag ExtractScalarIteratorTag(uint** first, uint** second)
    {
        // A default tag value is returned, and neither pointer is read.
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static unsafe void FillScalarRange(uint* first, uint count, uint* value, std.UIntAllocator* allocator, std._Scalar_ptr_iterator_tag pointerKind, std._Range_checked_iterator_tag checkedKind)
    {
        // This is the same count-driven fill as FillRangeFromValue. The allocator and tags are not
        // read.
        uint* current = first;
        uint remaining = count;
        if (0u < count)
        {
            do
            {
                *current = *value;
                remaining--;
                current++;
            } while (remaining > 0u);
        }
    }

    internal static unsafe void DestroyScalarRange(uint* first, uint* last, std.UIntAllocator* allocator, std._Scalar_ptr_iterator_tag pointerKind)
    {
    }

    internal static unsafe uint* CopyUIntsWithAllocator(uint* first, uint* last, uint* dest, std.UIntAllocator* allocator)
    {
        // This is the same memmove_s copy as MoveCopyUIntsToBuffer, returning dest + count.
        uint count = (uint)(last - first);
        int bytes = (int)count * 4;
        uint* end = dest + count;
        if (count > 0u)
        {
            memmove_s((void*)dest, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe uint* UnwrapIterator(uint** iterator)
    {
        // The raw element pointer stored at the given address is returned.
        return *iterator;
    }

    internal static unsafe void FillUIntsInPlace(uint* first, uint* last, uint* value)
    {
        // first is a by-value parameter, so advancing it here leaves the caller's pointer
        // unchanged.
        if (first != last)
        {
            do
            {
                *first = *value;
                first++;
            } while (first != last);
        }
    }

    internal static unsafe std.random_access_iterator_tag* SelectRandomAccessTag(std.random_access_iterator_tag* tag, uint** first, uint** second)
    {
        // The tag pointer passed in is returned unchanged.
        return tag;
    }

    internal static unsafe std._Undefined_move_tag CreateUndefinedMoveTag(uint** iterator)
    {
        // A default tag value is returned, and the iterator is not read.
        return default(std._Undefined_move_tag);
    }

    internal static unsafe uint* MoveBackwardUIntsTagged(uint* first, uint* last, uint* dest, std.random_access_iterator_tag destCategory, std._Undefined_move_tag moveKind, std._Range_checked_iterator_tag checkedKind)
    {
        int count = (int)(last - first);
        int bytes = count * 4;
        // This places the range so it ends at dest, the same as MoveBackwardUInts. The tags are
        // not read.
        uint* start = dest - count;
        if (count > 0)
        {
            memmove_s((void*)start, (uint)bytes, (void*)first, (uint)bytes);
        }
        return start;
    }

    internal static unsafe RecordBuffer* CopyRecordsForward(RecordBuffer* first, RecordBuffer* last, RecordBuffer* dest, std.forward_iterator_tag category, std._Nonscalar_ptr_iterator_tag pointerKind, std._Range_checked_iterator_tag checkedKind)
    {
        // Unlike CopyRecords, both pointers advance by 28 bytes per record, and the pointer
        // returned is dest just past the last record copied. If first equals last, dest is
        // returned unchanged.
        if (first != last)
        {
            do
            {
                AssignRecord(dest, first);
                dest = (RecordBuffer*)((nint)dest + 28);
                first = (RecordBuffer*)((nint)first + 28);
            } while (first != last);
        }
        return dest;
    }

    internal static unsafe void FillUIntsByCount(uint* first, uint count, uint* value)
    {
        // The value is read through its pointer for each of the count slots.
        uint* current = first;
        uint remaining = count;
        if (0u < count)
        {
            do
            {
                *current = *value;
                remaining--;
                current++;
            } while (remaining > 0u);
        }
    }

    internal static unsafe uint* CopyUIntsWithTags(uint* first, uint* last, uint* dest, std.UIntAllocator* allocator, std._Undefined_move_tag moveKind, std._Range_checked_iterator_tag checkedKind)
    {
        // This is the same memmove_s copy as CopyUIntsWithAllocator. The tags are not read.
        uint count = (uint)(last - first);
        int bytes = (int)count * 4;
        uint* end = dest + count;
        if (count > 0u)
        {
            memmove_s((void*)dest, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe uint* UnwrapCheckedIterator(uint** iterator, std._Unchanged_checked_iterator_base_type_tag baseKind)
    {
        // The stored element pointer is returned, and the tag is not read.
        return *iterator;
    }

    internal static unsafe uint* MoveBackwardScalarUInts(uint* first, uint* last, uint* dest, std.random_access_iterator_tag category, std._Scalar_ptr_iterator_tag pointerKind, std._Range_checked_iterator_tag checkedKind)
    {
        // This places the range so it ends at dest, the same as MoveBackwardUInts.
        int count = (int)(last - first);
        int bytes = count * 4;
        uint* start = dest - count;
        if (count > 0)
        {
            memmove_s((void*)start, (uint)bytes, (void*)first, (uint)bytes);
        }
        return start;
    }

    internal static unsafe std.random_access_iterator_tag* SelectRandomAccessTagPtr(std.random_access_iterator_tag* tag, uint** iterator)
    {
        // The tag pointer passed in is returned unchanged.
        return tag;
    }

    internal static unsafe void FillUIntsRandomAccess(uint* first, uint count, uint* value, std.random_access_iterator_tag category, std._Range_checked_iterator_tag checkedKind)
    {
        // This is the same count-driven fill as FillUIntsByCount. The tags are not read.
        uint* current = first;
        uint remaining = count;
        if (0u < count)
        {
            do
            {
                *current = *value;
                remaining--;
                current++;
            } while (remaining > 0u);
        }
    }

    internal static unsafe uint* CopyUIntsToAllocator(uint* first, uint* last, uint* dest, std.UIntAllocator* allocator)
    {
        // This is the same memmove_s copy, returning dest + count.
        uint count = (uint)(last - first);
        int bytes = (int)count * 4;
        uint* end = dest + count;
        if (count > 0u)
        {
            memmove_s((void*)dest, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe void FillUIntsChecked(uint* first, uint count, uint* value, std._Range_checked_iterator_tag checkedKind)
    {
        // first and count are the parameters themselves and are used up by the loop, so no
        // separate cursors are needed.
        if (0u < count)
        {
            do
            {
                *first = *value;
                count--;
                first++;
            } while (count > 0u);
        }
    }

    internal static unsafe uint* CopyUIntsScalar(uint* first, uint* last, uint* dest, std.UIntAllocator* allocator, std._Scalar_ptr_iterator_tag pointerKind, std._Range_checked_iterator_tag checkedKind)
    {
        // This is the same memmove_s copy. The allocator and tags are not read.
        uint count = (uint)(last - first);
        int bytes = (int)count * 4;
        uint* end = dest + count;
        if (count > 0u)
        {
            memmove_s((void*)dest, (uint)bytes, (void*)first, (uint)bytes);
        }
        return end;
    }

    internal static unsafe int DrawEllipseOnDc(CDC* dc, int x1, int y1, int x2, int y2)
    {
        // The device context handle at byte offset 4 of the CDC is passed to GDI Ellipse with the
        // bounding corners (x1, y1) and (x2, y2). Its nonzero-or-zero result is returned as is.
        return Ellipse(*(HDC__**)((nint)dc + 4), x1, y1, x2, y2);
    }

    internal static unsafe int StartListening(CAsyncSocket* socket, int connectionBacklog)
    {
        int result;
        // listen returns -1 on failure; this maps it to the 0/1 result used by MFC socket calls.
        if (-1 == listen((uint)(*(int*)((nint)socket + 4)), connectionBacklog))
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return result;
    }

    internal static unsafe int CreateSocketEndpoint(CSocket* socket, uint socketPort, int socketType, sbyte* socketAddress)
    {
        // The CSocket is passed on as a CAsyncSocket. The port, type and address go through
        // unchanged, together with a fixed fourth argument.
        return CreateSocket((CAsyncSocket*)socket, socketPort, socketType, 63, socketAddress);
    }

    internal static unsafe void HandleKeyInput(CWnd* window, uint character, uint repeatCount, uint flags)
    {
        // The character, repeat count and flags are not read. Only CallDefault is called with the
        // window.
        CallDefault(window);
    }

    internal static unsafe void HandleMouseEvent(CWnd* window, uint flags, CPoint point)
    {
        // The flags and point are not read. Only CallDefault is called with the window.
        CallDefault(window);
    }

    internal static unsafe int IsWindowZoomed(CWnd* window)
    {
        // The window handle at byte offset 32 of the CWnd is passed to IsZoomed, which returns
        // nonzero for a maximized window.
        return IsZoomed(*(HWND__**)((nint)window + 32));
    }

    internal static unsafe void RedrawMenuBar(CWnd* window)
    {
        // The menu bar of the window whose handle is at byte offset 32 is redrawn.
        DrawMenuBar(*(HWND__**)((nint)window + 32));
    }

    internal static unsafe int ModifyMenuItem(CMenu* menu, uint position, uint flags, uint newItemId, sbyte* newItem)
    {
        // The ANSI ModifyMenuA is used with the menu handle at byte offset 4, so newItem is a
        // narrow string.
        return ModifyMenuA(*(HMENU__**)((nint)menu + 4), position, flags, newItemId, newItem);
    }

    internal static unsafe void OffsetRectangle(CRect* rect, int x, int y)
    {
        // The CRect is passed as a RECT, so all four edges move by x horizontally and y
        // vertically.
        OffsetRect((tagRECT*)rect, x, y);
    }

    internal static unsafe int FilterMouseWheel(Velsalor.Mfc.ComboBox* comboBox, tagMSG* message)
    {
        const int WM_MOUSEWHEEL = 522;
        // A wheel message whose position fails the IsPointOverComboBox check is consumed here by returning 1, so
        // it never reaches the combo box.
        if (*(int*)((nint)message + 4) == WM_MOUSEWHEEL && !IsPointOverComboBox(comboBox, *(int*)((nint)message + 20), *(int*)((nint)message + 24)))
        {
            return 1;
        }
        // All other messages go through the normal pre-translation.
        return PreTranslateMessageBase((CWnd*)comboBox, message);
    }

    internal static unsafe void DoDataExchangeControls(CParametersConfig* config, CDataExchange* dataExchange)
    {
        // Each call binds a dialog control ID to a control member at a fixed byte offset inside
        // the dialog object. Six controls are bound in this order.
        DDX_Control(dataExchange, 1472, (CWnd*)((nint)config + 176));
        DDX_Control(dataExchange, 1350, (CWnd*)((nint)config + 344));
        DDX_Control(dataExchange, 1035, (CWnd*)((nint)config + 428));
        DDX_Control(dataExchange, 1036, (CWnd*)((nint)config + 512));
        DDX_Control(dataExchange, 1034, (CWnd*)((nint)config + 596));
        DDX_Control(dataExchange, 1026, (CWnd*)((nint)config + 764));
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CParametersConfig* config)
    {
        // The dialog pointer is not read, and the class's message map is returned.
        return GetParametersConfigThisMessageMap();
    }

    internal static unsafe int OnInitDialog(CParametersConfig* config)
    {
        // Base dialog initialisation runs before FillParamSave. Returning 1 lets the system set
        // the default focus.
        InitDialogBase((CDialog*)config);
        FillParamSave(config);
        return 1;
    }

    internal static unsafe void ResetAndClose(CParametersConfig* config)
    {
        // Acquisition is switched off before the dialog state is reset and the dialog closed.
        SetResourceChangePending(config, false);
        // FillParamSave runs again here, the same call made in OnInitDialog, before the dialog is
        // cancelled.
        FillParamSave(config);
        CancelDialog((CDialog*)config);
    }

    internal static unsafe void PushSettingsToSpectrometer(CParametersConfig* config)
    {
        // The parent window of this dialog is treated as the spectrometer setup; its values are
        // overwritten before the controls are refreshed.
        CSpectrometerSetup* setup = (CSpectrometerSetup*)WindowFromHandle(GetParent((HWND__*)*(int*)((nint)config + 32)));
        *(int*)((nint)setup + 152) = *(int*)((nint)config + 172);
        *(double*)((nint)setup + 144) = *(double*)((nint)config + 160);
        // UpdateControls runs only after both fields have been copied: an int from offset 172 and
        // a double from offset 160 of the dialog, into offsets 152 and 144 of the setup.
        UpdateControls(setup);
    }

    internal static unsafe void EnableSpectrometerSetup(CParametersConfig* config, [MarshalAs(UnmanagedType.U1)] bool enable)
    {
        // The parent is found the same way as in PushSettingsToSpectrometer, from the window
        // handle at offset 32, and enable is passed on to EnableControls unchanged.
        EnableControls((CSpectrometerSetup*)WindowFromHandle(GetParent((HWND__*)*(int*)((nint)config + 32))), enable);
    }
};
