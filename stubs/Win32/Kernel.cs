// Stand-in for kernel32's events, threads, modules and system messages, and WinSock's cleanup. No
// event objects, thread handles or modules are made, so setting an event or suspending a thread
// fails as for a bad handle. The tick count is the system's, or the stand-in's clock while a test
// has set it.
using System;

internal partial class Module1
{
	internal static int SetEvent(int hEvent) => 0;

	/// <summary>Returns (DWORD)-1, as for a handle that is not a thread.</summary>
	internal static uint SuspendThread(int hThread) => 0xFFFFFFFFu;

	internal static uint ResumeThread(int hThread) => 0xFFFFFFFFu;

	internal static int FreeLibrary(uint hLibModule) => 0;

	internal static int WSACleanup() => 0;

	/// <summary>FORMAT_MESSAGE_FROM_SYSTEM into the caller's buffer: the system's text for the
	/// error dwMessageId. Returns the characters written, 0 when the buffer is too small.</summary>
	internal static unsafe uint FormatMessageA(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, sbyte* lpBuffer, uint nSize, sbyte** Arguments)
	{
		string text = new System.ComponentModel.Win32Exception((int)dwMessageId).Message;
		return text.Length < nSize ? (uint)WindowTable.CopyAnsi(text, lpBuffer, (int)nSize) : 0u;
	}

	/// <summary>The stand-in's clock while a test has set it; null follows the system.</summary>
	internal static uint? TickCount;

	internal static uint GetTickCount() => TickCount ?? (uint)Environment.TickCount;
}
