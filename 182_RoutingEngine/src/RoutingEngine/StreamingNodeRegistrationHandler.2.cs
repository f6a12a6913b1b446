/*
 * When the stream manager registers a streaming node, the shared `RoutesRefresher` is asked to
 * refresh routes for an address built from the node's host ID. Local routes whose activity
 * disagrees with that domain's status are then made or reinitialised. Start and Stop traces
 * bracket the work, with Stop written even on failure.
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
    internal sealed class StreamingNodeRegistrationHandler : IServerBootstrapComponent
    {
        /// <summary>
        /// Uses the common routing trace source rather than a source of its own.
        /// </summary>
        private static readonly SeverityTraceSource tracer = RoutingTraceSource.Trace;
        private readonly RoutesRefresher refresher;

        [ImportingConstructor]
        private StreamingNodeRegistrationHandler(IRoutingContext routingContext, RoutesRefresher refresher)
        {
            this.refresher = refresher;
            routingContext.StreamManager.RegisteredStreamingNode += StreamManager_RegisteredStreamingNode;
        }

        private void StreamManager_RegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            // The format argument goes to `TraceEvent`, which formats the message itself.
            tracer.TraceEvent(TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            try
            {
                var hostId = e.Item;
                refresher.RefreshRoutesForLocalAddress(new Address(hostId));
            }
            finally
            {
                tracer.TraceEvent(TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            }
        }
    }
}
