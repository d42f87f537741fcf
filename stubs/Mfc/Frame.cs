// Stand-in for MFC's frame windows and CObject runtime classes: the base handlers the program's
// frames call (CMDIChildWnd::OnCreate, OnSize and ActivateFrame, CFrameWnd::OnClose), and
// CRuntimeClass records that create their objects.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal static unsafe class RuntimeClasses
{
	private static readonly List<IntPtr> s_creators = new List<IntPtr> { IntPtr.Zero };

	/// <summary>A CRuntimeClass: +0 the class name, +4 the object size, +8 the schema (0xFFFF),
	/// +12 the creator (its index here).</summary>
	internal static CRuntimeClass* Make(string name, uint size, delegate*<CObject*> create)
	{
		var rc = (CRuntimeClass*)NativeHeap.Alloc((uint)sizeof(CRuntimeClass));
		var text = (byte*)NativeHeap.Alloc((uint)name.Length + 1);
		Marshal.Copy(System.Text.Encoding.ASCII.GetBytes(name), 0, (IntPtr)text, name.Length);
		*(int*)rc = (int)text;
		*(uint*)((byte*)rc + 4) = size;
		*(uint*)((byte*)rc + 8) = 0xFFFF;
		*(int*)((byte*)rc + 12) = s_creators.Count;
		s_creators.Add((IntPtr)create);
		return rc;
	}

	/// <summary>CRuntimeClass::CreateObject.</summary>
	internal static CObject* CreateObject(CRuntimeClass* rc)
	{
		int creator = *(int*)((byte*)rc + 12);
		return creator == 0 ? null : ((delegate*<CObject*>)s_creators[creator])();
	}
}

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
