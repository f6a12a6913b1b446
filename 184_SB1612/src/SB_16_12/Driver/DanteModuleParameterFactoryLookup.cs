/*
 * Provides the single Dante module parameter mapping, OwnershipState to SwitchParameterFactory, in
 * a static table shared by all instances.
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
    internal class DanteModuleParameterFactoryLookup : ParameterFactoryLookup<DanteModuleParameterId>
    {
        #region Constructors and destructors

        private static readonly Dictionary<DanteModuleParameterId, Type> parameterFactories = new Dictionary<DanteModuleParameterId, Type>
        {
            { DanteModuleParameterId.OwnershipState, typeof(SwitchParameterFactory)},
        };

        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
