// The colour dialog's range, labels, palette and preview, and the colour label's class, blinking
// and colours (src/Module1.CalibrationDlg.cs holds the rest of both).
internal partial class Module1
{
	internal static readonly unsafe WndClass ColorStaticClass = new WndClass("CColorStaticST")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CColorStaticST*, AFX_MSGMAP*>)&GetColorStaticMessageMap,
	};

	private static unsafe AFX_MSGMAP* s_colorStaticMap;

	internal static unsafe AFX_MSGMAP* GetColorStaticThisMessageMap()
	{
		if (s_colorStaticMap == null)
		{
			s_colorStaticMap = MessageMaps.Build(
				MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<CColorStaticST*, uint, void>)&OnColorStaticTimer),
				MsgMapEntry.CtlColor((delegate*<void*, CDC*, uint, HBRUSH__*>)(delegate*<CColorStaticST*, CDC*, uint, HBRUSH__*>)&OnColorStaticCtlColor),
				MsgMapEntry.Message0(0x0002, (delegate*<void*, void>)(delegate*<CColorStaticST*, void>)&OnDestroyColorStatic));
		}
		return s_colorStaticMap;
	}

	/// <summary>Each tick of the blink timer (+84) switches the phase of the text (+120) and of
	/// the background (+124) that blink (+112, +116), and repaints the label.</summary>
	internal static unsafe void OnColorStaticTimer(CColorStaticST* self, uint nIDEvent)
	{
		if (nIDEvent == (uint)*(int*)((nint)self + 84))
		{
			if (*(int*)((nint)self + 112) == 1)
			{
				*(int*)((nint)self + 120) ^= 1;
			}
			if (*(int*)((nint)self + 116) == 1)
			{
				*(int*)((nint)self + 124) ^= 1;
			}
			InvalidateRect(*(int*)((nint)self + 32), 0, 1);
		}
		CallDefault((CWnd*)self);
	}

	/// <summary>The label paints with its text colour (+88), or the blink colour of the phase
	/// (+92, +96), on its background brush (+128), or the blink brush of the phase (+136, +144).</summary>
	internal static unsafe HBRUSH__* OnColorStaticCtlColor(CColorStaticST* self, CDC* pDC, uint nCtlColor)
	{
		int phase = *(int*)((nint)self + 120);
		int text = *(int*)((nint)self + 112) != 1 ? 88 : phase == 0 ? 92 : 96;
		SetTextColor(pDC->m_hDC, (uint)*(int*)((nint)self + text));
		int brush = *(int*)((nint)self + 116) != 1 ? 128 : *(int*)((nint)self + 124) == 0 ? 136 : 144;
		return (HBRUSH__*)*(int*)((nint)self + brush + 4);
	}

	/// <summary>The colour dialog opens on the window it was given: both sliders over the
	/// display's 256 grey levels (TBM_SETRANGE) at its start and end, the label and the preview's
	/// palette, and the preview timer (+1440) that its WM_DESTROY kills.</summary>
	internal static unsafe int InitColorDialog(CColorDlg* self)
	{
		InitDialogBase((CDialog*)self);
		SendMessageA(*(int*)((nint)self + 148), 1030u, 0u, 255 << 16);
		SendMessageA(*(int*)((nint)self + 232), 1030u, 0u, 255 << 16);
		UpdateColorDlgRange(self);
		UpdateColorDlgLabels(self);
		UpdateColorDlgPalette(self);
		*(int*)((nint)self + 1440) = (int)SetTimer(*(int*)((nint)self + 32), 1u, 500u, 0);
		return 1;
	}

	/// <summary>The sliders show the range: 1466 (+200) its start, 1467 (+116) its end.</summary>
	internal static unsafe void UpdateColorDlgRange(CColorDlg* self)
	{
		int start = *(short*)((nint)self + 368);
		SetSliderPos((CSliderCtrl*)((nint)self + 200), start);
		SetSliderPos((CSliderCtrl*)((nint)self + 116), start + *(ushort*)((nint)self + 370) - 1);
	}

	/// <summary>1067 (+284) reads "start - end".</summary>
	internal static unsafe void UpdateColorDlgLabels(CColorDlg* self)
	{
		int start = *(short*)((nint)self + 368);
		byte[] text = System.Text.Encoding.ASCII.GetBytes(start + " - " + (start + *(ushort*)((nint)self + 370) - 1) + "\0");
		fixed (byte* p = text)
		{
			SetWindowText((CWnd*)((nint)self + 284), (sbyte*)p);
		}
	}

	/// <summary>The 256 grey levels of the preview (+372, RGBQUAD): black up to the start, white
	/// from the end, a ramp between.</summary>
	internal static unsafe void UpdateColorDlgPalette(CColorDlg* self)
	{
		int start = *(short*)((nint)self + 368);
		int span = System.Math.Max(*(ushort*)((nint)self + 370) - 1, 1);
		for (int i = 0; i < 256; i++)
		{
			int grey = System.Math.Max(0, System.Math.Min(255, (i - start) * 255 / span));
			*(uint*)((nint)self + 372 + i * 4) = (uint)(grey * 0x10101);
		}
	}

	/// <summary>The dialog paints the preview again.</summary>
	internal static unsafe void RedrawColorDlgPreview(CColorDlg* self)
	{
		InvalidateRect(*(int*)((nint)self + 32), 0, 0);
	}
}
