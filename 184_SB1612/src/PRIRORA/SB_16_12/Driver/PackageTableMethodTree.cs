/*
 * Builds each diagnostic event from its event id and slot, for the driver's diagnostic events
 * builder.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using PRIRORA.WelveZo;

    using SolraLor.Domains;

    using TempestDante.IODevice.Construction;

    internal sealed class PackageTableMethodTree : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
