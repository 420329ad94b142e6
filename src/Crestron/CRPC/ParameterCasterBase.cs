/*
 * Converts JSON numeric parameter values to narrower integer types before they are passed on. Each
 * caster stores the parameter's name and position. PerformCast rejects null, unboxes the value as
 * a long and checks its range. It throws InvalidParams, naming the parameter, for null or
 * out-of-range input.
 */
using System;

using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	internal abstract class ParameterCasterBase : IParameterCaster
	{
		readonly string _paramName;
		readonly int _paramIndex;

		public string ParameterName { get { return _paramName; } }
		public int ParameterIndex { get { return _paramIndex; } }

		public ParameterCasterBase(string name, int ix) { _paramName = name; _paramIndex = ix; }

		#region IParameterCaster Members

		public abstract object PerformCast(object src);

		#endregion
	}

	internal class ParameterCasterSByte : ParameterCasterBase
	{
		public ParameterCasterSByte(string name, int ix)
			: base(name, ix)
		{
		}

		public override object PerformCast(object src)
		{
			if (src == null)
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", ParameterName));

			// This is an unboxing cast, so src must be a boxed long, the type Json.NET produces
			// for JSON integers. Any other boxed type throws InvalidCastException rather than a
			// CrpcJsonException.
			var result = (long)src;

			// Multiplying by 1L widens the bounds to long. Example: 127 and -128 pass, while 128
			// and -129 are rejected.
			if (result >= SByte.MinValue * 1L && result <= SByte.MaxValue * 1L)
			{
				return (sbyte)result;
			}
			else
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", ParameterName));
		}
	}

	internal class ParameterCasterInt16 : ParameterCasterBase
	{
		public ParameterCasterInt16(string name, int ix)
			: base(name, ix)
		{
		}

		public override object PerformCast(object src)
		{
			if (src == null)
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", ParameterName));

			var result = (long)src;

			// The accepted range is -32768 to 32767, so 40000 is rejected instead of wrapping to a
			// negative value.
			if (result >= Int16.MinValue * 1L && result <= Int16.MaxValue * 1L)
			{
				return (Int16)result;
			}
			else
				throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", ParameterName));
		}
	}
}
