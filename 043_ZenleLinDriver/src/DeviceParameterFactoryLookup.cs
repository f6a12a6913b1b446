using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace ZenleLin.Driver
{
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        public DeviceParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Enable uses the plain switch factory; the other entries are macros that own, take,
        /// release or reset across the device.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> Factories =
            new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.Enable, typeof (SwitchParameterFactory)},
                {DeviceParameterId.OwnAllUnowned, typeof (OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.OwnOrTakeAll, typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ReleaseAllOwned, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.FactoryReset, typeof (ResetDeviceMacroDeviceParameter.Factory)}
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return Factories; }
        }
    }
}
