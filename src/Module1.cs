/*
 * Thin wrappers that forward to Win32, MFC or C runtime calls, most through the window handle
 * (m_hWnd) or device-context handle held in the wrapped object. Three groups carry real logic.
 * Acquisition-dialog helpers bind the dialog's controls and enable or disable them from the
 * m_bAcquire flag. Calibration helpers keep a record that turns pixel coordinates into values by
 * one of several mapping types, including a vertex table of up to 256 points. String-buffer
 * helpers keep a data pointer in the buffer's first slot, aimed either at inline storage right
 * after it or at malloc'd memory; a Prepare or Init call must come before reading the data, and a
 * Release call after. The only shared state is the lazily created appConfiguration.
 */
using System;
using System.Runtime.InteropServices;

internal static unsafe partial class Module1
{
    internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        return SendMessageA(hWnd, Msg, wParam, lParam);
    }

    /// <summary>
    /// The tag argument is never read; the result is the same stored pointer IteratorCurrent
    /// returns.
    /// </summary>
    internal static unsafe GridPoint* IteratorValue(PointIterator* _It,
        std._Different_checked_iterator_base_type_tag tag)
    {
        return _It->_Ptr;
    }

    internal static unsafe GridPoint* IteratorCurrent(PointIterator* self)
    {
        return self->_Ptr;
    }

    internal static unsafe int DoModalTemplate(CDialog* self, uint nIDTemplate, CWnd* pParentWnd)
    {
        // Narrowing to 16 bits drops the upper bits of the template id, so 65537 reaches the
        // ushort overload as 1.
        return DoModalTemplate(self, (ushort)nIDTemplate, pParentWnd);
    }

    /// <summary>
    /// Frees nothing. It pairs with AllocateAt, which hands back the given address without
    /// reserving memory, so the caller keeps ownership of that block.
    /// </summary>
    internal static unsafe void delete(void* p, void* x)
    {
    }

    internal static unsafe void* AllocateAt(uint size, void* p)
    {
        return p;
    }

    internal static unsafe CWinApp* AfxGetApp()
    {
        // Reads the current application pointer from the module state on every call instead of
        // caching it.
        return AfxGetModuleState()->m_pCurrentWinApp;
    }

    internal static unsafe CPoint* PointIdentity(CPoint* self)
    {
        return self;
    }

    internal static unsafe void GetWindowBounds(CWnd* self, tagRECT* lpRect)
    {
        GetWindowRect(self->m_hWnd, lpRect);
    }

    internal static unsafe int GetCurSel(CComboBox* self)
    {
        return SendMessageA(self->m_hWnd, 327u, 0u, 0);
    }

    internal static unsafe int EnableArrows(CScrollBar* self, uint nArrowFlags)
    {
        return EnableScrollBar(self->m_hWnd, 2u, nArrowFlags);
    }

    internal static unsafe int RectWidth(CRect* self)
    {
        // The difference is not normalized, so a rectangle with left 10 and right 4 gives -6.
        // RectHeight behaves the same way for top and bottom.
        return self->right - self->left;
    }

    internal static unsafe int RectHeight(CRect* self)
    {
        return self->bottom - self->top;
    }

    internal static unsafe int PatternBlt(CDC* self, int x, int y, int nWidth, int nHeight, uint dwRop)
    {
        return PatBlt(self->m_hDC, x, y, nWidth, nHeight, dwRop);
    }

    internal static unsafe CRect* RectIdentity(CRect* self)
    {
        // Returns the same address, not a copy, so writes through the result change the original
        // rectangle.
        return self;
    }

    /// <summary>
    /// AssertValidObject, SerializeObject, ResetObject, DumpObject and DoDataExchange all have
    /// empty bodies, so calls to them do nothing.
    /// </summary>
    internal static unsafe void AssertValidObject(CObject* self)
    {
    }

    internal static unsafe void InvalidateWindow(CWnd* self, int bErase)
    {
        // A null rectangle invalidates the whole client area.
        InvalidateRect(self->m_hWnd, null, bErase);
    }

    internal static unsafe void SetCheck(CButton* self, int nCheck)
    {
        // The cast sends a negative nCheck as a large unsigned value; -1 becomes 4294967295.
        SendMessageA(self->m_hWnd, 241u, (uint)nCheck, 0);
    }

    internal static unsafe int SetCurSel(CComboBox* self, int nSelect)
    {
        return SendMessageA(self->m_hWnd, 334u, (uint)nSelect, 0);
    }

    internal static unsafe int GetCheck(CButton* self)
    {
        return SendMessageA(self->m_hWnd, 240u, 0u, 0);
    }

    internal static unsafe void SerializeObject(CObject* self, CArchive* ar)
    {
    }

    internal static unsafe void ResetObject(CObject* self)
    {
    }

    internal static unsafe void DumpObject(CObject* self, CDumpContext* dc)
    {
    }

    internal static unsafe void DoDataExchange(CWnd* self, CDataExchange* pDX)
    {
    }

    internal static unsafe void DisableWindow(CWnd* self)
    {
        EnableWindow(self->m_hWnd, 0);
    }

    internal static unsafe void EnableWindowInput(CWnd* self)
    {
        EnableWindow(self->m_hWnd, 1);
    }

    internal static unsafe int IsMinimized(CWnd* self)
    {
        return IsIconic(self->m_hWnd);
    }

    internal static unsafe void RefreshControls(CAcquireSystemDlg* self)
    {
        // The cast treats the dialog as a CWnd, which requires CAcquireSystemDlg to begin with the
        // CWnd layout.
        UpdateWindowControls((CWnd*)self);
    }

    internal static unsafe void DoAcquireDataExchange(CAcquireSystemDlg* self, CDataExchange* pDX)
    {
        // Binds 25 control members to their dialog item ids. Items 1432 and 1423, which
        // UpdateControlStates enables, are not bound here and are looked up by id on each call
        // instead.
        DDX_Control(pDX, 1019, (CWnd*)&self->m_ctrlTextAcquire);
        DDX_Control(pDX, 1575, (CWnd*)&self->m_ctrlCoadding);
        DDX_Control(pDX, 1574, (CWnd*)&self->m_ctrlDuration);
        DDX_Control(pDX, 1058, (CWnd*)&self->m_ctrlCombineY);
        DDX_Control(pDX, 1057, (CWnd*)&self->m_ctrlCombineX);
        DDX_Control(pDX, 1056, (CWnd*)&self->m_ctrlSubFaktRight);
        DDX_Control(pDX, 1055, (CWnd*)&self->m_ctrlSubFaktLeft);
        DDX_Control(pDX, 1325, (CWnd*)&self->m_ctrlLED);
        DDX_Control(pDX, 1347, (CWnd*)&self->m_ctrlLED2);
        DDX_Control(pDX, 1053, (CWnd*)&self->m_ctrlLevel);
        DDX_Control(pDX, 1052, (CWnd*)&self->m_ctrlIntTime);
        DDX_Control(pDX, 1571, (CWnd*)&self->m_ctrlROIy0);
        DDX_Control(pDX, 1089, (CWnd*)&self->m_ctrlROIy1);
        DDX_Control(pDX, 1583, (CWnd*)&self->m_ctrlROIx0);
        DDX_Control(pDX, 1581, (CWnd*)&self->m_ctrlROIx1);
        DDX_Control(pDX, 1579, (CWnd*)&self->m_ctrlEPol);
        DDX_Control(pDX, 1411, (CWnd*)&self->m_ctrlTVMode);
        DDX_Control(pDX, 1409, (CWnd*)&self->m_ctrlTVShutter);
        DDX_Control(pDX, 1032, (CWnd*)&self->m_ctrlSensor);
        DDX_Control(pDX, 1374, (CWnd*)&self->m_ctrlSyncOut);
        DDX_Control(pDX, 1030, (CWnd*)&self->m_ctrlProfil);
        DDX_Control(pDX, 1355, (CWnd*)&self->m_ctrlCD);
        DDX_Control(pDX, 1589, (CWnd*)&self->m_ctrlColorFilter);
        DDX_Control(pDX, 1437, (CWnd*)&self->m_ctrlBitPerPixel);
        DDX_Control(pDX, 1438, (CWnd*)&self->m_ctrlCam);
    }

    internal static unsafe AFX_MSGMAP* GetAcquireMessageMap(CAcquireSystemDlg* self)
    {
        return GetAcquireThisMessageMap();
    }

    internal static unsafe void SetAcquireState(CAcquireSystemDlg* self, int bAcquire)
    {
        // Without a live window the new flag is dropped rather than stored, so a state set before
        // the dialog is created is lost.
        if (self != null && self->m_hWnd != null)
        {
            self->m_bAcquire = bAcquire;
            UpdateControlStates(self);
        }
    }

    internal static unsafe void UpdateControlStates(CAcquireSystemDlg* self)
    {
        // Any nonzero m_bAcquire disables the control, and only 0 enables it. The same rule
        // applies to every control this method touches.
        EnableWindow((CWnd*)&self->m_ctrlSubFaktLeft, self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow((CWnd*)&self->m_ctrlSubFaktRight, self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow((CWnd*)&self->m_ctrlCombineX, self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow((CWnd*)&self->m_ctrlCombineY, self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow((CWnd*)&self->m_ctrlLED, self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow((CWnd*)&self->m_ctrlIntTime, self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow((CWnd*)&self->m_ctrlLevel, self->m_bAcquire == 0 ? 1 : 0);
        // While configMode is 2, this sends the Level control the same message number DeleteString
        // uses, with 5 as wParam. It does so on every call, not only when the acquire state
        // changes.
        if (self->configMode == 2)
        {
            SendMessageA(self->m_ctrlLevel.m_hWnd, 324u, 5u, 0);
        }

        EnableWindow(GetDlgItem((CWnd*)self, 1432), self->m_bAcquire == 0 ? 1 : 0);
        EnableWindow(GetDlgItem((CWnd*)self, 1423), self->m_bAcquire == 0 ? 1 : 0);
    }

    internal static unsafe void OnEraseBkgnd(CAcquireSystemDlg* self, int bErase)
    {
    }

    internal static unsafe void InitProgress(CAcquireSystemDlg* self)
    {
        // InitProgress passes 5 and ResetProgress passes 0 to ShowWindow for the same text
        // control; ResetProgress resets the acquire view before hiding it.
        ShowWindow((CWnd*)&self->m_ctrlTextAcquire, 5);
    }

    internal static unsafe void OnTimer(CAcquireSystemDlg* self, uint nIDEvent)
    {
        // Status is polled only while a grabber is linked. It is stored in m_Status first so that
        // ShowCameraStatus can read it.
        if (OptoFGrabberLinked() != 0)
        {
            OptoFGrabberGetCameraStatus(&self->m_Status);
            ShowCameraStatus(self, 0);
        }

        // Default handling runs whether or not a grabber is linked, and always after the status
        // update.
        CallDefault((CWnd*)self);
    }

    internal static unsafe void ResetProgress(CAcquireSystemDlg* self)
    {
        ResetAcquireView(self);
        ShowWindow((CWnd*)&self->m_ctrlTextAcquire, 0);
    }

    internal static unsafe void CloseDialog(CAcquireSystemDlg* self)
    {
        CancelDialog((CDialog*)self);
    }

    internal static unsafe int CopyString(CharBuffer* _Dest, sbyte* _Source)
    {
        // The capacity is fixed at 512 bytes, so _Dest must really be that large. The longest
        // source that fits is 511 characters plus its terminator.
        return strcpy_s((sbyte*)_Dest, 512u, _Source);
    }

    internal static unsafe void SetSelection(CEdit* self, int nStartChar, int nEndChar, int bNoScroll)
    {
        // The selection is set first so that the follow-up message, sent only when bNoScroll is 0,
        // acts on the new selection.
        SendMessageA(self->m_hWnd, 177u, (uint)nStartChar, nEndChar);
        if (bNoScroll == 0)
        {
            SendMessageA(self->m_hWnd, 183u, 0u, 0);
        }
    }

    internal static unsafe void OnTimerTick(CWnd* self, uint nIDEvent)
    {
        // The timer id is ignored; only default handling runs.
        CallDefault(self);
    }

    internal static unsafe void SetTextLimit(CEdit* self, uint nMax)
    {
        SendMessageA(self->m_hWnd, 197u, nMax, 0);
    }

    internal static unsafe HICON__* LoadAppIcon(CWinApp* self, uint nIDResource)
    {
        // The same 16-bit id both locates the module holding the resource and is passed to
        // LoadIconA as the resource identifier. self is never read.
        var resourceId = (ushort)nIDResource;
        return LoadIconA(AfxFindResourceHandle(resourceId, 14), resourceId);
    }

    internal static unsafe HICON__* SetButtonIcon(CButton* self, HICON__* hIcon)
    {
        return (HICON__*)SendMessageA(self->m_hWnd, 247u, 1u, hIcon);
    }

    internal static unsafe int ReleaseWindowDC(CWnd* self, CDC* pDC)
    {
        // Counterpart to GetDeviceContext: it hands back the handle in pDC for this window.
        return ReleaseDC(self->m_hWnd, pDC->m_hDC);
    }

    internal static unsafe int DrawRectangle(CDC* self, tagRECT* lpRect)
    {
        // Unpacks the RECT into the four-coordinate form that Rectangle takes.
        return Rectangle(self->m_hDC, lpRect->left, lpRect->top, lpRect->right, lpRect->bottom);
    }

    internal static unsafe tagRECT* RectAsNative(CRect* self)
    {
        // A pointer reinterpretation, not a copy, which relies on CRect sharing tagRECT's layout.
        return (tagRECT*)self;
    }

    internal static unsafe CBrush* BrushFromHandle(HBRUSH__* hBrush)
    {
        return (CBrush*)GdiObjectFromHandle(hBrush);
    }

    internal static unsafe void* GdiObjectHandle(CGdiObject* self)
    {
        // A null object yields a null handle instead of a dereference.
        return self == null ? null : self->m_hObject;
    }

    internal static unsafe void FillRectangle(CDC* self, tagRECT* lpRect, CBrush* pBrush)
    {
        void* brushHandle;
        // A null brush reaches FillRect as a null handle.
        if (pBrush == null)
        {
            brushHandle = null;
        }
        else
        {
            brushHandle = pBrush->m_hObject;
        }

        FillRect(self->m_hDC, lpRect, (HBRUSH__*)brushHandle);
    }

    internal static unsafe void GetClientBounds(CWnd* self, tagRECT* lpRect)
    {
        GetClientRect(self->m_hWnd, lpRect);
    }

    internal static unsafe CDC* GetDeviceContext(CWnd* self)
    {
        // Wraps the handle from GetDC; ReleaseWindowDC should later return that same handle for
        // this window.
        return DeviceContextFromHandle(GetDC(self->m_hWnd));
    }

    internal static unsafe int CreateSolid(CBrush* self, uint crColor)
    {
        // The new brush handle is attached to this object, and the result of the attach is
        // returned.
        return AttachGdiObject((CGdiObject*)self, CreateSolidBrush(crColor));
    }

    internal static unsafe CObject* ObjectIdentity(CObject* self)
    {
        return self;
    }

    internal static unsafe void* AllocateMemory(uint nSize)
    {
        return @new(nSize);
    }

    internal static unsafe int FindStringExact(CComboBox* self, int nIndexStart, sbyte* lpszFind)
    {
        // nIndexStart travels as wParam, so -1 arrives as 4294967295.
        return SendMessageA(self->m_hWnd, 344u, (uint)nIndexStart, lpszFind);
    }

    internal static unsafe int AddString(CComboBox* self, sbyte* lpszString)
    {
        return SendMessageA(self->m_hWnd, 323u, 0u, lpszString);
    }

    internal static unsafe void ResetContent(CComboBox* self)
    {
        SendMessageA(self->m_hWnd, 331u, 0u, 0);
    }

    /// <summary>
    /// UpdateControlStates sends this same message number to the Level control.
    /// </summary>
    internal static unsafe int DeleteString(CComboBox* self, uint nIndex)
    {
        return SendMessageA(self->m_hWnd, 324u, nIndex, 0);
    }

    internal static unsafe CPoint* SetPoint(CPoint* self, int initX, int initY)
    {
        self->x = initX;
        self->y = initY;
        // Returning self lets callers chain the call.
        return self;
    }

    internal static unsafe void DeleteBuffer(void* p)
    {
        delete(p);
    }

    internal static unsafe Velsalor.AppConfiguration* GetConfiguration()
    {
        if (appConfiguration == null)
        {
            var memory = (Velsalor.AppConfiguration*)@new(32u);
            var constructed = false;
            Velsalor.AppConfiguration* configuration;
            try
            {
                if (memory != null)
                {
                    configuration = ConstructConfiguration(memory);
                    constructed = true;
                }
                else
                {
                    configuration = null;
                    constructed = true;
                }
            }
            finally
            {
                // constructed stays false only if ConstructConfiguration throws; then the block is
                // freed before the exception propagates.
                if (!constructed)
                {
                    delete(memory);
                }
            }

            // When allocation returned null, null is stored here, so the next call tries to create
            // the configuration again.
            appConfiguration = configuration;
        }

        return appConfiguration;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsConfigurationCreated()
    {
        // Reports whether the configuration exists without creating it, unlike GetConfiguration.
        if (appConfiguration == null)
        {
            return false;
        }

        return true;
    }

    internal static unsafe HWND__* WindowHandle(CWnd* self)
    {
        // Null-safe: a null window gives a null handle.
        return (self == null ? null : self->m_hWnd);
    }

    internal static unsafe void InitArithmeticDialog(CArithmeticDlg* self)
    {
        InitDialogBase((CDialog*)self);
    }

    internal static unsafe void DoArithmeticDataExchange(CArithmeticDlg* self, CDataExchange* pDX)
    {
    }

    internal static unsafe AFX_MSGMAP* GetArithmeticMessageMap(CArithmeticDlg* self)
    {
        return GetArithmeticThisMessageMap();
    }

    internal static unsafe CWnd* GetRelatedWindow(CWnd* self, uint nCmd)
    {
        // The handle GetWindow returns is wrapped through WindowFromHandle, and nCmd is passed
        // through unchanged.
        return WindowFromHandle(GetWindow(self->m_hWnd, nCmd));
    }

    internal static unsafe void SetType(CCalibration* self, short type)
    {
        self->type = type;
    }

    /// <summary>
    /// Resets to identity mapping type 0. The vertex table is left as the two points (0,0) and
    /// (1,1). Optical parameters, beta, focus and the useImageSize and useTrigger flags are not
    /// changed.
    /// </summary>
    internal static unsafe void ResetCalibration(CCalibration* self)
    {
        self->type = 0;
        self->index = 0;
        self->value = 0;
        self->slope = 1;
        self->numVertCoord = 2;
        int i;
        short* coordSlot;
        double* valueSlot;
        // Zeroes all 256 slots of both arrays, not just the used ones, by walking two pointers in
        // step.
        for (coordSlot = self->vertCoordX, valueSlot = self->vertCoordV, i = 256; i > 0; i--, coordSlot++, valueSlot++)
        {
            *coordSlot = 0;
            *valueSlot = 0;
        }
        self->vertCoordX[1] = 1;
        self->vertCoordV[1] = (double)(1);

        EmptyText((TextBuffer*)&self->mathFunc);
    }

    /// <summary>
    /// Copies every field, including all 256 vertex slots whatever numVertCoord is, and returns
    /// self so the call can be chained.
    /// </summary>
    internal static unsafe CCalibration* CopyCalibration(CCalibration* self, CCalibration* src)
    {
        self->type = src->type;
        self->index = src->index;
        self->value = src->value;
        self->slope = src->slope;
        self->beta = src->beta;
        self->grooveDensity = src->grooveDensity;
        self->mag = src->mag;
        self->pixelsize = src->pixelsize;
        self->centerPixel = src->centerPixel;
        self->centerWavelength = src->centerWavelength;
        self->focus = src->focus;
        self->useImageSize = src->useImageSize;
        self->useTrigger = src->useTrigger;
        self->numVertCoord = src->numVertCoord;

        for (int i = 0; i < 256; i++)
        {
            self->vertCoordX[i] = src->vertCoordX[i];
            self->vertCoordV[i] = src->vertCoordV[i];
        }
        AssignString(&self->mathFunc, &src->mathFunc);

        return self;
    }

    internal static unsafe double PixelToValue(CCalibration* self, short coord)
    {
        // Widens the short coordinate and defers to the double overload.
        return PixelToValue(self, (double)coord);
    }

    /// <summary>
    /// Maps a pixel coordinate to a value by type: 0 returns it unchanged, 1 is linear, 2
    /// interpolates through the vertex table, 3 uses the grating formula and 4 scales by pixel
    /// size. Any other type gives 0.
    /// </summary>
    internal static unsafe double PixelToValue(CCalibration* self, double coord)
    {
        double result = 0;
        switch (self->type)
        {
            case 0:
                result = coord;
                break;
            case 1:
                // Linear around a reference pixel. With index 100, value 500 and slope 2, coord
                // 110 gives (110-100)*2+500 = 520.
                result = (coord - self->index) * self->slope + self->value;
                break;
            case 2:
                {
                    // Searching index of the sample in the interval
                    int i;
                    bool found = false;
                    int count = self->numVertCoord;
                    // Takes the first interval that contains coord, scanning the points in stored
                    // order, so the points are expected in ascending order.
                    for (i = 0; i < count - 1; i++)
                    {
                        if (self->vertCoordX[i] <= coord && self->vertCoordX[i + 1] >= coord)
                        {
                            found = true;
                            break;
                        }
                    }

                    // if not found index is position of either left or right boundary
                    if (!found)
                    {
                        // Outside the table the end segment is extrapolated. With points (0,0) and
                        // (10,100), coord -5 uses segment 0 and gives -50.
                        if (coord < self->vertCoordX[0])
                        {
                            i = 0;
                        }
                        else if (coord > self->vertCoordX[count - 1])
                        {
                            i = count - 2;
                        }
                    }

                    short right = self->vertCoordX[i + 1];
                    short left = self->vertCoordX[i];
                    // Equal neighbouring coordinates would make the divisor zero, so the left
                    // value is returned instead.
                    result = (right != left)
                        ? (self->vertCoordV[i + 1] - self->vertCoordV[i]) / (right - left) * (coord - left) + self->vertCoordV[i]
                        : self->vertCoordV[i];
                }
                break;
            case 3:
                // Adds beta to the angle atan((coord-centerPixel)*pixelsize/1000/focus), subtracts
                // sin(beta) from its sine, and scales the difference by 1000000/grooveDensity and
                // mag before adding centerWavelength. The result is truncated toward zero at two
                // decimals. At coord equal to centerPixel the sines cancel, so 532.129 comes out
                // as 532.12.
                result = (int)(((Math.Sin(Math.Atan((coord - self->centerPixel) * (self->pixelsize / 1000.0) / self->focus) + self->beta) -
                                 Math.Sin(self->beta)) * (1000000.0 / self->grooveDensity) * self->mag + self->centerWavelength) * 100) / 100.0;
                break;
            case 4:
                // With pixelsize 6.5, coord 100 gives 0.65.
                result = self->pixelsize / 1000.0 * coord;
                break;
        }
        return result;
    }

    /// <summary>
    /// Inverts only types 0, 1 and 4; types 2 and 3 and unknown types return 0. The int cast
    /// truncates toward zero, so 109.9 becomes 109.
    /// </summary>
    internal static unsafe int ValueToPixel(CCalibration* self, double value)
    {
        switch (self->type)
        {
            case 0:
                return (int)value;
            case 1:
                return (int)((value - self->value) / self->slope + self->index);
            case 4:
                return (int)(value / (self->pixelsize / 1000.0));
            default:
                return 0;
        }
    }

    internal static unsafe PackedHandle* GetMathFunction(CCalibration* self)
    {
        // Returns the field's own address, so writes through the result change this calibration.
        return (PackedHandle*)&self->mathFunc;
    }

    internal static unsafe void GetLinearParams(CCalibration* self, short* pixel, double* value, double* slope)
    {
        *pixel = self->index;
        *value = self->value;
        *slope = self->slope;
    }

    internal static unsafe void SetLinearParams(CCalibration* self, short pixel, double value, double slope)
    {
        self->index = pixel;
        self->value = value;
        self->slope = slope;
    }

    internal static unsafe int GetPointAt(CCalibration* self, short index, short* coord, double* value)
    {
        // Bounds are checked against numVertCoord, not the 256 slots. On failure the outputs are
        // left untouched.
        if (index < 0 || index >= self->numVertCoord)
        {
            return 0;
        }

        *coord = self->vertCoordX[index];
        *value = self->vertCoordV[index];
        return 1;
    }

    internal static unsafe int SetPointAt(CCalibration* self, short index, short coord, double value)
    {
        // Cannot grow the table; only AddPoint and InsertPoint raise numVertCoord.
        if (index < 0 || index >= self->numVertCoord)
        {
            return 0;
        }

        self->vertCoordX[index] = coord;
        self->vertCoordV[index] = value;
        return 1;
    }

    internal static unsafe int AddPoint(CCalibration* self, short coord, double value)
    {
        var numVertCoord = self->numVertCoord;
        // A full table of 256 points rejects the new point.
        if (numVertCoord >= 256)
        {
            return 0;
        }

        // Appends without sorting; PixelToValue's interval search takes the points in their stored
        // order.
        self->vertCoordX[numVertCoord] = coord;
        self->vertCoordV[self->numVertCoord] = value;
        self->numVertCoord = (short)(self->numVertCoord + 1);
        return 1;
    }

    internal static unsafe int InsertPoint(CCalibration* self, short index, short coord, double value)
    {
        if (index >= 0)
        {
            var numVertCoord = self->numVertCoord;
            // index must fall inside the existing points, so appending at index == count is
            // rejected and AddPoint is the way to do that.
            if (index < numVertCoord && numVertCoord < 256)
            {
                // Shifts entries from index upward by one, working from the end so that nothing is
                // overwritten. With count 3 and index 1, slot 2 moves to 3 and slot 1 moves to 2.
                for (int position = numVertCoord; position > index; position--)
                {
                    self->vertCoordX[position] = self->vertCoordX[position - 1];
                    self->vertCoordV[position] = self->vertCoordV[position - 1];
                }

                // The count must grow before SetPointAt runs, because SetPointAt checks index
                // against numVertCoord.
                self->numVertCoord = (short)(self->numVertCoord + 1);
                SetPointAt(self, index, coord, value);
                return 1;
            }
        }

        return 0;
    }

    internal static unsafe int RemovePoint(CCalibration* self, short index)
    {
        var numVertCoord = self->numVertCoord;
        // Never goes below two points, since the interpolation in PixelToValue reads points i and
        // i+1.
        if (numVertCoord <= 2)
        {
            return 0;
        }

        if (index < 0 || index >= numVertCoord || numVertCoord <= 0)
        {
            return 0;
        }

        var newCount = (short)(numVertCoord - 1);
        self->numVertCoord = newCount;
        int position = index;
        // Shifts the later points down by one. With count 4 and index 1, slot 2 moves to 1 and
        // slot 3 moves to 2; the old last slot keeps its stale value.
        if (position < newCount)
        {
            short* coordPtr = &self->vertCoordX[position];
            double* valuePtr = &self->vertCoordV[position];
            do
            {
                coordPtr[0] = coordPtr[1];
                *valuePtr = valuePtr[1];
                position++;
                coordPtr++;
                valuePtr++;
            }
            while (position < self->numVertCoord);
        }

        return 1;
    }

    /// <summary>
    /// Parameters map onto fields: WL to centerWavelength, dCP to centerPixel, G to grooveDensity,
    /// Px to pixelsize, dBeta to beta, dF to focus.
    /// </summary>
    internal static unsafe void SetOpticalParams(CCalibration* self, double WL, double dCP, double G, double Px, double dBeta, double dF, double Magnification)
    {
        self->centerWavelength = WL;
        self->centerPixel = dCP;
        self->grooveDensity = G;
        self->pixelsize = Px;
        self->beta = dBeta;
        self->focus = dF;
        self->mag = Magnification;
    }

    internal static unsafe void GetOpticalParams(CCalibration* self, double* WL, double* dCP, double* G, double* Px, double* dBeta, double* dF, double* Magnification)
    {
        *WL = self->centerWavelength;
        *dCP = self->centerPixel;
        *G = self->grooveDensity;
        *Px = self->pixelsize;
        *dBeta = self->beta;
        *dF = self->focus;
        *Magnification = self->mag;
    }

    internal static unsafe void SetPixelSize(CCalibration* self, double Px)
    {
        // Pixel size feeds mapping types 3 and 4.
        self->pixelsize = Px;
    }

    internal static unsafe double GetPixelSize(CCalibration* self)
    {
        return self->pixelsize;
    }

    internal static unsafe CArchive* SerializeString(CArchive* self, PackedHandle* str)
    {
        // Writes the length prefix, then the raw characters with no terminator.
        AfxWriteStringLength(self, (uint)GetTextLength((TextBuffer*)str), 0);
        WriteArchive(self, (void*)GetTextData((TextBuffer*)str), (uint)GetTextLength((TextBuffer*)str));
        return self;
    }

    internal static unsafe NarrowStringBuffer* InitNarrowBuffer(NarrowStringBuffer* self, uint nElements)
    {
        *(void**)self = null;
        var byteCount = 0u;
        ulong requested = nElements;
        if (requested <= 4294967295u)
        {
            byteCount = (uint)requested;
        }
        else
        {
            ThrowIfFailed(-2147024809);
        }

        // For example, 100 elements stay inline, while 200 elements get a 200-byte heap block.
        if (byteCount > 128)
        {
            AllocateNarrowBuffer(self, byteCount);
        }
        else
        {
            *(void**)self = (byte*)self + sizeof(void*);
        }

        return self;
    }

    internal static unsafe WideStringBuffer* InitWideBuffer(WideStringBuffer* self, uint nElements)
    {
        *(void**)self = null;
        var byteCount = 0u;
        // Byte count is computed in 64 bits to catch overflow. 64 chars make 128 bytes and stay
        // inline, 65 make 130 and go to the heap, and 2147483648 elements exceed the 32-bit limit
        // and throw.
        ulong requested = nElements * 2ul;
        if (requested <= 4294967295u)
        {
            byteCount = (uint)requested;
        }
        else
        {
            ThrowIfFailed(-2147024809);
        }

        if (byteCount > 128u)
        {
            AllocateWideBuffer(self, byteCount);
        }
        else
        {
            *(void**)self = (byte*)self + sizeof(void*);
        }

        return self;
    }

    internal static unsafe void AllocateWideBuffer(WideStringBuffer* self, uint nBytes)
    {
        var buffer = (char*)malloc(nBytes);
        // ThrowIfFailed always throws, so a null buffer is never stored.
        if (buffer == null)
        {
            ThrowIfFailed(-2147024882);
        }

        *(void**)self = buffer;
    }

    internal static unsafe char* PrepareWideBuffer(WideStringBuffer* self, uint nBytes)
    {
        // Same inline-or-heap choice as InitWideBuffer, but the size is in bytes and the slot is
        // not cleared first.
        if (nBytes > 128)
        {
            AllocateWideBuffer(self, nBytes);
        }
        else
        {
            *(void**)self = (byte*)self + sizeof(void*);
        }

        return (char*)*(void**)self;
    }

    internal static unsafe char* PrepareWideBufferCount(WideStringBuffer* self, uint nElements)
    {
        var byteCount = default(uint);
        ulong requested = nElements * 2ul;
        if (requested <= 4294967295u)
        {
            byteCount = (uint)requested;
        }
        else
        {
            ThrowIfFailed(-2147024809);
        }

        if (byteCount > 128u)
        {
            AllocateWideBuffer(self, byteCount);
        }
        else
        {
            *(void**)self = (byte*)self + sizeof(void*);
        }

        return (char*)*(void**)self;
    }

    internal static unsafe void* AllocateRaw(uint nBytes)
    {
        // Unlike the buffer allocators, this does no null check.
        return malloc(nBytes);
    }

    internal static unsafe void AllocateNarrowBuffer(NarrowStringBuffer* self, uint nBytes)
    {
        var buffer = (sbyte*)malloc(nBytes);
        if (buffer == null)
        {
            ThrowIfFailed(-2147024882);
        }

        *(void**)self = buffer;
    }

    internal static unsafe sbyte* PrepareNarrowBuffer(NarrowStringBuffer* self, uint nBytes)
    {
        if (nBytes > 128)
        {
            AllocateNarrowBuffer(self, nBytes);
        }
        else
        {
            *(void**)self = (byte*)self + sizeof(void*);
        }

        return (sbyte*)*(void**)self;
    }

    internal static unsafe int TryMultiply(uint* piResult, uint iLeft, uint iRight)
    {
        var product = (ulong)iLeft * (ulong)iRight;
        // Reports overflow by returning an error code instead of throwing, and leaves *piResult
        // untouched. 65536*65536 = 4294967296 overflows.
        if (product > 4294967295u)
        {
            return -2147024809;
        }

        *piResult = (uint)product;
        return 0;
    }

    internal static uint MultiplyChecked(uint tLeft, uint tRight)
    {
        ulong product = (ulong)tLeft * (ulong)tRight;
        var result = default(uint);
        if (product <= 4294967295u)
        {
            result = (uint)product;
        }
        else
        {
            // MultiplyChecked throws where TryMultiply would return an error code.
            ThrowIfFailed(-2147024809);
        }

        return result;
    }

    internal static unsafe sbyte* PrepareNarrowBufferCount(NarrowStringBuffer* self, uint nElements)
    {
        var byteCount = default(uint);
        ulong requested = nElements;
        if (requested <= 4294967295u)
        {
            byteCount = (uint)requested;
        }
        else
        {
            ThrowIfFailed(-2147024809);
        }

        if (byteCount > 128u)
        {
            AllocateNarrowBuffer(self, byteCount);
        }
        else
        {
            *(void**)self = (byte*)self + sizeof(void*);
        }

        return (sbyte*)*(void**)self;
    }

    internal static unsafe char* GetWideData(WideStringBuffer* self)
    {
        return (char*)*(void**)self;
    }

    internal static unsafe void FreeWideBuffer(WideStringBuffer* self)
    {
        // Frees unconditionally, so it is valid only for heap storage; ReleaseWideBuffer checks
        // for the inline case first.
        free(*(void**)self);
    }

    internal static unsafe void ReleaseWideBuffer(WideStringBuffer* self)
    {
        // Inline storage is recognized by the data pointer equalling the address right after the
        // slot.
        if (!(*(void**)self == (byte*)self + sizeof(void*)))
        {
            FreeWideBuffer(self);
        }
    }

    internal static unsafe sbyte* GetNarrowData(NarrowStringBuffer* self)
    {
        return (sbyte*)*(void**)self;
    }

    internal static unsafe void FreeRaw(void* p)
    {
        free(p);
    }

    internal static unsafe void FreeNarrowBuffer(NarrowStringBuffer* self)
    {
        free(*(void**)self);
    }

    internal static unsafe void ReleaseNarrowBuffer(NarrowStringBuffer* self)
    {
        if (!(*(void**)self == (byte*)self + sizeof(void*)))
        {
            FreeNarrowBuffer(self);
        }
    }

    internal static unsafe void CleanupException(AFX_EXCEPTION_LINK* self)
    {
        // self is unused; the cleanup works on the framework's own state.
        AfxTryCleanup();
    }

    internal static unsafe CFile* GetArchiveFile(CArchive* self)
    {
        return self->m_pFile;
    }

    internal static void ThrowIfFailed(int hr)
    {
        // Every call throws: the memory-failure code becomes a memory exception and any other
        // value, even 0, becomes an OLE exception. Callers reach it only on failure.
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }

        AfxThrowOleException(hr);
    }

    internal static unsafe short GetCalibrationType(CCalibration* self)
    {
        return self->type;
    }

    /// <summary>
    /// Each group's linear parameters in the edits its type 1 enables, in the order it enables
    /// them: index, value and slope in 1596, 1601, 1597 (first group, +120) and 1606, 1611, 1607
    /// (second group, +2800). 1600 and 1610 are given no field.
    /// </summary>
    internal static unsafe void DoCalibrationDataExchange(CCalibrationDlg* self, CDataExchange* pDX)
    {
        // Three ids per group, read at group*3, group*3+1 and group*3+2.
        int[] ids = { 1596, 1601, 1597, 1606, 1611, 1607 };
        for (int group = 0; group < 2; group++)
        {
            var calibration = (CCalibration*)((nint)self + (group == 0 ? 120 : 2800));
            short pixel;
            double value;
            double slope;
            // The current values are read first so that loading fills the edits. When saving,
            // DDX_Text fills these locals instead.
            GetLinearParams(calibration, &pixel, &value, &slope);
            DDX_Text(pDX, ids[group * 3], &pixel);
            DDX_Text(pDX, ids[group * 3 + 1], &value);
            DDX_Text(pDX, ids[group * 3 + 2], &slope);
            // The values are stored back only when saving. A failed conversion in DDX_Text throws
            // before this point, so the calibration keeps its old values.
            if (pDX->m_bSaveAndValidate != 0)
            {
                SetLinearParams(calibration, pixel, value, slope);
            }
        }
    }

    internal static unsafe AFX_MSGMAP* GetCalibrationMessageMap(CCalibrationDlg* self)
    {
        return GetCalibrationThisMessageMap();
    }
}
