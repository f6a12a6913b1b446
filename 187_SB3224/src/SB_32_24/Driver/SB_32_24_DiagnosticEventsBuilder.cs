/*
 * Creates one DiagnosticEvent per event id and slot; the abstract SB 32.24 B driver returns it as
 * its diagnostic events builder.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	sealed class SB_32_24_DiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
