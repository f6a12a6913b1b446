/*
 * Makes each diagnostic event a plain DiagnosticEvent, built from the event id and slot that the
 * base builder supplies.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.WelveZo;
using PRIRORA.MadiBridge.Driver;

namespace PRIRORA.MadiBridge.Driver
{
	internal sealed class MadiBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
