/*
 * An integer-valued function, starting at 0, that only sends values. Input discards every value,
 * and SetHighlighted pushes the given integer to its displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib {
    /// <summary>
    /// This assigner function sends a highlight value to its displays.
    /// </summary>
    public class HighlightedFunction : AssignerFunction {
        public HighlightedFunction(string name, int regular, AssignerRegularity regularity, int index)
            : base (name, regularity, regular, index, DisplayAs.DisplayAsInt, new IntValueEventArgs(0),
            InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Yellow, true)  {
        }

        /// <summary>
        /// Incoming values are dropped because the function is output-only.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
        }

        public void SetHighlighted(int value) {
            SendToDisplays(new IntValueEventArgs(value));
        }
    }
}
