namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder {
        /// <summary>
        /// Order mirrors FxDeEsserControlGroup entry for entry. Thresh, Ratio and FiltFreq each
        /// appear twice because the control list pairs each of them with a Display control, and
        /// both bind the same network parameter. The Broad/Split and BP/HP entries are separate
        /// functions, one per button.
        /// </summary>
        private static FunctionGroup FxDeEsserFunctionGroup(FunctionGroupSpecifier specifier) =>
            new EffectFunctionGroup(specifier.ToFunctionGroupId("FxDeEsserFunctions"), EffectsRackType.DeEsser)
                .AddFunction("DeEsserCompModeBroadBand", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserCompModeBandSplit", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserThresh", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserThresh", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserRatio", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserRatio", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserFilterTypeBandPass", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserFilterTypeHighPass", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserMomentaryScListen", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserUseExternalKey", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserFiltFreq", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserFiltFreq", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("DeEsserMeter", AssignerRegularity.Effects, 0, 0, AssignerFunctionLocation.Network);

    }
}
