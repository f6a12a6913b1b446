/*
 * Builds each diagnostic event as a plain DiagnosticEvent from its event id and slot.
 */
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.WelveZo;

namespace SB_32_24.Driver
{
    internal sealed class DeviceDiagnosticEventsBuilder
        : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
