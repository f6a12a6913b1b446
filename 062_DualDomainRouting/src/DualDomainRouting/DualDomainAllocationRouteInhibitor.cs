/*
 * Blocks every route whose source or destination address an allocation checker reports as
 * allocated, and posts one persistent status-bar warning per blocked route that names both ends.
 * The routing engine finds it through its export as a shared IInhibitsRouting part. HandlePrepare
 * and HandleCleanup do nothing, so no state is kept between routes and the result depends only on
 * the route's two addresses.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;

namespace DualDomainRouting
{
    [Export(typeof (IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DualDomainAllocationRouteInhibitor : IInhibitsRouting
    {
        private DualDomainAllocationRouteInhibitor()
        {
        }

        public void HandlePrepare()
        {
        }

        public bool IsRouteInhibited(Route route)
        {
            Address sourceAddress = route.Source.Address;
            Address destinationAddress = route.Destination.Address;
            // The check is short-circuit: when the source already counts as allocated, the
            // destination is never checked. A route is blocked when either end counts.
            if (DualDomainAllocationChecker.IsAllocatedForDualDomain(sourceAddress) || DualDomainAllocationChecker.IsAllocatedForDualDomain(destinationAddress))
            {
                return true;
            }

            return false;
        }

        public void HandleInhibitedRoute(Route route)
        {
            // Both end names go through the same formatting; for example "A.B (Compensated) M" is
            // shown as "A B (Comp)".
            string sourceDomainName = route.Source.Address.ToDecoratedString().Format(GetStatusBarFormatFlags());
            string destinationDomainName = route.Destination.Address.ToDecoratedString().Format(GetStatusBarFormatFlags());

            // Persistent keeps this warning on screen until it is cleared. One message is
            // sent for each blocked route, because this class sends no summary at cleanup.
            StatusBar.SendMessage(new WarningMsgEventArgs(
                "VTL route not made because the resource is not allocated for VTL: " + sourceDomainName + " to " + destinationDomainName + ".",
                PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent));
        }

        public void HandleCleanup()
        {
        }

        /// <summary>
        /// These are the same three flags the bandwidth inhibitor uses, so both classes show domain
        /// names in the same way.
        /// </summary>
        private static StatusBarFormatFlags GetStatusBarFormatFlags()
        {
            return StatusBarFormatFlags.SpaceSeparated |
                   StatusBarFormatFlags.AbbreviateCompensated |
                   StatusBarFormatFlags.RemoveMonoLabel;
        }
    }
}
