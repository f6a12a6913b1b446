/*
 * Abstract base for routing services that keep a FormDesignerOutlineAttribute for each session and
 * talk back to clients through IRoutingServiceCallback.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    abstract class AssistantTokenOutlineAttribute : IconQueueOutlineAttribute<FormDesignerOutlineAttribute, IRoutingServiceCallback>, IRoutingService
    {
        protected AssistantTokenOutlineAttribute(string serviceName, SeverityTraceSource traceSource)
            : base(serviceName, traceSource)
        {
        }

        public override void SendMessage(MsgEventArgs message)
        {
            // The message is captured by the lambda, so MakeAnnouncement decides which callbacks
            // get ProcessMessage with it.
            this.MakeAnnouncement(callback => callback.ProcessMessage(message));
        }
    }
}
