using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Defines a builder for SB 32.24 device diagnostic events.
	/// </summary>
	internal sealed class SB_32_24_DiagnosticEventBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public SB_32_24_DiagnosticEventBuilder() { }

		/// <summary>
		/// One event object is built for each event ID and slot pair that the base builder
		/// supplies.
		/// </summary>
		protected override DiagnosticEvent BuildOne( EventId eventId, Slot slot )
		{
			return new DiagnosticEvent( eventId, slot );
		}
	}
}
