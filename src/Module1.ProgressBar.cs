// The progress bar in the status bar (CProgressBar of src/Module1.ProgressBarAndSensorSize.cs, a CProgressCtrl): its
// runtime class, constructor, message map and placing beside its message.
internal partial class Module1
{
	internal static readonly unsafe WndClass ProgressBarClass = new WndClass("CProgressBar")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CProgressBar*, AFX_MSGMAP*>)&GetProgressBarMessageMap,
	};

	private static unsafe CRuntimeClass* s_progressBarClass;
	private static unsafe AFX_MSGMAP* s_progressBarMap;

	/// <summary>CProgressBar's class: made by CreateProgressBarObject.</summary>
	internal static unsafe CRuntimeClass* GetProgressBarClass() => s_progressBarClass != null ? s_progressBarClass : (s_progressBarClass = RuntimeClasses.Define("CProgressBar", 116, &CreateProgressBarObject, null));

	/// <summary>Erasing the background (WM_ERASEBKGND) places the bar again.</summary>
	internal static unsafe AFX_MSGMAP* GetProgressBarThisMessageMap()
	{
		if (s_progressBarMap == null)
		{
			s_progressBarMap = MessageMaps.Build(MsgMapEntry.EraseBkgnd((delegate*<void*, CDC*, int>)(delegate*<CProgressBar*, CDC*, int>)&OnProgressBarEraseBkgnd));
		}
		return s_progressBarMap;
	}

	/// <summary>An empty message (+92) and width (+84).</summary>
	internal static unsafe CProgressBar* ConstructProgressBar(CProgressBar* bar)
	{
		ProgressBarClass.Construct(bar);
		return bar;
	}

	/// <summary>The message is the text of the bar's pane (its parent), and the bar stands after it,
	/// its width (+84) wide and as high as the pane. Returns 0 when the bar has no window.</summary>
	internal static unsafe int ResizeProgressBar(CProgressBar* bar)
	{
		int hWnd = *(int*)((byte*)bar + 32);
		if (IsWindow(hWnd) == 0)
		{
			return 0;
		}
		HWND__* pane = GetParent(hWnd);
		sbyte* message = GetBuffer((TextBuffer*)((byte*)bar + 92));
		SetWindowTextA((int)pane, message);
		HDC__* dc = GetDC(pane);
		tagSIZE extent;
		GetTextExtentPoint32A(dc, message, GetTextLength((TextBuffer*)((byte*)bar + 92)), &extent);
		ReleaseDC(pane, dc);
		tagRECT rect;
		GetClientRect(pane, &rect);
		MoveWindow(hWnd, extent.cx, 0, *(int*)((byte*)bar + 84), rect.bottom, 1);
		return 1;
	}
}
