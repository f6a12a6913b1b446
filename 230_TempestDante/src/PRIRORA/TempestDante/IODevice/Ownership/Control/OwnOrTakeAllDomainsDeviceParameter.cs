/*
 * Ownership macro that requests LocalHost ownership for domains whose local state is OtherHost or
 * Unknown. It also does so for Unowned domains when the host is an offline DanteDeviceDriver. It
 * differs from the Unowned-claiming macro only in also taking Unknown domains and in rejecting
 * unlisted states.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
    /// <summary>
    /// Ownership macro parameter that claims local ownership of domains owned elsewhere.
    /// </summary>
    /// <seealso cref="ReleaseAllOwnedDomainsDeviceParameter"/>
    public sealed class OwnOrTakeAllDomainsDeviceParameter : OwnershipMacroDeviceParameter
    {
        public OwnOrTakeAllDomainsDeviceParameter(ParameterContext context) : base(context) {
            PriroraAssert.Assert(context != null);
            Name = context.Name;
        }

        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours) { return new OwnOrTakeAllDomainsDeviceParameter(context); }
        }

        /// <summary>
        /// Two examples: an offline DanteDeviceDriver with an Unowned domain returns true before
        /// the switch, while an online one with the same state reaches the switch and returns
        /// false.
        /// </summary>
        protected override bool ShouldConsider(IOwnershipContext ownershipContext) {
            if (Host is DanteDeviceDriver && (Host as DanteDeviceDriver).IsOnline == false && ownershipContext.LocalOwnershipStateParameter.FormattedValue == OwnershipState.Unowned) return true;

            switch (ownershipContext.LocalOwnershipStateParameter.FormattedValue) {
            case OwnershipState.Unowned:
                return false;
            case OwnershipState.OtherHost:
            // Unknown counts as owned elsewhere and is taken over as well.
            case OwnershipState.Unknown:
                return true;
            case OwnershipState.LocalHost:
                return false;
            default:
                // Any state outside the four named cases throws ArgumentOutOfRangeException. The
                // exception reaches whoever called ShouldConsider, either Fire or the base class's
                // read-only recomputation.
                throw new ArgumentOutOfRangeException();
            }
        }

        protected override void ModifyOwnership(IOwnershipContext ownershipContext) {
            ownershipContext.LocalOwnershipStateParameter.RequestSet(OwnershipState.LocalHost);
        }
    }
}
