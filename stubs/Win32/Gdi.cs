// Stand-in for gdi32 and the GDI parts of user32: device contexts, brushes and icons are handles
// from one counter; drawing calls succeed and draw nothing.
using System.Collections.Generic;

internal static class GdiHandles
{
	private static int s_next = 0x20000;
	internal static readonly HashSet<int> Live = new HashSet<int>();

	internal static int New()
	{
		s_next += 4;
		Live.Add(s_next);
		return s_next;
	}
}

internal partial class Module1
{
	internal static unsafe HDC__* GetDC(HWND__* hWnd) => (HDC__*)GdiHandles.New();

	internal static unsafe int ReleaseDC(HWND__* hWnd, HDC__* hDC) => GdiHandles.Live.Remove((int)hDC) ? 1 : 0;

	internal static unsafe int Rectangle(HDC__* hdc, int left, int top, int right, int bottom) => hdc != null ? 1 : 0;

	internal static unsafe int Rectangle(int hdc, int left, int top, int right, int bottom) => hdc != 0 ? 1 : 0;

	internal static unsafe int FillRect(HDC__* hDC, tagRECT* lprc, HBRUSH__* hbr) => hDC != null ? 1 : 0;

	internal static unsafe int PatBlt(HDC__* hdc, int x, int y, int w, int h, uint rop) => hdc != null ? 1 : 0;

	internal static unsafe void* CreateSolidBrush(uint color) => (void*)GdiHandles.New();

	internal static unsafe void* CreatePen(int iStyle, int cWidth, uint color) => (void*)GdiHandles.New();

	internal static unsafe void* CreateFontA(int cHeight, int cWidth, int cEscapement, int cOrientation, int cWeight, byte bItalic, byte bUnderline, byte bStrikeOut, byte iCharSet, byte iOutPrecision, byte iClipPrecision, byte iQuality, byte iPitchAndFamily, sbyte* pszFaceName) => (void*)GdiHandles.New();

	private static readonly Dictionary<int, int> s_stockObjects = new Dictionary<int, int>();

	/// <summary>One handle per stock object (5 is the hollow brush).</summary>
	internal static unsafe void* GetStockObject(int i)
	{
		if (!s_stockObjects.TryGetValue(i, out int h)) s_stockObjects[i] = h = GdiHandles.New();
		return (void*)h;
	}

	internal static unsafe HICON__* LoadCursorA(HINSTANCE__* hInstance, sbyte* lpCursorName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadIconA(HINSTANCE__* hInstance, ushort lpIconName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadIconA(HINSTANCE__* hInstance, sbyte* lpIconName) => (HICON__*)GdiHandles.New();
}
