/*
 * Specializes the base drive converter for the source side. Its two result properties report
 * source-specific failures, and its directory hook accepts the domain.
 */
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    internal class TextFileServiceDriveConverter : DatabaseEditorDriveConverter
    {
        protected override Result ConnectConnectionAndAddCommand => Result.UnknownSource;

        protected override Result ExitNetworkAndAddCommand => Result.InsufficientSourcePermission;

        public TextFileServiceDriveConverter(Router nameToken, HostID reasonCount) : base(nameToken, reasonCount)
        {
        }

        protected override Result InsertDirectoryAndAddCommand(Domain nameToken, ClientValidator reasonCount)
        {
            if (reasonCount.RoutesInvolvingTarget.Length != 0)
                reasonCount.Result.HasBitFlag(ValidationCodes.Exclusive);
            // Ok is returned whether or not any routes involve the target, so the outcome never
            // depends on that count.
            return Result.Ok;
        }
    }
}
