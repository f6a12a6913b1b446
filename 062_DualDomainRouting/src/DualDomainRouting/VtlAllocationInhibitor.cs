using System;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>Inhibits VTL routes on resources that have no allocation path in any subsystem.</summary>
    [Export(typeof(IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VtlAllocationInhibitor : IInhibitsRouting
    {
        /// <summary>
        /// Private, so only MEF composition creates the shared instance.
        /// </summary>
        private VtlAllocationInhibitor()
        {
        }

        /// <summary>
        /// Keeps no state between routes, so preparing and cleaning up have nothing to do.
        /// </summary>
        public void HandlePrepare()
        {
        }
        /// <summary>Determines whether a route is inhibited because its resources are not allocated for VTL.</summary>
        /// <param name="route">A <see cref="Route"/>.</param>
        /// <returns><c>true</c> if the <see cref="Route.Source"/> or <see cref="Route.Destination"/> of
        /// <paramref name="route"/> is not allocated for VTL routes.</returns>
        public bool IsRouteInhibited(Route route)
        {
            var sourceAddress = route.Source.Address;
            var destinationAddress = route.Destination.Address;

            // If either the source or destination is not allocated for VTL, then reject the route
            if (DualDomainAllocationChecker.ClearView(sourceAddress) || DualDomainAllocationChecker.ClearView(destinationAddress))
            {
                return true;
            }

            return false;
        }

        /// <summary>Signals that <paramref name="route"/> had been inhibited. This allows a <see cref="IInhibitsRouting"/>
        /// to reflect state changes or notify the user with information about the inhibited <paramref name="route"/>.</summary>
        /// <param name="route">A <see cref="Route"/>.</param>
        public void HandleInhibitedRoute(Route route)
        {
            var source = StatusBarFormatter.Format(route.Source.Address.ToDecoratedString(DecoratedStringFlags.SpaceSeparated), AllocateFormatFlags());
            var destination = StatusBarFormatter.Format(route.Destination.Address.ToDecoratedString(DecoratedStringFlags.SpaceSeparated), AllocateFormatFlags());
            // One message is sent per inhibited route, and no summary follows in HandleCleanup.
            StatusBar.SendMessage(new WarningMsgEventArgs(
                $@"VTL route not made because the resource is not allocated for VTL: {source} to {destination}.", MsgAssignerArgs.StatusMessageDuration.Normal, Guid.Empty));
        }

        public void HandleCleanup()
        {
        }

        private static StatusBarFormatFlags AllocateFormatFlags() => StatusBarFormatFlags.SpaceSeparated | StatusBarFormatFlags.AbbreviateCompensated | StatusBarFormatFlags.RemoveMonoLabel;
    }
}
