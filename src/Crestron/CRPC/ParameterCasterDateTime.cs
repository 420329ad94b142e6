/*
 * Converts a JSON string parameter to a DateTime, rejecting null with a ParamIncorrectType error.
 */
using System;
using Newtonsoft.Json.Linq;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
	internal class ParameterCasterDateTime : ParameterCasterBase
	{
		public ParameterCasterDateTime(string name, int ix)
			: base(name, ix)
		{
		}

		public override object PerformCast(object src)
		{
			// JSON -> DateTime
			if (src == null)
				throw new CrpcJsonException(
					CrpcConstants.JsonRpc2Errors.INVALID_PARAMS,
					string.Format("The value for parameter {0} is null", ParameterName),
					null);

			// A non-string value fails this cast, and DateTime.Parse uses the current culture and
			// throws on text it cannot parse.
			var dateText = (string)src;
			return DateTime.Parse(dateText);
		}
	}
}
