// CDib's runtime class and constructor (src/Module1.Curve.cs holds its creation, class init and
// reading through CArchive), and the display filters the image document applies to its DIB
// (src/Module1.AppDocument.cs): each sets the DIB's 256 grey levels. The image view (src/Module1.ImageView.cs) renders
// the document's picture into the DIB's 8-bit rows (+8 width, +12 height, +16 the rows, bottom-up,
// each a multiple of 4 bytes) and copies it to the clipboard.
internal partial class Module1
{
	private static unsafe CRuntimeClass* s_dibClass;
	private static unsafe CRuntimeClass* s_objectClass;

	/// <summary>CObject::GetThisClass.</summary>
	internal static unsafe CRuntimeClass* GetObjectClass() => s_objectClass != null ? s_objectClass : (s_objectClass = RuntimeClasses.Define("CObject", 4, null, null));

	/// <summary>CDib's class: made by CreateDib, derived from CObject (GetDibBaseClass).</summary>
	internal static unsafe CRuntimeClass* GetDibClass() => s_dibClass != null ? s_dibClass : (s_dibClass = RuntimeClasses.Define("CDib", 84, &CreateDib, GetDibBaseClass()));

	/// <summary>CDib's constructor: an empty DIB whose +0 (where C++ keeps the vtable) names its
	/// class, with its colour table (+4, 256 RGBQUAD) the grey scale of no display filter, which
	/// a new image document starts with.</summary>
	internal static unsafe CDib* ConstructDib(CDib* dib)
	{
		*(int*)dib = (int)GetDibClass();
		*(int*)((byte*)dib + 4) = (int)@new(1024u);
		ApplyLinearFilter(dib);
		return dib;
	}

	/// <summary>Grey level i of the colour table.</summary>
	private static unsafe void SetDibGrey(CDib* dib, int i, double grey)
	{
		uint level = (uint)System.Math.Round(System.Math.Max(0, System.Math.Min(255, grey)));
		((uint*)*(int*)((byte*)dib + 4))[i] = level * 0x10101u;
	}

	/// <summary>No filter: the levels shown as they are, a linear grey scale.</summary>
	internal static unsafe void ApplyLinearFilter(CDib* dib)
	{
		for (int i = 0; i < 256; i++)
		{
			SetDibGrey(dib, i, i);
		}
	}

	/// <summary>Gamma: level i shows as 255 (i / 255)^gamma.</summary>
	internal static unsafe void ApplyGammaFilter(CDib* dib, double gamma)
	{
		for (int i = 0; i < 256; i++)
		{
			SetDibGrey(dib, i, 255 * System.Math.Pow(i / 255.0, gamma));
		}
	}

	/// <summary>A window of length levels from start, as the colour dialog's preview shows it: black
	/// up to the start, white from its end, a ramp between. The display level is the renderer's
	/// (the levels the DIB holds are already at it).</summary>
	internal static unsafe void ApplyWindowFilter(CDib* dib, short start, ushort length, short level)
	{
		int span = System.Math.Max(length - 1, 1);
		for (int i = 0; i < 256; i++)
		{
			SetDibGrey(dib, i, (i - start) * 255 / span);
		}
	}

	/// <summary>The DIB's rows made for a width and height (kept when the size is the same).</summary>
	internal static unsafe void CreateDibBits(CDib* dib, int width, int height)
	{
		if (*(int*)((byte*)dib + 16) != 0 && *(int*)((byte*)dib + 8) == width && *(int*)((byte*)dib + 12) == height)
		{
			return;
		}
		delete((void*)*(int*)((byte*)dib + 16));
		*(int*)((byte*)dib + 8) = width;
		*(int*)((byte*)dib + 12) = height;
		*(int*)((byte*)dib + 16) = (int)@new((uint)(((width + 3) & ~3) * height));
	}

	/// <summary>The picture's 16-bit pixels (the DIB's size, row by row from the top) as the
	/// DIB's grey levels at a display level: at level 8 a pixel shows its value, each level up
	/// doubles it and each level down halves it, and what passes 255 shows 255.</summary>
	internal static unsafe void RenderDib(CDib* dib, int pixels, short level)
	{
		int width = *(int*)((byte*)dib + 8);
		int height = *(int*)((byte*)dib + 12);
		byte* rows = (byte*)*(int*)((byte*)dib + 16);
		if (rows == null || pixels == 0)
		{
			return;
		}
		int stride = (width + 3) & ~3;
		for (int y = 0; y < height; y++)
		{
			ushort* source = (ushort*)pixels + y * width;
			byte* row = rows + (height - 1 - y) * stride;
			for (int x = 0; x < width; x++)
			{
				long value = level >= 8 ? (long)source[x] << (level - 8) : source[x] >> (8 - level);
				row[x] = (byte)System.Math.Min(255L, value);
			}
		}
	}

	/// <summary>The DIB as a packed DIB (CF_DIB) in global memory: its BITMAPINFOHEADER (8 bits a
	/// pixel), its 256 grey levels and its rows; null when it holds no image.</summary>
	internal static unsafe void* CreateDibHandle(CDib* dib)
	{
		int width = *(int*)((byte*)dib + 8);
		int height = *(int*)((byte*)dib + 12);
		byte* rows = (byte*)*(int*)((byte*)dib + 16);
		if (rows == null)
		{
			return null;
		}
		uint size = (uint)(((width + 3) & ~3) * height);
		byte* packed = (byte*)GlobalAlloc(66u, 40u + 1024u + size);
		WriteDibInfo(dib, packed);
		*(uint*)(packed + 20) = size;
		System.Buffer.MemoryCopy(rows, packed + 1064, size, size);
		return packed;
	}

	/// <summary>The DIB's BITMAPINFO (1064 bytes, zeroed): its BITMAPINFOHEADER (its size, 8 bits
	/// a pixel) and its 256 grey levels.</summary>
	private static unsafe void WriteDibInfo(CDib* dib, byte* info)
	{
		*(int*)info = 40;
		*(int*)(info + 4) = *(int*)((byte*)dib + 8);
		*(int*)(info + 8) = *(int*)((byte*)dib + 12);
		*(short*)(info + 12) = 1;
		*(short*)(info + 14) = 8;
		*(int*)(info + 32) = 256;
		System.Buffer.MemoryCopy((void*)*(int*)((byte*)dib + 4), info + 40, 1024, 1024);
	}
}
