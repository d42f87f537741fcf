// The trigger setup (Velsalor.Configuration.TriggerSetup, 132 bytes: shutter +4, readout +12, MCP
// gating +20, sweep units +28 and +44, PC gating +60, each with its mode at +4; tag type +124,
// id +128). The app holds one at +7620; the configuration keeps it in the INI file's
// [TriggerSetup] section.
using System.Globalization;
using System.Runtime.InteropServices;
using Velsalor.Configuration;

namespace Velsalor.Configuration
{
	/// <summary>
	/// No fields are declared, so the 132 bytes are opaque here and each part is reached through a
	/// pointer accessor such as GetShutterSetup or GetSweepUnitSetup.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 132)]
	internal struct TriggerSetup { }

	/// <summary>
	/// Eight bytes, which fits the 8-byte step from the shutter part at +4 to the readout part at
	/// +12.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct TSShutter
	{
		/// <summary>
		/// It has no named members: ReadTriggerSetup casts the INI number straight to it, so
		/// whatever integer the file holds is stored as is.
		/// </summary>
		internal enum eTM_Shutter { }
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct TSReadout
	{
		internal enum eTM_Readout { }
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct TSMCPGating
	{
		/// <summary>
		/// Members take the implicit values 0 to 4, so an INI McpGating entry of 4 means
		/// eTM_MCPGating_LaserCheck.
		/// </summary>
		internal enum eTM_MCPGating { eTM_MCPGating_1, eTM_MCPGating_2, eTM_MCPGating_INT, eTM_MCPGating_EXT, eTM_MCPGating_LaserCheck }
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct TSPCGating
	{
		/// <summary>
		/// Implicit values 0 to 6; for example, 4 is eTM_PCGating_INT and 6 is
		/// eTM_PCGating_LaserCheck.
		/// </summary>
		internal enum eTM_PCGating { eTM_PCGating_1, eTM_PCGating_2, eTM_PCGating_3, eTM_PCGating_4, eTM_PCGating_INT, eTM_PCGating_EXT, eTM_PCGating_LaserCheck }
	}

	/// <summary>+4 the mode, +8 the disabled flag, +12 the unit number.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct TSSweepUnit
	{
		/// <summary>
		/// The only member, eTM_SweepUnit1, is 0, and both sweep units store their mode as this
		/// type.
		/// </summary>
		internal enum eTM_SweepUnit { eTM_SweepUnit1 }
	}

	/// <summary>
	/// It has no named members, so the TagSetupType number is kept as read.
	/// </summary>
	internal enum eTagSetupType { }
}

internal partial class Module1
{
	/// <summary>
	/// Read and write use the same section and the same key names, so a written setup reads back
	/// unchanged.
	/// </summary>
	private const string TriggerSection = "TriggerSetup";

	/// <summary>
	/// This is plain pointer arithmetic, with no copy, so whatever is read through this pointer
	/// changes the app's live setup.
	/// </summary>
	internal static unsafe TriggerSetup* GetTriggerSetup(COpto32App* app) => (TriggerSetup*)((byte*)app + 7620);

	/// <summary>
	/// The current value, formatted invariantly, is passed as the default. A missing key therefore
	/// gives the value back unchanged: a current value of 3 becomes "3", which parses back to 3.
	/// Text that is not a number makes long.Parse throw FormatException, and the parts already set
	/// stay changed.
	/// </summary>
	private static unsafe long ReadIniNumber(Velsalor.IniFile* ini, string key, long current) => long.Parse(ReadIniString(ini, TriggerSection, key, current.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

	/// <summary>
	/// The invariant culture keeps the text identical to what ReadIniNumber parses, whatever the
	/// machine's locale.
	/// </summary>
	private static unsafe void WriteIniNumber(Velsalor.IniFile* ini, string key, long value) => WriteIniString(ini, TriggerSection, key, value.ToString(CultureInfo.InvariantCulture));

	/// <summary>The trigger setup as the configuration keeps it; a key it lacks leaves that part
	/// as it is.</summary>
	internal static unsafe void ReadTriggerSetup(Velsalor.AppConfiguration* configuration, TriggerSetup* setup)
	{
		Velsalor.IniFile* ini = GetIniFile(configuration);
		// The getter runs first to supply the default, and the setter then stores the result. Each
		// part follows this pattern, so a key the file lacks writes the old mode back.
		SetShutterMode(GetShutterSetup(setup), (TSShutter.eTM_Shutter)ReadIniNumber(ini, "Shutter", (int)GetShutterMode(GetShutterSetup(setup))));
		SetReadoutMode(GetReadoutSetup(setup), (TSReadout.eTM_Readout)ReadIniNumber(ini, "Readout", (int)GetReadoutMode(GetReadoutSetup(setup))));
		SetMcpGatingMode(GetMcpGatingSetup(setup), (TSMCPGating.eTM_MCPGating)ReadIniNumber(ini, "McpGating", (int)GetMcpGatingMode(GetMcpGatingSetup(setup))));
		SetPcGatingMode(GetPcGatingSetup(setup), (TSPCGating.eTM_PCGating)ReadIniNumber(ini, "PcGating", (int)GetPcGatingMode(GetPcGatingSetup(setup))));
		// The two sweep units share one layout and sit at different offsets, so the same accessors
		// serve both.
		TSSweepUnit* first = GetSweepUnitSetup(setup);
		TSSweepUnit* second = GetSecondSweepUnitSetup(setup);
		SetSweepUnitMode(first, (TSSweepUnit.eTM_SweepUnit)ReadIniNumber(ini, "SweepUnit1", (int)GetSweepUnitMode(first)));
		// The flag is stored as 0 or 1, and any nonzero number read counts as disabled. A file
		// value of 2 gives true, and the next write stores it as 1.
		SetSweepUnitDisabled(first, ReadIniNumber(ini, "SweepUnit1Disabled", IsSweepUnitDisabled(first) ? 1 : 0) != 0);
		SetSweepUnitNo(first, (uint)ReadIniNumber(ini, "SweepUnit1No", GetSweepUnitNo(first)));
		SetSweepUnitMode(second, (TSSweepUnit.eTM_SweepUnit)ReadIniNumber(ini, "SweepUnit2", (int)GetSweepUnitMode(second)));
		SetSweepUnitDisabled(second, ReadIniNumber(ini, "SweepUnit2Disabled", IsSweepUnitDisabled(second) ? 1 : 0) != 0);
		SetSweepUnitNo(second, (uint)ReadIniNumber(ini, "SweepUnit2No", GetSweepUnitNo(second)));
		SetTagSetupType(setup, (eTagSetupType)ReadIniNumber(ini, "TagSetupType", (int)GetTagSetupType(setup)));
		SetSetupId(setup, (uint)ReadIniNumber(ini, "Id", GetSetupId(setup)));
	}

	/// <summary>
	/// This mirrors ReadTriggerSetup key for key. Every part is written, including ones that were
	/// never read from the file.
	/// </summary>
	internal static unsafe void WriteTriggerSetup(Velsalor.AppConfiguration* configuration, TriggerSetup* setup)
	{
		Velsalor.IniFile* ini = GetIniFile(configuration);
		WriteIniNumber(ini, "Shutter", (int)GetShutterMode(GetShutterSetup(setup)));
		WriteIniNumber(ini, "Readout", (int)GetReadoutMode(GetReadoutSetup(setup)));
		WriteIniNumber(ini, "McpGating", (int)GetMcpGatingMode(GetMcpGatingSetup(setup)));
		WriteIniNumber(ini, "PcGating", (int)GetPcGatingMode(GetPcGatingSetup(setup)));
		TSSweepUnit* first = GetSweepUnitSetup(setup);
		TSSweepUnit* second = GetSecondSweepUnitSetup(setup);
		WriteIniNumber(ini, "SweepUnit1", (int)GetSweepUnitMode(first));
		// The bool is written as 1 or 0, which is the form the reader's != 0 test expects.
		WriteIniNumber(ini, "SweepUnit1Disabled", IsSweepUnitDisabled(first) ? 1 : 0);
		// The unsigned unit number widens to long without loss.
		WriteIniNumber(ini, "SweepUnit1No", GetSweepUnitNo(first));
		WriteIniNumber(ini, "SweepUnit2", (int)GetSweepUnitMode(second));
		WriteIniNumber(ini, "SweepUnit2Disabled", IsSweepUnitDisabled(second) ? 1 : 0);
		WriteIniNumber(ini, "SweepUnit2No", GetSweepUnitNo(second));
		WriteIniNumber(ini, "TagSetupType", (int)GetTagSetupType(setup));
		WriteIniNumber(ini, "Id", GetSetupId(setup));
	}
}
