// The password, photon-counting and sequence dialogs of src/Module1.ProgressBarAndSensorSize.cs: their templates and
// message maps, and the photon-counting dialog's update and mode.
internal partial class Module1
{
	/// <summary>
	/// The password dialog's edit 1404 and its OK (1) and Cancel (2) buttons, with hooks for the
	/// message map, the data exchange and the initialisation.
	/// </summary>
	internal static readonly unsafe WndClass PasswordClass = new WndClass("CPassword")
	{
		Controls = Join(Controls("Edit", 1404), Controls("Button", 1, 2)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CPassword*, AFX_MSGMAP*>)&GetPasswordMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CPassword*, CDataExchange*, void>)&ExchangePasswordControls,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CPassword*, int>)&InitializePasswordDialog,
	};

	/// <summary>
	/// Static 1352 shows the count and check box 1049 is the counting mode that
	/// ApplyPhotonCountingMode reads; only a message map and the data exchange are hooked.
	/// </summary>
	internal static readonly unsafe WndClass PhotonCountingClass = new WndClass("CPhotonCountingDlg")
	{
		Controls = Join(Controls("Static", 1352), Controls("Button", 1049, 1, 2)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CPhotonCountingDlg*, AFX_MSGMAP*>)&GetPhotonCountingMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CPhotonCountingDlg*, CDataExchange*, void>)&ExchangePhotonCountingControls,
	};

	/// <summary>Check box 1047 and the four controls it enables; check box 1387 and the two groups
	/// it switches.</summary>
	internal static readonly unsafe WndClass SequenceClass = new WndClass("CSequenceDlg")
	{
		Controls = Join(
			Controls("Static", 1516),
			Controls("Edit", 1025, 1016, 1369, 1371),
			Controls("Button", 1047, 1048, 1049, 1050, 1387, 1084, 1356, 1388, 1454, 1391, 1485, 1, 2)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CSequenceDlg*, AFX_MSGMAP*>)&GetSequenceMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CSequenceDlg*, CDataExchange*, void>)&ExchangeSequenceControls,
	};

	/// <summary>
	/// Each map is built on its first request and then kept for the rest of the run; null means not
	/// built yet.
	/// </summary>
	private static unsafe AFX_MSGMAP* s_passwordMap;
	private static unsafe AFX_MSGMAP* s_photonCountingMap;
	private static unsafe AFX_MSGMAP* s_sequenceMap;

	internal static unsafe AFX_MSGMAP* GetPasswordThisMessageMap()
	{
		if (s_passwordMap == null)
		{
			// Timer ticks, the OK button and showing or hiding the window each go to their own
			// password handler.
			s_passwordMap = MessageMaps.Build(
				MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<CPassword*, uint, void>)&OnPasswordTimer),
				MsgMapEntry.Command(IDOK, (delegate*<void*, void>)(delegate*<CPassword*, void>)&OnPasswordSubmit),
				MsgMapEntry.Show((delegate*<void*, int, uint, void>)(delegate*<CPassword*, int, uint, void>)&OnPasswordShowWindow));
		}
		return s_passwordMap;
	}

	internal static unsafe AFX_MSGMAP* GetPhotonCountingThisMessageMap()
	{
		if (s_photonCountingMap == null)
		{
			// Timer ticks, such as the once-a-second ones ApplyPhotonCountingMode starts, go to
			// the timer handler, and clicks on check box 1049 go to the mode handler.
			s_photonCountingMap = MessageMaps.Build(
				MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<CPhotonCountingDlg*, uint, void>)&OnPhotonCountingTimer),
				MsgMapEntry.Notify(0, 1049, (delegate*<void*, void>)(delegate*<CPhotonCountingDlg*, void>)&OnPhotonCountingModeClicked));
		}
		return s_photonCountingMap;
	}

	internal static unsafe AFX_MSGMAP* GetSequenceThisMessageMap()
	{
		if (s_sequenceMap == null)
		{
			// Check box 1047 toggles its four controls, 1387 switches the two groups, and 0x0008
			// (WM_KILLFOCUS) goes to the kill-focus handler.
			s_sequenceMap = MessageMaps.Build(
				MsgMapEntry.Notify(0, 1047, (delegate*<void*, void>)(delegate*<CSequenceDlg*, void>)&UpdateSequenceControls),
				MsgMapEntry.Notify(0, 1387, (delegate*<void*, void>)(delegate*<CSequenceDlg*, void>)&UpdateSequenceButtons),
				MsgMapEntry.Focus(0x0008, (delegate*<void*, CWnd*, void>)(delegate*<CSequenceDlg*, CWnd*, void>)&OnSequenceKillFocus));
		}
		return s_sequenceMap;
	}

	/// <summary>The counting mode (+3308, check box 1049): while it is on, the dialog's update
	/// timer runs (its id kept at +3300, once a second); off, the timer stops.</summary>
	internal static unsafe void ApplyPhotonCountingMode(CPhotonCountingDlg* dialog)
	{
		// The dialog's window handle sits at +32 and owns the timer.
		int hWnd = *(int*)((byte*)dialog + 32);
		// With the mode on, a timer with id 1 and a 1000 ms period is set, and the id SetTimer
		// returns is stored at +3300 so the off path can stop it.
		if (*(int*)((byte*)dialog + 3308) != 0)
		{
			*(int*)((byte*)dialog + 3300) = (int)SetTimer(hWnd, 1u, 1000u, 0);
		}
		else
		{
			// The stored id is killed and then cleared to 0, so turning the mode off twice passes
			// id 0 the second time.
			KillTimer(hWnd, (uint)*(int*)((byte*)dialog + 3300));
			*(int*)((byte*)dialog + 3300) = 0;
		}
	}

	/// <summary>The count's display (1352, +116) is redrawn. Nothing in the sources says what is
	/// counted.</summary>
	internal static unsafe void UpdatePhotonCounting(CPhotonCountingDlg* dialog)
	{
		// The display control starts at +116 and its own window handle is at its +32, so dialog
		// +148; UpdateWindow repaints it at once.
		UpdateWindow(*(int*)((byte*)dialog + 116 + 32));
	}
}
