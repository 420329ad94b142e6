/*
 * Subscribes the calling client to a named event on one registered object. The factory builds this
 * command with the object name taken from the method string. CheckParameters then reads the ev
 * parameter and the optional handle into fields. Execute passes the object name, the transport,
 * the event and the handle to the service and replies with an empty result. CheckParameters must
 * run first, because Execute uses the fields it fills.
 */
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// Command to register an event for an object using the 
    /// Crpc.Register method.
    /// 
    /// This command registers an event for an object. All Crpc
    /// objects support Crpc.RegisterEvent. The request includes the
    /// event name in the ev parameter and a handle that must be 
    /// included with all events generated. This handle is intended
    /// to be a unique identifier that associates an event with a particular
    /// client request.
    /// </summary>
    class CrpcCommandRegisterEvent : ICrpcCommand
    {
        ICrpcService _crpcService;
        JSONRPCMethod _jsonMethod;
        /// <summary>
        /// The requesting client's transport, passed unchanged to the service's RegisterEvent.
        /// </summary>
        IClientTransportLayer _trans;
        string _objectName;
        string _handle;
        string _evParam;
        /// <summary>
        /// Gets the method name for this request
        /// </summary>
        public string Method { get; private set; }
      

        public CrpcCommandRegisterEvent(ICrpcService service, JSONRPCMethod jsonMethod, IClientTransportLayer trans, string objectName)
        {
            _crpcService = service;
            _jsonMethod = jsonMethod;
            _trans = trans;
            _objectName = objectName; // this can not be null and has to be checked against the directory already
            Method = jsonMethod.method;
        }


        public void CheckParameters()
        {
            if (CrpcUtility.GetStringParameter(_jsonMethod.parameters, CrpcConstants.JSONRPC.CrpcRegisterEvent.JSONRPC_REGISTEREVENT_PARAM_EVENT, out _evParam))
            {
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
            _crpcService.RegisterEvent(_objectName, _trans, _evParam, _handle);

            // The result is a bare object, which Json.NET writes as an empty JSON object rather
            // than null. The id echoes the request's id so the client can match the reply.
            return new JSONRPCResponse(new object(), null, _jsonMethod.id);
        }
    }
}
