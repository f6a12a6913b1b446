/*
 * Maps the single diagnostic event parameter id, Count, to the factory type that builds an event
 * count parameter, so the base lookup can create that parameter for a diagnostic event.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MadiBridge.Driver
{
    /// <summary>
    /// DiagnosticEventParameterFactoryLookup
    /// </summary>
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public DiagnosticEventParameterFactoryLookup()
        {
        }

        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories
            = new Dictionary<DiagnosticEventParameterId, Type>
            {
                { DiagnosticEventParameterId.Count, typeof( EventCountDeviceParameter.Factory ) },
            };

        /// <summary>
        /// Returns the same static dictionary on every call, so all instances share one map and a
        /// change to it would affect every lookup.
        /// </summary>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
