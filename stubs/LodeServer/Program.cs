// Stand-in for the Lode music server (the device can't be had here): console entry point.
// Usage: LodeServer <port> [tickMs]   (port 0 = free port; tickMs > 0 lets playback advance in real time)
using System;
using System.IO;
using System.Threading;

namespace LodeServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			int tick = args.Length > 1 ? int.Parse(args[1]) : 0;
			Server server = new Server();
			Console.WriteLine("LISTENING " + server.Start(port, tick));
			Console.Out.Flush();
			if (StdinIsNull())
			{
				Thread.Sleep(Timeout.Infinite);
			}
			while (Console.In.ReadLine() != null)
			{
			}
			server.Stop();
			return 0;
		}

		/// <summary>Started with stdin from /dev/null (e.g. in the background): run until killed.</summary>
		static bool StdinIsNull()
		{
			try
			{
				return File.ResolveLinkTarget("/proc/self/fd/0", false)?.FullName == "/dev/null";
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
