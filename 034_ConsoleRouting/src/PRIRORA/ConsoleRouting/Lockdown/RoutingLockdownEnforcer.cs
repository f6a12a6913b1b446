/*
 * Stops a new route from being made when the inherited GetLockedDownAddress finds a locked-down
 * address for it. It raises a status warning that names the route and the locked address. It is a
 * single shared composition part exported as IInhibitsRouting. The prepare and cleanup hooks do
 * nothing.
 */
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using IRoute = PRIRORA.RoutingEngine.Route;
using Address = PRIRORA.SolraLor.Address;

namespace PRIRORA.ConsoleRouting.Lockdown
{
    [Export(typeof(IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class RoutingLockdownEnforcer : LockdownEnforcer, IInhibitsRouting
    {
        private static readonly TraceSource Log = new SeverityTraceSource($"{nameof(ConsoleRouting)}.{nameof(RoutingLockdownEnforcer)}");

        private RoutingLockdownEnforcer() {}

        void IInhibitsRouting.HandlePrepare() {}

        bool IInhibitsRouting.IsRouteInhibited(IRoute route) 
            => GetLockedDownAddress(route, out Address _);

        /// <summary>
        /// The lookup is repeated rather than carried over from IsRouteInhibited. If it now finds
        /// nothing, only an error is logged, using the ID-only route form.
        /// </summary>
        void IInhibitsRouting.HandleInhibitedRoute(IRoute route)
        {
            if (!GetLockedDownAddress(route, out var whichAddressIsLocked))
            {
                var decoratedRoute = route.ToDecoratedString(SolraLor.DecoratedStringFlags.IdOnly);
                Log.TraceEvent(TraceEventType.Error, 0, 
                               $"{nameof(IInhibitsRouting.HandleInhibitedRoute)}({decoratedRoute}) inhibited, but neither source nor destination is subject to lock-down.");

                return;
            }
            
            GenerateStatusWarning(BuildWarningMessage(route, whichAddressIsLocked));
        }

        void IInhibitsRouting.HandleCleanup() {}

        /// <summary>
        /// For example, with source A, destination B and B locked down, this gives "Inhibited
        /// making route A -&gt; B because B is locked-down."
        /// </summary>
        private string BuildWarningMessage
            (IRoute route,
                Address whichAddressLockedDown)
        {
            PriroraAssert.Assert(route != null);

            var source = GetStringForDisplay(route.Source.Address);
            var destination = GetStringForDisplay(route.Destination.Address);
            var lockedDown = GetStringForDisplay(whichAddressLockedDown);

            return $"Inhibited making route {source} -> {destination} because {lockedDown} is locked-down.";
        }
    }
}
