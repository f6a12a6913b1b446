/*
 * Lists the de-esser controls for the small screen. Each control ID starts with the FxDeEsser
 * prefix, and the group ID is derived from the specifier.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder {
        /// <summary>
        /// The thirteen controls run in the same order as the thirteen entries of
        /// FxDeEsserFunctionGroup. Adding, removing or moving a control here needs the same change
        /// there to keep the two lists in step.
        /// </summary>
        private static ControlGroup FxDeEsserControlGroup(ControlGroupSpecifier specifier) =>
            new ControlGroup(specifier.ToControlGroupId("FxDeEsser"))
                .AddControl("FxDeEsser.Broad")
                .AddControl("FxDeEsser.Split")
                .AddControl("FxDeEsser.Threshold")
                .AddControl("FxDeEsser.ThresholdDisplay")
                .AddControl("FxDeEsser.Ratio")
                .AddControl("FxDeEsser.RatioDisplay")
                .AddControl("FxDeEsser.BP")
                .AddControl("FxDeEsser.HP")
                .AddControl("FxDeEsser.SideChainSoloButton")
                .AddControl("FxDeEsser.UseExternalKeyButton")
                .AddControl("FxDeEsser.Freq")
                .AddControl("FxDeEsser.FreqDisplay")
                .AddControl("FxDeEsser.AttenuationMeter");
    }
}
