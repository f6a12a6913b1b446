/*
 * Maps the two DanteModuleWithSrc parameter ids, routing and is-not-routed, to
 * SwitchParameterFactory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    class DanteModuleWithSrcParameterFactories : ParameterFactoryLookup<DanteModuleWithSrcParameterId>
    {
        /// <summary>
        /// Both ids are built as switches by the same factory. The map is created once at type
        /// initialisation, and a duplicate key would make that initialisation throw.
        /// </summary>
        private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> parameterFactories = new Dictionary<DanteModuleWithSrcParameterId, Type>()
                                                                               {
                                                                                   {DanteModuleWithSrcParameterId.LATE_ROUTING, typeof (SwitchParameterFactory)},
                                                                                   {DanteModuleWithSrcParameterId.LATE_IS_NOT_ROUTED, typeof (SwitchParameterFactory)}
                                                                               };

        /// <summary>
        /// Returns the shared static map to every instance.
        /// </summary>
        protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories => parameterFactories;
    }
}
