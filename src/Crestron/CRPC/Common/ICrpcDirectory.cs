/*
 * The contracts that the service, its directory, the registered object wrappers, the event store,
 * the commands and the transports hold to. CrpcService, CrpcDirectory, CrpcClientService,
 * CrpcObject, CrpcEvents, the CrpcCommand* classes and the transport layers implement them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Crestron.CRPC.Common
{
	/// <summary>
	/// A directory of objects that remote clients may call, with its identity and settings.
	/// </summary>
	public interface ICrpcDirectory
	{
		string Version { get; }
		string Name { get; }
		Guid Id { get; }
		int MaxPacketSize { get; }
		IEnumerable<Encoding> Encodings { get; }
		ICrpcEvents Events { get; }
		IEnumerable<IConnectionInfo> AlternateConnections { get; }
		IEnumerable<ICrpcObject> Objects { get; }
		int ObjectCount { get; }

		ICrpcObject GetProxy(string name);
		T GetObject<T>(string name) where T : class;
		IEnumerable<T> GetObjects<T>() where T : class;
		void RegisterObject<T>(string name, T instance) where T : class;
		void RegisterChildObject<T>(string name, string parentName, T instance) where T : class;
		void Unregister(string name);
		void Unregister<T>(T instance) where T : class;
		void RegisterEvent(string objectName, IClientTransportLayer transport, string eventName, string handle);
		void DeregisterEvent(string objectName, IClientTransportLayer transport, string eventName, string handle);
	}

	/// <summary>
	/// The process-wide service: a directory that also knows its server transports and the client
	/// directories registered with it.
	/// </summary>
	public interface ICrpcService : ICrpcDirectory
	{
		IEnumerable<IServerTransportLayer> ServerTransports { get; }
		void AddClient(ICrpcDirectory client);
	}

	/// <summary>
	/// A client's view of a directory, with the server transport it owns.
	/// </summary>
	public interface ICrpcClientService : ICrpcDirectory, IDisposable
	{
		IServerTransportLayer Transport { get; }
	}

	/// <summary>
	/// One registered instance and the members it exposes.
	/// </summary>
	public interface ICrpcObject
	{
		string Name { get; }
		string Version { get; }
		Guid Id { get; }
		bool IsSystemObject { get; }
		object Instance { get; }
		Dictionary<string, MethodInfo> Methods { get; }
		Dictionary<string, EventInfo> Events { get; }
		Dictionary<string, PropertyInfo> Properties { get; }
		Dictionary<string, IParameterCastCollection> CastableParameters { get; }
		IEnumerable<string> Interfaces { get; }
		IEnumerable<string> Categories { get; }
		IEnumerable<string> Children { get; }

		bool AddChild(string childName);
	}

	/// <summary>
	/// The clients' subscriptions to the events of registered objects.
	/// </summary>
	public interface ICrpcEvents
	{
		void RegisterEvent(IClientTransportLayer transport, string eventName, string handle, EventInfo ei, ICrpcObject crpcObj, Type paramType);
		void UnregisterEvent(IServerTransportLayer serverTrans);
		void UnregisterEvent(IClientTransportLayer clientTrans, string eventName, string handle, ICrpcObject obj);
		void UnregisterEvent(IClientTransportLayer clientTrans);
		void UnregisterEvent(ICrpcObject obj);
	}

	/// <summary>
	/// One request turned into an action: its parameters are checked, then it runs and gives the
	/// reply.
	/// </summary>
	internal interface ICrpcCommand
	{
		void CheckParameters();
		JSONRPCResponse Execute();
	}

	/// <summary>
	/// Turns the JSON values of a method's parameters into the types the method declares.
	/// </summary>
	public interface IParameterCastCollection
	{
		bool IsCastNecessary { get; }
		IEnumerable<IParameterCaster> ParameterCasters { get; }
		void PerformCasts(Dictionary<string, object> paramDictionary);
	}

	public interface IParameterCaster
	{
		string ParameterName { get; }
		int ParameterIndex { get; }
		object PerformCast(object src);
	}
}
