/*
 * Specializes the base drive converter for the destination side. It reports destination-specific
 * failures and hands the directory check to OptionsAttributeDriveConverter.OrderResource.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    internal class VectorStackDriveConverter : DatabaseEditorDriveConverter
    {
        protected override Result ConnectConnectionAndAddCommand => Result.UnknownDestination;

        protected override Result ExitNetworkAndAddCommand => Result.InsufficientDestinationPermission;

        public VectorStackDriveConverter(Router nameToken, HostID reasonCount) : base(nameToken, reasonCount)
        {
        }

        protected override Result InsertDirectoryAndAddCommand(Domain nameToken, ClientValidator reasonCount)
        {
            // The number of routes involving the target is passed as an unsigned value. Length is
            // never negative, so the cast keeps it unchanged.
            return OptionsAttributeDriveConverter.OrderResource(Router, nameToken, reasonCount.Permission, (uint)reasonCount.RoutesInvolvingTarget.Length);
        }
    }
}
