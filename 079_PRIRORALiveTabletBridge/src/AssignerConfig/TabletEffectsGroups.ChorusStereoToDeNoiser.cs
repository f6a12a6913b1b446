/*
 * Builds the tablet control groups for the stereo chorus, vocal chorus, de-esser and de-noiser
 * effects, and the audio-server function groups for the first three. These are private static
 * helpers of a partial GroupBuilder subclass. Each control builder joins the tablet instance
 * prefix to a fixed unit name and appends one control per parameter under that namespace. Each
 * function builder lists named functions under a fixed id that takes no prefix. No fields are
 * touched, so the builders can be called in any order, and each call constructs new group objects.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Returns the 12 stereo chorus controls: four value/Display pairs (Mix, ModRate, ModDepth,
        /// Width), then four voice-count buttons.
        /// </summary>
        private static ControlGroup BuildChorusStereoControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // The prefix is joined with no separator, so any separator must already be part of
            // tabletInstancePrefix; with a prefix of "T2" the first control becomes
            // "T2FxChorusStereo.Mix".
            string unitNamespace = tabletInstancePrefix + "FxChorusStereo";

            // The group id is derived from the prefixed namespace, so two tablets with different
            // prefixes get different control group ids for the same effect.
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
        /// Returns the stereo chorus function list, which is built under a fixed, unprefixed id.
        /// </summary>
        private static FunctionGroup BuildChorusStereoFunctionGroup (FunctionGroupSpecifier groupSpec)
        {
            // The 12 entries match the control group's count and order, with each continuous
            // parameter name listed twice where the control group has a value control followed by
            // its Display control. Every entry passes the same regularity, zero arguments and
            // AudioServer location, so only the name differs.
            return new EffectFunctionGroup (groupSpec.ToFunctionGroupId ("FxChorusStereoFunctions"), EffectsRackType.DynamicEQ)
                .AddFunction ("ChorusStereoMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoVoicesTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoVoicesFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoVoicesSix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusStereoVoicesEight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
        }


        /// <summary>
        /// Same layout as the stereo chorus group, 12 controls under the "FxChorusVocal" namespace,
        /// so the two effects expose identical control names apart from the namespace.
        /// </summary>
        private static ControlGroup BuildChorusVocalControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // As with the stereo chorus, the prefix is joined directly; a prefix of "T2" gives
            // "T2FxChorusVocal.Width".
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
        /// Returns the vocal chorus functions under a fixed id and the ChorusVocal rack type.
        /// </summary>
        private static FunctionGroup BuildChorusVocalFunctionGroup (FunctionGroupSpecifier groupSpec)
        {
            // Twelve entries in the same order as BuildChorusVocalControlGroup: Mix, ModRate,
            // ModDepth and Width each appear twice, then the four voice buttons once each.
            return new EffectFunctionGroup (groupSpec.ToFunctionGroupId ("FxChorusVocalFunctions"), EffectsRackType.ChorusVocal)
                .AddFunction ("ChorusVocalMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalVoicesTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalVoicesFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalVoicesSix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("ChorusVocalVoicesEight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
        }


        /// <summary>
        /// Returns the 14 de-esser controls: mode buttons Broad and Split, Threshold and Ratio
        /// pairs, filter-type buttons BP and HP, side-chain listen and external-key buttons, a Freq
        /// pair and two meter controls.
        /// </summary>
        private static ControlGroup BuildDeEsserControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            string unitNamespace = tabletInstancePrefix + "FxDeEsser";

            // The list ends on a separate line holding only the semicolon, so a control can be
            // added at the end without editing the previous line.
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

        /// <summary>
        /// Returns the de-esser functions under a fixed id and the DeEsser rack type.
        /// </summary>
        private static FunctionGroup BuildDeEsserFunctionGroup (FunctionGroupSpecifier groupSpec)
        {
            // Fourteen entries in the control group's order. Threshold, Ratio and filter frequency
            // are each listed twice for their value and Display controls. "DeEsserMeter" is listed
            // twice for the two meter controls. The mode, filter-type, listen and external-key
            // functions appear once each.
            return new EffectFunctionGroup (groupSpec.ToFunctionGroupId ("FxDeEsserFunctions"), EffectsRackType.DeEsser)
                .AddFunction ("DeEsserCompModeBroadBand", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserCompModeBandSplit", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserThresh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserRatio", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserRatio", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserFilterTypeBandPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserFilterTypeHighPass", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserMomentaryScListen", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserUseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserFiltFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserFiltFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction ("DeEsserMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
        }
        /// <summary>
        /// Builds 24 controls in total: the Threshold pair, six gain pairs, six range buttons, and
        /// two attack and two release buttons.
        /// </summary>
        private static ControlGroup BuildDeNoiserControlGroup (ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            string unitNamespace = tabletInstancePrefix + "FxDeNoiser";

            // Only the first two controls are chained into the initializer. The rest are added
            // through separate calls on group whose return values are not kept, so they reach the
            // returned group only if AddControl changes that instance.
            var group =
                new ControlGroup (groupSpec.ToControlGroupId (unitNamespace))
                    .AddControl (unitNamespace + ".Threshold")
                    .AddControl (unitNamespace + ".ThresholdDisplay");

            // The bounds run 1 to 6 inclusive, giving six pairs. For example, i = 3 appends
            // ".Gain3" then ".Gain3Display", keeping each value control directly before its
            // Display control, as in the other groups.
            for (int i = 1; i <= 6; i++)
            {
                group.AddControl (unitNamespace + ".Gain" + i.ToString ())
                     .AddControl (unitNamespace + ".Gain" + i.ToString () + "Display");
            }

            // The six range buttons run from Low to Full, followed by the Fast/Slow Attack and
            // Fast/Slow Release buttons, each added once with no Display partner.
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
        
            // The group is returned after the loop and the final chain, so changing the order of
            // those steps changes the order of the controls in the group.
            return group;
        }      
    }
}
