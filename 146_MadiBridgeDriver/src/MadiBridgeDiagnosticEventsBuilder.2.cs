/*
 * Builds the MADI bridge's diagnostic events, creating one plain DiagnosticEvent for each event id
 * and slot the base builder supplies.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice.Construction;


namespace MadiBridge.Driver
{
    internal sealed class MadiBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
