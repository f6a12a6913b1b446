/*
 * Connects each routable trigger input and output of a cue to nested addresses on the sync card
 * sub host chosen by the signal type the domain carries. Inputs are fed from the card's first Npc
 * node at trigger 1, while outputs feed its second Npc node at report 1. When a domain or a card
 * is missing, an error is traced and that item is skipped, so the rest of the cue is still routed.
 */
using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Routes legacy cue trigger I/O through the relevant sync card
    /// </summary>
    static class PartitionLoader
    {
        /// <summary>
        /// Trace source
        /// </summary>
        static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("LegacyCueRouting");

        /// <summary>
        /// Routing behaviour
        /// </summary>
        static readonly RoutingBehaviour legacyCueRoutingBehaviour
            = RoutingBehaviour.DefaultBehaviour;

        public static void ShowNetwork(Cue cue)
        {
            // Probes every index below MaxInputs and drops the nulls, so sparse input slots are
            // allowed.
            foreach (var dest in Enumerable.Range(0, cue.InputActions.MaxInputs)
                                           .Select(_ => cue.InputActions.GetRoutableDest(_))
                                           .WhereNotNull())
            {
                RouteDest(dest);
            }

            // Outputs are handled the same way, up to MaxOutputs.
            foreach (var source in Enumerable.Range(0, cue.OutputActions.MaxOutputs)
                                             .Select(_ => cue.OutputActions.GetRoutableSource(_))
                                             .WhereNotNull())
            {
                RouteSource(source);
            }
        }

        static void RouteDest(ITriggerSignalDest dest)
        {
            var domain = LocalTriggerIORegistry.Instance.Lookup(dest);
            if (domain == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "No domain associated with {0}", dest);
                return;
            }

            var syncCardDomain = GetSyncCard(domain);
            if (syncCardDomain == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "No sync card I/O compatible with {0}", dest);
                return;
            }

            // Source address on the card: Npc node 1, then trigger 1 under it; the route runs from
            // the card into the cue's input domain.
            var parentSource = syncCardDomain.Address
                .CreateNested((ushort)1, RoutingAssignerArgs.IoStyle.Npc)
                .CreateNested((ushort)1, RoutingAssignerArgs.IoStyle.Trigger);
            Router.Instance.RoutingServer.MakeRoutes(new AddressedRoutesSpecifier(parentSource, domain.Address)
            {
                Behaviour = legacyCueRoutingBehaviour,
            });
        }

        static void RouteSource(ITriggerSelriFen source)
        {
            var domain = LocalTriggerIORegistry.Instance.Lookup(source);
            if (domain == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "No domain associated with {0}", source);
                return;
            }

            var syncCardDomain = GetSyncCard(domain);
            if (syncCardDomain == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "No sync card I/O compatible with {0}", source);
                return;
            }

            // Destination address on the card: Npc node 2, then report 1 under it; the route runs
            // from the cue's output domain to the card, the reverse direction of RouteDest.
            var parentDest = syncCardDomain.Address
                .CreateNested((ushort)2, RoutingAssignerArgs.IoStyle.Npc)
                .CreateNested((ushort)1, RoutingAssignerArgs.IoStyle.Report);
            Router.Instance.RoutingServer.MakeRoutes(new AddressedRoutesSpecifier(domain.Address, parentDest)
            {
                Behaviour = legacyCueRoutingBehaviour,
            });
        }

        /// <summary>
        /// Gets the sync card sub host compatible with a domain, if supported
        /// </summary>
        /// <returns>
        /// the domain of the relevant sync card, or null if none exists
        /// </returns>
        /// <param name="domain">
        /// input or output domain
        /// </param>
        static SubHost GetSyncCard(Domain domain)
        {
            // A domain that does not report its carried signals cannot be matched to a card.
            var isCarrier = domain as ICarriesSignals;
            if (isCarrier == null)
            {
                return null;
            }

            var subHostLookup = SubHostLookup.Instance;

            // Only ReaperScript and TransmitCommands have a sync card here; any other signal type
            // falls through to null.
            switch (isCarrier.CarriedSignals)
            {
                case Signals.ReaperScript:
                    return subHostLookup.GetSubHost(SubHostID.ReaperScriptSyncCard);

                case Signals.TransmitCommands:
                    return subHostLookup.GetSubHost(SubHostID.TransmitCommandsSyncCard);

                default:
                    break;
            }

            return null;
        }
    }
}
