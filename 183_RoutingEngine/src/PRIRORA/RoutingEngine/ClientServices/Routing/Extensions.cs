using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Routing
{
    /// <summary>
    /// Routing helpers that read the route database and the domain redirector and affinity registry
    /// held by NetManager.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Gets the addresses on the other side of the route. 
        /// We know that the subject address is an IO because domains cannot route to components.
        /// If the subject is an Input then the populated address is the route's destination, otherwise it is set from the route's populated source address.
        /// </summary>
        /// <param name="routeDatabase"> The route database to query. </param>
        /// <param name="subjectAddress"> The IO to get all the related IOs.</param>
        /// <returns>Can return an empty list if none of there domains are routed.</returns>
        public static IEnumerable<Address> GetRoutedAddressesWithinDomain(this RouteDatabase routeDatabase, Address subjectAddress)
        {
            PriroraAssert.Assert(routeDatabase != null, "GetRoutedAddressesWithinDomain: routeDatabase is null");

            // A None style cannot say which end of a route is the other side, so this returns
            // an empty array instead of guessing.
            if (subjectAddress.IOStyle == RoutingAssignerArgs.IoStyle.None)
            {
                PriroraAssert.Assert(false, "Invalid subject IOStyle.");
                return new Address[0];
            }

            List<Address> otherIOList = new List<Address>();

            // Routes are fetched for both directions; the subject's own style then picks which end
            // of each route is kept.
            var routes = routeDatabase.GetRoutesWithinDomain(subjectAddress, RoutingAssignerArgs.IoStyle.None);
            foreach (var route in routes)
            {
                // For an Input the other side is the route's destination; for any other style it
                // is the route's source.
                otherIOList.Add(subjectAddress.IOStyle == RoutingAssignerArgs.IoStyle.Input ? route.Destination.Address : route.Source.Address);
            }

            return otherIOList;
        }
        
        /// <summary>
        /// The routingContext argument is never read; the lookup always goes to the shared
        /// RouteDatabase instance.
        /// </summary>
        public static IEnumerable<Route> GetRoutesWithinDomain(this Router routingContext, Domain domain, RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(domain != null, "GetRoutesWithinDomain: domain is null");

            // Redirection is applied to the domain address, so routes are looked up under the
            // redirected domain rather than the one passed in.
            var redirectedDomain = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(domain.Address);

            // We use the domain and not the original address because the redirection only occurs against the domain, not the original address.
            return RouteDatabase.Instance.GetRoutesWithinDomain(redirectedDomain.Address, ioStyle);
        }

        /// <summary>
        /// Given an address, find the domain that it resides in and return the domain's aliasing if it has one, otherwise the original address.
        /// </summary>
        public static Address GetAddressForRouting(this Address address)
        {
            var domain = NetManager.Instance.Domains.GetDomain(address);
            // An address with no domain maps to Address.FullyMasked, which ValidateAddresses in
            // RoutingSession rejects.
            if (domain == null)
            {
                return Address.FullyMasked;
            }
            var aliasing = domain.Aliasing;
            return aliasing != Domain.NoAlias ? aliasing : address;
        }

        /// <param name="domainsManager"> The domain manager to query. </param>
        /// <param name="address"> Any address, this can be either an IO address or a component address.</param>
        /// <returns> The domain to auto route or null if no domain could be found to auto route with.</returns>
        public static Domain GetAutoRoutableDomain(this DomainsManager domainsManager, Address address)
        {
            PriroraAssert.Assert(domainsManager != null, "GetAutoRoutableDomain: domainsManager is null");
            PriroraAssert.Assert(address.IsIO || address.IsComponent, "GetAutoRoutableDomain: (address.IsIO || address.IsComponent) not true");

            Domain domain = domainsManager.Redirector.GetOriginalDomain(address);
            // When no original domain is found, the address itself is used as the parent for the
            // affinity lookup.
            Address parentAddress = domain != null ? domain.Address : address;

            if (address.IsIO)
            {
                // For an IO the affinity of its parent is the answer, and this may be null.
                return domainsManager.AffinityRegistry.Lookup(parentAddress);
            }

            // For a component the affinity is looked up on the nester of the parent, and the
            // nested domain found there is placed back onto the parent address before the final
            // domain lookup.
            var nestedDomain = domainsManager.AffinityRegistry.Lookup(parentAddress.CreateNester());
            if (nestedDomain == null)
            {
                return null;
            }
            return domainsManager.GetDomain(nestedDomain.Address.SuperimposeOn(parentAddress));
        }
    }
}
