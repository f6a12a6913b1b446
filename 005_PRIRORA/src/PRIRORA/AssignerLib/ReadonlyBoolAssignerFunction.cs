/*
 * Display-only boolean function: input is marked invalid, and SendValue sends a bool state to
 * displays.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    public class ReadonlyBoolAssignerFunction : DisableableAssignerFunction {
        public ReadonlyBoolAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, BoolValueEventArgs initialValue, string[] legends = null) : base(name, regularity, regular, index, DisplayAs.DisplayAsBool, initialValue, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green) {
            if (legends != null) {
                AddLegends(legends);
            }
        }
        protected internal override void Input(ValueEventArgs e) {
            // Input validity is set to invalid in the constructor, so any call here fails an
            // assertion.
            PriroraAssert.Assert(false, $"{nameof(ReadonlyBoolAssignerFunction)} received unexpected input.");
        }
        public void SendValue(bool state) {
            // Picks the static True or False value rather than building a new one.
            SendToDisplays(state ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }
    }
}
