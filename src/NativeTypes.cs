// The program's own native classes, as opaque blocks of their 32-bit size with the members the
// code names at their 32-bit offsets (the code reads the rest at raw offsets).
global using ReadOutCamera = Velsalor.ReadOutCamera;
using System.Runtime.InteropServices;

/// <summary>An axis calibration; embedded in CCalibrationDlg (+120, +2800) and CCurve.</summary>
[StructLayout(LayoutKind.Explicit, Size = 2680)]
internal unsafe struct CCalibration
{
	[FieldOffset(8)] internal short type;
	[FieldOffset(10)] internal short index;
	[FieldOffset(16)] internal double value;
	[FieldOffset(24)] internal double slope;
	[FieldOffset(32)] internal double beta;
	[FieldOffset(40)] internal double grooveDensity;
	[FieldOffset(48)] internal double mag;
	[FieldOffset(56)] internal double pixelsize;
	[FieldOffset(64)] internal double centerPixel;
	[FieldOffset(72)] internal double centerWavelength;
	[FieldOffset(80)] internal double focus;
	[FieldOffset(88)] internal int useImageSize;
	[FieldOffset(92)] internal int useTrigger;
	[FieldOffset(96)] internal short numVertCoord;
	[FieldOffset(98)] internal fixed short vertCoordX[256];
	[FieldOffset(616)] internal fixed double vertCoordV[256];
	[FieldOffset(2664)] internal TextBuffer mathFunc;
}

[StructLayout(LayoutKind.Sequential, Size = 5496)]
internal struct CCalibrationDlg { }

