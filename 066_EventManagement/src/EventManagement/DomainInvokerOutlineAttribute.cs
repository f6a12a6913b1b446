using System;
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
    /// <summary>
    /// Routing controller class for MIDI events.
    /// </summary>
    static class DomainInvokerOutlineAttribute
    {
        /// <summary>
        /// Reference the one and only Router object.
        /// </summary>
        private static Router RouterInstance
        {
            get
            {
                return Router.Instance;
            }
        }

        /// <summary>
        /// Reference the MIDI IO registry.
        /// </summary>
        private static RoutableIORegistry<IMidiSource, IMidiDest> MidiRegistry
        {
            get
            {
                return MidiIoRegistry.Instance;
            }
        }

        /// <summary>
        /// Copies the MIDI routes of the original event's destinations and sources onto the matching destinations and sources of the duplicate event.
        /// </summary>
        /// <param name="original">The event whose MIDI routes are copied.</param>
        /// <param name="duplicate">The event that receives the copied MIDI routes.</param>
        public static void ReplacePage(Event original, Event duplicate)
        {
            // Destination routes are copied before source routes. Each pass queries the routes of
            // the original domains only, so routes added to the duplicate in the first pass are
            // not read back.
            CopyDestinationRoutes(original, duplicate);
            CopySourceRoutes(original, duplicate);
        }

        /// <summary>
        /// Pairs the MIDI out destination domains of both events and routes the addresses feeding each original domain to the matching duplicate domain.
        /// </summary>
        /// <param name="original">The event whose MIDI routes are copied.</param>
        /// <param name="duplicate">The event that receives the copied MIDI routes.</param>
        private static void CopyDestinationRoutes(Event original, Event duplicate)
        {
            var e = new DestinationDomainMap();

            // Zip pairs domains by position and stops at the shorter list, so extra domains on
            // either event are ignored. ToDictionary throws if the same original domain appears
            // twice.
            e.Domains =
                GetDestinationDomains(original)
                    .Zip(GetDestinationDomains(duplicate), (orig, dupe) => new DiskListOutlineAttribute<Domain, Domain>(orig, dupe))
                    .ToDictionary(t => t.orig, t => t.dupe);

            // Creates one-to-several-or-none snapshot routes each time a query is completely answered by the IOServices Querying.
            foreach (KeyValuePair<Domain, Address[]> i
                in e.Domains.Keys.ToDictionary(e.GetDuplicate, t => GetRoutedAddresses(t).ToArray()))
            {
                // Each routed address is paired by index with a copy of the duplicate domain's
                // address, so the duplicate becomes the target of every route. For example, 3
                // routed addresses give a target array of 3 identical duplicate addresses.
                MakeRoutes(Enumerable.Repeat(i.Key.Address, i.Value.Length).ToArray(), i.Value.ToArray());
            }
        }

        /// <summary>
        /// Pairs the MIDI in source domains of both events and routes each matching duplicate domain to the addresses of the original domain.
        /// </summary>
        /// <param name="original">The event whose MIDI routes are copied.</param>
        /// <param name="duplicate">The event that receives the copied MIDI routes.</param>
        private static void CopySourceRoutes(Event original, Event duplicate)
        {
            var e = new SourceDomainMap();

            // Zip pairs domains by position and stops at the shorter list, so extra domains on
            // either event are ignored. ToDictionary throws if the same original domain appears
            // twice.
            e.Domains =
                GetSourceDomains(original)
                    .Zip(GetSourceDomains(duplicate), (orig, dupe) => new DiskListOutlineAttribute<Domain, Domain>(orig, dupe))
                    .ToDictionary(t => t.orig, t => t.dupe);

            // Creates one-to-several-or-none snapshot routes each time a query is completely answered by the IOServices Querying.
            foreach (KeyValuePair<Domain, Address[]> i
                in e.Domains.Keys.ToDictionary(e.GetDuplicate, t => GetRoutedAddresses(t).ToArray()))
            {
                var fromAddresses = Enumerable.Repeat(i.Key.Address, i.Value.Length);

                // This is the reverse of the destination case: the routed addresses are the
                // targets and the duplicate domain's address is repeated as the source of each
                // route.
                MakeRoutes(i.Value.ToArray(), fromAddresses.ToArray());
            }
        }

        /// <summary>
        /// Gets the addresses routed to a Domain.
        /// </summary>
        /// <param name="domain">The object to act on.</param>
        /// <returns>Returns the routed addresses.</returns>
        private static IEnumerable<Address> GetRoutedAddresses(Domain domain)
        {
            // The query covers this single domain only.
            var executor = new RoutesQuery(QuerySubjects.BuildFromDomains(new[] { domain }), RouterInstance);
            
            return executor.RunAndGetAddresses();
        }

        /// <summary>
        /// Gets the domains of the MIDI out destinations of an event.
        /// </summary>
        /// <param name="midiEvent">The object to act on.</param>
        /// <returns>Returns an array of Domains.</returns>
        private static IEnumerable<Domain> GetDestinationDomains(Event midiEvent)
        {
            // A MidiOut event destination is looked up among the registry's sources. Cast throws
            // if the host routable is not an IMidiSource. ToArray runs the query once, so Zip sees
            // a fixed list.
            return midiEvent
                .FindEventDestinationsByType(EventDestinationType.MidiOut)
                .Select(destination => destination.Host.GetRoutable())
                .Cast<IMidiSource>()
                .Select(source => MidiRegistry.Sources.GetDomain(source))
                .ToArray();
        }

        /// <summary>
        /// Gets the domains of the MIDI in sources of an event.
        /// </summary>
        /// <param name="midiEvent">The object to act on.</param>
        /// <returns>Returns an array of Domains.</returns>
        private static IEnumerable<Domain> GetSourceDomains(Event midiEvent)
        {
            // A MidiIn event source is looked up among the registry's destinations. Cast throws if
            // the host routable is not an IMidiDest. ToArray runs the query once, so Zip sees a
            // fixed list.
            return midiEvent
                .FindEventSourcesByType(EventSourceType.MidiIn)
                .Select(source => source.Host.GetRoutable())
                .Cast<IMidiDest>()
                .Select(dest => MidiRegistry.Dests.GetDomain(dest))
                .ToArray();
        }

        /// <summary>
        /// Attempts to complete routes.     
        /// </summary>
        /// <param name="toAddresses">The initial addresses.</param>
        /// <param name="sourceAddresses">The final addresses.</param>
        private static void MakeRoutes(Address[] toAddresses, Address[] sourceAddresses)
        {
            // Return early if either of the address arrays are empty.
            if (!toAddresses.Any() || !sourceAddresses.Any())
            {
                // A domain with no routed addresses produces empty arrays and never reaches the
                // router.
                return;
            }

            // Build routes and resolve the results
            var creator = new AddressRouter(sourceAddresses, RouterInstance);
            // Both arrays must have the same length, since the routes are built by index. The
            // routes are made with ReplaceMode.Replace and FailurePolicy.RunNormal.
            var results = creator.MakeRoutes(toAddresses, new RoutingBehaviour(FailurePolicy.RunNormal, ReplaceMode.Replace, false));

            results.Any(result => result != Result.Success);
        }
        /// <summary>
        /// Actor wrapper structured to keep a dictionary.
        /// </summary>
        private sealed class DestinationDomainMap
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DestinationDomainMap"/> class.
            /// </summary>
            public DestinationDomainMap() { }

            /// <summary>
            /// Maps each original domain to its duplicate domain.
            /// </summary>
            public Dictionary<Domain, Domain> Domains;

            /// <summary>
            /// Gets the duplicate domain of an original domain.
            /// </summary>
            /// <param name="domain">The original domain to match.</param>
            /// <returns>Returns the duplicate domain.</returns>
            public Domain GetDuplicate(Domain domain)
            {
                // Throws KeyNotFoundException for a domain that is not an original key. The
                // callers pass only keys taken from this same dictionary.
                return this.Domains[domain];
            }
        }
        /// <summary>
        /// Actor wrapper structured to keep a dictionary.
        /// </summary>
        private sealed class SourceDomainMap
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SourceDomainMap"/> class.
            /// </summary>
            public SourceDomainMap() { }

            /// <summary>
            /// Maps each original domain to its duplicate domain.
            /// </summary>
            public Dictionary<Domain, Domain> Domains;

            /// <summary>
            /// Gets the duplicate domain of an original domain.
            /// </summary>
            /// <param name="domain">The original domain to match.</param>
            /// <returns>Returns the duplicate domain.</returns>
            public Domain GetDuplicate(Domain domain)
            {
                // Throws KeyNotFoundException for a domain that is not an original key. The
                // callers pass only keys taken from this same dictionary.
                return this.Domains[domain];
            }
        }
    }
}
