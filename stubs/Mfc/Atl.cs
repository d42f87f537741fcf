// Stand-in for the ATL/MFC string and COM value classes the program names: CString (a 4-byte
// pointer to its characters, with a header before them: length at -12, allocated length at -8,
// references at -4), CComBSTR (a BSTR with its byte length before it), CComVariant, and the
// oleaut32 calls on them.
global using PackedHandle = ATL.PackedHandle;
global using TextBuffer = ATL.TextBuffer;
using System;
using System.Runtime.InteropServices;


namespace ATL
{
	/// <summary>CString.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct PackedHandle { }

	/// <summary>CString, where the code reads its buffer.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct TextBuffer { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CComBSTR { }

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct CComVariant { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct CFileTimeSpan { }

	/// <summary>A time_t (64-bit).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct CTime { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IAtlStringMgr { }

	/// <summary>A kernel handle.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CHandle { }

	/// <summary>A registry key: +0 the HKEY, +4 the transaction.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct CRegKey { }

	/// <summary>A critical section (a CRITICAL_SECTION, 24 bytes).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct CComCriticalSection { }

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	internal struct CAtlReleaseManagedClassFactories { }
}

internal static unsafe class CStringData
{
	/// <summary>New character data holding text, one reference.</summary>
	internal static sbyte* Make(sbyte* text, int length)
	{
		var block = (byte*)NativeHeap.Alloc((uint)length + 17);
		*(int*)(block + 4) = length;
		*(int*)(block + 8) = length;
		*(int*)(block + 12) = 1;
		var data = (sbyte*)(block + 16);
		for (int i = 0; i < length; i++) data[i] = text[i];
		return data;
	}

	internal static sbyte* Make(string text)
	{
		var bytes = System.Text.Encoding.Default.GetBytes(text);
		fixed (byte* b = bytes) return Make((sbyte*)b, bytes.Length);
	}

	internal static int Length(void* slot) => *(int*)slot == 0 ? 0 : *(int*)(*(int*)slot - 12);

	internal static string Get(void* slot) => *(int*)slot == 0 ? "" : new string((sbyte*)*(int*)slot, 0, Length(slot), System.Text.Encoding.Default);

	internal static void Release(void* slot)
	{
		int data = *(int*)slot;
		if (data != 0 && --*(int*)(data - 4) == 0) NativeHeap.Free((void*)(data - 16));
		*(int*)slot = 0;
	}

	internal static void Set(void* slot, string text)
	{
		Release(slot);
		*(int*)slot = (int)Make(text);
	}
}

internal partial class Module1
{
	/// <summary>CString copy constructor: the characters are shared and counted.</summary>
	internal static unsafe void ConstructHandle(PackedHandle* dest, PackedHandle* src)
	{
		int data = *(int*)src;
		if (data != 0) ++*(int*)(data - 4);
		*(int*)dest = data;
	}

	internal static unsafe void CopyValue(PackedHandle* dest, PackedHandle* src) => ConstructHandle(dest, src);

	/// <summary>CString default constructor: empty.</summary>
	internal static unsafe void CopyValue(PackedHandle* dest) => *(int*)dest = 0;

	private static unsafe ATL.IAtlStringMgr* s_stringManager;

	/// <summary>The string manager of CString's characters (the native heap), one for the module.</summary>
	internal static unsafe ATL.IAtlStringMgr* AfxGetStringManager()
	{
		if (s_stringManager == null) s_stringManager = (ATL.IAtlStringMgr*)NativeHeap.Alloc(4);
		return s_stringManager;
	}

	internal static unsafe void DestroyHandle(PackedHandle* str) => CStringData.Release(str);

	/// <summary>CString::AppendChar.</summary>
	internal static unsafe void AppendChar(PackedHandle* str, sbyte ch) => CStringData.Set(str, CStringData.Get(str) + (char)(byte)ch);

