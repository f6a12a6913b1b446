/*
 * Keeps parameter control between the two ends of a route in step, through one static
 * ParameterControlManager shared by every route. Attach, Refresh and Detach each act in both
 * directions: first with the destination's address against the source, then with the source's
 * address against the destination. Reattach is Detach followed by Attach. Failed attaches are only
 * traced at Information level, and callers get no result back.
 */
using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    internal static class ParameterControl
    {
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("ConsoleRouting.ParameterControl");

        private static readonly ParameterControlManager controlManager = new ParameterControlManager();


        public static void Attach(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // By the trace text, this attaches controllers at the destination to parameters at the
            // source.
            ParameterControlResult result =
                controlManager.Attach(route.Destination.Address, route.Source);

            if (result != ParameterControlResult.Success)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                                       "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
                                       route.Destination.Address,
                                       route.Source.Address,
                                       result);
            }

            // The reverse direction is tried even if the first attach failed.
            result = controlManager.Attach(route.Source.Address, route.Destination);

            if (result != ParameterControlResult.Success)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                                       "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
                                       route.Source.Address,
                                       route.Destination.Address,
                                       result);
            }
        }

        public static void Refresh(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // Refresh and Detach results are not checked or traced.
            controlManager.Refresh(route.Destination.Address, route.Source);
            controlManager.Refresh(route.Source.Address, route.Destination);
        }

        public static void Detach(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            controlManager.Detach(route.Destination.Address, route.Source);
            controlManager.Detach(route.Source.Address, route.Destination);
        }

        public static void Reattach(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");

            // Detaching first means Attach starts from no existing links for this route.
            Detach(route);
            Attach(route);
        }
    }
}
