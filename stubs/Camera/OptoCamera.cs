// Stand-in for the streak camera SDK and the frame grabber (the OptoCamera* / OptoFGrabber*
// functions the program calls); a device stand-in. One camera is connected until
// OptoCameraUnlink. It keeps what is set through it and gives it back through the matching Get*
// (readDirect is ignored: cache and device agree). Units are numbered 1 and 2; a call for a unit
// that is absent fails and changes nothing. The sweep units, MCP, shutter, option and serial
// number come from OptoCamera.ini beside the program (plain key=value lines, # or ; comments),
// else the defaults below.
//
// tagOptoStatus as OptoCameraGetStatus fills it (52 bytes):
//   +0  ushort flags: bit 0/1 unit 1/2 present, bit 2/3 unit 1/2 enabled, bit 7 device disabled
//   +4  int option          +8  trigger         +10 trigger CATH    +12 shutter
//   +14 MCP gain            +16 CATH gain       +18 acquire mode    +20 int SBU mode
//   +24 int panel control   +28 focus           +30 speed unit 1    +32 delay unit 1
//   +34 speed unit 2        +36 delay unit 2    +40 int unit 1 locked (always 0)
//   +44 unit 1 type         +46 unit 2 type     +48 int unit 2 locked (always 0)
// tagCameraConfig (32): +0 int MCP, +4 int shutter, +8 int option, +12 ushort number of shutter
//   modes, +14 ushort[8] their shutter values (closed 0, open 1), +30 ushort units present.
// tagUnitConfig (518): +0 ushort identifier, +2 ushort type, +4 ushort number of speeds (of an SBU,
//   type 18, its modes; Unit1Speeds/Unit2Speeds, 6), +514 ushort 65535 when the output cannot be
//   switched (0 here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

// The frame grabber's acquisition mode (the program sets 0 or 1 by the trigger's readout mode).
internal enum FG_ACQMODE : ushort { }

// The frame grabber's camera status: 0 idle, 1 grabbing; the acquisition mode last set.
[StructLayout(LayoutKind.Sequential)]
internal struct FG_CAMERA_STATUS
{
	internal int Status;
	internal int AcquisitionMode;
}

internal static class OptoCameraDevice
{
	internal static readonly object Sync = new object();
	// Configuration (OptoCamera.ini).
	internal static readonly bool[] UnitPresent = new bool[3];
	internal static readonly int[] UnitId = new int[3];
	internal static readonly int[] UnitType = new int[3];
	internal static readonly int[] UnitSpeeds = new int[3];
	internal static bool Mcp, Shutter;
	internal static int Option;
	internal static string Serial;
	// State.
	internal static bool Linked;
	internal static int ArmCount;
	internal static ushort Trigger, TriggerCath, ShutterMode, McpGain, CathGain, AcquireMode;
	internal static int Focus, PanelControl, SbuMode;
	internal static bool DeviceEnabled;
	internal static readonly ushort[] Speed = new ushort[3];
	internal static readonly ushort[] Delay = new ushort[3];
	internal static readonly bool[] UnitEnabled = new bool[3];
	// Frame grabber.
	internal static bool Grabbing;
	internal static ushort GrabberMode;
	internal static int GrabberLock;
	// Its frames: 640 x 480 pixels of 16 bits, a ramp that moves 8 pixels a frame.
	internal const int FrameWidth = 640, FrameHeight = 480;
	internal static int FrameCount;

	static OptoCameraDevice() => Reset();

