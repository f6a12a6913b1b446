/*
 * Builds the driver's diagnostic events, turning each event id and slot into a DiagnosticEvent
 * that uses the parameter range builder from the resources given to the base class.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class SB_32_24DiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public SB_32_24DiagnosticEventsBuilder(ResourceImporter resources)
            : base(resources)
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
        }
    }
}
