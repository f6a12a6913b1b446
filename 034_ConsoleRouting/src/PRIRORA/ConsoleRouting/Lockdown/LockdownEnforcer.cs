using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting.Lockdown
{
    /// <summary>
    /// Common code for lockdown enforcers
    /// </summary>
    public class LockdownEnforcer
    {
        /// <summary>
        /// Only derived classes can be instantiated
        /// </summary>
        protected LockdownEnforcer()
        {
        }

        /// <summary>
        /// Send a "lockdown inhibited" warning to the status bar.
        /// </summary>
        /// <param name="buildInhibitedWarningText">The text to be displayed.</param>
        /// <remarks>
        /// The method is implmented in this object,
        /// rather than a derived object, to allow
        /// it to be called directly from each sub class
        /// rather than having to work up the inheritance
        /// hiarachy and creating a middle man object.
        /// </remarks>
        protected static void GenerateStatusWarning
            (string buildInhibitedWarningText)
        {
            PriroraAssert.Assert(buildInhibitedWarningText != null);

            // Sticky duration keeps the warning on the status bar until it is cleared, instead of
            // letting it time out.
            StatusBar.SendMessage(
                new WarningMsgEventArgs(buildInhibitedWarningText,
                NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent));
        }

        /// <summary>
        /// Accessor for NetManager.Instance
        /// </summary>
        protected NetManager NetManager
            => NetManager.Instance;

        /// <summary>
        /// Get the locked down address in the specified route
        /// </summary>
        /// <param name="route">The route to examine.</param>
        /// <param name="lockedDownAddress">Address for the locked down device.</param>
        /// <returns>True if the route has a locked down address;
        /// false otherwise.</returns>
        protected bool GetLockedDownAddress(Route route, out Address lockedDownAddress)
        {
            PriroraAssert.Assert(route != null);

            // The source is checked first, so when both ends are locked down the source address is
            // reported.
            if (LockdownRegistry.Instance.GetActiveLockdownTokens(route.Source.Address) != null)
            {
                lockedDownAddress = route.Source.Address;
                // A locked-down end is never expected to be the fully masked no-route address.
                PriroraAssert.Assert(lockedDownAddress != Address.FullyMasked);
                return true;
            }

            if (LockdownRegistry.Instance.GetActiveLockdownTokens(route.Destination.Address) != null)
            {
                lockedDownAddress = route.Destination.Address;
                PriroraAssert.Assert(lockedDownAddress != Address.FullyMasked);
                return true;
            }

            // The fully masked address is returned when neither end is locked down; callers should
            // use the return value rather than test the address.
            lockedDownAddress = Address.FullyMasked;
            return false;
        }

        /// <summary>
        /// Generate a nice and informative string for display.
        /// </summary>
        /// <param name="address">The adddress to display.</param>
        /// <returns>A decorated string representing the Address.</returns>
        protected string GetStringForDisplay(Address address)
        {
            // Includes console names so the warning identifies the device to the operator.
            return address.ToDecoratedString(DecoratedStringFlags.Default);
        }
    }
}
