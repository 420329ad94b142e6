/*
 * The browse menu types a panel reaches over CRPC: the IMenu interface name, the Busy / StatusMsg
 * property values, the items GetData returns, and the events whose EventParameters go out as the
 * notification's parameters.
 */
using System;
using System.Collections.Generic;

namespace Crestron.CRPC.Common
{
	[CrpcInterface("IMenu")]
	public interface IMenu
	{
	}

	public class MenuBusy
	{
		public bool on;
		public int timeoutSec;
	}

	public class MenuStatusMsg
	{
		public string text;
		public int timeoutSec;
		public string userInputRequired;
		public string initialUserInput;
		public bool show;
		public string[] textForItems;
		public bool localExit;
	}

	public class MenuItem
	{
		public string L1;
		public string L2;
		public string URL;
	}

	public class MenuStateChangedEventArgs : CrpcEventArgs
	{
		public MenuStateChangedEventArgs(Dictionary<string, object> state)
			: base(state)
		{
		}
	}

	public class MenuBusyEventArgs : CrpcEventArgs
	{
		/// <summary>
		/// Each call builds a new MenuBusy from its two arguments, so a later event never changes
		/// the parameters of an earlier one.
		/// </summary>
		public MenuBusyEventArgs(bool on, int timeoutSec)
			: base(new MenuBusy { on = on, timeoutSec = timeoutSec })
		{
		}
	}

	public class MenuUpdateEventArgs : CrpcEventArgs
	{
		/// <summary>
		/// The parameters are a two-key dictionary; for example, item 3 and count 10 go out as item
		/// = 3 and count = 10.
		/// </summary>
		public MenuUpdateEventArgs(int item, int count)
			: base(new Dictionary<string, object> { { "item", item }, { "count", count } })
		{
		}
	}

	public class MenuClearEventArgs : CrpcEventArgs
	{
		/// <summary>
		/// The parameters are an empty dictionary rather than null, so the notification still
		/// carries a parameters value.
		/// </summary>
		public MenuClearEventArgs()
			: base(new Dictionary<string, object>())
		{
		}
	}

	public class MenuStatusMsgEventArgs : CrpcEventArgs
	{
		/// <summary>
		/// All seven arguments are copied field for field into one new MenuStatusMsg, in the order
		/// the constructor takes them.
		/// </summary>
		public MenuStatusMsgEventArgs(string text, int timeoutSec, string userInputRequired, string initialUserInput, bool show, string[] textForItems, bool localExit)
			: base(new MenuStatusMsg { text = text, timeoutSec = timeoutSec, userInputRequired = userInputRequired, initialUserInput = initialUserInput, show = show, textForItems = textForItems, localExit = localExit })
		{
		}
	}
}
