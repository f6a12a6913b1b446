/*
 * Derives routing flags on a RoutingQueryResult from the global domain and route databases.
 * UpdateRoutability looks up the query's domain, follows redirection and aliasing to the address
 * that routes are stored under, and then sets AnyIsRouted, SubjectIsRouted, SubjectIsRoutable and
 * IsSummingCapacityFull through a chain of early exits. The routed addresses it finds are also
 * passed to UpdateAllRoutesInAreLocal, which checks whether the routes ending at the query address
 * belong to the local client. All state is read from the NetManager and RouteDatabase singletons,
 * so results reflect their contents at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Container class for the extensions on RoutingQueryResult.
    /// </summary>
    internal static class RoutingQueryResultExtensions
    {
        /// <summary>
        /// Updates the queryResult.AllRoutesInAreLocal.
        /// </summary>
        internal static void UpdateAllRoutesInAreLocal(this RoutingQueryResult queryResult)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");

            Address address = queryResult.Address;

            // Only the first redirected domain is used; without a redirect, the query's own
            // address is looked up.
            Domain redirected
                = NetManager.Instance.Domains.Redirector.GetRedirectedDomains(new[] { queryResult.Address }).FirstOrDefault();

            if (redirected != null)
            {
                address = redirected.Address;
            }

            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(address);
            // A null lookup clears the flag here, and the overload below clears it for an empty
            // array.
            if (routedAddresses == null)
            {
                queryResult.AllRoutesInAreLocal = false;

                return;
            }

            UpdateAllRoutesInAreLocal(queryResult, routedAddresses);
        }

        /// <summary>
        /// Updates <paramref name="queryResult"/>.AllRoutesInAreLocal.
        /// </summary>
        /// <param name="routedAddresses">The addresses of all domains that are routed.
        /// If this array has zero elements, AllRoutesInAreLocal is set to false.</param>
        internal static void UpdateAllRoutesInAreLocal(this RoutingQueryResult queryResult, Address[] routedAddresses)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");
            PriroraAssert.Assert(
                routedAddresses != null, "routedAddresses != null");

            if (routedAddresses.Length == 0)
            {
                queryResult.AllRoutesInAreLocal = false;

                return;
            }

            // Routes are gathered from every routed address, keeping only those whose destination
            // is the query's own address; a route reached through two routed addresses is added
            // twice, which does not change the All check.
            List<Route> routes = new List<Route>();
            foreach (Address routedAddress in routedAddresses)
            {
                foreach (Route route in RouteDatabase.Instance.GetRoutesToOrFrom(routedAddress))
                {
                    if (route.Destination.Address.Equals(queryResult.Address))
                    {
                        routes.Add(route);
                    }
                }
            }

            // All over an empty list yields true, so the flag is set to true when no gathered
            // route ends at the query address.
            queryResult.AllRoutesInAreLocal = routes.All
                (route => route.ClientID == NetManager.Instance.LocalId);
        }

        /// <summary>
        /// Returns false and leaves queryResult untouched when no domain exists at its address;
        /// otherwise it updates queryResult through the overload below and returns true.
        /// </summary>
        internal static bool UpdateRoutability(this RoutingQueryResult queryResult, 
            QuerySubjects querySubjects)
        {
            PriroraAssert.Assert(
                queryResult != null, "queryResult != null");

            DomainsManager domains = NetManager.Instance.Domains;
            Address address = queryResult.Address;
            Domain domain = domains.GetDomain(address);

            if (domain == null)
            {
                return false;
            }

            UpdateRoutability(queryResult, domain, querySubjects);
            return true;
        }

        /// <summary>
        /// Fields are set in stages, and each early return leaves the later fields as they were;
        /// for example, a subject found among the routed addresses returns before
        /// IsSummingCapacityFull is touched.
        /// </summary>
        internal static void UpdateRoutability(this RoutingQueryResult queryResult, Domain domain,
            QuerySubjects querySubjects)
        {
            // Routability is reset for domains that do not carry signals and for domains whose
            // routing address cannot be resolved.
            if (!(domain is ICarriesSignals))
            {
                queryResult.ResetRoutability();
                return;
            }

            Address address = domain.Address;
            Address path;
            if (!TryGetRoutingAddress(address, out path))
            {
                queryResult.ResetRoutability();
                return;
            }

            Address[] routedAddresses 
                = RouteDatabase.Instance.GetRoutedAddresses(path);

            // length is also the routed count passed to the summing check, with a null lookup
            // counted as zero.
            int length = routedAddresses?.Length ?? 0;

            if (length > 0)
            {
                queryResult.AnyIsRouted = true;
                Address[] byQueryParameters = querySubjects.AddressesForRouting.ToArray();

                bool subsequentRoutability = false;

                if (routedAddresses != null && byQueryParameters != null)
                {
                    foreach (Address routedAddress in routedAddresses)
                    {
                        foreach (Address queryParametersAddress in byQueryParameters)
                        {
                            // The subject counts as routed when any query address equals or nests
                            // a routed address; the break leaves only the inner loop, and the flag
                            // stays true once set.
                            if (queryParametersAddress.EqualsOrNests(routedAddress))
                            {
                                subsequentRoutability = true;
                                break;
                            }
                        }
                    }
                }

                queryResult.UpdateAllRoutesInAreLocal(routedAddresses);
                queryResult.SubjectIsRouted = subsequentRoutability;

                if (subsequentRoutability)
                {
                    queryResult.SubjectIsRoutable = false;
                    return;
                }
            }
            else
            {
                queryResult.AnyIsRouted = false;
                queryResult.SubjectIsRouted = false;
            }

            // Sources are always routable and never report full summing capacity, whatever other
            // routes exist.
            if (address.IsSource)
            {
                queryResult.SubjectIsRoutable = true;
                queryResult.IsSummingCapacityFull = false;
                return;
            }

            // A non-source that cannot sum signals is reported as not routable and full.
            if (!(domain is ISumsSignals))
            {
                queryResult.SubjectIsRoutable = false;
                queryResult.IsSummingCapacityFull = true;
                return;
            }

            queryResult.SubjectIsRoutable = true;

            queryResult.IsSummingCapacityFull
                = IsSummingCapacityFull(domain, queryResult.AnyIsRouted, length);
        }

        /// <summary>
        /// Only components can fill up. With a SummingCount of 1, any existing route fills the
        /// component; otherwise it is full once routedCount reaches the count. For example, a count
        /// of 3 with 2 routes is not full, and with 3 routes it is full. A count of 0 makes any
        /// routed count full.
        /// </summary>
        private static bool IsSummingCapacityFull(IAddressed addressed, bool anyIsRouted, 
            int routedCount)
        {
            if (!addressed.Address.IsComponent)
            {
                return false;
            }

            Component component = addressed as Component;
            if (component == null)
            {
                return false;
            }

            uint summingCount = component.SummingCount;
            if (summingCount == 1)
            {
                return anyIsRouted;
            }
            if (routedCount >= summingCount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the storage address: the redirected domain's own address, the aliased Component's
        /// address, or the domain at the ChangeCommand address of an aliased Io. Returns false when
        /// there is no redirect or the alias resolves to nothing; in that last case, routingAddress
        /// still holds the redirected address.
        /// </summary>
        private static bool TryGetRoutingAddress(Address address, out Address routingAddress)
        {
            DomainsManager domainsManager = NetManager.Instance.Domains;

            Domain redirected
                = domainsManager.Redirector.GetRedirectedDomain(address);

            if (redirected == null)
            {
                routingAddress = Address.FullyMasked;
                return false;
            }

            routingAddress = redirected.Address;
            Address aliasing = redirected.Aliasing;

            if (aliasing == Domain.NoAlias)
            {
                return true;
            }

            Domain resolved = null;
            Domain domain = domainsManager.GetDomain(aliasing);
            if (domain is Io)
            {
                resolved = domainsManager.GetDomain(domain.Address.ChangeCommand());
            }
            else if (domain is Component)
            {
                resolved = domain;
            }

            if (resolved == null)
            {
                return false;
            }

            routingAddress = resolved.Address;
            return true;
        }
    }
}
