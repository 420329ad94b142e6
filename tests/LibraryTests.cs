/*
 * Runs parts of the CRPC library directly: the process-wide CrpcService, parameter casting, the
 * join tag generator, the TCP client transport and StringCollection. Most service tests go through
 * WithService. It initializes CrpcService.Instance, adds an in-memory Server transport and
 * registers a new Probe under a unique name, then unregisters both afterwards. Server.Request
 * raises the transport's ReceivedEvent with JSON bytes and returns the single message the service
 * wrote back through Client.Send. Probe's attributes decide the names clients see: HeatMode is
 * published as Mode, and two events share one args type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Crestron.AppHelperClassesv2_0;
using Crestron.CRPC;
using Crestron.CRPC.Common;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Library jobs: CrpcService, parameter casting, the join tag generator and StringCollection through their public calls.</summary>
	public class LibraryTests
	{
		/// <summary>
		/// The object type the service exposes in these tests; Set stores its arguments in public
		/// fields so a test can read the cast values back.
		/// </summary>
		[CrpcObject("3f2b8c1e-5d4a-4b7e-9a61-2c0d8e7f1a90")]
		public class Probe
		{
			public ushort Level;
			public float Gain;
			public DateTime At;

			/// <summary>
			/// Published under the CRPC name "Mode"; clients never see "HeatMode".
			/// </summary>
			[CrpcMember("Mode")]
			public string HeatMode { get; set; }

			/// <summary>Args with a public property beside EventParameters.</summary>
			public class ChangedArgs : CrpcEventArgs
			{
				/// <summary>
				/// Change passes "eco" and Stop passes "off" as the event parameters.
				/// </summary>
				public ChangedArgs(object parameters) : base(parameters) { }
				/// <summary>
				/// Exists so the event definition in GetMembers lists a property beside
				/// EventParameters.
				/// </summary>
				public int Reading { get { return 1; } }
			}

			[CrpcMember("Changed")]
			public event CrpcEventHandler<ChangedArgs> OnChanged;

			/// <summary>
			/// Both raisers invoke their event directly; the tests call them only after registering
			/// a handle for that event.
			/// </summary>
			public void Change() { OnChanged(this, new ChangedArgs("eco")); }

			[CrpcMember("Stopped")]
			public event CrpcEventHandler<ChangedArgs> OnStopped;

			public void Stop() { OnStopped(this, new ChangedArgs("off")); }

			[CrpcMember]
			public string Echo(string text)
			{
				return text;
			}

			/// <summary>
			/// The declared ushort, float and DateTime types make the service cast the JSON values
			/// it receives.
			/// </summary>
			[CrpcMember]
			public void Set(ushort level, float gain, DateTime at)
			{
				Level = level;
				Gain = gain;
				At = at;
			}
		}

		/// <summary>The one client of the test transport: it keeps what the service sends it.</summary>
		class Client : IClientTransportLayer
		{
			/// <summary>
			/// Each message the service sends is decoded and kept here; Server.Request clears the
			/// list first.
			/// </summary>
			public readonly List<string> Sent = new List<string>();
			public Encoding Encoding { get { return Encoding.UTF8; } }
			public void Send(byte[] data) { Sent.Add(Encoding.GetString(data)); }
			/// <summary>
			/// Every event name passes the filter, so any registered event is delivered to this
			/// client.
			/// </summary>
			public bool IsInFilter(string name) { return true; }
			public bool FilterContains(string name) { return false; }
			public void AddFilter(string name) { }
			public void RemoveFilter(string name) { }
		}

		/// <summary>A server transport with one client that hands a typed request to the service.</summary>
		class Server : IServerTransportLayer
		{
			public readonly Client Client = new Client();
			public string Type { get { return "Test"; } }
			public Dictionary<string, string> ConnectionParameters { get { return new Dictionary<string, string>(); } }
			public IEnumerable<IClientTransportLayer> Clients { get { return new IClientTransportLayer[] { Client }; } }
			/// <summary>
			/// The accessors are empty, so the service never hears of this client closing.
			/// </summary>
			public event Action<IClientTransportLayer> ClosedEvent { add { } remove { } }
			public event ReceivedEvent ReceivedEvent;
			public bool FilterContains(string name) { return false; }
			public void AddFilter(string name) { }

			public JObject Request(string json)
			{
				Client.Sent.Clear();
				// The bytes are raised as if they came from Client, and the service's answer lands
				// in Client.Sent.
				ReceivedEvent(Client, Encoding.UTF8.GetBytes(json));
				// Exactly one message must come back, and it must be sent before ReceivedEvent
				// returns.
				Assert.Single(Client.Sent);
				return JObject.Parse(Client.Sent[0]);
			}
		}

		/// <summary>Runs the body against CrpcService.Instance with a fresh server transport and a probe registered under a name of its own.</summary>
		static void WithService(Action<Server, string, Probe> body)
		{
			// The service is a single instance shared across tests, so each probe gets a
			// GUID-based name to keep registrations apart.
			CrpcService.Instance.Initialize("LibraryTests");
			Server server = new Server();
			CrpcService.Instance.Add(server);
			string name = "Probe" + Guid.NewGuid().ToString("N");
			Probe probe = new Probe();
			CrpcService.Instance.RegisterObject(name, probe);
			try
			{
				body(server, name, probe);
			}
			finally
			{
				// Runs even when an assertion in body fails, so no later test finds this probe or
				// transport.
				CrpcService.Instance.Unregister(name);
				CrpcService.Instance.Remove(server);
			}
		}

		// Job 12
		[Fact]
		public void ServiceAnswersRequestsAndConnectSharesItsDirectory()
		{
			WithService((server, name, probe) =>
			{
				JObject reply = server.Request("{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":\"" + name + ".Echo\",\"params\":{\"text\":\"hi\"}}");
				Assert.Equal("hi", (string)reply["result"]);
				Assert.Equal(7, (int)reply["id"]);
				Assert.Null(reply["error"]);

				// Connect on the transport's client gives a view sharing the service's directory:
				// the same Id and the very object registered.
				ICrpcClientService client = CrpcService.Instance.Connect(server.Client);
				Assert.Equal(CrpcService.Instance.Id, client.Id);
				Assert.Same(probe, client.GetObject<Probe>(name));
				Assert.Contains(probe, client.GetObjects<Probe>());
			});
		}

		// Renamed members go out under the names clients use, and a richer args type is described.
		[Fact]
		public void RenamedMembersGoOutUnderTheirCrpcNames()
		{
			WithService((server, name, probe) =>
			{
				probe.HeatMode = "eco";
				// GetProperty with no property name returns every property, keyed by its CRPC
				// name.
				JObject reply = server.Request("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"" + name + ".GetProperty\",\"params\":{}}");
				Assert.Equal("eco", (string)reply["result"]["Mode"]);
				Assert.Null(reply["result"]["HeatMode"]);

				reply = server.Request("{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"Crpc.GetMembers\",\"params\":{\"object\":\"" + name + "\"}}");
				// The definition lists the args type's public properties: the inherited
				// EventParameters and the added Reading.
				JToken definition = reply["result"]["events"]["event"][0]["definition"];
				Assert.Equal(new[] { "EventParameters", "Reading" }, definition.Select(p => (string)p["name"]).OrderBy(n => n));

				server.Request("{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"" + name + ".RegisterEvent\",\"params\":{\"ev\":\"Changed\",\"handle\":\"h\"}}");
				// Clears the RegisterEvent reply so only the event message remains to be counted.
				server.Client.Sent.Clear();
				probe.Change();
				Assert.Equal("Changed", (string)JObject.Parse(Assert.Single(server.Client.Sent))["params"]["ev"]);
			});
		}

		// Events sharing an args type each reach their own subscription, and an unregistered object is let go.
		[Fact]
		public void EventsSharingAnArgsTypeGoOutApartAndLeaveWithTheObject()
		{
			// Kept outside the lambda, so the probe can be inspected after WithService has
			// unregistered it.
			Probe kept = null;
			WithService((server, name, probe) =>
			{
				kept = probe;
				server.Request("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"" + name + ".RegisterEvent\",\"params\":{\"ev\":\"Changed\",\"handle\":\"h1\"}}");
				server.Request("{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"" + name + ".RegisterEvent\",\"params\":{\"ev\":\"Stopped\",\"handle\":\"h2\"}}");
				server.Client.Sent.Clear();
				// Both events use ChangedArgs. Stop must still produce just one message, under the
				// Stopped handle h2.
				probe.Stop();
				JObject sent = JObject.Parse(Assert.Single(server.Client.Sent));
				Assert.Equal("Stopped", (string)sent["params"]["ev"]);
				Assert.Equal("h2", (string)sent["params"]["handle"]);
				server.Client.Sent.Clear();
				probe.Change();
				Assert.Equal("h1", (string)JObject.Parse(Assert.Single(server.Client.Sent))["params"]["handle"]);
			});
			// A field-like event's backing field has the event's name. Null means the service
			// removed its handler when the object was unregistered.
			Assert.Null(typeof(Probe).GetField("OnChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kept));
		}

		// Actions queued while a request runs stay with its thread when a request on another thread ends first.
		[Fact]
		public void PostProcessingStaysWithItsThread()
		{
			WithService((server, name, probe) =>
			{
				string echo = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"" + name + ".Echo\",\"params\":{\"text\":\"hi\"}}";
				int ran = 0;
				ManualResetEventSlim queued = new ManualResetEventSlim();
				ManualResetEventSlim answered = new ManualResetEventSlim();
				// The other thread queues an action and then holds its request back until the main
				// thread's request has finished.
				Task other = Task.Run(() =>
				{
					CrpcService.AddPostProcessing(new Action(() => ran++));
					queued.Set();
					answered.Wait();
					server.Request(echo);
				});
				queued.Wait();
				server.Request(echo);
				// The main thread's request ended first, and it must not run the action queued on
				// the other thread.
				Assert.Equal(0, ran);
				answered.Set();
				other.Wait();
				// The other thread's own request runs the action, exactly once.
				Assert.Equal(1, ran);
			});
		}

		// Each Send goes out on a connection of its own, closed once the buffer is out.
		[Fact]
		public void ClientTransportSendsOnAConnectionItCloses()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				// Send opens its own connection to the listener; the listener is already started,
				// so the connection waits in its backlog until accepted.
				new ClientTransportLayer("TCP", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port).Send(Encoding.UTF8.GetBytes("hello"));
				using (TcpClient accepted = listener.AcceptTcpClient())
				{
					accepted.ReceiveTimeout = 5000;
					// ReadToEnd returns only when the sender closes, so getting "hello" back
					// proves the connection was closed. The 5000 ms timeout makes the read throw
					// rather than hang.
					Assert.Equal("hello", new StreamReader(accepted.GetStream()).ReadToEnd());
				}
			}
			finally
			{
				listener.Stop();
			}
		}

		// Job 13
		[Fact]
		public void RequestValuesAreCastToDeclaredParameterTypes()
		{
			WithService((server, name, probe) =>
			{
				// 300 fits in a ushort and 0.5 is exact in a float; the date string must be parsed
				// into the same DateTime the test builds.
				JObject reply = server.Request("{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"" + name + ".Set\",\"params\":{\"level\":300,\"gain\":0.5,\"at\":\"2020-03-04T10:20:30\"}}");
				Assert.Null(reply["error"]);
				Assert.Equal((ushort)300, probe.Level);
				Assert.Equal(0.5f, probe.Gain);
				Assert.Equal(new DateTime(2020, 3, 4, 10, 20, 30), probe.At);
			});
		}

		static IParameterCaster Caster(Type type)
		{
			// Only the type varies between cases; the method name, parameter name and position are
			// fixed.
			return ParameterCastCollection.ParameterCasterFactory(type, "Set", "p", 0);
		}

		[Theory]
		[InlineData(typeof(ushort), 65535L)]
		[InlineData(typeof(short), -32768L)]
		[InlineData(typeof(byte), 255L)]
		[InlineData(typeof(sbyte), -128L)]
		[InlineData(typeof(int), -2147483648L)]
		[InlineData(typeof(uint), 4294967295L)]
		[InlineData(typeof(ulong), 9223372036854775807L)]
		[InlineData(typeof(float), 3.4e38)]
		[InlineData(typeof(DateTime), "2020-03-04 10:20:30")]
		public void CasterTurnsInRangeValueIntoDeclaredType(Type type, object json)
		{
			// Each value sits on an edge of its type, e.g. 65535 is the top of ushort and -128 the
			// bottom of sbyte. ulong is tried at long's maximum and float at 3.4e38, just under
			// its maximum of about 3.40282e38.
			object result = Caster(type).PerformCast(json);
			Assert.IsType(type, result);
			// The expected value comes from Convert.ChangeType with the invariant culture, so the
			// date string is parsed the same way on any machine.
			Assert.Equal(Convert.ChangeType(json, type, CultureInfo.InvariantCulture), result);
		}

		[Theory]
		[InlineData(typeof(ushort), 65536L)]
		[InlineData(typeof(short), 32768L)]
		[InlineData(typeof(byte), -1L)]
		[InlineData(typeof(sbyte), 128L)]
		[InlineData(typeof(int), 2147483648L)]
		[InlineData(typeof(uint), -1L)]
		[InlineData(typeof(ulong), -1L)]
		[InlineData(typeof(float), 1e39)]
		[InlineData(typeof(DateTime), null)]
		public void CasterRejectsOutOfRangeOrNullWithInvalidParams(Type type, object json)
		{
			// Each value is one step past an edge (65536, 32768, -1 for unsigned types, 1e39 above
			// float's maximum), or null for DateTime. All must give INVALID_PARAMS.
			CrpcJsonException e = Assert.Throws<CrpcJsonException>(() => Caster(type).PerformCast(json));
			Assert.Equal(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, e.code);
		}

		// Job 14; the generator's tags are process-wide and have no release, so one test walks them all.
		[Fact]
		public async Task GetNewTagHandsOutLowestFreeTagUntilNoneLeft()
		{
			// Tags come out in order 0 to 255: 256 in all, each the lowest one still free.
			for (int i = 0; i < 256; i++)
				Assert.Equal(i, CRPCJoinTagGenerator.GetNewTag());
			// The 257th request must fail with a message saying no empty tag is left.
			Exception e = Assert.Throws<Exception>(() => CRPCJoinTagGenerator.GetNewTag());
			Assert.Contains("empty tag", e.Message);
			// The failed call released the lock: another thread gets the same answer, not a lock timeout.
			e = await Assert.ThrowsAsync<Exception>(() => Task.Run(() => CRPCJoinTagGenerator.GetNewTag()));
			Assert.Contains("empty tag", e.Message);
		}

		[Fact]
		public void GetNewTagReportsLockTimeoutWhenAnotherThreadHoldsTheLock()
		{
			// Reflection takes the generator's private static CMutex, so a second thread can hold
			// it while GetNewTag runs.
			CMutex mutex = (CMutex)typeof(CRPCJoinTagGenerator).GetField("lockGenerator", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			ManualResetEventSlim held = new ManualResetEventSlim();
			ManualResetEventSlim done = new ManualResetEventSlim();
			// The holder keeps the mutex until done is set, so GetNewTag must give up with a lock
			// timeout rather than wait.
			Thread holder = new Thread(() => { mutex.WaitForMutex(); held.Set(); done.Wait(); mutex.ReleaseMutex(); });
			holder.Start();
			held.Wait();
			try
			{
				Exception e = Assert.Throws<Exception>(() => CRPCJoinTagGenerator.GetNewTag());
				Assert.Contains("Could not get lock", e.Message);
			}
			finally
			{
				// Releasing and joining in finally frees the mutex for any later test, even when
				// the assertion fails.
				done.Set();
				holder.Join();
			}
		}

		// Job 15
		[Fact]
		public void IndexerWriteRaisesStringCollectionModified()
		{
			StringCollection strings = new StringCollection(3);
			List<string> seen = new List<string>();
			// The handler reads entry 1 through the sender, which checks that the new value is
			// already stored when the event fires.
			strings.StringCollectionModified += (o, e) => seen.Add(((StringCollection)o)[1]);
			strings[1] = "Now playing";
			Assert.Equal(new[] { "Now playing" }, seen);
			Assert.Equal("Now playing", strings[1]);
		}

		[Theory]
		[InlineData(5, 3)]
		[InlineData(3, 5)]
		public void ArraySizeResizesKeepingLeadingEntries(int from, int to)
		{
			StringCollection strings = new StringCollection(from);
			for (int i = 0; i < from; i++)
				strings[i] = "e" + i;
			// For from = 3 and to = 5, entries stay e0, e1, e2 and two empty strings follow. For
			// from = 5 and to = 3, only e0 to e2 remain.
			strings.ArraySize = to;
			Assert.Equal(to, strings.ArraySize);
			for (int i = 0; i < to; i++)
				Assert.Equal(i < from ? "e" + i : string.Empty, strings[i]);
		}
	}
}
