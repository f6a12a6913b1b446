/*
 * Exports to MEF a shared lookup that maps the single diagnostic event parameter id, the event
 * occurrence count, to the nested factory of EventCountDeviceParameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_32_24.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Holds one entry, so any other DiagnosticEventParameterId has no factory listed here.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.EventOccurrenceCount, typeof(EventCountDeviceParameter.Factory) }
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }
}
