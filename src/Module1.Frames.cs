// The image windows' frame (CChildFrame) as the framework sees it: its class, message map and
// runtime class (src/Module1.CalibrationDlg.cs holds its handlers).
internal partial class Module1
{
	/// <summary>
	/// Describes the image windows' frame to the framework: a window class whose message map and
	/// runtime class are each built on first request and kept in a static field, so every later
	/// call returns the same pointer.
	/// </summary>
	internal static readonly unsafe WndClass ChildFrameClass = new WndClass("CChildFrame")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CChildFrame*, AFX_MSGMAP*>)&GetChildFrameMessageMap,
		GetRuntimeClass = &GetChildFrameRuntimeClass,
	};

	private static unsafe AFX_MSGMAP* s_childFrameMap;
	private static unsafe CRuntimeClass* s_childFrameClass;

	internal static unsafe AFX_MSGMAP* GetChildFrameThisMessageMap()
	{
		if (s_childFrameMap == null)
		{
			// Three entries route creation, resizing and WM_CLOSE to the frame's handlers; the map
			// is built only once, since later calls find it cached.
			s_childFrameMap = MessageMaps.Build(
				MsgMapEntry.Create((delegate*<void*, tagCREATESTRUCTA*, int>)(delegate*<CChildFrame*, tagCREATESTRUCTA*, int>)&OnCreateChildFrame),
				MsgMapEntry.Size((delegate*<void*, uint, int, int, void>)(delegate*<CChildFrame*, uint, int, int, void>)&OnSizeChildFrame),
				MsgMapEntry.Message0(WM_CLOSE, (delegate*<void*, void>)(delegate*<CMDIChildWnd*, void>)&OnCloseChildFrame));
		}
		return s_childFrameMap;
	}

	internal static unsafe CChildFrame* ConstructChildFrame(CChildFrame* self)
	{
		ChildFrameClass.Construct(self);
		return self;
	}

	internal static unsafe CRuntimeClass* GetThisChildFrameClass()
	{
		if (s_childFrameClass == null)
		{
			// A runtime class of 244 bytes, created by CreateChildFrame, and given no base class.
			s_childFrameClass = RuntimeClasses.Define("CChildFrame", 244, &CreateChildFrame, null);
		}
		return s_childFrameClass;
	}
}
