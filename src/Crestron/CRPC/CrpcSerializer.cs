/*
 * Converts between JSON text and the JSON-RPC message types using Json.NET with default serializer
 * settings. Responses and events are written into a StringBuilder through a JsonTextWriter.
 * Incoming text is read into a JSONRPCMethod, and reader and serialization errors are turned into
 * ParseError CrpcJsonExceptions. ValidateRequest adds the checks on id and method that
 * deserialization alone does not enforce.
 */
using System.Text;
using System.IO;

using Newtonsoft.Json;

using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// This class provides methods for serializing and deserializing JSON object related
    /// to the CRPC service.
    /// </summary>
    static class CrpcSerializer
    {
        /// <summary>
        /// Serialize a JSON object to a string
        /// </summary>
        /// <param name="resp">The JSON-RPC response object to serialize</param>
        /// <returns>The serialized object</returns>
        public static string Serialize(JSONRPCResponse resp)
        {
            var sb = new StringBuilder();
			var writer = new StringWriter(sb);
			var jsonWriter = new JsonTextWriter(writer);
			
			// A new default serializer is created on each call, so calls share no serializer
			// state.
			var serializer = new JsonSerializer();

			serializer.Serialize(jsonWriter, resp);

            return sb.ToString();
        }

        /// <summary>
        /// Serialize a JSON object to a string
        /// </summary>
        /// <param name="evt">The JSON-RPC event object to serialize</param>
        /// <returns>The serialized object</returns>
        public static string Serialize(JSONRPCEvent evt)
        {
            var sb = new StringBuilder();
			var writer = new StringWriter(sb);
			var jsonWriter = new JsonTextWriter(writer);
			
			var serializer = new JsonSerializer();

			serializer.Serialize(jsonWriter, evt);

            return sb.ToString();
        }

        /// <summary>
        /// Deserialize a JSON method object
        /// </summary>
        /// <param name="jsonreq">The JSON-RPC method data</param>
        /// <returns>A JSONRPCMethod object</returns>
        public static JSONRPCMethod DeserializeRequest(string jsonreq)
        {
            // Only Json.NET reader and serialization failures are mapped to ParseError. Other
            // exception types leave this method unchanged.
            try
            {
                var reader = new StringReader(jsonreq);
                var jsonReader = new JsonTextReader(reader);
                // Date-like text stays a string, the form the DateTime caster and string parameters take.
                jsonReader.DateParseHandling = DateParseHandling.None;
                var serializer = new JsonSerializer();

                var obj = serializer.Deserialize<JSONRPCMethod>(jsonReader);

                // Text that is empty or holds only the JSON literal null gives a null result here
                // rather than an exception.
                return obj;
            }
            catch (JsonReaderException ex)
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.PARSE_ERROR, string.Format("JsonReaderException: {0}", ex.Message));
            }
            catch (JsonSerializationException ex)
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.PARSE_ERROR, string.Format("JsonSerializationException: {0}", ex.Message));                
            }
        }

        public static void ValidateRequest(JSONRPCMethod request)
        {
			// Ids of 0 and below are refused, so 1 is the smallest accepted id.
			if (request.id < 1) throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_REQUEST, "Invalid JSON-RPC request - id");
			// Both null and "" are refused here, before the factory splits the method string.
			if (string.IsNullOrEmpty(request.method)) throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_REQUEST, "Invalid JSON-RPC request - method");
        }
    }
}
