/*
 * Maps each analogue input parameter id to the factory type that builds it. Name and Label use the
 * string factory. MicGain uses a gain-specific serial factory. The table is static, so all
 * instances share one dictionary.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.VelneVio;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;

namespace VelneVio.Driver
{
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// PhantomPower is a boolean, while MicGain uses its own serial factory.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories =
            new Dictionary<AnalogueInputParameterId, Type>
            {
                {AnalogueInputParameterId.Name, typeof(StringParameterFactory)},
                {AnalogueInputParameterId.Label, typeof(StringParameterFactory)},
                {AnalogueInputParameterId.MicGain, typeof(GainSerialParameterFactory)},
                {AnalogueInputParameterId.PhantomPower, typeof(BoolSerialParameterFactory)},
            };
        /// <summary>
        /// Returns the same dictionary every time, so any change to it affects every instance.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
