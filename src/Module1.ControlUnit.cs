// The streak camera's control-unit panel (src/Module1.3.cs): its template, message map, start of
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
	internal static unsafe AFX_MSGMAP* fdj()
	{
		if (s_controlUnitMap == null)
		{
			s_controlUnitMap = MessageMaps.Build(
				MsgMapEntry.Notify(1, 1069, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&StoreSelectedIndex),
				MsgMapEntry.Notify(1, 1070, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ApplyRangeSelection),
				MsgMapEntry.Notify(1, 1615, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ApplyListSelection),
				MsgMapEntry.Notify(0, 1028, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&EnableOptoOutput),
				MsgMapEntry.Notify(0, 1029, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&DisableOptoOutput),
				MsgMapEntry.Notify(0, 1443, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ToggleFirstOutput),
				MsgMapEntry.Notify(0, 1444, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&ToggleSecondOutput),
				MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<CControlUnitDlg*, uint, CPoint, void>)&OnMouseDown),
				MsgMapEntry.Activate((delegate*<void*, uint, CWnd*, int, void>)(delegate*<CControlUnitDlg*, uint, CWnd*, int, void>)&OnActivateState),
				MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&CloseControlUnitDlg),
				MsgMapEntry.Message0(WM_CLOSE, (delegate*<void*, void>)(delegate*<CControlUnitDlg*, void>)&CloseControlUnitDlg));
		}
		return s_controlUnitMap;
	}

	/// <summary>OnInitDialog: the panel's own part (InitializeDialog), then the status poll
	/// (StatusTimerControlUnitDlg) as a worker thread, its run flag (+1240) set.</summary>
	internal static unsafe int OnInitControlUnitDlg(CControlUnitDlg* dialog)
	{
		InitializeDialog(dialog);
		*(sbyte*)((byte*)dialog + 1240) = 1;
		AfxBeginThread((delegate*<void*, uint>)&StatusTimerControlUnitDlg, dialog);
		return 1;
	}

	/// <summary>Closing ends the poll (its run flag cleared) and hides the panel.</summary>
	internal static unsafe void CloseControlUnitDlg(CControlUnitDlg* dialog)
	{
		*(sbyte*)((byte*)dialog + 1240) = 0;
		CancelDialog((CDialog*)dialog);
	}

	/// <summary>The app's streak camera (+6420, where the start keeps it).</summary>
	internal static unsafe Velsalor.StreakCamera* gvd(COpto32App* app) => (Velsalor.StreakCamera*)*(int*)((byte*)app + 6420);

	/// <summary>The controls follow the status just read; the device is on while bit 0x80 is
	/// clear.</summary>
	internal static unsafe void fdm(CControlUnitDlg* dialog)
	{
		UpdateControlStates(dialog, (*(ushort*)((byte*)dialog + 120) & 0x80) == 0 ? 1 : 0);
	}

	/// <summary>The panel is repainted with the status just read.</summary>
	internal static unsafe void fdn(CControlUnitDlg* dialog) => UpdateWindow(*(int*)((byte*)dialog + 32));
}
