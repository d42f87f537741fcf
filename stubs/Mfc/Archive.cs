// Stand-in for MFC's CFile and CArchive: a CFile over a real file, and an archive that writes to
// and reads from it (MFC's byte layout: CString lengths as a byte, or 0xFF and a word, or 0xFFFF
// and a dword).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>+4 is the file handle (an index into CFile's open streams).</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CFile { }

/// <summary>+0 the mode (1 = loading), +8 the file, +20 the file name (CString).</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
internal unsafe struct CArchive
{
	[FieldOffset(0)] internal int m_nMode;
	[FieldOffset(8)] private int pFile;
	internal CFile* m_pFile { get => (CFile*)pFile; set => pFile = (int)value; }
}

internal static unsafe class CFileStreams
{
	private static readonly List<FileStream> s_streams = new List<FileStream> { null };

	/// <summary>CFile::Open then CArchive's constructor: an archive for storing or loading.</summary>
	internal static CArchive* OpenArchive(string path, bool load)
	{
		var file = (CFile*)NativeHeap.Alloc(16);
		*(int*)((byte*)file + 4) = s_streams.Count;
		s_streams.Add(new FileStream(path, load ? FileMode.Open : FileMode.Create, load ? FileAccess.Read : FileAccess.ReadWrite));
		var ar = (CArchive*)NativeHeap.Alloc(48);
		ar->m_nMode = load ? 1 : 0;
		ar->m_pFile = file;
		CStringData.Set((byte*)ar + 20, path);
		return ar;
	}

	internal static FileStream Stream(CArchive* ar) => s_streams[*(int*)((byte*)ar->m_pFile + 4)];

	/// <summary>CArchive::Close and CFile::Close.</summary>
	internal static void Close(CArchive* ar)
	{
		int index = *(int*)((byte*)ar->m_pFile + 4);
		s_streams[index]?.Dispose();
		s_streams[index] = null;
		NativeHeap.Free(ar->m_pFile);
		CStringData.Release((byte*)ar + 20);
		NativeHeap.Free(ar);
	}
}

internal partial class Module1
{
	internal static unsafe void WriteArchive(CArchive* ar, void* lpBuf, uint nMax)
	{
		var bytes = new byte[nMax];
		if (nMax != 0) Marshal.Copy((IntPtr)lpBuf, bytes, 0, (int)nMax);
		CFileStreams.Stream(ar).Write(bytes, 0, bytes.Length);
	}

	internal static unsafe uint ReadArchive(CArchive* ar, void* lpBuf, uint nMax)
	{
		var bytes = new byte[nMax];
		int n = CFileStreams.Stream(ar).Read(bytes, 0, bytes.Length);
		if (n > 0) Marshal.Copy(bytes, 0, (IntPtr)lpBuf, n);
		return (uint)n;
	}

	internal static unsafe void AfxWriteStringLength(CArchive* ar, uint nLength, int bUnicode)
	{
		if (nLength < 0xFF)
		{
			byte b = (byte)nLength;
			WriteArchive(ar, &b, 1);
		}
		else if (nLength < 0xFFFE)
		{
			byte b = 0xFF;
			ushort w = (ushort)nLength;
			WriteArchive(ar, &b, 1);
			WriteArchive(ar, &w, 2);
		}
		else
		{
			byte b = 0xFF;
			ushort w = 0xFFFF;
			WriteArchive(ar, &b, 1);
			WriteArchive(ar, &w, 2);
			WriteArchive(ar, &nLength, 4);
		}
	}

	internal static unsafe uint AfxReadStringLength(CArchive* ar)
	{
		byte b = 0;
		ushort w = 0;
		uint d = 0;
		ReadArchive(ar, &b, 1);
		if (b < 0xFF) return b;
		ReadArchive(ar, &w, 2);
		if (w < 0xFFFF) return w;
		ReadArchive(ar, &d, 4);
		return d;
	}

	/// <summary>CString's operator&gt;&gt;: the length, then the bytes as new characters.</summary>
	internal static unsafe CArchive* ReadString(CArchive* ar, PackedHandle* str)
	{
		var text = new sbyte[AfxReadStringLength(ar)];
		fixed (sbyte* p = text)
		{
			ReadArchive(ar, p, (uint)text.Length);
			CStringData.Release(str);
			*(int*)str = (int)CStringData.Make(p, text.Length);
		}
		return ar;
	}
}
