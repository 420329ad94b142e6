/*
 * Holds the protocol's shared strings and numbers: service-level values such as version, formats
 * and the service object's name, the JSON-RPC member names used on the wire, and per-method groups
 * of method names and parameter keys. The numeric error codes follow the JSON-RPC 2.0 scheme, with
 * the project's own codes placed inside the reserved server-error range from -32000 to -32099.
 */
namespace Crestron.CRPC
{
	public static class CrpcConstants
	{
		public static class CrpcServiceConstants
		{
			/// <summary>
			/// 64 × 1024; the directory keeps the same value in a private constant of its own.
			/// </summary>
			public const int MAX_PACKET_SIZE				= 65536;

			public const string CRPC_VERSION				= "1.0";
			public const string CRPC_RESERVED_OBJECT_NAME	= "Crpc";

			/// <summary>
			/// Names of the two serialization formats; BSON is the binary form of JSON.
			/// </summary>
			public const string CRPC_FORMAT_JSON			= "JSON";
			public const string CRPC_FORMAT_BSON			= "BSON";

			/// <summary>
			/// Names of the events about changes to the object directory.
			/// </summary>
			public const string CRPC_EVENT_OBJECTDIRCHANGED	= "ObjectDirectoryChanged";
			public const string CRPC_EVENT_OBJECTS_ADDED	= "ObjectsAdded";
			public const string CRPC_EVENT_OBJECTS_REMOVED	= "ObjectsRemoved";

			/// <summary>
			/// Starts with the reserved prefix "_Crpc", which RegisterSystemObject requires;
			/// Initialize registers the service object under this name.
			/// </summary>
			public const string CRPC_SERVICE_OBJECT_NAME	= "_CrpcServiceObject";

		}

		public static class JSONRPC
		{
			/// <summary>
			/// Value of the version member every JSON-RPC 2.0 message carries; the following keys
			/// are the standard request and response member names, with "parameters" as a second
			/// spelling next to "params".
			/// </summary>
			public const string JSONRPC_VERSION				= "2.0";
			public const string JSONRPC_ID					= "id";
			public const string JSONRPC_RESULT				= "result";
			public const string JSONRPC_ERROR				= "error";
			public const string JSONRPC_PARAMS				= "params";
			public const string JSONRPC_PARAMETERS			= "parameters";

			/// <summary>
			/// Keys of an event message: its method name, the event name key, the handle key and
			/// the parameter container.
			/// </summary>
			public static class CrpcEvent
			{
				public const string JSONRPC_EVENT				= "Event";
				public const string JSONRPC_EVENT_PARAM_EVENT	= "ev";
				public const string JSONRPC_EVENT_PARAM_HANDLE	= "handle";
				public const string JSONRPC_EVENT_PARAMS		= "params";
				public const string JSONRPC_EVENT_PARAMETERS	= "parameters";
			}

			/// <summary>
			/// RegisterEvent and DeregisterEvent use the same short keys "ev" and "handle" as the
			/// event message.
			/// </summary>
			public static class CrpcRegisterEvent
			{
				public const string JSONRPC_REGISTEREVENT				= "RegisterEvent";
				public const string JSONRPC_REGISTEREVENT_PARAM_EVENT	= "ev";
				public const string JSONRPC_REGISTEREVENT_PARAM_HANDLE	= "handle";
				public const string JSONRPC_EVENT_PARAMS				= "params";
			}

			public static class CrpcDeregisterEvent
			{
				public const string JSONRPC_DEREGISTEREVENT				= "DeregisterEvent";
				public const string JSONRPC_DEREGISTEREVENT_PARAM_EVENT = "ev";
				public const string JSONRPC_DEREGISTEREVENT_PARAM_HANDLE = "handle";
				public const string JSONRPC_EVENT_PARAMS				= "params";
			}

			/// <summary>
			/// The request member that names the called method.
			/// </summary>
			public static class Method
			{
				public const string JSONRPC_METHOD				= "method";
			}

