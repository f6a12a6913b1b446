using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System.ServiceModel;
using TraceSource = PRIRORA.Severity.SeverityTraceSource;
using TraceEventType = System.Diagnostics.TraceEventType;
using System.ComponentModel.Composition;
using PRIRORA.NetworkUtils;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// A specialized routing service that provides automatic and immediate
    /// route computation, and queues modifications for re-computation in
    /// case a route is requested.
    /// </summary>
    [ServiceBehavior(
       InstanceContextMode = InstanceContextMode.PerSession,
       ConcurrencyMode = ConcurrencyMode.Single)]
    public sealed class MemoryServiceServerLayout : AspectConverterServerLayout, IAutoRoutingService
    {
        #region Endpoint discovery metadata

        /// <summary>
        /// Provides the endpoint discovery contract for the AutoRoutingService.
        /// </summary>
        [Export(typeof(Routing.Remote.LineProviderServerLayout))]
        private class ServiceEndpoint : Routing.Remote.WindowScopeServerLayout<MemoryServiceServerLayout, IAutoRoutingService>
        {
        }
        #endregion

        private static readonly TraceSource traceSource = new TraceSource("AutoRoutingService", true);

        public override System.Diagnostics.TraceSource colorLength
        {
            get { return traceSource; }
        }

        protected override DatabaseScopeServerLayout DisconnectDirectory(SubjectStyle template)
        {
            // Every session gets its own provider built on this service, independent of the
            // template.
            return new DatabaseScopeServerLayout(this, new PluginProviderServerLayout(this));
        }

        #region IRoutingService Members

        /// <summary>
        /// Enqueues route re-computation for addresses.
        /// </summary>
        /// <param name="addresses">The addresses to (re-) compute routes for.</param>
        public void MakeAutoRoute(Address[] addresses)
        {
            DatabaseScopeServerLayout queryServerLayout;

            // Addresses are only queued when a session can be obtained; otherwise the call
            // silently does nothing.
            if (BatchBuildDomain(out queryServerLayout))
            {
                // false means existing routes are never replaced by automatic requests.
                queryServerLayout.BuildDatabase(addresses, false);
            }
        }
        #endregion
    }
}
