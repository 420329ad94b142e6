/*
 * Removes an event subscription from one registered object. CheckParameters requires the ev
 * parameter and reads the optional handle into fields. Execute then passes the object name, the
 * client transport, the event and the handle to the service's DeregisterEvent and replies with an
 * empty result. Execute relies on the fields that CheckParameters fills, so the two must be called
 * in that order.
 */
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// Command to deregister an event for an object using the 
    /// Crpc.Deregister method.
    /// 
    /// This command deregisters a previously registered event for an object. 
    /// All Crpc
    /// objects support Crpc.Deregister. The request includes the
    /// event name in the ev parameter and the handle that was used when the
    /// handle was registered. 
    /// </summary>
    class CrpcCommandDeregisterEvent : ICrpcCommand
    {
        ICrpcService _crpcService;
        JSONRPCMethod _jsonMethod;
        IClientTransportLayer _trans;
        string _objectName;
        string _handle;
        string _evParam;
        /// <summary>
        /// Gets the method name for this request
        /// </summary>
        public string Method { get; private set; }
      

        public CrpcCommandDeregisterEvent(ICrpcService service, JSONRPCMethod jsonMethod, IClientTransportLayer trans, string objectName)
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
                // The handle is optional here as well. Its presence is not checked, so when it is
                // missing the service receives whatever GetStringParameter produced.
                CrpcUtility.GetStringParameter(_jsonMethod.parameters, CrpcConstants.JSONRPC.CrpcRegisterEvent.JSONRPC_REGISTEREVENT_PARAM_HANDLE, out _handle);
            }
            else
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The ev parameter is required for DeregisterEvent");
            }
        }


        public JSONRPCResponse Execute()
        {            
            _crpcService.DeregisterEvent(_objectName, _trans, _evParam, _handle);

            // Unless DeregisterEvent throws, the reply carries an empty object result and the
            // request id, whatever the service did.
            return new JSONRPCResponse(new object(), null, _jsonMethod.id);
        }
    }
}
