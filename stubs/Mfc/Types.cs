// Stand-in for the MFC classes the program names, as opaque blocks of their 32-bit size with the
// members the code names at their 32-bit offsets. Pointers and handles are 4-byte slots.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CObject { }

[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CWnd
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 116)]
internal unsafe struct CDialog
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CButton
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CComboBox
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CEdit
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 84)]
internal unsafe struct CScrollBar
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
}

/// <summary>m_bSaveAndValidate at +0, m_pDlgWnd at +4, m_hWndLastControl at +8.</summary>
[StructLayout(LayoutKind.Explicit, Size = 12)]
internal unsafe struct CDataExchange
{
	[FieldOffset(0)] internal int m_bSaveAndValidate;
	[FieldOffset(4)] private int dlgWnd;
	internal CWnd* m_pDlgWnd { get => (CWnd*)dlgWnd; set => dlgWnd = (int)value; }
	[FieldOffset(8)] private int lastControl;
	internal HWND__* m_hWndLastControl { get => (HWND__*)lastControl; set => lastControl = (int)value; }
}

/// <summary>Opaque: +0 is the index of the map in MessageMaps.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct AFX_MSGMAP { }

[StructLayout(LayoutKind.Explicit, Size = 64)]
internal unsafe struct AFX_MODULE_STATE
{
	[FieldOffset(4)] private int pApp;
	internal CWinApp* m_pCurrentWinApp { get => (CWinApp*)pApp; set => pApp = (int)value; }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct AFX_EXCEPTION_LINK { }

[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct CWinThread { }

[StructLayout(LayoutKind.Sequential, Size = 192)]
internal struct CWinApp { }

/// <summary>+0 the class name, +12 the factory (its index in RuntimeClasses), +16 the base class,
/// +20 the next class of the module's list.</summary>
[StructLayout(LayoutKind.Explicit, Size = 24)]
internal unsafe struct CRuntimeClass
{
	[FieldOffset(0)] private int className;
	internal sbyte* m_lpszClassName { get => (sbyte*)className; set => className = (int)value; }
	[FieldOffset(12)] internal int m_nFactory;
	[FieldOffset(16)] private int baseClass;
	internal CRuntimeClass* m_pBaseClass { get => (CRuntimeClass*)baseClass; set => baseClass = (int)value; }
	[FieldOffset(20)] private int nextClass;
	internal CRuntimeClass* m_pNextClass { get => (CRuntimeClass*)nextClass; set => nextClass = (int)value; }
}

/// <summary>+4 the output DC.</summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
internal unsafe struct CDC
{
	[FieldOffset(4)] private int hDC;
	internal HDC__* m_hDC { get => (HDC__*)hDC; set => hDC = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CGdiObject
{
	[FieldOffset(4)] private int hObject;
	internal void* m_hObject { get => (void*)hObject; set => hObject = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct CBrush
{
	[FieldOffset(4)] private int hObject;
	internal void* m_hObject { get => (void*)hObject; set => hObject = (int)value; }
}

[StructLayout(LayoutKind.Sequential)]
internal struct CRect
{
	internal int left;
	internal int top;
	internal int right;
	internal int bottom;
}

[StructLayout(LayoutKind.Sequential)]
internal struct CPoint
{
	internal int x;
	internal int y;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CDumpContext { }

[StructLayout(LayoutKind.Sequential)]
internal struct CSize
{
	internal int cx;
	internal int cy;
}

// GDI objects: +4 is the handle (m_hObject), as in CGdiObject.
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CBitmap { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CFont { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CPen { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CPalette { }

/// <summary>+4 is the menu handle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CMenu { }

// Windows: +32 is the window handle, as in CWnd; the program's classes derived from them have
// sizes of their own.
[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CFrameWnd { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CMDIChildWnd { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CMDIFrameWnd { }

/// <summary>+84 is the view's document (m_pDocument).</summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
internal unsafe struct CView
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
	[FieldOffset(84)] private int document;
	internal CDocument* m_pDocument { get => (CDocument*)document; set => document = (int)value; }
}

/// <summary>A CView that scrolls: its total size (+100), page (+108) and line (+116) in device
/// units.</summary>
[StructLayout(LayoutKind.Explicit, Size = 136)]
internal struct CScrollView
{
	[FieldOffset(100)] internal CSize m_totalDev;
	[FieldOffset(108)] internal CSize m_pageDev;
	[FieldOffset(116)] internal CSize m_lineDev;
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CListBox { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CProgressCtrl { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CSliderCtrl { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CTabCtrl { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CToolBarCtrl { }

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CToolBar { }

/// <summary>+32 the title (CString), +72 the modified flag.</summary>
[StructLayout(LayoutKind.Explicit, Size = 76)]
internal struct CDocument
{
	[FieldOffset(72)] internal int m_bModified;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CPrintInfo { }

// Arrays: +4 the elements, +8 the size, +12 the allocated size, +16 the growth.
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct CStringArray { }

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct CWordArray { }

/// <summary>+4 is the socket handle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CAsyncSocket { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CSocket { }
