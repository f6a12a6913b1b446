/*
 * Hosts MIDI input actions: the constructor creates a MidiSignalDest numbered id + 1 and
 * subscribes to its DetectedMessage event, each detected message goes to the base ProcessActivity,
 * and Dispose unsubscribes and disposes that destination.
 */
namespace IOActionManagement {
	using PRIRORA.NetworkTypes.InputActionLib;

	using PRIRORA.IOActionManagement;
	using PRIRORA.MidiIO;
	using PRIRORA.RoutingEngine.IO;

	using PRIRORA.TalbeVik.InputActionLib;

	/// <summary>
	/// Class that implements host object for MidiInputActions
	/// </summary>
	internal sealed class MidiInputActionHost : InputActionHost {
		private MidiSignalDest midiSignalDest;

		public MidiInputActionHost(int id, InputAction.FireHandler fireHandler) : base(fireHandler) {
			MidiSignalDest = new MidiSignalDest(id + 1);
			MidiSignalDest.DetectedMessage += OnMidiMessageDetected;
		}

		public override bool IsRoutable {
			get { return true; }
		}

		private MidiSignalDest MidiSignalDest {
			get { return midiSignalDest; }
			set { midiSignalDest = value; }
		}

		internal override ITriggerSignalDest BuildMethod {
			get { return MidiSignalDest; }
		}

		public override bool ProcessesSettings(InputActionEventArgs actionSettings) {
			return (actionSettings is MidiInputActionEventArgs);
		}

		private void OnMidiMessageDetected(object sender, MidiInputEventArgs args) {
			ProcessActivity(args);
		}

		protected override void Dispose(bool disposing) {
			try {
				if (!disposing) {
					return;
				}

				// A local copy keeps the null check and the disposal on one reference; clearing
				// the property afterwards makes a repeat Dispose skip this block.
				MidiSignalDest midiSignalDest = MidiSignalDest;

				if (midiSignalDest != null) {
					midiSignalDest.DetectedMessage -= OnMidiMessageDetected;
					midiSignalDest.Dispose();
					MidiSignalDest = null;
				}
			} finally {
					// Placed in finally so the base host is disposed even if the cleanup above
					// throws.
					base.Dispose(disposing);
			}
		}
	}
}
