// Stand-in for user32's message box and MFC's AfxMessageBox: nothing is shown and nothing
// blocks; the text is recorded and the box's default button is the answer.
using System.Collections.Generic;

internal static class MessageBoxLog
{
	internal static readonly List<string> Texts = new List<string>();

	internal static int Answer(string text, uint type)
	{
		Texts.Add(text);
		bool second = (type & 0x300u) == 0x100u;
		switch (type & 0xFu)
		{
			case 1u: return second ? 2 : 1;   // OK / Cancel
			case 2u: return second ? 4 : 3;   // Abort / Retry / Ignore
			case 3u: case 4u: return second ? 7 : 6; // Yes / No (/ Cancel)
			case 5u: return second ? 2 : 4;   // Retry / Cancel
			default: return 1;
		}
	}
}

internal partial class Module1
{
	internal static unsafe int MessageBoxA(int hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
	{
		return MessageBoxLog.Answer(WindowTable.Ansi(lpText), uType);
	}

	internal static unsafe int MessageBoxA(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType) => MessageBoxA((int)hWnd, lpText, lpCaption, uType);

	internal static unsafe int AfxMessageBox(sbyte* lpszText, uint nType, uint nIDHelp)
	{
		return MessageBoxA(0, lpszText, null, nType);
	}

	/// <summary>The prompt is string resource nIDPrompt; with no string table its id is recorded.</summary>
	internal static int AfxMessageBox(uint nIDPrompt, uint nType, uint nIDHelp)
	{
		return MessageBoxLog.Answer("#" + nIDPrompt, nType);
	}
}
