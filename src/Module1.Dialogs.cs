// The program's dialog classes as the framework sees them (their templates, data exchange and
// message maps), and the dialog functions the code calls but does not hold.
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// The standard Windows close message and dialog command IDs. The maps below route IDOK and
	/// IDCANCEL clicks and WM_CLOSE with these values.
	/// </summary>
	internal const uint WM_CLOSE = 0x0010;
	internal const uint IDOK = 1;
	internal const uint IDCANCEL = 2;

	/// <summary>
	/// Makes one DialogControl per id, all of the given window class, in argument order. No ids
	/// gives an empty array.
	/// </summary>
	private static DialogControl[] Controls(string className, params int[] ids)
	{
		var controls = new DialogControl[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			controls[i] = new DialogControl(ids[i], className);
		}
		return controls;
	}

	/// <summary>
	/// Concatenates in argument order, so a template's control order is the order of its Controls
	/// calls. For example, the acquisition panel joins 1 static, 7 edits, 13 combos and 6 buttons
	/// into 27 entries.
	/// </summary>
	private static DialogControl[] Join(params DialogControl[][] parts)
	{
		var all = new System.Collections.Generic.List<DialogControl>();
		foreach (var part in parts)
		{
			all.AddRange(part);
		}
		return all.ToArray();
	}

	internal static readonly unsafe WndClass AcquireSystemDlgClass = new WndClass("CAcquireSystemDlg")
	{
		Controls = Join(
			Controls("Static", 1019),
			Controls("Edit", 1575, 1574, 1052, 1571, 1089, 1583, 1581),
			Controls("ComboBox", 1058, 1057, 1056, 1055, 1053, 1579, 1411, 1409, 1032, 1374, 1589, 1437, 1438),
			Controls("Button", 1325, 1347, 1030, 1355, 1432, 1423)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CAcquireSystemDlg*, AFX_MSGMAP*>)&GetAcquireMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CAcquireSystemDlg*, CDataExchange*, void>)&DoAcquireDataExchange,
	};

	/// <summary>
	/// Buttons 1 and 2 are the IDOK and IDCANCEL values. GetMessageMap, DoDataExchange and
	/// OnInitDialog are overloads chosen by the parameter type in each cast, so this setup and the
	/// parameters panel below get different functions of the same names.
	/// </summary>
	internal static readonly unsafe WndClass SpectrometerSetupClass = new WndClass("CSpectrometerSetup")
	{
		Controls = Controls("Button", 1, 2, 1005, 1036, 1075, 1351, 1358, 1389),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CSpectrometerSetup*, AFX_MSGMAP*>)&GetMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CSpectrometerSetup*, CDataExchange*, void>)&DoDataExchange,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CSpectrometerSetup*, int>)&OnInitDialog,
	};

	/// <summary>The spectrometer setup's parameters panel (+184 of the setup, a child of it): the six
	/// controls it binds (their kinds are not in the code), OK and Cancel.</summary>
	internal static readonly unsafe WndClass ParametersConfigClass = new WndClass("CParametersConfig")
	{
		Controls = Join(Controls("", 1472, 1350, 1035, 1036, 1034, 1026), Controls("Button", 1, 2)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CParametersConfig*, AFX_MSGMAP*>)&GetMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CParametersConfig*, CDataExchange*, void>)&DoDataExchangeControls,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CParametersConfig*, int>)&OnInitDialog,
	};

	/// <summary>The two axis groups: mode radios, options 1040-1043 and the controls each mode
	/// enables.</summary>
	internal static readonly unsafe WndClass CalibrationDlgClass = new WndClass("CCalibrationDlg")
	{
		Controls = Join(
			Controls("Button", 1595, 1593, 1594, 1598, 1050, 1605, 1603, 1604, 1608, 1051, 1040, 1041, 1042, 1043, 1592, 1602),
			Controls("Edit", 1596, 1601, 1597, 1600, 1606, 1611, 1607, 1610)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CCalibrationDlg*, AFX_MSGMAP*>)&GetCalibrationMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CCalibrationDlg*, CDataExchange*, void>)&DoCalibrationDataExchange,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CCalibrationDlg*, int>)&InitCalibrationDialog,
	};

	/// <summary>
	/// InitColorDialog (src/Module1.Colors.cs) gives trackbars 1467 and 1466 their 0-255 range. The
	/// WM_DESTROY entry in GetColorDlgThisMessageMap stops the preview timer that InitColorDialog
	/// starts.
	/// </summary>
	internal static readonly unsafe WndClass ColorDlgClass = new WndClass("CColorDlg")
	{
		Controls = Join(Controls("msctls_trackbar32", 1467, 1466), Controls("Static", 1067), Controls("Button", 1049)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CColorDlg*, AFX_MSGMAP*>)&GetColorDlgMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CColorDlg*, CDataExchange*, void>)&DoColorDlgDataExchange,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CColorDlg*, int>)&InitColorDialog,
	};

	private static unsafe AFX_MSGMAP* s_acquireMap;
	private static unsafe AFX_MSGMAP* s_statusMap;
	private static unsafe AFX_MSGMAP* s_setupMap;
	private static unsafe AFX_MSGMAP* s_arithmeticMap;
	private static unsafe AFX_MSGMAP* s_calibrationMap;

	/// <summary>
	/// The timer entry serves the 250 ms status poll that OpenGrabberSettings starts. Cancel and
	/// WM_CLOSE both lead to CloseAcquirePanel, so the poll's timer is killed whichever way the
	/// panel closes.
	/// </summary>
	internal static unsafe AFX_MSGMAP* GetAcquireThisMessageMap()
	{
		if (s_acquireMap == null)
		{
			s_acquireMap = MessageMaps.Build(
				MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<CAcquireSystemDlg*, uint, void>)&OnTimer),
				MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CAcquireSystemDlg*, void>)&CloseAcquirePanel),
				MsgMapEntry.Message0(WM_CLOSE, (delegate*<void*, void>)(delegate*<CAcquireSystemDlg*, void>)&CloseAcquirePanel));
		}
		return s_acquireMap;
	}

	/// <summary>The acquisition panel closes: its status timer (OpenGrabberSettings) is killed.</summary>
	internal static unsafe void CloseAcquirePanel(CAcquireSystemDlg* self)
	{
		// Timer id 1 is the one OpenGrabberSettings sets on this window. Killing it before the
		// close keeps the poll from ticking on a closed panel.
		KillTimer((int)self->m_hWnd, 1u);
		CloseDialog(self);
	}

	internal static unsafe AFX_MSGMAP* GetStatusThisMessageMap()
	{
		if (s_statusMap == null)
		{
			// The status dialog handles only Cancel.
			s_statusMap = MessageMaps.Build(MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CStatusDialog*, void>)&CloseDialog));
		}
		return s_statusMap;
	}

	internal static unsafe AFX_MSGMAP* GetSetupThisMessageMap()
	{
		if (s_setupMap == null)
		{
			// Only Cancel is mapped for the spectrometer setup; OK has no entry in this map.
			s_setupMap = MessageMaps.Build(MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CSpectrometerSetup*, void>)&OnSpectrometerSetupCancel));
		}
		return s_setupMap;
	}

	private static unsafe AFX_MSGMAP* s_parametersMap;

	/// <summary>The parameters panel's map: OK pushes its settings to the setup, Cancel resets and
	/// closes it.</summary>
	internal static unsafe AFX_MSGMAP* GetParametersConfigThisMessageMap()
	{
		if (s_parametersMap == null)
		{
			// OK pushes the panel's settings to the spectrometer; Cancel resets the panel and
			// closes it.
			s_parametersMap = MessageMaps.Build(
				MsgMapEntry.Command(IDOK, (delegate*<void*, void>)(delegate*<CParametersConfig*, void>)&PushSettingsToSpectrometer),
				MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CParametersConfig*, void>)&ResetAndClose));
		}
		return s_parametersMap;
	}

	internal static unsafe AFX_MSGMAP* GetArithmeticThisMessageMap()
	{
		if (s_arithmeticMap == null)
		{
			s_arithmeticMap = MessageMaps.Build();
		}
		return s_arithmeticMap;
	}

	internal static unsafe AFX_MSGMAP* GetCalibrationThisMessageMap()
	{
		if (s_calibrationMap == null)
		{
			// Click only retypes a handler pointer to the untyped form MsgMapEntry.Notify takes,
			// which keeps the 14 entries short. Each group maps seven buttons: reset, linear,
			// table, optical, pixel size and two options. Buttons 1592 and 1602 are in the
			// template but have no entry.
			delegate*<void*, void> Click(delegate*<CCalibrationDlg*, void> handler) => (delegate*<void*, void>)handler;
			s_calibrationMap = MessageMaps.Build(
				MsgMapEntry.Notify(0, 1595, Click(&ResetFirstGroup)),
				MsgMapEntry.Notify(0, 1593, Click(&SetFirstGroupLinear)),
				MsgMapEntry.Notify(0, 1594, Click(&SetFirstGroupTable)),
				MsgMapEntry.Notify(0, 1598, Click(&SetFirstGroupOptical)),
				MsgMapEntry.Notify(0, 1050, Click(&SetFirstGroupPixelSize)),
				MsgMapEntry.Notify(0, 1040, Click(&SelectFirstGroupOption1)),
				MsgMapEntry.Notify(0, 1041, Click(&SelectFirstGroupOption2)),
				MsgMapEntry.Notify(0, 1605, Click(&ResetSecondGroup)),
				MsgMapEntry.Notify(0, 1603, Click(&SetSecondGroupLinear)),
				MsgMapEntry.Notify(0, 1604, Click(&SetSecondGroupTable)),
				MsgMapEntry.Notify(0, 1608, Click(&SetSecondGroupOptical)),
				MsgMapEntry.Notify(0, 1051, Click(&SetSecondGroupPixelSize)),
				MsgMapEntry.Notify(0, 1042, Click(&SelectSecondGroupOption1)),
				MsgMapEntry.Notify(0, 1043, Click(&SelectSecondGroupOption2)));
		}
		return s_calibrationMap;
	}

	/// <summary>Both groups show their calibration; the options only while the camera is linked.</summary>
	internal static unsafe int InitCalibrationDialog(CCalibrationDlg* self)
	{
		// The base init runs first so the controls exist before the two groups set them. Returning
		// 1 lets the framework give the first control the focus.
		InitDialogBase((CDialog*)self);
		UpdateFirstGroupControls(self);
		UpdateSecondGroupControls(self);
		return 1;
	}

	private static unsafe AFX_MSGMAP* s_colorDlgMap;

	internal static unsafe AFX_MSGMAP* GetColorDlgThisMessageMap()
	{
		if (s_colorDlgMap == null)
		{
			// 0x0115 is WM_VSCROLL, how the sliders report their moves. 0x0002 is WM_DESTROY,
			// where the preview timer (+1440) is stopped.
			s_colorDlgMap = MessageMaps.Build(
				MsgMapEntry.Scroll(0x0115, (delegate*<void*, uint, uint, CScrollBar*, void>)(delegate*<CColorDlg*, uint, uint, CScrollBar*, void>)&OnColorDlgVScroll),
				MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<CColorDlg*, uint, void>)&OnColorDlgTimer),
				MsgMapEntry.Notify(0, 1049, (delegate*<void*, void>)(delegate*<CColorDlg*, void>)&OnColorDlgCheckBox),
				MsgMapEntry.Message0(0x0002, (delegate*<void*, void>)(delegate*<CColorDlg*, void>)&StopColorDlgTimer));
		}
		return s_colorDlgMap;
	}

	/// <summary>The grabber's state on the panel: LED 1325 lit while grabbing, LED 1347 for the
	/// acquisition mode. bForce repaints the panel as well.</summary>
	internal static unsafe void ShowCameraStatus(CAcquireSystemDlg* self, int bForce)
	{
		// LED 1325 is checked for any nonzero Status. LED 1347 takes AcquisitionMode unchanged, so
		// its value goes straight to SetCheck.
		SetCheck((CButton*)&self->m_ctrlLED, self->m_Status.Status != 0 ? 1 : 0);
		SetCheck((CButton*)&self->m_ctrlLED2, self->m_Status.AcquisitionMode);
		if (bForce != 0)
		{
			UpdateWindow((int)self->m_hWnd);
		}
	}

	internal static unsafe void ResetAcquireView(CAcquireSystemDlg* self)
	{
		// A zeroed status turns both LEDs off, and the forced repaint shows this at once.
		self->m_Status = default(FG_CAMERA_STATUS);
		ShowCameraStatus(self, 1);
	}

	/// <summary>The buttons follow the spectrometer (+1040): usable when one is connected (+4).</summary>
	internal static unsafe void InitResources(CSpectrometerSetup* setup)
	{
		// The int at +1040 is used as an address. When it is zero the byte at +4 is not read and
		// the buttons are disabled; otherwise that byte decides.
		int spectrometer = *(int*)((byte*)setup + 1040);
		EnableControls(setup, spectrometer != 0 && *(byte*)(spectrometer + 4) != 0);
	}

	/// <summary>A change of resources is pending while the parameters panel is open (+172).</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ControlResource(CSpectrometerSetup* setup)
	{
		// Any nonzero byte counts as open.
		return *(byte*)((byte*)setup + 172) != 0;
	}

	/// <summary>The parameters panel (+184) closes without its change, as its own cancel
	/// (ResetAndClose, src/Module1.GeometricCorrection.cs) closes it.</summary>
	internal static unsafe void AbortResourcesChangement(CSpectrometerSetup* setup)
	{
		*(byte*)((byte*)setup + 172) = 0;
		// The pending flag is cleared before the panel is cancelled. InitResources then sets the
		// buttons again from the spectrometer's state.
		CancelDialog((CDialog*)((byte*)setup + 184));
		InitResources(setup);
	}

	/// <summary>The parameters panel shows the parameters just saved into it.</summary>
	internal static unsafe void FillParamSave(CParametersConfig* config)
	{
		// +32 holds the panel's window handle. Data is pushed to the controls (UpdateData with 0)
		// only while that window exists.
		if (*(int*)((byte*)config + 32) != 0)
		{
			UpdateData((CWnd*)config, 0);
		}
	}

	/// <summary>The panel's six controls (DoDataExchangeControls) follow enable.</summary>
	internal static unsafe void ChangeParamData(CParametersConfig* config, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		// Each offset is one of the six bound controls. Its window handle sits 32 bytes into it,
		// as the panel's own handle does.
		foreach (int offset in new[] { 176, 344, 428, 512, 596, 764 })
		{
			EnableWindow(*(int*)((byte*)config + offset + 32), enable ? 1 : 0);
		}
	}
}
