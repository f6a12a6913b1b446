/*
 * Computes routing flags on a RoutingQueryResult from the shared NetManager and RouteDatabase
 * singletons. UpdateRoutability looks up the queried domain and resolves a top address through
 * redirection and aliasing. It then fetches the addresses routed to that top address and from them
 * sets AnyIsRouted, SubjectIsRouted, SubjectIsRoutable and IsSummingCapacityFull, calling the
 * array overload of UpdateAllRoutesInAreLocal along the way. The parameterless
 * UpdateAllRoutesInAreLocal sets only AllRoutesInAreLocal, following redirection but not aliasing.
 * Every result reflects the state of those singletons at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.StringUtils;

namespace RoutingEngine.ClientServices
{
    static class RoutingQueryResultExtensions
    {
        /// <summary>
        /// If the redirector returns a domain for the queried address, routes are looked up under
        /// that domain's address instead of the original one.
        /// </summary>
        internal static void UpdateAllRoutesInAreLocal(this RoutingQueryResult queryResult)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");
            Address address = queryResult.Address;
            Domain redirect =
                NetManager.Instance.Domains.Redirector.GetRedirectedDomains(new[] {queryResult.Address})
                    .FirstOrDefault();
            if (redirect != null)
                address = redirect.Address;

            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(address);
            // A null routed-address array is turned into false here rather than passed on, because
            // the overload asserts that the array is not null.
            if (routedAddresses == null)
                queryResult.AllRoutesInAreLocal = false;
            else
                UpdateAllRoutesInAreLocal(queryResult, routedAddresses);
        }

        internal static void UpdateAllRoutesInAreLocal(this RoutingQueryResult queryResult, Address[] routedAddresses)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");
            PriroraAssert.Assert(routedAddresses != null, "routedAddresses != null");
            // An empty array counts as not all local, although All over an empty route list would
            // have given true.
            if (routedAddresses.Length == 0)
            {
                queryResult.AllRoutesInAreLocal = false;
                return;
            }

            // Collects every route touching any routed address whose destination is exactly the
            // queried address; other routes returned by GetRoutesToOrFrom are ignored.
            var routesToQueriedAddress = new List<Route>();
            foreach (Address routeAddressToSearch in routedAddresses)
            {
                Route[] routesToOrFrom = RouteDatabase.Instance.GetRoutesToOrFrom(routeAddressToSearch);
                foreach (Route route in routesToOrFrom)
                {
                    if (route.Destination.Address.Equals(queryResult.Address))
                        routesToQueriedAddress.Add(route);
                }
            }

            // True only when every collected route belongs to this client's LocalId; if no route
            // reaches the queried address, All returns true.
            queryResult.AllRoutesInAreLocal =
                routesToQueriedAddress.All(route => route.ClientID == NetManager.Instance.LocalId);
        }

        /// <summary>
        /// Returns false and leaves queryResult untouched when the address has no known domain;
        /// otherwise it delegates and returns true.
        /// </summary>
        internal static bool UpdateRoutability(this RoutingQueryResult queryResult, QuerySubjects subjects)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");
            Address queriedAddress = queryResult.Address;
            Domain queriedDomain = NetManager.Instance.Domains.GetDomain(queriedAddress);

            if (queriedDomain == null)
                return false;

            queryResult.UpdateRoutability(queriedDomain, subjects);

            return true;
        }

        internal static void UpdateRoutability(this RoutingQueryResult queryResult, Domain queriedDomain, QuerySubjects subjects)
        {
            // Domains that do not implement ICarriesSignals have their routability reset and
            // nothing further is computed.
            if (!(queriedDomain is ICarriesSignals))
            {
                queryResult.ResetRoutability();
                return;
            }

            Address queriedAddress = queriedDomain.Address;
            Address topAddress;
            // With no top address, because nothing was redirected or an alias led to no usable
            // domain, the result is reset as well.
            if (!TryGetTopAddress(queriedAddress, out topAddress))
            {
                queryResult.ResetRoutability();
                return;
            }

            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(topAddress);
            // numberOfMatches counts the addresses routed at the top address and later feeds the
            // summing-capacity check.
            int numberOfMatches = routedAddresses == null ? 0 : routedAddresses.Length;
            if (numberOfMatches > 0)
            {
                queryResult.AnyIsRouted = true;
                Address[] subjectAddresses = subjects.AddressesForRouting.ToArray();
                var isMatch = false;
                if (routedAddresses != null && subjectAddresses != null)
                {
                    // A match means some subject address equals or nests within a routed address;
                    // once set, isMatch stays true for the rest of the loops.
                    foreach (Address routedAddress in routedAddresses)
                    {
                        foreach (Address subject in subjectAddresses)
                        {
                            if (subject.EqualsOrNests(routedAddress))
                            {
                                isMatch = true;
                                break;
                            }
                        }
                    }
                }

                queryResult.UpdateAllRoutesInAreLocal(routedAddresses);
                queryResult.SubjectIsRouted = isMatch;
                // An already routed subject is marked not routable, and the source and summing
                // checks are skipped, leaving IsSummingCapacityFull as it was.
                if (isMatch)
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

            // Source addresses are always routable and never count as full, whatever the routes.
            if (queriedAddress.IsSource)
            {
                queryResult.SubjectIsRoutable = true;
                queryResult.IsSummingCapacityFull = false;
                return;
            }

            // A non-source domain that cannot sum signals is treated as unroutable with full
            // capacity.
            if (!(queriedDomain is ISumsSignals))
            {
                queryResult.SubjectIsRoutable = false;
                queryResult.IsSummingCapacityFull = true;
                return;
            }

            queryResult.SubjectIsRoutable = true;
            queryResult.IsSummingCapacityFull = ComputeSummingCapacityFull(queriedDomain, queryResult.AnyIsRouted, numberOfMatches);
        }

        /// <summary>
        /// Only a Component at a component address can be full. With SummingCount 1, any existing
        /// route fills it. Otherwise it is full once the routes reach the count: SummingCount 4
        /// with 4 routed addresses gives true, and with 3 gives false. A SummingCount of 0 counts
        /// as full even with no routes.
        /// </summary>
        private static bool ComputeSummingCapacityFull(IAddressed addressed, bool anyIsRouted, int numberOfRoutes)
        {
            if (!(addressed.Address.IsComponent))
                return false;
            else
            {
                var comp = addressed as Component;
                if (comp == null)
                    return false;
                uint maxCount = comp.SummingCount;

                if (maxCount == 1)
                    return anyIsRouted;
                else if (numberOfRoutes >= maxCount)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Starts from the domain the redirector returns for the queried address; with no alias,
        /// that domain's address is the result. With an alias, the aliased domain decides: for Io
        /// the domain at its address's ResolveOutline is used, and for Component the domain itself.
        /// Any other kind, or a missing domain, returns false while result still holds the
        /// redirected address, or Address.FullyMasked when nothing was redirected, so callers must
        /// check the return value.
        /// </summary>
        private static bool TryGetTopAddress(Address queriedAddress, out Address result)
        {
            DomainsManager domainsInformation = NetManager.Instance.Domains;
            Domain redirectedQueriedDomain = domainsInformation.Redirector.GetRedirectedDomain(queriedAddress);
            Address topAddress;
            if (redirectedQueriedDomain == null)
            {
                result = Address.FullyMasked;
                return false;
            }

            topAddress = redirectedQueriedDomain.Address;
            result = topAddress;
            Address aliasing = redirectedQueriedDomain.Aliasing;
            if (aliasing == Domain.NoAlias)
                return true;
            Domain arrangeTree = null;
            Domain relevantDomain = domainsInformation.GetDomain(aliasing);
            if (relevantDomain is Io)
                arrangeTree = domainsInformation.GetDomain(relevantDomain.Address.ResolveOutline());
            else if (relevantDomain is Component)
                arrangeTree = relevantDomain;
            if (arrangeTree == null)
                return false;

            result = arrangeTree.Address;
            return true;
        }
    }
}
