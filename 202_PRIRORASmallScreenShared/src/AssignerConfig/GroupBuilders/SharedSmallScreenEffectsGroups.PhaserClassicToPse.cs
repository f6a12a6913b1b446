/*
 * Declares, for four effect rack types, a group of named screen controls, and for three of them a
 * group of named functions. Each group is built by chaining calls on a new group object and
 * returning the result. Each builder takes a specifier and turns a fixed base string into the
 * group id through ToControlGroupId or ToFunctionGroupId, so the same layout can be produced under
 * different ids. The function groups are EffectFunctionGroup instances tied to one EffectsRackType
 * value, and every function entry passes PerRackObject, the same two zero arguments and the
 * AudioServer location. For each effect that has both groups, the function list matches the
 * control list in length and order.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        #region FxPhaserClassic

        /// <summary>
        /// Builds the phaser control group as value-then-display pairs for Mix, Poles, Freq,
        /// Feedback, ModRate and ModDepth, twelve controls in all, in the same order that the
        /// phaser function group below follows.
        /// </summary>
        static ControlGroup FxPhaserClassicControlGroup(ControlGroupSpecifier nameToken)
        {
            // The caller's specifier supplies the group id from the base name; the control names
            // themselves are fixed strings and keep the FxPhaserClassic prefix whatever specifier
            // is passed.
            return new ControlGroup(nameToken.ToControlGroupId("FxPhaserClassic"))
                .AddControl("FxPhaserClassic.Mix")
                .AddControl("FxPhaserClassic.MixDisplay")
                .AddControl("FxPhaserClassic.Poles")
                .AddControl("FxPhaserClassic.PolesDisplay")
                .AddControl("FxPhaserClassic.Freq")
                .AddControl("FxPhaserClassic.FreqDisplay")
                .AddControl("FxPhaserClassic.Feedback")
                .AddControl("FxPhaserClassic.FeedbackDisplay")
                .AddControl("FxPhaserClassic.ModRate")
                .AddControl("FxPhaserClassic.ModRateDisplay")
                .AddControl("FxPhaserClassic.ModDepth")
                .AddControl("FxPhaserClassic.ModDepthDisplay")
                ;
        }

        /// <summary>
        /// Each phaser parameter function is listed twice, which gives twelve entries that line up
        /// position by position with the twelve controls above; for example, entry 2, the second
        /// PhaserClassicMix, sits against FxPhaserClassic.MixDisplay.
        /// </summary>
        static FunctionGroup FxPhaserClassicFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // The group is bound to EffectsRackType.PhaserClassic, and only the function name
            // varies between entries; the differing spacing in the 0, 0 arguments has no effect on
            // the values passed.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxPhaserClassicFunctions"), EffectsRackType.PhaserClassic)
                .AddFunction("PhaserClassicMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicPoles", AssignerRegularity.PerRackObject, 0, 0,  AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicPoles", AssignerRegularity.PerRackObject, 0,0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicFrequency", AssignerRegularity.PerRackObject, 0,0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PhaserClassicModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
        }

        #endregion

        #region FxPingPongDelay

        /// <summary>
        /// Builds the ping-pong delay control group of fifteen controls: single entries for
        /// TempoLink, Tempo, LRFlip, BPM and NoteValue, and value-plus-label pairs for Mix,
        /// DelayTime, DelayTimeOffset, Feedback and Width.
        /// </summary>
        static ControlGroup FxPingPongDelayControlGroup(ControlGroupSpecifier nameToken)
        {
            // The id is derived from the caller's specifier and the base name FxPingPongDelay,
            // while the control names stay fixed.
            return new ControlGroup(nameToken.ToControlGroupId("FxPingPongDelay"))
                .AddControl("FxPingPongDelay.TempoLink")
                .AddControl("FxPingPongDelay.Tempo")
                .AddControl("FxPingPongDelay.Mix")
                .AddControl("FxPingPongDelay.MixLabel")
                .AddControl("FxPingPongDelay.DelayTime")
                .AddControl("FxPingPongDelay.DelayTimeLabel")
                .AddControl("FxPingPongDelay.DelayTimeOffset")
                .AddControl("FxPingPongDelay.DelayTimeOffsetLabel")
                .AddControl("FxPingPongDelay.Feedback")
                .AddControl("FxPingPongDelay.FeedbackLabel")
                .AddControl("FxPingPongDelay.Width")
                .AddControl("FxPingPongDelay.WidthLabel")
                .AddControl("FxPingPongDelay.LRFlip")
                .AddControl("FxPingPongDelay.BPM")
                .AddControl("FxPingPongDelay.NoteValue")
                ;
        }

        /// <summary>
        /// The fifteen function entries follow the control order above, so PingPongDelayDelayTime
        /// appears at positions 2 and 14, against Tempo and BPM. The DelayTime and DelayTimeLabel
        /// controls line up with the two PingPongDelayDspDelayTime entries instead.
        /// </summary>
        static FunctionGroup FxPingPongDelayFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // The group is bound to EffectsRackType.PingPongDelay. Names repeat wherever a control
            // has a label partner; for example, PingPongDelayMix appears twice, against
            // FxPingPongDelay.Mix and FxPingPongDelay.MixLabel.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxPingPongDelayFunctions"), EffectsRackType.PingPongDelay)
                .AddFunction("PingPongDelayTempoLink", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayDspDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayDspDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayDelayTimeOffset", AssignerRegularity.PerRackObject,0,0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayDelayTimeOffset", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayWidth", AssignerRegularity.PerRackObject, 0, 0 ,AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayLRFlip", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayDelayTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PingPongDelayNoteValue", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
        }
        #endregion

        #region FxPitchShifter

        /// <summary>
        /// Builds the pitch shifter control group as value-plus-label pairs for Mix, Pitch,
        /// PitchFine, Delay and Feedback, followed by separate semitone decrement and increment
        /// controls, twelve controls in all.
        /// </summary>
        static ControlGroup FxPitchShifterControlGroup(ControlGroupSpecifier nameToken)
        {
            // The id is derived from the caller's specifier and the base name FxPitchShifter.
            return new ControlGroup(nameToken.ToControlGroupId("FxPitchShifter"))
                .AddControl("FxPitchShifter.Mix")
                .AddControl("FxPitchShifter.MixLabel")
                .AddControl("FxPitchShifter.Pitch")
                .AddControl("FxPitchShifter.PitchLabel")
                .AddControl("FxPitchShifter.PitchFine")
                .AddControl("FxPitchShifter.PitchFineLabel")
                .AddControl("FxPitchShifter.Delay")
                .AddControl("FxPitchShifter.DelayLabel")
                .AddControl("FxPitchShifter.Feedback")
                .AddControl("FxPitchShifter.FeedbackLabel")
                .AddControl("FxPitchShifter.PitchDecSemiTone")
                .AddControl("FxPitchShifter.PitchIncSemiTone")
                ;
        }
        /// <summary>
        /// The function list mirrors the controls: each pair of controls lines up with a repeated
        /// function name, and the last two entries are single functions in the same
        /// decrement-then-increment order as the last two controls.
        /// </summary>
        static FunctionGroup FxPitchShifterFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // The group is bound to EffectsRackType.PitchShifter. The PitchFine pair lines up with
            // PitchShifterPitch.Fine, the only function name in this group that contains a dot.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxPitchShifterFunctions"), EffectsRackType.PitchShifter)
                .AddFunction("PitchShifterMix", AssignerRegularity.PerRackObject, 0,0 , AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterPitch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterPitch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterPitch.Fine", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterPitch.Fine", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterSemiToneDec", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("PitchShifterSemiToneInc", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
        }

        #endregion

        #region FxPSE

        /// <summary>
        /// Builds the PSE control group of twenty-four controls. It has three standalone controls
        /// (InState, UseExternalKey, ExpanderSidechainSolo) and four parameters, Threshold, Depth,
        /// LpfFreq and HpfFreq, each given as a Str, a plain and a Select control. It also has two
        /// MeterExpander controls, five TimeConst choices from Slowest to Fastest, and two
        /// DetectorMode choices, Peak and RMS.
        /// </summary>
        static ControlGroup FxPSEControlGroup(ControlGroupSpecifier nameToken)
        {
            // The id is derived from the caller's specifier and the base name FxPSE; dotted names
            // such as FxPSE.TimeConst.Slow are passed as plain strings like every other control
            // name.
            return new ControlGroup(nameToken.ToControlGroupId("FxPSE"))
                .AddControl("FxPSE.InState")
                .AddControl("FxPSE.UseExternalKey")
                .AddControl("FxPSE.ExpanderSidechainSolo")
                .AddControl("FxPSE.ThresholdStr")
                .AddControl("FxPSE.Threshold")
                .AddControl("FxPSE.SelectThreshold")
                .AddControl("FxPSE.DepthStr")
                .AddControl("FxPSE.Depth")
                .AddControl("FxPSE.SelectDepth")
                .AddControl("FxPSE.LpfFreqStr")
                .AddControl("FxPSE.LpfFreq")
                .AddControl("FxPSE.SelectLpfFreq")
                .AddControl("FxPSE.HpfFreqStr")
                .AddControl("FxPSE.HpfFreq")
                .AddControl("FxPSE.SelectHpfFreq")
                .AddControl("FxPSE.MeterExpanderLevel")
                .AddControl("FxPSE.MeterExpanderGain")
                .AddControl("FxPSE.TimeConst.Slowest")
                .AddControl("FxPSE.TimeConst.Slow")
                .AddControl("FxPSE.TimeConst.Medium")
                .AddControl("FxPSE.TimeConst.Fast")
                .AddControl("FxPSE.TimeConst.Fastest")
                .AddControl("FxPSE.DetectorMode.Peak")
                .AddControl("FxPSE.DetectorMode.RMS")
                ;
        }

        #endregion
    }

}
