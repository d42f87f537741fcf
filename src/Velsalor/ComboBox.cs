// The program's wheel-safe combo box (Velsalor.Mfc.ComboBox, a CComboBox: +32 its window): its
// PreTranslateMessage (FilterMouseWheel, src/Module1.GeometricCorrection.cs) lets the wheel through only over it.
using System.Runtime.InteropServices;

namespace Velsalor.Mfc
{
	[StructLayout(LayoutKind.Sequential, Size = 84)]
	internal struct ComboBox { }
}

internal partial class Module1
{
	/// <summary>Whether the point (screen coordinates, as a message's pt) is over the combo box's
	/// window.</summary>
	internal static unsafe bool IsPointOverComboBox(Velsalor.Mfc.ComboBox* comboBox, int x, int y)
	{
		tagRECT rect;
		GetWindowRect((HWND__*)*(int*)((byte*)comboBox + 32), &rect);
		return PtInRect(&rect, new tagPOINT { x = x, y = y }) != 0;
	}
}
