// The PI Acton spectrometer's serial port (CSerialPort's opening and monitoring) and its
// probe.
internal partial class Module1
{
	/// <summary>CSerialPort::InitPort: COM port portnr opened (its handle at +44), with the events
	/// watched (+144) and the write buffer's size (+148) kept; FALSE when the port does not open.
	/// The stand-in's ports take no line settings (baud, parity, data and stop bits).</summary>
	internal static unsafe int OpenSerialPort(CSerialPort* port, int pPortOwner, uint portnr, uint baud, sbyte parity, uint databits, uint stopbits, uint dwCommEvents, uint writebuffersize)
	{
		int comm = OpenComPort(portnr);
		if (comm == -1)
		{
			return 0;
		}
		*(int*)((byte*)port + 44) = comm;
		*(uint*)((byte*)port + 144) = dwCommEvents;
		*(uint*)((byte*)port + 148) = writebuffersize;
		return 1;
	}

	/// <summary>CSerialPort::StartMonitoring. The spectrometer reads its answers itself
	/// (CheckPIActonResponse), so no monitoring thread is started and +36 stays 0.</summary>
	internal static unsafe int StartSerialMonitoring(CSerialPort* port) => 1;

	/// <summary>The probe: asked for its wavelength ("?NM"), a PI Acton answers with a line ending
	/// in "ok".</summary>
	internal static unsafe int CheckPIActonResponse(CSerialPort* port)
	{
		return AskSerialPort(*(int*)((byte*)port + 44), "?NM\r", 64).EndsWith("ok") ? 1 : 0;
	}
}
