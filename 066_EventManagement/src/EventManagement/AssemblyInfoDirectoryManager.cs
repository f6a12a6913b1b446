/*
 * Copies the MIDI routing of one event onto a duplicate event: ReplaceDomain first copies the
 * routes of the MIDI source domains, then those of the MIDI destination domains. Each copy pairs
 * the two events' domains by position, asks the router which addresses each original domain is
 * routed to, and recreates those routes on the paired duplicate domain. All router access goes
 * through Router.Instance.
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

namespace EventManagement
{
    internal static class AssemblyInfoDirectoryManager
    {
        private static Router TheRouter
        {
            get { return Router.Instance; }
        }

        public static void ReplaceDomain(Event original, Event duplicate)
        {
            CopyMidiSourceRoutes(original, duplicate);
            CopyMidiDestRoutes(original, duplicate);
        }

        private static void CopyMidiSourceRoutes(Event original, Event duplicate)
        {
            // Zip pairs domains by position and stops at the shorter list, so extra domains on
            // either event are skipped; ToDictionary throws if the same original domain appears
            // twice.
            Dictionary<Domain, Domain> duplicates = GetMidiSourceDomains(original).Zip(GetMidiSourceDomains(duplicate), (orig, dupe) => new { orig, dupe }).ToDictionary(pair => pair.orig, pair => pair.dupe);
            // Keys become the duplicate domains and values the addresses the original was routed
            // to; the duplicate's address is repeated once per routed address, so 3 routed
            // addresses give 3 source/destination pairs, each duplicate -> one address.
            foreach(KeyValuePair<Domain,Address[]> routes in duplicates.Keys.ToDictionary(domain => duplicates[domain], domain => GetRoutedAddresses(domain).ToArray())) MakeRoutes(Enumerable.Repeat(routes.Key.Address, routes.Value.Length).ToArray(), routes.Value.ToArray());
        }

        private static void CopyMidiDestRoutes(Event original, Event duplicate)
        {
            Dictionary<Domain, Domain> duplicates = GetMidiDestDomains(original).Zip(GetMidiDestDomains(duplicate), (orig, dupe) => new { orig, dupe }).ToDictionary(pair => pair.orig, pair => pair.dupe);
            // Mirror of the source case: the routed addresses become the sources and the duplicate
            // destination's address is repeated as the target of each.
            foreach(KeyValuePair<Domain,Address[]> routes in duplicates.Keys.ToDictionary(domain => duplicates[domain], domain => GetRoutedAddresses(domain).ToArray())) MakeRoutes(routes.Value.ToArray(), Enumerable.Repeat(routes.Key.Address, routes.Value.Length).ToArray());
        }

        private static IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            return new RoutesQuery(QuerySubjects.BuildFromDomains(new Domain[] {domain}), TheRouter).RunAndGetAddresses();
        }

        private static IEnumerable<Domain> GetMidiSourceDomains(Event evt)
        {
            // Cast throws if a MIDI destination's routable is not an IMidiSource; ToArray
            // evaluates the query once.
            return evt.DestinationManager.QuoteProject(EventDestinationType.Midi).Select(destination => destination.Host.GetRoutable()).Cast<IMidiSource>().Select(source => MidiIoRegistry.Instance.Sources.GetDomain(source)).ToArray();
        }

        private static IEnumerable<Domain> GetMidiDestDomains(Event evt)
        {
            return evt.SourceManager.QuoteProject(EventSourceType.Midi).Select(source => source.Host.GetRoutable()).Cast<IMidiDest>().Select(dest => MidiIoRegistry.Instance.Dests.GetDomain(dest)).ToArray();
        }

        private static void MakeRoutes(Address[] sources, Address[] destinations)
        {
            // An empty side means nothing was routed, so no router call is made.
            if(!sources.Any() || !destinations.Any()) return;
            new AddressRouter(destinations, TheRouter).MakeRoutes(sources, new RoutingBehaviour(FailurePolicy.EnableRoutesAndFail, ReplaceMode.MakeOnly, false)).Any(result => result != Result.Success);
        }
    }
}
