/*
 * Builds diagnostic events for the DiagnosticEventsBuilder base, one per call.
 */
using PRIRORA.BlacklightIIBridge.Driver.Emulation;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Composition;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

using PRIRORA.BlacklightIIBridge.Driver;

using PRIRORA.Utils.Basics;

namespace BlacklightIIBridge.Driver
{
	internal sealed class StubLayout : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		/// <summary>
		/// Turns one event id and slot pair into a DiagnosticEvent holding both values.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
