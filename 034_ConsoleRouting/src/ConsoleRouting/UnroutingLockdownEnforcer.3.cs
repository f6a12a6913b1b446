/*
 * Blocks the unmaking of a route when lockdown applies to it, through the explicitly implemented
 * IInhibitsUnrouting. Both interface methods use the inherited GetLockedDownAddress: the first
 * only reports whether a locked-down address exists, and the second computes it again to warn the
 * user. If the second call finds no such address, an error is traced instead of a warning.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    [Export(typeof(IInhibitsUnrouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
    {
        #region Attributes

        private static readonly TraceSource traceSource = new SeverityTraceSource(typeof(UnroutingLockdownEnforcer).FullName);

        #endregion Attributes

        #region Methods

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Style", "IDE0060:Remove unused parameter", Justification = "Part of the interface definition.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Part of the interface definition.")]
        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
        {
            Address lockedDown;
            // The address found is discarded here; only whether one exists decides the inhibition.
            return GetLockedDownAddress(route, out lockedDown);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Part of the interface definition.")]
        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route)
        {
            Address lockedDownAddress;
            // The lookup is repeated rather than carried over from InhibitsUnmakingExistingRoute,
            // so it can come out differently; in that case an error is traced with the route's
            // basic attributes and no warning is shown.
            if (!GetLockedDownAddress(route, out lockedDownAddress))
            {
                var routeString = route.ToDecoratedString(DecoratedStringFlags.BasicRouteAttributes);
                traceSource.TraceEvent(TraceEventType.Error, 0, "HandleInhibitedRoute(" + routeString + ") inhibited, but neither source nor destination is subject to lock-down.");
                return;
            }

            GenerateStatusWarning(BuildInhibitionMessage(route, lockedDownAddress));
        }

        /// <summary>
        /// Despite their names the three locals hold display strings, not flags; the message reads,
        /// for example, "Inhibited unmaking route S -&gt; D because D is locked-down."
        /// </summary>
        private string BuildInhibitionMessage(Route route, Address lockedDownAddress)
        {
            PriroraAssert.Assert(route != null);

            var sourceIsLocked = GetStringForDisplay(route.Source.Address);
            var destIsLocked = GetStringForDisplay(route.Destination.Address);
            var lockedDownAddressIsLocked = GetStringForDisplay(lockedDownAddress);

            return $"Inhibited unmaking route {sourceIsLocked} -> {destIsLocked} because {lockedDownAddressIsLocked} is locked-down.";
        }

        #endregion Methods
    }
}
