/*
 * Supplies the ParameterFactoryLookup base with a static table from device-wide parameter ids to
 * factory types. The table covers counts, capability flags, GPO ownership, ownership macros for
 * channel constructs and GPOs, output silencing and statistics reset. It is built once when the
 * type initializes, and the ParameterFactories override returns that same instance to every
 * caller.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal class DriveListGroupAttribute : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Keys must be unique: a repeated id makes the collection initializer throw during static
        /// initialization, so the class fails to load. The three ownership macro factory types each
        /// appear twice, once for channel constructs and once for GPOs. The three capability
        /// present, present-met and absent ids share MultiSwitchStateParameterFactory.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.NumberOfInputMonitorChannels, typeof(IntParameterFactory) },
            { DeviceParameterId.NumberOfInputMonitorChannelsActive, typeof(SwitchParameterFactory) },
            { DeviceParameterId.NumberOfPhysicalInputChannelsWithCapability, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.NumberOfPhysicalInputChannelsWithCapabilityPresent, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.NumberOfPhysicalInputChannelsWithCapabilityPresentMet, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.NumberOfPhysicalInputChannelsWithCapabilityMet, typeof(LogicalOrParameterFactory) },
            { DeviceParameterId.GpoOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.LocalGpoOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.OwnAllUnownedChannelConstructs, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllChannelConstruct, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedChannelConstructs, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.NumberOfPhysicalInputChannelsWithCapabilityAbsent, typeof(MultiSwitchStateParameterFactory) },
            { DeviceParameterId.OwnAllUnownedGpos, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllGpos, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedGpos, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.AllOutputsSilent, typeof(SwitchParameterFactory) },
            { DeviceParameterId.ResetAllStatistics, typeof(ResetDeviceMacroDeviceParameter.Factory) },
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            // Returns the shared dictionary itself, not a copy, so any change made through it
            // affects every instance.
            get { return DriveListGroupAttribute.parameterFactories; }
        }
    }
}
