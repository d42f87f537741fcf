/*
 * Tests the timing controller kept for each sweep unit. Each test writes the configuration file
 * and the serial-port file, then TakeUp calls set_sweep_unit, which builds the controller for that
 * unit and stores it in the app. Unit 1's controller is at byte 6404 and unit 2's at byte 6408. In
 * the configuration, TimingController 1 gives a TDC, 2 a DG645 and 3 an internal delay, as the
 * casts and device ids show. The connection dialog test edits and saves a unit's settings and
 * checks that closing the dialog hands the new controller to the app. Dispose releases both units'
 * controllers before dropping the settings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Hardware.TimingController;
using Xunit;

namespace Opto32.Tests
{
	/// <summary>Each test writes the program's configuration and the serial-port setting, and makes
	/// an app with the camera linked as the start does.</summary>
	public unsafe class TimingControllerTests : IDisposable
	{
		private readonly OwnSettings m_settings = new OwnSettings();
		private readonly string m_serial = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
		/// <summary>
		/// Set in the constructor by OwnSettings.StartApp, after the serial-port variable is set.
		/// </summary>
		private readonly COpto32App* m_app;

		public TimingControllerTests()
		{
			Environment.SetEnvironmentVariable("OPTO32_SERIAL", m_serial);
			m_app = OwnSettings.StartApp();
		}

		public void Dispose()
		{
			Module1.ReleaseTimingController(Controller(1));
			Module1.ReleaseTimingController(Controller(2));
			m_settings.Dispose();
			Environment.SetEnvironmentVariable("OPTO32_SERIAL", null);
			File.Delete(m_serial);
		}

		/// <summary>
		/// The slot address is 6400 + unitNo × 4, so unit 1 reads byte 6404 and unit 2 reads byte
		/// 6408.
		/// </summary>
		private TCBase* Controller(int unitNo) => (TCBase*)*(int*)((byte*)m_app + 6400 + unitNo * 4);

		private TCBase* TakeUp(int unitNo, string configuration, string serial = "")
		{
			File.WriteAllText(m_settings.File, configuration);
			File.WriteAllText(m_serial, serial);
			// Both files are written before this call, so the controller is built from them.
			Module1.set_sweep_unit((int)m_app, unitNo);
			return Controller(unitNo);
		}

		[Fact]
		public void InternalDelayGoesToTheLinkedCameraOnly()
		{
			var tc = (TCInternalDelay*)TakeUp(2, "[SweepUnit1002]\nTimingController=3\n");
			Assert.True(Module1.IsDeviceReady((TCBase*)tc));
			Assert.True(Module1.SetInternalDelay(tc, 250));
			// The internal delay goes to the linked camera's delay for unit 2.
			Assert.Equal(250, OptoCameraDevice.Delay[2]);

			Module1.OptoCameraUnlink();
			// After the camera is unlinked, setting a delay fails and the camera's earlier value
			// of 250 stays.
			Assert.False(Module1.SetInternalDelay(tc, 300));
			Assert.Equal(250, OptoCameraDevice.Delay[2]);
		}

		[Fact]
		public void TdcStopClosesItsPortAndClearsTheReadyState()
		{
			var tc = (TCTDC*)TakeUp(1, "[SweepUnit1001]\nTimingController=1\nTDCPort=2\n", "COM2=TDC\n");
			Assert.Equal(1u, Module1.GetDeviceId((TCDeviceType*)tc));
			Assert.True(Module1.IsDeviceReady((TCBase*)tc) && SerialPorts.IsOpen(2));

			Assert.True(Module1.StopTdc(tc));
			// Stopping the TDC clears its ready state and closes COM2.
			Assert.False(Module1.IsDeviceReady((TCBase*)tc) || SerialPorts.IsOpen(2));
		}

		[Fact]
		public void DG645IsReadyWhenItAnswersAndGivesItsRanges()
		{
			var tc = (TCDG645*)TakeUp(2, "[SweepUnit1002]\nTimingController=2\nDG645Port=1\n", "COM1=DG645\nCOM3=TDC\n");
			Assert.True(Module1.IsDeviceReady((TCBase*)tc) && Module1.IsDelayReady(tc));
			long min = -1, max = -1, minWidth = -1, maxWidth = -1;
			Assert.True(Module1.GetDelayRange(tc, &min, &max) && Module1.GetPulseWidthRange(tc, &minWidth, &maxWidth));
			// Both the delay range and the pulse width range run from 0 to 1999999999999995.
			Assert.Equal(new[] { 0L, 1999999999999995L, 0L, 1999999999999995L }, new[] { min, max, minWidth, maxWidth });

			// Port 3 answers as a TDC, so the DG645 is not ready there.
			tc = (TCDG645*)TakeUp(2, "[SweepUnit1002]\nTimingController=2\nDG645Port=3\n", "COM1=DG645\nCOM3=TDC\n");
			Assert.False(Module1.IsDeviceReady((TCBase*)tc));
			// Taking up unit 2 again closes COM1, which the first controller had open.
			Assert.False(SerialPorts.IsOpen(1));
		}

		/// <summary>
		/// Setting SelectedIndex from code does not raise SelectionChangeCommitted in WinForms, so
		/// the protected handler is invoked through reflection.
		/// </summary>
		private static void Commit(ComboBox box, int index)
		{
			box.SelectedIndex = index;
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void ConnectionDialogShowsSavesAndHandsTheControllerToTheApp()
		{
			File.WriteAllText(m_settings.File, "[SweepUnit1001]\nTimingController=1\nTDCPort=2\n");
			File.WriteAllText(m_serial, "COM3=DG645\n");
			using (var form = new FormTimingControllerConnection())
			{
				form.setData(1, 1001, 1, m_settings.File);
				form.Show();
				Control Find(string name) => form.Controls.Find(name, true)[0];
				var panel = Find("m_panelTimingController");
				Assert.Equal("TSU11-10", Find("m_tbSweepUnitName").Text);
				Assert.IsType<ViewTimingControllerConnectionTDC>(panel.Controls[0]);
				// The dialog opens with the stored TDC view and TDCPort 2.
				Assert.Equal("COM2", Find("m_cbPort").Text);

				Commit((ComboBox)Find("m_cbType"), 2);
				// Choosing type 2 replaces the TDC view with a single DG645 view.
				Assert.IsType<ViewTimingControllerConnectionDG645>(Assert.Single(panel.Controls));
				((ComboBox)Find("m_cbPort")).SelectedIndex = 2;
				Find("m_tbSweepUnitName").Text = "Streak A";
				((Button)Find("m_btnSave")).PerformClick();
				Velsalor.IniFile* ini = Module1.GetIniFile(Module1.GetConfiguration());
				// Save writes the name, the type and the port. Port index 2 is stored as DG645Port
				// 3.
				Assert.Equal(new[] { "Streak A", "2", "3" }, Array.ConvertAll(new[] { "Name", "TimingController", "DG645Port" }, key => Module1.ReadIniString(ini, "SweepUnit1001", key, "")));

				((Button)Find("m_btnClose")).PerformClick();
			}
			// After the dialog closes, unit 1 holds a DG645, device id 2, which is ready because
			// COM3 answers as a DG645.
			Assert.Equal(2u, Module1.GetDeviceId((TCDeviceType*)Controller(1)));
			Assert.True(Module1.IsDeviceReady(Controller(1)));
		}
	}
}
