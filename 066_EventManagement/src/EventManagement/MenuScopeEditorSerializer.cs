/*
 * Copies MIDI routing from one event to its duplicate. The virtual MIDI device domains of both
 * events are paired by position. The routes attached to each original domain are queried from the
 * router, and the same far-end addresses are then routed to the duplicate's matching domain.
 * Source domains come from the events' destinations and stay route sources; dest domains come from
 * the events' sources and become route destinations.
 */
using System.Collections.Generic;
using System.Linq;
using MidiIO;
using SolraLor;
using SolraLor.Domains;
using SolraLor.Querying;
using NetworkTypes.Events;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;

namespace EventManagement
{
    internal static class MenuScopeEditorSerializer
    {
        private static Router CurrentRouter
        {
            get { return Router.Instance; }
        }

        public static void ReplaceBuilder(Event original, Event duplicate)
        {
            CopyMidiSourceRoutes(original,duplicate);
            CopyMidiDestRoutes(original,duplicate);
        }

        private static void CopyMidiSourceRoutes(Event original, Event duplicate)
        {
            // Zip pairs domains by position and stops at the shorter list, so extra domains on
            // either event are left unrouted; ToDictionary throws if a domain appears twice in the
            // original's list.
            var domainMap = 
                GetMidiSourceDomains(original)
                .Zip(GetMidiSourceDomains(duplicate),(orig,dupe)=>new {orig,dupe})
                .ToDictionary(set=>set.orig,set=>set.dupe);

            foreach (var avail in domainMap.Keys.ToDictionary(orig => domainMap[orig], orig=> GetRoutedAddresses(orig).ToArray()))
            {
                // The duplicate's address is repeated once per routed address so both arrays have
                // the same length; for example, three routed addresses give three copies.
                var availAddresses = Enumerable.Repeat(avail.Key.Address, avail.Value.Length).ToArray();

                MakeRoutes(availAddresses, avail.Value.ToArray());
            }
        }

        private static void CopyMidiDestRoutes(Event original, Event duplicate)
        {
            var domainMap =
                GetMidiDestDomains(original)
                .Zip(GetMidiDestDomains(duplicate), (orig, dupe) => new { orig, dupe })
                .ToDictionary(set => set.orig, set => set.dupe);

            foreach (var avail in domainMap.Keys.ToDictionary(orig => domainMap[orig], orig => GetRoutedAddresses(orig).ToArray()))
            {
                var availAddresses = Enumerable.Repeat(avail.Key.Address, avail.Value.Length);

                // Here the routed addresses are the sources and the duplicate's address is the
                // destination, the reverse of the source copy.
                MakeRoutes(avail.Value.ToArray(), availAddresses.ToArray());
            }
        }

        private static IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            var query = new RoutesQuery(QuerySubjects.BuildFromDomains(new[] { domain }), CurrentRouter);

            return query.RunAndGetAddresses();
        }

        private static IEnumerable<Domain> GetMidiSourceDomains(Event owner)
        {
            // Cast throws if a hosted routable is not an IMidiSource; ToArray runs the registry
            // lookups once.
            return owner.DestinationManager.SelectProject(EventDestinationType.VirtualMidiDevice).Select(destination => destination.Host.GetRoutable()).Cast<IMidiSource>().Select(source => MidiIoRegistry.Instance.Sources.GetDomain(source)).ToArray();
        }

        private static IEnumerable<Domain> GetMidiDestDomains(Event owner)
        {
            return owner.SourceManager.SelectProject(EventSourceType.VirtualMidiDevice).Select(source => source.Host.GetRoutable()).Cast<IMidiDest>().Select(dest => MidiIoRegistry.Instance.Dests.GetDomain(dest)).ToArray();
        }

        private static void MakeRoutes(Address[] sources, Address[] destinations)
        {
            // Returning on an empty list means a domain with no existing routes leads to no router
            // call at all.
            if (!sources.Any() || !destinations.Any()) return;

            new AddressRouter(destinations, CurrentRouter).MakeRoutes(sources, new RoutingBehaviour(FailurePolicy.riseOnAll, ReplaceMode.MergeAddMods, false)).Any(result => result != Result.Success);
        }
    }
}
