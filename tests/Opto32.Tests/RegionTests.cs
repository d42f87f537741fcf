/*
 * Checks that a rectangle written through an archive reads back equal, and that reading one from a
 * 10-byte file throws an end-of-file archive exception. It also checks that the ROI type at byte
 * 20 cycles 1 → 2 → 3 → 1 while type 0 stays 0.
 */
using System;
using System.IO;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class RegionTests
	{
		[Fact]
		public void RectangleReadsBackEqualAndAShortFileThrowsEndOfFile()
		{
			string path = Path.GetTempFileName();
			try
			{
				var rect = new tagRECT { left = 10, top = -20, right = 110, bottom = 70 };
				using (var stream = new FileStream(path, FileMode.Create))
				{
					Module1.WriteRect(DibTests.Archive(stream, 0), &rect);
				}
				var read = (tagRECT*)Module1.@new(16u);
				using (var stream = new FileStream(path, FileMode.Open))
				{
					Module1.ReadRect(DibTests.Archive(stream, 1), read);
				}
				Assert.Equal(1, Module1.EqualRect(&rect, read));

				File.WriteAllBytes(path, new byte[10]);
				using (var stream = new FileStream(path, FileMode.Open))
				{
					var e = Assert.Throws<CArchiveException>(() => Module1.ReadRect(DibTests.Archive(stream, 1), read));
					Assert.Equal(CArchiveException.endOfFile, e.m_cause);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void RoiTypeCyclesOneTwoThreeAndLeavesZeroAlone()
		{
			var roi = (Roi*)Module1.@new((uint)sizeof(Roi));
			Module1.SetRoiType(roi, 1);
			var types = new short[4];
			for (int i = 0; i < 4; i++)
			{
				Module1.CycleRoiType(roi);
				types[i] = *(short*)((byte*)roi + 20);
			}
			Assert.Equal(new short[] { 2, 3, 1, 2 }, types);
			Module1.SetRoiType(roi, 0);
			Module1.CycleRoiType(roi);
			Assert.Equal(0, *(short*)((byte*)roi + 20));
		}
	}
}
