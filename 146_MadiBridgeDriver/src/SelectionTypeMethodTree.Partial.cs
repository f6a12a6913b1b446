/*
 * Maps diagnostic event parameter ids to factory types, and only TotalEventCount has an entry,
 * built by the event count factory; the static table is shared through the overridden property.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;

namespace MadiBridge.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        private static readonly Dictionary<DiagnosticEventParameterId, Type> FactoryTypes = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.TotalEventCount, typeof(EventCountDeviceParameter.Factory) }
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => FactoryTypes;
    }
}
