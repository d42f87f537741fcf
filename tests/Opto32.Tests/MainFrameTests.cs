/*
 * Runs the real main window, with a timer driving it from inside its message loop, and also builds
 * a main frame by hand to check the palette messages. In the first test the timer presses S, waits
 * for the view to count three steps and compares a screen pixel with the image buffer. It then
 * presses Escape and S, opens the profile with H and closes the window. Results and any exception
 * are copied into locals, so the asserts run only after RunMainWindow returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Opto32.Tests
{
	// The native image view, not the managed face Opto32.COpto32View.
	using COpto32View = global::COpto32View;

	public unsafe class MainFrameTests : IDisposable
	{
		private readonly OwnSettings m_settings = new OwnSettings();

		/// <summary>
		/// Each test instance gets its own settings file with Port=0 and a started app with the
		/// camera linked, before any window opens.
		/// </summary>
		public MainFrameTests()
		{
			// The view's socket thread listens on a port the system picks.
			File.WriteAllText(m_settings.File, "[Remote]\r\nPort=0\r\n");
			OwnSettings.StartApp();
		}

		public void Dispose()
		{
			m_settings.Dispose();
		}

		private static void Raise(Control control, string name, EventArgs e) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

		private static COpto32View* ActiveView(int frame) => (COpto32View*)Module1.GetActiveView((CFrameWnd*)Module1.MDIGetActive((CMDIFrameWnd*)WindowTable.Get(frame).Owner, 0));

		[Fact]
		public void MainWindowShowsTheImageWindowTakesKeysDrawsTheImageAndItsProfileAndEndsWhenClosed()
		{
			string title = null;
			int frame = 0, steps = 0, state = -1, ticks = 0, escapeSeen = 0, heldAfter = -1;
			bool grabbingAtClose = false;
			Color shown = Color.Empty, expected = Color.Empty;
			bool profile = false;
			Exception failure = null;
			// A WinForms timer ticks on the UI thread, so its handler can read view memory and
			// raise form events between messages.
			var driver = new Timer { Interval = 20 };
			driver.Tick += (sender, e) =>
			{
				var form = Application.OpenForms.OfType<Screen.FrameForm>().FirstOrDefault();
				try
				{
					COpto32View* view = ActiveView(form.Frame);
					// First tick: the handler records the frame handle and title, presses S to
					// start, and returns so later ticks can wait.
					if (frame == 0)
					{
						frame = form.Frame;
						title = form.Text;
						Raise(form, "OnKeyDown", new KeyEventArgs(Keys.S));
						Raise(form, "OnKeyUp", new KeyEventArgs(Keys.S));
						return;
					}
					steps = *(int*)((byte*)view + 263412);
					// Waits for the counter at 263412 to reach 3, giving up after 250 ticks (about
					// 5 s at 20 ms). A timeout then shows up as the steps assertion failing rather
					// than as a hang.
					if (steps < 3 && ++ticks < 250)
					{
						return;
					}
					using (var bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
					{
						form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.ClientSize));
						shown = bitmap.GetPixel(100, 10);
					}
					byte* dib = (byte*)*(int*)((byte*)view + 84) + 3784;
					// The image buffer is bottom-up, 640 wide and 480 high, so screen row 10,
					// column 100 is index (479 − 10) × 640 + 100.
					byte level = ((byte*)*(int*)(dib + 16))[(479 - 10) * 640 + 100];
					expected = Color.FromArgb(level, level, level);
					// Escape as key down and up only: its character comes from the key down.
					Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Escape));
					// Called while Escape is still down. The test expects 1 here, and after the
					// key up expects 0 from GetAsyncKeyState(27).
					escapeSeen = Module1.WaitForGrabberIdle(view);
					Raise(form, "OnKeyUp", new KeyEventArgs(Keys.Escape));
					heldAfter = Module1.GetAsyncKeyState(27);
					state = *(int*)(*(int*)((byte*)view + 84) + 12236);
					Raise(form, "OnKeyDown", new KeyEventArgs(Keys.S));
					Raise(form, "OnKeyUp", new KeyEventArgs(Keys.S));
					// Grabbing is still on after this second S, so the later false proves that
					// closing the window stops it and drops the lock to 0.
					grabbingAtClose = OptoCameraDevice.Grabbing;
					// 'H': the profile window covers the image window; its text and its curve in black.
					Raise(form, "OnKeyUp", new KeyEventArgs(Keys.H));
					using (var bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
					{
						form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.ClientSize));
						Func<int, int, bool> dark = (x, y) => bitmap.GetPixel(x, y).R < 100;
						// Rows 100..469 of column 300 that differ from the workspace colour are
						// the profile's drawing. All of them must be dark (red below 100), and
						// some dark pixel must appear in the 60×16 corner where the text goes.
						var column = Enumerable.Range(100, 370).Where(y => bitmap.GetPixel(300, y).ToArgb() != SystemColors.AppWorkspace.ToArgb()).ToList();
						profile = Enumerable.Range(4, 60).Any(x => Enumerable.Range(4, 16).Any(y => dark(x, y))) && column.Count > 0 && column.All(y => dark(300, y));
					}
				}
				catch (Exception exception)
				{
					failure = exception;
				}
				// Every path, failures included, stops the timer and closes the form so that
				// RunMainWindow returns.
				driver.Stop();
				form?.Close();
			};
			driver.Start();
			Program.RunMainWindow();
			driver.Dispose();

			Assert.Null(failure);
			Assert.Equal("Opto32", title);
			Assert.True(steps >= 3);
			Assert.Equal(expected.ToArgb(), shown.ToArgb());
			Assert.Equal((0, 1, 0), (state, escapeSeen, heldAfter));
			Assert.True(profile);
			// Closing gives the grabber back and keeps the view's settings.
			Assert.True(grabbingAtClose);
			Assert.Equal((false, 0), (OptoCameraDevice.Grabbing, OptoCameraDevice.GrabberLock));
			Assert.Contains("[Acquisition]", File.ReadAllText(m_settings.File));
			Assert.Equal(0, Module1.IsWindow(frame));
		}

		private static uint s_viewHandle;

		/// <summary>
		/// Keeps the wParam of message 0x0402 so the palette test can compare it with the view's
		/// handle.
		/// </summary>
		private static int OnActiveView(void* self, uint wParam, int lParam)
		{
			s_viewHandle = wParam;
			return 0;
		}

		private static AFX_MSGMAP* s_listenerMap;

		/// <summary>
		/// Builds the one-entry message map on first use and caches it in s_listenerMap; later
		/// calls return the cached map.
		/// </summary>
		private static AFX_MSGMAP* ListenerMap(void* self) => s_listenerMap != null ? s_listenerMap : (s_listenerMap = MessageMaps.Build(new MsgMapEntry(0x0402, 0, 0, 0, (IntPtr)(delegate*<void*, uint, int, int>)&OnActiveView, MsgSig.Message)));

		/// <summary>A window of the main frame that takes the active view (WM_USER + 2).</summary>
		private static readonly WndClass Listener = new WndClass("Listener") { GetMessageMap = &ListenerMap };

		/// <summary>The palette handshake Windows starts when the frame is to get the focus.</summary>
		[Fact]
		public void MainFrameSendsTheActiveViewToItsWindowsForThePalette()
		{
			var frame = (CMainFrame*)Module1.@new((uint)sizeof(CMainFrame));
			Module1.ConstructMainFrame(frame);
			int h = Module1.LoadFrame((CFrameWnd*)frame, "Opto32");
			Assert.Equal(0x8000u, WindowTable.Get(h).Style & 0x8000u);
			var listener = (CWnd*)Module1.@new(84);
			Listener.Construct(listener);
			// Style 0x50000000 makes the listener a visible child of the frame, so messages the
			// frame passes to its child windows reach it.
			WndMap.Attach(listener, WindowTable.Create(h, 0, "Static", "", 0x50000000u).Handle);

			// Starting at 1 lets an unchanged value show that no view handle was sent.
			s_viewHandle = 1;
			// With no view open, WM_QUERYNEWPALETTE (0x030F) returns 0 and WM_PALETTECHANGED
			// (0x0311) sends the listener nothing.
			Assert.Equal(0, Module1.SendMessageA(h, 0x030Fu, 0u, 0));
			Module1.SendMessageA(h, 0x0311u, (uint)h, 0);
			Assert.Equal(1u, s_viewHandle);

			COpto32View* view = Module1.OpenImageWindow(Module1.GetMdiClient(h));
			// Once an image window is open, the query returns 1 and the palette change passes on
			// the handle stored at byte 32 of the view.
			Assert.Equal(1, Module1.SendMessageA(h, 0x030Fu, 0u, 0));
			Module1.SendMessageA(h, 0x0311u, (uint)h, 0);
			Assert.Equal((uint)*(int*)((byte*)view + 32), s_viewHandle);
			Module1.DestroyWindow(h);
		}
	}
}
