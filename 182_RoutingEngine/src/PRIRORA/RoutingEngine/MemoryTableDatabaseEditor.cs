/*
 * Drops every route that visits a streaming node when the stream manager reports that node
 * deregistering. As a shared composition part it is built once per container. Its constructor
 * subscribes the handler, so composing the part is all it needs to start working. The handler
 * wraps the work in Start and Stop trace events and passes the node's host ID to
 * DropRoutesVisitingNode. That method asks the route table for the routes visiting the host and
 * hands each one to the routing server.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Handles registered streaming node deregistration events to auto adjust routes when
    /// streaming nodes are disconnected.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MemoryTableDatabaseEditor : ServerBootstrapComponent
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "RoutingEngine.AutoAdjustment.StreamingNodeDeregistrationHandler",
                SourceLevels.Information);

        private readonly IRoutingContext context;

        [ImportingConstructor]
        private MemoryTableDatabaseEditor(IRoutingContext context)
        {
            this.context = context;

            // Subscribing in the constructor means the handler runs for any deregistration raised
            // after the part is composed.
            context.StreamManager.DeregisteringStreamingNode +=
                StreamManager_DeregisteringStreamingNode;
        }

        private void DropRoutesVisitingNode(HostID node)
        {
            Route[] routes = context.Routes.GetRoutesVisitingNode(node);

            // When no route visits the node, this returns before the node name is formatted or any
            // trace line is written.
            if (routes.Length == 0)
            {
                return;
            }

            string nodeString = node.ToDecoratedString(context.NetManager, DecoratedStringFlags.Name);

            trace.TraceEvent(TraceEventType.Information, 0,
                             string.Format(
                                 "Starting to automatically drop {0} routes due to streaming node at {1} being unregistered.",
                                 routes.Length, nodeString));

            foreach (Route route in routes)
            {
                // Routes are dropped one at a time with the same reason string. If a drop throws,
                // the remaining routes are not dropped and the exception reaches the handler's
                // finally block.
                context.RoutingServer.DropRoute(route, "UnmakeRoutesVisitingNode");
            }

            trace.TraceEvent(TraceEventType.Information, 0, "Finished dropping routes.");
        }

        private void StreamManager_DeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            trace.TraceEvent(TraceEventType.Start, 0,
                             string.Format(
                                 "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.",
                                 e));

            // The finally block writes the Stop event even when dropping throws. The exception
            // itself still propagates to whatever raised the event.
            try
            {
                DropRoutesVisitingNode(e.Item);
            }

            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0,
                                 string.Format(
                                     "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.",
                                     e));
            }
        }
    }
}
