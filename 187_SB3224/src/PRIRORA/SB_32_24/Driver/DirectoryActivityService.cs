/*
 * Supplies a fixed table that maps each device-level parameter id to the factory type used for it,
 * and exports it to the composition container under the ParameterFactoryLookup contract. The table
 * is static and built once, and the ParameterFactories override hands it back, so every instance
 * and caller shares one dictionary object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// With the Shared creation policy, the container reuses a single instance for every import of
    /// this export.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal class DirectoryActivityService : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Several ids share one factory type, for example MeterFlow and MeterPosition both map to
        /// LogicalOrParameterFactory. Entries use indexer assignment, so a repeated key would
        /// silently replace the earlier entry instead of throwing.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories =
            new Dictionary<DeviceParameterId, Type>()
            {
                [DeviceParameterId.AnalogGain] = typeof(IntParameterFactory),
                [DeviceParameterId.MeterFlow] = typeof(LogicalOrParameterFactory),
                [DeviceParameterId.MultiChannelSwitch] = typeof(MultiSwitchStateParameterFactory),
                [DeviceParameterId.MeterPosition] = typeof(LogicalOrParameterFactory),
                [DeviceParameterId.LineRouting] = typeof(MultiSwitchStateParameterFactory),
                [DeviceParameterId.OwnerName] = typeof(OwnerNameDeviceParameter.Factory),
                [DeviceParameterId.LocalOwnershipState] = typeof(LocalOwnershipStateDeviceParameter.Factory),
                [DeviceParameterId.OwnAllUnownedDomains] = typeof(OwnAllUnownedDomainsDeviceParameter.Factory),
                [DeviceParameterId.OwnOrTakeAllDomains] = typeof(OwnOrTakeAllDomainsDeviceParameter.Factory),
                [DeviceParameterId.ReleaseAllOwnedDomains] = typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory),
                [DeviceParameterId.MeterLevel] = typeof(ComparisonParameterFactory),
                [DeviceParameterId.TransmissionSwitch] = typeof(SwitchParameterFactory),
                [DeviceParameterId.ResetDeviceToFactoryDefaults] = typeof(ResetDeviceMacroDeviceParameter.Factory)
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }
    }
}
