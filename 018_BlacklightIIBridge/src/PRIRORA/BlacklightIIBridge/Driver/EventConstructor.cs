/*
 * Lets the diagnostic events builder base create each event by building a DiagnosticEvent from the
 * event id and slot passed to BuildOne.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    sealed class EventConstructor : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
            => new DiagnosticEvent(eventId, slot);
    }
}
