/*
 * The reply to one JSON-RPC 2.0 request: either a result or an error, with the request's id.
 */
using Newtonsoft.Json;

namespace Crestron.CRPC.Common
{
	public class JSONRPCResponse
	{
		public string jsonrpc;
		public object result;
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public JSONRPCError error;
		public int id;

		public JSONRPCResponse(object res, JSONRPCError err, int Id)
		{
			jsonrpc = CrpcConstants.JSONRPC.JSONRPC_VERSION;
			result = res;
			error = err;
			id = Id;
		}
	}
}
