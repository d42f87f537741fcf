// Stand-in for the C runtime's time function.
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
}
