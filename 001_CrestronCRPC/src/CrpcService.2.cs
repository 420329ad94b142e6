/*
 * Handles requests arriving from transports. The bytes are decoded with the transport's encoding,
 * parsed and validated as JSON-RPC, turned into a command, checked and executed. The resulting
 * response is then serialized and sent back on the same transport. Failures become JSON-RPC error
 * responses, except parse and invalid-request errors, which produce no reply. Post-processing
 * queued during the call runs only after a successful send.
 */
namespace Crestron.CRPC
{
	using System;
	using System.Diagnostics;
	using Common;

	/// <summary>
	/// This class represents the RPC directory and
	/// the collection of objects registered with the
	/// service.
	/// </summary>
	public partial class CrpcService 
	{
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
					// serialization or sending throws, this call is skipped.
					PerformPostProcessing();
				}
				catch (Exception e)
				{
					// upload transport isn't working probably
					WriteToLogConditional(LogLevel.Error, "Caught exception during serialization: {0}", e.ToString());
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
					case (int)ErrorCode.ParseError:
						WriteToLogConditional(LogLevel.Error, "JSON parse error: {0}", e.exceptionmsg);
						break;
					case (int)ErrorCode.InvalidRequest:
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
				var error = new JSONRPCError(-32603, "An unexpected error has occurred", emsg);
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
