/*
 * Maps each analogue output parameter id to the factory type that builds it, and both Name and
 * Label use the string factory. The static table is shared by every instance and exposed through
 * ParameterFactories.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.VelneVio;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace VelneVio.Driver
{
    internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories =
            new Dictionary<AnalogueOutputParameterId, Type>
            {
                {AnalogueOutputParameterId.Name, typeof(StringParameterFactory)},
                {AnalogueOutputParameterId.Label, typeof(StringParameterFactory)}
            };
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
