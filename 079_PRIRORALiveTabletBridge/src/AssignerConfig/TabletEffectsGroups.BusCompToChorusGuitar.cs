/*
 * Builds the assigner groups for three tablet effects: a bus compressor, a band-split chorus and a
 * guitar chorus. The two chorus effects each get a pair of builders. One makes a control group
 * listing tablet control names under an instance name built from a caller's prefix. The other
 * makes an effect function group that registers named functions against that effect's rack type.
 * The bus compressor has only a function group here, and every builder is private and static,
 * keeps no state and returns a newly constructed group, so callers may invoke them in any order
 * and more than once.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Produces the bus compressor's function group. Its id comes from groupSpec combined with
        /// the fixed key "FxBusCompFunctions", and it is tied to EffectsRackType.BusComp so the
        /// functions apply to that rack type. Attack, release and ratio are registered as one
        /// function per named setting, for example BusCompAttackTenMs or BusCompRatioFour, rather
        /// than as a single function, so adding a new step means adding another named function to
        /// the chain.
        /// </summary>
        private static FunctionGroup BuildBusCompFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // Every AddFunction call in this chain passes AssignerRegularity.PerRackObject, 0, 0
            // and AssignerFunctionLocation.AudioServer, and only the function name varies. A new
            // entry should copy those trailing arguments to match the rest unless it is meant to
            // behave differently. The chain's final value is what the method returns as a
            // FunctionGroup.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxBusCompFunctions")
                                           , EffectsRackType.BusComp)
                
                .AddFunction("BusCompMomentaryScListen", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompUseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompMakeUp", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompMakeUp", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompAttackPointOneMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompAttackPointThreeMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompAttackOneMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompAttackThreeMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompAttackTenMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompAttackThirtyMs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompReleasePointOneSec", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompReleasePointThreeSec", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompReleasePointSixSec", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompReleaseOnePointTwoSec", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompReleaseAuto", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompRatioTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompRatioFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompRatioTwenty", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompScHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompScHpfFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("BusCompIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }
        
        /// <summary>
        /// Builds the band-split chorus control group for one tablet instance. The prefix is what
        /// keeps control names and the group id distinct between instances. Both are derived from
        /// the same prefixed instance name, so the id and the controls always share one prefix.
        /// </summary>
        private static ControlGroup BuildChorusBandsplitControlGroup(
            ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // For example, a prefix of "Left" gives "LeftFxChorusBandSplit", and the first control
            // below becomes "LeftFxChorusBandSplit.Mix". This single string feeds both the group
            // id and all sixteen control names, so changing it renames them together.
            string effectsInstanceName = tabletInstancePrefix + "FxChorusBandSplit";
            // Controls come in value and Display pairs: Mix, the low, mid and high ModRate and
            // ModDepth settings, and BandMix, giving sixteen names in all. Each name is the
            // instance name, a dot and the suffix. A new parameter would normally need both its
            // value name and its Display name added.
            return new ControlGroup(groupSpec.ToControlGroupId(effectsInstanceName))
                             .AddControl(effectsInstanceName + ".Mix")
                             .AddControl(effectsInstanceName + ".MixDisplay")
                             .AddControl(effectsInstanceName + ".ModRateLow")
                             .AddControl(effectsInstanceName + ".ModRateLowDisplay")
                             .AddControl(effectsInstanceName + ".ModDepthLow")
                             .AddControl(effectsInstanceName + ".ModDepthLowDisplay")
                             .AddControl(effectsInstanceName + ".ModRateMid")
                             .AddControl(effectsInstanceName + ".ModRateMidDisplay")
                             .AddControl(effectsInstanceName + ".ModDepthMid")
                             .AddControl(effectsInstanceName + ".ModDepthMidDisplay")
                             .AddControl(effectsInstanceName + ".ModRateHigh")
                             .AddControl(effectsInstanceName + ".ModRateHighDisplay")
                             .AddControl(effectsInstanceName + ".ModDepthHigh")
                             .AddControl(effectsInstanceName + ".ModDepthHighDisplay")
                             .AddControl(effectsInstanceName + ".BandMix")
                             .AddControl(effectsInstanceName + ".BandMixDisplay");
        }
        
        /// <summary>
        /// Builds the band-split chorus function group, tied to EffectsRackType.ChorusBandSplit.
        /// Unlike the control group it takes no tablet prefix, so its id comes only from groupSpec
        /// and the fixed key "FxChorusBandSplitFunctions". Its function names follow the control
        /// suffixes without Display, each with a "ChorusBandSplit" prefix, for example
        /// ChorusBandSplitModRateLow for the ModRateLow control.
        /// </summary>
        private static FunctionGroup BuildChorusBandsplitFunctionGroup(
            FunctionGroupSpecifier groupSpec)
        {
            // As with the bus compressor, every entry here passes PerRackObject, 0, 0 and
            // AudioServer, so the names are the only thing telling the functions apart.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxChorusBandSplitFunctions")
                                           , EffectsRackType.ChorusBandSplit)
                .AddFunction("ChorusBandSplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModRateLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModRateLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModDepthLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModDepthLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModRateMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModRateMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModDepthMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModDepthMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModRateHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModRateHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModDepthHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitModDepthHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitBandMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusBandSplitBandMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Builds the guitar chorus control group for one tablet instance, using the same prefix
        /// scheme as the band-split chorus. The result holds fifteen controls: seven value and
        /// Display pairs plus one button.
        /// </summary>
        private static ControlGroup BuildChorusGuitarControlGroup(
            ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // For example, a prefix of "Left" gives "LeftFxChorusGuitar", so the width controls
            // become "LeftFxChorusGuitar.Width" and "LeftFxChorusGuitar.WidthDisplay".
            string effectsInstanceName = tabletInstancePrefix + "FxChorusGuitar";
            // The pairs cover Mix, ModRate, ModDepth, Width and the low, mid and high Tone
            // settings. BassModeButton is added last and has no Display partner, so the control
            // count is odd.
            return new ControlGroup(groupSpec.ToControlGroupId(effectsInstanceName))
                                .AddControl(effectsInstanceName + ".Mix")
                                .AddControl(effectsInstanceName + ".MixDisplay")
                                .AddControl(effectsInstanceName + ".ModRate")
                                .AddControl(effectsInstanceName + ".ModRateDisplay")
                                .AddControl(effectsInstanceName + ".ModDepth")
                                .AddControl(effectsInstanceName + ".ModDepthDisplay")
                                .AddControl(effectsInstanceName + ".Width")
                                .AddControl(effectsInstanceName + ".WidthDisplay")
                                .AddControl(effectsInstanceName + ".ToneLow")
                                .AddControl(effectsInstanceName + ".ToneLowDisplay")
                                .AddControl(effectsInstanceName + ".ToneMid")
                                .AddControl(effectsInstanceName + ".ToneMidDisplay")
                                .AddControl(effectsInstanceName + ".ToneHigh")
                                .AddControl(effectsInstanceName + ".ToneHighDisplay")
                                .AddControl(effectsInstanceName + ".BassModeButton");
        }

        /// <summary>
        /// Builds the guitar chorus function group, tied to EffectsRackType.ChorusGuitar, with an
        /// id from groupSpec and the fixed key "FxChorusGuitarFunctions", independent of any tablet
        /// prefix. Function names mirror the control suffixes with a "ChorusGuitar" prefix. The
        /// chain ends with ChorusGuitarBassMode, which corresponds by name to the BassModeButton
        /// control.
        /// </summary>
        private static FunctionGroup BuildChorusGuitarFunctionGroup(
            FunctionGroupSpecifier groupSpec)
        {
            // Each entry uses the same PerRackObject, 0, 0 and AudioServer arguments as the other
            // effect groups in this class, so a renamed or added guitar chorus parameter only
            // needs its name string changed here and in the matching control group.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxChorusGuitarFunctions")
                                           , EffectsRackType.ChorusGuitar)
                .AddFunction("ChorusGuitarMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarToneLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarToneLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarToneMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarToneMid", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarToneHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarToneHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusGuitarBassMode", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }
    }
}
