/*
 * Gives ParameterFactoryLookup a mapping from diagnostic event parameter ids to factory types,
 * with Title as its only key, bound to EventCountDeviceParameter.Factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice.Control;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
/// <summary>
        /// Dictionary.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary
            <DiagnosticEventParameterId, Type>
            {
                {DiagnosticEventParameterId.Title, typeof (EventCountDeviceParameter.Factory)}
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            // Returns the one static dictionary, so every instance shares it and no id other than
            // Title is mapped.
            get { return parameterFactories; }
        }
    }
}
