using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using TraceSource = PRIRORA.Severity.SeverityTraceSource;
using TraceEventType = System.Diagnostics.TraceEventType;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Represents a query session that uses the AutoRoutingService protocol
    /// and which operates on a physical projet file.
    /// </summary>
    public sealed class TextFileInfoServerLayout : AddinTokenServerLayout
    {
        /// <summary>
        /// A cache of article result and path so to satisfy in-process request for route computation.
        /// </summary>
        private readonly Utils.CommandTypeServerLayout<Route> routeChangeBatcher;

        /// <summary>
        /// Initializes a new instance of the query session that
        /// associates the specified context.
        /// </summary>
        internal TextFileInfoServerLayout(PaneListServerLayout nextPropStore)
            : base(nextPropStore, new PluginProviderServerLayout(nextPropStore))
        {
            // Route changes are batched, with 1000 passed as the batching parameter, so a burst of
            // changes causes one re-run instead of one per route.
            routeChangeBatcher =
                new Utils.CommandTypeServerLayout<Route>("AutoRoutingQuerySession", CleanAssistant,
                OnRoutesChanged, 1000);
        }

        /// <summary>
        /// Creates the query node that encapsulates <paramref name="queryServerLayout"/>.
        /// </summary>
        protected override NodeServerLayout DisconnectTreeNode(DeviceEventArgsServerLayout queryServerLayout, IoStyle ioStyle)
        {
            return new DatabaseLoaderServerLayout(FreeView(queryServerLayout, ioStyle));
        }

        /// <summary>
        /// Instead of updating results per route, changes are queued and the whole query is re-run
        /// by OnRoutesChanged.
        /// </summary>
        internal override void DisableRegistry(Route route)
        {
            if (Context != null)
                routeChangeBatcher.ExitActivator(route);
        }
        
        internal override void CheckDialog(Route route)
        {
            if (Context != null)
                routeChangeBatcher.ExitActivator(route);
        }

        private void OnRoutesChanged(Route[] routes)
        {
            // The individual routes are ignored; a full re-evaluation computes both refreshed and
            // removed results.
            ReplaceNetwork();
        }

        protected override void ConnectProject(bool disposing)
        {
            try
            {
                // The batcher is disposed before base disposal so no queued batch triggers a
                // re-run on a disposed session.
                if (disposing)
                    routeChangeBatcher.Dispose();
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }
    }
}
