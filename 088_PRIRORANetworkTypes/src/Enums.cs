namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Documents the type of hardware that a DSP core is running on. Not all of
    /// these values are valid, e.g. those that aren't actually supported by the
    /// X-Rack software yet. Even if supported by X-Rack software, these values
    /// are not guaranteed to remain constant, for example they may be
    /// consolidated into more generalised hardware variants in the future. If
    /// this is a concern for production software, it may be better to query the
    /// DSP Core of the Xrack for all the required technical performance
    /// parameters directly, and write all hardware-dependent logic in terms of
    /// these queried parameters.
    /// </summary>
    public enum DspHardwareVariant
    {
        /// <summary>
        /// Values are implicit and positional, so new hardware kinds go at the end; Unknown stays
        /// first so a default-initialised field reads as Unknown rather than a real variant.
        /// </summary>
        [Description("Unknown")]
        Unknown,

        [Description("Single Xeon E5-1650 (6-Core)")]
        SingleIntelXeonE51650,

        [Description("Single Xeon E5-2697 v2 (12-Core)")]
        SingleIntelXeonE52697V2,

        [Description("Single Xeon E5-1650 v2 (6-Core)")]
        SingleIntelXeonE51650V2,

        [Description("Dual Xeon E5-2697 v2 (Dual 12-Core)")]
        DualIntelXeonE52697V2,

        [Description("Dual Xeon E5-2687W v3 (Dual 10-Core)")]
        DualIntelXeonE52687WV3,

        [Description("Dual Xeon E5-2680 v2 (Dual 10-Core)")]
        DualIntelXeonE52680V2,

        [Description("Single Xeon E5-2618L v4 (10-Core) on X10SRi-F motherboard")]
        SingleIntelXeonE52618LV4,

        [Description("Single Xeon E5-2680 v4 (14-Core)")]
        SingleIntelXeonE52680V4,

        [Description("Single Xeon Silver 4110 (8-Core)")]
        SingleIntelXeonSilver4110,

        [Description("Single Atom E3845 (4-Core)")]
        SingleIntelAtomE3845,

        [Description("Single Xeon E5-2695 v4 (18-Core)")]
        SingleIntelXeonE52695V4,

        [Description("Dual Xeon E5-2650 v4 (12-Core)")]
        DualIntelXeonE52650V4,

        [Description("Single Xeon E5-2618L v4 (10-Core) on X10SRW-F motherboard")]
        SingleIntelXeonE52618LV4_MoboX10SRWF,

        [Description("Single Xeon Gold 6230R (26-Core)")]
        SingleIntelXeonGold6230R,

        [Description("Single Xeon Silver 4210R (10-Core)")]
        SingleIntelXeonSilver4210R,

        [Description("QEMU Virtualised")]
        VirtualisedQemu,

        [Description("Linux port on AWS EC2 C5.4xlarge")]
        LinuxAwsEc2C5_4xlarge,

        [Description("Linux port on AWS EC2 C7i.16xlarge")]
        LinuxAwsEc2C7i_16xlarge,
    }

    /// <summary>
    /// A list of valid settings for the Attack control of a Dynamic EQ section.
    /// </summary>
    public enum DynamicEqAttack
    {
        /// <summary>
        /// Values are implicit, running 0 for 0.1ms up to 7 for 30ms, so the order of members is
        /// the order of the settings and must not be changed without changing every stored or
        /// transmitted value.
        /// </summary>
        [MenuItemHeader("0.1ms")]
        [Description("0.1ms")]
        ZeroPointOneMilliseconds,  // 0
        [MenuItemHeader("0.3ms")]
        [Description("0.3ms")]
        ZeroPointThreeMilliseconds,
        [MenuItemHeader("0.6ms")]
        [Description("0.6ms")]
        ZeroPointSixMilliseconds,
        [MenuItemHeader("1ms")]
        [Description("1ms")]
        OneMillisecond,
        [MenuItemHeader("3ms")]
        [Description("3ms")]
        ThreeMilliseconds,
        [MenuItemHeader("6ms")]
        [Description("6ms")]
        SixMilliseconds,
        [MenuItemHeader("10ms")]
        [Description("10ms")]
        TenMilliseconds,
        [MenuItemHeader("30ms")]
        [Description("30ms")]
        ThirtyMilliseconds  // 7
    }

    /// <summary>
    /// A list of valid settings for the EQ Type control of a Dynamic EQ section.
    /// </summary>
    public enum DynamicEqEqType
    {
        /// <summary>
        /// Values are implicit and positional; the member names differ from their display labels,
        /// so lookups by label must go through the attributes rather than the member name.
        /// </summary>
        [MenuItemHeader("Shelf")]
        [Description("Shelf")]
        Shelf,
        [MenuItemHeader("Linear")]
        [Description("Linear")]
        LinearSlope,
        [MenuItemHeader("G-Shelf")]
        [Description("G-Shelf")]
        GMode,
        [MenuItemHeader("Bell")]
        [Description("Bell")]
        Bell
    }

    /// <summary>
    /// A list of valid settings for the Ratio control of a Dynamic EQ section.
    /// </summary>
    public enum DynamicEqRatio
    {
        /// <summary>
        /// Values are implicit, 0 to 2, in ascending ratio order; new ratios go at the end so
        /// stored values stay valid.
        /// </summary>
        [MenuItemHeader("2:1")]
        [Description("2:1")]
        TwoToOne,
        [MenuItemHeader("4:1")]
        [Description("4:1")]
        FourToOne,
        [MenuItemHeader("10:1")]
        [Description("10:1")]
        TenToOne
    }

    /// <summary>
    /// A list of valid settings for the Release control of a Dynamic EQ section.
    /// </summary>
    public enum DynamicEqRelease
    {
        /// <summary>
        /// Values are implicit, running 0 for 50ms through 8 for 1200ms, then 9 for Auto and 10 for
        /// Auto 2, so the timed settings are not the only ones and code treating the value as a
        /// time must check for the two Auto members first.
        /// </summary>
        [MenuItemHeader("50ms")]
        [Description("50ms")]
        FiftyMilliseconds,  // 0
        [MenuItemHeader("100ms")]
        [Description("100ms")]
        OneHundredMilliseconds,
        [MenuItemHeader("150ms")]
        [Description("150ms")]
        OneHundredAndFiftyMilliseconds,
        [MenuItemHeader("200ms")]
        [Description("200ms")]
        TwoHundredMilliseconds,
        [MenuItemHeader("250ms")]
        [Description("250ms")]
        TwoHundredAndFiftyMilliseconds,
        [MenuItemHeader("300ms")]
        [Description("300ms")]
        ThreeHundredMilliseconds,
        [MenuItemHeader("400ms")]
        [Description("400ms")]
        FourHundredMilliseconds,
        [MenuItemHeader("600ms")]
        [Description("600ms")]
        SixHundredMilliseconds,
        [MenuItemHeader("1200ms")]
        [Description("1200ms")]
        OneThousandTwoHundredMilliseconds,
        [MenuItemHeader("Auto")]
        [Description("Auto")]
        Auto,
        [MenuItemHeader("Auto 2")]
        [Description("Auto 2")]
        AutoTwo  // 10
    }

    /// <summary>
    /// A list of valid settings for the Trigger Mode control of a Dynamic EQ
    /// section.
    /// </summary>
    public enum DynamicEqTriggerMode
    {
        /// <summary>
        /// Values are implicit and positional, 0 to 2; no MenuItemHeader is given here, unlike the
        /// other Dynamic EQ settings.
        /// </summary>
        [Description("Above")]
        Above,
        [Description("Below")]
        Below,
        [Description("Auto")]
        Auto
    }

    /// <summary>
    /// A list of the available filter types that can be selected to be applied
    /// in a Dynamics section.
    /// </summary>
    public enum DynamicsFilterType
    {
        /// <summary>
        /// Values are implicit and positional; the low-pass and high-pass members are ordered 12,
        /// 18, 24 so each group shares the same offset pattern.
        /// </summary>
        LowPass12,
        LowPass18,
        LowPass24,
        HighPass12,
        HighPass18,
        HighPass24,
        BandPass,
        BandStop
    }

    /// <summary>
    /// Indicates whether an effect type is supported by the X-Rack.
    /// </summary>
    public enum EffectStatus
    {
        /// <summary>
        /// Available is 0, so a default-initialised value reads as available.
        /// </summary>
        Available,
        NotAvailable
    }

    /// <summary>
    /// Classifies the formatting state of an effect type.
    /// Certain effects can require knowledge of a fixed source and destination
    /// format (but not all, a lot of effects like compression are agnostic to
    /// their formatting context). Effect types are tagged with a constraint
    /// value (this one) to indicate which mode they can be added in. If the
    /// context controlling the addition of the effect is in a state which
    /// conflicts with the constraint on the effect being added, the effect
    /// addition will be rejected.
    /// </summary>
    public enum EffectTypeFormatConstraint
    {
        /// <summary>
        /// Unconstrained is 0, so an effect type with no constraint set defaults to accepting any
        /// formatting state.
        /// </summary>
        Unconstrained,      // no source/destination formatting prerequisite
        Formatted,          // source/destination formatting must be defined
        Unformatted         // source/destination formatting must not be defined
    }

    /// <summary>
    /// Set of possible DSP Processing Effects. Must exactly match the values
    /// defined in the DSP effects framework. Effect types with their
    /// Available flag set to 'false' are not actually supported by the DSP
    /// software (not implemented on C++ DSP yet) and whilst they cannot be
    /// instantiated into Effects Racks, the GUI software should still know
    /// about them in anticipation of them being complete in the future.
    /// </summary>
    public enum EffectsRackType
    {
        /// <summary>
        /// Members carry no explicit values, so each wire value is its declaration position;
        /// inserting, removing or reordering a member shifts every later value and breaks agreement
        /// with the DSP effects framework.
        /// </summary>
        NoType,                 // 0
        GraphicEQ,
        Reverb,
        DeEsser,
        ParametricEQ,
        Parametric6EQ,
        BusComp,                // 6
        SimpleDelay,
        ShortSimpleDelay,
        MultiTapDelay,
        Multi4TapDelay,
        Multi2TapDelay,
        DynamicEQ,              // 12
        DynamicEQ2,
        DynamicEQ1,
        FuncGen,
        ChorusVocal,
        ChorusGuitar,
        ChorusStereo,
        ChorusBandSplit,
        DeNoiser,
        PhaserClassic,
        FlangerClassic,
        FlangerEnvelope,
        FlangerBandsplit,
        FlangerPanning,
        ListenMicComp,
        PitchShifter,
        VHD,
        TransientShaper,
        Enhancer,
        RTA,
        FFTAnalyser,
        /// <summary>
        /// The trailing numeric comments mark declaration positions and stay correct only while no
        /// member is inserted above them; the reverb variants run 33 to 40 in order.
        /// </summary>
        ReverbGated,            // 33
        ReverbHall,             // 34
        ReverbHallRecordingRoom,             // 35
        ReverbHallStadium,             // 36
        ReverbHallCathedral,             // 37
        ReverbHallTight,             // 38
        ReverbHallAmbient,             // 39
        ReverbPlate,            // 40
        FENLEDEXMeter,               // 41
        AutoGain4,
        AutoGain8,
        AutoGain12,
        DrawEQ,
        MultiBandComp,
        RackGate,
        ReverbDegen,            // 48
        LissajousPhaseScope,
        JellyfishPhaseScope,
        AmpCab,
        BassAmp,
        TapeEcho,
        MEQ8,
        MEQ16,
        MEQ24,                  // 56
        PingPongDelay,
        StereoMonitoring,
        MultiFormatMonitoring,
        Blank,
        AutoBpm,
        AllPass,
        FuncGenPlus,
        BlitsGenerator,
        StereoIdentGenerator,   // 65
        UpMixer,
        DownMixerMono,
        DownMixerStereo,
        ShortBasicDelay,
        LongBasicDelay,
        LoudnessMeter,          // 71
        TruePeakMeter,
        Summer,
        SubSynth,
        AmbisonicsEncoder,      // 75
        AmbisonicsDecoder,
        AmbisonicsDecoder2,
        AutoPan,
        TransferFunctionAnalyser,
        AmbisonicsTranscoder,
        SignalDetector,
        BbcPpm,
        AutoGain16,             // 83
        AutoGain24,
        BinauralRendererSmall,
        BinauralRendererMedium,
        BinauralRendererLarge,
        MatrixMixerSmall,
        MatrixMixerLarge,
        Blitzer,
        PrimarySourceExpander,
        LtRtDownMixer,          // 92
        LtRtDecoder,
        Fusion,
        Autotuner,
        Acoustifier,
        // Other effect types that GUIUtils' image tables key apart; no file gives their values.
        AdaptiveEQ,
        Automix,
        AutomixExpander,
        MixWeightsControl,
        Automix32,
        Automix64,
        DualChannelContour,
        Binaural3DEncoder,
        Binaural3DDecoder,
        BusCompDecode,
        BusCompSidechain,
        SubmoniXReceiver,
        VirtualRackExpansion
    }

    /// <summary>
    /// Represents the possible values of the fader input number for the Fader
    /// Selection Modifier button's Channel Range editor.
    /// </summary>
    public enum FaderSelDawChanRange
    {
        /// <summary>
        /// The ProtoEnum names carry the enum name as a prefix, so changing a member name leaves
        /// the wire name unchanged, while changing the ProtoEnum name changes what is written and
        /// read.
        /// </summary>
        [Description("1-8 (1x UF8 / UF1 only)")]
        [ShortDescription("1-8")]
        [ProtoEnum(Name = "FaderSelDawChanRange_OneToEight")]
        OneToEight,

        [Description("1-16 (2x UF8s + UF1)")]
        [ShortDescription("1-16")]
        [ProtoEnum(Name = "FaderSelDawChanRange_OneToSixteen")]
        OneToSixteen,

        [Description("1-24 (3x UF8s + UF1)")]
        [ShortDescription("1-24")]
        [ProtoEnum(Name = "FaderSelDawChanRange_OneToTwentyFour")]
        OneToTwentyFour,

        [Description("1-32 (4x UF8s + UF1)")]
        [ShortDescription("1-32")]
        [ProtoEnum(Name = "FaderSelDawChanRange_OneToThirtyTwo")]
        OneToThirtyTwo
    }

    /// <summary>
    /// Explicit values 0 to 4 fix the wire and stored form independently of member order; the
    /// member names are kept from renaming so they stay readable by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum FaderTouchSensitivityMode
    {
        /// <summary>
        /// Low is 0, so an unset value falls back to the default sensitivity.
        /// </summary>
        [Description("Low (Default)")]
        Low = 0,

        [Description("Medium")]
        Medium = 1,

        [Description("Medium High")]
        MediumHigh = 2,

        [Description("High")]
        High = 3,

        [Description("Highest")]
        Highest = 4
    }

    /// <summary>
    /// Values are implicit and positional, 0 to 2.
    /// </summary>
    public enum FftAnalyserSpeed
    {
        Slow,
        Fast,
        Impulse
    }

    public enum FftOverlayControllerType
    {
        /// <summary>
        /// None is 0, so an unset overlay controller means no overlay.
        /// </summary>
        [Description("None")]
        None,

        [Description("Path")]
        Path,

        [Description("10-Band P-EQ")]
        Eq10,

        [Description("6-Band P-EQ")]
        Eq6
    }

    public enum FftOverlayPathFeedPoint
    {
        /// <summary>
        /// Values are implicit and positional; new feed points go at the end.
        /// </summary>
        [Description("PreEq")]
        PreEq,

        [Description("PostEq")]
        PostEq,

        [Description("PreFilter")]
        PreFilter,

        [Description("PostFilter")]
        PostFilter
    }

    public enum FftOverlaySectionFeedPoint
    {
        [Description("Pre")]
        Pre,

        [Description("Post")]
        Post
    }

    /// <summary>
    /// Enumerates the operations that can be initiated concerning files in the
    /// Recall database. File commands are preceded on the protocol by a FilesDir
    /// context (or else the target of the file operation is ambiguous), this
    /// directory must have previously been selected using a ChangeDir command. Not
    /// all commands are applicable to all directories, for example file deletion
    /// from the Fader directory is not permitted, as these system requirement files
    /// are centrally controlled, and file renaming within the Layers or Presets
    /// directories is not supported as there is no application yet identified as
    /// conceiveably requiring this feature.
    /// </summary>
    public enum FileCommand
    {
        /// <summary>
        /// The trailing comments list the directories each command applies to; Fader permits Copy
        /// and Move only, and Rename is limited to Create and Presets.
        /// </summary>
        Copy,   // Available for Create, Presets, Layers, Fader, UI:All
        Move,   // Available for Create, Presets, Layers, Fader, UI:All
        Delete, // Available for Create, Presets, Layers, UI:All
        Rename, // Available for Create, Presets, UI:All
        NewDir,   // Available for Create, Presets, Layers, UI:All
        SetAttributes,  // Available for Create, Presets, Layers, UI:All
        /// <summary>
        /// ChangeDir must come before the other commands so that the target directory of the file
        /// operation is known.
        /// </summary>
        ChangeDir,  // Available for All
        SetUserFilesMode,    // Available for All
        SetSystemTemplateFilesMode,  // Available for All
        ChangeDisk, // Available for All
        LocateDir, // Available for All
        SetUserTemplateFilesMode  // Available for All
    }

    /// <summary>
    /// A list of possible Storage or Recall components. Tagging files held in
    /// the templates directory with these categories gives the controlling
    /// client the optoin of restoring only files that pertain to a certain
    /// category of X-Rack functionality e.g. if only Panning data is to be
    /// restored on top of an entirely different set of layer/preset files, the
    /// controlling client can specify that only Panning tagged files be
    /// restored.
    /// </summary>
    public enum FileStorageCategory
    {
        /// <summary>
        /// Misc is 0, so a file with no category set falls into Misc.
        /// </summary>
        Misc,
        Panning,
        Formatting,
        Fader,
        Solo,
        BusRouting,
        Output,
        Monitor,
    }

    /// <summary>
    /// Indicates the shelving mode to be used by a Filter/EQ e.g. low shelve or
    /// high shelve. The meaning of these values is based on the interpretation
    /// as commonly used by engineers, and they do not neccessarily convey the
    /// EQ type in a processing sense e.g. despite the GSeries Low shelve being
    /// physically realised as an equal combination of a low-pass and a
    /// high-pass, this will be manifested in the interface with the "LowShelve"
    /// EQ mode. This is in contrast to the PRIRORA English which deals in the
    /// actual physical processes of the EQ. These modes inform the EQ when it
    /// is installed under the interface using descriptive names.
    /// </summary>
    public enum FiltEqSectionMode
    {
        /// <summary>
        /// Bell, Lpf and Hpf carry no ShortDescription, so any short label for them has to come
        /// from elsewhere.
        /// </summary>
        [Description("LowShelve")]
        [ShortDescription("LSh")]
        LowShelve,
        [Description("HighShelve")]
        [ShortDescription("HSh")]
        HighShelve,
        [Description("Bell")]
        Bell,
        [Description("LPF")]
        Lpf,
        [Description("HPF")]
        Hpf
    }

    /// <summary>
    /// The two main EQ types available in the FilterEQ4 DSP unit, EEQ and GEQ.
    /// These enum values are used to setup the top level EQType of the
    /// FilterEQ4 unit.
    /// </summary>
    public enum FiltEqType
    {
        [Description("E-Series")]
        [ShortDescription("E")]
        ESeries,
        [Description("G-Series")]
        [ShortDescription("G")]
        GSeries
    }

    /// <summary>
    /// Lists the possible states that the '80Hz HPF' and '300Hz HPF' buttons
    /// may be in.
    /// </summary>
    public enum FilterStatus
    {
        /// <summary>
        /// Unknown is 0, so an unset filter state is neither off nor on.
        /// </summary>
        Unknown,
        Off,
        On,
        /// <summary>
        /// Partial is reported when the selection is greater than 16 channels, so it does not mean
        /// the filters are mixed.
        /// </summary>
        Partial         // Indicating we are unsure of the filter state because the selection is greater than 16 channels
    }

    /// <summary>
    /// Lists the possible modes that filter editing may occur in.
    /// </summary>
    public enum FilterUpdateMode
    {
        [Description("Unknown")]
        Unknown,
        [Description("Edit Single")]
        EditSingle,
        [Description("Edit Group")]
        EditGroup,
        [Description("Edit All")]
        EditAll
    }

    public enum FlangerClassicCurve
    {
        Triangle,
        Sine
    }

    public enum FormatComponentType
    {
        Xyz,
        Sub,
        Transmission,
        Reception
    }

    /// <summary>
    /// Defines the current mode used by the format monitoring, d those formats are audited to determine whether or not Mute and/or Solo
    /// state is used.
    /// </summary>
    public enum FormatMonitoringMuteSoloMode
    {
        /// <summary>
        /// Mute is 0, so the default mode is exclusive.
        /// </summary>
        Mute,   // aka Exclusive
        Solo    // aka Inclusive
    }

    /// <summary>
    /// Indicates which frequency band an EQ/filter is or is to be operating in.
    /// </summary>
    public enum FrequencyBand
    {
        Lf,
        Hf
    }

    /// <summary>
    /// Contains the frequency options of the Fusion's HPF block.
    /// </summary>
    public enum FusionHpfFreq
    {
        /// <summary>
        /// Off is 0, so an unset HPF frequency means the filter is off.
        /// </summary>
        [Description("Off")]
        HpfFreq_Off,
        [Description("30Hz")]
        HpfFreq_30Hz,
        [Description("40Hz")]
        HpfFreq_40Hz,
        [Description("50Hz")]
        HpfFreq_50Hz
    }

    /// <summary>
    /// The input block of the Fusion (Formerly ChannelStrip Plus).
    /// </summary>
    public enum FusionProcessOrderBlock
    {
        /// <summary>
        /// Member order is positional and gives the stored value of each block.
        /// </summary>
        [Description("HPF")]
        HpfBlock,
        [Description("Vintage Drive")]
        VintageDriveBlock,
        [Description("Violet EQ")]
        VioletEqBlock,
        [Description("HF Compressor")]
        HfCompressorBlock,
        [Description("Stereo Image")]
        StereoImageBlock,
        [Description("Transformer")]
        TransformerBlock
    }

    /// <summary>
    /// Contains the frequency options of the violet EQ's high cuttoff.
    /// </summary>
    public enum FusionVioletEqHighCutOff
    {
        /// <summary>
        /// Values are implicit and ascend with frequency, 0 for 8kHz to 3 for 20kHz.
        /// </summary>
        [Description("8kHz")]
        HighShelfFreq_8kHz,
        [Description("12kHz")]
        HighShelfFreq_12kHz,
        [Description("16kHz")]
        HighShelfFreq_16kHz,
        [Description("20kHz")]
        HighShelfFreq_20kHz
    }

    /// <summary>
    /// Contains the frequency options of the violet EQ's low cutoff.
    /// </summary>
    public enum FusionVioletEqLowCutOff
    {
        /// <summary>
        /// Values are implicit and ascend with frequency, 0 for 30Hz to 3 for 90Hz.
        /// </summary>
        [Description("30Hz")]
        LowShelfFreq_30Hz,
        [Description("50Hz")]
        LowShelfFreq_50Hz,
        [Description("70Hz")]
        LowShelfFreq_70Hz,
        [Description("90Hz")]
        LowShelfFreq_90Hz
    }

    public enum GeneratorFunction
    {
        Generate1KTone,
        GenerateVariableTone,
        GenerateWhiteNoise,
        GeneratePinkNoise
    }

    /// <summary>
    /// Lists the available global colour brightness modes.
    /// </summary>
    public enum GlobalBrightnessType
    {
        /// <summary>
        /// Full is 0, so an unset brightness means full brightness; only Bright has a
        /// ShortDescription.
        /// </summary>
        [Description("Full")]
        [ProtoEnum(Name = "GlobalBrightnessType_Full")]
        Full,
        [Description("Bright")]
        [ShortDescription("Brht")]
        [ProtoEnum(Name = "GlobalBrightnessType_Bright")]
        Bright,
        [Description("Half")]
        [ProtoEnum(Name = "GlobalBrightnessType_Half")]
        Half,
        [Description("Dim")]
        [ProtoEnum(Name = "GlobalBrightnessType_Dim")]
        Dim,
        [Description("Dark")]
        [ProtoEnum(Name = "GlobalBrightnessType_Dark")]
        Dark
    }

    public enum GraphicEQGainRange
    {
        /// <summary>
        /// Values are implicit: 0 is the 6 dB range, 1 is 12 dB, 2 is 18 dB.
        /// </summary>
        dB6,
        dB12,
        dB18
    }

    public enum HeadphoneGainMode
    {
        /// <summary>
        /// Standard is 0, so an unset value follows the mode selected on the front panel rather
        /// than forcing one.
        /// </summary>
        [Description("Standard")]
        Standard,           // use the physically selected mode from the front panel
        [Description("High Sensitivity")]
        HighSensitivity,    // force high sensitivity mode
        [Description("High Impedance")]
        HighImpedance       // force high impedance mode
    }

    /// <summary>
    /// Explicit values fix the wire form, and member names are kept from renaming.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public enum HibernationSource
    {
        Tile = 0x00,
        Touch = 0x01,
        FromBack = 0x02,
        ManualStop = 0x03,
    }

    /// <summary>
    /// Explicit values fix the wire form, and member names are kept from renaming; None is 0 so an
    /// unset state is not hibernating.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")]
    public enum HibernationState
    {
        None = 0x00,
        Partial = 0x01,
        Full = 0x02,
    }

    /// <summary>
    /// Each key is its own bit, so keys combine with bitwise OR; left keys are the low four bits,
    /// right keys the high four, for example LCtrl plus RShift is 0x21.
    /// </summary>
    [Flags]
    public enum HidKeyboardModifierKeys
    {
        None = 0x00,
        LCtrl = 0x01,
        LShift = 0x02,
        LAlt = 0x04,
        LSuper = 0x08,

        RCtrl = 0x10,
        RShift = 0x20,
        RAlt = 0x40,
        RSuper = 0x80
    }

    public interface IHasAutoSection
    {
        AutoSection AutoSection { get; }
    }

    public interface IMightRequestScrollInput
    {
        bool RequestsScrollInput { get; }
    }

    public enum ImageManagementMode
    {
        /// <summary>
        /// StraightThrough is 0, so an unset mode passes the channels straight through.
        /// </summary>
        StraightThrough, // stereo mode. The router ignores the band widths and just passes 0 to 0, 1 to 1.
        ConfigurableWidth, // Lr Rs mode. Rather than just passing 1 to 1, pass 1 to the number according to bandwidth.
        Mono, // Mono mode. 1 to 1, 1 to 2.
        MonoLeft, // Pass 1 to 1 when channel 1 mono pressed
        MonoRight, // Pass 1 to 2 when channel 2 mono pressed
        MidSideEncode, // both encode 1, 1 to 2
        LeftPhaseInvert, // Routing is 1 to 1, for channel 1 include a TRANSFORM_DSP
        RightPhaseInvert // Routing is 1 to 2, for channel 1 include a TRANSFORM_DSP
    }

    public enum IndividualSelectSwitchMode
    {
        /// <summary>
        /// None is 0, so an unset switch mode does nothing.
        /// </summary>
        [Description("None")]
        [MenuItemHeader("None")]
        None,

        [Description("QuickLink")]
        [MenuItemHeader("QuickLink")]
        QuickLink,

        [Description("CopySource")]
        [MenuItemHeader("CopySource")]
        CopySource,

        [Description("CopyDest")]
        [MenuItemHeader("CopyDest")]
        CopyDest,

        [Description("PathPresetsSelected")]
        [MenuItemHeader("PathPresetsSelected")]
        PathPresetsSelected
    }

    public enum InputType
    {
        Mic,
        Line,
        Monitor,
        TrackBus
    }

    /// <summary>
    /// Stored as a byte; InputValidUnknown is 0, so an unset validity is neither valid nor invalid.
    /// </summary>
    public enum InputValidity : byte
    {
        InputValidUnknown,
        InputInvalid,
        InputValid,
        HalfIntensity
    }

    /// <summary>
    /// Helper class to match JUCE ModifierKey enum
    /// These are flags that can be OR'ed together, so we define them here.
    /// </summary>
    public static class JuceModifierKeys
    {
        /// <summary>
        /// Each modifier is a separate bit so they can be combined with OR; Shift and Alt together
        /// give 5.
        /// </summary>
        public const int ShiftModifier = 1 << 0; // 1
        public const int CtrlModifier = 1 << 1; // 2
        public const int AltModifier = 1 << 2; // 4
        public const int CommandModifier = 1 << 3; // 8
    }

    public enum KvmFunctions
    {
        /// <summary>
        /// Values are implicit and positional, so the trailing comments describe each layout and
        /// members are not grouped by screen; new layouts go at the end.
        /// </summary>
        Internal1LeftInternal2Right,            // Internal 1 on left, Internal 2 on right
        Internal1LeftAuxScreenRight,			// Internal 1 on left, AUX Input on right
        Internal1LeftUserPc1WithTouchRight,     // Internal 1 on left, User PC1 + Sidekick console emulator on right
        Internal1LeftUserPc2WithTouchRight,     // Internal 1 on left, User PC2 + Sidekick console emulator on right
        UserPc2WithTouchLeftInternal2Right,     // User PC2 + Sidekick console emulator on left, Internal 2 on right
        Internal2LeftAuxScreenRight,			// Internal 2 on left, AUX Input on right
        Internal2LeftUserPc1WithTouchRight,     // Internal 2 on left, User PC1 + Sidekick console emulator on right
        Internal2LeftUserPc2WithTouchRight,     // Internal 2 on left, User PC2 + Sidekick console emulator on right
        AuxScreenLeftInternal1Right,            // AUX Input on left, Internal 1 on right
        Internal1LeftInternal2RightExtPc1,      // Internal 1 on left, Internal 2 on right * Using external ethernet port for routing Internal2
        UserPc1WithTouchLeftInternal1Right,     // User PC1 + Sidekick console emulator on left, Internal 1 on right
        UserPc2WithTouchLeftInternal1Right,     // User PC2 + Sidekick console emulator on left, Internal 1 on right
        AuxScreenLeftInternal2Right,			// AUX Input on left, Internal 2 on right
        Internal2LeftInternal1RightExtPc1,      // Internal 2 on left, Internal 1 on right * Using external ethernet port for routing Internal1
        UserPc1WithTouchLeftInternal2Right,     // User PC1 + Sidekick console emulator on left, Internal 2 on right
        Internal2LeftInternal1Right             // Internal 2 on left, Internal 1 on right
    }

    /// <summary>
    /// Defines lists of the internal screens so that you only need one value to specify that you want to
    /// include all when querying.
    /// </summary>
    public enum KvmInternalScreenType
    {
        /// <summary>
        /// All is one value that stands for every internal screen in a query.
        /// </summary>
        None,
        All,
        Internal1,
        Internal3
    }

    /// <summary>
    /// Member names are kept from renaming so they stay readable by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    /// <summary>
    /// Defines the possible inputs that can be displayed on the four KVM screens.
    /// </summary>
    public enum KvmVideoInputType
    {
        Internal1,
        Internal3,
        UserPc1,
        UserPc2,
        AuxInput
    }

    public enum LargeFaderToSmallFaderFeed
    {
        /// <summary>
        /// NoFeed is 0, so an unset feed sends nothing to the small fader.
        /// </summary>
        [MenuItemHeader("No Feed")]
        NoFeed,
        [MenuItemHeader("Pre Large Fader")]
        PreLargeFader,
        [MenuItemHeader("After Large Fader")]
        AfterLargeFader
    }

    /// <summary>
    /// Enumerates some of the possible console operating modes that are defined.
    /// </summary>
    public enum LayerOption
    {
        /// <summary>
        /// Only None has a ProtoEnum name; the others use their member names on the wire, so
        /// renaming them changes their serialized form.
        /// </summary>
        [Description("None")]
        [ProtoEnum(Name = "LayerOption_None")]
        None,

        [Description("Pro Tools")]
        ProToolsHui,

        [Description("Logic Pro")]
        LogicProMcu,

        [Description("Cubase")]
        CubaseMcu,

        [Description("Ableton Live")]
        AbletonLiveMcu,

        [Description("Studio Pro/One")]
        StudioOneMcu,

        /// <summary>
        /// Unknown is not the default value and sits among the DAW entries, so it cannot be moved
        /// without shifting the values after it.
        /// </summary>
        [Description("Unknown")]
        Unknown,

        [Description("Plug-in Mixer")]
        PluginMixer,

        [Description("LUNA")]
        LunaMcu,

        [Description("Pyramix")]
        PyramixMcu,

        [Description("Mixbus")]
        MixbusMcu,

        [Description("REAPER")]
        ReaperMcu,

        [Description("MIDI CC")]
        MidiCc,

        [Description("DIGITAL PERFORMER")]
        DigitalPerformer,

        [Description("BITWIG")]
        Bitwig,

        [Description("SAMPLITUDE")]
        Samplitude,

        [Description("FL STUDIO")]
        FLStudio,
    }

    /// <summary>
    /// Member names are kept from renaming so they stay readable by name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum LayerType
    {
        User,
        System,
        Temporary
    }

    /// <summary>
    /// List of possible hosts to receive layer switches for bus controls.
    /// </summary>
    public enum LayeringTarget
    {
        /// <summary>
        /// The ProtoEnum names carry the enum name as a prefix, so changing a member name leaves
        /// the wire name unchanged.
        /// </summary>
        [Description("None")]
        [ProtoEnum(Name = "LayeringTarget_None")]
        None,

        [Description("DAW 1")]
        [ProtoEnum(Name = "LayeringTarget_Daw1")]
        Daw1,

        [Description("DAW 2")]
        [ProtoEnum(Name = "LayeringTarget_Daw2")]
        Daw2,

        [Description("DAW 3")]
        [ProtoEnum(Name = "LayeringTarget_Daw3")]
        Daw3,

        [Description("Plug-in Mixer")]
        [ProtoEnum(Name = "LayeringTarget_PluginMixer")]
        PluginMixer
    }

    /// <summary>
    /// Possible colour encodings of an LED colour variable sent to or from the DSP. The purpose of this encoding is
    /// to enable safe/visible display of colour information using the predefined seven X-Rack colours. The remaining values
    /// are also enumerated to enable unambigious visual indication during development when these values are encounted. The encoding
    /// allows a fixed primary colour to be maintained, independent of the TouchOSC currently displayed colour (for example when TouchOSC
    /// implements a new feature e.g. in the line encoding where 32 channels are shown, a new LedColourType can
    /// be added that indicated a '33rd red LED colour', thereby TouchOSC can take action in TCL to deal with these values as displayed
    /// on the LEDs, and thie same encoding used in the DSP also remains versioned correctly).
    /// </summary>
    public enum LedColourType : byte
    {
        /// <summary>
        /// Stored as a byte, so at most 256 colours; NotSet is 0 so an unset colour is not treated
        /// as white.
        /// </summary>
        [ProtoEnum(Name = "LedColourType_NotSet")]
        [MenuItemHeader("Not Set")]
        NotSet,

        [MenuItemHeader("White")]
        White,
        [MenuItemHeader("Red")]
        Red,
        [MenuItemHeader("Green")]
        Green,
        [MenuItemHeader("Blue")]
        Blue,
        [MenuItemHeader("Cyan")]
        Cyan,
        [MenuItemHeader("Magenta")]
        Magenta,
        [MenuItemHeader("Yellow")]
        Yellow,
        [MenuItemHeader("Orange")]
        Orange,
        [MenuItemHeader("Purple")]
        Purple,
        [MenuItemHeader("Light Green")]
        LightGreen,
        [MenuItemHeader("Pink")]
        Pink,
        [MenuItemHeader("Light Blue")]
        LightBlue,
        [MenuItemHeader("Lamp")]
        Lamp,
        [MenuItemHeader("Black")]
        Black
    }

    /// <summary>
    /// Possible status values to apply to an individual light indicator.
    /// </summary>
    public enum LedStatus
    {
        /// <summary>
        /// NotSet is pinned to 0 and the remaining states follow implicitly from 1, so their order
        /// is their wire value.
        /// </summary>
        [EnumMember] [ProtoEnum(Name = "LedStatus_NotSet")] NotSet = 0,
        Off,
        On,
        Flash,
        FastFlash,
        Dim,
        Pulse,
        FastPulse
    }
}
