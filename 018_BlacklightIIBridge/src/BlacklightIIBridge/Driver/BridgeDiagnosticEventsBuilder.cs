/*
 * Plugs the bridge event type into DiagnosticEventsBuilder: BuildOne turns each event id and slot
 * pair into a new bridge DiagnosticEvent.
 */
namespace BlacklightIIBridge.Driver {
	using PRIRORA.BlacklightIIBridge.Driver;
	using PRIRORA.WelveZo;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.TempestDante.IODevice.Construction;

	internal sealed class BridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent> {
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) {
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
