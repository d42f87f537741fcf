// Stand-in for MFC's CFile and CArchive: a CFile over a real file, and an archive that writes to
// it (MFC's byte layout: CString lengths as a byte, or 0xFF and a word, or 0xFFFF and a dword)
// and reads from it (CArchive::ReadObject, stubs/Mfc/DocView.cs); its errors as CArchiveException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>CArchiveException: m_cause is one of MFC's causes (3 is endOfFile).</summary>
internal sealed class CArchiveException : Exception
{
	internal const int endOfFile = 3;
	internal readonly int m_cause;

	internal CArchiveException(int cause) : base("archive exception " + cause) => m_cause = cause;
}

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
	/// <summary>The open files; a CFile keeps its index at +4.</summary>
	internal static readonly List<FileStream> Streams = new List<FileStream> { null };

	internal static FileStream Stream(CArchive* ar) => Streams[*(int*)((byte*)ar->m_pFile + 4)];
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
		int count = CFileStreams.Stream(ar).Read(bytes, 0, bytes.Length);
		if (count > 0) Marshal.Copy(bytes, 0, (IntPtr)lpBuf, count);
		return (uint)count;
	}

	internal static unsafe void AfxThrowArchiveException(int cause, int lpszArchiveName) => throw new CArchiveException(cause);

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
}
