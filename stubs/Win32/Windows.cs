// Stand-in for user32 windows: a window table (parent, control id, class, text, style, enabled
// and visible state, check state, list items and selection, ranges and positions, timers) so that
// the program's calls act on real state. Messages that are not control messages go to the owner's
// message map through the MFC stand-in (WndMap.Route). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

internal sealed class Win32Window
{
	internal int Handle;
	internal int Parent;
	internal int Id;
	internal string ClassName = "";
	internal string Text = "";
	internal uint Style;
	internal bool Enabled = true;
	internal bool Visible = true;
	internal int Check;
	internal readonly List<string> Items = new List<string>();
	internal readonly List<int> ItemData = new List<int>();
	internal int CurSel = -1;
	internal int RangeMin;
	internal int RangeMax = 100;
	internal int Pos;
	/// <summary>The window's own scroll bars' positions (SB_HORZ, SB_VERT).</summary>
	internal readonly int[] ScrollPos = new int[2];
	internal int Step = 10;
	internal int Limit;
	internal int Image;
	internal int Repaints;
	/// <summary>How a dialog ended (EndDialog), 0 while it runs.</summary>
	internal int Result;
	internal tagRECT Rect;
	internal readonly Dictionary<uint, uint> Timers = new Dictionary<uint, uint>();
	/// <summary>The CWnd* attached to the window (0 when none).</summary>
	internal int Owner;
}

internal static unsafe class WindowTable
{
	/// <summary>A tab control's items are side by side, each this wide and high.</summary>
	internal const int TabWidth = 80, TabHeight = 20;

	private static readonly Dictionary<int, Win32Window> s_windows = new Dictionary<int, Win32Window>();
	private static int s_next = 0x1000;
	// Worker threads (the control-unit panel's status poll) use the table beside the UI thread.
	private static readonly object s_lock = new object();

	internal static Win32Window Create(int parent, int id, string className, string text, uint style)
	{
		lock (s_lock)
		{
			var w = new Win32Window { Handle = s_next += 4, Parent = parent, Id = id, ClassName = className, Text = text ?? "", Style = style };
			w.Visible = (style & 0x10000000u) != 0 || parent != 0;
			w.Rect = new tagRECT { right = 100, bottom = 20 };
			s_windows[w.Handle] = w;
			return w;
		}
	}

	internal static Win32Window Get(int h)
	{
		lock (s_lock) return h != 0 && s_windows.TryGetValue(h, out var w) ? w : null;
	}

	internal static Win32Window Child(int parent, int id)
	{
		lock (s_lock) return s_windows.Values.FirstOrDefault(w => w.Parent == parent && w.Id == id);
	}

	internal static IEnumerable<Win32Window> Children(int parent)
	{
		lock (s_lock) return s_windows.Values.Where(w => w.Parent == parent).OrderBy(w => w.Handle).ToList();
	}

	internal static List<Win32Window> All()
	{
		lock (s_lock) return s_windows.Values.ToList();
	}

	internal static void Destroy(int h)
	{
		lock (s_lock) s_windows.Remove(h);
	}

	internal static string Ansi(sbyte* s) => s == null ? "" : Marshal.PtrToStringAnsi((IntPtr)s);

	internal static int CopyAnsi(string text, sbyte* dest, int size)
	{
		if (dest == null || size <= 0) return 0;
		int length = Math.Min(text.Length, size - 1);
		for (int i = 0; i < length; i++) dest[i] = (sbyte)text[i];
		dest[length] = 0;
		return length;
	}

