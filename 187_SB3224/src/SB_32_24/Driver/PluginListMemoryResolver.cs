/*
 * Maps the single DanteModule parameter id, IsEnabled, to SwitchParameterFactory, so module
 * enabling is handled as a switch parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Shared MEF part exported as ParameterFactoryLookup, so one instance serves every importer.
    /// Ids other than IsEnabled find no factory in this table.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( ParameterFactoryLookup ) )]
    internal class PluginListMemoryResolver : ParameterFactoryLookup<DanteModuleParameterId>
    {
        protected override Dictionary<DanteModuleParameterId, System.Type> ParameterFactories
                => _parameterFactories;

        static readonly Dictionary<DanteModuleParameterId, System.Type> _parameterFactories =
                new Dictionary<DanteModuleParameterId, System.Type>
                {
                    { DanteModuleParameterId.IsEnabled, typeof ( SwitchParameterFactory ) },
                };
    }
}
