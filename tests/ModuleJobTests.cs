/*
 * Drives the module through Host.ModuleHost against a LodeServer.Server on a port the OS picks,
 * for module versions 1.5.3 and 1.5.2. Each test starts a host for one zone and waits for
 * PLAYERNAME to show that zone. It then sets host inputs or changes server state and waits up to
 * five seconds for the matching output. Volume outputs are the server's 0-100 volume times 655,
 * e.g. 40 gives 26200.
 */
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

		/// <summary>
		/// Blocks until PLAYERNAME equals the zone, which the tests take as the point where the
		/// module is up.
		/// </summary>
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
			// Stopping the server drops the connection, and DEVICEISOFFLINE must flip to 1.
			server.Stop();
			Assert.True(host.WaitForOutput("DEVICEISOFFLINE", "1", 5000));
		}
	

		[Theory]
		[InlineData("1.5.3", "CONNECT")]
		[InlineData("1.5.3", "REFRESH")]
		[InlineData("1.5.2", "REFRESH")]
		public void ReconnectsOnPulse(string version, string input)
		{
			ModuleHost host = Start(version);
			server.Stop();
			Assert.True(host.WaitForOutput("DEVICEISOFFLINE", "1", 5000));
			// A new server takes the same port so the host's stored address reaches it again;
			// volume is changed to 70 first, so seeing 45850 proves the state was read after
			// reconnecting.
			LodeServer.Server again = new LodeServer.Server();
			again.Start(port);
			try
			{
				again.Mutate(() => again.GetZone("Living Room").Volume = 70);
				host.Set(input);
				Assert.True(host.WaitForOutput("DEVICEISOFFLINE", "0", 5000));
				Assert.True(host.WaitForOutput("VOLUMEOUT", (70 * 655).ToString(), 5000));
			}
			finally
			{
				again.Stop();
			}
		}

		[Theory]
		[InlineData("1.5.3", "Living Room", "1", "")]
		[InlineData("1.5.3", "Kitchen", "0", "Living Room")]
		[InlineData("1.5.3", "Office", "1", "")]
		[InlineData("1.5.2", "Kitchen", "0", "Living Room")]
		public void ShowsZoneGroupingStatus(string version, string zone, string isMaster, string masterName)
		{
			ModuleHost host = Start(version, zone);
			Assert.True(host.WaitForOutput("ISMASTER", isMaster, 5000));
			Assert.True(host.WaitForOutput("PLAYERMASTERNAME", masterName, 5000));
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void ShowsNowPlayingWhenTheTrackChanges(string version)
		{
			ModuleHost host = Start(version);
			Assert.True(host.WaitForOutput("CURRENTTRACK", "Morning Tide", 5000));
			server.SetTrack("Living Room", 3);
			Assert.True(host.WaitForOutput("CURRENTTRACK", "Midnight Express", 5000));
			Assert.True(host.WaitForOutput("CURRENTALBUMART", "http://127.0.0.1:1080/art/a2.jpg", 5000));
			Assert.True(host.WaitForOutput("BLUREDBACKGROUDURL", "http://127.0.0.1:1080/art/a2.jpg?blur=true", 5000));
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void StepsSetsAndFollowsVolume(string version)
		{
			ModuleHost host = Start(version);
			Assert.True(host.WaitForOutput("VOLUMEOUT", (40 * 655).ToString(), 5000));
			// Steps are 5 up and 6 down here: 40 to 45, then VOLUMEIN 32767 (about 50.03 times
			// 655) lands on 50, then down to 44.
			host.Set("VOLUMEUP");
			Assert.True(host.WaitForOutput("VOLUMEOUT", (45 * 655).ToString(), 5000));
			Assert.Equal(45, server.GetZone("Living Room").Volume);
			host.Set("VOLUMEIN", "32767");
			Assert.True(host.WaitForOutput("VOLUMEOUT", (50 * 655).ToString(), 5000));
			host.Set("VOLUMEDOWN");
			Assert.True(host.WaitForOutput("VOLUMEOUT", (44 * 655).ToString(), 5000));
			Assert.True(host.WaitForOutput("ISVARIABLEVOLUME", "1", 5000));
		}

		/// <summary>A step past either end clamps to the end of the 0-100 range instead of wrapping.</summary>
		[Theory]
		[InlineData("1.5.3", 98, "VOLUMEUP", 100)]
		[InlineData("1.5.3", 3, "VOLUMEDOWN", 0)]
		[InlineData("1.5.2", 98, "VOLUMEUP", 100)]
		[InlineData("1.5.2", 3, "VOLUMEDOWN", 0)]
		public void VolumeStepsClampAtTheEnds(string version, int from, string input, int to)
		{
			// The volume is set before Start, so the host's first reading is already near the end
			// of the range.
			server.Mutate(() => server.GetZone("Living Room").Volume = from);
			ModuleHost host = Start(version);
			Assert.True(host.WaitForOutput("VOLUMEOUT", (from * 655).ToString(), 5000));
			host.Set(input);
			Assert.True(host.WaitForOutput("VOLUMEOUT", (to * 655).ToString(), 5000));
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void FixedVolumeZoneIsNotVariable(string version)
		{
			ModuleHost host = Start(version, "Patio");
			Assert.True(host.WaitForOutput("ISVARIABLEVOLUME", "0", 5000));
			// Get reads the output at once without waiting; a fixed-volume zone leaves VOLUMEOUT
			// at 0.
			Assert.Equal("0", host.Get("VOLUMEOUT"));
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void MuteToggles(string version)
		{
			ModuleHost host = Start(version);
			Assert.True(host.WaitForOutput("MUTEOUT", "0", 5000));
			host.Set("MUTEIN");
			Assert.True(host.WaitForOutput("MUTEOUT", "1", 5000));
			Assert.Equal(1, server.GetZone("Living Room").Mute);
			host.Set("MUTEIN");
			Assert.True(host.WaitForOutput("MUTEOUT", "0", 5000));
			Assert.Equal(0, server.GetZone("Living Room").Mute);
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void AddsAZoneAndLeavesTheGroup(string version)
		{
			ModuleHost host = Start(version, "Office");
			Assert.True(host.WaitForOutput("ISMASTER", "1", 5000));
			host.Set("ADDZONE", "Patio");
			// Grouping is checked on the server itself, so this polls with WaitFor rather than
			// waiting on a host output.
			Assert.True(WaitFor(() => server.GetZone("Patio").Master == "Office"));
			// A second host for Kitchen runs alongside the first, and Kitchen starts grouped under
			// Living Room.
			ModuleHost kitchen = Start(version, "Kitchen");
			Assert.True(kitchen.WaitForOutput("PLAYERMASTERNAME", "Living Room", 5000));
			kitchen.Set("REMOVEFROMMASTER");
			// Leaving the group sets Master to null on the server, and the host then reports the
			// zone as its own master.
			Assert.True(WaitFor(() => server.GetZone("Kitchen").Master == null));
			Assert.True(kitchen.WaitForOutput("ISMASTER", "1", 5000));
		}

		[Theory]
		[InlineData("1.5.3")]
		[InlineData("1.5.2")]
		public void SendsARawCommand(string version)
		{
			ModuleHost host = Start(version);
			// The raw line goes to the server as is; #NEXT for the zone moves Current to 1.
			host.Set("APICOMMAND", "#NEXT,Living Room");
			Assert.True(host.WaitForOutput("CURRENTTRACK", "Salt and Stone", 5000));
			Assert.Equal(1, server.GetZone("Living Room").Current);
		}

		/// <summary>
		/// Polls every 20 ms with the same five-second limit as the host waits, and returns false
		/// once the limit passes.
		/// </summary>
		static bool WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(5);
			while (!condition())
			{
				if (DateTime.UtcNow > end)
				{
					return false;
				}
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}
	}
}
