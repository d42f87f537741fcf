// Stand-in for gdi32 and the GDI parts of user32: device contexts, brushes, bitmaps, icons and
// cursors are handles from one counter; drawing calls succeed and draw nothing.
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

	internal static unsafe HICON__* LoadIconA(HINSTANCE__* hInstance, ushort lpIconName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadIconA(HINSTANCE__* hInstance, sbyte* lpIconName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadCursorA(HINSTANCE__* hInstance, ushort lpCursorName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadCursorA(int hInstance, int lpCursorName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadCursorA(int hInstance, sbyte* lpCursorName) => (HICON__*)GdiHandles.New();

	private static unsafe HICON__* s_cursor;

	internal static unsafe HICON__* SetCursor(HICON__* hCursor)
	{
		HICON__* previous = s_cursor;
		s_cursor = hCursor;
		return previous;
	}

	private static readonly Dictionary<int, int> s_stockObjects = new Dictionary<int, int>();

	internal static unsafe void* GetStockObject(int i)
	{
		if (!s_stockObjects.TryGetValue(i, out int h)) s_stockObjects[i] = h = GdiHandles.New();
		return (void*)h;
	}

	internal static unsafe void* CreateBitmap(int nWidth, int nHeight, uint nPlanes, uint nBitCount, void* lpBits) => (void*)GdiHandles.New();

	internal static unsafe int BitBlt(HDC__* hdc, int x, int y, int cx, int cy, HDC__* hdcSrc, int x1, int y1, uint rop) => hdc != null ? 1 : 0;

	internal static unsafe int Polygon(HDC__* hdc, tagPOINT* apt, int cpt) => hdc != null ? 1 : 0;
}
