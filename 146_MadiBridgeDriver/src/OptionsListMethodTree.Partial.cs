/*
 * Builds diagnostic events for the driver: BuildOne wraps each event id and slot in a new
 * DiagnosticEvent, with no other setup.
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
