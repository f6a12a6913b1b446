/*
 * Builds diagnostic events for the base builder: each call to BuildOne returns a new
 * DiagnosticEvent holding the given event id and slot.
 */
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal sealed class AddinDictionaryEditorSerializer : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public AddinDictionaryEditorSerializer() { }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
