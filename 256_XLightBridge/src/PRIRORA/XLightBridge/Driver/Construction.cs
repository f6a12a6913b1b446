/*
 * Declares driver construction pieces: a bootstrap component exported through MEF that imports
 * XLightBridge init components, lookups that map parameter ids to factory types, a builder that
 * turns an event id and slot into a DiagnosticEvent, and an abstract driver factory base. Each
 * lookup hands its static dictionary to the base class through the ParameterFactories override, so
 * the table is built once per type and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.XLightBridge.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class XLightBridgeInitComponentImporter : InitComponentImporter<IXLightBridgeInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// Tracing runs in the constructor, so a trace is recorded each time an instance is
        /// created.
        /// </summary>
        internal XLightBridgeInitComponentImporter() => this.TraceConstruction();

        public void TraceConstruction() => this.TraceConstructionExtension();
    }

    class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }

    sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Only the ERROR id has an entry, and it maps to the event-count parameter's factory type.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>()
        {
            { DiagnosticEventParameterId.ERROR, typeof(EventCountDeviceParameter.Factory) },
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }

    sealed class XLightBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) => new DiagnosticEvent(eventId, slot);
    }

    /// <summary>
    /// T only supplies DeviceType, while the classification is fixed by the subclass constructor
    /// and is read-only afterwards.
    /// </summary>
    abstract class XLightBridgeDeviceDriverFactory<T> : DeviceDriverFactory
    {
        private readonly DanteDeviceClassification deviceClassification;

        protected XLightBridgeDeviceDriverFactory(DanteDeviceClassification deviceClassification) => this.deviceClassification = deviceClassification;

        public override DanteDeviceClassification DeviceClassification => deviceClassification;

        public override Type DeviceType => typeof(T);
    }
}
