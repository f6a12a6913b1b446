/*
 * Gives diagnostic events one parameter, Count, created by EventCountDeviceParameter.Factory,
 * through the ParameterFactoryLookup base's ParameterFactories table.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class PackageServiceDatabaseEditor : ParameterFactoryLookup<DiagnosticEventParameterId> {
        /// <summary>
        /// Any other diagnostic event parameter id has no entry in this table.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> outputID =
            new Dictionary<DiagnosticEventParameterId, Type>() {
                {
                    DiagnosticEventParameterId.Count, typeof (EventCountDeviceParameter.Factory)
                }
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => outputID;
    }
}
