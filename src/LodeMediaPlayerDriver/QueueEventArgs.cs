/*
 * Holds one zone's queue reply: the reported total and the items received, with helpers to read by
 * index, append another reply's items and clear.
 */
using System;
using System.Linq;
namespace LodeMediaPlayerDriver
{
	public class QueueEventArgs : EventArgs
	{
		public string zone;
		public ushort total;
		public QueueItem[] items;
		public QueueEventArgs() : base()
		{

		}

		public QueueEventArgs(String zone, ushort total, QueueItem[] items)
		{
			this.zone = zone;
			this.total = total;
			this.items = items;
		}

		public QueueItem[] getItems()
		{
			return items;
		}

		/// <summary>
		/// ElementAt throws ArgumentOutOfRangeException for an index outside the array.
		/// </summary>
		public QueueItem getItemForIndex(Int32 index)
		{
			return items.ElementAt(index);
		}

		public Int32 size()
		{
			return items.Length;
		}

		public void addItems(QueueEventArgs e)
		{
			// Appends the other reply's items after these; total is left unchanged.
			items = items.Concat(e.items).ToArray();
		}

		public void clear()
		{
			// Array.Clear only nulls the entries, so the array keeps its length and size() still
			// returns the old count.
			Array.Clear(items, 0, items.Length);
			total = 0;
		}
	}
}
