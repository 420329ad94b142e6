// Stand-in for the control system's runtime (which can't be had here): the SIMPL+ module base
// class that generated user-module classes derive from. Besides what the generated code calls,
// it gives a host a way to find the module's signals by name and to hear every output change.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
	public enum CrestronStringEncoding
	{
		eEncodingASCII
	}

	/// <summary>Tracks the source line a SIMPL+ thread is at, for error reports.</summary>
	public class SplusExecutionContext
	{
		public int SourceCodeLine { get; set; }
	}

	/// <summary>Handed to an input's handlers: the input that changed.</summary>
	public class SignalEventArgs : EventArgs
	{
		public SignalEventArgs(SplusSignal signal)
		{
			Signal = signal;
		}

		public SplusSignal Signal { get; private set; }
	}

	/// <summary>One handler registered on an input's push or change list.</summary>
	public class InputChangeHandlerWrapper
	{
		private readonly Func<object, object> handler;

		// Every generated registration passes false as the second argument; nothing here needs it.
		public InputChangeHandlerWrapper(Func<object, object> handler, bool option)
		{
			this.handler = handler;
		}

		public void Invoke(SignalEventArgs args)
		{
			handler(args);
		}
	}

	/// <summary>Socket settings of a module; the module copies ResolveHostName to the program.</summary>
	public class SocketInfo
	{
		public SocketInfo(int resolveHostName, SplusObject owner)
		{
			ResolveHostName = resolveHostName != 0;
		}

		public bool ResolveHostName { get; private set; }
	}

	public abstract class SplusObject
	{
		[ThreadStatic]
		private static Stack<SplusExecutionContext> contexts;

		private readonly ManualResetEvent initializationComplete = new ManualResetEvent(false);
		private readonly Dictionary<string, Wait> waits = new Dictionary<string, Wait>();
		private readonly object namesSync = new object();
		private Dictionary<string, SplusSignal> signalsByName;
		private Dictionary<SplusSignal, string> namesBySignal;
		private int namedCount = -1;

		protected Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
		protected Dictionary<uint, AnalogInput> m_AnalogInputList = new Dictionary<uint, AnalogInput>();
		protected Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
		protected Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
		protected Dictionary<uint, AnalogOutput> m_AnalogOutputList = new Dictionary<uint, AnalogOutput>();
		protected Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
		protected Dictionary<uint, StringParameter> m_ParameterList = new Dictionary<uint, StringParameter>();

		protected SplusObject(string InstanceName, string ReferenceID, CrestronStringEncoding nEncodingType)
		{
			this.InstanceName = InstanceName;
			this.ReferenceID = ReferenceID;
			EncodingType = nEncodingType;
		}

		public string InstanceName { get; private set; }

		public string ReferenceID { get; private set; }

		public CrestronStringEncoding EncodingType { get; private set; }

		protected SplusStructureBase NVRAM { get; set; }

		/// <summary>Raised for every write to an output: the output's name and its new value.</summary>
		public event Action<string, string> OutputChanged;

		/// <summary>Builds the module's signals and registers its handlers.</summary>
		public abstract void LogosSplusInitialize();

		/// <summary>Builds the SIMPL# objects the module uses.</summary>
		public abstract void LogosSimplSharpInitialize();

		/// <summary>The module's Function Main.</summary>
		public abstract object FunctionMain(object __obj__);

		/// <summary>Called by the host once every signal and parameter has its start-up value.</summary>
		public void SetInitializationComplete()
		{
			initializationComplete.Set();
		}

		/// <summary>0 once the host has finished initialization, -1 before that.</summary>
		protected int WaitForInitializationComplete()
		{
			return initializationComplete.WaitOne(0) ? 0 : -1;
		}

		/// <summary>
		/// Finds a signal or parameter by the name the module gives it (its field name, such as
		/// "VOLUMEUP"), among those registered in the module's lists. Null when there is none.
		/// </summary>
		public SplusSignal FindSignal(string name)
		{
			lock (namesSync)
			{
				UpdateNames();
				SplusSignal signal;
				return name != null && signalsByName.TryGetValue(name, out signal) ? signal : null;
			}
		}

		/// <summary>The names of every registered signal and parameter.</summary>
		public IEnumerable<string> SignalNames
		{
			get
			{
				lock (namesSync)
				{
					UpdateNames();
					return new List<string>(signalsByName.Keys);
				}
			}
		}

		internal string NameOf(SplusSignal signal)
		{
			lock (namesSync)
			{
				UpdateNames();
				string name;
				return namesBySignal.TryGetValue(signal, out name) ? name : "";
			}
		}

		// The lists are keyed by join number; the names come from the module's fields holding the
		// same objects. Rebuilt whenever the lists have grown.
		private void UpdateNames()
		{
			List<SplusSignal> registered = new List<SplusSignal>();
			registered.AddRange(m_DigitalInputList.Values);
			registered.AddRange(m_AnalogInputList.Values);
			registered.AddRange(m_StringInputList.Values);
			registered.AddRange(m_DigitalOutputList.Values);
			registered.AddRange(m_AnalogOutputList.Values);
			registered.AddRange(m_StringOutputList.Values);
			registered.AddRange(m_ParameterList.Values);
			if (registered.Count == namedCount)
			{
				return;
			}

			signalsByName = new Dictionary<string, SplusSignal>(StringComparer.OrdinalIgnoreCase);
			namesBySignal = new Dictionary<SplusSignal, string>();
			HashSet<SplusSignal> wanted = new HashSet<SplusSignal>(registered);
			for (Type type = GetType(); type != null && type != typeof(SplusObject); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					SplusSignal signal = field.GetValue(this) as SplusSignal;
					if (signal != null && wanted.Contains(signal) && !namesBySignal.ContainsKey(signal))
					{
						namesBySignal[signal] = field.Name;
						signalsByName[field.Name] = signal;
					}
				}
			}
			namedCount = registered.Count;
		}

		internal void ReportOutput(SplusSignal output, string value)
		{
			Action<string, string> handler = OutputChanged;
			if (handler == null)
			{
				return;
			}
			try
			{
				handler(output.Name, value);
			}
			catch (Exception e)
			{
				ErrorLog.Error("{0}: output listener failed: {1}", InstanceName, e);
			}
		}

		protected SplusExecutionContext SplusThreadStartCode(object eventInfo)
		{
			return PushContext();
		}

		protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode()
		{
			return PushContext();
		}

		protected SplusExecutionContext SplusFunctionMainStartCode()
		{
			return PushContext();
		}

		protected void ObjectFinallyHandler()
		{
			if (contexts != null && contexts.Count > 0)
			{
				contexts.Pop();
			}
		}

		protected void ObjectFinallyHandler(object eventInfo)
		{
			ObjectFinallyHandler();
		}

		protected void ObjectCatchHandler(Exception e)
		{
			int line = contexts != null && contexts.Count > 0 ? contexts.Peek().SourceCodeLine : 0;
			CrestronConsole.PrintLine("{0}: exception at source line {1}: {2}", InstanceName, line, e);
		}

		private static SplusExecutionContext PushContext()
		{
			if (contexts == null)
			{
				contexts = new Stack<SplusExecutionContext>();
			}
			SplusExecutionContext context = new SplusExecutionContext();
			contexts.Push(context);
			return context;
		}

		/// <summary>SIMPL+ Print: writes to the console without adding a line end.</summary>
		protected void Print(string format, params object[] args)
		{
			CrestronConsole.Write(CrestronConsole.Format(format, args));
		}

		/// <summary>
		/// Starts a named wait that calls back after time hundredths of a second. A wait of the
		/// same name still in the list is left running and no new one starts.
		/// </summary>
		protected Wait CreateWait(string name, int time, WaitFunction callback)
		{
			lock (waits)
			{
				Wait existing;
				if (waits.TryGetValue(name, out existing))
				{
					return existing;
				}
				Wait wait = new Wait(name, this, callback);
				waits[name] = wait;
				wait.Start(time);
				return wait;
			}
		}

		internal void RemoveWait(Wait wait)
		{
			lock (waits)
			{
				Wait existing;
				if (waits.TryGetValue(wait.Name, out existing) && existing == wait)
				{
					waits.Remove(wait.Name);
				}
			}
		}
	}
}
