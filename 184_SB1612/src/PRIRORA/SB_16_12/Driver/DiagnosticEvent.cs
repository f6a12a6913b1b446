using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SB_16_12.Driver
{
    /// <summary>
    /// Diagnostic event of the stage box, identified by event id and slot, counting the event's
    /// occurrences.
    /// </summary>
    public sealed class DiagnosticEvent : TempestDante.IODevice.DiagnosticEvent<DiagnosticEventParameterId>
    {
        internal DiagnosticEvent(EventId eventId, Slot slot)
            : base(eventId, slot)
        {
        }

        protected override string ParameterNamePrefix => "SB_16_12.DiagnosticEvent.";
    }
}
