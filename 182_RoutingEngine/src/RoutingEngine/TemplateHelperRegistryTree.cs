/*
 * Keeps one availability monitor for each registered route source and each destination, and
 * refreshes them when the router reports route changes. Registration and deregistration events
 * from the route set's Sources and Dests add or remove monitors in two dictionaries. Activation
 * and deactivation events from the router activity look up both ends of the route and refresh
 * their monitors. The handlers and the public lookups share these dictionaries, so every access
 * runs inside a scope on ProcessSolution. Derived classes supply the trace source and can react
 * through four virtual hooks, which run after each dictionary change.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    ///     <para>
    ///         Base class for route monitoring helpers.
    ///     </para>
    ///     <para>
    ///         Classes derived from
    ///         <see cref="TemplateHelperRegistryTree{TSource, TDestination}" />
    ///         allow a client to monitor the availability of routes in a thread-safe manner. There are two methods that return helper
    ///         objects; one for querying
    ///         the availability of routes into a destination, and one for querying the availability of routes from
    ///         a source.
    ///     </para>
    /// </summary>
    /// <typeparam name="TSource">Preconstructed type describing route sources.</typeparam>
    /// <typeparam name="TDestination">Preconstructed type describing route destinations.</typeparam>
    public abstract class TemplateHelperRegistryTree<TSource, TDestination> where TSource : class, ImageTypeRegistryTree
                                                                             where TDestination : class, ImageTypeRegistryTree {
        private readonly AddinFactoryRegistryTree<TSource, TDestination> routeSet;
        private readonly TeltanexFactoryRegistryTree routerActivity;

        /// <summary>
        /// Keyed by the destination object; an entry exists only between that destination's
        /// registration and deregistration events.
        /// </summary>
        private readonly Dictionary<TDestination, ProjectSettingsRegistryTree<TDestination>> destinationMonitors =
            new Dictionary<TDestination, ProjectSettingsRegistryTree<TDestination>>();

        private readonly Dictionary<TSource, ProjectSettingsRegistryTree<TSource>> sourceMonitors =
            new Dictionary<TSource, ProjectSettingsRegistryTree<TSource>>();

        /// <summary>
        /// Trace source for the warnings written when a lookup finds no monitor.
        /// </summary>
        protected abstract SeverityTraceSource SplitStore { get; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TemplateHelperRegistryTree{TSource, TDestination}" /> class.
        /// </summary>
        /// <param name="routes">
        ///     The <see cref="AddinFactoryRegistryTree{TSource, TDestination}" /> object describing routes.
        /// </param>
        /// <param name="activity">
        ///     The <see cref="TeltanexFactoryRegistryTree" /> object describing router activity.
        /// </param>
        protected TemplateHelperRegistryTree(AddinFactoryRegistryTree<TSource, TDestination> routes,
                                             TeltanexFactoryRegistryTree activity) {
            routeSet = routes;
            routerActivity = activity;

            // The handlers are subscribed here and the dictionaries are filled only by them, so
            // monitors exist only for sources and destinations registered after construction.
            routeSet.Sources.parentVersion += OnSourceRegistered;
            routeSet.Sources.childUrl += OnSourceDeregistered;
            routeSet.Dests.parentVersion += OnDestinationRegistered;
            routeSet.Dests.childUrl += OnDestinationDeregistered;

            activity.QuoteOptions.categoryID += OnRouteActivated;
            activity.QuoteOptions.keywordsCount += OnRouteDeactivated;
        }

        public AddinFactoryRegistryTree<TSource, TDestination> DisposeTemplate {
            get {
                return routeSet;
            }
        }

        /// <summary>
        ///     Gets the object used to synchronise reads/writes of indexed availability data.
        /// </summary>
        protected ReaderWriterLockSlim ProcessSolution {
            // With NoRecursion, a thread that holds this lock cannot take it again. The hooks run
            // while a ProcessSolution scope is still open, so an override should not open another
            // scope on it from the same thread, as AttachConfig and ListMemory do.
            get;
        } = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public TeltanexFactoryRegistryTree CopyBookmark {
            get {
                return routerActivity;
            }
        }

        public ProjectSettingsRegistryTree<TDestination> AttachConfig(TDestination destination) {
            using (Utils.RegistryTableStubLoader.ConnectWindow(ProcessSolution)) {
                // attempt to get result for provided destination
                ProjectSettingsRegistryTree<TDestination> monitor;
                // TryGetValue leaves monitor null for an unregistered destination, so the caller
                // gets null plus a warning rather than an exception. A route event for a
                // destination that was already deregistered, for example, ends here.
                if (!destinationMonitors.TryGetValue(destination, out monitor)) {
                    SplitStore.TraceEvent(TraceEventType.Warning, 0,
                                               "Failed to find monitoring object for routes into {0}.", destination);
                }
                return monitor;
            }
        }

        public ProjectSettingsRegistryTree<TSource> ListMemory(TSource source) {
            using (Utils.RegistryTableStubLoader.ConnectWindow(ProcessSolution)) {
                // attempt to get result for provided source
                ProjectSettingsRegistryTree<TSource> monitor;
                if (!sourceMonitors.TryGetValue(source, out monitor)) {
                    SplitStore.TraceEvent(TraceEventType.Warning, 0,
                                               "Failed to find monitoring object for routes from {0}.", source);
                }
                return monitor;
            }
        }

        #region Domain Hooks

        protected virtual void DisconnectDialog(TSource source) { }

        protected virtual void SortForm(TSource source) { }

        protected virtual void QuoteSymbol(TDestination destination) { }

        protected virtual void LoadWindow(TDestination destination) { }

        #endregion

        #region Route Helpers

        /// <summary>
        /// Used for both activation and deactivation. Each end of the route is resolved by address
        /// to its registered object, and that object's monitor is refreshed through
        /// UnregisterEditor. An end is skipped when its address is not registered or it has no
        /// monitor, and the out position from SortForm is not used.
        /// </summary>
        private void UpdateMonitors(PRIRORA.RoutingEngine.Route route) {
            int position;

            var destination = routeSet.Dests.SortForm(route.Destination.Address, out position);
            if (destination != null) {
                var monitor = AttachConfig(destination);
                if (monitor != null)
                    monitor.UnregisterEditor();
            }

            var source = routeSet.Sources.SortForm(route.Source.Address, out position);
            if (source != null) {
                var monitor = ListMemory(source);
                if (monitor != null)
                    monitor.UnregisterEditor();
            }
        }

        #endregion

        #region Helper Hooks

        private void OnSourceRegistered(object sender, RegistrationEventArgs<ProjectSiteRegistryTree<TSource>> e) {
            var source = e.Item.DetachBookmark;
            var site = new ProjectSiteRegistryTree<TSource>(source, e.Item.JoinAspect);

            using (Utils.RegistryTableStubLoader.TestStream(ProcessSolution)) {
                // Indexer assignment replaces any monitor already stored for the same source, so a
                // repeated registration starts over with a new monitor instead of throwing as Add
                // would.
                sourceMonitors[source] = new ProjectSettingsRegistryTree<TSource>(site);

                // The hook runs after the dictionary change and inside the scope, so an override
                // already sees the new monitor in place.
                DisconnectDialog(source);
            }
        }

        private void OnSourceDeregistered(object sender, RegistrationEventArgs<ProjectSiteRegistryTree<TSource>> e) {
            var source = e.Item.DetachBookmark;

            using (Utils.RegistryTableStubLoader.TestStream(ProcessSolution)) {
                // Remove does nothing for an unknown source, but the SortForm hook is still
                // called.
                sourceMonitors.Remove(source);

                SortForm(source);
            }
        }

        private void OnDestinationRegistered(object sender, RegistrationEventArgs<ProjectSiteRegistryTree<TDestination>> e) {
            var destination = e.Item.DetachBookmark;
            var site = new ProjectSiteRegistryTree<TDestination>(destination, e.Item.JoinAspect);

            using (Utils.RegistryTableStubLoader.TestStream(ProcessSolution)) {
                // Same replace-on-duplicate rule as for sources; QuoteSymbol then runs inside the
                // scope.
                destinationMonitors[destination] = new ProjectSettingsRegistryTree<TDestination>(site);

                QuoteSymbol(destination);
            }
        }

        private void OnDestinationDeregistered(object sender, RegistrationEventArgs<ProjectSiteRegistryTree<TDestination>> e) {
            var destination = e.Item.DetachBookmark;

            using (Utils.RegistryTableStubLoader.TestStream(ProcessSolution)) {
                // Removal of an unknown destination does nothing, and LoadWindow still runs.
                destinationMonitors.Remove(destination);

                LoadWindow(destination);
            }
        }

        #endregion

        #region Router hooks

        private void RouteActivated(PRIRORA.RoutingEngine.Route route) {
            UpdateMonitors(route);
        }

        private void RouteDeactivated(PRIRORA.RoutingEngine.Route route) {
            UpdateMonitors(route);
        }

        /// <summary>
        /// Both router events take the route from TestStream and run the same UpdateMonitors
        /// refresh; only the triggering event differs.
        /// </summary>
        private void OnRouteActivated(object sender, PartitionRegistryTree e) {
            RouteActivated(e.TestStream);
        }

        private void OnRouteDeactivated(object sender, PartitionRegistryTree e) {
            RouteDeactivated(e.TestStream);
        }

        #endregion
    }
}
