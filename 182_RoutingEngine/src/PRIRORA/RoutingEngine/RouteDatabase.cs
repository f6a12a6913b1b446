/*
 * Keeps the set of active routes, plus a secondary address index in _addressDatabase, behind a
 * non-recursive reader-writer lock. Adding and removing take the write lock and update the set and
 * the index together. After the lock is released, they set DataChanged and raise AddedRoute or
 * RemovedRoute. Queries take the read lock and return arrays, so callers never hold the live set.
 * DataChanged stays true until ResetDataChanged is called, and a shared instance is exposed
 * through Instance.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Permissions;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public sealed class RouteDatabase : IHasMutableData
    {
        private bool _isDataChanged;
        private readonly SeverityTraceSource _trace = RoutingTraceSource.Trace;
        /// <summary>
        /// Membership and duplicate detection rely on Route's Equals and GetHashCode.
        /// _addressDatabase has to stay in step with this set, and only the add and remove methods
        /// below change either, both under the write lock.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<Route> _routes = new System.Collections.Generic.HashSet<Route>();
        private readonly global::PRIRORA.RoutingEngine.PageTypeDriveConverter _addressDatabase = new global::PRIRORA.RoutingEngine.PageTypeDriveConverter();
        /// <summary>
        /// NoRecursion makes a thread that re-enters the lock throw, which is why the events are
        /// raised only after the lock has been released.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        public RouteDatabase() { }
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the shared instance once, on the first read of
        /// Instance, even when several threads read it at the same time. The public constructor
        /// still allows separate instances.
        /// </summary>
        private static Lazy<RouteDatabase> ContainerInstance = new Lazy<RouteDatabase>();

        public static RouteDatabase Instance => ContainerInstance.Value;

        public bool DataChanged
        {
            get => _isDataChanged;

            // Only this assembly can raise the flag; other callers clear it through
            // ResetDataChanged.
            internal set
            {
                _trace.TraceEvent(TraceEventType.Verbose, 0, "DataChanged: setting to {0}", value);

                _isDataChanged = value;
            }
        }

        public void ResetDataChanged()
        {
            DataChanged = false;
        }

        public ushort Count
        {
            get
            {
                using (_lock.Read())
                {
                    return (ushort)_routes.Count;
                }
            }
        }

        public Route[] All
        {
            get
            {
                // ToArray copies the set while the read lock is held, so callers can iterate the
                // snapshot after the lock is released.
                using (_lock.Read())
                {
                    return _routes.ToArray();
                }
            }
        }
        /// <summary>
        /// Adds a route. If an equal route is already present, it returns DuplicateRoute and
        /// changes nothing. Otherwise it stores the route, updates the address index, marks the
        /// data changed, raises AddedRoute and returns Ok.
        /// </summary>
        internal Result OpenMenuItemAndAddCommand(Route route, NetManager netManager)
        {
            // Passed by ref to OrderResource in both trace messages below.
            string routeName = null;
            using (_lock.Write())
            {
                if (_routes.Contains(route))
                {
                    // The guard skips building the route name text when error tracing is off.
                    if (_trace.Switch.ShouldTrace(TraceEventType.Error))
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "Add: route \"" + global::PRIRORA.RoutingEngine.PaneLoaderDriveConverter.OrderResource(netManager, route, ref routeName) + "\" already exists");
                    }

                    return Result.DuplicateRoute;
                }

                // This cannot return false after the Contains check made under the same write
                // lock; the assertion guards that assumption.
                if (!_routes.Add(route))
                {
                    PriroraAssert.Assert(false, "Failed to add \"" + global::PRIRORA.RoutingEngine.PaneLoaderDriveConverter.OrderResource(netManager, route, ref routeName) + "\" to database");
                }

                _addressDatabase.SortVector(route);
            }

            // Runs after the using block, so the write lock is already released when handlers run
            // and they can query this database.
            DataChanged = true;
            OnRouteAdded(new RouteEventArgs(route));
            return Result.Ok;
        }

        /// <summary>
        /// Removes a route, mirroring the add path. It returns UnknownRoute if the route is absent;
        /// otherwise it removes the route from the set and the index, raises RemovedRoute, sets
        /// DataChanged and returns Ok.
        /// </summary>
        internal Result RegisterProjectAndAddCommand(Route route, NetManager netManager)
        {
            string routeName = null;
            using (_lock.Write())
            {
                if (!_routes.Contains(route))
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Remove: route " + global::PRIRORA.RoutingEngine.PaneLoaderDriveConverter.OrderResource(netManager, route, ref routeName) + " is unknown");

                    return Result.UnknownRoute;
                }

                if (!_routes.Remove(route))
                {
                    PriroraAssert.Assert(false, "Failed to remove '" + global::PRIRORA.RoutingEngine.PaneLoaderDriveConverter.OrderResource(netManager, route, ref routeName) + "' from database");
                }

                _addressDatabase.DisposeGroup(route);
            }

            // Unlike the add path, the event fires before DataChanged is set, so handlers still
            // see the earlier flag value.
            OnRouteRemoved(new RouteEventArgs(route));
            DataChanged = true;

            return Result.Ok;
        }

        public Route GetRoute(Address source, Address destination)
        {
            using (_lock.Read())
            {
                // Keeps the routes that pass the ToOrFrom filter for source and then for
                // destination. With no match, FirstOrDefault returns null; with more than one, the
                // assertion trips before the first is returned.
                Route[] routes = _routes.ToOrFrom(source).ToOrFrom(destination).ToArray();

                PriroraAssert.Assert(routes.Length <= 1, "Duplicate routes detected");

                return routes.FirstOrDefault();
            }
        }

        public bool HasRoute(Route route)
        {
            PriroraAssert.Assert(route != null);

            using (_lock.Read())
            {
                return _routes.Contains(route);
            }
        }

        public Route[] GetRoutesWithinDomain(Address addressOfDomain, NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle = default(NetworkTypes.RoutingAssignerArgs.IoStyle))
        {
            using (_lock.Read())
            {
                return _routes.WithinDomain(addressOfDomain, ioStyle);
            }
        }

        public Route[] GetRoutesToOrFrom(Address address)
        {
            using (_lock.Read())
            {
                return _routes.ToOrFrom(address);
            }
        }

        /// <summary>
        /// This and the next two queries are answered from the address index, not by scanning the
        /// route set.
        /// </summary>
        public bool AddressIsRouted(Address address)
        {
            using (_lock.Read())
            {
                return _addressDatabase.CheckComponent(address);
            }
        }

        public Address[] GetRoutedAddresses(Address address)
        {
            using (_lock.Read())
            {
                return _addressDatabase.AddCommand(address);
            }
        }

        public uint GetNumRoutes(Address address)
        {
            using (_lock.Read())
            {
                return _addressDatabase.CleanAspect(address);
            }
        }

        public Route[] GetRoutesOfClient(HostID clientId)
        {
            using (_lock.Read())
            {
                return _routes.OfClient(clientId);
            }
        }

        public Route[] GetRoutesVisitingNode(HostID nodeId)
        {
            using (_lock.Read())
            {
                // A route visits the node if either endpoint is on that host or any entry of
                // DeployPageAndAddCommand has that NodeID.
                return _routes.Where(route => route.Source.Address.HostID == nodeId
                    || route.Destination.Address.HostID == nodeId
                    || route.DeployPageAndAddCommand.Any(stream => stream.NodeID == nodeId)).ToArray();
            }
        }

        public Route[] GetRoutesGovernedByPermission(Permission permission)
        {
            PriroraAssert.Assert(permission != null);
            // Fetched before the lock is taken. The query compares each endpoint's original domain
            // from the redirector, not the address stored on the route.
            DomainsManager domains = NetManager.Instance.Domains;
            using (_lock.Read())
            {
                // A route matches when the permission's AppliesTo equals or nests the route's
                // client address, or its Target equals or nests either resolved endpoint.
                return (from route in _routes
                        let sourceAddress = domains.Redirector.GetOriginalDomain(route.Source.Address).Address
                        let destAddress = domains.Redirector.GetOriginalDomain(route.Destination.Address).Address
                        where permission.AppliesTo.EqualsOrNests(new Address(route.ClientID))
                            || permission.Target.EqualsOrNests(sourceAddress)
                            || permission.Target.EqualsOrNests(destAddress)
                        select route).ToArray();
            }
        }

        public event EventHandler<RouteEventArgs> AddedRoute;

        private void OnRouteAdded(RouteEventArgs args)
        {
            // The null-conditional reads the delegate once, so an unsubscribe on another thread
            // between the check and the call cannot cause a null invoke.
            AddedRoute?.Invoke(this, args);
        }

        public event EventHandler<RouteEventArgs> RemovedRoute;

        private void OnRouteRemoved(RouteEventArgs args)
        {
            RemovedRoute?.Invoke(this, args);
        }
    }
}
