/*
 * Makes the service act as a directory by forwarding each directory member to the inner
 * _directory. Registering a child object adds one step: the child's name is pushed into the
 * filters of transports and clients already filtering on the parent. A per-thread list of deferred
 * actions is filled by AddPostProcessing while a request runs. PerformPostProcessing drains that
 * list after the reply is sent, then clears it.
 */
namespace Crestron.CRPC
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Common;
	
	public partial class CrpcService : ICrpcDirectory, IDisposable
	{
		#region ICrpcDirectory

		// deletegate all calls to the directory
		public string Version
		{
			get { return _directory.Version; }
		}

		public string Name
		{
			get { return _directory.Name; }
		}

		public Guid Id
		{
			get { return _directory.Id; }
		}

		public int MaxPacketSize
		{
			get { return _directory.MaxPacketSize; }
		}

		public IEnumerable<Encoding> Encodings
		{
			get { return _directory.Encodings; }
		}

		public ICrpcEvents Events
		{
			get { return _directory.Events; }
		}

		public IEnumerable<IConnectionInfo> AlternateConnections
		{
			get { return _directory.AlternateConnections; }
		}

		public IEnumerable<ICrpcObject> Objects
		{
			get { return _directory.Objects; }
		}

		public int ObjectCount
		{
			get { return _directory.ObjectCount; }
		}

		public ICrpcObject GetProxy(string name)
		{
			return _directory.GetProxy(name);
		}

		public T GetObject<T>(string name) where T : class
		{
			return _directory.GetObject<T>(name);
		}

		public IEnumerable<T> GetObjects<T>() where T : class
		{
			return _directory.GetObjects<T>();
		}

		public void RegisterObject<T>(string name, T instance)
            where T : class
		{
			_directory.RegisterObject(name, instance);
		}


		public void RegisterChildObject<T>(string name, string parentName, T instance)
            where T : class
		{
			_directory.RegisterChildObject(name, parentName, instance);

			// Runs after the directory registration so that a client already filtering on the
			// parent also receives the child's name.
			AdjustTransportFilters(parentName, name);
		}

		public void Unregister(string name)
		{
			_directory.Unregister(name);
		}

		public void Unregister<T>(T instance)
            where T : class
		{
			_directory.Unregister(instance);
		}

		public void RegisterEvent(string objectName, IClientTransportLayer transport, string eventName,
			string handle)
		{
			_directory.RegisterEvent(objectName, transport, eventName, handle);
		}

		public void DeregisterEvent(string objectName, IClientTransportLayer transport, string eventName,
			string handle)
		{
			_directory.DeregisterEvent(objectName, transport, eventName, handle);
		}

		public void Dispose()
		{
		}

		#endregion

		#region POST-PROCESSING

		/// <summary>
		/// Pairs a delegate with the arguments it will be invoked with later.
		/// </summary>
		private class PostProcessing
		{
			public Delegate Action;
			public object[] Parameters;
		}

		public static void AddPostProcessing(Delegate action, params object[] parameters)
		{
			// The named slot holds one list per thread, so actions queued here run only for the
			// request handled on this same thread.
			var pdata = System.Threading.Thread.GetNamedDataSlot("post-processing");
			var pprocessing = (List<PostProcessing>)System.Threading.Thread.GetData(pdata) ??
								new List<PostProcessing>();

			pprocessing.Add(new PostProcessing
			{
				Action = action,
				Parameters = parameters
			});

			// Stored back because a new list is created when the slot was empty.
			System.Threading.Thread.SetData(pdata, pprocessing);
		}

		private static void PerformPostProcessing()
		{
			var pdata = System.Threading.Thread.GetNamedDataSlot("post-processing");
			try
			{
				var pprocessing = (List<PostProcessing>)System.Threading.Thread.GetData(pdata);
				if (pprocessing == null)
					return;


				foreach (var process in pprocessing)
				{
					try
					{
						var method = process.Action.Method;
						// Invoked by reflection, so the parameters must match the delegate
						// method's signature in count and type. The catch below discards any
						// failure so the remaining actions still run.
						method.Invoke(process.Action.Target, process.Parameters);
					}
					catch
					{
					}
				}
			}
			finally
			{
				// Freeing the slot drops this thread's list, so the next request on the thread
				// starts with no queued actions.
				System.Threading.Thread.FreeNamedDataSlot("post-processing");
			}
		}

		#endregion

		#region HELPERS

		/// <summary>
		/// When an event or child object is registered, push the name
		/// to any registered client transports having a parent handle
		/// as an entry in the filter. This will allow clients to unsubscribe
		/// to a master handler and subscribe to a child handler.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="child"></param>
		void AdjustTransportFilters(string parent, string child)
		{
			// For example, if a client's filter holds Room and a child Light is registered under
			// Room, Light is added to that client's filter. A client whose filter lacks Room is
			// left unchanged. The transport XLock scope stays open for the whole loop.
			foreach (var transport in ServerTransports)
			{
				// does an ancestor have a filter item??
				if (transport.FilterContains(parent))
				{
					transport.AddFilter(child);
					WriteToLogConditional(LogLevel.Info,
						"Added child filter {0} to server transport {1}", child, transport.ToString());
				}

				foreach (var client in transport.Clients)
				{
					// does an ancestor have a filter item??
					if (client.FilterContains(parent))
					{
						client.AddFilter(child);
						WriteToLogConditional(LogLevel.Info,
							"Added child filter {0} to client transport {1}", child, client.ToString());
					}
				}
			}
		}

		public IEnumerable<IServerTransportLayer> ServerTransports
		{
			get
			{
				using (new XLock(_syncTransports))
				{
					// Because of yield, the XLock scope opens on the first MoveNext and stays open
					// until the caller finishes or disposes the enumeration.
					foreach (var transport in _transports)
						yield return transport;
				}
			}
		}	
		#endregion

	}
}
