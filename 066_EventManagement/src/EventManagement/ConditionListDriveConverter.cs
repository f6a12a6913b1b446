/*
 * Copies the MIDI routes of one event onto a duplicate event. Each event's MIDI output
 * destinations and MIDI input sources are turned into routing domains, and the original's domains
 * are paired by position with the duplicate's. For each pair, the addresses routed to the original
 * domain are queried and matching routes are made for the duplicate's domain address. Destination
 * routes are copied before source routes, all through one shared behaviour and the router current
 * at call time.
 */
using System.Linq;

using SolraLorAddress = PRIRORA.SolraLor.Address;
using SolraLorDomain = PRIRORA.SolraLor.Domains.Domain;
using RoutingBehaviour = PRIRORA.RoutingEngine.RoutingBehaviour;
using RoutingEngine = PRIRORA.RoutingEngine;
using SolraLor = PRIRORA.SolraLor;
using NetworkTypes = PRIRORA.NetworkTypes;
using IO = PRIRORA.RoutingEngine.IO;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.MidiIO;

namespace EventManagement
{
    static class ConditionListDriveConverter
    {
        /// <summary>
        /// Built once and shared by every route request, with default failure policy and replace
        /// mode and the final flag set to true.
        /// </summary>
        static readonly RoutingBehaviour routingBehaviour =
            new RoutingBehaviour( default( FailurePolicy ), default( ReplaceMode ), true );
        /// <summary>
        /// Reads Router.Instance on each access, so queries and routes use whichever instance is
        /// current when called.
        /// </summary>
        static Router ActiveRouter { get { return Router.Instance; } }

        public static void CheckComponent(
            Event original,
            Event duplicate
        )
        {
            CopyDestinationRoutes( original, duplicate );
            CopySourceRoutes( original, duplicate );
        }

        private static void CopyDestinationRoutes(
            Event original,
            Event duplicate
        )
        {
            // Zip pairs domains by position and drops extras when the two events have different
            // counts; ToDictionary throws if the original lists the same domain twice.
            var duplicateDomains =
                GetMidiDestinationDomains( original )
                    .Zip(
                        GetMidiDestinationDomains( duplicate ),
                        ( originalDomain, duplicateDomain ) => new { orig = originalDomain, dupe = duplicateDomain }
                    )
                    .ToDictionary(
                        pair => pair.orig,
                        pair => pair.dupe
                    )
            ;

            // Rekeys each entry by the duplicate's domain, mapped to the addresses routed to the
            // matching original domain; a repeated duplicate domain throws here.
            foreach (
                var routes in
                    duplicateDomains.Keys
                    .ToDictionary(
                        domain => duplicateDomains[domain],
                        domain => GetRoutedAddresses( domain )
                            .ToArray()
                    )
            )
            {
                // The duplicate's address is repeated once per routed address so both arrays have
                // equal length, so three routed addresses give three copies. Here the routed
                // addresses go in as sources and the duplicate as target.
                ConditionListDriveConverter.RouteAddresses(
                    Enumerable.Repeat( routes.Key.Address, routes.Value.Length ).ToArray(),
                    Enumerable.ToArray( routes.Value )
                );
            }
        }

        private static void CopySourceRoutes(
            Event original,
            Event duplicate
        )
        {
            var duplicateDomains =
                GetMidiSourceDomains( original )
                    .Zip(
                        GetMidiSourceDomains( duplicate ),
                        ( originalDomain, duplicateDomain ) => new { orig = originalDomain, dupe = duplicateDomain }
                    )
                    .ToDictionary(
                        pair => pair.orig,
                        pair => pair.dupe
                    )
            ;

            foreach (
                var routes in
                    duplicateDomains.Keys
                    .ToDictionary(
                        domain => duplicateDomains[domain],
                        domain => GetRoutedAddresses( domain )
                            .ToArray()
                    )
            )
            {
                // The reverse of the destination case: the repeated duplicate address is passed as
                // the sources and the routed addresses as the targets.
                var duplicateAddresses = Enumerable.Repeat( routes.Key.Address, routes.Value.Length );

                ConditionListDriveConverter.RouteAddresses(
                    Enumerable.ToArray( routes.Value ),
                    duplicateAddresses.ToArray()
                );
            }
        }

        private static System.Collections.Generic.IEnumerable<SolraLorAddress> GetRoutedAddresses(
            SolraLorDomain domain
        )
        {
            // Builds the query subjects from this single domain, so only routes for it are
            // returned.
            return
                new RoutesQuery(
                    QuerySubjects.BuildFromDomains( new[] { domain }, ActiveRouter ),
                    ActiveRouter
                )
                .RunAndGetAddresses();
        }

        private static System.Collections.Generic.IEnumerable<SolraLorDomain> GetMidiDestinationDomains( Event ev )
        {
            // Each MIDI output host is cast to IMidiSource and looked up among the registry's
            // sources; the cast throws for any other routable type. ToArray fixes the list before
            // it is zipped.
            return
                ev.FindEventDestinationsByType( EventDestinationType.MidiOutput )
                    .Select( destination => destination.Host.GetRoutable() )
                    .Cast<IMidiSource>()
                    .Select( midiSource => ( (IO.RoutableIORegistry<IMidiSource, IMidiDest>)MidiIoRegistry.Instance ).Sources.GetDomain( midiSource ) )
                    .ToArray();
        }

        private static System.Collections.Generic.IEnumerable<SolraLorDomain> GetMidiSourceDomains( Event ev )
        {
            return
                ev.FindEventSourcesByType( EventSourceType.MidiInput )
                    .Select( source => source.Host.GetRoutable() )
                    .Cast<IMidiDest>()
                    .Select( midiDest => ( (IO.RoutableIORegistry<IMidiSource, IMidiDest>)MidiIoRegistry.Instance ).Dests.GetDomain( midiDest ) )
                    .ToArray();
        }

        /// <summary>
        /// Callers pass arrays of equal length built with Enumerable.Repeat.
        /// </summary>
        private static void RouteAddresses(
            SolraLorAddress[] targets,
            SolraLorAddress[] sources
        )
        {
            // A domain with no routes yields empty arrays, so no router is created.
            if ( !targets.Any() || !sources.Any() )
            {
                return;
            }

            new AddressRouter( sources, ActiveRouter )
                .MakeRoutes( targets, ConditionListDriveConverter.routingBehaviour )
                .Any(
                    result => result != Result.GeneralError
                )
            ;
        }
    }
}
