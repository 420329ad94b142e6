/*
 * Handles Crpc.DeregisterEvent, whose only accepted event is ObjectDirectoryChanged.
 * CheckParameters has to run before Execute, because it is what fills _evParam and _handle from
 * the request.
 */
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    internal class CrpcCommandDeregisterCrpcEvent : ICrpcCommand
    {
        public string Method { get; private set; }

        private readonly ICrpcService _crpcService;
        private readonly IClientTransportLayer _trans;
        private readonly JSONRPCMethod _jsonMethod;
        private readonly string _objectName;
        private string _evParam;
        private string _handle;

        public CrpcCommandDeregisterCrpcEvent(ICrpcService service, JSONRPCMethod jsonMethod, IClientTransportLayer trans)
        {
            _crpcService = service;
            _jsonMethod = jsonMethod;
            _trans = trans;

            Method = jsonMethod.method;
        }

        public void CheckParameters()
        {
            // A missing ev parameter or any other event name throws an invalid-params error;
            // handle is read without checking its result, so its absence raises no error.
            if (CrpcUtility.GetStringParameter(_jsonMethod.parameters, "ev", out _evParam))
            {
                if (_evParam != "ObjectDirectoryChanged")
                {
                    throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS,
                        $"Unknown event {_evParam} for Crpc.DeregisterEvent", null);

                }
                CrpcUtility.GetStringParameter(_jsonMethod.parameters, "handle", out _handle);
            }
            else
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The ev parameter is required for DeregisterEvent", null);
            }
        }

        public JSONRPCResponse Execute()
        {
            if (_evParam == "ObjectDirectoryChanged")
                ((ICrpcDirectory)_crpcService).DeregisterEvent("_CrpcServiceObject", _trans, _evParam, _handle);
            // Replies with an empty object result and echoes the request id.
            return new JSONRPCResponse(new object(), null, _jsonMethod.id);
        }
    }
}
