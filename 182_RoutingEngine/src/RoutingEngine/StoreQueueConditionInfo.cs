/*
 * Drops every route that visits a streaming node while that node is deregistering. The constructor
 * subscribes to the stream manager's deregistering event. The handler looks up the routes visiting
 * the node and asks the routing server to drop each one. When there are routes to drop, the batch
 * is bracketed by Start and Stop trace events that share one message.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StoreQueueConditionInfo : IServerBootstrapComponent
    {
        private readonly PRIRORA.RoutingEngine.IRoutingContext routingContext;

        [ImportingConstructor]
        private StoreQueueConditionInfo(PRIRORA.RoutingEngine.IRoutingContext context)
        {
            routingContext = context;
            context.StreamManager.DeregisteringStreamingNode += StreamManager_DeregisteringStreamingNode;
        }

        private static readonly SeverityTraceSource Tracer = PRIRORA.RoutingEngine.RoutingTraceSource.Trace;

        private void DropRoutesVisitingNode(PRIRORA.SolraLor.HostID nodeId)
        {
            // An empty result returns before any formatting or batch tracing, so a node with no
            // routes leaves only the handler's own Start and Stop lines.
            PRIRORA.RoutingEngine.Route[] routes = routingContext.Routes.GetRoutesVisitingNode(nodeId);
            if (routes.Length == 0)
            {
                return;
            }
            string nodeName = nodeId.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.MaskedIp);
            // One message string serves both the Start and the Stop event, so the two lines of a
            // batch match. For example, 4 routes give "Automatically dropping 4 routes due to
            // streaming node at <name> being unregistered." twice.
            string message = string.Format("Automatically dropping {0} routes due to streaming node at {1} being unregistered.", routes.Length, nodeName);
            Tracer.TraceEventAlways(TraceEventType.Start, 0, message);
            foreach (PRIRORA.RoutingEngine.Route route in routes)
            {
                // Each route is dropped individually, with a reason string passed alongside it to
                // the routing server.
                routingContext.RoutingServer.DropRoute(route, "UnmakeRoutesVisitingNode");
            }
            Tracer.TraceEventAlways(TraceEventType.Stop, 0, message);
        }

        private void StreamManager_DeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e);
            try
            {
                DropRoutesVisitingNode(e.Item);
            }
            finally
            {
                // Runs in finally so the handler's Stop trace follows its Start trace, even when
                // dropping a route throws.
                Tracer.TraceEvent(TraceEventType.Stop, 0, "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e);
            }
        }
    }
}
