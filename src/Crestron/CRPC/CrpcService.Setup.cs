/*
 * Holds the process-wide service, its one local directory, and the lists of server transports and
 * client directories. Adding a server transport hooks its receive and close events to the request
 * handling in the processing part of this class. Data therefore flows from a transport into
 * ProcessRequest and the reply goes back out the same transport. Initialize gives the directory
 * its name, a fresh Guid and fixed settings, and only the first call has effect.
 */
namespace Crestron.CRPC
{
	using System;
	using System.Collections.Generic;
	using Common;

	/// <summary>
	/// This class represents the RPC directory and
	/// the collection of objects registered with the
	/// service.
	/// </summary>
	public partial class CrpcService : ICrpcService
	{
		/// <summary>
		/// This singleton instance will service any
		/// particular process.
		/// </summary>
		public static CrpcService Instance
		{
			// Returns the instance built by the static field initializer, so every caller of this
			// property gets the same object.
			get { return _instance; }
		}

		// implement a singleton for now
		private static readonly CrpcService _instance = new CrpcService();

		/// <summary>
		/// Every directory query and registration on this class is forwarded to this object, which
		/// is created here and so is never null.
		/// </summary>
		readonly ICrpcDirectory _directory = new
							CrpcDirectory();

		ILogger _logger = null;

		readonly List<ICrpcDirectory> _clients = new
						List<ICrpcDirectory>();

		readonly XLockObject _syncClients = new XLockObject();

		readonly List<IServerTransportLayer> _transports = new
						List<IServerTransportLayer>();

		readonly XLockObject _syncTransports = new XLockObject();

		bool _initialized = false;

		readonly XLockObject _syncInit = new XLockObject();

		/// <summary>
		/// Public constructor
		/// </summary>
		public CrpcService()
		{
		}

		/// <summary>
		/// Initializes the CRPC Service
		/// </summary>
		public void Initialize(string name)
		{
			// single thread initializations
			using (new XLock(_syncInit))
			{
				// A later call returns here, so a second name passed to Initialize is ignored and
				// the Guid stays the same.
				if (_initialized) return;
				_initialized = true;

				// cretate a Guid which uniquely identifies this instance
				var guid = Guid.NewGuid();

				// init directory
				var directory = (CrpcDirectory)_directory;
				// The cast succeeds because the field is always assigned a CrpcDirectory in its
				// initializer.
				directory.Initialize(name, CrpcConstants.CrpcServiceConstants.CRPC_VERSION, guid, CrpcConstants.CrpcServiceConstants.MAX_PACKET_SIZE);
			}
		}

		/// <summary>
		/// Initializes the CRPC Service
		/// </summary>
		public void Initialize(string name, ILogger logger)
		{
			// Stored before Initialize so the message below can be written; the logger is replaced
			// even when the service was already initialized.
			_logger = logger;
			Initialize(name);
			WriteToLogConditional(LogLevel.Info, "CRPC Service initialized with name: {0}", name);
		}

		/// <summary>
		/// Creates a client service bound to the local directory
		/// </summary>
		/// <param name="transport"></param>
		/// <returns>The client service</returns>
		public ICrpcClientService Connect(IClientTransportLayer transport)
		{
			var service = new CrpcClientService();

			service.Initialize(_directory);

			return service;
		}

		/// <summary>
		/// For connection-oriented transport layers
		/// </summary>
		/// <param name="transport"></param>
		public void Add(IServerTransportLayer transport)
		{
			// Routes each received buffer to OnTransportReceived and each closed client to
			// OnTransportClosed.
			transport.ReceivedEvent += OnTransportReceived;
			transport.ClosedEvent += OnTransportClosed;
			using (new XLock(_syncTransports)) // contention at this point is unlikely
				_transports.Add(transport);
		}

		/// <summary>
		/// For connection-oriented transport layers
		/// </summary>
		/// <param name="transport"></param>
		public void Remove(IServerTransportLayer transport)
		{
			// Event subscriptions tied to this transport are dropped before it leaves the list.
			_directory.Events.UnregisterEvent(transport);

			using (new XLock(_syncTransports)) // contention at this point is unlikely
				_transports.Remove(transport);
		}

		/// <summary>
		/// Client directories register with service
		/// </summary>
		/// <param name="client"></param>
		public void AddClient(ICrpcDirectory client)
		{
			using (new XLock(_syncClients))
				_clients.Add(client);
		}

		public void WriteToLog(LogLevel level, string msg, params object[] args)
		{
			WriteToLogConditional(level, msg, args);
		}
	}
}
