// Stand-in for the control system's runtime (which can't be had here): the SIMPL# console and
// error log. Lines go to the process's standard error, so standard output stays free for a host.
using System;

namespace Crestron.SimplSharp
{
	public static class CrestronConsole
	{
		private static readonly object sync = new object();

		public static void PrintLine(string format, params object[] args)
		{
			Write(Format(format, args) + Environment.NewLine);
		}

		internal static string Format(string format, object[] args)
		{
			if (format == null)
			{
				return "";
			}
			if (args == null || args.Length == 0)
			{
				return format;
			}
			return string.Format(format, args);
		}

		internal static void Write(string text)
		{
			lock (sync)
			{
				Console.Error.Write(text);
				Console.Error.Flush();
			}
		}
	}

	public static class ErrorLog
	{
		public static void Error(string format, params object[] args)
		{
			CrestronConsole.PrintLine("Error: " + CrestronConsole.Format(format, args));
		}

		public static void Notice(string format, params object[] args)
		{
			CrestronConsole.PrintLine("Notice: " + CrestronConsole.Format(format, args));
		}
	}
}