	internal static void Reset()
	{
		lock (Sync)
		{
			var ini = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OptoCamera.ini");
			if (File.Exists(path))
			{
				foreach (string raw in File.ReadAllLines(path))
				{
					string line = raw.Trim();
					int eq = line.IndexOf('=');
					if (eq > 0 && line[0] != '#' && line[0] != ';') ini[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
			int Int(string key, int def) => ini.TryGetValue(key, out var v) && int.TryParse(v, out int n) ? n : def;
			for (int u = 1; u <= 2; u++)
			{
				UnitPresent[u] = Int("Unit" + u, 1) != 0;
				UnitId[u] = Int("Unit" + u + "Id", 1000 + u);
				UnitType[u] = Int("Unit" + u + "Type", u);
				UnitSpeeds[u] = Int("Unit" + u + "Speeds", 6);
				Speed[u] = Delay[u] = 0;
				UnitEnabled[u] = true;
			}
			Mcp = Int("Mcp", 1) != 0;
			Shutter = Int("Shutter", 1) != 0;
			Option = Int("Option", 1);
			Serial = ini.TryGetValue("Serial", out var serial) ? serial : "SC-0001";
			Linked = true;
			DeviceEnabled = true;
			ArmCount = 0;
			Trigger = TriggerCath = ShutterMode = McpGain = CathGain = AcquireMode = 0;
			Focus = PanelControl = SbuMode = 0;
			Grabbing = false;
			GrabberMode = 0;
			GrabberLock = 0;
			FrameCount = 0;
		}
	}

	internal static bool Has(ushort unit) => Linked && unit >= 1 && unit <= 2 && UnitPresent[unit];
}

internal partial class Module1
{
	internal static int OptoCameraLinked() { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Linked ? 1 : 0; }

	internal static void OptoCameraUnlink() { lock (OptoCameraDevice.Sync) OptoCameraDevice.Linked = false; }

	internal static void OptoCameraArmTrigger() { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.ArmCount++; }

	internal static void OptoCameraSetTrigger(ushort mode) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.Trigger = mode; }

	internal static void OptoCameraSetTriggerCATH(ushort mode) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.TriggerCath = mode; }

	internal static void OptoCameraSetShutter(ushort mode) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.ShutterMode = mode; }

