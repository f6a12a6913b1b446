/*
 * Builds the driver's diagnostic events: BuildOne wraps each event id and slot it is given in a
 * new DiagnosticEvent.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.WelveZo;

namespace MadiBridge.Driver
{
	sealed class MadiBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
  {
    public MadiBridgeDiagnosticEventsBuilder()
    {
    }

    protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot);
		}

	}
}
