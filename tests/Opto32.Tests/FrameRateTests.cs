/*
 * Drives the frame-rate counter with a set tick count. 45 updates over 1500 ms give 30 per second,
 * and only the update that closes the interval returns true. TickCount is reset in finally so
 * other tests are not affected.
 */
using Xunit;

namespace Opto32.Tests
{
	public unsafe class FrameRateTests
	{
		[Fact]
		public void FortyFiveFramesInFifteenHundredMillisecondsGiveThirtyPerSecond()
		{
			var fps = Module1.InitializeFpsCounter((Velsalor.Fps*)Module1.@new(16));
			try
			{
				Module1.TickCount = 5000;
				for (int i = 0; i < 44; i++)
				{
					Assert.False(Module1.UpdateFrameRate(fps));
				}
				Module1.TickCount = 6500;
				Assert.True(Module1.UpdateFrameRate(fps));
				Assert.Equal(30f, Module1.GetFrameRate(fps));
				Module1.TickCount = 6600;
				Assert.False(Module1.UpdateFrameRate(fps));
			}
			finally
			{
				Module1.TickCount = null;
			}
		}
	}
}
