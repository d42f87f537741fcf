/*
 * Checks image-document behaviour on documents made through their runtime class, with fields
 * written at raw byte offsets before each module call. The tests cover the Gaussian value, the
 * grey-level table the image filter builds for each filter kind, closing while the grabber is
 * locked, region lookup by index and copying the selected ROI into the app. Pointers are stored in
 * int fields, so the tests assume a 32-bit process.
 */
using System;
using System.IO;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class DocumentTests
	{
		/// <summary>An image document as its runtime class makes it.</summary>
		private static COpto32Doc* Create() => (COpto32Doc*)RuntimeClasses.CreateObject(Module1.GetOpto32DocClass());

		/// <summary>
		/// Follows the pointer at byte 3788 to a table of 32-bit colours and returns the entry for
		/// one grey level. Each entry repeats one byte in three channels, so an unchanged level 128
		/// reads as 0x808080.
		/// </summary>
		private static uint Grey(COpto32Doc* document, int level) => ((uint*)*(int*)((byte*)document + 3788))[level];

		[Fact]
		public void GaussianIsNormalisedWithItsOffset()
		{
			// 0.398942 to six places is 1/√(2π), the height of a unit normal density at its
			// centre.
			Assert.Equal(0.398942, Module1.GaussianValue(Create(), 3, 1, 3, 1, 0), 6);
		}

		[Fact]
		public void FilterKindsSetTheGreyLevelsOfTheImage()
		{
			COpto32Doc* document = Create();
			byte* d = (byte*)document;
			*(short*)(d + 12252) = 1;
			*(double*)(d + 12256) = 2.0;
			Module1.ApplyImageFilter(document);
			Assert.Equal(0x404040u, Grey(document, 128));

			*(short*)(d + 12252) = 2;
			*(short*)(d + 12264) = 64;
			*(ushort*)(d + 12266) = 129;
			Module1.ApplyImageFilter(document);
			// Kind 2 uses the values 64 and 129 written at 12264 and 12266. Level 10 lies below
			// them and becomes black, 200 lies above them and becomes white, and 128 between them
			// becomes 0x7F.
			Assert.Equal(new[] { 0u, 0x7F7F7Fu, 0xFFFFFFu }, new[] { Grey(document, 10), Grey(document, 128), Grey(document, 200) });

			*(short*)(d + 12252) = 3;
			Module1.ApplyImageFilter(document);
			// Kind 3 runs with the fields 12264 and 12266 still set by the block above, so moving
			// these blocks changes its inputs.
			Assert.Equal(0u, Grey(document, 10));
			*(short*)(d + 12252) = 0;
			Module1.ApplyImageFilter(document);
			// Kind 0 gives each level back unchanged: 10 becomes 0x0A0A0A and 128 becomes
			// 0x808080.
			Assert.Equal(new[] { 0x0A0A0Au, 0x808080u }, new[] { Grey(document, 10), Grey(document, 128) });
		}

		[Fact]
		public void ClosingLeavesTheGrabberWhenNotAttached()
		{
			COpto32Doc* document = Create();
			Module1.OptoFGrabberGrab();
			Module1.OptoFGrabberLock(1);
			try
			{
				// No frame is passed. The grabber must keep grabbing with its lock at 1, and Reset
				// in finally restores the shared device state for the later tests.
				Assert.Equal(1, Module1.CloseGrabberAndDocument(document, null));
				Assert.Equal((true, 1), (OptoCameraDevice.Grabbing, OptoCameraDevice.GrabberLock));
			}
			finally
			{
				OptoCameraDevice.Reset();
			}
		}

		[Fact]
		public void RegionOfAUnitInsideTheTableAndTheSelectedRoiToTheApp()
		{
			COpto32Doc* document = Create();
			byte* d = (byte*)document;
			var regions = (int*)Module1.@new(8);
			regions[0] = 5;
			regions[1] = 7;
			*(int*)(d + 17796 + 12) = (int)regions;
			*(int*)(d + 17796 + 16) = (int)(regions + 2);
			// The table pointer at +12 holds {5, 7} and the pointer at +16 ends two ints later.
			// Index 1 gives 5 and index 2 gives 7, while 0 and 3 fall outside and give -1.
			Assert.Equal(new[] { -1, 5, 7, -1 }, new[] { Module1.GetRegionIndex(document, 0), Module1.GetRegionIndex(document, 1), Module1.GetRegionIndex(document, 2), Module1.GetRegionIndex(document, 3) });

			COpto32App* app = Program.CreateApp();
			*(ushort*)(d + 12324) = 1;
			*(int*)(d + 12276 + 24) = 11;
			*(short*)(d + 12276 + 24 + 20) = 2;
			// With the flag at 12324 set, the int at 12276+24 and the short 20 bytes after it
			// reach app offsets 184 and 204.
			Module1.ApplyRoiToModuleState(document);
			Assert.Equal((11, (short)2), (*(int*)((byte*)app + 184), *(short*)((byte*)app + 204)));
		}
	}
}
