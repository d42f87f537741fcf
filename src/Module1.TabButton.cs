// The tab button's message map and bitmaps (CSXButton of src/Module1.SweepUnitData.cs).
internal partial class Module1
{
	private static unsafe AFX_MSGMAP* s_tabButtonMap;

	/// <summary>The button draws itself; its map routes nothing the code handles.</summary>
	internal static unsafe AFX_MSGMAP* GetTabButtonThisMessageMap()
	{
		if (s_tabButtonMap == null)
		{
			s_tabButtonMap = MessageMaps.Build();
		}
		return s_tabButtonMap;
	}

	/// <summary>
	/// Takes the bitmap resource nID (+116) of nWidth x nHeight (+124/+128) and, with bUseMask, a
	/// monochrome mask of its crTransparentMask pixels (+120); the button repaints. The art is a
	/// blank placeholder.
	/// </summary>
	internal static unsafe int LoadButtonBitmaps(CSXButton* button, uint nID, int nWidth, int nHeight, uint crTransparentMask, int bUseMask)
	{
		void* bitmap = LoadBitmapA(AfxFindResourceHandle((ushort)nID, 2), nID);
		if (bitmap == null)
		{
			return 0;
		}
		*(int*)((nint)button + 116) = (int)bitmap;
		*(int*)((nint)button + 120) = bUseMask != 0 ? (int)CreateBitmap(nWidth, nHeight, 1u, 1u, null) : 0;
		*(int*)((nint)button + 124) = nWidth;
		*(int*)((nint)button + 128) = nHeight;
		InvalidateButton(button);
		return 1;
	}
}
