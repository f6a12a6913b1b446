/*
 * Lookup from diagnostic event parameter ids to factory types, with one entry: OvertempEventCount
 * is built by EventCountDeviceParameter.Factory, and no other id has an entry.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class ProcessSettingsGroupAttribute : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary
            <DiagnosticEventParameterId, Type>() { {DiagnosticEventParameterId.OvertempEventCount, typeof(
                EventCountDeviceParameter.Factory) } };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }
}
