using System;
using System.Collections.Generic;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;

namespace SB_32_24.Driver
{
    /// <summary>
    ///     The DanteModule input/output card slot parameter key lookup. This returns the Type of
    ///     the parameter Factory using a card version number and parameter function id.
    /// </summary>
    internal class DanteModuleParameterFactoryLookup : ParameterFactoryLookup<DanteModuleParameterId>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public DanteModuleParameterFactoryLookup()
        {
        }


        /// <summary>
        /// Returns the static single-entry table shared by all instances.
        /// </summary>
        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories { get { return outputID; } }
        /// <summary>
        /// Only the sample rate is mapped here, and it uses a switch factory, unlike the int
        /// factory used for sample rate in the other device tables.
        /// </summary>
        private static readonly Dictionary<DanteModuleParameterId, Type> outputID = new Dictionary<DanteModuleParameterId, Type>()
        {
            {DanteModuleParameterId.Fitted,  typeof(SwitchParameterFactory)}
        };
    }
}
