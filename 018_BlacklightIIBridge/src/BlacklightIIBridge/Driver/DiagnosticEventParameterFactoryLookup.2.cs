/*
 * Maps diagnostic event parameter ids to the factory types the base lookup returns; only Count is
 * registered, and it points at EventCountDeviceParameter.Factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace BlacklightIIBridge.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId> {
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories {
            get { return parameterFactories; }
        }

        /// <summary>
        /// The table is static and filled once when the type initialises, so every instance shares
        /// it, and any id other than Count has no entry.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
            new Dictionary<DiagnosticEventParameterId, Type> {
                { DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory) }
            };
    }
}
