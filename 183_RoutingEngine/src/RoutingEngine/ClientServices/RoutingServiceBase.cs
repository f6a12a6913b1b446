using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Base class which implements all the common methods that all <see cref="IRoutingService"/> implementations use.
    /// </summary>
    internal abstract class RoutingServiceBase : MultipleSessionServiceBase<RoutingSession, IRoutingServiceCallback>
    {
        protected RoutingServiceBase(string serviceName, SeverityTraceSource traceSource)
            : base(serviceName, traceSource)
        {
        }

        #region IRoutingService implementation

        public override void SendMessage(MsgEventArgs message)
        {
            // Every message is passed on to the registered client callbacks through
            // MakeAnnouncement.
            MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

        #endregion
    }
}
