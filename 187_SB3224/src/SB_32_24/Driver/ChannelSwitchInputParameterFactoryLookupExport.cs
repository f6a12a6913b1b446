using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <remarks>
    /// This class maps ChannelSwitchInputParameterId enumeration values to the equivalent DeviceParameter types.
    /// Because it's MEF managed, we can export it and it will be imported into our <see cref="SwitchInputs"/> type with
    /// the correct mapping of ID values to DeviceParameter factories.
    /// </remarks>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ChannelSwitchInputParameterFactoryLookupExport : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        /// <summary>
        /// Each parameter ID here maps to the factory type that builds its device parameter. An ID
        /// left out of this table gets no factory from this lookup, so adding a parameter ID means
        /// adding an entry here too.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> factories =
            new Dictionary<ChannelSwitchInputParameterId, Type>
            {
                {ChannelSwitchInputParameterId.LowCut, typeof(SwitchParameterFactory)},
                {ChannelSwitchInputParameterId.Phase, typeof(SwitchParameterFactory)}
            };

        /// <summary>
        /// The table is static and the part is Shared, so every consumer reads this same single
        /// dictionary.
        /// </summary>
        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => factories;
    }
}
