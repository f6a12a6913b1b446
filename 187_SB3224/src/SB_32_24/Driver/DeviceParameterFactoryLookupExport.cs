using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    /// <remarks>
    /// This class maps DeviceParameterId enumeration values to the equivalent DeviceParameter types.
    /// Because it's MEF managed, we can export it and it will be imported with
    /// the correct mapping of ID values to DeviceParameter factories.
    /// </remarks>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceParameterFactoryLookupExport : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Only this device-level table has the domain-wide ownership commands (own unowned, own or
        /// take, release), signal presence, and a comparison over Dante clock rates.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories =
            new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.DeviceState, typeof(IntParameterFactory)},
                {DeviceParameterId.LocalControl, typeof(LogicalOrParameterFactory)},
                {DeviceParameterId.SignalPresence, typeof(MultiSwitchStateParameterFactory)},
                {DeviceParameterId.RemoteControl, typeof(LogicalOrParameterFactory)},
                {DeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
                {DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
                {DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.HighestDanteClockRate, typeof(ComparisonParameterFactory)}
            };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => factories;
    }
}
