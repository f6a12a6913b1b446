/*
 * Keeps a set of the routes that are dual domain for the local host, updated from the route
 * database's add and remove events and guarded by a lock on the set itself. Each add or remove
 * that changes the set raises RoutesChanged once, and duplicate or unknown routes are ignored
 * without an event. Readers get a copy of the set, and SourceIsAlreadyRouted checks whether any
 * tracked route starts from a given source address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting.Reporting
{
    /// <summary>
    /// Shared creation makes MEF give every importer, such as the projected usage reporter, this
    /// same instance with its one set of subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class AggregatedDualDomainRoutesReporter : IReportsDualDomainRoutes
    {
        #region Instance Members
        private readonly HashSet<Route> _routes = new HashSet<Route>();
        private readonly IProvidesLocalHost _localHostProvider;
        #endregion
        
        #region Private Methods
        private AggregatedDualDomainRoutesReporter()
        {
            _localHostProvider = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider;
            // The set starts empty and is not filled from the database, so only routes added after
            // construction are tracked.
            RouteDatabase.Instance.AddedRoute += (sender, eventArgs) => AddRouteIfDualDomain(eventArgs.Route);
            RouteDatabase.Instance.RemovedRoute += (sender, eventArgs) => RemoveRouteIfDualDomain(eventArgs.Route);
        }

        /// <summary>
        /// This is read on every call, so a change of local address affects later filtering but
        /// does not re-check routes already held.
        /// </summary>
        private HostID DeviceHostId => _localHostProvider.LocalHost.Address.HostID;

        private void AddRouteIfDualDomain(Route route)
        {
            if (route.IsDualDomain(DeviceHostId))
            {
                lock (_routes)
                {
                    if (_routes.Contains(route)) return;
                    _routes.Add(route);
                }
                // The event is raised after the lock is released, so handlers that read Routes run
                // without this thread holding it.
                RaiseRoutesChanged();
            }   
        }

        private void RemoveRouteIfDualDomain(Route route)
        {
            if (route.IsDualDomain(DeviceHostId))
            {
                lock (_routes)
                {
                    if (!_routes.Contains(route)) return;
                    _routes.Remove(route);
                }
                RaiseRoutesChanged();
            }
        }

        #endregion

        #region IReportsDualDomainRoutes Members

        public HashSet<Route> Routes
        {
            get 
            {
                lock (_routes)
                {
                    // A copy lets callers enumerate while database events keep changing the live
                    // set.
                    return new HashSet<Route>(_routes);
                }
            }
        }

        public event EventHandler RoutesChanged;

        private void RaiseRoutesChanged()
        {
            EventHandler handler = RoutesChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public bool SourceIsAlreadyRouted(Address sourceAddress)
        {
            PriroraAssert.Assert(sourceAddress.IsSource, "ZenleLinDualDomainRoutesReporter: sourceAddress.IsSource false");
            lock (_routes)
            {
                return _routes.Any(route => route.Source.Address.Equals(sourceAddress));
            }
        }

        #endregion
    }
}
