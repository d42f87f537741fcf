using System;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class GaussFitTests
	{
		[Fact]
		public void FitOfANoisyGaussianReturnsAreaCentreSigmaAndBaseline()
		{
			const int count = 100;
			var fit = (GaussFit*)Module1.@new(4);
			var t = (double*)Module1.@new(count * 8);
			var y = (double*)Module1.@new(count * 8);
			var truth = stackalloc double[] { 5000, 48.3, 6.5, 20 };
			var random = new Random(7);
			for (int i = 0; i < count; i++)
			{
				t[i] = i;
				y[i] = Module1.EvaluateGaussian(fit, i, truth) + (random.NextDouble() - 0.5);
			}
			var data = (int*)Module1.@new(8);
			data[0] = (int)t;
			data[1] = (int)y;
			var par = stackalloc double[] { 4000, 45, 4, 10 };
			var control = (lm_control_type*)Module1.@new(64);
			Module1.SetDefaultControl(fit, control);

			Module1.RunLevenbergMarquardt(fit, count, 4, par, data, control);

			Assert.Equal(5000, par[0], 25.0);
			Assert.Equal(48.3, par[1], 0.05);
			Assert.Equal(6.5, par[2], 0.05);
			Assert.Equal(20, par[3], 0.3);
			int info = *(int*)((byte*)control + 56);
			Assert.Contains(info, new[] { 1, 2, 4 });
			Assert.Equal(info, Module1.err);
			double norm = *(double*)((byte*)control + 40);
			Assert.InRange(norm, 2.5, 3.5);
			Assert.True(*(int*)((byte*)control + 52) > 0);
		}
	}
}
