/*
 * Maps device-level parameter ids to factory types for the ParameterFactoryLookup base. These
 * cover the vendor revision as an integer, the arc slot present flag through a logical OR factory,
 * the device owner and ownership state, the mixing disabled switch and the reset device macro. The
 * audio and GPI domains each get own-all, own-or-take-all and release-all entries, and both use
 * the same three factory types. The class is not sealed, unlike the other lookups.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal class StubInvokerGroupAttribute : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Twelve entries; the domain entries come in two parallel sets of three, so a new domain
        /// would need its own three ids.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> Factories = new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.VendorRevision, typeof(IntParameterFactory)},
                {DeviceParameterId.ArcSlotPresent, typeof(LogicalOrParameterFactory)},
                {DeviceParameterId.DeviceOwner, typeof(OwnerNameDeviceParameter.Factory)},
                {DeviceParameterId.DeviceLocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
                {DeviceParameterId.AudioDomainOwnAll, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.AudioDomainOwnOrTakeAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.AudioDomainReleaseAll, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.GpiDomainOwnAll, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.GpiDomainOwnOrTakeAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.GpiDomainReleaseAll, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.MixingDisabled, typeof(SwitchParameterFactory)},
                {DeviceParameterId.ResetDeviceContext, typeof(ResetDeviceMacroDeviceParameter.Factory)}
            };

        /// <summary>
        /// A derived class can still see this override, but it reads the same static table.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
