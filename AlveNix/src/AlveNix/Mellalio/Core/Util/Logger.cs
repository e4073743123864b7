using System;

namespace AlveNix.Mellalio.Core.Util
{
	internal static class Logger
	{
		public static void Information(string message)
		{
			Console.Error.WriteLine("INFO " + message);
		}

		public static void Warning(string message)
		{
			Console.Error.WriteLine("WARN " + message);
		}
	}
}
