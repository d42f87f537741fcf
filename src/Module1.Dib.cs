// CDib's runtime class and constructor (src/Module1.3.cs holds its creation, class init and
// reading through CArchive), and the display filters the image document applies to its DIB
// (src/Module1.8.cs): each sets the DIB's 256 grey levels.
internal partial class Module1
{
	private static unsafe CRuntimeClass* s_dibClass;
	private static unsafe CRuntimeClass* s_objectClass;

	/// <summary>CObject::GetThisClass.</summary>
	internal static unsafe CRuntimeClass* jfo() => s_objectClass != null ? s_objectClass : (s_objectClass = RuntimeClasses.Define("CObject", 4, null, null));

	/// <summary>CDib's class: made by CreateDib, derived from CObject (GetDibRuntimeClass).</summary>
	internal static unsafe CRuntimeClass* fhm() => s_dibClass != null ? s_dibClass : (s_dibClass = RuntimeClasses.Define("CDib", 84, &CreateDib, GetDibRuntimeClass()));

	/// <summary>CDib's constructor: an empty DIB whose +0 (where C++ keeps the vtable) names its
	/// class, with its colour table (+4, 256 RGBQUAD) all black.</summary>
	internal static unsafe CDib* fhq(CDib* dib)
	{
		*(int*)dib = (int)fhm();
		*(int*)((byte*)dib + 4) = (int)@new(1024u);
		return dib;
	}

	/// <summary>Grey level i of the colour table.</summary>
	private static unsafe void SetDibGrey(CDib* dib, int i, double grey)
	{
		uint level = (uint)System.Math.Round(System.Math.Max(0, System.Math.Min(255, grey)));
		((uint*)*(int*)((byte*)dib + 4))[i] = level * 0x10101u;
	}

	/// <summary>No filter: the levels shown as they are, a linear grey scale.</summary>
	internal static unsafe void fim(CDib* dib)
	{
		for (int i = 0; i < 256; i++)
		{
			SetDibGrey(dib, i, i);
		}
	}

	/// <summary>Gamma: level i shows as 255 (i / 255)^gamma.</summary>
	internal static unsafe void fip(CDib* dib, double gamma)
	{
		for (int i = 0; i < 256; i++)
		{
			SetDibGrey(dib, i, 255 * System.Math.Pow(i / 255.0, gamma));
		}
	}

	/// <summary>A window of length levels from start, as the colour dialog's preview shows it: black
	/// up to the start, white from its end, a ramp between. The display level is the renderer's
	/// (the levels the DIB holds are already at it).</summary>
	internal static unsafe void fit(CDib* dib, short start, ushort length, short level)
	{
		int span = System.Math.Max(length - 1, 1);
		for (int i = 0; i < 256; i++)
		{
			SetDibGrey(dib, i, (i - start) * 255 / span);
		}
	}
}
