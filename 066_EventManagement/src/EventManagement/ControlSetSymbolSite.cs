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
    static class ControlSetSymbolSite
    {
        /// <summary>
        /// Every query and router in this class goes through this one shared Router.
        /// </summary>
        private static Router RouterInstance => Router.Instance;

        /// Summary:
        ///     Copies all of the routes that are currently found in the first order book
        ///     into the second order book. The first ordering book is the source, and the
        ///     second is  the destination.
        ///
        /// Parameters:
        ///   activeSession:
        ///     The source order book, a record of existing routes.
        ///
        ///   parentLock:
        ///     The destination order book, where existing routes in the order book will be
        ///     copied to.
        public static void SaveStream(Event activeSession, Event parentLock)
        {
            // Inputs and outputs are copied independently. If the output copy throws, the input
            // routes added here stay in place.
            CopyMidiInputRoutes(activeSession, parentLock);
            CopyMidiOutputRoutes(activeSession, parentLock);
        }

        /// <summary>
        /// Routes the addresses that feed each midi input of the source event
        /// to the matching midi input of the destination event.
        /// </summary>
        /// <param name="source">The event whose routes are copied.</param>
        /// <param name="destination">The event that receives the copied routes.</param>
        private static void CopyMidiInputRoutes(Event source, Event destination)
        {
            // Source and destination domains are paired by position, so both events must list
            // their MIDI inputs in the same order; Zip stops at the shorter list. ToDictionary
            // throws if a domain appears twice on either side.
            var sessionArray = GetMidiInputDomains(source)
                .Zip(GetMidiInputDomains(destination), (fst, snd) => new { orig = fst, dupe = snd })
                .ToDictionary(e => e.orig, e => e.dupe);

            // Keys become the destination domains and values the addresses routed to the matching
            // source domain. ToArray runs every query before any route is added in the loop below.
            var addressArray = sessionArray.Keys
                .ToDictionary(e => sessionArray[e], e => GetRoutedAddresses(e).ToArray());

            foreach (var task in addressArray)
            {
                var originals = task.Value;
                // The destination address is repeated once per original so the two arrays pair
                // one-to-one. For example, three routed addresses give the destination address
                // three times.
                var duplicatesFull = Enumerable.Repeat(task.Key.Address, originals.Length);
                // The originals act as sources feeding the destination input.
                RouteAddresses(duplicatesFull.ToArray(), originals.ToArray());
            }
        }

        /// <summary>
        /// Routes each midi output of the destination event to the addresses
        /// that the matching midi output of the source event is routed with.
        /// </summary>
        /// <param name="source">The event whose routes are copied.</param>
        /// <param name="destination">The event that receives the copied routes.</param>
        private static void CopyMidiOutputRoutes(Event source, Event destination)
        {
            var sessionArray = GetMidiOutputDomains(source)
                .Zip(GetMidiOutputDomains(destination), (fst, snd) => new { orig = fst, dupe = snd })
                .ToDictionary(e => e.orig, e => e.dupe);

            var addressArray = sessionArray.Keys
                .ToDictionary(e => sessionArray[e], e => GetRoutedAddresses(e).ToArray());

            foreach (var task in addressArray)
            {
                var originals = task.Value;
                var duplicatesFull = Enumerable.Repeat(task.Key.Address, originals.Length);

                // The direction is reversed from the input case: the destination output is the
                // source and the originals are the destinations.
                RouteAddresses(originals.ToArray(), duplicatesFull.ToArray());
            }
        }

        /// <summary>
        /// Returns the addresses of the routes found for the given domain.
        /// </summary>
        /// <param name="domain">The domain to query the routes of</param>
        private static IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            var query = new RoutesQuery(QuerySubjects.BuildFromDomains(new[] { domain }), RouterInstance);
            return query.RunAndGetAddresses();
        }

        /// <summary>
        /// Get all the domains of the midi inputs that are currently bound.
        /// </summary>
        private static IEnumerable<Domain> GetMidiInputDomains(Event source)
        {
            // Cast throws InvalidCastException if a bound host's routable is not an IMidiSource.
            return source.FindEventDestinationsByType(EventDestinationType.MidiDestinationType)
                .Select(e => e.Host.GetRoutable())
                .Cast<IMidiSource>()
                .Select(e => MidiIoRegistry.Instance.Sources.GetDomain(e))
                .ToArray();
        }

        /// <summary>
        /// Get all the domains of the midi outputs that are currently bound.
        /// </summary>
        private static IEnumerable<Domain> GetMidiOutputDomains(Event source)
        {
            // Cast throws InvalidCastException if a bound host's routable is not an IMidiDest.
            return source.FindEventSourcesByType(EventSourceType.MidiSourceType)
                .Select(e => e.Host.GetRoutable())
                .Cast<IMidiDest>()
                .Select(e => MidiIoRegistry.Instance.Dests.GetDomain(e))
                .ToArray();
        }

        /// <summary>
        /// Routes the provided source addresses to the provided destination addresses
        /// without replacing existing routes.
        /// </summary>
        /// <param name="destinations">A list of midi destination port addresses</param>
        /// <param name="sources">A list of midi source port addresses</param>
        private static void RouteAddresses(Address[] destinations, Address[] sources)
        {
            // An empty side means there is nothing to route, so no AddressRouter is created.
            if (!destinations.Any() || !sources.Any()) return;
            // With AbortIfAny the whole batch fails on any failure. NoReplacement keeps routes
            // that already exist.
            new AddressRouter(
                    sources,
                    RouterInstance)
                .MakeRoutes(destinations,
                    new RoutingBehaviour(FailurePolicy.AbortIfAny, ReplaceMode.NoReplacement, false))
                .Any(e => e != Result.CanNotYieldAsLeavesAreSameSource);
        }
    }
}
