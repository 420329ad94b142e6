// Stand-in for the control system's runtime (which can't be had here): the SIMPL+ signals a
// module is wired with. Inputs run the handlers the module registers when a host drives them;
// outputs hold their values and report every write to their module's OutputChanged event.
using System;
using System.Collections.Generic;

namespace Crestron.Logos.SplusObjects
{
	/// <summary>What every signal and parameter shares: its join number and its module.</summary>
	public abstract class SplusSignal
	{
		protected SplusSignal(uint number, SplusObject owner)
		{
			Number = number;
			Owner = owner;
		}

		public uint Number { get; private set; }

		public SplusObject Owner { get; private set; }

		/// <summary>The module's name for the signal, such as "VOLUMEUP".</summary>
		public string Name
		{
			get { return Owner.NameOf(this); }
		}

		protected void RunHandlers(List<InputChangeHandlerWrapper> handlers)
		{
			SignalEventArgs args = new SignalEventArgs(this);
			foreach (InputChangeHandlerWrapper handler in handlers.ToArray())
			{
				handler.Invoke(args);
			}
		}
	}

	public class DigitalInput : SplusSignal
	{
		private readonly object sync = new object();
		private ushort value;

		public DigitalInput(uint number, SplusObject owner) : base(number, owner)
		{
			OnDigitalPush = new List<InputChangeHandlerWrapper>();
		}

		/// <summary>Run, on the driving thread, when the input goes from 0 to 1.</summary>
		public List<InputChangeHandlerWrapper> OnDigitalPush { get; private set; }

		public ushort Value
		{
			get
			{
				lock (sync)
				{
					return value;
				}
			}
		}

		/// <summary>Drives the input high (non-zero) or low; only a rise is a push.</summary>
		public void SetValue(ushort newValue)
		{
			bool pushed;
			lock (sync)
			{
				ushort level = (ushort)(newValue != 0 ? 1 : 0);
				pushed = value == 0 && level == 1;
				value = level;
			}
			if (pushed)
			{
				RunHandlers(OnDigitalPush);
			}
		}

		/// <summary>Drives the input high and back low, as a button press does.</summary>
		public void Pulse()
		{
			SetValue(1);
			SetValue(0);
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	public class AnalogInput : SplusSignal
	{
		private volatile ushort value;

		public AnalogInput(uint number, SplusObject owner) : base(number, owner)
		{
			OnAnalogChange = new List<InputChangeHandlerWrapper>();
		}

		/// <summary>Run, on the driving thread, each time a value is driven onto the input.</summary>
		public List<InputChangeHandlerWrapper> OnAnalogChange { get; private set; }

		public ushort UshortValue
		{
			get { return value; }
		}

		public void SetValue(ushort newValue)
		{
			value = newValue;
			RunHandlers(OnAnalogChange);
		}

		public override string ToString()
		{
			return UshortValue.ToString();
		}
	}

	public class StringInput : SplusSignal
	{
		private readonly int maxLength;
		private volatile string value = "";

		public StringInput(uint number, int maxLength, SplusObject owner) : base(number, owner)
		{
			this.maxLength = maxLength;
			OnSerialChange = new List<InputChangeHandlerWrapper>();
		}

		/// <summary>Run, on the driving thread, each time text is driven onto the input.</summary>
		public List<InputChangeHandlerWrapper> OnSerialChange { get; private set; }

		/// <summary>Sets the text, cut to the input's length, and runs the change handlers.</summary>
		public void SetValue(string text)
		{
			text = text ?? "";
			value = text.Length > maxLength ? text.Substring(0, maxLength) : text;
			RunHandlers(OnSerialChange);
		}

		public override string ToString()
		{
			return value;
		}
	}

	public class DigitalOutput : SplusSignal
	{
		private volatile int value;

		public DigitalOutput(uint number, SplusObject owner) : base(number, owner)
		{
		}

		/// <summary>1 or 0; any non-zero value written is held as 1.</summary>
		public int Value
		{
			get { return value; }
			set
			{
				this.value = value != 0 ? 1 : 0;
				Owner.ReportOutput(this, this.value.ToString());
			}
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	public class AnalogOutput : SplusSignal
	{
		private volatile ushort value;

		public AnalogOutput(uint number, SplusObject owner) : base(number, owner)
		{
		}

		public ushort Value
		{
			get { return value; }
			set
			{
				this.value = value;
				Owner.ReportOutput(this, value.ToString());
			}
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	public class StringOutput : SplusSignal
	{
		private volatile string value = "";

		public StringOutput(uint number, SplusObject owner) : base(number, owner)
		{
		}

		public void UpdateValue(string text)
		{
			value = text ?? "";
			Owner.ReportOutput(this, value);
		}

		public override string ToString()
		{
			return value;
		}
	}

	/// <summary>A text parameter fixed when the module is placed in a program.</summary>
	public class StringParameter : SplusSignal
	{
		private volatile string value = "";

		public StringParameter(uint number, SplusObject owner) : base(number, owner)
		{
		}

		/// <summary>For the host: gives the parameter its value before Function Main runs.</summary>
		public void SetValue(string text)
		{
			value = text ?? "";
		}

		public override string ToString()
		{
			return value;
		}

		public static implicit operator string(StringParameter parameter)
		{
			return parameter == null ? null : parameter.ToString();
		}
	}
}
