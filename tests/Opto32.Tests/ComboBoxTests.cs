/*
 * FilterMouseWheel is tested on a combo attached to a window whose rectangle is set by hand; a
 * return of 1 swallows the message and 0 passes it on.
 */
using Xunit;

namespace Opto32.Tests
{
	public unsafe class ComboBoxTests
	{
		/// <summary>A message as the message loop gives it to PreTranslateMessage.</summary>
		private static int PreTranslate(Velsalor.Mfc.ComboBox* combo, uint message, int x, int y)
		{
			// Seven ints laid out like MSG: window handle, message, then the point in slots 5 and
			// 6.
			var msg = stackalloc int[7];
			msg[0] = *(int*)((byte*)combo + 32);
			msg[1] = (int)message;
			msg[5] = x;
			msg[6] = y;
			return Module1.FilterMouseWheel(combo, (tagMSG*)msg);
		}

		[Fact]
		public void WheelOutsideTheComboIsSwallowedAndEverythingElseGoesOn()
		{
			var combo = (Velsalor.Mfc.ComboBox*)Module1.@new((uint)sizeof(Velsalor.Mfc.ComboBox));
			var window = WindowTable.Create(0, 0, "ComboBox", "", 0x50000000u);
			WndMap.Attach((CWnd*)combo, window.Handle);
			window.Rect = new tagRECT { left = 10, top = 40, right = 110, bottom = 60 };

			Assert.Equal(1, PreTranslate(combo, 0x020Au, 200, 50));
			// y 60 is the bottom edge, which counts as outside.
			Assert.Equal(1, PreTranslate(combo, 0x020Au, 50, 60));
			Assert.Equal(0, PreTranslate(combo, 0x020Au, 50, 45));
			Assert.Equal(0, PreTranslate(combo, 0x0100u, 200, 50));
			Module1.DestroyWindow(window.Handle);
		}
	}
}
