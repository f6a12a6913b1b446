/*
 * Maps the single GPI input parameter id, GPIDevRgp1, to SwitchParameterFactory for the
 * ParameterFactoryLookup base.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class PathInvokerConditionSet :
        ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// Static and shared by all instances. Any other GPI input id has no entry in this
        /// one-entry table.
        /// </summary>
        private static readonly
            Dictionary<GpiInputParameterId, System.Type>
            parameterFactories =
                new Dictionary<GpiInputParameterId, System.Type>
                {
                    {
                        GpiInputParameterId.GPIDevRgp1,
                        typeof(SwitchParameterFactory)
                    }
                };

        public PathInvokerConditionSet()
        {
        }

        protected override
            Dictionary<GpiInputParameterId, System.Type>
            ParameterFactories
        {
            // Returns the shared instance itself rather than a copy.
            get { return parameterFactories; }
        }
    }
}
