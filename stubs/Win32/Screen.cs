// Stand-in for the display: a top-level frame of the window table, once shown, appears as a
// Windows Forms window with its title, its MDI client filling it. Keys and mouse in it go to the
// active view of its active MDI child as WM_KEYDOWN, WM_KEYUP, WM_CHAR (made from the key down, as
// TranslateMessage makes it) and mouse messages; the keys held down in it are kept. It
// paints by sending each view WM_PAINT with a device context that draws into it: the DIBs that
// StretchDIBits draws there, the lines of MoveToEx/LineTo and the text of TextOutA are drawn through
// System.Drawing (nothing else of GDI draws); an MDI child covers those opened before it. While
// its message loop runs (Run), the windows' timers send WM_TIMER.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

internal static unsafe class Screen
{
	private static readonly Dictionary<int, FrameForm> s_forms = new Dictionary<int, FrameForm>();
	/// <summary>The device contexts a paint draws with: the graphics, the window's origin in it.</summary>
	private static readonly Dictionary<int, (Graphics Graphics, Point Origin)> s_paintDCs = new Dictionary<int, (Graphics, Point)>();
	private static readonly Dictionary<(int, uint), long> s_due = new Dictionary<(int, uint), long>();
	private static readonly Stopwatch s_clock = Stopwatch.StartNew();

	/// <summary>The Windows Forms window of a top-level frame.</summary>
	internal sealed class FrameForm : Form
	{
		internal readonly int Frame;

		internal FrameForm(int frame, string title)
		{
			Frame = frame;
			Text = title;
			ClientSize = new Size(800, 600);
			BackColor = SystemColors.AppWorkspace;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		protected override bool IsInputKey(Keys keyData) => true;

		/// <summary>WM_KEYDOWN, then the character the key gives as WM_CHAR (as TranslateMessage
		/// makes it); the key is held down.</summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			s_held[(int)e.KeyCode & 0xFF] = true;
			SendKey(Frame, 0x0100, (uint)e.KeyCode, 1);
			char c = e.Alt ? '\0' : CharOf(e.KeyCode, e.Shift ^ IsKeyLocked(Keys.CapsLock), e.Control);
			if (c != 0) SendKey(Frame, 0x0102, c, 1);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			s_held[(int)e.KeyCode & 0xFF] = false;
			SendKey(Frame, 0x0101, (uint)e.KeyCode, unchecked((int)0xC0000001));
		}

		/// <summary>Keys let go outside the window are not held in it.</summary>
		protected override void OnDeactivate(EventArgs e)
		{
			Array.Clear(s_held, 0, s_held.Length);
			base.OnDeactivate(e);
		}

		protected override void OnMouseDown(MouseEventArgs e) => SendMouse(Frame, e.Button == MouseButtons.Right ? 0x0204u : e.Button == MouseButtons.Middle ? 0x0207u : 0x0201u, e.Location);

		protected override void OnMouseUp(MouseEventArgs e) => SendMouse(Frame, e.Button == MouseButtons.Right ? 0x0205u : e.Button == MouseButtons.Middle ? 0x0208u : 0x0202u, e.Location);

		protected override void OnMouseMove(MouseEventArgs e) => SendMouse(Frame, 0x0200u, e.Location);

		/// <summary>WM_MOUSEWHEEL: the delta and the keys in wParam, the point on the screen.</summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			int view = ActiveView(Frame);
			Point p = PointToScreen(e.Location);
			if (view != 0) WindowTable.Send(view, 0x020A, (uint)(ushort)(short)e.Delta << 16 | MouseKeys(), (IntPtr)(p.Y << 16 | p.X & 0xFFFF));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Fit(Frame, ClientSize);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e) => PaintViews(Frame, e.Graphics);

