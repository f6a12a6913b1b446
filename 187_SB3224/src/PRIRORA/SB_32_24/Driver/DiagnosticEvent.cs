/*
 * A sealed diagnostic event for one slot and event code, keyed by DiagnosticEventParameterId,
 * which adds nothing to the base event except its "SB_32_24.DiagnosticEvent." parameter name
 * prefix.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using DiagnosticEventBase = PRIRORA.TempestDante.IODevice.DiagnosticEvent<PRIRORA.SB_32_24.DiagnosticEventParameterId>;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    public sealed class DiagnosticEvent : DiagnosticEventBase
    {

        internal DiagnosticEvent(EventId code, Slot slot)
            : base(code, slot)
        {
        }

        protected override string ParameterNamePrefix
        {
            get { return "SB_32_24.DiagnosticEvent."; }
        }
    }
}
