// Stand-in for MFC's document/view plumbing: runtime classes (CRuntimeClass, AfxClassInit,
// CArchive::ReadObject), CDocument and CView as base classes, window-class registration,
// CView::PreCreateWindow, and a view's window made for its document (CView::Create, then the
// WM_INITIALUPDATE that CFrameWnd::InitialUpdateFrame sends).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>A class's runtime information. Its 24-byte native block keeps +4 the object size,
/// +8 the schema, +12 the index of this entry and +16 the base class.</summary>
internal sealed unsafe class RuntimeClass
{
	private static readonly List<RuntimeClass> s_classes = new List<RuntimeClass>();
	internal readonly string Name;
	internal readonly CRuntimeClass* Native;
	internal readonly delegate*<CObject*> CreateObject;
	/// <summary>Set by AfxClassInit: the class can be read from an archive by its name.</summary>
	internal bool Registered;

	internal RuntimeClass(string name, uint size, delegate*<CObject*> createObject, CRuntimeClass* baseClass)
	{
		Name = name;
		CreateObject = createObject;
		Native = (CRuntimeClass*)NativeHeap.Alloc(24);
		*(uint*)((byte*)Native + 4) = size;
		*(ushort*)((byte*)Native + 8) = 0xFFFF;
		*(int*)((byte*)Native + 12) = s_classes.Count;
		*(int*)((byte*)Native + 16) = (int)baseClass;
		s_classes.Add(this);
	}

	internal static RuntimeClass Of(CRuntimeClass* c) => s_classes[*(int*)((byte*)c + 12)];

	internal static RuntimeClass Find(string name) => s_classes.Find(c => c.Registered && c.Name == name);

	internal bool IsDerivedFrom(CRuntimeClass* c)
	{
		for (CRuntimeClass* p = Native; p != null; p = (CRuntimeClass*)*(int*)((byte*)p + 16))
		{
			if (p == c) return true;
		}
		return false;
	}
}

internal static unsafe class DocViews
{
	internal static readonly RuntimeClass Document = new RuntimeClass("CDocument", 76, null, null);
	internal static readonly RuntimeClass View = new RuntimeClass("CView", 88, null, null);

	/// <summary>CView::Create for a document: the view joins it (+84), its class's
	/// PreCreateWindow fills the CREATESTRUCT (+12 parent, +32 style, +40 class name), the window
	/// is made and attached, then WM_CREATE and WM_INITIALUPDATE. Returns the window, or 0 when
	/// PreCreateWindow refuses.</summary>
	internal static int CreateView(CView* view, CDocument* document, CWnd* parent)
	{
		*(int*)((byte*)view + 84) = (int)document;
		var cs = (tagCREATESTRUCTA*)NativeHeap.Alloc(48);
		*(int*)((byte*)cs + 12) = parent == null ? 0 : (int)parent->m_hWnd;
		*(uint*)((byte*)cs + 32) = 0x50000000u;
		var cls = WndClass.Of(view);
		int handle = 0;
		if (cls?.PreCreateWindow == null || cls.PreCreateWindow(view, cs) != 0)
		{
			var w = WindowTable.Create(*(int*)((byte*)cs + 12), 0xE900, WindowTable.Ansi((sbyte*)*(int*)((byte*)cs + 40)), "", *(uint*)((byte*)cs + 32));
			WndMap.Attach((CWnd*)view, handle = w.Handle);
			WindowTable.Send(handle, 0x0001, 0, (IntPtr)cs);
			WindowTable.Send(handle, 0x0364, 0, IntPtr.Zero);
		}
		NativeHeap.Free(cs);
		return handle;
	}
}

internal partial class Module1
{
	private static readonly Dictionary<string, IntPtr> s_wndClassNames = new Dictionary<string, IntPtr>();

	/// <summary>RUNTIME_CLASS(CDocument).</summary>
	internal static unsafe CRuntimeClass* jgr() => DocViews.Document.Native;

	/// <summary>RUNTIME_CLASS(CView).</summary>
	internal static unsafe CRuntimeClass* jhc() => DocViews.View.Native;

	internal static unsafe void AfxClassInit(CRuntimeClass* pNewClass) => RuntimeClass.Of(pNewClass).Registered = true;

	/// <summary>CDocument::IsModified.</summary>
	internal static unsafe int jgo(CDocument* document) => GetModifiedFlag(document);

	/// <summary>CArchive::ReadObject: a null tag (0) gives null; a new-class tag (0xFFFF, schema,
	/// name length, name) names a class AfxClassInit registered, which must be the requested one
	/// or derive from it, and an object of it is made.</summary>
	internal static unsafe CObject* jfn(CArchive* ar, CRuntimeClass* pClassRefRequested)
	{
		var reader = new BinaryReader(CFileStreams.Stream(ar));
		ushort tag = reader.ReadUInt16();
		if (tag == 0)
		{
			return null;
		}
		if (tag != 0xFFFF)
		{
			throw new InvalidDataException("archive: unknown object tag " + tag);
		}
		reader.ReadUInt16();
		string name = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadUInt16()));
		RuntimeClass cls = RuntimeClass.Find(name);
		if (cls == null || cls.CreateObject == null || (pClassRefRequested != null && !cls.IsDerivedFrom(pClassRefRequested)))
		{
			throw new InvalidDataException("archive: class " + name + " cannot be read here");
		}
		return cls.CreateObject();
	}

	/// <summary>A window class for these styles, cursor, brush and icon: its name, kept.</summary>
	internal static unsafe sbyte* AfxRegisterWndClass(uint nClassStyle, HICON__* hCursor, HBRUSH__* hbrBackground, HICON__* hIcon)
	{
		string name = string.Format("Afx:400000:{0:x}:{1:x}:{2:x}:{3:x}", nClassStyle, (int)hCursor, (int)hbrBackground, (int)hIcon);
		if (!s_wndClassNames.TryGetValue(name, out IntPtr text))
		{
			s_wndClassNames[name] = text = (IntPtr)CStringData.Make(name);
		}
		return (sbyte*)text;
	}

	internal static unsafe sbyte* AfxRegisterWndClass(uint nClassStyle, int hCursor, HBRUSH__* hbrBackground, HICON__* hIcon) => AfxRegisterWndClass(nClassStyle, (HICON__*)hCursor, hbrBackground, hIcon);

	/// <summary>CView::PreCreateWindow: a view without a class gets the framework's; a border
	/// (WS_BORDER) becomes the client edge (WS_EX_CLIENTEDGE).</summary>
	internal static unsafe int jgx(CView* view, tagCREATESTRUCTA* cs)
	{
		if (*(int*)((byte*)cs + 40) == 0)
		{
			*(int*)((byte*)cs + 40) = (int)AfxRegisterWndClass(0x000Bu, 0, null, null);
		}
		if ((*(uint*)((byte*)cs + 32) & 0x00800000u) != 0)
		{
			*(uint*)((byte*)cs + 44) |= 0x00000200u;
			*(uint*)((byte*)cs + 32) &= ~0x00800000u;
		}
		return 1;
	}
}
