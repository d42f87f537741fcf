/*
 * Starts the view's socket thread on a port read from the test's own settings file and talks to it
 * from a loopback TCP client. Text the client sends must appear in the string at view byte 296,
 * and a carriage return must zero the int at 300 while keeping the text. Within polls because the
 * thread works on its own schedule, and Dispose aborts and joins the thread before removing the
 * settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Opto32.Tests
{
	// The native image view, not the managed face Opto32.COpto32View.
	using COpto32View = global::COpto32View;

	/// <summary>The view's socket thread, started as the start starts it, on a free loopback port
	/// that the configuration names; the test ends the thread.</summary>
	public unsafe class RemoteTests : IDisposable
	{
		private readonly OwnSettings m_settings = new OwnSettings();
		private CWinThread* m_thread;

		public RemoteTests()
		{
			Program.CreateApp();
		}

		public void Dispose()
		{
			if (m_thread != null)
			{
				// The first int of the thread object indexes WinThreads.Started to find the
				// managed thread to end.
				var thread = WinThreads.Started[*(int*)m_thread];
				thread.Abort();
				thread.Join();
			}
			m_settings.Dispose();
		}

		/// <summary>
		/// Polls every 10 ms and returns false after 5 s, so a missing result fails the assert
		/// instead of hanging.
		/// </summary>
		private static bool Within(Func<bool> done)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.ElapsedMilliseconds > 5000) return false;
				System.Threading.Thread.Sleep(10);
			}
			return true;
		}

		private static TcpClient Connect(int port)
		{
			var client = new TcpClient();
			try
			{
				client.Connect(IPAddress.Loopback, port);
				return client;
			}
			catch (SocketException)
			{
				client.Close();
				return null;
			}
		}

		[Fact]
		public void TextFromAClientOnTheConfiguredPortReachesTheViewAndEnterClearsIt()
		{
			// Binding port 0 lets the system pick a free port, which is then released for the
			// socket thread to bind.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			File.WriteAllText(m_settings.File, "[Remote]\r\nPort=" + port + "\r\n");
			COpto32View* view = Module1.OpenImageWindow(WindowTable.Create(0, 0, "MDIClient", "", 0x50000000u).Handle);
			m_thread = Module1.AfxBeginThread(&Module1.SocketThreadProc, view);

			TcpClient client = null;
			// Connect returns null while the thread is not yet listening, so Within retries it.
			Assert.True(Within(() => (client = Connect(port)) != null));
			using (client)
			{
				client.GetStream().Write(Encoding.ASCII.GetBytes("S1"), 0, 2);
				Assert.True(Within(() => CStringData.Get((byte*)view + 296) == "S1"));
				*(int*)((byte*)view + 300) = 7;
				client.GetStream().Write(new byte[] { 13 }, 0, 1);
				Assert.True(Within(() => *(int*)((byte*)view + 300) == 0));
				Assert.Equal("S1", CStringData.Get((byte*)view + 296));
			}
		}
	}
}
