/*
 * Tests build calibrations in native memory, change them only through Module1 calls, and read them
 * back by field, through GetPointAt, or as raw bytes. A reset calibration starts with the points
 * (0, 0) and (1, 1). The tests check that a table holds at most 256 points and never drops below
 * two. Strings go through CStringData handles, which the serialize test releases itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class CalibrationTests
	{
		private static CCalibration* New()
		{
			var c = (CCalibration*)Module1.@new((uint)sizeof(CCalibration));
			Module1.ResetCalibration(c);
			return c;
		}

		/// <summary>Type 3, every field set, points (3, 0.5), (9, 2.5), (17, 4.75), a formula.</summary>
		private static CCalibration* Filled()
		{
			var c = New();
			Module1.SetType(c, 3);
			Module1.SetLinearParams(c, 7, 1.5, -0.25);
			Module1.SetOpticalParams(c, 532, 256, 1200, 6.5, 0.3, 100, 1.25);
			c->useImageSize = 1;
			c->useTrigger = 1;
			Module1.SetPointAt(c, 0, 3, 0.5);
			Module1.SetPointAt(c, 1, 9, 2.5);
			Module1.AddPoint(c, 17, 4.75);
			CStringData.Set(&c->mathFunc, "x*2+1");
			return c;
		}

		private static byte[] Bytes(void* p, int n)
		{
			var b = new byte[n];
			Marshal.Copy((IntPtr)p, b, 0, n);
			return b;
		}

		private static (short, double)[] Table(CCalibration* c)
		{
			// Sized by the point count, so entries past it are never read.
			var t = new (short, double)[c->numVertCoord];
			short x;
			double v;
			for (short i = 0; i < t.Length; i++)
			{
				Assert.Equal(1, Module1.GetPointAt(c, i, &x, &v));
				t[i] = (x, v);
			}
			return t;
		}

		[Theory]
		[InlineData(1, 50.0, 0.5, 0.6, 50)] // (50 - 40) * 0.25 - 2; back (0.6 + 2) / 0.25 + 40 = 50.4, truncated
		[InlineData(2, 30.0, 3.5, 3.5, 0)] // second interval (20, 3)-(40, 4); a table has no inverse
		[InlineData(2, 0.0, -1.0, 0.0, 0)] // before the first point: first interval extended
		[InlineData(2, 50.0, 4.5, 0.0, 0)] // past the last point: last interval extended
		[InlineData(4, 200.0, 1.3, 1.31, 201)] // 6.5 um pixels: 0.0065 * 200; back 1.31 / 0.0065 = 201.5
		public void ConvertsPixelToValueAndBackByType(int type, double pixel, double value, double back, int backPixel)
		{
			var c = New();
			Module1.SetLinearParams(c, 40, -2, 0.25);
			Module1.SetPixelSize(c, 6.5);
			// Table (10, 1), (20, 3), (40, 4). Type 2 at 30 gives 3 + (30 - 20) / 20 * 1 = 3.5; at
			// 0 the first slope of 0.2 gives 1 - 10 * 0.2 = -1; at 50 the last slope of 0.05 gives
			// 4 + 10 * 0.05 = 4.5.
			Module1.SetPointAt(c, 0, 10, 1.0);
			Module1.SetPointAt(c, 1, 20, 3.0);
			Module1.AddPoint(c, 40, 4.0);
			Module1.SetType(c, (short)type);
			Assert.Equal(value, Module1.PixelToValue(c, pixel), 9);
			Assert.Equal(backPixel, Module1.ValueToPixel(c, back));
		}

		[Fact]
		public void AddInsertRemoveKeepTableInOrderAndRefuseBeyondLimits()
		{
			var c = New(); // (0, 0), (1, 1)
			Assert.Equal(1, Module1.AddPoint(c, 5, 50));
			Assert.Equal(1, Module1.InsertPoint(c, 2, 3, 30));
			Assert.Equal(1, Module1.InsertPoint(c, 0, -2, -20));
			// The table is now (-2, -20), (0, 0), (1, 1), (3, 30), (5, 50); index 2 removes (1,
			// 1).
			Assert.Equal(1, Module1.RemovePoint(c, 2));
			Assert.Equal(new (short, double)[] { (-2, -20), (0, 0), (3, 30), (5, 50) }, Table(c));
			Assert.Equal(0, Module1.InsertPoint(c, 4, 9, 90)); // at the count: appending is AddPoint's
			Assert.Equal(1, Module1.RemovePoint(c, 3)); // the last one: nothing to shift
			Assert.Equal(1, Module1.RemovePoint(c, 0));
			Assert.Equal(0, Module1.RemovePoint(c, 0)); // not below two points
			Assert.Equal(new (short, double)[] { (0, 0), (3, 30) }, Table(c));
			// 254 more points bring the count to 256; the last is (510, 255), and both adding and
			// inserting fail after that.
			for (short x = 2; x < 256; x++) Assert.Equal(1, Module1.AddPoint(c, (short)(2 * x), x));
			Assert.Equal(0, Module1.AddPoint(c, 999, 1));
			Assert.Equal(0, Module1.InsertPoint(c, 0, -1, 1));
			var table = Table(c);
			Assert.Equal(256, table.Length);
			Assert.Equal(((short)3, 30.0), table[1]);
			Assert.Equal(((short)510, 255.0), table[255]);
		}

		[Fact]
		public void CopyTakesEveryFieldTheWholeTableAndTheFormula()
		{
			var src = Filled();
			src->vertCoordV[255] = 8; // beyond the count
			var dst = New();
			CStringData.Set(&dst->mathFunc, "old");
			Assert.True(Module1.CopyCalibration(dst, src) == dst);
			// Byte equality over the whole struct shows that entry 255, beyond the count, was
			// copied too, not just the points in use.
			Assert.Equal(Bytes(src, sizeof(CCalibration)), Bytes(dst, sizeof(CCalibration)));
			Assert.Equal("x*2+1", CStringData.Get(&dst->mathFunc));
		}

		[Fact]
		public void SerializeStringWritesLengthPrefixThenCharactersWithoutZero()
		{
			var path = Path.GetTempFileName();
			var stream = new FileStream(path, FileMode.Create);
			CArchive* ar = DibTests.Archive(stream, 0);
			int str = 0;
			try
			{
				CStringData.Set(&str, "x*2+1");
				Module1.SerializeString(ar, (ATL.PackedHandle*)&str);
				CStringData.Set(&str, new string('a', 300));
				Module1.SerializeString(ar, (ATL.PackedHandle*)&str);
				// Closing the stream before reading puts its bytes into the file; disposing it
				// again in finally does nothing more.
				stream.Dispose();
				var bytes = File.ReadAllBytes(path);
				Assert.Equal(1 + 5 + 3 + 300, bytes.Length);
				// Five characters take one length byte; 300 takes 0xFF and then 300 as two
				// little-endian bytes, 0x2C and 0x01, giving 1 + 5 + 3 + 300 bytes.
				Assert.Equal(new byte[] { 5, (byte)'x', (byte)'*', (byte)'2', (byte)'+', (byte)'1', 0xFF, 0x2C, 0x01 }, bytes.Take(9));
				Assert.All(bytes.Skip(9), b => Assert.Equal((byte)'a', b));
			}
			finally
			{
				CStringData.Release(&str);
				stream.Dispose();
				File.Delete(path);
			}
		}
	}
}
