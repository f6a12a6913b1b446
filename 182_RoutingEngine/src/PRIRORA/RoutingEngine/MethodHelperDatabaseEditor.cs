/*
 * Refreshes the local host's routes when a streaming node registers. It does this by passing the
 * node's address to the shared OptionsSetDatabaseEditor, whose UncheckConnection decides which
 * routes to refresh. The subscription is made in the constructor, so composing the part is enough
 * to activate it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Refreshes the local routes that use a streaming node when that node
    /// registers.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MethodHelperDatabaseEditor : ServerBootstrapComponent
    {
        private static readonly SeverityTraceSource trace =
            RoutingTraceSource.Trace;

        private readonly OptionsSetDatabaseEditor refresher;

        [ImportingConstructor]
        private MethodHelperDatabaseEditor(IRoutingContext context, OptionsSetDatabaseEditor refresher)
        {
            // OptionsSetDatabaseEditor is exported as a shared part, so this is the instance other
            // importers get too. Its syncRoot lock therefore serialises this refresh with their
            // route changes.
            this.refresher = refresher;

            context.StreamManager.RegisteredStreamingNode +=
                StreamManager_RegisteredStreamingNode;
        }

        private void StreamManager_RegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);

            try
            {
                HostID hostId = e.Item;

                // Wrapping the host ID in an Address lets UncheckConnection look the host up as a
                // domain. If that lookup finds nothing, it returns without refreshing.
                refresher.UncheckConnection(new Address(hostId));
            }

            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            }
        }
    }
}
