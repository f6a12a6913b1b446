/*
 * Builds the DrawEQ control group: ten fixed controls for DSP usage, three group selectors, the
 * graph and the output gain, then five controls for each of 32 bands, 170 in all.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        private static ControlGroup FxDrawEqControlGroup(ControlGroupSpecifier specifier) {
            // The prefix is kept in a local so that the group ID and every control name share it.
            var guiId = "FxDrawEQ";
            var controlGroup = new ControlGroup(specifier.ToControlGroupId(guiId))
                .AddControl(guiId + ".DspUsageBar")
                .AddControl(guiId + ".DspUsageLabel")
                .AddControl(guiId + ".Group1Select")
                .AddControl(guiId + ".Group2Select")
                .AddControl(guiId + ".Group3Select")
                .AddControl(guiId + ".Graph")
                .AddControl(guiId + ".GainFader")
                .AddControl(guiId + ".GainFaderDisplay")
                .AddControl(guiId + ".SelectGainFader")
                .AddControl(guiId + ".GainLabel");

            // Bands are numbered 1 to 32 in control names, so band 1 yields FxDrawEQ.EQGainFader1
            // through FxDrawEQ.BandIsNode1. FxDrawEqFunctionGroup adds the matching band entries
            // with indexes 0 to 31.
            for (var i = 1; i <= 32; i++) {
                controlGroup.AddControl(guiId + ".EQGainFader" + i)
                        .AddControl(guiId + ".EQGainLabel" + i)
                        .AddControl(guiId + ".EQFrequencyLabel" + i)
                        .AddControl(guiId + ".SelectEQGainFader" + i)
                        .AddControl(guiId + ".BandIsNode" + i);
            }
            return controlGroup;
        }
    }
}
