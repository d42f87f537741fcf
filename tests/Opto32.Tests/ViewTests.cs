/*
 * Tests the native image view by sending it Win32 messages and reading back raw fields at fixed
 * byte offsets of the view, its document and the application object. Each test gets a new fixture:
 * the constructor starts the application and makes an MDI client window, and Open puts image
 * windows into it. Helpers turn keys, wheel turns and commands into SendMessageA calls on the
 * handle stored in the view. The WndMap.ModalUser callback runs while a modal dialog is open and
 * acts on it, and the assertions run after the dialog returns. Several tests press 'M' first,
 * because the copy, 'D' and 'J' checks show those commands doing nothing before it.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Opto32.Tests
{
	// The native image view, not the managed face Opto32.COpto32View.
	using COpto32View = global::COpto32View;

	public unsafe class ViewTests : IDisposable
	{
		/// <summary>
		/// Owns the settings the application reads and writes, and is disposed with the fixture;
		/// the last test reads its File after a view ends.
		/// </summary>
		private readonly OwnSettings m_settings = new OwnSettings();
		private readonly COpto32App* m_app;
		/// <summary>The windows' parent, as the main frame's MDI client holds the image windows.</summary>
		private readonly int m_client;

		public ViewTests()
		{
			m_app = OwnSettings.StartApp();
			// 0x50000000 is WS_CHILD | WS_VISIBLE, so the client is a visible child window.
			m_client = WindowTable.Create(0, 0, "MDIClient", "", 0x50000000u).Handle;
		}

		public void Dispose()
		{
			// Clears the dialog callback so that one test's callback cannot act on the next test's
			// dialogs.
			WndMap.ModalUser = null;
			m_settings.Dispose();
		}

		private COpto32View* Open() => Module1.OpenImageWindow(m_client);

		/// <summary>
		/// Reads the pointer at offset 84 of the view and uses it as the document's address.
		/// </summary>
		private static byte* Doc(COpto32View* view) => (byte*)*(int*)((byte*)view + 84);

		private static int Int(void* p, int offset) => *(int*)((byte*)p + offset);

		/// <summary>
		/// The int at offset 32 of the view is used as its window handle for every message sent.
		/// </summary>
		private static int Send(COpto32View* view, uint message, uint wParam, int lParam = 0) => Module1.SendMessageA(Int(view, 32), message, wParam, lParam);

		/// <summary>
		/// Sends WM_KEYUP with the character as the virtual-key code, so letters must be passed in
		/// upper case to match.
		/// </summary>
		private static void Key(COpto32View* view, char key) => Send(view, 0x0101u, key);

		private static (int, int) Zoom(COpto32View* view) => (Int(view, 263480), Int(view, 263484));

		/// <summary>
		/// Packs WM_MOUSEWHEEL's wParam with the delta in the high word and the key flags (8 is
		/// MK_CONTROL, 4 is MK_SHIFT) in the low word; for example, -120 becomes 0xFF88 in the high
		/// word.
		/// </summary>
		private static void Wheel(COpto32View* view, uint flags, short delta) => Send(view, 0x020Au, (uint)(ushort)delta << 16 | flags);

		/// <summary>Pixel (x, y) of the 8-bit DIB the document shows.</summary>
		private static byte Shown(COpto32View* view, int x, int y)
		{
			byte* dib = Doc(view) + 3784;
			// The DIB stores rows bottom-up with each row padded to a multiple of 4 bytes, so y is
			// turned into row height-1-y. A width of 641 would give a stride of 644, while 640
			// stays 640.
			return ((byte*)Int(dib, 16))[(Int(dib, 12) - 1 - y) * ((Int(dib, 8) + 3) & ~3) + x];
		}

		/// <summary>Pixel (x, y) of the document's picture.</summary>
		private static ushort Pixel(COpto32View* view, int x, int y) => ((ushort*)Int(Doc(view), 12108))[y * 640 + x];

		/// <summary>Frame n's pixel (x, y) as the grabber delivers it.</summary>
		private static int Frame(int n, int x, int y) => (x + 8 * n) % 640 * 100 + y;

		[Fact]
		public void ZoomMenuRatiosStepZoomBetweenAQuarterAndSixteenAndFit()
		{
			COpto32View* view = Open();
			Key(view, 'M');
			// Commands 32869 to 32875 select these ratios in order. The view's ints at 100 and 104
			// hold the scaled image size, so 16/1 gives 10240 x 7680.
			var ratios = new[] { (16, 1), (1, 1), (1, 2), (1, 4), (2, 1), (4, 1), (8, 1) };
			for (uint i = 0; i < 7; i++)
			{
				Send(view, 0x0111u, 32869 + i);
				Assert.Equal(ratios[i], Zoom(view));
				Assert.Equal((640 * ratios[i].Item1 / ratios[i].Item2, 480 * ratios[i].Item1 / ratios[i].Item2), (Int(view, 100), Int(view, 104)));
			}
			Send(view, 0x0111u, 32876);
			Assert.Equal((8, 1), Zoom(view));

			Send(view, 0x0111u, 32872);
			// Ctrl+wheel up steps through the zoom ratios one at a time starting from 1/4, and it
			// stays at 16/1 once there.
			var up = Enumerable.Range(0, 7).Select(_ => { Wheel(view, 8, 120); return Zoom(view); }).ToArray();
			Assert.Equal(new[] { (1, 2), (1, 1), (2, 1), (4, 1), (8, 1), (16, 1), (16, 1) }, up);
			var down = Enumerable.Range(0, 7).Select(_ => { Wheel(view, 8, -120); return Zoom(view); }).ToArray();
			Assert.Equal(new[] { (8, 1), (4, 1), (2, 1), (1, 1), (1, 2), (1, 4), (1, 4) }, down);
			// Zooming out in a frame that is not maximized fits the frame to the image (1/4 of 640).
			tagRECT frame = WindowTable.Get((int)Module1.GetParent(Int(view, 32))).Rect;
			Assert.Equal(160, frame.right - frame.left);

			Module1.MoveWindow(Int(view, 32), 0, 0, 400, 300, 1);
			Key(view, 'F');
			// At 1/2 the image is 320 x 240, which fits a 400 x 300 window, while 1/1 would not
			// fit.
			Assert.Equal((1, 2), Zoom(view));
			// At 2/1 the image is 1280 x 960: a line is 12 by 9 pixels.
			Send(view, 0x0111u, 32873);
			// The arrows are right, right, left, down, up, up. This nets one line (12) to the
			// right, and the vertical position comes back to 0 because the second up is clamped at
			// the top.
			foreach (uint arrow in new uint[] { 39, 39, 37, 40, 38, 38 }) Send(view, 0x0100u, arrow);
			Assert.Equal(new[] { 12, 0 }, WindowTable.Get(Int(view, 32)).ScrollPos);
		}

		[Fact]
		public void DisplayLevelMovesWithinItsBoundsAndScalesTheImage()
		{
			COpto32View* view = Open();
			Key(view, 'M');
			short Level() => *(short*)(Doc(view) + 12268);
			// Frame(0, 10, 5) is 1005. At level 0 a shown pixel is the value shifted right by 8,
			// so it shows as 3.
			Assert.Equal((0, 1005 >> 8), (Level(), Shown(view, 10, 5)));
			for (int i = 0; i < 9; i++) Wheel(view, 4, -120);
			// After nine Shift+wheel-down steps the shift is 8 - 9 = -1, so the shown value
			// doubles: Frame(0, 1, 2) = 102 shows as 204, and 1005 saturates at 255.
			Assert.Equal((9, 204, 255), (Level(), Shown(view, 1, 2), Shown(view, 10, 5)));
			for (int i = 0; i < 20; i++) Wheel(view, 4, -120);
			// The level stops at 14 however many more steps are sent.
			Assert.Equal(14, Level());
			for (int i = 0; i < 30; i++) Wheel(view, 4, 120);
			// The level stops at -3, which means a shift of 11: 1005 >> 11 is 0, and Frame(0, 639,
			// 479) = 64379 becomes 31.
			Assert.Equal((-3, 0, Frame(0, 639, 479) >> 11), (Level(), Shown(view, 10, 5), Shown(view, 639, 479)));
		}

		[Fact]
		public void AcquisitionGreysThePanelFillsThePictureAndEndsOnEscape()
		{
			COpto32View* view = Open();
			Key(view, 'E');
			// The acquisition panel is read as a dialog object embedded at offset 2080 of the
			// application.
			var panel = (CAcquireSystemDlg*)((byte*)m_app + 2080);
			Assert.True(WindowTable.Get((int)panel->m_hWnd).Visible);
			Key(view, 'G');
			Assert.Equal((1, 1, 1), (Int(Doc(view), 12236), (int)*((byte*)m_app + 7543), panel->m_bAcquire));
			Assert.False(WindowTable.Get((int)panel->m_ctrlIntTime.m_hWnd).Enabled);
			Assert.True(OptoCameraDevice.Grabbing);
			Assert.Equal(Frame(0, 5, 7), Pixel(view, 5, 7));
			// Sends WM_TIMER with the timer id stored in the view. Each tick takes the next frame
			// and increments the counter at 263412.
			Send(view, 0x0113u, (uint)Int(view, 263572));
			Assert.Equal((Frame(1, 5, 7), 1), (Pixel(view, 5, 7), Int(view, 263412)));
			// 'Q' takes one more frame (frame 2) and resets the counter, but acquisition stays on.
			Key(view, 'Q');
			Assert.Equal((1, 0, Frame(2, 5, 7)), (Int(Doc(view), 12236), Int(view, 263412), Pixel(view, 5, 7)));

			// The grabber stops by itself while the view's timer runs: 'S' is refused.
			Module1.OptoFGrabberStop();
			Key(view, 'S');
			Assert.False(OptoCameraDevice.Grabbing);
			// WM_CHAR 27 is Escape. It clears all three acquisition flags and kills the view's
			// timer.
			Send(view, 0x0102u, 27);
			Assert.Equal((0, 0, 0), (Int(Doc(view), 12236), (int)*((byte*)m_app + 7543), panel->m_bAcquire));
			Assert.Empty(WindowTable.Get(Int(view, 32)).Timers);
			Key(view, 'S');
			Assert.True(OptoCameraDevice.Grabbing);
			Send(view, 0x0102u, 27);
			Assert.False(OptoCameraDevice.Grabbing);
		}

		[Fact]
		public void KeyCommandsRunOnlyWhenTheirRulesAllow()
		{
			COpto32View* view = Open();
			var opened = new System.Collections.Generic.List<string>();
			WndMap.ModalUser = dialog => opened.Add(WndClass.Of((void*)dialog).Name);
			Key(view, 'J');
			Key(view, 'D');
			// Before 'M', neither 'J' nor 'D' opens a dialog or changes the camera mode.
			Assert.Empty(opened);
			Assert.Equal(0, OptoCameraDevice.SbuMode);

			Key(view, 'M');
			Key(view, 'D');
			Assert.Equal(0, OptoCameraDevice.SbuMode);
			*(ushort*)((byte*)m_app + 1538) = 18;
			Key(view, 'D');
			Key(view, 'J');
			Assert.Equal((1, "CSetupCorrection"), (OptoCameraDevice.SbuMode, opened.Single()));

			Key(view, 'A');
			// 'A' adds frames 0 and 1 into the picture pixel by pixel.
			Assert.Equal(Frame(0, 3, 4) + Frame(1, 3, 4), Pixel(view, 3, 4));
			*(int*)((byte*)view + 3352) = 1;
			Key(view, 'A');
			Key(view, 'T');
			Assert.Equal(Frame(0, 3, 4) + Frame(1, 3, 4), Pixel(view, 3, 4));
			Assert.Equal(0, OptoCameraDevice.ArmCount);
			*(int*)((byte*)view + 3352) = 0;
			Key(view, 'T');
			Assert.Equal(1, OptoCameraDevice.ArmCount);

			*(ushort*)((byte*)m_app + 1492) = 0;
			*(int*)(Doc(view) + 12236) = 2;
			Key(view, 'U');
			Assert.Equal(0, *(ushort*)((byte*)m_app + 1492));
			*(int*)(Doc(view) + 12236) = 0;
			Key(view, 'U');
			Assert.Equal(15, *(ushort*)((byte*)m_app + 1492));
			Key(view, 'I');
			Assert.Equal("Untitled: 640 x 480", MessageBoxLog.Texts.Last());
		}

		[Fact]
		public void SweepKeyOpensTheControlUnitPanelWhenTheCameraHasASweepUnit()
		{
			COpto32View* view = Open();
			// Finds the last visible top-level window whose owner is a control-unit dialog.
			Win32Window Panel() => WindowTable.Children(0).LastOrDefault(w => w.Visible && WndClass.Of((void*)w.Owner) == Module1.ControlUnitDlgClass);
			OptoCameraDevice.UnitPresent[1] = OptoCameraDevice.UnitPresent[2] = false;
			Key(view, 'N');
			Assert.Null(Panel());
			OptoCameraDevice.UnitPresent[1] = true;
			Key(view, 'N');
			Win32Window panel = Panel();
			Key(view, 'N');
			// A second 'N' brings back the same panel and does not open another.
			Assert.Same(panel, Panel());

			// Unit 1's speeds as the camera reports them; the third chosen, the device off and on.
			int Item(int id) => (int)Module1.GetDlgItem((CWnd*)panel.Owner, id)->m_hWnd;
			// Builds WM_COMMAND with the notification code in the high word and the control's
			// handle as lParam, the way a control reports to its dialog.
			void Command(int id, uint code = 0) => Module1.SendMessageA(panel.Handle, 0x0111u, (code << 16) | (uint)id, Item(id));
			Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, WindowTable.Get(Item(1069)).Items);
			// CB_SETCURSEL picks index 2, and CBN_SELCHANGE (code 1) then makes the dialog store
			// speed 2 for unit 1.
			Module1.SendMessageA(Item(1069), 0x14Eu, 2u, 0);
			Command(1069, 1);
			Command(1029);
			// Command 1029 turns the device off and enables button 1028. Command 1028 turns it
			// back on and enables 1029 again.
			bool off = !OptoCameraDevice.DeviceEnabled && WindowTable.Get(Item(1028)).Enabled;
			Command(1028);
			Assert.Equal((2, true, true, true), (OptoCameraDevice.Speed[1], off, OptoCameraDevice.DeviceEnabled, WindowTable.Get(Item(1029)).Enabled));
			Module1.SendMessageA(panel.Handle, Module1.WM_CLOSE, 0u, 0);
			Assert.Null(Panel());
		}

		[Fact]
		public void CalibrationKeyTakesTheTypedLinearParametersOnOkAndRefusesOneThatIsNoNumber()
		{
			COpto32View* view = Open();
			Module1.SetLinearParams(&m_app->m_verticalCalibration, 7, 2, 0.25);
			string[] Texts(int h, params int[] ids) => ids.Select(id => WindowTable.Child(h, id).Text).ToArray();
			WndMap.ModalUser = dialog =>
			{
				int h = (int)((CDialog*)dialog)->m_hWnd;
				// The dialog starts with the vertical calibration's parameters. Command 1593 then
				// runs before the horizontal fields are typed.
				Assert.Equal(new[] { "7", "2", "0.25" }, Texts(h, 1606, 1611, 1607));
				Module1.SendMessageA(h, 0x0111u, 1593u, 0);
				(WindowTable.Child(h, 1596).Text, WindowTable.Child(h, 1601).Text, WindowTable.Child(h, 1597).Text) = ("100", "5", "0.5");
			};
			Key(view, 'C');
			Assert.Equal(15.0, Module1.PixelToValue(&m_app->m_horizontalCalibration, (short)120));

			string[] shown = null;
			bool open = false;
			WndMap.ModalUser = dialog =>
			{
				int h = (int)((CDialog*)dialog)->m_hWnd;
				shown = Texts(h, 1596, 1601, 1597);
				// Emptying one field makes OK show an error and keep the dialog open, and the
				// earlier calibration still gives 15 for pixel 120.
				WindowTable.Child(h, 1597).Text = "";
				Module1.SendMessageA(h, 0x0111u, Module1.IDOK, 0);
				open = WindowTable.Get(h).Visible;
			};
			Key(view, 'C');
			Assert.Equal(("100 5 0.5", true, "Please enter a number."), (string.Join(" ", shown), open, MessageBoxLog.Texts.Last()));
			Assert.Equal(15.0, Module1.PixelToValue(&m_app->m_horizontalCalibration, (short)120));
		}

		[Fact]
		public void ColourKeyShowsTheDisplayWindowAndTheDocumentTakesTheSlidersOnOk()
		{
			COpto32View* view = Open();
			Win32Window shown = null;
			WndMap.ModalUser = dialog =>
			{
				int h = (int)((CDialog*)dialog)->m_hWnd;
				shown = WindowTable.Get(h);
				Win32Window start = WindowTable.Child(h, 1466), end = WindowTable.Child(h, 1467);
				Assert.Equal((0, 255, "0 - 255", 1), (start.Pos, end.Pos, WindowTable.Child(h, 1067).Text, shown.Timers.Count));
				foreach (var (slider, pos) in new[] { (end, 200), (start, 50) })
				{
					Module1.SendMessageA(slider.Handle, 0x0405u, 1u, pos);
					// For each slider, TBM_SETPOS moves it and WM_VSCROLL with SB_THUMBTRACK (5)
					// and the position in the high word reports the move. The end slider is set
					// before the start slider.
					Module1.SendMessageA(h, 0x0115u, ((uint)pos << 16) | 5u, slider.Handle);
				}
			};
			*(int*)(Doc(view) + 12236) = 2;
			Key(view, 'O');
			Assert.Null(shown);
			*(int*)(Doc(view) + 12236) = 0;
			Key(view, 'O');
			// The document keeps the start at 50 and the width as 200 - 50 + 1 = 151. The timer
			// the dialog had is gone after it closes.
			Assert.Equal((2, 50, 151), (*(short*)(Doc(view) + 12252), *(short*)(Doc(view) + 12264), *(ushort*)(Doc(view) + 12266)));
			Assert.Empty(shown.Timers);
		}

		/// <summary>The view of the profile window ('H' or 'V') on the image view's document, in a
		/// child frame of the image windows' MDI client; its results (peak, feet, centroid).</summary>
		private byte* ProfileView(COpto32View* view, char key, out double* results)
		{
			Key(view, key);
			var cls = key == 'H' ? Module1.HProfileDocClass : Module1.VProfileDocClass;
			// Picks the profile document of the right class whose pointer at offset 84 is this
			// image document, then takes its single view.
			var profile = DocTemplates.Views.Keys.Single(d => WndClass.Of((void*)d) == cls && *(int*)((byte*)d + 84) == (int)Doc(view));
			var profileView = (byte*)DocTemplates.Views[profile].Single();
			Assert.Equal(m_client, (int)Module1.GetParent(Module1.GetParent(Int(profileView, 32))));
			results = (double*)((byte*)profile + 5440);
			return profileView;
		}

		[Fact]
		public void ProfileWindowsAnalyseThePicturesColumnAndRowSums()
		{
			Module1.MoveWindow(m_client, 0, 0, 639, 400, 1);
			COpto32View* view = Open();
			var picture = (CMemPict*)(Doc(view) + 12088);
			Module1.CreatePict16(picture, 640, 480, 0);
			// Gaussian bumps with variance 36: columns peak at x 150 (height 1000) and x 420
			// (600), rows at y 120 and 330.
			Func<int, int, double> peak = (v, centre) => Math.Exp(-(v - centre) * (v - centre) / 72.0);
			for (int y = 0; y < 480; y++)
			{
				for (int x = 0; x < 640; x++)
				{
					picture->ptr[y * 640 + x] = (ushort)(10 + 1000 * peak(x, 150) + 600 * peak(x, 420) + 1000 * peak(y, 120) + 500 * peak(y, 330));
				}
			}
			byte* h = ProfileView(view, 'H', out double* results);
			Assert.Equal(150.0, results[0]);
			Assert.InRange(results[1], 130, 145);
			Assert.InRange(results[2], 155, 170);
			Assert.InRange(results[3], 149.5, 150.5);
			// A left-button drag across the profile from x 380 to 460 moves the reported peak to
			// 420, the second column bump.
			Module1.SendMessageA(Int(h, 32), 0x0201u, 1, 380);
			Module1.SendMessageA(Int(h, 32), 0x0200u, 1, 420);
			Module1.SendMessageA(Int(h, 32), 0x0202u, 0, 460);
			Assert.Equal(420.0, results[0]);

			ProfileView(view, 'V', out results);
			Assert.Equal(120.0, results[0]);
		}

		[Fact]
		public void CopyPutsTheShownImageOnTheClipboardAsADib()
		{
			COpto32View* view = Open();
			Module1.EmptyClipboard();
			Send(view, 0x0111u, 0xE122u);
			// Before 'M', ID_EDIT_COPY puts nothing on the clipboard.
			Assert.Empty(ClipboardData.Formats);
			Key(view, 'M');
			Send(view, 0x0111u, 0xE122u);
			byte* packed = (byte*)ClipboardData.Formats[8];
			Assert.Equal((40, 640, 480, 8), (*(int*)packed, *(int*)(packed + 4), *(int*)(packed + 8), (int)*(short*)(packed + 14)));
			// Pixel bits start after the 40-byte header and 256 four-byte palette entries (byte
			// 1064). Row 479 of the bottom-up DIB is image row 0, so Frame(0, 100, 0) = 10000
			// appears as 10000 >> 8 = 39.
			Assert.Equal(Frame(0, 100, 0) >> 8, packed[1064 + 479 * 640 + 100]);
		}

		[Fact]
		public void RoiOfOneImageWindowReachesTheOtherImageWindows()
		{
			COpto32View* first = Open();
			// Puts a window that is no image view into the MDI client between the two views.
			WindowTable.Create(m_client, 0, "Static", "", 0x50000000u);
			COpto32View* second = Open();
			*(ushort*)(Doc(first) + 12324) = 1;
			for (int i = 0; i < 24; i++) Doc(first)[12300 + i] = (byte)(i + 1);
			Module1.ApplyRoiToAllWindows(first);
			Assert.Equal(Enumerable.Range(1, 24).Select(i => (byte)i), Enumerable.Range(0, 24).Select(i => Doc(second)[12300 + i]));
			// The other document's byte at 12276 stays 0 after the region is copied across.
			Assert.Equal(0, Doc(second)[12276]);
		}

		[Fact]
		public void EndOfTheViewKeepsTheSettingsAndPutsThemBackAfterTheDefaults()
		{
			COpto32View* view = Open();
			*(short*)(Doc(view) + 12184) = 5;
			*(int*)(Doc(view) + 12188) = 3;
			*(short*)(Doc(view) + 12268) = 4;
			Send(view, 0x0111u, 32869);
			Module1.DestroyWindow((int)Module1.GetParent(Int(view, 32)));
			Assert.Equal((5, 3), (*(short*)(Doc(view) + 12184), Int(Doc(view), 12188)));
			// Ending the view keeps the two settings but resets the level to 0 and the zoom from
			// 16/1 back to 1/1; the accumulation value is written to the settings file.
			Assert.Equal((0, (1, 1)), (*(short*)(Doc(view) + 12268), Zoom(view)));
			Assert.Contains("Accumulation=3", File.ReadAllText(m_settings.File));
		}
	}
}
