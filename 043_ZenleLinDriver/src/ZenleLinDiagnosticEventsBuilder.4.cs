using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    /// <summary>
    /// Gives each event id and slot pair a plain DiagnosticEvent, with no variant-specific data.
    /// </summary>
    internal sealed class ZenleLinDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDiagnosticEventsBuilder()
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
