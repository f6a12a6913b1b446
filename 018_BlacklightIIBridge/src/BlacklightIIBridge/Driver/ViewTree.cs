/*
 * Diagnostic-events builder that passes its importer to the base and creates DiagnosticEvent
 * instances.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace BlacklightIIBridge.Driver {
	internal sealed class ViewTree :
		DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public ViewTree(ResourceImporter previousKeywords) :
			base(previousKeywords) {}

		/// <summary>
		/// Each call pairs the event id and slot with the ParameterRangeBuilder from Resources.
		/// </summary>
		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) {
			return new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
		}
	}
}
