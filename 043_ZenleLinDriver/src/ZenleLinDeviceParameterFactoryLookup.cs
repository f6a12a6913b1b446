/*
 * Maps each top-level device parameter id to the type of factory that creates that parameter; the
 * map is static and shared by all lookup instances.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace ZenleLin.Driver
{
    internal class ZenleLinDeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        public ZenleLinDeviceParameterFactoryLookup()
        { }

        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>()
        {
            { DeviceParameterId.IsOwningNetwork, typeof(SwitchParameterFactory) },
            { DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ResetDevice, typeof(ResetDeviceMacroDeviceParameter.Factory) }
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
