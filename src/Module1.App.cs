// The app's parts that src/Module1.AppDocument.cs calls but does not hold: the streak camera's and the
// readout camera's switch-on steps, the wait after a trigger is set, a sweep unit's timing
// controller taken up, the readout camera's destructor; and the about box's class and map.
using Hardware.TimingController;

internal partial class Module1
{
	internal static readonly unsafe WndClass AboutDlgClass = new WndClass("CAboutDlg")
	{
		Controls = Controls("Static", 1074, 1341, 1588, 1083, 1073),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CAboutDlg*, AFX_MSGMAP*>)&GetAboutMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CAboutDlg*, CDataExchange*, void>)&ExchangeAboutText,
	};

	private static unsafe AFX_MSGMAP* s_aboutMap;

	internal static unsafe AFX_MSGMAP* GetAboutThisMessageMap() => s_aboutMap != null ? s_aboutMap : (s_aboutMap = MessageMaps.Build());

	/// <summary>The streak camera's shutter opened or closed, when the camera has one (readDirect
	/// as the camera's own queries take it); the switch-on (ActivateCameras) closes it.</summary>
	internal static unsafe void SetOpenState(COpto32App* app, bool readDirect, bool open)
	{
		StreakCamera* camera = GetStreakCamera(app);
		if (IsShutterAvailable(camera, readDirect))
		{
			SetShutter(camera, open ? 1u : 0u);
		}
	}

	/// <summary>The trigger setup's photocathode and MCP gating applied to the streak camera.</summary>
	internal static unsafe void ApplyGatings(COpto32App* app)
	{
		ApplyPcGating(app);
		ApplyMcpGating(app);
	}

	/// <summary>The readout camera starts on its whole sensor.</summary>
	internal static unsafe void StartReadOutCamera(COpto32App* app) => InitializeSensorSize(GetReadOutCamera(app));

	/// <summary>The camera is given the time to take a setting, then its status is read into the
	/// app (+1492) again.</summary>
	internal static unsafe void WaitForCameraStatus(COpto32App* app, uint milliseconds)
	{
		Sleep(milliseconds);
		GetStatus(GetStreakCamera(app), (Velsalor.tagOptoStatus*)((byte*)app + 1492));
	}

	/// <summary>The sweep unit's timing controller taken up from the configuration; true when it
	/// is there and ready.</summary>
	internal static unsafe bool StartTimingController(COpto32App* app, int unitNo)
	{
		set_sweep_unit((int)app, unitNo);
		TCBase* tc = GetTimingController(app, unitNo);
		return tc != null && IsDeviceReady(tc);
	}

	/// <summary>ReadOutCamera's destructor: its sensor size's.</summary>
	internal static unsafe void DestroyReadOutCamera(ReadOutCamera* camera) => ReleaseSensorSize((SensorSizeData*)camera);
}
