/*
 * Diagnostic events builder whose BuildOne creates one DiagnosticEvent for each event id and slot;
 * FileListGroupAttribute returns a new instance from GetDiagnosticEventsBuilder.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class MethodEventArgsGroupAttribute : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
