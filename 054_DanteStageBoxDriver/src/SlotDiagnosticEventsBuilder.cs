/*
 * Builds one diagnostic event per call by passing the event id and slot straight to the event's
 * constructor, with no checks of its own.
 */
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
	internal sealed class SlotDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		#region DiagnosticEventsBuilder<DiagnosticEvent> implementation

		protected override DiagnosticEvent BuildOne( EventId eventId, Slot slot )
		{
			return new DiagnosticEvent(eventId, slot);
		}

		#endregion
	}
}
