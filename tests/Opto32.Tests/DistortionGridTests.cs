/*
 * Tests drive the distortion grid editor, a Windows Forms form, together with the native main
 * frame and the image view it draws on. Clicks in the view are sent as native messages, and then
 * the form's message loop is pumped so the editor's timer can pick up the selection. Buttons and
 * text boxes are found by control name and pressed or typed into, and the grid is read back
 * through its row, column and point getters. Shown renders the main form to a bitmap to check what
 * the view displays.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Opto32.Tests
{
	/// <summary>Each test opens the main window with an image window as the program does, and the
	/// distortion grid editor on its view's managed face, for a 640 x 480 image, with the grid
	/// shown.</summary>
	public unsafe class DistortionGridTests : IDisposable
	{
		private readonly OwnSettings m_settings = new OwnSettings();
		private readonly string m_grid = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
		private readonly int m_frame;
		private readonly global::COpto32View* m_view;
		private readonly FormEditDistortionGrid m_form = new FormEditDistortionGrid();

		public DistortionGridTests()
		{
			COpto32App* app = OwnSettings.StartApp();
			var frame = (CMainFrame*)Module1.@new((uint)sizeof(CMainFrame));
			Module1.ConstructMainFrame(frame);
			m_frame = Module1.LoadFrame((CFrameWnd*)frame, "Opto32");
			Module1.ActivateMainFrame(frame);
			m_view = Module1.OpenImageWindow(Module1.GetMdiClient(m_frame));
			m_form.Initialize(new COpto32View(m_view), 640, 480);
			m_form.Show();
			Find<CheckBox>("m_chkShowGrid").Checked = true;
		}

		public void Dispose()
		{
			// A test may close the form itself with OK, so Close runs only while the form still
			// exists.
			if (!m_form.IsDisposed)
			{
				m_form.Close();
			}
			m_form.Dispose();
			Module1.DestroyWindow(m_frame);
			m_settings.Dispose();
			File.Delete(m_grid);
		}

		private T Find<T>(string name) where T : Control => (T)m_form.Controls.Find(name, true)[0];

		private void Click(string button) => Find<Button>(button).PerformClick();

		private bool Enabled(string button) => Find<Button>(button).Enabled;

		/// <summary>A click in the view at (x, y), then the editor's timer runs.</summary>
		private void ClickView(int x, int y)
		{
			// The view's window handle is read at byte 32; the point is passed with y in the high
			// word and x in the low word.
			Module1.SendMessageA(*(int*)((byte*)m_view + 32), 0x0201u, 0, y << 16 | x);
			var watch = Stopwatch.StartNew();
			// Pumps messages for 300 ms so the editor's timer gets its turn.
			while (watch.ElapsedMilliseconds < 300)
			{
				Application.DoEvents();
			}
		}

		private (int, int) Size(DistortionGrid grid) => (grid.GetNumberOfRows(), grid.GetNumberOfColumns());

		[Fact]
		public void InteriorRowsAndColumnsComeAndGoAndFiveByFiveStay()
		{
			DistortionGrid grid = m_form.GetGrid();
			Assert.Equal((5, 5), Size(grid));
			Assert.False(Enabled("m_btnAddRow") || Enabled("m_btnDeleteRow") || Enabled("m_btnAddColumn") || Enabled("m_btnDeleteColumn"));

			// The 5 x 5 points start spaced 160 by 120, so (322, 238) lands nearest point (2, 2)
			// at (320, 240).
			ClickView(322, 238);
			Assert.Equal((2, 2), (grid.GetCurrentRow(), grid.GetCurrentColumn()));
			Assert.True(Enabled("m_btnAddRow") && Enabled("m_btnAddColumn"));
			Assert.False(Enabled("m_btnDeleteRow") || Enabled("m_btnDeleteColumn"));

			Click("m_btnAddRow");
			Click("m_btnAddColumn");
			Assert.Equal((6, 6), Size(grid));
			// The new row and column go after the current ones, midway between neighbours: (320 +
			// 480) / 2 = 400 and (240 + 360) / 2 = 300.
			Assert.Equal((400.0, 300.0), (grid.GetPoint(3, 3).GetX(), grid.GetPoint(3, 3).GetY()));
			Assert.True(Enabled("m_btnDeleteRow") && Enabled("m_btnDeleteColumn"));

			Click("m_btnDeleteRow");
			Assert.Equal((5, 6), Size(grid));
			Assert.False(m_form.IsPointSelected() || Enabled("m_btnDeleteRow") || Enabled("m_btnAddRow"));

			// An edge column or the last row: nothing is deleted, nothing added after the last.
			ClickView(640, 480);
			Assert.False(Enabled("m_btnDeleteColumn") || Enabled("m_btnAddColumn") || Enabled("m_btnAddRow"));
			ClickView(0, 120);
			Assert.False(Enabled("m_btnDeleteColumn"));
			Assert.True(Enabled("m_btnAddColumn") && Enabled("m_btnAddRow"));
			// x 400 is the column added earlier, which can be deleted.
			ClickView(400, 120);
			Click("m_btnDeleteColumn");
			Assert.Equal((5, 5), Size(grid));
		}

		[Fact]
		public void SelectedPointMovesWithTheArrowsAndTakesTheTypedPosition()
		{
			// Selects the point at (160, 120), the nearest one to the click.
			ClickView(163, 118);
			GridPoint point = m_form.GetGrid().GetSelectedPoint();
			Assert.Equal("160", Find<TextBox>("m_tbPositionX").Text);

			Click("m_btnUp");
			Click("m_btnRight");
			Click("m_btnRight");
			// Each arrow moves the point by one: up takes y from 120 to 119, and two rights take x
			// to 162.
			Assert.Equal((162.0, 119.0), (point.GetX(), point.GetY()));
			Assert.Equal(("162", "119"), (Find<TextBox>("m_tbPositionX").Text, Find<TextBox>("m_tbPositionY").Text));

			TextBox box = Find<TextBox>("m_tbPositionY");
			box.Text = "200.5";
			// OnKeyPress is protected, so it is called by reflection to deliver Enter as the box
			// would; the typed value is then applied.
			typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
			Assert.Equal((162.0, 200.5), (point.GetX(), point.GetY()));

			// A click away from every point leaves none selected; the arrows then move nothing.
			ClickView(80, 60);
			Click("m_btnDown");
			Assert.False(m_form.IsPointSelected());
			Assert.Equal((162.0, 200.5), (point.GetX(), point.GetY()));
		}

		[Fact]
		public void SavedGridLoadsAgainEqual()
		{
			// Selects point (3, 3); the row is added after it, and left moves the selected point's
			// x to 479, which the last assert checks.
			ClickView(480, 360);
			Click("m_btnAddRow");
			Click("m_btnLeft");
			DistortionGrid grid = m_form.GetGrid();
			var saved = new double[6, 5, 2];
			for (int row = 0; row < 6; row++)
				for (int column = 0; column < 5; column++)
					(saved[row, column, 0], saved[row, column, 1]) = (grid.GetPoint(row, column).GetX(), grid.GetPoint(row, column).GetY());

			Find<TextBox>("m_tbFileName").Text = m_grid;
			Click("m_btnSaveGrid");
			Click("m_btnClearGrid");
			Assert.Equal((5, 5), Size(grid));
			Assert.Equal("", Find<TextBox>("m_tbFileName").Text);

			Find<TextBox>("m_tbFileName").Text = m_grid;
			Click("m_btnLoadGrid");
			// The comparison reads through the grid object fetched before saving, so loading fills
			// that same object.
			Assert.Equal((6, 5), Size(m_form.GetGrid()));
			for (int row = 0; row < 6; row++)
				for (int column = 0; column < 5; column++)
					Assert.Equal((saved[row, column, 0], saved[row, column, 1]), (grid.GetPoint(row, column).GetX(), grid.GetPoint(row, column).GetY()));
			Assert.Equal(479.0, grid.GetPoint(3, 3).GetX());
		}

		/// <summary>Pixel (x, y) of the view as the main window shows it.</summary>
		private Color Shown(int x, int y)
		{
			Form form = Application.OpenForms.OfType<Screen.FrameForm>().First(f => f.Frame == m_frame);
			// Adds each window's offset from the view up to, but not including, the top window,
			// turning view coordinates into the frame form's client coordinates.
			for (var w = WindowTable.Get(*(int*)((byte*)m_view + 32)); w.Parent != 0; w = WindowTable.Get(w.Parent))
			{
				(x, y) = (x + w.Rect.left, y + w.Rect.top);
			}
			using (var bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height))
			{
				form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.ClientSize));
				return bitmap.GetPixel(x, y);
			}
		}

		[Fact]
		public void GridShowsOverTheViewsImageAtItsZoom()
		{
			Module1.UpdateDisplay(m_view);
			Assert.Equal(Color.Red.ToArgb(), Shown(160, 50).ToArgb());

			// At this zoom, the red grid pixel that was at view x 160 is looked for at x 40.
			Module1.SetZoomFromMenu(m_view, 32872u);
			Assert.Equal(Color.Red.ToArgb(), Shown(40, 50).ToArgb());

			Find<CheckBox>("m_chkShowGrid").Checked = false;
			Assert.NotEqual(Color.Red.ToArgb(), Shown(40, 50).ToArgb());
		}

		[Fact]
		public void ClosingClearsTheGridAndTheViewNoLongerShowsIt()
		{
			Assert.False(FormEditDistortionGrid.IsFormClosed());
			DistortionGrid grid = m_form.GetGrid();
			Click("m_btnOk");
			// IsFormClosed is static; closing also empties the old grid to 0 x 0 and drops the
			// selection.
			Assert.True(FormEditDistortionGrid.IsFormClosed());
			Assert.Null(m_form.GetGrid());
			Assert.Equal((0, 0), Size(grid));
			Assert.False(m_form.IsPointSelected());
		}
	}
}
