using Xunit;

namespace Opto32.Tests
{
	public unsafe class AcquirePanelTests
	{
		private static CAcquireSystemDlg* CreatePanel()
		{
			COpto32App* app = Program.CreateApp();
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
				fixed (byte* s = new byte[] { (byte)('0' + i), 0 }) Module1.SendMessageA(panel->m_ctrlLevel.m_hWnd, 0x143u, 0u, (sbyte*)s);
			}
			Module1.SetAcquireState(panel, 1);
			Assert.False(Enabled(panel->m_ctrlSubFaktLeft.m_hWnd) || Enabled(panel->m_ctrlIntTime.m_hWnd) || Enabled(panel->m_ctrlLevel.m_hWnd));
			Assert.False(Enabled(Module1.GetDialogItem((CWnd*)panel, 1432)->m_hWnd));
			Assert.True(Enabled(panel->m_ctrlLED2.m_hWnd));
			Assert.Equal(5, WindowTable.Get((int)panel->m_ctrlLevel.m_hWnd).Items.Count);

			Module1.SetAcquireState(panel, 0);
			Assert.True(Enabled(panel->m_ctrlSubFaktLeft.m_hWnd) && Enabled(panel->m_ctrlIntTime.m_hWnd) && Enabled(Module1.GetDialogItem((CWnd*)panel, 1423)->m_hWnd));
		}

		[Fact]
		public void TimerShowsTheGrabberStatus()
		{
			CAcquireSystemDlg* panel = CreatePanel();
			Module1.OptoFGrabberSetAcquisitionMode(1);
			Module1.OptoFGrabberGrab();
			Module1.SendMessageA(panel->m_hWnd, 0x0113u, 1u, 0);
			Assert.Equal(1, WindowTable.Get((int)panel->m_ctrlLED.m_hWnd).Check);
			Assert.Equal(1, WindowTable.Get((int)panel->m_ctrlLED2.m_hWnd).Check);
			Module1.OptoFGrabberStop();
			Module1.SendMessageA(panel->m_hWnd, 0x0113u, 1u, 0);
			Assert.Equal(0, WindowTable.Get((int)panel->m_ctrlLED.m_hWnd).Check);
		}
	}
}
