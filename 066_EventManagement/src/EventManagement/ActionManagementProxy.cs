/*
 * Copies MIDI routing from an original event to its duplicate by pairing the two events' MIDI
 * domains by position and replaying the original's routes onto the duplicate's addresses.
 * DuplicateRoutes handles destinations first and then sources. Each copy method builds a domain
 * map, queries the routing engine for the addresses routed to each original domain, and then calls
 * RouteAddresses. That call links those addresses to the matching duplicate domain's address. For
 * sources, the queried addresses and the duplicate's address swap places.
 */
#region

using System.Collections.Generic;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;

#endregion

namespace EventManagement
{
    internal static class ActionManagementProxy
    {
        #region Private properties

        /// <summary>
        /// Each access returns Router.Instance, so the router is read again on every query and
        /// routing call.
        /// </summary>
        private static Router Router
        {
            get { return Router.Instance; }
        }

        #endregion

        #region Compound actions

        /// <summary>
        /// Gives the MIDI destinations and sources of the duplicate event the same routes
        /// as the matching ones of the original event.
        /// </summary>
        /// <param name="original"></param>
        /// <param name="duplicate"></param>
        public static void DuplicateRoutes(Event original, Event duplicate)
        {
            CopyDestinationRoutes(original, duplicate);
            CopySourceRoutes(original, duplicate);
        }

        private static void CopyDestinationRoutes(Event original, Event duplicate)
        {
            // Zip pairs domains by position and stops at the shorter list, so an extra domain on
            // either event is left out. ToDictionary throws if the original event yields the same
            // domain twice.
            Dictionary<Domain, Domain> originalToDuplicateDomain =
                GetDestinationDomains(original).Zip(GetDestinationDomains(duplicate),
                    (originalDomain, duplicateDomain) => new DockingPaneSerializerConditionSet<Domain, Domain>(originalDomain, duplicateDomain))
                    .ToDictionary(pair => pair.orig, pair => pair.dupe);

            // The map is rekeyed by duplicate domain, and each value is the addresses already
            // routed to the paired original domain. ToArray runs each query once, before any new
            // route is made.
            foreach (var domainAddressesPair in
                originalToDuplicateDomain.Keys.ToDictionary(
                    domain => originalToDuplicateDomain[domain],
                    domain => QueryRoutedAddresses(domain).ToArray()))
            {
                // The duplicate's address is repeated once per queried address, so if the original
                // is routed to three addresses, the duplicate's address appears three times as
                // destination against those three sources.
                RouteAddresses(Enumerable.ToArray(Enumerable.Repeat(domainAddressesPair.Key.Address, domainAddressesPair.Value.Length)), Enumerable.ToArray(domainAddressesPair.Value));
            }
        }

        private static void CopySourceRoutes(Event original, Event duplicate)
        {
            Dictionary<Domain, Domain> originalToDuplicateDomain =
                GetSourceDomains(original).Zip(GetSourceDomains(duplicate),
                    (originalDomain, duplicateDomain) => new DockingPaneSerializerConditionSet<Domain, Domain>(originalDomain, duplicateDomain))
                    .ToDictionary(pair => pair.orig, pair => pair.dupe);

            foreach (var domainAddressesPair in
                originalToDuplicateDomain.Keys.ToDictionary(
                    domain => originalToDuplicateDomain[domain],
                    domain => QueryRoutedAddresses(domain).ToArray()))
            {
                // Here the roles are reversed: the duplicate source's address is repeated as the
                // source for every address the original source was routed to.
                IEnumerable<Address> duplicates = Enumerable.Repeat(domainAddressesPair.Key.Address, domainAddressesPair.Value.Length);

                RouteAddresses(Enumerable.ToArray(domainAddressesPair.Value), Enumerable.ToArray(duplicates));
            }
        }

        #endregion

        #region Call actions

        private static void RouteAddresses(Address[] destinations, Address[] sources)
        {
            // If either side is empty, no AddressRouter is created and no routing call is made,
            // such as when the original domain had no routes.
            if (!destinations.Any() || !sources.Any())
            {
                return;
            }

            var addressRouter = new AddressRouter(sources, Router);

            var behaviour = new RoutingBehaviour(FailurePolicy.Enhanced, false, false);

            addressRouter.MakeRoutes(destinations, behaviour).Any(result => result != Result.KnownSafeAlreadyRouted);
        }

        private static IEnumerable<Address> QueryRoutedAddresses(Domain domain)
        {
            return new RoutesQuery(QuerySubjects.BuildFromDomains(new Domain[] { domain }, Router), Router).RunAndGetAddresses();
        }

        #endregion

        #region RoutingEngine IO traversal

        /// <summary>
        /// Destination hosts' routables are cast to IMidiSource and looked up in the source
        /// registry. Cast throws InvalidCastException for any routable of another type. ToArray
        /// fixes the list before Zip walks it.
        /// </summary>
        private static IEnumerable<Domain> GetDestinationDomains(Event owner)
        {
            return owner.DestinationManager.ViewDialog(EventDestinationType.Midi)
                .Select(destination => destination.Host.GetRoutable())
                .Cast<IMidiSource>()
                .Select(source => MidiIoRegistry.Instance.Sources.GetDomain(source))
                .ToArray();
        }

        private static IEnumerable<Domain> GetSourceDomains(Event owner)
        {
            return owner.SourceManager.ViewDialog(EventSourceType.Midi)
                .Select(source => source.Host.GetRoutable())
                .Cast<IMidiDest>()
                .Select(dest => MidiIoRegistry.Instance.Dests.GetDomain(dest))
                .ToArray();
        }

        #endregion
    }
}
