/*
 * Tracks the routes that are dual domain across one device, whose host ID comes from an injected
 * provider. Route database add and remove events keep the private set current, a host ID change
 * rebuilds it from the database, and each real change raises RoutesChanged. The public Routes
 * property queries the database each time instead of reading the private set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting.Reporting
{
    public class DeviceDualDomainRoutesReporter : IReportsDualDomainRoutesAcrossDevice
    {
        #region Instance Members
        private readonly IProvidesHostId _deviceHostIdSpecifier;
        private readonly HashSet<Route> _routes = new HashSet<Route>();

        #endregion

        #region Private Methods
        public DeviceDualDomainRoutesReporter(IProvidesHostId deviceHostIdSpecifier)
        {
            PriroraAssert.Assert(deviceHostIdSpecifier != null, "DeviceDualDomainRoutesReporter: deviceHostIdSpecifier is null");
            _deviceHostIdSpecifier = deviceHostIdSpecifier;
            RouteDatabase.Instance.AddedRoute += (sender, eventArgs) => AddRoute(eventArgs.Route);
            RouteDatabase.Instance.RemovedRoute += (sender, eventArgs) => RemoveRoute(eventArgs.Route);
            _deviceHostIdSpecifier.HostIdChanged += (sender, eventArgs) => UpdateRoutes();
        }

        public HostID DeviceHostId { get { return _deviceHostIdSpecifier.HostId; } }

        private bool RouteIsDualDomain(Route route)
        {
            PriroraAssert.Assert(route != null, "RouteIsDualDomainAcrossTargetDevice: route is null");

            var hostId = DeviceHostId;
            // No route qualifies until the provider has a host ID other than HostID.Default, so
            // adds are ignored before then.
            return hostId != HostID.Default && route.IsDualDomainAcrossDevice(hostId);
        }

        private void AddRoute(Route route)
        {
            if (!RouteIsDualDomain(route)) return;
            lock (_routes)
            {
                if (_routes.Contains(route)) return;
                _routes.Add(route);
            }
            RaiseRoutesChanged();
        }
        
        private void RemoveRoute(Route route)
        {
            // Removal needs no dual-domain check, because only routes that passed it when added,
            // or were loaded by UpdateRoutes, are in the set.
            lock (_routes)
            {
                if (!_routes.Contains(route)) return;
                _routes.Remove(route);
            }
            RaiseRoutesChanged();
        }

        private void UpdateRoutes()
        {
            int oldRouteCount;
            int newRouteCount;
            lock (_routes)
            {
                oldRouteCount = _routes.Count;
                _routes.Clear();
                // The set is rebuilt from the database for the new host ID, since the old set was
                // filtered against the previous ID.
                _routes.AddRange(FindRoutes());
                newRouteCount = _routes.Count;
            }
            // No event is raised only when the set was empty both before and after; a swap between
            // equal non-zero counts still raises one.
            if (oldRouteCount != 0 || newRouteCount != 0) RaiseRoutesChanged();
        }
        #endregion

        #region IReportsDualDomainRoutes Members

        public HashSet<Route> Routes
        {
            // Because this reads the database each time, it follows the current host ID even
            // before UpdateRoutes has run.
            get { return FindRoutes(); }
        }

        public event EventHandler RoutesChanged;

        private void RaiseRoutesChanged()
        {
            EventHandler handler = RoutesChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        private HashSet<Route> FindRoutes()
        {
            return RouteDatabase.Instance.GetDualDomainRoutesAcrossDevice(DeviceHostId);
        }
    }
}
