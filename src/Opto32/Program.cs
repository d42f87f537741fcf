using System;

namespace Opto32
{
	internal static class Program
	{
		[STAThread]
		private static int Main()
		{
			return 0;
		}
	}
}
