using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.ZenleLin.Driver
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
                {DeviceParameterId.GpioFitted, typeof (SwitchParameterFactory)},
                {DeviceParameterId.OwnAllUnownedGpos, typeof (OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.OwnOrTakeAllGpos, typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ReleaseAllOwnedGpos, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.DeviceReset, typeof (ResetDeviceMacroDeviceParameter.Factory)}
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return Factories; }
        }
    }
}
