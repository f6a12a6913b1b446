/*
 * Assembles the de-noiser control group in three runs: the threshold and its display, then six
 * gain controls each followed by its display, then the band-range and attack/release selectors.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        private static ControlGroup FxDeNoiserControlGroup(ControlGroupSpecifier specifier) {
            var controlGroup = new ControlGroup(specifier.ToControlGroupId("FxDeNoiser"))
                .AddControl("FxDeNoiser.Threshold")
                .AddControl("FxDeNoiser.ThresholdDisplay");

            // Gain numbers run 1 to 6 in these names, while FxDeNoiserFunctionGroup indexes the
            // same gains 0 to 5. So FxDeNoiser.Gain3 sits opposite DeNoiserGain index 2.
            for (var i = 1; i <= 6; i++) {
                controlGroup.AddControl("FxDeNoiser.Gain" + i)
                    .AddControl("FxDeNoiser.Gain" + i + "Display");
            }
            controlGroup.AddControl("FxDeNoiser.RangeLow")
                .AddControl("FxDeNoiser.RangeLowMid")
                .AddControl("FxDeNoiser.RangeMid")
                .AddControl("FxDeNoiser.RangeMidHigh")
                .AddControl("FxDeNoiser.RangeHigh")
                .AddControl("FxDeNoiser.RangeFull")
                .AddControl("FxDeNoiser.FastAttack")
                .AddControl("FxDeNoiser.SlowAttack")
                .AddControl("FxDeNoiser.FastRelease")
                .AddControl("FxDeNoiser.SlowRelease");
            return controlGroup;

        }
    }
}
