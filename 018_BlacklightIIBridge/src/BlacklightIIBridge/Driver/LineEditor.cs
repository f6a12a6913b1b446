/*
 * Builds the diagnostic events the driver reports, one per event id and slot.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.Driver
{
    sealed class LineEditor : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <summary>
        /// Makes a new event for each id and slot pair passed in.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) => new DiagnosticEvent(eventId, slot);
    }
}
