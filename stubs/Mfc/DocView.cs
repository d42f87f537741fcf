// Stand-in for MFC's document/view framework: runtime classes (IMPLEMENT_DYNCREATE's
// CRuntimeClass, AfxClassInit's class list, CArchive::ReadObject), the CDocument and CView base
// calls, window class registration, and a document template's work: a new document (its default
// title) and a view on it in a window of the stand-in's window table (in a frame window of its
// own, for a template with a frame class), the document's views (UpdateAllViews) and the frame a
// view is in.
using System;
using System.Collections.Generic;
using System.IO;

internal static unsafe class RuntimeClasses
{
	private static readonly List<IntPtr> s_factories = new List<IntPtr> { IntPtr.Zero };
	private static CRuntimeClass* s_first;

	/// <summary>A class's CRuntimeClass: name, factory (CreateObject), base class (the object size
	/// is not kept).</summary>
	internal static CRuntimeClass* Define(string name, int size, delegate*<CObject*> create, CRuntimeClass* baseClass)
	{
		var cls = (CRuntimeClass*)NativeHeap.Alloc(24);
		var text = (sbyte*)NativeHeap.Alloc((uint)name.Length + 1);
		for (int i = 0; i < name.Length; i++) text[i] = (sbyte)name[i];
		cls->m_lpszClassName = text;
		cls->m_pBaseClass = baseClass;
		if (create != null)
		{
			cls->m_nFactory = s_factories.Count;
			s_factories.Add((IntPtr)create);
		}
		return cls;
	}

	/// <summary>CRuntimeClass::CreateObject: null for a class that cannot be created.</summary>
	internal static CObject* CreateObject(CRuntimeClass* cls) => cls->m_nFactory == 0 ? null : ((delegate*<CObject*>)s_factories[cls->m_nFactory])();

	internal static bool IsDerivedFrom(CRuntimeClass* cls, CRuntimeClass* baseClass)
	{
		for (; cls != null; cls = cls->m_pBaseClass)
			if (cls == baseClass) return true;
		return false;
	}

	/// <summary>AfxClassInit: the class joins the module's list.</summary>
	internal static void Init(CRuntimeClass* cls)
	{
		cls->m_pNextClass = s_first;
		s_first = cls;
	}

	/// <summary>CRuntimeClass::Load: the class of the module's list with that name.</summary>
	internal static CRuntimeClass* Find(string name)
	{
		for (var cls = s_first; cls != null; cls = cls->m_pNextClass)
			if (WindowTable.Ansi(cls->m_lpszClassName) == name) return cls;
		return null;
	}
}

internal static unsafe class DocTemplates
{
	/// <summary>Each document's views (CDocument's view list).</summary>
	internal static readonly Dictionary<IntPtr, List<IntPtr>> Views = new Dictionary<IntPtr, List<IntPtr>>();

	/// <summary>CMultiDocTemplate::OpenDocumentFile(NULL): a new document of docClass, its default
	/// title, its OnNewDocument, a frame of frameClass, a child window of parent filling its client
	/// area, and a view of viewClass on the document in the frame.</summary>
	internal static CView* OpenNew(CRuntimeClass* docClass, CRuntimeClass* frameClass, CRuntimeClass* viewClass, int parent)
	{
		var document = (CDocument*)RuntimeClasses.CreateObject(docClass);
		SetDefaultTitle(document);
		var cls = WndClass.Of(document);
		if ((cls?.OnNewDocument != null ? cls.OnNewDocument(document) : Module1.OnNewDocumentBase(document)) == 0) return null;
		var frame = (CWnd*)RuntimeClasses.CreateObject(frameClass);
		int h = WndMap.CreateWindow(frame, parent, "MDIChild", "", 0x50000000u);
		if (h == 0) return null;
		Module1.FillParent(h);
		return CreateView(viewClass, document, h);
	}

	/// <summary>CDocTemplate::SetDefaultTitle: the template holds no document name (its resource
	/// string is missing), so a new document is titled "Untitled", through its class's SetTitle
	/// (else CDocument's).</summary>
	internal static void SetDefaultTitle(CDocument* document)
	{
		fixed (byte* title = System.Text.Encoding.ASCII.GetBytes("Untitled\0"))
		{
			var cls = WndClass.Of(document);
			if (cls?.SetTitle != null) cls.SetTitle(document, (sbyte*)title);
			else Module1.SetTitleBase(document, (sbyte*)title);
		}
	}

