using System.Drawing;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class GdiplusTests
	{
		[Fact]
		public void ImageIsDrawnIntoTheRectangleAndAFailureStaysInTheGraphics()
		{
			using (var target = new Bitmap(4, 4))
			using (var red = new Bitmap(4, 4))
			{
				using (var g = Graphics.FromImage(red))
				{
					g.Clear(Color.Red);
				}
				byte* graphics = stackalloc byte[8];
				byte* image = stackalloc byte[16];
				Module1.AttachNativeGraphics((Gdiplus.Graphics*)graphics, (Gdiplus.GpGraphics*)GdiplusObjects.Add(Graphics.FromImage(target)));
				*(int*)(graphics + 4) = 0;
				Module1.AttachNativeImage((Gdiplus.Image*)image, (Gdiplus.GpImage*)GdiplusObjects.Add(red));

				Assert.Equal(Gdiplus.Status.Ok, Module1.DrawImageRect((Gdiplus.Graphics*)graphics, (Gdiplus.Image*)image, 0, 0, 4, 4));
				Assert.Equal(Gdiplus.Status.InvalidParameter, Module1.DrawImageRect((Gdiplus.Graphics*)graphics, null, 0, 0, 4, 4));
				Assert.Equal(Gdiplus.Status.Ok, Module1.SetGraphicsStatus((Gdiplus.Graphics*)graphics, Gdiplus.Status.Ok));
				Assert.Equal((int)Gdiplus.Status.InvalidParameter, *(int*)(graphics + 4));
				Module1.DisposeGraphics((Gdiplus.Graphics*)graphics);
				Assert.Equal(Color.Red.ToArgb(), target.GetPixel(2, 2).ToArgb());
			}
		}
	}
}
