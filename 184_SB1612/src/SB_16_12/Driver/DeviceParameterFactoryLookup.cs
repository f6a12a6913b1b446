/*
 * Maps each top-level device parameter id to the factory type the base lookup uses to build it,
 * held in a static table that ParameterFactories exposes.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        #region Constructors and destructors

        /// <summary>
        /// The aggregate entries, AnySignalClipped and AnyAttentionEngaged, use
        /// LogicalOrParameterFactory, and the bulk actions AttentionClearAll and RecalibrateAll use
        /// MultiSwitchStateParameterFactory. The channel ownership actions each use their own
        /// nested Factory type. Each id may appear only once, or building the static table throws.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.OperatingLevel, typeof(IntParameterFactory)},
            { DeviceParameterId.AnySignalClipped, typeof(LogicalOrParameterFactory)},
            { DeviceParameterId.AttentionClearAll, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.AnyAttentionEngaged, typeof(LogicalOrParameterFactory)},
            { DeviceParameterId.RecalibrateAll, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
            { DeviceParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { DeviceParameterId.OwnAllUnownedChannels, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.OwnOrTakeAllChannels, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            { DeviceParameterId.ReleaseAllOwnedChannels, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.DeviceProtect, typeof(SwitchParameterFactory)},
            { DeviceParameterId.DeviceReset, typeof(ResetDeviceMacroDeviceParameter.Factory)},
        };

        /// <summary>
        /// Returns the shared static instance on every call.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
