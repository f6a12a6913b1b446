/*
 * Supplies the pieces a driver setup draws on: two lookups that hand their base class a static map
 * from parameter ids to factory types, a builder that turns an event id and a slot into a
 * DiagnosticEvent, and an abstract driver factory that reports the classification given to its
 * constructor and the type named by its generic argument.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using static PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter;
using PRIRORA.XLightBridge;

#pragma warning disable 1591

namespace XLightBridge.Driver
{
    internal class SymbolResolverPartitionOptions : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// The map is empty, so this lookup offers no parameter factories; being static, it is
        /// shared by every instance.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, System.Type> activeSession = new Dictionary<DeviceParameterId, System.Type>();

        protected override Dictionary<DeviceParameterId, System.Type> ParameterFactories => activeSession;

        public SymbolResolverPartitionOptions() { }
    }

    internal sealed class LineTokenPartitionOptions : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Factory resolves through the using static import to the type nested in
        /// EventCountDeviceParameter.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, System.Type> activeSession = new Dictionary<DiagnosticEventParameterId, System.Type>
        {
            { DiagnosticEventParameterId.EventCount, typeof(Factory) },
        };
        protected override Dictionary<DiagnosticEventParameterId, System.Type> ParameterFactories => activeSession;

        public LineTokenPartitionOptions() { }
    }

    internal sealed class ConnectionProviderPartitionOptions : PRIRORA.TempestDante.IODevice.Construction.DiagnosticEventsBuilder<PRIRORA.XLightBridge.Driver.DiagnosticEvent>
    {
        /// <summary>
        /// Each call returns a new event built from the given id and slot.
        /// </summary>
        protected override PRIRORA.XLightBridge.Driver.DiagnosticEvent BuildOne(PRIRORA.WelveZo.EventId eventId, PRIRORA.SolraLor.Domains.Slot slot)
        {
            return new PRIRORA.XLightBridge.Driver.DiagnosticEvent(eventId, slot);
        }

        public ConnectionProviderPartitionOptions() { }
    }

    internal abstract class MethodListPartitionOptions<TDeviceDriver> : PRIRORA.TempestDante.IODevice.Construction.DeviceDriverFactory
    {
        readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification activeSession;

        protected MethodListPartitionOptions(PRIRORA.TempestDante.IODevice.DanteDeviceClassification activeSession)
        {
            this.activeSession = activeSession;
        }

        public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification => activeSession;
        /// <summary>
        /// Subclasses pick the reported driver type through their type argument.
        /// </summary>
        public override System.Type DeviceType => typeof(TDeviceDriver);
    }
}
