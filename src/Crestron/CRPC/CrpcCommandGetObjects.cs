/*
 * Answers the get-objects JSON-RPC request by walking the service's objects. It drops system
 * objects and any name the requesting transport filters out, and turns each remaining one into a
 * dictionary via CrpcUtility.BuildGetObjectsDictionary. The results are nested so they serialize
 * as {"objects":{"object":[...]}}, and the response carries the request's id. The command takes no
 * parameters, so CheckParameters does nothing and Execute can run straight after construction.
 */
using System.Collections.Generic;
using Crestron.CRPC.Common;
using Newtonsoft.Json;

namespace Crestron.CRPC
{
    /// <summary>
    /// System Level command that retrieves currently known objects from the system
    /// </summary>
    internal class CrpcCommandGetObjects : ICrpcCommand
    {
        #region Fields

        private readonly ICrpcService _crpcService;
        private readonly JSONRPCMethod _jsonMethod;
        private readonly IClientTransportLayer _transport;

        #endregion

        #region Properties

        public string Method { get; private set; }

        #endregion

        #region Constructors and Destructors

        public CrpcCommandGetObjects(ICrpcService service, JSONRPCMethod jsonMethod, IClientTransportLayer transport)
        {
            _transport = transport;
            _crpcService = service;
            _jsonMethod = jsonMethod;

            Method = jsonMethod.method;
        }

        #endregion

        #region Public methods

        public void CheckParameters()
        {
            return;
        }

        public JSONRPCResponse Execute()
        {
            var objCount = _crpcService.ObjectCount;
            // ObjectCount only presizes the list; skipped system and filtered objects can make the
            // final array shorter.
            var objList = new List<object>(objCount);

            // Get list of all CrpcObject
            foreach (ICrpcObject o in _crpcService.Objects)
            {
                // Skip system objects
                if (o.IsSystemObject)
                    continue;

                
                // The filter is checked on the requesting transport by object name.
                var objName = o.Name;

                // check for filter. Will return default true if no filter
                if (!_transport.IsInFilter(objName)) continue;

                // Build a JSON compatible dictionary for each object
                var objDict = CrpcUtility.BuildGetObjectsDictionary(o);

                objList.Add(objDict);
            }

            // The id is copied from the request so the caller can pair this reply with its call.
            return new JSONRPCResponse(new JSONRPCResponseObjects(objList.ToArray()), null, _jsonMethod.id);
        }

        #endregion
    }

    /// <summary>
    /// Gives the result its outer objects key; the nested class adds the inner object key around
    /// the array. Json.NET serializes these private fields because they carry JsonProperty.
    /// </summary>
    internal class JSONRPCResponseObjects
    {
        #region Fields

        [JsonProperty(PropertyName = "objects")] private object objects;

        #endregion

        #region Constructors and Destructors

        public JSONRPCResponseObjects(object[] obj)
        {
            objects = new JSONRPCResponseObjectArray(obj);
        }

        #endregion

        #region Nested type: JSONRPCResponseObjectArray

        public class JSONRPCResponseObjectArray
        {
            #region Fields

            [JsonProperty(PropertyName = "object")] private object[] objects;

            #endregion

            #region Constructors and Destructors

            public JSONRPCResponseObjectArray(object[] obj)
            {
                objects = obj;
            }

            #endregion
        }

        #endregion
    }
}
