/*
 * Handles a client's register request. CheckParameters reads ver, name, uuid, encoding and
 * maxPacketSize from the request and rejects missing or unusable values. Execute then adds a new
 * directory for the client to the service and replies with the server's own identity, packet
 * limit, encoding and format, plus the connection parameters of each server transport.
 */
using System;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	internal class CrpcCommandRegister : ICrpcCommand
	{
		private readonly ICrpcService _crpcService;
		private readonly JSONRPCMethod _jsonMethod;

		private string _ver;
		private string _name;
		private string _uuid;
		private string _encoding;

        private string _method;
        public string Method { get { return _method; } private set { _method = value; } }

        /// <summary>
        /// Stays 0 when maxPacketSize is absent or unreadable, which the final check in
        /// CheckParameters rejects.
        /// </summary>
        private int _maxPacket = 0;

		public CrpcCommandRegister(ICrpcService service, JSONRPCMethod jsonMethod)
		{
			_crpcService = service;
			_jsonMethod = jsonMethod;
            Method = jsonMethod.method;
		}

		public void CheckParameters()
		{
			object o;
			if (_jsonMethod.parameters.TryGetValue("ver", out o))
				_ver = (string)o;
			if (_jsonMethod.parameters.TryGetValue("name", out o))
				_name = (string)o;
			if (_jsonMethod.parameters.TryGetValue("uuid", out o))
				_uuid = (string)o;
			if (_jsonMethod.parameters.TryGetValue("encoding", out o))
				_encoding = (string)o;
			if (_jsonMethod.parameters.TryGetValue("maxPacketSize", out o)) {
				try {
					// A value that is not a boxed long, such as a string, throws on unboxing and
					// is swallowed, leaving _maxPacket at 0 so the request fails as out-of-range.
					_maxPacket = (int)(long)o;
				} catch {}
			}

			if (string.IsNullOrEmpty(_ver))
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The ver parameter is required for Crpc.Register");

			// The version must equal the server's string exactly; for example, a client sending
			// 1.0 to a server reporting 1.0.0 is rejected.
			if (_ver != _crpcService.Version)
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("Client protocol version {0} does not match the server {1}", _ver, _crpcService.Version));

			if (string.IsNullOrEmpty(_name))
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The name parameter is required for Crpc.Register");

			if (string.IsNullOrEmpty(_uuid))
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The uuid parameter is required for Crpc.Register");

			Guid uuid;
			if (!Guid.TryParse(_uuid, out uuid))
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The uuid parameter is not a valid uuid for Crpc.Register");

			// Encoding is optional, but the reply always reports UTF-8 whatever the client sent.
			if (string.IsNullOrEmpty(_encoding)) _encoding = "UTF-8";

			if (_maxPacket <= 0)
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The maxPacketSize parameter is out-of-range");
		}

		public JSONRPCResponse Execute()
		{
			return RegisterClient();
		}

		private JSONRPCResponse RegisterClient()
		{
			// CheckParameters has already refused a uuid that is not in a recognised Guid format.
			Guid id = new Guid(_uuid);
			CrpcDirectory client = new CrpcDirectory();
			client.Initialize(_name, CrpcConstants.CrpcServiceConstants.CRPC_VERSION, id, _maxPacket);
			_crpcService.AddClient(client);
			JSONRPCRegisterResult jsonResult = new JSONRPCRegisterResult(_crpcService.Version, _crpcService.Name, _crpcService.Id.ToString(), _crpcService.MaxPacketSize, "UTF-8", "JSON");
			foreach (IServerTransportLayer transport in _crpcService.ServerTransports) {
				// Connections are keyed by transport type, so a later transport of the same type
				// overwrites an earlier one; each parameter set is copied into a new dictionary.
				jsonResult.connections[transport.Type] = new System.Collections.Generic.Dictionary<string, string>(transport.ConnectionParameters);
			}
			return new JSONRPCResponse(jsonResult, null, _jsonMethod.id);
		}
	}

	internal class JSONRPCRegisterResult
	{
		public string ver;
		public string name;
		public string uuid;
		public int maxPacketSize;
		public string encoding;
		public string format;
		public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> connections = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

		public JSONRPCRegisterResult(string vr, string nm, string id, int mps, string enc, string fmt)
		{
			ver = vr;
			name = nm;
			uuid = id;
			maxPacketSize = mps;
			encoding = enc;
			format = fmt;
		}
	}
}
