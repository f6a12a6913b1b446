using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <remarks>
    /// This class maps DanteModuleParameterId enumeration values to the equivalent DeviceParameter types.
    /// Because it's MEF managed, we can export it and it will be imported into our <see cref="DanteModules"/> type with
    /// the correct mapping of ID values to DeviceParameter factories.
    /// </remarks>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DanteModuleParameterFactoryLookupExport : ParameterFactoryLookup<DanteModuleParameterId>
    {
        /// <summary>
        /// The only module parameter is the source-connect switch. Any new module parameter IDs
        /// need entries here.
        /// </summary>
        private static readonly Dictionary<DanteModuleParameterId, Type> factories =
            new Dictionary<DanteModuleParameterId, Type>
            {
                {DanteModuleParameterId.SourceConnect, typeof(SwitchParameterFactory)}
            };

        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories => factories;
    }
}
