// Stand-in for the kernel32 calls the program makes beside global memory: the tick count (the
// system's, or a clock a test sets) and critical sections (a monitor per section address).
using System;
using System.Collections.Generic;
using System.Threading;

internal partial class Module1
{
	/// <summary>The stand-in's clock while a test has set it; null follows the system.</summary>
	internal static uint? TickCount;

	private static readonly Dictionary<int, object> s_criticalSections = new Dictionary<int, object>();

	internal static uint GetTickCount() => TickCount ?? (uint)Environment.TickCount;

	internal static unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* section)
	{
		lock (s_criticalSections) s_criticalSections[(int)section] = new object();
	}

	internal static unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section)
	{
		lock (s_criticalSections) Monitor.Exit(s_criticalSections[(int)section]);
	}
}
