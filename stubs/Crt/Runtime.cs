// Stand-in for the C runtime's maths and time functions and the C++ exception helper the program
// calls: pow(double, int), _time64, and the unwinding call that frees a half-built object.
using System;

internal partial class Module1
{
	/// <summary>pow(double, int).</summary>
	internal static double fjj(double x, int y) => Math.Pow(x, y);

	/// <summary>Seconds since 1970-01-01 UTC, also stored at timer when it is given.</summary>
	internal static unsafe long _time64(long* timer)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (timer != null) *timer = now;
		return now;
	}

	/// <summary>Unwinding out of a constructor: the raw block is handed to its deleting function.</summary>
	internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* obj) => dtor(obj);
}
