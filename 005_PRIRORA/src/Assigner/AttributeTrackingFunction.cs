using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// Used to keep track of attribute function use in the network.
    /// </summary>
    internal class AttributeTrackingFunction : AssignerFunction {
        /// <summary>
        /// Uses the no-function id, so this function only stands in for tracking attribute use.
        /// </summary>
        internal AttributeTrackingFunction()
                                                        : base(CommonFunctionIds.NoFunctionId, DisplayAs.Legend, null, InputValidity.Required, OutputValidity.Required, DisplayUnits.Standard, LedColourType.Green, true) {
        }

        /// <summary>
        /// Input is deliberately ignored; this function only records use and never acts on values.
        /// </summary>
        protected internal override void Input(ValueEventArgs e) {
            //ignore these
        }

        protected override void CollatePrepareData() {
            base.CollatePrepareData();
            // Must follow the base collation so the touch state it resets is the prepared data
            // just built.
            ResetTouch(PrepareData);
        }
    }
}
