/*
 * The contracts of the transports that carry requests in and replies and events out. A server
 * transport raises ReceivedEvent for each request that one of its clients sends, and ClosedEvent
 * when a client goes away; CrpcService.Add hooks both. Each transport filters the object names
 * it passes on, and an empty filter passes every name.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Crestron.CRPC.Common
{
	/// <summary>
	/// Raised with the client that sent the data and the bytes it sent.
	/// </summary>
	public delegate void ReceivedEvent(IClientTransportLayer clientTrans, byte[] data);

	/// <summary>
	/// How a transport is reached: its type and its parameters, such as ip and port.
	/// </summary>
	public interface IConnectionInfo
	{
		string Type { get; }
		Dictionary<string, string> ConnectionParameters { get; }
	}

	public interface IClientTransportLayer
	{
		Encoding Encoding { get; }
		void Send(byte[] data);
		bool IsInFilter(string name);
		bool FilterContains(string name);
		void AddFilter(string name);
		void RemoveFilter(string name);
	}

	public interface IServerTransportLayer : IConnectionInfo
	{
		IEnumerable<IClientTransportLayer> Clients { get; }
		event Action<IClientTransportLayer> ClosedEvent;
		event ReceivedEvent ReceivedEvent;
		bool FilterContains(string name);
		void AddFilter(string name);
	}
}
