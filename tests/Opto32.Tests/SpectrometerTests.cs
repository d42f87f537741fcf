/*
 * Tests how the program looks for a spectrometer over the serial ports, and how the spectrometer
 * setup dialog enables its buttons. The OPTO32_SERIAL variable points to a per-test file that
 * lists which COM port answers as which device. SerialPorts.Asked records the port numbers probed,
 * in order. Connect writes that file and runs the same search as the start, which keeps the found
 * spectrometer in the app at byte 6400. Dispose disconnects anything still kept there, then clears
 * the variable and deletes the file. The variable is process-wide, and test parallelization is
 * disabled for the assembly in StartTests.cs.
 */
using System;
using System.IO;
using Hardware.Spectrometer;
using Xunit;

namespace Opto32.Tests
{
	/// <summary>Each test writes the serial-port setting; the app looks for the spectrometer as the
	/// start does.</summary>
	public unsafe class SpectrometerTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID name for each test instance, so no two tests share a port file.
		/// </summary>
		private readonly string m_serial = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
		private readonly COpto32App* m_app = Program.CreateApp();

		public SpectrometerTests()
		{
			Environment.SetEnvironmentVariable("OPTO32_SERIAL", m_serial);
			// Cleared so each test's assertion sees only the ports probed during that test.
			SerialPorts.Asked.Clear();
		}

		public void Dispose()
		{
			// The app keeps the connected spectrometer pointer at byte 6400. It is 0 when none was
			// found, in which case there is nothing to disconnect.
			var spectrometer = (SpectrometerPIActon*)*(int*)((byte*)m_app + 6400);
			if (spectrometer != null) Module1.DisconnectPIActon(spectrometer);
			Environment.SetEnvironmentVariable("OPTO32_SERIAL", null);
			File.Delete(m_serial);
		}

		private SpectrometerBase* Connect(string serial)
		{
			File.WriteAllText(m_serial, serial);
			return Program.ConnectSpectrometer(m_app);
		}

		[Fact]
		public void StartConnectsOnTheFirstPortThatAnswersAndDisconnectClears()
		{
			var spectrometer = (SpectrometerPIActon*)Connect("COM3=PIActon\nCOM5=PIActon\n");
			Assert.True(spectrometer == (SpectrometerPIActon*)*(int*)((byte*)m_app + 6400));
			// Ports are probed from 1 upward and the search stops at COM3, the first that answers,
			// so COM5 is never asked.
			Assert.Equal(new[] { 1, 2, 3 }, SerialPorts.Asked);
			Assert.True(Module1.IsSpectrometerEnabled((SpectrometerBase*)spectrometer) && Module1.IsPIActonReady(spectrometer));
			Assert.True(SerialPorts.IsOpen(3));

			Assert.True(Module1.DisconnectPIActon(spectrometer));
			// Disconnecting clears both the enabled and ready states and closes COM3.
			Assert.False(Module1.IsSpectrometerEnabled((SpectrometerBase*)spectrometer) || Module1.IsPIActonReady(spectrometer) || SerialPorts.IsOpen(3));
			// A second disconnect on the same object still returns true.
			Assert.True(Module1.DisconnectPIActon(spectrometer));
		}

