/*
 * Reacts to a streaming node being deregistered by dropping, through the routing server, every
 * route that visits that node. Subscribing in the constructor means the handler is live as soon as
 * MEF builds this shared bootstrap part. Start and Stop traces bracket each event, and all traces
 * use event id 0.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamingNodeDeregistrationHandler : IServerBootstrapComponent
    {
        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("RoutingEngine.AutoAdjustment.StreamingNodeDeregistrationHandler", SourceLevels.Information);
        private readonly IRoutingContext _context;

        [ImportingConstructor]
        private StreamingNodeDeregistrationHandler(IRoutingContext routingContext)
        {
            _context = routingContext;
            routingContext.StreamManager.DeregisteringStreamingNode += StreamManager_DeregisteringStreamingNode;
        }

        private void UnmakeRoutesVisitingNode(HostID hostId)
        {
            var routesVisitingNode = _context.Routes.GetRoutesVisitingNode(hostId);
            // Returns without tracing when no route visits the node.
            if (routesVisitingNode.Length == 0)
                return;

            // `DecoratedStringFlags.IP_ADDRESS` is used only to format the node for the trace
            // message.
            var decoratedString = hostId.ToDecoratedString(_context.NetManager, DecoratedStringFlags.IP_ADDRESS);
            tracer.TraceEvent(TraceEventType.Information, 0, string.Format("Starting to automatically drop {0} routes due to streaming node at {1} being unregistered.", routesVisitingNode.Length, decoratedString));
            foreach (var route in routesVisitingNode)
                _context.RoutingServer.DropRoute(route, "UnmakeRoutesVisitingNode");
            tracer.TraceEvent(TraceEventType.Information, 0, "Finished dropping routes.");
        }

        private void StreamManager_DeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            tracer.TraceEvent(TraceEventType.Start, 0, string.Format("StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e));
            // `finally` pairs the Stop trace with the Start even if a drop throws; the exception
            // still reaches whoever raised the event.
            try
            {
                UnmakeRoutesVisitingNode(e.Item);
            }
            finally
            {
                tracer.TraceEvent(TraceEventType.Stop, 0, string.Format("StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e));
            }
        }
    }
}
