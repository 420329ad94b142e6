/*
 * Writes one public property of a registered object from a client request. CheckParameters reads
 * propName and propValue, throwing InvalidParams when either is missing, and fetches the target
 * object's proxy from the service. Execute looks the property up in the proxy's property table and
 * assigns the value to the wrapped instance by reflection. A missing or read-only property gives
 * an error response with code -32001 rather than an exception. CheckParameters must run before
 * Execute, because Execute works on the proxy it stores.
 */
using System;
using System.Reflection;

using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// Command to invoke method SetProperty.
    /// 
    /// This command allows a client to write a public property of a Crpc object.
    /// 
    /// A JSON-RPC request will look like this:
    /// {"method":"{Object}.SetProperty","params":{"propName":"{Property}","propValue":{Value}} }
    /// 
    /// A JSON-RPC response will look like this:
    /// {"result":null,"error":null,"id":1}
    /// 
    /// This command will attempt to set the value of a property in the object instance of
    /// a target Crpc object. The object is specified in the method name and the 
    /// property name is specified in the propName parameter. The value to set is specified in the
    /// propValue parameter
    /// 
    /// If the property is successfully set the response looks like the example above.
    /// 
    /// If the property does not exist for the object then an error will be returned.
    /// 
    /// If the Crpc bridge is not able to locate the object specified then an error will be returned.
    /// </summary>
    class CrpcCommandSetProperty : ICrpcCommand
    {
        ICrpcService _crpcService;
        JSONRPCMethod _jsonMethod;
        string _objectName;
        string _propertyName;
        object _propertyValue;
        ICrpcObject _targetObject;
        /// <summary>
        /// Gets the method name for this request
        /// </summary>
        public string Method { get; private set; }

        /// <summary>
        /// Class constructor 
        /// </summary>
        /// <param name="service">The CrpcService</param>
        /// <param name="jsonMethod">The JSON-RPC request object</param>
        /// <param name="objectName">The name of the object being
        /// targeted by this command</param>
        public CrpcCommandSetProperty(ICrpcService service, JSONRPCMethod jsonMethod, string objectName)
        {
            _crpcService = service;
            _jsonMethod = jsonMethod;
            _objectName = objectName;
            Method = jsonMethod.method;
        }

        /// <summary>
        /// Check the parameters for this command.
        /// 
        /// The parameters in the JSON-RPC request will be checked. The target object
        /// will be verified to exist and the object will be retrieved.
        /// </summary>
        /// <exception cref="CrpcJsonException">
        /// Thrown on any error detected while checking the request.
        /// </exception>
        public void CheckParameters()
        {
            // The return value is ignored, because an absent propName is caught by the
            // IsNullOrEmpty test below.
            CrpcUtility.GetStringParameter(_jsonMethod.parameters, CrpcConstants.JSONRPC.Property.JSONRPC_PROPERTY_NAME, out _propertyName);
            // propValue only has to be present as a key. A JSON null value passes this test and is
            // passed on as null.
            if (string.IsNullOrEmpty(_propertyName) || !_jsonMethod.parameters.TryGetValue(CrpcConstants.JSONRPC.Property.JSONRPC_PROPERTY_VALUE, out _propertyValue))
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The propName and propValue parameters are required for SetProperty");
            }

            // Get target object - check is done in the service
            _targetObject = _crpcService.GetProxy(_objectName);
        }

        /// <summary>
        /// Executes this command.
        /// </summary>
        /// <returns>The response object</returns>
        public JSONRPCResponse Execute()
        {
            return SetProperty();
        }

        JSONRPCResponse SetProperty()
        {
            JSONRPCError err;
            PropertyInfo pi;

            // Get property
            if(_targetObject.Properties.TryGetValue(_propertyName, out pi))
            {
				if (pi.CanWrite)
				{
					// Set value
					pi.SetValue(_targetObject.Instance, _propertyValue, null);
					return new JSONRPCResponse(null, null, _jsonMethod.id);
				}
				else
				{
					// Both failures share code -32001 and differ only in their message.
					err = new JSONRPCError(CrpcConstants.JsonRpc2Errors.IMPL_SERVER_PROPERTY_NOT_AVAILABLE, string.Format("The requested property {0} cannot be written", _propertyName));
				}
            }
            else
            {
                // Failed to find property so create a JSON-RPC error response
                err = new JSONRPCError(CrpcConstants.JsonRpc2Errors.IMPL_SERVER_PROPERTY_NOT_AVAILABLE, string.Format("The requested property {0} was not found", _propertyName)); ;
			}

			// Property not found or not writable
			return new JSONRPCResponse(null, err, _jsonMethod.id);
        }
    }
}
