/*
 * Converts an incoming parameter value, which must be a boxed double, to a float. Null and values
 * outside float's range throw an invalid-params error naming the parameter.
 */
namespace Crestron.CRPC
{
    class ParameterCasterSingle : ParameterCasterBase
    {
        public ParameterCasterSingle(string name, int ix)
            : base(name, ix)
        {
        }

        public override object PerformCast(object src)
        {
            if (src == null)
                throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The value for parameter {0} is null", ParameterName), null);

            // This is an unboxing cast, so it succeeds only when src is a boxed double.
            double srcDouble = (double)src;
            // A value such as 1e39, above float.MaxValue (about 3.4e38), fails this check. NaN
            // fails it too, because every comparison with NaN is false.
            if (srcDouble >= float.MinValue && srcDouble <= float.MaxValue)
            {
                // In-range values are rounded to the nearest float, so 0.1 becomes about
                // 0.100000001.
                return (float)srcDouble;
            }

            throw new CrpcJsonException(CrpcConstants.JsonRpc2Errors.INVALID_PARAMS, string.Format("The parameter value for {0} is out of range", ParameterName), null);
        }
    }
}
