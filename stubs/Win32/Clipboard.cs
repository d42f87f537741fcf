// Stand-in for user32's clipboard: it keeps the data handed to it by format (OpenClipboard is
// in Windows.cs).
using System;
using System.Collections.Generic;

internal static class ClipboardData
{
	/// <summary>The handles on the clipboard, by format (CF_DIB is 8).</summary>
	internal static readonly Dictionary<uint, IntPtr> Formats = new Dictionary<uint, IntPtr>();
}

internal partial class Module1
{
	internal static int EmptyClipboard()
	{
		ClipboardData.Formats.Clear();
		return 1;
	}

	/// <summary>The clipboard owns the handle from now on.</summary>
	internal static unsafe void* SetClipboardData(uint uFormat, void* hMem)
	{
		ClipboardData.Formats[uFormat] = (IntPtr)hMem;
		return hMem;
	}

	internal static int CloseClipboard() => 1;
}
