/*
 * Reads and writes fields of trigger-setup and transit-time-correction records at fixed byte
 * offsets, and implements the creation, analysis and input handling of a profile document and its
 * view. Each view reaches its document through a 32-bit pointer at view offset 84. The document
 * supplies the profile index range (offsets 96 and 104) and four fit parameters (offsets 5488 to
 * 5512). The view keeps the selection (144/146), the visible range (158/160), the axis mantissa,
 * exponent, zoom and offset exponent (124 to 130), the axis offset (136) and the window handle
 * (32). The zoom, offset, shift and display-mode handlers change these fields and then invalidate
 * the window so it repaints.
 */
using System;
using Microsoft.VisualC;
using Velsalor.Configuration;

internal unsafe partial class Module1
{
    /// <summary>
    /// Correction record layout as the accessors use it: index at offset 0, step at 4, enabled byte
    /// at 8, inverted byte at 9, time A at 12 and time B at 16.
    /// </summary>
    internal static unsafe uint GetCorrectionTimeA(TransitTimeCorrectionData* correction) => *(uint*)((nuint)correction + 12);

    internal static unsafe uint GetCorrectionTimeB(TransitTimeCorrectionData* correction) => *(uint*)((nuint)correction + 16);

    /// <summary>
    /// The flag is read as a byte, so any nonzero value reads as true, while the setter at offset 8
    /// writes a bool into the same byte.
    /// </summary>
    internal static unsafe bool GetCorrectionEnabled(TransitTimeCorrectionData* correction) => *(byte*)((nuint)correction + 8) != 0;

    internal static unsafe bool GetCorrectionInverted(TransitTimeCorrectionData* correction) => *(byte*)((nuint)correction + 9) != 0;

    /// <summary>
    /// The index is the first 32-bit word of the record, so the pointer itself is its address.
    /// </summary>
    internal static unsafe void SetCorrectionIndex(TransitTimeCorrectionData* correction, uint value) => *(uint*)correction = value;

    internal static unsafe void SetCorrectionStep(TransitTimeCorrectionData* correction, uint value) => *(uint*)((nuint)correction + 4) = value;

    internal static unsafe void SetCorrectionTimeA(TransitTimeCorrectionData* correction, uint value) => *(uint*)((nuint)correction + 12) = value;

    internal static unsafe void SetCorrectionTimeB(TransitTimeCorrectionData* correction, uint value) => *(uint*)((nuint)correction + 16) = value;

    internal static unsafe void SetCorrectionEnabled(TransitTimeCorrectionData* correction, bool value) => *(bool*)((nuint)correction + 8) = value;

    internal static unsafe void SetCorrectionInverted(TransitTimeCorrectionData* correction, bool value) => *(bool*)((nuint)correction + 9) = value;

    /// <summary>
    /// These return pointers into the setup record itself, not copies. Sub-records start at offsets
    /// 4, 12, 20, 28, 44 and 60, with the two sweep units 16 bytes apart.
    /// </summary>
    internal static unsafe Velsalor.Configuration.TSShutter* GetShutterSetup(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.TSShutter*)((nuint)setup + 4);

    internal static unsafe Velsalor.Configuration.TSReadout* GetReadoutSetup(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.TSReadout*)((nuint)setup + 12);

    internal static unsafe Velsalor.Configuration.TSMCPGating* GetMcpGatingSetup(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.TSMCPGating*)((nuint)setup + 20);

    internal static unsafe Velsalor.Configuration.TSSweepUnit* GetSweepUnitSetup(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.TSSweepUnit*)((nuint)setup + 28);

    internal static unsafe Velsalor.Configuration.TSSweepUnit* GetSecondSweepUnitSetup(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.TSSweepUnit*)((nuint)setup + 44);

    internal static unsafe Velsalor.Configuration.TSPCGating* GetPcGatingSetup(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.TSPCGating*)((nuint)setup + 60);

    /// <summary>
    /// The setup id is the 32-bit word at offset 128, and the tag setup type sits just before it at
    /// offset 124.
    /// </summary>
    internal static unsafe uint GetSetupId(Velsalor.Configuration.TriggerSetup* setup) => *(uint*)((nuint)setup + 128);

    internal static unsafe void SetSetupId(Velsalor.Configuration.TriggerSetup* setup, uint id) => *(uint*)((nuint)setup + 128) = id;

    /// <summary>
    /// Read as a signed int but written as a uint, so both directions keep the same 32 bits.
    /// </summary>
    internal static unsafe Velsalor.Configuration.eTagSetupType GetTagSetupType(Velsalor.Configuration.TriggerSetup* setup) => (Velsalor.Configuration.eTagSetupType)(*(int*)((nuint)setup + 124));

    internal static unsafe void SetTagSetupType(Velsalor.Configuration.TriggerSetup* setup, Velsalor.Configuration.eTagSetupType type) => *(uint*)((nuint)setup + 124) = (uint)type;

    /// <summary>
    /// Every sub-record type here keeps its mode in the 32-bit word at offset 4.
    /// </summary>
    internal static unsafe Velsalor.Configuration.TSMCPGating.eTM_MCPGating GetMcpGatingMode(Velsalor.Configuration.TSMCPGating* gating) => (Velsalor.Configuration.TSMCPGating.eTM_MCPGating)(*(int*)((nuint)gating + 4));

