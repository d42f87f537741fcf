using System.Runtime.InteropServices;

// In-memory pictures of the program: a pixel buffer of xSize * ySize pixels, 16-bit (CMemPict)
// or 32-bit (CMemPict32). Offsets are those of the 32-bit layout: GetMemPictSize reads the sizes
// at +12/+14 and GetPictureBuffer reads the buffer at +20.
[StructLayout(LayoutKind.Explicit, Size = 24)]
internal unsafe struct CMemPict
{
	[FieldOffset(12)] internal short xSize;
	[FieldOffset(14)] internal short ySize;
	[FieldOffset(16)] internal short format;
	[FieldOffset(20)] private int ptrSlot;
	internal ushort* ptr { get => (ushort*)ptrSlot; set => ptrSlot = (int)value; }
}

[StructLayout(LayoutKind.Explicit, Size = 24)]
internal unsafe struct CMemPict32
{
	[FieldOffset(12)] internal short xSize;
	[FieldOffset(14)] internal short ySize;
	[FieldOffset(16)] internal short format;
	[FieldOffset(20)] private int ptrSlot;
	internal int* ptr { get => (int*)ptrSlot; set => ptrSlot = (int)value; }
}
