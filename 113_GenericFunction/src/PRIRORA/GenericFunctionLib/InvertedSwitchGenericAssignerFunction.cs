/*
 * A switch assigner for inputs whose On/Off sense is reversed, built on
 * SwitchGenericAssignerFunction. The constructor passes the default LED values to SetLedStates
 * with the off value first and the on value second. Both overrides map any switch value whose
 * SwitchValue is On or Off onto the shared SwitchValueEventArgs.On and .Off instances before
 * passing it on, so later comparisons against those instances hold. Other switch values and
 * non-switch input pass through unchanged.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib {
	public class InvertedSwitchGenericAssignerFunction : SwitchGenericAssignerFunction {

		#region Construction/Destruction

		public InvertedSwitchGenericAssignerFunction(FunctionId functionId, string[] legends, GenericFunction genFunc) : base(functionId, legends, genFunc) {
			// Runs after the base constructor has finished, with null as the third argument.
			SetLedStates(s_defaultOffLedValue, s_defaultOnLedValue, null);
		}

		public InvertedSwitchGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, GenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), legends, genFunc) {
		}

		#endregion

		#region Serialization


		#endregion

		#region Public Methods

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
			// if input event has On/Off where the meaning is reversed, convert to a proper On/Off
			ValueEventArgs filteredVal = linkedRawInputVal;
			// Example: a SwitchValueEventArgs whose SwitchValue is Off but which is not the shared
			// instance becomes SwitchValueEventArgs.Off; a non-switch value reaches the base
			// unchanged.
			if (linkedRawInputVal is SwitchValueEventArgs switchVal) {
				if (switchVal.SwitchValue == SwitchEventType.Off) {
					filteredVal = SwitchValueEventArgs.Off;
				} else if (switchVal.SwitchValue == SwitchEventType.On) {
					filteredVal = SwitchValueEventArgs.On;
				}
			}
			return base.AssignerAction(currentDisplayValue, currentUngroupedValue, filteredVal, out ignoreAction);
		} // AssignerAction

		protected override ValueEventArgs GetLinkedInputValue(ValueEventArgs inputFunctionPreviousDisplayValue, ValueEventArgs inputFunctionNewDisplayValue, ValueEventArgs inputFunctionNewUngroupedValue, ValueEventArgs rawInputValue) {
			// fix the rawInputValue if it has On/Off where the meaning is reversed
			ValueEventArgs filteredVal;
			// Input that is already one of the shared instances skips the base conversion
			// entirely.
			if ((rawInputValue is SwitchValueEventArgs switchVal) && ((switchVal == SwitchValueEventArgs.On) || (switchVal == SwitchValueEventArgs.Off))) {
				// it is genuine
				filteredVal = (switchVal == SwitchValueEventArgs.On) ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
			} else {
				// Any other input goes through the base conversion first, and its result is then
				// normalised the same way as in AssignerAction.
				filteredVal = base.GetLinkedInputValue(inputFunctionPreviousDisplayValue, inputFunctionNewDisplayValue, inputFunctionNewUngroupedValue, rawInputValue);
				if (filteredVal is SwitchValueEventArgs fixSwitchVal) {
					if (fixSwitchVal.SwitchValue == SwitchEventType.On) {
						filteredVal = SwitchValueEventArgs.On;
					} else if (fixSwitchVal.SwitchValue == SwitchEventType.Off) {
						filteredVal = SwitchValueEventArgs.Off;
					}
				}
			}

			return filteredVal;
		}

		#endregion

	}

}
