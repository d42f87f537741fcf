// Stand-in for the serial ports and the devices on them (a DG645 delay generator, a TDC, a PI Acton
// spectrometer), as kernel32 reaches them: CreateFileA on "COMn" or "\\.\COMn", WriteFile,
// ReadFile, CloseHandle.
// Which device is on which port is a setting: key=value lines (COM1=DG645, # or ; comments) in the
// file named by the OPTO32_SERIAL environment variable, else Serial.ini beside the program, read
// at each open. A port without a device does not open, nor does a port that is already open; the
// ports asked for are kept in the order asked.
// A device answers each line it is asked; ReadFile gives back what it has answered, and nothing (as
// on a time-out) when it has not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal abstract class SerialDevice
{
	internal readonly Queue<byte> Answer = new Queue<byte>();
	private readonly StringBuilder m_line = new StringBuilder();

	/// <summary>The answer to a line written to the device, or null when it gives none.</summary>
	protected abstract string Ask(string line);

	internal void Write(byte b)
	{
		if (b != '\r' && b != '\n')
		{
			m_line.Append((char)b);
			return;
		}
		if (m_line.Length == 0) return;
		string line = m_line.ToString();
		m_line.Clear();
		string answer = Ask(line);
		if (answer != null)
			foreach (byte c in Encoding.ASCII.GetBytes(answer + "\r\n")) Answer.Enqueue(c);
	}
}

/// <summary>A Stanford Research Systems DG645 on RS-232: it identifies itself and reports its
/// operations complete.</summary>
internal sealed class DG645Device : SerialDevice
{
	protected override string Ask(string line)
	{
		switch (line.Trim().ToUpperInvariant())
		{
			case "*IDN?": return "Stanford Research Systems,DG645,s/n001000,ver1.00.10E";
			case "*OPC?": return "1";
			default: return null;
		}
	}
}

/// <summary>A TDC: it takes what is written and asks nothing back.</summary>
internal sealed class TDCDevice : SerialDevice
{
	protected override string Ask(string line) => null;
}

/// <summary>A PI Acton monochromator: asked for its wavelength, it gives it, and ends each answer
/// with "ok".</summary>
internal sealed class PIActonDevice : SerialDevice
{
	internal double Wavelength;

	protected override string Ask(string line)
	{
		return line.Trim().ToUpperInvariant() == "?NM" ? Wavelength.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + " nm  ok" : null;
	}
}

internal static class SerialPorts
{
	/// <summary>The devices a setting can name.</summary>
	internal static readonly Dictionary<string, Func<SerialDevice>> Kinds = new Dictionary<string, Func<SerialDevice>>(StringComparer.OrdinalIgnoreCase)
	{
		["DG645"] = () => new DG645Device(),
		["TDC"] = () => new TDCDevice(),
		["PIActon"] = () => new PIActonDevice(),
	};

	private static readonly Dictionary<int, int> s_ports = new Dictionary<int, int>();
	private static readonly Dictionary<int, SerialDevice> s_devices = new Dictionary<int, SerialDevice>();
	private static int s_next = 0x40000;

	internal static readonly List<int> Asked = new List<int>();

	/// <summary>The device the setting puts on port n, or null.</summary>
	internal static string Setting(int port)
	{
		string path = Environment.GetEnvironmentVariable("OPTO32_SERIAL");
		if (string.IsNullOrEmpty(path)) path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Serial.ini");
		if (!File.Exists(path)) return null;
		foreach (string raw in File.ReadAllLines(path))
		{
			string line = raw.Trim();
			int eq = line.IndexOf('=');
			if (eq > 0 && line[0] != '#' && line[0] != ';' && string.Equals(line.Substring(0, eq).Trim(), "COM" + port, StringComparison.OrdinalIgnoreCase))
				return line.Substring(eq + 1).Trim();
		}
		return null;
	}

	internal static bool IsOpen(int port) => s_ports.ContainsValue(port);

	internal static SerialDevice Device(int handle) => s_devices.TryGetValue(handle, out var device) ? device : null;

	/// <summary>A handle for the port, or -1 (INVALID_HANDLE_VALUE).</summary>
	internal static int Open(string name)
	{
		int at = name.ToUpperInvariant().LastIndexOf("COM", StringComparison.Ordinal);
		if (at < 0 || !int.TryParse(name.Substring(at + 3), out int port)) return -1;
		Asked.Add(port);
		if (IsOpen(port)) return -1;
		string kind = Setting(port);
		if (kind == null || !Kinds.TryGetValue(kind, out var make)) return -1;
		int handle = s_next += 4;
		s_ports[handle] = port;
		s_devices[handle] = make();
		return handle;
	}

	internal static bool Close(int handle) => s_devices.Remove(handle) & s_ports.Remove(handle);
}

internal partial class Module1
{
	internal static unsafe int CreateFileA(sbyte* lpFileName, uint dwDesiredAccess, uint dwShareMode, void* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, int hTemplateFile)
		=> SerialPorts.Open(WindowTable.Ansi(lpFileName));

	internal static unsafe int WriteFile(int hFile, void* lpBuffer, uint nNumberOfBytesToWrite, uint* lpNumberOfBytesWritten, void* lpOverlapped)
	{
		var device = SerialPorts.Device(hFile);
		if (device == null) return 0;
		for (uint i = 0; i < nNumberOfBytesToWrite; i++) device.Write(((byte*)lpBuffer)[i]);
		*lpNumberOfBytesWritten = nNumberOfBytesToWrite;
		return 1;
	}

	internal static unsafe int ReadFile(int hFile, void* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, void* lpOverlapped)
	{
		var device = SerialPorts.Device(hFile);
		if (device == null) return 0;
		uint count = 0;
		for (; count < nNumberOfBytesToRead && device.Answer.Count > 0; count++) ((byte*)lpBuffer)[count] = device.Answer.Dequeue();
		*lpNumberOfBytesRead = count;
		return 1;
	}

	internal static int CloseHandle(uint hObject) => SerialPorts.Close((int)hObject) ? 1 : 0;
}
