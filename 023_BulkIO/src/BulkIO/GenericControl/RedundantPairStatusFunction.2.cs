using System;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl {
	/// <summary>
	/// Output-only assigner function that displays the redundancy status
	/// of a redundant MADI port pair on an LED.
	/// </summary>
	internal sealed class RedundantPairStatusFunction : OutputOnlyAssignerFunction {
		#region Private Fields

		private readonly RedundantMadiPortPairDriver _redundantMadiPort;

		#endregion

		#region Constructors

		/// <summary>
		/// Create an assigner function that displays the redundancy enabled state
		/// of the specified redundant MADI port pair driver.
		/// </summary>
		/// <param name="regularity">The regularity of this function.</param>
		/// <param name="index">Index of this function.</param>
		/// <param name="redundantMadiPort">The redundant MADI port pair driver.</param>
		/// <param name="prefix">Prefix for the function name, e.g. "Conference".</param>
		public RedundantPairStatusFunction(AssignerRegularity regularity, int index, RedundantMadiPortPairDriver redundantMadiPort,
			string prefix = "")
			: base(prefix + "CardRedundantPairStatus", regularity, index, redundantMadiPort.Index + 1, DisplayAs.Led,
				LedValueEventArgs.Off) {

			_redundantMadiPort = redundantMadiPort;
			// Subscribes before the first send so later status changes keep the LED current; the
			// handler is never removed, so the driver holds this function.
			_redundantMadiPort.StatusChanged += HandleRedundancyStatus;

			// Sends the current state at once so the LED does not stay at the Off default until
			// the first change.
			SendValue();
		}

		private void HandleRedundancyStatus(object sender, EventArgs e) {
			SendValue();
		}

		private void SendValue() {
			// LED is On only while redundancy is active, Off otherwise.
			SendToDisplays(_redundantMadiPort.RedundancyIsActive ? (ValueEventArgs)LedValueEventArgs.On : LedValueEventArgs.Off);
		}
		#endregion
	}

}
