/*
 * Device-specific diagnostic event that passes its id and slot to the base and gives its
 * parameters a distinct name prefix.
 */
namespace PRIRORA.XLightBridge.Driver
{
    using PRIRORA.WelveZo;
    using SolraLor.Domains;

    public sealed class DiagnosticEvent :
        TempestDante.IODevice.DiagnosticEvent
    {
        internal DiagnosticEvent(EventId eventId, Slot slot) : base(eventId, slot)
        {
        }

        protected override string ParameterNamePrefix => "XLightBridge.DiagnosticEvent.";
    }
}
