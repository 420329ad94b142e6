/*
 * Reflects once over an instance's runtime type and builds name-keyed maps of the public methods,
 * events and properties carrying CrpcMemberAttribute, plus a per-method collection of parameter
 * casters. The constructor does all the work, so the maps are complete as soon as it returns and
 * the accessors only hand them out. Exposed names come from the attribute's Name, or from the
 * member's own name when that is empty. The casters at the end of the file turn integer values,
 * which they expect as boxed long, into uint, ulong or byte, raising JSON-RPC error -32602
 * (invalid params) for null or out-of-range input.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public class CrpcDescriptor
    {
        #region Accessors
        private Dictionary<string, MethodInfo> _methods = null;		// Method Map (cached)
        private Dictionary<string, IParameterCastCollection> _castableParams = null;	// Castable Parameter Map
        private Dictionary<string, EventInfo> _events = null;            // Event Map
        private Dictionary<string, PropertyInfo> _properties = null;            // Property Map

        private Type _type;                               // Backref Reflection Type

        /// <summary>
        /// Reflected Type(cache)
        /// </summary>
        public Type CrpcType
        {
            get { return _type; }
        }

        /// <summary>
        /// Map of all methods exposed with the RPC Interface
        /// </summary>
        public Dictionary<string, MethodInfo> Methods
        {
            get { return _methods; }
        }

        /// <summary>
        /// Map of all Events exposed with the RPC Interface
        /// </summary>
        public Dictionary<string, EventInfo> Events
        {
            get { return _events; }
        }

        /// <summary>
        /// Map of all Properties exposed with the RPC Interface
        /// </summary>
        public Dictionary<string, PropertyInfo> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Cast collections for the exposed methods, keyed by method name
        /// </summary>
        public Dictionary<string, IParameterCastCollection> CastableParameters
        {
            get { return _castableParams; }
        }
        #endregion

        /// <summary>
        /// Reflection constructor
        /// </summary>
        /// <param name="instance"></param>
        public CrpcDescriptor(object instance)
        {
            _castableParams = new Dictionary<string, IParameterCastCollection>();
            _methods = new Dictionary<string, MethodInfo>();
            _properties = new Dictionary<string, PropertyInfo>();
            _events = new Dictionary<string, EventInfo>();

            _type = instance.GetType();

            // Grab Methods
            var methods = _type.GetMethods();
            // GetMethods with no binding flags returns only public methods, instance and static,
            // inherited ones included.
            foreach (var mi in methods)
            {

                // Exclude Properties Get/Sets
                if (mi.IsSpecialName)
                {
                    // Property accessors are special-named get_ and set_ methods and are exposed
                    // through the property map instead. Other special names, such as event add_
                    // and remove_ accessors, still reach the attribute check.
                    if (mi.Name.StartsWith("set_") || mi.Name.StartsWith("get_")) continue;
                }

                // Look for our CrpcMemberAttribute
                var rpcattrs = mi.GetCustomAttributes(typeof(CrpcMemberAttribute), false);
                // Members without CrpcMemberAttribute are never exposed, and only the first
                // attribute instance is read for the name.
                if (rpcattrs == null || rpcattrs.Length <= 0) continue;

                // populate the name
                string mname;
                // Dictionary.Add throws ArgumentException if two marked members resolve to the
                // same exposed name, for example two overloads of Send without distinct attribute
                // names, and that aborts construction.
                if (String.IsNullOrEmpty(((CrpcMemberAttribute)rpcattrs[0]).Name))
                    mname = mi.Name;
                else
                    mname = ((CrpcMemberAttribute)rpcattrs[0]).Name;

                   // Populate the Method List
                   _methods.Add(mname, mi);

                   // Pickle the parameter details
                   var pc = GetCastableParameters(mi);
                   // The cast collection is stored under the same exposed name as the method, so a
                   // single lookup by the remote method name finds both.
                   _castableParams.Add(mname, pc);

            }

            // Grab Events
            var events = _type.GetEvents();
            // Events and properties follow the same pattern as methods, with the same name
            // fallback and the same exception on a duplicate exposed name.
            foreach (var evi in events)
            {
                // Look for our CrpcMemberAttribute
                var rpcattrs = evi.GetCustomAttributes(typeof(CrpcMemberAttribute), false);
                if (rpcattrs == null || rpcattrs.Length <= 0) continue;

                // populate the name
                string mname;
                if (String.IsNullOrEmpty(((CrpcMemberAttribute)rpcattrs[0]).Name))
                    mname = evi.Name;
                else
                    mname = ((CrpcMemberAttribute)rpcattrs[0]).Name;

                // Populate the Event List
                _events.Add(mname, evi);
            }

            // Grab Properties
            var props = _type.GetProperties();
            foreach (var pi in props)
            {
                // Look for our CrpcMemberAttribute
                var rpcattrs = pi.GetCustomAttributes(typeof(CrpcMemberAttribute), false);
                if (rpcattrs == null || rpcattrs.Length <= 0) continue;

                // populate the name
                string mname;
                if (String.IsNullOrEmpty(((CrpcMemberAttribute)rpcattrs[0]).Name))
                    mname = pi.Name;
                else
                    mname = ((CrpcMemberAttribute)rpcattrs[0]).Name;

                // Populate the Property List
                _properties.Add(mname, pi);
            }
        }

        /// <summary>
        /// Return a collection of castable parameters associated with a particular MethodInfo class.
        /// Only parameters for which the caster factory supplies a caster are included.
        /// </summary>
        /// <param name="mi"></param>
        /// <returns></returns>
        private IParameterCastCollection GetCastableParameters(MethodInfo mi)
        {
            // A method with no castable parameters gets an empty collection, never null, so every
            // exposed method has an entry.
            var pcc = new ParameterCastCollection();

            // One parameter caster possible per method parameter
            var pi = mi.GetParameters();
            // Parameters flagged Out are skipped since they carry no incoming value. Ref
            // parameters without an Out flag still get a caster.
            foreach (var p in pi)
            {
                // If this is an out parameter, don't apply a caster
                if ((p.Attributes & ParameterAttributes.Out) == ParameterAttributes.Out) continue;

                // Create or Get a caster that is applicable for just this parameter.
                var pc  = ParameterCastCollection.ParameterCasterFactory(p.ParameterType, mi.Name, p.Name, p.Position);
                // A null from the factory leaves the parameter without a caster, so the collection
                // may hold fewer entries than the method has parameters; Position keeps each
                // caster tied to its argument slot.
                if(pc != null)
                    pcc.AddCaster(pc);
            }
            return pcc;
        }
    }

    #region CrpcCastParameters

    internal class ParameterCasterUInt32 : ParameterCasterBase
    {
        public ParameterCasterUInt32(string name, int ix) : base(name, ix) { }

        public override object PerformCast(object src)
        {
            // Assert the passed value is in range (0, UInt32.MaxValue)
            if (src == null)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", ParameterName), null);

            // The unbox requires src to be a boxed long exactly; any other boxed type, such as int
            // or double, throws InvalidCastException instead of the -32602 error.
            var l = (long)src;
            
            // Example: 4294967295 passes and becomes uint.MaxValue, while 4294967296 or -1 fails
            // with -32602.
            if(l<0 || l>UInt32.MaxValue)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", ParameterName), null);

            return (uint)l;
        }
    }

    internal class ParameterCasterUInt64 : ParameterCasterBase
    {
        public ParameterCasterUInt64(string name, int ix) : base(name, ix) { }

        public override object PerformCast(object src)
        {
            if (src == null)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", ParameterName), null);

            // Same unbox requirement as the UInt32 caster: src must be a boxed long.
            var l = (long)src;

            if (l < 0)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", ParameterName), null);

            return (ulong)l;
        }
    }

    internal class ParameterCasterByte : ParameterCasterBase
    {
        public ParameterCasterByte(string name, int ix) : base(name, ix) { }

        public override object PerformCast(object src)
        {
            // Assert the passed value is in range (0, Byte.MaxValue)
            if (src == null)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", ParameterName), null);

            var l = (long)src;

            // Example: 255 becomes byte 255, while 256 or -1 fails with -32602.
            if (l < 0 || l > Byte.MaxValue)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", ParameterName), null);

            return (Byte)l;
        }
    }
    #endregion CrpcCastParameters

}