	/// <summary>The control messages the program sends (buttons, combo and list boxes, edits,
	/// progress bars, trackbars, text); the rest goes to the owner.</summary>
	internal static int Send(int h, uint msg, uint wParam, IntPtr lParamPtr)
	{
		int lParam = (int)lParamPtr.ToInt64();
		var w = Get(h);
		if (w == null) return 0;
		if (w.ClassName == "msctls_trackbar32" && (msg == 0x0400 || msg == 0x0405 || msg == 0x0406))
		{
			if (msg == 0x0400) return w.Pos;                                      // TBM_GETPOS
			if (msg == 0x0406) { w.RangeMin = (short)lParam; w.RangeMax = (short)(lParam >> 16); lParam = w.Pos; } // TBM_SETRANGE
			w.Pos = Math.Max(w.RangeMin, Math.Min(w.RangeMax, lParam));          // TBM_SETPOS
			return 0;
		}
		if (w.ClassName == "SysTabControl32")
		{
			switch (msg)
			{
				case 0x130A:                                                      // TCM_GETITEMRECT
					if (wParam >= (uint)w.Items.Count) return 0;
					*(tagRECT*)lParamPtr = new tagRECT { left = (int)wParam * TabWidth, right = ((int)wParam + 1) * TabWidth, bottom = TabHeight };
					return 1;
				case 0x132F: return w.CurSel;                                     // TCM_GETCURFOCUS
				case 0x0201:                                                      // WM_LBUTTONDOWN: the tab under the point gets the focus
					int x = (short)(lParam & 0xFFFF), y = (short)(lParam >> 16);
					if (x >= 0 && y >= 0 && y < TabHeight && x / TabWidth < w.Items.Count) w.CurSel = x / TabWidth;
					break;
			}
		}
		// WM_USER and above mean what the window's class makes them: here, a progress bar's (and a
		// tab control's, above).
		if (msg >= 0x0400 && w.ClassName != "msctls_progress32") return WndMap.Route(w, msg, wParam, lParam);
		switch (msg)
		{
			case 0x000C: w.Text = Ansi((sbyte*)lParamPtr); return 1;                // WM_SETTEXT
			case 0x00F0: return w.Check;                                          // BM_GETCHECK
			case 0x00F1: w.Check = (int)wParam; return 0;                         // BM_SETCHECK
			case 0x00F7: { int old = w.Image; w.Image = lParam; return old; }     // BM_SETIMAGE
			case 0x00B1: return 0;                                                // EM_SETSEL
			case 0x00C5: w.Limit = (int)wParam; return 0;                         // EM_LIMITTEXT
			case 0x0143: case 0x0180: w.Items.Add(Ansi((sbyte*)lParamPtr)); w.ItemData.Add(0); return w.Items.Count - 1; // CB_/LB_ADDSTRING
			case 0x0181:                                                          // LB_INSERTSTRING (-1: at the end)
			{
				int at = (int)wParam == -1 ? w.Items.Count : (int)wParam;
				if (at > w.Items.Count) return -1;
				w.Items.Insert(at, Ansi((sbyte*)lParamPtr));
				w.ItemData.Insert(at, 0);
				return at;
			}
			case 0x0144: case 0x0182:                                            // CB_/LB_DELETESTRING
				if (wParam >= (uint)w.Items.Count) return -1;
				w.Items.RemoveAt((int)wParam);
				w.ItemData.RemoveAt((int)wParam);
				if (w.CurSel >= w.Items.Count) w.CurSel = -1;
				return w.Items.Count;
			case 0x0146: return w.Items.Count;                                    // CB_GETCOUNT
			case 0x0147: case 0x0188: return w.CurSel;                            // CB_/LB_GETCURSEL
			case 0x014B: w.Items.Clear(); w.ItemData.Clear(); w.CurSel = -1; return 0; // CB_RESETCONTENT
			case 0x0150: return wParam < (uint)w.ItemData.Count ? w.ItemData[(int)wParam] : -1; // CB_GETITEMDATA
			case 0x0151:                                                          // CB_SETITEMDATA
				if (wParam >= (uint)w.ItemData.Count) return -1;
				w.ItemData[(int)wParam] = lParam;
				return 0;
			case 0x014E: case 0x0186:                                             // CB_/LB_SETCURSEL
				w.CurSel = wParam < (uint)w.Items.Count ? (int)wParam : -1;
				return w.CurSel;
			case 0x0158:                                                          // CB_FINDSTRINGEXACT
			{
				string s = Ansi((sbyte*)lParamPtr);
				int start = (int)wParam + 1;
				for (int i = 0; i < w.Items.Count; i++)
				{
					int k = (start + i) % w.Items.Count;
					if (string.Equals(w.Items[k], s, StringComparison.OrdinalIgnoreCase)) return k;
				}
				return -1;
			}
			case 0x0401: { int old = (w.RangeMax << 16) | (w.RangeMin & 0xFFFF); w.RangeMin = lParam & 0xFFFF; w.RangeMax = (lParam >> 16) & 0xFFFF; return old; } // PBM_SETRANGE
			case 0x0402: { int old = w.Pos; w.Pos = (int)wParam; return old; }  // PBM_SETPOS
			case 0x0403: { int old = w.Pos; w.Pos += (int)wParam; return old; } // PBM_DELTAPOS
			case 0x0404: { int old = w.Step; w.Step = (int)wParam; return old; } // PBM_SETSTEP
			case 0x0405: { int old = w.Pos; w.Pos += w.Step; if (w.Pos > w.RangeMax) w.Pos = w.RangeMin; return old; } // PBM_STEPIT
			case 0x0406: w.RangeMin = (int)wParam; w.RangeMax = lParam; return 0; // PBM_SETRANGE32
			default:
				return WndMap.Route(w, msg, wParam, lParam);
		}
	}
}

