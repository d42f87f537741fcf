using System;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class GaussFitTests
	{
		/// <summary>The column sums of a 100-row picture with peaks (sigma 6) at columns 150 and 420:
		/// values from 2·10^4 to 10^5, as t/y arrays for RunLevenbergMarquardt's data.</summary>
		private static int* ColumnSums(int count)
		{
			var t = (double*)Module1.@new((uint)count * 8);
			var y = (double*)Module1.@new((uint)count * 8);
			for (int i = 0; i < count; i++)
			{
				t[i] = i;
				double pixel = 200 + 800 * (Math.Exp(-(i - 150) * (i - 150) / 72.0) + Math.Exp(-(i - 420) * (i - 420) / 72.0));
				y[i] = 100 * Math.Round(pixel);
			}
			var data = (int*)Module1.@new(8);
			data[0] = (int)t;
			data[1] = (int)y;
			return data;
		}

		private static int Fit(double* par)
		{
			var fit = (GaussFit*)Module1.@new(4);
			var control = (lm_control_type*)Module1.@new(64);
			Module1.SetDefaultControl(fit, control);
			Module1.RunLevenbergMarquardt(fit, 640, 4, par, ColumnSums(640), control);
			Assert.Equal(*(int*)((byte*)control + 56), Module1.err);
			return Module1.err;
		}

		[Fact]
		public void FitOfColumnSumsConvergesOnThePeakAt150()
		{
			// Area the sum of all the column sums, width 3, centre 3 pixels beside the peak: a fit that
			// gives back its start (info 2) stays there.
			var par = stackalloc double[] { 1.52E7, 147, 3, 2E4 };

			Assert.Contains(Fit(par), new[] { 1, 2, 4 });
			Assert.Equal(150, par[1], 0.5);
		}

		[Fact]
		public void StartOfWidthZeroEndsWithInfo0()
		{
			var par = stackalloc double[] { 1.2E6, 150, 0, 2E4 };

			Assert.Equal(0, Fit(par));
		}
	}
}
