using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>
    /// Interface exposed by RouteManager singleton which is used to
    /// inhibit deliberate (i.e. user-initiated) unrouting of a signal.
    /// Since the RoutingEngine is independent of DeviceInterface,
    /// RouteManager isn't aware of lockdown. So we have RouteManager
    /// relay lockdown queries to another object (this one).
    /// </summary>
    [Export(typeof(IInhibitsUnrouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ToolboxManager : LockdownEnforcer, IInhibitsUnrouting
    {
        readonly static TraceSource mTraceSource = new SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");

        // Checks whether signal unmaking is to be inhibited by lock-down.
        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
        {
            Address suspectAddress;
            // Unrouting is inhibited if either end of the route is locked down.
            return GetLockedDownAddress(route, out suspectAddress);
        }

        // Handles the case where unmaking of a route is inhibited by lock-down.
        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route)
        {
            // Determine which side is locked-down.
            Address suspectAddress;
            // Lockdown is checked again because it may have been lifted since
            // InhibitsUnmakingExistingRoute ran.
            if (!GetLockedDownAddress(route, out suspectAddress))
            {
                // The route must have become unlocked since.
                // Control should not have reached this point at all,
                // but if it did, generate a warning to aid debugging.
                string formattedRoute = route.ToDecoratedString();
                mTraceSource.TraceEvent(TraceEventType.Error, 0, "HandleInhibitedRoute(" + formattedRoute + ") inhibited, but neither source nor destination is subject to lock-down.");
                return;
            }

            // Generate a warning about destination being locked-down.
            GenerateStatusWarning(CloseAssistant(route, suspectAddress));
        }

        // Constructs a suitable warning message.
        string CloseAssistant(Route route, Address lockedDownAddress)
        {
            // The route must not be null; its source and destination addresses are read below.
            PriroraAssert.Assert(route != null);
            var sourceString = GetStringForDisplay(route.Source.Address);
            var destinationString = GetStringForDisplay(route.Destination.Address);
            var lockedDownString = GetStringForDisplay(lockedDownAddress);
            return "Inhibited unmaking route " + sourceString + " -> " + destinationString +
                   " because " + lockedDownString + " is locked-down.";
        }
    }
}
