/*
 * Maps the one diagnostic-event parameter id, Counter, to the event count parameter factory type,
 * so the ParameterFactoryLookup base can resolve a factory for it.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Control;

    internal sealed class ComponentSerializerConditionSet :
        ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public ComponentSerializerConditionSet()
        {
        }

        /// <summary>
        /// Static and shared by every instance. The initializer calls Add, so a second entry with
        /// an existing key would make type initialization throw.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, System.Type>
            parameterFactories =
                new Dictionary<DiagnosticEventParameterId, System.Type>
                {
                    {
                        DiagnosticEventParameterId.Counter,
                        typeof(EventCountDeviceParameter.Factory)
                    }
                };

        protected override Dictionary<DiagnosticEventParameterId, System.Type>
            ParameterFactories
        {
            // Returns the same dictionary instance every time, so a change made through it reaches
            // all instances.
            get { return parameterFactories; }
        }
    }
}
