/*
 * Builds the diagnostic events for the first ZenleLin model. BuildOne makes a DiagnosticEvent from
 * the event id and slot it receives, using the ParameterRangeBuilder from the resources given at
 * construction.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.ZenleLin.Driver;
    using PRIRORA.WelveZo;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class ZenleLinDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDiagnosticEventsBuilder(ResourceImporter resources)
            : base(resources)
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot, this.Resources.ParameterRangeBuilder);
        }
    }
}