		[Fact]
		public void WithNoSpectrometerEveryPortIsTriedAndNoneIsKept()
		{
			Assert.True(Connect("") == null);
			// An empty file means no port answers, so ports 1 to 9 are all tried, null is
			// returned, and the app slot stays 0.
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, SerialPorts.Asked);
			Assert.Equal(0, *(int*)((byte*)m_app + 6400));
		}

		[Fact]
		public void APortThatOpensButDoesNotAnswerIsClosedAgain()
		{
			Assert.True(Connect("COM1=DG645\nCOM2=PIActon\n") != null);
			// COM1 opens but answers as another device, so it is closed again. Only COM2, where
			// the spectrometer answered, stays open.
			Assert.False(SerialPorts.IsOpen(1));
			Assert.True(SerialPorts.IsOpen(2));
		}

		private static bool[] Enabled(CSpectrometerSetup* setup, params int[] ids)
		{
			return Array.ConvertAll(ids, id => WindowTable.Child((int)((CDialog*)setup)->m_hWnd, id).Enabled);
		}

		[Fact]
		public void SetupButtonsFollowTheParametersPanel()
		{
			var setup = (CSpectrometerSetup*)Module1.@new((uint)sizeof(CSpectrometerSetup));
			Module1.SpectrometerSetupClass.Construct(setup);
			Module1.CreateDialogWindow((CDialog*)setup, null);
			// The parameters panel is embedded 184 bytes into the setup dialog and is created as
			// its child window.
			var config = (CParametersConfig*)((byte*)setup + 184);
			Module1.CreateDialogWindow((CDialog*)config, (CWnd*)setup);
			int[] buttons = { 1, 2, 1005, 1036, 1075, 1351, 1358, 1389 };
			// With no spectrometer, all eight buttons are disabled.
			Assert.Equal(new bool[8], Enabled(setup, buttons));

			Module1.SetSpectrometer(setup, Connect("COM1=PIActon\n"));
			Module1.UpdateControls(setup);
			// With a spectrometer set, every button except 1389 is enabled.
			Assert.Equal(new[] { true, true, true, true, true, true, true, false }, Enabled(setup, buttons));

			Module1.SetResourceChangePending(config, true);
			// A pending resource change in the panel disables 1075 alone.
			Assert.Equal(new[] { true, true, true, true, false, true, true, false }, Enabled(setup, buttons));

			Module1.SendMessageA(((CDialog*)setup)->m_hWnd, 0x0111u, Module1.IDCANCEL, 0);
			// Cancel on the setup dialog ends the pending change, enables 1075 again and hides the
			// panel.
			Assert.Equal(new[] { true, true, true, true, true, true, true, false }, Enabled(setup, buttons));
			Assert.False(WindowTable.Get((int)((CDialog*)config)->m_hWnd).Visible);

			*(int*)((byte*)setup + 168) = 1;
			// With the int 168 bytes into the setup set to 1, UpdateControls also enables 1389.
			Module1.UpdateControls(setup);
			Assert.True(Enabled(setup, 1389)[0]);
		}

		[Fact]
		public void ParametersPanelPushesItsValueAndIndexIntoTheSetupAndItsCancelClosesIt()
		{
			var setup = (CSpectrometerSetup*)Module1.@new((uint)sizeof(CSpectrometerSetup));
			Module1.SpectrometerSetupClass.Construct(setup);
			Module1.CreateDialogWindow((CDialog*)setup, null);
			var config = (CParametersConfig*)((byte*)setup + 184);
			Module1.ParametersConfigClass.Construct(config);
			Module1.CreateDialogWindow((CDialog*)config, (CWnd*)setup);
			int panel = (int)((CDialog*)config)->m_hWnd;
			// Each of the six controls is a CWnd embedded in the panel. The int 32 bytes into each
			// one is its window handle, which maps to the listed control id.
			Assert.Equal(new[] { 1472, 1350, 1035, 1036, 1034, 1026 }, Array.ConvertAll(new[] { 176, 344, 428, 512, 596, 764 }, offset => WindowTable.Get(*(int*)((byte*)config + offset + 32)).Id));
			Module1.SetResourceChangePending(config, true);

			*(double*)((byte*)config + 160) = 546.07;
			*(int*)((byte*)config + 172) = 2;
			// OK on the panel copies the double at byte 160 and the int at byte 172 into the setup
			// at bytes 144 and 152. The panel stays open.
			Module1.SendMessageA(panel, 0x0111u, Module1.IDOK, 0);
			Assert.Equal((546.07, 2), (*(double*)((byte*)setup + 144), *(int*)((byte*)setup + 152)));
			Assert.True(WindowTable.Get(panel).Visible);

			Module1.SendMessageA(panel, 0x0111u, Module1.IDCANCEL, 0);
			Assert.False(WindowTable.Get(panel).Visible);
			// Cancel hides the panel and clears the byte 172 bytes into the setup.
			Assert.Equal(0, *((byte*)setup + 172));
		}
	}
}
