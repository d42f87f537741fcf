using Xunit;

namespace Opto32.Tests
{
	public unsafe class ChildFrameTests
	{
		[Fact]
		public void FrameFromItsRuntimeClassKeepsTheSizeTypeAndClosesItsWindow()
		{
			var frame = (CChildFrame*)RuntimeClasses.CreateObject(Module1.GetChildFrameRuntimeClass());
			int h = WndMap.CreateWindow((CWnd*)frame, 0, "MDIChild", "Image", 0x50000000u);
			Assert.NotEqual(0, h);
			Module1.SendMessageA(h, 0x0005u, 2u, (300 << 16) | 400); // SIZE_MAXIMIZED
			Assert.Equal(2, *(int*)((byte*)frame + 240));
			Module1.SendMessageA(h, 0x0010u, 0u, 0);
			Assert.Equal(0, Module1.IsWindow(h));
			Assert.Equal(0, *(int*)((byte*)frame + 32));
		}
	}
}