			/// <summary>
			/// Keys of the Register message, covering identity, alternate connections, packet size,
			/// encoding and format.
			/// </summary>
			public static class Register
			{
				public const string JSONRPC_REGISTER				= "Register";
				public const string JSONRPC_REGISTER_VER			= "ver";
				public const string JSONRPC_REGISTER_NAME			= "name";
				public const string JSONRPC_REGISTER_UUID			= "uuid";
				public const string JSONRPC_REGISTER_CONNECTIONS	= "connections";
				public const string JSONRPC_REGISTER_MAXPACKETSIZE	= "maxPacketSize";
				public const string JSONRPC_REGISTER_ENCODING		= "encoding";
				public const string JSONRPC_REGISTER_FORMAT			= "format";
			}

			/// <summary>
			/// Keys for listing objects; the category key carries a leading '@', unlike the others.
			/// </summary>
			public static class GetObjects
			{
				public const string JSONRPC_GETOBJECTS				= "GetObjects";
				public const string JSONRPC_GETOBJECTS_CATEGORY		= "@category";
				public const string JSONRPC_GETOBJECTS_INSTANCENAME	= "instanceName";
				public const string JSONRPC_GETOBJECTS_INTERFACES	= "interfaces";
				public const string JSONRPC_GETOBJECTS_UUID			= "uuid";
				public const string JSONRPC_GETOBJECTS_NAME			= "name";
			}

			/// <summary>
			/// Keys for asking about an object's members and the access to them.
			/// </summary>
			public static class GetMembers
			{
				public const string JSONRPC_GETMEMBERS				= "GetMembers";
				public const string JSONRPC_GETMEMBERS_OBJECT		= "object";
				public const string JSONRPC_GETMEMBERS_ACCESS		= "access";
			}

			/// <summary>
			/// Method names and keys for reading and writing a single property by name.
			/// </summary>
			public static class Property
			{
				public const string JSONRPC_PROPERTY_GET			= "GetProperty";
				public const string JSONRPC_PROPERTY_SET			= "SetProperty";
				public const string JSONRPC_PROPERTY_NAME			= "propName";
				public const string JSONRPC_PROPERTY_VALUE			= "propValue";
			}

		}

		/// <summary>
		/// JSON-RPC2 error codes are to be used for compatibility with
		/// the handling of the JSON-RPC2 protocol
		/// </summary>
		public static class JsonRpc2Errors
		{
			/// <summary>
			///  Invalid JSON was received by the server.
			///  An error occurred on the server while parsing the JSON text.
			/// </summary>
			public const int PARSE_ERROR = -32700;
			/// <summary>
			/// The JSON sent is not a valid Request object.
			/// </summary>
			public const int INVALID_REQUEST = -32600;
			/// <summary>
			/// The method does not exist / is not available.
			/// </summary>
			public const int METHOD_NOT_FOUND = -32601;
			/// <summary>
			/// Invalid method parameter(s).
			/// </summary>
			public const int INVALID_PARAMS = -32602;
			/// <summary>
			/// Internal JSON-RPC error.
			/// </summary>
			public const int INTERNAL_ERROR = -32603;
			/// <summary>
			/// Reserved for implementation-defined server-errors.
			/// </summary>
			public const int IMPL_SERVER_ERROR_START = -32000;

			/// <summary>
			/// The found method does not implement the Get or Set function
			/// </summary>
			public const int IMPL_SERVER_PROPERTY_NOT_AVAILABLE = -32001;

			/// <summary>
			/// The object requested was not found, null, or type returned was not correct.
			/// </summary>
			public const int IMPL_SERVER_OBJECT_NOT_FOUND = -32002;

			/// <summary>
			/// Reserved for implementation-defined server-errors.
			/// </summary>
			public const int IMPL_SERVER_ERROR_END = -32099;
		}
	}

}
