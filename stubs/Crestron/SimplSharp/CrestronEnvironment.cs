// Stand-in for the control system's runtime (which can't be had here): the controller's
// environment. Only the Ethernet link event is used; this machine has no link to watch, so it
// never fires here.
namespace Crestron.SimplSharp
{
	public enum eEthernetEventType
	{
		LinkDown,
		LinkUp
	}

	public enum EthernetAdapterType
	{
		EthernetLANAdapter
	}

	public class EthernetEventArgs
	{
		public EthernetEventArgs(eEthernetEventType eventType, EthernetAdapterType adapter)
		{
			EthernetEventType = eventType;
			EthernetAdapter = adapter;
		}

		public eEthernetEventType EthernetEventType { get; private set; }

		public EthernetAdapterType EthernetAdapter { get; private set; }
	}

	public delegate void EthernetEventHandler(EthernetEventArgs ethernetEventArgs);

	public static class CrestronEnvironment
	{
		public static event EthernetEventHandler EthernetEventHandler;
	}

	/// <summary>Start-up settings of the program; SIMPL+ modules write ResolveHostName.</summary>
	public static class InitialParametersClass
	{
		private static volatile bool resolveHostName = true;

		/// <summary>Whether a TCPClient may look up a server given by name rather than by address.</summary>
		public static bool ResolveHostName
		{
			get { return resolveHostName; }
			set { resolveHostName = value; }
		}
	}
}
