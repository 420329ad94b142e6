// Stand-in for the control system's runtime (which can't be had here): the string type that
// SIMPL# code hands to SIMPL+ through delegates.
namespace Crestron.SimplSharp
{
	public class SimplSharpString
	{
		private readonly string text;

		public SimplSharpString(string text)
		{
			this.text = text ?? "";
		}

		public override string ToString()
		{
			return text;
		}
	}
}