	/// <summary>CFrameWnd::CreateView and CView::OnInitialUpdate: the view joined to the document,
	/// its window made with the class and style its PreCreateWindow sets (+40, +32) filling the
	/// frame's client area (RecalcLayout), then the first update.</summary>
	internal static CView* CreateView(CRuntimeClass* viewClass, CDocument* document, int parent)
	{
		var view = (CView*)RuntimeClasses.CreateObject(viewClass);
		view->m_pDocument = document;
		if (!Views.TryGetValue((IntPtr)document, out var views)) Views[(IntPtr)document] = views = new List<IntPtr>();
		views.Add((IntPtr)view);
		var cls = WndClass.Of(view);
		var cs = (tagCREATESTRUCTA*)NativeHeap.Alloc((uint)sizeof(tagCREATESTRUCTA));
		*(int*)((byte*)cs + 12) = parent;
		*(uint*)((byte*)cs + 32) = 0x50000000u;
		int created = (cls?.PreCreateWindow != null ? cls.PreCreateWindow(view, cs) : Module1.PreCreateWindowBase(view, cs)) == 0 ? 0
			: WndMap.CreateWindow((CWnd*)view, parent, WindowTable.Ansi((sbyte*)*(int*)((byte*)cs + 40)), "", *(uint*)((byte*)cs + 32));
		NativeHeap.Free(cs);
		if (created == 0) return null;
		if (parent != 0) Module1.FillParent(created);
		if (cls?.OnInitialUpdate != null) cls.OnInitialUpdate(view);
		else Module1.InvalidateRect(view->m_hWnd, null, 1);
		return view;
	}
}

internal partial class Module1
{
	/// <summary>The window takes its parent's client area.</summary>
	internal static unsafe void FillParent(int hWnd)
	{
		tagRECT client;
		GetClientRect(GetParent(hWnd), &client);
		MoveWindow(hWnd, 0, 0, client.right, client.bottom, 1);
	}

	private static unsafe CRuntimeClass* s_documentClass;
	private static unsafe CRuntimeClass* s_viewClass;
	private static readonly Dictionary<string, IntPtr> s_wndClassNames = new Dictionary<string, IntPtr>();

	/// <summary>CDocument::GetThisClass.</summary>
	internal static unsafe CRuntimeClass* GetDocumentClass() => s_documentClass != null ? s_documentClass : (s_documentClass = RuntimeClasses.Define("CDocument", 76, null, null));

	/// <summary>CView::GetThisClass.</summary>
	internal static unsafe CRuntimeClass* GetViewClass() => s_viewClass != null ? s_viewClass : (s_viewClass = RuntimeClasses.Define("CView", 88, null, null));

	internal static unsafe void AfxClassInit(CRuntimeClass* pNewClass) => RuntimeClasses.Init(pNewClass);

	/// <summary>CArchive::ReadObject: a null tag (0) gives null; a new-class tag (0xFFFF), the
	/// schema, the class name's length and the name give an object of that class, which must be
	/// of the class asked for (its data follows through its Serialize, which the classes read
	/// this way leave to CObject's, reading nothing).</summary>
	internal static unsafe CObject* ReadObject(CArchive* ar, CRuntimeClass* pClassRefRequested)
	{
		ushort tag = 0, schema = 0, length = 0;
		ReadArchive(ar, &tag, 2);
		if (tag == 0) return null;
		if (tag != 0xFFFF) throw new InvalidDataException("archive: object reference " + tag);
		ReadArchive(ar, &schema, 2);
		ReadArchive(ar, &length, 2);
		var name = new sbyte[length + 1];
		fixed (sbyte* p = name)
		{
			ReadArchive(ar, p, length);
			var cls = RuntimeClasses.Find(WindowTable.Ansi(p));
			if (cls == null || !RuntimeClasses.IsDerivedFrom(cls, pClassRefRequested)) throw new InvalidDataException("archive: bad class " + WindowTable.Ansi(p));
			return RuntimeClasses.CreateObject(cls);
		}
	}

	/// <summary>CDocument::OnNewDocument: the new document is unmodified.</summary>
	internal static unsafe int OnNewDocumentBase(CDocument* document)
	{
		document->m_bModified = 0;
		return 1;
	}

	/// <summary>CDocument::SetTitle: the title (+32).</summary>
	internal static unsafe void SetTitleBase(CDocument* document, sbyte* lpszTitle) => AssignText((PackedHandle*)((byte*)document + 32), lpszTitle);

