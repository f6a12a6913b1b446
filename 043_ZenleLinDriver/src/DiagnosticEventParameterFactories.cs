/*
 * Supplies the factory type for diagnostic-event parameters: its single entry maps the event count
 * id to EventCountDeviceParameter.Factory, and the base lookup reads it through the
 * ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace ZenleLin.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DiagnosticEventParameterFactories : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Static, so this one map serves every instance of the lookup.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> ParameterFactoriesInstance = new Dictionary<DiagnosticEventParameterId, Type>
                    {
                          { DiagnosticEventParameterId.EventCountId, typeof(EventCountDeviceParameter.Factory) }
                    };
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories { get { return ParameterFactoriesInstance; } }
    }
}
