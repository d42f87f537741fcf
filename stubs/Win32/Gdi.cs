// Stand-in for gdi32 and the GDI parts of user32: device contexts, brushes and icons are handles
// from one counter; drawing calls succeed and draw nothing, but for StretchDIBits, MoveToEx/LineTo
// and TextOutA on a device context the screen paints with (stubs/Win32/Screen.cs).
using System.Collections.Generic;

internal static class GdiHandles
{
	private static int s_next = 0x20000;
	internal static readonly HashSet<int> Live = new HashSet<int>();
	/// <summary>A device context's text colour and selected bitmap.</summary>
	internal static readonly Dictionary<int, uint> TextColors = new Dictionary<int, uint>();
	internal static readonly Dictionary<int, int> Selected = new Dictionary<int, int>();
	/// <summary>A device context's viewport origin and current position.</summary>
	internal static readonly Dictionary<int, (int x, int y)> Viewports = new Dictionary<int, (int, int)>();
	internal static readonly Dictionary<int, (int x, int y)> Positions = new Dictionary<int, (int, int)>();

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

	internal static unsafe int ReleaseDC(HWND__* hWnd, HDC__* hDC)
	{
		GdiHandles.Viewports.Remove((int)hDC);
		GdiHandles.Positions.Remove((int)hDC);
		return GdiHandles.Live.Remove((int)hDC) ? 1 : 0;
	}

	/// <summary>Text is measured in a fixed-pitch font, 8 by 16 pixels a character.</summary>
	internal static unsafe int GetTextExtentPoint32A(HDC__* hdc, sbyte* lpString, int c, tagSIZE* psizl)
	{
		*psizl = new tagSIZE { cx = 8 * c, cy = 16 };
		return hdc != null ? 1 : 0;
	}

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

	internal static unsafe HICON__* LoadIconA(HINSTANCE__* hInstance, ushort lpIconName) => (HICON__*)GdiHandles.New();

	internal static unsafe HICON__* LoadIconA(HINSTANCE__* hInstance, sbyte* lpIconName) => (HICON__*)GdiHandles.New();

	internal static unsafe int DeleteObject(void* ho) => GdiHandles.Live.Remove((int)ho) ? 1 : 0;

	internal static unsafe HDC__* CreateCompatibleDC(HDC__* hdc) => (HDC__*)GdiHandles.New();

	internal static unsafe void* CreateCompatibleBitmap(int hdc, int cx, int cy) => (void*)GdiHandles.New();

	/// <summary>The previously selected object.</summary>
	internal static unsafe void* SelectObject(int hdc, void* h)
	{
		GdiHandles.Selected.TryGetValue(hdc, out int old);
		GdiHandles.Selected[hdc] = (int)h;
		return (void*)old;
	}

	internal static unsafe uint SetTextColor(HDC__* hdc, uint color)
	{
		GdiHandles.TextColors.TryGetValue((int)hdc, out uint old);
		GdiHandles.TextColors[(int)hdc] = color;
		return old;
	}

	internal static unsafe uint GetTextColor(HDC__* hdc) => GdiHandles.TextColors.TryGetValue((int)hdc, out uint c) ? c : 0u;

	/// <summary>The viewport origin (the point of the window where the context's 0, 0 is).</summary>
	internal static unsafe int SetViewportOrgEx(HDC__* hdc, int x, int y, tagPOINT* lppt)
	{
		GdiHandles.Viewports.TryGetValue((int)hdc, out var old);
		if (lppt != null) *lppt = new tagPOINT { x = old.x, y = old.y };
		GdiHandles.Viewports[(int)hdc] = (x, y);
		return hdc != null ? 1 : 0;
	}

