/*
 * Supplies two driver building blocks: a diagnostic event builder that turns an event id and slot
 * into a DiagnosticEvent, and a generic driver factory base that reports a fixed classification
 * and TDevice as its device type.
 */
using System;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace BlacklightIIBridge.Driver
{
    internal sealed class DiagnosticEventBuilder : DiagnosticEventsBuilder<DiagnosticEvent> {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) {
            return new DiagnosticEvent(eventId, slot);
        }
    }

    internal abstract class DanteDeviceDriverFactory<TDevice> : DeviceDriverFactory {
        private readonly DanteDeviceClassification deviceClassification;

        /// <summary>
        /// The classification is fixed here and returned unchanged by DeviceClassification.
        /// </summary>
        protected DanteDeviceDriverFactory(DanteDeviceClassification deviceClassification) {
            this.deviceClassification = deviceClassification;
        }

        public override DanteDeviceClassification DeviceClassification => deviceClassification;
        /// <summary>
        /// Derived factories choose their device type by closing TDevice instead of overriding this
        /// property.
        /// </summary>
        public override Type DeviceType => typeof(TDevice);
    }
}
