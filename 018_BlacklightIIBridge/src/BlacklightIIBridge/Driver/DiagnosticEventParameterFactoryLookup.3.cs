/*
 * Tells the base lookup which factory type builds each diagnostic event parameter, and maps only
 * the error count parameter to the event count device parameter factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;

namespace BlacklightIIBridge.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public DiagnosticEventParameterFactoryLookup()
        {
        }

        /// <summary>
        /// One static map serves every instance, and it stores each factory's Type rather than a
        /// factory object.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            [DiagnosticEventParameterId.ErrorCount] = typeof(PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter.Factory),
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => factories;
    }
}
