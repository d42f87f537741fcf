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

[StructLayout(LayoutKind.Sequential)]
internal struct tagSIZE
{
	internal int cx;
	internal int cy;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION { }

/// <summary>CREATESTRUCT (48 bytes): +32 style, +40 lpszClass.</summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct tagCREATESTRUCTA { }

/// <summary>MSG (28 bytes): +0 hwnd, +4 message, +8 wParam, +12 lParam, +16 time, +20 pt.</summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct tagMSG { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct tagPALETTEENTRY { }
