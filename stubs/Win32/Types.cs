// Stand-in for the Win32 structures and handle types the program names. Handles are small
// numbers issued by the window stand-in; a handle type is an opaque struct behind a pointer.
using System.Runtime.InteropServices;

internal struct HWND__ { }
internal struct HDC__ { }
internal struct HICON__ { }
internal struct HBRUSH__ { }
internal struct HFONT__ { }
internal struct HMENU__ { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }

[StructLayout(LayoutKind.Sequential)]
internal struct tagRECT
{
	internal int left;
	internal int top;
	internal int right;
	internal int bottom;
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagPOINT
{
	internal int x;
	internal int y;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION { }
