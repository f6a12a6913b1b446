/*
 * Lookup from Dante module parameter ids to factory types, holding a single entry that maps Fail
 * to SwitchParameterFactory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal class ControlAttributeGroupAttribute : ParameterFactoryLookup<DanteModuleParameterId>
    {
        /// <summary>
        /// Fail is the only id with a factory, so no other DanteModuleParameterId value finds an
        /// entry here.
        /// </summary>
        private static readonly Dictionary<DanteModuleParameterId, Type> parameterFactories = new Dictionary
            <DanteModuleParameterId, Type>() { {DanteModuleParameterId.Fail, typeof(SwitchParameterFactory) } };

        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories => parameterFactories;
    }
}
