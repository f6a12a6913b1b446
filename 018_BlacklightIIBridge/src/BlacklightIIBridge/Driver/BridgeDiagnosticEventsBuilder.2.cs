/*
 * Builds the bridge's diagnostic events for the base builder by wrapping each event id and slot in
 * a plain DiagnosticEvent.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace BlacklightIIBridge.Driver
{
    internal sealed class BridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public BridgeDiagnosticEventsBuilder()
        {
        }

        /// <summary>
        /// Adds nothing beyond the id and slot passed in.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) => new DiagnosticEvent(eventId, slot);
    }
}
