namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Entries line up by position with FxDeNoiserControlGroup: threshold and its display, then
        /// six gain/display pairs, then ten mode buttons. The total is 24 in both lists.
        /// </summary>
        private static FunctionGroup FxDeNoiserFunctionGroup(FunctionGroupSpecifier specifier) {
            var functionGroup = new EffectFunctionGroup(specifier.ToFunctionGroupId("FxDeNoiserFunctions"), EffectsRackType.DeNoiser)
                .AddFunction("DeNoiserThreshold", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserThreshold", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network);

            // i is the zero-based band index passed to the network parameter. It runs to 5,
            // matching the control names Gain1 to Gain6. Both entries of a pair use the same index
            // because one is the fader and one is its display.
            for (int i = 0; i < 6; i++) {
                functionGroup.AddFunction("DeNoiserGain", AssignerRegularity.Effects, 0, i, AssignerFunctionLocation.Network)
                    .AddFunction("DeNoiserGain", AssignerRegularity.Effects, 0, i, AssignerFunctionLocation.Network);
            }

            functionGroup.AddFunction("DeNoiserRangeLow", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserRangeLowMid", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserRangeMid", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserRangeMidHigh", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserRangeHigh", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserRangeFull", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserAttackFast", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserAttackSlow", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserReleaseFast", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeNoiserReleaseSlow", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network);

            return functionGroup;
        }
    }
}
