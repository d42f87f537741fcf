// Stand-in for kernel32's critical sections: the section at an address is a monitor, entered
// again by the thread that holds it.
using System.Collections.Generic;
using System.Threading;

internal partial class Module1
{
	private static readonly Dictionary<int, object> s_sections = new Dictionary<int, object>();

	private static unsafe object Section(_RTL_CRITICAL_SECTION* section)
	{
		lock (s_sections)
		{
			if (!s_sections.TryGetValue((int)section, out var monitor)) s_sections[(int)section] = monitor = new object();
			return monitor;
		}
	}

	internal static unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection) => Monitor.Enter(Section(lpCriticalSection));

	internal static unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection) => Monitor.Exit(Section(lpCriticalSection));

	internal static unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection)
	{
		lock (s_sections) s_sections.Remove((int)lpCriticalSection);
	}
}