	/// <summary>CString::operator=.</summary>
	internal static unsafe void AssignString(TextBuffer* dest, TextBuffer* src)
	{
		if (*(int*)dest == *(int*)src) return;
		CStringData.Release(dest);
		ConstructHandle((PackedHandle*)dest, (PackedHandle*)src);
	}

	internal static unsafe void EmptyText(TextBuffer* str) => CStringData.Release(str);

	/// <summary>CString::operator=(LPCSTR): new characters holding a copy of psz.</summary>
	internal static unsafe void AssignText(PackedHandle* str, sbyte* psz)
	{
		int length = 0;
		while (psz[length] != 0) length++;
		sbyte* data = CStringData.Make(psz, length);
		CStringData.Release(str);
		*(int*)str = (int)data;
	}

	/// <summary>CString::Compare (strcmp): below, at or above zero as the string sorts before,
	/// with or after psz.</summary>
	internal static unsafe int CompareText(PackedHandle* str, sbyte* psz)
	{
		byte empty = 0;
		byte* text = *(int*)str == 0 ? &empty : (byte*)*(int*)str, other = (byte*)psz;
		while (*text != 0 && *text == *other) { text++; other++; }
		return *text - *other;
	}

	internal static unsafe void AssignText(PackedHandle* dest, PackedHandle* src) => AssignString((TextBuffer*)dest, (TextBuffer*)src);

	internal static unsafe int GetTextLength(TextBuffer* str) => CStringData.Length(str);

	internal static unsafe sbyte* GetTextData(TextBuffer* str) => (sbyte*)*(int*)str;

	/// <summary>The characters, zero-terminated; an empty string gives "".</summary>
	internal static unsafe sbyte* GetBuffer(TextBuffer* str)
	{
		if (*(int*)str == 0) *(int*)str = (int)CStringData.Make(null, 0);
		return (sbyte*)*(int*)str;
	}

	internal static unsafe char* SysAllocStringByteLen(int psz, uint len)
	{
		var block = (byte*)NativeHeap.Alloc(len + 6);
		*(uint*)block = len;
		if (psz != 0)
		{
			for (uint i = 0; i < len; i++) block[4 + i] = ((byte*)psz)[i];
		}
		return (char*)(block + 4);
	}

	internal static unsafe uint SysStringByteLen(uint bstr) => bstr == 0 ? 0 : *(uint*)(bstr - 4);

	internal static unsafe void SysFreeString(char* bstr)
	{
		if (bstr != null) NativeHeap.Free((byte*)bstr - 4);
	}

	/// <summary>Copies the value; a BSTR (VT_BSTR 8) is copied too. The target's BSTR is freed.</summary>
	internal static unsafe int VariantCopy(tagVARIANT* pvargDest, tagVARIANT* pvargSrc)
	{
		if (pvargDest == pvargSrc) return 0;
		if (*(short*)pvargDest == 8) SysFreeString((char*)*(int*)((byte*)pvargDest + 8));
		*(long*)pvargDest = *(long*)pvargSrc;
		*(long*)((byte*)pvargDest + 8) = *(long*)((byte*)pvargSrc + 8);
		if (*(short*)pvargSrc == 8)
		{
			uint bstr = (uint)*(int*)((byte*)pvargSrc + 8);
			*(int*)((byte*)pvargDest + 8) = bstr == 0 ? 0 : (int)SysAllocStringByteLen((int)bstr, SysStringByteLen(bstr));
		}
		return 0;
	}
}

/// <summary>CTempBuffer&lt;char, 128&gt;: the pointer, then 128 bytes of inline storage.</summary>
[StructLayout(LayoutKind.Sequential, Size = 136)]
internal struct NarrowStringBuffer { }

/// <summary>CTempBuffer&lt;wchar_t, 128&gt;.</summary>
[StructLayout(LayoutKind.Sequential, Size = 136)]
internal struct WideStringBuffer { }

/// <summary>A char[512] buffer.</summary>
[StructLayout(LayoutKind.Sequential, Size = 512)]
internal struct CharBuffer { }
