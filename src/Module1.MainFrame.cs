// The main frame (CMainFrame) and the info, jitter, linear-calibration and filter dialogs of
// src/Module1.MainFrameDialogs.cs as the framework sees them: their classes, templates and message maps, the
// main frame's constructor and runtime class; and the exit handler src/Module1.MainFrameDialogs.cs registers.
internal partial class Module1
{
	internal static readonly unsafe WndClass MainFrameClass = new WndClass("CMainFrame")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CMainFrame*, AFX_MSGMAP*>)&GetMainFrameMessageMap,
		PreCreateWindow = (delegate*<void*, tagCREATESTRUCTA*, int>)(delegate*<CMainFrame*, tagCREATESTRUCTA*, int>)&PreCreateMainFrame,
		GetRuntimeClass = &GetRuntimeClass,
	};

	internal static readonly unsafe WndClass InfoDlgClass = new WndClass("CInfoDlg")
	{
		Controls = Join(Controls("Static", 1544), Controls("msctls_progress32", 1417)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CInfoDlg*, AFX_MSGMAP*>)&GetInfoDlgMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CInfoDlg*, CDataExchange*, void>)&DoInfoDlgDataExchange,
	};

	private static unsafe AFX_MSGMAP* s_mainFrameMap;
	private static unsafe AFX_MSGMAP* s_infoDlgMap;
	private static unsafe AFX_MSGMAP* s_jitterDlgMap;
	private static unsafe AFX_MSGMAP* s_linearCalDlgMap;
	private static unsafe AFX_MSGMAP* s_manageFilterMap;
	private static unsafe CRuntimeClass* s_mainFrameClass;

	/// <summary>The main frame's constructor.</summary>
	internal static unsafe CMainFrame* ConstructMainFrame(CMainFrame* frame)
	{
		MainFrameClass.Construct(frame);
		return frame;
	}

	/// <summary>CMainFrame's runtime class (IMPLEMENT_DYNAMIC: made with new, not by class).</summary>
	internal static unsafe CRuntimeClass* GetMainFrameClass() => s_mainFrameClass != null ? s_mainFrameClass : (s_mainFrameClass = RuntimeClasses.Define("CMainFrame", 1572, null, null));

	/// <summary>The palette handshake: WM_QUERYNEWPALETTE (the frame is to get the focus) sends
	/// the active view its own handle (OnMainFrameQueryNewPalette), WM_PALETTECHANGED (its wParam the
	/// window that has the focus: OnMainFramePaletteChanged's pFocusWnd) sends it to all the frame's
	/// windows, as WM_USER + 2.</summary>
	internal static unsafe AFX_MSGMAP* GetMainFrameThisMessageMap()
	{
		if (s_mainFrameMap == null)
		{
			s_mainFrameMap = MessageMaps.Build(
				MsgMapEntry.Query(0x030F, (delegate*<void*, int>)(delegate*<CMainFrame*, int>)&OnMainFrameQueryNewPalette),
				MsgMapEntry.Focus(0x0311, (delegate*<void*, CWnd*, void>)(delegate*<CMainFrame*, CWnd*, void>)&OnMainFramePaletteChanged));
		}
		return s_mainFrameMap;
	}

	/// <summary>The info dialog's timer steps its animation.</summary>
	internal static unsafe AFX_MSGMAP* GetInfoDlgThisMessageMap()
	{
		if (s_infoDlgMap == null)
		{
			s_infoDlgMap = MessageMaps.Build(MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<CInfoDlg*, uint, void>)&OnAnimationTimer));
		}
		return s_infoDlgMap;
	}

	/// <summary>A click on either filter option keeps one of them checked; Cancel (Escape on the
	/// page) shows the settings kept again.</summary>
	internal static unsafe AFX_MSGMAP* GetJitterDlgThisMessageMap()
	{
		if (s_jitterDlgMap == null)
		{
			s_jitterDlgMap = MessageMaps.Build(
				MsgMapEntry.Notify(0, 1365, (delegate*<void*, void>)(delegate*<CJitterDlg*, void>)&CheckFirstRadioIfNoneChecked),
				MsgMapEntry.Notify(0, 1366, (delegate*<void*, void>)(delegate*<CJitterDlg*, void>)&CheckSecondRadioIfNoneChecked),
				MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CJitterDlg*, void>)&RefreshJitterControls));
		}
		return s_jitterDlgMap;
	}

	internal static unsafe AFX_MSGMAP* GetLinearCalDlgThisMessageMap() => s_linearCalDlgMap != null ? s_linearCalDlgMap : (s_linearCalDlgMap = MessageMaps.Build());

	internal static unsafe AFX_MSGMAP* GetManageFilterThisMessageMap() => s_manageFilterMap != null ? s_manageFilterMap : (s_manageFilterMap = MessageMaps.Build());

	/// <summary>The destructor of ATL's CAtlReleaseManagedClassFactories, which RegisterExitHandler
	/// runs at the end: no class factories are registered here to release.</summary>
	internal static void ExitHandler()
	{
	}
}
