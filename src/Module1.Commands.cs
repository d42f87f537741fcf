// The image view's key commands that src/Module1.ImageView.cs dispatches (DispatchKeyCommand, OnArrowKey)
// but does not hold. The sources say no more of them than their names, keys and enabling rules;
// each runs the part of the program that its name names.
using System;
using System.Text;

internal partial class Module1
{
	private static unsafe CControlUnitDlg* s_controlUnitDlg;

	private static unsafe COpto32App* CurrentApp() => (COpto32App*)AfxGetApp();

	/// <summary>'A': the grabber's frames added onto the document's picture with the picture
	/// arithmetic, as many as its accumulation (+12188, at least one); the views show the sum at
	/// the display level.</summary>
	internal static unsafe void AccumulateFrames(COpto32Doc* document)
	{
		GrabFrames(document, Math.Max(1, *(int*)((byte*)document + 12188)));
		LockDocument(document);
		RenderDib((CDib*)((byte*)document + 3784), *(int*)((byte*)document + 12108), *(short*)((byte*)document + 12268));
		UnlockDocument(document);
		UpdateAllViews((CDocument*)document, 0, 0, 0);
	}

	/// <summary>'C': the calibration dialog on the app's horizontal and vertical calibrations;
	/// what it holds when it ends with OK becomes the app's, and the view is painted again.</summary>
	internal static unsafe void CalibrateView(COpto32View* view)
	{
		COpto32App* app = CurrentApp();
		var dialog = (CCalibrationDlg*)@new((uint)sizeof(CCalibrationDlg));
		CalibrationDlgClass.Construct(dialog);
		CopyCalibration((CCalibration*)((byte*)dialog + 120), &app->m_horizontalCalibration);
		CopyCalibration((CCalibration*)((byte*)dialog + 2800), &app->m_verticalCalibration);
		if (WndMap.DoModal((CDialog*)dialog, (CWnd*)view) == IDOK)
		{
			CopyCalibration(&app->m_horizontalCalibration, (CCalibration*)((byte*)dialog + 120));
			CopyCalibration(&app->m_verticalCalibration, (CCalibration*)((byte*)dialog + 2800));
			InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
		}
		delete(dialog);
	}

	/// <summary>'D': the streak camera's sweep-unit mode switched between 0 and 1 (the mode the
	/// control-unit panel sets for a unit of type 18).</summary>
	internal static unsafe void ToggleSubsampling(COpto32View* view)
	{
		StreakCamera* camera = GetStreakCamera(CurrentApp());
		SetSbuMode(camera, GetSbuMode(camera, true) == 0 ? 1 : 0);
	}

	/// <summary>'E': the acquisition panel (app +2080) shown, made from its template the first
	/// time; its timer (1, every 250 ms) polls the grabber's status (OnTimer) until it closes
	/// (CloseAcquirePanel).</summary>
	internal static unsafe void OpenGrabberSettings(COpto32View* view)
	{
		var panel = (CAcquireSystemDlg*)((byte*)CurrentApp() + 2080);
		if (panel->m_hWnd == null)
		{
			AcquireSystemDlgClass.Construct(panel);
			CreateDialogWindow((CDialog*)panel, null);
		}
		ShowWindow((CWnd*)panel, 5);
		UpdateControlStates(panel);
		SetTimer((int)panel->m_hWnd, 1u, 250u, 0);
	}

	/// <summary>'F': the largest of the View menu's ratios at which the picture fits the view's
	/// client area, else 1/4.</summary>
	internal static unsafe void FitToWindow(COpto32View* view)
	{
		CMemPict* picture = (CMemPict*)(*(int*)((byte*)view + 84) + 12088);
		tagRECT client;
		GetClientRect((HWND__*)*(int*)((byte*)view + 32), &client);
		foreach (uint id in new uint[] { 32869, 32875, 32874, 32873, 32870, 32871, 32872 })
		{
			SetZoomFromMenu(view, id);
			CSize size = new CSize { cx = picture->xSize, cy = picture->ySize };
			ScaleSize(view, &size);
			if (size.cx <= client.right && size.cy <= client.bottom)
			{
				break;
			}
		}
	}

