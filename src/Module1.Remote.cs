// Remote control over a socket: the view's socket thread (SocketThreadProc, src/Module1.ImageView.cs)
// serves one client at a time on the address and port of the configuration ([Remote] Address,
// loopback by default, and Port); the text a client sends is the view's text input.
using System.Globalization;
using System.Text;

internal partial class Module1
{
	/// <summary>A socket listening on the configured endpoint takes one client; each character it
	/// sends goes to the view's text input (HandleCharInput) until it closes the connection. When
	/// the endpoint cannot be had, the next try is a second later.</summary>
	internal static unsafe void ProcessSocketRequests(COpto32View* view)
	{
		Velsalor.IniFile* ini = GetIniFile(GetConfiguration());
		uint port = uint.Parse(ReadIniString(ini, "Remote", "Port", "5000"), CultureInfo.InvariantCulture);
		byte[] address = Encoding.ASCII.GetBytes(ReadIniString(ini, "Remote", "Address", "127.0.0.1") + "\0");
		CSocket server = default;
		int created;
		fixed (byte* text = address)
		{
			created = CreateSocketEndpoint(&server, port, 1, (sbyte*)text);
		}
		uint listener = *(uint*)((byte*)&server + 4);
		if (created == 0 || StartListening((CAsyncSocket*)&server, 1) == 0)
		{
			closesocket(listener);
			Sleep(1000);
			return;
		}
		uint client = accept(listener, null, null);
		sbyte* buffer = stackalloc sbyte[256];
		int count;
		while ((count = recv(client, buffer, 256, 0)) > 0)
		{
			for (int i = 0; i < count; i++)
			{
				HandleCharInput(view, (byte)buffer[i], 1);
			}
		}
		closesocket(client);
		closesocket(listener);
	}
}
