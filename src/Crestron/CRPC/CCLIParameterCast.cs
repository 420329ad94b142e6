/*
 * Converts JSON numbers, which arrive boxed as long, into the narrower integer types a target
 * method declares. Null and out-of-range values are rejected with an InvalidParams error that
 * names the parameter.
 */
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	internal class ParameterCasterUInt16 : ParameterCasterBase
	{
		/// <summary>
		/// Initializes a new instance of the ParameterCasterUInt16 class.
		/// </summary>
		/// <param name="name">The parameter name</param>
		/// <param name="ix">The parameter index</param>
		public ParameterCasterUInt16(string name, int ix) : base(name, ix)
		{
		}

		public override object PerformCast(object src)
		{
			if (src == null) throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", base.ParameterName));
			// Unboxing requires src to be a boxed long; any other boxed type, such as a double,
			// throws InvalidCastException here rather than a JSON-RPC error.
			long l = (long)src;
			// For example 300 becomes the ushort 300, while -1 or 70000 fall outside 0..65535 and
			// are rejected.
			if ((l >= 0) && (l <= ushort.MaxValue)) {
				return (ushort)l;
			}
			throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", base.ParameterName));
		}
	}

	internal class ParameterCasterInt32 : ParameterCasterBase
	{
		/// <summary>
		/// Initializes a new instance of the ParameterCasterInt32 class.
		/// </summary>
		/// <param name="name">The parameter name</param>
		/// <param name="ix">The parameter index</param>
		public ParameterCasterInt32(string name, int ix) : base(name, ix)
		{
		}

		public override object PerformCast(object src)
		{
			if (src == null) throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", base.ParameterName));
			long l = (long)src;
			// Example: 3000000000 exceeds int.MaxValue and is rejected.
			if ((l >= int.MinValue) && (l <= int.MaxValue)) {
				return (int)l;
			}
			throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", base.ParameterName));
		}
	}
}
