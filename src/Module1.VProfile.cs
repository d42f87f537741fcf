// The vertical profile window's parts that src/Module1.VProfileView.cs calls but does not hold: its
// document and view classes (runtime classes, constructors, message maps), the position under the
// mouse, the mouse selection and the arrow keys; and the uniformity dialog's message map.
internal partial class Module1
{
	internal static readonly unsafe WndClass VProfileDocClass = new WndClass("CVProfile32Doc")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CVProfile32Doc*, AFX_MSGMAP*>)&GetDocMessageMap,
		OnNewDocument = (delegate*<void*, int>)(delegate*<CVProfile32Doc*, int>)&OnNewVProfileDocument,
	};

	internal static readonly unsafe WndClass VProfileViewClass = new WndClass("CVProfile32View")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CVProfile32View*, AFX_MSGMAP*>)&GetViewMessageMap,
		PreCreateWindow = (delegate*<void*, tagCREATESTRUCTA*, int>)(delegate*<CVProfile32View*, tagCREATESTRUCTA*, int>)&PreCreateWindow,
		OnInitialUpdate = (delegate*<void*, void>)(delegate*<CVProfile32View*, void>)&InitializeViewRange,
		OnDraw = (delegate*<void*, CDC*, void>)(delegate*<CVProfile32View*, CDC*, void>)&OnDrawVProfile,
	};

	private static unsafe CRuntimeClass* s_vProfileDocClass;
	private static unsafe CRuntimeClass* s_vProfileViewClass;
	private static unsafe AFX_MSGMAP* s_vProfileDocMap;
	private static unsafe AFX_MSGMAP* s_vProfileViewMap;
	private static unsafe AFX_MSGMAP* s_uniformityMap;

	/// <summary>CVProfile32Doc's runtime class: created by CreateVProfileDocObject, based on
	/// CDocument (GetVProfileDocBaseClass).</summary>
	internal static unsafe CRuntimeClass* GetVProfileDocClass() => s_vProfileDocClass != null ? s_vProfileDocClass : (s_vProfileDocClass = RuntimeClasses.Define("CVProfile32Doc", 5672, &CreateVProfileDocObject, GetVProfileDocBaseClass()));

	/// <summary>CVProfile32View's runtime class: created by CreateVProfileViewObject, based on CView.</summary>
	internal static unsafe CRuntimeClass* GetVProfileViewClass() => s_vProfileViewClass != null ? s_vProfileViewClass : (s_vProfileViewClass = RuntimeClasses.Define("CVProfile32View", 360, &CreateVProfileViewObject, GetVProfileViewBaseClass()));

	internal static unsafe CVProfile32Doc* ConstructVProfileDoc(CVProfile32Doc* document)
	{
		VProfileDocClass.Construct(document);
		return document;
	}

	/// <summary>CVProfile32View's constructor: no selection, the linear scale 1×10^2 with offset
	/// 0 (the horizontal profile's linear defaults), one log decade.</summary>
	internal static unsafe CVProfile32View* ConstructVProfileView(CVProfile32View* view)
	{
		VProfileViewClass.Construct(view);
		*(short*)((byte*)view + 124) = 1;
		*(short*)((byte*)view + 126) = 2;
		*(short*)((byte*)view + 128) = 1;
		*(short*)((byte*)view + 144) = -1;
		*(short*)((byte*)view + 146) = -1;
		return view;
	}

	internal static unsafe AFX_MSGMAP* GetVProfileDocThisMessageMap() => s_vProfileDocMap != null ? s_vProfileDocMap : (s_vProfileDocMap = MessageMaps.Build());

	internal static unsafe AFX_MSGMAP* GetUniformityThisMessageMap() => s_uniformityMap != null ? s_uniformityMap : (s_uniformityMap = MessageMaps.Build());

	internal static unsafe AFX_MSGMAP* GetVProfileViewThisMessageMap()
	{
		if (s_vProfileViewMap == null)
		{
			s_vProfileViewMap = MessageMaps.Build(
				MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<CVProfile32View*, uint, CPoint, void>)&OnLeftButtonDown),
				MsgMapEntry.Mouse(0x0200, (delegate*<void*, uint, CPoint, void>)(delegate*<CVProfile32View*, uint, CPoint, void>)&OnMouseMove),
				MsgMapEntry.Mouse(0x0202, (delegate*<void*, uint, CPoint, void>)(delegate*<CVProfile32View*, uint, CPoint, void>)&OnLeftButtonUp),
				MsgMapEntry.Key(0x0100, (delegate*<void*, uint, uint, uint, void>)(delegate*<CVProfile32View*, uint, uint, uint, void>)&OnArrowKeyDown));
		}
		return s_vProfileViewMap;
	}

	/// <summary>The profile position under a point: the client area's width spans the range shown
	/// (+158 to +160) from left to right.</summary>
	internal static unsafe int VProfilePositionAt(CVProfile32View* view, CPoint point) => ProfilePositionAt((CWnd*)view, *(short*)((byte*)view + 158), *(short*)((byte*)view + 160), point);

	/// <summary>After a drag the selection is new: the document's profile is due to be analysed
	/// again (MarkVProfileDirty), and it is.</summary>
	internal static unsafe void ReanalyseVProfileSelection(CVProfile32View* view)
	{
		MarkVProfileDirty((CVProfile32Doc*)*(int*)((byte*)view + 84));
		AnalyseVProfile(view);
	}

	/// <summary>A press starts a drag: on an end of the selection (HitTestSelection) that end is
	/// dragged, the start moving the whole selection (modes 1 and 2); elsewhere a new selection
	/// starts at the point (mode 0). The view takes the mouse until the release.</summary>
	internal static unsafe void OnLeftButtonDown(CVProfile32View* view, uint nFlags, CPoint point)
	{
		short position = (short)VProfilePositionAt(view, point);
		short mode = HitTestSelection(view, position);
		if (mode == 0)
		{
			*(short*)((byte*)view + 144) = position;
			*(short*)((byte*)view + 146) = position;
		}
		*(short*)((byte*)view + 156) = mode;
		*(short*)((byte*)view + 148) = 1;
		*(int*)((byte*)view + 152) = 0;
		SetCapture(*(int*)((byte*)view + 32));
		CallDefault((CWnd*)view);
	}

	/// <summary>A move with the button down makes the press a drag.</summary>
	internal static unsafe void OnMouseMove(CVProfile32View* view, uint nFlags, CPoint point)
	{
		if (*(short*)((byte*)view + 148) == 1)
		{
			*(int*)((byte*)view + 152) = 1;
		}
		CallDefault((CWnd*)view);
	}

	/// <summary>The arrow keys as in the horizontal profile: Left and Right pan, Up lowers the
	/// offset by a tick, Down raises it.</summary>
	internal static unsafe void OnArrowKeyDown(CVProfile32View* view, uint nChar, uint nRepCnt, uint nFlags)
	{
		switch (nChar)
		{
			case 37: ShiftRangeLeft(view); break;
			case 38: DecreaseAxisOffset(view); break;
			case 39: ShiftRangeRight(view); break;
			case 40: IncreaseAxisOffset(view); break;
		}
		CallDefault((CWnd*)view);
	}
}
