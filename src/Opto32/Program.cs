using System;
using System.Globalization;
using System.Windows.Forms;

namespace Opto32
{
	/// <summary>The start: the app object made current in the module state, the camera linked while
	/// the splash screen shows, the spectrometer connected, the cameras switched on and the sweep
	/// units' timing controllers taken up, the configuration, and the pixel size asked for when none
	/// is set; then the main window with an image window until it is closed. At the end the trigger
	/// setup is kept in the configuration.</summary>
	internal static unsafe class Program
	{
		[STAThread]
		private static int Main()
		{
			Application.EnableVisualStyles();
			Module1.InitDibClass();
			Module1.InitVProfileDocClass();
			COpto32App* app = CreateApp();
			using (var splash = new FormSplashScreen())
			{
				splash.Show();
				Application.DoEvents();
				LinkCamera(app, splash);
				splash.Close();
			}
			ConnectSpectrometer(app);
			Module1.ActivateCameras(app, true, true);
			Module1.StartTimingUnits(app);
			LoadPixelSize(app, form => form.ShowDialog());
			RunMainWindow();
			Module1.WriteTriggerSetup(Module1.GetConfiguration(), Module1.GetTriggerSetup(app));
			return 0;
		}

		/// <summary>The app object on the native heap, current app of the MFC module state, with
		/// the trigger setup the configuration keeps.</summary>
		internal static COpto32App* CreateApp()
		{
			var app = (COpto32App*)Module1.@new((uint)sizeof(COpto32App));
			Module1.AfxGetModuleState()->m_pCurrentWinApp = (CWinApp*)app;
			Module1.ResetCalibration(&app->m_horizontalCalibration);
			Module1.ResetCalibration(&app->m_verticalCalibration);
			Module1.ReadTriggerSetup(Module1.GetConfiguration(), Module1.GetTriggerSetup(app));
			return app;
		}

		/// <summary>Links the streak camera, shows it on the splash screen and keeps it in the app
		/// (+6420, where the app's functions read it) with its status (+1492: the units present,
		/// their types at +1536/+1538).</summary>
		internal static Velsalor.StreakCamera* LinkCamera(COpto32App* app, FormSplashScreen splash)
		{
			Velsalor.StreakCamera* camera = Module1.GetCamera();
			splash.Initialize(camera);
			Application.DoEvents();
			*(int*)((byte*)app + 6420) = (int)camera;
			Module1.GetStatus(camera, (Velsalor.tagOptoStatus*)((byte*)app + 1492));
			return camera;
		}

		/// <summary>A PI Acton spectrometer looked for on the serial ports; the app keeps it (+6400)
		/// when one answers.</summary>
		internal static Hardware.Spectrometer.SpectrometerBase* ConnectSpectrometer(COpto32App* app)
		{
			var spectrometer = (Hardware.Spectrometer.SpectrometerPIActon*)Module1.@new((uint)sizeof(Hardware.Spectrometer.SpectrometerPIActon));
			if (!Module1.ConnectPIActon(spectrometer))
			{
				Module1.delete(spectrometer);
				return null;
			}
			*(int*)((byte*)app + 6400) = (int)spectrometer;
			return (Hardware.Spectrometer.SpectrometerBase*)spectrometer;
		}

		/// <summary>The main frame made and shown, an image window opened in it (the document template
		/// makes its frame, document and view) with the view's socket thread (the remote control),
		/// then the message loop until the main window is closed.</summary>
		internal static void RunMainWindow()
		{
			var frame = (CMainFrame*)Module1.@new((uint)sizeof(CMainFrame));
			Module1.ConstructMainFrame(frame);
			int hFrame = Module1.LoadFrame((CFrameWnd*)frame, "Opto32");
			Module1.ActivateMainFrame(frame);
			global::COpto32View* view = Module1.OpenImageWindow(Module1.GetMdiClient(hFrame));
			Module1.AfxBeginThread(&Module1.SocketThreadProc, view);
			Screen.Run(hFrame);
		}

		/// <summary>The pixel sizes of the configuration go into the two calibrations; when one is
		/// 0 the form asks for them.</summary>
		internal static void LoadPixelSize(COpto32App* app, Func<FormRequestPixelSize, DialogResult> ask)
		{
			Velsalor.IniFile* ini = Module1.GetIniFile(Module1.GetConfiguration());
			double horizontal = double.Parse(Module1.ReadIniString(ini, "Calibration", "PixelSizeHorizontal", "0"), CultureInfo.InvariantCulture);
			double vertical = double.Parse(Module1.ReadIniString(ini, "Calibration", "PixelSizeVertical", "0"), CultureInfo.InvariantCulture);
			Module1.SetPixelSize(&app->m_horizontalCalibration, horizontal);
			Module1.SetPixelSize(&app->m_verticalCalibration, vertical);
			if (Module1.GetPixelSize(&app->m_horizontalCalibration) == 0 || Module1.GetPixelSize(&app->m_verticalCalibration) == 0)
			{
				AskPixelSize(app, ask);
			}
		}

		/// <summary>The form asks for the pixel sizes; on OK they are kept in the configuration and
		/// go into the two calibrations.</summary>
		internal static void AskPixelSize(COpto32App* app, Func<FormRequestPixelSize, DialogResult> ask)
		{
			double horizontal, vertical;
			using (var form = new FormRequestPixelSize())
			{
				if (ask(form) != DialogResult.OK)
				{
					return;
				}
				horizontal = form.PixelSizeHorizontal;
				vertical = form.PixelSizeVertical;
			}
			Velsalor.IniFile* ini = Module1.GetIniFile(Module1.GetConfiguration());
			Module1.WriteIniString(ini, "Calibration", "PixelSizeHorizontal", horizontal.ToString(CultureInfo.InvariantCulture));
			Module1.WriteIniString(ini, "Calibration", "PixelSizeVertical", vertical.ToString(CultureInfo.InvariantCulture));
			Module1.SetPixelSize(&app->m_horizontalCalibration, horizontal);
			Module1.SetPixelSize(&app->m_verticalCalibration, vertical);
		}
	}
}