	/// <summary>The DIB's source rectangle stretched into the destination; drawn on the screen
	/// when the context is one it paints with. Returns the lines copied.</summary>
	internal static unsafe int StretchDIBits(HDC__* hdc, int xDest, int yDest, int DestWidth, int DestHeight, int xSrc, int ySrc, int SrcWidth, int SrcHeight, void* lpBits, void* lpbmi, uint iUsage, uint rop)
	{
		if (hdc == null) return 0;
		Screen.DrawDib((int)hdc, xDest, yDest, DestWidth, DestHeight, xSrc, ySrc, SrcWidth, SrcHeight, lpBits, (byte*)lpbmi);
		return SrcHeight;
	}

	/// <summary>The current position moved (the previous one in lppt).</summary>
	internal static unsafe int MoveToEx(HDC__* hdc, int x, int y, tagPOINT* lppt)
	{
		GdiHandles.Positions.TryGetValue((int)hdc, out var old);
		if (lppt != null) *lppt = new tagPOINT { x = old.x, y = old.y };
		GdiHandles.Positions[(int)hdc] = (x, y);
		return hdc != null ? 1 : 0;
	}

	/// <summary>A line of the default (black) pen from the current position to the point, which
	/// becomes the current position; drawn on the screen when the context is one it paints with.</summary>
	internal static unsafe int LineTo(HDC__* hdc, int x, int y)
	{
		GdiHandles.Positions.TryGetValue((int)hdc, out var from);
		GdiHandles.Positions[(int)hdc] = (x, y);
		Screen.DrawLine((int)hdc, from.x, from.y, x, y);
		return hdc != null ? 1 : 0;
	}

	/// <summary>c characters of the text at the point (its top left) in the context's text colour;
	/// drawn on the screen when the context is one it paints with.</summary>
	internal static unsafe int TextOutA(HDC__* hdc, int x, int y, sbyte* lpString, int c)
	{
		Screen.DrawText((int)hdc, x, y, new string(lpString, 0, c), GetTextColor(hdc));
		return hdc != null ? 1 : 0;
	}

	internal static unsafe int StretchBlt(int hdcDest, int x, int y, int w, int h, HDC__* hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, uint rop) => hdcDest != 0 ? 1 : 0;

	internal static unsafe int SetBitmapBits(int hbm, uint cb, void* pvBits) => GdiHandles.Live.Contains(hbm) ? (int)cb : 0;

	/// <summary>A true-colour display: BITSPIXEL (12) 32, PLANES (14) 1, no palette.</summary>
	internal static int GetDeviceCaps(int hdc, int index) => index == 12 ? 32 : index == 14 ? 1 : 0;

	/// <summary>No palettes are made: none has entries, none is realized.</summary>
	internal static unsafe uint GetPaletteEntries(int hpal, uint iStart, uint cEntries, tagPALETTEENTRY* pPalEntries) => 0;

	internal static uint RealizePalette(int hdc) => 0;

	/// <summary>COLOR_BTNFACE (15) and COLOR_BTNTEXT (18) of the standard scheme.</summary>
	internal static uint GetSysColor(int nIndex) => nIndex == 15 ? 0xF0F0F0u : 0u;

	internal static unsafe void* LoadBitmapA(HINSTANCE__* hInstance, uint lpBitmapName) => (void*)GdiHandles.New();

	internal static unsafe void* CreateBitmap(int nWidth, int nHeight, uint nPlanes, uint nBitCount, void* lpBits) => (void*)GdiHandles.New();

	internal static unsafe int BitBlt(HDC__* hdc, int x, int y, int cx, int cy, HDC__* hdcSrc, int x1, int y1, uint rop) => hdc != null ? 1 : 0;

	internal static unsafe int Polygon(HDC__* hdc, tagPOINT* apt, int cpt) => hdc != null ? 1 : 0;

	internal static unsafe int Ellipse(HDC__* hdc, int left, int top, int right, int bottom) => hdc != null ? 1 : 0;

	internal static unsafe int DrawFrameControl(int hdc, tagRECT* lprc, uint uType, uint uState) => hdc != 0 ? 1 : 0;
}
