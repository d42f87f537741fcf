/*
 * Tests fill a curve's samples by index, then check its bounds, its 1-2-5 axis scale, and how it
 * maps values to screen rows and mouse positions to sample indices. The plot rectangle and the row
 * factor are written straight into the curve at fixed offsets before ComputeAxisScale runs.
 */
using Xunit;

namespace Opto32.Tests
{
	public unsafe class CurveTests
	{
		/// <summary>An empty curve with samples 10..14 = 10, 340, 120, 0, 5.</summary>
		private static CCurve* Filled()
		{
			var curve = (CCurve*)Module1.@new((uint)sizeof(CCurve));
			Module1.ClearCurveData(curve);
			float* data = stackalloc float[] { 10, 340, 120, 0, 5 };
			Assert.Equal(1, Module1.SetCurveData(curve, 10, 14, data));
			return curve;
		}

		[Fact]
		public void CurveKeepsItsDataRangeAndScalesItsAxisToOneTwoFive()
		{
			CCurve* curve = Filled();
			Assert.Equal(new short[] { 10, 14 }, new[] { Module1.GetLowerBound(curve), Module1.GetUpperBound(curve) });
			Module1.SetCurveRange(curve, 11, 20);
			Assert.Equal(new short[] { 11, 14 }, new[] { Module1.GetLowerBound(curve), Module1.GetUpperBound(curve) });

			int offset = -1;
			short factor, exponent;
			// The largest sample, 340, rounds up to 5 * 10^2 = 500.
			Module1.ComputeAxisScale(curve, &offset, &factor, &exponent);
			Assert.Equal(new[] { 0, 5, 2 }, new int[] { offset, factor, exponent });

			float* small = stackalloc float[] { 3, 7 };
			// A reversed range and a range ending at 2048 are both refused, leaving sample 11 at
			// 340.
			Assert.Equal(0, Module1.SetCurveData(curve, 14, 10, small));
			Assert.Equal(0, Module1.SetCurveData(curve, 0, 2048, small));
			float value;
			Assert.Equal(1, Module1.GetCurveValue(curve, 11, &value));
			Assert.Equal(340f, value);

			Assert.Equal(1, Module1.SetCurveData(curve, 0, 1, small));
			Module1.ComputeAxisScale(curve, &offset, &factor, &exponent);
			Assert.Equal(new[] { 2, 1 }, new int[] { factor, exponent });
		}

		[Fact]
		public void CurveMapsValuesToScreenRowsAndTheMouseToSamples()
		{
			CCurve* curve = Filled();
			var plot = (CRect*)((byte*)curve + 8212);
			*plot = new CRect { left = 0, top = 10, right = 200, bottom = 110 };
			*(float*)((byte*)curve + 13660) = 0.25f;
			Module1.ComputeAxisScale(curve, null, null, null);
			// With 0.25 rows per unit and bottom 110, 340 * 0.25 = 85 rows up gives row 25; 1000
			// clamps to the top at 10 and -5 to the bottom at 110.
			Assert.Equal(new short[] { 25, 10, 110 }, new[] { Module1.ConvertToCurveIndex(curve, 340), Module1.ConvertToCurveIndex(curve, 1000), Module1.ConvertToCurveIndex(curve, -5) });
			Module1.SetScaleParameters(curve, 100, 0, 0);
			// With an offset of 100, (340 - 100) * 0.25 = 60, so row 50.
			Assert.Equal(50, Module1.ConvertToCurveIndex(curve, 340));

			// Log: rows above the bottom = decades above full scale / 100 (500 / 100 = 5), 50 a decade.
			Module1.SetScaleParameters(curve, 0, 0, 0);
			Module1.SetLogScale(curve, 1);
			*(float*)((byte*)curve + 13660) = 50f;
			// 20 gives log10(20 / 5) * 50, about 30 rows, so row 80; 5000 clamps to 10.
			Assert.Equal(new short[] { 80, 10, 110 }, new[] { Module1.ConvertToCurveIndex(curve, 20), Module1.ConvertToCurveIndex(curve, 5000), Module1.ConvertToCurveIndex(curve, 0) });

			// Samples 10..14 across 200 pixels: 50 -> 11, 125 -> 12.5 (half goes down), 130 -> 12.6.
			Assert.Equal(new short[] { 11, 12, 13 }, new[] { Module1.MapMouseToValue(curve, 50), Module1.MapMouseToValue(curve, 125), Module1.MapMouseToValue(curve, 130) });
		}
	}
}
