/*
 * Hosts a three-in, three-out phase-scope block that owns the DSP process slot, a generic function
 * holding the selected legs, eight leg-select buttons and the graph function. A button press
 * reaches LegSelect, which stores a new selection. Storing it refreshes the button LEDs and writes
 * the newest and oldest selected legs to the DSP. Every access to the process slot is made under
 * the cancelList lock, and the slot is null until DisposeMenu allocates it and again after
 * SaveFunction frees it.
 */
using System.Diagnostics;
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DspUtils = PRIRORA.AudioServer.AudioUtilsLib.DspEngine;

namespace PRIRORA.AudioServer {
	class JellyfishPhaseScopeProcessingBlock : VectorAttribute {
		private const int NumLegSelectButtons = 8;
		private const string BlockName = "JellyfishPhaseScope";

		private readonly JellyfishGraphAssignerFunction graphFunction;
		private readonly JellyfishSelectionAssignerFunction[] legSelectFunctions;
		private readonly JellyfishPhaseScopeProcessingBlock_SelectedLegsGF selectedLegsFunction;

		public JellyfishPhaseScopeProcessingBlock(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength)
			: base(nameToken, reasonCount, syncObjectLength, BlockName) {

			// The selected-legs function must exist and the array must be filled before
			// UpdateLegSelectDisplays runs, since it reads both.
			legSelectFunctions = new JellyfishSelectionAssignerFunction[NumLegSelectButtons];
			StoreFunction(selectedLegsFunction = new JellyfishPhaseScopeProcessingBlock_SelectedLegsGF("JellyfishPhaseScopeSelectedLegs", nameToken, reasonCount, 0, this));
			for (int leg = 0; leg < NumLegSelectButtons; leg++) {
				JellyfishSelectionAssignerFunction legSelect = new JellyfishSelectionAssignerFunction("JellyfishPhaseScopeLegSelect", nameToken, reasonCount, leg, this);
				legSelectFunctions[leg] = legSelect;
				StoreAssignerFunction(legSelect, (LedColourType)3);
			}
			UpdateLegSelectDisplays();
			StoreAssignerFunction(graphFunction = new JellyfishGraphAssignerFunction("JellyfishPhaseScopeGraph", nameToken, reasonCount, 0, this, GroupingAwareFunction, 0, DisplayAs.DisplayAsGraph));
		}

		/// <summary>
		/// Views the inherited messageList as this block's DSP process; it yields null when nothing
		/// is allocated or messageList holds another type.
		/// </summary>
		public JellyfishPhaseScopeProcess JellyfishPhaseScopeProcessSlot {
			get { return messageList as JellyfishPhaseScopeProcess; }
			set { messageList = value; }
		}

		public override int NumInputs { get { return 3; } }

		public override int NumOutputs { get { return 3; } }

		protected override void DisposeMenu() {
			lock (cancelList) {
				// Takes a process instance from the shared phase-scope pool into the slot.
				JellyfishPhaseScopeProcessSlot = DspUtils.AddCommand.JellyfishPhaseScopes.Allocate();
			}
		}

		protected override void SaveFunction() {
			lock (cancelList) {
				if (JellyfishPhaseScopeProcessSlot != null) {
					DspUtils.AddCommand.JellyfishPhaseScopes.Free(JellyfishPhaseScopeProcessSlot);
				}
				JellyfishPhaseScopeProcessSlot = null;
			}
		}

		public void LegSelect(int leg) {
			JellyfishSelectedLegsValueEventArgs newValue = selectedLegsFunction.CurrentValue.ProcessSelection(leg);
			// The value is stored and the LEDs refreshed only when the selection actually changes,
			// so a press with no effect sends nothing.
			if (!newValue.Equals(selectedLegsFunction.CurrentValue)) {
				selectedLegsFunction.SetValue(newValue, false, default(FunctionNewValueOrigin));
				UpdateLegSelectDisplays();
			}
		}

		public void UpdateLegSelectDisplays() {
			JellyfishSelectedLegsValueEventArgs selectedLegs = selectedLegsFunction.CurrentValue;
			for (int leg = 0; leg < legSelectFunctions.Length; leg++) {
				legSelectFunctions[leg].SendToDisplays(selectedLegs.IsSelected(leg) ? LedValueEventArgs.On : LedValueEventArgs.Off);
			}
		}

		public void DoUpdateLegSelect() {
			lock (cancelList) {
				if (JellyfishPhaseScopeProcessSlot != null) {
					// Skipped while no process is allocated, in which case the legs reach the DSP
					// only on a later call.
					int newestLeg = selectedLegsFunction.CurrentValue.NewestSelectedLegNum;
					int oldestLeg = selectedLegsFunction.CurrentValue.OldestSelectedLegNum;
					JellyfishPhaseScopeProcessSlot.SetPhaseLegs(newestLeg, oldestLeg);
					TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdatePhaseLegs called for \"{0} {1}\". Written DSP vals {2} {3}", Regularity, Regular, newestLeg, oldestLeg);
				}
			}
		}
	}
}
