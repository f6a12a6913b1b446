/*
 * Copies MIDI routing from one event to its duplicate, handling destination modules first and
 * source modules second. In each case the domains of the two events are paired by position, and
 * the router is queried for the addresses routed to each original domain. The same routes are then
 * made for the paired duplicate domain through CopyConnection. All querying and routing goes
 * through the Router singleton.
 */
using System.Linq;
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
        private static Router RoutingContext
        {
            get { return Router.Instance; }
        }

        public static void CopyRoutes(PRIRORA.EventManagement.Event original, PRIRORA.EventManagement.Event duplicate)
        {
            CopyDestinationRoutes(original, duplicate);
            CopySourceRoutes(original, duplicate);
        }

        private static void CopyDestinationRoutes(PRIRORA.EventManagement.Event original, PRIRORA.EventManagement.Event duplicate)
        {
            // Zip pairs the domains by position and stops at the shorter list, so extra modules on
            // either event are skipped. Keying by domain means two equal domains on the original
            // event would make ToDictionary throw.
            var dict = GetDestinationDomains(original)
                .Zip(GetDestinationDomains(duplicate), (orig, dupe) => new FunctionDesignerMethodTree<Domain, Domain>(orig, dupe))
                .ToDictionary(domainPair => domainPair.orig, domainPair => domainPair.dupe);

            // Maps each duplicate domain to the original domain's routed addresses, then repeats
            // the duplicate's address once per routed address. For example, an original routed to
            // A, B and C yields the pairs D-A, D-B and D-C, with each array position forming one
            // route.
            foreach (var pair in dict.Keys.ToDictionary(orig => dict[orig], orig => GetRoutedAddresses(orig).ToArray()))
            {
                CopyConnection(Enumerable.Repeat(pair.Key.Address, pair.Value.Length).ToArray(),
                    pair.Value.ToArray());
            }
        }

        private static void CopySourceRoutes(PRIRORA.EventManagement.Event original, PRIRORA.EventManagement.Event duplicate)
        {
            var dict = GetSourceDomains(original)
                .Zip(GetSourceDomains(duplicate), (orig, dupe) => new FunctionDesignerMethodTree<Domain, Domain>(orig, dupe))
                .ToDictionary(domainPair => domainPair.orig, domainPair => domainPair.dupe);

            foreach (var pair in dict.Keys.ToDictionary(orig => dict[orig], orig => GetRoutedAddresses(orig).ToArray()))
            {
                var address = pair.Key.Address;
                var addrs = Enumerable.Repeat(address, pair.Value.Length);
                // The argument order is the reverse of the destination case: the routed addresses
                // go first and the duplicate's address goes to the router side.
                CopyConnection(pair.Value.ToArray(), addrs.ToArray());
            }
        }

        private static System.Collections.Generic.IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            return new RoutesQuery(QuerySubjects.BuildFromDomains(new[] { domain }, RoutingContext),
                RoutingContext)
                .RunAndGetAddresses();
        }

        private static System.Collections.Generic.IEnumerable<Domain> GetDestinationDomains(PRIRORA.EventManagement.Event ev)
        {
            // An event's MIDI destination module is looked up among the registry's Sources, since
            // its routable is cast to IMidiSource. Cast throws InvalidCastException for a routable
            // of another type, and ToArray fixes the list before zipping.
            return ev.DestinationManager.ListStream(EventDestinationType.MidiDest)
                .Select(destination => destination.Host.GetRoutable())
                .Cast<IMidiSource>()
                .Select(source => ((RoutableIORegistry<IMidiSource, IMidiDest>)MidiIoRegistry.Instance).Sources.GetDomain(source))
                .ToArray();
        }

        private static System.Collections.Generic.IEnumerable<Domain> GetSourceDomains(PRIRORA.EventManagement.Event ev)
        {
            // The mirror of GetDestinationDomains: source modules are cast to IMidiDest and looked
            // up among the registry's Dests.
            return ev.SourceManager.ListStream(EventSourceType.MidiSource)
                .Select(source => source.Host.GetRoutable())
                .Cast<IMidiDest>()
                .Select(dest => ((RoutableIORegistry<IMidiSource, IMidiDest>)MidiIoRegistry.Instance).Dests.GetDomain(dest))
                .ToArray();
        }

        private static void CopyConnection(Address[] addresses, Address[] routerAddresses)
        {
            // Nothing is routed when either side is empty, for example when an original domain has
            // no routes.
            if (!addresses.Any() || !routerAddresses.Any()) return;

            // Routes are made with FailurePolicy.AttemptConnection, and the results are enumerated
            // through Any.
            new AddressRouter(routerAddresses, RoutingContext)
                .MakeRoutes(addresses, new RoutingBehaviour(FailurePolicy.AttemptConnection,
                    false, false))
                .Any(result => result != Result.Success);
        }
    }
}
