/*
 * Maps the single Count parameter id of a diagnostic event to the event count parameter's nested
 * factory type, in one shared static table that ParameterFactories returns unchanged.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup
        : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        private static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            {
                DiagnosticEventParameterId.Count,
                typeof(EventCountDeviceParameter.Factory)
            }
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
