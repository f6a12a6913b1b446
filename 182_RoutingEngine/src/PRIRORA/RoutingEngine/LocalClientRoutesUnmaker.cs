using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Manager class that unmakes routes of the local routing client.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class LocalClientRoutesUnmaker
    {
        /// <summary>
        /// SeverityTraceSource this class will trace to.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "RoutingEngine.LocalClientRoutesUnmaker",
                SourceLevels.Information);

        /// <summary>
        /// Object used for locking portions of the code that should only be executed synchronously.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Instance of the Router that will be used to unmake the routes.
        /// </summary>
        private readonly Router router;

        /// <summary>
        /// HostID of the local routing client.
        /// </summary>
        private readonly HostID localClientID;

        /// <summary>
        /// The id of the next group of tracing events.
        /// </summary>
        private int groupCount;

        /// <summary>
        /// Initializes a new instance of the LocalClientRoutesUnmaker class.
        /// </summary>
        /// <param name="router">Router instance to use for unmaking add routes.</param>
        /// <param name="routingClient">Local routing client that will be used.</param>
        [ImportingConstructor]
        private LocalClientRoutesUnmaker(Router router, IRoutingClient routingClient)
        {
            // The router is kept for the lifetime of this shared instance; every unmake call goes
            // through its RoutingServer.
            this.router = router;
            // The client id is read once at composition, so later changes to the routing client's
            // id are not seen here.
            localClientID = routingClient.ClientId;
        }

        /// <summary>
        /// Get the id of the next group of tracing events.
        /// </summary>
        /// <returns>Id of the next trace group.</returns>
        private int GetNextTraceGroup()
        {
            // Two callers must never get the same group id, so read and increment happen together
            // under the lock.
            int traceGroup;
            lock (syncObject)
            {
                traceGroup = groupCount;
                groupCount = groupCount + 1;
            }

            return traceGroup;
        }

        /// <summary>
        /// Unmake all routes belonging to the local routing client.
        /// </summary>
        public void UnmakeAllRoutes()
        {
            int traceGroup = GetNextTraceGroup();

            // This count is only for the trace line and may already be stale when the unmake
            // starts.
            int routeCount = RouteDatabase.Instance.GetRoutesOfClient(NetManager.Instance.LocalId).Length;
            trace.TraceEvent(
                TraceEventType.Information,
                traceGroup,
                "Starting to unmake all routes belonging to the local routing client (current: {0}).",
                routeCount);

            // The before and after counts bracket this call, so a nonzero finishing count shows
            // routes that survived it.
            router.RoutingServer.UnmakeAllRoutesOfClient(localClientID, "UnmakeAllRoutes");

            routeCount = RouteDatabase.Instance.GetRoutesOfClient(NetManager.Instance.LocalId).Length;
            trace.TraceEvent(
                TraceEventType.Information,
                traceGroup,
                "Finished unmaking all routes belonging to the local routing client (current: {0}).",
                routeCount);
        }

        /// <summary>
        /// Unmake all routes belonging to the local routing client within the specified domain.
        /// </summary>
        public void UnmakeAllRoutesWithinDomain(Address scopeAddress, System.Action<string> reportFailuresAction)
        {
            // The callback is passed straight through to the routing server, so it must be set
            // before any work starts.
            PriroraAssert.Assert(reportFailuresAction != null, "reportFailuresAction != null");

            int traceGroup = GetNextTraceGroup();

            // Resolving the domain first means an unknown address throws before anything is traced
            // or unmade.
            DomainName scopeDomainName = NetManager.Instance.Domains.Lookup(scopeAddress);
            if (scopeDomainName == null)
            {
                throw new System.ArgumentException("Provided address does not resolve to a valid domain", nameof(scopeAddress));
            }

            trace.TraceEvent(
                TraceEventType.Information,
                traceGroup,
                "Starting to unmake all routes belonging to the local routing client within {0}.",
                scopeDomainName);

            // Per-route failures are reported through the callback rather than thrown, so this
            // method returns normally even when some routes remain.
            router.RoutingServer.UnmakeAllRoutesOfClientWithinDomain(
                localClientID,
                scopeAddress,
                reportFailuresAction,
                "UnmakeAllRoutesWithinDomain");

            trace.TraceEvent(
                TraceEventType.Information,
                traceGroup,
                "Finished unmaking all routes belonging to the local routing client within {0}.",
                scopeDomainName);
        }

        /// <summary>
        /// Drop all external routes of the local routing client.
        /// </summary>
        public void DropExternalRoutes()
        {
            int traceGroup = GetNextTraceGroup();

            // A route counts as external when either end is on another host; only routes with both
            // ends local are kept.
            Route[] routesBefore =
                RouteDatabase.Instance.GetRoutesOfClient(localClientID).Where(
                    route => !route.Source.Address.HostID.Equals(localClientID)
                             || !route.Destination.Address.HostID.Equals(localClientID)).ToArray();

            trace.TraceEvent(
                TraceEventType.Information,
                traceGroup,
                "Starting to drop all external routes belonging to the local routing client (current: {0}).",
                routesBefore.Length);

            // Exactly the routes counted before are dropped, so an external route added after this
            // snapshot is left in place.
            router.RoutingServer.DropRoutes(routesBefore, "DropExternalRoutes");

            // The filter is repeated so the finishing trace shows how many external routes remain
            // after the drop.
            Route[] routesAfter =
                RouteDatabase.Instance.GetRoutesOfClient(localClientID).Where(
                    route => !route.Source.Address.HostID.Equals(localClientID)
                             || !route.Destination.Address.HostID.Equals(localClientID)).ToArray();

            trace.TraceEvent(
                TraceEventType.Information,
                traceGroup,
                "Finished dropping all external routes belonging to the local routing client (current: {0}).",
                routesAfter.Length);
        }
    }
}
