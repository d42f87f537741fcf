// Stand-in for kernel32's events and tick count. No event objects are made, so setting one fails
// as for a bad handle. The tick count is the system's, or the stand-in's clock while a test has set
// it.
using System;

internal partial class Module1
{
	internal static int SetEvent(int hEvent) => 0;

	/// <summary>The stand-in's clock while a test has set it; null follows the system.</summary>
	internal static uint? TickCount;

	internal static uint GetTickCount() => TickCount ?? (uint)Environment.TickCount;
}
