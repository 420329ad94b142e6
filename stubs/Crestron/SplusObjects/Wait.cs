// Stand-in for the control system's runtime (which can't be had here): SIMPL+ waits, which run
// a callback once after a delay given in hundredths of a second.
using System;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
	public delegate void WaitFunction(object stateInfo);

	public class Wait
	{
		private readonly SplusObject owner;
		private readonly WaitFunction callback;
		private readonly Timer timer;

		internal Wait(string name, SplusObject owner, WaitFunction callback)
		{
			Name = name;
			this.owner = owner;
			this.callback = callback;
			// Made stopped, so the timer field is set before it can ever fire.
			timer = new Timer(Fire, null, Timeout.Infinite, Timeout.Infinite);
		}

		public string Name { get; private set; }

		internal void Start(int hundredths)
		{
			timer.Change(Math.Max(0, hundredths) * 10L, Timeout.Infinite);
		}

		private void Fire(object state)
		{
			timer.Dispose();
			try
			{
				callback(this);
			}
			catch (Exception e)
			{
				// An exception on a timer thread would end the process.
				ErrorLog.Error("{0}: wait {1} failed: {2}", owner.InstanceName, Name, e);
			}
		}

		/// <summary>Takes the wait off its module's list, so a wait of its name can start again.</summary>
		public void RemoveFromList()
		{
			owner.RemoveWait(this);
		}
	}
}
