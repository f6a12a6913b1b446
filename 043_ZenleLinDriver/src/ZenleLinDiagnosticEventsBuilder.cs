/*
 * Supplies the base events builder with its per-event step, which turns each event id and slot
 * pair into a plain DiagnosticEvent carrying both unchanged.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    internal sealed class ZenleLinDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDiagnosticEventsBuilder()
            : base()
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, PRIRORA.SolraLor.Domains.Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
