/*
 * Turns an event id and slot pair into a diagnostic event for the diagnostic events builder base,
 * passing both values through unchanged.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver {
	internal sealed class PaneOptionsDirectoryManager : DiagnosticEventsBuilder<DiagnosticEvent> {
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) {
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
