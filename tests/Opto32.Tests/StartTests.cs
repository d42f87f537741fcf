/*
 * Tests two start-up steps: linking the shared streak camera and asking for the pixel size on the
 * first run. The assembly attribute below turns off parallel test runs for the whole assembly,
 * because tests share process-wide state such as the global camera, the loaded configuration and
 * environment variables. The camera test sets, reads back and lists sweep units through the linked
 * camera. The pixel-size test drives the WinForms form through a callback and then checks that a
 * second start reads the stored sizes without asking.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Opto32.Tests
{
	public unsafe class StartTests
	{
		[Fact]
		public void CameraLinkedAtStartKeepsWhatIsSetAndListsSweepUnits()
		{
			COpto32App* app = Program.CreateApp();
			Velsalor.StreakCamera* camera;
			using (var splash = new FormSplashScreen())
			{
				camera = Program.LinkCamera(app, splash);
			}
			// LinkCamera keeps the camera pointer in the app at byte 6420.
			Assert.True(camera == (Velsalor.StreakCamera*)*(int*)((byte*)app + 6420));
			Assert.True(Module1.IsLinked(camera));

			Assert.True(Module1.SetSpeed(camera, 1, 3));
			Assert.True(Module1.SetDelay(camera, 2, 150));
			// Only two sweep units exist, so a delay for unit 3 is refused while unit 2 accepts
			// it.
			Assert.False(Module1.SetDelay(camera, 3, 150));
			Module1.SetTrigger(camera, 2);
			Module1.SetMcpGain(camera, 700);
			Module1.SetCathGain(camera, 300);
			ushort trigger, delay;
			Module1.GetTrigger(camera, &trigger, true);
			Assert.True(Module1.GetDelay(camera, 2, &delay, true));
			byte* status = stackalloc byte[52];
			Assert.True(Module1.GetStatus(camera, (Velsalor.tagOptoStatus*)status));
			// The 52-byte status block holds the speed at byte 30, the MCP gain at byte 14 and the
			// cathode gain at byte 16, each 16 bits wide.
			Assert.Equal(new[] { 2, 150, 3, 700, 300 }, new int[] { trigger, delay, *(ushort*)(status + 30), *(ushort*)(status + 14), *(ushort*)(status + 16) });

			Assert.Equal(2u, Module1.GetSweepUnitCount(camera));
			uint id1 = 0, id2 = 0;
			Assert.True(Module1.GetSweepUnitId(camera, 1, &id1) && Module1.GetSweepUnitId(camera, 2, &id2));
			Assert.Equal(new uint[] { 1001, 1002 }, new[] { id1, id2 });
			bool exist;
			Assert.True(Module1.IsSweepUnitPresent(camera, 2, &exist) && exist);
			Assert.False(Module1.IsSweepUnitPresent(camera, 3, &exist));
			// Sweep units are numbered from 1, so unit 0, like unit 3, is reported as not present.
			Assert.False(Module1.IsSweepUnitPresent(camera, 0, &exist));

			// A reset forgets the shared camera; it is put back for the other tests.
			Module1.ResetCamera();
			Assert.False(Module1.HasCamera());
			Module1.s_pGlobalStreakCamera = camera;
		}

		/// <summary>
		/// Sets the text and then raises the protected Control.OnKeyUp through reflection, so any
		/// KeyUp handler on the box runs as it would after a typed key.
		/// </summary>
		private static void Type(FormRequestPixelSize form, string name, string text)
		{
			var box = (TextBox)form.Controls.Find(name, true)[0];
			box.Text = text;
			typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.D0) });
		}

		[Fact]
		public void StartAsksPixelSizeOnFirstRunAndKeepsItInTheConfiguration()
		{
			using var settings = new OwnSettings();
			COpto32App* app = Program.CreateApp();
			var okStates = new bool[3];
			int asked = 0;
			Program.LoadPixelSize(app, form =>
			{
				asked++;
				form.Show();
				var ok = (Button)form.Controls.Find("m_btnOK", true)[0];
				Type(form, "m_tbPixelSizeVertical", "6.45");
				okStates[0] = ok.Enabled;
				Type(form, "m_tbPixelSizeHorizontal", "0");
				okStates[1] = ok.Enabled;
				Type(form, "m_tbPixelSizeHorizontal", "4,65");
				okStates[2] = ok.Enabled;
				ok.PerformClick();
				return form.DialogResult;
			});
			// OK stays disabled with only the vertical size entered and with a horizontal size of
			// 0. It is enabled once "4,65" is entered, which is read as 4.65.
			Assert.Equal(new[] { false, false, true }, okStates);
			Assert.Equal(4.65, Module1.GetPixelSize(&app->m_horizontalCalibration));
			Assert.Equal(6.45, Module1.GetPixelSize(&app->m_verticalCalibration));

			// Clearing the loaded configuration makes the next CreateApp read it again from the
			// settings file.
			Module1.appConfiguration = null;
			app = Program.CreateApp();
			Program.LoadPixelSize(app, form => { asked++; return DialogResult.Cancel; });
			// The callback ran only on the first start. The second start found the stored sizes
			// and did not ask.
			Assert.Equal(1, asked);
			Assert.Equal(6.45, Module1.GetPixelSize(&app->m_verticalCalibration));
		}
	}
}
