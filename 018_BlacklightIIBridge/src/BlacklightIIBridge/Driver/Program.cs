/*
 * Declares the MEF parts for the bridge driver. A bootstrap component imports
 * IBlacklightBridgeInitComponent parts through its base class. Two shared lookups map parameter
 * ids to factory types: the device map is empty and the diagnostic-event map holds only
 * EventCount. A diagnostic events builder creates one DiagnosticEvent per event id and slot. An
 * abstract generic factory base stores a device classification and reports TDevice as its device
 * type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace BlacklightIIBridge.Driver
{
    /// <summary>
    /// The class body is empty, so all its behaviour comes from InitComponentImporter specialised
    /// to IBlacklightBridgeInitComponent.
    /// </summary>
    [Export(typeof(PRIRORA.UtilsLib.Composition.IServerBootstrapComponent))]
    internal sealed class BridgeBootstrapComponent : PRIRORA.UtilsLib.Composition.InitComponentImporter<IBlacklightBridgeInitComponent>,
        PRIRORA.UtilsLib.Composition.IServerBootstrapComponent
    {
    }
    
    /// <summary>
    /// Shared creation policy makes the container hand out one instance rather than one per import.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Static and empty, so no DeviceParameterId resolves to a factory type here; entries are
        /// id-to-factory-type pairs.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
        {
        };
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }


    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Holds factory types rather than instances; only EventCount is mapped.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
            new Dictionary<DiagnosticEventParameterId, Type>
            {
                [DiagnosticEventParameterId.EventCount] = typeof(PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter.Factory),
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }


    /// <summary>
    /// Has no Export attribute, unlike the lookups, and receives its ResourceImporter through the
    /// constructor, which it passes to the base.
    /// </summary>
    internal sealed class BridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public BridgeDiagnosticEventsBuilder(ResourceImporter resourceImporter) : base(resourceImporter)
        {
        }

        /// <summary>
        /// Each event is built from its id and slot plus the shared ParameterRangeBuilder.
        /// </summary>
        protected override DiagnosticEvent
            BuildOne(PRIRORA.WelveZo.EventId eventId, PRIRORA.SolraLor.Domains.Slot slot) => new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
    }


    /// <summary>
    /// Subclasses fix the classification through the constructor, and TDevice only determines
    /// DeviceType.
    /// </summary>
    internal abstract class BridgeDeviceDriverFactory<TDevice>
        : DeviceDriverFactory
    {
        private readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification;

        /// <summary>
        /// MEF fills imported fields after construction, so this is still unset inside derived
        /// constructors.
        /// </summary>
        [Import] protected ResourceImporter resources;

        protected BridgeDeviceDriverFactory(PRIRORA.TempestDante.IODevice.DanteDeviceClassification classification) => this.classification = classification;

        public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType => typeof(TDevice);
    }
}
