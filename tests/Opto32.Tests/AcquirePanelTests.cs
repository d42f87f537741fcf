/*
 * Tests of the acquisition panel, judged by the state the window table holds rather than anything
 * drawn. One builds the panel inside a fresh application and checks which controls SetAcquireState
 * locks and unlocks. The other runs the main window's loop with a WinForms timer that raises key
 * events on the frame form and records the LED's check state until it has lit and gone out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class AcquirePanelTests
	{
		private static CAcquireSystemDlg* CreatePanel()
		{
			COpto32App* app = Program.CreateApp();
			// The panel sits inside the app object at byte offset 2080; it is constructed in
			// place, then given its windows by WndMap.CreateDialog.
			var panel = (CAcquireSystemDlg*)((byte*)app + 2080);
			Module1.AcquireSystemDlgClass.Construct(panel);
			WndMap.CreateDialog((CDialog*)panel, null);
			return panel;
		}

		private static bool Enabled(HWND__* h) => WindowTable.Get((int)h).Enabled;

		[Fact]
		public void ControlsAreLockedWhileAcquiring()
		{
			CAcquireSystemDlg* panel = CreatePanel();
			panel->configMode = 2;
			for (int i = 0; i < 6; i++)
			{
				// 0x143 is CB_ADDSTRING; each buffer is a one-character, NUL-terminated string,
				// "0" to "5".
				fixed (byte* s = new byte[] { (byte)('0' + i), 0 }) Module1.SendMessageA(panel->m_ctrlLevel.m_hWnd, 0x143u, 0u, (sbyte*)s);
			}
			Module1.SetAcquireState(panel, 1);
			Assert.False(Enabled(panel->m_ctrlSubFaktLeft.m_hWnd) || Enabled(panel->m_ctrlIntTime.m_hWnd) || Enabled(panel->m_ctrlLevel.m_hWnd));
			Assert.False(Enabled(Module1.GetDlgItem((CWnd*)panel, 1432)->m_hWnd));
			Assert.True(Enabled(panel->m_ctrlLED2.m_hWnd));
			// Six items were added, so acquiring in configMode 2 leaves one fewer in the level
			// list.
			Assert.Equal(5, WindowTable.Get((int)panel->m_ctrlLevel.m_hWnd).Items.Count);

			Module1.SetAcquireState(panel, 0);
			Assert.True(Enabled(panel->m_ctrlSubFaktLeft.m_hWnd) && Enabled(panel->m_ctrlIntTime.m_hWnd) && Enabled(Module1.GetDlgItem((CWnd*)panel, 1423)->m_hWnd));
		}

		/// <summary>'E' and 'S' in the main window's loop: the panel's own timer lights the LED
		/// while the grabber runs and puts it out after Escape; closing the panel ends its timer.</summary>
		[Fact]
		public void PanelFollowsTheGrabberWhileTheMainWindowRuns()
		{
			using (var settings = new OwnSettings())
			{
				File.WriteAllText(settings.File, "[Remote]\r\nPort=0\r\n");
				var panel = (CAcquireSystemDlg*)((byte*)OwnSettings.StartApp() + 2080);
				var seen = new List<int>();
				int ticks = 0;
				var driver = new Timer { Interval = 20 };
				driver.Tick += (sender, e) =>
				{
					var form = Application.OpenForms.OfType<Screen.FrameForm>().First();
					void Raise(string name, EventArgs args) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { args });
					// At 20 ms a tick, 250 ticks end the run after about five seconds even if the
					// LED never changes.
					bool done = ++ticks > 250;
					try
					{
						if (ticks == 1)
						{
							Raise("OnKeyUp", new KeyEventArgs(Keys.E));
							Raise("OnKeyUp", new KeyEventArgs(Keys.S));
							return;
						}
						int led = WindowTable.Get((int)panel->m_ctrlLED.m_hWnd).Check;
						// Only 1 is accepted while seen is empty and only 0 after it, so repeats
						// are ignored and seen can only become {1, 0}.
						if (led == 1 - seen.Count) seen.Add(led);
						if (seen.Count == 1 && OptoCameraDevice.Grabbing)
						{
							Raise("OnKeyDown", new KeyEventArgs(Keys.Escape));
							Raise("OnKeyUp", new KeyEventArgs(Keys.Escape));
						}
						done |= seen.Count == 2;
					}
					catch
					{
						// Any failure ends the loop, so RunMainWindow returns and the assertions
						// report it.
						done = true;
					}
					if (done)
					{
						Module1.SendMessageA(panel->m_hWnd, Module1.WM_CLOSE, 0u, 0);
						driver.Stop();
						form.Close();
					}
				};
				driver.Start();
				// Blocks until form.Close; every Tick runs on this loop's thread.
				Program.RunMainWindow();
				driver.Dispose();
				Assert.Equal(new[] { 1, 0 }, seen);
				Assert.Empty(WindowTable.Get((int)panel->m_hWnd).Timers);
			}
		}
	}
}
