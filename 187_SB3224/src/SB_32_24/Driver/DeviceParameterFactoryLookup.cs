/*
 * Maps each whole-device parameter id to the factory type the base lookup exposes through
 * ParameterFactories. Ids are paired with integer, logical-or, multi-switch, comparison, switch
 * and ownership-specific factory types, so adding an id means adding its pairing here.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Static and shared by all instances, and a repeated key would make type initialization
        /// throw. CardFault and FanFault both use MultiSwitchStateParameterFactory, while the two
        /// alert ids both use LogicalOrParameterFactory.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.Temperature, typeof(IntParameterFactory) },
            { DeviceParameterId.LocalOwnershipAlert, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.CardFault, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.FanServiceAlert, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.FanFault, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.Nominal, typeof(ComparisonParameterFactory) },
            { DeviceParameterId.Suspect, typeof(SwitchParameterFactory) },
            { DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) }
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
