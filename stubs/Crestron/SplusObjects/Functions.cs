// Stand-in for the control system's runtime (which can't be had here): the SIMPL+ library
// functions generated code calls.
namespace Crestron.Logos.SplusLibrary
{
	public static class Functions
	{
		/// <summary>SIMPL+ truth: any non-zero value is true.</summary>
		public static bool TestForTrue(int value)
		{
			return value != 0;
		}

		public static int BoolToInt(bool value)
		{
			return value ? 1 : 0;
		}

		/// <summary>Logical not: 1 for 0, 0 for anything else.</summary>
		public static ushort Not(ushort value)
		{
			return (ushort)(value == 0 ? 1 : 0);
		}

		public static int Not(int value)
		{
			return value == 0 ? 1 : 0;
		}

		/// <summary>
		/// The number written by the first run of digits in the text, negative when a '-' stands
		/// just before it; 0 when the text has no digit.
		/// </summary>
		public static int Atoi(string text)
		{
			if (text == null)
			{
				return 0;
			}
			int i = 0;
			while (i < text.Length && (text[i] < '0' || text[i] > '9'))
			{
				i++;
			}
			bool negative = i > 0 && i < text.Length && text[i - 1] == '-';
			long number = 0;
			while (i < text.Length && text[i] >= '0' && text[i] <= '9')
			{
				if (number <= int.MaxValue)
				{
					number = number * 10 + (text[i] - '0');
				}
				i++;
			}
			if (number > int.MaxValue)
			{
				number = int.MaxValue;
			}
			return (int)(negative ? -number : number);
		}
	}
}
