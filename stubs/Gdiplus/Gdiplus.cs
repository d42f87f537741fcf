// Stand-in for GDI+ (gdiplus.dll's flat API and the C++ wrapper classes' layouts, 32-bit): its
// objects are handles to System.Drawing objects (a graphics, an image, a string format), and the
// calls the program makes hand on to them; its memory is the native heap.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gdiplus
{
	internal enum Status
	{
		Ok = 0,
		InvalidParameter = 2,
	}

	internal struct GpGraphics { }
	internal struct GpImage { }
	internal struct GpPath { }
	internal struct GpStringFormat { }

	/// <summary>+0 the native graphics, +4 the last status.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct Graphics { }

	/// <summary>+0 the vtable, +4 the native image, +8 the last status, +12 the load status.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct Image { }

	/// <summary>+0 the native path, +4 the last status.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct GraphicsPath { }

	/// <summary>+0 the native format, +4 the last error.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct StringFormat { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct Point { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct PointF { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct Size { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct SizeF { }
}

/// <summary>GDI+'s objects: a handle for each System.Drawing object.</summary>
internal static class GdiplusObjects
{
	private static readonly Dictionary<int, object> s_objects = new Dictionary<int, object>();
	private static int s_next = 0x30000;

	internal static int Add(object value)
	{
		lock (s_objects)
		{
			s_objects[s_next += 4] = value;
			return s_next;
		}
	}

	internal static T Get<T>(int handle) where T : class
	{
		lock (s_objects) return s_objects.TryGetValue(handle, out var value) ? value as T : null;
	}

	internal static object Remove(int handle)
	{
		lock (s_objects)
		{
			s_objects.TryGetValue(handle, out var value);
			s_objects.Remove(handle);
			return value;
		}
	}
}

internal partial class Module1
{
	internal static unsafe void* GdipAlloc(uint size) => NativeHeap.Alloc(size);

	internal static unsafe void GdipFree(void* ptr) => NativeHeap.Free(ptr);

	/// <summary>A copy of the string format, its handle in *newFormat.</summary>
	internal static unsafe Gdiplus.Status GdipCloneStringFormat(Gdiplus.GpStringFormat* format, Gdiplus.GpStringFormat** newFormat)
	{
		var value = GdiplusObjects.Get<System.Drawing.StringFormat>((int)format);
		if (value == null || newFormat == null) return Gdiplus.Status.InvalidParameter;
		*(int*)newFormat = GdiplusObjects.Add(value.Clone());
		return Gdiplus.Status.Ok;
	}

	internal static unsafe Gdiplus.Status GdipDeleteGraphics(Gdiplus.GpGraphics* graphics)
	{
		if (!(GdiplusObjects.Remove((int)graphics) is System.Drawing.Graphics value)) return Gdiplus.Status.InvalidParameter;
		value.Dispose();
		return Gdiplus.Status.Ok;
	}

	/// <summary>The image drawn into the rectangle.</summary>
	internal static unsafe Gdiplus.Status GdipDrawImageRectI(Gdiplus.GpGraphics* graphics, Gdiplus.GpImage* image, int x, int y, int width, int height)
	{
		var target = GdiplusObjects.Get<System.Drawing.Graphics>((int)graphics);
		var source = GdiplusObjects.Get<System.Drawing.Image>((int)image);
		if (target == null || source == null) return Gdiplus.Status.InvalidParameter;
		target.DrawImage(source, x, y, width, height);
		return Gdiplus.Status.Ok;
	}

	/// <summary>GDI+ holds nothing to release.</summary>
	internal static void GdiplusShutdown(uint token)
	{
	}
}
