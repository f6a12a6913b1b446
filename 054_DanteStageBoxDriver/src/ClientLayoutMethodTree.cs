using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>A diagnostic events builder.</summary>
    internal sealed class ClientLayoutMethodTree : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <summary>Builds one.</summary>
        /// <param name="eventId">Identifier for the event.</param>
        /// <param name="slot">    The slot.</param>
        /// <returns>A DiagnosticEvent.</returns>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            // The event keeps both the event id and the slot it was raised on. Events with the
            // same id on different slots therefore stay distinct.
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
