/*
 * Fills the routing flags on a RoutingQueryResult from the route database: whether anything is
 * routed, whether the subject is routed, whether the subject can still be routed, whether a
 * summing component is full, and whether every route into the address belongs to the local client.
 * AddRoutingInfo first maps the result's address through the redirector and any alias to the
 * address routes are stored under. It then reads the routed addresses and derives the flags in a
 * fixed order, where an early return leaves later flags untouched. All lookups go through the
 * shared NetManager.Instance and RouteDatabase.Instance.
 */
namespace RoutingEngine.ClientServices
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.RoutingEngine;

    using PRIRORA.UtilsLib;
    using PRIRORA.Routing.Remote.Querying;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Various utility extension methods for adding data to routing queries.
    /// </summary>
    internal static class RoutingQueryResultExtensions
    {
        internal static void UpdateAllRoutesInAreLocal(this RoutingQueryResult queryResult)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");

            Address address = queryResult.Address;
            // The first redirected domain, if any, supplies the lookup address; without one, the
            // result's own address is used.
            Domain redirectedDomain = NetManager.Instance.Domains.Redirector.GetRedirectedDomains(new[] { queryResult.Address }).FirstOrDefault();
            if (redirectedDomain != null)
            {
                address = redirectedDomain.Address;
            }

            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(address);
            if (routedAddresses == null)
            {
                // A null routed list from the database is treated like an empty one, and the flag
                // is set to false.
                queryResult.AllRoutesInAreLocal = false;
            }
            else
            {
                queryResult.UpdateAllRoutesInAreLocal(routedAddresses);
            }
        }

        internal static void UpdateAllRoutesInAreLocal(this RoutingQueryResult queryResult, Address[] routedAddresses)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");
            PriroraAssert.Assert(routedAddresses != null, "routedAddresses != null");

            if (routedAddresses.Length == 0)
            {
                // An empty list sets false explicitly; otherwise All below would return true for
                // no routes at all.
                queryResult.AllRoutesInAreLocal = false;
                return;
            }

            var allRoutes = new List<Route>();
            foreach (Address routedAddress in routedAddresses)
            {
                foreach (Route route in RouteDatabase.Instance.GetRoutesToOrFrom(routedAddress))
                {
                    // Only routes whose destination is exactly this result's address count. Routes
                    // leaving it, or ending elsewhere, are ignored.
                    if (route.Destination.Address.Equals(queryResult.Address))
                    {
                        allRoutes.Add(route);
                    }
                }
            }

            // If routed addresses exist but no route ends at this address, All over the empty list
            // gives true.
            queryResult.AllRoutesInAreLocal = allRoutes.All(r => r.ClientID == NetManager.Instance.LocalId);
        }

        internal static bool AddRoutingInfo(this RoutingQueryResult queryResult, QuerySubjects subjects)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");

            DomainsManager domainsManager = NetManager.Instance.Domains;
            Address domainAddress = queryResult.Address;
            Domain domain = domainsManager.GetDomain(domainAddress);
            if (domain == null)
            {
                // there is no domain for the given address
                return false;
            }

            queryResult.AddRoutingInfo(domain, subjects);
            return true;
        }

        internal static void AddRoutingInfo(this RoutingQueryResult queryResult, Domain result, QuerySubjects subjects)
        {
            // ResetRoutability is also used below when no route address can be resolved, so both
            // cases leave the result in the same state.
            if (!(result is ICarriesSignals)) // host/platform can't carry anything
            {
                queryResult.ResetRoutability();
                return;
            }

            Address address = result.Address;
            if (!TryGetRouteAddress(address, out Address referenceAddress))
            {
                queryResult.ResetRoutability();
                return;
            }

            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(referenceAddress);
            // A null result from the database counts as zero routes and takes the else branch.
            int numRoutes = routedAddresses?.Length ?? 0;
            if (numRoutes > 0)
            {
                queryResult.AnyIsRouted = true;

                Address[] subjectAddresses = subjects.AddressesForRouting.ToArray();
                bool subjectIsRouted = false;

                if (routedAddresses != null && subjectAddresses != null)
                {
                    foreach (Address routedAddress in routedAddresses)
                    {
                        foreach (Address subject in subjectAddresses)
                        {
                            // A subject matches if it equals or nests the routed address. The
                            // break leaves only the inner loop, so scanning continues afterwards,
                            // but the outcome does not change.
                            if (subject.EqualsOrNests(routedAddress))
                            {
                                subjectIsRouted = true;
                                break;
                            }
                        }
                    }
                }

                queryResult.UpdateAllRoutesInAreLocal(routedAddresses);
                queryResult.SubjectIsRouted = subjectIsRouted;
                if (subjectIsRouted)
                {
                    // An already-routed subject is not routable again. IsSummingCapacityFull is
                    // left unchanged on this path.
                    queryResult.SubjectIsRoutable = false;
                    return;
                }
            }
            else
            {
                queryResult.AnyIsRouted = false;
                queryResult.SubjectIsRouted = false;
            }

            // Sources can always be claimed.
            if (address.IsSource)
            {
                queryResult.SubjectIsRoutable = true;
                queryResult.IsSummingCapacityFull = false;
                return;
            }

            // Even with zero routes, a non-source that cannot sum signals is reported as
            // unroutable and full.
            if (!(result is ISumsSignals))
            {
                queryResult.SubjectIsRoutable = false;
                queryResult.IsSummingCapacityFull = true;
                return;
            }

            queryResult.SubjectIsRoutable = true;
            queryResult.IsSummingCapacityFull = IsSummingCapacityFull(result, queryResult.AnyIsRouted, numRoutes);
        }

        private static bool IsSummingCapacityFull(IAddressed component, bool anyIsRouted, int numRoutes)
        {
            // Only component-level addresses can be full; IO and other addresses report false.
            if (!component.Address.IsComponent)
            {
                return false;
            }

            // Get the components summing count and check against the routes list (which we keep up to date via routing)
            var counting = component as Component;
            if (counting == null)
            {
                return false;
            }

            // Example: with SummingCount 3, three routes make it full and two do not. A count of 1
            // is full as soon as anything is routed.
            uint componentCount = counting.SummingCount;
            if (componentCount == 1)
            {
                return anyIsRouted;
            }

            if (numRoutes >= componentCount)
            {
                return true;
            }

            return false;
        }

        // Given an address return the address that is actually being routed
        private static bool TryGetRouteAddress(Address requestAddress, out Address routeAddress)
        {
            DomainsManager domains = NetManager.Instance.Domains;

            // With no redirected domain there is nothing to route, so the method reports
            // FullyMasked and false.
            Domain resultDomain = domains.Redirector.GetRedirectedDomain(requestAddress);

            if (resultDomain == null)
            {
                routeAddress = Address.FullyMasked;
                return false;
            }

            routeAddress = resultDomain.Address; // In case there isn't an alias, just take the resultAddress over.

            // An aliased domain routes under its alias target. An IO alias goes through
            // ResolveComponentAddress, a component alias is used directly, and an alias of any
            // other kind fails.
            var addressesToCompare = resultDomain.Aliasing;
            if (addressesToCompare == Domain.NoAlias)
            {
                return true;
            }

            Domain testDomain = null;
            Domain resultAddressDomain = domains.GetDomain(addressesToCompare);
            if (resultAddressDomain is Io)
            {
                // For an IO with zero or several subdomains, ResolveComponentAddress returns the
                // IO address itself, so the IO address is looked up again here.
                testDomain = domains.GetDomain(RouterExtensions.ResolveComponentAddress(resultAddressDomain.Address));
            }
            else if (resultAddressDomain is Component componentDomain)
            {
                testDomain = componentDomain;
            }

            if (testDomain == null)
            {
                // On failure routeAddress still holds the redirected domain's address, but
                // AddRoutingInfo ignores it when the method returns false.
                return false;
            }

            routeAddress = testDomain.Address;
            return true;
        }
    }
}
