// Stand-in for MFC's global state and helpers: the module state (the current app at +4), the
// handle maps for device contexts and GDI objects, resource lookup, worker threads and the
// exception helpers.
using System;
using System.Collections.Generic;

/// <summary>The threads AfxBeginThread started.</summary>
internal static class WinThreads
{
	internal static readonly List<System.Threading.Thread> Started = new List<System.Threading.Thread>();
}

internal partial class Module1
{
	private static unsafe AFX_MODULE_STATE* s_moduleState;
	private static readonly Dictionary<int, IntPtr> s_gdiObjects = new Dictionary<int, IntPtr>();

	internal static unsafe AFX_MODULE_STATE* AfxGetModuleState()
	{
		if (s_moduleState == null) s_moduleState = (AFX_MODULE_STATE*)NativeHeap.Alloc(64);
		return s_moduleState;
	}

	/// <summary>The resources are linked into the program itself: one instance handle.</summary>
	internal static unsafe HINSTANCE__* AfxFindResourceHandle(uint lpszName, int lpszType) => (HINSTANCE__*)0x400000;

	internal static unsafe HINSTANCE__* AfxFindResourceHandle(sbyte* lpszName, sbyte* lpszType) => (HINSTANCE__*)0x400000;

	/// <summary>CDC::FromHandle: a temporary CDC for the handle.</summary>
	internal static unsafe CDC* DeviceContextFromHandle(HDC__* hDC)
	{
		if (hDC == null) return null;
		var dc = (CDC*)NativeHeap.Alloc((uint)sizeof(CDC));
		AttachDC(dc, hDC);
		return dc;
	}

	/// <summary>CDC::Attach: the handle is the output DC.</summary>
	internal static unsafe int AttachDC(CDC* self, HDC__* hDC)
	{
		if (hDC == null) return 0;
		self->m_hDC = hDC;
		return 1;
	}

	/// <summary>CDC::SelectGdiObject: the object selected before.</summary>
	internal static unsafe CGdiObject* SelectObjectHandle(int hDC, void* h) => GdiObjectFromHandle((HBRUSH__*)SelectObject(hDC, h));

	/// <summary>CGdiObject::DeleteObject: the handle is deleted and the object left empty.</summary>
	internal static unsafe int DeleteGdiObject(CGdiObject* self)
	{
		if (self->m_hObject == null) return 0;
		s_gdiObjects.Remove((int)self->m_hObject);
		int result = DeleteObject(self->m_hObject);
		self->m_hObject = null;
		return result;
	}

	/// <summary>CGdiObject::FromHandle: the attached object, or a temporary one.</summary>
	internal static unsafe CGdiObject* GdiObjectFromHandle(HBRUSH__* h)
	{
		if (h == null) return null;
		if (!s_gdiObjects.TryGetValue((int)h, out var gdiObject))
		{
			var temporary = (CGdiObject*)NativeHeap.Alloc(8);
			temporary->m_hObject = h;
			s_gdiObjects[(int)h] = gdiObject = (IntPtr)temporary;
		}
		return (CGdiObject*)gdiObject;
	}

	internal static unsafe int AttachGdiObject(CGdiObject* self, void* hObject)
	{
		if (hObject == null) return 0;
		self->m_hObject = hObject;
		s_gdiObjects[(int)hObject] = (IntPtr)self;
		return 1;
	}

	/// <summary>AfxBeginThread: a worker thread running pfnThreadProc(pParam); it does not keep the
	/// process alive. The CWinThread keeps at +0 its index in WinThreads.Started.</summary>
	internal static unsafe CWinThread* AfxBeginThread(delegate*<void*, uint> pfnThreadProc, void* pParam)
	{
		IntPtr proc = (IntPtr)pfnThreadProc, param = (IntPtr)pParam;
		var thread = new System.Threading.Thread(() => ((delegate*<void*, uint>)proc)((void*)param)) { IsBackground = true };
		var winThread = (CWinThread*)NativeHeap.Alloc(64);
		lock (WinThreads.Started)
		{
			*(int*)winThread = WinThreads.Started.Count;
			WinThreads.Started.Add(thread);
		}
		thread.Start();
		return winThread;
	}

	/// <summary>AfxSocketInit: the runtime's sockets need no start-up; always succeeds.</summary>
	internal static int AfxSocketInit(int lpwsaData) => 1;

	internal static void AfxTryCleanup() { }

	internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

	/// <summary>AfxThrowInvalidArgException: a CInvalidArgException.</summary>
	internal static void AfxThrowInvalidArgException() => throw new ArgumentException("invalid argument");

	internal static void AfxThrowOleException(int sc) => throw new System.Runtime.InteropServices.COMException("OLE error", sc);

	internal static unsafe int strcpy_s(sbyte* dest, uint size, sbyte* src)
	{
		uint length = 0;
		while (src[length] != 0) length++;
		if (length >= size)
		{
			if (size > 0) dest[0] = 0;
			return 34;
		}
		for (uint i = 0; i <= length; i++) dest[i] = src[i];
		return 0;
	}

	internal static unsafe int strcat_s(sbyte* dest, uint size, sbyte* src)
	{
		uint start = 0;
		while (start < size && dest[start] != 0) start++;
		int error = start == size ? 22 : strcpy_s(dest + start, size - start, src);
		if (error != 0 && size > 0) dest[0] = 0;
		return error;
	}
}
