/*
 * Stops an existing route from being unmade when the inherited GetLockedDownAddress finds a
 * locked-down address for it. It then raises a status warning that names the route and that
 * address. It is a single shared composition part exported as IInhibitsUnrouting.
 */
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;
using System.Diagnostics;
using IRoute = PRIRORA.RoutingEngine.Route;
using Address = PRIRORA.SolraLor.Address;

namespace ConsoleRouting
{
    [Export(typeof(IInhibitsUnrouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
    {
        private static readonly TraceSource Log 
            = new PRIRORA.Severity.SeverityTraceSource($"{nameof(ConsoleRouting)}.{nameof(UnroutingLockdownEnforcer)}");
        
        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(IRoute route)
            => GetLockedDownAddress(route, out Address _);
        
        /// <summary>
        /// The address is looked up again here rather than taken from the inhibit check. If none is
        /// found now, an error is logged and no warning is raised.
        /// </summary>
        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(IRoute route)
        {
            if (!GetLockedDownAddress(route, out var whichAddressIsLocked))
            {
                var decoratedRoute = route.ToDecoratedString(PRIRORA.SolraLor.DecoratedStringFlags.HideTreeNames);
                Log.TraceEvent(TraceEventType.Error, 0, 
                               $"{nameof(IInhibitsRouting.HandleInhibitedRoute)}({decoratedRoute}) inhibited, but neither source nor destination is subject to lock-down.");

                return;
            }
            
            GenerateStatusWarning(BuildWarningMessage(route, whichAddressIsLocked));
        }

        /// <summary>
        /// For example, with source A, destination B and A locked down, this gives "Inhibited
        /// unmaking route A -&gt; B because A is locked-down."
        /// </summary>
        private string BuildWarningMessage
            (IRoute route,
             Address whichAddressLockedDown)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(route != null);
            
            var source = GetStringForDisplay(route.Source.Address);
            var destination = GetStringForDisplay(route.Destination.Address);
            var lockedDown = GetStringForDisplay(whichAddressLockedDown);
            
            return $"Inhibited unmaking route {source} -> {destination} because {lockedDown} is locked-down.";
        }
    }
}
