using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// In log mode (nonzero int at 92) it adds one to the decade count at 104. In linear mode the
    /// full-scale range is the mantissa (short at 100) times 10 to the exponent (short at 102),
    /// stepped 1, 2, 5 per decade, and the vertical offset at 112 is then pushed up onto a multiple
    /// of the tick step range/50. Example: mantissa 5 with exponent 2 becomes mantissa 1 with
    /// exponent 3, giving range 1000 and tick step 20.
    /// </summary>
    internal static unsafe void StepAxisRangeUp(CHProfile32View* view)
    {
        if (*(int*)((byte*)view + 92) != 0)
        {
            short decades = *(short*)((byte*)view + 104);
            // Ten decades is the ceiling; at 10 the press leaves the count as it is but still
            // repaints.
            if (decades < 10)
            {
                *(short*)((byte*)view + 104) = (short)(decades + 1);
            }
        }
        else
        {
            bool stepped = true;
            int mantissa = *(short*)((byte*)view + 100);
            // Mantissas other than 1, 2 and 5 are not stepped and leave the offset untouched; only
            // 5 carries into the exponent.
            switch (mantissa)
            {
                case 1:
                    {
                        *(short*)((byte*)view + 100) = 2;
                        break;
                    }
                case 2:
                    {
                        *(short*)((byte*)view + 100) = 5;
                        break;
                    }
                case 5:
                    {
                        short exponent = *(short*)((byte*)view + 102);
                        // Mantissa 5 with exponent 9 is the top of the linear scale, so that press
                        // changes nothing.
                        if (exponent < 9)
                        {
                            *(short*)((byte*)view + 100) = 1;
                            *(short*)((byte*)view + 102) = (short)(exponent + 1);
                        }
                        else
                        {
                            stepped = false;
                        }
                        break;
                    }
                default:
                    {
                        stepped = false;
                        break;
                    }
            }
            if (stepped)
            {
                // With mantissa 2 and exponent 3 this is 2000.
                double range = Math.Pow(10, *(short*)((byte*)view + 102)) * *(short*)((byte*)view + 100);
                if (range == 0)
                {
                    *(double*)((byte*)view + 112) = 0;
                }
                // A range of 2000 gives a tick step of 40. The alignment checks below use the
                // offset truncated to int.
                int tickStep = (int)(range / 50);
                // An offset that is already on the tick grid is left unchanged.
                if ((int)*(double*)((byte*)view + 112) % tickStep != 0)
                {
                    double magnitude = Math.Abs(*(double*)((byte*)view + 112));
                    // Small offsets round up to the next thousand: 130 becomes 1000, and -130
                    // becomes 0 because Math.Ceiling rounds toward positive infinity.
                    if (magnitude < 1000)
                    {
                        double thousands = *(double*)((byte*)view + 112) / 1000;
                        *(double*)((byte*)view + 112) = ((int)Math.Ceiling(thousands)) * 1000;
                    }
                    else
                    {
                        // Larger offsets round up at their leading digit: 2345 has 4 digits, so
                        // the unit is 1000 and the offset becomes 3000.
                        int digits = (int)Math.Floor(Math.Log10(magnitude)) + 1;
                        double unit = Math.Pow(10, digits - 1);
                        *(double*)((byte*)view + 112) = Math.Ceiling(*(double*)((byte*)view + 112) / unit) * unit;
                    }
                    // If rounding still misses the grid, the offset climbs by 1 until its
                    // truncated value divides evenly; with tick step 40, an offset of 3000 already
                    // divides (75 × 40), so the loop is skipped.
                    if ((int)*(double*)((byte*)view + 112) % tickStep != 0)
                    {
                        do
                        {
                            *(double*)((byte*)view + 112) = *(double*)((byte*)view + 112) + 1;
                        }
                        while ((int)*(double*)((byte*)view + 112) % tickStep != 0);
                    }
                }
            }
        }
        // Repaints the whole client area, erasing the background, on every path, even when nothing
        // was stepped.
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    internal static unsafe void FinishSelectionDrag(CHProfile32View* view, uint nFlags, CPoint point)
    {
        short selectionStart;
        int selectionEnd;
        short viewEnd;
        // The release point is converted by HProfilePositionAt into a profile position on the same scale as the
        // selection and view fields.
        int position = Module1.HProfilePositionAt(view, point);
        // The short at 128 and the int at 132 must both equal 1; otherwise the selection is
        // cleared to -1 and -1 and no reanalysis runs.
        if (*(short*)((byte*)view + 128) != 1 || *(int*)((byte*)view + 132) != 1)
        {
            *(short*)((byte*)view + 124) = -1;
            *(short*)((byte*)view + 126) = -1;
        }
        else
        {
            int dragMode = *(short*)((byte*)view + 136);
            switch (dragMode)
            {
                // Modes 0 and 2 run the same code: the end snaps to the release position, but
                // never before the start and never past the view end at 140. Example: start 40 and
                // view end 250; a release at 25 gives end 40, and a release at 300 gives end 250.
                case 0:
                    {
                        selectionStart = *(short*)((byte*)view + 124);
                        selectionEnd = position >= selectionStart ? position : selectionStart;
                        // The unclamped end is written first and then overwritten by the clamped
                        // value, so only the second write survives.
                        short newEnd = (short)selectionEnd;
                        *(short*)((byte*)view + 126) = newEnd;
                        viewEnd = *(short*)((byte*)view + 140);
                        *(short*)((byte*)view + 126) = newEnd >= viewEnd ? viewEnd : newEnd;
                        break;
                    }
                // Mode 1 moves the whole selection by the drag distance and keeps its width. A
                // move that would put the start before the view start (138) or the end past the
                // view end (140) is dropped entirely, not clamped.
                case 1:
                    {
                        selectionStart = *(short*)((byte*)view + 124);
                        int offset = position - selectionStart;
                        // Example: selection 100..150, view 50..300, release at 80: the offset is
                        // -20 and the new start 80 is at least 50, so the selection becomes
                        // 80..130.
                        if (offset < 0)
                        {
                            int movedStart = offset + selectionStart;
                            if (movedStart >= *(short*)((byte*)view + 138))
                            {
                                *(short*)((byte*)view + 124) = (short)movedStart;
                                *(short*)((byte*)view + 126) = (short)(*(short*)((byte*)view + 126) + offset);
                            }
                        }
                        else
                        {
                            // A zero offset takes this branch and writes back the same values.
                            int movedEnd = offset + *(short*)((byte*)view + 126);
                            if (movedEnd <= *(short*)((byte*)view + 140))
                            {
                                *(short*)((byte*)view + 124) = (short)(selectionStart + offset);
                                *(short*)((byte*)view + 126) = (short)movedEnd;
                            }
                        }
                        break;
                    }
                case 2:
                    {
                        selectionStart = *(short*)((byte*)view + 124);
                        selectionEnd = position >= selectionStart ? position : selectionStart;
                        short newEnd = (short)selectionEnd;
                        *(short*)((byte*)view + 126) = newEnd;
                        viewEnd = *(short*)((byte*)view + 140);
                        *(short*)((byte*)view + 126) = newEnd >= viewEnd ? viewEnd : newEnd;
                        break;
                    }
            }
            // ReanalyseHProfileSelection runs only after a valid drag, never for the cleared case.
            Module1.ReanalyseHProfileSelection(view);
        }
        // Capture is released and the short at 128 is reset to 0 on every path, so a later release
        // with no new setup takes the clearing branch.
        Module1.ReleaseCapture();
        *(short*)((byte*)view + 128) = 0;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
        Module1.CallDefault((CWnd*)view);
    }

    /// <summary>
    /// Moves the view window left by a step of about a tenth of its width, rounded to 1, 2, 5 or 10
    /// times a power of ten. It stops at the document start (int at 92 of the document).
    /// </summary>
    internal static unsafe void PanRangeLeft(CHProfile32View* view)
    {
        double span;
        int exponent;
        short viewStart;
        ushort step;
        short viewEnd;
        ushort shift;
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        viewEnd = *(short*)((byte*)view + 140);
        viewStart = *(short*)((byte*)view + 138);
        span = viewEnd - viewStart;
        exponent = 0;
        int factor = 1;
        // Spans under 10 pan by 1. For larger spans the loop divides by 10 until the leading value
        // is below 10, counting the divisions; the step exponent is one less than that count.
        // Example: span 340 goes to 34 and then 3.4, so the count is 2, the exponent is 1, the
        // leading 3.4 picks factor 2, and the step is 20.
        if (span >= 10)
        {
            span = span / 10;
            exponent++;
            while (span >= 10)
            {
                span = span / 10;
                exponent++;
            }
            if (exponent != 0)
            {
                exponent--;
                if (span < 1.5)
                {
                    factor = 1;
                }
                else if (span < 3.5)
                {
                    factor = 2;
                }
                else if (span < 7.5)
                {
                    factor = 5;
                }
                else
                {
                    factor = 10;
                }
            }
        }
        int stepSize = (int)(Math.Pow(10, exponent) * factor);
        if (stepSize < 1)
        {
            stepSize = 1;
        }
        step = (ushort)stepSize;
        // Example: view start 15, document start 0, step 20: the target -5 is clamped to 0 and the
        // shift is 15, so the window lands exactly on the document start.
        int target = viewStart - step;
        int documentStart = *(int*)((byte*)document + 92);
        int newStart = documentStart <= target ? target : documentStart;
        shift = (ushort)(viewStart - (ushort)newStart);
        // A window already starting at the document start does not move and is not repainted.
        // Otherwise the shift is at least 1, and both ends move by it, so the width is kept.
        if (viewStart != documentStart)
        {
            if (shift == 0)
            {
                shift = 1;
            }
            *(short*)((byte*)view + 138) = (short)(viewStart - shift);
            *(short*)((byte*)view + 140) = (short)(viewEnd - shift);
            Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
        }
    }

    /// <summary>
    /// Loads predefined cursor id 32644 with a null instance and makes it the current cursor.
    /// </summary>
    internal static unsafe void ShowHorizontalResizeCursor(CHProfile32View* view)
    {
        Module1.AfxGetModuleState();
        Module1.SetCursor(Module1.LoadCursorA(0, 32644));
    }

    /// <summary>
    /// Mirror of PanRangeLeft, with the same step rule, moving right and stopping at the document
    /// end (int at 100 of the document).
    /// </summary>
    internal static unsafe void PanRangeRight(CHProfile32View* view)
    {
        double span;
        int exponent;
        short viewEnd;
        ushort step;
        short viewStart;
        ushort shift;
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        viewEnd = *(short*)((byte*)view + 140);
        viewStart = *(short*)((byte*)view + 138);
        span = viewEnd - viewStart;
        exponent = 0;
        int factor = 1;
        if (span >= 10)
        {
            span = span / 10;
            exponent++;
            while (span >= 10)
            {
                span = span / 10;
                exponent++;
            }
            if (exponent != 0)
            {
                exponent--;
                if (span < 1.5)
                {
                    factor = 1;
                }
                else if (span < 3.5)
                {
                    factor = 2;
                }
                else if (span < 7.5)
                {
                    factor = 5;
                }
                else
                {
                    factor = 10;
                }
            }
        }
        int stepSize = (int)(Math.Pow(10, exponent) * factor);
        if (stepSize < 1)
        {
            stepSize = 1;
        }
        step = (ushort)stepSize;
        // Example: view 200..540 (span 340, step 20) and document end 550: the target 560 is
        // clamped to 550 and the shift is 10, so the view becomes 210..550.
        int target = step + viewEnd;
        int documentEnd = *(int*)((byte*)document + 100);
        ushort documentEndValue = (ushort)documentEnd;
        int newEnd = (documentEndValue < target ? documentEndValue : target);
        shift = (ushort)((ushort)newEnd - viewEnd);
        // At the document end the view stays put and is not repainted.
        if (viewEnd != documentEnd)
        {
            if (shift == 0)
            {
                shift = 1;
            }
            *(short*)((byte*)view + 138) = (short)(viewStart + shift);
            *(short*)((byte*)view + 140) = (short)(viewEnd + shift);
            Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
        }
    }

    /// <summary>
    /// There are three zoom-in cases, chosen by the selection at 124 and 126: a point selection
    /// centres the zoom on that point, no selection shrinks the view about its middle, and a real
    /// range becomes the new view. Every path except the early returns sets the byte at 358 to 1
    /// and repaints.
    /// </summary>
    internal static unsafe void ZoomInOnSelection(CHProfile32View* view)
    {
        short selectionStart;
        int span;
        short selectionEnd;
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        selectionStart = *(short*)((byte*)view + 124);
        selectionEnd = *(short*)((byte*)view + 126);
        // A point selection narrows the view to a third of its span on each side of the point.
        // Example: view 0..300 with the point at 50: the third is 100, so the view becomes
        // -50..150, clamped to 0..150 when the document starts at 0.
        if (selectionStart == selectionEnd && selectionStart != -1)
        {
            span = *(short*)((byte*)view + 140) - *(short*)((byte*)view + 138);
            // Views narrower than 5 units are not zoomed further, and nothing is repainted.
            if (span < 5)
            {
                return;
            }
            // The third is stored at 148 so that ZoomOutRange can zoom back out by at least
            // the same amount.
            int third = span / 3;
            int newEnd = selectionEnd + third;
            int documentEnd = *(int*)((byte*)document + 100);
            int clampedEnd = newEnd >= documentEnd ? documentEnd : newEnd;
            int newStart = selectionStart - third;
            int documentStart = *(int*)((byte*)document + 92);
            *(int*)((byte*)view + 148) = third;
            *(short*)((byte*)view + 140) = (short)clampedEnd;
            *(short*)((byte*)view + 138) = (short)(newStart >= documentStart ? newStart : documentStart);
        }
        else if (selectionStart == -1 || selectionStart >= selectionEnd)
        {
            // With no selection (start -1) or a reversed one, the view keeps its middle third:
            // span/1.5*0.5 equals span/3, and that amount is taken from each side. Example: 0..300
            // becomes 100..200, with 100 stored at 148.
            short viewEnd = *(short*)((byte*)view + 140);
            short viewStart = *(short*)((byte*)view + 138);
            span = viewEnd - viewStart;
            if (span < 5)
            {
                return;
            }
            int shrink = (int)(span / 1.5 * 0.5);
            *(int*)((byte*)view + 148) = shrink;
            *(short*)((byte*)view + 138) = (short)(viewStart + shrink);
            *(short*)((byte*)view + 140) = (short)(viewEnd - *(int*)((byte*)view + 148));
        }
        else
        {
            // A range selection becomes the view. A start at or past the document end gives the
            // one-unit window start-1..start; otherwise the end is at least start+1, so the view
            // never collapses to zero width.
            if (selectionStart >= *(int*)((byte*)document + 100))
            {
                *(short*)((byte*)view + 138) = (short)(selectionStart - 1);
                *(short*)((byte*)view + 140) = selectionStart;
            }
            else
            {
                *(short*)((byte*)view + 138) = selectionStart;
                int minimumEnd = selectionStart + 1;
                *(short*)((byte*)view + 140) = (short)(minimumEnd >= selectionEnd ? minimumEnd : selectionEnd);
            }
        }
        *(sbyte*)((byte*)view + 358) = 1;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Reverses the zooms. With no selection the view widens by the larger of a quarter of its
    /// width and the last zoom step at 148. A point selection widens it by a third on each side. A
    /// range selection jumps straight to the full document.
    /// </summary>
    internal static unsafe void ZoomOutRange(CHProfile32View* view)
    {
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        short selectionStart = *(short*)((byte*)view + 124);
        // The full document is already shown, so it returns without repainting.
        if (selectionStart == -1)
        {
            short viewEnd = *(short*)((byte*)view + 140);
            int documentEnd = *(int*)((byte*)document + 100);
            if (viewEnd == documentEnd && *(short*)((byte*)view + 138) == *(int*)((byte*)document + 92))
            {
                return;
            }
            short viewStart = *(short*)((byte*)view + 138);
            int documentStart = *(int*)((byte*)document + 92);
            // Only a window clear of both document ends widens step by step; a window touching
            // either end snaps to the full document range.
            if (viewEnd < documentEnd && viewStart > documentStart)
            {
                // Example: view 100..200 with a stored step of 100: the quarter is 25, so the view
                // widens by 100 on each side to 0..300, then is clamped to the document bounds.
                int quarter = (int)((viewEnd - viewStart) * 0.5 * 0.5);
                int lastStep = *(int*)((byte*)view + 148);
                int widen = (quarter <= lastStep ? lastStep : quarter);
                int newStart = viewStart - widen;
                short minimumStart = (short)documentStart;
                *(short*)((byte*)view + 138) = (short)(newStart >= minimumStart ? newStart : minimumStart);
                int newEnd = widen + viewEnd;
                short maximumEnd = (short)documentEnd;
                *(short*)((byte*)view + 140) = (short)(newEnd >= maximumEnd ? maximumEnd : newEnd);
            }
            else
            {
                *(short*)((byte*)view + 138) = (short)*(int*)((byte*)document + 92);
                *(short*)((byte*)view + 140) = (short)*(int*)((byte*)document + 100);
            }
        }
        else if (selectionStart == *(short*)((byte*)view + 126))
        {
            short viewEnd = *(short*)((byte*)view + 140);
            if (viewEnd == *(int*)((byte*)document + 100) && *(short*)((byte*)view + 138) == *(int*)((byte*)document + 92))
            {
                return;
            }
            short viewStart = *(short*)((byte*)view + 138);
            // Example: view 0..200 in document 0..1000: the third is 66, so the end becomes 266
            // and the start -66 is clamped to 0, giving 0..266; the 66 is stored at 148 for the
            // next zoom-out.
            int third = (int)((viewEnd - viewStart) / 3.0);
            *(int*)((byte*)view + 148) = third;
            int newEnd = third + viewEnd;
            int documentEnd = *(int*)((byte*)document + 100);
            *(short*)((byte*)view + 140) = (short)(newEnd >= documentEnd ? documentEnd : newEnd);
            int newStart = viewStart - *(int*)((byte*)view + 148);
            int documentStart = *(int*)((byte*)document + 92);
            *(short*)((byte*)view + 138) = (short)(newStart >= documentStart ? newStart : documentStart);
        }
        else
        {
            *(short*)((byte*)view + 138) = (short)*(int*)((byte*)document + 92);
            *(short*)((byte*)view + 140) = (short)*(int*)((byte*)document + 100);
        }
        *(sbyte*)((byte*)view + 358) = 1;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// In linear mode (int at 92 is 0) the offset at 112 drops by one tick step, range/50, floored
    /// at -2e9. Example: mantissa 1 and exponent 2 give range 100, so an offset of 0 becomes -2. In
    /// log mode the exponent at 106 drops by one and the offset is replaced by 10 to that new
    /// exponent.
    /// </summary>
    internal static unsafe void LowerVerticalOffset(CHProfile32View* view)
    {
        if (*(int*)((byte*)view + 92) == 0)
        {
            double lowered = *(double*)((byte*)view + 112) - Math.Pow(10, *(short*)((byte*)view + 102)) * *(short*)((byte*)view + 100) / 50;
            *(double*)((byte*)view + 112) = (lowered < -2E+09 ? -2E+09 : lowered);
        }
        else
        {
            short exponent = *(short*)((byte*)view + 106);
            short decades = *(short*)((byte*)view + 104);
            // The decade factors cancel, leaving mantissa × 10^exponent / 1000. With mantissa 1
            // and exponent 0 that is 0.001, above 1e-7, so the exponent drops to -1 and the offset
            // becomes 0.1.
            double lowest = Math.Pow(10, decades + exponent) * *(short*)((byte*)view + 100) / 1000 / Math.Pow(10, decades);
            if (lowest > 1E-07)
            {
                short newExponent = (short)(exponent - 1);
                *(short*)((byte*)view + 106) = newExponent;
                *(double*)((byte*)view + 112) = Math.Pow(10, newExponent);
            }
        }
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Mirror of LowerVerticalOffset. Linear mode adds one tick step, capped at 2e9. Log mode
    /// raises the exponent at 106 while mantissa × 10^(decades + exponent) / 1000 is still below
    /// 1e7, and sets the offset to the new power of ten.
    /// </summary>
    internal static unsafe void RaiseVerticalOffset(CHProfile32View* view)
    {
        if (*(int*)((byte*)view + 92) == 0)
        {
            double raised = (Math.Pow(10, *(short*)((byte*)view + 102)) * *(short*)((byte*)view + 100) / 50) + *(double*)((byte*)view + 112);
            *(double*)((byte*)view + 112) = (raised > 2E+09 ? 2E+09 : raised);
        }
        else
        {
            short exponent = *(short*)((byte*)view + 106);
            // Example: decades 3, exponent 0 and mantissa 1 give 1, so the exponent becomes 1 and
            // the offset 10.
            double highest = Math.Pow(10, *(short*)((byte*)view + 104) + exponent) * *(short*)((byte*)view + 100) / 1000;
            if (highest < 1E+07)
            {
                short newExponent = (short)(exponent + 1);
                *(short*)((byte*)view + 106) = newExponent;
                *(double*)((byte*)view + 112) = Math.Pow(10, newExponent);
            }
        }
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// All fields are written before RescaleAfterScaleSwitch runs, so it sees linear mode with
    /// range 100 (mantissa 1, exponent 2) and offset 0.
    /// </summary>
    internal static unsafe void ResetLinearDefaults(CHProfile32View* view)
    {
        *(int*)((byte*)view + 92) = 0;
        *(short*)((byte*)view + 100) = 1;
        *(short*)((byte*)view + 102) = 2;
        *(double*)((byte*)view + 112) = 0;
        Module1.RescaleAfterScaleSwitch(view);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Only the mode flag changes; the mantissa, exponent and offset keep their earlier values when
    /// RescaleAfterScaleSwitch is called.
    /// </summary>
    internal static unsafe void EnableLogScale(CHProfile32View* view)
    {
        *(int*)((byte*)view + 92) = 1;
        Module1.RescaleAfterScaleSwitch(view);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Within this file the int at 96 is written only here and in ShowGridLines; the repaint picks
    /// up the new value.
    /// </summary>
    internal static unsafe void HideGridLines(CHProfile32View* view)
    {
        *(int*)((byte*)view + 96) = 0;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    internal static unsafe void ShowGridLines(CHProfile32View* view)
    {
        *(int*)((byte*)view + 96) = 1;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Toggles series one and stores the new state through WriteSeriesOne. Turning it off resets both doubles
    /// at 5560 and 5568 to -1. The int at 5520 records whether either series is still on.
    /// </summary>
    internal static unsafe void ToggleSeriesOne(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        // Any nonzero value counts as on and flips to 0; zero flips to 1.
        int enabled = *(int*)((byte*)document + 5524) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5524) = enabled;
        // The configuration is written before the doubles are reset, so it receives only the new
        // on/off value.
        Module1.WriteSeriesOne(configuration, enabled);
        int current = *(int*)((byte*)document + 5524);
        if (current == 0)
        {
            *(double*)((byte*)document + 5560) = -1;
            *(double*)((byte*)document + 5568) = -1;
        }
        // Series two's flag at 5528 is read here, so the combined flag stays 1 while either series
        // is on.
        int anyEnabled = current == 0 && *(int*)((byte*)document + 5528) == 0 ? 0 : 1;
        *(int*)((byte*)document + 5520) = anyEnabled;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Flips the int at 5528. Turning it off resets the doubles at 5584 and 5592 to -1 before
    /// WriteSeriesTwo stores the new state, and the combined flag at 5520 is then recomputed from
    /// both series.
    /// </summary>
    internal static unsafe void ToggleSeriesTwo(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        int enabled = *(int*)((byte*)document + 5528) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5528) = enabled;
        if (enabled == 0)
        {
            *(double*)((byte*)document + 5584) = -1;
            *(double*)((byte*)document + 5592) = -1;
        }
        Module1.WriteSeriesTwo(configuration, enabled);
        int anyEnabled = *(int*)((byte*)document + 5524) == 0 && *(int*)((byte*)document + 5528) == 0 ? 0 : 1;
        *(int*)((byte*)document + 5520) = anyEnabled;
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Each marker toggle flips one int in the document, writes it through its own configuration
    /// writer and repaints. The offsets do not follow the marker numbering (one 5540, two 5532,
    /// three 5544, four 5536, five 5548), so check the offset before editing one. None of them
    /// touches the combined flag at 5520.
    /// </summary>
    internal static unsafe void ToggleMarkerOne(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        int enabled = *(int*)((byte*)document + 5540) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5540) = enabled;
        Module1.WriteMarkerOne(configuration, enabled);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    internal static unsafe void ToggleMarkerTwo(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        int enabled = *(int*)((byte*)document + 5532) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5532) = enabled;
        Module1.WriteMarkerTwo(configuration, enabled);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    internal static unsafe void ToggleMarkerThree(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        int enabled = *(int*)((byte*)document + 5544) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5544) = enabled;
        Module1.WriteMarkerThree(configuration, enabled);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    internal static unsafe void ToggleMarkerFour(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        int enabled = *(int*)((byte*)document + 5536) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5536) = enabled;
        Module1.WriteMarkerFour(configuration, enabled);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    internal static unsafe void ToggleMarkerFive(CHProfile32View* view)
    {
        Velsalor.AppConfiguration* configuration = Module1.GetConfiguration();
        CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
        int enabled = *(int*)((byte*)document + 5548) == 0 ? 1 : 0;
        *(int*)((byte*)document + 5548) = enabled;
        Module1.WriteMarkerFive(configuration, enabled);
        Module1.InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }

    /// <summary>
    /// Key code 37 pans left and 39 pans right; 38 calls LowerVerticalOffset and 40 calls
    /// RaiseVerticalOffset. Other keys do no view work, and CallDefault runs after every key.
    /// </summary>
    internal static unsafe void OnArrowKeyDown(CHProfile32View* view, uint nChar, uint nRepCnt, uint nFlags)
    {
        switch ((int)nChar)
        {
            case 37:
                {
                    Module1.PanRangeLeft(view);
                    break;
                }
            case 38:
                {
                    Module1.LowerVerticalOffset(view);
                    break;
                }
            case 39:
                {
                    Module1.PanRangeRight(view);
                    break;
                }
            case 40:
                {
                    Module1.RaiseVerticalOffset(view);
                    break;
                }
        }
        Module1.CallDefault((CWnd*)view);
    }

    /// <summary>
    /// A resize does no view work here; it only forwards to CallDefault.
    /// </summary>
    internal static unsafe void OnViewResize(CHProfile32View* view, uint nType, int cx, int cy)
    {
        Module1.CallDefault((CWnd*)view);
    }

    /// <summary>
    /// Key-up 'D' (68) passes the document to ToggleDocumentFlag when one is attached. 'W' (87) toggles series
    /// one.
    /// </summary>
    internal static unsafe void OnShortcutKeyUp(CHProfile32View* view, uint nChar, uint nRepCnt, uint nFlags)
    {
        // Keys other than 68 and 87 are ignored, and unlike OnArrowKeyDown this handler does not
        // call CallDefault.
        if (nChar == 68)
        {
            CHProfile32Doc* document = (CHProfile32Doc*)*(int*)((byte*)view + 84);
            if (document != null)
            {
                Module1.ToggleDocumentFlag(document);
            }
        }
        else if (nChar == 87)
        {
            Module1.ToggleSeriesOne(view);
        }
    }

    /// <summary>
    /// Like the other default handlers below, this passes the window straight to CallDefault and
    /// ignores the remaining arguments.
    /// </summary>
    internal static unsafe void OnWindowResizeDefault(CWnd* window, uint nType, int cx, int cy)
    {
        Module1.CallDefault(window);
    }

    internal static unsafe void OnKeyDownDefault(CWnd* window, uint nChar, uint nRepCnt, uint nFlags)
    {
        Module1.CallDefault(window);
    }

    internal static unsafe void OnMouseDownDefault(CWnd* window, uint nFlags, CPoint point)
    {
        Module1.CallDefault(window);
    }

    /// <summary>
    /// The id is truncated to 16 bits. AfxFindResourceHandle picks the module holding a resource of
    /// type 12 with that id, and LoadCursorA loads the cursor from that module.
    /// </summary>
    internal static unsafe HICON__* LoadCursorFromResource(CWinApp* application, uint nIDResource)
    {
        ushort resourceId = (ushort)nIDResource;
        return Module1.LoadCursorA(Module1.AfxFindResourceHandle(resourceId, 12), resourceId);
    }

    /// <summary>
    /// A null instance handle makes LoadCursorA look up this name among the predefined system
    /// cursors.
    /// </summary>
    internal static unsafe HICON__* LoadCursorFromName(CWinApp* application, sbyte* lpszCursorName)
    {
        return Module1.LoadCursorA(0, lpszCursorName);
    }

    internal static unsafe void OnMouseUpDefault(CWnd* window, uint nFlags, CPoint point)
    {
        Module1.CallDefault(window);
    }

    /// <summary>
    /// SetCapture gives the window with the handle at 32 the mouse capture. It returns the handle
    /// of the window that held capture before (null if none), which WindowFromHandle maps to a CWnd
    /// pointer.
    /// </summary>
    internal static unsafe CWnd* CaptureMouse(CWnd* window)
    {
        CWnd* previous = Module1.WindowFromHandle(Module1.SetCapture(*(int*)((byte*)window + 32)));
        return previous;
    }

    /// <summary>
    /// Returns OpenClipboard's result: nonzero on success, 0 when another window has the clipboard
    /// open.
    /// </summary>
    internal static unsafe int OpenClipboardForWindow(CWnd* window)
    {
        int result = Module1.OpenClipboard(*(int*)((byte*)window + 32));
        return result;
    }

    /// <summary>
    /// The handle from CreateBitmap goes to AttachGdiObject, and its result is returned.
    /// </summary>
    internal static unsafe int CreateBitmapObject(CBitmap* bitmap, int nWidth, int nHeight, uint nPlanes, uint nBitcount, void* lpBits)
    {
        return Module1.AttachGdiObject((CGdiObject*)bitmap, (void*)Module1.CreateBitmap(nWidth, nHeight, nPlanes, nBitcount, lpBits));
    }

    /// <summary>
    /// The GDI handle sits at offset 4; a null object gives a null handle without reading memory.
    /// </summary>
    internal static unsafe void* GetGdiHandle(CGdiObject* gdiObject)
    {
        return (void*)(gdiObject != null ? *(int*)((byte*)gdiObject + 4) : 0);
    }

    /// <summary>
    /// Device contexts keep their handle at offset 4. A null pSrcDC passes a null source handle to
    /// BitBlt, as used for raster operations that read no source.
    /// </summary>
    internal static unsafe int CopyBitmapBlock(CDC* dc, int x, int y, int nWidth, int nHeight, CDC* pSrcDC, int xSrc, int ySrc, uint dwRop)
    {
        HDC__* sourceDc;
        if (pSrcDC != null)
        {
            sourceDc = (HDC__*)*(int*)((byte*)pSrcDC + 4);
        }
        else
        {
            sourceDc = null;
        }
        return Module1.BitBlt((HDC__*)*(int*)((byte*)dc + 4), x, y, nWidth, nHeight, sourceDc, xSrc, ySrc, dwRop);
    }

    internal static unsafe int DrawPolygon(CDC* dc, tagPOINT* lpPoints, int nCount)
    {
        return Module1.Polygon((HDC__*)*(int*)((byte*)dc + 4), lpPoints, nCount);
    }

    /// <summary>
    /// Each 16-bit half is cast to short, so negative coordinates are sign-extended: 0xFFFE0005
    /// gives x 5 and y -2.
    /// </summary>
    internal static unsafe CPoint* UnpackPointFromDword(CPoint* point, int dwPoint)
    {
        *(int*)point = (short)dwPoint;
        *(int*)((byte*)point + 4) = (short)(dwPoint >> 16);
        return point;
    }

    /// <summary>
    /// PtInRect counts points on the left and top edges as inside and points on the right and
    /// bottom edges as outside.
    /// </summary>
    internal static unsafe int IsPointInRect(CRect* rect, tagPOINT point)
    {
        return Module1.PtInRect((tagRECT*)rect, point);
    }

    /// <summary>
    /// Searches the descendants of the window whose handle is at 32 for the control with id nID.
    /// </summary>
    internal static unsafe CWnd* GetControlById(CWnd* window, int nID, int bOnlyPerm)
    {
        return Module1.GetDescendantWindow(*(int*)((byte*)window + 32), nID, bOnlyPerm);
    }

    internal static unsafe CWnd* GetFocusedWindow()
    {
        return Module1.WindowFromHandle(Module1.GetFocus());
    }

    internal static unsafe ATL.IAtlStringMgr* GetStringManager()
    {
        return Module1.AfxGetStringManager();
    }

    /// <summary>
    /// Math.Abs throws OverflowException for int.MinValue rather than returning a negative value.
    /// </summary>
    internal static int AbsValue(int _X)
    {
        return Math.Abs(_X);
    }

    /// <summary>
    /// Returns the same pointer at offset 84 that the view commands read as their document.
    /// </summary>
    internal static unsafe CDocument* GetDocument(CView* view)
    {
        return (CDocument*)*(int*)((byte*)view + 84);
    }

    /// <summary>
    /// The three flags are single bytes at offsets 8, 9 and 10, written as 0 or 1; the getters
    /// treat any nonzero byte as true. MarshalAs U1 keeps each bool one byte wide at the interop
    /// boundary.
    /// </summary>
    internal static unsafe void SetFirstFlag(ImageInformation* information, [MarshalAs(UnmanagedType.U1)] bool value)
    {
        *(sbyte*)((byte*)information + 8) = (sbyte)(value ? 1 : 0);
    }

    internal static unsafe void SetSecondFlag(ImageInformation* information, [MarshalAs(UnmanagedType.U1)] bool value)
    {
        *(sbyte*)((byte*)information + 9) = (sbyte)(value ? 1 : 0);
    }

    internal static unsafe void SetThirdFlag(ImageInformation* information, [MarshalAs(UnmanagedType.U1)] bool value)
    {
        *(sbyte*)((byte*)information + 10) = (sbyte)(value ? 1 : 0);
    }

    /// <summary>
    /// The two doubles live at offsets 16 and 24.
    /// </summary>
    internal static unsafe void SetFirstValue(ImageInformation* information, double value)
    {
        *(double*)((byte*)information + 16) = value;
    }

    internal static unsafe void SetSecondValue(ImageInformation* information, double value)
    {
        *(double*)((byte*)information + 24) = value;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetFirstFlag(ImageInformation* information)
    {
        return *(sbyte*)((byte*)information + 8) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetSecondFlag(ImageInformation* information)
    {
        return *(sbyte*)((byte*)information + 9) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetThirdFlag(ImageInformation* information)
    {
        return *(sbyte*)((byte*)information + 10) != 0;
    }

    internal static unsafe double GetFirstValue(ImageInformation* information)
    {
        return *(double*)((byte*)information + 16);
    }

    internal static unsafe double GetSecondValue(ImageInformation* information)
    {
        return *(double*)((byte*)information + 24);
    }

    /// <summary>
    /// The directory vector starts at offset 32 in the image. The loop removes the last 12-byte
    /// entry until the count, (end at 16 minus begin at 12) / 12, reaches zero. Only the end
    /// pointer moves; the buffer and the capacity end at 20 are kept.
    /// </summary>
    internal static unsafe void PopDirectoryEntries(Velsalor.Imaging.TiffGrayScale16Bit* image)
    {
        std.AllocatorTraits* directories;
        Velsalor.Imaging.TiffGrayScale16Bit* storage = (Velsalor.Imaging.TiffGrayScale16Bit*)((byte*)image + 32);
        directories = (std.AllocatorTraits*)storage;
        if ((*(int*)((byte*)directories + 16) - *(int*)((byte*)directories + 12)) / 12 != 0)
        {
            do
            {
                std.AllocatorTraits* current = (std.AllocatorTraits*)storage;
                int last = *(int*)((byte*)current + 16);
                if ((last - *(int*)((byte*)current + 12)) / 12 != 0)
                {
                    *(int*)((byte*)current + 16) = last - 12;
                }
                directories = (std.AllocatorTraits*)storage;
            } while ((*(int*)((byte*)directories + 16) - *(int*)((byte*)directories + 12)) / 12 != 0);
        }
    }

    /// <summary>
    /// The iterator is zeroed first, and a begin above the end, compared as unsigned addresses,
    /// calls _invalid_parameter_noinfo. The iterator then takes the container word at offset 0 and
    /// the begin pointer.
    /// </summary>
    internal static unsafe std.DirectorIteratorBase* GetBeginIterator(std.AllocatorTraits* traits, std.DirectorIteratorBase* iterator)
    {
        Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* first = (Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR*)*(int*)((byte*)traits + 12);
        *(int*)iterator = 0;
        if ((uint)first > (uint)(*(int*)((byte*)traits + 16)))
        {
            Module1._invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)traits;
        *(int*)((byte*)iterator + 4) = (int)first;
        return iterator;
    }

    /// <summary>
    /// Works like GetBeginIterator but stores the end pointer from offset 16.
    /// </summary>
    internal static unsafe std.DirectorIteratorBase* GetEndIterator(std.AllocatorTraits* traits, std.DirectorIteratorBase* iterator)
    {
        Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* last = (Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR*)*(int*)((byte*)traits + 16);
        *(int*)iterator = 0;
        if ((uint)(*(int*)((byte*)traits + 12)) > (uint)last)
        {
            Module1._invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)traits;
        *(int*)((byte*)iterator + 4) = (int)last;
        return iterator;
    }

    /// <summary>
    /// Example: begin 0x1000 and end 0x1024 give 36 / 12 = 3 entries.
    /// </summary>
    internal static unsafe uint GetElementCount(std.AllocatorTraits* traits)
    {
        return (uint)((*(int*)((byte*)traits + 16) - *(int*)((byte*)traits + 12)) / 12);
    }

    /// <summary>
    /// On an empty vector it does nothing; otherwise only the end pointer steps back 12 bytes, with
    /// no per-element cleanup.
    /// </summary>
    internal static unsafe void RemoveLastElement(std.AllocatorTraits* traits)
    {
        int last = *(int*)((byte*)traits + 16);
        if ((last - *(int*)((byte*)traits + 12)) / 12 != 0)
        {
            *(int*)((byte*)traits + 16) = last - 12;
        }
    }

    /// <summary>
    /// Adds the low 32 bits of the 64-bit value at 8 to the int at 0; example: 2^32 + 5 at 8 and 10
    /// at 0 give 15.
    /// </summary>
    internal static unsafe int ComputePosition(std.PositionPair* pair)
    {
        return (int)(*(long*)((byte*)pair + 8)) + *(int*)pair;
    }

    /// <summary>
    /// With both words zero the iterator has no container, so IsIteratorEqual and
    /// IsIteratorNotEqual send it to _invalid_parameter_noinfo.
    /// </summary>
    internal static unsafe std.DirectorIteratorBase* ClearIterator(std.DirectorIteratorBase* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorNotEqual(std.DirectorIterator* iterator, std.DirectorIterator* right)
    {
        // Both iterators must carry the same nonzero container word, or _invalid_parameter_noinfo
        // is called; only after that are the element pointers compared.
        uint container = (uint)(*(int*)iterator);
        if (container == 0 || container != *(int*)right)
        {
            Module1._invalid_parameter_noinfo();
        }
        return *(int*)((byte*)iterator + 4) != *(int*)((byte*)right + 4);
    }

    /// <summary>
    /// Deletes the block the holder points to; the holder still keeps the old pointer.
    /// </summary>
    internal static unsafe void ReleaseAuxContainer(std.AuxContainerHolder* holder)
    {
        Module1.delete((void*)(*(int*)holder));
    }

    internal static unsafe uint GetCapacity(std.AllocatorTraits* traits)
    {
        uint first = (uint)(*(int*)((byte*)traits + 12));
        // A null begin means no buffer, so the capacity is 0; otherwise it is (capacity end at 20
        // minus begin) / 12.
        int capacity = (first == 0 ? 0 : (*(int*)((byte*)traits + 20) - (int)first) / 12);
        return (uint)capacity;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsEmpty(std.AllocatorTraits* traits)
    {
        return (*(int*)((byte*)traits + 16) - *(int*)((byte*)traits + 12)) / 12 == 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocateDirectories(std.AllocatorTraits* traits, uint capacity)
    {
        *(int*)((byte*)traits + 12) = 0;
        *(int*)((byte*)traits + 16) = 0;
        *(int*)((byte*)traits + 20) = 0;
        // The three pointers are zeroed first, so a zero capacity returns false and leaves an
        // empty vector. Pointers held before are overwritten without delete; ReleaseDirectories is
        // the call that frees a buffer. After allocation, begin and end are equal and the capacity
        // end is capacity × 12 bytes further on: 4 entries from 0x1000 end at 0x1030.
        if (capacity == 0)
        {
            return false;
        }
        // 357913941 is the largest count of 12-byte entries that fits in a 32-bit size, so larger
        // requests go to ThrowLengthError before any allocation.
        if (capacity > 357913941)
        {
            Module1.ThrowLengthError();
        }
        Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* storage = Module1.AllocateElements((std.Allocator2*)((byte*)traits + 8), capacity);
        *(int*)((byte*)traits + 12) = (int)storage;
        *(int*)((byte*)traits + 16) = (int)storage;
        *(int*)((byte*)traits + 20) = (int)capacity * 12 + (int)storage;
        return true;
    }

    internal static unsafe void RemoveDirectoryRange(std.AllocatorTraits* traits, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* first, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* last)
    {
    }

    /// <summary>
    /// Deletes the buffer only when begin is nonzero, then zeroes all three pointers, so a second
    /// call deletes nothing.
    /// </summary>
    internal static unsafe void ReleaseDirectories(std.AllocatorTraits* traits)
    {
        uint first = (uint)(*(int*)((byte*)traits + 12));
        if (first != 0)
        {
            Module1.delete((void*)first);
        }
        *(int*)((byte*)traits + 12) = 0;
        *(int*)((byte*)traits + 16) = 0;
        *(int*)((byte*)traits + 20) = 0;
    }

    /// <summary>
    /// Allocates a 4-byte block, stores the holder's address in it and stores the block's address
    /// in the holder, linking the two. A null allocation leaves the holder null. The finally block
    /// deletes the memory only if the body did not complete, and ReleaseAuxContainer frees the
    /// block later.
    /// </summary>
    internal static unsafe std.AuxContainerHolder* AllocateAuxContainer(std.AuxContainerHolder* holder, std.Allocator2* allocator)
    {
        void* memory = Module1.@new(4u);
        std._Aux_cont* container;
        std._Aux_cont* allocated = (std._Aux_cont*)memory;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)holder;
                container = (std._Aux_cont*)memory;
            }
            else
            {
                container = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)allocated, memory);
            }
        }
        *(int*)holder = (int)container;
        return holder;
    }

    /// <summary>
    /// Works like ReleaseAuxContainer, for an AuxPointerHolder.
    /// </summary>
    internal static unsafe void ReleaseAuxPointer(std.AuxPointerHolder* holder)
    {
        Module1.delete((void*)(*(int*)holder));
    }

    internal static unsafe std.Allocator2* GetAllocator(std.Allocator2* allocator)
    {
        return allocator;
    }

    internal static unsafe std.Allocator2* AssignAllocator(std.Allocator2* allocator, std.Allocator2* right)
    {
        return allocator;
    }

    /// <summary>
    /// The element may equal the end pointer, so an end iterator is accepted. A null vector or an
    /// element outside begin..end calls _invalid_parameter_noinfo.
    /// </summary>
    internal static unsafe std.DirectorIteratorBase* MakeIteratorAt(std.DirectorIteratorBase* iterator, Velsalor.Imaging.sTIFF_IMAGE_FILE_DIRECTOR* element, std._Container_base_aux* vector)
    {
        *(int*)iterator = 0;
        if (vector == null || (uint)(*(int*)((byte*)vector + 12)) > (uint)element || (uint)element > (uint)(*(int*)((byte*)vector + 16)))
        {
            Module1._invalid_parameter_noinfo();
        }
        *(int*)iterator = *(int*)vector;
        *(int*)((byte*)iterator + 4) = (int)element;
        return iterator;
    }

    internal static unsafe std.DirectorIterator* ClearListIterator(std.DirectorIterator* iterator)
    {
        *(int*)iterator = 0;
        *(int*)((byte*)iterator + 4) = 0;
        return iterator;
    }

    /// <summary>
    /// Uses the same container check as IsIteratorNotEqual and returns true when both iterators
    /// point at the same element.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsIteratorEqual(std.DirectorIterator* iterator, std.DirectorIterator* right)
    {
        uint container = (uint)(*(int*)iterator);
        if (container == 0 || container != *(int*)right)
        {
            Module1._invalid_parameter_noinfo();
        }
        return *(int*)((byte*)iterator + 4) == *(int*)((byte*)right + 4);
    }

    /// <summary>
    /// Zeroes the holder's single word and returns the holder; ResetAllocatorState below does the
    /// same for its holder type.
    /// </summary>
    internal static unsafe std.AllocatorFlagHolder* ResetAllocatorFlag(std.AllocatorFlagHolder* holder)
    {
        *(int*)holder = 0;
        return holder;
    }

    internal static unsafe std.AllocatorStateHolder* ResetAllocatorState(std.AllocatorStateHolder* holder)
    {
        *(int*)holder = 0;
        return holder;
    }
}
