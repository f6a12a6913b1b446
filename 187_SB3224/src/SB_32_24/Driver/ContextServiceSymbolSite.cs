using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Provides a builder for the DiagnosticEvent objects.
	/// </summary>
	internal sealed class ContextServiceSymbolSite : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		/// <summary>
		/// Each event is built from its id and the slot it belongs to.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{ return new DiagnosticEvent(eventId, slot); }
	}
}
