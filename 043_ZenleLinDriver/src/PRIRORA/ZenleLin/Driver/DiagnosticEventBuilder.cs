/*
 * Supplies the per-event step of DiagnosticEventsBuilder: BuildOne wraps an event id and its slot
 * in a new DiagnosticEvent.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver;

internal sealed class DiagnosticEventBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
{
	public DiagnosticEventBuilder()
	{
	}

	/// <summary>
	/// Builds a new event object on every call.
	/// </summary>
	protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
	{
		return new DiagnosticEvent(eventId, slot);
	}
}
