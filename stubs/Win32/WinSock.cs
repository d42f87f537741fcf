// Stand-in for ws2_32 (WinSock) as the program calls it: SOCKET handles are small numbers over
// System.Net.Sockets sockets. Sockets block (no window is told of their events); an address is a
// sockaddr_in (+0 family, +2 port in network order, +4 the IPv4 address).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

internal static class WinSockets
{
	internal static readonly Dictionary<uint, Socket> Open = new Dictionary<uint, Socket>();
	private static uint s_next = 0x100;

	internal static uint Add(Socket socket)
	{
		lock (Open)
		{
			Open[s_next += 4] = socket;
			return s_next;
		}
	}

	internal static Socket Get(uint s)
	{
		lock (Open) return Open.TryGetValue(s, out var socket) ? socket : null;
	}
}

internal partial class Module1
{
	internal const uint INVALID_SOCKET = 0xFFFFFFFFu;

	/// <summary>An IPv4 socket of the type asked for (SOCK_STREAM 1, SOCK_DGRAM 2).</summary>
	internal static uint socket(int af, int type, int protocol)
	{
		if (af != 2 || (type != 1 && type != 2)) return INVALID_SOCKET;
		return WinSockets.Add(new Socket(AddressFamily.InterNetwork, type == 1 ? SocketType.Stream : SocketType.Dgram, type == 1 ? ProtocolType.Tcp : ProtocolType.Udp));
	}

	/// <summary>Binds to the address and port of the sockaddr_in; as on Windows, a port whose last
	/// connections are still closing can be bound again.</summary>
	internal static unsafe int bind(uint s, byte* name, int namelen)
	{
		var socket = WinSockets.Get(s);
		if (socket == null || namelen < 16) return -1;
		try
		{
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			socket.Bind(new IPEndPoint(new IPAddress(*(uint*)(name + 4)), name[2] << 8 | name[3]));
			return 0;
		}
		catch (SocketException)
		{
			return -1;
		}
	}

	internal static int listen(uint s, int backlog)
	{
		var socket = WinSockets.Get(s);
		if (socket == null) return -1;
		try
		{
			socket.Listen(backlog);
			return 0;
		}
		catch (SocketException)
		{
			return -1;
		}
	}

	/// <summary>Waits for a client; its address is not given back.</summary>
	internal static unsafe uint accept(uint s, byte* addr, int* addrlen)
	{
		var socket = WinSockets.Get(s);
		try
		{
			return socket == null ? INVALID_SOCKET : WinSockets.Add(socket.Accept());
		}
		catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
		{
			return INVALID_SOCKET;
		}
	}

	/// <summary>The bytes received, 0 when the other side has closed, -1 on an error.</summary>
	internal static unsafe int recv(uint s, sbyte* buf, int len, int flags)
	{
		var socket = WinSockets.Get(s);
		if (socket == null) return -1;
		var bytes = new byte[len];
		try
		{
			int count = socket.Receive(bytes);
			for (int i = 0; i < count; i++) buf[i] = (sbyte)bytes[i];
			return count;
		}
		catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
		{
			return -1;
		}
	}

	internal static int closesocket(uint s)
	{
		Socket socket;
		lock (WinSockets.Open)
		{
			if (!WinSockets.Open.TryGetValue(s, out socket)) return -1;
			WinSockets.Open.Remove(s);
		}
		socket.Close();
		return 0;
	}
}
