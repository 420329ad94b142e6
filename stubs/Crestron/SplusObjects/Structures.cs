// Stand-in for the control system's runtime (which can't be had here): the base of SIMPL+
// structures (the module's NVRAM block is one) and the attribute generated code puts on them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Crestron.Logos.SplusObjects
{
	[AttributeUsage(AttributeTargets.Class)]
	public class SplusStructAttribute : Attribute
	{
		// The modules' one use is (-1, true, false); nothing here reads the values.
		public SplusStructAttribute(int number, bool option1, bool option2)
		{
		}
	}

	public class SplusStructureBase
	{
		private readonly List<FieldInfo> members = new List<FieldInfo>();

		public SplusStructureBase(SplusObject __caller__)
		{
			Owner = __caller__;
		}

		public SplusObject Owner { get; private set; }

		/// <summary>The structure's own fields, as listed by PopulateCustomAttributeList.</summary>
		public IList<FieldInfo> Members
		{
			get { return members; }
		}

		/// <summary>Lists the fields the structure declares. The modules always pass true.</summary>
		public void PopulateCustomAttributeList(bool option)
		{
			members.Clear();
			for (Type type = GetType(); type != null && type != typeof(SplusStructureBase); type = type.BaseType)
			{
				members.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			}
		}
	}
}
