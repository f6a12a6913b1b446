/*
 * Maps diagnostic event parameter ids to factory types for the ParameterFactoryLookup base,
 * through a static dictionary exposed by the ParameterFactories override. Only LINK_FAULTS has an
 * entry, pointing to the event-count device parameter factory.
 */
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    sealed class DefaultDiagnosticProcessFactories : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// The dictionary is built once and shared by every instance, so any id other than
        /// LINK_FAULTS has no entry here.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> factories
            = new Dictionary<DiagnosticEventParameterId, Type>
            {
                { DiagnosticEventParameterId.LINK_FAULTS, typeof(PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter.Factory) },
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => factories;
    }
}
