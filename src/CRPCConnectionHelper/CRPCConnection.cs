/*
 * Joins a SIMPL# module to CrpcService.Instance over a serial join: the module hands each string
 * that arrives on its join to OnJoinData, which passes it to CrpcService as a request from this
 * connection, and every reply and pushed event that CrpcService sends to the connection goes back
 * out through the callback given to Initialize. AddObject and AddChildObject register the
 * module's objects in the service's directory.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Crestron.CRPC;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public delegate void simplsharpstringcallback(string data);
}

namespace CRPCConnectionHelper
{
    public class CRPCConnection
    {
        private const int MaxJoinLength = 255;

        private JoinServerTransport _server;

        public void Initialize(simplsharpstringcallback callback, bool debug)
        {
            CrpcService.Instance.Initialize("CRPCConnection");
            _server = new JoinServerTransport(new JoinClientTransport(callback));
            CrpcService.Instance.Add(_server);
        }

        /// <summary>
        /// The join carries the data, so the port and adapter are not opened here.
        /// </summary>
        public void Initialize(simplsharpstringcallback callback, ushort port, ushort adapterID, bool debug, bool secure)
        {
            Initialize(callback, debug);
        }

        public void AddObject<T>(T obj, string name, bool debug) where T : class
        {
            CrpcService.Instance.RegisterObject(name, obj);
        }

        public void AddChildObject<T>(T obj, string name, string parentName, bool debug) where T : class
        {
            CrpcService.Instance.RegisterChildObject(name, parentName, obj);
        }

        /// <summary>
        /// Data that arrives before Initialize has no connection to go to and is dropped.
        /// </summary>
        public void OnJoinData(string data)
        {
            if (_server != null)
                _server.Receive(data);
        }

        /// <summary>
        /// The one client of the join: it keeps the filter of ClientTransportLayer and sends
        /// through the callback.
        /// </summary>
        private class JoinClientTransport : ClientTransportLayer, IClientTransportLayer
        {
            private readonly simplsharpstringcallback _callback;

            public JoinClientTransport(simplsharpstringcallback callback)
                : base("Join")
            {
                _callback = callback;
            }

            /// <summary>
            /// A serial join carries at most 255 characters at a time, so longer data goes out
            /// in consecutive pieces that the receiver joins again; a reply and an event sent from
            /// two threads do not interleave their pieces.
            /// </summary>
            public new void Send(byte[] data)
            {
                string text = Encoding.GetString(data);
                lock (_callback)
                    for (int i = 0; i < text.Length; i += MaxJoinLength)
                        _callback(text.Substring(i, Math.Min(MaxJoinLength, text.Length - i)));
            }
        }

        private class JoinServerTransport : IServerTransportLayer
        {
            private readonly JoinClientTransport _client;
            private readonly List<string> _filter = new List<string>();

            public JoinServerTransport(JoinClientTransport client)
            {
                _client = client;
            }

            public string Type { get { return "Join"; } }
            public Dictionary<string, string> ConnectionParameters { get { return new Dictionary<string, string>(); } }
            public IEnumerable<IClientTransportLayer> Clients { get { return new IClientTransportLayer[] { _client }; } }
            public event Action<IClientTransportLayer> ClosedEvent;
            public event ReceivedEvent ReceivedEvent;

            public bool FilterContains(string name)
            {
                return _filter.Contains(name.ToLower());
            }

            public void AddFilter(string name)
            {
                if (!FilterContains(name)) _filter.Add(name.ToLower());
            }

            public void Receive(string data)
            {
                ReceivedEvent handler = ReceivedEvent;
                if (handler != null)
                    handler(_client, _client.Encoding.GetBytes(data));
            }
        }
    }
}
