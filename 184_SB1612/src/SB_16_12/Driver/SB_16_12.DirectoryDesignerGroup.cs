using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Builds the diagnostic events of the device.
	/// </summary>
	internal sealed class DeviceDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		/// <summary>Constructor.</summary>
		public DeviceDiagnosticEventsBuilder() {}
		
		/// <summary>
		/// Builds a single diagnostic event.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			// Each call yields a new event bound to the given event ID and slot; the builder
			// shares no state between events, so calling it repeatedly is harmless.
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
