/*
 * Tests run the color dialog and the blinking color label as created windows. They send messages
 * to them and read back fields at raw offsets, WindowTable entries and the device context's text
 * colour. The dialog keeps the range start at byte 368 and the span at 370, both tied to its two
 * sliders.
 */
using Xunit;

namespace Opto32.Tests
{
	public unsafe class ColorTests
	{
		[Fact]
		public void SlidersMoveTheRangeAndAreSetBackBelowTheMinimumSpan()
		{
			var dlg = (CColorDlg*)Module1.@new((uint)sizeof(CColorDlg));
			Module1.ColorDlgClass.Construct(dlg);
			int h = WndMap.CreateDialog((CDialog*)dlg, null);
			var start = WindowTable.Child(h, 1466);
			var end = WindowTable.Child(h, 1467);
			void Move(Win32Window slider, int pos)
			{
				// Moves the slider, then notifies the dialog with the new position in the high
				// word and 5 in the low word.
				Module1.SendMessageA(slider.Handle, 0x0405u, 1u, pos);
				Module1.SendMessageA(h, 0x0115u, ((uint)pos << 16) | 5u, slider.Handle);
			}
			int[] Range() => new int[] { *(short*)((byte*)dlg + 368), *(ushort*)((byte*)dlg + 370), start.Pos, end.Pos };

			Move(end, 100);
			Move(start, 40);
			// The stored span is end - start + 1: 100 - 40 + 1 = 61 here, and 47 - 40 + 1 = 8
			// later.
			Assert.Equal(new[] { 40, 61, 40, 100 }, Range());
			Move(start, 95); // a span of 5
			Assert.Equal(new[] { 40, 61, 40, 100 }, Range());
			// An end 6 above the start is refused, as the start 5 below the end was, and the
			// slider is set back; 7 is the first span kept.
			Move(end, 46);
			Assert.Equal(new[] { 40, 61, 40, 100 }, Range());
			Move(end, 47); // a span of 7
			Assert.Equal(new[] { 40, 8, 40, 47 }, Range());
			Assert.Equal("40 - 47", WindowTable.Child(h, 1067).Text);
		}

		[Fact]
		public void LabelBlinksAtThePeriodOfItsCodeAndCleansUpOnDestroy()
		{
			var label = (CColorStaticST*)Module1.@new((uint)sizeof(CColorStaticST));
			Module1.ColorStaticClass.Construct(label);
			var w = WindowTable.Create(0, 1, "Static", "", 0x50000000u);
			WndMap.Attach((CWnd*)label, w.Handle);
			HDC__* dc = Module1.GetDC(null);
			uint Paint()
			{
				Module1.SendMessageA(w.Handle, 0xBC19u, (uint)dc, 6);
				return Module1.GetTextColor(dc);
			}
			Module1.SetTextColor(label, 0xFFFFFFFFu);
			Module1.SetBkColor(label, 0xFFFFFFFFu);
			Assert.Equal(new uint[] { 0u, 0xF0F0F0u }, new[] { Module1.GetTextColor(label), Module1.GetBkColor(label) });
			Module1.SetBlinkTextColors(label, 0x0000FFu, 0x00FF00u);

			// Code 2 sets a 500 ms timer and code 0 a 2000 ms one; each tick swaps the painted
			// text colour between the two blink colours.
			Module1.StartBlinkTimer(label, 1, 2);
			Assert.Equal(500u, w.Timers[1]);
			Assert.Equal(0x0000FFu, Paint());
			Module1.SendMessageA(w.Handle, 0x0113u, 1u, 0);
			Assert.Equal(0x00FF00u, Paint());
			Module1.SendMessageA(w.Handle, 0x0113u, 1u, 0);
			Assert.Equal(0x0000FFu, Paint());
			// A first argument of 0 kills the timer and paints with the plain text colour, which
			// reads 0 here.
			Module1.StartBlinkTimer(label, 0, 2);
			Assert.Empty(w.Timers);
			Assert.Equal(0u, Paint());

			Module1.StartBlinkTimer(label, 1, 0);
			Assert.Equal(2000u, w.Timers[1]);
			// The brush handle is read before DestroyWindow so its deletion can be checked
			// afterwards.
			int brush = *(int*)((byte*)label + 132);
			Module1.DestroyWindow(w.Handle);
			Assert.Empty(w.Timers);
			Assert.DoesNotContain(brush, GdiHandles.Live);
		}
	}
}