    internal static unsafe void SetMcpGatingMode(Velsalor.Configuration.TSMCPGating* gating, Velsalor.Configuration.TSMCPGating.eTM_MCPGating mode) => *(uint*)((nuint)gating + 4) = (uint)mode;

    /// <summary>
    /// The mode counts are fixed constants; the pointer argument is never read.
    /// </summary>
    internal static unsafe int GetMcpGatingModeCount(Velsalor.Configuration.TSMCPGating* gating) => 5;

    internal static unsafe Velsalor.Configuration.TSPCGating.eTM_PCGating GetPcGatingMode(Velsalor.Configuration.TSPCGating* gating) => (Velsalor.Configuration.TSPCGating.eTM_PCGating)(*(int*)((nuint)gating + 4));

    internal static unsafe void SetPcGatingMode(Velsalor.Configuration.TSPCGating* gating, Velsalor.Configuration.TSPCGating.eTM_PCGating mode) => *(uint*)((nuint)gating + 4) = (uint)mode;

    internal static unsafe int GetPcGatingModeCount(Velsalor.Configuration.TSPCGating* gating) => 7;

    /// <summary>
    /// Maps the PC gating mode 0..6 onto a code, for example mode 3 gives 11 and mode 6 gives 12.
    /// Modes outside 0..6 fall through to the default and return 0, the same as mode 0.
    /// </summary>
    internal static unsafe int GetPcGatingCode(Velsalor.Configuration.TSPCGating* gating)
    {
        int code = 0;
        switch (*(int*)((nuint)gating + 4))
        {
            case 0: code = 0; break;
            case 1: code = 2; break;
            case 2: code = 10; break;
            case 3: code = 11; break;
            case 4: code = 3; break;
            case 5: code = 4; break;
            case 6: code = 12; break;
            default: break;
        }
        return code;
    }

    internal static unsafe Velsalor.Configuration.TSReadout.eTM_Readout GetReadoutMode(Velsalor.Configuration.TSReadout* readout) => (Velsalor.Configuration.TSReadout.eTM_Readout)(*(int*)((nuint)readout + 4));

    internal static unsafe void SetReadoutMode(Velsalor.Configuration.TSReadout* readout, Velsalor.Configuration.TSReadout.eTM_Readout mode) => *(uint*)((nuint)readout + 4) = (uint)mode;

    internal static unsafe int GetReadoutModeCount(Velsalor.Configuration.TSReadout* readout) => 2;

    internal static unsafe Velsalor.Configuration.TSShutter.eTM_Shutter GetShutterMode(Velsalor.Configuration.TSShutter* shutter) => (Velsalor.Configuration.TSShutter.eTM_Shutter)(*(int*)((nuint)shutter + 4));

    internal static unsafe void SetShutterMode(Velsalor.Configuration.TSShutter* shutter, Velsalor.Configuration.TSShutter.eTM_Shutter mode) => *(uint*)((nuint)shutter + 4) = (uint)mode;

    internal static unsafe int GetShutterModeCount(Velsalor.Configuration.TSShutter* shutter) => 2;

    internal static unsafe Velsalor.Configuration.TSSweepUnit.eTM_SweepUnit GetSweepUnitMode(Velsalor.Configuration.TSSweepUnit* sweepUnit) => (Velsalor.Configuration.TSSweepUnit.eTM_SweepUnit)(*(int*)((nuint)sweepUnit + 4));

    internal static unsafe void SetSweepUnitMode(Velsalor.Configuration.TSSweepUnit* sweepUnit, Velsalor.Configuration.TSSweepUnit.eTM_SweepUnit mode) => *(uint*)((nuint)sweepUnit + 4) = (uint)mode;

    /// <summary>
    /// The disabled flag is the byte at offset 8 and the unit number the word at 12, behind the
    /// mode word at 4.
    /// </summary>
    internal static unsafe bool IsSweepUnitDisabled(Velsalor.Configuration.TSSweepUnit* sweepUnit) => *(byte*)((nuint)sweepUnit + 8) != 0;

    internal static unsafe void SetSweepUnitDisabled(Velsalor.Configuration.TSSweepUnit* sweepUnit, bool disabled) => *(bool*)((nuint)sweepUnit + 8) = disabled;

    internal static unsafe int GetSweepUnitModeCount(Velsalor.Configuration.TSSweepUnit* sweepUnit) => 3;

    internal static unsafe void SetSweepUnitNo(Velsalor.Configuration.TSSweepUnit* sweepUnit, uint unitNo) => *(uint*)((nuint)sweepUnit + 12) = unitNo;

    internal static unsafe uint GetSweepUnitNo(Velsalor.Configuration.TSSweepUnit* sweepUnit) => *(uint*)((nuint)sweepUnit + 12);

    internal static unsafe void DoDataExchange(CUniformityDlg* dialog, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CUniformityDlg* dialog) => GetUniformityThisMessageMap();

