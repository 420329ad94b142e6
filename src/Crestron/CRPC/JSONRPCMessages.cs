/*
 * Plain message shapes that Json.NET serializes into JSON-RPC 2.0 requests, event notifications
 * and errors, plus an exception type that carries an error code, message and data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Crestron.CRPC
{
    public class JSONRPCMethod
    {
        public string jsonrpc;
        public string method;
        /// <summary>
        /// Renamed in the JSON because params is a C# keyword.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public Dictionary<string, object> parameters;
        public int id;

        public JSONRPCMethod(string methodname, Dictionary<string, object> param, int Id)
        {
            jsonrpc = CrpcConstants.JSONRPC.JSONRPC_VERSION;
            method = methodname;
            parameters = param;
            id = Id;
        }
    }

    internal class JSONRPCEvent
    {
        public string jsonrpc;
        public string method;
        [JsonProperty(PropertyName = "params")]
        public JSONRPCEventParams parameters;
        public int id;

        public JSONRPCEvent(string Object, JSONRPCEventParams param, int Id)
        {
            jsonrpc = CrpcConstants.JSONRPC.JSONRPC_VERSION;
            // The notification method is the object name followed by ".Event"; for example, object
            // "Crpc" gives "Crpc.Event".
            method = Object + ".Event";
            parameters = param;
            id = Id;
        }

        public class JSONRPCEventParams
        {
            /// <summary>
            /// Serialized as ev, handle and parameters inside "params"; the handle is the one the
            /// client supplied when it subscribed.
            /// </summary>
            public string ev;
            public string handle;
            public object parameters;

            public JSONRPCEventParams(string evt, string hdl, object param)
            {
                ev = evt;
                handle = hdl;
                parameters = param;
            }
        }
    }

    public class JSONRPCError
    {
        public int code;
        public string message;
        public object data;

        public JSONRPCError(int err, string msg, object dat)
        {
            code = err;
            message = msg;
            data = dat;
        }

        public JSONRPCError(int err, string msg) : this(err, msg, null)
        {
        }
    }

    public class CrpcJsonException : System.Exception
    {
        public int code;
        public string exceptionmsg;
        public object data;

        public CrpcJsonException(int err, string msg, object dat)
        {
            code = err;
            exceptionmsg = msg;
            data = dat;
        }

        public CrpcJsonException(int err, string msg) : this(err, msg, null)
        {
        }
    }
}
