// Stand-in for the control system that loads the SIMPL+ module (which can't be had here).
// Usage: Host ADDRESS PORT ZONE [1.5.2]
// Reads lines "INPUTNAME [value]" from standard input (the value is the rest of the line) and
// prints each output change as "NAME: value" on standard output. The runtime's console lines go
// to standard error.
using System;

namespace Host
{
	public static class Program
	{
		private static readonly object printSync = new object();

		public static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: Host ADDRESS PORT ZONE [1.5.2]");
				return 2;
			}
			ModuleHost host = new ModuleHost(args[0], args[1], args[2], args.Length > 3 ? args[3] : "1.5.3");
			host.OutputChanged += Print;
			host.Start();

			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.TrimEnd('\r');
				if (line.Trim().Length == 0)
				{
					continue;
				}
				line = line.TrimStart();
				int space = line.IndexOf(' ');
				string name = space < 0 ? line : line.Substring(0, space);
				string value = space < 0 ? null : line.Substring(space + 1);
				try
				{
					host.Set(name, value);
				}
				catch (Exception e)
				{
					lock (printSync)
					{
						Console.Error.WriteLine("error: " + e.Message);
					}
				}
			}
			return 0;
		}

		private static void Print(string name, string value)
		{
			lock (printSync)
			{
				Console.Out.WriteLine(name + ": " + value);
				Console.Out.Flush();
			}
		}
	}
}
