/*
 * Creates a DiagnosticEvent from the event id and slot for each event that the base
 * DiagnosticEventsBuilder asks for.
 */
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;

using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;

namespace SB_16_12.Driver
{
    internal sealed class DeviceDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        #region Methods

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }

        #endregion
    }
}
