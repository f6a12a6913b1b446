/*
 * Maps the single GPI input parameter id, State, to SwitchParameterFactory. The class is exported
 * to MEF as a shared ParameterFactoryLookup.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// Only State has an entry, so no other GPI input id has a factory here.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, System.Type> parameterFactories
            = new Dictionary<GpiInputParameterId, System.Type>
            {
                {
                    GpiInputParameterId.State,
                    typeof(SwitchParameterFactory)
                }
            };

        protected override Dictionary<GpiInputParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
