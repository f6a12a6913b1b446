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
    /// <summary>
    /// Device-level factory table. It includes the bulk ownership actions (own all unowned, own or
    /// take all, release all) and the reset for debug events.
    /// </summary>
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        #region Constructors and destructors

        /// <summary>
        /// Static and shared. A duplicate id throws when the type initialises.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.DanteChannelCount, typeof(IntParameterFactory)},
            { DeviceParameterId.UsedDanteChannelCount, typeof(LogicalOrParameterFactory)},
            { DeviceParameterId.UsedDanteChannelFlags, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.NetworkDanteChannelCount, typeof(LogicalOrParameterFactory)},
            { DeviceParameterId.NetworkDanteChannelFlags, typeof(MultiSwitchStateParameterFactory)},
            { DeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            { DeviceParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { DeviceParameterId.OwnAllUnowned, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.OwnOrTakeAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
            { DeviceParameterId.ReleaseAll, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            { DeviceParameterId.OverTemp, typeof(SwitchParameterFactory)},
            { DeviceParameterId.ResetDanteDebugEvents, typeof(ResetDeviceMacroDeviceParameter.Factory)},
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
