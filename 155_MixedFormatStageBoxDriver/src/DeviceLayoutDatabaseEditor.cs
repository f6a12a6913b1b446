/*
 * Holds the device-level parameter table, mapping each DeviceParameterId to the factory type that
 * builds it. The table is served through ParameterFactories to the inherited
 * ParameterFactoryLookup. Unlike its sibling tables, this class is not sealed.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal class DeviceLayoutDatabaseEditor : ParameterFactoryLookup<DeviceParameterId>
    {
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// The supported-domain ids reuse the same three ownership factories as the plain ones. For
        /// example, TakeAllUnownedSupportedDomains shares
        /// OwnAllUnownedDomainsDeviceParameter.Factory with TakeAllUnownedDomains, and the
        /// OwnOrTake and Release pairs match the same way. Address uses an int factory, while
        /// AddressUse uses a logical-or factory.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.Address, typeof(IntParameterFactory) },
            { DeviceParameterId.AddressUse, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.TakeAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.TakeAllUnownedSupportedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllSupportedDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllSupportedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.EnableMute, typeof(SwitchParameterFactory) },
            { DeviceParameterId.ResetAll, typeof(ResetDeviceMacroDeviceParameter.Factory) }
        };
    }
}
