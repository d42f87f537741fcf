// The horizontal profile window's parts that src/Module1.HProfileDoc.cs and Module1.HProfileView.cs call but do not
// hold: its document and view classes (runtime classes, constructors, message maps), the position
// under the mouse, the mouse selection, the rescale after a linear/log switch and the 'D' key;
// and the gamma dialog's message map.
using System;

internal partial class Module1
{
	internal static readonly unsafe WndClass HProfileDocClass = new WndClass("CHProfile32Doc")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CHProfile32Doc*, AFX_MSGMAP*>)&GetDocumentMessageMap,
		OnNewDocument = (delegate*<void*, int>)(delegate*<CHProfile32Doc*, int>)&OnNewHProfileDocument,
	};

	internal static readonly unsafe WndClass HProfileViewClass = new WndClass("CHProfile32View")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CHProfile32View*, AFX_MSGMAP*>)&GetViewMessageMap,
		PreCreateWindow = (delegate*<void*, tagCREATESTRUCTA*, int>)(delegate*<CHProfile32View*, tagCREATESTRUCTA*, int>)&PreCreateWindow,
		OnInitialUpdate = (delegate*<void*, void>)(delegate*<CHProfile32View*, void>)&ResetViewState,
		OnDraw = (delegate*<void*, CDC*, void>)(delegate*<CHProfile32View*, CDC*, void>)&OnDrawHProfile,
	};

	private static unsafe CRuntimeClass* s_hProfileDocClass;
	private static unsafe CRuntimeClass* s_hProfileViewClass;
	private static unsafe AFX_MSGMAP* s_hProfileDocMap;
	private static unsafe AFX_MSGMAP* s_hProfileViewMap;
	private static unsafe AFX_MSGMAP* s_gammaMap;

	/// <summary>CHProfile32Doc's runtime class: created by CreateProfileDocument, based on
	/// CDocument (GetHProfileDocBaseClass).</summary>
	internal static unsafe CRuntimeClass* GetHProfileDocClass() => s_hProfileDocClass != null ? s_hProfileDocClass : (s_hProfileDocClass = RuntimeClasses.Define("CHProfile32Doc", 5672, &CreateProfileDocument, GetHProfileDocBaseClass()));

	/// <summary>CHProfile32View's runtime class: created by CreateProfileView, based on CView.</summary>
	internal static unsafe CRuntimeClass* GetHProfileViewClass() => s_hProfileViewClass != null ? s_hProfileViewClass : (s_hProfileViewClass = RuntimeClasses.Define("CHProfile32View", 384, &CreateProfileView, GetHProfileViewBaseClass()));

	/// <summary>CHProfile32Doc's constructor: the series and marker switches that
	/// ToggleSeries*/ToggleMarker* keep in the configuration; a series that is off has no values
	/// (-1).</summary>
	internal static unsafe CHProfile32Doc* ConstructHProfileDoc(CHProfile32Doc* document)
	{
		HProfileDocClass.Construct(document);
		Velsalor.AppConfiguration* configuration = GetConfiguration();
		*(int*)((byte*)document + 5524) = ReadProfileSwitch(configuration, "SeriesOne");
		*(int*)((byte*)document + 5528) = ReadProfileSwitch(configuration, "SeriesTwo");
		*(int*)((byte*)document + 5540) = ReadProfileSwitch(configuration, "MarkerOne");
		*(int*)((byte*)document + 5532) = ReadProfileSwitch(configuration, "MarkerTwo");
		*(int*)((byte*)document + 5544) = ReadProfileSwitch(configuration, "MarkerThree");
		*(int*)((byte*)document + 5536) = ReadProfileSwitch(configuration, "MarkerFour");
		*(int*)((byte*)document + 5548) = ReadProfileSwitch(configuration, "MarkerFive");
		*(int*)((byte*)document + 5520) = *(int*)((byte*)document + 5524) != 0 || *(int*)((byte*)document + 5528) != 0 ? 1 : 0;
		foreach (int offset in new[] { 5560, 5568, 5584, 5592 })
		{
			*(double*)((byte*)document + offset) = -1;
		}
		return document;
	}

	/// <summary>CHProfile32View's constructor: no selection, the linear scale 1×10^2 with offset 0
	/// (ResetLinearDefaults' defaults), one log decade.</summary>
	internal static unsafe CHProfile32View* ConstructHProfileView(CHProfile32View* view)
	{
		HProfileViewClass.Construct(view);
		*(short*)((byte*)view + 100) = 1;
		*(short*)((byte*)view + 102) = 2;
		*(short*)((byte*)view + 104) = 1;
		*(short*)((byte*)view + 124) = -1;
		*(short*)((byte*)view + 126) = -1;
		return view;
	}

	internal static unsafe AFX_MSGMAP* GetHProfileDocThisMessageMap() => s_hProfileDocMap != null ? s_hProfileDocMap : (s_hProfileDocMap = MessageMaps.Build());

	internal static unsafe AFX_MSGMAP* GetGammaThisMessageMap() => s_gammaMap != null ? s_gammaMap : (s_gammaMap = MessageMaps.Build());

	internal static unsafe AFX_MSGMAP* GetHProfileViewThisMessageMap()
	{
		if (s_hProfileViewMap == null)
		{
			s_hProfileViewMap = MessageMaps.Build(
				MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<CHProfile32View*, uint, CPoint, void>)&StartSelectionDrag),
				MsgMapEntry.Mouse(0x0200, (delegate*<void*, uint, CPoint, void>)(delegate*<CHProfile32View*, uint, CPoint, void>)&OnSelectionMouseMove),
				MsgMapEntry.Mouse(0x0202, (delegate*<void*, uint, CPoint, void>)(delegate*<CHProfile32View*, uint, CPoint, void>)&FinishSelectionDrag),
				MsgMapEntry.Key(0x0100, (delegate*<void*, uint, uint, uint, void>)(delegate*<CHProfile32View*, uint, uint, uint, void>)&OnArrowKeyDown),
				MsgMapEntry.Key(0x0101, (delegate*<void*, uint, uint, uint, void>)(delegate*<CHProfile32View*, uint, uint, uint, void>)&OnShortcutKeyUp),
				MsgMapEntry.Size((delegate*<void*, uint, int, int, void>)(delegate*<CHProfile32View*, uint, int, int, void>)&OnViewResize));
		}
		return s_hProfileViewMap;
	}

	/// <summary>After a switch between linear and log: on the log scale the offset is the axis'
	/// lowest decade, 10^(+106), as Lower/RaiseVerticalOffset keep it.</summary>
	internal static unsafe void RescaleAfterScaleSwitch(CHProfile32View* view)
	{
		if (*(int*)((byte*)view + 92) != 0)
		{
			*(double*)((byte*)view + 112) = Math.Pow(10, *(short*)((byte*)view + 106));
		}
	}

	/// <summary>The profile position under a point: the client area's width spans the range shown
	/// (+138 to +140) from left to right.</summary>
	internal static unsafe int HProfilePositionAt(CHProfile32View* view, CPoint point) => ProfilePositionAt((CWnd*)view, *(short*)((byte*)view + 138), *(short*)((byte*)view + 140), point);

	/// <summary>The position under a point of a profile view whose client area's width spans start
	/// to end from left to right.</summary>
	private static unsafe int ProfilePositionAt(CWnd* view, short start, short end, CPoint point)
	{
		tagRECT client;
		GetClientBounds(view, &client);
		return client.right <= 0 ? start : start + (int)Math.Round((double)point.x * (end - start) / client.right);
	}

	/// <summary>After a drag the selection is new: the document's profile is due to be analysed
	/// again (MarkHProfileDirty), and it is.</summary>
	internal static unsafe void ReanalyseHProfileSelection(CHProfile32View* view)
	{
		MarkHProfileDirty((CHProfile32Doc*)*(int*)((byte*)view + 84));
		AnalyseHProfile(view);
	}

	/// <summary>A press starts a drag: on a marker (HitTestMarker) the selection moves (1) or its
	/// end does (2); elsewhere a new selection starts at the point (0). The view takes the mouse
	/// until the release (FinishSelectionDrag).</summary>
	internal static unsafe void StartSelectionDrag(CHProfile32View* view, uint nFlags, CPoint point)
	{
		short position = (short)HProfilePositionAt(view, point);
		short mode = HitTestMarker(view, position);
		if (mode == 0)
		{
			*(short*)((byte*)view + 124) = position;
			*(short*)((byte*)view + 126) = position;
		}
		*(short*)((byte*)view + 136) = mode;
		*(short*)((byte*)view + 128) = 1;
		*(int*)((byte*)view + 132) = 0;
		CaptureMouse((CWnd*)view);
		OnMouseDownDefault((CWnd*)view, nFlags, point);
	}

	/// <summary>A move with the button down makes the press a drag.</summary>
	internal static unsafe void OnSelectionMouseMove(CHProfile32View* view, uint nFlags, CPoint point)
	{
		if (*(short*)((byte*)view + 128) == 1)
		{
			*(int*)((byte*)view + 132) = 1;
		}
		CallDefault((CWnd*)view);
	}
}
