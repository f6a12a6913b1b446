/*
 * Blocks unmaking a route whenever GetLockedDownAddress, inherited from LockdownEnforcer, finds a
 * locked-down address on it. It explains the block with a status warning naming the source, the
 * destination and the locked-down address. The inhibit check and the handler each run the lookup
 * separately. If the handler's lookup finds no address, it traces an error and skips the warning.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleRouting.Lockdown;

namespace ConsoleRouting
{
    /// <summary>
    /// Inhibits unmaking routes on connections that involve locked-down hosts.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsUnrouting))]
    internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
    {
        private static readonly System.Diagnostics.TraceSource traceSource
            = new SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");


        #region IInhibitsUnrouting Members

        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
        {
            Address address;

            // Only the boolean matters here, and the found address is discarded.
            return GetLockedDownAddress(route, out address);
        }

        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route, IRoutingContext context)
        {
            Address address;

            if (!GetLockedDownAddress(route, out address))
            {
                // The route text is built with unauthorized parts masked before it goes into the
                // error trace.
                string s = route.ToDecoratedString(NetManager, DecoratedStringFlags.MaskUnauthorized);
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "HandleInhibitedRoute(" + s +
                                       ") inhibited, but neither source nor destination is subject to lock-down.");
                return;
            }

            GenerateStatusWarning(DescribeInhibitedRoute(route, address));
        }

        private string DescribeInhibitedRoute(Route route, Address lockedDownAddress)
        {
            PriroraAssert.Assert(route != null);

            string s = GetStringForDisplay(route.Source.Address);
            string t = GetStringForDisplay(route.Destination.Address);
            string u = GetStringForDisplay(lockedDownAddress);

            // For example: "Inhibited unmaking route A -> B because B is locked-down.", where each
            // name comes from GetStringForDisplay.
            return "Inhibited unmaking route " + s + " -> " + t + " because " + u + " is locked-down.";
        }

        #endregion
    }
}
