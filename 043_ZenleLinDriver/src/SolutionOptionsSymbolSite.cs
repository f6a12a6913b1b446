/*
 * Builds the diagnostic events for ActionTableSymbolSite.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal sealed class SolutionOptionsSymbolSite : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public SolutionOptionsSymbolSite()
        {
        }

        /// <summary>
        /// Returns a new event for each id and slot, with no caching or extra state.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