[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CArithmeticDlg { }

/// <summary>The acquisition settings panel (a dialog bar of the main frame, kept in the app at
/// +2080).</summary>
[StructLayout(LayoutKind.Explicit, Size = 2264)]
internal unsafe struct CAcquireSystemDlg
{
	[FieldOffset(32)] private int hWnd;
	internal HWND__* m_hWnd { get => (HWND__*)hWnd; set => hWnd = (int)value; }
	[FieldOffset(116)] internal CWnd m_ctrlTextAcquire;
	[FieldOffset(200)] internal CWnd m_ctrlCoadding;
	[FieldOffset(284)] internal CWnd m_ctrlDuration;
	[FieldOffset(368)] internal CWnd m_ctrlCombineY;
	[FieldOffset(452)] internal CWnd m_ctrlCombineX;
	[FieldOffset(536)] internal CWnd m_ctrlSubFaktRight;
	[FieldOffset(620)] internal CWnd m_ctrlSubFaktLeft;
	[FieldOffset(704)] internal CWnd m_ctrlLED;
	[FieldOffset(788)] internal CWnd m_ctrlLED2;
	[FieldOffset(872)] internal CWnd m_ctrlLevel;
	[FieldOffset(956)] internal CWnd m_ctrlIntTime;
	[FieldOffset(1040)] internal CWnd m_ctrlROIy0;
	[FieldOffset(1124)] internal CWnd m_ctrlROIy1;
	[FieldOffset(1208)] internal CWnd m_ctrlROIx0;
	[FieldOffset(1292)] internal CWnd m_ctrlROIx1;
	[FieldOffset(1376)] internal CWnd m_ctrlEPol;
	[FieldOffset(1460)] internal CWnd m_ctrlTVMode;
	[FieldOffset(1544)] internal CWnd m_ctrlTVShutter;
	[FieldOffset(1628)] internal CWnd m_ctrlSensor;
	[FieldOffset(1712)] internal CWnd m_ctrlSyncOut;
	[FieldOffset(1796)] internal CWnd m_ctrlProfil;
	[FieldOffset(1880)] internal CWnd m_ctrlCD;
	[FieldOffset(1964)] internal CWnd m_ctrlColorFilter;
	[FieldOffset(2048)] internal CWnd m_ctrlBitPerPixel;
	[FieldOffset(2132)] internal CWnd m_ctrlCam;
	[FieldOffset(2216)] internal int m_bAcquire;
	[FieldOffset(2220)] internal int configMode;
	[FieldOffset(2224)] internal FG_CAMERA_STATUS m_Status;
}

/// <summary>The application object (the code reads it at raw offsets up to +7752; the start keeps
/// the horizontal and vertical axis calibrations after that).</summary>
[StructLayout(LayoutKind.Explicit, Size = 13120)]
internal struct COpto32App
{
	[FieldOffset(7760)] internal CCalibration m_horizontalCalibration;
	[FieldOffset(10440)] internal CCalibration m_verticalCalibration;
}

[StructLayout(LayoutKind.Sequential, Size = 1048)]
internal struct CSpectrometerSetup { }

[StructLayout(LayoutKind.Sequential, Size = 856)]
internal struct CParametersConfig { }

[StructLayout(LayoutKind.Sequential, Size = 368)]
internal struct CStatusDialog { }

/// <summary>A point of the distortion grid: x at +0, y at +8, a flag byte at +16.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct GridPoint { }

[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct PointIterator
{
	[FieldOffset(4)] private int ptr;
	internal GridPoint* _Ptr { get => (GridPoint*)ptr; set => ptr = (int)value; }
}

namespace Hardware.Spectrometer
{
	/// <summary>A spectrometer; +4 is its connected flag.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct SpectrometerBase { }
}

/// <summary>A static text with its own colours and blinking (src/Module1.CalibrationDlg.cs; src/Module1.Curve.cs sets
/// its blink timer and the parent it notifies). +84 blink timer id, +88 text colour, +92/+96 blink text
/// colours, +100 background colour, +104/+108 blink background colours, +112/+116 text/background
/// blinking, +120/+124 their blink phases, +128/+136/+144 the background brushes, +152 parent,
/// +156 its message.</summary>
[StructLayout(LayoutKind.Sequential, Size = 160)]
internal struct CColorStaticST { }

/// <summary>The transit-time correction record (src/Module1.VProfileView.cs, src/Module1.SweepUnitData.cs).</summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct TransitTimeCorrectionData { }

// Calibration dialog, colour dialog, colour label and child frame (src/Module1.CalibrationDlg.cs).

/// <summary>The colour dialog: sliders +116 (1467) and +200 (1466), the preview +284 (1067), the
/// range start +368 and length +370, the preview's 256 grey levels +372 (RGBQUAD), the preview
/// timer +1440, its re-entry guard +1444, check box 1049 kept at +1448.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1452)]
internal struct CColorDlg { }

/// <summary>An image window's frame (an MDI child); +240 is the last size type.</summary>
[StructLayout(LayoutKind.Sequential, Size = 244)]
internal struct CChildFrame { }

// Control-unit panel, profile curve, correction and comment dialogs, DIB (src/Module1.Curve.cs).

/// <summary>The streak camera's control-unit panel: the camera status (Velsalor.tagOptoStatus) at
/// +120, unit data at +202/+718/+1236, the poll thread's run flag at +1240, +1248 set while
/// active.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1252)]
internal struct CControlUnitDlg { }

/// <summary>A profile curve: 2048 float samples at +8, data range +8200/+8204, owner window
/// +8208, plot rectangle +8212, selected range +8228/+8232, scale +8236..+8242, calibration +8280,
/// axis calibration +10976, pixels per unit (float) +13660.</summary>
[StructLayout(LayoutKind.Sequential, Size = 13664)]
internal struct CCurve { }

/// <summary>The correction dialog: the limit check state +124, controls at +132 and +216, the
/// limit check box +376.</summary>
[StructLayout(LayoutKind.Sequential, Size = 380)]
internal struct CCorrection { }

/// <summary>The comment dialog: the comment (CString) at +116.</summary>
[StructLayout(LayoutKind.Sequential, Size = 120)]
internal struct CCommentDlg { }

/// <summary>A command; its id at +208.</summary>
[StructLayout(LayoutKind.Sequential, Size = 212)]
internal struct CCommand { }

/// <summary>A device-independent bitmap (CreateDib's 84 bytes; the image document holds one at
/// +3784); +0 names its runtime class, +4 its colour table (256 RGBQUAD grey levels, set by the
/// display filter), +8/+12 its width and height, +16 its 8-bit rows.</summary>
[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct CDib { }

/// <summary>A TIFF directory entry: id, type, count, value.</summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct TIFF_TAG { }

// The vertical profile window and the uniformity dialog (src/Module1.VProfileView.cs).
/// <summary>+84 the image document, +96/+104 the first and last position, +116 a flag, +124 the
/// dirty flag, +5488.. the Gaussian fit (area, centre, sigma, baseline), +5644 the lock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 5672)]
internal struct CVProfile32Doc { }

/// <summary>+84 the document, +112 the display mode, +116 log scale, +124/+126 the scale's 1-2-5
/// mantissa and exponent, +128/+130 the log decades and exponent, +136 the offset, +144/+146 the
/// selection, +148/+152/+156 the drag (button down, moved, mode), +158/+160 the range shown.</summary>
[StructLayout(LayoutKind.Sequential, Size = 360)]
internal struct CVProfile32View { }

[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CUniformityDlg { }

// Timing controllers and the tab button (src/Module1.SweepUnitData.cs, src/Module1.TimingController.cs).
namespace Hardware.TimingController
{
	/// <summary>What every timing controller begins with: +4 its sweep unit number, +32 its device
	/// id (the connection dialog's type: 1 TDC, 2 DG645, 3 internal delay), +56 its ready flag.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 60)]
	internal struct TCDeviceType { }

	[StructLayout(LayoutKind.Sequential, Size = 60)]
	internal struct TCBase { }

	/// <summary>A Stanford DG645 delay generator: +60 the handle of its serial port, +136 its
	/// critical section.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 160)]
	internal struct TCDG645 { }

	/// <summary>The streak camera's internal delay: +120 the camera.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 124)]
	internal struct TCInternalDelay { }

	/// <summary>A TDC: +112 its serial port, +328 its critical section.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 352)]
	internal struct TCTDC { }
}

/// <summary>The TDC's serial port: +36 the monitoring thread is alive, +40 its shutdown event, +44
/// the port's handle, +144/+148 the event mask and write buffer size, +153 running.</summary>
[StructLayout(LayoutKind.Sequential, Size = 216)]
internal struct CTDCSerialPort { }

/// <summary>A bitmap button that can act as a tab: +32 its window, +56 its owner, +84 margins set,
/// +104/+108 the margins, +112 its icon, +116 its bitmap, +120 the bitmap's mask, +124/+128 the
/// bitmap's size, +132 tab colour set, +136 the tab colour, +140 checked.</summary>
[StructLayout(LayoutKind.Sequential, Size = 144)]
internal struct CSXButton { }

// Spectrometer, setup-correction, sequence, photon-counting and password dialogs, progress bar,
// readout sensor and ROI (src/Module1.ProgressBarAndSensorSize.cs).
namespace Hardware.Spectrometer
{
	/// <summary>A PI Acton spectrometer on RS-232: +4 connected, +8 its serial port, +160 busy,
	/// +164 the window that owns the port.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 168)]
	internal struct SpectrometerPIActon { }
}

/// <summary>A serial port: +36 the monitoring thread is alive, +40 its shutdown event, +44 the
/// port's handle, +144/+148 the event mask and write buffer size.</summary>
[StructLayout(LayoutKind.Sequential, Size = 156)]
internal struct CSerialPort { }

/// <summary>The password dialog: the text typed (CString) at +116, the edit 1404 at +120.</summary>
[StructLayout(LayoutKind.Sequential, Size = 204)]
internal struct CPassword { }

/// <summary>The photon-counting dialog: control 1352 at +116, the update timer's id +3300, set
/// while an update runs +3304, the counting mode (check box 1049) +3308.</summary>
[StructLayout(LayoutKind.Sequential, Size = 3312)]
internal struct CPhotonCountingDlg { }

/// <summary>The sequence dialog: controls at +116 (1516), +276 (1025), +360 (1016), +444 (1369),
/// +528 (1371), +612 (1047); check states +696 (1048), +700 (1049), +704 (1050), +708 (1047); the
/// view +712; check 1387's state +724; the sequence's function codes (words) +750, their count
/// +1260.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1264)]
internal struct CSequenceDlg { }

/// <summary>The setup-correction dialog's tab control: its pages (CWnd*) at +84, the page shown
/// +96.</summary>
[StructLayout(LayoutKind.Sequential, Size = 100)]
internal struct CSetupCorrectionTabControl { }

/// <summary>The setup-correction dialog: its tab control (1542) at +124, so the correction page is
/// at +208 and the jitter page at +212.</summary>
[StructLayout(LayoutKind.Sequential, Size = 224)]
internal struct CSetupCorrection { }

/// <summary>A progress bar in the status bar (a CProgressCtrl): +84 its width, +92 its message
/// (CString).</summary>
[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CProgressBar { }

/// <summary>A sensor's size: maximum +0/+4, used +8/+12, position +16/+20.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct SensorSizeData { }

/// <summary>A region of interest (the image document keeps them 24 bytes apart); +20 its type.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct Roi { }

/// <summary>The ping helper: +0 the module of its ICMP library.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _CPING { }

/// <summary>The image view, a CScrollView (+32 window, +84 document, scroll sizes +100..): +296 the
/// text received (CString), +3352 busy, +263412 acquisition steps, +263424 its start tick, +263464
/// its timer running, +263476 the display level shown, +263480/+263484 the zoom ratio, +263572 the
/// timer's id, +264114 fit the frame after a zoom out.</summary>
[StructLayout(LayoutKind.Sequential, Size = 265736)]
internal struct COpto32View { }

/// <summary>The jitter dialog (src/Module1.MainFrameDialogs.cs): control 1015 at +116, the image option +268, the
/// filter options (a word: bit 0 radio 1365, bit 1 radio 1366) +272.</summary>
[StructLayout(LayoutKind.Sequential, Size = 276)]
internal struct CJitterDlg { }

namespace Velsalor
{
	/// <summary>The readout camera: its sensor's size (SensorSizeData) at +0.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct ReadOutCamera { }
}

// Horizontal profile window, Gaussian fit, image information (src/Module1.HProfileDoc.cs, Module1.HProfileView.cs).

/// <summary>The profile document: +84 the image document, +88 live, +92/+100 first and last
/// position, +116 a flag, +5488.. the Gaussian fit (area, centre, sigma, baseline), +5520.. the
/// series and marker switches, +5560.. the series values, +5644 its lock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 5672)]
internal struct CHProfile32Doc { }

/// <summary>The profile view: a CView (+32 window, +84 document) with its scale, range and
/// selection fields from +88.</summary>
[StructLayout(LayoutKind.Sequential, Size = 384)]
internal struct CHProfile32View { }

[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CGammaDlg { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct Equi { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GaussFit { }

/// <summary>The fit's control block: ftol +0, xtol +8, gtol +16, epsilon +24, stepbound +32,
/// fnorm +40, maxcall +48, nfev +52, info +56.</summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct lm_control_type { }

/// <summary>Three flags at +8..+10, two values at +16 and +24 (kept in the image document).</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct ImageInformation { }

namespace Velsalor
{
	/// <summary>Frames in the window +0, window start +4, last tick +8, last rate +12.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct Fps { }
}

namespace Velsalor.Imaging
{
	/// <summary>A 16-bit TIFF image; +32 its vector of directory entries.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 56)]
	internal struct TiffGrayScale16Bit { }

	/// <summary>A 12-byte TIFF directory entry.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct sTIFF_IMAGE_FILE_DIRECTOR { }
}

// The application, the image document and the about box (src/Module1.AppDocument.cs).

/// <summary>The image document: a CDocument (+32 title), its DIB +3784, its lock +12064, its
/// picture (CMemPict) +12088, the subtraction +12184 and accumulation +12188 settings, the readout
/// mode +12232, the state +12236 (0 idle, 1 acquiring), the display filter (kind +12252: 0 plain,
/// 1 gamma +12256, 2 window: start +12264, length +12266, display level +12268), the ROI table (24
/// bytes a slot from +12276, the one selected +12324), holding a picture +17716 from the camera
/// +17736, the grabber flag +17788, the sweep units' regions (vector&lt;int&gt;) +17796, four
/// region slots +17848, the image information +17888.</summary>
[StructLayout(LayoutKind.Sequential, Size = 17920)]
internal struct COpto32Doc { }

/// <summary>The about box: five texts (CString) +116 to +132.</summary>
[StructLayout(LayoutKind.Sequential, Size = 136)]
internal struct CAboutDlg { }

/// <summary>The slot of a GCHandle to a FormTimingController (a 32-bit int).</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct TimingControllerHandleSlot { }

/// <summary>The slot of a GCHandle to a FormTriggerSetup (a 32-bit int).</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct TriggerSetupHandleSlot { }

/// <summary>A 256-character buffer.</summary>
[StructLayout(LayoutKind.Sequential, Size = 256)]
internal struct CharBuffer256 { }

// Geometric correction (src/Module1.GeometricCorrection.cs).

/// <summary>The slot of a GCHandle to a FormGeometricalCorrectionSetup (a 32-bit int).</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleSlot { }

// The main frame, the info, linear-calibration and filter dialogs, Lines (src/Module1.MainFrameDialogs.cs).

/// <summary>The main window (an MDI frame): its tool combo box +1488.</summary>
[StructLayout(LayoutKind.Sequential, Size = 1572)]
internal struct CMainFrame { }

/// <summary>The info dialog: the animation's direction +116 and percent +120, the text 1544 +124,
/// the progress bar 1417 +208, the GDI+ token +292.</summary>
[StructLayout(LayoutKind.Sequential, Size = 296)]
internal struct CInfoDlg { }

[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CLinearCalDlg { }

[StructLayout(LayoutKind.Sequential, Size = 116)]
internal struct CManageFilterDlg { }

/// <summary>Three buffers (+0, +4 doubles, +8 shorts), two counters (+12, +16), a tag byte +20.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct Lines { }
