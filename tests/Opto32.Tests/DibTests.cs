/*
 * Tests run archive writes and reads through hand-built CArchive objects. Each archive's file
 * carries an index into CFileStreams.Streams, so native reads and writes reach a .NET FileStream.
 * The calibration tests reuse Archive.
 */
using System;
using System.IO;
using Xunit;

namespace Opto32.Tests
{
	public unsafe class DibTests
	{
		/// <summary>An archive (mode 1 loading, 0 storing) on the file the stream has open.</summary>
		internal static CArchive* Archive(FileStream stream, int mode)
		{
			var ar = (CArchive*)Module1.@new((uint)sizeof(CArchive));
			ar->m_nMode = mode;
			ar->m_pFile = (CFile*)Module1.@new(16u);
			*(int*)((byte*)ar->m_pFile + 4) = CFileStreams.Streams.Count;
			CFileStreams.Streams.Add(stream);
			return ar;
		}

		[Fact]
		public void TiffTagsLandAsTwelveBytesEachThroughTheArchive()
		{
			string path = Path.GetTempFileName();
			try
			{
				byte* tags = stackalloc byte[24];
				// WriteTiffTag returns the next 12-byte slot; each tag lands as little-endian tag,
				// type, count and value.
				var next = Module1.WriteTiffTag(null, (TIFF_TAG*)tags, 256, 3, 1, 1024);
				Assert.True(next == (TIFF_TAG*)(tags + 12));
				Module1.WriteTiffTag(null, next, 273, 4, 2, 0x01020304);
				using (var stream = new FileStream(path, FileMode.Create))
				{
					Module1.WriteArchive(Archive(stream, 0), tags, 24);
				}
				Assert.Equal(new byte[] { 0, 1, 3, 0, 1, 0, 0, 0, 0, 4, 0, 0, 17, 1, 4, 0, 2, 0, 0, 0, 4, 3, 2, 1 }, File.ReadAllBytes(path));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void DibIsReadFromAnArchiveByItsClassName()
		{
			string path = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(path, new byte[] { 0xFF, 0xFF, 1, 0, 4, 0, (byte)'C', (byte)'D', (byte)'i', (byte)'b', 0, 0 });
				Module1.InitDibClass();
				using (var stream = new FileStream(path, FileMode.Open))
				{
					CArchive* ar = Archive(stream, 1);
					CDib* dib, none;
					// InitDibClass registers the class before the first read, which returns the
					// archive and a CDib of that class; the second read, on the rest of the file,
					// gives null.
					Assert.True(Module1.ReadDib(ar, &dib) == ar);
					Assert.True(dib != null && *(int*)dib == (int)Module1.GetDibClass());
					Module1.ReadDib(ar, &none);
					Assert.True(none == null);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