    /// <summary>
    /// Allocates 5672 bytes and constructs the document in place. A null allocation returns null
    /// without running the constructor.
    /// </summary>
    internal static unsafe CObject* CreateVProfileDocObject()
    {
        CVProfile32Doc* memory = (CVProfile32Doc*)@new(5672u);
        bool constructed = false;
        CVProfile32Doc* document;
        try
        {
            document = (memory != null) ? ConstructVProfileDoc(memory) : null;
            constructed = true;
        }
        finally
        {
            // The flag is still false only if the constructor threw, so the raw buffer is released
            // on that path and left alone after a successful construction.
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), (void*)memory);
            }
        }
        return (CObject*)document;
    }

    internal static unsafe CRuntimeClass* GetVProfileDocBaseClass() => GetDocumentClass();

    internal static unsafe void InitVProfileDocClass() => AfxClassInit(GetVProfileDocClass());

    /// <summary>
    /// The object read from the archive is stored into *pOb as a 32-bit value, and the archive is
    /// returned so reads can be chained.
    /// </summary>
    internal static unsafe CArchive* ReadDocumentFromArchive(CArchive* ar, CVProfile32Doc** pOb)
    {
        *(int*)pOb = (int)ReadObject(ar, GetVProfileDocClass());
        return ar;
    }

    /// <summary>
    /// Normalizes any nonzero result from the base handler to exactly 1.
    /// </summary>
    internal static unsafe int OnNewVProfileDocument(CVProfile32Doc* document) => (OnNewDocumentBase((CDocument*)document) != 0) ? 1 : 0;

    /// <summary>
    /// Leaves the critical section embedded at document offset 5644, so the caller must already
    /// have entered it on this thread.
    /// </summary>
    internal static unsafe void UnlockDocument(CVProfile32Doc* document) => LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((nuint)document + 5644u));

    internal static unsafe AFX_MSGMAP* GetDocMessageMap(CVProfile32Doc* document) => GetVProfileDocThisMessageMap();

    /// <summary>
    /// Flips the int at offset 116 between 0 and 1; any nonzero value becomes 0.
    /// </summary>
    internal static unsafe void ToggleDocumentFlag(CVProfile32Doc* document) => *(int*)((nuint)document + 116) = ((*(int*)((nuint)document + 116) == 0) ? 1 : 0);

    /// <summary>
    /// Same allocate, construct-in-place and release-on-throw sequence as the document factory,
    /// using a 360-byte buffer.
    /// </summary>
    internal static unsafe CObject* CreateVProfileViewObject()
    {
        CVProfile32View* memory = (CVProfile32View*)@new(360u);
        bool constructed = false;
        CVProfile32View* view;
        try
        {
            view = (memory != null) ? ConstructVProfileView(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), (void*)memory);
            }
        }
        return (CObject*)view;
    }

    internal static unsafe CRuntimeClass* GetVProfileViewBaseClass() => GetViewClass();

    internal static unsafe AFX_MSGMAP* GetViewMessageMap(CVProfile32View* view) => GetVProfileViewThisMessageMap();

    /// <summary>
    /// Bell curve exp(-(xk-mu)^2/(2 sigma^2)) scaled by A/(sqrt(constant)*sigma) plus offset C. At
    /// xk = mu the exponential is 1, so the result is A/(sqrt(constant)*sigma)+C. With sigma 0 the
    /// double arithmetic gives infinity or NaN instead of throwing.
    /// </summary>
    internal static double fgaussV(double xk, double A, double mu, double sigma, double C) => Math.Exp(-((xk - mu) * (xk - mu) / (sigma * 2.0 * sigma))) * (A / (Math.Sqrt(6.2831800000000001) * sigma)) + C;

    internal static unsafe double GetGaussianAt(CVProfile32View* view, int x)
    {
        // The document pointer is stored as a 32-bit value at view offset 84.
        CVProfile32Doc* document = (CVProfile32Doc*)*(uint*)((nuint)view + 84u);
        // The fit parameters A, mu, sigma and C are consecutive doubles starting at document
        // offset 5488.
        return fgaussV(x, *(double*)((nuint)document + 5488u), *(double*)((nuint)document + 5496u), *(double*)((nuint)document + 5504u), *(double*)((nuint)document + 5512u));
    }

    /// <summary>
    /// Returns 1 when index lies within one position of the selection start, 2 when it lies within
    /// one of the end, and 0 otherwise. The start is tested first, so with start 10, end 11 and
    /// index 11 the result is 1.
    /// </summary>
    internal static unsafe short HitTestSelection(CVProfile32View* view, short index)
    {
        short selectionStart = *(short*)((nuint)view + 144u);
        if (index >= selectionStart - 1 && index <= selectionStart + 1)
        {
            return 1;
        }
        short selectionEnd = *(short*)((nuint)view + 146u);
        if (index >= selectionEnd - 1 && index <= selectionEnd + 1)
        {
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Sets the visible range to the document's full index range, truncated to 16 bits, and clears
    /// both selection ends to -1. FindPeakBounds treats -1 as having no selection.
    /// </summary>
    internal static unsafe void InitializeViewRange(CVProfile32View* view)
    {
        CVProfile32Doc* document = (CVProfile32Doc*)*(uint*)((nuint)view + 84u);
        *(short*)((nuint)view + 158u) = (short)(*(int*)((nuint)document + 96u));
        *(short*)((nuint)view + 160u) = (short)(*(int*)((nuint)document + 104u));
        *(short*)((nuint)view + 144u) = -1;
        *(short*)((nuint)view + 146u) = -1;
    }

    /// <summary>
    /// Outputs left edge, right edge and peak indexes of the main peak in profile. The whole array
    /// is searched when there is no selection. Otherwise the selection ends are turned into array
    /// indexes by subtracting the document origin at offset 96.
    /// </summary>
    internal static unsafe void FindPeakBounds(CVProfile32View* view, int* profile, uint length, double* left, double* right, double* peak)
    {
        CVProfile32Doc* document = (CVProfile32Doc*)*(uint*)((nuint)view + 84u);
        short selectionStart = *(short*)((nuint)view + 144u);
        int first;
        int last;
        if (selectionStart == -1)
        {
            first = 0;
            last = (int)length - 1;
        }
        else
        {
            // Example: origin 100 with selection 120..180 searches profile[20]..profile[80].
            int origin = *(int*)((nuint)document + 96u);
            first = selectionStart - origin;
            last = *(short*)((nuint)view + 146u) - origin;
        }

        // maxValue starts at 0, so only a positive sample can become the peak. Ties keep the
        // earliest index because the comparison is strict.
        int maxIndex = 0;
        int maxValue = 0;
        for (int i = first; i <= last; i++)
        {
            int value = profile[i];
            if (value > maxValue)
            {
                maxValue = value;
                maxIndex = i;
            }
        }

        // Mean of the samples from the range start through the peak; for example 2, 4, 6 gives 4.
        double leftLevel = 0.0;
        for (int i = first; i <= maxIndex; i++)
        {
            leftLevel = profile[i] + leftLevel;
        }
        leftLevel /= (double)(maxIndex - first + 1);

        // Walks left from the peak to the first sample below that mean. In the 2, 4, 6 example
        // only the 2 is below 4, so leftIndex becomes first. If no sample qualifies, leftIndex
        // keeps its default of first.
        int found = 0;
        int leftIndex = first;
        int index = maxIndex;
        if (maxIndex >= first)
        {
            while (found == 0)
            {
                if (profile[index] < leftLevel)
                {
                    leftIndex = index;
                    found = 1;
                }
                if (--index < first)
                {
                    break;
                }
            }
        }

        // Refinement: the level drops to the mean of the samples left of the edge. When that mean
        // falls, the edge is searched again leftward, starting at leftIndex + 1 because the
        // summing loop leaves cursor there. This stops when the level no longer drops or after
        // three passes.
        int leftPasses = 0;
        double leftBaseline = 0.0;
        int cursor;
        for (cursor = first; cursor <= leftIndex; cursor++)
        {
            leftBaseline = profile[cursor] + leftBaseline;
        }
        leftBaseline /= (double)(leftIndex - first + 1);
        while (leftLevel - leftBaseline > 0.0)
        {
            leftLevel = leftBaseline;
            leftBaseline = 0.0;
            for (cursor = first; cursor <= leftIndex; cursor++)
            {
                leftBaseline = profile[cursor] + leftBaseline;
            }
            leftBaseline /= (double)(leftIndex - first + 1);
            if (leftBaseline < leftLevel)
            {
                found = 0;
                if (cursor >= first)
                {
                    while (found == 0)
                    {
                        if (profile[cursor] < leftBaseline)
                        {
                            leftIndex = cursor;
                            found = 1;
                        }
                        if (--cursor < first)
                        {
                            break;
                        }
                    }
                }
            }
            if (++leftPasses >= 3)
            {
                break;
            }
        }

        double rightLevel = 0.0;
        for (int i = maxIndex; i <= last; i++)
        {
            rightLevel = profile[i] + rightLevel;
        }
        // Mirror of the left side: mean from the peak through the range end, divided by the sample
        // count as a uint.
        rightLevel /= (uint)(last - maxIndex + 1);

        // Walks right from the peak to the first sample below the right mean. If none is found,
        // rightIndex keeps its default of last.
        int foundRight = 0;
        int rightIndex = last;
        index = maxIndex;
        if (maxIndex <= last)
        {
            while (foundRight == 0)
            {
                if (profile[index] < rightLevel)
                {
                    rightIndex = index;
                    foundRight = 1;
                }
                if (++index > last)
                {
                    break;
                }
            }
        }

        // Right refinement: the level drops to the mean of rightIndex..last, and the search
        // restarts one sample left of the current edge. This search is bounded by the array end
        // (length - 1) rather than by last.
        int rightPasses = 0;
        double rightBaseline = 0.0;
        for (cursor = rightIndex; cursor <= last; cursor++)
        {
            rightBaseline = profile[cursor] + rightBaseline;
        }
        rightBaseline /= (uint)(last - rightIndex + 1);
        while (rightLevel - rightBaseline > 0.0)
        {
            rightLevel = rightBaseline;
            rightBaseline = 0.0;
            for (cursor = rightIndex; cursor <= last; cursor++)
            {
                rightBaseline = profile[cursor] + rightBaseline;
            }
            rightBaseline /= (uint)(last - rightIndex + 1);
            if (rightBaseline < rightLevel)
            {
                foundRight = 0;
                cursor = rightIndex - 1;
                int lastIndex = (int)(length - 1u);
                if (cursor <= lastIndex)
                {
                    while (foundRight == 0)
                    {
                        if (profile[cursor] < rightBaseline)
                        {
                            rightIndex = cursor;
                            foundRight = 1;
                        }
                        if (++cursor > lastIndex)
                        {
                            break;
                        }
                    }
                }
            }
            // At most three refinement passes; the edges and peak are then written out as doubles.
            if (++rightPasses >= 3)
            {
                break;
            }
        }

        *left = leftIndex;
        *right = rightIndex;
        *peak = (double)maxIndex;
    }

    /// <summary>
    /// Intensity-weighted mean index over posL..posR inclusive, both truncated to int. Example:
    /// values 1, 2, 1 at indexes 4, 5, 6 give (4+10+6)/4 = 5. A zero total makes the double
    /// division return NaN or infinity.
    /// </summary>
    internal static unsafe double ComputeCenterOfGravity(CVProfile32View* view, int* profile, uint length, double posL, double posR)
    {
        double total = 0.0;
        double weighted = 0.0;
        int last = (int)posR;
        for (int i = (int)posL; i <= last; i++)
        {
            double value = profile[i];
            total = value + total;
            weighted = i * value + weighted;
        }
        return weighted / total;
    }

    /// <summary>
    /// Returns the x at which the straight line through (valX1, profile[valX1]) and (valX2,
    /// profile[valX2]) reaches valMH. Example: (3,10) and (4,20) with valMH 15 gives 3.5. A flat
    /// segment would divide by zero, so it returns the midpoint of the two x values instead.
    /// </summary>
    internal static unsafe double InterpolateCrossing(CVProfile32View* view, int* profile, uint length, int valX1, int valX2, double valMH)
    {
        double x1 = valX1;
        double x2 = valX2;
        double y1 = profile[valX1];
        double y2 = profile[valX2];
        double result = ((y1 != y2) ? ((x2 - x1) * (valMH - y1) / (y2 - y1) + x1) : ((x2 + x1) * 0.5));
        return result;
    }

    /// <summary>
    /// Finds where the profile falls to halfway between the value at pos and the value at the
    /// truncated COG. The walk starts at the COG and moves toward pos, then interpolates on the
    /// segment where the crossing occurs. Example: profile 0, 4, 8, 10 with pos 0 and COG 3 gives
    /// halfMax 5. The walk stops at index 1 (value 4), and interpolating between (1,4) and (2,8)
    /// gives 1.25.
    /// </summary>
    internal static unsafe double FindHalfMaxPosition(CVProfile32View* view, int* profile, uint length, double pos, double COG)
    {
        double result = 0.0;
        int center = (int)COG;
        // Both indexes are truncated to int before the array is read.
        double halfMax = (profile[(int)pos] + profile[center]) * 0.5;
        // If pos or COG is NaN, neither branch runs and the result stays 0.
        if (pos < COG)
        {
            int index = center;
            int value = profile[index];
            if (index > pos)
            {
                while ((double)value > halfMax)
                {
                    value = profile[--index];
                    if ((double)index <= pos)
                    {
                        break;
                    }
                }
            }
            // Interpolating needs index + 1; at the last sample there is none, so the last index
            // is returned instead.
            if (index < (int)(length - 1))
            {
                result = InterpolateCrossing(view, profile, length, index, index + 1, halfMax);
            }
            else
            {
                result = (double)(length - 1);
            }
        }
        else if (pos >= COG)
        {
            // Rightward walk for a pos at or right of the COG, stopping at the last sample.
            int index = center;
            int value = profile[index];
            uint lastIndex = length - 1;
            if (index < (int)lastIndex)
            {
                while ((double)value > halfMax)
                {
                    value = profile[++index];
                    if (index >= (int)lastIndex)
                    {
                        break;
                    }
                }
            }
            // Interpolating needs index - 1; at index 0 there is none, so 0 is returned.
            if (index > 0)
            {
                result = InterpolateCrossing(view, profile, length, index - 1, index, halfMax);
            }
            else
            {
                result = 0.0;
            }
        }
        return result;
    }

    internal static unsafe int PreCreateWindow(CVProfile32View* view, tagCREATESTRUCTA* cs)
    {
        AfxGetModuleState();
        // The icon and cursor are loaded from the module's resources and registered with a stock
        // brush as a new window class.
        HICON__* icon = LoadIconA(AfxFindResourceHandle((sbyte*)193, (sbyte*)14), (sbyte*)193);
        AfxGetModuleState();
        HICON__* cursor = LoadCursorA(AfxFindResourceHandle((sbyte*)1080, (sbyte*)12), (sbyte*)1080);
        *(int*)((nuint)cs + 40u) = (int)AfxRegisterWndClass(4131u, cursor, (HBRUSH__*)GetStockObject(5), icon);
        // The registered class name has already been written into the lpszClass field of the
        // 32-bit CREATESTRUCTA (offset 40) before the base handler sees cs.
        return PreCreateWindowBase((CView*)view, cs);
    }

    internal static unsafe void OnBeginPrinting(CVProfile32View* view, CDC* pDC, CPrintInfo* pInfo)
    {
    }

    internal static unsafe void OnEndPrinting(CVProfile32View* view, CDC* pDC, CPrintInfo* pInfo)
    {
    }

    /// <summary>
    /// The display mode is the int at view offset 112; the two handlers set it to 0 or 1.
    /// </summary>
    internal static unsafe void SetDisplayModeNormal(CVProfile32View* view)
    {
        *(int*)((nuint)view + 112u) = 0;
        // A null rectangle with erase set invalidates the whole client area, so the next paint
        // redraws in the new mode.
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
    }

    internal static unsafe void SetDisplayModeAlternate(CVProfile32View* view)
    {
        *(int*)((nuint)view + 112u) = 1;
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
    }

    /// <summary>
    /// When the flag at 116 is set, only the zoom level at 128 changes, and it never drops below 1.
    /// Otherwise the axis range is mantissa (124) times 10^exponent (126), and zooming out steps
    /// the mantissa 5 to 2 to 1 to 5, lowering the exponent on the 1-to-5 step. Example: 1x10^3
    /// becomes 5x10^2. Every case needs an exponent above 1, and a mantissa outside 1, 2 or 5
    /// changes nothing.
    /// </summary>
    internal static unsafe void ZoomOutAxis(CVProfile32View* view)
    {
        if (*(int*)((nuint)view + 116u) != 0)
        {
            short zoom = *(short*)((nuint)view + 128u);
            if (zoom > 1)
            {
                *(short*)((nuint)view + 128u) = (short)(zoom - 1);
            }
        }
        else
        {
            short* exponent = (short*)((nuint)view + 126u);
            bool changed = false;
            switch (*(short*)((nuint)view + 124u))
            {
                case 1:
                    if (*exponent > 1)
                    {
                        *(short*)((nuint)view + 124u) = 5;
                        *exponent = (short)(*exponent - 1);
                        changed = true;
                    }
                    break;
                case 2:
                    if (*exponent > 1)
                    {
                        *(short*)((nuint)view + 124u) = 1;
                        changed = true;
                    }
                    break;
                case 5:
                    if (*exponent > 1)
                    {
                        *(short*)((nuint)view + 124u) = 2;
                        changed = true;
                    }
                    break;
            }
            if (changed)
            {
                // After a change, the offset at 136 is snapped down to a multiple of range/50.
                // Example: range 500 gives step 10, and offset 1234 floors to its leading digit
                // unit, giving 1000, which is already a multiple. Offsets below 1000 in magnitude
                // floor to a multiple of 1000, so 123 becomes 0 and -5 becomes -1000.
                double range = Math.Pow(10.0, *exponent) * (double)(*(short*)((nuint)view + 124u));
                if (range == 0.0)
                {
                    *(double*)((nuint)view + 136u) = 0.0;
                }
                // A range under 50 gives step 0, which skips the snap and avoids a modulo by zero.
                int step = (int)(range / 50.0);
                if (step > 0 && (int)(*(double*)((nuint)view + 136u)) % step != 0)
                {
                    double magnitude = Math.Abs(*(double*)((nuint)view + 136u));
                    if (magnitude < 1000.0)
                    {
                        *(double*)((nuint)view + 136u) = (double)(int)Math.Floor(*(double*)((nuint)view + 136u) / 1000.0) * 1000.0;
                    }
                    else
                    {
                        int digits = (int)Math.Floor(Math.Log10(magnitude)) + 1;
                        double unit = Math.Pow(10.0, digits - 1);
                        *(double*)((nuint)view + 136u) = Math.Floor(*(double*)((nuint)view + 136u) / unit) * unit;
                    }
                    // If the floored value is still not a multiple, it is decreased by 1 until it
                    // is. Example: step 2000 with offset 3000 floors to 3000, then counts down to
                    // 2000.
                    if ((int)(*(double*)((nuint)view + 136u)) % step != 0)
                    {
                        do
                        {
                            *(double*)((nuint)view + 136u) -= 1.0;
                        }
                        while ((int)(*(double*)((nuint)view + 136u)) % step != 0);
                    }
                }
            }
        }
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
    }

    /// <summary>
    /// Mirror of ZoomOutAxis. The zoom level rises to at most 10, and the mantissa steps 1 to 2 to
    /// 5 to 1, raising the exponent on the 5-to-1 step while it is below 9. Example: 5x10^2 becomes
    /// 1x10^3. The offset is snapped upward with ceiling and increments instead of floor and
    /// decrements.
    /// </summary>
    internal static unsafe void ZoomInAxis(CVProfile32View* view)
    {
        if (*(int*)((nuint)view + 116u) != 0)
        {
            short zoom = *(short*)((nuint)view + 128u);
            if (zoom < 10)
            {
                *(short*)((nuint)view + 128u) = (short)(zoom + 1);
            }
        }
        else
        {
            bool changed = false;
            switch (*(short*)((nuint)view + 124u))
            {
                case 1:
                    *(short*)((nuint)view + 124u) = 2;
                    changed = true;
                    break;
                case 2:
                    *(short*)((nuint)view + 124u) = 5;
                    changed = true;
                    break;
                case 5:
                    {
                        short exponent = *(short*)((nuint)view + 126u);
                        if (exponent < 9)
                        {
                            *(short*)((nuint)view + 124u) = 1;
                            *(short*)((nuint)view + 126u) = (short)(exponent + 1);
                            changed = true;
                        }
                        break;
                    }
            }
            if (changed)
            {
                double range = Math.Pow(10.0, *(short*)((nuint)view + 126u)) * (double)(*(short*)((nuint)view + 124u));
                if (range == 0.0)
                {
                    *(double*)((nuint)view + 136u) = 0.0;
                }
                int step = (int)(range / 50.0);
                if (step > 0 && (int)(*(double*)((nuint)view + 136u)) % step != 0)
                {
                    double magnitude = Math.Abs(*(double*)((nuint)view + 136u));
                    if (magnitude < 1000.0)
                    {
                        // Offsets under 1000 in magnitude round up to the next multiple of 1000,
                        // so 123 becomes 1000.
                        double scaled = *(double*)((nuint)view + 136u) / 1000.0;
                        *(double*)((nuint)view + 136u) = (int)Math.Ceiling(scaled) * 1000;
                    }
                    else
                    {
                        int digits = (int)Math.Floor(Math.Log10(magnitude)) + 1;
                        double unit = Math.Pow(10.0, digits - 1);
                        *(double*)((nuint)view + 136u) = Math.Ceiling(*(double*)((nuint)view + 136u) / unit) * unit;
                    }
                    // Fallback: the offset is increased by 1 until it is a multiple of step, for
                    // example from 3000 to 4000 with step 2000.
                    if ((int)(*(double*)((nuint)view + 136u)) % step != 0)
                    {
                        do
                        {
                            *(double*)((nuint)view + 136u) += 1.0;
                        }
                        while ((int)(*(double*)((nuint)view + 136u)) % step != 0);
                    }
                }
            }
        }
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
    }

    /// <summary>
    /// Finishes a mouse interaction on the view. When the short at 148 and the int at 152 both
    /// equal 1, the drag mode at 156 decides how the selection changes. In any other state the
    /// selection is cleared to -1.
    /// </summary>
    internal static unsafe void OnLeftButtonUp(CVProfile32View* view, uint nFlags, CPoint point)
    {
        int position = VProfilePositionAt(view, point);
        if (*(short*)((nuint)view + 148u) == 1 && *(int*)((nuint)view + 152u) == 1)
        {
            // Modes 0 and 2 move only the end, clamped between the start and the visible range end
            // at 160. Example: start 100, release at 80 and limit 300 give end 100.
            int dragMode = *(short*)((nuint)view + 156u);
            switch (dragMode)
            {
                case 0:
                case 2:
                    {
                        short start = *(short*)((nuint)view + 144u);
                        short end = (short)Math.Max(position, start);
                        *(short*)((nuint)view + 146u) = end;
                        short limit = *(short*)((nuint)view + 160u);
                        *(short*)((nuint)view + 146u) = Math.Min(end, limit);
                        break;
                    }
                // Mode 1 moves the whole selection by delta = position - start and keeps its
                // width. A move that would pass the visible range end or start is dropped.
                // Example: selection 100..150 with limit 160 and release at 120 gives delta 20, a
                // new end of 170, and nothing changes.
                case 1:
                    {
                        short start = *(short*)((nuint)view + 144u);
                        int delta = position - start;
                        if (delta >= 0)
                        {
                            int newEnd = delta + *(short*)((nuint)view + 146u);
                            if (newEnd > *(short*)((nuint)view + 160u))
                            {
                                break;
                            }
                            *(short*)((nuint)view + 144u) = (short)(start + delta);
                            *(short*)((nuint)view + 146u) = (short)newEnd;
                            break;
                        }
                        int newStart = delta + start;
                        if (newStart < *(short*)((nuint)view + 158u))
                        {
                            break;
                        }
                        *(short*)((nuint)view + 144u) = (short)newStart;
                        *(short*)((nuint)view + 146u) = (short)(*(short*)((nuint)view + 146u) + delta);
                        break;
                    }
            }
            // Re-analysis runs after every drag mode, including moves that were dropped.
            ReanalyseVProfileSelection(view);
        }
        else
        {
            *(short*)((nuint)view + 144u) = -1;
            *(short*)((nuint)view + 146u) = -1;
        }
        // Capture is always released and the state at 148 reset before the repaint, on both the
        // drag and the clear path.
        ReleaseCapture();
        *(short*)((nuint)view + 148u) = 0;
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
        CallDefault((CWnd*)view);
    }

    /// <summary>
    /// When the flag at 116 is set, lowers the offset exponent at 130 and sets the offset to
    /// 10^exponent. Otherwise moves the offset down by one fiftieth of the axis range. Example:
    /// mantissa 5 and exponent 2 give a step of 10, so offset 1000 becomes 990.
    /// </summary>
    internal static unsafe void DecreaseAxisOffset(CVProfile32View* view)
    {
        if (*(int*)((nuint)view + 116u) != 0)
        {
            short offsetExponent = *(short*)((nuint)view + 130u);
            short zoom = *(short*)((nuint)view + 128u);
            // Zoom appears in both the numerator and the denominator, so the test amounts to
            // 10^exponent x mantissa / 1000 > 1e-7. Example: mantissa 2 and exponent 0 give 0.002,
            // so the exponent drops to -1 and the offset becomes 0.1.
            if (Math.Pow(10.0, zoom + offsetExponent) * (double)(*(short*)((nuint)view + 124u)) / 1000.0 / Math.Pow(10.0, zoom) > 1E-07)
            {
                short decreased = (*(short*)((nuint)view + 130u) = (short)(offsetExponent - 1));
                *(double*)((nuint)view + 136u) = Math.Pow(10.0, decreased);
            }
        }
        else
        {
            // Clamped at -2e9, which keeps the offset inside the int range the zoom snapping casts
            // it to.
            double offset = *(double*)((nuint)view + 136u) - Math.Pow(10.0, *(short*)((nuint)view + 126u)) * (double)(*(short*)((nuint)view + 124u)) / 50.0;
            *(double*)((nuint)view + 136u) = ((offset < -2000000000.0) ? (-2000000000.0) : offset);
        }
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
    }

    /// <summary>
    /// Mirror of DecreaseAxisOffset: raises the offset exponent, or moves the offset up by range/50
    /// and clamps it at 2e9.
    /// </summary>
    internal static unsafe void IncreaseAxisOffset(CVProfile32View* view)
    {
        int offsetExponent;
        if (*(int*)((nuint)view + 116u) != 0)
        {
            offsetExponent = *(short*)((nuint)view + 130u);
            // Unlike the decrease test, zoom is not divided out here, so a higher zoom level
            // reaches the 1e7 limit at a smaller exponent.
            if (Math.Pow(10.0, *(short*)((nuint)view + 128u) + offsetExponent) * (double)(*(short*)((nuint)view + 124u)) / 1000.0 < 10000000.0)
            {
                short increased = (*(short*)((nuint)view + 130u) = (short)(offsetExponent + 1));
                *(double*)((nuint)view + 136u) = Math.Pow(10.0, increased);
            }
        }
        else
        {
            double offset = Math.Pow(10.0, *(short*)((nuint)view + 126u)) * (double)(*(short*)((nuint)view + 124u)) / 50.0 + *(double*)((nuint)view + 136u);
            *(double*)((nuint)view + 136u) = ((offset > 2000000000.0) ? 2000000000.0 : offset);
        }
        InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
    }

    /// <summary>
    /// Pans the visible range left by a rounded step based on its span, without going past the
    /// document minimum at offset 96. The span is divided by 10 until it is below 10; one less than
    /// the number of divisions becomes the exponent, and the remaining mantissa picks 1, 2, 5 or
    /// 10. Example: span 250 becomes 2.5 after two divisions, so exponent 1 and factor 2 give a
    /// step of 20. A span below 10 steps by 1.
    /// </summary>
    internal static unsafe void ShiftRangeLeft(CVProfile32View* view)
    {
        int factor = 0;
        CVProfile32Doc* document = (CVProfile32Doc*)*(uint*)((nuint)view + 84u);
        short rangeEnd = *(short*)((nuint)view + 160u);
        short rangeStart = *(short*)((nuint)view + 158u);
        double span = rangeEnd - rangeStart;
        int exponent = 0;
        if (span >= 10.0)
        {
            do
            {
                span /= 10.0;
                exponent++;
            }
            while (span >= 10.0);
            if (exponent != 0)
            {
                exponent--;
                if (span < 1.5)
                {
                    factor = 1;
                }
                if (span >= 1.5 && span < 3.5)
                {
                    factor = 2;
                }
                if (span >= 3.5 && span < 7.5)
                {
                    factor = 5;
                }
                if (span >= 7.5)
                {
                    factor = 10;
                }
            }
            else
            {
                factor = 1;
            }
        }
        else
        {
            factor = 1;
        }
        // The step is at least 1.
        int rawStep = (int)(Math.Pow(10.0, exponent) * (double)factor);
        ushort step = (ushort)((1 > rawStep) ? 1 : rawStep);
        // Example: start 105, step 20 and minimum 100 give target 85, which is clamped to 100, so
        // the shift is 5 and the range moves to start at 100.
        int target = rangeStart - step;
        int minimum = *(int*)((nuint)document + 96u);
        int limited = ((minimum > target) ? minimum : target);
        ushort shift = (ushort)(rangeStart - (ushort)limited);
        // Nothing moves once the start equals the minimum. A zero shift is raised to 1 so the
        // range still moves. Both ends shift by the same amount, so the span is kept.
        if (rangeStart != minimum)
        {
            if (shift == 0)
            {
                shift = 1;
            }
            *(short*)((nuint)view + 158u) = (short)(rangeStart - shift);
            *(short*)((nuint)view + 160u) = (short)(rangeEnd - shift);
            InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
        }
    }

    /// <summary>
    /// Mirror of ShiftRangeLeft: pans right by the same rounded step, limited by the document
    /// maximum at offset 104.
    /// </summary>
    internal static unsafe void ShiftRangeRight(CVProfile32View* view)
    {
        int factor = 0;
        CVProfile32Doc* document = (CVProfile32Doc*)*(uint*)((nuint)view + 84u);
        short rangeEnd = *(short*)((nuint)view + 160u);
        short rangeStart = *(short*)((nuint)view + 158u);
        double span = rangeEnd - rangeStart;
        int exponent = 0;
        if (span >= 10.0)
        {
            do
            {
                span /= 10.0;
                exponent++;
            }
            while (span >= 10.0);
            if (exponent != 0)
            {
                exponent--;
                if (span < 1.5)
                {
                    factor = 1;
                }
                if (span >= 1.5 && span < 3.5)
                {
                    factor = 2;
                }
                if (span >= 3.5 && span < 7.5)
                {
                    factor = 5;
                }
                if (span >= 7.5)
                {
                    factor = 10;
                }
            }
            else
            {
                factor = 1;
            }
        }
        else
        {
            factor = 1;
        }
        int rawStep = (int)(Math.Pow(10.0, exponent) * (double)factor);
        ushort step = (ushort)((1 > rawStep) ? 1 : rawStep);
        // Example: end 290, step 20 and maximum 300 give target 310, which is clamped to 300, so
        // the shift is 10.
        int target = step + rangeEnd;
        int maximum = *(int*)((nuint)document + 104u);
        ushort maximumValue = (ushort)maximum;
        int limited = ((maximumValue < target) ? maximumValue : target);
        ushort shift = (ushort)((ushort)limited - rangeEnd);
        // Nothing moves once the end equals the maximum.
        if (rangeEnd != maximum)
        {
            if (shift == 0)
            {
                shift = 1;
            }
            *(short*)((nuint)view + 158u) = (short)(rangeStart + shift);
            *(short*)((nuint)view + 160u) = (short)(rangeEnd + shift);
            InvalidateRect((HWND__*)*(int*)((nuint)view + 32u), null, 1);
        }
    }
}