	/// <summary>'G', 'S': the acquisition starts.</summary>
	internal static unsafe void ResumeAcquisition(COpto32View* view) => StartAcquisition(view);

	internal static unsafe void StartGrab(COpto32View* view) => StartAcquisition(view);

	/// <summary>'H': a horizontal profile window on this document, a child frame (CMDIChildWnd)
	/// in the MDI client of the document's image window: the profile document takes the picture's
	/// column sums, the view shows all of it on a 1-2-5 scale above their maximum, the profile is
	/// analysed and the view painted.</summary>
	internal static unsafe void OpenHProfileWindow(COpto32Doc* document)
	{
		CView* view = DocTemplates.OpenNew(GetHProfileDocClass(), GetMdiChildWndClass(), GetHProfileViewClass(), ImageWindowClient(document));
		if (view != null)
		{
			SetHProfileDocument((CHProfile32Doc*)view->m_pDocument, document);
			TakeProfile((byte*)view->m_pDocument, document, false);
			ResetViewState((CHProfile32View*)view);
			ScaleToProfile((byte*)view->m_pDocument, 92, (short*)((byte*)view + 100), (short*)((byte*)view + 102));
			AnalyseHProfile((CHProfile32View*)view);
			InvalidateRect(view->m_hWnd, null, 1);
		}
	}

	/// <summary>'V': a vertical profile window on this document, as 'H' opens the horizontal one,
	/// on the picture's row sums.</summary>
	internal static unsafe void OpenVProfileWindow(COpto32Doc* document)
	{
		CView* view = DocTemplates.OpenNew(GetVProfileDocClass(), GetMdiChildWndClass(), GetVProfileViewClass(), ImageWindowClient(document));
		if (view != null)
		{
			SetVProfileDocument((CVProfile32Doc*)view->m_pDocument, document);
			TakeProfile((byte*)view->m_pDocument, document, true);
			InitializeViewRange((CVProfile32View*)view);
			ScaleToProfile((byte*)view->m_pDocument, 96, (short*)((byte*)view + 124), (short*)((byte*)view + 126));
			AnalyseVProfile((CVProfile32View*)view);
			InvalidateRect(view->m_hWnd, null, 1);
		}
	}

	/// <summary>'I': the document's title and its picture's size told in a message box.</summary>
	internal static unsafe void ShowImageInfo(COpto32Doc* document)
	{
		CMemPict* picture = (CMemPict*)((byte*)document + 12088);
		string text = CStringData.Get((byte*)document + 32) + ": " + picture->xSize + " x " + picture->ySize;
		fixed (byte* p = Encoding.Default.GetBytes(text + "\0"))
		{
			AfxMessageBox((sbyte*)p, 0x40u, 0u);
		}
	}

	/// <summary>'J': the setup-correction dialog (the correction and jitter settings kept in the
	/// configuration).</summary>
	internal static unsafe void OpenSetupCorrection(COpto32View* view)
	{
		var dialog = (CSetupCorrection*)@new((uint)sizeof(CSetupCorrection));
		SetupCorrectionClass.Construct(dialog);
		WndMap.DoModal((CDialog*)dialog, (CWnd*)view);
		delete(dialog);
	}

	/// <summary>'M': the grabber's next frame taken and shown.</summary>
	internal static unsafe void CaptureImage(COpto32View* view) => UpdateDisplay(view);

	/// <summary>Whether the app's streak camera has a sweep unit.</summary>
	internal static unsafe int IsSweepUnitAvailable(COpto32App* app)
	{
		StreakCamera* camera = GetStreakCamera(app);
		return IsSweepUnit1Available(camera, false) || IsSweepUnit2Available(camera, false) ? 1 : 0;
	}

