/*
 * Supplies a one-entry static factory table for diagnostic event parameters, building EventCount
 * with EventCountDeviceParameter.Factory. The ParameterFactories override returns that shared
 * dictionary to the ParameterFactoryLookup base.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class WindowTreeGroupAttribute : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get { return WindowTreeGroupAttribute.parameterFactories; }
        }
    }
}
