/*
 * Assigner function with no function id, nothing to display, no initial value, and both input and
 * output marked invalid; any input is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    class PartitionEventArgs : AssignerFunction {
        internal PartitionEventArgs() : base(CommonFunctionIds.NoFunctionId, DisplayAs.DisplayAsNothing, null, InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true) { }
        protected internal override void Input(ValueEventArgs e) { }
        protected override void CollatePrepareData() {
            base.CollatePrepareData();
            // Runs after base collation so that it acts on the finished prepare data.
            AssignerFunction.ResetTouch(PrepareData);
        }
    }
}
