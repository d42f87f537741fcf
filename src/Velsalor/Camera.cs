// The program's own streak-camera types, as opaque blocks of their 32-bit size; the code reads
// them at fixed byte offsets (src/Module1.StreakCamera.cs, Module1.SweepUnitData.cs, Module1.Curve.cs).
// Module1.SweepUnitData.cs names the camera bare (`StreakCamera*`) as well as qualified.
global using StreakCamera = Velsalor.StreakCamera;
using System.Runtime.InteropServices;

namespace Velsalor
{
	// +0 a word; +4 std::vector<SweepUnitData*> (24 bytes: +0 its aux-container pointer, +8 the
	// allocator, +12/+16/+20 begin/end/end of storage), so begin/end/capacity sit at camera
	// +16/+20/+24. Public because the public FormSplashScreen takes a StreakCamera*.
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	public struct StreakCamera
	{
	}

	// +0 a word, +4 the unit type, +8 the unit identifier (GetSweepUnitDataType / GetSweepUnitDataId).
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct SweepUnitData
	{
	}

	// 52 bytes as ResetOptoStatus clears it; the control-unit dialog holds one at +120.
	[StructLayout(LayoutKind.Sequential, Size = 52)]
	internal struct tagOptoStatus
	{
	}

	// The control-unit panel keeps one at +172 (+30: the units present, which enable its device
	// switches) and the units' tagUnitConfig right after it, at +204 and +722.
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct tagCameraConfig
	{
	}

	// 518 bytes apart in the control-unit panel; +514 is 65535 when the unit's output cannot be
	// switched.
	[StructLayout(LayoutKind.Sequential, Size = 518)]
	internal struct tagUnitConfig
	{
	}

	internal enum eStreakCameraType
	{
		Standard
	}

	internal enum eStreakCameraInterfaceType
	{
		Default
	}
}
