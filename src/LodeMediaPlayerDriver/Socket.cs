using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;                          				// For Basic SIMPL#Pro classes

using LodeMediaPlayerDriver.Message_Parser;

namespace LodeMediaPlayerDriver
{
    /// <summary>
    /// The Socket class holds server connection information and
    /// methods for connecting, maintaining the connection, sending
    /// data to the server, and processing data received from the server.
    /// </summary>
    public class Socket
    {
        /// <summary>
        /// Holds the TCPClient object made off the current server address
        /// and port.
        /// </summary>
        private Crestron.SimplSharp.CrestronSockets.TCPClient client = new Crestron.SimplSharp.CrestronSockets.TCPClient();
        
        /// <summary>
        /// Holds the Server Address currently connected to by the client object,
        /// so that it can be easily compared to any new connection information
        /// that is provided.
        /// </summary>
        private string currentServerAddress;

        /// <summary>
        /// Holds the Server Port currently connected to by the client object, so
        /// that it can be easily compared to any new connection information that
        /// is provided.
        /// </summary>
        private int currentServerPort;

        /// <summary>
        /// It[s here so that this class can perform callbacks to the API
        /// class when data is recieved.
        /// </summary>
        private API api;

        /// <summary>
        /// Holds received text that has not yet ended in "\r\n", so a reply split across several
        /// reads is joined before it is parsed.
        /// </summary>
        private string buffer;

        /// <summary>
        /// Default Constructor.
        /// </summary>
		public Socket()
		{

		}

        /// <summary>
        /// Constructor which adds api to the socket. 
        /// </summary>
        /// <param name="api"></param>
        public Socket(API api)
        {
            // Only the API reference and the ethernet subscription are set up here; the TCP client
            // is rebuilt on each connect(address, port).
            try
            {
                this.api = api;
                // Subscribes to controller link events so the socket can react when the LAN cable
                // is unplugged or restored.
                Crestron.SimplSharp.CrestronEnvironment.EthernetEventHandler += new Crestron.SimplSharp.EthernetEventHandler(controlSystem_ControllerEthernetEventHandler);
            }
            catch (Exception e)
            {
                Crestron.SimplSharp.ErrorLog.Error("Error in the socket constructor: {0}", e.Message);
            }
        }

        /// <summary>
        /// The CallBack function that gets called whenever data is received from the server.
        /// </summary>
        /// <param name="myTCPClient"></param>
        /// <param name="bytes"></param>
        public void client_ReceiveDataCallback(Crestron.SimplSharp.CrestronSockets.TCPClient myTCPClient, int bytes)
        {
            // Bytes are decoded with the platform default encoding and appended, so a partial
            // reply from the previous read is completed here.
            buffer += System.Text.Encoding.Default.GetString(myTCPClient.IncomingDataBuffer, 0, bytes);

            // Each complete reply ends in "\r\n"; anything after the last terminator stays in the
            // buffer for the next read.
            int i = buffer.IndexOf("\r\n");
            String message = "";
            // A buffer that starts with "\r\n" holds an empty line, which is removed and not parsed.
            while(i >= 0) {
                message = buffer.Substring(0, i);
                // Removes the message plus its two terminator characters, e.g. "~MUTE,A,1\r\n~VOL"
                // leaves "~VOL".
                buffer = buffer.Remove(0, i + 2);
                // Runs on the receive thread, so every event handler reached from here also runs
                // on it.
                if (i > 0)
                    api.parseMessage(message);
                i = buffer.IndexOf("\r\n");
            }

            // Continue to recieve data from the server by calling this method again.
            client.ReceiveDataAsync(client_ReceiveDataCallback);
        }

        /// <summary>
        /// Client Status change made explicit for debugging purposes.
        /// </summary>
        /// <param name="myTCPClient"></param>
        /// <param name="clientSocketStatus"></param>
        private void client_SocketStatusChange(Crestron.SimplSharp.CrestronSockets.TCPClient myTCPClient, Crestron.SimplSharp.CrestronSockets.SocketStatus clientSocketStatus)
        {
            // Every status other than connected is reported as disconnected.
            api.connectionCallBack(new ConnectionEventArgs(clientSocketStatus == Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED));
        }

