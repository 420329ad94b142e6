// Stand-in for the Lode music server (the device can't be had here): TCP protocol and command handling.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LodeServer
{
	/// <summary>
	/// Lines end in "\r\n". Queries (?X) are answered to the asker only; commands (#X) change state and
	/// every changed status line (~ZONES, ~VOLUME, ~TRACK...) is then sent to all clients.
	/// </summary>
	public class Server
	{
		static readonly string[] Modes = { "NORMAL", "REPEAT_ALL", "SHUFFLE", "SHUFFLE_NOREPEAT" };
		static readonly string[] Status = { "TRANSPORT", "PLAYMODE", "TRACK", "CURRENTQUEUEITEM", "NEXTTRACK", "TRACKPROGRESS", "VOLUME", "MUTE" };
		readonly object gate = new object();
		readonly List<Socket> clients = new List<Socket>();
		TcpListener listener;
		Timer timer;

		public Library Library { get; private set; }
		public List<Zone> Zones { get { return Library.Zones; } }

		public Server() : this(Path.Combine(AppContext.BaseDirectory, "seed.json"))
		{
		}

		public Server(string seedPath)
		{
			Library = Library.Load(seedPath);
		}

		public Zone GetZone(string name)
		{
			return Zones.Find(z => z.Name == name);
		}

		/// <summary>The zone holding the playback state of z's group.</summary>
		public Zone Coordinator(Zone z)
		{
			return z.Master == null ? z : GetZone(z.Master) ?? z;
		}

		/// <summary>Listens on 127.0.0.1; port 0 picks a free port. tickMs > 0 advances playback in real time.</summary>
		public int Start(int port, int tickMs = 0)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
			if (tickMs > 0)
			{
				timer = new Timer(_ => Tick(1), null, tickMs, tickMs);
			}
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			lock (gate)
			{
				timer?.Dispose();
				listener?.Stop();
				foreach (Socket s in clients)
				{
					Close(s);
				}
				clients.Clear();
			}
		}

		/// <summary>Changes state as if from outside (e.g. a keypad) and announces what changed.</summary>
		public void Mutate(Action change)
		{
			lock (gate)
			{
				List<KeyValuePair<string, string>> before = Snapshot();
				change();
				Announce(before);
			}
		}

		public void SetTrack(string zone, int index)
		{
			Mutate(() => Jump(Coordinator(GetZone(zone)), index));
		}

		/// <summary>Sends a system message for a zone to every client.</summary>
		public void Message(string zone, string text)
		{
			lock (gate)
			{
				Broadcast(Msg(zone, text));
			}
		}

		/// <summary>Plays on for the given seconds: playing groups advance, moving to the next track at the end.</summary>
		public void Tick(int seconds)
		{
			Mutate(() =>
			{
				foreach (Zone p in Zones.Where(z => z.Master == null && z.Transport == "PLAYING"))
				{
					p.Offset += seconds;
					Track t;
					while ((t = Current(p)) != null && t.Duration > 0 && p.Offset >= t.Duration)
					{
						p.Offset -= t.Duration;
						int next = NextIndex(p);
						if (next < 0)
						{
							p.Current = p.Offset = 0;
							p.Transport = "STOPPED";
						}
						else
						{
							p.Current = next;
						}
					}
				}
			});
		}

		void Accept()
		{
			try
			{
				while (true)
				{
					Socket s = listener.AcceptSocket();
					lock (gate)
					{
						clients.Add(s);
					}
					new Thread(() => Serve(s)) { IsBackground = true }.Start();
				}
			}
			catch (Exception)
			{
			}
		}

		void Serve(Socket s)
		{
			byte[] buf = new byte[4096];
			string pending = "";
			try
			{
				int n;
				while ((n = s.Receive(buf)) > 0)
				{
					pending += Encoding.Latin1.GetString(buf, 0, n);
					int i;
					while ((i = pending.IndexOf('\n')) >= 0)
					{
						string line = pending.Substring(0, i).TrimEnd('\r');
						pending = pending.Substring(i + 1);
						if (line.Length > 0)
						{
							lock (gate)
							{
								Process(s, line);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			lock (gate)
			{
				clients.Remove(s);
			}
			Close(s);
		}

		static void Close(Socket s)
		{
			try
			{
				s.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			s.Close();
		}

		void Send(Socket s, string line)
		{
			try
			{
				s.Send(Encoding.UTF8.GetBytes(line + "\r\n"));
			}
			catch (Exception)
			{
			}
		}

		void Broadcast(string line)
		{
			foreach (Socket s in clients.ToList())
			{
				Send(s, line);
			}
		}

		void Process(Socket from, string line)
		{
			List<KeyValuePair<string, string>> before = Snapshot();
			List<string> replies = new List<string>();
			try
			{
				Execute(Split(line), replies);
			}
			catch (Exception e)
			{
				replies.Add("~ERROR," + Q(e.Message));
			}
			foreach (string r in replies)
			{
				Send(from, r);
			}
			Announce(before);
		}

		/// <summary>Each entry is (state signature, line announced when the signature changes).</summary>
		List<KeyValuePair<string, string>> Snapshot()
		{
			List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>>();
			l.Add(new KeyValuePair<string, string>(ZonesLine(), ZonesLine()));
			foreach (Zone z in Zones)
			{
				l.Add(new KeyValuePair<string, string>(string.Join("|", Coordinator(z).Queue), "~QUEUECHANGED," + Q(z.Name)));
				foreach (string s in Status)
				{
					string v = ZoneLine(s, z);
					l.Add(new KeyValuePair<string, string>(v, v));
				}
			}
			l.Add(new KeyValuePair<string, string>(string.Join("|", Library.Favourites), "~BROWSE,sire://favourites/," + Library.Favourites.Count + ",0"));
			string lists = string.Join("|", Library.Playlists.Select(p => p.Id + "=" + p.Name + ":" + string.Join("/", p.Tracks)));
			l.Add(new KeyValuePair<string, string>(lists, "~BROWSE,sire://playlists/," + Library.Playlists.Count + ",0"));
			return l;
		}

		void Announce(List<KeyValuePair<string, string>> before)
		{
			List<KeyValuePair<string, string>> after = Snapshot();
			for (int i = 0; i < after.Count; i++)
			{
				if (after[i].Key != before[i].Key)
				{
					Broadcast(after[i].Value);
				}
			}
		}

		/// <summary>Splits on commas; a field wrapped in doubled quotes (""a,b"") may hold commas.</summary>
		static string[] Split(string line)
		{
			List<string> f = new List<string>();
			int i = 0;
			while (true)
			{
				if (string.CompareOrdinal(line, i, "\"\"", 0, 2) == 0)
				{
					int e = line.IndexOf("\"\",", i + 2, StringComparison.Ordinal);
					if (e < 0 && line.EndsWith("\"\"") && line.Length >= i + 4)
					{
						e = line.Length - 2;
					}
					if (e >= 0)
					{
						f.Add(line.Substring(i + 2, e - i - 2));
						i = e + 3;
						if (i > line.Length)
						{
							break;
						}
						continue;
					}
				}
				int c = line.IndexOf(',', i);
				if (c < 0)
				{
					f.Add(line.Substring(i));
					break;
				}
				f.Add(line.Substring(i, c - i));
				i = c + 1;
			}
			return f.ToArray();
		}

		/// <summary>Makes a text safe for the driver's parser: no braces or line breaks; quoted if it holds a comma.</summary>
		static string Q(string s)
		{
			s = (s ?? "").Replace('{', '(').Replace('}', ')').Replace('\r', ' ').Replace('\n', ' ').Replace("\"\"", "\"");
			return s.Contains(',') ? "\"\"" + s + "\"\"" : s;
		}

		/// <summary>Q for a field inside {...}.</summary>
		static string A(string s)
		{
			return Q(s);
		}

		static string Msg(string zone, string text)
		{
			return "~MESSAGE," + Q(zone) + "," + Q(text);
		}

		static string Time(int s)
		{
			return s / 60 + ":" + (s % 60).ToString("00");
		}

		string ZonesLine()
		{
			StringBuilder b = new StringBuilder("~ZONES");
			foreach (Zone z in Zones.Where(z => z.Master == null))
			{
				b.Append(",{").Append(Q(z.Name));
				foreach (Zone m in Zones.Where(m => m.Master == z.Name))
				{
					b.Append(',').Append(Q(m.Name));
				}
				b.Append('}');
			}
			return b.ToString();
		}

		string CriteriaLine()
		{
			return "~SEARCHCRITERIA" + string.Concat(Library.SearchCriteria.Select(c => "," + Q(c.Id) + "," + Q(c.Title) + ",{" + string.Join(",", c.Terms.Select(A)) + "}"));
		}

		string BrowseLine(string id, List<Item> items, int index, int count)
		{
			List<Item> page = items.Skip(Math.Max(index, 0)).Take(Math.Max(count, 0)).ToList();
			return "~BROWSE," + Q(id) + "," + items.Count + "," + page.Count
				+ string.Concat(page.Select(i => ",{" + A(i.Id) + "," + A(i.Title) + "," + A(i.Sub) + "," + A(i.Art) + ",{" + i.Flags + "}}"));
		}

		string QueueLine(Zone z, int index, int count)
		{
			Zone p = Coordinator(z);
			IEnumerable<Track> page = p.Queue.Skip(index).Take(count).Select(Library.TrackById);
			return "~QUEUE," + Q(z.Name) + "," + p.Queue.Count
				+ string.Concat(page.Select(t => ",{" + A("sire://track/" + t.Id) + "," + A(t.Title) + "," + A(t.Artist) + "," + A(t.Art) + ",{PLAYABLE}}"));
		}

		Track Current(Zone p)
		{
			return p.Current >= 0 && p.Current < p.Queue.Count ? Library.TrackById(p.Queue[p.Current]) : null;
		}

		/// <summary>The status line for one zone; playback fields come from the group's coordinator.</summary>
		string ZoneLine(string what, Zone z)
		{
			Zone p = Coordinator(z);
			Track t = Current(p);
			string head = "~" + what + "," + Q(z.Name) + ",";
			int dur = t == null ? 0 : t.Duration;
			switch (what)
			{
				case "VOLUME": return head + z.Volume;
				case "MUTE": return head + z.Mute;
				case "TRANSPORT": return head + p.Transport;
				case "PLAYMODE": return head + p.PlayMode;
				case "CURRENTQUEUEITEM": return head + p.Current;
				case "NEXTTRACK":
					int n = NextIndex(p);
					return head + (n < 0 ? "" : Q(Library.TrackById(p.Queue[n]).Title));
				case "TRACKPROGRESS":
					int off = Math.Min(p.Offset, dur);
					return head + dur + "," + off + "," + (dur > 0 ? off * 100 / dur : 0) + "," + Time(off) + "," + Time(dur) + "," + Time(dur - off);
				case "TRACK":
					// Field order chosen so the driver's MessageFactory.createTrackEvent fills TrackEventArgs correctly:
					// album, artist, title, art, queue index, queue length, duration, source, queue item id.
					if (t == null)
					{
						return head + ",,,,0,0,0," + Q(Library.Source) + ",";
					}
					return head + Q(t.Album) + "," + Q(t.Artist) + "," + Q(t.Title) + "," + Q(t.Art) + "," + p.Current + "," + p.Queue.Count
						+ "," + t.Duration + "," + Q(Library.Source) + "," + Q("sire://track/" + t.Id);
			}
			return null;
		}

		/// <summary>The queue index that follows the current one, or -1 at the end (shuffle jumps deterministically).</summary>
		int NextIndex(Zone p)
		{
			int n = p.Queue.Count, c = p.Current;
			if (n == 0)
			{
				return -1;
			}
			if (p.PlayMode.StartsWith("SHUFFLE") && n > 1)
			{
				return (c + 1 + (c * 5 + 3) % (n - 1)) % n;
			}
			return c + 1 < n ? c + 1 : p.PlayMode == "REPEAT_ALL" ? 0 : -1;
		}

		static void Jump(Zone p, int index)
		{
			if (index < 0 || index >= p.Queue.Count)
			{
				throw new ArgumentException("No queue item " + index);
			}
			p.Current = index;
			p.Offset = 0;
		}

		static void Leave(Zone z)
		{
			z.Master = null;
			z.Queue.Clear();
			z.Current = z.Offset = 0;
			z.Transport = "STOPPED";
		}

		void Execute(string[] a, List<string> r)
		{
			string cmd = a[0].ToUpperInvariant();
			switch (cmd)
			{
				case "?ZONES": r.Add(ZonesLine()); return;
				case "?PLAYERS": r.Add("~PLAYERS," + string.Join(",", Zones.Select(z => Q(z.Name)))); return;
				case "?SEARCHCRITERIA": r.Add(CriteriaLine()); return;
			}
			Zone zone = a.Length > 1 ? GetZone(a[1]) : null;
			if (zone == null)
			{
				r.Add(a.Length > 1 ? Msg(a[1], "Unknown zone") : "~ERROR," + Q("Unknown command " + a[0]));
				return;
			}
			try
			{
				Run(cmd, zone, a, r);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
			{
				r.Add(Msg(zone.Name, e.Message));
			}
		}

		static int Int(string[] a, int i, int d)
		{
			return a.Length > i && a[i] != "" ? int.Parse(a[i]) : d;
		}

		static string Rest(string[] a, int i)
		{
			return string.Join(",", a.Skip(i));
		}

		void Run(string cmd, Zone z, string[] a, List<string> r)
		{
			Zone p = Coordinator(z);
			List<string> ids;
			int i, j;
			switch (cmd)
			{
				case "?VOLUME":
				case "?MUTE":
				case "?TRANSPORT":
				case "?PLAYMODE":
				case "?TRACK":
				case "?NEXTTRACK":
				case "?CURRENTQUEUEITEM":
				case "?TRACKPROGRESS":
					r.Add(ZoneLine(cmd.Substring(1), z));
					break;
				case "?QUEUE":
					r.Add(QueueLine(z, Int(a, 2, 0), Int(a, 3, 1000)));
					break;
				case "#PLAY":
					if (p.Queue.Count == 0)
					{
						throw new ArgumentException("The queue is empty");
					}
					p.Transport = "PLAYING";
					break;
				case "#PAUSE":
					if (p.Transport == "PLAYING")
					{
						p.Transport = "PAUSED_PLAYBACK";
					}
					break;
				case "#NEXT":
					i = NextIndex(p);
					if (i < 0)
					{
						throw new ArgumentException("End of the queue");
					}
					Jump(p, i);
					break;
				case "#PREVIOUS":
					Jump(p, p.Current > 0 ? p.Current - 1 : p.PlayMode == "REPEAT_ALL" ? p.Queue.Count - 1 : 0);
					break;
				case "#MUTE":
					z.Mute = Int(a, 2, 0) != 0 ? 1 : 0;
					break;
				case "#VOLUME":
					if (z.FixedVolume)
					{
						throw new ArgumentException("Volume is fixed");
					}
					string v = a[2].ToUpperInvariant();
					i = v == "UP" ? z.Volume + 5 : v == "DOWN" ? z.Volume - 5 : v.StartsWith("+") || v.StartsWith("-") ? z.Volume + int.Parse(v) : int.Parse(v);
					z.Volume = Math.Clamp(i, 0, 100);
					break;
				case "#PLAYMODE":
					if (!Modes.Contains(a[2]))
					{
						throw new ArgumentException("Unknown play mode " + a[2]);
					}
					p.PlayMode = a[2];
					break;
				case "#BROWSE":
					r.Add(BrowseLine(a[2], Library.Browse(a[2]) ?? new List<Item>(), Int(a, 3, 0), Int(a, 4, 200)));
					break;
				case "#SEARCH":
					// #SEARCH,zone,criteriaId,term,""text"",index,count -> reply id as the driver registers it
					if (!Library.SearchCriteria.Any(c => c.Id == a[2]))
					{
						throw new ArgumentException("Unknown search criteria " + a[2]);
					}
					r.Add(BrowseLine("sire://searchresults/" + a[3] + "/" + a[4], Library.Search(a[3], a[4]), Int(a, 5, 0), Int(a, 6, 5)));
					break;
				case "#PLAYNOW":
				case "#PLAYNEXT":
				case "#ADDTOQUEUE":
				case "#REPLACEQUEUE":
					ids = Library.Expand(Rest(a, 2)) ?? throw new ArgumentException("Unknown item " + Rest(a, 2));
					bool empty = p.Queue.Count == 0;
					if (cmd == "#REPLACEQUEUE")
					{
						p.Queue.Clear();
					}
					i = cmd == "#ADDTOQUEUE" || p.Queue.Count == 0 ? p.Queue.Count : p.Current + 1;
					p.Queue.InsertRange(i, ids);
					if (cmd == "#PLAYNOW" || cmd == "#REPLACEQUEUE")
					{
						Jump(p, i);
						p.Transport = "PLAYING";
					}
					else if (empty)
					{
						Jump(p, 0);
					}
					break;
				case "#CLEARQUEUE":
					p.Queue.Clear();
					p.Current = p.Offset = 0;
					p.Transport = "STOPPED";
					break;
				case "#PLAYQUEUE":
					Jump(p, Int(a, 2, -1));
					p.Transport = "PLAYING";
					break;
				case "#REMOVEFROMQUEUE":
					i = Int(a, 2, -1);
					if (i < 0 || i >= p.Queue.Count)
					{
						throw new ArgumentException("No queue item " + i);
					}
					p.Queue.RemoveAt(i);
					if (i < p.Current)
					{
						p.Current--;
					}
					else if (i == p.Current)
					{
						p.Offset = 0;
						if (p.Current >= p.Queue.Count)
						{
							p.Current = Math.Max(p.Queue.Count - 1, 0);
						}
						if (p.Queue.Count == 0)
						{
							p.Transport = "STOPPED";
						}
					}
					break;
				case "#REORDERTRACKINQUEUE":
					i = Int(a, 2, -1);
					j = Int(a, 3, -1);
					if (i < 0 || j < 0 || i >= p.Queue.Count || j >= p.Queue.Count)
					{
						throw new ArgumentException("Cannot move queue item " + i + " to " + j);
					}
					string moved = p.Queue[i];
					p.Queue.RemoveAt(i);
					p.Queue.Insert(j, moved);
					int c = p.Current == i ? j : p.Current > i ? p.Current - 1 : p.Current;
					p.Current = p.Current != i && c >= j ? c + 1 : c;
					break;
				case "#ADDTOFAV":
					if (Library.Resolve(Rest(a, 2)) == null)
					{
						throw new ArgumentException("Unknown item " + Rest(a, 2));
					}
					if (!Library.Favourites.Contains(Rest(a, 2)))
					{
						Library.Favourites.Add(Rest(a, 2));
					}
					break;
				case "#DELETEFAV":
					if (!Library.Favourites.Remove(Rest(a, 2)))
					{
						throw new ArgumentException("Not a favourite " + Rest(a, 2));
					}
					break;
				case "#DELETEPLAYLIST":
					Library.Playlists.Remove(Library.PlaylistById(Rest(a, 2)) ?? throw new ArgumentException("Unknown playlist " + Rest(a, 2)));
					Library.Favourites.Remove(Rest(a, 2));
					break;
				case "#RENAMEPLAYLIST":
					(Library.PlaylistById(a[2]) ?? throw new ArgumentException("Unknown playlist " + a[2])).Name = Rest(a, 3);
					break;
				case "#SAVEQUEUE":
					if (p.Queue.Count == 0)
					{
						throw new ArgumentException("The queue is empty");
					}
					i = Library.Playlists.Select(x => int.TryParse(x.Id.TrimStart('p'), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
					Library.Playlists.Add(new Playlist { Id = "p" + i, Name = Rest(a, 2), Tracks = p.Queue.ToList() });
					break;
				case "#ADDMEMBER":
					Zone m = GetZone(Rest(a, 2)) ?? throw new ArgumentException("Unknown zone " + Rest(a, 2));
					if (m != p)
					{
						foreach (Zone x in Zones.Where(x => x.Master == m.Name))
						{
							x.Master = p.Name;
						}
						m.Master = p.Name;
					}
					break;
				case "#REMOVEMEMBER":
					List<Zone> leaving = Zones.Where(x => x.Master == z.Name || (x == z && x.Master != null)).ToList();
					if (leaving.Count == 0)
					{
						throw new ArgumentException("Not grouped");
					}
					leaving.ForEach(Leave);
					break;
				case "#PARTYMODE":
					foreach (Zone x in Zones.Where(x => x != p))
					{
						x.Master = p.Name;
					}
					break;
				case "#SEEK":
					// The driver sends (position, track length): the new offset is length * relative / numerator.
					Track t = Current(p) ?? throw new ArgumentException("Nothing to seek");
					i = int.Parse(a[2]);
					j = Int(a, 3, 0);
					p.Offset = Math.Clamp(j > 0 ? (int)((long)t.Duration * i / j) : i, 0, t.Duration);
					break;
				default:
					r.Add("~ERROR," + Q("Unknown command " + a[0]));
					break;
			}
		}
	}
}
