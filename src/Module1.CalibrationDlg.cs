internal partial class Module1
{
    /// <summary>
    /// Rebuilds the first group's buttons. When the streak camera is linked and the application int
    /// at 1532 is zero, it looks at the first group's option flag (int at 5480). With the flag set,
    /// it checks the option button chosen by the int at 5488, unchecks the group's mode buttons,
    /// disables five related controls and sets the first calibration to type 0. With the flag
    /// clear, it falls back to ApplyFirstGroupState. When the camera test fails, option buttons are
    /// disabled and the stored type is shown.
    /// </summary>
    internal static unsafe void UpdateFirstGroupControls(CCalibrationDlg* pCalibrationDlg)
    {
        // The application object comes from the MFC module state. UpdateSecondGroupControls
        // repeats the same lookup but tests the int at 1540 instead of 1532.
        COpto32App* app = (COpto32App*)*(int*)((nint)AfxGetModuleState() + 4);
        if (IsLinked(GetStreakCamera(app)) && *(int*)((nint)app + 1532) == 0)
        {
            // SelectFirstGroupOption1 and SelectFirstGroupOption2 set this flag, and
            // ApplyFirstGroupState clears it at its end. So this branch runs only right after an
            // option was chosen, or while one is still held.
            if (*(int*)((nint)pCalibrationDlg + 5480) != 0)
            {
                if (*(int*)((nint)pCalibrationDlg + 5488) == 1)
                {
                    // Message 241 (BM_SETCHECK) with wParam 1 or 0 checks or unchecks a button;
                    // the same controls are set through SetCheck elsewhere. Exactly one of 1040
                    // and 1041 ends up checked: 5488 = 1 checks 1040, and any other value, e.g. 2,
                    // checks 1041.
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1040) + 32), 241u, 1u, 0);
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1041) + 32), 241u, 0u, 0);
                }
                else
                {
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1040) + 32), 241u, 0u, 0);
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1041) + 32), 241u, 1u, 0);
                }

                // While an option is in effect no mode button stays checked. These five are the
                // buttons that ApplyFirstGroupState checks one of, according to the type.
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1595) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1050) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1598) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1593) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1594) + 32), 241u, 0u, 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1596), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1601), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1597), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1600), 0);
                // Type 0 is also what ResetFirstGroup sets. Putting the calibration back to 0
                // keeps the stored type from disagreeing with the option now shown.
                SetType((CCalibration*)((nint)pCalibrationDlg + 120), 0);
            }
            else
            {
                // With the flag clear, the stored type is shown instead; this call also writes 0
                // to 5480.
                ApplyFirstGroupState(pCalibrationDlg);
            }
        }
        else
        {
            // Reached when the camera is not linked or the application int is nonzero. The
            // option-1 buttons of both groups (1040 and 1042) are disabled, and the first group's
            // mode buttons 1595, 1593 and 1594 are enabled, so only modes can be picked. In the
            // same case UpdateSecondGroupControls disables the option-2 buttons 1041 and 1043.
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1040), 0);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1042), 0);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1595), 1);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1593), 1);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1594), 1);
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Same scheme as UpdateFirstGroupControls, applied to the second group. It uses flag 5484,
    /// choice 5492, option buttons 1042/1043, mode buttons 1605, 1051, 1608, 1603 and 1604, and the
    /// calibration object at 2800.
    /// </summary>
    internal static unsafe void UpdateSecondGroupControls(CCalibrationDlg* pCalibrationDlg)
    {
        COpto32App* app = (COpto32App*)*(int*)((nint)AfxGetModuleState() + 4);
        if (IsLinked(GetStreakCamera(app)) && *(int*)((nint)app + 1540) == 0)
        {
            if (*(int*)((nint)pCalibrationDlg + 5484) != 0)
            {
                if (*(int*)((nint)pCalibrationDlg + 5492) == 1)
                {
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1042) + 32), 241u, 1u, 0);
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1043) + 32), 241u, 0u, 0);
                }
                else
                {
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1042) + 32), 241u, 0u, 0);
                    SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1043) + 32), 241u, 1u, 0);
                }

                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1605) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1051) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1608) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1603) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1604) + 32), 241u, 0u, 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1606), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1611), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1607), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1610), 0);
                // Resets the second calibration object to type 0, matching the first group's reset
                // of the object at 120.
                SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 0);
            }
            else
            {
                ApplySecondGroupState(pCalibrationDlg);
            }
        }
        else
        {
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1041), 0);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1043), 0);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1605), 1);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1603), 1);
            EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1604), 1);
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Shows the first group's mode from the type short at 128, inside the calibration object at
    /// 120, then clears the first group's option flag at 5480. It starts by refreshing the second
    /// group's option buttons 1042/1043 from 5484/5492, so a call from either side keeps both
    /// groups' option checks in line with the stored flags.
    /// </summary>
    internal static unsafe void ApplyFirstGroupState(CCalibrationDlg* pCalibrationDlg)
    {
        int secondOption1Checked;
        int secondOption2Checked;
        // Checked only when the second group holds an option and that option is 1. With 5484 = 0,
        // both buttons are unchecked whatever 5492 holds.
        if (*(int*)((nint)pCalibrationDlg + 5484) != 0 && *(int*)((nint)pCalibrationDlg + 5492) == 1)
        {
            secondOption1Checked = 1;
        }
        else
        {
            secondOption1Checked = 0;
        }

        SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1042) + 32), 241u, (uint)secondOption1Checked, 0);
        if (*(int*)((nint)pCalibrationDlg + 5484) != 0 && *(int*)((nint)pCalibrationDlg + 5492) == 2)
        {
            secondOption2Checked = 1;
        }
        else
        {
            secondOption2Checked = 0;
        }

        SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1043) + 32), 241u, (uint)secondOption2Checked, 0);
        // Each case checks at most one of the mode buttons 1595, 1593, 1594, 1598 and 1050, and
        // unchecks the first group's option buttons 1040/1041. Control 1592 is enabled only for
        // type 2 and for unlisted values. Example: type 1 checks 1593 and disables 1592.
        switch (*(short*)((nint)pCalibrationDlg + 128))
        {
            case 0:
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1595) + 32), 241u, 1u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1050) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1040) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1041) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1598) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1593) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1594) + 32), 241u, 0u, 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 0);
                break;
            case 1:
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1595) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1050) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1040) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1041) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1598) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1593) + 32), 241u, 1u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1594) + 32), 241u, 0u, 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 0);
                break;
            case 2:
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1595) + 32), 241u, 0u, 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1050), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1040), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1041), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1598), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1593), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1594), 1);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 1);
                break;
            case 3:
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1595), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1050), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1040), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1041), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1598), 1);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1593), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1594), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 0);
                break;
            case 4:
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1595), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1050), 1);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1040), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1041), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1598), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1593), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1594), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 0);
                break;
            // Any value outside 0 to 4 is shown like type 2: 1594 is checked and 1592 is enabled.
            default:
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1595), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1050), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1040), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1041), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1598), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1593), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1594), 1);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1592), 1);
                break;
        }

        // Controls 1596, 1601 and 1597 are enabled only for type 1. For every other value,
        // including the default case, they are disabled.
        int indexEnabled = (*(short*)((nint)pCalibrationDlg + 128) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1596), indexEnabled);
        int valueEnabled = (*(short*)((nint)pCalibrationDlg + 128) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1601), valueEnabled);
        int slopeEnabled = (*(short*)((nint)pCalibrationDlg + 128) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1597), slopeEnabled);
        // Unlike the three controls above, 1600 follows GetCalibrationType on the calibration
        // object rather than the short at 128 read directly. After this, 5480 is cleared, so the
        // next UpdateFirstGroupControls takes the type path until an option is chosen again.
        int control1600Enabled = (GetCalibrationType((CCalibration*)((nint)pCalibrationDlg + 120)) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1600), control1600Enabled);
        *(int*)((nint)pCalibrationDlg + 5480) = 0;
    }

    /// <summary>
    /// Mirror of ApplyFirstGroupState for the second group. It refreshes the first group's option
    /// buttons 1040/1041 from 5480/5488. It then shows the type short at 2808, inside the object at
    /// 2800, and clears 5484 at the end.
    /// </summary>
    internal static unsafe void ApplySecondGroupState(CCalibrationDlg* pCalibrationDlg)
    {
        int firstOption1Checked;
        int firstOption2Checked;
        if (*(int*)((nint)pCalibrationDlg + 5480) != 0 && *(int*)((nint)pCalibrationDlg + 5488) == 1)
        {
            firstOption1Checked = 1;
        }
        else
        {
            firstOption1Checked = 0;
        }

        SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1040) + 32), 241u, (uint)firstOption1Checked, 0);
        if (*(int*)((nint)pCalibrationDlg + 5480) != 0 && *(int*)((nint)pCalibrationDlg + 5488) == 2)
        {
            firstOption2Checked = 1;
        }
        else
        {
            firstOption2Checked = 0;
        }

        SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1041) + 32), 241u, (uint)firstOption2Checked, 0);
        // Type 0 checks 1605, type 1 checks 1603, type 2 checks 1604 and enables 1602, type 3
        // checks 1608, and type 4 checks 1051. The second group's option buttons 1042/1043 are
        // unchecked in every case.
        switch (*(short*)((nint)pCalibrationDlg + 2808))
        {
            case 0:
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1605) + 32), 241u, 1u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1051) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1042) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1043) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1608) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1603) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1604) + 32), 241u, 0u, 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 0);
                break;
            case 1:
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1605) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1051) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1042) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1043) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1608) + 32), 241u, 0u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1603) + 32), 241u, 1u, 0);
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1604) + 32), 241u, 0u, 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 0);
                break;
            case 2:
                SendMessageA(*(int*)((nint)GetDlgItem((CWnd*)pCalibrationDlg, 1605) + 32), 241u, 0u, 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1051), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1042), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1043), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1608), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1603), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1604), 1);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 1);
                break;
            case 3:
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1605), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1051), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1042), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1043), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1608), 1);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1603), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1604), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 0);
                break;
            case 4:
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1605), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1051), 1);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1042), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1043), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1608), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1603), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1604), 0);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 0);
                break;
            // Unlisted values end up like type 2: 1604 is checked and 1602 is enabled. 1051 is
            // unchecked last, which gives the same set of checks as case 2.
            default:
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1605), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1608), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1042), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1043), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1603), 0);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1604), 1);
                EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1602), 1);
                SetCheck((CButton*)GetDlgItem((CWnd*)pCalibrationDlg, 1051), 0);
                break;
        }

        // Only type 1 enables 1606, 1611 and 1607. Control 1610 follows GetCalibrationType on the
        // object at 2800.
        int indexEnabled = (*(short*)((nint)pCalibrationDlg + 2808) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1606), indexEnabled);
        int valueEnabled = (*(short*)((nint)pCalibrationDlg + 2808) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1611), valueEnabled);
        int slopeEnabled = (*(short*)((nint)pCalibrationDlg + 2808) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1607), slopeEnabled);
        int control1610Enabled = (GetCalibrationType((CCalibration*)((nint)pCalibrationDlg + 2800)) == 1) ? 1 : 0;
        EnableWindow(GetDlgItem((CWnd*)pCalibrationDlg, 1610), control1610Enabled);
        *(int*)((nint)pCalibrationDlg + 5484) = 0;
    }

    /// <summary>
    /// Puts the first calibration back to type 0 and redraws it, which also drops any first-group
    /// option. The second group is redrawn only when it holds no option. ApplySecondGroupState
    /// clears 5484 and unchecks 1042/1043, so calling it would discard an option picked there.
    /// </summary>
    internal static unsafe void ResetFirstGroup(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 120), 0);
        ApplyFirstGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Records option 1 for the first group. The two groups may not hold the same option: if the
    /// second group already has option 1, it is reset to type 0 and redrawn, which also clears
    /// 5484.
    /// </summary>
    internal static unsafe void SelectFirstGroupOption1(CCalibrationDlg* pCalibrationDlg)
    {
        *(int*)((nint)pCalibrationDlg + 5480) = 1;
        *(int*)((nint)pCalibrationDlg + 5488) = 1;
        // Example: 5484 = 1 and 5492 = 1. The second calibration is set to 0 and
        // ApplySecondGroupState clears 5484, so the test at the end redraws the second group once
        // more.
        if (*(int*)((nint)pCalibrationDlg + 5484) != 0 && *(int*)((nint)pCalibrationDlg + 5492) == 1)
        {
            SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 0);
            ApplySecondGroupState(pCalibrationDlg);
        }

        // Must come after the two writes above, because it reads 5480 and 5488 to choose which
        // option button to check. Without a linked camera it ends in ApplyFirstGroupState, which
        // clears the flag just set.
        UpdateFirstGroupControls(pCalibrationDlg);
        // Redraws the second group, whose first steps re-check 1040 or 1041 from the first group's
        // flags. This is skipped while the second group holds its own option.
        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Same as SelectFirstGroupOption1 but with option 2; only a second group holding option 2 is
    /// reset.
    /// </summary>
    internal static unsafe void SelectFirstGroupOption2(CCalibrationDlg* pCalibrationDlg)
    {
        *(int*)((nint)pCalibrationDlg + 5480) = 1;
        *(int*)((nint)pCalibrationDlg + 5488) = 2;
        if (*(int*)((nint)pCalibrationDlg + 5484) != 0 && *(int*)((nint)pCalibrationDlg + 5492) == 2)
        {
            SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 0);
            ApplySecondGroupState(pCalibrationDlg);
        }

        UpdateFirstGroupControls(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Type 3 may be held by only one group. Once the first group switches to 3, a second group
    /// also at 3 is reset to 0.
    /// </summary>
    internal static unsafe void SetFirstGroupOptical(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 120), 3);
        ApplyFirstGroupState(pCalibrationDlg);
        // Reads the second group's type short directly. Example: both groups at 3, so the second
        // becomes 0, ApplySecondGroupState clears 5484, and the following test redraws the second
        // group again.
        if (*(short*)((nint)pCalibrationDlg + 2808) == 3)
        {
            SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 0);
            ApplySecondGroupState(pCalibrationDlg);
        }

        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Types 1, 2 and 4 are not exclusive. The first group's Linear, Table and PixelSize setters
    /// therefore only redraw the second group, and only when it has no option in effect.
    /// </summary>
    internal static unsafe void SetFirstGroupLinear(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 120), 1);
        ApplyFirstGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    internal static unsafe void SetFirstGroupTable(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 120), 2);
        ApplyFirstGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Mirror of ResetFirstGroup: the first group is redrawn only when 5480 is clear, so a
    /// first-group option survives.
    /// </summary>
    internal static unsafe void ResetSecondGroup(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 0);
        ApplySecondGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    internal static unsafe void SetSecondGroupLinear(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 1);
        ApplySecondGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    internal static unsafe void SetSecondGroupTable(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 2);
        ApplySecondGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Mirror of SelectFirstGroupOption1. It records option 1 for the second group, and resets the
    /// first group to 0 when that group already holds option 1.
    /// </summary>
    internal static unsafe void SelectSecondGroupOption1(CCalibrationDlg* pCalibrationDlg)
    {
        *(int*)((nint)pCalibrationDlg + 5484) = 1;
        *(int*)((nint)pCalibrationDlg + 5492) = 1;
        if (*(int*)((nint)pCalibrationDlg + 5480) != 0 && *(int*)((nint)pCalibrationDlg + 5488) == 1)
        {
            SetType((CCalibration*)((nint)pCalibrationDlg + 120), 0);
            ApplyFirstGroupState(pCalibrationDlg);
        }

        // Reads the 5484 and 5492 values just written. Without a linked camera it ends in
        // ApplySecondGroupState, which clears 5484 again.
        UpdateSecondGroupControls(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Option 2 for the second group; a first group holding option 2 is reset.
    /// </summary>
    internal static unsafe void SelectSecondGroupOption2(CCalibrationDlg* pCalibrationDlg)
    {
        *(int*)((nint)pCalibrationDlg + 5484) = 1;
        *(int*)((nint)pCalibrationDlg + 5492) = 2;
        if (*(int*)((nint)pCalibrationDlg + 5480) != 0 && *(int*)((nint)pCalibrationDlg + 5488) == 2)
        {
            SetType((CCalibration*)((nint)pCalibrationDlg + 120), 0);
            ApplyFirstGroupState(pCalibrationDlg);
        }

        UpdateSecondGroupControls(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Mirror of SetFirstGroupOptical. The first group is dropped to 0 if it is also in mode 3.
    /// </summary>
    internal static unsafe void SetSecondGroupOptical(CCalibrationDlg* pCalibrationDlg)
    {
        // Example: the first type short at 128 is 3. The first calibration is set to 0 and its
        // option flag is cleared, so the later test on 5480 redraws the first group again.
        SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 3);
        ApplySecondGroupState(pCalibrationDlg);
        if (*(short*)((nint)pCalibrationDlg + 128) == 3)
        {
            SetType((CCalibration*)((nint)pCalibrationDlg + 120), 0);
            ApplyFirstGroupState(pCalibrationDlg);
        }

        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Type 4 is not exclusive. Only the second group is redrawn, plus the first group when it has
    /// no option.
    /// </summary>
    internal static unsafe void SetSecondGroupPixelSize(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 2800), 4);
        ApplySecondGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5480) == 0)
        {
            ApplyFirstGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Same as SetSecondGroupPixelSize for the first group; the second group is redrawn only when
    /// 5484 is clear.
    /// </summary>
    internal static unsafe void SetFirstGroupPixelSize(CCalibrationDlg* pCalibrationDlg)
    {
        SetType((CCalibration*)((nint)pCalibrationDlg + 120), 4);
        ApplyFirstGroupState(pCalibrationDlg);
        if (*(int*)((nint)pCalibrationDlg + 5484) == 0)
        {
            ApplySecondGroupState(pCalibrationDlg);
        }
    }

    /// <summary>
    /// Allocates 244 bytes and runs the constructor. If the constructor throws, constructed stays false
    /// and the finally block frees the buffer. A null allocation returns null without constructing.
    /// </summary>
    internal static unsafe CObject* CreateChildFrame()
    {
        // 244 bytes is the size of the child frame; the int at 240 written by OnSizeChildFrame is
        // its last field.
        CChildFrame* memory = (CChildFrame*)@new(244u);
        bool constructed = false;
        CChildFrame* result;
        try
        {
            if (memory != null)
            {
                result = ConstructChildFrame(memory);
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
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)(&DeleteBuffer), memory);
            }
        }

        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* GetChildFrameRuntimeClass()
    {
        return GetThisChildFrameClass();
    }

    internal static unsafe AFX_MSGMAP* GetChildFrameMessageMap(CChildFrame* __this)
    {
        return GetChildFrameThisMessageMap();
    }

    /// <summary>
    /// Closing skips any MDI-specific override and goes straight to the frame-window close handler.
    /// </summary>
    internal static unsafe void OnCloseChildFrame(CMDIChildWnd* __this)
    {
        FrameWndOnClose((CFrameWnd*)__this);
    }

    internal static unsafe int OnCreateChildFrame(CChildFrame* __this, tagCREATESTRUCTA* cs)
    {
        return MDIChildWndOnCreate((CMDIChildWnd*)__this, cs);
    }

    internal static unsafe void OnSizeChildFrame(CChildFrame* __this, uint nType, int cx,
        int cy)
    {
        // Base MDI sizing runs first; the size type nType is then stored in the int at 240.
        MDIChildWndOnSize((CMDIChildWnd*)__this, nType, cx, cy);
        *(int*)((nint)__this + 240) = (int)nType;
    }

    internal static unsafe void OnShowChildFrame(CChildFrame* __this, int nCmdShow)
    {
        MDIChildWndActivateFrame((CMDIChildWnd*)__this, nCmdShow);
    }

    /// <summary>
    /// Sign-extends the two shorts at 12 and 14 into cx and cy and returns the same pointer.
    /// Example: stored shorts 640 and 480 give CSize(640, 480).
    /// </summary>
    internal static unsafe CSize* GetMemPictSize(CMemPict32* __this, CSize* result)
    {
        *(int*)result = *(short*)((nint)__this + 12);
        *(int*)((nint)result + 4) = *(short*)((nint)__this + 14);
        return result;
    }

    internal static unsafe void DoColorDlgDataExchange(CColorDlg* __this, CDataExchange* pDX)
    {
        // Binds the three dialog items to the member controls at 116, 200 and 284. The first two
        // are the controls compared against pScrollBar in OnColorDlgVScroll.
        DDX_Control(pDX, 1467, (CWnd*)((nint)__this + 116));
        DDX_Control(pDX, 1466, (CWnd*)((nint)__this + 200));
        DDX_Control(pDX, 1067, (CWnd*)((nint)__this + 284));
    }

    internal static unsafe AFX_MSGMAP* GetColorDlgMessageMap(CColorDlg* __this)
    {
        return GetColorDlgThisMessageMap();
    }

    /// <summary>
    /// The colour range is held as a start (short at 368) and a length (ushort at 370). The scroll
    /// bar at 200 moves the range start and the one at 116 moves the end. Message 1024 is
    /// TBM_GETPOS and 1029 is TBM_SETPOS.
    /// </summary>
    internal static unsafe void OnColorDlgVScroll(CColorDlg* __this, uint nSBCode, uint nPos,
        CScrollBar* pScrollBar)
    {
        // Here the range end stays fixed. Example: start 10 and length 20 give rangeEnd 29. A new
        // position of 15 gives span 14, so start becomes 15 and length 15. A position of 25 gives
        // span 4, so the slider is pushed back to 10.
        if (pScrollBar == (CScrollBar*)((nint)__this + 200))
        {
            int rangeEnd = *(short*)((nint)__this + 368) + *(ushort*)((nint)__this + 370) - 1;
            // The handle at 232 is the window handle of the control at 200, at that control's own
            // offset 32. The handle at 148 relates to the control at 116 in the same way.
            ushort newStart = (ushort)SendMessageA(*(int*)((nint)__this + 232), 1024u, 0u, 0);
            // If newStart lies beyond rangeEnd, the difference is negative and falls into the
            // restore branch, so the start never passes the end.
            int span = ((ushort)rangeEnd - newStart);
            // A span below 7 is refused, which keeps at least 8 entries in the range.
            if (span >= 7)
            {
                *(short*)((nint)__this + 368) = (short)((int)(uint)newStart);
                *(short*)((nint)__this + 370) = (short)(span + 1);
            }
            else
            {
                SendMessageA(*(int*)((nint)__this + 232), 1029u, 1u,
                    (int)(*(short*)((nint)__this + 368)));
            }

            // The four refresh calls run even when the move was refused, so labels, palette and
            // preview always match the stored start and length.
            UpdateColorDlgRange(__this);
            UpdateColorDlgLabels(__this);
            UpdateColorDlgPalette(__this);
            RedrawColorDlgPreview(__this);
        }

        // Here the start stays fixed. Example: start 10 and new end 30 give span 20, so the length
        // becomes 21 and covers 10 to 30. With start 10, length 20 and a new end of 12, span is 2,
        // so the slider is set back to 10 + 20 - 1 = 29.
        if (pScrollBar == (CScrollBar*)((nint)__this + 116))
        {
            ushort start = (ushort)(*(short*)((nint)__this + 368));
            ushort newEnd = (ushort)SendMessageA(*(int*)((nint)__this + 148), 1024u, 0u, 0);
            int span = newEnd - start;
            if (span >= 7)
            {
                *(short*)((nint)__this + 368) = (short)((int)(uint)start);
                *(short*)((nint)__this + 370) = (short)(span + 1);
            }
            else
            {
                SendMessageA(*(int*)((nint)__this + 148), 1029u, 1u,
                    (int)(*(short*)((nint)__this + 368)) + *(ushort*)((nint)__this + 370) - 1);
            }

            UpdateColorDlgRange(__this);
            UpdateColorDlgLabels(__this);
            UpdateColorDlgPalette(__this);
            RedrawColorDlgPreview(__this);
        }

        // Base scroll handling runs for every scroll bar, including ones that match neither
        // control.
        WndOnVScroll((CWnd*)__this, nSBCode, nPos, pScrollBar);
    }

    /// <summary>
    /// The int at 1440 holds the preview timer's id and the int at 1444 is a busy flag. A tick for
    /// that timer that arrives while the flag is 1 skips the redraw instead of nesting it.
    /// </summary>
    internal static unsafe void OnColorDlgTimer(CColorDlg* __this, uint nIDEvent)
    {
        if ((int)nIDEvent == *(int*)((nint)__this + 1440) && *(int*)((nint)__this + 1444) == 0)
        {
            *(int*)((nint)__this + 1444) = 1;
            RedrawColorDlgPreview(__this);
            *(int*)((nint)__this + 1444) = 0;
        }

        // Ticks for other timer ids, and skipped ticks, still reach the default handling.
        CallDefault((CWnd*)__this);
    }

    /// <summary>
    /// Kills the preview timer only when an id is stored, then zeroes the id so a second call kills
    /// nothing. Default handling runs in both cases.
    /// </summary>
    internal static unsafe void StopColorDlgTimer(CColorDlg* __this)
    {
        uint timerId = (uint)(*(int*)((nint)__this + 1440));
        if (timerId != 0)
        {
            KillTimer(*(int*)((nint)__this + 32), timerId);
            *(int*)((nint)__this + 1440) = 0;
        }

        CallDefault((CWnd*)__this);
    }

    /// <summary>
    /// Message 240 (BM_GETCHECK) reads the check state of button 1049. The result is kept in the
    /// int at 1448, and the preview is redrawn so it reflects the new state at once.
    /// </summary>
    internal static unsafe void OnColorDlgCheckBox(CColorDlg* __this)
    {
        HWND__* checkBox = (HWND__*)*(int*)((nint)GetDlgItem((CWnd*)__this, 1049) + 32);
        *(int*)((nint)__this + 1448) = SendMessageA(checkBox, 240u, 0u, 0);
        RedrawColorDlgPreview(__this);
    }

    internal static unsafe void UpdateWindowBase(CWnd* __this)
    {
        CallDefault(__this);
    }

    /// <summary>
    /// Forwards to the Win32 KillTimer using the window handle at offset 32, and returns its result
    /// unchanged.
    /// </summary>
    internal static unsafe int KillWindowTimer(CWnd* __this, uint nIDEvent)
    {
        return KillTimer(*(int*)((nint)__this + 32), nIDEvent);
    }

    /// <summary>
    /// Thin wrappers over trackbar messages sent to the handle at 32. 1024 reads the position, 1045
    /// sets the page size, and 1029 with wParam 1 sets the position and redraws.
    /// </summary>
    internal static unsafe int GetSliderPos(CSliderCtrl* __this)
    {
        return SendMessageA(*(int*)((nint)__this + 32), 1024u, 0u, 0);
    }

    internal static unsafe int SetSliderPageSize(CSliderCtrl* __this, int nSize)
    {
        return SendMessageA(*(int*)((nint)__this + 32), 1045u, 0u, nSize);
    }

    internal static unsafe void SetSliderPos(CSliderCtrl* __this, int nPos)
    {
        SendMessageA(*(int*)((nint)__this + 32), 1029u, 1u, nPos);
    }

    /// <summary>
    /// Draws on the device-context handle at offset 4. The stretch, select and palette wrappers
    /// below use that same handle.
    /// </summary>
    internal static unsafe int DrawRectangleOnDC(CDC* __this, int x1, int y1, int x2, int y2)
    {
        return Rectangle(*(int*)((nint)__this + 4), x1, y1, x2, y2);
    }

    /// <summary>
    /// Fills left, top, right and bottom in memory order, then returns result so the call can be
    /// used inline.
    /// </summary>
    internal static unsafe CRect* SetRectBounds(CRect* result, int left, int top, int right, int bottom)
    {
        *(int*)result = left;
        *(int*)((nint)result + 4) = top;
        *(int*)((nint)result + 8) = right;
        *(int*)((nint)result + 12) = bottom;
        return result;
    }

    /// <summary>
    /// A null source wrapper passes a null source handle to StretchBlt instead of reading pSrcDC.
    /// </summary>
    internal static unsafe int StretchBlitDC(CDC* __this, int x, int y, int nWidth, int nHeight,
        CDC* pSrcDC, int xSrc, int ySrc, int nSrcWidth, int nSrcHeight, uint dwRop)
    {
        HDC__* sourceDC;
        if (pSrcDC == null)
        {
            sourceDC = null;
        }
        else
        {
            sourceDC = (HDC__*)*(int*)((nint)pSrcDC + 4);
        }

        return StretchBlt(*(int*)((nint)__this + 4), x, y, nWidth, nHeight, sourceDC, xSrc, ySrc,
            nSrcWidth, nSrcHeight, dwRop);
    }

    /// <summary>
    /// A null bitmap wrapper selects a null handle instead of reading pBitmap.
    /// </summary>
    internal static unsafe CBitmap* SelectBitmapIntoDC(CDC* __this, CBitmap* pBitmap)
    {
        void* bitmapHandle;
        if (pBitmap == null)
        {
            bitmapHandle = null;
        }
        else
        {
            bitmapHandle = (void*)(*(int*)((nint)pBitmap + 4));
        }

        return (CBitmap*)SelectObjectHandle(*(int*)((nint)__this + 4), bitmapHandle);
    }

    /// <summary>
    /// Returns 0 for a null wrapper, otherwise the handle at offset 4.
    /// </summary>
    internal static unsafe HDC__* GetDCHandle(CDC* __this)
    {
        int result;
        if (__this == null)
        {
            result = 0;
        }
        else
        {
            result = *(int*)((nint)__this + 4);
        }

        return (HDC__*)result;
    }

    /// <summary>
    /// When pDC is null, CreateCompatibleDC receives null and creates a memory DC compatible with
    /// the screen. The new handle is attached to __this.
    /// </summary>
    internal static unsafe int CreateMemoryDC(CDC* __this, CDC* pDC)
    {
        HDC__* referenceDC;
        if (pDC == null)
        {
            referenceDC = null;
        }
        else
        {
            referenceDC = (HDC__*)*(int*)((nint)pDC + 4);
        }

        return AttachDC(__this, CreateCompatibleDC(referenceDC));
    }

    internal static unsafe uint SetBitmapBits(CBitmap* __this, uint dwCount, void* lpBits)
    {
        return (uint)SetBitmapBits(*(int*)((nint)__this + 4), dwCount, lpBits);
    }

    /// <summary>
    /// Reads the handle at offset 8, not the one at 4 used by the drawing wrappers, so capabilities
    /// come from that second handle.
    /// </summary>
    internal static unsafe int GetDeviceCapability(CDC* __this, int nIndex)
    {
        return GetDeviceCaps(*(int*)((nint)__this + 8), nIndex);
    }

    /// <summary>
    /// pDC must not be null here, because its handle at offset 4 is read directly. The new bitmap
    /// handle is attached to __this.
    /// </summary>
    internal static unsafe int CreateCompatibleBitmapFor(CBitmap* __this, CDC* pDC,
        int nWidth, int nHeight)
    {
        return AttachGdiObject((CGdiObject*)__this, (void*)CreateCompatibleBitmap(*(int*)((nint)pDC + 4), nWidth, nHeight));
    }

    internal static unsafe uint GetPaletteEntriesOf(CPalette* __this, uint nStartIndex,
        uint nNumEntries, tagPALETTEENTRY* lpPaletteColors)
    {
        return GetPaletteEntries(*(int*)((nint)__this + 4), nStartIndex, nNumEntries, lpPaletteColors);
    }

    internal static unsafe uint RealizeDCPalette(CDC* __this)
    {
        return RealizePalette(*(int*)((nint)__this + 4));
    }

    /// <summary>
    /// Writes cx, then cy, and returns __this so the call can be chained.
    /// </summary>
    internal static unsafe CSize* SetSizeValues(CSize* __this, int initCX, int initCY)
    {
        *(int*)__this = initCX;
        *(int*)((nint)__this + 4) = initCY;
        return __this;
    }

    internal static unsafe AFX_MSGMAP* GetColorStaticMessageMap(CColorStaticST* __this)
    {
        return GetColorStaticThisMessageMap();
    }

    /// <summary>
    /// Base destroy runs first. The blink timer whose id is at 84 is then killed if one was
    /// started, and the three brushes at 128, 136 and 144 are deleted.
    /// </summary>
    internal static unsafe void OnDestroyColorStatic(CColorStaticST* __this)
    {
        WndOnDestroy((CWnd*)__this);
        uint timerId = (uint)(*(int*)((nint)__this + 84));
        if (timerId > 0)
        {
            KillTimer(*(int*)((nint)__this + 32), timerId);
        }

        DeleteGdiObject((CGdiObject*)((nint)__this + 128));
        DeleteGdiObject((CGdiObject*)((nint)__this + 136));
        DeleteGdiObject((CGdiObject*)((nint)__this + 144));
    }

    /// <summary>
    /// uint.MaxValue picks system colour 18 instead of a literal colour. The whole control is then
    /// invalidated with erase, so the new colour shows on the next paint.
    /// </summary>
    internal static unsafe void SetTextColor(CColorStaticST* __this, uint crTextColor)
    {
        if (!(crTextColor == uint.MaxValue))
        {
            *(int*)((nint)__this + 88) = (int)crTextColor;
        }
        else
        {
            *(int*)((nint)__this + 88) = (int)GetSysColor(18);
        }

        InvalidateRect(*(int*)((nint)__this + 32), 0, 1);
    }

    internal static unsafe uint GetTextColor(CColorStaticST* __this)
    {
        return (uint)(*(int*)((nint)__this + 88));
    }

    /// <summary>
    /// Same rule as SetTextColor, with system colour 15 as the fallback. The background brush at
    /// 128 is rebuilt from the stored colour so painting uses the new value.
    /// </summary>
    internal static unsafe void SetBkColor(CColorStaticST* __this, uint crBkColor)
    {
        if (!(crBkColor == uint.MaxValue))
        {
            *(int*)((nint)__this + 100) = (int)crBkColor;
        }
        else
        {
            *(int*)((nint)__this + 100) = (int)GetSysColor(15);
        }

        // Deleting first releases the old brush before a new one is attached to the same wrapper.
        DeleteGdiObject((CGdiObject*)((nint)__this + 128));
        uint color = (uint)(*(int*)((nint)__this + 100));
        AttachGdiObject((CGdiObject*)((nint)__this + 128), (void*)CreateSolidBrush(color));
        InvalidateRect(*(int*)((nint)__this + 32), 0, 1);
    }

    internal static unsafe uint GetBkColor(CColorStaticST* __this)
    {
        return (uint)(*(int*)((nint)__this + 100));
    }

    /// <summary>
    /// Only stores the two blink text colours; nothing is repainted here.
    /// </summary>
    internal static unsafe void SetBlinkTextColors(CColorStaticST* __this, uint crBlinkTextColor1,
        uint crBlinkTextColor2)
    {
        *(int*)((nint)__this + 92) = (int)crBlinkTextColor1;
        *(int*)((nint)__this + 96) = (int)crBlinkTextColor2;
    }

    /// <summary>
    /// Any running blink timer is killed first, so repeated calls leave at most one timer. The flag
    /// at 112 takes bStart and the int at 120 is reset to 0.
    /// </summary>
    internal static unsafe void StartBlinkTimer(CColorStaticST* __this, int bStart, uint nElapse)
    {
        uint timerId = (uint)(*(int*)((nint)__this + 84));
        if (timerId > 0)
        {
            KillTimer(*(int*)((nint)__this + 32), timerId);
            *(int*)((nint)__this + 84) = 0;
        }

        *(int*)((nint)__this + 112) = bStart;
        *(int*)((nint)__this + 120) = 0;
        // Only a value of exactly 1 starts the timer; other nonzero values are stored, but no
        // timer runs.
        if (bStart == 1)
        {
            uint period;
            // Codes 0, 1 and 2 select 2000, 1000 and 500 ms; any other value is used as the period
            // itself, e.g. 250 gives 250 ms. The id SetTimer returns is kept at 84, which is the
            // value the kill steps test.
            switch (nElapse)
            {
                case 0u:
                    period = 2000u;
                    break;
                case 1u:
                    period = 1000u;
                    break;
                case 2u:
                    period = 500u;
                    break;
                default:
                    period = nElapse;
                    break;
            }

            *(int*)((nint)__this + 84) = (int)SetTimer(*(int*)((nint)__this + 32), 1u, period, 0);
        }
    }

    /// <summary>
    /// Stores both blink background colours and rebuilds the brushes at 136 and 144 from them. Each
    /// old brush is deleted before its replacement is attached, and the control is then repainted.
    /// </summary>
    internal static unsafe void SetBlinkBkColors(CColorStaticST* __this, uint crBlinkBkColor1,
        uint crBlinkBkColor2)
    {
        *(int*)((nint)__this + 104) = (int)crBlinkBkColor1;
        *(int*)((nint)__this + 108) = (int)crBlinkBkColor2;
        DeleteGdiObject((CGdiObject*)((nint)__this + 136));
        uint color1 = (uint)(*(int*)((nint)__this + 104));
        AttachGdiObject((CGdiObject*)((nint)__this + 136), (void*)CreateSolidBrush(color1));
        DeleteGdiObject((CGdiObject*)((nint)__this + 144));
        uint color2 = (uint)(*(int*)((nint)__this + 108));
        AttachGdiObject((CGdiObject*)((nint)__this + 144), (void*)CreateSolidBrush(color2));
        InvalidateRect(*(int*)((nint)__this + 32), 0, 1);
    }
}
