// The streak camera's control-unit panel (src/Module1.Curve.cs): its template, message map, start of
// the status poll, and the helpers its functions call.
internal partial class Module1
{
	internal static readonly unsafe WndClass ControlUnitDlgClass = new WndClass("CControlUnitDlg")
	{
		Controls = Join(
			Controls("ComboBox", 1069, 1070, 1615),
			Controls("Button", 1028, 1029, 1338, 1339, 1441, 1443, 1444, 1447),
			Controls("Static", 1085, 1086)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CControlUnitDlg*, AFX_MSGMAP*>)&GetControlUnitMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CControlUnitDlg*, CDataExchange*, void>)&ExchangeControlData,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CControlUnitDlg*, int>)&OnInitControlUnitDlg,
	};

	private static unsafe AFX_MSGMAP* s_controlUnitMap;

	/// <summary>Speed combos 1069/1070 and shutter combo 1615 on a new selection (CBN_SELCHANGE),
	/// device on/off 1028/1029 and the unit outputs 1443/1444 on a click, activation by the mouse,
	/// and closing.</summary>
	internal static unsafe AFX_MSGMAP* GetControlUnitThisMessageMap()
	{
		if (s_controlUnitMap == null)
		{
			s_controlUnitMap = MessageMaps.Build(
				MsgMapEntry.Notify(1, 1069, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ApplyFirstUnitSpeed),
				MsgMapEntry.Notify(1, 1070, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ApplySecondUnitSpeed),
				MsgMapEntry.Notify(1, 1615, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ApplyShutterSelection),
				MsgMapEntry.Notify(0, 1028, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&EnableOptoOutput),
				MsgMapEntry.Notify(0, 1029, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&DisableOptoOutput),
				MsgMapEntry.Notify(0, 1443, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ToggleFirstOutput),
				MsgMapEntry.Notify(0, 1444, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ToggleSecondOutput),
				MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<CControlUnitDlg*, uint, CPoint, void>)&OnControlUnitLButtonDown),
				MsgMapEntry.Activate((delegate*<void*, uint, CWnd*, int, void>)(delegate*<CControlUnitDlg*, uint, CWnd*, int, void>)&OnActivateState),
				MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&CloseControlUnitDlg),
				MsgMapEntry.Message0(WM_CLOSE, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&CloseControlUnitDlg));
		}
		return s_controlUnitMap;
	}

	/// <summary>OnInitDialog: the panel's own part (InitializeDialog), the camera's configuration
	/// (ReadControlUnitConfig), then the status poll (PollControlUnitStatus) as a worker thread,
	/// its run flag (+1240) set.</summary>
	internal static unsafe int OnInitControlUnitDlg(CControlUnitDlg* dialog)
	{
		InitializeDialog(dialog);
		ReadControlUnitConfig(dialog);
		*(sbyte*)((byte*)dialog + 1240) = 1;
		AfxBeginThread((delegate*<void*, uint>)&PollControlUnitStatus, dialog);
		return 1;
	}

	/// <summary>The panel's copy of the camera's configuration: the camera's (tagCameraConfig, 32
	/// bytes) at +172, each present unit's (tagUnitConfig, 518 bytes) at +204 and +722, as
	/// UpdateControlStates reads them (+202, +718, +1236). The combos list what it reports: each
	/// unit's speeds (1069, 1070; an SBU's modes), the shutter modes (1615, the item data its
	/// shutter value); an item's text is its number.</summary>
	internal static unsafe void ReadControlUnitConfig(CControlUnitDlg* dialog)
	{
		Velsalor.StreakCamera* camera = GetStreakCamera(CurrentApp());
		byte* config = (byte*)dialog + 172;
		if (GetConfig(camera, (Velsalor.tagCameraConfig*)config))
		{
			for (int i = 0; i < *(ushort*)(config + 12); i++)
			{
				AddNumberedItem(dialog, 1615, i, *(ushort*)(config + 14 + 2 * i));
			}
		}
		for (ushort unit = 1; unit <= 2; unit++)
		{
			byte* unitConfig = (byte*)dialog + 204 + 518 * (unit - 1);
			if (GetUnitConfig(camera, unit, (Velsalor.tagUnitConfig*)unitConfig))
			{
				for (int i = 0; i < *(ushort*)(unitConfig + 4); i++)
				{
					AddNumberedItem(dialog, unit == 1 ? 1069 : 1070, i, (uint)i);
				}
			}
		}
	}

	private static unsafe void AddNumberedItem(CControlUnitDlg* dialog, int id, int number, uint data)
	{
		var combo = (CComboBox*)GetDlgItem((CWnd*)dialog, id);
		fixed (byte* text = System.Text.Encoding.ASCII.GetBytes(number + "\0"))
		{
			SetComboItemData(combo, AddString(combo, (sbyte*)text), data);
		}
	}

	/// <summary>Closing ends the poll (its run flag cleared) and hides the panel.</summary>
	internal static unsafe void CloseControlUnitDlg(CControlUnitDlg* dialog)
	{
		*(sbyte*)((byte*)dialog + 1240) = 0;
		CancelDialog((CDialog*)dialog);
	}

	/// <summary>The controls follow the status just read; the device is on while bit 0x80 is
	/// clear.</summary>
	internal static unsafe void UpdateControlsFromStatus(CControlUnitDlg* dialog)
	{
		UpdateControlStates(dialog, (*(ushort*)((byte*)dialog + 120) & 0x80) == 0 ? 1 : 0);
	}

	/// <summary>The panel is repainted with the status just read.</summary>
	internal static unsafe void RepaintControlUnit(CControlUnitDlg* dialog) => UpdateWindow(*(int*)((byte*)dialog + 32));
}
