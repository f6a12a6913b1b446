/*
 * Ownership macro that, when fired, requests the Unowned state for every registered domain context
 * whose local state is LocalHost. Contexts in any other state are left alone. There is no
 * offline-device case here.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
    /// <summary>
    /// Ownership macro parameter that releases all owned domains.
    /// </summary>
    /// <seealso cref="OwnAllUnownedDomainsDeviceParameter"/>
    public sealed class ReleaseAllOwnedDomainsDeviceParameter : OwnershipMacroDeviceParameter
    {
        public ReleaseAllOwnedDomainsDeviceParameter(ParameterContext context) : base(context) { Name = context.Name; }

        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours) { return new ReleaseAllOwnedDomainsDeviceParameter(context); }
        }

        /// <summary>
        /// Once no registered context is LocalHost, the base class sees nothing to consider and
        /// sets canRun.
        /// </summary>
        protected override bool ShouldConsider(IOwnershipContext ownershipContext) { return ownershipContext.LocalOwnershipStateParameter.FormattedValue == OwnershipState.LocalHost; }

        protected override void ModifyOwnership(IOwnershipContext ownershipContext) {
            ownershipContext.LocalOwnershipStateParameter.RequestSet(OwnershipState.Unowned);
        }
    }
}
