/*
 * Builds the de-esser function group for the DeEsser rack type. Every entry is per rack object,
 * index 0, on the audio server. Its thirteen entries line up one-for-one, in order, with
 * FxDeEsserControlGroup.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder {
        /// <summary>
        /// Threshold, ratio and filter frequency each take two consecutive entries, matching a
        /// control and its display. For example, Threshold and ThresholdDisplay sit opposite the
        /// two DeEsserThresh entries. The mode, filter-type, listen, external-key and meter
        /// functions take one entry each, opposite their single button or meter.
        /// </summary>
        private static FunctionGroup FxDeEsserFunctionGroup(FunctionGroupSpecifier specifier) =>
            new EffectFunctionGroup(specifier.ToFunctionGroupId("FxDeEsserFunctions"), EffectsRackType.DeEsser)
                .AddFunction("DeEsserCompModeBroadBand", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserCompModeBandSplit", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserRatio", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserRatio", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserFilterTypeBandPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserFilterTypeHighPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserMomentaryScListen", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserUseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserFiltFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserFiltFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeEsserMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

    }
}
