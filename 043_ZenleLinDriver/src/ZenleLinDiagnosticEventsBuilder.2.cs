/*
 * Supplies the per-event factory for the generic DiagnosticEventsBuilder: BuildOne turns an event
 * id and a slot into a plain DiagnosticEvent.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.WelveZo;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class ZenleLinDiagnosticEventsBuilder
        : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDiagnosticEventsBuilder()
        {
        }

        /// <summary>
        /// Returns a new event on every call.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
