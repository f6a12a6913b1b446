using System;
using System.Collections.Generic;

using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Lookup class for device parameters.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{ModuleParameterId}"/>
    internal class MemoryQueueMethodTree : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Gets the lookup collection of parameter factories.
        /// </summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            // The map is shared statically by all instances. MicSelectMode and MicSrcSelect take
            // multi-state switch factories, and CheckPRIRORAOnlineControl takes a comparison factory.
            // The OwnAll, OwnOrTake and ReleaseAll domain entries add device-wide ownership
            // actions that TeltanexSerializerMethodTree does not map.
            get { return factories; }
        }

        /// <summary>
        /// Dictionary-based collection of parameter id/type pairs representing
        /// device parameters and their associated factory classes.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories =
            new Dictionary<DeviceParameterId, Type>
            {
                { DeviceParameterId.IPAddr, typeof(IntParameterFactory) },
                { DeviceParameterId.DeviceResetRequired, typeof(LogicalOrParameterFactory) },
                { DeviceParameterId.MicSelectMode, typeof(MultiSwitchStateParameterFactory) },
                { DeviceParameterId.MacRefresh, typeof(LogicalOrParameterFactory) },
                { DeviceParameterId.MicSrcSelect, typeof(MultiSwitchStateParameterFactory) },
                { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                { DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
                { DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
                { DeviceParameterId.CheckPRIRORAOnlineControl, typeof(ComparisonParameterFactory) },
                { DeviceParameterId.SpeakerSwitch, typeof(SwitchParameterFactory) },
                { DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) },
            };

    }

}
