/*
 * Represents one client endpoint: it holds connection settings, a per-client name filter and event
 * hooks, and can push bytes to the client over TCP. The type, ip and port constructor stores the
 * address as strings in ConnectionParameters. Send reads those strings back, opens a socket
 * through ConnectSocket and writes the buffer. The filter is a list of lowercased names that
 * decides which names the client accepts, and an empty list accepts every name. Connected, closed
 * and received handlers are collected through explicit event accessors into private delegate
 * fields.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Newtonsoft.Json;

using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    /// <summary>
    /// Base class for all client side transport layers.
    /// A transport that extends this class must be registered with the 
    /// service.
    /// </summary>
	public class ClientTransportLayer : IClientTransportLayer, IConnectionInfo
	{
		/// <summary>
		/// Set only by the single-argument constructor and exposed as Name. The three-argument
		/// constructor leaves it null.
		/// </summary>
		private string _transportlayertype;
        /// <summary>
        /// Set only by the three-argument constructor. Send chooses its path by this value, so a
        /// layer built with the single-argument constructor has a null Type.
        /// </summary>
        private string _type;
        /// <summary>
        /// Holds the keys "ip" and "port" as strings. It is null unless the three-argument
        /// constructor ran.
        /// </summary>
        private Dictionary<string, string> _connectionParameters;

		private bool _isconnected = false;

		private readonly Encoding _encoding;
		private Action<IClientTransportLayer> _connectedEvent; // event is invoked after a client is connected
		private Action<IClientTransportLayer> _disconnectedEvent;  // event is invoked after a client connection is closed
		private event ReceivedEvent _receivedEvent;  // event is invoked when data is received from a client
		
		private IConnectionInfo _server = null;
        /// <summary>
        /// AddFilter stores entries here lowercased and without duplicates.
        /// </summary>
        private readonly List<string> _filter = new List<string>();

        public string Type { get { return _type; } }
        public Dictionary<string, string> ConnectionParameters { get { return _connectionParameters; } }

        public Encoding Encoding { get { return _encoding; } }

		public IConnectionInfo Server { get { return _server; } }

        public string Name { get { return _transportlayertype; } }

        #region IClientTransportLayer Members

        /// <summary>
        /// Event that is invoked when a client is connected
        /// </summary>
        public event Action<IClientTransportLayer> ConnectedEvent
		{
			add { _connectedEvent += value; }
			remove { _connectedEvent -= value; }
		}

        /// <summary>
        /// Event that is invoked when a client is disconnected
        /// </summary>
        public event Action<IClientTransportLayer> ClosedEvent
		{
			add {	_disconnectedEvent += value; }
			remove { _disconnectedEvent -= value; }
		}


		/// <summary>
		/// Gets whether there is an active connection
		/// </summary>
		public bool IsConnected { get { return _isconnected; } }
        /// <summary>
        /// Event that is invoked when data is received from client
        /// </summary>
        public event ReceivedEvent ReceivedEvent
		{
			add { _receivedEvent += value; }
			remove { _receivedEvent -= value; }
		}

		#endregion
		
		/// <summary>
		/// Leaves Type and ConnectionParameters null, so Send returns without sending anything for
		/// a layer built this way.
		/// </summary>
		public ClientTransportLayer(string Type)
		{
            _transportlayertype = Type;
			_encoding = Encoding.UTF8;
		}

		/// <summary>
		/// The port is kept as its decimal string and parsed back by Send, so 8080 is stored as
		/// "8080" and read back as 8080.
		/// </summary>
		public ClientTransportLayer(string type, string ipaddr, int port)
		{
			_type = type;
			_encoding = Encoding.UTF8;
            _connectionParameters = new Dictionary<string, string>();
            _connectionParameters.Add("ip", ipaddr);
            _connectionParameters.Add("port", port.ToString());
		}

		public void Send(byte[] data)
		{
			// Only the "TCP" type sends anything. Any other value, including null, matches no case
			// and Send returns without sending.
			switch(Type)
			{
				case "TCP":
                {
                    Socket s;
                    // Each call resolves the host and opens a new connection, which it closes
                    // again once the buffer is sent. The socket is not kept in a field between sends.
                    s = ConnectSocket(_connectionParameters["ip"], int.Parse(_connectionParameters["port"]));
                    if(s == null)
					{
						// ConnectSocket returns null when no resolved address gives a connected
						// socket, and that null is turned into a SocketException here.
						throw new SocketException();
					}
					// Sends the buffer in one call and adds no framing or length prefix.
					using (s)
						s.Send(data, data.Length, SocketFlags.None);
					break;
				}
			}
		}

		#region Filters

        /// <summary>
        /// The connection filter
        /// </summary>
		public IEnumerable<string> Filter { get { return _filter; } }

        /// <summary>
        /// Check if the name is a valid filter
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <returns>True if valid</returns>
		public bool IsInFilter(string name)
		{
			// An empty filter accepts every name; once any entry exists, only matching names pass.
			// Example: with an empty filter, IsInFilter("Lamp") is true; with the filter ["tv"] it
			// is false.
			return (_filter.Count == 0 || FilterContains(name));
		}

        /// <summary>
        /// Check if the name is in the filter
        /// </summary>
        /// <param name="name">The filter to check</param>
        /// <returns>True if the filter contains the name</returns>
		public bool FilterContains(string name)
		{
			foreach (string f in _filter)
			{
				// Case-insensitive comparison, so "LAMP" matches a stored "lamp". A null name
				// throws here when the filter is not empty.
				if (name.Equals(f, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}
			return false;
		}

        /// <summary>
        /// Adds a filter to the filter list
        /// </summary>
        /// <param name="name">The filter to add</param>
		public void AddFilter(string name)
		{
			// Lowercasing before the Contains check removes duplicates regardless of case: adding
			// "Lamp" and then "LAMP" leaves one entry, "lamp".
			string newFilter = name.ToLower();
			if (!_filter.Contains(newFilter))
				_filter.Add(newFilter);
		}

        /// <summary>
        /// Removes a filter from the filter list
        /// </summary>
        /// <param name="name">The name to remove</param>
        public void RemoveFilter(string name)
        {
            // Lowercased to match the form AddFilter stored. Removing a name that is not in the
            // list does nothing.
            string removeFilter = name.ToLower();
            _filter.Remove(removeFilter);
        }

		#endregion

		private static Socket ConnectSocket(string server, int port)
		{
			Socket s = null;
			IPHostEntry hostEntry = null;

			// Get host related information.
			hostEntry = Dns.GetHostEntry(server);

			// Loop through the AddressList to obtain the supported AddressFamily. This is to avoid
			// an exception that occurs when the host IP Address is not compatible with the address family
			// (typical in the IPv6 case).
			foreach(IPAddress address in hostEntry.AddressList)
			{
				// Addresses are tried in the order DNS returns them, and the first one that ends
				// up connected is used; later addresses are not tried.
				IPEndPoint ipe = new IPEndPoint(address, port);
				Socket tempSocket =	new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				tempSocket.Connect(ipe);

				if(tempSocket.Connected)
				{
					s = tempSocket;
					break;
				}
			}
			// Null when the address list was empty or no attempt left a connected socket.
			return s;
		}
	}
	
	
}
