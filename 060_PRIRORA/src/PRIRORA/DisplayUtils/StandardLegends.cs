/*
 * Holds fixed label text for controls, one public static string array per control. Within each
 * array the spellings run from shortest to longest, and every first entry is at most four
 * characters, e.g. "Thrs", then "Thresh", "Threshld" and "Threshold". Most arrays are literals.
 * One is chosen from an option when the type is initialized, and one reuses another field's array.
 * Nothing is computed after the type is initialized.
 */
using System;
using Options;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// The readonly modifier stops a field from being reassigned but not from having its elements
    /// written, so every reader shares the one array that each field holds.
    /// </summary>
    public static class StandardLegends
    {
        #region Standard control labels

        /// <summary>
        /// HpfFreqLegends and LpfFreqLegends have the same shape: three forms of 3, 7 and 8
        /// characters, with the spaced form last.
        /// </summary>
        public static readonly string[] HpfFreqLegends = { "HPF", "FreqHPF", "Freq HPF" };
        public static readonly string[] LpfFreqLegends = { "LPF", "FreqLPF", "Freq LPF" };

        public static readonly string[] ZeroGainLegends = { "0 dB" };

        public static readonly string[] SoloLegends = { "Solo" };
        public static readonly string[] AflLegends = { "AFL" };
        public static readonly string[] PflLegends = { "PFL" };
        /// <summary>
        /// The shortest form here is the same as SoloLegends' only entry, so by that form alone the
        /// two controls show the same text.
        /// </summary>
        public static readonly string[] PreTrimSoloLegends = { "Solo", "Trim Solo", "Pre Trim Solo" };
        public static readonly string[] ToneLegends = { "Tone" };
        public static readonly string[] IdentLegends = { "Id", "Ident" };
        /// <summary>
        /// Chosen once, when the static fields are initialized, from
        /// Options.Options.IsControlRoomCoreFamily: "Talk" alone when it is true, otherwise "TB"
        /// and "TB IN". Reading the option again later does not change this array.
        /// </summary>
        public static readonly string[] TalkbackLegends = Options.Options.IsControlRoomCoreFamily ? new[] { "Talk" } : new[] { "TB", "TB IN" };
        public static readonly string[] FeedbackLegends = { "FBck", "FBack", "Feedback" };

        public static readonly string[] SensitivityLegends = { "Sns", "Senstvty", "Sensitivity" };

        public static readonly string[] GainLegends = { "Gain" };
        /// <summary>
        /// GainLegends, GainsLegends, EQGainLegends and FxInputGainLegends all begin with "Gain",
        /// so their shortest forms match.
        /// </summary>
        public static readonly string[] GainsLegends = { "Gain", "Gains" };
        public static readonly string[] FreqLegends = { "Freq", "Frequency" };
        /// <summary>
        /// Same contents as FxDelayLegends and the first two entries of ReverbPreDelayLegends, but
        /// each field owns its own array, so ReferenceEquals between any two of them is false.
        /// </summary>
        public static readonly string[] DelayLegends = { "Dly", "Delay" };
        public static readonly string[] SpeedLegends = { "Spd", "Speed" };

        public static readonly string[] FilterTypeLegends = { "FTyp", "FiltType", "Filter Type" };
        public static readonly string[] SoloBusAssignmentFunctionLegends = { "SBus", "Solo Bus" };
        public static readonly string[] IOCompensationGainFunctionLegends = { "CmpG", "Comp Gain", "Compensation Gain" };

        public static readonly string[] MuteLegends = { "Mute" };
        public static readonly string[] CutLegends = { "Cut" };
        public static readonly string[] LevelLegends = { "Lvl", "Level" };
        /// <summary>
        /// The Ø entries need the file to be saved in an encoding that keeps this non-ASCII
        /// character; PhaseLegends, PolarityLegends and AllPassPolarityLegends all begin with it.
        /// </summary>
        public static readonly string[] PhaseLegends = { "Ø" };
        public static readonly string[] PhaseLeftLegends = { "ØL" };
        public static readonly string[] PhaseRightLegends = { "ØR" };
        public static readonly string[] PolarityLegends = { "Ø", "Polarity" };
        public static readonly string[] AllPassPolarityLegends = { "Ø", "All Pass Ø" };
        public static readonly string[] DimLegends = { "Dim" };
        public static readonly string[] DimLevelLegends = { "Dim", "Dim Level" };
        public static readonly string[] BandwidthLegends = { "BW", "Bwdth", "Bandwidth" };
        /// <summary>
        /// "IN" is also the shortest entry of DynFiltersInLegends and FxInLegends.
        /// </summary>
        public static readonly string[] InLegends = { "IN" };
        public static readonly string[] RateLegends = { "Rate" };

        public static readonly string[] MonoLegends = { "M", "Mono" };
        public static readonly string[] StereoLegends = { "St", "Stereo" };
        public static readonly string[] FormatLegends = { "Fmt", "Format" };

        public static readonly string[] DynAttackLegends = { "Atk", "Attack" };
        public static readonly string[] DynReleaseLegends = { "Rel", "Release" };
        /// <summary>
        /// Four forms of 4, 6, 8 and 9 characters; only ModDepthLegends and
        /// PanFrontRearDivergenceLegends also have four.
        /// </summary>
        public static readonly string[] DynThresholdLegends = { "Thrs", "Thresh", "Threshld", "Threshold" };
        public static readonly string[] DynRatioLegends = { "Rtio", "Ratio" };
        public static readonly string[] DynRangeLegends = { "Rnge", "Range" };
        public static readonly string[] DynMakeUpGainLegends = { "Mkup", "Makeup", "Makeup Gain" };
        public static readonly string[] DynAutoMakeUpGainLegends = { "AMG", "Auto Makeup", "Auto Makeup Gain" };
        public static readonly string[] DynKneeLegends = { "Knee" };
        public static readonly string[] DynFiltersInLegends = { "IN", "Fltrs IN", "Filters IN" };
        public static readonly string[] DynHoldLegends = { "Hold" };
        public static readonly string[] ExtSidechainLegends = { "Key", "Ext Key" };
        public static readonly string[] DynPeakModeLegends = { "Pk", "Peak", "Peak Mode" };

        public static readonly string[] EQFreqLegends = { "Freq", "Frequency" };
        public static readonly string[] EQGainLegends = { "Gain" };
        public static readonly string[] EQQLegends = { "Q" };

        public static readonly string[] PanLeftRightLegends = { "Pan" };
        public static readonly string[] PanWidthLegends = { "Wid", "Width" };
        public static readonly string[] PanDivergenceLegends = { "Div", "Diverge", "Divergence" };
        /// <summary>
        /// Each form after the first extends the one before: "F/R Div", then "F/R Diverge", then
        /// "F/R Divergence".
        /// </summary>
        public static readonly string[] PanFrontRearDivergenceLegends = { "FRDv", "F/R Div", "F/R Diverge", "F/R Divergence" };
        public static readonly string[] PanFrontRearLegends = { "F/R", "Frt/Rr", "Front/Rear" };
        public static readonly string[] PanBottomTopLegends = { "B/T", "Btm/Top", "Bottom/Top" };
        public static readonly string[] PanDepthLegends = { "Dep", "Depth" };
        public static readonly string[] PanHeightLegends = { "Hght", "Height" };
        /// <summary>
        /// PanLfeLegends and PanFeedLfeOnlyLegends share the short form "LF" and differ only in
        /// their second entry.
        /// </summary>
        public static readonly string[] PanLfeLegends = { "LF", "LF Gain" };
        public static readonly string[] PanFeedLfeOnlyLegends = { "LF", "LF Only" };

        public static readonly string[] ThetaPanAngleLegends = { "Ang", "Angle" };
        public static readonly string[] ThetaPanSpreadLegends = { "Sprd", "Spread" };
        /// <summary>
        /// This is the same array instance as PanWidthLegends, not a copy. Static initializers run
        /// in text order, so this line must stay below PanWidthLegends; placed above it, this field
        /// would be null.
        /// </summary>
        public static readonly string[] ThetaPanWidthLegends = PanWidthLegends;

        public static readonly string[] LeftLegPanLeftRightLegends = { "LPan", "Left Pan" };
        public static readonly string[] RightLegPanLeftRightLegends = { "RPan", "Right Pan" };

        public static readonly string[] BalanceLegends = { "Bal", "Balance" };

        public static readonly string[] FxInLegends = { "IN", "FX IN" };
        public static readonly string[] FxMixLegends = { "Mix" };
        public static readonly string[] FxDryTrimLegends = { "Dry", "Dry Trim" };
        
        /// <summary>
        /// The trailing comma after "Input Gain" is allowed in a C# array initializer and adds no
        /// element, so the array holds three strings.
        /// </summary>
        public static readonly string[] FxInputGainLegends = { "Gain", "In Gain", "Input Gain", };
        public static readonly string[] FxOutputGainLegends = { "OGn", "Out Gain", "Output Gain" };

        public static readonly string[] FxEQInLegends = { "EQ", "EQ IN" };

        public static readonly string[] FxDelayLegends = { "Dly", "Delay" };
        public static readonly string[] FxTempoDelayLegends = { "Tmp", "Tempo" };

        public static readonly string[] FxWidthLegends = { "Wdth", "Width" };
        public static readonly string[] FxWeightLegends = { "Wght", "Weight" };

        public static readonly string[] FxAmountLegends = { "Amnt", "Amount" };
        public static readonly string[] FxTextureLegends = { "Txtr", "Texture" };

        /// <summary>
        /// Holds the same two strings as SpeedLegends, but in a separate array.
        /// </summary>
        public static readonly string[] FxSpeedLegends = { "Spd", "Speed" };

        public static readonly string[] ModRateLegends = { "Rate", "Mod Rate" };
        public static readonly string[] ModRateLowLegends = { "LoRt", "Lo Rate" };
        public static readonly string[] ModRateMidLegends = { "MdRt", "Mid Rate" };
        public static readonly string[] ModRateHighLegends = { "HiRt", "Hi Rate" };

        /// <summary>
        /// Four forms growing from 4 to 9 characters; the low, mid and high depth sets below have
        /// two, three and two forms.
        /// </summary>
        public static readonly string[] ModDepthLegends = { "Dpth", "Depth", "ModDepth", "Mod Depth" };
        public static readonly string[] ModDepthLowLegends = { "LoDp", "Lo Depth" };
        public static readonly string[] ModDepthMidLegends = { "MdDp", "MidDepth", "Mid Depth" };
        public static readonly string[] ModDepthHighLegends = { "HiDp", "Hi Depth" };

        public static readonly string[] ReverbSizeLegends = { "Size", "RoomSize", "Room Size" };
        public static readonly string[] ReverbDampingLegends = { "Damp", "Damping" };
        public static readonly string[] ReverbDampingHighLegends = { "DmpH", "Damp Hi", "Damping Hi" };
        public static readonly string[] ReverbDampingLowLegends = { "DmpL", "Damp Lo", "Damping Lo" };
        /// <summary>
        /// Shares "Dly" and "Delay" with DelayLegends and FxDelayLegends and adds a longer third
        /// form.
        /// </summary>
        public static readonly string[] ReverbPreDelayLegends = { "Dly", "Delay", "Pre Delay" };
        public static readonly string[] ReverbColourLegends = { "Col", "Colour" };
        public static readonly string[] ReverbDiffusionLegends = { "Dif", "Diffusion" };
        public static readonly string[] ReverbDecayLegends = { "Dcy", "Decay" };
        public static readonly string[] ReverbERVerbMixLegends = { "ERRv", "ER:RV", "ER : Rev" };
        public static readonly string[] ReverbGateTimeLegends = { "Time", "GateTime", "Gate Time" };

        public static readonly string[] ChorusVoicesLegends = { "Vocs", "Voices" };

        /// <summary>
        /// MeterAttackLegends and MeterReleaseLegends hold the same strings as DynAttackLegends and
        /// DynReleaseLegends.
        /// </summary>
        public static readonly string[] MeterAttackLegends = { "Atk", "Attack" };
        public static readonly string[] MeterReleaseLegends = { "Rel", "Release" };
        public static readonly string[] MeterTypeLegends = { "Type", "Meter Type" };
        /// <summary>
        /// The last array also follows the shortest-to-longest order, with forms of 4, 9 and 14
        /// characters.
        /// </summary>
        public static readonly string[] MeterPeakHoldTimeLegends = { "Hold", "Peak Hold", "Peak Hold Time" };

        #endregion
    }
}
