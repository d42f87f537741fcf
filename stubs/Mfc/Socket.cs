// Stand-in for MFC's CAsyncSocket (+4 its SOCKET) over the WinSock stand-in. The sockets stay
// blocking: no window is told of the events asked for (lEvent), as CSocket waits on them itself.
using System.Net;

internal partial class Module1
{
	/// <summary>CAsyncSocket::Create: a socket of the type, bound to the port on the address (a
	/// dotted IPv4 address; null for any). FALSE, with no socket kept, when either fails.</summary>
	internal static unsafe int CreateSocket(CAsyncSocket* self, uint nSocketPort, int nSocketType, int lEvent, sbyte* lpszSocketAddress)
	{
		uint s = socket(2, nSocketType, 0);
		*(uint*)((byte*)self + 4) = s;
		if (s == INVALID_SOCKET) return 0;
		byte* name = stackalloc byte[16];
		*(short*)name = 2;
		name[2] = (byte)(nSocketPort >> 8);
		name[3] = (byte)nSocketPort;
		*(uint*)(name + 4) = lpszSocketAddress == null ? 0u : IPAddress.TryParse(WindowTable.Ansi(lpszSocketAddress), out var address) ? System.BitConverter.ToUInt32(address.GetAddressBytes(), 0) : 0xFFFFFFFFu;
		if (bind(s, name, 16) == 0) return 1;
		closesocket(s);
		*(uint*)((byte*)self + 4) = INVALID_SOCKET;
		return 0;
	}
}
