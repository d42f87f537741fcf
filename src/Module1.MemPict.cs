internal partial class Module1
{
    /// <summary>
    /// Allocates a picture buffer of xSize * ySize 16-bit pixels and records its size and format.
    /// Any buffer already held is released first through FreePict16, so ptr must be null or point
    /// at a buffer from an earlier create. If allocation or locking fails, ptr is null and size and
    /// format are reset to zero, so callers can test either ptr or a zero size.
    /// </summary>
    internal static unsafe void CreatePict16(CMemPict* pict, short xSize, short ySize, short format)
    {
        FreePict16(pict);
        pict->xSize = xSize;
        pict->ySize = ySize;
        pict->format = format;
        // Flags 66 are GMEM_MOVEABLE | GMEM_ZEROINIT, so the memory starts zero-filled and must be
        // locked to get a usable pointer. The size is two bytes per pixel plus 4 extra bytes, so
        // 640 by 480 gives 614404 bytes.
        var buffer = GlobalLock(GlobalAlloc(66U, (uint)((int)xSize * (int)ySize * 2 + 4)));
        pict->ptr = (ushort*)buffer;
        // Only the fields are rolled back here; ptr already holds the null result of the failed
        // lock.
        if (buffer == null)
        {
            pict->xSize = 0;
            pict->ySize = 0;
            pict->format = 0;
        }
    }

    /// <summary>
    /// Releases a picture's buffer and resets it to the empty state: null pointer, zero size and
    /// zero format. On an already empty picture it only clears the fields again, which is what lets
    /// CreatePict16 call it unconditionally.
    /// </summary>
    internal static unsafe void FreePict16(CMemPict* pict)
    {
        if (pict->ptr != null)
        {
            // GlobalHandle maps the locked pointer back to its movable handle. The unlock comes
            // before the free, matching the single GlobalLock in CreatePict16.
            GlobalUnlock(GlobalHandle(pict->ptr));
            GlobalFree(GlobalHandle(pict->ptr));
        }
        // Clearing ptr keeps a second call from freeing the same memory again.
        pict->ptr = null;
        pict->xSize = 0;
        pict->ySize = 0;
        pict->format = 0;
    }

    /// <summary>
    /// Finds the highest entry of a profile and the indices where the peak falls to its base on
    /// each side, returning them as doubles through posMax, posMiniL and posMiniR. Each side starts
    /// with the mean from the peak out to the array end. It steps away from the peak to the first
    /// value below that mean, then refines the edge with the mean of the base beyond it for at most
    /// three passes. The pict argument is not read. For 1, 2, 8, 3, 1 it returns peak 2, left edge
    /// 1 and right edge 3.
    /// </summary>
    internal static unsafe void FindPeakRange16(CMemPict* pict, uint* pArray, uint length, double* posMiniL, double* posMiniR, double* posMax)
    {
        var peakIndex = 0;
        uint peakValue = 0U;
        // The comparison is strict, so with repeated maxima the first one wins, and an all-zero
        // profile leaves the peak at index 0.
        for (var i = 0; i < (int)length; i++)
        {
            var value = pArray[i];
            if (value > peakValue)
            {
                peakValue = value;
                peakIndex = i;
            }
        }
        // leftMean averages index 0 through the peak inclusive; in the example (1 + 2 + 8) / 3 =
        // 3.67.
        double leftMean = 0.0;
        for (var i = 0; i <= peakIndex; i++)
        {
            leftMean = (double)pArray[i] + leftMean;
        }
        leftMean /= (double)(peakIndex + 1);
        var found = 0;
        var leftIndex = 0;
        // Walks from the peak toward index 0 and stops at the first value under leftMean; in the
        // example 8 is skipped and 2 at index 1 is taken. If no value is below the mean, as when
        // all are equal, leftIndex stays 0.
        var j = peakIndex;
        if (j >= 0)
        {
            while (found == 0)
            {
                if (pArray[j] < leftMean)
                {
                    leftIndex = j;
                    found = 1;
                }
                j--;
                if (j < 0)
                {
                    break;
                }
            }
        }
        // leftBaseMean averages only the base outside the edge, indexes 0 through leftIndex; in
        // the example (1 + 2) / 2 = 1.5.
        var iterations = 0;
        double leftBaseMean = 0.0;
        var c = 0;
        for (; c <= leftIndex; c++)
        {
            leftBaseMean = (double)pArray[c] + leftBaseMean;
        }
        leftBaseMean /= (double)(leftIndex + 1);
        // Each pass replaces the mean with the base mean and recomputes the base mean over the
        // current base. In the example the recomputed value is again 1.5, so the edge is kept and
        // the loop ends after one pass because the difference is now 0.
        while (leftMean - leftBaseMean > 0.0)
        {
            leftMean = leftBaseMean;
            leftBaseMean = 0.0;
            c = 0;
            for (; c <= leftIndex; c++)
            {
                leftBaseMean = (double)pArray[c] + leftBaseMean;
            }
            leftBaseMean /= (double)(leftIndex + 1);
            // After the summing loop c equals leftIndex + 1, so the downward search for a value
            // under the new base mean starts one entry past the current edge.
            if (leftBaseMean < leftMean)
            {
                found = 0;
                if (c >= 0)
                {
                    while (found == 0)
                    {
                        if (pArray[c] < leftBaseMean)
                        {
                            leftIndex = c;
                            found = 1;
                        }
                        c--;
                        if (c < 0)
                        {
                            break;
                        }
                    }
                }
            }
            iterations++;
            // The cap of three passes bounds the refinement even when the mean keeps dropping.
            if (iterations >= 3)
            {
                break;
            }
        }
        // The right side mirrors the left, averaging from the peak through the last entry; in the
        // example (8 + 3 + 1) / 3 = 4.
        var last = (int)(length - 1U);
        double rightMean = 0.0;
        for (var i = peakIndex; i <= last; i++)
        {
            rightMean = (double)pArray[i] + rightMean;
        }
        // The divisor counts the entries from the peak to the end inclusive, at least 1 for a
        // non-empty profile.
        rightMean /= (uint)((int)length - peakIndex);
        found = 0;
        // If no value right of the peak drops under rightMean, the edge defaults to the last
        // index.
        var rightIndex = (int)length - 1;
        // Steps from the peak toward the end; in the example 3 at index 3 is the first value under
        // 4, so rightIndex becomes 3.
        var k = peakIndex;
        if (k <= last)
        {
            while (found == 0)
            {
                if (pArray[k] < rightMean)
                {
                    rightIndex = k;
                    found = 1;
                }
                k++;
                if (k > last)
                {
                    break;
                }
            }
        }
        iterations = 0;
        // The right base mean covers rightIndex through the end, (3 + 1) / 2 = 2 in the example.
        // The loop below refines it as on the left, again with at most three passes.
        double rightBaseMean = 0.0;
        var b = rightIndex;
        for (; b <= last; b++)
        {
            rightBaseMean = (double)pArray[b] + rightBaseMean;
        }
        rightBaseMean /= (uint)((int)length - rightIndex);
        while (rightMean - rightBaseMean > 0.0)
        {
            rightMean = rightBaseMean;
            rightBaseMean = 0.0;
            b = rightIndex;
            for (; b <= last; b++)
            {
                rightBaseMean = (double)pArray[b] + rightBaseMean;
            }
            rightBaseMean /= (uint)((int)length - rightIndex);
            if (rightBaseMean < rightMean)
            {
                found = 0;
                // The search restarts one before the current edge, mirroring the left side.
                b = rightIndex - 1;
                if (b <= last)
                {
                    while (found == 0)
                    {
                        if (pArray[b] < rightBaseMean)
                        {
                            rightIndex = b;
                            found = 1;
                        }
                        b++;
                        if (b > last)
                        {
                            break;
                        }
                    }
                }
            }
            iterations++;
            if (iterations >= 3)
            {
                break;
            }
        }
        *posMiniL = leftIndex;
        *posMiniR = rightIndex;
        *posMax = peakIndex;
    }

    /// <summary>
    /// Returns the value-weighted mean index over the inclusive range posL to posR, whose bounds
    /// are truncated to int. Values 2, 8, 3 at indexes 1, 2, 3 give (1*2 + 2*8 + 3*3) / 13 = 27 /
    /// 13, about 2.08. If every weight in the range is zero the division gives NaN. Neither pict
    /// nor length is read, so the caller must keep the range inside the array.
    /// </summary>
    internal static unsafe double CalcCentroid16(CMemPict* pict, uint* pArray, uint length, double posL, double posR)
    {
        double weightSum = 0.0;
        double result = 0.0;
        for (var i = (int)posL; i <= (int)posR; i++)
        {
            var value = (double)pArray[i];
            weightSum = value + weightSum;
            result = i * value + result;
        }
        return result / weightSum;
    }

    /// <summary>
    /// Returns the fractional x at which the line through (valX1, pArray[valX1]) and (valX2,
    /// pArray[valX2]) reaches the level valMH. x1 = 1 with value 2 and x2 = 2 with value 8 at level
    /// 5 give 1 * (5 - 2) / (8 - 2) + 1 = 1.5. Equal values would make the slope divide by zero, so
    /// that case returns the midpoint of the two x values. A level outside the two values yields a
    /// result outside the segment.
    /// </summary>
    internal static unsafe double InterpolateLevel16(CMemPict* pict, uint* pArray, uint length, int valX1, int valX2, double valMH)
    {
        double x1 = valX1;
        double x2 = valX2;
        double y1 = pArray[valX1];
        double y2 = pArray[valX2];
        return (y1 == y2) ? ((x2 + x1) * 0.5) : ((x2 - x1) * (valMH - y1) / (y2 - y1) + x1);
    }

    /// <summary>
    /// Finds, on one flank of the peak, the fractional position where the profile crosses the level
    /// halfway between the value at pos and the value at the centroid COG. Comparing pos with COG
    /// picks the side. The crossing is found by walking from the centroid toward pos and passing
    /// the last two entries to InterpolateLevel16. With 1, 2, 8, 3, 1 and COG 2.08, pos 1 gives 1.5
    /// and pos 3 gives 2.6.
    /// </summary>
    internal static unsafe double CalcMedian16(CMemPict* pict, uint* pArray, uint length, double pos, double COG)
    {
        double result = 0.0;
        var cogIndex = (int)COG;
        var posValue = pArray[(int)pos];
        var cogValue = pArray[cogIndex];
        // Both positions are truncated to indexes before reading, so COG 2.08 reads index 2. In
        // the example, values 2 and 8 give a level of 5.
        var halfLevel = ((double)(posValue + cogValue)) * 0.5;
        // When pos lies left of the centroid, the walk goes down from the centroid while values
        // are above the level.
        if (pos < COG)
        {
            var i = cogIndex;
            var value = pArray[i];
            if (i > pos)
            {
                // The walk stops at the first value at or under the level, or on reaching pos even
                // if that value is still above it. In the example it moves from index 2 to 1 and
                // stops there.
                while (value > halfLevel)
                {
                    i--;
                    value = pArray[i];
                    if ((double)i <= pos)
                    {
                        break;
                    }
                }
            }
            // The crossing lies between i and i + 1. When i is the last index there is no right
            // neighbor, so the last index itself is returned.
            if (i < (int)(length - 1U))
            {
                result = InterpolateLevel16(pict, pArray, length, i, i + 1, halfLevel);
            }
            else
            {
                result = length - 1U;
            }
        }
        else if (pos >= COG)
        {
            // When pos is at or right of the centroid, the walk goes up. In the example 8 at index
            // 2 is above 5 and 3 at index 3 is not, so j ends at 3 and interpolation gives 2 + (5
            // - 8) / (3 - 8) = 2.6.
            var j = cogIndex;
            var value = pArray[j];
            var last = length - 1U;
            if (j < (int)last)
            {
                while (value > halfLevel)
                {
                    j++;
                    value = pArray[j];
                    if (j >= (int)last)
                    {
                        break;
                    }
                }
            }
            // With j at 0 there is no left neighbor to interpolate with, so 0 is returned.
            if (j > 0)
            {
                result = InterpolateLevel16(pict, pArray, length, j - 1, j, halfLevel);
            }
            else
            {
                result = 0.0;
            }
        }
        return result;
    }

    /// <summary>
    /// Writes source + operand, or source + constant when operand is null, into the picture,
    /// clamped to 0..65535. All buffers must hold at least ySize * xSize pixels.
    /// </summary>
    internal static unsafe void AddSaturated16(CMemPict* pict, ushort* source, ushort* operand, double constant)
    {
        var dst = (ushort*)pict->ptr;
        // The pixel count comes from the destination's size. A zero size writes nothing because
        // each do-while loop sits behind the count test.
        var count = (uint)(pict->ySize * pict->xSize);
        // The constant is truncated toward zero once, so 2.9 adds 2 and -2.9 subtracts 2.
        var offset = (int)constant;
        if (operand == null)
        {
            if (0U < count)
            {
                var i = count;
                do
                {
                    // The sum is formed in int, so 65000 + 1000 = 66000 is seen whole and stored
                    // as 65535, while 10 + -50 stores 0.
                    var sum = offset + (int)*source;
                    if (65535 < sum)
                    {
                        sum = 65535;
                    }
                    else if (0 > sum)
                    {
                        sum = 0;
                    }
                    *dst = (ushort)sum;
                    dst++;
                    source++;
                    i -= 1U;
                }
                while (i > 0U);
            }
        }
        else if (0U < count)
        {
            // With an operand buffer, source and operand advance together, pairing pixels by
            // position; operand must hold at least as many pixels as the destination.
            var i = count;
            do
            {
                var sum = (int)*operand + (int)*source;
                if (65535 < sum)
                {
                    sum = 65535;
                }
                else if (0 > sum)
                {
                    sum = 0;
                }
                *dst = (ushort)sum;
                dst++;
                source++;
                operand++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Writes source - operand, or source - constant, clamped to 0..65535, so 100 - 300 gives 0.
    /// </summary>
    internal static unsafe void SubtractSaturated16(CMemPict* pict, ushort* source, ushort* operand, double constant)
    {
        var dst = (ushort*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        // As in the add, the constant is truncated toward zero, so subtracting 1.7 removes 1 per
        // pixel.
        var offset = (int)constant;
        if (operand == null)
        {
            if (0U < count)
            {
                var i = count;
                do
                {
                    // A negative constant raises pixels, so 65000 - (-1000) = 66000 is caught by
                    // the upper clamp and stored as 65535.
                    var difference = (int)*source - offset;
                    if (65535 < difference)
                    {
                        difference = 65535;
                    }
                    else if (0 > difference)
                    {
                        difference = 0;
                    }
                    *dst = (ushort)difference;
                    dst++;
                    source++;
                    i -= 1U;
                }
                while (i > 0U);
            }
        }
        else if (0U < count)
        {
            var i = count;
            do
            {
                // The order is source minus operand: 500 - 200 stores 300, while 200 - 500 clamps
                // to 0.
                var difference = (int)*source - (int)*operand;
                if (65535 < difference)
                {
                    difference = 65535;
                }
                else if (0 > difference)
                {
                    difference = 0;
                }
                *dst = (ushort)difference;
                dst++;
                source++;
                operand++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Writes source * operand, or source * constant, saturating at 65535.
    /// </summary>
    internal static unsafe void MultiplySaturated16(CMemPict* pict, ushort* source, ushort* operand, double constant)
    {
        var dst = (ushort*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        // Unlike add and subtract, the constant keeps its fraction: 1000 * 2.5 stores 2500, and
        // 30000 * 3 = 90000 stores 65535.
        if (operand == null)
        {
            if (0U < count)
            {
                var i = count;
                do
                {
                    var product = (double)*source * constant;
                    if (product < 0.0)
                    {
                        product = 65535.0 - product;
                    }
                    // In-range products are truncated on storing, so 3 * 0.5 = 1.5 stores 1.
                    if (65535.0 < product)
                    {
                        *dst = 65535;
                    }
                    else
                    {
                        *dst = (ushort)(uint)product;
                    }
                    dst++;
                    source++;
                    i -= 1U;
                }
                while (i > 0U);
            }
        }
        else if (0U < count)
        {
            var i = count;
            do
            {
                // Two ushort values multiply to at most 65535 * 65535 = 4294836225, which fits in
                // uint, so the clamp sees the exact product; 300 * 300 = 90000 stores 65535.
                var product = (uint)*source * (uint)*operand;
                if (65535U < product)
                {
                    product = 65535U;
                }
                *dst = (ushort)product;
                dst++;
                source++;
                operand++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Writes source / operand, or source / constant, truncated; division by zero yields 65535.
    /// </summary>
    internal static unsafe void DivideSaturated16(CMemPict* pict, ushort* source, ushort* operand, double constant)
    {
        var dst = (ushort*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        if (operand == null)
        {
            if (0U < count)
            {
                var i = count;
                do
                {
                    int quotient;
                    // A zero constant is tested per pixel and fills the whole picture with 65535.
                    if (constant == 0.0)
                    {
                        quotient = 65535;
                    }
                    else
                    {
                        // The double quotient is truncated toward zero, so 7 / 2.0 = 3.5 stores 3.
                        // A constant below 1 enlarges values: 40000 / 0.5 = 80000 is clamped to
                        // 65535 below.
                        quotient = (int)((double)*source / constant);
                        if (quotient < 0)
                        {
                            quotient = (int)(65535.0 - quotient);
                        }
                    }
                    if (65535 < quotient)
                    {
                        quotient = 65535;
                    }
                    *dst = (ushort)quotient;
                    dst++;
                    source++;
                    i -= 1U;
                }
                while (i > 0U);
            }
        }
        else if (0U < count)
        {
            var i = count;
            do
            {
                // Each pixel has its own divisor. A zero divisor gives 65535 for that pixel only;
                // other pixels use integer division, so 7 / 2 stores 3.
                var divisor = *operand;
                int quotient;
                if (divisor == 0)
                {
                    quotient = 65535;
                }
                else
                {
                    quotient = (int)*source / (int)divisor;
                    if (65535 < quotient)
                    {
                        quotient = 65535;
                    }
                }
                *dst = (ushort)quotient;
                dst++;
                source++;
                operand++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Raises every pixel below a constant floor to that floor and copies the rest into the
    /// picture's buffer.
    /// </summary>
    internal static unsafe void MaxWithConstant16(CMemPict* pict, ushort* source, double constant)
    {
        var dst = (ushort*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        // The constant is truncated to uint and only its low 16 bits are kept, so 1000.9 becomes
        // 1000 and 70000 becomes 4464.
        var limit = (ushort)((uint)constant & 65535U);
        if (0U < count)
        {
            var i = count;
            do
            {
                var value = *source;
                ushort result;
                // With a limit of 1000, a pixel of 250 becomes 1000 and 3000 stays 3000.
                if ((uint)value > (uint)limit)
                {
                    result = value;
                }
                else
                {
                    result = limit;
                }
                *dst = result;
                dst++;
                source++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Caps every pixel at a constant ceiling, using the same truncated and masked limit as
    /// MaxWithConstant16.
    /// </summary>
    internal static unsafe void MinWithConstant16(CMemPict* pict, ushort* source, double constant)
    {
        var dst = (ushort*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        var limit = (ushort)((uint)constant & 65535U);
        if (0U < count)
        {
            var i = count;
            do
            {
                var value = *source;
                ushort result;
                // With a limit of 1000, a pixel of 3000 becomes 1000 and 250 stays 250.
                if (value < limit)
                {
                    result = value;
                }
                else
                {
                    result = limit;
                }
                *dst = result;
                dst++;
                source++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Applies op1 with operand1 or constant1, then op2 with operand2 or constant2, per pixel in
    /// double precision, storing the result once at the end. Codes: 0 add, 1 subtract, 2 multiply,
    /// 3 divide, 4 max, 5 min, 6 keep if at least, 7 keep if at most, 8 and 9 binary masks.
    /// </summary>
    internal static unsafe void ApplyOperationPair16(CMemPict* pict, ushort* source, short op1, ushort* operand1, double constant1, short op2, ushort* operand2, double constant2)
    {
        var dst = (ushort*)pict->ptr;
        var count = (uint)((int)pict->ySize * (int)pict->xSize);
        var i = 0U;
        if (0U < count)
        {
            do
            {
                // Each pixel is carried through both steps as a double, so the intermediate value
                // may be negative, exceed 65535 or keep a fraction; only the stored result is
                // clamped. Subtracting 150 from 100 gives -50 and then adding 80 gives 30, whereas
                // separate saturated calls would store 0 and then 80.
                double value = *source;
                // A null operand1 selects constant1 for every pixel; otherwise the operand pixel
                // at the same position is used.
                switch (op1)
                {
                    case 0:
                        if (operand1 == null)
                        {
                            value = value + constant1;
                        }
                        else
                        {
                            value = (double)*operand1 + value;
                        }
                        break;
                    case 1:
                        if (operand1 == null)
                        {
                            value = value - constant1;
                        }
                        else
                        {
                            value = value - (double)*operand1;
                        }
                        break;
                    case 2:
                        if (operand1 == null)
                        {
                            value = value * constant1;
                        }
                        else
                        {
                            value = (double)*operand1 * value;
                        }
                        break;
                    case 3:
                        {
                            // Division by zero does not throw: 0 / 0 gives 1 and any other value
                            // gives 1E+100, which the final clamp turns into 65535.
                            var divisor = operand1 == null ? constant1 : (double)*operand1;
                            if (divisor == 0.0)
                            {
                                value = value == 0.0 ? 1.0 : 1E+100;
                            }
                            else
                            {
                                value = value / divisor;
                            }
                        }
                        break;
                    case 4:
                        {
                            var other = operand1 == null ? constant1 : (double)*operand1;
                            value = value > other ? value : other;
                        }
                        break;
                    case 5:
                        {
                            var other = operand1 == null ? constant1 : (double)*operand1;
                            value = value < other ? value : other;
                        }
                        break;
                    case 6:
                        {
                            var other = operand1 == null ? constant1 : (double)*operand1;
                            // Codes 6 and 7 keep a value that passes the test and set it to 0
                            // otherwise; with threshold 500, code 6 keeps 700 and zeroes 300.
                            value = value >= other ? value : 0.0;
                        }
                        break;
                    case 7:
                        {
                            var other = operand1 == null ? constant1 : (double)*operand1;
                            value = value <= other ? value : 0.0;
                        }
                        break;
                    case 8:
                        {
                            var other = operand1 == null ? constant1 : (double)*operand1;
                            // Codes 8 and 9 replace the value by a mask. Code 8 gives 0 where the
                            // value is at least the threshold and 65535 below it. Code 9 gives 0
                            // at or below the threshold and 65535 above it.
                            value = value >= other ? 0 : 65535;
                        }
                        break;
                    case 9:
                        {
                            var other = operand1 == null ? constant1 : (double)*operand1;
                            value = value <= other ? 0 : 65535;
                        }
                        break;
                    default:
                        // An unknown code shows a message box for each pixel, leaves the value
                        // unchanged and continues.
                        AfxMessageBox(246U, 0U, uint.MaxValue);
                        break;
                }
                // The second step takes the first step's result, with the same codes and the same
                // null-operand rule applied to operand2 and constant2.
                switch (op2)
                {
                    case 0:
                        if (operand2 == null)
                        {
                            value = value + constant2;
                        }
                        else
                        {
                            value = (double)*operand2 + value;
                        }
                        break;
                    case 1:
                        if (operand2 == null)
                        {
                            value = value - constant2;
                        }
                        else
                        {
                            value = value - (double)*operand2;
                        }
                        break;
                    case 2:
                        if (operand2 == null)
                        {
                            value = value * constant2;
                        }
                        else
                        {
                            value = (double)*operand2 * value;
                        }
                        break;
                    case 3:
                        {
                            var divisor = operand2 == null ? constant2 : (double)*operand2;
                            if (divisor == 0.0)
                            {
                                value = value == 0.0 ? 1.0 : 1E+100;
                            }
                            else
                            {
                                value = value / divisor;
                            }
                        }
                        break;
                    case 4:
                        {
                            var other = operand2 == null ? constant2 : (double)*operand2;
                            value = value > other ? value : other;
                        }
                        break;
                    case 5:
                        {
                            var other = operand2 == null ? constant2 : (double)*operand2;
                            value = value < other ? value : other;
                        }
                        break;
                    case 6:
                        {
                            var other = operand2 == null ? constant2 : (double)*operand2;
                            value = value >= other ? value : 0.0;
                        }
                        break;
                    case 7:
                        {
                            var other = operand2 == null ? constant2 : (double)*operand2;
                            value = value <= other ? value : 0.0;
                        }
                        break;
                    case 8:
                        {
                            var other = operand2 == null ? constant2 : (double)*operand2;
                            value = value >= other ? 0 : 65535;
                        }
                        break;
                    case 9:
                        {
                            var other = operand2 == null ? constant2 : (double)*operand2;
                            value = value <= other ? 0 : 65535;
                        }
                        break;
                    default:
                        AfxMessageBox(246U, 0U, uint.MaxValue);
                        break;
                }
                double clamped;
                // Clamping is to the ushort range, so 70000 stores 65535.
                if (0.0 > value)
                {
                    clamped = 0.0;
                }
                else if (65535.0 < value)
                {
                    clamped = 65535.0;
                }
                else
                {
                    clamped = value;
                }
                *dst = (ushort)((uint)clamped & 65535U);
                dst++;
                source++;
                // Operand pointers advance only when non-null, because a null operand means its
                // constant applies to every pixel.
                if (operand1 != null)
                {
                    operand1++;
                }
                if (operand2 != null)
                {
                    operand2++;
                }
                i++;
            }
            while (i < count);
        }
    }

    /// <summary>
    /// Allocates a picture of 32-bit signed pixels in zero-filled movable memory, four bytes per
    /// pixel plus 8 extra bytes, locked into ptr. Like CreatePict16, it frees any old buffer first
    /// and resets size and format to zero if the allocation or lock fails.
    /// </summary>
    internal static unsafe void CreatePict32(CMemPict32* pict, short xSize, short ySize, short format)
    {
        FreePict32(pict);
        pict->xSize = xSize;
        pict->ySize = ySize;
        pict->format = format;
        var buffer = GlobalLock(GlobalAlloc(66U, (uint)((int)xSize * (int)ySize * 4 + 8)));
        pict->ptr = (int*)buffer;
        if (buffer == null)
        {
            pict->xSize = 0;
            pict->ySize = 0;
            pict->format = 0;
        }
    }

    /// <summary>
    /// Releases a 32-bit picture as FreePict16 does and leaves it empty, so CreatePict32 can call
    /// it on a picture that holds nothing.
    /// </summary>
    internal static unsafe void FreePict32(CMemPict32* pict)
    {
        if (pict->ptr != null)
        {
            GlobalUnlock(GlobalHandle(pict->ptr));
            GlobalFree(GlobalHandle(pict->ptr));
        }
        pict->ptr = null;
        pict->xSize = 0;
        pict->ySize = 0;
        pict->format = 0;
    }

    /// <summary>
    /// Runs the same peak and edge search as FindPeakRange16 on a signed int profile, with up to
    /// three refinement passes on each side, returning indices as doubles.
    /// </summary>
    internal static unsafe void FindPeakRange32(CMemPict32* pict, int* pArray, uint length, double* posMiniL, double* posMiniR, double* posMax)
    {
        var peakIndex = 0;
        // The running maximum starts at 0, so a profile whose values are all 0 or negative reports
        // its peak at index 0.
        var peakValue = 0;
        for (var i = 0; i < (int)length; i++)
        {
            var value = pArray[i];
            if (value > peakValue)
            {
                peakValue = value;
                peakIndex = i;
            }
        }
        double leftMean = 0.0;
        for (var i = 0; i <= peakIndex; i++)
        {
            // Sums accumulate in double, so adding many large int values does not overflow.
            leftMean = pArray[i] + leftMean;
        }
        leftMean /= (double)(peakIndex + 1);
        var found = 0;
        var leftIndex = 0;
        var j = peakIndex;
        if (j >= 0)
        {
            while (found == 0)
            {
                if (pArray[j] < leftMean)
                {
                    leftIndex = j;
                    found = 1;
                }
                j--;
                if (j < 0)
                {
                    break;
                }
            }
        }
        var iterations = 0;
        double leftBaseMean = 0.0;
        var c = 0;
        for (; c <= leftIndex; c++)
        {
            leftBaseMean = pArray[c] + leftBaseMean;
        }
        leftBaseMean /= (double)(leftIndex + 1);
        while (leftMean - leftBaseMean > 0.0)
        {
            leftMean = leftBaseMean;
            leftBaseMean = 0.0;
            c = 0;
            for (; c <= leftIndex; c++)
            {
                leftBaseMean = pArray[c] + leftBaseMean;
            }
            leftBaseMean /= (double)(leftIndex + 1);
            // Here too c is leftIndex + 1 after the summing loop, so the downward search begins
            // one entry past the current left edge.
            if (leftBaseMean < leftMean)
            {
                found = 0;
                if (c >= 0)
                {
                    while (found == 0)
                    {
                        if (pArray[c] < leftBaseMean)
                        {
                            leftIndex = c;
                            found = 1;
                        }
                        c--;
                        if (c < 0)
                        {
                            break;
                        }
                    }
                }
            }
            iterations++;
            if (iterations >= 3)
            {
                break;
            }
        }
        var last = (int)(length - 1U);
        double rightMean = 0.0;
        for (var i = peakIndex; i <= last; i++)
        {
            rightMean = pArray[i] + rightMean;
        }
        // The divisor counts the entries from the peak through the end, as in the 16-bit version.
        rightMean /= (uint)((int)length - peakIndex);
        found = 0;
        var rightIndex = (int)length - 1;
        var k = peakIndex;
        if (k <= last)
        {
            while (found == 0)
            {
                if (pArray[k] < rightMean)
                {
                    rightIndex = k;
                    found = 1;
                }
                k++;
                if (k > last)
                {
                    break;
                }
            }
        }
        iterations = 0;
        double rightBaseMean = 0.0;
        var b = rightIndex;
        for (; b <= last; b++)
        {
            rightBaseMean = pArray[b] + rightBaseMean;
        }
        rightBaseMean /= (uint)((int)length - rightIndex);
        // The right refinement repeats while the base mean beyond the edge stays below the
        // previous mean, limited to three passes.
        while (rightMean - rightBaseMean > 0.0)
        {
            rightMean = rightBaseMean;
            rightBaseMean = 0.0;
            b = rightIndex;
            for (; b <= last; b++)
            {
                rightBaseMean = pArray[b] + rightBaseMean;
            }
            rightBaseMean /= (uint)((int)length - rightIndex);
            if (rightBaseMean < rightMean)
            {
                found = 0;
                b = rightIndex - 1;
                if (b <= last)
                {
                    while (found == 0)
                    {
                        if (pArray[b] < rightBaseMean)
                        {
                            rightIndex = b;
                            found = 1;
                        }
                        b++;
                        if (b > last)
                        {
                            break;
                        }
                    }
                }
            }
            iterations++;
            if (iterations >= 3)
            {
                break;
            }
        }
        *posMiniL = leftIndex;
        *posMiniR = rightIndex;
        *posMax = peakIndex;
    }

    /// <summary>
    /// Computes the value-weighted mean index as CalcCentroid16 does. With signed values, negative
    /// entries subtract weight, and weights that cancel to zero give NaN or infinity.
    /// </summary>
    internal static unsafe double CalcCentroid32(CMemPict32* pict, int* pArray, uint length, double posL, double posR)
    {
        double weightSum = 0.0;
        double result = 0.0;
        for (var i = (int)posL; i <= (int)posR; i++)
        {
            double value = pArray[i];
            weightSum = value + weightSum;
            result = i * value + result;
        }
        return result / weightSum;
    }

    /// <summary>
    /// Interpolates between two points as InterpolateLevel16 does, reading int values. The points
    /// (4, -10) and (5, 10) reach level 0 at 4 + (0 + 10) / 20 = 4.5.
    /// </summary>
    internal static unsafe double InterpolateLevel32(CMemPict32* pict, int* pArray, uint length, int valX1, int valX2, double valMH)
    {
        double x1 = valX1;
        double x2 = valX2;
        double y1 = pArray[valX1];
        double y2 = pArray[valX2];
        return (y1 == y2) ? ((x2 + x1) * 0.5) : ((x2 - x1) * (valMH - y1) / (y2 - y1) + x1);
    }

    /// <summary>
    /// Finds the level crossing as CalcMedian16 does, on int values, walking from the centroid
    /// toward pos and interpolating with InterpolateLevel32.
    /// </summary>
    internal static unsafe double CalcMedian32(CMemPict32* pict, int* pArray, uint length, double pos, double COG)
    {
        double result = 0.0;
        var cogIndex = (int)COG;
        var posValue = pArray[(int)pos];
        var cogValue = pArray[cogIndex];
        // The level is the midpoint of the two values; -20 at pos and 100 at the centroid give 40.
        var halfLevel = ((double)(posValue + cogValue)) * 0.5;
        if (pos < COG)
        {
            var i = cogIndex;
            var value = pArray[i];
            if (i > pos)
            {
                while (value > halfLevel)
                {
                    i--;
                    value = pArray[i];
                    if ((double)i <= pos)
                    {
                        break;
                    }
                }
            }
            // With the walk ending on the last index there is no right neighbor, so the last index
            // is returned.
            if (i < (int)(length - 1U))
            {
                result = InterpolateLevel32(pict, pArray, length, i, i + 1, halfLevel);
            }
            else
            {
                result = length - 1U;
            }
        }
        else if (pos >= COG)
        {
            var j = cogIndex;
            var value = pArray[j];
            var last = length - 1U;
            if (j < (int)last)
            {
                while (value > halfLevel)
                {
                    j++;
                    value = pArray[j];
                    if (j >= (int)last)
                    {
                        break;
                    }
                }
            }
            // A walk still at index 0 has no left neighbor, so the result is 0.
            if (j > 0)
            {
                result = InterpolateLevel32(pict, pArray, length, j - 1, j, halfLevel);
            }
            else
            {
                result = 0.0;
            }
        }
        return result;
    }

    /// <summary>
    /// Writes source + operand, or source + constant, clamped to plus or minus 2147483000. The sum
    /// is computed in long, so it cannot wrap before the clamp is checked.
    /// </summary>
    internal static unsafe void AddSaturated32(CMemPict32* pict, int* source, int* operand, double constant)
    {
        var dst = (int*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        // The constant is truncated toward zero to int once, before the loop.
        var offset = (int)constant;
        if (operand == null)
        {
            if (0U < count)
            {
                var i = count;
                do
                {
                    // 2147480000 + 5000 = 2147485000 is clamped to 2147483000, and after the clamp
                    // the value always fits the int cast.
                    var sum = (long)offset + *source;
                    if (2147483000 < sum)
                    {
                        sum = 2147483000;
                    }
                    else if (-2147483000 > sum)
                    {
                        sum = -2147483000;
                    }
                    *dst = (int)sum;
                    dst++;
                    source++;
                    i -= 1U;
                }
                while (i > 0U);
            }
        }
        else if (0U < count)
        {
            // Pixels pair by position with the operand; -2147480000 + -5000 clamps to -2147483000.
            var i = count;
            do
            {
                var sum = (long)*operand + *source;
                if (2147483000 < sum)
                {
                    sum = 2147483000;
                }
                else if (-2147483000 > sum)
                {
                    sum = -2147483000;
                }
                *dst = (int)sum;
                dst++;
                source++;
                operand++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }

    /// <summary>
    /// Writes source - operand, or source - constant, using the same plus or minus 2147483000
    /// clamp.
    /// </summary>
    internal static unsafe void SubtractSaturated32(CMemPict32* pict, int* source, int* operand, double constant)
    {
        var dst = (int*)pict->ptr;
        var count = (uint)(pict->ySize * pict->xSize);
        // As in the add, the constant is truncated toward zero, so 3.8 subtracts 3.
        var offset = (int)constant;
        if (operand == null)
        {
            if (0U < count)
            {
                var i = count;
                do
                {
                    // A negative constant pushes values upward: 2147482000 - (-2000) = 2147484000
                    // stores 2147483000.
                    var difference = (long)*source - offset;
                    if (2147483000 < difference)
                    {
                        difference = 2147483000;
                    }
                    else if (-2147483000 > difference)
                    {
                        difference = -2147483000;
                    }
                    *dst = (int)difference;
                    dst++;
                    source++;
                    i -= 1U;
                }
                while (i > 0U);
            }
        }
        else if (0U < count)
        {
            var i = count;
            do
            {
                // The operand is widened to long as well, so -2147480000 - 5000 = -2147485000 is
                // clamped to -2147483000 instead of wrapping.
                var difference = (long)*source - *operand;
                if (2147483000 < difference)
                {
                    difference = 2147483000;
                }
                else if (-2147483000 > difference)
                {
                    difference = -2147483000;
                }
                *dst = (int)difference;
                dst++;
                source++;
                operand++;
                i -= 1U;
            }
            while (i > 0U);
        }
    }
}
