/*
 * Connects parameter control in both directions along a route through one static
 * ParameterControlManager. Attach, Refresh and Detach each make two calls: first the destination's
 * address with the source endpoint, then the source's address with the destination endpoint.
 * Attach traces any non-Ok result at Information level and carries on. Reattach runs Detach and
 * then Attach.
 */
using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting
{
    internal static class ParameterControlConnector
    {
        /// <summary>
        /// The static constructor creates the trace source and the manager once, before any method
        /// first runs.
        /// </summary>
        static ParameterControlConnector()
        {
            TraceSource       = new SeverityTraceSource($"{nameof(ConsoleRouting)}.ParameterControl");
            ControlConnection = new ParameterControlManager();
        }

        private static readonly SeverityTraceSource                  TraceSource;

        private static readonly ParameterControlManager ControlConnection;

        public static void Attach(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // A non-Ok result here is only traced, so the reverse attachment is still attempted.
            var result = ControlConnection.Attach(route.Destination.Address, route.Source);

            if (result != ParameterControlResult.Ok)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Destination.Address, route.Source.Address,
                                       result);
            }

            result = ControlConnection.Attach(route.Source.Address, route.Destination);

            if (result != ParameterControlResult.Ok)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Source.Address, route.Destination.Address,
                                       result);
            }
        }

        public static void Refresh(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // Results of Refresh and Detach are not checked or traced.
            ControlConnection.Refresh(route.Destination.Address, route.Source);
            ControlConnection.Refresh(route.Source.Address, route.Destination);
        }

        public static void Detach(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            ControlConnection.Detach(route.Destination.Address, route.Source);
            ControlConnection.Detach(route.Source.Address, route.Destination);
        }

        public static void Reattach(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // Detach runs first, so both address pairs are detached before either is attached
            // again.
            Detach(route);
            Attach(route);
        }
    }
}
