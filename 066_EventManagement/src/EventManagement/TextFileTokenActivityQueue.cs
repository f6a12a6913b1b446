/*
 * Copies the MIDI routing of one event onto its duplicate. The MIDI-side domains of both events
 * are gathered in the same order and paired by position. For each original domain, the router is
 * queried for the addresses routed to it, and the same routes are then made for the paired
 * duplicate domain. Output routes, taken from the event's MIDI destinations, are copied before
 * input routes, taken from its MIDI sources.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
    internal static class TextFileTokenActivityQueue
    {
        /// <summary>
        /// Shared by every MakeRoutes call: route all addresses on failure and coalesce
        /// replacements to a single source.
        /// </summary>
        static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.RouteAllAddresses,
                                                                                 ReplaceMode.CoalesceToSingleSource, true);

        static Router CurrentRouter { get { return Router.Instance; } }

        public static void BuildAssistant(Event original, Event duplicate)
        {
            CopyMidiOutputRoutes(original, duplicate);
            CopyMidiInputRoutes(original, duplicate);
        }

        static void CopyMidiOutputRoutes(Event original, Event duplicate)
        {
            // Zip pairs domains by position and stops at the shorter list; a domain appearing
            // twice in the original list would make ToDictionary throw.
            var duplicates = GetMidiSourceDomains(original)
                             .Zip(GetMidiSourceDomains(duplicate), (orig, dupe) => new { orig, dupe })
                             .ToDictionary(x => x.orig, x => x.dupe);

            foreach (var route in duplicates.Keys
                                  .ToDictionary(d => duplicates[d], d => QueryRoutedAddresses(d).ToArray()))
            {
                // The duplicate's address is repeated once per routed address so both arrays have
                // the same length: two routed addresses A and B for duplicate domain D give
                // sources [D, D] and destinations [A, B].
                MakeRoutes(Enumerable.Repeat(route.Key.Address, route.Value.Length).ToArray(),
                     route.Value.ToArray());
            }
        }

        static void CopyMidiInputRoutes(Event original, Event duplicate)
        {
            var duplicates = GetMidiDestDomains(original)
                             .Zip(GetMidiDestDomains(duplicate), (orig, dupe) => new { orig, dupe })
                             .ToDictionary(x => x.orig, x => x.dupe);

            foreach (var frame in duplicates.Keys
                                  .ToDictionary(d => duplicates[d], d => QueryRoutedAddresses(d).ToArray()))
            {
                var targetIds = Enumerable.Repeat(frame.Key.Address, frame.Value.Length);
                // This is the reverse of the output case: the routed addresses become the sources,
                // and the duplicate's address is the repeated destination.
                MakeRoutes(frame.Value.ToArray(), targetIds.ToArray());
            }
        }

        static IEnumerable<Address> QueryRoutedAddresses(Domain domain)
        {
            return new RoutesQuery(QuerySubjects.BuildFromDomains(new[] { domain }), CurrentRouter).RunAndGetAddresses();
        }

        static IEnumerable<Domain> GetMidiSourceDomains(Event ev)
        {
            // Each MIDI destination's host is cast to IMidiSource, and a host that does not
            // implement it makes Cast throw during enumeration. ToArray fixes the order used for
            // pairing.
            return ev.FindEventDestinationsByType(EventDestinationType.MidiDestination)
                       .Select(d => d.Host.GetRoutable())
                       .Cast<IMidiSource>()
                       .Select(s => ((RoutableIORegistry<IMidiSource, IMidiDest>)MidiIoRegistry.Instance).Sources.GetDomain(s))
                       .ToArray();
        }

        static IEnumerable<Domain> GetMidiDestDomains(Event ev)
        {
            return ev.FindEventSourcesByType(EventSourceType.MidiSource)
                       .Select(s => s.Host.GetRoutable())
                       .Cast<IMidiDest>()
                       .Select(d => ((RoutableIORegistry<IMidiSource, IMidiDest>)MidiIoRegistry.Instance).Dests.GetDomain(d))
                       .ToArray();
        }

        static void MakeRoutes(Address[] sources, Address[] destinations)
        {
            // If either side is empty, no router is created and nothing is routed.
            if (!sources.Any() ||
                 !destinations.Any())
            {
                return;
            }

            var router = new AddressRouter(destinations, CurrentRouter);

            // Any enumerates the results until one is not an address conversion error; its outcome
            // is discarded.
            _ = router.MakeRoutes(sources, routingBehaviour)
                .Any(r => r != Result.AddressConversionError);
        }
    }
}
