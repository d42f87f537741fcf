// Remote control over a socket: the view's socket thread (SocketThreadProc, src/Module1.9.cs)
// handles requests here. Issue 15 (src/Module1.10.cs) writes it; nothing starts the thread yet.
internal partial class Module1
{
	internal static unsafe void ProcessSocketRequests(COpto32View* view)
	{
	}
}
