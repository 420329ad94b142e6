/*
 * Chooses the command object for a request from its method string, which must have the form
 * Object.Method. Requests to the reserved service name map to a fixed set of service commands and
 * fail with MethodNotFound for any other method. For other objects, the event and property
 * commands are picked by method name, and every other name becomes an ExecuteMethod command that
 * carries that name. The factory only builds commands and does not check that the object exists.
 */
using System;

using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// Factory class to create command objects based on the
    /// method name and arguments in a JSON-RPC request.
    /// </summary>
    class CrpcCommandFactory
    {
        public static ICrpcCommand CreateCommand(ICrpcService service, JSONRPCMethod jsonMethod, IClientTransportLayer trans)
        {
            // Split never returns null. Example: "Lamp.TurnOn" gives ["Lamp", "TurnOn"]; "Lamp"
            // gives one element and reaches the InvalidRequest throw; "A.B.C" uses A and B and
            // ignores C.
            string[] methodNames = jsonMethod.method.Split('.');

            if (methodNames != null && methodNames.Length > 1)
            {
                string objectName = methodNames[0];
                string methodName = methodNames[1];

                // Check service methods
                if (objectName == CrpcConstants.CrpcServiceConstants.CRPC_RESERVED_OBJECT_NAME)
                {
                    switch (methodName)
                    {
                        case CrpcConstants.JSONRPC.Register.JSONRPC_REGISTER:
                            return new CrpcCommandRegister(service, jsonMethod);                            
                        case CrpcConstants.JSONRPC.GetObjects.JSONRPC_GETOBJECTS:
							return new CrpcCommandGetObjects(service, jsonMethod, trans);
                        case CrpcConstants.JSONRPC.GetMembers.JSONRPC_GETMEMBERS:
                            return new CrpcCommandGetMembers(service, jsonMethod);
                        case CrpcConstants.JSONRPC.CrpcRegisterEvent.JSONRPC_REGISTEREVENT:
                            return new CrpcCommandRegisterCrpcEvent(service, jsonMethod, trans);
                        case CrpcConstants.JSONRPC.CrpcDeregisterEvent.JSONRPC_DEREGISTEREVENT:
                            return new CrpcCommandDeregisterCrpcEvent(service, jsonMethod, trans);
                        default:
                            // Method not found
                            throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.METHOD_NOT_FOUND, 
                                string.Format("The reserved object {0} does not implement the {1} method", CrpcConstants.CrpcServiceConstants.CRPC_RESERVED_OBJECT_NAME, methodName));                            
                    }
                }

                // Any name not listed here, including a misspelled built-in, is treated as a
                // method call on the object.
                switch (methodName)
                {
                    case CrpcConstants.JSONRPC.CrpcRegisterEvent.JSONRPC_REGISTEREVENT:
                        return new CrpcCommandRegisterEvent(service, jsonMethod, trans, objectName);
                    case CrpcConstants.JSONRPC.CrpcDeregisterEvent.JSONRPC_DEREGISTEREVENT:
                        return new CrpcCommandDeregisterEvent(service, jsonMethod, trans, objectName);
                    case CrpcConstants.JSONRPC.Property.JSONRPC_PROPERTY_GET:
                        return new CrpcCommandGetProperty(service, jsonMethod, objectName);
                    case CrpcConstants.JSONRPC.Property.JSONRPC_PROPERTY_SET:
                        return new CrpcCommandSetProperty(service, jsonMethod, objectName);
                    default:
						return new CrpcCommandExecuteMethod(service, jsonMethod, objectName, methodName);
                }
            }            
            throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_REQUEST, 
                string.Format("The request {0} is not in the Object.Method format", jsonMethod.method)); // method not in the proper format
        }
    }
}
