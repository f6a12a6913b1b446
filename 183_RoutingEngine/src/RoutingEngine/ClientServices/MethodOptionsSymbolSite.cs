/*
 * Extension methods on Route that fill in RoutingQueryResult objects for routing queries.
 * TogglePlugin picks which end of a route to report, and SaveStream tests whether a route's
 * matching end lies in a given domain. The iterators either process every result or, depending on
 * that test, yield nothing. For each result they set the routed or routable flags and write the
 * chosen address into it. Results are changed in place as they are enumerated, so nothing happens
 * until a caller enumerates.
 */
using System;
using System.Collections.Generic;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
    internal static class MethodOptionsSymbolSite
    {
        /// <summary>
        /// Returns the far end of the route for the subjects' direction: Input gives the
        /// destination, Output the source, and NA gives Address.FullyMasked; any other value
        /// throws.
        /// </summary>
        public static Address TogglePlugin(this Route route, QuerySubjects subjects)
        {
            PriroraAssert.Assert(route != null, "route is null");
            PriroraAssert.Assert(subjects != null, "subjects is null");

            switch (subjects.IOStyle)
            {
                case IoStyle.NA: return Address.FullyMasked;
                case IoStyle.Input: return route.Destination.Address;
                case IoStyle.Output: return route.Source.Address;

                default: throw new ArgumentOutOfRangeException();
            }
        }

        public static bool SaveStream(this Route route, Domain domain)
        {
            PriroraAssert.Assert(route != null, "route is null");
            PriroraAssert.Assert(domain != null, "domain is null");

            // An aliased domain is compared by its alias instead of its own address.
            Address netDomain = domain.Aliasing != Domain.NoAlias
                ? domain.Aliasing
                : domain.Address;
            Address routeDomain;

            // The domain's direction picks which route end to compare: Input checks the source and
            // Output the destination, the reverse of the end TogglePlugin returns. NA never
            // matches.
            switch (netDomain.IOStyle)
            {
                case IoStyle.NA:
                    return false;

                case IoStyle.Input:
                    // If the redirector returns an original domain for the address, that domain's
                    // address is compared; otherwise the route's own address is used.
                    routeDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(route.Source.Address)?.Address ?? route.Source.Address;
                    break;

                case IoStyle.Output:
                    routeDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(route.Destination.Address)?.Address ?? route.Destination.Address;
                    break;

                default: throw new ArgumentOutOfRangeException();
            }

            // True when the chosen domain address equals or contains the route end, as decided by
            // EqualsOrNests.
            return netDomain.EqualsOrNests(routeDomain);
        }

        /// <summary>
        /// Marks every result as routed by this route; unlike the domain-filtered variants below,
        /// it makes no match test and no assertions.
        /// </summary>
        public static IEnumerable<RoutingQueryResult> ChangeMemory(this Route route, QuerySubjects subjects, IEnumerable<RoutingQueryResult> results)
        {
            foreach (RoutingQueryResult result in results)
            {
                result.AnyIsRouted = true;
                route.TogglePlugin(subjects).WriteInfo(result);

                result.SubjectIsRouted = true;
                result.SubjectIsRoutable = true;

                yield return result;
            }
        }

        internal static IEnumerable<RoutingQueryResult> RebuildPath(this Route route, QuerySubjects subjects, IEnumerable<RoutingQueryResult> results)
        {
            foreach (RoutingQueryResult result in results)
            {
                // The subject itself is not routed here, so AnyIsRouted is looked up per address
                // in the route database.
                result.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(result.Address);
                route.TogglePlugin(subjects).WriteInfo(result);

                result.SubjectIsRouted = false;
                result.SubjectIsRoutable = true;
                result.IsSummingCapacityFull = false;

                yield return result;
            }
        }

        internal static IEnumerable<RoutingQueryResult> DisconnectBitmap(this Route route, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
        {
            // Because this is an iterator, these asserts and the SaveStream check run only when
            // enumeration starts, not at the call.
            PriroraAssert.Assert(route != null, "route is null");
            PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate is null");
            PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");

            // When the route does not match the subject domain, the sequence is empty and no
            // result is touched.
            if (!route.SaveStream(subjectDomain))
                yield break;

            foreach (RoutingQueryResult result in resultsToUpdate)
            {
                result.AnyIsRouted = true;
                route.TogglePlugin(subjectDomain).WriteInfo(result);

                result.SubjectIsRouted = true;
                result.SubjectIsRoutable = true;

                yield return result;
            }
        }

        internal static IEnumerable<RoutingQueryResult> DisposeFunction(this Route route, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route is null");
            PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate is null");
            PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");

            // Runs only for routes that do not match the subject domain, the opposite of
            // DisconnectBitmap; results get only the routed flag and the address, and their
            // subject flags stay as they were.
            if (route.SaveStream(subjectDomain))
                yield break;

            foreach (RoutingQueryResult result in resultsToUpdate)
            {
                result.AnyIsRouted = true;
                route.TogglePlugin(subjectDomain).WriteInfo(result);
                yield return result;
            }
        }

        internal static IEnumerable<RoutingQueryResult> ConnectNode(this Route route, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route != null");
            PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate != null");
            PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");

            // Uses the same match test as DisconnectBitmap, but results are written as routable
            // and not routed, with AnyIsRouted looked up per address.
            if (!route.SaveStream(subjectDomain))
                yield break;

            foreach (RoutingQueryResult result in resultsToUpdate)
            {
                Address address = result.Address;
                result.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(address);

                route.TogglePlugin(subjectDomain).WriteInfo(result);

                result.SubjectIsRouted = false;
                result.SubjectIsRoutable = true;

                result.IsSummingCapacityFull = false;

                yield return result;
            }
        }

        internal static IEnumerable<RoutingQueryResult> ChangeCommand(this Route route, QuerySubjects subjects, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
        {
            PriroraAssert.Assert(route != null, "route != null");
            PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate != null");
            PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");

            // Handles only non-matching routes; subject-specific details are added by WriteDetails
            // after the address is written.
            if (route.SaveStream(subjectDomain))
                yield break;

            foreach (RoutingQueryResult result in resultsToUpdate)
            {
                var address = result.Address;
                result.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(address);
                route.TogglePlugin(subjectDomain).WriteInfo(result);

                result.WriteDetails(subjects);

                yield return result;
            }
        }
    }
}
