/*
 * Holds a server-side transport's settings: its type, connection parameters, UTF-8 encoding,
 * client list and a case-insensitive name filter. Initialize must run before Clients is used,
 * because it sets the type and creates the client list. Receiving directly on the server transport
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public class ServerTransportLayer : IServerTransportLayer, IConnectionInfo
    {
        private string _transportlayertype = string.Empty;
        private Dictionary<string, string> _connectionParameters = new Dictionary<string, string>();
        private List<IClientTransportLayer> _clients;
        /// <summary>
        /// Names are stored lowercased by AddFilter.
        /// </summary>
        private readonly List<string> _filter = new List<string>();

        public string Type { get { return _type; } }

        public Dictionary<string, string> ConnectionParameters
        {
            get
            {
                return _connectionParameters;
            }
        }

        private string _type;
        private readonly System.Text.Encoding _encoding;
        public Encoding Encoding { get { return _encoding; } }
        public string Name { get { return _transportlayertype; } }
        public event Action<IClientTransportLayer> AcceptedEvent;
        public event Action<IClientTransportLayer> ClosedEvent;
        public event ReceivedEvent ReceivedEvent;
        public IEnumerable<IClientTransportLayer> Clients { get { return _clients; } }
        public IEnumerable<string> Filter { get { return _filter; } }

        // Returns true if name is in the filter, or the filter is Empty.
        public bool IsInFilter(string name)
        {
            // An empty filter admits every name.
            return (_filter.Count == 0) || FilterContains(name);
        }

        public bool FilterContains(string name)
        {
            foreach (string filterName in _filter)
            {
                // Compares ignoring case, so names match regardless of how they were added or
                // queried.
                if (name.Equals(filterName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public void AddFilter(string name)
        {
            string filterName = name.ToLower();
            // Lowercasing first means names differing only in case are stored once.
            if (!_filter.Contains(filterName)) _filter.Add(filterName);
        }

        public void RemoveFilter(string name)
        {
            string filterName = name.ToLower();
            // Lowercased the same way AddFilter stores names, so removal matches regardless of
            // case.
            _filter.Remove(filterName);
        }

        public ServerTransportLayer()
        {
            _encoding = System.Text.Encoding.UTF8;
        }

        public void Initialize(string Type)
        {
            _type = Type;
            _transportlayertype = Type;
            // Until this runs, Clients returns null; calling it again replaces the list with an
            // empty one.
            _clients = new List<IClientTransportLayer>();
        }

        public JSONRPCResponse Receive(byte[] data)
        {
            // Any call throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
