/*
 * Maps the Fitted and SrcEnabled parameter ids of a Dante module with sample-rate conversion to
 * the switch parameter factory type. Unlike the other lookups, this class is not sealed.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    internal class DanteModuleWithSrcParameterFactoryLookup
        : ParameterFactoryLookup<DanteModuleWithSrcParameterId>
    {
        /// <summary>
        /// One shared static table, returned as is by ParameterFactories.
        /// </summary>
        private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> factories = new Dictionary<DanteModuleWithSrcParameterId, Type>
        {
            {
                DanteModuleWithSrcParameterId.Fitted,
                typeof(SwitchParameterFactory)
            },
            {
                DanteModuleWithSrcParameterId.SrcEnabled,
                typeof(SwitchParameterFactory)
            }
        };

        protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
