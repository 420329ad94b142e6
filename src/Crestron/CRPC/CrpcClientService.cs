/*
 * Presents a directory of registered objects as a client service. Every identity, object,
 * registration and event member forwards to the ICrpcDirectory handed to Initialize, and the class
 * adds only a server transport that it creates itself. Initialize must be called after
 * construction and before any other member, since until then the directory and transport fields
 * are null.
 */
using System;
using System.Collections.Generic;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	/// <summary>
	/// Represents a proxy for a remote service that a client service can talk to.
	/// </summary>
	public class CrpcClientService : ICrpcClientService
	{
		/// <summary>
		/// Set only by Initialize. All state queries and registrations are answered by this
		/// directory, so two services initialized with the same directory share their objects and
		/// events.
		/// </summary>
		private ICrpcDirectory _directory;
		private ServerTransportLayer _servertransportlayer;

		/// <summary>
		/// The version of this service.
		/// </summary>
		public string Version
		{
			// Identity values such as Version, Name and Id come from the directory, so they
			// describe whatever that directory was initialized with.
			get { return _directory.Version; }
		}

		/// <summary>
		/// The name of this service.
		/// </summary>
		public string Name
		{
			get { return _directory.Name; }
		}

		/// <summary>
		/// The unique id of this service.
		/// </summary>
		public Guid Id
		{
			get { return _directory.Id; }
		}

		/// <summary>
		/// The maximum packet size supported by the service.
		/// </summary>

		public int MaxPacketSize
		{
			get { return _directory.MaxPacketSize; }
		}

		/// <summary>
		/// Gets a collection of supported encodings.
		/// </summary>
		public IEnumerable<System.Text.Encoding> Encodings
		{
			get { return _directory.Encodings; }
		}

		/// <summary>
		/// Returns the collection of alternate connections supported by this service.
		/// </summary>
		public IEnumerable<IConnectionInfo> AlternateConnections
		{
			get { return (_directory.AlternateConnections); }
		}

		/// <summary>
		/// Gets the objects registered with the service.
		/// </summary>
		public IEnumerable<ICrpcObject> Objects
		{
			get { return _directory.Objects; }
		}

		/// <summary>
		/// Gets the count of 'registered' child objects.
		/// </summary>
		public int ObjectCount
		{
			get { return _directory.ObjectCount; }
		}

		/// <summary>
		/// Queries the service for an existing object
		/// </summary>
		/// <param name="name">The name of this object. This will be the name used to retrieve the object in the future</param>
		/// <returns></returns>
		public ICrpcObject GetProxy(string name)
		{
			// Whatever the directory returns for an unknown name is passed through unchanged;
			// CrpcUtility.GetProxyObject is the caller that turns a null result into an
			// InvalidParams error.
			return _directory.GetProxy(name);
		}

		/// <summary>
		/// Provides method to register and deregister events provided by objects
		/// </summary>
		public ICrpcEvents Events
		{
			get { return _directory.Events; }
		}

		/// <summary>
		/// Represents the object of specified name and type. A remote service cannot see local objects, and can, therefore, implement its
		/// own similarly-named object that is a different type (or different implementation). The method returns the local object if types
		/// match, otherwise this returns a remote proxy for a remote object.
		/// </summary>
		/// <typeparam name="T">The Type of the object.</typeparam>
		/// <param name="name">The name of the object on the remote end</param>
		/// <returns>An object of Type T, which might be a remote proxy or might be a Type defined loally.</returns>
		public T GetObject<T>(string name) where T : class
		{
			return _directory.GetObject<T>(name);
		}

		/// <summary>
		/// Gets the objects registered with the service of a given interface or type.
		/// </summary>
		/// <typeparam name="T">The interface or type of object to fetch registered objects.</typeparam>
		public IEnumerable<T> GetObjects<T>() where T : class
		{
			return _directory.GetObjects<T>();
		}

		/// <summary>
		/// Registers a local object with this service.
		/// </summary>
		/// <typeparam name="T">The Type of the object to be registered</typeparam>
		/// <param name="name">The name object to be is to be registered</param>
		/// <param name="instance">The object instance that is to be registered</param>
		public void RegisterObject<T>(string name, T instance) where T : class
		{
			_directory.RegisterObject<T>(name, instance);
		}

		/// <summary>
		/// Registers a local child object with this service
		/// </summary>
		/// <typeparam name="T">The Type of the object to be registered</typeparam>
		/// <param name="name">The name object to be is to be registered</param>
		/// <param name="parentName">The parent object name to associate with the child object</param>
		/// <param name="instance">The object instance that is to be registered</param>
		public void RegisterChildObject<T>(string name, string parentName, T instance) where T : class
		{
			_directory.RegisterChildObject<T>(name, parentName, instance);
		}

		/// <summary>
		/// Unregisters a registered object
		/// </summary>
		/// <param name="name">the registered object to be unregistered</param>
		public void Unregister(string name)
		{
			_directory.Unregister(name);
		}

		/// <summary>
		/// Removes a registration by its instance rather than by its name, forwarding to the
		/// directory's matching overload.
		/// </summary>
		public void Unregister<T>(T instance) where T : class
		{
			_directory.Unregister<T>(instance);
		}

		/// <summary>
		/// Forwards the subscription, identified by object name, event name, client transport and
		/// handle, to the directory.
		/// </summary>
		public void RegisterEvent(string objectName, IClientTransportLayer transport, string eventName, string handle)
		{
			_directory.RegisterEvent(objectName, transport, eventName, handle);
		}

		public void DeregisterEvent(string objectName, IClientTransportLayer transport, string eventName, string handle)
		{
			_directory.DeregisterEvent(objectName, transport, eventName, handle);
		}

		/// <summary>
		/// Releases nothing: neither the directory nor the transport created in Initialize is
		/// disposed here.
		/// </summary>
		public void Dispose() {}

		public IServerTransportLayer Transport 
		{ 
			get { return _servertransportlayer; }
		}

		/// <summary>
		/// Leaves the service unusable until Initialize supplies the directory.
		/// </summary>
		public CrpcClientService() {}

		/// <summary>
		/// Calling Initialize again replaces the directory and creates a fresh transport; this
		/// class drops the previous transport without disposing it.
		/// </summary>
		public void Initialize(ICrpcDirectory directory)
		{
			_directory = directory;
			// Each service owns a transport of its own, created here rather than taken from the
			// directory.
			_servertransportlayer = new ServerTransportLayer();
			_servertransportlayer.Initialize("");
		}
	}
}
