/*
 * Builds each diagnostic event for an event id and slot, handing it the resources' parameter range
 * builder.
 */
using SB_32_24.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
	sealed class DeviceDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public DeviceDiagnosticEventsBuilder(ResourceImporter resources) : base(resources) { }

		/// <summary>
		/// Each call creates a new event.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) { return new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder); }
	}
}
