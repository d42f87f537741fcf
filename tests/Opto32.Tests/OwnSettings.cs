using System;
using System.IO;

namespace Opto32.Tests
{
	/// <summary>A settings file of the test's own (OPTO32_INI), read anew by the configuration, and
	/// the camera stand-in as OptoCamera.ini sets it; both undone at the end.</summary>
	internal sealed unsafe class OwnSettings : IDisposable
	{
		internal readonly string File = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".ini");

		internal OwnSettings()
		{
			Environment.SetEnvironmentVariable("OPTO32_INI", File);
			Module1.appConfiguration = null;
			OptoCameraDevice.Reset();
		}

		/// <summary>The app as the start makes it, its camera linked.</summary>
		internal static COpto32App* StartApp()
		{
			COpto32App* app = Program.CreateApp();
			using (var splash = new FormSplashScreen())
			{
				Program.LinkCamera(app, splash);
			}
			return app;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("OPTO32_INI", null);
			Module1.appConfiguration = null;
			System.IO.File.Delete(File);
			OptoCameraDevice.Reset();
		}
	}
}
