/*
 * Maps each analogue input parameter id to the type of factory that builds it, and hands this
 * table to the generic ParameterFactoryLookup base through the ParameterFactories override.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.VelneVio;
using PRIRORA.TempestDante.IODevice.Construction;

namespace VelneVio.Driver
{
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Static, so one table is built once and shared by every instance; only these four ids
        /// have an entry, and two ids share the string factory.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, System.Type> parameterFactories = new Dictionary<AnalogueInputParameterId, System.Type> {
            [AnalogueInputParameterId.ParentUri] = typeof(StringParameterFactory),
            [AnalogueInputParameterId.SpecificationName] = typeof(StringParameterFactory),
            [AnalogueInputParameterId.Gain] = typeof(GainSerialParameterFactory),
            [AnalogueInputParameterId.Mute] = typeof(BoolSerialParameterFactory),
        };

        protected override Dictionary<AnalogueInputParameterId, System.Type> ParameterFactories => parameterFactories;
    }
}
