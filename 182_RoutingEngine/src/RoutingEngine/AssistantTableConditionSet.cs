/*
 * Specializes the device-queue condition set for the destination side of a route. Its two fixed
 * results report destination-specific failures, and its assembly test defers to a helper on
 * AddinFactoryConditionSet.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using Validation = PRIRORA.RoutingEngine.Validation;

    internal class AssistantTableConditionSet : DeviceQueueConditionSet
    {
        public AssistantTableConditionSet(IRoutingContext c, HostID deviceInputs) : base(c, deviceInputs)
        {
        }

        protected override Result TestTemplateAndPublishAssistant
        {
            get { return Result.UnknownDestination; }
        }

        protected override Result SearchDeviceAndPublishAssistant
        {
            get { return Result.InsufficientDestinationPermission; }
        }

        protected override Result TestAssemblyAndPublishAssistant(Domain targetDomain, Validation.ClientValidator validation)
        {
            // Passes SplitAssemblyAndPublishAssistant with the validator's permission and the
            // number of routes involving the target, cast to uint, so the outcome depends on that
            // route count.
            return AddinFactoryConditionSet.HideEmulator(SplitAssemblyAndPublishAssistant, targetDomain, validation.Permission, (uint)validation.RoutesInvolvingTarget.Length);
        }
    }
}
