using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Collects the stereo chorus knobs, their value displays and the four voice-count buttons
        /// under one namespace, so they can be assigned together to a single tablet instance.
        /// </summary>
        private static ControlGroup BuildChorusStereoControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // The prefix is joined without a separator. For example, a prefix of "T1" gives
            // "T1FxChorusStereo.Mix", so any separator must already be part of the prefix. This
            // same string also feeds the control group id, so each tablet instance gets its own
            // id.
            string unitNamespace = tabletInstancePrefix + "FxChorusStereo";

            var group =
                new ControlGroup (groupSpec.ToControlGroupId (unitNamespace))
                    .AddControl (unitNamespace + ".Mix")
                    .AddControl (unitNamespace + ".MixDisplay")
                    .AddControl (unitNamespace + ".ModRate")
                    .AddControl (unitNamespace + ".ModRateDisplay")
                    .AddControl (unitNamespace + ".ModDepth")
                    .AddControl (unitNamespace + ".ModDepthDisplay")
                    .AddControl (unitNamespace + ".Width")
                    .AddControl (unitNamespace + ".WidthDisplay")
                    .AddControl (unitNamespace + ".VoicesTwo")
                    .AddControl (unitNamespace + ".VoicesFour")
                    .AddControl (unitNamespace + ".VoicesSix")
                    .AddControl (unitNamespace + ".VoicesEight");

            return group;
        }

        /// <summary>
        /// Unlike the control group, the function group id takes no tablet prefix. It comes only
        /// from the specifier and "FxChorusStereoFunctions", so every tablet instance resolves to
        /// the same function group.
        /// </summary>
        private static FunctionGroup BuildChorusStereoFunctionGroup (FunctionGroupSpecifier groupSpec)
        {
            // The entries line up position for position with the control list above, 12 each. A
            // knob and its display both map to the same function, so Mix, ModRate, ModDepth and
            // Width each appear twice. The voice buttons each map to their own function. Adding,
            // removing or reordering a control means doing the same here.
            return new EffectFunctionGroup (groupSpec.ToFunctionGroupId ("FxChorusStereoFunctions"), EffectsRackType.DynamicEQ)
                .AddFunction ("ChorusStereoMix", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoMix", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoModRate", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoModRate", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoModDepth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoModDepth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoWidth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoWidth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoVoicesTwo", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoVoicesFour", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoVoicesSix", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusStereoVoicesEight", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                ;
        }


        /// <summary>
        /// Holds the same control names as the stereo chorus; only the namespace differs. Keep the
        /// two lists in step, since each is paired with a function list of the same shape.
        /// </summary>
        private static ControlGroup BuildChorusVocalControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            string unitNamespace = tabletInstancePrefix + "FxChorusVocal";

            var group =
                new ControlGroup (groupSpec.ToControlGroupId (unitNamespace))
                    .AddControl (unitNamespace + ".Mix")
                    .AddControl (unitNamespace + ".MixDisplay")
                    .AddControl (unitNamespace + ".ModRate")
                    .AddControl (unitNamespace + ".ModRateDisplay")
                    .AddControl (unitNamespace + ".ModDepth")
                    .AddControl (unitNamespace + ".ModDepthDisplay")
                    .AddControl (unitNamespace + ".Width")
                    .AddControl (unitNamespace + ".WidthDisplay")
                    .AddControl (unitNamespace + ".VoicesTwo")
                    .AddControl (unitNamespace + ".VoicesFour")
                    .AddControl (unitNamespace + ".VoicesSix")
                    .AddControl (unitNamespace + ".VoicesEight");

            return group;
        }

        /// <summary>
        /// Built the same way as the stereo chorus function group, but with VocalChorus as the rack
        /// type and ChorusVocal function names. The order must match BuildChorusVocalControlGroup.
        /// </summary>
        private static FunctionGroup BuildChorusVocalFunctionGroup (FunctionGroupSpecifier groupSpec)
        {
            return new EffectFunctionGroup (groupSpec.ToFunctionGroupId ("FxChorusVocalFunctions"), EffectsRackType.ChorusVocal)
                .AddFunction ("ChorusVocalMix", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalMix", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalModRate", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalModRate", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalModDepth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalModDepth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalWidth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalWidth", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalVoicesTwo", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalVoicesFour", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalVoicesSix", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("ChorusVocalVoicesEight", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                ;
        }


        /// <summary>
        /// Groups the de-esser mode buttons (broad band or split, band-pass or high-pass),
        /// threshold, ratio and frequency knobs with their displays, the side-chain and key
        /// buttons, and two attenuation meters.
        /// </summary>
        private static ControlGroup BuildDeEsserControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            string unitNamespace = tabletInstancePrefix + "FxDeEsser";

            var group =
                new ControlGroup (groupSpec.ToControlGroupId (unitNamespace))
                    .AddControl (unitNamespace + ".Broad")
                    .AddControl (unitNamespace + ".Split")
                    .AddControl (unitNamespace + ".Threshold")
                    .AddControl (unitNamespace + ".ThresholdDisplay")
                    .AddControl (unitNamespace + ".Ratio")
                    .AddControl (unitNamespace + ".RatioDisplay")
                    .AddControl (unitNamespace + ".BP")
                    .AddControl (unitNamespace + ".HP")
                    .AddControl (unitNamespace + ".SideChainSoloButton")
                    .AddControl (unitNamespace + ".UseExternalKeyButton")
                    .AddControl (unitNamespace + ".Freq")
                    .AddControl (unitNamespace + ".FreqDisplay")
                    .AddControl (unitNamespace + ".AttenuationMeter")
                    .AddControl (unitNamespace + ".TabletAttentuationMeter")
                    ;

            return group;
        }

        private static FunctionGroup BuildDeEsserFunctionGroup (FunctionGroupSpecifier groupSpec)
        {
            // The entries line up position for position with the 14 de-esser controls. Threshold,
            // Ratio and Freq knobs and their displays each share one function. Both meters share
            // DeEsserMeter. Broad/Split and BP/HP are separate mode functions, one per button.
            return new EffectFunctionGroup (groupSpec.ToFunctionGroupId ("FxDeEsserFunctions"), EffectsRackType.DeEsser)
                .AddFunction ("DeEsserCompModeBroadBand", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserCompModeBandSplit", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserThresh", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserThresh", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserRatio", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserRatio", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserFilterTypeBandPass", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserFilterTypeHighPass", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserMomentaryScListen", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserUseExternalKey", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserFiltFreq", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserFiltFreq", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserMeter", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                .AddFunction ("DeEsserMeter", AssignerRegularity.SingleCrosspointReflexive, 0, 0, AssignerFunctionLocation.MixBusEffect)
                ;
        }
        /// <summary>
        /// The de-noiser control list is built in three steps: threshold first, then the gain
        /// bands, then the range and timing buttons. The order of these steps sets the final
        /// control order.
        /// </summary>
        private static ControlGroup BuildDeNoiserControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            string unitNamespace = tabletInstancePrefix + "FxDeNoiser";

            var group =
                new ControlGroup (groupSpec.ToControlGroupId (unitNamespace))
                    .AddControl (unitNamespace + ".Threshold")
                    .AddControl (unitNamespace + ".ThresholdDisplay");

            // Adds six knob/display pairs in order Gain1, Gain1Display through Gain6,
            // Gain6Display, which is 12 names. With the two threshold entries before and ten range
            // and attack/release buttons after, the group holds 24 controls.
            for (int i = 1; i <= 6; i++)
            {
                group.AddControl (unitNamespace + ".Gain" + i.ToString ())
                     .AddControl (unitNamespace + ".Gain" + i.ToString () + "Display");
            }

            // Six range buttons and two pairs of attack and release buttons. Each is a single
            // control with no display entry.
            group.AddControl (unitNamespace + ".RangeLow")
                 .AddControl (unitNamespace + ".RangeLowMid")
                 .AddControl (unitNamespace + ".RangeMid")
                 .AddControl (unitNamespace + ".RangeMidHigh")
                 .AddControl (unitNamespace + ".RangeHigh")
                 .AddControl (unitNamespace + ".RangeFull")
                 .AddControl (unitNamespace + ".FastAttack")
                 .AddControl (unitNamespace + ".SlowAttack")
                 .AddControl (unitNamespace + ".FastRelease")
                 .AddControl (unitNamespace + ".SlowRelease");
        
            return group;
        }      
    }
}
