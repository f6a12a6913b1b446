/*
 * Keeps parameter controllers linked across both ends of a route through one
 * ParameterControlManager, shared by every caller and created in the static constructor. Each
 * operation runs in both directions: controllers at the destination against parameters at the
 * source, then controllers at the source against parameters at the destination. Reattach is a full
 * Detach followed by Attach.
 */
using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting {
    internal static class RouteParameterControl {
        private static readonly SeverityTraceSource m_logger;
        private static readonly ParameterControlManager m_parameterControlManager;

        static RouteParameterControl() {
            m_logger = new SeverityTraceSource("ConsoleRouting.ParameterControl");
            m_parameterControlManager = new ParameterControlManager();
        }

        public static void Attach(Route route) {
            PriroraAssert.Assert(route != null, "route != null");

            // A result other than Attached is only logged at information level. The second
            // direction is still attempted, so one end can be attached while the other is not.
            ParameterControlResult results = m_parameterControlManager.Attach(route.Destination.Address, route.Source);
            if (results != ParameterControlResult.Attached)
            {
                m_logger.TraceEvent(TraceEventType.Information, 0
                    , "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
                    route.Destination.Address, route.Source.Address, results);
            }
            results = m_parameterControlManager.Attach(route.Source.Address, route.Destination);
            if (results != ParameterControlResult.Attached)
            {
                m_logger.TraceEvent(TraceEventType.Information, 0
                    , "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
                    route.Source.Address, route.Destination.Address, results);
            }
        }

        public static void Refresh(Route route) {
            PriroraAssert.Assert(route != null, "route != null");
            // Refresh uses the same pairing and order as Attach, destination-to-source and then
            // source-to-destination.
            m_parameterControlManager.Refresh(route.Destination.Address, route.Source);
            m_parameterControlManager.Refresh(route.Source.Address, route.Destination);
        }

        public static void Detach(Route route) {
            PriroraAssert.Assert(route != null, "route != null");
            m_parameterControlManager.Detach(route.Destination.Address, route.Source);
            m_parameterControlManager.Detach(route.Source.Address, route.Destination);
        }

        public static void Reattach(Route route) {
            PriroraAssert.Assert(route != null, "route != null");
            // Both directions are detached before either is attached again.
            Detach(route);
            Attach(route);
        }
    }
}
