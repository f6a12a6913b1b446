/*
 * Specializes DiagnosticEventsBuilder so that every event it builds is a plain DiagnosticEvent
 * carrying the given event id and slot.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.XLightBridge.Driver;


// ReSharper disable once CheckNamespace
namespace XLightBridge.Driver
{
    internal sealed class NodeScopeLineContext : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        protected override DiagnosticEvent BuildOne( EventId eventId, Slot slot )
        {
            return new DiagnosticEvent( eventId, slot );
        }
    }
}
