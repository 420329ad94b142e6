// Stand-in for the control system's runtime (which can't be had here): the SIMPL+ string
// variable, which holds at most a fixed number of characters.
namespace Crestron.Logos.SplusObjects
{
	public class CrestronString
	{
		private readonly int maxLength;
		private string value = "";

		public CrestronString(CrestronStringEncoding encoding, int maxLength, SplusObject owner)
		{
			Encoding = encoding;
			this.maxLength = maxLength;
		}

		// A string turned into a CrestronString keeps all of its text.
		private CrestronString(string text)
		{
			Encoding = CrestronStringEncoding.eEncodingASCII;
			maxLength = int.MaxValue;
			value = text ?? "";
		}

		public CrestronStringEncoding Encoding { get; private set; }

		/// <summary>Replaces the text, cut to the string's length.</summary>
		public void UpdateValue(string text)
		{
			text = text ?? "";
			value = text.Length > maxLength ? text.Substring(0, maxLength) : text;
		}

		public override string ToString()
		{
			return value;
		}

		public static implicit operator CrestronString(string text)
		{
			return new CrestronString(text);
		}

		public static implicit operator string(CrestronString text)
		{
			return text == null ? null : text.value;
		}
	}
}
