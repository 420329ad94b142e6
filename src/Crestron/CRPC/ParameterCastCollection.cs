/*
 * Builds and applies the type conversions a method's parameters need. The factory picks a caster
 * for each parameter type, and AddCaster collects them. PerformCasts then rewrites the matching
 * entries of a parameter dictionary in place.
 */
using System;
using System.Collections.Generic;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	/// <summary>
	/// This class represents a collection of parameter casters
	/// for a given method.
	/// </summary>
	internal class ParameterCastCollection : IParameterCastCollection
	{
		private List<IParameterCaster> _paramCasters =
			new List<IParameterCaster>();

		public ParameterCastCollection()
		{
		}

		/// <summary>
		/// False when no caster was added, for example when every parameter is long, bool, string
		/// or double.
		/// </summary>
		public bool IsCastNecessary
		{
			get { return (_paramCasters.Count > 0); }
		}

		/// <param name="caster"></param>
		public void AddCaster(IParameterCaster caster)
		{
			_paramCasters.Add(caster);
		}

		/// <param name="paramDictionary"></param>
		public void PerformCasts(Dictionary<string,
			object> paramDictionary)
		{
			foreach (var pc in _paramCasters)
			{
				object val;
				// Parameters missing from the dictionary are skipped and left unchanged.
				if (paramDictionary.TryGetValue(pc.ParameterName, out val))
				{
					paramDictionary[pc.ParameterName] =
						pc.PerformCast(val);
				}
			}
		}

		/// <param name="type"></param>
		public static IParameterCaster ParameterCasterFactory(Type type, string method,
			string name, int position)
		{
			IParameterCaster caster = null;

			// These types are taken as already matching the values JSON parsing yields, so null is
			// returned and the caller gets no caster for them.
			if (type == typeof (long) ||
				type == typeof (bool) || type == typeof (string) ||
				type == typeof (double))
				return caster; // JSON names match our types

			// For example, an int parameter gets a ParameterCasterInt32, while a decimal or any
			// other unlisted type reaches the else branch and throws.
			if (type == typeof (System.DateTime))
				caster = new ParameterCasterDateTime(name, position);
			else if (type == typeof (float))
				caster = new ParameterCasterSingle(name, position);
			else if (type == typeof (int))
				caster = new ParameterCasterInt32(name, position);
			else if (type == typeof (uint))
				caster = new ParameterCasterUInt32(name, position);
			else if (type == typeof (ulong))
				caster = new ParameterCasterUInt64(name, position);
			else if (type == typeof (short))
				caster = new ParameterCasterInt16(name, position);
			else if (type == typeof (ushort))
				caster = new ParameterCasterUInt16(name, position);
			else if (type == typeof (byte))
				caster = new ParameterCasterByte(name, position);
			else if (type == typeof (sbyte))
				caster = new ParameterCasterSByte(name, position);
			else
				throw new System.Exception(string.Format(
					"Method {0} contains a parameter type [{1}] which cannot be invoked through CRPC",
					method, type.ToString()));

			return caster;
		}

		public IEnumerable<IParameterCaster> ParameterCasters
		{
			get
			{
				// Yields from the live list lazily rather than from a copy.
				foreach (IParameterCaster caster in _paramCasters)
					yield return caster;
			}
		}

	}
}
