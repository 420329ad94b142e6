// Stand-in for the control system's runtime (which can't be had here): the SIMPL# locking
// primitives CMutex, CEvent and CCriticalSection, built on System.Threading.
using System.Threading;

namespace Crestron.SimplSharp
{
	/// <summary>A mutex owned by the thread that took it.</summary>
	public class CMutex
	{
		private readonly Mutex mutex = new Mutex();

		public bool WaitForMutex()
		{
			return mutex.WaitOne();
		}

		public bool WaitForMutex(int timeoutInMs)
		{
			return mutex.WaitOne(timeoutInMs);
		}

		public void ReleaseMutex()
		{
			mutex.ReleaseMutex();
		}

		public void Close()
		{
			mutex.Dispose();
		}
	}

	/// <summary>An auto-reset event that starts unset: one Set lets one Wait through.</summary>
	public class CEvent
	{
		private readonly AutoResetEvent waitHandle = new AutoResetEvent(false);

		public bool Set()
		{
			return waitHandle.Set();
		}

		public bool Reset()
		{
			return waitHandle.Reset();
		}

		public bool Wait(int timeoutInMs)
		{
			return waitHandle.WaitOne(timeoutInMs);
		}

		public void Close()
		{
			waitHandle.Dispose();
		}
	}

	/// <summary>A re-entrant critical section: Enter and Leave must pair up on one thread.</summary>
	public class CCriticalSection
	{
		private readonly object sync = new object();

		public void Enter()
		{
			Monitor.Enter(sync);
		}

		public void Leave()
		{
			Monitor.Exit(sync);
		}
	}
}
