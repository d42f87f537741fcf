// The program's settings: Velsalor.AppConfiguration (32 bytes: +0 a word, +4 its IniFile) and
// Velsalor.IniFile (28 bytes: the path of a plain INI file, kept as a std::string). The file is
// Opto32.ini beside the program, or the path in the OPTO32_INI environment variable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Velsalor
{
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct AppConfiguration { }

	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct IniFile { }
}

internal partial class Module1
{
	internal static unsafe Velsalor.AppConfiguration* appConfiguration;

	internal static unsafe Velsalor.AppConfiguration* ConstructConfiguration(Velsalor.AppConfiguration* self)
	{
		*(int*)self = 0;
		string path = Environment.GetEnvironmentVariable("OPTO32_INI");
		if (string.IsNullOrEmpty(path))
		{
			path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Opto32.ini");
		}
		SetIniPath(GetIniFile(self), path);
		return self;
	}

	/// <summary>An INI object (constructed here) on the file at path.</summary>
	internal static unsafe Velsalor.IniFile* SetIniPath(Velsalor.IniFile* file, string path)
	{
		InitString((RecordBuffer*)file);
		IntPtr text = Marshal.StringToHGlobalAnsi(path);
		AssignRecordText((RecordBuffer*)file, (sbyte*)text);
		Marshal.FreeHGlobal(text);
		return file;
	}

	internal static unsafe Velsalor.IniFile* GetIniFile(Velsalor.AppConfiguration* configuration)
	{
		return (Velsalor.IniFile*)((byte*)configuration + 4);
	}

	private static unsafe string IniPath(Velsalor.IniFile* file)
	{
		return new string(StringData((RecordBuffer*)file), 0, *(int*)((byte*)file + 20));
	}

	/// <summary>GetPrivateProfileString: the value of key in section, or def.</summary>
	internal static unsafe string ReadIniString(Velsalor.IniFile* file, string section, string key, string def)
	{
		string path = IniPath(file);
		if (!File.Exists(path))
		{
			return def;
		}
		string current = null;
		foreach (string raw in File.ReadAllLines(path))
		{
			string line = raw.Trim();
			if (line.StartsWith("[") && line.EndsWith("]"))
			{
				current = line.Substring(1, line.Length - 2);
			}
			else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
			{
				int eq = line.IndexOf('=');
				if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
				{
					return line.Substring(eq + 1).Trim();
				}
			}
		}
		return def;
	}

	/// <summary>WritePrivateProfileString: sets key in section, adding either when missing.</summary>
	internal static unsafe void WriteIniString(Velsalor.IniFile* file, string section, string key, string value)
	{
		string path = IniPath(file);
		var lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
		string current = null;
		int sectionEnd = -1;
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i].Trim();
			if (line.StartsWith("[") && line.EndsWith("]"))
			{
				current = line.Substring(1, line.Length - 2);
				if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
				{
					sectionEnd = i + 1;
				}
				continue;
			}
			if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			int eq = line.IndexOf('=');
			if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
			{
				lines[i] = key + "=" + value;
				File.WriteAllLines(path, lines);
				return;
			}
			if (line.Length > 0)
			{
				sectionEnd = i + 1;
			}
		}
		if (sectionEnd < 0)
		{
			lines.Add("[" + section + "]");
			sectionEnd = lines.Count;
		}
		lines.Insert(sectionEnd, key + "=" + value);
		File.WriteAllLines(path, lines);
	}

	/// <summary>The profile window's series and marker switches, kept in [HProfile]; a new
	/// profile document reads them back (ConstructHProfileDoc).</summary>
	internal static unsafe int ReadProfileSwitch(Velsalor.AppConfiguration* configuration, string key)
	{
		return int.Parse(ReadIniString(GetIniFile(configuration), "HProfile", key, "0"), CultureInfo.InvariantCulture);
	}

	private static unsafe void WriteProfileSwitch(Velsalor.AppConfiguration* configuration, string key, int value)
	{
		WriteIniString(GetIniFile(configuration), "HProfile", key, value.ToString(CultureInfo.InvariantCulture));
	}

	internal static unsafe void WriteSeriesOne(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "SeriesOne", value);

	internal static unsafe void WriteSeriesTwo(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "SeriesTwo", value);

	internal static unsafe void WriteMarkerOne(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "MarkerOne", value);

	internal static unsafe void WriteMarkerTwo(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "MarkerTwo", value);

	internal static unsafe void WriteMarkerThree(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "MarkerThree", value);

	internal static unsafe void WriteMarkerFour(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "MarkerFour", value);

	internal static unsafe void WriteMarkerFive(Velsalor.AppConfiguration* configuration, int value) => WriteProfileSwitch(configuration, "MarkerFive", value);
}
