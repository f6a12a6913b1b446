/*
 * Turns each event id and slot pair that the base builder supplies into a plain DiagnosticEvent,
 * with no per-event variation.
 */
namespace SB_16_12.Driver
{
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_16_12.Driver;
    using PRIRORA.WelveZo;

    internal sealed class DeviceDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public DeviceDiagnosticEventsBuilder()
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
