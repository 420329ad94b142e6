using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.CRPC;
using Crestron.CRPC.Common;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Panel jobs: CRPC requests typed into FROM_MEDIA_PLAYER, answered in pieces on TOMEDIAPLAYER, against the Lode stand-in.</summary>
	public class CrpcPanelTests : IDisposable
	{
		/// <summary>
		/// Started in the constructor; the free port it returns is the one the host connects to.
		/// </summary>
		readonly LodeServer.Server server = new LodeServer.Server();
		readonly ModuleHost host;
		/// <summary>
		/// Whole messages not yet taken. The list is also the lock and the monitor that OnOutput
		/// pulses and Take waits on.
		/// </summary>
		readonly List<JObject> messages = new List<JObject>();
		/// <summary>
		/// Text received since the last complete message; only touched under the lock on messages.
		/// </summary>
		string pending = "";
		/// <summary>
		/// Call pre-increments, so its ids run 101, 102 and so on, and never meet the fixed id 9 or
		/// id 0 used by BadRequestGetsItsErrorOrSilence.
		/// </summary>
		int lastId = 100;
		/// <summary>
		/// Instance name of this host's media player, such as "MediaPlayer-3"; it is prefixed to
		/// every player call.
		/// </summary>
		readonly string player;

		/// <summary>
		/// The player is picked by the number after the 12-character "MediaPlayer-" prefix, parsed
		/// as an int, so MediaPlayer-10 ranks above MediaPlayer-9, which plain string order would
		/// not do.
		/// </summary>
		public CrpcPanelTests()
		{
			host = new ModuleHost("127.0.0.1", server.Start(0), "Living Room");
			host.OutputChanged += OnOutput;
			host.Start();
			Assert.True(host.WaitForOutput("PLAYERNAME", "Living Room", 5000));
			// Every module started in this process registered a player; this host's is the newest.
			player = Call("Crpc.GetObjects", "{}")["result"]["objects"]["object"]
				.Select(o => (string)o["instanceName"]).Where(n => n.StartsWith("MediaPlayer-"))
				.OrderBy(n => int.Parse(n.Substring(12))).Last();
			// The zone's state comes in after the root listing that GetMenu hands to new menus.
			Assert.True(SpinWait.SpinUntil(() => (string)Property("PlayerState") == "paused", 5000));
		}

		public void Dispose()
		{
			server.Stop();
		}

		/// <summary>Joins the pieces of TOMEDIAPLAYER until they make a whole JSON message.</summary>
		void OnOutput(string name, string value)
		{
			// Other outputs are not JSON-RPC; host.WaitForOutput is used for those instead.
			if (name != "TOMEDIAPLAYER")
			{
				return;
			}
			lock (messages)
			{
				// While the joined text is still incomplete, JObject.Parse throws
				// JsonReaderException and the text is kept. For example, pieces "{\"id\":1" and
				// "}" fail on the first and parse on the second.
				pending += value;
				try
				{
					messages.Add(JObject.Parse(pending));
					pending = "";
					// Wakes every waiting Take so it searches the list again.
					Monitor.PulseAll(messages);
				}
				catch (JsonReaderException)
				{
				}
			}
		}

		/// <summary>Takes the first message that matches, waiting up to five seconds; null when none comes.</summary>
		JObject Take(Func<JObject, bool> match)
		{
			// The deadline is fixed once, so wakeups for messages that don't match never stretch
			// the five seconds.
			DateTime end = DateTime.UtcNow.AddSeconds(5);
			lock (messages)
			{
				while (true)
				{
					JObject found = messages.FirstOrDefault(match);
					int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if (found != null || left <= 0)
					{
						// Removing a taken message keeps later Takes and the emptiness checks from
						// seeing it again. When nothing was found, Remove(null) just returns
						// false.
						messages.Remove(found);
						return found;
					}
					// Wait gives up the lock, so OnOutput can add messages, and returns on a pulse
					// or after the remaining milliseconds.
					Monitor.Wait(messages, left);
				}
			}
		}

		JObject Call(string method, string parameters)
		{
			int id = ++lastId;
			host.Set("FROM_MEDIA_PLAYER", "{\"jsonrpc\":\"2.0\",\"id\":" + id + ",\"method\":\"" + method + "\",\"params\":" + parameters + "}");
			// Only replies lack a "method" key. Testing it first keeps the id cast off event
			// messages.
			JObject reply = Take(m => m["method"] == null && (int)m["id"] == id);
			// A missing reply fails the test here rather than handing null to the caller.
			Assert.NotNull(reply);
			return reply;
		}

		JToken Event(string ev, Func<JToken, bool> match)
		{
			// Events carry a method. params.ev names the event, and params.parameters holds the
			// data that match inspects.
			JObject found = Take(m => (string)m["method"] != null && (string)m["params"]["ev"] == ev && match(m["params"]["parameters"]));
			Assert.NotNull(found);
			return found["params"]["parameters"];
		}

		JToken Property(string name)
		{
			// GetProperty's result is an object keyed by the property name.
			return Call(player + ".GetProperty", "{\"propName\":\"" + name + "\"}")["result"][name];
		}

		static string[] Lines(JObject reply)
		{
			// Each row of a GetData result is reduced to its L1 text.
			return reply["result"].Select(i => (string)i["L1"]).ToArray();
		}

		// Job 9
		[Fact]
		public void PanelDrivesThePlayerAndHearsItsEvents()
		{
			JObject registered = Call("Crpc.Register", "{\"name\":\"panel\",\"ver\":\"1.0\",\"uuid\":\"5d0e3c3e-1111-4c1e-9a4e-000000000001\",\"maxPacketSize\":65535}");
			Assert.Equal("1.0", (string)registered["result"]["ver"]);
			JObject members = Call("Crpc.GetMembers", "{\"object\":\"" + player + "\"}");
			Assert.Contains("Play", members["result"]["methods"]["method"].Select(m => (string)m["name"]));
			Assert.Equal("Morning Tide", (string)Property("TextLines")[0]);
			Call(player + ".SetProperty", "{\"propName\":\"Language\",\"propValue\":\"en\"}");
			Assert.Equal("en", (string)Property("Language"));

			// The handle given here must come back in params.handle of each StateChanged event.
			Call(player + ".RegisterEvent", "{\"ev\":\"StateChanged\",\"handle\":\"h1\"}");
			Assert.True((bool)Call(player + ".Play", "{}")["result"]);
			Assert.Equal("h1", (string)Take(m => (string)m["params"]?["parameters"]?["PlayerState"] == "playing")["params"]["handle"]);
			Assert.Equal("PLAYING", server.GetZone("Living Room").Transport);

			Call(player + ".NextTrack", "{}");
			Event("StateChanged", p => (string)p["TextLines"]?[0] == "Salt and Stone");
			Assert.Equal(1, server.GetZone("Living Room").Current);

			Call(player + ".DeregisterEvent", "{\"ev\":\"StateChanged\",\"handle\":\"h1\"}");
			Call(player + ".Pause", "{}");
			Assert.True(SpinWait.SpinUntil(() => server.GetZone("Living Room").Transport == "PAUSED_PLAYBACK", 5000));
			Assert.True(SpinWait.SpinUntil(() => (string)Property("PlayerState") == "paused", 5000));
			// Both spin waits have passed by now, so a paused event, had one been sent, would
			// already be in the list.
			lock (messages)
			{
				Assert.DoesNotContain(messages, m => (string)m["params"]?["parameters"]?["PlayerState"] == "paused");
			}
		}

		// Job 10
		[Fact]
		public void PanelBrowsesTheLibraryThroughItsOwnMenu()
		{
			// Each GetMenu call with its own uuid yields a new MediaMenu instance.
			string menu = (string)Call(player + ".GetMenu", "{\"uuid\":\"5d0e3c3e-1111-4c1e-9a4e-000000000002\"}")["result"]["instanceName"];
			Assert.StartsWith("MediaMenu-", menu);
			Call(menu + ".RegisterEvent", "{\"ev\":\"ListChanged\",\"handle\":\"list\"}");
			Call(menu + ".RegisterEvent", "{\"ev\":\"StatusMsgMenuChanged\",\"handle\":\"msg\"}");
			// GetData items are 1-based: item 1 with count 10 returns the five root rows.
			Assert.True((bool)Call(menu + ".Reset", "{}")["result"]);
			Assert.Equal(new[] { "Albums", "Artists", "Tracks", "Playlists", "Favourites" }, Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":10}")));

			// Row 3 of the root is Tracks. The ListChanged with count 8 marks that list as loaded
			// before its rows are read.
			Call(menu + ".Select", "{\"item\":3}");
			Event("ListChanged", p => (int)p["count"] == 8);
			Assert.Equal("Midnight Express", Lines(Call(menu + ".GetData", "{\"item\":4,\"count\":1}"))[0]);
			Call(menu + ".PressAndHold", "{\"item\":4}");
			Assert.Equal("Play Now", (string)Event("StatusMsgMenuChanged", p => (bool)p["show"])["textForItems"][0]);
			Assert.True((bool)Call(menu + ".StatusMsgResponseMenu", "{\"id\":1,\"userInput\":\"\"}")["result"]);
			Assert.True(SpinWait.SpinUntil(() => server.GetZone("Living Room").Transport == "PLAYING", 5000));
			LodeServer.Zone zone = server.GetZone("Living Room");
			Assert.Equal("t4", zone.Queue[zone.Current]);

			// Back from Tracks returns to the root, and a further Back at the root returns false.
			Assert.True((bool)Call(menu + ".Back", "{}")["result"]);
			Assert.Equal("Albums", Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":1}"))[0]);
			Assert.False((bool)Call(menu + ".Back", "{}")["result"]);

			// No artist matches: that criterion's empty page is left out.
			Call(menu + ".Find", "{\"query\":\"night\"}");
			Event("ListChanged", p => (int)p["count"] == 4);
			Assert.Contains("Night Trains", Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":10}")));

			Call(menu + ".QuickList", "{}");
			// The queue showing follows the server's, once the driver has heard of the change.
			Assert.True(SpinWait.SpinUntil(() => Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":20}")).Length == zone.Queue.Count, 5000));
			// BackToTop returns to the five-row root from the search or queue list.
			Assert.True((bool)Call(menu + ".BackToTop", "{}")["result"]);
			Assert.Equal(5, Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":10}")).Length);
		}

		// Job 10: a list refreshed after a delete, in place or after Back, and QuickList after a Find from the queue
		[Fact]
		public void MenuShowsTheRefreshedListAndTheQueueAgain()
		{
			string menu = (string)Call(player + ".GetMenu", "{\"uuid\":\"5d0e3c3e-1111-4c1e-9a4e-000000000003\"}")["result"]["instanceName"];
			Call(menu + ".Reset", "{}");
			server.Mutate(() => server.Library.Playlists.Add(new LodeServer.Playlist { Id = "p2", Name = "Road Trip", Tracks = { "t1" } }));
			// The driver reads the server's lines in order: once it has the later volume, it has had the playlists notice.
			server.Mutate(() => server.GetZone("Living Room").Volume = 50);
			// The host reports volume 50 on VOLUMEOUT as 50 × 655 = 32750.
			Assert.True(host.WaitForOutput("VOLUMEOUT", (50 * 655).ToString(), 5000));
			// Polls both ItemCnt and the rows GetData returns for up to five seconds, until both
			// equal rows.
			Func<int, bool> shows = rows => SpinWait.SpinUntil(() => (int)Call(menu + ".GetProperty", "{\"propName\":\"ItemCnt\"}")["result"]["ItemCnt"] == rows
				&& Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":10}")).Length == rows, 5000);

			// Row 4 of the root is Playlists. It shows two rows with Road Trip added, and deleting
			// row 2 through the held-row menu must refresh the list in place to one row.
			Call(menu + ".Select", "{\"item\":4}");
			Assert.True(shows(2));
			Call(menu + ".PressAndHold", "{\"item\":2}");
			Call(menu + ".StatusMsgResponseMenu", "{\"id\":2,\"userInput\":\"\"}");
			Assert.True(shows(1));

			// Opening the remaining playlist shows its three tracks. The delete is then made on it
			// after Back, and the list shown must refresh to empty.
			Call(menu + ".Select", "{\"item\":1}");
			Assert.True(shows(3));
			Call(menu + ".Back", "{}");
			Call(menu + ".PressAndHold", "{\"item\":1}");
			Call(menu + ".StatusMsgResponseMenu", "{\"id\":2,\"userInput\":\"\"}");
			Assert.True(shows(0));
			Assert.Empty(server.Library.Playlists);

			Call(menu + ".QuickList", "{}");
			Call(menu + ".Find", "{\"query\":\"night\"}");
			// The queue's own ListChanged also counts 4, so all 4 rows of results are waited for by a line only they hold.
			string[] found = null;
			Assert.True(SpinWait.SpinUntil(() => (found = Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":10}"))).Length == 4 && found.Contains("Night Trains"), 5000));
			Call(menu + ".QuickList", "{}");
			string[] queue = server.GetZone("Living Room").Queue.Select(t => server.Library.TrackById(t).Title).ToArray();
			Assert.Equal(queue, Lines(Call(menu + ".GetData", "{\"item\":1,\"count\":10}")));
		}

		// Job 11: an error the service can answer goes back with the request id; a line it cannot read, or one without an id or an Object.Method, gets silence.
		[Theory]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":9,\"method\":\"Crpc.Nope\",\"params\":{}}", -32601)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":9,\"method\":\"PLAYER.Nope\",\"params\":{}}", -32601)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":9,\"method\":\"Crpc.GetMembers\",\"params\":{}}", -32602)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":9,\"method\":\"PLAYER.GetProperty\",\"params\":{\"propName\":\"Nope\"}}", -32001)]
		[InlineData("{bad", 0)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":0,\"method\":\"Crpc.GetObjects\",\"params\":{}}", 0)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":9,\"method\":\"Lamp\",\"params\":{}}", 0)]
		public void BadRequestGetsItsErrorOrSilence(string request, int code)
		{
			// "PLAYER" in the inline data stands for this host's player name.
			host.Set("FROM_MEDIA_PLAYER", request.Replace("PLAYER", player));
			// A code of 0 means the request must get no answer at all.
			if (code != 0)
			{
				JObject reply = Take(m => (int)m["id"] == 9);
				Assert.NotNull(reply);
				Assert.Equal(code, (int)reply["error"]["code"]);
			}
			// Call takes only its own reply. Any message left after it can only have come from the
			// bad request, so the list must be empty.
			Call("Crpc.GetObjects", "{}");
			lock (messages)
			{
				Assert.Empty(messages);
			}
		}

		[Theory]
		[InlineData("Crpc.Register", "CrpcCommandRegister")]
		[InlineData("Crpc.GetObjects", "CrpcCommandGetObjects")]
		[InlineData("Crpc.GetMembers", "CrpcCommandGetMembers")]
		[InlineData("Crpc.RegisterEvent", "CrpcCommandRegisterCrpcEvent")]
		[InlineData("Crpc.DeregisterEvent", "CrpcCommandDeregisterCrpcEvent")]
		[InlineData("Lamp.RegisterEvent", "CrpcCommandRegisterEvent")]
		[InlineData("Lamp.DeregisterEvent", "CrpcCommandDeregisterEvent")]
		[InlineData("Lamp.GetProperty", "CrpcCommandGetProperty")]
		[InlineData("Lamp.SetProperty", "CrpcCommandSetProperty")]
		[InlineData("Lamp.TurnOn", "CrpcCommandExecuteMethod")]
		public void FactoryPicksTheCommandForEachMethod(string method, string command)
		{
			// Only the type of the command chosen is checked. Crpc.* methods map to service
			// commands, Object.RegisterEvent and the like to object commands, and any other
			// Object.Method to CrpcCommandExecuteMethod.
			JSONRPCMethod request = new JSONRPCMethod(method, new Dictionary<string, object>(), 1);
			Assert.Equal(command, CrpcCommandFactory.CreateCommand(CrpcService.Instance, request, null).GetType().Name);
		}

		[Theory]
		[InlineData("Crpc.TurnOn", -32601)]
		[InlineData("Lamp", -32600)]
		public void FactoryRefusesAnUnknownServiceMethodOrAMalformedName(string method, int code)
		{
			JSONRPCMethod request = new JSONRPCMethod(method, new Dictionary<string, object>(), 1);
			// An unknown method on the Crpc service gives -32601; a name with no Object.Method
			// split gives -32600.
			Assert.Equal(code, Assert.Throws<CrpcJsonException>(() => CrpcCommandFactory.CreateCommand(CrpcService.Instance, request, null)).code);
		}

		[Theory]
		[InlineData("{bad", -32700)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"A.B\",\"params\":[1]}", -32700)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":0,\"method\":\"A.B\"}", -32600)]
		[InlineData("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"\"}", -32600)]
		public void SerializerRefusesUnreadableOrInvalidRequests(string json, int code)
		{
			// Params given as an array count as unreadable (-32700), like broken JSON. An id of 0
			// or an empty method reads fine but is refused as invalid (-32600).
			Assert.Equal(code, Assert.Throws<CrpcJsonException>(() => CrpcSerializer.ValidateRequest(CrpcSerializer.DeserializeRequest(json))).code);
		}
	}
}
