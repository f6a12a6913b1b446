namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Mix, ModRate, ModDepth and Width each appear twice, presumably to cover a control and
        /// its display bound to the same network parameter. Voice count uses one entry per button:
        /// two, four, six and eight.
        /// </summary>
        private static FunctionGroup FxChorusVocalFunctionGroup(FunctionGroupSpecifier specifier) =>
            new EffectFunctionGroup(specifier.ToFunctionGroupId("FxChorusVocalFunctions"), EffectsRackType.ChorusVocal)
                .AddFunction("ChorusVocalMix", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalMix", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalModRate", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalModRate", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalModDepth", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalModDepth", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalWidth", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalWidth", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalVoicesTwo", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalVoicesFour", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalVoicesSix", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("ChorusVocalVoicesEight", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network);

    }
}
