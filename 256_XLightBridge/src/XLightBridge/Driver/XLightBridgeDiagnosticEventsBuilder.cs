/*
 * Diagnostic events builder whose per-event step makes a plain DiagnosticEvent from the event id
 * and slot it receives.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Construction;
using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
	internal sealed class XLightBridgeDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public XLightBridgeDiagnosticEventsBuilder() : base()
		{
		}

		/// <summary>
		/// The id and slot are passed straight to the DiagnosticEvent constructor, with no checks
		/// here.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
		{
			return new DiagnosticEvent(eventId, slot);
		}
	}
}
