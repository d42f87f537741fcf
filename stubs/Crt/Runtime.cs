// Stand-in for the C runtime's time, strstr and _atexit_m functions.
using System;

internal partial class Module1
{
	/// <summary>Seconds since 1970-01-01 UTC, also stored at timer when it is given.</summary>
	internal static unsafe long _time64(long* timer)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (timer != null) *timer = now;
		return now;
	}

	/// <summary>strstr: the first place sub stands in str, or null.</summary>
	internal static unsafe sbyte* FindSubstringInString(sbyte* str, sbyte* sub)
	{
		for (; ; str++)
		{
			int i = 0;
			while (sub[i] != 0 && str[i] == sub[i]) i++;
			if (sub[i] == 0) return str;
			if (*str == 0) return null;
		}
	}

	/// <summary>_atexit_m: the function runs when the process ends.</summary>
	internal static unsafe int _atexit_m(delegate*<void> func)
	{
		IntPtr f = (IntPtr)func;
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => ((delegate*<void>)f)();
		return 0;
	}
}
