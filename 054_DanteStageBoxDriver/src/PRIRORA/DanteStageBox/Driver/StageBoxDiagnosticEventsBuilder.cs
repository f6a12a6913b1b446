/*
 * Creates one DiagnosticEvent from each event id and slot handed to BuildOne, giving the stagebox
 * its diagnostic events.
 */
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Builder for Diagnostic event
    /// </summary>
    internal sealed class StageBoxDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
