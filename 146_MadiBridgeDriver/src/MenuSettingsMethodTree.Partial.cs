/*
 * Maps device-level parameter ids to factory types. These cover the GPO owner name and ownership
 * state, the three bulk GPO domain actions (own unowned, own or take all, release owned) and a
 * reset macro. The static table is shared by all instances and reached through the overridden
 * property.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Ids left out of this table get no factory from this lookup.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> FactoryTypes = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.GpoOwner, typeof(OwnerNameDeviceParameter.Factory) },
            { DeviceParameterId.GpoOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { DeviceParameterId.OwnAllUnownedGpoTrxDomain, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAllGpoTrxDomain, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseAllOwnedGpoTrxDomain, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ResetDevice, typeof(ResetDeviceMacroDeviceParameter.Factory) }
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => FactoryTypes;
    }
}
