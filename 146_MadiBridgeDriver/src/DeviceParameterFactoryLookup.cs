/*
 * Maps each device-level parameter id to the factory type that builds its parameter object: owner
 * name, local ownership state, three bulk ownership actions and device reset. The map is one
 * static dictionary shared by every instance, and the base lookup reaches it through the
 * overridden ParameterFactories property.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MadiBridge.Driver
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
        /// Ids not listed here get no factory from this lookup. A duplicate key would make Add
        /// throw inside the static initializer, which fails the first use of the type.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories
            = new Dictionary<DeviceParameterId, Type>
            {
                { DeviceParameterId.OwnerName, typeof( OwnerNameDeviceParameter.Factory ) },
                { DeviceParameterId.LocalOwnership, typeof( LocalOwnershipStateDeviceParameter.Factory ) },
                { DeviceParameterId.OwnAllUnownedGpos, typeof( OwnAllUnownedDomainsDeviceParameter.Factory ) },
                { DeviceParameterId.OwnOrTakeAllGpos, typeof( OwnOrTakeAllDomainsDeviceParameter.Factory ) },
                { DeviceParameterId.ReleaseAllOwnedGpos, typeof( ReleaseAllOwnedDomainsDeviceParameter.Factory ) },
                { DeviceParameterId.DeviceReset, typeof( ResetDeviceMacroDeviceParameter.Factory ) },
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
