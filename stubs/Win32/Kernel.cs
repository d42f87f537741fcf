// Stand-in for kernel32's events and Sleep. No event objects are made, so setting one fails as
// for a bad handle.
using System.Threading;

internal partial class Module1
{
	internal static int SetEvent(int hEvent) => 0;

	internal static void Sleep(uint dwMilliseconds) => Thread.Sleep((int)dwMilliseconds);
}
