/*
 * Answers Crpc.GetMembers by describing an exposed object's methods, properties and events.
 * CheckParameters reads the object name, and Execute then looks up the object's proxy and walks
 * its method, property and event maps. Each member becomes a dictionary with "name", its category
 * attribute values under "@category" and, where it applies, a type name. Events also list the
 * properties of their handler type's generic arguments. The three lists go into
 * JSONRPCResponseMembers, which nests each list under a singular key.
 */
using System.Collections.Generic;
using System.Reflection;

using Crestron.CRPC.Common;
using Newtonsoft.Json;

namespace Crestron.CRPC
{
    internal class CrpcCommandGetMembers : ICrpcCommand
    {
        public string Method { get; private set; }

        private readonly ICrpcService    _crpcService;
        private readonly JSONRPCMethod   _jsonMethod;
        private string                   _objectName;

        public CrpcCommandGetMembers(ICrpcService service, JSONRPCMethod jsonMethod)
        {
            _crpcService = service;
            _jsonMethod = jsonMethod;

            Method = jsonMethod.method;
        }

        public void CheckParameters()
        {
            // The object parameter is required; without it, Execute is never reached and an
            // invalid-params error goes back instead.
            if(!CrpcUtility.GetStringParameter(_jsonMethod.parameters, "object", out _objectName))
            {
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, "The object parameter is required for Crpc.GetMembers", null);
            }
        }

        public JSONRPCResponse Execute()
        {
            return HandleCrpcGetMembers();
        }

        private JSONRPCResponse HandleCrpcGetMembers()
        {
            // Resolves the name through the service's directory, so the description reflects
            // whatever proxy is registered under that name.
            ICrpcObject obj                         = ((ICrpcDirectory)_crpcService).GetProxy(_objectName);

            Dictionary<string, object> methodMap;
            List<object> methodList                 = new List<object>(obj.Methods.Count);
            foreach (KeyValuePair<string, MethodInfo> meth in obj.Methods)
            {
                CrpcCategoryAttribute[] categoryArr = (CrpcCategoryAttribute[])meth.Value.GetCustomAttributes(typeof(CrpcCategoryAttribute), false);
                // Capacity covers the category entries plus "name".
                methodMap                           = new Dictionary<string, object>(categoryArr.Length + 1);
                if (categoryArr != null)
                {
                    foreach (CrpcCategoryAttribute categoryAttr in categoryArr)
                    {
                        methodMap.Add("@category", categoryAttr.Name);
                    }
                }
                methodMap.Add("name", meth.Key);
                methodList.Add(methodMap);
            }

            Dictionary<string, object> propertyMap;
            List<object> propertyList   = new List<object>(obj.Properties.Count);
            foreach (KeyValuePair<string, PropertyInfo> prop in obj.Properties)
            {
                CrpcCategoryAttribute[] categoryArr = (CrpcCategoryAttribute[])prop.Value.GetCustomAttributes(typeof(CrpcCategoryAttribute), false);
                // Capacity covers the category entries plus "name" and "@type".
                propertyMap                 = new Dictionary<string, object>(categoryArr.Length + 2);
                if (categoryArr != null)
                {
                    foreach (CrpcCategoryAttribute categoryAttr in categoryArr)
                    {
                        propertyMap.Add("@category", categoryAttr.Name);
                    }
                }
                propertyMap.Add("name", prop.Key);
                // Only the short type name is reported, e.g. "Int32" rather than "System.Int32".
                propertyMap.Add("@type", prop.Value.PropertyType.Name);
                propertyList.Add(propertyMap);
            }

            Dictionary<string, object> eventMap;
            List<object> eventList      = new List<object>(obj.Events.Count);
            foreach (KeyValuePair<string, EventInfo> ev in obj.Events)
            {
                CrpcCategoryAttribute[] categoryArr = (CrpcCategoryAttribute[])ev.Value.GetCustomAttributes(typeof(CrpcCategoryAttribute), false);
                eventMap                    = new Dictionary<string, object>(categoryArr.Length + 2);
                if (categoryArr != null)
                {
                    foreach (CrpcCategoryAttribute categoryAttr in categoryArr)
                    {
                        eventMap.Add("@category", categoryAttr.Name);
                    }
                }
                eventMap.Add("name", ev.Key);

                // For a generic handler type such as EventHandler<SomeArgs>, this yields SomeArgs;
                // a non-generic handler type yields an empty array and so an empty definition.
                var eventArgsTypes = ev.Value.EventHandlerType.GetGenericArguments();
                List<object> definition        = new List<object>(eventArgsTypes.Length);
                foreach(var eventArgsType in eventArgsTypes )
                {
                    // Describes the args type through its public properties, giving each a name
                    // and a short type name in an entry of its own.
                    var argsProperties = eventArgsType.GetProperties();
                    foreach(var argsProperty in argsProperties)
                    {
                        var eventParams = new Dictionary<string, object>(2);
                        eventParams.Add("name", argsProperty.Name);
                        eventParams.Add("@type", argsProperty.PropertyType.Name);
                        definition.Add(eventParams);
                    }
                }
                eventMap.Add("definition", definition);

                eventList.Add(eventMap);
            }

            // The resulting JSON nests each list as
            // {"methods":{"method":[...]},"properties":{"property":[...]},"events":{"event":[...]}}.
            return new JSONRPCResponse(new JSONRPCResponseMembers(methodList.ToArray(), propertyList.ToArray(), eventList.ToArray()), null, _jsonMethod.id);
        }
    }

    /// <summary>
    /// The fields are private and reach JSON only through their JsonProperty attributes.
    /// </summary>
    internal class JSONRPCResponseMembers
    {
        [JsonProperty(PropertyName = "methods")]
        private object _method;
        [JsonProperty(PropertyName = "properties")]
        private object _property;
        [JsonProperty(PropertyName = "events")]
        private object _event;

        public JSONRPCResponseMembers(object[] objMethods, object[] objProperties, object[] objEvents)
        {
            _method = new JSONRPCResponseMembersMethodArray(objMethods);
            _property = new JSONRPCResponseMembersPropertyArray(objProperties);
            _event = new JSONRPCResponseMembersEventArray(objEvents);
        }

        public class JSONRPCResponseMembersMethodArray
        {
            [JsonProperty(PropertyName = "method")]
            private object[] _method;

            public JSONRPCResponseMembersMethodArray(object[] objMethods)
            {
                _method = objMethods;
            }
        }

        public class JSONRPCResponseMembersPropertyArray
        {
            [JsonProperty(PropertyName = "property")]
            private object[] _property;

            public JSONRPCResponseMembersPropertyArray(object[] objProperties)
            {
                _property = objProperties;
            }
        }

        public class JSONRPCResponseMembersEventArray
        {
            [JsonProperty(PropertyName = "event")]
            private object[] _event;

            public JSONRPCResponseMembersEventArray(object[] objEvents)
            {
                _event = objEvents;
            }
        }
    }
}
