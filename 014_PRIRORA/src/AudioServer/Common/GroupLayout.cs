/*
 * Assigner that does nothing: it has no display, a single empty legend, no target function and
 * NoChange regularity.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common {
    internal class GroupLayout : GenericAssignerFunction {
        public GroupLayout(string name)
            : base(name, AssignerRegularity.NoChange, 0, 0, DisplayAs.None, new string[] { string.Empty }, null, DisplayUnits.Unitless) {
        }

        /// <summary>
        /// Raw input is discarded without any processing.
        /// </summary>
        protected override void Input(ValueEventArgs rawVal) {
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
                                                        out bool ignoreAction) {
            // Every action is ignored and returns null, so this assigner never changes a value.
            ignoreAction = true;
            return null;
        }

        protected override void UpdateDisplay(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal) {
        }
    }
}
