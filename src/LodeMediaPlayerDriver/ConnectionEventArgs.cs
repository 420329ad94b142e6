/*
 * Carries connection state as a ushort flag: 1 when connected, 0 when not.
 */
using System;

namespace LodeMediaPlayerDriver
{

	public class ConnectionEventArgs : EventArgs
	{
		public ushort connected {get; set;}

		public ConnectionEventArgs()
		{
		}

		public ConnectionEventArgs(bool connected)
		{
			this.connected = (ushort)(connected ? 1 : 0);
		}
	}

}
