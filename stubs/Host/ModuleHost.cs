// Stand-in for the control system that loads the SIMPL+ module (which can't be had here): it
// builds the module, gives it its parameters, runs its start-up in the order the runtime does,
// drives its inputs by name and reports every change of its outputs.
using System;
using System.Globalization;
using System.Threading;
using Crestron.Logos.SplusObjects;

namespace Host
{
	public class ModuleHost
	{
		private readonly object sync = new object();
		private bool started;

		/// <summary>Builds the 1.5.3 module, or the 1.5.2 one when version is "1.5.2".</summary>
		public ModuleHost(string address, string port, string zoneName, string version = "1.5.3")
		{
			Version = version == "1.5.2" ? "1.5.2" : "1.5.3";
			if (Version == "1.5.2")
			{
				Module = new UserModule_LODE_MEDIA_PLAYER_DRIVER_1_5_2.UserModuleClass_LODE_MEDIA_PLAYER_DRIVER_1_5_2("LODE_MEDIA_PLAYER_DRIVER", "1", CrestronStringEncoding.eEncodingASCII);
			}
			else
			{
				Module = new UserModule_LODE_MEDIA_PLAYER_DRIVER_1_5_3.UserModuleClass_LODE_MEDIA_PLAYER_DRIVER_1_5_3("LODE_MEDIA_PLAYER_DRIVER", "1", CrestronStringEncoding.eEncodingASCII);
			}
			Module.OutputChanged += OnOutputChanged;
			// The signals exist from here on, so inputs such as CIP_PORT can be set before Start.
			Module.LogosSplusInitialize();
			SetParameter("LODEIPADDRESS", address);
			SetParameter("LODEPORT", port);
			SetParameter("ZONENAME", zoneName);
		}

		/// <summary>The same, with the port given as a number.</summary>
		public ModuleHost(string address, int port, string zoneName, string version = "1.5.3")
			: this(address, port.ToString(CultureInfo.InvariantCulture), zoneName, version)
		{
		}

		public string Version { get; private set; }

		public SplusObject Module { get; private set; }

		/// <summary>Raised for every write to an output: its name and new value.</summary>
		public event Action<string, string> OutputChanged;

		/// <summary>Runs the module's SIMPL# start-up and then its Function Main, once.</summary>
		public void Start()
		{
			lock (sync)
			{
				if (started)
				{
					return;
				}
				started = true;
			}
			Module.LogosSimplSharpInitialize();
			Module.SetInitializationComplete();
			Module.FunctionMain(null);
		}

		/// <summary>
		/// Drives an input. Digital: pulsed when value is null or empty, otherwise set to 1 or 0.
		/// Analog: a number from 0 to 65535. String: the text as given.
		/// </summary>
		public void Set(string inputName, string value = null)
		{
			SplusSignal signal = Find(inputName);
			DigitalInput digital = signal as DigitalInput;
			AnalogInput analog = signal as AnalogInput;
			StringInput text = signal as StringInput;
			StringParameter parameter = signal as StringParameter;
			if (digital != null)
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					digital.Pulse();
				}
				else
				{
					digital.SetValue((ushort)(ParseNumber(inputName, value, 1) != 0 ? 1 : 0));
				}
			}
			else if (analog != null)
			{
				analog.SetValue((ushort)ParseNumber(inputName, value, 65535));
			}
			else if (text != null)
			{
				text.SetValue(value ?? "");
			}
			else if (parameter != null)
			{
				parameter.SetValue(value ?? "");
			}
			else
			{
				throw new ArgumentException(inputName + " is an output, not an input", "inputName");
			}
		}

		/// <summary>The current value of a signal or parameter, as text.</summary>
		public string Get(string name)
		{
			return Find(name).ToString();
		}

		/// <summary>Waits until the named output holds value; false when timeoutMs passes first.</summary>
		public bool WaitForOutput(string name, string value, int timeoutMs)
		{
			Find(name);
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			lock (sync)
			{
				while (Get(name) != value)
				{
					int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0)
					{
						return false;
					}
					Monitor.Wait(sync, left);
				}
				return true;
			}
		}

		private void SetParameter(string name, string value)
		{
			((StringParameter)Find(name)).SetValue(value ?? "");
		}

		private SplusSignal Find(string name)
		{
			SplusSignal signal = Module.FindSignal(name);
			if (signal == null)
			{
				throw new ArgumentException("the module has no signal named " + name, "name");
			}
			return signal;
		}

		private static int ParseNumber(string name, string value, int max)
		{
			int number;
			if (value == null || !int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number < 0 || number > max)
			{
				throw new ArgumentException(name + " takes a number from 0 to " + max + ", not '" + value + "'", "value");
			}
			return number;
		}

		private void OnOutputChanged(string name, string value)
		{
			Action<string, string> handler = OutputChanged;
			if (handler != null)
			{
				handler(name, value);
			}
			lock (sync)
			{
				Monitor.PulseAll(sync);
			}
		}
	}
}
