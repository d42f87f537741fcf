using Xunit;

namespace Opto32.Tests
{
	/// <summary>Geometric correction on a 4 by 3 image of fixed-point pixels (value x 1000).</summary>
	public unsafe class ResampleTests
	{
		private static readonly int[] Image = { 1001, 2001, 3001, 4001, 5001, 6001, 7001, 8001, 9001, 10001, 11001, 12001 };

		private static int[] Polynomial(int direction, int width, int height, params double[] polynom)
		{
			var image = (int[])Image.Clone();
			fixed (int* pixels = image)
			fixed (double* p = polynom)
			{
				Module1.ResamplePolynomialImage(null, pixels, p, direction, width, height);
			}
			return image;
		}

		private static int[] ByLine(int direction, int width, int height, params double[] line)
		{
			var image = (int[])Image.Clone();
			fixed (int* pixels = image)
			fixed (double* p = line)
			{
				Module1.ResampleImageByLine(null, pixels, p, direction, width, height);
			}
			return image;
		}

		[Fact]
		public void ZeroPolynomialAndIdentityLineLeaveTheImageUpToTheFixedPointRoundTrip()
		{
			// x / 1000 * 1000 truncated: 1001 and 8001 come back one less.
			var same = new[] { 1000, 2001, 3001, 4001, 5001, 6001, 7001, 8000, 9001, 10001, 11001, 12001 };
			Assert.Equal(same, Polynomial(1, 4, 3, 0, 0, 0));
			Assert.Equal(same, Polynomial(0, 4, 3, 0, 0, 7.5));
			Assert.Equal(same, ByLine(1, 4, 3, 0, 1, 2));
			Assert.Equal(same, ByLine(0, 4, 3, 0, 1, 2, 3));
		}

		[Fact]
		public void LinearTermShiftsEachColumnByItsSubPixelAmount()
		{
			// 0.5 x, less its value midway between its least and greatest (x = 1): columns move by
			// -0.5, 0, 0.5 and 1 row; the last interval fades, a row past the edge gives 0.
			Assert.Equal(new[]
			{
				0, 2001, 5001, 8000,
				3001, 6001, 9001, 12001,
				7000, 10001, 5500, 0,
			}, Polynomial(1, 4, 3, 0, 0.5, 0));
		}

		[Fact]
		public void ALinePastTheEdgeGivesZeroNotTheNextRow()
		{
			// Each row takes columns 1, 2, 3 and 4 (past the last): 0 there, not the next row's
			// first pixel nor what lies after the image.
			Assert.Equal(new[]
			{
				2001, 3001, 4001, 0,
				6001, 7001, 8000, 0,
				10001, 11001, 12001, 0,
			}, ByLine(0, 4, 3, 1, 2, 3, 4));
			Assert.Equal(new[]
			{
				5001, 6001, 7001, 8000,
				9001, 10001, 11001, 12001,
				0, 0, 0, 0,
			}, ByLine(1, 4, 3, 1, 2, 3));
		}
	}
}
