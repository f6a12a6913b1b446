namespace DualDomainRouting
{
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.RouteInhibition;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.StatusBarLib;

    /// <summary>
    /// Route inhibitor which blocks routes involving source or destination Dante channels when the
    /// constitutent Dante device has not been allocated for VTL.
    /// </summary>
    [Export(typeof(IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VtlCompositionInhibitionApplier : IInhibitsRouting
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VtlCompositionInhibitionApplier"/> class.
        /// </summary>
        private VtlCompositionInhibitionApplier()
        {
        }

        /// <summary>
        /// This inhibitor keeps no per-batch state, so there is nothing to reset.
        /// </summary>
        public void HandlePrepare()
        {
        }

        /// <summary>
        /// Determines whether or not the given <paramref name="route"/> will be inhibited by this
        /// <see cref="IInhibitsRouting"/>.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> to be checked for inhibition.</param>
        /// <returns>
        /// When <see langref="true"/>, <see paramref="route"/> will be inhibited; otherwise <see langref="false"/>.
        /// </returns>
        public bool IsRouteInhibited(Route route)
        {
            Address sourceAddress = route.Source.Address;
            Address destinationAddress = route.Destination.Address;

            // The route is blocked if either end fails the allocation check; both ends are checked
            // even when the source alone already blocks it.
            if (
                DualDomainAllocationChecker.ConnectPane(sourceAddress) ||
                DualDomainAllocationChecker.ConnectPane(destinationAddress))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports the fact that a <see cref="Route"/> has been inhibited.
        /// </summary>
        /// <param name="route">The <see cref="Route"/> that has been inhibited.</param>
        public void HandleInhibitedRoute(Route route)
        {
            // Throw a pop-up message
            string sourceString = StatusBarFormatter.Format(
                route.Source.Address.ToDecoratedString(),
                GetFormatFlags());

            string destinationString = StatusBarFormatter.Format(
                route.Destination.Address.ToDecoratedString(),
                GetFormatFlags());

            // Uses a permanent status message, unlike the headroom inhibitor's per-route message,
            // which is shown only for a long duration.
            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    "VTL route not made because the resource is not allocated for VTL: " + sourceString + " to " +
                    destinationString + ".",
                    MsgAssignerArgs.StatusMessageDuration.Permanent));
        }

        /// <summary>
        /// No batch summary is produced; each inhibited route is reported individually.
        /// </summary>
        public void HandleCleanup()
        {
        }

        private static StatusBarFormatFlags GetFormatFlags()
        {
            return StatusBarFormatFlags.SpaceSeparated |
                   StatusBarFormatFlags.AbbreviateCompensated |
                   StatusBarFormatFlags.RemoveMonoLabel;
        }
    }
}
