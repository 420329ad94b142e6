/*
 * Runs one JSON-RPC call against a named method of a registered object. CheckParameters must run
 * first, because it resolves the object and the MethodInfo that Execute relies on. Execute applies
 * any per-method casts the object supplies, orders the named JSON arguments to match the method's
 * signature, invokes the method by reflection and wraps the return value in a response carrying
 * the request id.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	internal class CrpcCommandExecuteMethod : ICrpcCommand
	{
		private readonly ICrpcService _crpcService;
		private readonly JSONRPCMethod _jsonMethod;
		private readonly string _objectName;
		private readonly string _methodName;
		private ICrpcObject _targetObject;
		private MethodInfo _methodInfo;

        private string _method;
        public string Method { get { return _method; } private set { _method = value; } }

		public CrpcCommandExecuteMethod(ICrpcService service, JSONRPCMethod jsonMethod, string objectName, string methodName)
		{
			_crpcService = service;
			_jsonMethod = jsonMethod;
			_objectName = objectName;
			_methodName = methodName;
            Method = jsonMethod.method;
		}

		public void CheckParameters()
		{
			_targetObject = _crpcService.GetProxy(_objectName);
			// A method name unknown to the object becomes a MethodNotFound error, distinct from
			// the InvalidParams errors raised later.
			if (!_targetObject.Methods.TryGetValue(_methodName, out _methodInfo)) {
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.METHOD_NOT_FOUND, string.Format("The method {0}.{1} was not found.", _objectName, _methodName));
			}
		}

		public JSONRPCResponse Execute()
		{
			IParameterCastCollection pcc;
			// A method with no cast entry leaves pcc null, which the invoke step treats as no
			// casting needed.
			_targetObject.CastableParameters.TryGetValue(_methodName, out pcc);
			return HandleCrpcMethodInvoke(pcc);
		}

		private JSONRPCResponse HandleCrpcMethodInvoke(IParameterCastCollection pcc)
		{
			object result;

			try {
				if (null != _jsonMethod.parameters) {
					if (null != pcc && pcc.IsCastNecessary) {
						// Casting runs before ordering, so the values read next are whatever
						// PerformCasts left in the same dictionary.
						pcc.PerformCasts(_jsonMethod.parameters);
					}
					object[] crpcParams = GetOrderedParameterValues(_jsonMethod.parameters);
					result = _methodInfo.Invoke(_targetObject.Instance, crpcParams);
				} else {
					result = _methodInfo.Invoke(_targetObject.Instance, new object[0]);
				}
			} catch (ArgumentException ex) {
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, ex.ToString());
			} catch (MissingMethodException mmex) {
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, mmex.ToString());
			} catch (AmbiguousMatchException ambiguous) {
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, ambiguous.ToString());
			} catch (InvalidOperationException ex) {
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, ex.ToString());
			}

			return new JSONRPCResponse(result, null, _jsonMethod.id);
		}

		private object[] GetOrderedParameterValues(Dictionary<string, object> paramDict)
		{
			ParameterInfo[] mParams = _methodInfo.GetParameters();
			List<object> resolvedParams = new List<object>(mParams.Length);
			object o;
			foreach (ParameterInfo pInfo in mParams) {
				// Arguments are matched by name in declaration order, and JSON keys that name no
				// parameter are ignored. For Foo(int a, string b = "x") with only a supplied, the
				// result is [a, "x"].
				if (paramDict.TryGetValue(pInfo.Name, out o)) {
					resolvedParams.Add(o);
				} else {
					if ((pInfo.Attributes & (ParameterAttributes.HasDefault | ParameterAttributes.Optional)) == (ParameterAttributes.HasDefault | ParameterAttributes.Optional)) {
						resolvedParams.Add(pInfo.DefaultValue);
					} else {
						throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The required parameter {0} was not provided", pInfo.Name));
					}
				}
			}
			return resolvedParams.ToArray();
		}
	}
}
