/*
 * Keeps a lock-guarded map from name to wrapped callable object, plus a per-type cache of
 * descriptors built by reflection. Initialize must run first: it stores the identity values the
 * getters report and registers the built-in service object as a system object. Public and system
 * registration differ only in the name-prefix rule and in whether the service object announces the
 * addition; both go through RegisterObjectInternal, which checks the attribute, reuses or builds
 * the descriptor and adds the wrapper. Removal first drops every event subscription for the
 * object, then deletes the entry, then announces the removal for non-system objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	public class CrpcDirectory : ICrpcDirectory, IDisposable
	{
		#region Constants
		private const int MAX_PACKET_SIZE = 65536;
		/// <summary>
		/// Names starting with this prefix (compared case-sensitively) are allowed only for system
		/// objects; the service object's name begins with it.
		/// </summary>
		private const string RESERVED_OBJECT_NAME_PREFIX = "_Crpc";
		#endregion

		#region Private Members

		private string _version;
		private string _name;
		private Guid _guid;
		private int _maxpacketsize;

		/// <summary>
		/// Keyed by registered name; every entry is added through RegisterObjectInternal as a
		/// CrpcObject, and all access goes through _syncObjects.
		/// </summary>
		private readonly Dictionary<string, ICrpcObject> _objects = new Dictionary<string, ICrpcObject>();
		private readonly XLockObject _syncObjects = new XLockObject();

		/// <summary>
		/// One descriptor per concrete runtime type, shared by every instance of that type
		/// registered later; guarded by its own lock, separate from the object map.
		/// </summary>
		private readonly Dictionary<Type, CrpcDescriptor> _objectDescriptor = new Dictionary<Type,CrpcDescriptor>();
		private readonly XLockObject _syncDescriptor = new XLockObject();

		internal readonly CrpcServiceObject _crpcServiceObject = new CrpcServiceObject();
		private readonly ICrpcEvents _events = new CrpcEvents();

        /// <summary>
        /// Only names handled by the switch in Encodings produce an encoding; any other entry is
        /// skipped silently.
        /// </summary>
        private string[] _encodingType = { "UTF-8" };

		#endregion

		#region Constructor/Destructor

		public CrpcDirectory()
		{ 
		}

		/// <summary>
		/// Must be called once before registering anything: a second call throws because the
		/// service object name is already taken.
		/// </summary>
		public void Initialize(string Name, string version, Guid ID, int MaxPacketSize)
		{
			_name = Name;
			_version = version;
			_guid = ID;
			_maxpacketsize = MaxPacketSize;

			// Register this object with the ICrpcDirectory service.
			RegisterSystemObject<CrpcServiceObject>(CrpcConstants.CrpcServiceConstants.CRPC_SERVICE_OBJECT_NAME, _crpcServiceObject);
		}

		#endregion




		public string Version
		{
			get { return _version; }
		}

		public string Name
		{
			get { return _name; }
		}

		public Guid Id
		{
			get { return _guid; }
		}

		public int MaxPacketSize
		{
			get { return _maxpacketsize; }
		}

		public ICrpcEvents Events
		{
			get { return _events; }
		}

		/// <summary>
		/// Lazy iterator: each enumeration creates fresh UTF8Encoding instances, one per matching
		/// entry, so with the default list a caller gets exactly one.
		/// </summary>
		public IEnumerable<Encoding> Encodings
		{
			get
			{
				foreach (String encType in _encodingType)
				{
					switch (encType)
					{
						case "UTF-8":
							yield return new UTF8Encoding();
							break;

					}
				}

			}
		}

        /// <summary>
        /// Returns null rather than an empty sequence, so callers must test for null before
        /// enumerating.
        /// </summary>
        public IEnumerable<IConnectionInfo> AlternateConnections
        {
            get
            {
                return null;
            }
        }

		public int ObjectCount
		{
			get
			{
				using (var sync = new XLock(_syncObjects))
				{
					return _objects.Count;
				}
			}
		}

		/// <summary>
		/// The lock is taken when enumeration starts and held until the caller finishes or disposes
		/// the enumerator; the map must not change meanwhile, which is why Unregister&lt;T&gt;
		/// collects names first and removes them after its loop.
		/// </summary>
		public IEnumerable<ICrpcObject> Objects
		{
			get
			{
				using (var sync = new XLock(_syncObjects))
				{
					foreach (ICrpcObject obj in _objects.Values)
					{
						yield return obj;
					}
				}
			}
		}



		/// <summary>
		/// Returns the registered wrapper, or null when no object has that name.
		/// </summary>
		public ICrpcObject GetProxy(string name)
		{
			ICrpcObject objRef;

			using (var sync = new XLock(this._syncObjects))
			{
				if (_objects.TryGetValue(name, out objRef))
				{
					return objRef;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Unlike GetProxy, a missing name throws KeyNotFoundException; a registered object whose
		/// instance is not a T yields null.
		/// </summary>
		public T GetObject<T>(string name) where T : class
		{
			using (var sync = new XLock(_syncObjects))
			{
				return _objects[name].Instance as T;
			}
		}

		/// <summary>
		/// Yields only entries whose exact runtime type is T; derived types do not match. Like
		/// Objects, it holds the lock for the whole enumeration.
		/// </summary>
		public IEnumerable<T> GetObjects<T>() where T : class
		{
            using (var sync = new XLock(_syncObjects))
            {
				foreach (CrpcObject obj in _objects.Values)
				{
					if (obj.Instance.GetType() == typeof(T))
					{
						yield return obj.Instance as T;
					}
				}
			}
		}

		/// <summary>
		/// Names with the reserved prefix are rejected, and the object is registered as non-system,
		/// so an add event is raised.
		/// </summary>
		public void RegisterObject<T>(String name, T instance) where T : class
		{
			if (name.StartsWith(RESERVED_OBJECT_NAME_PREFIX))
				throw new Exception(String.Format("An object name cannot start with the reserved prefix: {0}", RESERVED_OBJECT_NAME_PREFIX));

			RegisterObjectInternal(name, instance, false);
		}

		/// <summary>
		/// The child is registered first, including its add event, and only then attached to the
		/// named parent through AddChild; a missing parent throws.
		/// </summary>
		public void RegisterChildObject<T>(String name, String parentName, T instance) where T : class
		{
			RegisterObject<T>(name, instance);
			var parent = GetProxy(parentName);
			if (parent != null)
			{
				parent.AddChild(name);
			}
			else
			{
				throw new Exception(string.Format("The parent object {0} does not exist", parentName));
			}
			
		}

		/// <summary>
		/// IsSystemObject is read before removal, and the removed event gets the wrapper after it
		/// has left the map; an unknown name does nothing.
		/// </summary>
		public void Unregister(string name)
		{
			var obj = GetProxy(name);
			if (obj != null)
			{
				var isSystemObject = obj.IsSystemObject;
				RemoveObject(name);
                if (!isSystemObject) _crpcServiceObject.RaiseObjectDirectoryRemovedEvent(obj);
			}
		}

		/// <summary>
		/// Matches by reference, so one instance registered under several names is removed under
		/// all of them. Names are gathered first and removed in a second loop, after the Objects
		/// enumeration and its lock are finished.
		/// </summary>
		public void Unregister<T>(T instance) where T : class
		{
			var keysToremove = new List<string>();
			foreach(ICrpcObject objRef in Objects)
			{
				if (objRef.Instance == instance)
				{
					keysToremove.Add(objRef.Name);
				}
			}

			foreach(string key in keysToremove)
			{
				var obj = GetProxy(key);
				if (obj != null)
				{
					var isSystemObject = obj.IsSystemObject;
					RemoveObject(key);
					if (!isSystemObject) _crpcServiceObject.RaiseObjectDirectoryRemovedEvent(obj);
				}
			}
		}

		public void RegisterEvent(string objectName, IClientTransportLayer transport, string eventName, string handle)
		{
			var obj = GetProxy(objectName);
			if (obj == null)
				throw new Exception("The requested object was not found");

			EventInfo eventInfo;
			// The event must exist on the object and its delegate's Invoke must take exactly two
			// parameters; the second one's type goes to the events store. For example, an
			// EventHandler<TArgs> event has Invoke(object, TArgs), so TArgs is passed.
			if (obj.Events.TryGetValue(eventName, out eventInfo))
			{
				var eventHandlerType = eventInfo.EventHandlerType;
				var method = eventHandlerType.GetMethod("Invoke");
				var parameters = method.GetParameters();
				if (parameters.Length == 2)
				{
					var eventArgsType = parameters[1].ParameterType;

					_events.RegisterEvent(transport, eventName, handle, eventInfo, obj, eventArgsType);
				}
				else
				{
					throw new Exception(String.Format("Number of parameters during event registration is invalid: {0}", eventName));
				}
			}
			else
			{
				throw new Exception(String.Format("RegisterEvent: Event {0} not found for object {1}", eventName, objectName));
			}
		}

		/// <summary>
		/// Unlike registration, the event name is not checked here; only the object must exist.
		/// </summary>
		public void DeregisterEvent(string objectName, IClientTransportLayer transport, string eventName, string handle)
		{
			var obj = GetProxy(objectName);
			if (obj == null)
				throw new Exception("The requested object was not found");

			_events.UnregisterEvent(transport, eventName, handle, obj);
		}

		public void Dispose()
		{
		}

        /// <summary>
        /// Mirror of RegisterObject: the name must start with the reserved prefix, and no add event
        /// is raised for system objects.
        /// </summary>
        private void RegisterSystemObject<T>(string name, T instance) where T : class
        {
            if (!name.StartsWith(RESERVED_OBJECT_NAME_PREFIX))
                throw new Exception(String.Format("A system object must start with the reserved prefix: {0}", RESERVED_OBJECT_NAME_PREFIX));

            RegisterObjectInternal(name, instance, true);
        }

		private void RegisterObjectInternal(String name, object instance, bool isSystemObject)
		{
			// Duplicate names are rejected before any reflection work is done.
			if (ObjectExists(name))
				throw new Exception("An object with the same name already exists");

			var type = instance.GetType();

			// If the object doesn't implement a CrpcObjectAttribute, it cannot be used by CRPC
			var attrs = type.GetCustomAttributes(typeof (CrpcObjectAttribute), false);
			// The attribute is looked up with inherit set to false, so it must sit on the
			// instance's own class; one on a base class does not count.
			if (attrs == null || attrs.Length == 0)
			{
				throw new NotImplementedException("The object does not implement a CrpcObjectAttribute.");
			}

			// check if we've parsed this object type yet and retrieve a previously 
			// cached callable descriptor
			CrpcDescriptor descriptor;
			using (var sync = new XLock(_syncDescriptor))
			{
				// The descriptor is built from the first instance seen of a type and reused for
				// all later instances of it, even under other names.
				if (!_objectDescriptor.TryGetValue(type, out descriptor))
				{
					descriptor = new CrpcDescriptor(instance);
					_objectDescriptor.Add(type, descriptor);
				}
			}

			// add the object to the directory
			var objRef = new CrpcObject();
			objRef.Initialize(name, instance, descriptor, isSystemObject);
			AddToDirectory(name, objRef);

			// raise the event that this object has been added to the directory
			if (!isSystemObject) _crpcServiceObject.RaiseObjectDirectoryAddEvent(objRef);
		}

		private bool ObjectExists(string key)
		{
			using (var sync = new XLock(_syncObjects))
			{
				return _objects.ContainsKey(key);
			}
		}

		private void AddToDirectory(String key, ICrpcObject obj)
		{
			using (var sync = new XLock(_syncObjects))
			{
				_objects.Add(key, obj);
			}
		}

		/// <summary>
		/// The object's event subscriptions are dropped before the entry leaves the map; returns
		/// false when the name is not registered, otherwise the result of Dictionary.Remove.
		/// </summary>
		private bool RemoveObject(string key)
		{
			var obj = GetProxy(key);
			if (obj != null)
			{
				_events.UnregisterEvent(obj);

				using (var sync = new XLock(_syncObjects))
				{
					return _objects.Remove(key);
				}
			}
			return false;
		}

	}
}
