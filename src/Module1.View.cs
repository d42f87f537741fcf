// The image view's parts that src/Module1.ImageView.cs calls but does not hold: its class (runtime class,
// constructor, message map) and the image window a document template opens with it; its zoom
// applied to the scroll sizes, its display level, the frame grabber's frames taken into the
// document's picture (a CMemPict at +12088, so its pixels are the int at +12108 that RefreshImage
// renders) and shown, the acquisition stepped by the view's timer, the restart, and the two
// settings SaveAcquisitionSettings keeps in the configuration ([Acquisition]) when the view ends.
using System.Globalization;

internal partial class Module1
{
	internal static readonly unsafe WndClass Opto32ViewClass = new WndClass("COpto32View")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<COpto32View*, AFX_MSGMAP*>)&GetMessageMap,
		PreCreateWindow = (delegate*<void*, tagCREATESTRUCTA*, int>)(delegate*<COpto32View*, tagCREATESTRUCTA*, int>)&PreCreateWindow,
		OnInitialUpdate = (delegate*<void*, void>)(delegate*<COpto32View*, void>)&OnInitialUpdate,
		OnUpdate = (delegate*<void*, void>)(delegate*<COpto32View*, void>)&OnUpdateView,
		OnDraw = (delegate*<void*, CDC*, void>)(delegate*<COpto32View*, CDC*, void>)&OnDrawView,
		GetRuntimeClass = &GetOpto32ViewClass,
	};

	private static unsafe CRuntimeClass* s_opto32ViewClass;
	private static unsafe AFX_MSGMAP* s_opto32ViewMap;

	/// <summary>COpto32View's runtime class: created by CreateViewObject, based on CScrollView
	/// (GetOpto32ViewBaseClass).</summary>
	internal static unsafe CRuntimeClass* GetOpto32ViewClass() => s_opto32ViewClass != null ? s_opto32ViewClass : (s_opto32ViewClass = RuntimeClasses.Define("COpto32View", 265736, &CreateViewObject, GetOpto32ViewBaseClass()));

	/// <summary>Arrow keys on WM_KEYDOWN, the letter commands on WM_KEYUP, Escape on WM_CHAR; the
	/// wheel, the size, the acquisition timer, the end of the window, the View menu's zoom ratios
	/// (32869-32875), Edit Copy (ID_EDIT_COPY) and the left button (a distortion grid's point).</summary>
	internal static unsafe AFX_MSGMAP* GetOpto32ViewThisMessageMap()
	{
		if (s_opto32ViewMap == null)
		{
			s_opto32ViewMap = MessageMaps.Build(
				MsgMapEntry.Key(0x0100, (delegate*<void*, uint, uint, uint, void>)(delegate*<COpto32View*, uint, uint, uint, void>)&OnArrowKey),
				MsgMapEntry.Key(0x0101, (delegate*<void*, uint, uint, uint, void>)(delegate*<COpto32View*, uint, uint, uint, void>)&DispatchKeyCommand),
				MsgMapEntry.Key(0x0102, (delegate*<void*, uint, uint, uint, void>)(delegate*<COpto32View*, uint, uint, uint, void>)&OnChar),
				MsgMapEntry.Wheel((delegate*<void*, uint, short, CPoint, int>)(delegate*<COpto32View*, uint, short, CPoint, int>)&OnMouseWheel),
				MsgMapEntry.Size((delegate*<void*, uint, int, int, void>)(delegate*<COpto32View*, uint, int, int, void>)&OnSizeChanged),
				MsgMapEntry.Timer((delegate*<void*, uint, void>)(delegate*<COpto32View*, uint, void>)&OnAcquisitionTimer),
				MsgMapEntry.Message0(0x0002, (delegate*<void*, void>)(delegate*<COpto32View*, void>)&OnDestroyView),
				MsgMapEntry.RangeEx(32869, 32875, (delegate*<void*, uint, int>)(delegate*<COpto32View*, uint, int>)&SetZoomFromMenu),
				MsgMapEntry.Command(0xE122, (delegate*<void*, void>)(delegate*<COpto32View*, void>)&CopyImageToClipboard),
				MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<COpto32View*, uint, CPoint, void>)&SelectGridPoint));
		}
		return s_opto32ViewMap;
	}

	/// <summary>The view's end (WM_DESTROY): its settings kept in the configuration
	/// (SaveAcquisitionSettings), then its timers killed.</summary>
	internal static unsafe void OnDestroyView(COpto32View* view)
	{
		SaveAcquisitionSettings(view);
		OnDestroyTimers(view);
	}

	/// <summary>The left button in the view: the distortion grid shown over it selects the point
	/// under the cursor (src/Opto32/COpto32View.cs).</summary>
	internal static unsafe void SelectGridPoint(COpto32View* view, uint nFlags, CPoint point)
	{
		Opto32.COpto32View.SelectGridPoint(*(int*)((byte*)view + 32), point.x, point.y);
	}

	/// <summary>COpto32View's constructor: zoom 1/1; the rest starts at 0.</summary>
	internal static unsafe COpto32View* ConstructView(COpto32View* view)
	{
		Opto32ViewClass.Construct(view);
		*(int*)((byte*)view + 263480) = 1;
		*(int*)((byte*)view + 263484) = 1;
		return view;
	}

	/// <summary>An image window: the document template (COpto32Doc, CChildFrame, COpto32View)
	/// opens a new document with its view in a child frame of parent. When the frame grabber is
	/// there, the document takes it (locked, its flag +17788), as closing it gives it back.</summary>
	internal static unsafe COpto32View* OpenImageWindow(int parent)
	{
		var view = (COpto32View*)DocTemplates.OpenNew(GetOpto32DocClass(), GetChildFrameRuntimeClass(), GetOpto32ViewClass(), parent);
		if (view != null && OptoFGrabberLinked() != 0)
		{
			OptoFGrabberLock(1);
			*(int*)(*(int*)((byte*)view + 84) + 17788) = 1;
		}
		return view;
	}

	/// <summary>COpto32View::OnDraw: the document's DIB (8 bits a pixel, its 256 grey levels, rows
	/// bottom-up) stretched to the zoom ratio at the view's origin, and over it the distortion grid
	/// when one shows (src/Opto32/COpto32View.cs).</summary>
	internal static unsafe void OnDrawView(COpto32View* view, CDC* pDC)
	{
		CDib* dib = (CDib*)(*(int*)((byte*)view + 84) + 3784);
		int width = *(int*)((byte*)dib + 8), height = *(int*)((byte*)dib + 12);
		if (*(int*)((byte*)dib + 16) == 0)
		{
			return;
		}
		byte* info = stackalloc byte[1064];
		WriteDibInfo(dib, info);
		CSize size = new CSize { cx = width, cy = height };
		ScaleSize(view, &size);
		StretchDIBits(pDC->m_hDC, 0, 0, size.cx, size.cy, 0, 0, width, height, (void*)*(int*)((byte*)dib + 16), info, 0u, 0x00CC0020u);
		Opto32.COpto32View.DrawGrid(*(int*)((byte*)view + 32), (int)pDC->m_hDC);
	}

	/// <summary>The zoom applied: the scroll sizes are the picture's size at the ratio; after a zoom
	/// out in a frame that is not maximized (+264114) the frame fits the image again. The view is
	/// painted again.</summary>
	internal static unsafe void ApplyZoom(COpto32View* view)
	{
		CMemPict* picture = (CMemPict*)(*(int*)((byte*)view + 84) + 12088);
		CSize size = new CSize { cx = picture->xSize, cy = picture->ySize };
		ScaleSize(view, &size);
		SetScrollSizes((CScrollView*)view, size);
		if (*(sbyte*)((byte*)view + 264114) != 0)
		{
			*(sbyte*)((byte*)view + 264114) = 0;
			int frame = *(int*)((byte*)GetParentFrame((CWnd*)view) + 32);
			tagRECT rect;
			GetWindowRect((HWND__*)frame, &rect);
			MoveWindow(frame, rect.left, rect.top, size.cx, size.cy, 1);
			MoveWindow(*(int*)((byte*)view + 32), 0, 0, size.cx, size.cy, 1);
		}
		InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
	}

	/// <summary>The display level the view shows (+263476).</summary>
	internal static unsafe void SetDisplayLevel(COpto32View* view, short level)
	{
		*(short*)((byte*)view + 263476) = level;
	}

	/// <summary>The frame grabber's next frame in the document's picture, the scroll sizes made for
	/// it, and the image shown.</summary>
	internal static unsafe void UpdateDisplay(COpto32View* view)
	{
		GrabFrames((COpto32Doc*)*(int*)((byte*)view + 84), 0);
		ApplyZoom(view);
		RefreshImage(view);
	}

	/// <summary>The frame grabber's frames into the document's picture, under its lock: the next
	/// frame, or that many frames added onto the picture (AddSaturated16; a picture of another size
	/// starts from zero). The DIB takes the picture's size, and the document holds a camera image
	/// (+17716, +17736).</summary>
	internal static unsafe void GrabFrames(COpto32Doc* document, int accumulate)
	{
		CMemPict* picture = (CMemPict*)((byte*)document + 12088);
		CMemPict frame = default;
		LockDocument(document);
		if (accumulate == 0)
		{
			ReadFrame(picture);
		}
		for (int i = 0; i < accumulate; i++)
		{
			ReadFrame(&frame);
			if (picture->xSize != frame.xSize || picture->ySize != frame.ySize)
			{
				CreatePict16(picture, frame.xSize, frame.ySize, 0);
			}
			AddSaturated16(picture, picture->ptr, frame.ptr, 0);
		}
		FreePict16(&frame);
		CreateDibBits((CDib*)((byte*)document + 3784), picture->xSize, picture->ySize);
		UnlockDocument(document);
		*(int*)((byte*)document + 17716) = 1;
		*(int*)((byte*)document + 17736) = 1;
	}

	/// <summary>The grabber's next frame into a picture made the size the grabber reports.</summary>
	private static unsafe void ReadFrame(CMemPict* picture)
	{
		ushort width, height;
		OptoFGrabberGetImageSize(&width, &height);
		if (picture->ptr == null || picture->xSize != width || picture->ySize != height)
		{
			CreatePict16(picture, (short)width, (short)height, 0);
		}
		OptoFGrabberGetImage(picture->ptr);
	}

	/// <summary>The view's acquisition timer (its id +263572, running +263464) started with the
	/// acquisition, every elapse ms (0: as often as timers go): each tick is a step (PerformStep),
	/// the steps counted afresh (+263412), not stopped (+263568).</summary>
	internal static unsafe void StartAcquisitionTimer(COpto32View* view, int elapse, int bAcquire)
	{
		if (bAcquire != 0 && *(int*)((byte*)view + 263464) == 0)
		{
			*(int*)((byte*)view + 263572) = (int)SetTimer(*(int*)((byte*)view + 32), 1u, (uint)elapse, 0);
			*(int*)((byte*)view + 263464) = 1;
			*(int*)((byte*)view + 263412) = 0;
			*(int*)((byte*)view + 263568) = 0;
		}
	}

	internal static unsafe void OnAcquisitionTimer(COpto32View* view, uint nIDEvent)
	{
		if (*(int*)((byte*)view + 263464) != 0 && nIDEvent == (uint)*(int*)((byte*)view + 263572))
		{
			PerformStep(view);
		}
		CallDefault((CWnd*)view);
	}

	/// <summary>A step of the acquisition: while the document acquires (state 1, 3 or 4, those
	/// StopAcquisition ends), the grabber's next frame is shown and counted (+263412).</summary>
	internal static unsafe void PerformStep(COpto32View* view)
	{
		int state = *(int*)(*(int*)((byte*)view + 84) + 12236);
		if (state == 1 || state == 3 || state == 4)
		{
			UpdateDisplay(view);
			*(int*)((byte*)view + 263412) += 1;
		}
	}

	/// <summary>The acquisition started again: what runs stops, then it starts. Returns 0.</summary>
	internal static unsafe int HandleAcquireCommand(COpto32View* view, uint wParam, int lParam)
	{
		StopAcquisition(view);
		StartAcquisition(view);
		return 0;
	}

	/// <summary>As CanResumeAcquisition, for an acquisition that runs (state 1).</summary>
	internal static unsafe int CanRestartAcquisition(COpto32View* view)
	{
		int document = *(int*)((byte*)view + 84);
		return document != 0 && OptoFGrabberLinked() != 0 && *(int*)(document + 17788) != 0 && *(int*)(document + 12236) == 1 && *(int*)((byte*)view + 3352) == 0 ? 1 : 0;
	}

	/// <summary>The view's display as it starts: display level 0, no display filter, zoom 1/1.</summary>
	internal static unsafe void ApplyDefaultSettings(COpto32View* view)
	{
		*(short*)(*(int*)((byte*)view + 84) + 12268) = 0;
		ClearSelection(view);
		SetZoomFromMenu(view, 32870u);
		RefreshImage(view);
	}

	/// <summary>The document's subtraction setting (+12184) kept in the configuration.</summary>
	internal static unsafe void ExchangeShortSetting(Velsalor.AppConfiguration* configuration, short value)
	{
		WriteIniString(GetIniFile(configuration), "Acquisition", "Subtraction", value.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>The subtraction setting the configuration keeps, or def.</summary>
	internal static unsafe void ExchangeShortSetting(Velsalor.AppConfiguration* configuration, short* value, short def)
	{
		*value = short.Parse(ReadIniString(GetIniFile(configuration), "Acquisition", "Subtraction", def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
	}

	/// <summary>The document's accumulation (+12188: the frames 'A' adds) kept in the configuration.</summary>
	internal static unsafe void ExchangeIntSetting(Velsalor.AppConfiguration* configuration, int value)
	{
		WriteIniString(GetIniFile(configuration), "Acquisition", "Accumulation", value.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>The accumulation the configuration keeps, or def.</summary>
	internal static unsafe void ExchangeIntSetting(Velsalor.AppConfiguration* configuration, int* value, int def)
	{
		*value = int.Parse(ReadIniString(GetIniFile(configuration), "Acquisition", "Accumulation", def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
	}
}
