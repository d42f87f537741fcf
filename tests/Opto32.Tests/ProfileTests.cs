/*
 * Opens horizontal profile windows through the document template with a chosen document span and
 * window width. It then drives them by direct calls and by messages sent to the view's window
 * handle: peak search, vertical scale steps, arrow-key panning, mouse selection and zoom, and key
 * switches saved to the settings file. The shown range is the short pair at view bytes 138/140 and
 * the selection the pair at 124/126. Each test gets its own settings file, removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class ProfileTests : IDisposable
	{
		private readonly OwnSettings m_settings = new OwnSettings();

		public void Dispose()
		{
			m_settings.Dispose();
		}

		/// <summary>A horizontal profile window as a document template opens it, its document
		/// spanning first..last, the view showing all of it in a window width pixels wide.</summary>
		private static CHProfile32View* Open(int first, int last, int width)
		{
			var view = (CHProfile32View*)DocTemplates.OpenNew(Module1.GetHProfileDocClass(), Module1.GetMdiChildWndClass(), Module1.GetHProfileViewClass(), 0);
			var document = (byte*)((CView*)view)->m_pDocument;
			*(int*)(document + 92) = first;
			*(int*)(document + 100) = last;
			// The span is written before ResetViewState, so the reset range covers first..last.
			// The window rectangle is set afterwards, so widths in pixels map onto that range.
			Module1.ResetViewState(view);
			WindowTable.Get((int)((CView*)view)->m_hWnd).Rect = new tagRECT { right = width, bottom = 100 };
			return view;
		}

		private static CHProfile32Doc* Document(CHProfile32View* view) => (CHProfile32Doc*)*(int*)((byte*)view + 84);

		private static void Send(CHProfile32View* view, uint message, uint wParam, int lParam) => Module1.SendMessageA(*(int*)((byte*)view + 32), message, wParam, lParam);

		private static short Short(CHProfile32View* view, int offset) => *(short*)((byte*)view + offset);

		private static (short, short) Range(CHProfile32View* view) => (Short(view, 138), Short(view, 140));

		private static (short, short) Selection(CHProfile32View* view) => (Short(view, 124), Short(view, 126));

		[Fact]
		public void PeakFeetCentroidAndHalfMaximumOfAProfile()
		{
			CHProfile32View* view = Open(0, 20, 200);
			int* profile = stackalloc int[21];
			int[] values = { 10, 10, 10, 10, 10, 10, 10, 10, 40, 70, 100, 85, 55, 25, 10, 10, 10, 10, 10, 10, 10 };
			for (int i = 0; i < 21; i++) profile[i] = values[i];
			double left, right, peak;
			// Peak 100 at 10. The left foot is the first sample left of the peak below the mean of
			// 0..10 (290 / 11 ≈ 26.4), so 7. The right foot is the first sample right of it below
			// the mean of 10..20 (335 / 11 ≈ 30.5), so 13.
			Module1.ComputePeakPositions(view, profile, 21, &left, &right, &peak);
			Assert.Equal((7.0, 13.0, 10.0), (left, right, peak));
			// Between the feet: Σ i·p = 70 + 320 + 630 + 1000 + 935 + 660 + 325 = 3940, and Σ p =
			// 385.
			double centroid = Module1.ComputeCentroid(view, profile, 21, left, right);
			Assert.Equal(3940.0 / 385, centroid, 12);
			// Left half level (10 + 100) / 2 = 55 lies between 40 at 8 and 70 at 9, giving 8.5.
			// Right half level (25 + 100) / 2 = 62.5 lies between 85 at 11 and 55 at 12, giving
			// 11.75.
			Assert.Equal(8.5, Module1.ComputeMedianPosition(view, profile, 21, left, centroid));
			Assert.Equal(11.75, Module1.ComputeMedianPosition(view, profile, 21, right, centroid));

			// Markers 6..14: the means are taken over the range alone, (10+10+40+70+100)/5 = 46 on
			// the left and (100+85+55+25+10)/5 = 55 on the right, so the feet are 8 and 13.
			*(short*)((byte*)view + 124) = 6;
			*(short*)((byte*)view + 126) = 14;
			Module1.ComputePeakPositions(view, profile, 21, &left, &right, &peak);
			Assert.Equal((8.0, 13.0, 10.0), (left, right, peak));
		}

		[Fact]
		public void VerticalZoomStepsThroughOneTwoFiveAndRealignsTheOffset()
		{
			CHProfile32View* view = Open(0, 1000, 1000);
			// Reads the two scale shorts at 100 and 102 and the offset double at 112 in one tuple.
			var scale = (Func<(short, short, double)>)(() => (Short(view, 100), Short(view, 102), *(double*)((byte*)view + 112)));
			Module1.StepAxisRangeUp(view);
			Module1.StepAxisRangeUp(view);
			Assert.Equal(((short)5, (short)2, 0.0), scale());
			*(double*)((byte*)view + 112) = 730;
			// The scale steps through 1, 2, 5 times a power of ten, so 5·10^2 goes up to 1·10^3.
			// The offset moves to a multiple of the new step: 730 becomes 1000 here, and 456
			// becomes 0 on the way back to 500.
			Module1.StepAxisRangeUp(view);
			Assert.Equal(((short)1, (short)3, 1000.0), scale());
			*(double*)((byte*)view + 112) = 456;
			Module1.StepAxisRangeDown(view);
			Assert.Equal(((short)5, (short)2, 0.0), scale());

			// WM_KEYDOWN with VK_DOWN (40) raises the offset by 10 at this scale, and each VK_UP
			// (38) lowers it by 10: 0, then 10, then -10.
			Send(view, 0x0100, 40, 1);
			Assert.Equal(10.0, scale().Item3);
			Send(view, 0x0100, 38, 1);
			Send(view, 0x0100, 38, 1);
			Assert.Equal(-10.0, scale().Item3);

			Module1.EnableLogScale(view);
			Module1.StepAxisRangeUp(view);
			Assert.Equal((short)2, Short(view, 104));
			Assert.Equal(1.0, scale().Item3);
		}

		[Fact]
		public void ArrowKeysPanByANiceStepWithinTheDocument()
		{
			CHProfile32View* view = Open(0, 1000, 1000);
			Assert.Equal(((short)0, (short)1000), Range(view));
			*(short*)((byte*)view + 138) = 300;
			*(short*)((byte*)view + 140) = 640;
			// VK_LEFT (37) shifts the 340-wide range by 20 and VK_RIGHT (39) shifts it back. Near
			// the start the shift stops at 0 and keeps the width: 5..345 becomes 0..340.
			Send(view, 0x0100, 37, 1);
			Assert.Equal(((short)280, (short)620), Range(view));
			Send(view, 0x0100, 39, 1);
			Assert.Equal(((short)300, (short)640), Range(view));
			*(short*)((byte*)view + 138) = 5;
			*(short*)((byte*)view + 140) = 345;
			Send(view, 0x0100, 37, 1);
			Assert.Equal(((short)0, (short)340), Range(view));
		}

		[Fact]
		public void MouseDragSelectsAndTheViewZoomsToTheSelectionAndBack()
		{
			CHProfile32View* view = Open(0, 1000, 500);
			// lParam holds x in its low word and y in its high word. With 1000 units over 500
			// pixels, x 100 maps to 200 and x 250 maps to 500.
			Send(view, 0x0201, 1, 100 | (50 << 16));
			Send(view, 0x0200, 1, 250 | (50 << 16));
			Send(view, 0x0202, 0, 250 | (50 << 16));
			Assert.Equal(((short)200, (short)500), Selection(view));
			Send(view, 0x0201, 1, 100);
			// This 50-pixel drag at y 0 moves the existing selection by 100 units, to 300..600,
			// instead of starting a new one, and the document flag at 124 is set.
			Send(view, 0x0200, 1, 150);
			Send(view, 0x0202, 0, 150);
			Assert.Equal(((short)300, (short)600), Selection(view));
			Assert.Equal(1, *(int*)((byte*)Document(view) + 124));

			Module1.ZoomInOnSelection(view);
			Assert.Equal(((short)300, (short)600), Range(view));
			Module1.ZoomOutRange(view);
			Assert.Equal(((short)0, (short)1000), Range(view));

			// A click without movement clears the selection to -1/-1. Zooming in then takes the
			// middle third of 0..1000, 333..667.
			Send(view, 0x0201, 1, 150);
			Send(view, 0x0202, 0, 150);
			Assert.Equal(((short)-1, (short)-1), Selection(view));
			Module1.ZoomInOnSelection(view);
			Assert.Equal(((short)333, (short)667), Range(view));
			Module1.ZoomOutRange(view);
			Assert.Equal(((short)0, (short)1000), Range(view));
		}

		[Fact]
		public void SeriesAndMarkerSwitchesAreKeptInTheConfiguration()
		{
			CHProfile32View* view = Open(0, 100, 100);
			// 0x0101 is key up. 'W' and ToggleMarkerThree each set a switch, and a document made
			// after clearing the cached configuration must read all eight switches back from the
			// file.
			Send(view, 0x0101, 'W', 1);
			Module1.ToggleMarkerThree(view);
			Assert.Equal(1, *(int*)((byte*)Document(view) + 5520));

			Module1.appConfiguration = null;
			var document = (CHProfile32Doc*)Module1.CreateProfileDocument();
			Assert.Equal(new[] { 1, 1, 0, 0, 0, 0, 1, 0 }, new[] { 5520, 5524, 5528, 5532, 5536, 5540, 5544, 5548 }.Select(o => *(int*)((byte*)document + o)));

			Send(view, 0x0101, 'W', 1);
			Assert.Equal(0, *(int*)((byte*)Document(view) + 5520));
			// A second 'W' turns the switch off and stores SeriesOne=0 under [HProfile].
			Assert.Equal("0", Module1.ReadIniString(Module1.GetIniFile(Module1.GetConfiguration()), "HProfile", "SeriesOne", null));
		}

		[Fact]
		public void KeyDSwitchesTheDocumentFlag()
		{
			CHProfile32View* view = Open(0, 100, 100);
			// Each 'D' key up flips the int at document byte 116.
			Send(view, 0x0101, 'D', 1);
			Assert.Equal(1, *(int*)((byte*)Document(view) + 116));
			Send(view, 0x0101, 'D', 1);
			Assert.Equal(0, *(int*)((byte*)Document(view) + 116));
		}
	}
}
