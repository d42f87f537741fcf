// Stand-in for MFC's frame windows: the base handlers the program's frames call
// (CMDIChildWnd::OnCreate, OnSize and ActivateFrame, CFrameWnd::OnClose (each document asked
// whether its frame may close), PreCreateWindow, OnPaletteChanged and ActivateFrame), LoadFrame
// with an MDI frame's client window, the MDI frame's active child and a frame's active view,
// CMDIChildWnd's runtime class and CToolBar::LoadToolBar.
using System;
using System.Linq;

internal partial class Module1
{
	/// <summary>CFrameWnd::OnCreate: a frame made without a create context holds no view yet.</summary>
	internal static unsafe int MDIChildWndOnCreate(CMDIChildWnd* self, tagCREATESTRUCTA* cs) => 0;

	internal static unsafe void MDIChildWndOnSize(CMDIChildWnd* self, uint nType, int cx, int cy) => CallDefault((CWnd*)self);

	/// <summary>CMDIChildWnd::ActivateFrame: the frame is shown (-1 is SW_SHOW).</summary>
	internal static unsafe void MDIChildWndActivateFrame(CMDIChildWnd* self, int nCmdShow) => ShowWindow((CWnd*)self, nCmdShow == -1 ? 5 : nCmdShow);

	private static unsafe CRuntimeClass* s_mdiChildWndClass;

	/// <summary>CMDIChildWnd::GetThisClass: a plain MDI child frame (the profile windows' frame).</summary>
	internal static unsafe CRuntimeClass* GetMdiChildWndClass() => s_mdiChildWndClass != null ? s_mdiChildWndClass : (s_mdiChildWndClass = RuntimeClasses.Define("CMDIChildWnd", sizeof(CMDIChildWnd), &CreateMdiChildWnd, null));

	private static unsafe CObject* CreateMdiChildWnd() => (CObject*)@new((uint)sizeof(CMDIChildWnd));

	/// <summary>CFrameWnd::OnClose: each document with a view in the frame (for the main frame,
	/// in its MDI children) is asked through its CanCloseFrame (its class's, else CDocument's)
	/// whether the frame may close; when all agree, the frame's window is destroyed.</summary>
	internal static unsafe void FrameWndOnClose(CFrameWnd* self)
	{
		int h = *(int*)((byte*)self + 32);
		foreach (var entry in DocTemplates.Views.ToArray())
		{
			var document = (CDocument*)entry.Key;
			if (!entry.Value.Any(view => IsWithin((int)((CView*)view)->m_hWnd, h))) continue;
			var cls = WndClass.Of(document);
			if ((cls?.CanCloseFrame != null ? cls.CanCloseFrame(document, self) : CanCloseFrameBase(document, self)) == 0) return;
		}
		DestroyWindow(h);
	}

	/// <summary>The window is hAncestor or lies within it.</summary>
	private static unsafe bool IsWithin(int hWnd, int hAncestor)
	{
		for (int w = hWnd; w != 0; w = (int)GetParent(w))
		{
			if (w == hAncestor) return true;
		}
		return false;
	}

	/// <summary>CFrameWnd::PreCreateWindow: MFC's frame class when none is set.</summary>
	internal static unsafe int PreCreateMdiFrame(CMDIFrameWnd* self, tagCREATESTRUCTA* cs)
	{
		if (*(int*)((byte*)cs + 40) == 0)
		{
			*(int*)((byte*)cs + 40) = (int)AfxRegisterWndClass(0x000Bu, null, null, null);
		}
		return 1;
	}

	/// <summary>CFrameWnd::LoadFrame for an MDI frame: the class's PreCreateWindow on an
	/// overlapped window's style, the window (top-level, with its title), then its MDI client
	/// (AFX_IDW_PANE_FIRST). Returns the frame's window, or 0.</summary>
	internal static unsafe int LoadFrame(CFrameWnd* self, string title)
	{
		var cls = WndClass.Of(self);
		var cs = (tagCREATESTRUCTA*)NativeHeap.Alloc((uint)sizeof(tagCREATESTRUCTA));
		*(uint*)((byte*)cs + 32) = 0x00CF0000u;
		int h = (cls?.PreCreateWindow != null ? cls.PreCreateWindow(self, cs) : PreCreateMdiFrame((CMDIFrameWnd*)self, cs)) == 0 ? 0
			: WndMap.CreateWindow((CWnd*)self, 0, WindowTable.Ansi((sbyte*)*(int*)((byte*)cs + 40)), title, *(uint*)((byte*)cs + 32));
		NativeHeap.Free(cs);
		if (h != 0)
		{
			WindowTable.Create(h, 0xE900, "MDIClient", "", 0x50000000u);
		}
		return h;
	}

	/// <summary>CMDIFrameWnd::m_hWndMDIClient: the frame's MDI client window.</summary>
	internal static int GetMdiClient(int hFrame)
	{
		foreach (var child in WindowTable.Children(hFrame))
		{
			if (child.ClassName == "MDIClient") return child.Handle;
		}
		return 0;
	}

	/// <summary>CMDIFrameWnd::MDIGetActive: the MDI child opened last (MDI activates a new child),
	/// or null.</summary>
	internal static unsafe CMDIChildWnd* MDIGetActive(CMDIFrameWnd* self, int pbMaximized)
	{
		Win32Window last = null;
		foreach (var child in WindowTable.Children(GetMdiClient(*(int*)((byte*)self + 32))))
		{
			last = child;
		}
		return last == null ? null : (CMDIChildWnd*)WndMap.FromHandle(last.Handle);
	}

	/// <summary>CFrameWnd::GetActiveView: the view the frame holds (its first child window), or
	/// null.</summary>
	internal static unsafe CView* GetActiveView(CFrameWnd* self)
	{
		foreach (var child in WindowTable.Children(*(int*)((byte*)self + 32)))
		{
			return (CView*)WndMap.FromHandle(child.Handle);
		}
		return null;
	}

	/// <summary>CMDIFrameWnd::OnPaletteChanged (CWnd's: Default).</summary>
	internal static unsafe void MDIFrameWndOnPaletteChanged(CFrameWnd* self, CWnd* pOldWnd) => CallDefault((CWnd*)self);

	/// <summary>CFrameWnd::ActivateFrame: the frame shown; a top-level frame appears on the screen.</summary>
	internal static unsafe void ShowFrameWindow(CFrameWnd* self)
	{
		ShowWindow((CWnd*)self, 5);
		if (GetParent(*(int*)((byte*)self + 32)) == null)
		{
			Screen.Show(*(int*)((byte*)self + 32));
		}
	}

	/// <summary>The base classes' part of the main frame's and its combo box's calls that
	/// src/Module1.MainFrameDialogs.cs hands on (Default: the stand-in's window procedure leaves them as they are).</summary>
	internal static unsafe void UpdateFrameBase(CMDIFrameWnd* self) => CallDefault((CWnd*)self);

	internal static unsafe void InvokeBaseFrameAction(CFrameWnd* self) => CallDefault((CWnd*)self);

	internal static unsafe void InvokeBaseComboBoxAction(CComboBox* self) => CallDefault((CWnd*)self);

	/// <summary>CToolBar::LoadToolBar: the bar's buttons would come from the resource (missing
	/// art: it keeps none); succeeds for a bar with a window.</summary>
	internal static unsafe int LoadToolBarResource(CToolBar* self, ushort nIDResource) => *(int*)((byte*)self + 32) != 0 ? 1 : 0;
}
