/*
 * Maps the analogue output parameter ids to factory types and gives that table to the
 * ParameterFactoryLookup base through its ParameterFactories override.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.VelneVio;
using PRIRORA.TempestDante.IODevice.Construction;

namespace VelneVio.Driver
{
    internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Only the two string-valued ids have entries, and both use StringParameterFactory; the
        /// table is static and shared by all instances.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, System.Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, System.Type> {
            [AnalogueOutputParameterId.ParentUri] = typeof(StringParameterFactory),
            [AnalogueOutputParameterId.SpecificationName] = typeof(StringParameterFactory),
        };

        protected override Dictionary<AnalogueOutputParameterId, System.Type> ParameterFactories => parameterFactories;
    }
}
