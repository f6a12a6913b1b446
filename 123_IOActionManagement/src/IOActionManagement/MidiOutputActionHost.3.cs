namespace IOActionManagement {
	using System;

	using PRIRORA.NetworkTypes.OutputActionLib;

	using PRIRORA.IOActionManagement;
	using PRIRORA.MidiIO;
	using PRIRORA.RoutingEngine.IO;

	/// <summary>
	/// Class that implements host object for MidiOutputActions
	/// </summary>
	internal sealed class MidiOutputActionHost : OutputActionHost {
		/// <summary>
		/// Owned by this host and disposed with it.
		/// </summary>
		private MidiSelriFen midiSelriFen;

		public MidiOutputActionHost(int id) {
			// The source number is one more than the host id.
			MidiSelriFen = new MidiSelriFen(id + 1);
		}

		public override bool IsRoutable {
			get { return true; }
		}

		private MidiSelriFen MidiSelriFen {
			get { return midiSelriFen; }
			set { midiSelriFen = value; }
		}

		internal override ITriggerSelriFen EditTextFile {
			get { return MidiSelriFen; }
		}

		///<summary>
		/// Sends a midi message from the supplied action
		///</summary>
		///<param name="actionSettings">Midi event from the Action to be sent</param>
		protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings) {
			// A non-MIDI argument becomes null and is passed on as null; ProcessesSettings is
			// expected to have filtered the type first.
			MidiOutputActionEventArgs outputArgs = actionSettings as MidiOutputActionEventArgs;
			// Copied to a local so a concurrent Dispose setting the property to null cannot cause
			// a null call after the check.
			MidiSelriFen midiSignalsrc = MidiSelriFen;

			if (midiSignalsrc != null) {
				// ReSharper disable once PossibleNullReferenceException sanctioned by check
				midiSignalsrc.GenerateOutput(outputArgs);
			}
		}

		///<summary>
		///Determines if the supplied MidiOutputActionEventArgs can be used by this host object
		///</summary>
		///<param name="actionSettings">MidiOutputActionEventArgs object to test.</param>
		///<returns>Boolean value indicating if .NET type MidiOutputActionEventArgs of the supplied MidiOutputActionEventArgs</returns>
		public override bool ProcessesSettings(OutputActionEventArgs actionSettings) {
			//return true if this called with MidiOutputActionEventArgs object
			return (actionSettings is MidiOutputActionEventArgs);
		}

		/// <summary>
		/// Disposes of this object
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if (!disposing) {
					return;
				}

				MidiSelriFen midiSignalsrc = MidiSelriFen;

				if (midiSignalsrc != null) {
					midiSignalsrc.Dispose();
					// Cleared so later outputs are skipped instead of using a disposed source.
					MidiSelriFen = null;
				}
			} finally {
					base.Dispose(disposing);
			}
		}
	}
}
