/*
 * Supplies DiagnosticEventsBuilder with its per-event factory. Each event id, together with its
 * slot, becomes a plain DiagnosticEvent.
 */
using JetBrains.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Builds a diagnostic event for each device event source.
    /// </summary>
    internal sealed class StageBoxDiagnosticEventsBuilder
        : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            // No state is kept, so each call makes a fresh event.
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
