/*
 * Exports, as a shared MEF ParameterFactoryLookup, the factory type for each of the five
 * CompensatedDeviceParameterId values: device state, local control, remote control, owner and
 * local ownership state.
 */
using System; using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal class CompensatedDeviceParameterFactoryLookupExport : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// LocalControl and RemoteControl share LogicalOrParameterFactory, and the owner entries
        /// use the same ownership factories as the channel-level lookups.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories =
            new Dictionary<CompensatedDeviceParameterId, Type>
            {
                {CompensatedDeviceParameterId.DeviceState, typeof(IntParameterFactory)},
                {CompensatedDeviceParameterId.LocalControl, typeof(LogicalOrParameterFactory)},
                {CompensatedDeviceParameterId.RemoteControl, typeof(LogicalOrParameterFactory)},
                {CompensatedDeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
                {CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
            };

        /// <summary>
        /// Hands the base the static table itself.
        /// </summary>
        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => factories;
    }
}
