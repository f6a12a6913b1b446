/*
 * For a cue, makes sync routes between its trigger I/O and a sync sub host. It takes up to three
 * routable destinations from the cue's input actions and up to nine routable sources from its
 * output actions. For each one, it finds the registry domain and picks a sub host from the signal
 * type the domain carries. It then asks the routing server to route the sub host's nested address
 * to the domain for destinations, or the domain to the nested address for sources. An entry with
 * no domain or no usable sub host is traced as an error and skipped, and the rest still proceed.
 */
using System.Linq;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    static class ControlCollection
    {
        static readonly SeverityTraceSource Clock = new SeverityTraceSource("LegacyCueRouting");
        /// <summary>
        /// One shared behaviour value is set on every route specifier this class builds.
        /// </summary>
        static readonly RoutingBehaviour RoutingBehaviour = RoutingBehaviour.DefaultBehaviour;

        /// <summary>
        /// Destinations are handled before sources, and WhereNotNull drops empty slots so the
        /// handlers never get null. Channels 0 to 2 and indices 0 to 8 are the only ones asked for.
        /// </summary>
        public static void CheckComponent(Cue cueAccess)
        {
            //Clear Destinaton Sync
            foreach (var c in Enumerable.Range(0, 3).Select(channelNum => cueAccess.InputActions.GetRoutableDest(channelNum)).WhereNotNull())
            {
                CleanAspect(c);
            }

            //Clear Source Sync
            foreach (var e in Enumerable.Range(0, 9).Select(syncIndex => cueAccess.OutputActions.GetRoutableSource(syncIndex)).WhereNotNull())
            {
                SortVector(e);
            }
        }

        static void CleanAspect(ITriggerSignalDest itriggerSignalDest)
        {
            var domain = LocalTriggerIORegistry.Instance.Lookup(itriggerSignalDest);
            if (domain == null)
            {
                Clock.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No domain associated with {0}", itriggerSignalDest);
                return;
            }
            var addressHouse = DisposeGroup(domain);
            if (addressHouse == null)
            {
                Clock.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No sync card I/O compatible with {0}", itriggerSignalDest);
                return;
            }
            // The route source is nested slot 1 (no I/O style), then slot 1 as an Output, under
            // the sub host's address. The route destination is the domain.
            var destinationAddress = addressHouse.Address.CreateNested(1, RoutingAssignerArgs.IoStyle.None).CreateNested(1, RoutingAssignerArgs.IoStyle.Output);
            Router.Instance.RoutingServer.MakeRoutes(new AddressedRoutesSpecifier(destinationAddress, domain.Address) { Behaviour = RoutingBehaviour });
        }

        static void SortVector(ITriggerSelriFen itriggerSelriFen)
        {
            var domain = LocalTriggerIORegistry.Instance.Lookup(itriggerSelriFen);
            if (domain == null)
            {
                Clock.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No domain associated with {0}", itriggerSelriFen);
                return;
            }

            var addressHouse = DisposeGroup(domain);
            if (addressHouse == null)
            {
                Clock.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No sync card I/O compatible with {0}", itriggerSelriFen);
                return;
            }
            // This is the mirror of the destination case: slot 2, then slot 1 as an Input. The
            // route runs from the domain into this nested address.
            var destinationAddress = addressHouse.Address.CreateNested(2, RoutingAssignerArgs.IoStyle.None).CreateNested(1, RoutingAssignerArgs.IoStyle.Input);

            Router.Instance.RoutingServer.MakeRoutes(new AddressedRoutesSpecifier(domain.Address, destinationAddress) { Behaviour = RoutingBehaviour });
        }

        /// <summary>
        /// Returns null when the domain does not implement ICarriesSignals or carries anything
        /// other than Gpio or Midi. Both callers treat null as the "no sync card I/O" error.
        /// </summary>
        static SubHost DisposeGroup(Domain iObject)
        {
            var carriesSignals = iObject as ICarriesSignals;
            if (carriesSignals == null)
            {
                return null;
            }
            switch (carriesSignals.CarriedSignals)
            {
                case Signals.Gpio:
                    return SubHostLookup.Instance.GetSubHost(SubHostID.Gpi);
                case Signals.Midi:
                    return SubHostLookup.Instance.GetSubHost(SubHostID.Midi);
            }
            return null;
        }
    }
}
