/*
 * Maps each DiagnosticEventParameterId to a factory type for the ParameterFactoryLookup base; the
 * only entry sends Count to EventCountDeviceParameter.Factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace BlacklightIIBridge.Driver {
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId> {

        /// <summary>
        /// Filled once by the collection initializer and static, so all instances share one table;
        /// any other id has no entry here.
        /// </summary>
        private static readonly
            Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
                new Dictionary<DiagnosticEventParameterId, Type> {
                    {
                        DiagnosticEventParameterId.Count,
                        typeof(EventCountDeviceParameter.Factory)
                    }
                };


        protected override Dictionary<DiagnosticEventParameterId, Type>
            ParameterFactories {
            // Returns the shared table itself rather than a copy.
            get { return parameterFactories; }
        }
    }
}
