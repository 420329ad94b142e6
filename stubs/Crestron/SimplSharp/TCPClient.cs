// Stand-in for the control system's runtime (which can't be had here): the SIMPL# TCP client of
// Crestron.SimplSharp.CrestronSockets, running over System.Net.Sockets. It really connects,
// sends and receives, and reports every change of its status through SocketStatusChange.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
	public enum SocketStatus
	{
		SOCKET_STATUS_NO_CONNECT,
		SOCKET_STATUS_WAITING,
		SOCKET_STATUS_CONNECTED,
		SOCKET_STATUS_CONNECT_FAILED,
		SOCKET_STATUS_BROKEN_REMOTELY,
		SOCKET_STATUS_BROKEN_LOCALLY,
		SOCKET_STATUS_LINK_LOST
	}

	public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient myTCPClient, SocketStatus clientSocketStatus);

	public delegate void TCPClientConnectCallback(TCPClient myTCPClient);

	public delegate void TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived);

	public class TCPClient
	{
		// Used by the parameterless constructor, which has no buffer size of its own.
		private const int DefaultBufferSize = 65536;

		private readonly object sync = new object();
		private readonly object sendSync = new object();
		private readonly string address;
		private readonly int port;
		private System.Net.Sockets.Socket socket;
		private SocketStatus status = SocketStatus.SOCKET_STATUS_NO_CONNECT;
		// Bumped by every connect and disconnect, so a connect attempt that finishes after a
		// disconnect knows it is stale.
		private int attempt;
		private TCPClientConnectCallback lastConnectCallback;

		public TCPClient() : this("", 0, DefaultBufferSize)
		{
		}

		public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
		{
			address = addressToConnectTo ?? "";
			port = portNumber;
			IncomingDataBuffer = new byte[bufferSize > 0 ? bufferSize : DefaultBufferSize];
		}

		public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;

		/// <summary>Holds the bytes of the last receive; its callback is told how many.</summary>
		public byte[] IncomingDataBuffer { get; private set; }

		public SocketStatus ClientStatus
		{
			get
			{
				lock (sync)
				{
					return status;
				}
			}
		}

		/// <summary>
		/// Starts connecting and returns at once. The callback runs when the attempt ends, whether
		/// it succeeded or not; ClientStatus tells which. Does nothing while connected or connecting.
		/// </summary>
		public void ConnectToServerAsync(TCPClientConnectCallback callback)
		{
			int myAttempt;
			lock (sync)
			{
				if (status == SocketStatus.SOCKET_STATUS_CONNECTED || status == SocketStatus.SOCKET_STATUS_WAITING)
				{
					return;
				}
				lastConnectCallback = callback;
				myAttempt = ++attempt;
				status = SocketStatus.SOCKET_STATUS_WAITING;
			}
			RaiseStatusChange(SocketStatus.SOCKET_STATUS_WAITING);
			Task.Run(() => Connect(myAttempt, callback));
		}

		private async Task Connect(int myAttempt, TCPClientConnectCallback callback)
		{
			System.Net.Sockets.Socket newSocket = new System.Net.Sockets.Socket(SocketType.Stream, ProtocolType.Tcp);
			bool connected = false;
			try
			{
				IPAddress ip;
				if (!IPAddress.TryParse(address, out ip) && !InitialParametersClass.ResolveHostName)
				{
					throw new InvalidOperationException("host names are not resolved");
				}
				await newSocket.ConnectAsync(address, port);
				connected = true;
			}
			catch (Exception e)
			{
				CrestronConsole.PrintLine("TCPClient: connecting to {0}:{1} failed: {2}", address, port, e.Message);
			}

			SocketStatus newStatus = connected ? SocketStatus.SOCKET_STATUS_CONNECTED : SocketStatus.SOCKET_STATUS_CONNECT_FAILED;
			lock (sync)
			{
				if (myAttempt != attempt)
				{
					// Disconnected while connecting: this attempt no longer counts.
					newSocket.Dispose();
					return;
				}
				if (connected)
				{
					socket = newSocket;
				}
				status = newStatus;
			}
			if (!connected)
			{
				newSocket.Dispose();
			}
			RaiseStatusChange(newStatus);
			Run(() => callback?.Invoke(this));
		}

		/// <summary>
		/// Starts one read and returns at once. The callback gets the number of bytes placed in
		/// IncomingDataBuffer; when the server closes the connection the status changes first and
		/// the callback then gets 0. Does nothing when not connected.
		/// </summary>
		public void ReceiveDataAsync(TCPClientReceiveCallback callback)
		{
			System.Net.Sockets.Socket current;
			lock (sync)
			{
				if (status != SocketStatus.SOCKET_STATUS_CONNECTED || socket == null)
				{
					return;
				}
				current = socket;
			}
			Task.Run(() => Receive(current, callback));
		}

		private async Task Receive(System.Net.Sockets.Socket current, TCPClientReceiveCallback callback)
		{
			int count;
			try
			{
				count = await current.ReceiveAsync(new ArraySegment<byte>(IncomingDataBuffer), SocketFlags.None);
			}
			catch (Exception)
			{
				count = 0;
			}
			if (count > 0)
			{
				Run(() => callback?.Invoke(this, count));
				return;
			}
			// A read ended by a local disconnect is not reported again.
			if (Drop(current, SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY))
			{
				Run(() => callback?.Invoke(this, 0));
			}
		}

		/// <summary>Sends the first length bytes of data; returns how many were sent.</summary>
		public int SendData(byte[] data, int length)
		{
			System.Net.Sockets.Socket current;
			lock (sync)
			{
				current = status == SocketStatus.SOCKET_STATUS_CONNECTED ? socket : null;
			}
			if (current == null || data == null)
			{
				return 0;
			}
			try
			{
				lock (sendSync)
				{
					int sent = 0;
					int total = Math.Min(length, data.Length);
					while (sent < total)
					{
						sent += current.Send(data, sent, total - sent, SocketFlags.None);
					}
					return sent;
				}
			}
			catch (Exception e)
			{
				CrestronConsole.PrintLine("TCPClient: sending to {0}:{1} failed: {2}", address, port, e.Message);
				Drop(current, SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY);
				return 0;
			}
		}

		/// <summary>Closes the connection, or abandons a connect in progress.</summary>
		public void DisconnectFromServer()
		{
			System.Net.Sockets.Socket current;
			lock (sync)
			{
				if (socket == null && status != SocketStatus.SOCKET_STATUS_WAITING)
				{
					return;
				}
				attempt++;
				current = socket;
				socket = null;
				status = SocketStatus.SOCKET_STATUS_BROKEN_LOCALLY;
			}
			Close(current);
			RaiseStatusChange(SocketStatus.SOCKET_STATUS_BROKEN_LOCALLY);
		}

		/// <summary>The controller's network link went down: the connection is dropped.</summary>
		public void HandleLinkLoss()
		{
			System.Net.Sockets.Socket current;
			lock (sync)
			{
				current = socket;
			}
			if (current != null)
			{
				Drop(current, SocketStatus.SOCKET_STATUS_LINK_LOST);
			}
		}

		/// <summary>The link came back: a connection lost with it is made again.</summary>
		public void HandleLinkUp()
		{
			TCPClientConnectCallback callback;
			lock (sync)
			{
				if (status != SocketStatus.SOCKET_STATUS_LINK_LOST)
				{
					return;
				}
				callback = lastConnectCallback;
			}
			ConnectToServerAsync(callback);
		}

		// Ends the connection on the given socket if it is still the current one, and reports the
		// new status. Returns false when that socket had already been let go.
		private bool Drop(System.Net.Sockets.Socket current, SocketStatus newStatus)
		{
			lock (sync)
			{
				if (socket != current || current == null)
				{
					return false;
				}
				attempt++;
				socket = null;
				status = newStatus;
			}
			Close(current);
			RaiseStatusChange(newStatus);
			return true;
		}

		private static void Close(System.Net.Sockets.Socket current)
		{
			if (current == null)
			{
				return;
			}
			try
			{
				current.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			current.Dispose();
		}

		private void RaiseStatusChange(SocketStatus newStatus)
		{
			TCPClientSocketStatusChangeEventHandler handler = SocketStatusChange;
			if (handler != null)
			{
				Run(() => handler(this, newStatus));
			}
		}

		// User code runs here on the client's own threads; what it throws is logged, not lost.
		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				ErrorLog.Error("TCPClient: exception in user callback: {0}", e);
			}
		}
	}
}
