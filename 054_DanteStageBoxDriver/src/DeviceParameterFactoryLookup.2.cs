/*
 * Maps each DeviceParameterId to the type of factory that builds that parameter. The map is
 * exported to MEF under the same ParameterFactoryLookup contract as the GPI input and output
 * lookups, so consumers can import all of them together. Shared creation gives one instance per
 * container. The map itself is static, so it is common to all instances anyway.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [System.ComponentModel.Composition.Export(typeof(ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Holds 16 entries, with no id listed twice; a duplicate key would make Dictionary throw
        /// while the static field is initialized, and the type would then fail to load. Several ids
        /// share one factory type: the three state ids use MultiSwitchStateParameterFactory, and
        /// each WithOsc id uses the same factory as its plain counterpart.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.OscPortNumber, typeof(IntParameterFactory)},
            { DeviceParameterId.Mute, typeof(SwitchParameterFactory)},
            { DeviceParameterId.NoControl, typeof(LogicalOrParameterFactory)},
            { DeviceParameterId.Input540State, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.Output3630State, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.GpiInput, typeof(LogicalOrParameterFactory)},
            { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
            { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            { DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.Input128State, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.OwnAllUnownedDomainsWithOsc, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.OwnOrTakeAllDomainsWithOsc, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            { DeviceParameterId.ReleaseAllOwnedDomainsWithOsc, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.MuteDisplay, typeof(SwitchParameterFactory)},
        };

        /// <summary>
        /// Returns the same static dictionary each time rather than a copy, so any change made
        /// through it is seen by every caller.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
