/*
 * Turns event ids and slots into stage box diagnostic events, giving each one the parameter range
 * builder from the resources passed to the base builder.
 */
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Builds stage box specific diagnostic events from network descriptions.
	/// </summary>
	internal sealed class QueueStack : DiagnosticEventsBuilder<DiagnosticEvent>
	{
		public QueueStack(ResourceImporter resources)
			: base(resources)
		{
		}

		protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) => new DiagnosticEvent(eventId, slot, Resources.ParameterRangeBuilder);
	}
}
