/*
 * Supplies the factory table for Dante module parameters. It holds one entry, so only the Amount
 * id resolves to a factory.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    class DanteModuleParameterFactoryLookup : ParameterFactoryLookup<DanteModuleParameterId>
    {
        /// <summary>
        /// Static, so every instance returns this same dictionary object from ParameterFactories.
        /// </summary>
        private static readonly Dictionary<DanteModuleParameterId, Type> factories = new Dictionary<DanteModuleParameterId, Type>
        {
            { DanteModuleParameterId.Amount, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
