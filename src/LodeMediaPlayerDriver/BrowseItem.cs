/*
 * Describes one browse entry by id, two name lines, art and attribute strings, turning known
 * attribute words into 1 or 0 ushort flags.
 */
using System.Linq;

namespace LodeMediaPlayerDriver
{

	public class BrowseItem
	{
		public string id;
		public string name1;
		public string name2;
		public string art;
		public string[] attributes;

		/// <summary>
		/// These flags stay 0 unless the five-argument constructor sets them.
		/// </summary>
		public ushort isContainer;
		public ushort isPlayable;
		public ushort isQueueable;
		public ushort isFavourite;
		public ushort isFavouriteable;
		public ushort isPlaylist;

		public BrowseItem()
		{
		}

		public BrowseItem(string id, string name1)
		{
			this.id = id;
			this.name1 = name1;
		}

		public BrowseItem(string id, string name1, string name2, string art, string[] attributes)
		{
			this.id = id;
			this.name1 = name1;
			this.name2 = name2;
			this.art = art;
			// The array is kept as given and also scanned below, so it must not be null.
			this.attributes = attributes;

			//attributes is an array, but some items will only have a few of the attibutes
			//from CONTAINER, FAVOURITE, PLAYLIST, QUEUABLE, FAVOURITEABLE, PLAYABLE
			isContainer = (ushort)(attributes.Contains("CONTAINER") ? 1 : 0);
			// Each match is exact, case-sensitive equality with a whole element, so "playable" or
			// " PLAYABLE" leaves the flag at 0.
			isPlayable = (ushort)(attributes.Contains("PLAYABLE") ? 1 : 0);
			isQueueable = (ushort)(attributes.Contains("QUEUEABLE") ? 1 : 0);
			isFavourite = (ushort)(attributes.Contains("FAVOURITE") ? 1 : 0);
			isFavouriteable = (ushort)(attributes.Contains("FAVOURITEABLE") ? 1 : 0);
			isPlaylist = (ushort)(attributes.Contains("PLAYLIST") ? 1 : 0);
		}
		
	}

}
