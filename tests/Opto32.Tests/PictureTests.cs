/*
 * Tests the 16- and 32-bit picture buffers and the pixel operations on them. Each test creates a
 * picture, runs one operation over a row of caller arrays pinned with fixed, copies the result out
 * with Read and frees the picture. The arithmetic cases check clipping: 16-bit results stay in
 * 0..65535 and 32-bit results in ±2147483000. The peak test traces edges, centroid, half-level
 * crossings and an interpolated level on a twelve-sample profile.
 */
#pragma warning disable xUnit1026 // the arrays are used, through fixed
using System.Linq;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class PictureTests
	{
		/// <summary>
		/// Copies n values out of native memory into a managed array so xUnit can compare them as a
		/// whole.
		/// </summary>
		private static T[] Read<T>(T* p, int n) where T : unmanaged
		{
			var v = new T[n];
			for (var i = 0; i < n; i++) v[i] = p[i];
			return v;
		}

		/// <summary>
		/// Checks the counts first, then each value to nine decimal places.
		/// </summary>
		private static void Near(double[] expected, params double[] actual)
		{
			Assert.Equal(expected.Length, actual.Length);
			for (var i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 9);
		}

		[Fact]
		public void CreateGivesZeroedBufferOfComputedSizeAndFreeingTwiceIsHarmless()
		{
			CMemPict pict = default;
			Module1.CreatePict16(&pict, 7, 1, 3);
			ushort* first = pict.ptr;
			// 7 * 1 * 2 + 4 = 18 bytes.
			Assert.Equal((7, 1, 3), (pict.xSize, pict.ySize, pict.format));
			Assert.All(Read((byte*)first, 18), b => Assert.Equal(0, b));
			// The mark written into the first buffer lets the zero read after the second create
			// prove that the buffer was cleared or replaced.
			first[6] = 99;
			// Creating again gives a zeroed buffer.
			Module1.CreatePict16(&pict, 7, 1, 3);
			Assert.Equal(0, pict.ptr[6]);
			Module1.FreePict16(&pict);
			// A second free must be harmless and leave the pointer null and the sizes at 0.
			Module1.FreePict16(&pict);
			Assert.True(pict.ptr == null);
			Assert.Equal((0, 0, 0), (pict.xSize, pict.ySize, pict.format));
			// 32767 * 32767 * 2 + 4 bytes do not fit the heap: the sizes fall back to 0.
			Module1.CreatePict16(&pict, 32767, 32767, 5);
			Assert.True(pict.ptr == null);
			Assert.Equal((0, 0, 0), (pict.xSize, pict.ySize, pict.format));

			CMemPict32 pict32 = default;
			Module1.CreatePict32(&pict32, 7, 1, 3);
			// 7 * 1 * 4 + 8 = 36 bytes.
			Assert.All(Read((byte*)pict32.ptr, 36), b => Assert.Equal(0, b));
			Module1.FreePict32(&pict32);
			Module1.FreePict32(&pict32);
			Assert.True(pict32.ptr == null);
			Assert.Equal((0, 0, 0), (pict32.xSize, pict32.ySize, pict32.format));
		}

		/// <summary>
		/// Rows with a null b use the constant k. Add drops the fraction of k: -2.9 acts as -2, so
		/// 100 gives 98 and 1 gives -1, clipped to 0. For mul and div the fraction of k counts and
		/// the result is cut to an integer: 3 × 2.5 = 7.5 gives 7, and 3 / 0.5 gives 6. Division by
		/// zero, 0 / 0 included, gives 65535.
		/// </summary>
		[Theory]
		[InlineData("add", new ushort[] { 100, 65000, 7 }, new ushort[] { 200, 1000, 0 }, 0.0, new ushort[] { 300, 65535, 7 })]
		[InlineData("add", new ushort[] { 100, 1, 7 }, null, -2.9, new ushort[] { 98, 0, 5 })]
		[InlineData("sub", new ushort[] { 300, 100, 7 }, new ushort[] { 100, 300, 7 }, 0.0, new ushort[] { 200, 0, 0 })]
		[InlineData("sub", new ushort[] { 65000, 5, 0 }, null, -1000.9, new ushort[] { 65535, 1005, 1000 })]
		[InlineData("mul", new ushort[] { 300, 300, 0 }, new ushort[] { 3, 300, 5 }, 0.0, new ushort[] { 900, 65535, 0 })]
		[InlineData("mul", new ushort[] { 10, 30000, 3 }, null, 2.5, new ushort[] { 25, 65535, 7 })]
		[InlineData("mul", new ushort[] { 10, 0, 3 }, null, -1.0, new ushort[] { 65535, 0, 65535 })]
		[InlineData("div", new ushort[] { 900, 7, 5 }, new ushort[] { 3, 0, 7 }, 0.0, new ushort[] { 300, 65535, 0 })]
		[InlineData("div", new ushort[] { 101, 40000, 3 }, null, 0.5, new ushort[] { 202, 65535, 6 })]
		[InlineData("div", new ushort[] { 5, 0, 3 }, null, 0.0, new ushort[] { 65535, 65535, 65535 })]
		[InlineData("max", new ushort[] { 0, 65535, 999 }, null, 1000.7, new ushort[] { 1000, 65535, 1000 })]
		[InlineData("min", new ushort[] { 0, 65535, 1001 }, null, 1000.7, new ushort[] { 0, 1000, 1000 })]
		public void Arithmetic16SaturatesAtBothEnds(string op, ushort[] a, ushort[] b, double k, ushort[] expected)
		{
			CMemPict pict = default;
			Module1.CreatePict16(&pict, 3, 1, 0);
			// fixed on a null array yields a null pointer, which is how a row without b reaches
			// the operation.
			fixed (ushort* p1 = a, p2 = b)
			{
				switch (op)
				{
					case "add": Module1.AddSaturated16(&pict, p1, p2, k); break;
					case "sub": Module1.SubtractSaturated16(&pict, p1, p2, k); break;
					case "mul": Module1.MultiplySaturated16(&pict, p1, p2, k); break;
					case "div": Module1.DivideSaturated16(&pict, p1, p2, k); break;
					case "max": Module1.MaxWithConstant16(&pict, p1, k); break;
					case "min": Module1.MinWithConstant16(&pict, p1, k); break;
				}
			}
			Assert.Equal(expected, Read(pict.ptr, 3));
			Module1.FreePict16(&pict);
		}

		/// <summary>
		/// Clipping stops at ±2147483000, not at the int limits. For example 2·10^9 + 2·10^9, which
		/// would overflow an int, comes out as 2147483000, and -5.5 acts as -5, so 10 gives 5.
		/// </summary>
		[Theory]
		[InlineData("add", new[] { 1, 2147483000, -2147483000 }, new[] { 2, 600, -600 }, 0.0, new[] { 3, 2147483000, -2147483000 })]
		[InlineData("add", new[] { 10, 2147483640, -2147482999 }, null, -5.5, new[] { 5, 2147483000, -2147483000 })]
		[InlineData("sub", new[] { 5, 2147483000, -2147483000 }, new[] { 7, -600, 600 }, 0.0, new[] { -2, 2147483000, -2147483000 })]
		[InlineData("sub", new[] { 5, 2147482999, -2147482999 }, null, -5.5, new[] { 10, 2147483000, -2147482994 })]
		[InlineData("add", new[] { 2000000000, -2000000000, 0 }, new[] { 2000000000, -2000000000, 0 }, 0.0, new[] { 2147483000, -2147483000, 0 })]
		[InlineData("sub", new[] { 2000000000, -2000000000, 0 }, new[] { -2000000000, 2000000000, 0 }, 0.0, new[] { 2147483000, -2147483000, 0 })]
		public void Arithmetic32SaturatesAtBothEnds(string op, int[] a, int[] b, double k, int[] expected)
		{
			CMemPict32 pict = default;
			Module1.CreatePict32(&pict, 3, 1, 0);
			fixed (int* p1 = a, p2 = b)
			{
				if (op == "add") Module1.AddSaturated32(&pict, p1, p2, k);
				else Module1.SubtractSaturated32(&pict, p1, p2, k);
			}
			Assert.Equal(expected, Read(pict.ptr, 3));
			Module1.FreePict32(&pict);
		}

		// Each code is applied twice: first with the image b, then with the constant k.
		[Theory]
		[InlineData(0, 6000.0, new ushort[] { 6030, 6400, 65535, 6000, 6007 })]
		[InlineData(1, 100.0, new ushort[] { 0, 0, 59897, 0, 0 })]
		[InlineData(2, 0.5, new ushort[] { 100, 20000, 65535, 0, 0 })]
		[InlineData(3, 0.25, new ushort[] { 2, 4, 65535, 4, 65535 })]
		[InlineData(4, 150.0, new ushort[] { 150, 200, 60000, 150, 150 })]
		[InlineData(5, 150.0, new ushort[] { 10, 150, 3, 0, 0 })]
		[InlineData(6, 100.0, new ushort[] { 0, 200, 60000, 0, 0 })]
		[InlineData(7, 100.0, new ushort[] { 10, 0, 0, 0, 0 })]
		[InlineData(8, 100.0, new ushort[] { 0, 65535, 65535, 65535, 65535 })]
		[InlineData(9, 100.0, new ushort[] { 0, 0, 65535, 0, 65535 })]
		[InlineData(10, 100.0, new ushort[] { 10, 200, 60000, 0, 7 })]
		public void OperationPair16AppliesEachCode(int code, double k, ushort[] expected)
		{
			// The first pass combines a with b and the second combines that result with k. Code 0
			// adds (10 + 20 + 6000 = 6030), code 1 subtracts with a floor of 0 (60000 − 3 − 100 =
			// 59897) and code 2 multiplies (10 × 20 × 0.5 = 100). Code 3 divides and keeps the
			// fraction between passes: 10 / 20 = 0.5, then 0.5 / 0.25 = 2.
			ushort[] a = { 10, 200, 60000, 0, 7 }, b = { 20, 200, 3, 0, 0 };
			CMemPict pict = default;
			Module1.CreatePict16(&pict, 5, 1, 0);
			// The message log is shared, so it is cleared first. An unknown code adds one entry
			// for each of the 5 pixels in each of the 2 passes, ten in all.
			MessageBoxLog.Texts.Clear();
			fixed (ushort* p1 = a, p2 = b)
			{
				// Arguments come in pairs: the code with b and constant 0.0 for the first pass,
				// then the same code with no image and k for the second.
				Module1.ApplyOperationPair16(&pict, p1, (short)code, p2, 0.0, (short)code, null, k);
			}
			Assert.Equal(expected, Read(pict.ptr, 5));
			// An unknown code leaves the value and shows message 246 at each step of each pixel.
			Assert.Equal(Enumerable.Repeat("#246", code > 9 ? 10 : 0), MessageBoxLog.Texts);
			Module1.FreePict16(&pict);
		}

		[Fact]
		public void PeakRangeCentroidMedianAndLevelCrossing()
		{
			// Peak 40 at 6. Left edge: first sample left of it below the mean of 0..6 (79 / 7), at 4;
			// right edge: first sample right of it below the mean of 6..11 (84 / 6), at 8. The half
			// levels (8 + 40) / 2 = 24 are crossed at 5.2 (20 to 40) and 7.2 (28 to 8); 3 and 3 at
			// 9 and 11 give the midpoint.
			uint[] p16 = { 4, 2, 3, 2, 8, 20, 40, 28, 8, 3, 2, 3 };
			double l, r, m;
			fixed (uint* p = p16)
			{
				Module1.FindPeakRange16(null, p, 12u, &l, &r, &m);
				// Centroid over the edges 4..8 is Σ i·p / Σ p = (32 + 100 + 240 + 196 + 64) / (8 +
				// 20 + 40 + 28 + 8) = 632 / 104. Each median call takes an edge and the peak and
				// returns the half-level crossing on that side.
				Near(new[] { 4, 8, 6, 632.0 / 104, 5.2, 7.2, 10 }, l, r, m, Module1.CalcCentroid16(null, p, 12u, l, r),
					Module1.CalcMedian16(null, p, 12u, l, m), Module1.CalcMedian16(null, p, 12u, r, m),
					Module1.InterpolateLevel16(null, p, 12u, 9, 11, 50.0));
			}
			// The same less 3, signed: same edges and crossings, centroid 542 / 89.
			int[] p32 = { 1, -1, 0, -1, 5, 17, 37, 25, 5, 0, -1, 0 };
			fixed (int* p = p32)
			{
				// The shifted values change the weights: 20 + 85 + 222 + 175 + 40 = 542 over 5 +
				// 17 + 37 + 25 + 5 = 89.
				Module1.FindPeakRange32(null, p, 12u, &l, &r, &m);
				Near(new[] { 4, 8, 6, 542.0 / 89, 5.2, 7.2, 10 }, l, r, m, Module1.CalcCentroid32(null, p, 12u, l, r),
					Module1.CalcMedian32(null, p, 12u, l, m), Module1.CalcMedian32(null, p, 12u, r, m),
					Module1.InterpolateLevel32(null, p, 12u, 9, 11, 50.0));
			}
		}
	}
}
