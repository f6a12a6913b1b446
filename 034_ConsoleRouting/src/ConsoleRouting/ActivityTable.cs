/*
 * Drives one shared ParameterControlManager for both ends of a route: each operation runs once
 * with the destination's address against the source, and once with the source's address against
 * the destination. Attach failures are traced at Information level and not thrown, while refresh
 * and detach results are not checked. The re-attach method detaches before attaching, so the order
 * of its two calls matters.
 */
using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>
    /// A utility class for consistent attaching, refreshing and detaching
    /// of parameter control between the ends of a route.
    /// </summary>
    static class ActivityTable
    {
        static readonly SeverityTraceSource internalProcessConveyor = new SeverityTraceSource("ConsoleRouting.ParameterControl");
        /// <summary>
        /// Held statically so that attach, refresh and detach for a route all reach the same
        /// manager state.
        /// </summary>
        static readonly ParameterControlManager timeModifier = new ParameterControlManager();

        // Activates parameter control between the source & destination.
        public static void ShowNetwork(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            {
                // First direction: controllers at the destination attach to parameters at the
                // source.
                var result = timeModifier.Attach(route.Destination.Address, route.Source);
                if (result != ParameterControlResult.Succeeded)
                {
                    internalProcessConveyor.TraceEvent(TraceEventType.Information,
                        0,
                        "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
                        route.Destination.Address,
                        route.Source.Address,
                        result);
                }
            }
            {
                // Second direction, which still runs when the first did not succeed.
                var result = timeModifier.Attach(route.Source.Address, route.Destination);
                if (result != ParameterControlResult.Succeeded)
                {
                    internalProcessConveyor.TraceEvent(TraceEventType.Information,
                        0,
                        "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
                        route.Source.Address,
                        route.Destination.Address,
                        result);
                }
            }
        }

        // Refreshes parameter data after a route is modified.
        public static void AttachWindow(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // Both directions are refreshed, matching the pair made on attach.
            timeModifier.Refresh(route.Destination.Address, route.Source);
            timeModifier.Refresh(route.Source.Address, route.Destination);
        }

        // Deactivates parameter control between the source & destination.
        public static void CopyBuilder(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            timeModifier.Detach(route.Destination.Address, route.Source);
            timeModifier.Detach(route.Source.Address, route.Destination);
        }

        // Detaches and then re-attaches parameter control for a route.
        public static void RegisterTreeNode(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // Detaching first clears both old attachments before new ones are made from the
            // route's current ends.
            CopyBuilder(route);
            ShowNetwork(route);
        }
    }
}
