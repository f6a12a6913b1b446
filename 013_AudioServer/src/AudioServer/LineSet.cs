/*
 * Sets up routes for the trigger inputs and outputs of a cue. BuildAssistant walks the cue's
 * input-action destinations at indices 0 to 2 and output-action sources at indices 0 to 8,
 * skipping indices that return null. For each one it finds the domain registered for that trigger
 * and a sub-host that can carry the domain's signal type, builds a two-level nested address under
 * the sub-host, and asks the router to make routes between that address and the domain. A missing
 * domain or sub-host is traced as an error and that trigger is skipped without throwing.
 */
using System;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Static class that sets up the routes needed by the trigger inputs and outputs of legacy cues.
    /// </summary>
    static class LineSet
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LegacyCueRouting");
        /// <summary>
        /// Every route request in this class uses this same default routing behaviour.
        /// </summary>
        private static readonly PRIRORA.RoutingEngine.RoutingBehaviour behaviour = PRIRORA.RoutingEngine.RoutingBehaviour.DefaultBehaviour;

        public static void BuildAssistant(PRIRORA.AudioServer.CueAutomation.Cue cue)
        {
            // Range(0, 3) yields indices 0, 1 and 2; slots that give null are dropped by
            // WhereNotNull.
            foreach(var triggerSignalDest in Enumerable.Range(0, 3).Select(cue.InputActions.GetRoutableDest).WhereNotNull())
            {
                RouteTriggerDest(triggerSignalDest);
            }

            foreach(var triggerSelriFen in Enumerable.Range(0, 9).Select(cue.OutputActions.GetRoutableSource).WhereNotNull())
            {
                RouteTriggerSource(triggerSelriFen);
            }
        }

        private static void RouteTriggerDest(PRIRORA.RoutingEngine.IO.ITriggerSignalDest dest)
        {
            PRIRORA.SolraLor.Domains.Domain domain = LocalTriggerIORegistry.Instance.Lookup(dest);
            if(domain == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No domain associated with {0}", dest);
                return;
            }
            PRIRORA.SolraLor.Domains.SubHost dce = GetCompatibleDce(domain);
            if(dce == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No sync card I/O compatible with {0}", dest);
                return;
            }

            PRIRORA.SolraLor.Address dceAddress;
            // Destinations use nested index 1 in Assigners style on the sub-host, then index 1 in
            // CrosspointFront style; sources use 2 and then 1 with CrosspointRear.
            PRIRORA.SolraLor.Address cardAddress =
                dce.Address.CreateNested((UInt16)1, RoutingAssignerArgs.IoStyle.Assigners);
            dceAddress =
                cardAddress.CreateNested((UInt16)1, RoutingAssignerArgs.IoStyle.CrosspointFront);

            // The sub-host address is passed first and the domain address second;
            // RouteTriggerSource passes them in the opposite order.
            PRIRORA.RoutingEngine.Router.Instance.RoutingServer.MakeRoutes(
                new PRIRORA.RoutingEngine.AddressedRoutesSpecifier(dceAddress, domain.Address) { Behaviour = behaviour });
        }

        private static void RouteTriggerSource(PRIRORA.RoutingEngine.IO.ITriggerSelriFen source)
        {
            PRIRORA.SolraLor.Domains.Domain domain = LocalTriggerIORegistry.Instance.Lookup(source);
            if(domain == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No domain associated with {0}", source);
                return;
            }
            PRIRORA.SolraLor.Domains.SubHost dce = GetCompatibleDce(domain);
            if(dce == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No sync card I/O compatible with {0}", source);
                return;
            }

            PRIRORA.SolraLor.Address dceAddress;
            PRIRORA.SolraLor.Address cardAddress =
                dce.Address.CreateNested((UInt16)2, RoutingAssignerArgs.IoStyle.Assigners);
            dceAddress =
                cardAddress.CreateNested((UInt16)1, RoutingAssignerArgs.IoStyle.CrosspointRear);

            PRIRORA.RoutingEngine.Router.Instance.RoutingServer.MakeRoutes(
                new PRIRORA.RoutingEngine.AddressedRoutesSpecifier(domain.Address, dceAddress) { Behaviour = behaviour });
        }

        /// <summary>
        /// Returns an DCE compatible with the given trigger source or destination or null if none available
        /// </summary>
        private static PRIRORA.SolraLor.Domains.SubHost GetCompatibleDce(PRIRORA.SolraLor.Domains.Domain domain)
        {
            PRIRORA.SolraLor.ICarriesSignals sigCarrier = domain as PRIRORA.SolraLor.ICarriesSignals;
            // A domain that does not carry signals has no compatible sub-host.
            if(sigCarrier == null)
            {
                return null;
            }

            // R1 signals map to the assigner emulator sub-host and RTF signals to the local sync
            // card; any other signal type returns null, which both callers trace as an error.
            switch(sigCarrier.CarriedSignals)
            {
                case Signals.R1:
                    return SubHostLookup.Instance.GetSubHost(SubHostID.AssignerEmulator);
                case Signals.RTF:
                    return SubHostLookup.Instance.GetSubHost(SubHostID.LocalSyncCard);
                default:
                    return null;
            }
        }
    }
}
