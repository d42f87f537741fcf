/*
 * Tests open the calibration dialog from its template on a started app, click its radio and option
 * buttons by sending commands to the dialog window, and check the two type fields inside the
 * dialog and each control's checked and enabled state. The two calibrations are reset at bytes 120
 * and 2800, so each type short lies 8 bytes into its calibration.
 */
using System.Linq;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class CalibrationDialogTests
	{
		/// <summary>
		/// Radio ids of the first group in type order 0 to 4; SecondRadios lists the second group
		/// the same way.
		/// </summary>
		private static readonly int[] FirstRadios = { 1595, 1593, 1594, 1598, 1050 };
		private static readonly int[] SecondRadios = { 1605, 1603, 1604, 1608, 1051 };

		/// <summary>The app with the camera the start links (unlinked when asked), and the dialog
		/// made from its template on two fresh calibrations.</summary>
		private static CCalibrationDlg* Open(bool linked)
		{
			COpto32App* app = OwnSettings.StartApp();
			if (!linked) Module1.Unlink(Module1.GetStreakCamera(app));
			var dlg = (CCalibrationDlg*)Module1.@new((uint)sizeof(CCalibrationDlg));
			Module1.CalibrationDlgClass.Construct(dlg);
			Module1.ResetCalibration((CCalibration*)((byte*)dlg + 120));
			Module1.ResetCalibration((CCalibration*)((byte*)dlg + 2800));
			WndMap.CreateDialog((CDialog*)dlg, null);
			return dlg;
		}

		private static Win32Window Control(CCalibrationDlg* dlg, int id) => WindowTable.Child((int)((CDialog*)dlg)->m_hWnd, id);

		/// <summary>
		/// The command carries the control id as its first parameter and the control's window
		/// handle as its second.
		/// </summary>
		private static void Click(CCalibrationDlg* dlg, int id) => Module1.SendMessageA(((CDialog*)dlg)->m_hWnd, 0x0111u, (uint)id, Control(dlg, id).Handle);

		private static short Type(CCalibrationDlg* dlg, int offset) => *(short*)((byte*)dlg + offset);

		/// <summary>
		/// Keeps the order of the ids passed in, so expected arrays follow that order.
		/// </summary>
		private static int[] Checked(CCalibrationDlg* dlg, params int[] ids) => ids.Where(id => Control(dlg, id).Check == 1).ToArray();

		[Fact]
		public void EachModeRadioSetsItsTypeAndTheControlsItUses()
		{
			CCalibrationDlg* dlg = Open(true);
			foreach (var (radios, offset, table, linear) in new[] { (FirstRadios, 128, 1592, new[] { 1596, 1601, 1597, 1600 }), (SecondRadios, 2808, 1602, new[] { 1606, 1611, 1607, 1610 }) })
			{
				for (short type = 0; type < 5; type++)
				{
					Click(dlg, radios[type]);
					Assert.Equal(type, Type(dlg, offset));
					Assert.Equal(new[] { radios[type] }, Checked(dlg, radios));
					Assert.Equal(type == 2, Control(dlg, table).Enabled);
					Assert.All(linear, id => Assert.Equal(type == 1, Control(dlg, id).Enabled));
				}
			}
			// Both loops end on type 4, so each group's last radio stays checked.
			Assert.Equal(new[] { 1050, 1051 }, Checked(dlg, FirstRadios.Concat(SecondRadios).ToArray()));
		}

		[Fact]
		public void ModeThreeAndEachOptionAreHeldByOneGroupOnly()
		{
			CCalibrationDlg* dlg = Open(true);
			int[] all = FirstRadios.Concat(SecondRadios).Concat(new[] { 1040, 1041, 1042, 1043 }).ToArray();
			Click(dlg, 1598);
			Click(dlg, 1608);
			// Both groups were asked for mode 3; only the later click keeps it, and the first
			// group falls back to type 0.
			Assert.Equal(new short[] { 0, 3 }, new[] { Type(dlg, 128), Type(dlg, 2808) });
			Assert.Equal(new[] { 1595, 1608 }, Checked(dlg, all));

			Click(dlg, 1040);
			// Taking option 1040 unchecks the first group's mode radio 1595, while 1608 stays
			// checked.
			Assert.Equal(new[] { 1608, 1040 }, Checked(dlg, all));
			Click(dlg, 1042); // the second group takes option 1: the first group's is cleared
			Assert.Equal(new[] { 1595, 1042 }, Checked(dlg, all));
			Assert.Equal(new short[] { 0, 0 }, new[] { Type(dlg, 128), Type(dlg, 2808) });
			Click(dlg, 1041); // option 2 beside the other group's option 1
			Assert.Equal(new[] { 1041, 1042 }, Checked(dlg, all));
			Assert.False(Control(dlg, 1592).Enabled);
		}

		[Fact]
		public void OptionsAreOfferedOnlyWhileTheCameraIsLinked()
		{
			int[] options = { 1040, 1041, 1042, 1043 };
			try
			{
				CCalibrationDlg* dlg = Open(false);
				Assert.All(options, id => Assert.False(Control(dlg, id).Enabled));
				Assert.All(FirstRadios.Take(3), id => Assert.True(Control(dlg, id).Enabled));
			}
			finally
			{
				// Unlinking changes static device state, so it is reset even when an assert fails,
				// and before the linked open below.
				OptoCameraDevice.Reset();
			}
			CCalibrationDlg* linked = Open(true);
			Assert.All(options, id => Assert.True(Control(linked, id).Enabled));
		}
	}
}
