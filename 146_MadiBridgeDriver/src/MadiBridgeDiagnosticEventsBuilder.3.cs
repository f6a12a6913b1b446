/*
 * Builds the MADI Bridge's diagnostic events by wrapping each event id and slot passed to BuildOne
 * in a plain DiagnosticEvent.
 */
using PRIRORA.WelveZo;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

// ReSharper disable once CheckNamespace

namespace MadiBridge.Driver
{
    /// <summary>
    /// MadiBridgeDiagnosticEventsBuilder
    /// </summary>
    internal sealed class MadiBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public MadiBridgeDiagnosticEventsBuilder()
        {
        }

        /// <summary>
        /// Creates a new event object on each call and adds no per-device state.
        /// </summary>
        protected override DiagnosticEvent BuildOne( EventId eventId, Slot slot )
        {
            return new DiagnosticEvent( eventId, slot );
        }
    }
}
