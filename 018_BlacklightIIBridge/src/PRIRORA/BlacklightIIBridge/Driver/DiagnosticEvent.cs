/*
 * Bridge variant of the TempestDante diagnostic event that changes only the parameter name prefix,
 * to "BlacklightIIBridge.DiagnosticEvent.".
 */
namespace PRIRORA.BlacklightIIBridge.Driver {
	using PRIRORA.WelveZo;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.TempestDante.IODevice;

	public sealed class DiagnosticEvent : TempestDante.IODevice.DiagnosticEvent {
		internal DiagnosticEvent(EventId eventId, Slot slot)
			: base(eventId, slot) {
		}

		protected override string ParameterNamePrefix {
			get {
				return "BlacklightIIBridge.DiagnosticEvent.";
			}
		}
	}
}
