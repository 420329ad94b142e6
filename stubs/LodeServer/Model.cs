// Stand-in for the Lode music server (the device can't be had here): library and zone state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace LodeServer
{
	public class Track
	{
		public string Id, Title, Artist, Album, Art;
		public int Duration;
	}

	public class Album
	{
		public string Id, Title, Artist, Art;
		public List<string> Tracks = new List<string>();
	}

	public class Playlist
	{
		public string Id, Name;
		public List<string> Tracks = new List<string>();
	}

	public class Criteria
	{
		public string Id, Title;
		public List<string> Terms = new List<string>();
	}

	/// <summary>A zone. Playback state (queue, transport...) is used only while the zone is not a member of a group.</summary>
	public class Zone
	{
		public string Name, Master;
		public int Volume, Mute, Current, Offset;
		public string Transport = "STOPPED", PlayMode = "NORMAL";
		public List<string> Queue = new List<string>();
		public bool FixedVolume { get { return Volume < 0; } }
	}

	/// <summary>One browse entry: id, two text lines, art and its flags (CONTAINER, PLAYABLE...).</summary>
	public class Item
	{
		public string Id, Title, Sub, Art, Flags;
	}

	public class Library
	{
		public string Source = "Lode Library";
		public List<Zone> Zones = new List<Zone>();
		public List<Track> Tracks = new List<Track>();
		public List<Album> Albums = new List<Album>();
		public List<Playlist> Playlists = new List<Playlist>();
		public List<string> Favourites = new List<string>();
		public List<Criteria> SearchCriteria = new List<Criteria>();

		public static Library Load(string path)
		{
			Library l = new Library();
			using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
			JsonElement r = doc.RootElement;
			l.Source = S(r, "source") ?? l.Source;
			foreach (JsonElement a in A(r, "albums"))
			{
				Album al = new Album { Id = S(a, "id"), Title = S(a, "title"), Artist = S(a, "artist"), Art = S(a, "art") ?? "" };
				foreach (JsonElement t in A(a, "tracks"))
				{
					l.Tracks.Add(new Track { Id = S(t, "id"), Title = S(t, "title"), Artist = al.Artist, Album = al.Title, Art = al.Art, Duration = I(t, "duration", 0) });
					al.Tracks.Add(S(t, "id"));
				}
				l.Albums.Add(al);
			}
			foreach (JsonElement p in A(r, "playlists"))
			{
				l.Playlists.Add(new Playlist { Id = S(p, "id"), Name = S(p, "name"), Tracks = A(p, "tracks").Select(x => x.GetString()).ToList() });
			}
			l.Favourites = A(r, "favourites").Select(x => x.GetString()).ToList();
			foreach (JsonElement c in A(r, "searchCriteria"))
			{
				l.SearchCriteria.Add(new Criteria { Id = S(c, "id"), Title = S(c, "title"), Terms = A(c, "terms").Select(x => x.GetString()).ToList() });
			}
			foreach (JsonElement z in A(r, "zones"))
			{
				l.Zones.Add(new Zone
				{
					Name = S(z, "name"), Master = S(z, "master"), Volume = I(z, "volume", 0), Mute = I(z, "mute", 0),
					Queue = A(z, "queue").Select(x => x.GetString()).ToList(), Current = I(z, "current", 0), Offset = I(z, "offset", 0),
					Transport = S(z, "transport") ?? "STOPPED", PlayMode = S(z, "playMode") ?? "NORMAL"
				});
			}
			return l;
		}

		static string S(JsonElement e, string k)
		{
			return e.TryGetProperty(k, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		static int I(JsonElement e, string k, int d)
		{
			return e.TryGetProperty(k, out JsonElement v) ? v.GetInt32() : d;
		}

		static IEnumerable<JsonElement> A(JsonElement e, string k)
		{
			return e.TryGetProperty(k, out JsonElement v) ? v.EnumerateArray().ToList() : new List<JsonElement>();
		}

		public Track TrackById(string id)
		{
			return Tracks.Find(t => t.Id == id);
		}

		public List<string> Artists()
		{
			return Albums.Select(a => a.Artist).Distinct().ToList();
		}

		string Fav(string id)
		{
			return Favourites.Contains(id) ? "FAVOURITE" : "FAVOURITEABLE";
		}

		Item AlbumItem(Album a)
		{
			string id = "sire://album/" + a.Id;
			return new Item { Id = id, Title = a.Title, Sub = a.Artist, Art = a.Art, Flags = "CONTAINER,PLAYABLE,QUEUEABLE," + Fav(id) };
		}

		Item TrackItem(Track t)
		{
			string id = "sire://track/" + t.Id;
			return new Item { Id = id, Title = t.Title, Sub = t.Artist + " - " + t.Album, Art = t.Art, Flags = "PLAYABLE,QUEUEABLE," + Fav(id) };
		}

		Item ArtistItem(string name)
		{
			string id = "sire://artist/" + name;
			return new Item { Id = id, Title = name, Sub = "Artist", Art = Albums.First(a => a.Artist == name).Art, Flags = "CONTAINER,PLAYABLE,QUEUEABLE," + Fav(id) };
		}

		Item PlaylistItem(Playlist p)
		{
			Track first = p.Tracks.Count > 0 ? TrackById(p.Tracks[0]) : null;
			return new Item { Id = "sire://playlist/" + p.Id, Title = p.Name, Sub = p.Tracks.Count + " tracks", Art = first == null ? "" : first.Art, Flags = "CONTAINER,PLAYABLE,QUEUEABLE,PLAYLIST" };
		}

		/// <summary>Splits "sire://kind/key" into kind and key; false for other ids.</summary>
		static bool Parse(string id, out string kind, out string key)
		{
			kind = key = null;
			if (id == null || !id.StartsWith("sire://"))
			{
				return false;
			}
			string rest = id.Substring(7);
			int slash = rest.IndexOf('/');
			kind = slash < 0 ? rest : rest.Substring(0, slash);
			key = slash < 0 ? "" : rest.Substring(slash + 1);
			return true;
		}

		public Playlist PlaylistById(string id)
		{
			return Parse(id, out string kind, out string key) && kind == "playlist" ? Playlists.Find(p => p.Id == key) : null;
		}

		/// <summary>The browse entry for a playable id, or null if unknown.</summary>
		public Item Resolve(string id)
		{
			if (!Parse(id, out string kind, out string key))
			{
				return null;
			}
			Album al = Albums.Find(a => a.Id == key);
			Track t = TrackById(key);
			Playlist p = Playlists.Find(x => x.Id == key);
			switch (kind)
			{
				case "album": return al == null ? null : AlbumItem(al);
				case "track": return t == null ? null : TrackItem(t);
				case "artist": return Artists().Contains(key) ? ArtistItem(key) : null;
				case "playlist": return p == null ? null : PlaylistItem(p);
			}
			return null;
		}

		/// <summary>The track ids an id stands for, or null if it is not playable.</summary>
		public List<string> Expand(string id)
		{
			if (Resolve(id) == null)
			{
				return null;
			}
			Parse(id, out string kind, out string key);
			switch (kind)
			{
				case "album": return Albums.Find(a => a.Id == key).Tracks.ToList();
				case "artist": return Tracks.Where(t => t.Artist == key).Select(t => t.Id).ToList();
				case "playlist": return Playlists.Find(p => p.Id == key).Tracks.ToList();
			}
			return new List<string> { key };
		}

		/// <summary>Children of a container id, or null if the id is unknown.</summary>
		public List<Item> Browse(string id)
		{
			if (id == "sire:///")
			{
				string[] roots = { "albums", "Albums", "artists", "Artists", "tracks", "Tracks", "playlists", "Playlists", "favourites", "Favourites" };
				List<Item> l = new List<Item>();
				for (int i = 0; i < roots.Length; i += 2)
				{
					l.Add(new Item { Id = "sire://" + roots[i] + "/", Title = roots[i + 1], Sub = "", Art = "", Flags = "CONTAINER" });
				}
				return l;
			}
			if (!Parse(id, out string kind, out string key))
			{
				return null;
			}
			string[] seg = key.Split('/');
			if (seg.Length >= 3 && seg[0] == "dosearch")
			{
				return Search(seg[1], string.Join("/", seg.Skip(2)).TrimEnd('/'));
			}
			switch (kind)
			{
				case "albums": return Albums.Select(AlbumItem).ToList();
				case "artists": return Artists().Select(ArtistItem).ToList();
				case "tracks": return Tracks.Select(TrackItem).ToList();
				case "playlists": return Playlists.Select(PlaylistItem).ToList();
				case "favourites": return Favourites.Select(Resolve).Where(i => i != null).ToList();
				case "album":
				case "playlist":
					return Resolve(id) == null ? null : Expand(id).Select(t => TrackItem(TrackById(t))).ToList();
				case "artist":
					return Resolve(id) == null ? null : Albums.Where(a => a.Artist == key).Select(AlbumItem).ToList();
			}
			return null;
		}

		/// <summary>Case-insensitive search of one term (artist, album, track); an unknown term finds nothing.</summary>
		public List<Item> Search(string term, string text)
		{
			Func<string, bool> m = s => s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
			switch (term)
			{
				case "artist": return Artists().Where(m).Select(ArtistItem).ToList();
				case "album": return Albums.Where(a => m(a.Title)).Select(AlbumItem).ToList();
				case "track": return Tracks.Where(t => m(t.Title)).Select(TrackItem).ToList();
			}
			return new List<Item>();
		}
	}
}
