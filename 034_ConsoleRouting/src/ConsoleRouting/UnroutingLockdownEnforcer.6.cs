/*
 * Lets the router refuse to unmake a route when GetLockedDownAddress, from the LockdownEnforcer
 * base, finds a locked-down address for it. InhibitsUnmakingExistingRoute answers only yes or no.
 * HandleInhibitedUnmakingExistingRoute looks the address up again and raises a status warning that
 * names the route and the address that blocked it.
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

    /// <summary>
    /// Derives from <see cref="IInhibitsUnrouting"/> for the benefit of  <see cref="PRIRORA.RoutingEngine.Router"/>.
    /// </summary>
    [Export(typeof (IInhibitsUnrouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class UnroutingLockdownEnforcer : LockdownEnforcer, IInhibitsUnrouting
    {
        #region Public Constructors
        
        public UnroutingLockdownEnforcer()
        {
        }
        
        #endregion Public Constructors

        #region Private Fields
        
        private static readonly TraceSource traceSource = new SeverityTraceSource("ConsoleRouting.UnroutingLockdownEnforcer");
        
        #endregion Private Fields

        #region Explicit Interface Methods 

        bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
        {
            // Only the result matters here. The address found is discarded, and the handler looks
            // it up again.
            Address e;
            return GetLockedDownAddress(route, 
                out e);
        }
        void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route, IRoutingContext context)
        {
            Address e;
            // If no locked-down address is found at this point, the mismatch is traced as an error
            // and no status warning is shown.
            if (!GetLockedDownAddress(route, out e))
            {
                string k = route.ToDecoratedString(NetManager, 
                    DecoratedStringFlags.Subscript);
                UnroutingLockdownEnforcer.traceSource.TraceEvent(
                    TraceEventType.Error, 0, 
                    "HandleInhibitedRoute(" + (object) k + ") inhibited, but neither source nor destination is subject to lock-down.");
                return;
            }
            GenerateStatusWarning(this.BuildInhibitedMessage(route, e));
        }

        private string BuildInhibitedMessage(Route route, Address lockedDownAddress)
        {
            PriroraAssert.Assert(route != null);
            string e = GetStringForDisplay(route.Source.Address);
            string k = GetStringForDisplay(route.Destination.Address);
            string l = GetStringForDisplay(lockedDownAddress);
            // For example, source A, destination B and locked-down B give "Inhibited unmaking
            // route A -> B because B is locked-down.", with each address formatted by
            // GetStringForDisplay.
            return "Inhibited unmaking route " + (string) e + " -> " + (string) k + " because " + (string) l + " is locked-down.";
        }
        
        #endregion Explicit Interface Methods
    }
}
