// The horizontal profile window as the framework sees it (its document's runtime class, the
// view's window class and message map), and the document and view functions src/Module1.4.cs
// and Module1.5.cs call but do not hold.
using System;

internal partial class Module1
{
	internal static readonly unsafe WndClass HProfileViewClass = new WndClass("CHProfile32View")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CHProfile32View*, AFX_MSGMAP*>)&GetViewMessageMap,
		PreCreateWindow = (delegate*<void*, tagCREATESTRUCTA*, int>)(delegate*<CHProfile32View*, tagCREATESTRUCTA*, int>)&PreCreateWindow,
	};

	private static readonly unsafe RuntimeClass s_hprofileDocClass = new RuntimeClass("CHProfile32Doc", 5672, &CreateProfileDocument, jgr());
	private static unsafe AFX_MSGMAP* s_hprofileDocMap;
	private static unsafe AFX_MSGMAP* s_hprofileViewMap;
	private static unsafe AFX_MSGMAP* s_gammaMap;

	/// <summary>RUNTIME_CLASS(CHProfile32Doc).</summary>
	internal static unsafe CRuntimeClass* fus() => s_hprofileDocClass.Native;

	/// <summary>The document's constructor: its lock (+5644), and the series and marker switches
	/// that ToggleSeries*/ToggleMarker* keep in the configuration; a series that is off has no
	/// values (-1).</summary>
	internal static unsafe CHProfile32Doc* fuv(CHProfile32Doc* document)
	{
		InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)document + 5644));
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

	internal static unsafe AFX_MSGMAP* fva()
	{
		if (s_hprofileDocMap == null)
		{
			s_hprofileDocMap = MessageMaps.Build();
		}
		return s_hprofileDocMap;
	}

	/// <summary>The 'D' key: the document's flag (+116), as ToggleDocumentFlag switches it.</summary>
	internal static unsafe void fvo(CHProfile32Doc* document) => ToggleDocumentFlag(document);

	/// <summary>The view's constructor: its class, the linear scale 1×10² of ResetLinearDefaults,
	/// one log decade, no selection.</summary>
	internal static unsafe CHProfile32View* fwa(CHProfile32View* view)
	{
		HProfileViewClass.Construct(view);
		*(short*)((byte*)view + 100) = 1;
		*(short*)((byte*)view + 102) = 2;
		*(short*)((byte*)view + 104) = 1;
		*(short*)((byte*)view + 124) = -1;
		*(short*)((byte*)view + 126) = -1;
		return view;
	}

	/// <summary>Keys, the mouse selection drag and the size reach the view; WM_INITIALUPDATE
	/// reaches its OnInitialUpdate (ResetViewState), as CView's map does.</summary>
	internal static unsafe AFX_MSGMAP* fwe()
	{
		if (s_hprofileViewMap == null)
		{
			s_hprofileViewMap = MessageMaps.Build(
				MsgMapEntry.Key(0x0100, (delegate*<void*, uint, uint, uint, void>)(delegate*<CHProfile32View*, uint, uint, uint, void>)&OnArrowKeyDown),
				MsgMapEntry.Key(0x0101, (delegate*<void*, uint, uint, uint, void>)(delegate*<CHProfile32View*, uint, uint, uint, void>)&OnShortcutKeyUp),
				MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<CHProfile32View*, uint, CPoint, void>)&StartSelectionDrag),
				MsgMapEntry.Mouse(0x0202, (delegate*<void*, uint, CPoint, void>)(delegate*<CHProfile32View*, uint, CPoint, void>)&FinishSelectionDrag),
				MsgMapEntry.Size((delegate*<void*, uint, int, int, void>)(delegate*<CHProfile32View*, uint, int, int, void>)&OnViewResize),
				MsgMapEntry.Message0(0x0364, (delegate*<void*, void>)(delegate*<CHProfile32View*, void>)&ResetViewState));
		}
		return s_hprofileViewMap;
	}

	/// <summary>After a switch between linear and log: on the log scale the offset is the axis'
	/// lowest decade, 10^(+106), as Lower/RaiseVerticalOffset keep it.</summary>
	internal static unsafe void fwf(CHProfile32View* view)
	{
		if (*(int*)((byte*)view + 92) != 0)
		{
			*(double*)((byte*)view + 112) = fjj(10, *(short*)((byte*)view + 106));
		}
	}

	/// <summary>The profile position under a point: the shown range (+138..+140) spans the client
	/// area's width.</summary>
	internal static unsafe int fwi(CHProfile32View* view, CPoint point)
	{
		tagRECT client;
		GetClientRect((HWND__*)*(int*)((byte*)view + 32), &client);
		short first = *(short*)((byte*)view + 138);
		if (client.right <= 0)
		{
			return first;
		}
		return first + (int)Math.Round((double)point.x * (*(short*)((byte*)view + 140) - first) / client.right);
	}

	/// <summary>After a selection drag: the document's markers changed, so it is modified.</summary>
	internal static unsafe void fwx(CHProfile32View* view) => SetModifiedFlag((CDocument*)*(int*)((byte*)view + 84), 1);

	/// <summary>WM_LBUTTONDOWN: a drag starts (+128, +132) that FinishSelectionDrag ends. On a
	/// marker (HitTestMarker) it moves the selection (1) or its end (2); elsewhere (0) a new
	/// selection starts at the point.</summary>
	internal static unsafe void StartSelectionDrag(CHProfile32View* view, uint nFlags, CPoint point)
	{
		int position = fwi(view, point);
		short mode = HitTestMarker(view, (short)position);
		if (mode == 0)
		{
			*(short*)((byte*)view + 124) = (short)position;
			*(short*)((byte*)view + 126) = (short)position;
		}
		*(short*)((byte*)view + 136) = mode;
		*(short*)((byte*)view + 128) = 1;
		*(int*)((byte*)view + 132) = 1;
		CaptureMouse((CWnd*)view);
		OnMouseDownDefault((CWnd*)view, nFlags, point);
	}

	internal static unsafe AFX_MSGMAP* ftm()
	{
		if (s_gammaMap == null)
		{
			s_gammaMap = MessageMaps.Build();
		}
		return s_gammaMap;
	}
}
