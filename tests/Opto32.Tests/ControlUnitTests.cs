/*
 * Tests open the control unit panel on a started app and drive its combos and buttons by sending
 * commands to the dialog window. They then check the effect on the static OptoCameraDevice fields
 * and on enabled states in WindowTable. Opening starts a poll thread, so each test closes its
 * panels and resets the device in finally, even when an assert fails.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class ControlUnitTests
	{
		/// <summary>The panel on the camera the start links, created the program's way; returns once
		/// its poll thread has shown the status (1447 goes off: nothing sets +1244).</summary>
		private static CControlUnitDlg* Open()
		{
			COpto32App* app = OwnSettings.StartApp();
			var dialog = (CControlUnitDlg*)Module1.@new((uint)sizeof(CControlUnitDlg));
			Module1.ControlUnitDlgClass.Construct(dialog);
			WndMap.CreateDialog((CDialog*)dialog, null);
			var clock = Stopwatch.StartNew();
			while (Enabled(dialog, 1447) && clock.ElapsedMilliseconds < 1000) System.Threading.Thread.Sleep(5);
			Assert.False(Enabled(dialog, 1447));
			return dialog;
		}

		private static void Close(CControlUnitDlg* dialog) => Module1.SendMessageA(((CDialog*)dialog)->m_hWnd, Module1.WM_CLOSE, 0u, 0);

		private static HWND__* Item(CControlUnitDlg* dialog, int id) => Module1.GetDlgItem((CWnd*)dialog, id)->m_hWnd;

		private static bool Enabled(CControlUnitDlg* dialog, int id) => WindowTable.Get((int)Item(dialog, id)).Enabled;

		/// <summary>An item of the combo selected, then its CBN_SELCHANGE to the panel.</summary>
		private static void Choose(CControlUnitDlg* dialog, int id, int index)
		{
			Module1.SendMessageA(Item(dialog, id), 0x14Eu, (uint)index, 0);
			Click(dialog, id, 1);
		}

		/// <summary>
		/// The notification code goes in the high word and the control id in the low word, with the
		/// control's handle as the last parameter.
		/// </summary>
		private static void Click(CControlUnitDlg* dialog, int id, uint code = 0) => Module1.SendMessageA(((CDialog*)dialog)->m_hWnd, 0x0111u, (code << 16) | (uint)id, (int)Item(dialog, id));

		[Fact]
		public void ChoicesOnThePanelReachTheCamera()
		{
			CControlUnitDlg* dialog = Open();
			try
			{
				Assert.Equal(new[] { 0, 1 }, WindowTable.Get((int)Item(dialog, 1615)).ItemData);
				Choose(dialog, 1615, 1);
				Click(dialog, 1443);
				byte* status = stackalloc byte[52];
				Assert.True(Module1.GetStatus(Module1.GetCamera(), (Velsalor.tagOptoStatus*)status));
				// After index 1 is chosen and 1443 clicked, the device status holds 1 at byte 12
				// and 11 at byte 0.
				Assert.Equal(new[] { 1, 8 | 3 }, new int[] { *(ushort*)(status + 12), *(ushort*)status });
				Assert.Equal(*(ushort*)status, *(ushort*)((byte*)dialog + 120));
				Click(dialog, 1443);
				// A second click of 1443 leaves 0x0F in the dialog's word.
				Assert.Equal(0x0F, *(ushort*)((byte*)dialog + 120));
			}
			finally
			{
				Close(dialog);
				OptoCameraDevice.Reset();
			}
		}

		[Fact]
		public void SecondUnitComboSetsTheSbuModeOfAnSbuAndTheSpeedOtherwise()
		{
			OptoCameraDevice.UnitType[2] = 18;
			CControlUnitDlg* sbu = Open();
			// The unit type counts as it was when a panel opened: the first panel still sets the
			// SBU mode after the type changes to 2.
			OptoCameraDevice.UnitType[2] = 2;
			CControlUnitDlg* tsu = null;
			try
			{
				Choose(sbu, 1070, 3);
				Assert.Equal(3, OptoCameraDevice.SbuMode);
				Assert.Equal(0, OptoCameraDevice.Speed[2]);
				tsu = Open();
				Choose(tsu, 1070, 1);
				Assert.Equal(new[] { 1, 3 }, new[] { OptoCameraDevice.Speed[2], OptoCameraDevice.SbuMode });
			}
			finally
			{
				Close(sbu);
				if (tsu != null) Close(tsu);
				OptoCameraDevice.Reset();
			}
		}

		[Fact]
		public void StatusEnablesTheControlsOfThePresentUnitWhileTheDeviceIsOn()
		{
			OptoCameraDevice.UnitPresent[2] = false;
			CControlUnitDlg* dialog = Open();
			int[] ids = { 1069, 1070, 1085, 1086, 1443, 1444, 1338, 1615, 1028, 1441 };
			try
			{
				Module1.RefreshStatus(dialog);
				// With the device on, six of the ten ids are enabled; switching it off leaves only
				// 1085 and 1028 enabled.
				Assert.Equal(new[] { true, false, true, false, true, false, false, true, true, true }, ids.Select(id => Enabled(dialog, id)));
				OptoCameraDevice.DeviceEnabled = false;
				Module1.RefreshStatus(dialog);
				Assert.Equal(new[] { false, false, true, false, false, false, false, false, true, false }, ids.Select(id => Enabled(dialog, id)));
			}
			finally
			{
				Close(dialog);
				OptoCameraDevice.Reset();
			}
		}

		[Fact]
		public void PollThreadRefreshesTheStatusUntilItsFlagIsCleared()
		{
			// Given null, the poll function returns 1 without blocking the test.
			Assert.Equal(1u, Module1.PollControlUnitStatus(null));
			OptoCameraDevice.UnitPresent[2] = false;
			CControlUnitDlg* dialog = Open();
			var thread = WinThreads.Started.Last();
			try
			{
				Assert.True(Enabled(dialog, 1069) && !Enabled(dialog, 1070));
				Assert.True(thread.IsAlive);
			}
			finally
			{
				Close(dialog);
				OptoCameraDevice.Reset();
			}
			// Closing the panel ends the poll thread; the join waits up to two seconds.
			Assert.True(thread.Join(2000));
		}
	}
}
