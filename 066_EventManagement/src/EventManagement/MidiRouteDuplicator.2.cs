/*
 * Copies the MIDI routes of one event onto its duplicate. On each side, the MIDI domains of the
 * original and the duplicate are paired by position, the router is queried for the addresses each
 * original domain is routed to, and the duplicate's domain address is then routed to those same
 * addresses. Destination routes are copied before source routes. Event destinations act as MIDI
 * sources and event sources as MIDI destinations, so the two passes route in opposite directions.
 */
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
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
    internal static class MidiRouteDuplicator
    {
        #region Properties
        private static Router TheRouter
        {
            get { return Router.Instance; }
        }

        private static RoutableIORegistry<IMidiSource, IMidiDest> MidiRegistry
        {
            get { return MidiIoRegistry.Instance; }
        }
        #endregion // Properties

        #region Public Methods
        public static void DuplicateRoutes(Event original, Event duplicate)
        {
            DuplicateDestinationRoutes(original, duplicate);
            DuplicateSourceRoutes(original, duplicate);
        }
        #endregion // Public Methods

        #region Private Methods
        private static void DuplicateDestinationRoutes(Event original, Event duplicate)
        {
            // Zip pairs domains by position and stops at the shorter list, so both events must
            // list their MIDI destinations in the same order. ToDictionary throws if an original
            // domain appears twice.
            Dictionary<Domain, Domain> domainMap = GetDestinationDomains(original)
                .Zip(GetDestinationDomains(duplicate), (orig, dupe) => new OrigDupePair<Domain, Domain>(orig, dupe))
                .ToDictionary(pair => pair.orig, pair => pair.dupe);

            // Keyed by the duplicate's domain and holding the addresses the original domain is
            // routed to, all read before any new route is made.
            Dictionary<Domain, Address[]> routedAddresses = domainMap.Keys
                .ToDictionary(orig => domainMap[orig], orig => GetRoutedAddresses(orig).ToArray());

            foreach (KeyValuePair<Domain, Address[]> entry in routedAddresses)
            {
                // The duplicate's address is repeated once per routed address, so both arrays have
                // the same length. Here it is the source and the original's routed addresses are
                // the destinations; three routed addresses give three copies.
                RouteAddresses(Enumerable.Repeat(entry.Key.Address, entry.Value.Length).ToArray(),
                    entry.Value.ToArray());
            }
        }

        private static void DuplicateSourceRoutes(Event original, Event duplicate)
        {
            Dictionary<Domain, Domain> domainMap = GetSourceDomains(original)
                .Zip(GetSourceDomains(duplicate), (orig, dupe) => new OrigDupePair<Domain, Domain>(orig, dupe))
                .ToDictionary(pair => pair.orig, pair => pair.dupe);

            Dictionary<Domain, Address[]> routedAddresses = domainMap.Keys
                .ToDictionary(orig => domainMap[orig], orig => GetRoutedAddresses(orig).ToArray());

            foreach (KeyValuePair<Domain, Address[]> entry in routedAddresses)
            {
                // Reverse direction: the original's routed addresses become the sources and the
                // duplicate's address the destination.
                IEnumerable<Address> duplicateAddresses = Enumerable.Repeat(entry.Key.Address, entry.Value.Length);
                RouteAddresses(entry.Value.ToArray(), duplicateAddresses.ToArray());
            }
        }

        private static IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            return new RoutesQuery(QuerySubjects.BuildFromDomains(new Domain[] { domain }, TheRouter), TheRouter)
                .RunAndGetAddresses();
        }

        private static IEnumerable<Domain> GetDestinationDomains(Event ev)
        {
            // Each MIDI event destination's routable is cast to IMidiSource, and a routable of
            // another type makes the cast throw. ToArray runs the query at once.
            return ev.DestinationManager.GetByType(EventDestinationType.Midi)
                .Select(destination => destination.Host.GetRoutable())
                .Cast<IMidiSource>()
                .Select(source => MidiRegistry.Sources.GetDomain(source))
                .ToArray();
        }

        private static IEnumerable<Domain> GetSourceDomains(Event ev)
        {
            return ev.SourceManager.GetByType(EventSourceType.Midi)
                .Select(source => source.Host.GetRoutable())
                .Cast<IMidiDest>()
                .Select(dest => MidiRegistry.Dests.GetDomain(dest))
                .ToArray();
        }

        private static void RouteAddresses(Address[] sources, Address[] destinations)
        {
            // Nothing is routed when either side is empty, for example an original domain with no
            // routes.
            if (!sources.Any() || !destinations.Any())
            {
                return;
            }

            new AddressRouter(destinations, TheRouter)
                .MakeRoutes(sources, new RoutingBehaviour(FailurePolicy.Continue, false, false))
                .Any(result => result != Result.AlreadyRouted);
        }
        #endregion // Private Methods
    }
}
