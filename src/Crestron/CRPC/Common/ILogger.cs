/*
 * Where CrpcService writes its log lines, given by the caller of Initialize(name, logger).
 */
namespace Crestron.CRPC.Common
{
	public enum LogLevel
	{
		Error,
		Info,
		Verbose,
		Trace
	}

	public interface ILogger
	{
		void WriteLine(LogLevel level, string message);
	}
}
