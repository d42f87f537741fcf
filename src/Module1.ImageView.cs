/*
 * Drives an image view built on an MFC scroll view: it renders the document's image, zooms it,
 * starts and stops frame-grabber acquisition, and decides which keyboard commands may run. The
 * zoom is a numerator and denominator pair kept in the view at offsets 263480 and 263484. The
 * menu, mouse-wheel and ZoomIn/ZoomOut paths change that pair and then call ApplyZoom, and the
 * Scale helpers multiply by the numerator and divide by the denominator. The document keeps a
 * display level, clamped to -3..14, that RefreshImage renders with, and a state integer at offset
 * 12236 that StartAcquisition sets to 1 and StopAcquisition resets to 0. The Can/Is checks read
 * that state and view flags to gate DispatchKeyCommand, and at the top sit small int-range copy
 * and fill helpers.
 */
using System;

internal partial class Module1
{
    /// <summary>
    /// Returns an empty tag value; the iterator argument is not read and only selects this
    /// overload.
    /// </summary>
    internal static unsafe std._Undefined_move_tag MakeMoveTag(int** iterator)
    {
        return default(std._Undefined_move_tag);
    }
    /// <summary>
    /// Copies the ints in [_First, _Last) so that they end just before _Dest and returns the start
    /// of the copied block. The count is the byte distance shifted right by 2, so 12 bytes give 3
    /// ints and a result of _Dest - 3. memmove_s handles overlapping source and destination, which
    /// a backward copy within one buffer needs. An empty range copies nothing and returns _Dest
    /// unchanged.
    /// </summary>
    internal static unsafe int* CopyRangeBackward(int* _First, int* _Last, int* _Dest, std.random_access_iterator_tag _First_dest_cat, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
    {
        int byteCount;
        int* destinationStart;
        int count = (int)(((byte*)_Last - (byte*)_First) >> 2);
        byteCount = count * 4;
        destinationStart = (int*)((byte*)_Dest - byteCount);
        if (count > 0)
        {
            memmove_s(destinationStart, (uint)byteCount, _First, (uint)byteCount);
        }
        return destinationStart;
    }
    /// <summary>
    /// Writes *_Val into _Count consecutive ints starting at _First. The guard keeps the do-while
    /// from writing once when _Count is 0, and the value is read through the pointer on every pass.
    /// </summary>
    internal static unsafe void FillRange(int* _First, uint _Count, int* _Val)
    {
        int* current;
        uint remaining = _Count;
        current = _First;
        if (0U < _Count)
        {
            do
            {
                *current = *_Val;
                remaining = remaining - 1;
                current = current + 1;
            } while (remaining > 0U);
        }
    }
    /// <summary>
    /// Copies the ints in [_First, _Last) to _Dest and returns the address just past the last one
    /// written. For example, a 5-int range returns _Dest + 5. The allocator and tag arguments are
    /// not used, and an empty range copies nothing and returns _Dest.
    /// </summary>
    internal static unsafe int* CopyRangeForward(int* _First, int* _Last, int* _Dest, std.IntAllocator* _Al, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag checkedTag)
    {
        int byteCount;
        uint count = (uint)(((byte*)_Last - (byte*)_First) >> 2);
        byteCount = (int)count * 4;
        int* destinationEnd = (int*)((byte*)_Dest + byteCount);
        if (count > 0U)
        {
            memmove_s(_Dest, (uint)byteCount, _First, (uint)byteCount);
        }
        return destinationEnd;
    }
    /// <summary>
    /// Returns the raw pointer held by the iterator slot.
    /// </summary>
    internal static unsafe int* UnwrapIterator(int** _It, std._Unchanged_checked_iterator_base_type_tag baseTypeTag)
    {
        return *_It;
    }
    /// <summary>
    /// Same backward block copy as the other CopyRangeBackward overload, selected here by the
    /// scalar-pointer tag: it returns _Dest minus the element count.
    /// </summary>
    internal static unsafe int* CopyRangeBackward(int* _First, int* _Last, int* _Dest, std.random_access_iterator_tag iteratorCategory, std._Scalar_ptr_iterator_tag scalarTag, std._Range_checked_iterator_tag checkedTag)
    {
        int byteCount;
        int* destinationStart;
        int count = (int)(((byte*)_Last - (byte*)_First) >> 2);
        byteCount = count * 4;
        destinationStart = (int*)((byte*)_Dest - byteCount);
        if (count > 0)
        {
            memmove_s(destinationStart, (uint)byteCount, _First, (uint)byteCount);
        }
        return destinationStart;
    }
    /// <summary>
    /// Returns the tag pointer it was given; the iterator argument is not read.
    /// </summary>
    internal static unsafe std.random_access_iterator_tag* PassThroughTag(std.random_access_iterator_tag* tag, int** iterator)
    {
        return tag;
    }
    /// <summary>
    /// Same fill loop as the three-argument FillRange; the category and checked tags only select
    /// the overload.
    /// </summary>
    internal static unsafe void FillRange(int* _First, uint _Count, int* _Val, std.random_access_iterator_tag iteratorCategory, std._Range_checked_iterator_tag checkedTag)
    {
        int* current;
        uint remaining = _Count;
        current = _First;
        if (0U < _Count)
        {
            do
            {
                *current = *_Val;
                remaining = remaining - 1;
                current = current + 1;
            } while (remaining > 0U);
        }
    }
    /// <summary>
    /// Same forward copy as the tag-taking overload: it returns _Dest plus the element count.
    /// </summary>
    internal static unsafe int* CopyRangeForward(int* _First, int* _Last, int* _Dest, std.IntAllocator* _Al)
    {
        int byteCount;
        uint count = (uint)(((byte*)_Last - (byte*)_First) >> 2);
        byteCount = (int)count * 4;
        int* destinationEnd = (int*)((byte*)_Dest + byteCount);
        if (count > 0U)
        {
            memmove_s(_Dest, (uint)byteCount, _First, (uint)byteCount);
        }
        return destinationEnd;
    }
    /// <summary>
    /// Fills by advancing _First and counting down _Count in place, so the caller's arguments are
    /// the loop state; zero writes nothing.
    /// </summary>
    internal static unsafe void FillRangeChecked(int* _First, uint _Count, int* _Val, std._Range_checked_iterator_tag checkedTag)
    {
        if (0U < _Count)
        {
            do
            {
                *_First = *_Val;
                _Count = (_Count - 1);
                _First = _First + 1;
            } while (_Count > 0U);
        }
    }
    /// <summary>
    /// Forward memmove_s copy for scalar pointers, returning the end of the destination block.
    /// </summary>
    internal static unsafe int* CopyRangeForwardScalar(int* _First, int* _Last, int* _Dest, std.IntAllocator* allocator, std._Scalar_ptr_iterator_tag scalarTag, std._Range_checked_iterator_tag checkedTag)
    {
        int byteCount;
        uint count = (uint)(((byte*)_Last - (byte*)_First) >> 2);
        byteCount = (int)count * 4;
        int* destinationEnd = (int*)((byte*)_Dest + byteCount);
        if (count > 0U)
        {
            memmove_s(_Dest, (uint)byteCount, _First, (uint)byteCount);
        }
        return destinationEnd;
    }
    /// <summary>
    /// Takes the square root in double precision and narrows the result back to float.
    /// </summary>
    internal static float SquareRootSingle(float _X)
    {
        return ((float)(Math.Sqrt(((double)_X))));
    }
    internal static float SquareRoot(float _X)
    {
        return ((float)(Math.Sqrt(((double)_X))));
    }

    /// <summary>
    /// Reads the document pointer stored at offset 84 of the view; every other method here reads
    /// that same slot directly.
    /// </summary>
    internal static unsafe COpto32Doc* GetDocument(COpto32View* view)
    {
        return *(COpto32Doc**)((byte*)view + 84);
    }
    /// <summary>
    /// Allocates 265736 bytes and constructs the view in place. If the constructor throws,
    /// constructed stays false and the finally block frees the raw memory through the unwind
    /// helper, so the buffer does not leak. A failed allocation yields null without calling the
    /// constructor.
    /// </summary>
    internal static unsafe CObject* CreateViewObject()
    {
        COpto32View* memory = (COpto32View*)@new(265736u);
        bool constructed = false;
        COpto32View* result;
        try
        {
            if (memory != null)
            {
                result = ConstructView(memory);
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor(&DeleteBuffer, memory);
            }
        }
        return (CObject*)result;
    }
    internal static unsafe CRuntimeClass* GetOpto32ViewBaseClass()
    {
        return GetScrollViewClass();
    }
    internal static unsafe AFX_MSGMAP* GetMessageMap(COpto32View* view)
    {
        return GetOpto32ViewThisMessageMap();
    }
    internal static unsafe int PreCreateWindow(COpto32View* view, tagCREATESTRUCTA* cs)
    {
        return PreCreateWindowBase((CView*)view, cs);
    }
    internal static unsafe void DiscardIpCommand(COpto32View* view, PackedHandle* ip)
    {
        DestroyHandle(ip);
    }
    internal static unsafe void DiscardCommand(COpto32View* view, PackedHandle* cmd)
    {
        DestroyHandle(cmd);
    }
    /// <summary>
    /// Scales the four CRect ints (left, top, right, bottom) by numerator/denominator using
    /// unsigned division. At zoom 1/2 a left of 100 becomes 50, and at 16/1 a right of 10 becomes
    /// 160.
    /// </summary>
    internal static unsafe void ScaleRect(COpto32View* view, CRect* rect)
    {
        *(int*)rect = (int)((uint)(*(int*)rect * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
        *(int*)((byte*)rect + 4) = (int)((uint)(*(int*)((byte*)rect + 4) * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
        *(int*)((byte*)rect + 8) = (int)((uint)(*(int*)((byte*)rect + 8) * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
        *(int*)((byte*)rect + 12) = (int)((uint)(*(int*)((byte*)view + 263480) * *(int*)((byte*)rect + 12)) / (uint)*(int*)((byte*)view + 263484));
    }
    /// <summary>
    /// Scales both CSize components with the same multiply-then-divide rule as ScaleRect.
    /// </summary>
    internal static unsafe void ScaleSize(COpto32View* view, CSize* size)
    {
        *(int*)size = (int)((uint)(*(int*)size * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
        *(int*)((byte*)size + 4) = (int)((uint)(*(int*)((byte*)size + 4) * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
    }
    /// <summary>
    /// Scales the x and y of a CPoint by the current zoom ratio.
    /// </summary>
    internal static unsafe void ScalePoint(COpto32View* view, CPoint* point)
    {
        *(int*)point = (int)((uint)(*(int*)point * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
        *(int*)((byte*)point + 4) = (int)((uint)(*(int*)((byte*)point + 4) * *(int*)((byte*)view + 263480)) / (uint)*(int*)((byte*)view + 263484));
    }
    /// <summary>
    /// Scales one short by the zoom ratio and truncates the result back to short, so results above
    /// the short range wrap.
    /// </summary>
    internal static unsafe short ScaleValue(COpto32View* view, short value)
    {
        return (short)((uint)(*(int*)((byte*)view + 263480) * value) / (uint)*(int*)((byte*)view + 263484));
    }
    /// <summary>
    /// First pushes the document's display level to the view. When the document state is not 2, the
    /// DIB at document offset 3784 is re-rendered under the document lock, using the value at
    /// offset 12108 and the level, and the whole client area is invalidated with erase. In state 2
    /// only ApplyImageFilter runs, with no lock and no invalidate.
    /// </summary>
    internal static unsafe void RefreshImage(COpto32View* view)
    {
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        SetDisplayLevel(view, *(short*)((byte*)document + 12268));
        if (*(int*)((byte*)document + 12236) != 2)
        {
            LockDocument(document);
            RenderDib((CDib*)((byte*)document + 3784), *(int*)((byte*)document + 12108), *(short*)((byte*)document + 12268));
            UnlockDocument(document);
            InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
        }
        else
        {
            ApplyImageFilter(document);
        }
    }
    /// <summary>
    /// Polls the grabber until its status reads 0 or Escape (virtual key 27) is down. It returns 1
    /// when Escape was seen on the last poll, even if the grabber went idle on that same pass, and
    /// 0 otherwise.
    /// </summary>
    internal static unsafe int WaitForGrabberIdle(COpto32View* view)
    {
        int escapePressed;
        ushort status;
        do
        {
            status = OptoFGrabberGetStatus();
            GetAsyncKeyState(27);
            if (GetAsyncKeyState(27) == 0)
            {
                escapePressed = 0;
            }
            else
            {
                escapePressed = 1;
            }
        } while (status != 0 && escapePressed == 0);
        return escapePressed;
    }
    /// <summary>
    /// Evaluates aire / (sqrt(2π)·sig) · exp(-(x-moy)² / (2·sig²)) + cste, with 6.28318 used for
    /// 2π. At x = moy the exponential is 1, so aire = 10 and sig = 2 give about 1.995 + cste.
    /// </summary>
    internal static unsafe double GaussianValue(COpto32View* view, int x, double aire, double moy, double sig, double cste)
    {
        double offset = x - moy;
        return Math.Exp((-((offset * offset) / (sig * 2 * sig)))) * (aire / (Math.Sqrt(6.28318) * sig)) + cste;
    }
    /// <summary>
    /// Acts only when the document and app exist, the streak camera is linked and the document flag
    /// at 12196 is set. Afterwards it busy-waits 20 ms; the unsigned tick subtraction stays correct
    /// across a GetTickCount wraparound.
    /// </summary>
    internal static unsafe void OpenOrCloseShutter(COpto32View* view, int bOpen)
    {
        COpto32App* app;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        if (document != null && app != null && IsLinked(GetStreakCamera(app)) && *(int*)((byte*)document + 12196) != 0)
        {
            if (bOpen != 0)
            {
                SetShutter(GetStreakCamera(app), 1u);
            }
            else
            {
                SetShutter(GetStreakCamera(app), 0u);
            }
            uint start = GetTickCount();
            while (GetTickCount() - start < 20u)
            {
            }
        }
    }
    /// <summary>
    /// Shows message 247 only when the view is being deactivated, the document flag at 12192 is set
    /// and the document state is 4.
    /// </summary>
    internal static unsafe void WarnOnDeactivate(COpto32View* view, int bActivate)
    {
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null && *(int*)((byte*)document + 12192) != 0 && bActivate == 0 && *(int*)((byte*)document + 12236) == 4)
        {
            AfxMessageBox(247u, 0u, uint.MaxValue);
        }
    }
    internal static unsafe int OnRefreshMessage(COpto32View* view, uint wParam, int lParam)
    {
        RefreshImage(view);
        return 0;
    }
    internal static unsafe void OnBeginPrinting(COpto32View* view, CDC* pDC, CPrintInfo* pInfo)
    {
    }
    internal static unsafe void OnEndPrinting(COpto32View* view, CDC* pDC, CPrintInfo* pInfo)
    {
    }
    /// <summary>
    /// Command IDs 32869 through 32875 map in order to zoom ratios 16/1, 1/1, 1/2, 1/4, 2/1, 4/1
    /// and 8/1. Any other ID returns 0 without touching the zoom or calling ApplyZoom, and a
    /// handled ID returns 1.
    /// </summary>
    internal static unsafe int SetZoomFromMenu(COpto32View* view, uint nID)
    {
        switch ((int)nID - 32869)
        {
            case 0:
                *(int*)((byte*)view + 263480) = 16;
                *(int*)((byte*)view + 263484) = 1;
                break;
            case 1:
                *(int*)((byte*)view + 263480) = 1;
                *(int*)((byte*)view + 263484) = 1;
                break;
            case 2:
                *(int*)((byte*)view + 263480) = 1;
                *(int*)((byte*)view + 263484) = 2;
                break;
            case 3:
                *(int*)((byte*)view + 263480) = 1;
                *(int*)((byte*)view + 263484) = 4;
                break;
            case 4:
                *(int*)((byte*)view + 263480) = 2;
                *(int*)((byte*)view + 263484) = 1;
                break;
            case 5:
                *(int*)((byte*)view + 263480) = 4;
                *(int*)((byte*)view + 263484) = 1;
                break;
            case 6:
                *(int*)((byte*)view + 263480) = 8;
                *(int*)((byte*)view + 263484) = 1;
                break;
            default:
                return 0;
        }
        ApplyZoom(view);
        return 1;
    }
    /// <summary>
    /// Steps the zoom up one level, with 16/1 as the ceiling. A denominator above 1 is halved
    /// first, and only at denominator 1 is the numerator doubled and capped at 16. Starting from
    /// 1/4 the sequence is 1/2, 1/1, 2/1, 4/1, 8/1, 16/1. At 16/1 nothing changes and ApplyZoom is
    /// not called.
    /// </summary>
    internal static unsafe void ZoomIn(COpto32View* view)
    {
        uint newNumerator, doubled, denominator;
        uint numerator = (uint)*(int*)((byte*)view + 263480);
        if (numerator != 16 || *(int*)((byte*)view + 263484) != 1)
        {
            denominator = (uint)*(int*)((byte*)view + 263484);
            if (denominator > 1)
            {
                *(int*)((byte*)view + 263484) = (int)(denominator >> 1);
            }
            else
            {
                doubled = numerator * 2;
                if (doubled < 16)
                {
                    newNumerator = doubled;
                }
                else
                {
                    newNumerator = 16;
                }
                *(int*)((byte*)view + 263480) = (int)newNumerator;
            }
            ApplyZoom(view);
        }
    }
    /// <summary>
    /// Steps the zoom down one level, with 1/4 as the floor. A numerator above 1 is halved first,
    /// then the denominator is doubled and capped at 4, so 4/1 goes to 2/1, 1/1, 1/2, 1/4. Before
    /// changing the zoom, the byte at 264114 is set when the parent frame is not maximized.
    /// </summary>
    internal static unsafe void ZoomOut(COpto32View* view)
    {
        if (*(int*)((byte*)view + 263480) != 1 || *(int*)((byte*)view + 263484) != 4)
        {
            if (IsZoomed(*(int*)((byte*)GetParentFrame((CWnd*)view) + 32)) == 0)
            {
                *(sbyte*)((byte*)view + 264114) = 1;
            }
            uint newDenominator, doubled;
            uint numerator = (uint)*(int*)((byte*)view + 263480);
            if (numerator > 1)
            {
                *(int*)((byte*)view + 263480) = (int)(numerator >> 1);
            }
            else
            {
                doubled = (uint)(*(int*)((byte*)view + 263484) * 2);
                if (doubled < 4)
                {
                    newDenominator = doubled;
                }
                else
                {
                    newDenominator = 4;
                }
                *(int*)((byte*)view + 263484) = (int)newDenominator;
            }
            ApplyZoom(view);
        }
    }
    /// <summary>
    /// Clears the short at document offset 12252, then reapplies the image filter and repaints the
    /// whole client area.
    /// </summary>
    internal static unsafe void ClearSelection(COpto32View* view)
    {
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        *(short*)((byte*)document + 12252) = 0;
        ApplyImageFilter(document);
        InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
    }
    /// <summary>
    /// Lowers the display level by one, clamped at -3. The refresh runs only when the level
    /// actually changed, so at -3 nothing is redrawn.
    /// </summary>
    internal static unsafe void DecrementLevel(COpto32View* view)
    {
        int newLevel, lowered;
        short level;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        level = *(short*)((byte*)document + 12268);
        if (level > -3)
        {
            lowered = level - 1;
            if (-3 > lowered)
            {
                newLevel = -3;
            }
            else
            {
                newLevel = lowered;
            }
            *(short*)((byte*)document + 12268) = (short)newLevel;
            RefreshImage(view);
        }
    }
    /// <summary>
    /// Raises the display level by one, clamped at 14, and refreshes only when it moved.
    /// </summary>
    internal static unsafe void IncrementLevel(COpto32View* view)
    {
        int newLevel, raised;
        short level;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        level = *(short*)((byte*)document + 12268);
        if (level < 14)
        {
            raised = level + 1;
            if (14 < raised)
            {
                newLevel = 14;
            }
            else
            {
                newLevel = raised;
            }
            *(short*)((byte*)document + 12268) = (short)newLevel;
            RefreshImage(view);
        }
    }
    /// <summary>
    /// Frame subtraction is disabled before anything else, even when the start is refused.
    /// Acquisition starts only when the grabber status is 0 and InitializeReadoutMode succeeds.
    /// That call also sets the readout flag at document offset 12232 that picks acquisition mode 0
    /// or 1 below. The view flag at 263564 is cleared here and set again by StopAcquisition. The
    /// document state becomes 1, and the start tick is stored at 263424 after the grab call.
    /// </summary>
    internal static unsafe void StartAcquisition(COpto32View* view)
    {
        COpto32App* app;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        CanSubtractFrames(app, false);
        if (OptoFGrabberGetStatus() == 0 && InitializeReadoutMode(view))
        {
            *(int*)((byte*)view + 263564) = 0;
            SetAcquireState((CAcquireSystemDlg*)((byte*)app + 2080), 1);
            SetAcquisitionActive(app, true);
            *(int*)((byte*)document + 12236) = 1;
            StartAcquisitionTimer(view, 0, 1);
            UpdateDisplay(view);
            int modeValue;
            if (*(int*)((byte*)document + 12232) == 0)
            {
                modeValue = 0;
            }
            else
            {
                modeValue = 1;
            }
            FG_ACQMODE mode = (FG_ACQMODE)modeValue;
            OptoFGrabberSetAcquisitionMode((ushort)mode);
            OptoFGrabberGrab();
            *(int*)((byte*)view + 263424) = (int)GetTickCount();
        }
    }
    /// <summary>
    /// Saves the current short and int settings into the configuration, forces them to 0 and 1
    /// while ApplyDefaultSettings runs, and then reads the saved values back from the
    /// configuration.
    /// </summary>
    internal static unsafe void SaveAcquisitionSettings(COpto32View* view)
    {
        // These reads take the document and app from the same slots as elsewhere, and the settings
        // object comes from GetConfiguration.
        Velsalor.AppConfiguration* configuration;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        COpto32App* app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        configuration = GetConfiguration();
        CanSubtractFrames(app, false);
        *(int*)((byte*)view + 263564) = 0;
        short* subtraction = (short*)((byte*)document + 12184);
        ExchangeShortSetting(configuration, *subtraction);
        int* accumulation = (int*)((byte*)document + 12188);
        ExchangeIntSetting(configuration, *accumulation);
        *subtraction = 0;
        *accumulation = 1;
        ApplyDefaultSettings(view);
        ExchangeShortSetting(configuration, subtraction, (short)0);
        ExchangeIntSetting(configuration, accumulation, 1);
    }
    /// <summary>
    /// Shift (flag 4) is tested before Control (flag 8), so with both held the wheel changes the
    /// display level. Wheel up lowers the level and Control with wheel up zooms in. The base
    /// handler always runs afterwards, so scrolling still happens.
    /// </summary>
    internal static unsafe int OnMouseWheel(COpto32View* view, uint nFlags, short zDelta, CPoint pt)
    {
        if ((nFlags & 4) != 0)
        {
            if (zDelta > 0)
            {
                DecrementLevel(view);
            }
            else
            {
                IncrementLevel(view);
            }
        }
        else if ((nFlags & 8) != 0)
        {
            if (zDelta > 0)
            {
                ZoomIn(view);
            }
            else
            {
                ZoomOut(view);
            }
        }
        return BaseOnMouseWheel((CScrollView*)view, nFlags, zDelta, pt);
    }
    /// <summary>
    /// Puts the document's DIB on the clipboard as CF_DIB (format 8). Nothing is copied when the
    /// DIB handle cannot be created, or when the clipboard cannot be opened (the handle is then
    /// freed). Once SetClipboardData succeeds, the system owns the handle.
    /// </summary>
    internal static unsafe void CopyImageToClipboard(COpto32View* view)
    {
        void* dibHandle = CreateDibHandle((CDib*)((byte*)*(COpto32Doc**)((byte*)view + 84) + 3784));
        if (dibHandle != null)
        {
            if (OpenClipboard(*(int*)((byte*)view + 32)) == 0)
            {
                GlobalFree(dibHandle);
                return;
            }
            EmptyClipboard();
            SetClipboardData(8u, dibHandle);
            CloseClipboard();
        }
    }
    /// <summary>
    /// Starts at this view's parent frame and walks its sibling windows (GetWindow with 2). Each
    /// one that is a child frame counts, this view's own frame included. For each counted frame,
    /// the document of its first child window (GetWindow with 5) gets the ROI slot picked by the
    /// source document's index at 12324. Slots are 24 bytes from offset 12276, so index 1 copies
    /// the block at 12300. The walk stops after 16 updated frames or when no sibling remains.
    /// </summary>
    internal static unsafe void ApplyRoiToAllWindows(COpto32View* view)
    {
        CMDIChildWnd* frame;
        COpto32Doc* targetDocument;
        int updatedCount, roiOffset;
        COpto32Doc* sourceDocument = *(COpto32Doc**)((byte*)view + 84);
        frame = (CMDIChildWnd*)WindowFromHandle(GetParent(*(int*)((byte*)view + 32)));
        updatedCount = 0;
        if (frame != null)
        {
            while (updatedCount < 16)
            {
                if (IsKindOfClass((CObject*)frame, GetChildFrameRuntimeClass()) != 0)
                {
                    targetDocument = *(COpto32Doc**)((byte*)WindowFromHandle(GetWindow(*(int*)((byte*)frame + 32), 5u)) + 84);
                    roiOffset = *(ushort*)((byte*)sourceDocument + 12324) * 24;
                    CopyRoi((Roi*)((byte*)targetDocument + roiOffset + 12276), (Roi*)((byte*)sourceDocument + roiOffset + 12276));
                    UpdateAllViews((CDocument*)targetDocument, 0, 0, 0);
                    UpdateRegions(targetDocument, 0, 0);
                    updatedCount = updatedCount + 1;
                }
                frame = (CMDIChildWnd*)WindowFromHandle(GetWindow(*(int*)((byte*)frame + 32), 2u));
                if (frame == null)
                {
                    break;
                }
            }
        }
    }
    internal static unsafe void NoOpHandler(COpto32View* view)
    {
    }
    internal static unsafe void OnInitialUpdate(COpto32View* view)
    {
        BaseOnInitialUpdate((CWnd*)view);
    }
    internal static unsafe void OnUpdateView(COpto32View* view)
    {
        BaseOnUpdate((CView*)view);
    }
    /// <summary>
    /// Escape (27) stops acquisition, and every character still reaches the default handler.
    /// </summary>
    internal static unsafe void OnChar(COpto32View* view, uint nChar, uint nRepCnt, uint nFlags)
    {
        if (nChar == 27)
        {
            StopAcquisition(view);
        }
        CallDefault((CWnd*)view);
    }
    /// <summary>
    /// Invalidates the whole client area with erase before the base scroll, so the image is redrawn
    /// rather than blitted.
    /// </summary>
    internal static unsafe int ScrollBy(COpto32View* view, CSize sizeScroll, int bDoScroll)
    {
        InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
        return BaseOnScrollBy((CScrollView*)view, sizeScroll, bDoScroll);
    }
    /// <summary>
    /// The base destroy runs first. Each timer is killed only if its id is nonzero, and the id is
    /// then zeroed so a later pass does not kill it again. The first id is a ushort at 264116 and
    /// the second an int at 265184.
    /// </summary>
    internal static unsafe void OnDestroyTimers(COpto32View* view)
    {
        BaseOnDestroy((CView*)view);
        uint secondTimer;
        ushort firstTimer = *(ushort*)((byte*)view + 264116);
        if (firstTimer != 0)
        {
            KillTimer(*(int*)((byte*)view + 32), firstTimer);
            *(short*)((byte*)view + 264116) = 0;
        }
        secondTimer = (uint)*(int*)((byte*)view + 265184);
        if (secondTimer != 0)
        {
            KillTimer(*(int*)((byte*)view + 32), secondTimer);
            *(int*)((byte*)view + 265184) = 0;
        }
    }
    /// <summary>
    /// Thread entry that initialises sockets for this thread and then processes requests in an
    /// endless loop; it never returns.
    /// </summary>
    internal static unsafe uint SocketThreadProc(void* view)
    {
        AfxSocketInit(0);
        while (true)
        {
            ProcessSocketRequests((COpto32View*)view);
        }
    }
    internal static unsafe void RestartAcquisition(COpto32View* view)
    {
        HandleAcquireCommand(view, 0u, 0);
    }


    /// <summary>
    /// Copies only the three bytes at 8..10 and the doubles at 16 and 24. Bytes 0..7 and 11..15 of
    /// target keep their old contents. It returns target so the call can be chained.
    /// </summary>
    internal static unsafe ImageInformation* CopyImageInformation(ImageInformation* target, ImageInformation* source)
    {
        *((byte*)target + 8) = *((byte*)source + 8);
        *((byte*)target + 9) = *((byte*)source + 9);
        *((byte*)target + 10) = *((byte*)source + 10);
        *(double*)((byte*)target + 16) = *(double*)((byte*)source + 16);
        *(double*)((byte*)target + 24) = *(double*)((byte*)source + 24);
        return target;
    }
    internal static unsafe int HandleStepCommand(COpto32View* view, uint wParam, int lParam)
    {
        PerformStep(view);
        return 0;
    }
    /// <summary>
    /// All four stop-command handlers call StopAcquisition and report 0.
    /// </summary>
    internal static unsafe int OnStopCommandOne(COpto32View* view, uint wParam, int lParam)
    {
        StopAcquisition(view);
        return 0;
    }
    internal static unsafe int OnStopCommandTwo(COpto32View* view, uint wParam, int lParam)
    {
        StopAcquisition(view);
        return 0;
    }
    internal static unsafe int OnStopCommandThree(COpto32View* view, uint wParam, int lParam)
    {
        StopAcquisition(view);
        return 0;
    }
    internal static unsafe int OnStopCommandFour(COpto32View* view, uint wParam, int lParam)
    {
        StopAcquisition(view);
        return 0;
    }
    internal static unsafe int OnCommandUpdateDisplay(COpto32View* view, uint wParam, int lParam)
    {
        UpdateDisplay(view);
        return 0;
    }
    /// <summary>
    /// Refreshes the sweep trigger, then stores 1 at document offset 12232 when the readout mode
    /// value equals 1, and 0 otherwise. It returns false, leaving the document untouched, when
    /// either the app or the document is null.
    /// </summary>
    internal static unsafe bool InitializeReadoutMode(COpto32View* view)
    {
        COpto32App* app;
        COpto32Doc* document;
        bool succeeded = true;
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        document = *(COpto32Doc**)((byte*)view + 84);
        if (app != null && document != null)
        {
            RefreshSweepTrigger(app);
            int isReadout = GetReadoutMode(GetReadoutSetup(GetTriggerSetup(app))) == (Velsalor.Configuration.TSReadout.eTM_Readout)1 ? 1 : 0;
            *(int*)((byte*)document + 12232) = isReadout;
        }
        else
        {
            succeeded = false;
        }
        return succeeded;
    }
    /// <summary>
    /// Clears the app's pending state and reports false only when no app is available.
    /// </summary>
    internal static unsafe bool PrepareAppState(COpto32View* view)
    {
        COpto32App* app;
        bool succeeded = true;
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        if (app != null)
        {
            ClearPendingState(app);
        }
        else
        {
            succeeded = false;
        }
        return succeeded;
    }
    /// <summary>
    /// Arms the sweep-unit trigger, with the same null-app rule as PrepareAppState.
    /// </summary>
    internal static unsafe bool PrepareAcquisitionState(COpto32View* view)
    {
        COpto32App* app;
        bool succeeded = true;
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        if (app != null)
        {
            ArmSweepUnitTrigger(app);
        }
        else
        {
            succeeded = false;
        }
        return succeeded;
    }
    /// <summary>
    /// Always passes true as the first flag and the caller's open value as the second.
    /// </summary>
    internal static unsafe bool SetAppOpenState(COpto32View* view, bool open)
    {
        COpto32App* app;
        bool succeeded = true;
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        if (app != null)
        {
            SetOpenState(app, true, open);
        }
        else
        {
            succeeded = false;
        }
        return succeeded;
    }
    internal static unsafe void OnSizeChanged(COpto32View* view, uint nType, int cx, int cy)
    {
        CallDefault((CWnd*)view);
    }
    /// <summary>
    /// The unsigned compare accepts count 1..10 only: count 0 becomes 0xFFFFFFFF and negative
    /// counts become large values, and both return -1. A carriage return (13) resets the int at
    /// offset 300 instead of being appended; other characters are appended to the buffer at offset
    /// 296.
    /// </summary>
    internal static unsafe int HandleCharInput(COpto32View* view, uint character, int count)
    {
        if ((uint)(count - 1) <= 9u)
        {
            if (character == 13)
            {
                *(int*)((byte*)view + 300) = 0;
            }
            else
            {
                AppendChar((PackedHandle*)((byte*)view + 296), (sbyte)character);
            }
            return 0;
        }
        return -1;
    }
    /// <summary>
    /// Stores the flag as one byte at 263468.
    /// </summary>
    internal static unsafe void SetEnabledFlag(COpto32View* view, bool enable)
    {
        *(bool*)((byte*)view + 263468) = enable;
    }
    /// <summary>
    /// Repaints only while the byte at 263469 is zero.
    /// </summary>
    internal static unsafe void RefreshIfNotBusy(COpto32View* view)
    {
        if (*((byte*)view + 263469) == 0)
        {
            InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
        }
    }
    /// <summary>
    /// Virtual keys 37 to 40 are left, up, right and down; every key, handled or not, then goes to
    /// the default handler.
    /// </summary>
    internal static unsafe void OnArrowKey(COpto32View* view, uint nChar, uint nRepCnt, uint nFlags)
    {
        switch (nChar)
        {
            case 37:
                MoveLeft(view);
                break;
            case 38:
                MoveUp(view);
                break;
            case 39:
                MoveRight(view);
                break;
            case 40:
                MoveDown(view);
                break;
        }
        CallDefault((CWnd*)view);
    }
    /// <summary>
    /// Clears the view flag at 3268 and repaints without erase. If the timer flag at 263464 is set,
    /// it kills the timer whose id is at 263572, clears the flag, sets 263568 to 1 and clears
    /// 263412. The grabber is stopped only in document states 1, 3 or 4 with the flag at 17788 set,
    /// and the state then returns to 0. The method returns false on every path.
    /// </summary>
    internal static unsafe bool StopAcquisition(COpto32View* view)
    {
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        int state;
        COpto32App* app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        if (document != null && app != null)
        {
            if (*(int*)((byte*)view + 3268) != 0)
            {
                *(int*)((byte*)view + 3268) = 0;
                InvalidateRect(*(int*)((byte*)view + 32), 0, 0);
            }
            if (*(int*)((byte*)view + 263464) != 0)
            {
                KillTimer(*(int*)((byte*)view + 32), (uint)*(int*)((byte*)view + 263572));
                *(int*)((byte*)view + 263464) = 0;
                *(int*)((byte*)view + 263568) = 1;
                *(int*)((byte*)view + 263412) = 0;
            }
            state = *(int*)((byte*)document + 12236);
            if (state == 1 || state == 3 || state == 4)
            {
                if (*(int*)((byte*)document + 17788) != 0)
                {
                    COpto32App* currentApp = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
                    *(int*)((byte*)view + 263564) = 1;
                    OptoFGrabberStop();
                    *(int*)((byte*)document + 12236) = 0;
                    SetAcquisitionActive(currentApp, false);
                    PrepareAppState(view);
                    OnAcquisitionStopped(document);
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Returns 1 when the view flag at 3352 is zero and the document state is not 2, and 0 when
    /// there is no document.
    /// </summary>
    internal static unsafe int CanStartAcquisition(COpto32View* view)
    {
        int result = 0;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            if (*(int*)((byte*)view + 3352) == 0 && *(int*)((byte*)document + 12236) != 2)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }
    /// <summary>
    /// Requires a linked grabber and a zero view flag at 3352.
    /// </summary>
    internal static unsafe int IsGrabberLinked(COpto32View* view)
    {
        int result;
        if (OptoFGrabberLinked() != 0 && *(int*)((byte*)view + 3352) == 0)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    /// <summary>
    /// Same test as IsIdleState: 1 exactly when the view flag at 3352 is zero.
    /// </summary>
    internal static unsafe int IsNotBusy(COpto32View* view)
    {
        return *(int*)((byte*)view + 3352) == 0 ? 1 : 0;
    }
    /// <summary>
    /// IsDocumentIdle, IsDocumentReady, IsDocumentCapturable and IsDocumentUsable give the same
    /// answer: 1 when a document exists and its state is not 2.
    /// </summary>
    internal static unsafe int IsDocumentIdle(COpto32View* view)
    {
        COpto32Doc* document;
        int result = 0;
        document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            int available;
            if (*(int*)((byte*)document + 12236) == 2)
            {
                available = 0;
            }
            else
            {
                available = 1;
            }
            result = available;
        }
        return result;
    }
    internal static unsafe int IsDocumentReady(COpto32View* view)
    {
        COpto32Doc* document;
        int result = 0;
        document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            int available;
            if (*(int*)((byte*)document + 12236) == 2)
            {
                available = 0;
            }
            else
            {
                available = 1;
            }
            result = available;
        }
        return result;
    }
    /// <summary>
    /// Allowed only with a linked grabber, the document flag at 17788 set, document state 0 and a
    /// zero view flag at 3352.
    /// </summary>
    internal static unsafe int CanResumeAcquisition(COpto32View* view)
    {
        COpto32Doc* document;
        int result = 0;
        document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            if (OptoFGrabberLinked() != 0 &&
                *(int*)((byte*)document + 17788) != 0 &&
                *(int*)((byte*)document + 12236) == 0 &&
                *(int*)((byte*)view + 3352) == 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }
    /// <summary>
    /// Requires the document flag at 17716 and a zero view flag at 3352.
    /// </summary>
    internal static unsafe int CanProcessImage(COpto32View* view)
    {
        int result = 0;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            if (*(int*)((byte*)document + 17716) != 0 && *(int*)((byte*)view + 3352) == 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }
    /// <summary>
    /// A channel qualifies when its bit is set in the flags at app offset 1492 and its count is at
    /// least 16. With flags 2 and a count of 16 at 1538, the second channel qualifies. The command
    /// also needs the document state to be neither 3 nor 4, the flag at 17736 set and a zero view
    /// flag at 3352.
    /// </summary>
    internal static unsafe int CanEnableSubsampling(COpto32View* view)
    {
        COpto32App* app;
        COpto32Doc* document;
        int result = 0;
        document = *(COpto32Doc**)((byte*)view + 84);
        app = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
        if (document != null && app != null)
        {
            int state, secondChannel, firstChannel;
            ushort channelFlags = *(ushort*)((byte*)app + 1492);
            if ((channelFlags & 1) != 0 && *(ushort*)((byte*)app + 1536) >= 16)
            {
                firstChannel = 1;
            }
            else
            {
                firstChannel = 0;
            }
            if ((channelFlags & 2) != 0 && *(ushort*)((byte*)app + 1538) >= 16)
            {
                secondChannel = 1;
            }
            else
            {
                secondChannel = 0;
            }
            state = *(int*)((byte*)document + 12236);
            if (state != 3 && state != 4 &&
                *(int*)((byte*)document + 17736) != 0 &&
                (firstChannel != 0 || secondChannel != 0) &&
                *(int*)((byte*)view + 3352) == 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }
    internal static unsafe int IsIdleState(COpto32View* view)
    {
        return *(int*)((byte*)view + 3352) == 0 ? 1 : 0;
    }
    /// <summary>
    /// Like CanResumeAcquisition but without the state check, and it also requires the timer flag
    /// at 263464 to be clear; StopAcquisition clears that flag.
    /// </summary>
    internal static unsafe int CanStartGrab(COpto32View* view)
    {
        int result = 0;
        COpto32Doc* document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            if (OptoFGrabberLinked() != 0 && *(int*)((byte*)document + 17788) != 0 && *(int*)((byte*)view + 3352) == 0 && *(int*)((byte*)view + 263464) == 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }
    internal static unsafe int IsDocumentCapturable(COpto32View* view)
    {
        COpto32Doc* document;
        int result = 0;
        document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            int available;
            if (*(int*)((byte*)document + 12236) == 2)
            {
                available = 0;
            }
            else
            {
                available = 1;
            }
            result = available;
        }
        return result;
    }
    internal static unsafe int IsDocumentUsable(COpto32View* view)
    {
        COpto32Doc* document;
        int result = 0;
        document = *(COpto32Doc**)((byte*)view + 84);
        if (document != null)
        {
            int available;
            if (*(int*)((byte*)document + 12236) == 2)
            {
                available = 0;
            }
            else
            {
                available = 1;
            }
            result = available;
        }
        return result;
    }
    /// <summary>
    /// Maps upper-case character codes to commands, each run only when its matching Can or Is check
    /// returns nonzero. Keys not listed fall through and do nothing, and the default handler is not
    /// called.
    /// </summary>
    internal static unsafe void DispatchKeyCommand(COpto32View* view, uint nChar, uint nRepCnt, uint nFlags)
    {
        COpto32App* sweepApp;
        COpto32Doc* documentV;
        COpto32App* preferencesApp;
        COpto32Doc* documentI;
        switch (nChar)
        {
            case 'A':
                if (CanStartAcquisition(view) != 0)
                {
                    COpto32Doc* documentA = *(COpto32Doc**)((byte*)view + 84);
                    if (documentA != null)
                    {
                        AccumulateFrames(documentA);
                    }
                }
                break;
            case 'C':
                if (IsNotBusy(view) != 0)
                {
                    CalibrateView(view);
                }
                break;
            case 'D':
                if (CanEnableSubsampling(view) != 0)
                {
                    ToggleSubsampling(view);
                }
                break;
            case 'E':
                if (IsGrabberLinked(view) != 0)
                {
                    OpenGrabberSettings(view);
                }
                break;
            case 'F':
                if (IsDocumentReady(view) != 0)
                {
                    FitToWindow(view);
                }
                break;
            case 'G':
                if (CanResumeAcquisition(view) != 0)
                {
                    ResumeAcquisition(view);
                }
                break;
            case 'H':
                COpto32Doc* documentH = *(COpto32Doc**)((byte*)view + 84);
                if (documentH != null)
                {
                    OpenHProfileWindow(documentH);
                }
                break;
            case 'I':
                documentI = *(COpto32Doc**)((byte*)view + 84);
                if (documentI != null)
                {
                    ShowImageInfo(documentI);
                }
                break;
            case 'J':
                if (CanProcessImage(view) != 0)
                {
                    OpenSetupCorrection(view);
                }
                break;
            case 'M':
                if (IsDocumentCapturable(view) != 0)
                {
                    CaptureImage(view);
                }
                break;
            // The sweep settings open only when an app exists and reports a sweep unit as
            // available.
            case 'N':
                sweepApp = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
                if (sweepApp != null && IsSweepUnitAvailable(sweepApp) != 0)
                {
                    ShowSweepSettings(sweepApp);
                }
                break;
            case 'O':
                if (IsDocumentIdle(view) != 0)
                {
                    OpenColorDialog(view);
                }
                break;
            case 'P':
                preferencesApp = *(COpto32App**)((byte*)AfxGetModuleState() + 4);
                if (preferencesApp != null)
                {
                    ShowPixelSizeForm(preferencesApp);
                }
                break;
            case 'Q':
                if (CanRestartAcquisition(view) != 0)
                {
                    RestartAcquisition(view);
                }
                break;
            case 'S':
                if (CanStartGrab(view) != 0)
                {
                    StartGrab(view);
                }
                break;
            case 'T':
                if (IsIdleState(view) != 0)
                {
                    ResendTriggerSetup(view);
                }
                break;
            case 'U':
                if (IsDocumentUsable(view) != 0)
                {
                    UpdateUnits(view);
                }
                break;
            case 'V':
                documentV = *(COpto32Doc**)((byte*)view + 84);
                if (documentV != null)
                {
                    OpenVProfileWindow(documentV);
                }
                break;
        }
    }
}
