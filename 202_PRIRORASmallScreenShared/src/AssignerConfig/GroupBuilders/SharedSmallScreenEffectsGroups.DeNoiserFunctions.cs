/*
 * Builds the de-noiser function group for the DeNoiser rack type in the same three runs as
 * FxDeNoiserControlGroup. The result is 24 entries that match its controls position by position.
 * Everything is per rack object on the audio server.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        private static FunctionGroup FxDeNoiserFunctionGroup(FunctionGroupSpecifier specifier) {
            // Threshold is added twice, opposite FxDeNoiser.Threshold and
            // FxDeNoiser.ThresholdDisplay.
            var functionGroup = new EffectFunctionGroup(specifier.ToFunctionGroupId("FxDeNoiserFunctions"), EffectsRackType.DeNoiser)
                .AddFunction("DeNoiserThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

            // Each pass adds the gain function twice with band index i, opposite a gain control
            // and its display. Because i runs 0 to 5, one below the control numbering, pass i = 0
            // lines up with FxDeNoiser.Gain1 and Gain1Display.
            for (int i = 0; i < 6; i++) {
                functionGroup.AddFunction("DeNoiserGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("DeNoiserGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
            }

            // These ten single entries follow the same order as the range, attack and release
            // controls. Reordering either list alone would shift every later entry out of line
            // with its control.
            functionGroup.AddFunction("DeNoiserRangeLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeLowMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeMidHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeFull", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserAttackFast", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserAttackSlow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserReleaseFast", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserReleaseSlow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

            return functionGroup;
        }
    }
}
