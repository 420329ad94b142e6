/*
 * Answers a get-property request for a registered object. It returns either the one property named
 * by propName or, when propName is absent or empty, every readable property. Both paths reply with
 * a dictionary from property name to current value.
 */
using System;
using Crestron.CRPC.Common;
using System.Collections.Generic;
using System.Reflection;

namespace Crestron.CRPC
{
	internal class CrpcCommandGetProperty : ICrpcCommand
	{
		private readonly ICrpcService _crpcService;
		private readonly JSONRPCMethod _jsonMethod;
		private readonly string _objectName;
		private string _propertyName;
		private ICrpcObject _targetObject;

        private string _method;
        public string Method { get { return _method; } private set { _method = value; } }

		public CrpcCommandGetProperty(ICrpcService service, JSONRPCMethod jsonMethod, string objectName)
		{
			_crpcService = service;
			_jsonMethod = jsonMethod;
			_objectName = objectName;
            Method = jsonMethod.method;
		}

		public void CheckParameters()
		{
			// The return value is ignored: a missing propName yields an empty string, which
			// Execute takes as a request for all properties.
			CrpcUtility.GetStringParameter(_jsonMethod.parameters, "propName", out _propertyName);
			_targetObject = _crpcService.GetProxy(_objectName);
		}

		public JSONRPCResponse Execute()
		{
			if (!string.IsNullOrEmpty(_propertyName)) {
				return GetProperty();
			}
			return GetAllProperties();
		}

		private JSONRPCResponse GetProperty()
		{
			object result = null;
			JSONRPCError error = null;
			System.Reflection.PropertyInfo target = null;
			// Failures here are returned as error responses rather than thrown: -32002 for an
			// unknown object, and -32001 for a property that is unknown or cannot be read.
			if (null != _targetObject) {
				if (_targetObject.Properties.TryGetValue(_propertyName, out target)) {
					if (target.CanRead) {
						result = target.GetValue(_targetObject.Instance, null);
						Dictionary<string, object> wrapped = new Dictionary<string, object>(1);
						// A single value is still wrapped, e.g. {"Volume": 42} for propName
						// Volume, so the result has the same shape as the all-properties reply.
						wrapped[_propertyName] = result;
						return new JSONRPCResponse(wrapped, null, _jsonMethod.id);
					} else {
						error = new JSONRPCError(CrpcConstants.JsonRpc2Errors.IMPL_SERVER_PROPERTY_NOT_AVAILABLE, string.Format("The requested property {0} cannot be read", _propertyName));
					}
				} else {
					error = new JSONRPCError(CrpcConstants.JsonRpc2Errors.IMPL_SERVER_PROPERTY_NOT_AVAILABLE, string.Format("The requested property {0} was not found", _propertyName));
				}
			} else {
				error = new JSONRPCError(CrpcConstants.JsonRpc2Errors.IMPL_SERVER_OBJECT_NOT_FOUND, string.Format("The requested object {0} was not found", _objectName));
			}
			return new JSONRPCResponse(null, error, _jsonMethod.id);
		}

		private JSONRPCResponse GetAllProperties()
		{
			object result = null;
			Dictionary<string, object> results = new Dictionary<string, object>(_targetObject.Properties.Count);
			foreach (KeyValuePair<string, PropertyInfo> pi in _targetObject.Properties) {
				// Write-only properties are skipped, so they are simply absent from the result.
				if (pi.Value.CanRead) {
					result = pi.Value.GetValue(_targetObject.Instance, null);
					results[pi.Key] = result;
				}
			}
			return new JSONRPCResponse(results, null, _jsonMethod.id);
		}
	}
}
