/*
 * Raises RoutesChanged with the routable and the routes that the shared route database holds
 * within its address's domain. The query runs, and the event fires, only when BroadcastRoutes is
 * called. The monitored routable and address come from the pair given at construction and never
 * change.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine.IO
{
    public sealed class DomainRoutesMonitor<TRoutable> where TRoutable : class, IRoutable
    {
        private readonly AddressedRoutable<TRoutable> _addressedRoutable;

        public DomainRoutesMonitor(AddressedRoutable<TRoutable> addressedRoutable)
        {
            _addressedRoutable = addressedRoutable;
        }

        public TRoutable Routable => _addressedRoutable.Routable;

        public Address Address => _addressedRoutable.Address;

        public void BroadcastRoutes()
        {
            // The query asks for routes in both directions (IoStyle.Both) for this address's
            // domain. With no subscribers the query still runs but nothing is notified.
            OnRoutesChanged(new RoutesEventArgs<TRoutable>(Routable, RouteDatabase.Instance.GetRoutesWithinDomain(Address, NetworkTypes.RoutingAssignerArgs.IoStyle.Both)));
        }

        public event EventHandler<RoutesEventArgs<TRoutable>> RoutesChanged;

        private void OnRoutesChanged(RoutesEventArgs<TRoutable> e)
        {
            RoutesChanged?.Invoke(this, e);
        }

    }

}
