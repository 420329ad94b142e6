/*
 * Wraps one registered instance for remote access, pairing it with a CrpcDescriptor built
 * elsewhere and recording the names it is known by. Initialize must run before any other member is
 * used: it assigns a fresh Guid, stores the instance and descriptor, and fills the interface and
 * category name lists from attributes on the instance's runtime type. Methods, Events, Properties
 * and CastableParameters pass straight through to the descriptor, while children are kept as a set
 * of names. Each name list has its own sync object, which guards both the writes in Initialize or
 * AddChild and the reads in the enumerating properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public class CrpcObject : ICrpcObject
    {
        private string _name;
        private Guid _guid;
        private Type _type;
        private Type _instanceType;
        private object _instance;

        private CrpcDescriptor _descriptor;
        private readonly List<string> _interfaces = new List<string>();
        private readonly XLockObject _syncInterfaces = new XLockObject();
        private readonly List<string> _categories = new List<string>();
        private readonly XLockObject _syncCategories = new XLockObject();
        private readonly Dictionary<string, Object> _children = new Dictionary<string, object>();
        private readonly XLockObject _syncChildren = new XLockObject();

        private string _version = "1.0";

        private bool _isSystemObject = false;

        public CrpcObject()
        {
        }

        /// <summary>
        /// A null instance throws on GetType after the Guid, name and system flag are set but
        /// before the instance and descriptor are stored. Each call assigns a new Guid, so Id
        /// changes if Initialize runs again.
        /// </summary>
        public void Initialize(string Name, object instance, CrpcDescriptor descriptor, bool isSystemObject)
        {
            _guid = Guid.NewGuid();
            _name = Name;
            _isSystemObject = isSystemObject;
            _type = instance.GetType();
            _instance = instance;
            _instanceType = _instance.GetType();
            _descriptor = descriptor;

            // Add Interfaces
            var iface = _instanceType.GetInterfaces();
            using (var l = new XLock(_syncInterfaces))
            {
                foreach (var ty in iface)
                {
                    var attrs = ty.GetCustomAttributes(typeof(CrpcInterfaceAttribute), true);

                    // Interfaces without a CrpcInterfaceAttribute, searched with inherit true, are
                    // not exposed. For one that has it, a null or empty Name falls back to the
                    // interface's own type name, so an unnamed attribute on IFoo lists as IFoo.
                    if (attrs == null || attrs.Length <= 0) continue;
                    // Look for a name claim
                    if (String.IsNullOrEmpty(((CrpcInterfaceAttribute) attrs[0]).Name))
                        _interfaces.Add(ty.Name);
                    else
                        _interfaces.Add(((CrpcInterfaceAttribute) attrs[0]).Name);
                }
            }

            // Add categories
            var categories = _instanceType.GetCustomAttributes(typeof(CrpcCategoryAttribute), false);
            // Categories are read from the instance type itself only (inherit false), and unnamed
            // category attributes are dropped rather than given a default name.
            using (var l = new XLock(_syncCategories))
            {

                foreach (var cat in categories)
                {
                    var ccat = (CrpcCategoryAttribute) cat;
                    if (string.IsNullOrEmpty(ccat.Name)) continue;
                    _categories.Add(ccat.Name);
                }
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Version
        {
            get { return _version; }
        }

        public Guid Id
        {
            get { return _guid; }
        }

        public bool IsSystemObject
        {
            get { return _isSystemObject; }
        }

        public object Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// These pass-throughs dereference _descriptor, so they throw NullReferenceException if
        /// Initialize has not run.
        /// </summary>
        public Dictionary<string, MethodInfo> Methods
        {
            get { return _descriptor.Methods; }
        }

        public Dictionary<string, EventInfo> Events
        {
            get { return _descriptor.Events;  }
        }

        public Dictionary<string, PropertyInfo> Properties
        {
            get { return _descriptor.Properties;  }
        }

        public Dictionary<string, IParameterCastCollection> CastableParameters
        {
            get { return _descriptor.CastableParameters; }
        }

        /// <summary>
        /// Children are stored as keys only, with a null value. A name already present returns
        /// false and leaves the set unchanged, so callers can detect duplicates.
        /// </summary>
        public bool AddChild(string childName)
        {
            using (new XLock(_syncChildren))
            {
                if (_children.ContainsKey(childName)) return false;
                _children.Add(childName, null);
                return true;
            }
        }

        // needed for exposing member variables
        public IEnumerable<string> Interfaces
        {
            get
            {
                // Because this getter is an iterator, the XLock scope opens on the first MoveNext
                // and closes only when the loop ends or the enumerator is disposed, so it stays
                // open between items while a caller iterates.
                using (var l = new XLock(_syncInterfaces))
                {
                    foreach (var i in _interfaces)
                        yield return i;
                }
            }
        }

        public IEnumerable<string> Categories
        {
            get
            {
                using (var l = new XLock(_syncCategories))
                {
                    foreach (var c in _categories)
                        yield return c;
                }
            }
        }

        public IEnumerable<string> Children
        {
            get
            {
                using (var l = new XLock(_syncChildren))
                {
                    foreach (var c in _children.Keys)
                        yield return c;
                }
            }
        }

    }

}