	internal static void OptoCameraSetMCPGain(ushort gain) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.McpGain = gain; }

	internal static void OptoCameraSetCATHGain(ushort gain) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.CathGain = gain; }

	internal static void OptoCameraSetAcquireMode(ushort mode) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.AcquireMode = mode; }

	internal static void OptoCameraSetFocus(int focus) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.Focus = focus; }

	internal static void OptoCameraSetPanelCtrl(int locked) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.PanelControl = locked; }

	internal static void OptoCameraSetSBUMode(int mode) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.SbuMode = mode; }

	internal static void OptoCameraEnableDevice(int enable) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Linked) OptoCameraDevice.DeviceEnabled = enable != 0; }

	internal static void OptoCameraEnableUnit(ushort unit, int enable) { lock (OptoCameraDevice.Sync) if (OptoCameraDevice.Has(unit)) OptoCameraDevice.UnitEnabled[unit] = enable != 0; }

	internal static int OptoCameraSetSpeed(ushort unit, ushort speedID)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (!OptoCameraDevice.Has(unit)) return 0;
			OptoCameraDevice.Speed[unit] = speedID;
			return 1;
		}
	}

	internal static int OptoCameraSetDelay(ushort unit, ushort delay)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (!OptoCameraDevice.Has(unit)) return 0;
			OptoCameraDevice.Delay[unit] = delay;
			return 1;
		}
	}

	internal static unsafe bool OptoCameraGetDelay(ushort unit, ushort* delay, bool readDirect)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (delay == null || !OptoCameraDevice.Has(unit)) return false;
			*delay = OptoCameraDevice.Delay[unit];
			return true;
		}
	}

	internal static unsafe void OptoCameraGetTrigger(ushort* mode, bool readDirect) { lock (OptoCameraDevice.Sync) if (mode != null && OptoCameraDevice.Linked) *mode = OptoCameraDevice.Trigger; }

	internal static unsafe void OptoCameraGetTriggerCATH(ushort* mode, bool readDirect) { lock (OptoCameraDevice.Sync) if (mode != null && OptoCameraDevice.Linked) *mode = OptoCameraDevice.TriggerCath; }

	internal static unsafe void OptoCameraGetShutter(ushort* open, bool readDirect) { lock (OptoCameraDevice.Sync) if (open != null && OptoCameraDevice.Linked) *open = OptoCameraDevice.ShutterMode; }

	internal static unsafe void OptoCameraGetAcquireMode(ushort* mode, bool readDirect) { lock (OptoCameraDevice.Sync) if (mode != null && OptoCameraDevice.Linked) *mode = OptoCameraDevice.AcquireMode; }

	internal static int OptoCameraGetSBUMode(bool readDirect) { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Linked ? OptoCameraDevice.SbuMode : 0; }

	internal static int OptoCameraGetOption(bool readDirect) { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Linked ? OptoCameraDevice.Option : 0; }

	internal static int OptoCameraMCPAvailable(bool readDirect) { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Linked && OptoCameraDevice.Mcp ? 1 : 0; }

	internal static bool OptoCameraIsShutterAvailable(bool readDirect) { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Linked && OptoCameraDevice.Shutter; }

	internal static bool OptoCameraIsSweepUnit1Available(bool readDirect) { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Has(1); }

	internal static bool OptoCameraIsSweepUnit2Available(bool readDirect) { lock (OptoCameraDevice.Sync) return OptoCameraDevice.Has(2); }

	internal static unsafe bool OptoCameraGetSweepUnitIdentifier(ushort unit, int* id, bool readDirect)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (id == null || !OptoCameraDevice.Has(unit)) return false;
			*id = OptoCameraDevice.UnitId[unit];
			return true;
		}
	}

	internal static unsafe bool OptoCameraGetUnitType(ushort unit, int* type, bool readDirect)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (type == null || !OptoCameraDevice.Has(unit)) return false;
			*type = OptoCameraDevice.UnitType[unit];
			return true;
		}
	}

	internal static unsafe void OptoCameraGetSerial(sbyte* serial, int size, bool readDirect)
	{
		if (serial == null || size <= 0) return;
		string text;
		lock (OptoCameraDevice.Sync) text = OptoCameraDevice.Linked ? OptoCameraDevice.Serial : "";
		int length = Math.Min(text.Length, size - 1);
		for (int i = 0; i < length; i++) serial[i] = (sbyte)(text[i] < 128 ? text[i] : '?');
		serial[length] = 0;
	}

	internal static unsafe int OptoCameraGetStatus(Velsalor.tagOptoStatus* status)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (status == null || !OptoCameraDevice.Linked) return 0;
			byte* p = (byte*)status;
			for (int i = 0; i < 52; i++) p[i] = 0;
			int flags = 0;
			for (ushort u = 1; u <= 2; u++)
			{
				if (!OptoCameraDevice.Has(u)) continue;
				flags |= 1 << (u - 1);
				if (OptoCameraDevice.UnitEnabled[u]) flags |= 4 << (u - 1);
			}
			if (!OptoCameraDevice.DeviceEnabled) flags |= 0x80;
			*(ushort*)p = (ushort)flags;
			*(int*)(p + 4) = OptoCameraDevice.Option;
			*(ushort*)(p + 8) = OptoCameraDevice.Trigger;
			*(ushort*)(p + 10) = OptoCameraDevice.TriggerCath;
			*(ushort*)(p + 12) = OptoCameraDevice.ShutterMode;
			*(ushort*)(p + 14) = OptoCameraDevice.McpGain;
			*(ushort*)(p + 16) = OptoCameraDevice.CathGain;
			*(ushort*)(p + 18) = OptoCameraDevice.AcquireMode;
			*(int*)(p + 20) = OptoCameraDevice.SbuMode;
			*(int*)(p + 24) = OptoCameraDevice.PanelControl;
			*(ushort*)(p + 28) = (ushort)OptoCameraDevice.Focus;
			*(ushort*)(p + 30) = OptoCameraDevice.Speed[1];
			*(ushort*)(p + 32) = OptoCameraDevice.Delay[1];
			*(ushort*)(p + 34) = OptoCameraDevice.Speed[2];
			*(ushort*)(p + 36) = OptoCameraDevice.Delay[2];
			*(ushort*)(p + 44) = (ushort)(OptoCameraDevice.Has(1) ? OptoCameraDevice.UnitType[1] : 0);
			*(ushort*)(p + 46) = (ushort)(OptoCameraDevice.Has(2) ? OptoCameraDevice.UnitType[2] : 0);
			return 1;
		}
	}

	internal static unsafe int OptoCameraGetConfig(Velsalor.tagCameraConfig* config)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (config == null || !OptoCameraDevice.Linked) return 0;
			byte* p = (byte*)config;
			for (int i = 0; i < 32; i++) p[i] = 0;
			*(int*)p = OptoCameraDevice.Mcp ? 1 : 0;
			*(int*)(p + 4) = OptoCameraDevice.Shutter ? 1 : 0;
			*(int*)(p + 8) = OptoCameraDevice.Option;
			if (OptoCameraDevice.Shutter)
			{
				*(ushort*)(p + 12) = 2;
				*(ushort*)(p + 16) = 1;
			}
			*(ushort*)(p + 30) = (ushort)((OptoCameraDevice.Has(1) ? 1 : 0) + (OptoCameraDevice.Has(2) ? 1 : 0));
			return 1;
		}
	}

	internal static unsafe int OptoCameraGetUnitConfig(ushort unit, Velsalor.tagUnitConfig* config)
	{
		lock (OptoCameraDevice.Sync)
		{
			if (config == null || !OptoCameraDevice.Has(unit)) return 0;
			ushort* p = (ushort*)config;
			for (int i = 0; i < 259; i++) p[i] = 0;
			p[0] = (ushort)OptoCameraDevice.UnitId[unit];
			p[1] = (ushort)OptoCameraDevice.UnitType[unit];
			p[2] = (ushort)OptoCameraDevice.UnitSpeeds[unit];
			return 1;
		}
	}

	internal static int OptoFGrabberLinked() => 1;

	internal static ushort OptoFGrabberGetStatus() { lock (OptoCameraDevice.Sync) return (ushort)(OptoCameraDevice.Grabbing ? 1 : 0); }

	internal static void OptoFGrabberSetAcquisitionMode(ushort mode) { lock (OptoCameraDevice.Sync) OptoCameraDevice.GrabberMode = mode; }

	internal static void OptoFGrabberGrab() { lock (OptoCameraDevice.Sync) OptoCameraDevice.Grabbing = true; }

	internal static void OptoFGrabberStop() { lock (OptoCameraDevice.Sync) OptoCameraDevice.Grabbing = false; }

	internal static void OptoFGrabberLock(int locked) { lock (OptoCameraDevice.Sync) OptoCameraDevice.GrabberLock = locked; }

	internal static unsafe void OptoFGrabberGetImageSize(ushort* width, ushort* height)
	{
		*width = OptoCameraDevice.FrameWidth;
		*height = OptoCameraDevice.FrameHeight;
	}

	/// <summary>The camera's next frame into buffer (the size OptoFGrabberGetImageSize gives):
	/// pixel (x, y) of frame n is ((x + 8n) mod 640) * 100 + y.</summary>
	internal static unsafe void OptoFGrabberGetImage(ushort* buffer)
	{
		int n;
		lock (OptoCameraDevice.Sync) n = OptoCameraDevice.FrameCount++;
		for (int y = 0; y < OptoCameraDevice.FrameHeight; y++)
			for (int x = 0; x < OptoCameraDevice.FrameWidth; x++)
				*buffer++ = (ushort)((x + 8 * n) % OptoCameraDevice.FrameWidth * 100 + y);
	}

	internal static unsafe void OptoFGrabberGetCameraStatus(FG_CAMERA_STATUS* status)
	{
		if (status == null) return;
		lock (OptoCameraDevice.Sync)
		{
			status->Status = OptoCameraDevice.Grabbing ? 1 : 0;
			status->AcquisitionMode = OptoCameraDevice.GrabberMode;
		}
	}
}
