/*
 * Gives DiagnosticEventsBuilder its concrete step: each event id and slot handed to BuildOne
 * becomes a new DiagnosticEvent.
 */
using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;


namespace BlacklightIIBridge.Driver {
    internal sealed class DiagnosticEventBuilder : DiagnosticEventsBuilder<DiagnosticEvent> {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
