/*
 * Plain data holder for one queue entry: id, two name lines and art, with constructors filling two
 * or four of them.
 */
namespace LodeMediaPlayerDriver
{

	public class QueueItem
	{
		public string id;
		public string name1;
		public string name2;
		public string art;

		public QueueItem()
		{
		}

		public QueueItem(string id, string name1)
		{
			this.id = id;
			this.name1 = name1;
		}

		public QueueItem(string id, string name1, string name2, string art)
		{
			this.id = id;
			this.name1 = name1;
			this.name2 = name2;
			this.art = art;
		}
	}

}
