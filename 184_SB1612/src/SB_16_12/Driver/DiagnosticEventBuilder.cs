/*
 * Creates one DiagnosticEvent for each event id and slot the DiagnosticEventsBuilder base asks
 * for, passing both values unchanged to its constructor.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_16_12.Driver
{
    internal sealed class DiagnosticEventBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
