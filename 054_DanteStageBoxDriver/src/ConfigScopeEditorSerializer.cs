/*
 * Builds diagnostic events for the base builder by wrapping each event id with its slot in a new
 * DiagnosticEvent.
 */
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class ConfigScopeEditorSerializer : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <summary>
        /// Creates a fresh object on every call, so no event instance is shared.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