        /// <summary>
        /// This Method connects the Socket to a server.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="connectionPort"></param>
        public void connect(string address, string connectionPort)
        {
            // Convert the Port into an Int because we need it for the TCPClient constructor
            int port = Convert.ToUInt16(connectionPort);

            // If the client is already connected, disconnect it.
            if (client.ClientStatus == Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                // Drops the old connection before the client object is replaced, so the old socket
                // is not left open.
                disconnect();
            }
 

            // Reinitialize the TCPClient object that is used for communications with the new
            // data provided from the connect(address, connectionPort) method.
            client = new Crestron.SimplSharp.CrestronSockets.TCPClient(address, port, 64000);
            // Saved after the new client is built, so these always describe the client in use.
            currentServerAddress = address;
            currentServerPort = port;

            // Connect to the server and set callback values for what to do if
            // the connection changes.
            client.SocketStatusChange += new Crestron.SimplSharp.CrestronSockets.TCPClientSocketStatusChangeEventHandler(client_SocketStatusChange);

            // The status handler is attached before connecting so the first status change is
            // reported.
            connect();
        }

        /// <summary>
        /// This Method connects to the current server.
        /// </summary>
        public void connect()
        {
            // Does nothing when already connected, so calling it again does not start a second
            // connect.
            if (client.ClientStatus != Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                client.ConnectToServerAsync(client_ConnectCallback);
            }
        }

        /// <summary>
        /// Reading begins only once the connection completes; each receive callback then queues the
        /// next read.
        /// </summary>
        public void client_ConnectCallback(Crestron.SimplSharp.CrestronSockets.TCPClient myTCPClient)
        {
                client.ReceiveDataAsync(client_ReceiveDataCallback);
        }

        /// <summary>
        /// This method Disconnects the Socket from the server
        /// </summary>
        public void disconnect()
        {
            try
            {
                client.DisconnectFromServer();
            }
            catch(Exception e)
            {
                CrestronConsole.PrintLine("Error Disconnecting from Server: {0}", e.Message);
            }
        }

        /// <summary>
        /// This method Sends a String to the server
        /// </summary>
        /// <param name="Data"></param>
        public void send(string Data)
        {
            if (client.ClientStatus == Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                // Every command ends in "\r\n", the same terminator used to split the replies.
                Data += "\r\n";
                byte[] byteData = new byte[Data.Length];
                for (int i = 0; i < Data.Length; i++)
                {
                    // Each char becomes one byte, so only characters 0 to 255 can be sent; a
                    // higher character makes Convert.ToByte throw.
                    byteData[i] = Convert.ToByte(Data[i]);
                }
                
                client.SendData(byteData,byteData.Length);
            }
        }

        /// <summary>
        /// This Method responds to ethernet events (such as being plugged in or out)
        /// </summary>
        /// <param name="ethernetEventArgs"></param>
        private void controlSystem_ControllerEthernetEventHandler(Crestron.SimplSharp.EthernetEventArgs ethernetEventArgs)
        {
            switch (ethernetEventArgs.EthernetEventType)
            {
                #region Ethernet Link
                case Crestron.SimplSharp.eEthernetEventType.LinkDown:
                    if (ethernetEventArgs.EthernetAdapter == Crestron.SimplSharp.EthernetAdapterType.EthernetLANAdapter)
                    {
                        // Only the LAN adapter's link events are passed to the client; events from
                        // other adapters are ignored.
                        client.HandleLinkLoss();
                    }
                    break;

                case Crestron.SimplSharp.eEthernetEventType.LinkUp:
                    if (ethernetEventArgs.EthernetAdapter == Crestron.SimplSharp.EthernetAdapterType.EthernetLANAdapter)
                    {
                            client.HandleLinkUp();
                    }
                    break;
                #endregion
            }
        }
    }
}
