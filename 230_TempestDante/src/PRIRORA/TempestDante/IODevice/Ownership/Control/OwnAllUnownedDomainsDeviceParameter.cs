/*
 * Ownership macro that, when fired, requests LocalHost ownership for each registered domain
 * context that qualifies. A context qualifies when its local state is OtherHost. It also qualifies
 * when the host is an offline DanteDeviceDriver and the state is Unowned. On an online device,
 * Unowned domains are not claimed.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
    /// <summary>
    /// Ownership macro parameter that claims local ownership of domains.
    /// </summary>
    /// <seealso cref="ReleaseAllOwnedDomainsDeviceParameter"/>
    public sealed class OwnAllUnownedDomainsDeviceParameter : OwnershipMacroDeviceParameter
    {
        public OwnAllUnownedDomainsDeviceParameter(ParameterContext context) : base(context) { Name = context.Name; }

        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours) { return new OwnAllUnownedDomainsDeviceParameter(context); }
        }

        protected override bool ShouldConsider(IOwnershipContext ownershipContext) {
            // The offline check applies only when Host is a DanteDeviceDriver. For any other host
            // type, only OtherHost qualifies.
            if (Host is DanteDeviceDriver && (Host as DanteDeviceDriver).IsOnline == false && ownershipContext.LocalOwnershipStateParameter.FormattedValue == OwnershipState.Unowned) return true;
            return ownershipContext.LocalOwnershipStateParameter.FormattedValue == OwnershipState.OtherHost;
        }

        protected override void ModifyOwnership(IOwnershipContext ownershipContext) {
            // The request is only submitted here. The resulting state change arrives through
            // ValueUpdated, which the base class watches to recompute whether the macro has work
            // left.
            ownershipContext.LocalOwnershipStateParameter.RequestSet(OwnershipState.LocalHost);
        }
    }
}
