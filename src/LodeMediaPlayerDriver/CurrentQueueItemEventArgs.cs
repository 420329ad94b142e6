/*
 * Carries a zone name and a queue position, built by MessageFactory from a ~CURRENTQUEUEITEM reply
 * and filtered by zone in API.
 */
using System;

namespace LodeMediaPlayerDriver
{
	public class CurrentQueueItemEventArgs : EventArgs
	{
		public string zone;
		public ushort currentItem;
		
		public CurrentQueueItemEventArgs() : base()
		{

		}

        public CurrentQueueItemEventArgs(string zone, ushort currentItem)
		{
			this.zone = zone;
			this.currentItem = currentItem;
		}
	}
}
