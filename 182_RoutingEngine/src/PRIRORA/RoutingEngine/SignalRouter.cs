using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Defines a class that monitors devices registered with the routing
    /// framework.
    /// </summary>
    /// <remarks>
    /// <para><see cref="SignalRouter&lt;TSource, TDest&gt;"/> effects two changes to a router's
    /// state:</para>
    /// <list>
    /// <item>Upon the registration or deregistration of devices with a <see cref="RoutableIORegistry&lt;TSource, TDest&gt;"/> 
    /// it creates or removes the monitors that track their routes.</item>
    /// <item>It watches for new routes being established or existing ones being removed and
    /// broadcasts the routes of the affected devices.</item>
    /// <item>Other functions are left to subclasses.</item>
    /// </list>
    /// </remarks>
    public abstract class SignalRouter<TSource, TDest>
        where TSource : class, IRoutable
        where TDest : class, IRoutable
    {
        #region Fields

        // The set of sources and dests that this monitors
        private readonly RoutableIORegistry<TSource, TDest> registries;

        // The routing context for the current router.
        private readonly IRoutingContext routingContext;

        // The lock for the maps.
        private readonly ReaderWriterLockSlim mapLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        // The map that associates dests with their information.
        private readonly Dictionary<TDest, DomainRoutesMonitor<TDest>> destMonitors =
            new Dictionary<TDest, DomainRoutesMonitor<TDest>>();

        // The map that associates sources with their information.
        private readonly Dictionary<TSource, DomainRoutesMonitor<TSource>> sourceMonitors =
            new Dictionary<TSource, DomainRoutesMonitor<TSource>>();

        /// <summary>
        /// Gets a reference to the trace source responsible for tracing for the
        /// derived router's type.
        /// </summary>
        protected abstract SeverityTraceSource Trace { get; }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalRouter&lt;TSource, TDest&gt;"/> class with
        /// specific registries and context.
        /// </summary>
        /// <param name="registries">The registries that are being monitored.</param>
        /// <param name="routingContext">The context in which this object is running.</param>
        protected SignalRouter(RoutableIORegistry<TSource, TDest> registries,
                                    IRoutingContext routingContext)
        {
            // Setup initial private state.
            this.registries = registries;
            // Events are hooked here and never unhooked in this class, so the registries and
            // routing server keep this router alive.
            this.routingContext = routingContext;

            // Subscribe to registry and routing events.
            this.registries.Sources.ItemRegistered += OnSourceRegistered;
            this.registries.Sources.ItemDeregistered += OnSourceDeregistered;
            this.registries.Dests.ItemRegistered += OnDestRegistered;
            this.registries.Dests.ItemDeregistered += OnDestDeregistered;
            routingContext.RoutingServer.RouteMade += OnRouteMade;
            routingContext.RoutingServer.RouteUnmade += OnRouteUnmade;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the IO registries that keep track of <see cref="IRoutable"/>s.
        /// </summary>
        public RoutableIORegistry<TSource, TDest> Registries
        {
            get { return registries; }
        }

        /// <summary>
        /// Gets the lock that synchronizes access to the route monitors.
        /// </summary>
        protected ReaderWriterLockSlim Lock
        {
            get { return mapLock; }
        }

        /// <summary>
        /// Gets the <see cref="IRoutingContext"/> representing the context in which
        /// this instance operates.
        /// </summary>
        public IRoutingContext RoutingContext
        {
            get { return routingContext; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null, with a warning trace, when the destination has no monitor, such as when it
        /// was never registered or has been deregistered.
        /// </summary>
        public DomainRoutesMonitor<TDest> GetInputRouteMonitor(TDest dest)
        {
            DomainRoutesMonitor<TDest> currentMonitor;
            using (Lock.Read())
            {
                if (!destMonitors.TryGetValue(dest, out currentMonitor))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "Failed to find monitoring object for routes into {0}.", dest);
                }
            }
            return currentMonitor;
        }

        /// <summary>
        /// Returns null, with a warning trace, when the source has no monitor.
        /// </summary>
        public DomainRoutesMonitor<TSource> GetOutputRouteMonitor(TSource source)
        {
            DomainRoutesMonitor<TSource> currentMonitor;
            using (Lock.Read())
            {
                if (!sourceMonitors.TryGetValue(source, out currentMonitor))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "Failed to find monitoring object for routes from {0}.", source);
                }
            }
            return currentMonitor;
        }

        // Called when a source has registered.
        protected virtual void HandleSourceRegistered(TSource source)
        {
        }

        // Called when a source has deregistered.
        protected virtual void HandleSourceDeregistered(TSource source)
        {
        }

        // Called when a destination has registered.
        protected virtual void HandleDestRegistered(TDest dest)
        {
        }

        // Called when a desintation has deregistered.
        protected virtual void HandleDestDeregistered(TDest dest)
        {
        }

        /// <summary>
        /// Both ends of the route are looked up by address, and each end that is registered and
        /// monitored rebroadcasts its routes. Either end may be missing, and then it is skipped.
        /// </summary>
        private void BroadcastRoutes(Route route)
        {
            int ind;

            TDest destObj = registries.Dests.GetByAddress(route.Destination.Address, out ind);
            if (destObj != null)
            {
                // This takes the read lock, so it must not be called while the write lock is held,
                // because the lock allows no recursion.
                DomainRoutesMonitor<TDest> monitorObj = GetInputRouteMonitor(destObj);
                if (monitorObj != null)
                    monitorObj.BroadcastRoutes();
            }

            TSource sourceObj = registries.Sources.GetByAddress(route.Source.Address, out ind);
            if (sourceObj != null)
            {
                DomainRoutesMonitor<TSource> monitorObj = GetOutputRouteMonitor(sourceObj);
                if (monitorObj != null)
                    monitorObj.BroadcastRoutes();
            }
        }

        private void OnSourceRegistered(object sender,
            RegistrationEventArgs<AddressedRoutable<TSource>> e)
        {
            TSource source = e.Item.Routable;
            var addressed = new AddressedRoutable<TSource>(source, e.Item.Address);

            // The subclass hook runs under the write lock, so it must not call
            // GetInputRouteMonitor or GetOutputRouteMonitor or take Lock again, or the
            // non-recursive lock throws.
            using (Lock.Write())
            {
                // Re-registering the same source replaces its monitor instead of throwing.
                sourceMonitors[source] = new DomainRoutesMonitor<TSource>(addressed);
                HandleSourceRegistered(source);
            }
        }

        private void OnSourceDeregistered(object sender,
            RegistrationEventArgs<AddressedRoutable<TSource>> e)
        {
            TSource source = e.Item.Routable;

            using (Lock.Write())
            {
                // Removing a source that has no monitor is a no-op, but the hook still runs.
                sourceMonitors.Remove(source);
                HandleSourceDeregistered(source);
            }
        }

        private void OnDestRegistered(object sender,
            RegistrationEventArgs<AddressedRoutable<TDest>> e)
        {
            TDest dest = e.Item.Routable;
            var addressed = new AddressedRoutable<TDest>(dest, e.Item.Address);

            using (Lock.Write())
            {
                // Re-registering the same destination replaces its monitor.
                destMonitors[dest] = new DomainRoutesMonitor<TDest>(addressed);
                HandleDestRegistered(dest);
            }
        }

        private void OnDestDeregistered(object sender,
            RegistrationEventArgs<AddressedRoutable<TDest>> e)
        {
            TDest dest = e.Item.Routable;

            using (Lock.Write())
            {
                destMonitors.Remove(dest);
                HandleDestDeregistered(dest);
            }
        }

        // Called when a route has been established.
        private void HandleRouteMade(Route route)
        {
            // Routes made and unmade are handled the same way; the monitors rebroadcast whatever
            // routes are current.
            BroadcastRoutes(route);
        }

        // Called when a route has been removed.
        private void HandleRouteUnmade(Route route)
        {
            BroadcastRoutes(route);
        }

        private void OnRouteMade(object sender, RouteEventArgs e)
        {
            HandleRouteMade(e.Route);
        }

        private void OnRouteUnmade(object sender, RouteEventArgs e)
        {
            HandleRouteUnmade(e.Route);
        }

        #endregion
    }
}
