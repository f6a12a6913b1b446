namespace RoutingEngine.ClientServices
{
    using System;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    internal static class PageFactoryActivityQueue
    {
        /// <summary>
        ///     Queries the route database for route state.
        /// </summary>
        /// <param name="queryResult">
        ///     The query object to answer.
        /// </param>
        /// <remarks>
        ///     On return <see cref="RoutingQueryResult.AllRoutesInAreLocal" /> is set.
        /// </remarks>
        internal static void PublishDeployment(this RoutingQueryResult queryResult)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");

            // The redirected domain's address is used when a redirect exists; otherwise the
            // queried address is used.
            var localAddress = queryResult.Address;
            //new resolving
            var aliasDomain =
                NetManager.Instance.Domains.Redirector.GetRedirectedDomains(new[] { queryResult.Address }).FirstOrDefault();
            if (aliasDomain != null)
            {
                localAddress = aliasDomain.Address;
            }

            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(localAddress);
            if (routedAddresses == null)
            {
                // A missing route list, like an empty one, reports false, not a vacuous true.
                queryResult.AllRoutesInAreLocal = false;
                return;
            }

            PublishDeployment(queryResult, routedAddresses);
        }

        /// <summary>
        ///     Queries the route database for a device's routes and determine if they are all for local links.
        /// </summary>
        /// <param name="queryResult">
        ///     The query result to be filled in. Contains <see cref="RoutingQueryResult.Address" /> and
        ///     <see cref="RoutingQueryResult.AllRoutesInAreLocal" />.
        /// </param>
        /// <param name="routedAddresses">
        ///     The routed addresses whose routes are examined.
        /// </param>
        /// <remarks>
        ///     <note>
        ///         Only <see cref="RoutingQueryResult.Address" /> is consumed. The result must contain the Domain's bootup address.
        ///     </note>
        /// </remarks>
        internal static void PublishDeployment(this RoutingQueryResult queryResult, Address[] routedAddresses)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");
            PriroraAssert.Assert(routedAddresses != null, "routedAddresses != null");

            // With no routed addresses the result is false, even though an All over nothing would
            // be true.
            if ((routedAddresses.Length == 0))
            {
                queryResult.AllRoutesInAreLocal = false;
                return;
            }

            // Here we are assuming that the answers are for device addresses.
            // Another possibility is to pass in a device too and find the children of that device that are routed here.
            var relevantRoutes = new System.Collections.Generic.List<PRIRORA.RoutingEngine.Route>();
            foreach (Address routedAddress in routedAddresses)
            {
                var routes = RouteDatabase.Instance.GetRoutesToOrFrom(routedAddress);
                foreach (var r in routes)
                {
                    // Routes are kept only when their destination is the original queried address,
                    // not the redirected one used for the lookup.
                    if (r.Destination.Address.Equals(queryResult.Address))
                    {
                        //route to myself
                        relevantRoutes.Add(r);
                    }
                }
            }

            // A (the) IO is in this node if a) it has a self route or b) it has no routes at all.
            queryResult.AllRoutesInAreLocal = relevantRoutes.All(r => r.ClientID == NetManager.Instance.LocalId);
        }

        /// <summary>
        /// Returns false, leaving the result untouched, when no domain exists at the address;
        /// otherwise it fills in the result and returns true.
        /// </summary>
        internal static bool FindStore(this RoutingQueryResult queryResult, QuerySubjects subjects)
        {
            PriroraAssert.Assert(queryResult != null, "queryResult != null");

            // Find device corresponding to given domain
            var domainsManager = NetManager.Instance.Domains;
            Address nonAliasedAddress = queryResult.Address;
            Domain nonAliasedDomain = domainsManager.GetDomain(nonAliasedAddress);
            if (nonAliasedDomain == null)
            {
                return false;
            }

            FindStore(queryResult, nonAliasedDomain, subjects);
            return true;
        }

        internal static void FindStore(this RoutingQueryResult queryResult, Domain domain, QuerySubjects subjects)
        {
            // The result is reset for domains that do not carry signals.
            if (!(domain is ICarriesSignals))
            {
                // Device doesn't carry signals
                queryResult.ResetRoutability();
                return;
            }

            Address queriedAddress = domain.Address;
            Address queriedAliased;
            if (!TryGetRoutingAddress(queriedAddress, out queriedAliased))
            {
                // The routing address couldn't be resolved
                queryResult.ResetRoutability();
                return;
            }

            // Get the routed processes into an array
            Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(queriedAliased);
            // A null route list is treated as zero routed nests.
            int routedNestCount = routedAddresses == null ? 0 : routedAddresses.Length;

            if (routedNestCount > 0)
            {
                queryResult.AnyIsRouted = true;
                // This materialises the subjects' addresses once, since the nested loop walks them
                // for every routed address.
                Address[] addressesForRouting = subjects.AddressesForRouting.ToArray();

                // Determine IsRouted vs. IsRoutable
                bool isAddressRouted = false;
                if (routedAddresses != null && addressesForRouting != null)
                {
                    foreach (Address routedAddress in routedAddresses)
                    {
                        foreach (Address myAddress in addressesForRouting)
                        {
                            if (myAddress.EqualsOrNests(routedAddress))
                            {
                                isAddressRouted = true;
                                // The break leaves only the inner loop; the outer loop keeps
                                // running, but the flag stays true once set.
                                break;
                            }
                        }
                    }
                }

                // Determine whether all routes in are local
                PublishDeployment(queryResult, routedAddresses);
                queryResult.SubjectIsRouted = isAddressRouted;
                if (isAddressRouted)
                {
                    // A routed address is not routable and uses its sum capacity for its own output
                    queryResult.SubjectIsRoutable = false;
                    // This returns early, so IsSummingCapacityFull is not set for a routed
                    // subject.
                    return;
                }
            }
            else
            {
                // A non routed address is not routed
                queryResult.AnyIsRouted = false;
                queryResult.SubjectIsRouted = false;
            }

            // Sources are checked before the summing test, so a source is never reported as full.
            if (queriedAddress.IsSource)
            {
                // Yes, all sources are routable
                queryResult.SubjectIsRoutable = true;
                queryResult.IsSummingCapacityFull = false;
                return;
            }

            if (!(domain is ISumsSignals))
            {
                // Ios are non sources
                queryResult.SubjectIsRoutable = false;
                queryResult.IsSummingCapacityFull = true;
                return;
            }

            // ILPs are go even when not running
            queryResult.SubjectIsRoutable = true;
            // For example, with SummingCount 3 the result is full at 3 or more routed nests; with
            // SummingCount 1 it is full as soon as anything is routed.
            queryResult.IsSummingCapacityFull = IsSummingFull(domain, queryResult.AnyIsRouted, routedNestCount);
        }

        private static bool IsSummingFull(IAddressed addressed, bool anyIsRouted, int routedCount)
        {
            // Non-component addresses, and objects that are not Components, never report full.
            if (!addressed.Address.IsComponent)
            {
                return false;
            }

            var ld = addressed as Component;
            if (ld == null)
            {
                return false;
            }

            var summingCount = ld.SummingCount;
            if (summingCount == 1)
            {
                // logical device capacity defined as 1 is considered to be always full
                return anyIsRouted;
            }

            if (routedCount >= summingCount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the redirect, then any alias; an IO alias resolves through its stub. Returns
        /// false when the redirect or the alias cannot be resolved to a domain.
        /// </summary>
        private static bool TryGetRoutingAddress(Address address, out Address routingAddress)
        {
            DomainsManager domainsManager = NetManager.Instance.Domains;

            // Get the aliased domain
            Domain queriedDomain = domainsManager.Redirector.GetRedirectedDomain(address);
            if (queriedDomain == null)
            {
                // FullyMasked is only a placeholder out value; callers check the return value.
                routingAddress = Address.FullyMasked;
                return false;
            }

            // Start with redirected routing
            routingAddress = queriedDomain.Address;

            var aliasAddress = queriedDomain.Aliasing;
            if (aliasAddress == Domain.NoAlias)
            {
                // Not an alias.
                return true;
            }

            // New resolving...
            Domain aliasDomain = null;
            Domain localizedAlias = domainsManager.GetDomain(aliasAddress);
            if (localizedAlias is Io)
            {
                // for IoStyle.None There should be no routing to Io's - routing is to Io stubs
                aliasDomain = domainsManager.GetDomain(AssistantCollectionActivityQueue.DeleteStub(localizedAlias.Address));
            }
            else if (localizedAlias is Component)
            {
                aliasDomain = localizedAlias;
            }

            // An alias that is neither an IO nor a Component, or that is missing, fails
            // resolution.
            if (aliasDomain == null)
            {
                return false;
            }

            routingAddress = aliasDomain.Address;
            return true;
        }
    }
}
