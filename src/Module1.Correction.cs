// The correction and comment dialogs of src/Module1.Curve.cs: their templates and message maps.
internal partial class Module1
{
	/// <summary>
	/// The correction dialog's template: statics 1014 and 1045, check box 1092 and edits 1011 and
	/// 1012, with its map, data exchange and init hooks picked by the casts to the CCorrection*
	/// signatures.
	/// </summary>
	internal static readonly unsafe WndClass CorrectionClass = new WndClass("CCorrection")
	{
		Controls = Join(Controls("Static", 1014, 1045), Controls("Button", 1092), Controls("Edit", 1011, 1012)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CCorrection*, AFX_MSGMAP*>)&GetCorrectionMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CCorrection*, CDataExchange*, void>)&ExchangeCorrectionControls,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CCorrection*, int>)&InitializeCorrection,
	};

	internal static readonly unsafe WndClass CommentDlgClass = new WndClass("CCommentDlg")
	{
		Controls = Controls("Edit", 1096),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CCommentDlg*, AFX_MSGMAP*>)&GetCommentMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CCommentDlg*, CDataExchange*, void>)&ExchangeCommentText,
	};

	/// <summary>
	/// Each map pointer stays null until its getter first runs. That call builds the map once, and
	/// every later call returns the same one.
	/// </summary>
	private static unsafe AFX_MSGMAP* s_correctionMap;
	private static unsafe AFX_MSGMAP* s_commentMap;

	/// <summary>A click on the limit check box 1092 (BN_CLICKED) shows the edit that goes with it.</summary>
	internal static unsafe AFX_MSGMAP* GetCorrectionThisMessageMap()
	{
		if (s_correctionMap == null)
		{
			// Only check box 1092 has a handler here (code 0, BN_CLICKED). Clicks on the other
			// controls reach no handler of this dialog.
			s_correctionMap = MessageMaps.Build(MsgMapEntry.Notify(0, 1092, (delegate*<void*, void>)(delegate*<CCorrection*, void>)&UpdateCorrectionLimit));
		}
		return s_correctionMap;
	}

	internal static unsafe AFX_MSGMAP* GetCommentThisMessageMap()
	{
		if (s_commentMap == null)
		{
			// The comment dialog handles no messages of its own, so its map is built with no
			// entries. The null test still keeps it to one build.
			s_commentMap = MessageMaps.Build();
		}
		return s_commentMap;
	}
}
