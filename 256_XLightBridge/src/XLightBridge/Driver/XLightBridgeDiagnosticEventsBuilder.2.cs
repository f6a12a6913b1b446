/*
 * Specializes DiagnosticEventsBuilder for DiagnosticEvent by supplying BuildOne, which wraps the
 * given event ID and slot in a DiagnosticEvent.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
    internal sealed class XLightBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public XLightBridgeDiagnosticEventsBuilder()
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            // Creates a new object on every call, passing both arguments through unchanged.
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
