/*
 * Helpers shared by the command handlers: reading an optional string parameter, resolving a
 * registered object or raising an InvalidParams error, describing an object for a listing, and
 * finding an event's argument type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	public static class CrpcUtility
	{
		/// <summary>
		/// Returns false with an empty string when the dictionary is null or lacks the key; a value
		/// that is present is cast to string, so a non-string value throws InvalidCastException.
		/// </summary>
		public static bool GetStringParameter(Dictionary<string, object> dict, string paramName, out string paramValue)
		{
			if (dict != null) {
				object o;
				if (dict.TryGetValue(paramName, out o)) {
					paramValue = (string)o;
					return true;
				}
			}
			paramValue = String.Empty;
			return false;
		}

		public static ICrpcObject GetProxyObject(CrpcService svc, string objectName)
		{
			ICrpcObject targetObject = svc.GetProxy(objectName);
			if (null == targetObject) {
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The requested object {0} was not found", objectName));
			} 
			return targetObject;
		}

		public static Dictionary<string, object> BuildGetObjectsDictionary(ICrpcObject objentry)
		{
			Dictionary<string, object> description = new Dictionary<string, object>(5);
			description.Add("@category", objentry.Categories);
			description["name"] = objentry.Instance.GetType().Name;
			description["instanceName"] = objentry.Name;
			description["interfaces"] = objentry.Interfaces;
			description["uuid"] = objentry.Id;
			return description;
		}

		public static Type GetEventArgsType(EventInfo eventInfo)
		{
			Type handlerType = eventInfo.EventHandlerType;
			MethodInfo mi = handlerType.GetMethod("Invoke");
			ParameterInfo[] parameterInfoArray = mi.GetParameters();
			// Index 1 is the second parameter of the delegate's Invoke signature, e.g. FooArgs for
			// EventHandler<FooArgs>, so the delegate must take at least two parameters.
			return parameterInfoArray[1].ParameterType;
		}
	}
}
