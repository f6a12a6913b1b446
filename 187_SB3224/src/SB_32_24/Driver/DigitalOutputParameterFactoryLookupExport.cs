using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <remarks>
    /// This class maps DigitalOutputParameterId enumeration values to the equivalent DeviceParameter types.
    /// Because it's MEF managed, we can export it and it will be imported into our <see cref="RensaviaAudioInputs"/> type with
    /// the correct mapping of ID values to DeviceParameter factories.
    /// </remarks>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DigitalOutputParameterFactoryLookupExport : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// This matches the input table without the ownership entries, since outputs are not
        /// ownable.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories =
            new Dictionary<DigitalOutputParameterId, Type>
            {
                {DigitalOutputParameterId.AtomicLabel, typeof(StringParameterFactory)},
                {DigitalOutputParameterId.SourceText, typeof(StringParameterFactory)},
                {DigitalOutputParameterId.StatsHub, typeof(MeterSlotParameterFactory)},
                {DigitalOutputParameterId.SignalOverloadOn, typeof(SignalOverloadFlagParameterFactory)},
                {DigitalOutputParameterId.Term, typeof(SwitchParameterFactory)}
            };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories => factories;
    }
}
