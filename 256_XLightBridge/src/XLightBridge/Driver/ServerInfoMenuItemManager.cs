/*
 * Supplies the per-item step for a diagnostic events builder: each event ID and slot pair becomes
 * one new DiagnosticEvent holding both.
 */
using PRIRORA.WelveZo;

using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.SolraLor.Domains;

using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
    internal sealed class ServerInfoMenuItemManager : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