		/// <summary>Closing the window closes its frame (CFrameWnd::OnClose).</summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			s_forms.Remove(Frame);
			if (WindowTable.Get(Frame) != null) Module1.FrameWndOnClose((CFrameWnd*)WndMap.FromHandle(Frame));
			base.OnFormClosed(e);
		}
	}

	/// <summary>The frame's window appears (made the first time, the frame and its MDI client
	/// sized to it).</summary>
	internal static Form Show(int frame)
	{
		if (!s_forms.TryGetValue(frame, out var form))
		{
			s_forms[frame] = form = new FrameForm(frame, WindowTable.Get(frame)?.Text);
			Fit(frame, form.ClientSize);
		}
		form.Show();
		return form;
	}

	/// <summary>The message loop until the frame's window is closed; the windows' timers fire.</summary>
	internal static void Run(int frame)
	{
		if (!s_forms.TryGetValue(frame, out var form)) return;
		using (var timer = new Timer { Interval = 10 })
		{
			timer.Tick += (sender, e) => FireTimers();
			timer.Start();
			Application.Run(form);
		}
	}

	/// <summary>The window destroyed: its Windows Forms window closes.</summary>
	internal static void Close(int hWnd)
	{
		if (s_forms.TryGetValue(hWnd, out var form))
		{
			s_forms.Remove(hWnd);
			form.Close();
		}
	}

	/// <summary>A window to be painted again: the Windows Forms window it is in is.</summary>
	internal static void Invalidate(int hWnd)
	{
		if (s_forms.Count == 0) return;
		for (var w = WindowTable.Get(hWnd); w != null; w = WindowTable.Get(w.Parent))
		{
			if (w.Parent == 0 && s_forms.TryGetValue(w.Handle, out var form))
			{
				if (form.InvokeRequired) form.BeginInvoke((Action)form.Invalidate);
				else form.Invalidate();
			}
		}
	}

	/// <summary>The frame and its MDI client take the window's client area.</summary>
	private static void Fit(int frame, Size size)
	{
		Module1.MoveWindow(frame, 0, 0, size.Width, size.Height, 1);
		Module1.MoveWindow(Module1.GetMdiClient(frame), 0, 0, size.Width, size.Height, 1);
	}

	/// <summary>The view of the frame's active MDI child (its window), or 0.</summary>
	private static int ActiveView(int frame)
	{
		var w = WindowTable.Get(frame);
		if (w == null || w.Owner == 0) return 0;
		CMDIChildWnd* child = Module1.MDIGetActive((CMDIFrameWnd*)w.Owner, 0);
		CView* view = child == null ? null : Module1.GetActiveView((CFrameWnd*)child);
		return view == null ? 0 : (int)view->m_hWnd;
	}

	/// <summary>A window's origin in its top-level window.</summary>
	private static Point Origin(int hWnd)
	{
		var p = Point.Empty;
		for (var w = WindowTable.Get(hWnd); w != null && w.Parent != 0; w = WindowTable.Get(w.Parent))
		{
			p.Offset(w.Rect.left, w.Rect.top);
		}
		return p;
	}

	/// <summary>The keys held down in the frames' windows, by virtual-key code.</summary>
	private static readonly bool[] s_held = new bool[256];

	/// <summary>The key (a virtual-key code) is held down in a frame's window.</summary>
	internal static bool IsKeyDown(int vKey) => (uint)vKey < 256u && s_held[vKey];

	private const string Plain = "0123456789;=,-./`[\\]'", Shifted = ")!@#$%^&*(:+<_>?~{|}\"";

	/// <summary>The character a key gives on a US keyboard, as TranslateMessage makes it: a letter
	/// (upper case when shifted; with Ctrl its control code), a digit or punctuation (its shifted
	/// sign), the numeric pad's digits and signs, space, Backspace, Tab, Enter and Escape; with
	/// Ctrl only the letters give one. 0 for a key that gives none.</summary>
	private static char CharOf(Keys key, bool shift, bool control)
	{
		int k = (int)key;
		if (k >= 'A' && k <= 'Z') return (char)(control ? k - 64 : shift ? k : k + 32);
		if (control) return '\0';
		int i = k >= 0x30 && k <= 0x39 ? k - 0x30 : k >= 0xBA && k <= 0xC0 ? k - 0xBA + 10 : k >= 0xDB && k <= 0xDE ? k - 0xDB + 17 : -1;
		if (i >= 0) return (shift ? Shifted : Plain)[i];
		if (k >= 0x60 && k <= 0x69) return (char)('0' + k - 0x60);
		switch (k)
		{
			case 0x08: case 0x09: case 0x0D: case 0x1B: case 0x20: return (char)k;
			case 0x6A: return '*';
			case 0x6B: return '+';
			case 0x6D: return '-';
			case 0x6E: return '.';
			case 0x6F: return '/';
		}
		return '\0';
	}

	private static void SendKey(int frame, uint message, uint key, int lParam)
	{
		int view = ActiveView(frame);
		if (view != 0) WindowTable.Send(view, message, key, (IntPtr)lParam);
	}

	private static uint MouseKeys()
	{
		uint keys = 0;
		if ((Control.MouseButtons & MouseButtons.Left) != 0) keys |= 1;
		if ((Control.MouseButtons & MouseButtons.Right) != 0) keys |= 2;
		if ((Control.ModifierKeys & Keys.Shift) != 0) keys |= 4;
		if ((Control.ModifierKeys & Keys.Control) != 0) keys |= 8;
		if ((Control.MouseButtons & MouseButtons.Middle) != 0) keys |= 0x10;
		return keys;
	}

	/// <summary>A mouse message to the active view, at the point in its client area, when the
	/// point is in it or the view has the mouse captured.</summary>
	private static void SendMouse(int frame, uint message, Point point)
	{
		int view = ActiveView(frame);
		var w = WindowTable.Get(view);
		if (w == null) return;
		Point origin = Origin(view);
		int x = point.X - origin.X, y = point.Y - origin.Y;
		bool inside = x >= 0 && y >= 0 && x < w.Rect.right - w.Rect.left && y < w.Rect.bottom - w.Rect.top;
		if (inside || (int)Module1.GetCapture() == view) WindowTable.Send(view, message, MouseKeys(), (IntPtr)(y << 16 | x & 0xFFFF));
	}

	/// <summary>A window's rectangle in its top-level window.</summary>
	private static Rectangle Bounds(Win32Window w) => new Rectangle(Origin(w.Handle), new Size(w.Rect.right - w.Rect.left, w.Rect.bottom - w.Rect.top));

	/// <summary>Each visible view of each MDI child gets WM_PAINT with a device context that draws
	/// into the window, clipped to the view less the MDI children opened after its own.</summary>
	private static void PaintViews(int frame, Graphics g)
	{
		g.Clear(SystemColors.AppWorkspace);
		var children = WindowTable.Children(Module1.GetMdiClient(frame)).Where(c => c.Visible).ToList();
		for (int i = 0; i < children.Count; i++)
		{
			foreach (var view in WindowTable.Children(children[i].Handle).Where(v => v.Visible))
			{
				Point origin = Origin(view.Handle);
				int hdc = GdiHandles.New();
				s_paintDCs[hdc] = (g, origin);
				g.SetClip(Bounds(view));
				foreach (var above in children.Skip(i + 1)) g.ExcludeClip(Bounds(above));
				try
				{
					WindowTable.Send(view.Handle, 0x000F, (uint)hdc, IntPtr.Zero);
				}
				finally
				{
					g.ResetClip();
					s_paintDCs.Remove(hdc);
					Module1.ReleaseDC(null, (HDC__*)hdc);
				}
			}
		}
	}

	/// <summary>The graphics a device context of a paint draws with (as Graphics.FromHdc), and
	/// where the context's point (0, 0) falls in it (its window's origin and viewport); null for
	/// another context.</summary>
	internal static Graphics GraphicsOf(int hdc, out Point origin)
	{
		origin = Point.Empty;
		if (!s_paintDCs.TryGetValue(hdc, out var paint)) return null;
		GdiHandles.Viewports.TryGetValue(hdc, out var viewport);
		origin = new Point(paint.Origin.X + viewport.x, paint.Origin.Y + viewport.y);
		return paint.Graphics;
	}

	/// <summary>StretchDIBits on a device context a paint draws with: the source rectangle of the
	/// DIB (8 bits a pixel with its colour table; rows bottom-up for a positive height) drawn into
	/// the destination rectangle, at the context's viewport origin.</summary>
	internal static void DrawDib(int hdc, int xDest, int yDest, int destWidth, int destHeight, int xSrc, int ySrc, int srcWidth, int srcHeight, void* bits, byte* info)
	{
		Graphics g = GraphicsOf(hdc, out Point origin);
		if (g == null || bits == null || *(short*)(info + 14) != 8) return;
		int width = *(int*)(info + 4), height = Math.Abs(*(int*)(info + 8));
		bool bottomUp = *(int*)(info + 8) > 0;
		int stride = (width + 3) & ~3;
		uint* colors = (uint*)(info + *(int*)info);
		using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb))
		{
			var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
			for (int y = 0; y < height; y++)
			{
				byte* source = (byte*)bits + (bottomUp ? height - 1 - y : y) * stride;
				uint* target = (uint*)((byte*)data.Scan0 + y * data.Stride);
				for (int x = 0; x < width; x++) target[x] = colors[source[x]] | 0xFF000000u;
			}
			bitmap.UnlockBits(data);
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.PixelOffsetMode = PixelOffsetMode.Half;
			var dest = new Rectangle(origin.X + xDest, origin.Y + yDest, destWidth, destHeight);
			g.DrawImage(bitmap, dest, xSrc, bottomUp ? height - ySrc - srcHeight : ySrc, srcWidth, srcHeight, GraphicsUnit.Pixel);
		}
	}

	/// <summary>A line on a device context a paint draws with, at the context's viewport origin.</summary>
	internal static void DrawLine(int hdc, int x1, int y1, int x2, int y2)
	{
		Graphics g = GraphicsOf(hdc, out Point origin);
		g?.DrawLine(Pens.Black, origin.X + x1, origin.Y + y1, origin.X + x2, origin.Y + y2);
	}

	/// <summary>Text on a device context a paint draws with (its top left at the point, the
	/// colour a COLORREF), in a fixed-pitch font about 8 by 16 pixels a character.</summary>
	internal static void DrawText(int hdc, int x, int y, string text, uint color)
	{
		Graphics g = GraphicsOf(hdc, out Point origin);
		if (g == null) return;
		using (var brush = new SolidBrush(Color.FromArgb((int)(color & 0xFF), (int)(color >> 8 & 0xFF), (int)(color >> 16 & 0xFF))))
		{
			g.DrawString(text, s_font, brush, origin.X + x, origin.Y + y);
		}
	}

	private static readonly Font s_font = new Font(FontFamily.GenericMonospace, 13f, GraphicsUnit.Pixel);

	/// <summary>Each window timer that is due sends WM_TIMER (every elapse ms, at least 10).</summary>
	private static void FireTimers()
	{
		long now = s_clock.ElapsedMilliseconds;
		var timers = new List<(int, uint, uint)>();
		foreach (var w in WindowTable.All())
		{
			foreach (var t in w.Timers.ToList()) timers.Add((w.Handle, t.Key, t.Value));
		}
		foreach (var key in s_due.Keys.ToList())
		{
			if (!timers.Any(t => (t.Item1, t.Item2) == key)) s_due.Remove(key);
		}
		foreach (var (h, id, elapse) in timers)
		{
			if (!s_due.TryGetValue((h, id), out long due))
			{
				s_due[(h, id)] = now + Math.Max(elapse, 10u);
			}
			else if (now >= due)
			{
				s_due[(h, id)] = now + Math.Max(elapse, 10u);
				WindowTable.Send(h, 0x0113, id, IntPtr.Zero);
			}
		}
	}
}