	/// <summary>CDocument::OnOpenDocument: the file must open for reading, else the failure is
	/// told and the result is FALSE; the document's Serialize then reads it (the image document
	/// leaves it to CObject's, reading nothing) and the document is unmodified.</summary>
	internal static unsafe int OnOpenDocumentBase(CDocument* document, sbyte* lpszPathName)
	{
		try
		{
			File.OpenRead(WindowTable.Ansi(lpszPathName)).Dispose();
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
		{
			MessageBoxLog.Answer("Failed to open document.", 0x30u);
			return 0;
		}
		document->m_bModified = 0;
		return 1;
	}

	/// <summary>CDocument::CanCloseFrame: the frame may close unless the document is modified and
	/// the user cancels when asked to save it.</summary>
	internal static unsafe int CanCloseFrameBase(CDocument* document, CFrameWnd* pFrame)
	{
		if (document->m_bModified == 0)
		{
			return 1;
		}
		return MessageBoxLog.Answer("Save changes to " + CStringData.Get((byte*)document + 32) + "?", 0x33u) == 2 ? 0 : 1;
	}

	/// <summary>CDocument::UpdateAllViews: each view of the document but the sender updates
	/// (its class's OnUpdate, else CView's).</summary>
	internal static unsafe void UpdateAllViews(CDocument* document, int pSender, int lHint, int pHint)
	{
		if (!DocTemplates.Views.TryGetValue((IntPtr)document, out var views)) return;
		foreach (IntPtr view in views.ToArray())
		{
			if ((int)view == pSender) continue;
			var cls = WndClass.Of((void*)view);
			if (cls?.OnUpdate != null) cls.OnUpdate((void*)view);
			else BaseOnUpdate((CView*)view);
		}
	}

	/// <summary>CObject::IsKindOf: the object's class (a CWnd the framework made for a handle
	/// has none) is pClass or derived from it.</summary>
	internal static unsafe int IsKindOfClass(CObject* pObject, CRuntimeClass* pClass)
	{
		var cls = WndClass.Of(pObject);
		return cls?.GetRuntimeClass != null && RuntimeClasses.IsDerivedFrom(cls.GetRuntimeClass(), pClass) ? 1 : 0;
	}

	/// <summary>CWnd::GetParentFrame: the nearest window above that is a child frame.</summary>
	internal static unsafe CFrameWnd* GetParentFrame(CWnd* self)
	{
		for (int h = (int)GetParent(self->m_hWnd); h != 0; h = (int)GetParent(h))
		{
			CWnd* wnd = WndMap.FromHandle(h);
			if (IsKindOfClass((CObject*)wnd, GetChildFrameRuntimeClass()) != 0) return (CFrameWnd*)wnd;
		}
		return null;
	}

	/// <summary>CView::PreCreateWindow: MFC's class for views when none is set; siblings clipped.</summary>
	internal static unsafe int PreCreateWindowBase(CView* view, tagCREATESTRUCTA* cs)
	{
		if (*(int*)((byte*)cs + 40) == 0)
		{
			*(int*)((byte*)cs + 40) = (int)AfxRegisterWndClass(0x0008u, null, null, null);
		}
		*(uint*)((byte*)cs + 32) |= 0x04000000u;
		return 1;
	}

	/// <summary>AfxRegisterWndClass: the class named, as MFC names it, by its style, cursor,
	/// background brush and icon; one name per set of attributes.</summary>
	internal static unsafe sbyte* AfxRegisterWndClass(uint nClassStyle, HICON__* hCursor, HBRUSH__* hbrBackground, HICON__* hIcon)
	{
		string name = string.Format("Afx:00400000:{0:x}:{1:x8}:{2:x8}:{3:x8}", nClassStyle, (int)hCursor, (int)hbrBackground, (int)hIcon);
		if (!s_wndClassNames.TryGetValue(name, out var text))
		{
			var p = (sbyte*)NativeHeap.Alloc((uint)name.Length + 1);
			for (int i = 0; i < name.Length; i++) p[i] = (sbyte)name[i];
			s_wndClassNames[name] = text = (IntPtr)p;
		}
		return (sbyte*)text;
	}

	internal static unsafe sbyte* AfxRegisterWndClass(uint nClassStyle, int hCursor, HBRUSH__* hbrBackground, HICON__* hIcon) => AfxRegisterWndClass(nClassStyle, (HICON__*)hCursor, hbrBackground, hIcon);
}
