using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
    /// <summary>
    /// DeviceParameterFactoryLookup
    /// </summary>
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        public DeviceParameterFactoryLookup()
        {
        }

        /// <summary>
        /// These device-wide parameters cover owner name, ownership state, bulk own, take and
        /// release of domains, and the factory reset macro. Adding a DeviceParameterId without an
        /// entry here leaves it without a factory.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories
            = new Dictionary<DeviceParameterId, Type>
            {
                { DeviceParameterId.DeviceOwnerName, typeof( OwnerNameDeviceParameter.Factory ) },
                { DeviceParameterId.DeviceOwnership, typeof( LocalOwnershipStateDeviceParameter.Factory ) },
                { DeviceParameterId.DeviceOwnAllUnownedDomains, typeof( OwnAllUnownedDomainsDeviceParameter.Factory ) },
                { DeviceParameterId.DeviceOwnOrTakeAllDomains, typeof( OwnOrTakeAllDomainsDeviceParameter.Factory ) },
                { DeviceParameterId.DeviceReleaseAllOwnedDomains, typeof( ReleaseAllOwnedDomainsDeviceParameter.Factory ) },
                { DeviceParameterId.DeviceResetFactory, typeof( ResetDeviceMacroDeviceParameter.Factory ) },
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
