using System;
using Host;
using Xunit;

// The module, CrpcService and the tag generator keep process-wide state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Module jobs: the module through the SIMPL+ stand-in against the Lode stand-in on a free loopback port.</summary>
	public class ModuleJobTests : IDisposable
	{
		readonly LodeServer.Server server = new LodeServer.Server();
		readonly int port;

		public ModuleJobTests()
		{
			port = server.Start(0);
		}

		public void Dispose()
		{
			server.Stop();
		}

		ModuleHost Start(string version, string zone = "Living Room")
		{
			ModuleHost host = new ModuleHost("127.0.0.1", port, zone, version);
			host.Start();
			Assert.True(host.WaitForOutput("PLAYERNAME", zone, 5000));
			return host;
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void ConnectsAtStartAndGoesOfflineWhenServerGoes(string version)
		{
			ModuleHost host = Start(version);
			Assert.True(host.WaitForOutput("DEVICEISOFFLINE", "0", 5000));
			server.Stop();
			Assert.True(host.WaitForOutput("DEVICEISOFFLINE", "1", 5000));
		}
	}
}
