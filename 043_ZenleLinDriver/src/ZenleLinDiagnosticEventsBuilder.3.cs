/*
 * Supplies the device's diagnostic events builder. BuildOne, which the DiagnosticEventsBuilder
 * base calls, wraps an event id and a slot in a new DiagnosticEvent and adds no other logic.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.ZenleLin.Driver;

namespace ZenleLin.Driver
{
    internal sealed class ZenleLinDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDiagnosticEventsBuilder()
        {
        }

        #region EventsBuilder
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
        #endregion
    }
}
