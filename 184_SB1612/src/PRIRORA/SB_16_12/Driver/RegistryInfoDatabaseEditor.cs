/*
 * Creates each DiagnosticEvent from the event id and slot that the DiagnosticEventsBuilder base
 * passes to BuildOne; ServerProviderDatabaseEditor returns this builder for diagnostic events.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class RegistryInfoDatabaseEditor : DiagnosticEventsBuilder<DiagnosticEvent> {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
