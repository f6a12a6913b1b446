/*
 * Maps the two parameters of the Dante module variant with SRC, Fitted and SrcEnabled, to
 * SwitchParameterFactory. The entries are held in a static table shared by all instances.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal class DanteModuleWithSrcParameterFactoryLookup : ParameterFactoryLookup<DanteModuleWithSrcParameterId>
    {
        #region Constructors and destructors

        private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> parameterFactories = new Dictionary<DanteModuleWithSrcParameterId, Type>
        {
            { DanteModuleWithSrcParameterId.Fitted, typeof(SwitchParameterFactory)},
            { DanteModuleWithSrcParameterId.SrcEnabled, typeof(SwitchParameterFactory)},
        };

        protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
