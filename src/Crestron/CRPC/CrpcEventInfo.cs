/*
 * Plain data holder grouping a transport layer, an event name, a handle string, an ICrpcObject and
 * the reflected EventInfo, with no behavior of its own.
 */
using System.Reflection;
using Crestron.CRPC.Common;

namespace Crestron.CRPC
{
    public class CrpcEventInfo
    {
        #region Properties

        public IClientTransportLayer TransportLayer { get; set; }

        public string EventName { get; set; }

        public string Handle { get; set; }

        public ICrpcObject Object { get; set; }

        #endregion

        #region Fields

        public EventInfo EventInfo;

        #endregion
    }
}
