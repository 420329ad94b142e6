/*
 * Holds one page of browse results for a parent id: a capped total, a returned count and the
 * items, which addItems can extend with a later page's items.
 */
using System.Linq;

namespace LodeMediaPlayerDriver
{
	public class BrowseEventArgs
	{
		public string parentId;
		public ushort total;
		public ushort numret;
        public BrowseItem[] items;

		public BrowseEventArgs()
		{
		}

        public BrowseEventArgs(string parentId, ushort total, ushort numret, BrowseItem[] items)
		{
			this.parentId = parentId;

            // A total of 2500 is stored as 1000; numret is kept as given.
            if (total > 1000)
            {
                total = 1000;
            }

			this.total = total;
			this.numret = numret;
			this.items = items;
		}

		public BrowseItem[] getItems()
		{
			return items;
		}

		public BrowseItem getItemForIndex(int index)
		{
			// ElementAt throws for an index outside 0 to size() - 1.
			return items.ElementAt(index);
		}

		public int size()
		{
			return items.Length;
		}

		public void addItems(BrowseEventArgs e)
		{
			
			items = items.Concat(e.items).ToArray();
			
		}
	}

}
