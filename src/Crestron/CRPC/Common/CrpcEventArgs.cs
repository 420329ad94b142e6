/*
 * The base of every event that CRPC forwards to subscribed clients: EventParameters is what goes
 * out as the "parameters" of the event notification. Exposed events are declared with
 * CrpcEventHandler, whose second parameter names the args type CrpcEvents subscribes under.
 */
using System;
using System.Collections.Generic;

namespace Crestron.CRPC.Common
{
	public delegate void CrpcEventHandler<T>(object sender, T e) where T : CrpcEventArgs;

	public class CrpcEventArgs : EventArgs
	{
		public CrpcEventArgs(object eventParameters)
		{
			EventParameters = eventParameters;
		}

		public object EventParameters { get; private set; }
	}

	/// <summary>
	/// Carries the ObjectsAdded and ObjectsRemoved lists of a directory change.
	/// </summary>
	public class ObjectDirectoryChangedEventArgs : CrpcEventArgs
	{
		public ObjectDirectoryChangedEventArgs(Dictionary<string, object> changes)
			: base(changes)
		{
		}
	}
}
