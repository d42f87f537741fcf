/*
 * Helpers for a dialog-based desktop program, each reading and writing native objects by fixed
 * byte offsets through raw pointers. The largest group maintains a curve object: a buffer of up to
 * 2048 float samples, the x range they cover, a selected sub-range, scale settings that map values
 * to pixel rows, and calibrations that turn positions or samples into physical values. A second
 * group drives a control-unit dialog. It copies the device status block into the dialog at offset
 * 120, enables or disables controls from its bits, and pushes combo-box selections to the camera
 * object taken from the application. Every button handler that changes the device re-reads the
 * status, updates the controls and repaints. The rest are thin wrappers over window messages,
 * scroll bars, GDI pen and font creation, DIB object creation and serialization, and writing
 * 12-byte TIFF directory entries.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Restarts the blink timer on the window whose handle sits at offset 32. Any running timer is
    /// killed first, so a call never leaves two timers. The blink flag is stored at offset 116 and
    /// the counter at 124 is reset to 0, whether the timer is started or stopped.
    /// </summary>
    internal unsafe static void SetBlinkTimer(CColorStaticST* colorStatic, int bStart, uint nElapse)
    {
        uint elapse = 0u;
        // A nonzero id at offset 84 means a timer is live; it is zeroed once killed, and later
        // replaced by the id that SetTimer returns.
        uint timerId = (uint)(*(int*)((nint)colorStatic + 84));
        if (timerId > 0u) {
            KillTimer(*(int*)((nint)colorStatic + 32), timerId);
            *(int*)((nint)colorStatic + 84) = 0;
        }
        *(int*)((nint)colorStatic + 116) = bStart;
        *(int*)((nint)colorStatic + 124) = 0;
        // Only a value of exactly 1 starts the timer. Any other bStart value is stored as given,
        // but no timer is started.
        if (1 == bStart) {
            // Values 0, 1 and 2 select preset periods in milliseconds: 2000, 1000 and 500. Any
            // other value is used directly as the period, so passing 3 gives a 3 ms timer, not a
            // slower preset.
            switch (nElapse) {
                case 0u:
                    elapse = 2000u;
                    break;
                case 1u:
                    elapse = 1000u;
                    break;
                case 2u:
                    elapse = 500u;
                    break;
                default:
                    elapse = nElapse;
                    break;
            }
            *(int*)((nint)colorStatic + 84) = (int)SetTimer(*(int*)((nint)colorStatic + 32), 1u, elapse, 0);
        }
    }

    /// <summary>
    /// Both values are stored as 32-bit ints at offsets 152 and 156, so the pointer is truncated to
    /// 32 bits.
    /// </summary>
    internal unsafe static void SetParentAndMessage(CColorStaticST* colorStatic, CWnd* pParent, uint nMsg)
    {
        *(int*)((nint)colorStatic + 152) = (int)pParent;
        *(int*)((nint)colorStatic + 156) = (int)nMsg;
    }

    internal static short GetDefaultStep()
    {
        return (short)10;
    }

    /// <summary>
    /// Posts the message to the handle held at offset 32 of the window object, the same field every
    /// wrapper here uses. It returns the result of PostMessageA without waiting for the message to
    /// be handled.
    /// </summary>
    internal unsafe static int PostWindowMessage(CWnd* wnd, uint message, uint wParam, int lParam)
    {
        return PostMessageA(*(int*)((nint)wnd + 32), message, wParam, lParam);
    }

    /// <summary>
    /// A null brush gives a null handle; otherwise the handle stored at offset 4 of the brush
    /// object is returned.
    /// </summary>
    internal unsafe static HBRUSH__* GetBrushHandle(CBrush* brush)
    {
        return (HBRUSH__*)((brush == null) ? 0 : ((nint)(*(int*)((nint)brush + 4))));
    }

    internal unsafe static int GetCommandId(CCommand* command)
    {
        return *(int*)((nint)command + 208);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreStringsEqual(PackedHandle* str1, sbyte* psz2)
    {
        // AreStringsEqual is true on a zero compare result. AreStringsDifferent returns the opposite,
        // true when the strings differ.
        return CompareText(str1, psz2) == 0 ? true : false;
    }

    /// <summary>
    /// Gives the same result as negating AreStringsEqual. The byte 0 or 1 is compared back to 0 to
    /// make the bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AreStringsDifferent(PackedHandle* str1, sbyte* psz2)
    {
        return (byte)((CompareText(str1, psz2) == 0) ? 0 : 1) != 0;
    }

    /// <summary>
    /// The text at offset 116 of the dialog is exchanged with control 1096 and limited to 8192
    /// characters by DDV_MaxChars.
    /// </summary>
    internal unsafe static void ExchangeCommentText(CCommentDlg* dialog, CDataExchange* pDX)
    {
        CCommentDlg* commentText = (CCommentDlg*)((byte*)dialog + 116);
        DDX_Text(pDX, 1096, (PackedHandle*)commentText);
        DDV_MaxChars(pDX, (PackedHandle*)commentText, 8192);
    }

    internal unsafe static AFX_MSGMAP* GetCommentMessageMap(CCommentDlg* dialog)
    {
        return GetCommentThisMessageMap();
    }

    /// <summary>
    /// Zeroes every status field from offset 0 to 51, except bytes 2–3 and 38–39, which are left as
    /// they were. It returns the same pointer so the call can be chained.
    /// </summary>
    internal unsafe static Velsalor.tagOptoStatus* ResetOptoStatus(Velsalor.tagOptoStatus* status)
    {
        *(short*)status = 0;
        *(int*)((nint)status + 4) = 0;
        *(short*)((nint)status + 8) = 0;
        *(short*)((nint)status + 10) = 0;
        *(short*)((nint)status + 12) = 0;
        *(short*)((nint)status + 14) = 0;
        *(short*)((nint)status + 16) = 0;
        *(short*)((nint)status + 18) = 0;
        *(int*)((nint)status + 20) = 0;
        *(int*)((nint)status + 24) = 0;
        *(short*)((nint)status + 28) = 0;
        *(short*)((nint)status + 30) = 0;
        *(short*)((nint)status + 32) = 0;
        *(short*)((nint)status + 34) = 0;
        *(short*)((nint)status + 36) = 0;
        *(int*)((nint)status + 40) = 0;
        *(short*)((nint)status + 44) = 0;
        *(short*)((nint)status + 46) = 0;
        *(int*)((nint)status + 48) = 0;
        return status;
    }

    /// <summary>
    /// Worker loop for the control-unit dialog. A null parameter returns 1 at once. Otherwise it
    /// returns 0 once the byte flag at offset 1240 is zero.
    /// </summary>
    internal unsafe static uint PollControlUnitStatus(void* pParam)
    {
        if (pParam == null) {
            return 1u;
        }
        // The flag is tested before the first refresh, so a cleared flag means no refresh at all.
        // Clearing it from another thread ends the loop within one 1500 ms sleep.
        if (*(sbyte*)((byte*)pParam + 1240) != 0) {
            do {
                RefreshStatus((CControlUnitDlg*)pParam);
                Sleep(1500u);
            }
            while (*(sbyte*)((byte*)pParam + 1240) != 0);
        }
        return 0u;
    }

    internal unsafe static void InitializeDialog(CControlUnitDlg* dialog)
    {
        InitDialogBase((CDialog*)dialog);
    }

    internal unsafe static void ExchangeControlData(CControlUnitDlg* dialog, CDataExchange* pDX)
    {
    }

    internal unsafe static AFX_MSGMAP* GetControlUnitMessageMap(CControlUnitDlg* dialog)
    {
        return GetControlUnitThisMessageMap();
    }

    /// <summary>
    /// Derives every control's enabled state from the status word at offset 120. Bit 0 means the
    /// first unit is available and bit 1 the second. Example: status 0b01 with bState 1 enables
    /// 1443, 1069 and 1085, but keeps 1444, 1338, 1339, 1070 and 1086 disabled.
    /// </summary>
    internal unsafe static void UpdateControlStates(CControlUnitDlg* dialog, int bState)
    {
        ushort status = *(ushort*)((byte*)dialog + 120);
        int firstUnit = status & 1;
        int secondUnit = (status >> 1) & 1;
        // Control 1447 is forced off while the int at offset 1244 is zero; otherwise it follows
        // bState.
        int enable = (*(int*)((byte*)dialog + 1244) == 0) ? 0 : bState;
        EnableWindow(GetDlgItem((CWnd*)dialog, 1447), enable);
        enable = (bState != 0 && *(ushort*)((byte*)dialog + 202) > 0) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)dialog, 1441), enable);
        // A value of 65535 (all bits set) at offset 718 disables control 1443 whatever the unit
        // bit says; offset 1236 plays the same role for control 1444.
        if (65535 == *(ushort*)((byte*)dialog + 718)) {
            enable = 0;
        }
        else {
            enable = (firstUnit != 0 && bState != 0) ? 1 : 0;
        }
        EnableWindow(GetDlgItem((CWnd*)dialog, 1443), enable);
        if (65535 == *(ushort*)((byte*)dialog + 1236)) {
            enable = 0;
        }
        else {
            enable = (secondUnit != 0 && bState != 0) ? 1 : 0;
        }
        EnableWindow(GetDlgItem((CWnd*)dialog, 1444), enable);
        // Controls 1029 and 1028 depend only on the short at offset 202 being nonzero, not on
        // bState.
        enable = (*(short*)((byte*)dialog + 202) != 0) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)dialog, 1029), enable);
        enable = (*(short*)((byte*)dialog + 202) != 0) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)dialog, 1028), enable);
        enable = (firstUnit != 0 && secondUnit != 0 && bState != 0) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)dialog, 1338), enable);
        enable = (firstUnit != 0 && secondUnit != 0 && bState != 0) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)dialog, 1339), enable);
        // Controls 1085 and 1086 follow the unit bits alone, so they stay enabled even when bState
        // is 0.
        EnableWindow(GetDlgItem((CWnd*)dialog, 1085), firstUnit);
        EnableWindow(GetDlgItem((CWnd*)dialog, 1086), secondUnit);
        // A nonzero int at offset 160 (or offset 168 for the second unit) locks the matching speed
        // combo.
        if (*(int*)((byte*)dialog + 160) != 0) {
            enable = 0;
        }
        else {
            enable = (firstUnit != 0 && bState != 0) ? 1 : 0;
        }
        EnableWindow(GetDlgItem((CWnd*)dialog, 1069), enable);
        if (*(int*)((byte*)dialog + 168) != 0) {
            enable = 0;
        }
        else {
            enable = (secondUnit != 0 && bState != 0) ? 1 : 0;
        }
        EnableWindow(GetDlgItem((CWnd*)dialog, 1070), enable);
        EnableWindow(GetDlgItem((CWnd*)dialog, 1615), bState);
    }

    /// <summary>
    /// Reads the current selection index of combo 1069, keeps it at offset 150, and sends it as the
    /// speed of unit 1. The value is truncated to ushort, so an index of -1 becomes 65535.
    /// </summary>
    internal unsafe static void ApplyFirstUnitSpeed(CControlUnitDlg* dialog)
    {
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        ushort selection = (ushort)SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)dialog, 1069) + 32), 327u, 0u, 0);
        *(short*)((byte*)dialog + 150) = (short)selection;
        SetSpeed(GetStreakCamera(app), 1, selection);
    }

    internal unsafe static void ApplySecondUnitSpeed(CControlUnitDlg* dialog)
    {
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        // When the application field at offset 1538 equals 18, the selection of combo 1070 sets
        // the Sbu mode instead. Offset 154 and the unit-2 speed are then left untouched.
        if (18 == *(ushort*)((nint)app + 1538)) {
            int mode = SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)dialog, 1070) + 32), 327u, 0u, 0);
            SetSbuMode(GetStreakCamera(app), mode);
        }
        else {
            HWND__* hWnd = (HWND__*)(*(int*)((nint)GetDlgItem((CWnd*)dialog, 1070) + 32));
            *(short*)((byte*)dialog + 154) = (short)SendMessageA(hWnd, 327u, 0u, 0);
        }
        // Unit 2 receives the selection stored at offset 154 only in the non-18 case, which is the
        // case where it was just refreshed.
        if (18 != *(ushort*)((nint)app + 1538)) {
            SetSpeed(GetStreakCamera(app), 2, *(ushort*)((byte*)dialog + 154));
        }
    }

    /// <summary>
    /// Sends the shutter value held as item data of the selected entry in combo 1615, not the
    /// entry's index.
    /// </summary>
    internal unsafe static void ApplyShutterSelection(CControlUnitDlg* dialog)
    {
        int selection = SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)dialog, 1615) + 32), 327u, 0u, 0);
        // The index from the first message is passed as the item index of the second, so both
        // reads refer to the same entry.
        uint shutter = (uint)SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)dialog, 1615) + 32), 336u, (uint)selection, 0);
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        if (app != null) {
            SetShutter(GetStreakCamera(app), shutter);
        }
    }

    /// <summary>
    /// Acts only while bit 0x80 of the status word is set, so a second call after the status has
    /// changed does nothing. After enabling, the fresh status is written back over the dialog's
    /// copy at offset 120 before the controls are updated and repainted.
    /// </summary>
    internal unsafe static void EnableOptoOutput(CControlUnitDlg* dialog)
    {
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        CControlUnitDlg* status = (CControlUnitDlg*)((byte*)dialog + 120);
        if ((*(ushort*)status & 0x80) != 0) {
            EnableDevice(GetStreakCamera(app), true);
            GetStatus(GetStreakCamera(app), (Velsalor.tagOptoStatus*)status);
            UpdateControlsFromStatus(dialog);
            RepaintControlUnit(dialog);
        }
    }

    /// <summary>
    /// Bit 4 of the status word decides the direction: if set, unit 1 is disabled, otherwise it is
    /// enabled. The status is always re-read afterwards, so the next click sees the device's real
    /// state. ToggleSecondOutput does the same for unit 2 with bit 8.
    /// </summary>
    internal unsafe static void ToggleFirstOutput(CControlUnitDlg* dialog)
    {
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        CControlUnitDlg* status = (CControlUnitDlg*)((byte*)dialog + 120);
        if ((*(ushort*)status & 4) != 0) {
            EnableUnit(GetStreakCamera(app), 1, false);
        }
        else {
            EnableUnit(GetStreakCamera(app), 1, true);
        }
        GetStatus(GetStreakCamera(app), (Velsalor.tagOptoStatus*)status);
        UpdateControlsFromStatus(dialog);
        RepaintControlUnit(dialog);
    }

    internal unsafe static void ToggleSecondOutput(CControlUnitDlg* dialog)
    {
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        CControlUnitDlg* status = (CControlUnitDlg*)((byte*)dialog + 120);
        if ((*(ushort*)status & 8) != 0) {
            EnableUnit(GetStreakCamera(app), 2, false);
        }
        else {
            EnableUnit(GetStreakCamera(app), 2, true);
        }
        GetStatus(GetStreakCamera(app), (Velsalor.tagOptoStatus*)status);
        UpdateControlsFromStatus(dialog);
        RepaintControlUnit(dialog);
    }

    /// <summary>
    /// Mirror of EnableOptoOutput: it acts only while bit 0x80 is clear.
    /// </summary>
    internal unsafe static void DisableOptoOutput(CControlUnitDlg* dialog)
    {
        COpto32App* app = (COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4));
        CControlUnitDlg* status = (CControlUnitDlg*)((byte*)dialog + 120);
        if ((*(ushort*)status & 0x80) == 0) {
            EnableDevice(GetStreakCamera(app), false);
            GetStatus(GetStreakCamera(app), (Velsalor.tagOptoStatus*)status);
            UpdateControlsFromStatus(dialog);
            RepaintControlUnit(dialog);
        }
    }

    /// <summary>
    /// The byte at offset 1248 tracks activation, as set by OnActivateState. A click on an inactive
    /// dialog activates it first, then passes the click to default handling.
    /// </summary>
    internal unsafe static void OnControlUnitLButtonDown(CControlUnitDlg* dialog, uint nFlags, CPoint point)
    {
        if (*(sbyte*)((byte*)dialog + 1248) == 0) {
            SetActiveWindow((CWnd*)dialog);
        }
        CallDefault((CWnd*)dialog);
    }

    internal unsafe static void OnActivateState(CControlUnitDlg* dialog, uint nState, CWnd* pWndOther, int bMinimized)
    {
        CallDefault((CWnd*)dialog);
        // State 0 clears the flag and state 1 sets it; any other state value leaves the flag
        // unchanged.
        switch (nState) {
            case 0u:
                *(sbyte*)((byte*)dialog + 1248) = 0;
                break;
            case 1u:
                *(sbyte*)((byte*)dialog + 1248) = 1;
                break;
        }
    }

    /// <summary>
    /// Runs the same read, update and repaint sequence as the output handlers, and always returns
    /// 1. PollControlUnitStatus calls it once per cycle.
    /// </summary>
    internal unsafe static int RefreshStatus(CControlUnitDlg* dialog)
    {
        GetStatus(GetStreakCamera((COpto32App*)(*(int*)((nint)AfxGetModuleState() + 4))), (Velsalor.tagOptoStatus*)((byte*)dialog + 120));
        UpdateControlsFromStatus(dialog);
        RepaintControlUnit(dialog);
        return 1;
    }

    internal unsafe static void OnActivateWindow(CWnd* wnd, uint nState, CWnd* pWndOther, int bMinimized)
    {
        CallDefault(wnd);
    }

    internal unsafe static void OnLeftButtonDown(CWnd* wnd, uint nFlags, CPoint point)
    {
        CallDefault(wnd);
    }

    /// <summary>
    /// The combo and scroll wrappers send to the handle at offset 32 and return the raw message
    /// result. Both scroll helpers pass bar type 2 to address the scroll-bar control itself.
    /// </summary>
    internal unsafe static uint GetComboItemData(CComboBox* comboBox, int nIndex)
    {
        return (uint)SendMessageA(*(int*)((nint)comboBox + 32), 336u, (uint)nIndex, 0);
    }

    internal unsafe static void SetScrollRangeValues(CScrollBar* scrollBar, int nMinPos, int nMaxPos, int bRedraw)
    {
        SetScrollRange(*(int*)((nint)scrollBar + 32), 2, nMinPos, nMaxPos, bRedraw);
    }

    internal unsafe static int SetComboItemData(CComboBox* comboBox, int nIndex, uint dwItemData)
    {
        return SendMessageA(*(int*)((nint)comboBox + 32), 337u, (uint)nIndex, (int)dwItemData);
    }

    internal unsafe static int InsertComboString(CComboBox* comboBox, int nIndex, sbyte* lpszString)
    {
        return SendMessageA(*(int*)((nint)comboBox + 32), 330u, (uint)nIndex, lpszString);
    }

    internal unsafe static int GetComboCount(CComboBox* comboBox)
    {
        return SendMessageA(*(int*)((nint)comboBox + 32), 343u, 0u, 0);
    }

    internal unsafe static int SetScrollPosition(CScrollBar* scrollBar, int nPos, int bRedraw)
    {
        return SetScrollPos(*(int*)((nint)scrollBar + 32), 2, nPos, bRedraw);
    }

    internal unsafe static void ExchangeCorrectionControls(CCorrection* correction, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1045, (CWnd*)((byte*)correction + 132));
    }

    internal unsafe static AFX_MSGMAP* GetCorrectionMessageMap(CCorrection* correction)
    {
        return GetCorrectionThisMessageMap();
    }

    internal unsafe static void ResetCorrection(CCorrection* correction)
    {
    }

    /// <summary>
    /// Attaches the object at offset 216 to control 1014, then reads the initial check state of
    /// control 1092. It always returns 1.
    /// </summary>
    internal unsafe static int InitializeCorrection(CCorrection* correction)
    {
        SubclassDlgItem((CWnd*)((byte*)correction + 216), 1014u, (CWnd*)correction);
        UpdateCorrectionLimit(correction);
        return 1;
    }

    /// <summary>
    /// Caches control 1092 at offset 376 and stores its check-state result at offset 124. That
    /// value then picks which of controls 1011 and 1012 is shown.
    /// </summary>
    internal unsafe static void UpdateCorrectionLimit(CCorrection* correction)
    {
        CWnd* limitButton = GetDlgItem((CWnd*)correction, 1092);
        *(int*)((nint)correction + 376) = (int)limitButton;
        *(int*)((nint)correction + 124) = SendMessageA(*(int*)((nint)limitButton + 32), 240u, 0u, 0);
        // Control 1011 is shown only when the state is 0. Control 1012 receives the stored state
        // itself as its show command.
        ShowWindow(GetDlgItem((CWnd*)correction, 1011), (*(int*)((nint)correction + 124) == 0) ? 1 : 0);
        ShowWindow(GetDlgItem((CWnd*)correction, 1012), *(int*)((nint)correction + 124));
    }

    /// <summary>
    /// Maps a value to a pixel row inside the plot rectangle at offset 8212, with larger values
    /// higher up. In log mode, full scale/100 maps to position 0, and each decade above it adds the
    /// float at offset 13660 in pixels.
    /// </summary>
    internal unsafe static short ConvertToCurveIndex(CCurve* curve, double value)
    {
        double position;
        // Example of the linear branch: offset 0 and pixel scale 0.5 turn value 100 into position
        // 50. With top 10 and bottom 210, the row is 210 - 50 = 160.
        if (0 != *(int*)((nint)curve + 8256)) {
            if (value > 0.0) {
                position = (Math.Log10(value) - Math.Log10((Math.Pow(10.0, *(short*)((nint)curve + 8242)) * (double)(*(short*)((nint)curve + 8240)) + (double)(*(int*)((nint)curve + 8236))) / 100.0)) * (double)(*(float*)((nint)curve + 13660));
            }
            else {
                position = 0.0;
            }
        }
        else {
            position = (value - (double)(*(int*)((nint)curve + 8236))) * (double)(*(float*)((nint)curve + 13660));
        }
        // The position is clamped to 0 to (bottom - top + 1). The row is then clamped to the range
        // top..bottom, so values out of range pin to the plot edges.
        if (position < 0.0) {
            position = 0.0;
        }
        else {
            CRect* plotRect = (CRect*)((byte*)curve + 8212);
            if (position > (double)((*(int*)((nint)plotRect + 12) - *(int*)((nint)plotRect + 4)) + 1)) {
                position = (*(int*)((nint)plotRect + 12) - *(int*)((nint)plotRect + 4)) + 1;
            }
        }
        int bottom = *(int*)((byte*)curve + 8224);
        int index = bottom - (int)position;
        index = (index < bottom) ? index : bottom;
        int top = *(int*)((byte*)curve + 8216);
        return (short)((index > top) ? index : top);
    }

    /// <summary>
    /// Copies count = xmax - xmin + 1 samples to the start of the buffer, whatever xmin is. It
    /// refuses xmin &gt; xmax or more than 2048 samples, returning 0 and leaving the curve
    /// untouched.
    /// </summary>
    internal unsafe static int SetCurveData(CCurve* curve, int xmin, int xmax, float* array)
    {
        if (xmin > xmax) {
            return 0;
        }
        int count = xmax - xmin + 1;
        if (count > 2048) {
            return 0;
        }
        for (int i = 0; i < count; i++) {
            *(float*)((byte*)curve + 8 + (nint)i * 4) = array[i];
        }
        *(int*)((nint)curve + 8200) = xmin;
        *(int*)((nint)curve + 8204) = xmax;
        // If the old selection overlaps the new range (lower < xmax and upper > xmin), it is
        // clipped to that range; otherwise it is reset to the full range. After ClearCurveData
        // (both -1) with data 0..99, upper -1 is not > 0, so the selection becomes 0..99.
        int lower = *(int*)((byte*)curve + 8228);
        if (lower < xmax) {
            int upper = *(int*)((byte*)curve + 8232);
            if (upper > xmin) {
                *(int*)((nint)curve + 8228) = (lower > xmin) ? lower : xmin;
                *(int*)((nint)curve + 8232) = (upper < xmax) ? upper : xmax;
            }
            else {
                *(int*)((nint)curve + 8228) = xmin;
                *(int*)((nint)curve + 8232) = xmax;
            }
        }
        else {
            *(int*)((nint)curve + 8228) = xmin;
            *(int*)((nint)curve + 8232) = xmax;
        }
        return 1;
    }

    /// <summary>
    /// Integer variant of SetCurveData: each value is converted to float, with the same limits and
    /// selection rules.
    /// </summary>
    internal unsafe static int SetCurveData(CCurve* curve, int xmin, int xmax, int* array)
    {
        if (xmin > xmax) {
            return 0;
        }
        int count = xmax - xmin + 1;
        if (count > 2048) {
            return 0;
        }
        for (int i = 0; i < count; i++) {
            *(float*)((byte*)curve + 8 + (nint)i * 4) = (float)array[i];
        }
        *(int*)((nint)curve + 8200) = xmin;
        *(int*)((nint)curve + 8204) = xmax;
        int lower = *(int*)((byte*)curve + 8228);
        if (lower < xmax) {
            int upper = *(int*)((byte*)curve + 8232);
            if (upper > xmin) {
                *(int*)((nint)curve + 8228) = (lower > xmin) ? lower : xmin;
                *(int*)((nint)curve + 8232) = (upper < xmax) ? upper : xmax;
            }
            else {
                *(int*)((nint)curve + 8228) = xmin;
                *(int*)((nint)curve + 8232) = xmax;
            }
        }
        else {
            *(int*)((nint)curve + 8228) = xmin;
            *(int*)((nint)curve + 8232) = xmax;
        }
        return 1;
    }

    /// <summary>
    /// Adds the samples to what the buffer already holds instead of replacing them. The x range is
    /// overwritten with the new bounds, and the selection follows the same rules as in
    /// SetCurveData.
    /// </summary>
    internal unsafe static int AddCurveData(CCurve* curve, short xmin, short xmax, float* array)
    {
        if (xmin > xmax) {
            return 0;
        }
        int count = xmax - xmin + 1;
        if (count > 2048) {
            return 0;
        }
        for (int i = 0; i < count; i++) {
            *(float*)((byte*)curve + 8 + (nint)i * 4) += array[i];
        }
        *(int*)((nint)curve + 8200) = xmin;
        *(int*)((nint)curve + 8204) = xmax;
        int lower = *(int*)((byte*)curve + 8228);
        if (lower < (int)xmax) {
            int upper = *(int*)((byte*)curve + 8232);
            if (upper > (int)xmin) {
                *(int*)((nint)curve + 8228) = (lower > (int)xmin) ? lower : (int)xmin;
                *(int*)((nint)curve + 8232) = (upper < (int)xmax) ? upper : (int)xmax;
            }
            else {
                *(int*)((nint)curve + 8228) = (int)xmin;
                *(int*)((nint)curve + 8232) = (int)xmax;
            }
        }
        else {
            *(int*)((nint)curve + 8228) = (int)xmin;
            *(int*)((nint)curve + 8232) = (int)xmax;
        }
        return 1;
    }

    /// <summary>
    /// Integer variant of AddCurveData.
    /// </summary>
    internal unsafe static int AddCurveData(CCurve* curve, short xmin, short xmax, int* array)
    {
        if (xmin > xmax) {
            return 0;
        }
        int count = xmax - xmin + 1;
        if (count > 2048) {
            return 0;
        }
        for (int i = 0; i < count; i++) {
            *(float*)((byte*)curve + 8 + (nint)i * 4) += (float)array[i];
        }
        *(int*)((nint)curve + 8200) = xmin;
        *(int*)((nint)curve + 8204) = xmax;
        int lower = *(int*)((byte*)curve + 8228);
        if (lower < (int)xmax) {
            int upper = *(int*)((byte*)curve + 8232);
            if (upper > (int)xmin) {
                *(int*)((nint)curve + 8228) = (lower > (int)xmin) ? lower : (int)xmin;
                *(int*)((nint)curve + 8232) = (upper < (int)xmax) ? upper : (int)xmax;
            }
            else {
                *(int*)((nint)curve + 8228) = (int)xmin;
                *(int*)((nint)curve + 8232) = (int)xmax;
            }
        }
        else {
            *(int*)((nint)curve + 8228) = (int)xmin;
            *(int*)((nint)curve + 8232) = (int)xmax;
        }
        return 1;
    }

    /// <summary>
    /// Zeroes all 2048 samples and sets both the data range and the selection to -1 so that they
    /// count as empty.
    /// </summary>
    internal unsafe static void ClearCurveData(CCurve* curve)
    {
        for (int i = 0; i < 2048; i++) {
            *(float*)((byte*)curve + 8 + (nint)i * 4) = 0f;
        }
        *(int*)((nint)curve + 8204) = -1;
        *(int*)((nint)curve + 8200) = -1;
        *(int*)((nint)curve + 8232) = -1;
        *(int*)((nint)curve + 8228) = -1;
    }

    /// <summary>
    /// x is absolute; the sample slot is x - xmin. Positions outside xmin..xmax return 0 and write
    /// nothing.
    /// </summary>
    internal unsafe static int SetCurveValue(CCurve* curve, short x, float data)
    {
        int first = *(int*)((nint)curve + 8200);
        if (x >= first && (int)x <= *(int*)((nint)curve + 8204)) {
            *(float*)((byte*)curve + 8 + (x - first) * 4) = data;
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Same bounds rule as SetCurveValue; *value is written only when 1 is returned.
    /// </summary>
    internal unsafe static int GetCurveValue(CCurve* curve, short x, float* value)
    {
        int first = *(int*)((nint)curve + 8200);
        if (x >= first && (int)x <= *(int*)((nint)curve + 8204)) {
            *value = *(float*)((x - first) * 4 + (byte*)curve + 8);
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Shifts only the x range. Samples stay where they are, and the selection at offsets 8228/8232
    /// is not moved.
    /// </summary>
    internal unsafe static void OffsetCurveRange(CCurve* curve, short offset)
    {
        *(int*)((nint)curve + 8200) += offset;
        *(int*)((nint)curve + 8204) += offset;
    }

    /// <summary>
    /// Adds offset to each sample in the current range, from the first slot to slot xmax - xmin.
    /// </summary>
    internal unsafe static void OffsetCurveData(CCurve* curve, float offset)
    {
        int count = *(int*)((nint)curve + 8204) - *(int*)((nint)curve + 8200) + 1;
        if (count > 0) {
            float* point = (float*)((byte*)curve + 8);
            for (int remaining = count; remaining > 0; remaining--) {
                *point += offset;
                point++;
            }
        }
    }

    /// <summary>
    /// Stores pWnd only when no owner is recorded. It returns 0 whenever an owner already exists,
    /// even if it is the same window.
    /// </summary>
    internal unsafe static int TrySetOwnerWindow(CCurve* curve, CWnd* pWnd)
    {
        if (0 != *(int*)((nint)curve + 8208)) {
            return 0;
        }
        *(int*)((nint)curve + 8208) = (int)pWnd;
        return 1;
    }

    /// <summary>
    /// Replaces the owner without condition and returns the previous one, which may be null.
    /// </summary>
    internal unsafe static CWnd* SwapOwnerWindow(CCurve* curve, CWnd* pWnd)
    {
        CWnd* result = (CWnd*)(*(int*)((nint)curve + 8208));
        *(int*)((nint)curve + 8208) = (int)pWnd;
        return result;
    }

    internal unsafe static void SetCurveRange(CCurve* curve, short xmin, short xmax)
    {
        *(int*)((nint)curve + 8228) = xmin;
        *(int*)((nint)curve + 8232) = xmax;
    }

    /// <summary>
    /// The effective range is the intersection of the selection and the data range. Example:
    /// selection 10..500 with data 0..99 gives 10..99.
    /// </summary>
    internal unsafe static short GetLowerBound(CCurve* curve)
    {
        int selectedLower = *(int*)((byte*)curve + 8228);
        int dataLower = *(int*)((nint)curve + 8200);
        return (short)((selectedLower > dataLower) ? selectedLower : dataLower);
    }

    internal unsafe static short GetUpperBound(CCurve* curve)
    {
        int selectedUpper = *(int*)((byte*)curve + 8232);
        int dataUpper = *(int*)((nint)curve + 8204);
        return (short)((selectedUpper < dataUpper) ? selectedUpper : dataUpper);
    }

    /// <summary>
    /// Linear map from the mouse x in the plot rectangle (left at 8212, right at 8220) to the
    /// selected range. Example: lower 0, upper 100, left 10, right 210 gives ratio 0.5; mouse 111
    /// gives 50.5.
    /// </summary>
    internal unsafe static short MapMouseToValue(CCurve* curve, short iXmouse)
    {
        int lower = *(int*)((byte*)curve + 8228);
        int left = *(int*)((nint)curve + 8212);
        float ratio = (float)(*(int*)((nint)curve + 8232) - lower) / (float)(*(int*)((nint)curve + 8220) - left);
        float position = (float)((double)ratio * (double)(float)((int)iXmouse - left) + (double)(float)lower);
        double floored = Math.Floor(position);
        // Only a fraction above 0.5 rounds up, so 50.5 becomes 50 and 51.0 stays 51.
        if (position - floored > 0.5) {
            return (short)(int)ceil((double)position);
        }
        return (short)(int)floored;
    }

    /// <summary>
    /// Values below their minimum are ignored and leave the stored setting unchanged: a negative
    /// offset, or a factor or exponent below 1. Together they give full scale = factor ×
    /// 10^exponent + offset.
    /// </summary>
    internal unsafe static void SetScaleParameters(CCurve* curve, int offset, short factor, short exposant)
    {
        if (offset >= 0) {
            *(int*)((nint)curve + 8236) = offset;
        }
        if (factor >= 1) {
            *(short*)((nint)curve + 8240) = factor;
        }
        if (exposant >= 1) {
            *(short*)((nint)curve + 8242) = exposant;
        }
    }

    internal unsafe static void SetBlackLevel(CCurve* curve, int black)
    {
        *(int*)((nint)curve + 8244) = black;
    }

    internal unsafe static void SetColor(CCurve* curve, uint color)
    {
        *(int*)((nint)curve + 8248) = (int)color;
    }

    /// <summary>
    /// Packs the channels red in the low byte, green in the middle and blue above, so (255, 0, 0)
    /// stores 0x0000FF.
    /// </summary>
    internal unsafe static void SetColor(CCurve* curve, byte red, byte green, byte blue)
    {
        *(int*)((nint)curve + 8248) = ((blue << 8 | green) << 8) | red;
    }

    internal unsafe static void SetLineStyle(CCurve* curve, short style)
    {
        *(short*)((nint)curve + 8252) = style;
    }

    internal unsafe static void SetLogScale(CCurve* curve, int bLog)
    {
        *(int*)((nint)curve + 8256) = bLog;
    }

    internal unsafe static void SetTitle(CCurve* curve, sbyte* title)
    {
        AssignText((PackedHandle*)((nint)curve + 8260), title);
    }

    internal unsafe static void SetTitleDisplay(CCurve* curve, int display)
    {
        *(int*)((nint)curve + 8264) = display;
    }

    internal unsafe static void SetSecondTitle(CCurve* curve, sbyte* title)
    {
        AssignText((PackedHandle*)((nint)curve + 8268), title);
    }

    internal unsafe static void SetSecondTitleDisplay(CCurve* curve, int display)
    {
        *(int*)((nint)curve + 8272) = display;
    }

    internal unsafe static void SetPointNumber(CCurve* curve, short num)
    {
        *(short*)((nint)curve + 8276) = num;
    }

    internal unsafe static void SetCalibration(CCurve* curve, CCalibration* cal)
    {
        CopyCalibration((CCalibration*)((nint)curve + 8280), cal);
    }

    /// <summary>
    /// Converts a position through the calibration at offset 8280, measured from the middle of the
    /// data range. Example: data 0..99 has count 100, so position 60 passes 60 - 50 = 10. Positions
    /// outside the range give 0.
    /// </summary>
    internal unsafe static float GetValueAtPosition(CCurve* curve, int pos)
    {
        int first = *(int*)((nint)curve + 8200);
        if (pos >= first) {
            int last = *(int*)((nint)curve + 8204);
            if (pos <= last) {
                return (float)PixelToValue((CCalibration*)((byte*)curve + 8280), (short)(pos - (last - first + 1) / 2));
            }
        }
        return 0f;
    }

    internal unsafe static void SetAxisTitle(CCurve* curve, sbyte* title)
    {
        AssignText((PackedHandle*)((nint)curve + 10960), title);
    }

    internal unsafe static void SetAxisTitleDisplay(CCurve* curve, int display)
    {
        *(int*)((nint)curve + 10964) = display;
    }

    internal unsafe static void SetAxisNumber(CCurve* curve, short num)
    {
        *(short*)((nint)curve + 10968) = num;
    }

    internal unsafe static void SetAxisCalibration(CCurve* curve, CCalibration* cal)
    {
        CopyCalibration((CCalibration*)((nint)curve + 10976), cal);
    }

    /// <summary>
    /// Passes the stored sample at pos, not the position, through the axis calibration at offset
    /// 10976. Positions outside the data range give 0.
    /// </summary>
    internal unsafe static float GetAxisValue(CCurve* curve, short pos)
    {
        int first = *(int*)((nint)curve + 8200);
        if (pos >= first && (int)pos <= *(int*)((nint)curve + 8204)) {
            return (float)PixelToValue((CCalibration*)((byte*)curve + 10976), (double)(*(float*)((pos - first) * 4 + (byte*)curve + 8)));
        }
        return 0f;
    }

    /// <summary>
    /// Picks a scale of factor × 10^exponent, with factor 1, 2 or 5, just large enough to hold the
    /// largest sample. The offset is always reset to 0, and each out-pointer is optional.
    /// </summary>
    internal unsafe static void ComputeAxisScale(CCurve* curve, int* offset, short* factor, short* exposant)
    {
        // The maximum starts at 0, so negative samples never lower it. An all-negative curve falls
        // into the default branch below.
        float maximum = 0f;
        int count = *(int*)((nint)curve + 8204) - *(int*)((nint)curve + 8200) + 1;
        if (count > 0) {
            float* point = (float*)((byte*)curve + 8);
            for (int remaining = count; remaining > 0; remaining--) {
                maximum = ((maximum > *point) ? maximum : (*point));
                point++;
            }
        }
        // With an empty range or a zero peak, the scale defaults to 1 × 10^2 = 100.
        if (count <= 0 || 0f == maximum) {
            *(short*)((byte*)curve + 8240) = 1;
            *(short*)((byte*)curve + 8242) = 2;
            *(int*)((nint)curve + 8236) = 0;
            if (offset != null) {
                *offset = 0;
            }
            if (factor != null) {
                *factor = *(short*)((nint)curve + 8240);
            }
            if (exposant != null) {
                *exposant = *(short*)((nint)curve + 8242);
            }
            return;
        }
        double peak = maximum;
        double logTen = Math.Log(10.0);
        // Each exponent is the smallest power of ten that reaches the peak for factor 1, 2 or 5.
        // Example: peak 340 gives exponents 3, 3 and 2, so 5 × 10^2 = 500 is chosen.
        double unitExponent = ceil(Math.Log(peak) / logTen);
        double doubleExponent = ceil(Math.Log(peak * 0.5) / logTen);
        double fiveExponent = ceil(Math.Log(peak / 5.0) / logTen);
        // The smallest exponent wins. On a tie, factor 1 is preferred to 2, and 2 to 5.
        if (unitExponent <= ((doubleExponent < fiveExponent) ? doubleExponent : fiveExponent)) {
            *(short*)((byte*)curve + 8240) = 1;
            *(short*)((byte*)curve + 8242) = (short)(int)unitExponent;
        }
        else {
            if (doubleExponent <= ((unitExponent < fiveExponent) ? unitExponent : fiveExponent)) {
                *(short*)((byte*)curve + 8240) = 2;
                *(short*)((byte*)curve + 8242) = (short)(int)doubleExponent;
            }
            else {
                *(short*)((byte*)curve + 8240) = 5;
                *(short*)((byte*)curve + 8242) = (short)(int)fiveExponent;
            }
        }
        // Full scales below 20 are raised to 2 × 10^1. Example: peak 7 first selects 1 × 10^1 =
        // 10, which is then replaced by 20.
        if (Math.Pow(10.0, *(short*)((nint)curve + 8242)) * (double)(*(short*)((nint)curve + 8240)) < 20.0) {
            *(short*)((byte*)curve + 8240) = 2;
            *(short*)((byte*)curve + 8242) = 1;
        }
        *(int*)((nint)curve + 8236) = 0;
        if (offset != null) {
            *offset = 0;
        }
        if (factor != null) {
            *factor = *(short*)((nint)curve + 8240);
        }
        if (exposant != null) {
            *exposant = *(short*)((nint)curve + 8242);
        }
    }

    /// <summary>
    /// Creates a GDI pen and attaches it to the object. It returns the attach result;
    /// CreateFontObject follows the same pattern for fonts.
    /// </summary>
    internal unsafe static int CreatePenObject(CPen* pen, int nPenStyle, int nWidth, uint crColor)
    {
        return AttachGdiObject((CGdiObject*)pen, (void*)CreatePen(nPenStyle, nWidth, crColor));
    }

    internal unsafe static int GetDcHandleField(CDC* dc)
    {
        return *(int*)((nint)dc + 12);
    }

    internal unsafe static CSize* IdentitySize(CSize* size)
    {
        return size;
    }

    internal unsafe static int CreateFontObject(CFont* font, int nHeight, int nWidth, int nEscapement, int nOrientation, int nWeight, byte bItalic, byte bUnderline, byte cStrikeOut, byte nCharSet, byte nOutPrecision, byte nClipPrecision, byte nQuality, byte nPitchAndFamily, sbyte* lpszFacename)
    {
        return AttachGdiObject((CGdiObject*)font, (void*)CreateFontA(nHeight, nWidth, nEscapement, nOrientation, nWeight, bItalic, bUnderline, cStrikeOut, nCharSet, nOutPrecision, nClipPrecision, nQuality, nPitchAndFamily, lpszFacename));
    }

    /// <summary>
    /// ceilf and RoundUp both round up through double; floorf and floor both round down.
    /// </summary>
    internal static float ceilf(float _X)
    {
        return (float)ceil((double)_X);
    }

    internal static float RoundUp(float _X)
    {
        return (float)ceil((double)_X);
    }

    internal static float floorf(float _X)
    {
        return (float)Math.Floor(_X);
    }

    internal static float floor(float _X)
    {
        return (float)Math.Floor(_X);
    }

    /// <summary>
    /// Allocates 84 bytes and constructs a DIB in them. A null allocation returns null.
    /// </summary>
    internal unsafe static CObject* CreateDib()
    {
        CDib* dib = (CDib*)@new(84u);
        try {
            if (dib != null) {
                return (CObject*)ConstructDib(dib);
            }
            return null;
        }
        catch
        {
            // If the constructor throws, the raw buffer is released before the exception is
            // rethrown, so no half-built object remains.
            ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), dib);
            throw;
        }
    }

    internal unsafe static CRuntimeClass* GetDibBaseClass()
    {
        return GetObjectClass();
    }

    internal unsafe static void InitDibClass()
    {
        AfxClassInit(GetDibClass());
    }

    /// <summary>
    /// Reads an object checked against the DIB runtime class, stores it through pOb, and returns
    /// the archive so reads can be chained.
    /// </summary>
    internal unsafe static CArchive* ReadDib(CArchive* ar, CDib** pOb)
    {
        *pOb = (CDib*)ReadObject(ar, GetDibClass());
        return ar;
    }

    /// <summary>
    /// Writes one 12-byte TIFF directory entry: 2-byte tag, 2-byte type, 4-byte count and 4-byte
    /// value. It returns the address just past the entry, so consecutive calls fill a directory in
    /// order.
    /// </summary>
    internal unsafe static TIFF_TAG* WriteTiffTag(CDib* dib, TIFF_TAG* tag, ushort tagId, ushort dataType, ushort count, uint value)
    {
        *(short*)tag = (short)tagId;
        *(short*)((nint)tag + 2) = (short)dataType;
        *(int*)((nint)tag + 4) = (int)count;
        *(int*)((nint)tag + 8) = (int)value;
        return (TIFF_TAG*)((nint)tag + 12);
    }
}
