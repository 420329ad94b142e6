/*
 * Exercises LodeClient end to end over loopback TCP. Each test starts a fresh LodeServer.Server on
 * a port the OS picks and connects a client to it. It then checks both the server's zone and
 * library state and the events the client raises. Every client event handler feeds one locked
 * list, and the polling helpers wait up to five seconds for a matching entry, so the assertions
 * allow for events that arrive after the call returns. One test opens a bare TcpListener instead
 * and writes raw lines to the client to check how it reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LodeMediaPlayerDriver;
using Xunit;

namespace Tests
{
	/// <summary>Job 16: LodeClient used directly against the Lode stand-in on a free loopback port.</summary>
	public class LodeClientTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so every test gets its own server and
		/// its own zone and library state.
		/// </summary>
		readonly LodeServer.Server server = new LodeServer.Server();
		readonly int port;
		/// <summary>
		/// Single sink for every event the client raises; handlers can run apart from the test
		/// thread, so writes and polling reads go through lock(fired).
		/// </summary>
		readonly List<object> fired = new List<object>();

		public LodeClientTests()
		{
			// Passing 0 lets the server bind a free port; the port it returns is the one Connect
			// dials.
			port = server.Start(0);
		}

		public void Dispose()
		{
			server.Stop();
		}

		/// <summary>
		/// Polls until the condition holds or 5000 ms pass, and returns false on timeout so
		/// Assert.True fails instead of the test hanging.
		/// </summary>
		static bool Until(Func<bool> condition)
		{
			return SpinWait.SpinUntil(condition, 5000);
		}

		void Record(object e)
		{
			lock (fired)
			{
				fired.Add(e);
			}
		}

		/// <summary>
		/// Waits until some recorded event of type T satisfies match; OfType&lt;T&gt; filters by
		/// type, so with T = object every recorded event is a candidate.
		/// </summary>
		bool Fired<T>(Func<T, bool> match)
		{
			return Until(() =>
			{
				lock (fired)
				{
					return fired.OfType<T>().Any(match);
				}
			});
		}

		/// <summary>
		/// Subscribes all events before connecting so no early reply is lost, then blocks until a
		/// ConnectionEventArgs with connected == 1 arrives, so callers get a client that is already
		/// online.
		/// </summary>
		LodeClient Connect(string zone)
		{
			LodeClient client = new LodeClient();
			client.fireConnetionChangedEvent += (s, e) => Record(e);
			client.fireTrackChangedEvent += (s, e) => Record(e);
			client.fireTransportChangedEvent += (s, e) => Record(e);
			client.fireTrackProgressChangedEvent += (s, e) => Record(e);
			client.fireVolumeChangedEvent += (s, e) => Record(e);
			client.fireMuteChangedEvent += (s, e) => Record(e);
			client.fireBrowseEvent += (s, e) => Record(e);
			client.firePlayModeChangedEvent += (s, e) => Record(e);
			client.fireCurrentQueueItemChangedEvent += (s, e) => Record(e);
			client.fireQueueEvent += (s, e) => Record(e);
			client.fireQueueChangedNotificationEvent += (s, e) => Record(e);
			client.fireZonesChangedEvent += (s, e) => Record(e);
			client.fireSearchCriteriaChangedEvent += (s, e) => Record(e);
			client.fireNextTrackChangedEvent += (s, e) => Record(e);
			client.setZoneName(zone);
			client.connect("127.0.0.1", port.ToString());
			Assert.True(Fired<ConnectionEventArgs>(e => e.connected == 1));
			return client;
		}

		/// <summary>
		/// Looks at top-level zones and then their direct children, so a grouped member is found
		/// under its master; deeper levels are not searched.
		/// </summary>
		static Zone Find(ZonesEventArgs e, string name)
		{
			return e.zones.Concat(e.zones.SelectMany(z => z.children)).FirstOrDefault(z => z.name == name);
		}

		[Fact]
		public void DrivesServerAndRaisesEvents()
		{
			// One scripted sequence: play, next track, browse, favourite, queue query, each
			// checked both on the server and in the raised event.
			LodeClient client = Connect("Living Room");
			LodeServer.Zone room = server.GetZone("Living Room");

			client.play();
			Assert.True(Until(() => room.Transport == "PLAYING"));
			Assert.True(Fired<TransportEventArgs>(e => e.zone == "Living Room" && e.playing == 1));

			client.nextTrack();
			// Current is a queue index; one nextTrack moves it to 1, and the track event then
			// carries the second track's title.
			Assert.True(Until(() => room.Current == 1));
			Assert.True(Fired<TrackEventArgs>(e => e.zone == "Living Room" && e.title == "Salt and Stone"));

			client.browse("sire://albums/", 0, 10);
			// Checks the parsed item flags: the first album is a container and can be favourited,
			// and the second is already a favourite.
			Assert.True(Fired<BrowseEventArgs>(e => e.parentId == "sire://albums/" && e.items.Length == 3
				&& e.items[0].name1 == "Blue Horizon" && e.items[0].isContainer == 1 && e.items[0].isFavouriteable == 1
				&& e.items[1].isFavourite == 1));

			client.addToFavourites("sire://album/a1");
			Assert.True(Until(() => server.Library.Favourites.Contains("sire://album/a1")));
			// Adding a favourite makes a browse event for the favourites list arrive, and its
			// total is now 2.
			Assert.True(Fired<BrowseEventArgs>(e => e.parentId == "sire://favourites/" && e.total == 2));

			client.queryQueue(0, 10);
			Assert.True(Fired<QueueEventArgs>(e => e.zone == "Living Room" && e.total == 4 && e.items[3].name1 == "Midnight Express"));
		}

		/// <summary>An empty line from the server is passed over, and the replies after it still arrive.</summary>
		[Fact]
		public void RepliesAfterAnEmptyLineStillArrive()
		{
			// Port 0 lets the listener pick a free port, and the test then plays the server by
			// writing raw bytes to the accepted socket.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				LodeClient client = new LodeClient();
				client.fireVolumeChangedEvent += (s, e) => Record(e);
				client.setZoneName("Office");
				client.connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
				// AcceptTcpClient blocks until the client's connect reaches the listener.
				using (TcpClient lode = listener.AcceptTcpClient())
				{
					// A bare CRLF comes first; the volume event proves the reader skips the empty
					// line and still parses the one after it.
					lode.GetStream().Write(Encoding.ASCII.GetBytes("\r\n~VOLUME,Office,30\r\n"));
					Assert.True(Fired<VolumeEventArgs>(e => e.zone == "Office" && e.volume == "30"));
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>Each query reaches the server as its own question and raises the event of its reply.</summary>
		[Theory]
		[InlineData("queryVolume", typeof(VolumeEventArgs))]
		[InlineData("queryMute", typeof(MuteEventArgs))]
		[InlineData("queryTrack", typeof(TrackEventArgs))]
		[InlineData("queryCurrentQueueItem", typeof(CurrentQueueItemEventArgs))]
		[InlineData("queryTransport", typeof(TransportEventArgs))]
		[InlineData("queryPlayMode", typeof(PlayModeEventArgs))]
		[InlineData("querySearchCriteria", typeof(SearchCriteriaEventArgs))]
		[InlineData("queryTrackProgress", typeof(TrackProgressEventArgs))]
		[InlineData("queryNextTrack", typeof(NextTrackEventArgs))]
		[InlineData("queryZones", typeof(ZonesEventArgs))]
		public void QueryRaisesItsReplyEvent(string query, Type reply)
		{
			LodeClient client = Connect("Office");
			// Reflection calls the named parameterless query; the match compares exact runtime
			// types, so a reply of any other event type does not pass.
			typeof(LodeClient).GetMethod(query).Invoke(client, null);
			Assert.True(Fired<object>(e => e.GetType() == reply));
		}

		/// <summary>The zones reply: a master heads its group, a child names its master, a zone alone is its own master.</summary>
		[Theory]
		[InlineData("Living Room", 1, "", 1)]
		[InlineData("Kitchen", 0, "Living Room", 0)]
		[InlineData("Office", 1, "", 0)]
		public void ZonesReplyTellsMasterChildAndAlone(string name, int isCoordinator, string master, int children)
		{
			LodeClient client = Connect("Living Room");
			client.queryZones();
			Assert.True(Fired<ZonesEventArgs>(e => Find(e, name) != null));
			// Reads the first recorded zones event; Fired above has already waited for one that
			// contains the zone.
			Zone z = Find(fired.OfType<ZonesEventArgs>().First(), name);
			Assert.Equal(isCoordinator, z.isCoordinator);
			Assert.Equal(master, z.master);
			// A null children array counts as none, so only the master row expects 1.
			Assert.Equal(children, z.children == null ? 0 : z.children.Length);
		}

		/// <summary>Grouping calls from Living Room regroup the server's zones, and the zones event follows.</summary>
		[Theory]
		[InlineData("addZone", "Office", "Office", "Living Room")]
		[InlineData("removeZone", "Kitchen", "Kitchen", "")]
		[InlineData("groupAll", "Living Room", "Patio", "Living Room")]
		public void GroupingCallsRegroupZones(string call, string arg, string zone, string master)
		{
			LodeClient client = Connect("Living Room");
			typeof(LodeClient).GetMethod(call).Invoke(client, new object[] { arg });
			// The server keeps Master null for an ungrouped zone; ?? maps that to "" so the
			// removeZone row can expect an empty master.
			Assert.True(Until(() => (server.GetZone(zone).Master ?? "") == master));
			Assert.True(Fired<ZonesEventArgs>(e => Find(e, zone) != null && Find(e, zone).master == master));
		}

		/// <summary>Queue calls on Office (queue t5,t6 at item 1).</summary>
		[Theory]
		[InlineData("playNow", "t5,t6,t7", 2)]
		[InlineData("playNext", "t5,t6,t7", 1)]
		[InlineData("addToQueue", "t5,t6,t1,t2,t3", 1)]
		[InlineData("replaceQueue", "t7", 0)]
		[InlineData("clearQueue", "", 0)]
		[InlineData("playQueueItem", "t5,t6", 0)]
		[InlineData("deleteQueueItem", "t6", 0)]
		[InlineData("moveQueueItem", "t6,t5", 0)]
		public void QueueCallsChangeServerQueue(string call, string queue, int current)
		{
			LodeClient client = Connect("Office");
			LodeServer.Zone office = server.GetZone("Office");
			switch (call)
			{
				case "playNow": client.playNow("sire://track/t7"); break;
				case "playNext": client.playNext("sire://track/t7"); break;
				case "addToQueue": client.addToQueue("sire://album/a1"); break;
				case "replaceQueue": client.replaceQueue("sire://track/t7"); break;
				case "clearQueue": client.clearQueue(); break;
				case "playQueueItem": client.playQueueItem(0); break;
				case "deleteQueueItem": client.deleteQueueItem(0); break;
				case "moveQueueItem": client.moveQueueItem(1, 0); break;
			}
			// Waits on the joined queue and the current index together, because a call can change
			// both; e.g. from t5,t6 at 1, playNext inserts t7 after item 1, giving t5,t6,t7 with
			// current still 1, while playNow gives the same queue with current 2.
			Assert.True(Until(() => string.Join(",", office.Queue) == queue && office.Current == current));
		}

		/// <summary>Deleting a favourite or a playlist empties that list, and the server's browse notice reaches the client.</summary>
		[Theory]
		[InlineData("deleteFavourite", "sire://album/a2", "sire://favourites/")]
		[InlineData("deletePlaylist", "sire://playlist/p1", "sire://playlists/")]
		public void DeleteCallsEmptyTheirList(string call, string id, string list)
		{
			LodeClient client = Connect("Living Room");
			typeof(LodeClient).GetMethod(call).Invoke(client, new object[] { id });
			// The library starts with one favourite and one playlist, so deleting either leaves a
			// combined count of 1 and a browse total of 0 for that list.
			Assert.True(Until(() => server.Library.Favourites.Count + server.Library.Playlists.Count == 1));
			Assert.True(Fired<BrowseEventArgs>(e => e.parentId == list && e.total == 0));
		}
	}
}
