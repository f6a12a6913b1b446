/*
 * Blocks the unmaking of an existing route when the inherited GetLockedDownAddress finds a
 * locked-down address on it, and tells the user why. InhibitsUnmakingExistingRoute returns that
 * check's answer. HandleInhibitedUnmakingExistingRoute runs the check again to get the address,
 * then sends a status warning naming both endpoints and the locked-down address.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting
{
    /// <summary>
    ///     Enforces that the relevant domain is not changed while in lock-down.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsUnrouting))]
    internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
    {
        private static readonly TraceSource TraceSource = new SeverityTraceSource($"{nameof(ConsoleRouting)}.UnroutingLockdownEnforcer");

        //--------------------------------------------------------------------------------------------------------------

        #region IInhibitsUnrouting members

        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
        {
            // The discard drops the address, because only the yes/no answer matters here.
            return GetLockedDownAddress(route, out var _);
        }

        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route)
        {
            // The earlier answer is not reused. If the check now fails, an error is traced instead
            // of a warning being sent.
            if (!GetLockedDownAddress(route, out var addr))
            {
                var action = route.ToDecoratedString();

                TraceSource.TraceEvent(TraceEventType.Error, 0, "HandleInhibitedRoute(" + action + ") inhibited, but neither source nor destination is subject to lock-down.");
            }
            else
            {
                GenerateStatusWarning(BuildInhibitedMessage(route, addr));
            }
        }

        #endregion

        private string BuildInhibitedMessage(Route route, Address lockedDownAddress)
        {
            PriroraAssert.Assert(route != null);

            var source = GetStringForDisplay(route.Source.Address);
            var desti  = GetStringForDisplay(route.Destination.Address);
            var ldAddr = GetStringForDisplay(lockedDownAddress);

            // For example: "Inhibited unmaking route A -> B because B is locked-down."
            return "Inhibited unmaking route " + source + " -> " + desti + " because " + ldAddr + " is locked-down.";
        }
    }
}
