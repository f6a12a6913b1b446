/*
 * Tables mapping parameter ids to the factory types that build them: one for device parameters and
 * one for diagnostic event parameters.
 */
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;

namespace BlacklightIIBridge.Driver
{
    class ServerDesigner : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Static and empty, so every instance shares one table with no device parameter entries.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> outputID = new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => outputID;
    }

    sealed class EmulatorSet : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Only the event count id has an entry here, and its value is a factory Type rather than
        /// an instance.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> outputID = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.DiagnosticEventCount, typeof(EventCountDeviceParameter.Factory) },
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => outputID;
    }
}
