/*
 * Handles subscription requests addressed to the reserved service object itself, where the
 * directory-changed event is the only one accepted. CheckParameters rejects a missing ev
 * parameter, and any other event name, with InvalidParams before any state changes. It then reads
 * the optional handle. Execute registers the client under the fixed internal name
 * _CrpcServiceObject and replies with an empty result, so CheckParameters has to run before
 * Execute.
 */
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// Command to register an event for the CRPC service object using the 
    /// Crpc.Register method.
    /// 
    /// This command registers an event for the CRPC service object. All Crpc
    /// objects support Crpc.RegisterEvent. The request includes the
    /// event name in the ev parameter and a handle that must be 
    /// included with all events generated. This handle is intended
    /// to be a unique identifier that associates an event with a particular
    /// client request.
    /// </summary>
    class CrpcCommandRegisterCrpcEvent : ICrpcCommand
    {
        ICrpcService _crpcService;
        JSONRPCMethod _jsonMethod;
        IClientTransportLayer _trans;
        string _handle;
        string _evParam;
        /// <summary>
        /// Gets the method name for this request
        /// </summary>
        public string Method { get; private set; }
      

        public CrpcCommandRegisterCrpcEvent(ICrpcService service, JSONRPCMethod jsonMethod, IClientTransportLayer trans)
        {
            _crpcService = service;
            _jsonMethod = jsonMethod;
            _trans = trans;
            Method = jsonMethod.method;
        }


        public void CheckParameters()
        {
            if (CrpcUtility.GetStringParameter(_jsonMethod.parameters, CrpcConstants.JSONRPC.CrpcRegisterEvent.JSONRPC_REGISTEREVENT_PARAM_EVENT, out _evParam))
            {
				// check if we are supporting this event
				// no need to go any further if we can't find it
				if (_evParam != CrpcConstants.CrpcServiceConstants.CRPC_EVENT_OBJECTDIRCHANGED)
				{
					throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("Unknown event {0} for Crpc.RegisterEvent", _evParam));
				}

                // handle is optional
                CrpcUtility.GetStringParameter(_jsonMethod.parameters, CrpcConstants.JSONRPC.CrpcRegisterEvent.JSONRPC_REGISTEREVENT_PARAM_HANDLE, out _handle);                
            }
            else
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The ev parameter is required for RegisterEvent");
            }
        }


        public JSONRPCResponse Execute()
        {
            // This repeats the check made in CheckParameters, so after a successful call to it
            // this test always holds.
            if (_evParam == CrpcConstants.CrpcServiceConstants.CRPC_EVENT_OBJECTDIRCHANGED)
            {
                // Subscriptions to the service object are stored under this fixed name and not
                // under a name taken from the request.
                _crpcService.RegisterEvent("_CrpcServiceObject", _trans, _evParam, _handle);
            }
            

            return new JSONRPCResponse(new object(), null, _jsonMethod.id);
        }
    }
}
