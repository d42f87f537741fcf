// Stand-in for MFC's CScrollView, the image view's base: its runtime class, the base calls the
// view makes, its scroll sizes (device units, MM_TEXT) and scrolling within them; the scroll
// position is the view window's own scroll bars'.
internal partial class Module1
{
	private static unsafe CRuntimeClass* s_scrollViewClass;

	/// <summary>CScrollView::GetThisClass.</summary>
	internal static unsafe CRuntimeClass* GetScrollViewClass() => s_scrollViewClass != null ? s_scrollViewClass : (s_scrollViewClass = RuntimeClasses.Define("CScrollView", 136, null, GetViewClass()));

	/// <summary>CView::OnInitialUpdate: the view's OnUpdate.</summary>
	internal static unsafe void BaseOnInitialUpdate(CWnd* view)
	{
		var cls = WndClass.Of(view);
		if (cls?.OnUpdate != null) cls.OnUpdate(view);
		else BaseOnUpdate((CView*)view);
	}

	/// <summary>CView::OnUpdate: the whole view is to be painted again.</summary>
	internal static unsafe void BaseOnUpdate(CView* view) => InvalidateRect(view->m_hWnd, null, 1);

	internal static unsafe void BaseOnDestroy(CView* view) => CallDefault((CWnd*)view);

	/// <summary>CView::OnPaint: on the device context (the window's when none is given) with its
	/// viewport at the view's scroll position (CScrollView::OnPrepareDC), the class's OnDraw.</summary>
	internal static unsafe void ViewOnPaint(CView* view, HDC__* hdc)
	{
		int h = (int)view->m_hWnd;
		CDC dc = default;
		AttachDC(&dc, hdc != null ? hdc : GetDC(view->m_hWnd));
		SetViewportOrgEx(dc.m_hDC, -GetScrollPos(h, 0), -GetScrollPos(h, 1), null);
		WndClass.Of(view).OnDraw(view, &dc);
		if (hdc == null)
		{
			ReleaseDC(view->m_hWnd, dc.m_hDC);
		}
	}

	/// <summary>CScrollView::SetScrollSizes(MM_TEXT, total): a page is a tenth of it, a line a
	/// tenth of a page; the position stays within the new size.</summary>
	internal static unsafe void SetScrollSizes(CScrollView* view, CSize sizeTotal)
	{
		view->m_totalDev = sizeTotal;
		view->m_pageDev = new CSize { cx = sizeTotal.cx / 10, cy = sizeTotal.cy / 10 };
		view->m_lineDev = new CSize { cx = System.Math.Max(1, sizeTotal.cx / 100), cy = System.Math.Max(1, sizeTotal.cy / 100) };
		BaseOnScrollBy(view, default, 1);
	}

	/// <summary>CScrollView::OnScrollBy: the position moves by sizeScroll within 0 and the total
	/// size less the client area. Returns whether it moved (and moves it when bDoScroll).</summary>
	internal static unsafe int BaseOnScrollBy(CScrollView* view, CSize sizeScroll, int bDoScroll)
	{
		int h = *(int*)((byte*)view + 32);
		tagRECT client;
		GetClientRect((HWND__*)h, &client);
		int x = GetScrollPos(h, 0), y = GetScrollPos(h, 1);
		int newX = System.Math.Max(0, System.Math.Min(x + sizeScroll.cx, view->m_totalDev.cx - client.right));
		int newY = System.Math.Max(0, System.Math.Min(y + sizeScroll.cy, view->m_totalDev.cy - client.bottom));
		if (newX == x && newY == y) return 0;
		if (bDoScroll != 0)
		{
			SetScrollPos(h, 0, newX, 1);
			SetScrollPos(h, 1, newY, 1);
		}
		return 1;
	}

	/// <summary>CScrollView::OnMouseWheel: with Shift or Ctrl held it does nothing; otherwise three
	/// lines a notch (WHEEL_DELTA 120), at most a page, up for a positive delta.</summary>
	internal static unsafe int BaseOnMouseWheel(CScrollView* view, uint nFlags, short zDelta, CPoint pt)
	{
		if ((nFlags & 0xCu) != 0) return 0;
		int lines = -zDelta * 3 / 120 * view->m_lineDev.cy;
		int displacement = System.Math.Max(-view->m_pageDev.cy, System.Math.Min(view->m_pageDev.cy, lines));
		return BaseOnScrollBy(view, new CSize { cy = displacement }, 1);
	}
}
