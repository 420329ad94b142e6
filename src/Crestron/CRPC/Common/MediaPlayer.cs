/*
 * The media player types a panel reaches over CRPC: the IMediaPlayer interface name that a
 * directory listing shows, the Busy / StatusMsg / Rating property values, and the events whose
 * EventParameters go out as the notification's parameters.
 */
using System;
using System.Collections.Generic;

namespace Crestron.CRPC.Common
{
	[CrpcInterface("IMediaPlayer")]
	public interface IMediaPlayer
	{
	}

	public class MediaPlayerBusy
	{
		public bool on;
		public int timeoutSec;
	}

	public class MediaPlayerStatusMsg
	{
		public string text;
		public int timeoutSec;
		public string userInputRequired;
		public string initialUserInput;
		public bool show;
		public string[] textForItems;
		public bool localExit;
	}

	public class MediaPlayerRating
	{
	}

	public class MediaPlayerBusyEventArgs : CrpcEventArgs
	{
		public MediaPlayerBusyEventArgs(bool on, int timeoutSec)
			: base(new MediaPlayerBusy { on = on, timeoutSec = timeoutSec })
		{
		}
	}

	public class MediaPlayerStateChangedEventArgs : CrpcEventArgs
	{
		public MediaPlayerStateChangedEventArgs(Dictionary<string, object> state)
			: base(state)
		{
		}
	}

	public class MediaPlayerStateChangedByBrowseContextEventArgs : CrpcEventArgs
	{
		public MediaPlayerStateChangedByBrowseContextEventArgs(Dictionary<string, object> state)
			: base(state)
		{
		}
	}

	public class MediaPlayerStatusMsgEventArgs : CrpcEventArgs
	{
		public MediaPlayerStatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput, bool show, string[] textForItems, bool localExit)
			: base(new MediaPlayerStatusMsg { text = text, timeoutSec = timeoutSec, userInputRequired = userInputRequired, initialUserInput = initialUserInput, show = show, textForItems = textForItems, localExit = localExit })
		{
		}
	}
}
