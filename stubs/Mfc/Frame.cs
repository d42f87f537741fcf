// Stand-in for MFC's frame windows: the base handlers the program's frames call
// (CMDIChildWnd::OnCreate, OnSize and ActivateFrame, CFrameWnd::OnClose).

internal partial class Module1
{
	/// <summary>CFrameWnd::OnCreate: a frame made without a create context holds no view yet.</summary>
	internal static unsafe int MDIChildWndOnCreate(CMDIChildWnd* self, tagCREATESTRUCTA* cs) => 0;

	internal static unsafe void MDIChildWndOnSize(CMDIChildWnd* self, uint nType, int cx, int cy) => CallDefault((CWnd*)self);

	/// <summary>CMDIChildWnd::ActivateFrame: the frame is shown (-1 is SW_SHOW).</summary>
	internal static unsafe void MDIChildWndOnShow(CMDIChildWnd* self, int nCmdShow) => SetControlState((CWnd*)self, nCmdShow == -1 ? 5 : nCmdShow);

	/// <summary>CFrameWnd::OnClose: the frame's window is destroyed.</summary>
	internal static unsafe void FrameWndOnClose(CFrameWnd* self) => DestroyWindow(*(int*)((byte*)self + 32));
}
