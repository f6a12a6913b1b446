using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.MadiBridge.Driver
{
	/// <summary>
	/// One diagnostic event of the MADI bridge, carrying the parameters of DiagnosticEventParameterId.
	/// </summary>
	internal sealed class DiagnosticEvent : TempestDante.IODevice.DiagnosticEvent<DiagnosticEventParameterId>
	{
		public DiagnosticEvent(EventId eventId, Slot slot)
			: base(eventId, slot)
		{
		}

		protected override string ParameterNamePrefix
		{
			get { return "MadiBridge.DiagnosticEvent."; }
		}
	}
}
