/*
 * Handles requests arriving from transports. The bytes are decoded with the transport's encoding,
 * parsed and validated as JSON-RPC, turned into a command, checked and executed. The resulting
 * response is then serialized and sent back on the same transport. Failures become JSON-RPC error
 * responses, except parse and invalid-request errors, which produce no reply. Post-processing
 * queued during the call runs only after a successful send, and is dropped when the send fails.
 */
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
	using System.Diagnostics;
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
				// Clearing this thread's data drops its list, so the next request on the thread
				// starts with no queued actions; the lists of other threads stay.
				System.Threading.Thread.SetData(pdata, null);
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


		#region PROCESSING

		/// <param name="clientTrans"></param>
		/// <param name="data"></param>
		private void OnTransportReceived(IClientTransportLayer clientTrans, byte[] data)
		{
			// perform JSON processing
			var resp = ProcessRequest(clientTrans, data);
			// A null response means nothing is sent, which is the case for parse and
			// invalid-request errors.
			if (resp != null)
			{
				try
				{
					string output = CrpcSerializer.Serialize(resp);
					WriteToLogConditional(LogLevel.Verbose, "RPC-OUT {0}: {1}", clientTrans.ToString(), output);
					clientTrans.Send(clientTrans.Encoding.GetBytes(output));
					// Runs after Send so deferred actions happen once the reply is out; if
					// serialization or sending throws, this call is skipped and the actions are
					// dropped.
					PerformPostProcessing();
				}
				catch (Exception e)
				{
					// upload transport isn't working probably
					WriteToLogConditional(LogLevel.Error, "Caught exception during serialization: {0}", e.ToString());
					System.Threading.Thread.SetData(System.Threading.Thread.GetNamedDataSlot("post-processing"), null);
				}
			}
		}

		private void OnTransportClosed(IClientTransportLayer clientTrans)
		{
			// Drops the event subscriptions registered for this client.
			_directory.Events.UnregisterEvent(clientTrans);
		}

		/// <summary>
		/// This method handles the invocation of methods from remote
		/// processes. This function is used both by the server, and
		/// also by the client when it receives invocation requests
		/// from the server.
		/// </summary>
		/// <param name="clientTrans"></param>
		/// <param name="data"></param>
		JSONRPCResponse ProcessRequest(IClientTransportLayer clientTrans, byte[] data)
		{
			// Stays 0 when decoding, parsing or validation fails, so those error responses carry
			// id 0.
			int id = 0; // for crafting bad requests
			JSONRPCResponse response = null;

			try
			{
				string json = clientTrans.Encoding.GetString(data, 0, data.Length);
				WriteToLogConditional(LogLevel.Verbose, "RPC-IN {0}: {1}", clientTrans.ToString(), json);

				// deserialize JSON request
				JSONRPCMethod request = CrpcSerializer.DeserializeRequest(json);

				// validate JSON-RPC request
				CrpcSerializer.ValidateRequest(request);

				// store id for use in exception processing when returning response
				id = request.id;

				// factory command based on request
				var command = CrpcCommandFactory.CreateCommand(this, request, clientTrans);

				// check method parameters and cast as needed
				command.CheckParameters();

				// execute command
				response = command.Execute();
			}
			catch (CrpcJsonException e)
			{
				// ParseError and InvalidRequest are only logged and leave response null. Any other
				// code becomes an error response built from the exception's code, message and
				// data, using the request id.
				switch (e.code)
				{
					case CrpcConstants.JsonRpc2Errors.PARSE_ERROR:
						WriteToLogConditional(LogLevel.Error, "JSON parse error: {0}", e.exceptionmsg);
						break;
					case CrpcConstants.JsonRpc2Errors.INVALID_REQUEST:
						WriteToLogConditional(LogLevel.Error, "Invalid request exception: {0}", e.exceptionmsg);
						break;
					default:
						var error = new JSONRPCError(e.code, e.exceptionmsg, e.data);
						response = new JSONRPCResponse(null, error, id);
						WriteToLogConditional(LogLevel.Error, "CRPC exception returned to client: {0} {1}", e.code, e.exceptionmsg);
						break;
				}
			}
			catch (Exception e)
			{
				// return exception to remote
				string emsg = e.ToString();
				// -32603 is the JSON-RPC internal error code; the full exception text goes in the
				// error data.
				var error = new JSONRPCError(CrpcConstants.JsonRpc2Errors.INTERNAL_ERROR, "An unexpected error has occurred", emsg);
				response = new JSONRPCResponse(null, error, id);
				WriteToLogConditional(LogLevel.Error, "Caught exception returned to client: {0}", e.ToString());
			}

			return response;
		}
		#endregion

		#region LOG HANDLING

		/// <summary>
		/// Local helper method
		/// </summary>
		/// <param name="level"></param>
		/// <param name="msg"></param>
		/// <param name="args"></param>
		[Conditional("TRACE")]
		void WriteToLogConditional(LogLevel level, string msg, params object[] args)
		{
			// Calls to this method are removed at compile time unless TRACE is defined, and
			// formatting or logger errors are swallowed here so logging does not disturb request
			// handling.
			try
			{
				if (_logger != null)
					_logger.WriteLine(level, string.Format(msg, args));
			}
			catch (Exception)
			{
			}
		}

		#endregion
	}
}
