/*
 * Specializes the device-queue condition set for the source side of a route, reporting
 * source-specific failures where the destination variant reports destination ones.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using Validation = PRIRORA.RoutingEngine.Validation;

    internal class StubQueueConditionSet : DeviceQueueConditionSet
    {
        #region Construction

        public StubQueueConditionSet(IRoutingContext c, HostID deviceInputs) : base(c, deviceInputs)
        {
        }

        #endregion
        #region Operation

        protected override Result TestTemplateAndPublishAssistant
        {
            get { return Result.UnknownSource; }
        }

        protected override Result SearchDeviceAndPublishAssistant
        {
            get { return Result.InsufficientSourcePermission; }
        }

        protected override Result TestAssemblyAndPublishAssistant(Domain sourceDomain, Validation.ClientValidator validation)
        {
            // Neither the source domain nor the validator is inspected, so this assembly test
            // yields Result.Ok for any input, unlike the destination variant, which consults the
            // route count.
            return Result.Ok;
        }
        #endregion
    }
}