	/// <summary>'N': the control-unit panel (the sweep units' speed and delay) shown; one made from
	/// its template when none is open.</summary>
	internal static unsafe void ShowSweepSettings(COpto32App* app)
	{
		if (s_controlUnitDlg != null && IsWindowVisible(*(int*)((byte*)s_controlUnitDlg + 32)) != 0)
		{
			return;
		}
		if (s_controlUnitDlg != null)
		{
			DestroyWindow(*(int*)((byte*)s_controlUnitDlg + 32));
		}
		s_controlUnitDlg = (CControlUnitDlg*)@new((uint)sizeof(CControlUnitDlg));
		ControlUnitDlgClass.Construct(s_controlUnitDlg);
		CreateDialogWindow((CDialog*)s_controlUnitDlg, null);
	}

	/// <summary>'O': the colour dialog on the document's display window (filter kind 2: start
	/// +12264, length +12266; all 256 levels when none is set); on OK the document shows the
	/// window the dialog holds.</summary>
	internal static unsafe void OpenColorDialog(COpto32View* view)
	{
		byte* document = (byte*)*(int*)((byte*)view + 84);
		var dialog = (CColorDlg*)@new((uint)sizeof(CColorDlg));
		ColorDlgClass.Construct(dialog);
		bool hasWindow = *(ushort*)(document + 12266) != 0;
		*(short*)((byte*)dialog + 368) = hasWindow ? *(short*)(document + 12264) : (short)0;
		*(ushort*)((byte*)dialog + 370) = hasWindow ? *(ushort*)(document + 12266) : (ushort)256;
		int result = WndMap.DoModal((CDialog*)dialog, (CWnd*)view);
		if (result == IDOK)
		{
			*(short*)(document + 12252) = 2;
			*(short*)(document + 12264) = *(short*)((byte*)dialog + 368);
			*(ushort*)(document + 12266) = *(ushort*)((byte*)dialog + 370);
			ApplyImageFilter((COpto32Doc*)document);
			InvalidateRect(*(int*)((byte*)view + 32), 0, 1);
		}
		delete(dialog);
	}

	/// <summary>'P': the form the start asks the pixel sizes with; on OK they are kept.</summary>
	internal static unsafe void ShowPixelSizeForm(COpto32App* app) => Opto32.Program.AskPixelSize(app, form => form.ShowDialog());

	/// <summary>'T': the trigger setup (app +7620) read again from the configuration and sent to
	/// the streak camera: its photocathode and MCP gating, the trigger armed.</summary>
	internal static unsafe void ResendTriggerSetup(COpto32View* view)
	{
		COpto32App* app = CurrentApp();
		ReadTriggerSetup(GetConfiguration(), GetTriggerSetup(app));
		ApplyGatings(app);
		RefreshSweepTrigger(app);
	}

	/// <summary>'U': the streak camera's status (its units present and their types) read into the
	/// app (+1492) again.</summary>
	internal static unsafe void UpdateUnits(COpto32View* view)
	{
		COpto32App* app = CurrentApp();
		GetStatus(GetStreakCamera(app), (Velsalor.tagOptoStatus*)((byte*)app + 1492));
	}

	/// <summary>The arrow keys scroll the image a line.</summary>
	internal static unsafe void MoveLeft(COpto32View* view) => ScrollBy(view, new CSize { cx = -((CScrollView*)view)->m_lineDev.cx }, 1);

	internal static unsafe void MoveRight(COpto32View* view) => ScrollBy(view, new CSize { cx = ((CScrollView*)view)->m_lineDev.cx }, 1);

	internal static unsafe void MoveUp(COpto32View* view) => ScrollBy(view, new CSize { cy = -((CScrollView*)view)->m_lineDev.cy }, 1);

	internal static unsafe void MoveDown(COpto32View* view) => ScrollBy(view, new CSize { cy = ((CScrollView*)view)->m_lineDev.cy }, 1);
}
