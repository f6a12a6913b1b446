/*
 * Registers a bootstrap component for MEF composition and supplies the pieces of a device driver.
 * Two tables map parameter ids to factory types, an event builder wraps an id and a slot in a
 * DiagnosticEvent, and an abstract driver factory reports a classification given by its subclass
 * and a device type taken from its type argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control.CoreParameters;
using PRIRORA.TempestDante.IODevice.Control.ValidationStates;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.XLightBridge;
using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
    /// <summary>
    /// The Export attribute lets MEF find this class when it collects IServerBootstrapComponent
    /// parts.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class FormOptionsDialogEditor : InitComponentImporter<IXLightBridgeInitComponent>, IServerBootstrapComponent
    {
        internal FormOptionsDialogEditor()
        {
            // Tracing runs once for each instance, at construction time.
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }




    internal class DeviceDictionaryDialogEditor : ParameterFactoryLookup
    <DeviceParameterId>
    {
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => outputID;
        /// <summary>
        /// The table is static, so every instance shares one table and returns the same object.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> outputID = new Dictionary<DeviceParameterId, Type>();
    }




    internal sealed class LineProviderDialogEditor : ParameterFactoryLookup
    <DiagnosticEventParameterId>
    {
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => outputID;
        /// <summary>
        /// Count is the only id with an entry; the value is a factory Type, not an instance.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> outputID = new Dictionary<DiagnosticEventParameterId, Type>()
        {
            { DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory) },
        };
    }

    internal sealed class ProcessStreamDialogEditor :
    DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <summary>
        /// Each event is built from only the given id and slot, with no other state.
        /// </summary>
        protected override DiagnosticEvent BuildOne(PRIRORA.WelveZo.EventId eventId, PRIRORA.SolraLor.Domains.Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }


    /// <summary>
    /// T0 is used only to report DeviceType, and each subclass fixes the classification through the
    /// constructor.
    /// </summary>
    internal abstract class TextFileCollectionDialogEditor<T0> : DeviceDriverFactory
    {
        protected TextFileCollectionDialogEditor(DanteDeviceClassification outputID)
        {
            this.outputID = outputID;
        }

        public override DanteDeviceClassification DeviceClassification => outputID;

        public override Type DeviceType => typeof(T0);

        private readonly DanteDeviceClassification outputID;
    }
}