internal partial class Module1
{
	internal static unsafe int SendMessageA(int hWnd, uint Msg, uint wParam, int lParam) => WindowTable.Send(hWnd, Msg, wParam, (IntPtr)lParam);
	internal static unsafe int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, int lParam) => WindowTable.Send((int)hWnd, Msg, wParam, (IntPtr)lParam);
	internal static unsafe int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, HICON__* lParam) => WindowTable.Send((int)hWnd, Msg, wParam, (IntPtr)lParam);
	internal static unsafe int SendMessageA(int hWnd, uint Msg, uint wParam, sbyte* lParam) => WindowTable.Send(hWnd, Msg, wParam, (IntPtr)lParam);
	internal static unsafe int SendMessageA(HWND__* hWnd, uint Msg, uint wParam, sbyte* lParam) => WindowTable.Send((int)hWnd, Msg, wParam, (IntPtr)lParam);
	internal static unsafe int SendMessageA(int hWnd, uint Msg, uint wParam, int* lParam) => WindowTable.Send(hWnd, Msg, wParam, (IntPtr)lParam);
	internal static unsafe int SendMessageA(int hWnd, uint Msg, uint wParam, tagRECT* lParam) => WindowTable.Send(hWnd, Msg, wParam, (IntPtr)lParam);

	internal static unsafe int EnableWindow(int hWnd, int bEnable)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		bool wasDisabled = !w.Enabled;
		w.Enabled = bEnable != 0;
		return wasDisabled ? 1 : 0;
	}

	internal static unsafe int EnableWindow(HWND__* hWnd, int bEnable) => EnableWindow((int)hWnd, bEnable);

	internal static unsafe int IsWindow(int hWnd) => WindowTable.Get(hWnd) != null ? 1 : 0;

	internal static unsafe int SetWindowTextA(int hWnd, sbyte* lpString) => WindowTable.Send(hWnd, 0x000C, 0, (IntPtr)lpString);

	internal static unsafe int UpdateWindow(int hWnd)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		w.Repaints++;
		Screen.Invalidate(hWnd);
		return 1;
	}

	internal static unsafe int InvalidateRect(int hWnd, tagRECT* lpRect, int bErase) => UpdateWindow(hWnd);
	internal static unsafe int InvalidateRect(HWND__* hWnd, tagRECT* lpRect, int bErase) => UpdateWindow((int)hWnd);
	internal static unsafe int InvalidateRect(int hWnd, int lpRect, int bErase) => UpdateWindow(hWnd);
	internal static unsafe int InvalidateRect(uint hWnd, int lpRect, int bErase) => UpdateWindow((int)hWnd);

	internal static unsafe int InflateRect(tagRECT* lprc, int dx, int dy)
	{
		lprc->left -= dx;
		lprc->top -= dy;
		lprc->right += dx;
		lprc->bottom += dy;
		return 1;
	}

	internal static unsafe int SetRect(tagRECT* lprc, int xLeft, int yTop, int xRight, int yBottom)
	{
		*lprc = new tagRECT { left = xLeft, top = yTop, right = xRight, bottom = yBottom };
		return 1;
	}

	internal static unsafe int EqualRect(tagRECT* lprc1, tagRECT* lprc2)
	{
		return lprc1->left == lprc2->left && lprc1->top == lprc2->top && lprc1->right == lprc2->right && lprc1->bottom == lprc2->bottom ? 1 : 0;
	}

	/// <summary>The window's rectangle in its parent.</summary>
	internal static unsafe int MoveWindow(int hWnd, int X, int Y, int nWidth, int nHeight, int bRepaint)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		w.Rect = new tagRECT { left = X, top = Y, right = X + nWidth, bottom = Y + nHeight };
		return 1;
	}

	internal static unsafe int OffsetRect(tagRECT* lprc, int dx, int dy)
	{
		if (lprc == null) return 0;
		lprc->left += dx;
		lprc->right += dx;
		lprc->top += dy;
		lprc->bottom += dy;
		return 1;
	}

	/// <summary>The table keeps no menus: a menu bar is drawn as nothing, an item changes
	/// nothing.</summary>
	internal static unsafe int DrawMenuBar(HWND__* hWnd) => IsWindow((int)hWnd);

	internal static unsafe int ModifyMenuA(HMENU__* hMnu, uint uPosition, uint uFlags, uint uIDNewItem, sbyte* lpNewItem) => hMnu != null ? 1 : 0;

	internal static unsafe int CopyRect(tagRECT* lprcDst, tagRECT* lprcSrc)
	{
		*lprcDst = *lprcSrc;
		return 1;
	}

	/// <summary>WM_DESTROY to the window, then to its children; then they leave the table.</summary>
	internal static unsafe int DestroyWindow(int hWnd)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		WindowTable.Send(hWnd, 0x0002, 0, IntPtr.Zero);
		foreach (var child in WindowTable.Children(hWnd)) DestroyWindow(child.Handle);
		if (w.Owner != 0) ((CWnd*)w.Owner)->m_hWnd = null;
		WindowTable.Destroy(hWnd);
		Screen.Close(hWnd);
		return 1;
	}

	internal static unsafe HWND__* GetParent(int hWnd) => (HWND__*)(WindowTable.Get(hWnd)?.Parent ?? 0);
	internal static unsafe HWND__* GetParent(HWND__* hWnd) => GetParent((int)hWnd);

	/// <summary>GW_HWNDFIRST 0, GW_HWNDLAST 1, GW_HWNDNEXT 2, GW_HWNDPREV 3, GW_OWNER 4, GW_CHILD 5.</summary>
	internal static unsafe HWND__* GetWindow(int hWnd, uint uCmd)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return null;
		if (uCmd == 5u) return (HWND__*)(WindowTable.Children(hWnd).FirstOrDefault()?.Handle ?? 0);
		if (uCmd == 4u) return (HWND__*)w.Parent;
		var siblings = WindowTable.Children(w.Parent).ToList();
		int i = siblings.IndexOf(w);
		switch (uCmd)
		{
			case 0u: return (HWND__*)siblings[0].Handle;
			case 1u: return (HWND__*)siblings[siblings.Count - 1].Handle;
			case 2u: return i + 1 < siblings.Count ? (HWND__*)siblings[i + 1].Handle : null;
			case 3u: return i > 0 ? (HWND__*)siblings[i - 1].Handle : null;
		}
		return null;
	}

	internal static unsafe HWND__* GetWindow(HWND__* hWnd, uint uCmd) => GetWindow((int)hWnd, uCmd);

	internal static unsafe int IsIconic(HWND__* hWnd) => 0;

	/// <summary>Maximized: the window's style holds WS_MAXIMIZE.</summary>
	internal static unsafe int IsZoomed(int hWnd) => WindowTable.Get(hWnd) is Win32Window w && (w.Style & 0x01000000u) != 0 ? 1 : 0;

	internal static unsafe int IsZoomed(HWND__* hWnd) => IsZoomed((int)hWnd);

	/// <summary>The most significant bit set while the key is held down in a frame's window on the
	/// screen.</summary>
	internal static short GetAsyncKeyState(int vKey) => Screen.IsKeyDown(vKey) ? unchecked((short)0x8000) : (short)0;

	internal static unsafe int IsWindowVisible(int hWnd) => WindowTable.Get(hWnd)?.Visible == true ? 1 : 0;

	internal static unsafe void GetClientRect(HWND__* hWnd, tagRECT* lpRect)
	{
		var w = WindowTable.Get((int)hWnd);
		*lpRect = default;
		if (w != null)
		{
			lpRect->right = w.Rect.right - w.Rect.left;
			lpRect->bottom = w.Rect.bottom - w.Rect.top;
		}
	}

	internal static unsafe void GetWindowRect(HWND__* hWnd, tagRECT* lpRect)
	{
		var w = WindowTable.Get((int)hWnd);
		*lpRect = w != null ? w.Rect : default;
	}

	/// <summary>Succeeds for a window; its arrows are not drawn.</summary>
	internal static unsafe int EnableScrollBar(HWND__* hWnd, uint wSBflags, uint wArrows)
	{
		return WindowTable.Get((int)hWnd) != null ? 1 : 0;
	}

	internal static unsafe uint SetTimer(int hWnd, uint nIDEvent, uint uElapse, int lpTimerFunc)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		w.Timers[nIDEvent] = uElapse;
		return nIDEvent;
	}

	private static int s_capture;

	/// <summary>The window that gets the mouse; returns the one that had it.</summary>
	internal static unsafe HWND__* SetCapture(int hWnd)
	{
		int previous = s_capture;
		s_capture = hWnd;
		return (HWND__*)previous;
	}

	internal static unsafe HWND__* GetCapture() => (HWND__*)s_capture;

	internal static unsafe int PtInRect(tagRECT* lprc, tagPOINT pt) => pt.x >= lprc->left && pt.x < lprc->right && pt.y >= lprc->top && pt.y < lprc->bottom ? 1 : 0;

	/// <summary>MSG: +0 the window, +4 the message, +8 wParam, +12 lParam.</summary>
	internal static unsafe int DispatchMessageA(tagMSG* lpMsg) => WindowTable.Send(*(int*)lpMsg, *(uint*)((byte*)lpMsg + 4), *(uint*)((byte*)lpMsg + 8), (IntPtr)(*(int*)((byte*)lpMsg + 12)));

	internal static unsafe int OpenClipboard(int hWnd) => IsWindow(hWnd);

	internal static unsafe int ReleaseCapture()
	{
		s_capture = 0;
		return 1;
	}

	/// <summary>The scroll bar's range (a control's own, SB_CTL, as any other bar).</summary>
	internal static unsafe int SetScrollRange(int hWnd, int nBar, int nMinPos, int nMaxPos, int bRedraw)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		w.RangeMin = nMinPos;
		w.RangeMax = nMaxPos;
		return 1;
	}

	/// <summary>SB_HORZ (0) and SB_VERT (1) are the window's own bars, SB_CTL (2) the control.</summary>
	internal static unsafe int SetScrollPos(int hWnd, int nBar, int nPos, int bRedraw)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		int old = GetScrollPos(hWnd, nBar);
		if (nBar == 0 || nBar == 1) w.ScrollPos[nBar] = nPos;
		else w.Pos = nPos;
		return old;
	}

	internal static unsafe int GetScrollPos(int hWnd, int nBar)
	{
		var w = WindowTable.Get(hWnd);
		if (w == null) return 0;
		return nBar == 0 || nBar == 1 ? w.ScrollPos[nBar] : w.Pos;
	}

	/// <summary>There is no message queue: the message is delivered at once.</summary>
	internal static unsafe int PostMessageA(int hWnd, uint Msg, uint wParam, int lParam)
	{
		if (WindowTable.Get(hWnd) == null) return 0;
		WindowTable.Send(hWnd, Msg, wParam, (IntPtr)lParam);
		return 1;
	}

	private static int s_focus;

	/// <summary>The window with the keyboard focus; the one that had it gets WM_KILLFOCUS, the new
	/// one WM_SETFOCUS. Returns the one that had it.</summary>
	internal static unsafe HWND__* SetFocus(int hWnd)
	{
		int previous = s_focus;
		if (hWnd == previous || WindowTable.Get(hWnd) == null) return (HWND__*)previous;
		s_focus = hWnd;
		if (previous != 0) WindowTable.Send(previous, 0x0008, (uint)hWnd, IntPtr.Zero);
		WindowTable.Send(hWnd, 0x0007, (uint)previous, IntPtr.Zero);
		return (HWND__*)previous;
	}

	internal static unsafe HWND__* GetFocus() => (HWND__*)s_focus;

	private static int s_active;

	/// <summary>The window that was active gets WM_ACTIVATE (WA_INACTIVE), the new one WM_ACTIVATE
	/// (WA_ACTIVE); returns the one that was active.</summary>
	internal static unsafe int SetActiveWindow(int hWnd)
	{
		int previous = s_active;
		if (hWnd == previous || WindowTable.Get(hWnd) == null) return previous;
		s_active = hWnd;
		if (previous != 0) WindowTable.Send(previous, 0x0006, 0, (IntPtr)hWnd);
		WindowTable.Send(hWnd, 0x0006, 1, (IntPtr)previous);
		return previous;
	}

	/// <summary>kernel32's Sleep.</summary>
	internal static void Sleep(uint dwMilliseconds) => System.Threading.Thread.Sleep((int)dwMilliseconds);

	internal static unsafe int KillTimer(int hWnd, uint uIDEvent) => WindowTable.Get(hWnd)?.Timers.Remove(uIDEvent) == true ? 1 : 0;
}
