/*
 * Copies the fader MIDI routes of one event onto a duplicate event. For each fader destination and
 * fader source, the code finds the MIDI domain of its host's routable. It pairs the original's
 * domains with the duplicate's by position, asks the router which addresses are routed for each
 * original domain, and routes those addresses to or from the matching duplicate domain. For
 * destination faders the duplicate domain is the route source; for source faders it is the route
 * destination.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.MidiIO;

namespace EventManagement
{
    /// <summary>
    /// Copies the MIDI routes of an event's fader sources and destinations to its duplicate.
    /// </summary>
    internal static class BuilderFactoryDatabaseEditor
    {
        /// <summary>
        /// Reads Router.Instance on every access, so every query and routing call in this class
        /// goes to that router.
        /// </summary>
        private static Router TheRouter { get { return Router.Instance; } }

        /// <summary>
        /// Copies the fader routes of one event to another.
        /// </summary>
        public static void ExtractControl(Event original, Event duplicate)
        {
            // Copy fader routes of event destinations
            CopyDestinationFaderRoutes(original, duplicate);

            // Copy fader routes of event sources
            CopySourceFaderRoutes(original, duplicate);
        }

        /// <summary>
        /// Copy the routes of fader event destinations to the matching destinations of the duplicate.
        /// </summary>
        private static void CopyDestinationFaderRoutes(Event original, Event duplicate)
        {
            // Zip pairs the n-th original fader with the n-th duplicate fader and stops at the
            // shorter list, so faders beyond the other event's count get no routes copied. The
            // original domain is the key and the duplicate domain is the value.
            var domainMap = GetDestinationFaderDomains(original).Zip(GetDestinationFaderDomains(duplicate), (orig, dupe) => new DirectoryDictionaryDatabaseEditor<Domain, Domain>(orig, dupe)).ToDictionary(pair => pair.orig, pair => pair.dupe);

            // The map is re-keyed by duplicate domain, and each entry holds the addresses
            // currently routed for the matching original domain.
            foreach (var domainAndAddresses in domainMap.Keys.ToDictionary(domain => domainMap[domain], domain => GetRoutedAddresses(domain).ToArray()))
            {
                // Example: if the original is routed to three addresses, the duplicate's address
                // is repeated three times as sources, so both arrays have the same length.
                RouteAddresses(Enumerable.Repeat(domainAndAddresses.Key.Address, domainAndAddresses.Value.Length).ToArray(), domainAndAddresses.Value.ToArray());
            }
        }

        /// <summary>
        /// Copy the routes of fader event sources to the matching sources of the duplicate.
        /// </summary>
        private static void CopySourceFaderRoutes(Event original, Event duplicate)
        {
            var domainMap = GetSourceFaderDomains(original).Zip(GetSourceFaderDomains(duplicate), (orig, dupe) => new DirectoryDictionaryDatabaseEditor<Domain, Domain>(orig, dupe)).ToDictionary(pair => pair.orig, pair => pair.dupe);

            foreach (var domainAndAddresses in domainMap.Keys.ToDictionary(domain => domainMap[domain], domain => GetRoutedAddresses(domain).ToArray()))
            {
                var addresses = Enumerable.Repeat(domainAndAddresses.Key.Address, domainAndAddresses.Value.Length);

                // The direction is reversed here: the addresses found become route sources, and
                // the duplicate source's address is repeated as the destination.
                RouteAddresses(domainAndAddresses.Value.ToArray(), addresses.ToArray());
            }
        }

        /// <summary>
        /// Runs a routes query for this single domain against the shared router.
        /// </summary>
        private static IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            RoutesQuery query = new RoutesQuery(QuerySubjects.BuildFromDomains(new Domain[] { domain }, TheRouter), TheRouter);
            return query.RunAndGetAddresses();
        }

        private static IEnumerable<Domain> GetDestinationFaderDomains(Event ev)
        {
            // A fader destination's routable is cast to a MIDI source, and its domain is looked up
            // among the registry's sources.
            return ev.DestinationManager.ProcessDrive(EventDestinationType.Fader).Select(destination => destination.Host.GetRoutable()).Cast<IMidiSource>().Select(source => MidiIoRegistry.Instance.Sources.GetDomain(source)).ToArray();
        }

        private static IEnumerable<Domain> GetSourceFaderDomains(Event ev)
        {
            // A fader source's routable is cast to a MIDI destination, and its domain is looked up
            // among the registry's destinations.
            return ev.SourceManager.ProcessDrive(EventSourceType.Fader).Select(source => source.Host.GetRoutable()).Cast<IMidiDest>().Select(dest => MidiIoRegistry.Instance.Dests.GetDomain(dest)).ToArray();
        }

        private static void RouteAddresses(Address[] sources, Address[] destinations)
        {
            // Nothing is routed when either list is empty, for example when a fader has no routes.
            if (!sources.Any() || !destinations.Any())
            {
                return;
            }
            // The routes are made with FailurePolicy.ContinueOnFail.
            new AddressRouter(destinations, TheRouter).MakeRoutes(sources, new RoutingBehaviour(FailurePolicy.ContinueOnFail, false, false)).Any(result => result != Result.RouteStateUnchanged);
        }
    }
}
