using System;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class VProfileTests
	{
		/// <summary>A vertical profile window as a document template opens it, its document
		/// spanning first..last and the view showing all of it in a window 100 pixels wide.</summary>
		private static CVProfile32View* Open(int first, int last)
		{
			var view = (CVProfile32View*)DocTemplates.OpenNew(Module1.GetVProfileDocClass(), Module1.GetMdiChildWndClass(), Module1.GetVProfileViewClass(), 0);
			var document = (byte*)((CView*)view)->m_pDocument;
			*(int*)(document + 96) = first;
			*(int*)(document + 104) = last;
			Module1.InitializeViewRange(view);
			WindowTable.Get((int)((CView*)view)->m_hWnd).Rect = new tagRECT { right = 100, bottom = 100 };
			return view;
		}

		private static int Send(CVProfile32View* view, uint message, uint wParam, int lParam) => Module1.SendMessageA(((CView*)view)->m_hWnd, message, wParam, lParam);

		private static short Short(CVProfile32View* view, int offset) => *(short*)((byte*)view + offset);

		private static double Offset(CVProfile32View* view) => *(double*)((byte*)view + 136);

		[Fact]
		public void PeakBoundsCentreAndHalfLevelCrossingsOfAGaussian()
		{
			// sigma 3 on baseline 10, height 100, centre 20: 41 samples.
			var samples = new int[41];
			for (int i = 0; i < 41; i++) samples[i] = 10 + (int)Math.Round(100 * Math.Exp(-(i - 20) * (i - 20) / 18.0));
			CVProfile32View* view = Open(0, 40);
			Assert.StartsWith("Afx:00400000:1023:", WindowTable.Get((int)((CView*)view)->m_hWnd).ClassName);
			double left, right, peak;
			fixed (int* p = samples)
			{
				Module1.FindPeakBounds(view, p, 41, &left, &right, &peak);
				double centre = Module1.ComputeCenterOfGravity(view, p, 41, left, right);
				Assert.Equal((14.0, 26.0, 20.0, 20.0), (left, right, peak, Math.Round(centre, 9)));
				// Half level (24 + 110) / 2 = 67 between 51 and 71: 16.8 and 23.2.
				Assert.Equal(16.8, Module1.FindHalfMaxPosition(view, p, 41, left, centre), 9);
				Assert.Equal(23.2, Module1.FindHalfMaxPosition(view, p, 41, right, centre), 9);

				// A selection 100..119 of a document starting at 100 is indices 0..19.
				*(int*)((byte*)((CView*)view)->m_pDocument + 96) = 100;
				*(short*)((byte*)view + 144) = 100;
				*(short*)((byte*)view + 146) = 119;
				Module1.FindPeakBounds(view, p, 41, &left, &right, &peak);
				Assert.Equal(19.0, peak);

				// Selection 110..130 is indices 10..30: the means over it alone, 537 / 11 on each side,
				// put the bounds at 15 and 25.
				*(short*)((byte*)view + 144) = 110;
				*(short*)((byte*)view + 146) = 130;
				Module1.FindPeakBounds(view, p, 41, &left, &right, &peak);
				Assert.Equal((15.0, 25.0, 20.0), (left, right, peak));
			}
		}

		[Fact]
		public void ZoomStepsThrough125FromOneHundredAndSnapsTheOffsetToATick()
		{
			CVProfile32View* view = Open(0, 40);
			Assert.Equal((1, 2), (Short(view, 124), Short(view, 126)));
			*(double*)((byte*)view + 136) = 30;
			Module1.ZoomInAxis(view);
			// 2x10^2: tick 4; 30 is off the grid and goes up to 1000.
			Assert.Equal((2, 2, 1000.0), (Short(view, 124), Short(view, 126), Offset(view)));
			*(double*)((byte*)view + 136) = 1235;
			Module1.ZoomOutAxis(view);
			// 1x10^2: tick 2; 1235 goes down at its leading digit.
			Assert.Equal((1, 2, 1000.0), (Short(view, 124), Short(view, 126), Offset(view)));
			Module1.ZoomOutAxis(view);
			Module1.ZoomOutAxis(view);
			Assert.Equal((5, 1), (Short(view, 124), Short(view, 126)));

			// Log scale: 1 to 10 decades.
			*(int*)((byte*)view + 116) = 1;
			Module1.ZoomOutAxis(view);
			Assert.Equal(1, Short(view, 128));
			*(short*)((byte*)view + 128) = 10;
			Module1.ZoomInAxis(view);
			Assert.Equal(10, Short(view, 128));
		}

		[Fact]
		public void UpAndDownArrowsMoveTheOffsetByOneTick()
		{
			CVProfile32View* view = Open(0, 40);
			Send(view, 0x0100, 38, 1);
			Assert.Equal(-2.0, Offset(view));
			Send(view, 0x0100, 40, 1);
			Send(view, 0x0100, 40, 1);
			Assert.Equal(2.0, Offset(view));
			*(double*)((byte*)view + 136) = -1999999999;
			Send(view, 0x0100, 38, 1);
			Assert.Equal(-2e9, Offset(view));
		}

		[Fact]
		public void LeftAndRightArrowsPanWithinTheDocument()
		{
			CVProfile32View* view = Open(0, 1000);
			*(short*)((byte*)view + 158) = 100;
			*(short*)((byte*)view + 160) = 350;
			// A span of 250 pans by 20.
			Send(view, 0x0100, 39, 1);
			Assert.Equal((120, 370), (Short(view, 158), Short(view, 160)));
			*(short*)((byte*)view + 158) = 10;
			*(short*)((byte*)view + 160) = 260;
			Send(view, 0x0100, 37, 1);
			Assert.Equal((0, 250), (Short(view, 158), Short(view, 160)));
			Send(view, 0x0100, 37, 1);
			Assert.Equal((0, 250), (Short(view, 158), Short(view, 160)));
			*(short*)((byte*)view + 158) = 740;
			*(short*)((byte*)view + 160) = 990;
			Send(view, 0x0100, 39, 1);
			Send(view, 0x0100, 39, 1);
			Assert.Equal((750, 1000), (Short(view, 158), Short(view, 160)));
		}

		[Fact]
		public void MouseDragSelectsARangeAndAClickClearsIt()
		{
			// The window is 100 wide and shows 0..40: x = 2.5 x position.
			CVProfile32View* view = Open(0, 40);
			Send(view, 0x0201, 1, 25);
			Send(view, 0x0200, 1, 50);
			Send(view, 0x0202, 0, 75);
			Assert.Equal((10, 30), (Short(view, 144), Short(view, 146)));
			Assert.Equal(1, *(int*)((byte*)((CView*)view)->m_pDocument + 124));

			// Dragging the start moves the whole selection; not past the end of the range.
			Send(view, 0x0201, 1, 25);
			Send(view, 0x0200, 1, 40);
			Send(view, 0x0202, 0, 50);
			Assert.Equal((20, 40), (Short(view, 144), Short(view, 146)));
			Send(view, 0x0201, 1, 50);
			Send(view, 0x0200, 1, 60);
			Send(view, 0x0202, 0, 60);
			Assert.Equal((20, 40), (Short(view, 144), Short(view, 146)));

			Send(view, 0x0201, 1, 75);
			Send(view, 0x0202, 0, 75);
			Assert.Equal((-1, -1), (Short(view, 144), Short(view, 146)));
			Assert.True(Module1.GetCapture() == null);
		}
	}
}
