// The setup-correction dialog of src/Module1.ProgressBarAndSensorSize.cs: its template, message maps and tab control
// with the correction page (CCorrection, src/Module1.Curve.cs) and the jitter page (CJitterDlg); the
// pages' settings kept in the program's configuration ([Correction] Limit, Value, LimitValue;
// [Jitter] Image, Filter).
using System.Text;

internal partial class Module1
{
	internal static readonly unsafe WndClass SetupCorrectionClass = new WndClass("CSetupCorrection")
	{
		Controls = Join(Controls("SysTabControl32", 1542), Controls("Button", 1, 2)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CSetupCorrection*, AFX_MSGMAP*>)&GetSetupCorrectionMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CSetupCorrection*, CDataExchange*, void>)&ExchangeSetupCorrectionControls,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CSetupCorrection*, int>)&InitializeSetupCorrection,
	};

	internal static readonly unsafe WndClass SetupCorrectionTabClass = new WndClass("CSetupCorrectionTabControl")
	{
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CSetupCorrectionTabControl*, AFX_MSGMAP*>)&GetSetupCorrectionTabMessageMap,
	};

	/// <summary>The jitter page: its template, map (src/Module1.MainFrame.cs), data exchange and
	/// initialisation (src/Module1.MainFrameDialogs.cs).</summary>
	internal static readonly unsafe WndClass JitterDlgClass = new WndClass("CJitterDlg")
	{
		Controls = Join(Controls("Static", 1015), Controls("Button", 1046, 1365, 1366)),
		GetMessageMap = (delegate*<void*, AFX_MSGMAP*>)(delegate*<CJitterDlg*, AFX_MSGMAP*>)&GetJitterDlgMessageMap,
		DoDataExchange = (delegate*<void*, CDataExchange*, void>)(delegate*<CJitterDlg*, CDataExchange*, void>)&DoJitterDlgDataExchange,
		OnInitDialog = (delegate*<void*, int>)(delegate*<CJitterDlg*, int>)&OnInitJitterDlg,
	};

	private static unsafe AFX_MSGMAP* s_setupCorrectionMap;
	private static unsafe AFX_MSGMAP* s_setupCorrectionTabMap;

	internal static unsafe AFX_MSGMAP* GetSetupCorrectionThisMessageMap()
	{
		if (s_setupCorrectionMap == null)
		{
			s_setupCorrectionMap = MessageMaps.Build(
				MsgMapEntry.Command(IDOK, (delegate*<void*, void>)(delegate*<CSetupCorrection*, void>)&ApplySetupCorrection),
				MsgMapEntry.Command(IDCANCEL, (delegate*<void*, void>)(delegate*<CSetupCorrection*, void>)&RevertSetupCorrection));
		}
		return s_setupCorrectionMap;
	}

	/// <summary>A click on the tab control (WM_LBUTTONDOWN) shows the page of the tab clicked.</summary>
	internal static unsafe AFX_MSGMAP* GetSetupCorrectionTabThisMessageMap()
	{
		if (s_setupCorrectionTabMap == null)
		{
			s_setupCorrectionTabMap = MessageMaps.Build(MsgMapEntry.Mouse(0x0201, (delegate*<void*, uint, CPoint, void>)(delegate*<CSetupCorrectionTabControl*, uint, CPoint, void>)&OnSetupCorrectionTabLButtonDown));
		}
		return s_setupCorrectionTabMap;
	}

	/// <summary>The tab control (+124) is attached, then gets its two pages: the correction page
	/// (+84) shown and the jitter page (+88, its OnInitDialog shows its settings) hidden, both with
	/// the settings kept.</summary>
	internal static unsafe int InitializeSetupCorrection(CSetupCorrection* dialog)
	{
		var tab = (CSetupCorrectionTabControl*)((byte*)dialog + 124);
		SetupCorrectionTabClass.Construct(tab);
		InitDialogBase((CDialog*)dialog);
		CCorrection* correction = (CCorrection*)@new((uint)sizeof(CCorrection));
		CorrectionClass.Construct(correction);
		CJitterDlg* jitter = (CJitterDlg*)@new((uint)sizeof(CJitterDlg));
		JitterDlgClass.Construct(jitter);
		fixed (byte* first = Encoding.ASCII.GetBytes("Correction\0"), second = Encoding.ASCII.GetBytes("Jitter\0"))
		{
			InsertTabItem((CTabCtrl*)tab, 0, (sbyte*)first);
			InsertTabItem((CTabCtrl*)tab, 1, (sbyte*)second);
		}
		CreateDialogWindow((CDialog*)correction, (CWnd*)tab);
		CreateDialogWindow((CDialog*)jitter, (CWnd*)tab);
		*(int*)((byte*)tab + 84) = (int)correction;
		*(int*)((byte*)tab + 88) = (int)jitter;
		*(int*)((byte*)tab + 96) = 0;
		RestoreCorrectionSettings((int)correction);
		ShowControl((int)jitter, 0);
		return 1;
	}

	/// <summary>The correction page's limit check box (1092) and its two edits (1011, 1012) to the
	/// configuration.</summary>
	internal static unsafe void ApplyCorrectionSettings(int page)
	{
		Velsalor.IniFile* ini = GetIniFile(GetConfiguration());
		UpdateCorrectionLimit((CCorrection*)page);
		WriteIniString(ini, "Correction", "Limit", (*(int*)((byte*)page + 124)).ToString());
		WriteIniString(ini, "Correction", "Value", GetItemText(page, 1011));
		WriteIniString(ini, "Correction", "LimitValue", GetItemText(page, 1012));
	}

	/// <summary>The correction page shows the settings kept in the configuration again.</summary>
	internal static unsafe void RestoreCorrectionSettings(int page)
	{
		Velsalor.IniFile* ini = GetIniFile(GetConfiguration());
		SetCheck((CButton*)GetDlgItem((CWnd*)page, 1092), (int)uint.Parse(ReadIniString(ini, "Correction", "Limit", "0")));
		SetItemText(page, 1011, ReadIniString(ini, "Correction", "Value", ""));
		SetItemText(page, 1012, ReadIniString(ini, "Correction", "LimitValue", ""));
		UpdateCorrectionLimit((CCorrection*)page);
	}

	private static unsafe string GetItemText(int dialog, int nID)
	{
		int text = 0;
		GetWindowTextInto(GetDlgItem((CWnd*)dialog, nID), (PackedHandle*)&text);
		string value = CStringData.Get(&text);
		DestroyHandle((PackedHandle*)&text);
		return value;
	}

	private static unsafe void SetItemText(int dialog, int nID, string value)
	{
		fixed (byte* text = Encoding.Default.GetBytes(value + "\0"))
		{
			SetWindowText(GetDlgItem((CWnd*)dialog, nID), (sbyte*)text);
		}
	}

	/// <summary>The jitter page's image option (check 1046, +268) and filter options (radios 1365
	/// and 1366 as bits 0 and 1 of a word, +272) to the configuration, where InitJitterControls
	/// reads them.</summary>
	internal static unsafe void ApplyJitterSettings(int page)
	{
		Velsalor.IniFile* ini = GetIniFile(GetConfiguration());
		int image = GetCheck((CButton*)GetDlgItem((CWnd*)page, 1046));
		int filter = GetCheck((CButton*)GetDlgItem((CWnd*)page, 1365)) | GetCheck((CButton*)GetDlgItem((CWnd*)page, 1366)) << 1;
		*(int*)((byte*)page + 268) = image;
		*(ushort*)((byte*)page + 272) = (ushort)filter;
		WriteIniString(ini, "Jitter", "Image", image.ToString());
		WriteIniString(ini, "Jitter", "Filter", filter.ToString());
	}

	/// <summary>The jitter page's image option ([Jitter] Image), or def.</summary>
	internal static unsafe void LoadJitterImage(Velsalor.AppConfiguration* configuration, int* value, int def)
	{
		*value = int.Parse(ReadIniString(GetIniFile(configuration), "Jitter", "Image", def.ToString()));
	}

	/// <summary>The jitter page's filter options ([Jitter] Filter), or def.</summary>
	internal static unsafe void LoadJitterFilter(Velsalor.AppConfiguration* configuration, ushort* value, ushort def)
	{
		*value = ushort.Parse(ReadIniString(GetIniFile(configuration), "Jitter", "Filter", def.ToString()));
	}

	/// <summary>The jitter page's image and filter parts after its options are set. Nothing in the
	/// sources says what they show beyond the check boxes InitJitterControls has set.</summary>
	internal static unsafe void ImageRefresh(CJitterDlg* dialog)
	{
	}

	internal static unsafe void FilterRefresh(CJitterDlg* dialog)
	{
	}
}
