// The profile windows' middle that src/Module1.HProfileDoc.cs, Module1.HProfileView.cs and Module1.VProfileView.cs leave out: the
// profile a profile document takes from its image document's picture, the analysis that the
// views run on it (peak and feet, centroid, half-maximum crossings, the Gaussian fit), and the
// views' OnDraw through CCurve's mapping (src/Module1.Curve.cs).
// Both profile documents keep the picture's rectangle at +92/+96/+100/+104 (left, top, right,
// bottom: the horizontal profile runs over +92..+100, the vertical one over +96..+104), the
// profile (int per position, on the native heap) at +128, the results at +5440 (peak, left and
// right foot, centroid, left and right half-maximum crossing: doubles, in picture positions)
// and the fit at +5488 (area, centre, sigma, baseline).
using System;
using System.Globalization;
using System.Text;

internal partial class Module1
{
	/// <summary>The MDI client the document's image window is in (0 when it has none).</summary>
	internal static unsafe int ImageWindowClient(COpto32Doc* document)
	{
		if (!DocTemplates.Views.TryGetValue((IntPtr)document, out var views) || views.Count == 0)
		{
			return 0;
		}
		return (int)GetParent(GetParent(((CView*)views[0])->m_hWnd));
	}

	/// <summary>The profile document takes the picture's rectangle and, under the image
	/// document's lock, the sum of each column over its rows (horizontal) or of each row over its
	/// columns (vertical). A document with no picture gives no profile.</summary>
	internal static unsafe void TakeProfile(byte* profileDocument, COpto32Doc* document, bool vertical)
	{
		CMemPict* picture = (CMemPict*)((byte*)document + 12088);
		free((void*)*(int*)(profileDocument + 128));
		*(int*)(profileDocument + 128) = 0;
		if (picture->ptr == null)
		{
			return;
		}
		int width = picture->xSize, height = picture->ySize;
		*(int*)(profileDocument + 92) = 0;
		*(int*)(profileDocument + 96) = 0;
		*(int*)(profileDocument + 100) = width - 1;
		*(int*)(profileDocument + 104) = height - 1;
		int* profile = (int*)calloc((uint)(vertical ? height : width), 4u);
		LockDocument(document);
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				profile[vertical ? y : x] += picture->ptr[y * width + x];
			}
		}
		UnlockDocument(document);
		*(int*)(profileDocument + 128) = (int)profile;
	}

	/// <summary>A curve holding the document's profile over its positions +first..+first+8.</summary>
	private static unsafe CCurve* ProfileCurve(byte* profileDocument, int first)
	{
		var curve = (CCurve*)@new((uint)sizeof(CCurve));
		ClearCurveData(curve);
		SetCurveData(curve, *(int*)(profileDocument + first), *(int*)(profileDocument + first + 8), (int*)*(int*)(profileDocument + 128));
		return curve;
	}

	/// <summary>The view's linear scale made CCurve's 1-2-5 full scale above the profile's maximum.</summary>
	internal static unsafe void ScaleToProfile(byte* profileDocument, int first, short* mantissa, short* exponent)
	{
		if (*(int*)(profileDocument + 128) == 0)
		{
			return;
		}
		CCurve* curve = ProfileCurve(profileDocument, first);
		ComputeAxisScale(curve, null, mantissa, exponent);
		delete(curve);
	}

	/// <summary>The horizontal profile's analysis over the view's selection (the whole profile
	/// when there is none), its results kept in the document, which is no longer dirty (+124).</summary>
	internal static unsafe void AnalyseHProfile(CHProfile32View* view)
	{
		byte* document = (byte*)*(int*)((byte*)view + 84);
		int* profile = (int*)*(int*)(document + 128);
		if (profile == null)
		{
			return;
		}
		uint length = (uint)(*(int*)(document + 100) - *(int*)(document + 92) + 1);
		double left, right, peak;
		ComputePeakPositions(view, profile, length, &left, &right, &peak);
		double centroid = ComputeCentroid(view, profile, length, left, right);
		double lower = ComputeMedianPosition(view, profile, length, left, centroid);
		double upper = ComputeMedianPosition(view, profile, length, right, centroid);
		StoreProfileResults(document, *(int*)(document + 92), new[] { peak, left, right, centroid, lower, upper });
	}

	/// <summary>The vertical profile's analysis, as the horizontal one's.</summary>
	internal static unsafe void AnalyseVProfile(CVProfile32View* view)
	{
		byte* document = (byte*)*(int*)((byte*)view + 84);
		int* profile = (int*)*(int*)(document + 128);
		if (profile == null)
		{
			return;
		}
		uint length = (uint)(*(int*)(document + 104) - *(int*)(document + 96) + 1);
		double left, right, peak;
		FindPeakBounds(view, profile, length, &left, &right, &peak);
		double centroid = ComputeCenterOfGravity(view, profile, length, left, right);
		double lower = FindHalfMaxPosition(view, profile, length, left, centroid);
		double upper = FindHalfMaxPosition(view, profile, length, right, centroid);
		StoreProfileResults(document, *(int*)(document + 96), new[] { peak, left, right, centroid, lower, upper });
	}

	/// <summary>The results (profile indices: peak, feet, centroid, crossings) kept at +5440 as
	/// positions, then the Gaussian fit over the samples between the feet, started from the peak:
	/// its height over the lower foot, the width the crossings give (FWHM = 2.3548 sigma), the
	/// lower foot as baseline; the fit leaves its result at +5488.</summary>
	private static unsafe void StoreProfileResults(byte* document, int origin, double[] results)
	{
		int* profile = (int*)*(int*)(document + 128);
		for (int i = 0; i < results.Length; i++)
		{
			*(double*)(document + 5440 + 8 * i) = results[i] + origin;
		}
		*(int*)(document + 124) = 0;
		int first = (int)results[1], count = (int)results[2] - first + 1;
		if (count < 4)
		{
			return;
		}
		double* par = (double*)(document + 5488);
		double baseline = Math.Min(profile[first], profile[first + count - 1]);
		par[2] = (results[5] - results[4]) / 2.3548;
		par[0] = (profile[(int)results[0]] - baseline) * par[2] * Math.Sqrt(6.28318);
		par[1] = results[0] + origin;
		par[3] = baseline;
		var t = (double*)malloc((uint)count * 8u);
		var y = (double*)malloc((uint)count * 8u);
		for (int i = 0; i < count; i++)
		{
			t[i] = first + i + origin;
			y[i] = profile[first + i];
		}
		var data = (int*)@new(8u);
		data[0] = (int)t;
		data[1] = (int)y;
		var fit = (GaussFit*)@new((uint)sizeof(GaussFit));
		var control = (lm_control_type*)@new((uint)sizeof(lm_control_type));
		SetDefaultControl(fit, control);
		RunLevenbergMarquardt(fit, count, 4, par, data, control);
		delete(control);
		delete(fit);
		delete(data);
		free(y);
		free(t);
	}

	/// <summary>CHProfile32View::OnDraw.</summary>
	internal static unsafe void OnDrawHProfile(CHProfile32View* view, CDC* pDC)
	{
		byte* v = (byte*)view;
		DrawProfile(pDC, *(int*)(v + 32), (byte*)*(int*)(v + 84), 92, *(short*)(v + 138), *(short*)(v + 140), *(int*)(v + 92), *(short*)(v + 100), *(short*)(v + 102), *(double*)(v + 112), *(short*)(v + 104), *(short*)(v + 106));
	}

	/// <summary>CVProfile32View::OnDraw.</summary>
	internal static unsafe void OnDrawVProfile(CVProfile32View* view, CDC* pDC)
	{
		byte* v = (byte*)view;
		DrawProfile(pDC, *(int*)(v + 32), (byte*)*(int*)(v + 84), 96, *(short*)(v + 158), *(short*)(v + 160), *(int*)(v + 116), *(short*)(v + 124), *(short*)(v + 126), *(double*)(v + 136), *(short*)(v + 128), *(short*)(v + 130));
	}

	/// <summary>The profile over the range shown (start..end across the client area) as a line
	/// through CCurve's mapping: linear, the view's full scale (mantissa × 10^exponent) above its
	/// offset over the client's height; log, decades from 10^logExponent (the offset the view
	/// keeps on the log scale) over it. Then the results as text lines.</summary>
	private static unsafe void DrawProfile(CDC* pDC, int hWnd, byte* document, int first, short start, short end, int log, short mantissa, short exponent, double offset, short decades, short logExponent)
	{
		if (*(int*)(document + 128) == 0)
		{
			return;
		}
		HDC__* hdc = pDC->m_hDC;
		tagRECT client;
		GetClientRect((HWND__*)hWnd, &client);
		CCurve* curve = ProfileCurve(document, first);
		SetCurveRange(curve, start, end);
		*(tagRECT*)((byte*)curve + 8212) = client;
		SetLogScale(curve, log);
		*(int*)((byte*)curve + 8236) = log != 0 ? 0 : (int)offset;
		*(short*)((byte*)curve + 8240) = log != 0 ? (short)1 : mantissa;
		*(short*)((byte*)curve + 8242) = log != 0 ? (short)(logExponent + 2) : exponent;
		*(float*)((byte*)curve + 13660) = (float)(log != 0 ? (double)client.bottom / decades : client.bottom / (mantissa * Math.Pow(10, exponent)));
		short lower = GetLowerBound(curve), upper = GetUpperBound(curve);
		for (short position = lower; position <= upper; position++)
		{
			float value;
			GetCurveValue(curve, position, &value);
			int x = client.right * (position - lower) / Math.Max(1, upper - lower);
			int y = ConvertToCurveIndex(curve, value);
			if (position == lower)
			{
				MoveToEx(hdc, x, y, null);
			}
			else
			{
				LineTo(hdc, x, y);
			}
		}
		delete(curve);
		double* results = (double*)(document + 5440);
		Func<double, string> format = value => value.ToString("0.##", CultureInfo.InvariantCulture);
		string[] lines =
		{
			"peak " + format(results[0]),
			"feet " + format(results[1]) + " " + format(results[2]),
			"centroid " + format(results[3]),
			"half-maximum width " + format(results[5] - results[4]),
			"fit centre " + format(results[7]) + " width " + format(2.3548 * results[8]),
		};
		for (int i = 0; i < lines.Length; i++)
		{
			fixed (byte* text = Encoding.Default.GetBytes(lines[i]))
			{
				TextOutA(hdc, 4, 4 + 16 * i, (sbyte*)text, lines[i].Length);
			}
		}
	}
}
