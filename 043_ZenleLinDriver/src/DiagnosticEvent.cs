using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// One diagnostic event of the ZenleLin, carrying the parameters of DiagnosticEventParameterId.
    /// </summary>
    internal sealed class DiagnosticEvent : TempestDante.IODevice.DiagnosticEvent<DiagnosticEventParameterId>
    {
        public DiagnosticEvent(EventId eventId, Slot slot)
            : base(eventId, slot)
        {
        }

        protected override string ParameterNamePrefix => "ZenleLin.DiagnosticEvent.";
    }
}
