// Stand-in for kernel32's events. No event objects are made, so setting one fails as for a bad
// handle.
internal partial class Module1
{
	internal static int SetEvent(int hEvent) => 0;
}
