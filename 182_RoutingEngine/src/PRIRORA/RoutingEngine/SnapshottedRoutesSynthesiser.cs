/*
 * Loads a router snapshot and remakes its routes one by one. A snapshot whose JoinAspect is false
 * is rejected with an error trace and a false result. Otherwise the routes are loaded from the
 * snapshot and the hosts are resolved from its network snapshot. Each route is then passed, with
 * those same hosts, to the shared route maker.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Re-synthesises snapshotted routes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SnapshottedRoutesSynthesiser
    {
        #region Private & Internal

        [ImportingConstructor]
        private SnapshottedRoutesSynthesiser(
            DomainFactoryRegistryTree routeTransitionFactory,
            SnapshottedRouteMaker snapshottedRouteMaker)
        {
            this.routeTransitionFactory = routeTransitionFactory;
            this.snapshottedRouteMaker = snapshottedRouteMaker;
        }

        private readonly DomainFactoryRegistryTree routeTransitionFactory;
        private readonly SnapshottedRouteMaker snapshottedRouteMaker;
        private static readonly TraceSource trace = DriveLayoutRegistryTree.urlList;

        #endregion

        #region Instance

        /// <summary>
        /// Loads and synthesises the given snapshot.
        /// </summary>
        public bool Synthesise(Router.Snapshot snapshot)
        {
            if (!snapshot.JoinAspect)
            {
                SnapshottedRoutesSynthesiser.trace.TraceEvent(TraceEventType.Error, 0, "Snapshot is not valid for loading.");
                return false;
            }

            // C# evaluates arguments left to right, so the routes are loaded before the hosts are
            // resolved. Every route is made against this single host array.
            return this.MakeRoutes(this.routeTransitionFactory.LoadControl(snapshot.Routes).ToArray(), this.ResolveHosts(snapshot));
        }
        #endregion

        #region Private

        /// <summary>
        /// Always returns true. Failures inside MakeRoute are logged there and not returned, so
        /// true only means the snapshot passed the JoinAspect check.
        /// </summary>
        private bool MakeRoutes(Route[] routes, SnapshottedHost[] hosts)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(
                TraceEventType.Information,
                0,
                "Starting to make snapshotted routes (count: {0}).",
                routes.Length);

            foreach (var route in routes)
            {
                this.snapshottedRouteMaker.MakeRoute(route, hosts);
            }

            SeverityTraces.SystemEventTrace.TraceEvent(
                TraceEventType.Information,
                0,
                "Finished making snapshotted routes (count: {0}).",
                routes.Length);

            return true;
        }

        private SnapshottedHost[] ResolveHosts(Router.Snapshot snapshot)
        {
            return this.routeTransitionFactory.UnregisterEditor.ResolveHostsInSnapshot(snapshot.NetSnapshot);
        }

        #endregion
    }
}
