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
        /// Builds the function group for the bus compressor rack type. No tablet prefix is taken,
        /// so the group id is the same for every tablet instance.
        /// </summary>
        private static FunctionGroup BuildBusCompFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // Continuous parameters (Mix, InputGain, Threshold, MakeUp, ScHpfFreq, Meter) appear
            // twice, once for the control and once for its value display. The attack, release and
            // ratio choices are separate single entries, one per discrete setting, and so are the
            // two switches and BusCompIn. The 29 entries must stay in this order for any control
            // group paired with this one.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxBusCompFunctions")
                                           , EffectsRackType.BusComp)
                
                .AddFunction("BusCompMomentaryScListen")
                .AddFunction("BusCompUseExternalKey")
                .AddFunction("BusCompMix")
                .AddFunction("BusCompMix")
                .AddFunction("BusCompInputGain")
                .AddFunction("BusCompInputGain")
                .AddFunction("BusCompThreshold")
                .AddFunction("BusCompThreshold")
                .AddFunction("BusCompMakeUp")
                .AddFunction("BusCompMakeUp")
                .AddFunction("BusCompAttackPointOneMs")
                .AddFunction("BusCompAttackPointThreeMs")
                .AddFunction("BusCompAttackOneMs")
                .AddFunction("BusCompAttackThreeMs")
                .AddFunction("BusCompAttackTenMs")
                .AddFunction("BusCompAttackThirtyMs")
                .AddFunction("BusCompReleasePointOneSec")
                .AddFunction("BusCompReleasePointThreeSec")
                .AddFunction("BusCompReleasePointSixSec")
                .AddFunction("BusCompReleaseOnePointTwoSec")
                .AddFunction("BusCompReleaseAuto")
                .AddFunction("BusCompRatioTwo")
                .AddFunction("BusCompRatioFour")
                .AddFunction("BusCompRatioTwenty")
                .AddFunction("BusCompScHpfFreq")
                .AddFunction("BusCompScHpfFreq")
                .AddFunction("BusCompMeter")
                .AddFunction("BusCompMeter")
                .AddFunction("BusCompIn");
        }
        
        /// <summary>
        /// Builds the band-split chorus controls for one tablet instance. The prefix keeps control
        /// names and the group id distinct between instances.
        /// </summary>
        private static ControlGroup BuildChorusBandsplitControlGroup(
            ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // For example, the prefix "A" gives "AFxChorusBandSplit", and its controls become
            // "AFxChorusBandSplit.Mix" and so on.
            string effectsInstanceName = tabletInstancePrefix + "FxChorusBandSplit";
            // Every parameter control is followed at once by its Display control. This alternating
            // order is the one the matching function group repeats.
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
        /// Builds the console functions for the band-split chorus. The entries correspond to the
        /// controls in BuildChorusBandsplitControlGroup.
        /// </summary>
        private static FunctionGroup BuildChorusBandsplitFunctionGroup(
            FunctionGroupSpecifier groupSpec)
        {
            // Sixteen entries, two per parameter, following the same order as
            // BuildChorusBandsplitControlGroup's sixteen controls. Reordering or dropping a
            // duplicate here without doing the same there shifts every later pairing by one.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxChorusBandSplitFunctions")
                                           , EffectsRackType.ChorusBandSplit)
                .AddFunction("ChorusBandSplitMix")
                .AddFunction("ChorusBandSplitMix")
                .AddFunction("ChorusBandSplitModRateLow")
                .AddFunction("ChorusBandSplitModRateLow")
                .AddFunction("ChorusBandSplitModDepthLow")
                .AddFunction("ChorusBandSplitModDepthLow")
                .AddFunction("ChorusBandSplitModRateMid")
                .AddFunction("ChorusBandSplitModRateMid")
                .AddFunction("ChorusBandSplitModDepthMid")
                .AddFunction("ChorusBandSplitModDepthMid")
                .AddFunction("ChorusBandSplitModRateHigh")
                .AddFunction("ChorusBandSplitModRateHigh")
                .AddFunction("ChorusBandSplitModDepthHigh")
                .AddFunction("ChorusBandSplitModDepthHigh")
                .AddFunction("ChorusBandSplitBandMix")
                .AddFunction("ChorusBandSplitBandMix");
        }

        /// <summary>
        /// Builds the guitar chorus controls for one tablet instance, named the same way as the
        /// band-split chorus.
        /// </summary>
        private static ControlGroup BuildChorusGuitarControlGroup(
            ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            string effectsInstanceName = tabletInstancePrefix + "FxChorusGuitar";
            // Seven parameter and Display pairs, followed by a bass mode button that has no
            // Display, for 15 controls in all.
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
        /// Builds the console functions for the guitar chorus. The entries correspond to the
        /// controls in BuildChorusGuitarControlGroup.
        /// </summary>
        private static FunctionGroup BuildChorusGuitarFunctionGroup(
            FunctionGroupSpecifier groupSpec)
        {
            // Fifteen entries, one per control in BuildChorusGuitarControlGroup and in the same
            // order. Each parameter name appears twice, once for the control and once for its
            // Display. BassMode appears once because its button has no Display.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxChorusGuitarFunctions")
                                           , EffectsRackType.ChorusGuitar)
                .AddFunction("ChorusGuitarMix")
                .AddFunction("ChorusGuitarMix")
                .AddFunction("ChorusGuitarModRate")
                .AddFunction("ChorusGuitarModRate")
                .AddFunction("ChorusGuitarModDepth")
                .AddFunction("ChorusGuitarModDepth")
                .AddFunction("ChorusGuitarWidth")
                .AddFunction("ChorusGuitarWidth")
                .AddFunction("ChorusGuitarToneLow")
                .AddFunction("ChorusGuitarToneLow")
                .AddFunction("ChorusGuitarToneMid")
                .AddFunction("ChorusGuitarToneMid")
                .AddFunction("ChorusGuitarToneHigh")
                .AddFunction("ChorusGuitarToneHigh")
                .AddFunction("ChorusGuitarBassMode");
        }
    }
}
