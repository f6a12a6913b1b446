/*
 * Builds the ZenleLin diagnostic events: the base calls BuildOne with an event id and slot, and
 * each event gets the parameter range builder from the imported resources.
 */
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    sealed class ZenleLinDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDiagnosticEventsBuilder(ResourceImporter resources) : base(resources)
        {
        }

        override protected DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
        }
    }
}
