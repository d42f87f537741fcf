// The image document's parts that src/Module1.AppDocument.cs calls but does not hold: its class (runtime
// class, constructor, message map; its title and its frame's close are src/Module1.AppDocument.cs's
// SetDocumentTitle and CloseGrabberAndDocument), what it does when its frame closes and when its
// acquisition has stopped, its regions, and the ROI assignment.
internal partial class Module1
{
	internal static readonly unsafe WndClass Opto32DocClass = new WndClass("COpto32Doc")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<COpto32Doc*, AFX_MSGMAP*>)&GetOpto32MessageMap,
		OnNewDocument = (delegate*<void*, int>)(delegate*<COpto32Doc*, int>)&OnNewOpto32Document,
		SetTitle = (delegate*<void*, sbyte*, void>)(delegate*<COpto32Doc*, sbyte*, void>)&SetDocumentTitle,
		CanCloseFrame = (delegate*<void*, CFrameWnd*, int>)(delegate*<COpto32Doc*, CFrameWnd*, int>)&CloseGrabberAndDocument,
	};

	private static unsafe CRuntimeClass* s_opto32DocClass;
	private static unsafe AFX_MSGMAP* s_opto32DocMap;

	/// <summary>COpto32Doc's runtime class: created by CreateOpto32Document, based on CDocument
	/// (GetOpto32DocBaseClass).</summary>
	internal static unsafe CRuntimeClass* GetOpto32DocClass() => s_opto32DocClass != null ? s_opto32DocClass : (s_opto32DocClass = RuntimeClasses.Define("COpto32Doc", 17920, &CreateOpto32Document, GetOpto32DocBaseClass()));

	internal static unsafe AFX_MSGMAP* GetOpto32DocThisMessageMap() => s_opto32DocMap != null ? s_opto32DocMap : (s_opto32DocMap = MessageMaps.Build());

	/// <summary>COpto32Doc's constructor: its DIB (+3784) made; the rest starts at 0 (no filter,
	/// display level 0, no grabber, no regions).</summary>
	internal static unsafe COpto32Doc* ConstructOpto32Doc(COpto32Doc* document)
	{
		Opto32DocClass.Construct(document);
		ConstructDib((CDib*)((byte*)document + 3784));
		return document;
	}

	/// <summary>Called first when the document's frame is asked to close; nothing in the program
	/// says what it does there, and it does nothing.</summary>
	internal static unsafe void PrepareToCloseFrame(COpto32Doc* document)
	{
	}

	/// <summary>Region index (a slot at +17848) brought up to date; nothing in the program says
	/// what that takes, so it does nothing and the walk goes on (1).</summary>
	internal static unsafe int UpdateRegion(COpto32Doc* document, short index, int scaling, int update_roi)
	{
		return 1;
	}

	/// <summary>Nothing in the program says what the document's reset does; it does nothing.</summary>
	internal static unsafe void ResetDocumentContents(COpto32Doc* document)
	{
	}

	/// <summary>The acquisition has stopped: the acquisition panel (app +2080) leaves the acquiring
	/// state that StartAcquisition gave it.</summary>
	internal static unsafe void OnAcquisitionStopped(COpto32Doc* document)
	{
		COpto32App* app = CurrentApp();
		if (app != null)
		{
			SetAcquireState((CAcquireSystemDlg*)((byte*)app + 2080), 0);
		}
	}

	/// <summary>Roi's assignment: the 24 bytes of src to dest.</summary>
	internal static unsafe void CopyRoi(Roi* dest, Roi* src)
	{
		*dest = *src;
	}
}
