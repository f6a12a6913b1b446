/*
 * Supplies the ParameterFactoryLookup base with a static map from DiagnosticEventParameterId to
 * factory types, holding a single entry that ties EventCount to EventCountDeviceParameter.Factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge;

namespace XLightBridge.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public DiagnosticEventParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Built once per type and shared by all instances; a duplicate key here would make the
        /// initializer's Add throw during type initialization.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
            new Dictionary<DiagnosticEventParameterId, Type>
            {
                { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
            };

        /// <summary>
        /// Returns the same shared dictionary instance on each call.
        /// </summary>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }
}
