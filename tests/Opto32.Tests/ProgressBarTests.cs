/*
 * Puts a progress bar in a status-bar pane and checks that text and width place it after the text.
 * The step and advance calls return the position before the move while the bar has a window. After
 * the window is destroyed, setting the position returns 0.
 */
using Xunit;

namespace Opto32.Tests
{
	public unsafe class ProgressBarTests
	{
		[Fact]
		public void BarStandsAfterItsMessageAndStepsOnlyWhileItHasAWindow()
		{
			var bar = (CProgressBar*)RuntimeClasses.CreateObject(Module1.GetProgressBarRuntimeClass());
			Win32Window pane = WindowTable.Create(0, 0, "msctls_statusbar32", "", 0x10000000u);
			pane.Rect = new tagRECT { right = 400, bottom = 18 };
			int hWnd = WndMap.CreateWindow((CWnd*)bar, pane.Handle, "msctls_progress32", "", 0x40000000u);
			fixed (byte* text = System.Text.Encoding.ASCII.GetBytes("Saving\0"))
			{
				Module1.SetProgressBarText(bar, (sbyte*)text);
			}
			Module1.SetProgressBarWidth(bar, 120);
			Win32Window w = WindowTable.Get(hWnd);
			Assert.Equal("Saving", pane.Text);
			// The bar starts at x 48, right of the text, runs 120 pixels to 168 and takes the
			// pane's full 18-pixel height.
			Assert.Equal(new[] { 48, 0, 168, 18 }, new[] { w.Rect.left, w.Rect.top, w.Rect.right, w.Rect.bottom });

			// Range 0..200 with step 20: stepping returns the old position 0, and advancing by 5
			// returns 20 and leaves the bar at 25.
			Assert.Equal(1, Module1.SetProgressBarRange(bar, 0, 200, 20));
			Assert.Equal(0, Module1.StepProgressBar(bar));
			Assert.Equal(20, Module1.AdvanceProgressBarPosition(bar, 5));
			Assert.Equal(25, w.Pos);

			Module1.DestroyWindow(hWnd);
			Assert.Equal(0, Module1.SetProgressBarPosition(bar, 50));
			Assert.Equal(0xFF000000u, Module1.SetProgressBarColor(bar, 0xFFu));
		}
	}
}
