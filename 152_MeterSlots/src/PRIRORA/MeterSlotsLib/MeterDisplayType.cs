/*
 * Lists meter display kinds with explicit numbers 0 to 23, so each number stays fixed if members
 * move or new ones are added; signal, compressor, loudness, peak, gain-reduction and expander
 * variants appear.
 */
namespace PRIRORA.MeterSlotsLib
{
    public enum MeterDisplayType
    {
        SignalSmall = 0,
        SignalLarge = 1,
        SignalOverview = 2,
        SignalOverloadable = 3,
        CompressorSmall = 4,
        CompressorLarge = 5,
        BiDirectional = 6,
        Fenledex = 7,
        FenledexFs = 8,
        AutoGain = 9,
        PhaseScopeSignal = 10,
        BroadcastSignal = 11,
        BlitsProgressBar = 12,
        PathAutoMix = 13,
        CompressorSmallRangeWithBroadcastSignalResolution = 14,
        LoudnessPlus9 = 15,
        LoudnessPlus18 = 16,
        TruePeak = 17,
        BbcPpm = 18,
        BusComp = 19,
        GenericGainReductionNeedle = 20,
        PrimarySourceExpanderLevel = 21,
        PrimarySourceExpanderDuckLevel = 22,
        PrimarySourceExpanderGainReduction = 23
    }
}
