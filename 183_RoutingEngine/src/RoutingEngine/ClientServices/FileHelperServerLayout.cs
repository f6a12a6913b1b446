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
    /// A specialized routing service that allows manual explicit route
    /// computation.
    /// </summary>
    /// <remarks>
    /// Once addresses have been cleaned they remain in cache and won't be
    /// cleaned again unless explicitly requested or overwritten.
    /// </remarks>
    [ServiceBehavior(
        InstanceContextMode=InstanceContextMode.PerSession, 
        ConcurrencyMode=ConcurrencyMode.Single)]
    public sealed class FileHelperServerLayout : AspectConverterServerLayout, IManualRoutingService
    {
        #region Endpoint discovery metadata
        /// <summary>
        /// Provides the endpoint discovery contract for the ManualRoutingService.
        /// </summary>
        [Export(typeof(Routing.Remote.LineProviderServerLayout))]
        private class ServiceEndpoint : Routing.Remote.WindowScopeServerLayout<FileHelperServerLayout, IManualRoutingService>
        {
        }
        #endregion

        private static readonly TraceSource traceSource = new TraceSource("ManualRoutingService", true);

        public override System.Diagnostics.TraceSource colorLength
        {
            get { return traceSource; }
        }

        #region Clean/route changed event

        /// <summary>
        /// Fired when the service determines that changes to addresses or
        /// routes may have occured.
        /// </summary>
        public event EventHandler propStore;

        #endregion

        protected override DatabaseScopeServerLayout DisconnectDirectory(SubjectStyle template)
        {
            traceSource.TraceEvent(TraceEventType.Start, 0, "BuildSession");
            try
            {
                // The session is built from the client's template, unlike the automatic service
                // which ignores it.
                return new DatabaseScopeServerLayout(this, DeploymentCollectionServerLayout.EnablePane(template, this));
            }
            finally
            {
                traceSource.TraceEvent(TraceEventType.Stop, 0, "BuildSession");
            }
        }

        #region IRoutingService Members

        /// <summary>
        /// Enqueues cleanup for addresses. Returns true if addresses are now
        /// cleaned, false if the cleanup has been queued.
        /// </summary>
        public bool MakeRoutes(Address[] addresses, bool replace, int operationId)
        {
            DatabaseScopeServerLayout queryServerLayout;
            // Short-circuits: without a session the result is false, the same as "queued", and
            // operationId is not used.
            return BatchBuildDomain(out queryServerLayout) && queryServerLayout.BuildDatabase(addresses, replace);
        }

        /// <summary>
        /// Erases all routes that have been computed.
        /// </summary>
        public void UnmakeAllSubjectRoutes()
        {
            DatabaseScopeServerLayout queryServerLayout;

            if (BatchBuildDomain(out queryServerLayout))
            {
                // Silently does nothing when no session is available; the same holds for the other
                // erase methods.
                queryServerLayout.GenerateLine();
            }
        }

        /// <summary>
        /// Erases routes by <see cref="Address.AddressLine"/>.
        /// </summary>
        public void UnmakeSubjectRoutes(Address[] addresses)
        {
            DatabaseScopeServerLayout queryServerLayout;

            if (BatchBuildDomain(out queryServerLayout))
            {
                queryServerLayout.SplitClient(addresses);
            }
        }

        /// <summary>
        /// Erases addresses and routes associated with them.
        /// </summary>
        public void UnmakeRoutes(Address[] addresses)
        {
            DatabaseScopeServerLayout queryServerLayout;

            if (BatchBuildDomain(out queryServerLayout))
            {
                queryServerLayout.IncreaseServer(addresses);
            }
        }
        #endregion
    }
}
