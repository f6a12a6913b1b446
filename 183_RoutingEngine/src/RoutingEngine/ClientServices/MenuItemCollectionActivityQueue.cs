/*
 * Extension methods on a route that decide whether it touches a subject's address and then rewrite
 * the routing flags on a lazily enumerated sequence of query results. FindStore is the shared
 * test: it resolves the domain's alias and compares it with one end of the route, chosen by the IO
 * style. Each iterator runs that test once per enumeration, then either yields every input result
 * with its flags overwritten in place or yields nothing. Because these are iterators, neither the
 * assertions nor the flag changes happen until a caller starts enumerating the returned sequence.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote.Querying;

namespace RoutingEngine.ClientServices
{
    static class MenuItemCollectionActivityQueue
    {
        /// <summary>
        /// Picks the address a subject's IO style points at: Inbound yields the route's destination
        /// and Outbound its source. None yields the fully masked address, and any other enum value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static Address PublishDeployment(this Route queryHeader, QuerySubjects currentKeywords)
        {
            PriroraAssert.Assert(queryHeader != null, "route is null");
            PriroraAssert.Assert(currentKeywords != null, "subjects is null");

            switch (currentKeywords.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.None:
                    return Address.FullyMasked;

                case RoutingAssignerArgs.IoStyle.Inbound:
                    return queryHeader.Destination.Address;

                case RoutingAssignerArgs.IoStyle.Outbound:
                    return queryHeader.Source.Address;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns true when the domain's address, or its alias if it has one, equals or nests the
        /// route endpoint named by its IO style; a None style never matches.
        /// </summary>
        public static bool FindStore(this Route queryHeader, Domain currentKeywords)
        {
            PriroraAssert.Assert(queryHeader != null, "route is null");
            PriroraAssert.Assert(currentKeywords != null, "domain is null");

            // An alias, when set, replaces the domain's own address both for choosing the endpoint
            // and for the final comparison.
            var subjectNameResolutionSubject = currentKeywords.Aliasing == Domain.NoAlias ? currentKeywords.Address : currentKeywords.Aliasing;

            Address routeIOAddress;
            switch (subjectNameResolutionSubject.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.None:
                    return false;

                case RoutingAssignerArgs.IoStyle.Inbound:
                    // For Inbound the route's source is compared, first mapped back through the
                    // redirector; when GetOriginalDomain returns null the raw source address is
                    // used instead.
                    routeIOAddress = NetManager.Instance.Domains.Redirector.GetOriginalDomain(queryHeader.Source.Address)?.Address ?? queryHeader.Source.Address;
                    break;

                case RoutingAssignerArgs.IoStyle.Outbound:
                    // Outbound mirrors the inbound case using the route's destination.
                    routeIOAddress = NetManager.Instance.Domains.Redirector.GetOriginalDomain(queryHeader.Destination.Address)?.Address ?? queryHeader.Destination.Address;
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // EqualsOrNests is called on the subject side, so the subject address must equal or
            // contain the endpoint, not the other way round.
            return subjectNameResolutionSubject.EqualsOrNests(routeIOAddress);
        }

        /// <summary>
        /// When the route matches the subject, every input result is marked as routed and passed
        /// through; when it does not, the returned sequence is empty and the input is never
        /// enumerated.
        /// </summary>
        public static IEnumerable<RoutingQueryResult> BuildAssistant(this Route queryHeader, QuerySubjects currentKeywords, IEnumerable<RoutingQueryResult> firstUserData)
        {
            PriroraAssert.Assert(queryHeader != null, "route != null");
            PriroraAssert.Assert(firstUserData != null, "resultsToUpdate != null");
            PriroraAssert.Assert(currentKeywords != null, "subjectDomain is null");

            if (queryHeader.FindStore(currentKeywords))
            {
                foreach (var result in firstUserData)
                {
                    result.AnyIsRouted = true;
                    result.PublishDeployment();
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Inverse of BuildAssistant: only when the route misses the subject are the results
        /// yielded. Each is then marked unrouted for the subject, routable, and not at summing
        /// capacity, with AnyIsRouted looked up per address in the route database.
        /// </summary>
        internal static IEnumerable<RoutingQueryResult> FreeCondition(
            this Route queryHeader,
            QuerySubjects currentKeywords,
            IEnumerable<RoutingQueryResult> firstUserData)
        {
            PriroraAssert.Assert(queryHeader != null, "route != null");
            PriroraAssert.Assert(firstUserData != null, "resultsToUpdate != null");
            PriroraAssert.Assert(currentKeywords != null, "subjectDomain is null");

            if (!queryHeader.FindStore(currentKeywords))
            {
                foreach (var result in firstUserData)
                {
                    result.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(result.Address);
                    result.PublishDeployment();
                    result.SubjectIsRouted = false;
                    result.SubjectIsRoutable = true;
                    result.IsSummingCapacityFull = false;
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Same gate as BuildAssistant but taking a Domain; matched results are also flagged as
        /// subject-routed and not subject-routable.
        /// </summary>
        internal static IEnumerable<RoutingQueryResult> ConnectEmulator(
            this Route queryHeader,
            IEnumerable<RoutingQueryResult> currentKeywords,
            Domain firstUserData)
        {
            PriroraAssert.Assert(queryHeader != null, "route is null");
            PriroraAssert.Assert(currentKeywords != null, "resultsToUpdate is null");
            PriroraAssert.Assert(firstUserData != null, "subjectDomain is null");

            if (queryHeader.FindStore(firstUserData))
            {
                foreach (RoutingQueryResult element in currentKeywords)
                {
                    element.AnyIsRouted = true;
                    element.PublishDeployment();
                    element.SubjectIsRouted = true;
                    element.SubjectIsRoutable = false;
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Yields results only when the route does not match the domain, yet still forces
        /// AnyIsRouted to true for each.
        /// </summary>
        internal static IEnumerable<RoutingQueryResult> JoinCommand(
            this Route queryHeader,
            IEnumerable<RoutingQueryResult> currentKeywords,
            Domain firstUserData)
        {
            PriroraAssert.Assert(queryHeader != null, "route is null");
            PriroraAssert.Assert(currentKeywords != null, "resultsToUpdate is null");
            PriroraAssert.Assert(firstUserData != null, "subjectDomain is null");

            if (!queryHeader.FindStore(firstUserData))
            {
                foreach (RoutingQueryResult element in currentKeywords)
                {
                    element.AnyIsRouted = true;
                    element.PublishDeployment();
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Gate is a match here, unlike FreeCondition, but the flags written are the same:
        /// database-derived AnyIsRouted, subject unrouted, routable, capacity not full.
        /// </summary>
        internal static IEnumerable<RoutingQueryResult> ChangeVector(
            this Route queryHeader,
            IEnumerable<RoutingQueryResult> currentKeywords,
            Domain firstUserData)
        {
            PriroraAssert.Assert(queryHeader != null, "route != null");
            PriroraAssert.Assert(currentKeywords != null, "resultsToUpdate != null");
            PriroraAssert.Assert(firstUserData != null, "subjectDomain is null");

            if (queryHeader.FindStore(firstUserData))
            {
                foreach (RoutingQueryResult element in currentKeywords)
                {
                    Address address = element.Address;
                    element.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(address);
                    element.PublishDeployment();
                    element.SubjectIsRouted = false;
                    element.SubjectIsRoutable = true;
                    element.IsSummingCapacityFull = false;
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Runs only when the route misses the domain. Each result's AnyIsRouted comes from the
        /// route database before the result's own FindStore is called with the subjects; that
        /// call's return value is discarded.
        /// </summary>
        internal static IEnumerable<RoutingQueryResult> DeleteStub(
            this Route queryHeader,
            QuerySubjects currentKeywords,
            IEnumerable<RoutingQueryResult> firstUserData,
            Domain timerMap)
        {
            PriroraAssert.Assert(queryHeader != null, "route != null");
            PriroraAssert.Assert(firstUserData != null, "resultsToUpdate != null");
            PriroraAssert.Assert(timerMap != null, "subjectDomain is null");

            if (!queryHeader.FindStore(timerMap))
            {
                foreach (RoutingQueryResult result in firstUserData)
                {
                    Address resultAddress = result.Address;
                    result.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(resultAddress);
                    result.PublishDeployment();
                    result.FindStore(currentKeywords);
                    yield return result;
                }
            }
        }
    }
}
