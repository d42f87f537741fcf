// The timing controller of each sweep unit, as the configuration names it (the connection dialog
// writes it): taken up by the app at +6404 (unit 1) and +6408 (unit 2), connected on its serial
// port, and the DG645's probes.
using System.Runtime.InteropServices;
using System.Text;
using Hardware.TimingController;

internal partial class Module1
{
	/// <summary>
	/// The app lets go of the sweep unit's timing controller and takes up the one the
	/// configuration names for the unit's identifier ([SweepUnit&lt;id&gt;] TimingController: 0 none,
	/// 1 TDC on TDCPort, 2 DG645 on DG645Port, 3 the camera's internal delay), connected.
	/// </summary>
	internal static unsafe void set_sweep_unit(int app, int sweepUnitNo)
	{
		if (sweepUnitNo != 1 && sweepUnitNo != 2)
		{
			return;
		}
		int* slot = (int*)(app + 6400 + sweepUnitNo * 4);
		ReleaseTimingController((TCBase*)*slot);
		*slot = 0;
		StreakCamera* camera = GetStreakCamera((COpto32App*)app);
		bool exist;
		uint id;
		if (camera == null || !IsSweepUnitPresent(camera, (ushort)sweepUnitNo, &exist) || !exist || !GetSweepUnitId(camera, (uint)sweepUnitNo, &id))
		{
			return;
		}
		Velsalor.IniFile* ini = GetIniFile(GetConfiguration());
		string section = "SweepUnit" + id;
		int type = int.Parse(ReadIniString(ini, section, "TimingController", "0"));
		byte* tc = null;
		switch (type)
		{
			case 1:
				tc = (byte*)@new((uint)sizeof(TCTDC));
				*(bool*)(tc + 56) = OpenTdcPort((CTDCSerialPort*)(tc + 112), uint.Parse(ReadIniString(ini, section, "TDCPort", "1")));
				break;
			case 2:
				tc = (byte*)@new((uint)sizeof(TCDG645));
				int port = OpenComPort(uint.Parse(ReadIniString(ini, section, "DG645Port", "1")));
				*(int*)(tc + 60) = port == -1 ? 0 : port;
				UpdateReadyState((TCDG645*)tc);
				break;
			case 3:
				tc = (byte*)@new((uint)sizeof(TCInternalDelay));
				*(int*)(tc + 120) = (int)camera;
				*(bool*)(tc + 56) = IsLinked(camera);
				break;
		}
		if (tc != null)
		{
			*(int*)(tc + 4) = sweepUnitNo;
			*(int*)(tc + 32) = type;
		}
		*slot = (int)tc;
	}

	/// <summary>Stops a timing controller (the TDC's port closes, the DG645's port closes, the
	/// internal delay is cleared) and frees it.</summary>
	internal static unsafe void ReleaseTimingController(TCBase* tc)
	{
		if (tc == null)
		{
			return;
		}
		switch (GetDeviceId((TCDeviceType*)tc))
		{
			case 1:
				StopTdc((TCTDC*)tc);
				break;
			case 2:
				CloseHandle((uint)*(int*)((byte*)tc + 60));
				break;
			case 3:
				StopInternalDelay((TCInternalDelay*)tc);
				break;
		}
		delete(tc);
	}

	/// <summary>COM port n opened for reading and writing, or -1.</summary>
	internal static unsafe int OpenComPort(uint portNr)
	{
		fixed (byte* name = Encoding.ASCII.GetBytes("\\\\.\\COM" + portNr + "\0"))
		{
			return CreateFileA((sbyte*)name, 0xC0000000u, 0u, null, 3u, 0u, 0);
		}
	}

	/// <summary>Opens the TDC's port: its handle at +44, running at +153. No monitoring thread is
	/// started (+36 stays 0), since nothing reads from the TDC.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool OpenTdcPort(CTDCSerialPort* port, uint portNr)
	{
		int comm = OpenComPort(portNr);
		if (comm == -1)
		{
			return false;
		}
		*(int*)((byte*)port + 44) = comm;
		*(sbyte*)((byte*)port + 153) = 1;
		return true;
	}

	/// <summary>Writes a command to a serial port and reads its answer, at most size bytes, trimmed
	/// ("" when none).</summary>
	internal static unsafe string AskSerialPort(int comm, string command, int size)
	{
		byte[] text = Encoding.ASCII.GetBytes(command);
		byte* answer = stackalloc byte[size];
		uint count;
		fixed (byte* p = text)
		{
			if (WriteFile(comm, p, (uint)text.Length, &count, null) == 0 || ReadFile(comm, answer, (uint)size, &count, null) == 0)
			{
				return "";
			}
		}
		return Encoding.ASCII.GetString(answer, (int)count).Trim();
	}

	/// <summary>Writes a command line to the DG645 and reads its answer line ("" when none).</summary>
	internal static unsafe string AskDG645(TCDG645* dg645, string command)
	{
		int port = *(int*)((byte*)dg645 + 60);
		return port == 0 ? "" : AskSerialPort(port, command + "\r\n", 256);
	}

	/// <summary>The DG645's port is open.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsDG645PortOpen(TCDG645* dg645)
	{
		return *(int*)((byte*)dg645 + 60) != 0;
	}

	/// <summary>The device on the port identifies itself as a DG645.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsDG645Connected(TCDG645* dg645)
	{
		return AskDG645(dg645, "*IDN?").Contains(",DG645,");
	}

	/// <summary>The DG645 has completed the operations it was given (its delays are set).</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreDG645DelaysSet(TCDG645* dg645)
	{
		return AskDG645(dg645, "*OPC?") == "1";
	}
}
