/*
 * Refreshes local routes when a streaming node registers. The constructor subscribes to the stream
 * manager's registration event. Each registered node ID is wrapped as an address and passed to the
 * shared ReferenceDesignerConditionInfo's ClosePage, which selects and refreshes the affected
 * routes under its own lock.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EmulatorLoaderConditionInfo : IServerBootstrapComponent
    {
        private readonly ReferenceDesignerConditionInfo routesRefresher;

        [ImportingConstructor]
        private EmulatorLoaderConditionInfo(PRIRORA.RoutingEngine.IRoutingContext context, ReferenceDesignerConditionInfo refresher)
        {
            routesRefresher = refresher;
            context.StreamManager.RegisteredStreamingNode += StreamManager_RegisteredStreamingNode;
        }

        private static readonly SeverityTraceSource Tracer = PRIRORA.RoutingEngine.RoutingTraceSource.Trace;

        private void StreamManager_RegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            try
            {
                HostID nodeId = e.Item;
                // A host address makes ClosePage also consider the local host's uninitialised
                // routes, not just the routes that use this node's address.
                routesRefresher.ClosePage(new Address(nodeId));
            }
            finally
            {
                Tracer.TraceEvent(TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            }
        }
    }
}
