/*
 * Declares the shared enumerations of the network types namespace, plus one delegate, and holds no
 * logic: each enum is a closed set of named integer values that other code stores, compares and
 * passes around. Most members carry display text as DescriptionAttribute, and some also as
 * ShortDescription or LegendDescription, kept apart from the member name. A few enums add
 * protobuf-net or data-contract attributes that set the names those serializers use. Members
 * without an explicit value are numbered from zero in declaration order, so inserting or
 * reordering members changes the number every later member holds.
 */
namespace PRIRORA.NetworkTypes
{
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The text attributes are uneven here: Input, Equaliser, Fader and Pan have no
    /// ShortDescription, and nine members (Filter, Equaliser, Dynamics, AuxRouting, SmallFader,
    /// LargeFader, Insert, StemRouting, Pan) have no LegendDescription. Any lookup of those texts
    /// has to cope with the attribute being absent. Values run from ProcessingOrder = 0 to Pan = 22
    /// in declaration order.
    /// </summary>
    public enum ProcessingSection
    {
        [ShortDescription("ProcOrd")]
        [LegendDescription("POrd")]
        [Description("Proc Order")]
        ProcessingOrder,

        [ShortDescription("Bus Rtg")]
        [LegendDescription("BRtg")]
        [Description("Bus Routing")]
        BusRouting,

        [LegendDescription("In")]
        [Description("Input")]
        Input,

        [ShortDescription("Ch In")]
        [LegendDescription("C In")]
        [Description("Channel Input")]
        ChannelInput,

        [ShortDescription("Mon In")]
        [LegendDescription("M In")]
        [Description("Monitor Input")]
        MonitorInput,

        [ShortDescription("Filt")]
        [Description("Filter")]
        Filter,

        [Description("EQ")]
        Equaliser,

        [ShortDescription("Dyn")]
        [Description("Dynamics")]
        Dynamics,

        [ShortDescription("Aux")]
        [Description("Aux Bus Routing")]
        AuxRouting,

        [LegendDescription("Fade")]
        [Description("Fader")]
        Fader,

        [ShortDescription("SF")]
        [Description("Small Fader")]
        SmallFader,

        [ShortDescription("LF")]
        [Description("Large Fader")]
        LargeFader,

        [ShortDescription("Ins")]
        [Description("Insert")]
        Insert,

        [ShortDescription("Dyn EQ")]
        [LegendDescription("D EQ")]
        [Description("Dynamic EQ")]
        DynamicEQ,

        [ShortDescription("Bus Cmp")]
        [LegendDescription("BCmp")]
        [Description("Bus Compressor")]
        BusCompressor,
        [ShortDescription("M/S De")]
        [LegendDescription("M/S")]
        [Description("M/S Decoder")]
        MSDecoder,
        [ShortDescription("MG/VCA")]
        [LegendDescription("MgVc")]
        [Description("MuteGroup/VCA")]
        MuteGroupAndVca,
        [ShortDescription("Stem")]
        [Description("Stem Bus Routing")]
        StemRouting,
        [ShortDescription("Master")]
        [LegendDescription("Mast")]
        [Description("Master Bus Routing")]
        MasterRouting,
        [ShortDescription("EQ/Flt")]
        [LegendDescription("EqFl")]
        [Description("EQ/Filters")]
        EqAndFilter,
        [ShortDescription("Gte/Cmp")]
        [LegendDescription("GCmp")]
        [Description("Gate/Comp")]
        GateAndComp,
        [ShortDescription("Dly/AllP")]
        [LegendDescription("D/AP")]
        [Description("Delay/All Pass")]
        DelayAndAllPass,
        [Description("Pan")]
        Pan
    }

    /// <summary>
    /// Unknown is 0, so a field of this type that is never assigned reads as Unknown.
    /// </summary>
    public enum ProjectClientType
    {
        Unknown,
        AudioServer,
        FrontPanel,
        Laptop
    }

    /// <summary>
    /// SaveAs carries the text "Save", so anything that shows or matches the Description sees
    /// "Save", not the member name.
    /// </summary>
    public enum ProjectCommand
    {
        [Description("Save")]
        SaveAs,

        [Description("Load")]
        Load,

        [Description("Clear")]
        Clear,

        [Description("Set Notes")]
        SetNotes
    }

    public enum ProjectItemType
    {
        PermanentNonIndexing,
        PermanentIndexing,
        TemporaryIndexed
    }

    public enum ProtectFilterMode
    {
        Full,
        Partial
    }

    [Obfuscation(Exclude = true)]
    public enum QueryMode
    {
        Compressed,
        Expanded
    }

    public enum RackGateLevelMode
    {
        Peak,
        RMS
    }

    public enum RealValueLinkingMode
    {
        [Description("Relative")]
        Relative,

        [Description("Absolute")]
        Absolute
    }

    public enum ReverbHallERType
    {
        RecordingRoom,
        Stadium,
        Cathedral,
        Tight,
        Ambience,
        Original
    }

    /// <summary>
    /// Only one member exists, ThirdOctave with value 0, which is also the default of any field of
    /// this type.
    /// </summary>
    public enum RtaScale
    {
        ThirdOctave,
    }


    public enum RtaSpeed
    {
        Slow,
        Fast,
        Impulse
    }

    /// <summary>
    /// NoSampleRate is 0, and the rates after it are not in ascending order: Rate48000 is 1,
    /// Rate96000 is 2, Rate32000 is 3, Rate44100 is 5 and Rate192000 is 9. Comparing members
    /// numerically therefore does not compare frequencies; the frequency has to come from which
    /// member it is.
    /// </summary>
    public enum SampleRate
    {
        [Description("n/a")]
        NoSampleRate = 0,

        [Description("48 kHz")]
        [ShortDescription("48k")]
        Rate48000,

        [Description("96 kHz")]
        [ShortDescription("96k")]
        Rate96000,

        [Description("32 kHz")]
        [ShortDescription("32k")]
        Rate32000,

        [Description("38.4 kHz")]
        [ShortDescription("38k4")]
        Rate38400,

        [Description("44.1 kHz")]
        [ShortDescription("44k1")]
        Rate44100,

        [Description("64 kHz")]
        [ShortDescription("64k")]
        Rate64000,

        [Description("88.2 kHz")]
        [ShortDescription("88k2")]
        Rate88200,

        [Description("176.4 kHz")]
        [ShortDescription("176k")]
        Rate176400,

        [Description("192 kHz")]
        [ShortDescription("192k")]
        Rate192000
    }

    /// <summary>
    /// SaveData is 0 and so the default of an unassigned field.
    /// </summary>
    public enum SaveRequestDataMode
    {
        SaveData,
        SaveOnlyChangedData,
        CopyData
    }

    /// <summary>
    /// Unknown is 0, so an unassigned status reads as Unknown rather than NoneLoaded.
    /// </summary>
    public enum SaveStatus
    {
        [Description("Unknown")]
        Unknown,

        [Description("None loaded")]
        NoneLoaded,

        [Description("Unsaved")]
        Unsaved,

        [Description("Saved to background file")]
        SavedToBackgroundFile,

        [Description("Saved to user file")]
        SavedToUserFile,

        [Description("Save/Load in progress")]
        SaveOrLoadInProgress
    }
    /// <summary>
    /// Backed by byte, so each value fits in one byte. The five members take 0 (Linear) to 4
    /// (SkewedLogarithmic); casting any other byte gives a value with no name.
    /// </summary>
    public enum ScaleType : byte
    {
        Linear,
        Logarithmic,
        Skew,
        SymmetricSkew,
        SkewedLogarithmic,
    }

    [Obfuscation(Exclude = true, Feature = "renaming")]
    public enum ScreenID
    {
        NotDefined = 0,

        /// <summary>
        /// NotDefined is pinned to 0 and Internal1 to 1, and the rest count on from there:
        /// Internal2 = 2, Internal3 = 3, Ts300SmallScreen = 4, External = 5.
        /// </summary>
        Internal1 = 1,
        Internal2,
        Internal3,
        Ts300SmallScreen,
        External 
    }

    /// <summary>
    /// ChannelView2 is appended last with value 5 rather than placed next to ChannelView (0).
    /// </summary>
    public enum ScreenViewMenuRootItem
    {
        [Description("Channel View")]
        ChannelView,

        [Description("Setup")]
        Setup,

        [Description("Automation")]
        Automation,

        [Description("Overview")]
        Overview,

        [Description("Effects")]
        Effects,

        [Description("Channel View 2")]
        ChannelView2,

    }

    /// <summary>
    /// These members carry only a ShortDescription and no Description, so their sole attached text
    /// is the four-letter label.
    /// </summary>
    public enum SelectSwitchManagerNavigationType
    {
        [ShortDescription("Next")]
        Next,

        [ShortDescription("NxtH")]
        NextHeld,

        [ShortDescription("Prev")]
        Previous,

        [ShortDescription("PrvH")]
        PreviousHeld
    }

    /// <summary>
    /// Default is pinned to 0, so an unassigned field reads as Default; the other modes follow as 1
    /// (PathPresets) to 6 (Query).
    /// </summary>
    public enum SelectSwitchesMode
    {
        Default = 0,
        PathPresets,
        QuickLinks,
        Copy,
        PermanentLinks,
        Vca,
        Query
    }

    public enum ServerConnectionCommand
    {
        Disconnect,
        Connect,
        UpdateSurfaceId
    }

    /// <summary>
    /// Disconnected is 0 and therefore the default. Disconnecting (9) and Connecting (10) come
    /// after the outcome states, so the numeric order does not follow the steps of a connection
    /// attempt.
    /// </summary>
    public enum ServerConnectionStatus
    {
        Disconnected,
        InvalidOrError,
        ConnectedNegotiating,
        ConnectedSuccessfully,
        ConnectedRequiresPassword,
        Full,
        RejectedConnection,
        IncompatibleVersions,
        DoesNotRecogniseUs,
        Disconnecting,
        Connecting
    }

    /// <summary>
    /// None is 0, so an unassigned command reads as None.
    /// </summary>
    public enum ServerConnectivityCommand
    {
        None,
        Disconnect,
        ConnectToRemote,
        ConnectToLocal,
        ClearOfflineServer,
        SetRemotePassword
    }

    public enum ServerDiscoveryStatus
    {
        Offline,
        Discovered
    }

    /// <summary>
    /// Values run on from AudioServer = 0 with no gaps, so the digits in a name are not its value.
    /// ControlSurface1 is 38, ControlSurface128 is 50, and UnSet is 55 rather than 0. That makes
    /// AudioServer, not UnSet, the value of an unassigned field.
    /// </summary>
    public enum ServerLocation
    {
        AudioServer,
        PreviewServer,
        FrontPanel,
        ControlSurface,
        MetersDisplay,
        OverviewScreen,
        HelpBrowser,
        SmallScreen,
        TestHarness,
        MeterDataManager,
        Standalone,
        OscEndPoint,

        MeterBridge,
        TabletBridge,
        MeterBridgeScreen2,
        MeterBridgeScreen3,
        MeterBridgeScreen4,
        MeterBridgeScreen5,
        MeterBridgeController,
        TinyScreen,
        AutomationMenu,
        EffectsMenu,
        ChannelView1,
        ChannelView2,
        SetupMenu,
        DscopeManager,
        AppManager,
        /// <summary>
        /// MeterBridgeScreen6 to MeterBridgeScreen12 (27 to 33) are not contiguous with
        /// MeterBridgeScreen2 to MeterBridgeScreen5 (14 to 17), so no single numeric range covers
        /// all meter bridge screens.
        /// </summary>
        MeterBridgeScreen6,
        MeterBridgeScreen7,
        MeterBridgeScreen8,
        MeterBridgeScreen9,
        MeterBridgeScreen10,
        MeterBridgeScreen11,
        MeterBridgeScreen12,
        MainMeterBridge1,
        MainMeterBridge2,
        MainMeterBridge3,
        ConnectionManager,
        ControlSurface1,
        ControlSurface2,
        ControlSurface3,
        ControlSurface4,
        ControlSurface5,
        ControlSurface6,
        ControlSurface7,
        ControlSurface8,
        ControlSurface9,
        ControlSurface10,
        ControlSurface11,
        ControlSurface12,
        ControlSurface128,
        ControlSurface129,
        ControlSurface130,
        Core1,
        Core2,
        UnSet,
        WebBridge,
        FunctionsServer,
        FunctionsServerSsetupKey,
        Local,
        ClientAssigner
    }

    [Obfuscation(Exclude = true)]
    public enum ShowMode
    {
        Routes,
        QuickControls,
        Faders
    }

    public enum SlotAssignmentCommand
    {
        AssignToSlot,
        DeassignFromSlot
    }

    public enum SnmpAuthenticationProtocol
    {
        [Description("MD5")]
        Md5,

		[Description("SHA")]
        Sha
    }

    public enum SnmpPrivacyProtocol
    {
        [Description("DES")]
        Des,

        [Description("Triple DES")]
        TripleDes,

        [Description("RENSAVIA-128")]
        Rensavia128,

        [Description("RENSAVIA-192")]
        Rensavia192,

        [Description("RENSAVIA-256")]
        Rensavia256,
    }

    [Obfuscation(Exclude = true)]
    public enum SoftKeyFunctionType
    {
        [Description("None")]
        NoSelection,

        [Description("DAW command")]
        DawCommand,

        [Description("Keyboard command")]
        KeyboardCommand
    }

    /// <summary>
    /// The values are written in hex but are just 0 to 9; NotSet's 0x000000 is the same 0 as 0x00.
    /// Because every member has an explicit value, reordering them would not change any group's
    /// number.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum SoftKeyGroupId
    {
        NotSet = 0x000000,
        MuteUser = 0x01,
        Menu = 0x02,
        ControlUser = 0x03,
        MasterUser = 0x04,
        SmallScreen = 0x05,
        Ts300UserA = 0x06,
        Ts300UserB = 0x07,
        Ts300UserC = 0x08,
        ChannelViewUserKeys = 0x09,
    }

    /// <summary>
    /// Values follow declaration order: SoloBusAll 0, SoloBus1 1, SoloBus2 2, SoloBusNone 3,
    /// AflBus1 4, AflBus2 5, PflBus1 6, PflBus2 7, SoloBus3 8, SoloBus4 9. SoloBus3 and SoloBus4
    /// are therefore not next to SoloBus1 and SoloBus2, and SoloBusNone sits in the middle, so code
    /// cannot treat the solo buses as one numeric range.
    /// </summary>
    public enum SoloBusToFeed
    {
        [Description("Solo A&B")]
        SoloBusAll,

        [Description("Solo A")]
        SoloBus1,

        [Description("Solo B")]
        SoloBus2,

        [Description("None")]
        SoloBusNone,

        [Description("AFL Bus 1")]
        AflBus1,

        [Description("AFL Bus 2")]
        AflBus2,

        [Description("PFL Bus 1")]
        PflBus1,

        [Description("PFL Bus 2")]
        PflBus2,

        [Description("Solo C")]
        SoloBus3,

        [Description("Solo D")]
        SoloBus4
    }

    /// <summary>
    /// UseGlobalSetting is 0, so an unassigned mode reads as UseGlobalSetting. Only SoloInFront and
    /// SoloInPlace have a ShortDescription (SIF and SIP).
    /// </summary>
    public enum SoloMode
    {
        [Description("Global")] UseGlobalSetting,
        [Description("PFL")] Pfl,
        [Description("AFL")] Afl,
        [ShortDescription("SIF")][Description("Solo In Front")]SoloInFront,
        [ShortDescription("SIP")][Description("Solo In Place")]SoloInPlace,
        [Description("VCA")] Vca,
    }

    /// <summary>
    /// Uncalibrated is 0 and so the default of an unassigned field.
    /// </summary>
    public enum FenledexMeterCalibrationMode
    {
        Uncalibrated,
        Auto,
        Sensitivity
    }

    public enum FenledexMeterFWeight
    {
        Z,
        A,
        C
    }

    public enum FenledexMeterTWeight
    {
        Fast,
        Slow,
        Impulse
    }

    /// <summary>
    /// Every member carries both a Description and an EnumMember attribute. LayerConfigPage, value
    /// 7, has a Description that names both the UF8 and UF1 pages, unlike the two single-page
    /// members before it.
    /// </summary>
    public enum Melmetra60ButtonGuiPageOption
    {
        [Description("Home Page")]
        [EnumMember]
        HomePage,

        [Description("Control Setup")]
        [EnumMember]
        ControlSetupPage,

        [Description("Plug-in Mixer")]
        [EnumMember]
        PluginMixerPage,

        [Description("PRIRORA 12 Mixer")]
        [EnumMember]
        Prirora12MixerPage,

        [Description("PRIRORA 18 Mixer")]
        [EnumMember]
        Prirora18MixerPage,

        [Description("UF8 Page")]
        [EnumMember]
        Uf8LayerConfigPage,

        [Description("UF1 Page")]
        [EnumMember]
        Uf1LayerConfigPage,

        [Description("UF8/UF1 Page")]
        [EnumMember]
        LayerConfigPage
    }

    public enum StereoIdentGainOption
    {
        AlignmentSignal,
        MeasurementSignal,
        PermittedMaxSignal
    }

    public enum StereoIdentType
    {
        Glits,
        Ebu
    }

    /// <summary>
    /// Backed by uint, with explicit values 0, 1 and 2, so the numbers stay fixed even if the
    /// members are reordered.
    /// </summary>
    public enum StereoMonitoringLegChoice : uint
    {
        [Description("Left")]
        Left = 0,
        [Description("Right")]
        Right = 1,
        [Description("L + R")]
        LeftAndRight = 2
    }

    /// <summary>
    /// Silence is 0, so an unassigned source reads as Silence.
    /// </summary>
    public enum StudioMonitorSource
    {
        [Description("Silence")]
        Silence,

        [Description("Monitor")]
        Monitor,

        [Description("Ext")]
        Ext,

        [Description("Aux 1/2")]
        Aux_1_2,

        [Description("Aux 3/4")]
        Aux_3_4,

        [Description("Aux 5/6")]
        Aux_5_6
    }

    [Obfuscation(Exclude = true)]
    public enum SwapMode
    {
        Tile,
        Bank
    }

    /// <summary>
    /// protobuf-net writes an enum as its integer value, so NotSet travels as 0 and PrePress to Off
    /// as 1 to 5. The ProtoEnum names apply only to the three members that carry one.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public enum SwitchEventType
    {
        [EnumMember]
        [ProtoEnum(Name = "SwitchEventType_NotSet")]
        NotSet,
        PrePress,
        Press,
        Release,

        [ProtoEnum(Name = "SwitchEventType_On")]
        On,

        [ProtoEnum(Name = "SwitchEventType_Off")]
        Off
    }

    /// <summary>
    /// Only Adat and Spdif carry a Description; the other eleven members have none.
    /// </summary>
    public enum SyncSource
    {
        Internal,

        Word,

        Rensavia,

        VideoPal,

        VideoNtsc,

        Madi,

        Ocp,

        Blacklight,

        Dante,

        MadiOnBlacklight,

        Video,

        [Description("ADAT")]
        Adat,

        [Description("S/PDIF")]
        Spdif
    }

    /// <summary>
    /// The member names differ from their texts: Polar is described as "Magnitude" and Complex as
    /// "Magn. &amp; Phase".
    /// </summary>
    public enum TfAnalyserAveragingMode
    {
        [Description("Magnitude")]
        Polar,

        [Description("Magn. & Phase")]
        Complex
    }

    /// <summary>
    /// The length in the Description doubles with each step, so the member with value n is
    /// described as 128 times 2 to the n. For example, Fft1K is 3, and 128 × 2³ = 1024, described
    /// as "1k".
    /// </summary>
    public enum TfAnalyserFftLength
    {
        [Description("128")]
        Fft128,

        [Description("256")]
        Fft256,

        [Description("512")]
        Fft512,

        [Description("1k")]
        Fft1K,

        [Description("2k")]
        Fft2K,

        [Description("4k")]
        Fft4K,

        [Description("8k")]
        Fft8K,

        [Description("16k")]
        Fft16K,

        [Description("32k")]
        Fft32K,

        [Description("64k")]
        Fft64K,

        [Description("128k")]
        Fft128K,

        [Description("256k")]
        Fft256K,

        [Description("512k")]
        Fft512K
    }

    /// <summary>
    /// None is 0 and the default, so an unassigned graph selection shows nothing.
    /// </summary>
    public enum TfAnalyserGraph
    {
        [Description("None")]
        None,

        [Description("Magnitude")]
        Mag,

        [Description("Phase")]
        Phase,

        [Description("Impulse Response")]
        Ir
    }

    public enum TfAnalyserIrDisplayMode
    {
        [Description("Linear")]
        Linear,

        [Description("Log")]
        Log,

        [Description("ETC")]
        Etc
    }

    public enum TileObjectDisplayMode
    {
        /// <summary>
        /// The type-name prefix keeps On and Off apart from same-named members in other enums,
        /// because in a .proto schema, enum value names share the scope that encloses the enum.
        /// </summary>
        [Description("On")]
        [ProtoEnum(Name = "TileObjectDisplay_On")]
        On,

        [Description("Dim")]
        [ProtoEnum(Name = "TileObjectDisplay_Dim")]
        Dim,

        [Description("Off")]
        [ProtoEnum(Name = "TileObjectDisplay_Off")]
        Off
    }

    [Obfuscation(Exclude = true, Feature = "renaming")]
    public enum TileScreenSaverState
    {
        Off,
        On
    }

    /// <summary>
    /// Interactive is described as "Test", and WhackAMole is described as "Mole" with the ProtoEnum
    /// name TileTestModeType_Mole, so the text, the serialized name and the C# name can all differ
    /// for one member.
    /// </summary>
    public enum TileTestModeType
    {
        [Description("Off")]
        [ShortDescription("Off")]
        [ProtoEnum(Name = "TileTestModeType_Off")]
        Off,

        [Description("Test")]
        [ShortDescription("Test")]
        [ProtoEnum(Name = "TileTestModeType_Interactive")]
        Interactive,

        [Description("Soak")]
        [ShortDescription("Soak")]
        [ProtoEnum(Name = "TileTestModeType_Soak")]
        Soak,

        [Description("Mole")]
        [ShortDescription("Mole")]
        [ProtoEnum(Name = "TileTestModeType_Mole")]
        WhackAMole
    }

    /// <summary>
    /// Description texts are not unique here: "Channel Tile" is used by both LiveChannel and
    /// BroadcastControl, "Master Tile" by BroadcastMaster and Ts300Master, and "Meter Tile with
    /// Screen" by Ts300MasterWithTiny and Ts400MasterWithTiny. A text therefore cannot be mapped
    /// back to a single member. Unknown is 0, the default, and the only member with a ProtoEnum
    /// name.
    /// </summary>
    public enum TileType
    {
        [Description("Unknown Tile")]
        [ProtoEnum(Name = "TileType_Unknown")]
        Unknown,

        [Description("Channel Tile")]
        LiveChannel,

        [Description("Control Tile")]
        LiveControl,

        [Description("L500 Master Tile")]
        L500Master,

        [Description("L200 Master Tile")]
        L200Master,

        [Description("L100 Master Tile")]
        L100Master,

        [Description("L300 Master Tile")]
        L300Master,

        [Description("Expander Tile")]
        LiveExpander,

        /// <summary>
        /// PriroraPartNumber is present only on tiles that carry this attribute. Code that reads
        /// it has to allow it to be absent.
        /// </summary>
        [Description("Fader Tile with Meters")]
        [PriroraPartNumber("62A7132Xn")]
        BroadcastChannel,

        [Description("Master Tile")]
        [PriroraPartNumber("62A6136Xn")]
        BroadcastMaster,

        [Description("Channel Tile")]
        [PriroraPartNumber("62A6138Xn")]
        BroadcastControl,

        [Description("TCR Power Tile")]
        BroadcastTcrPower,

        [Description("Fader Tile without Meters")]
        [PriroraPartNumber("628432Xn")]
        Ts300Channel,

        [Description("Master Tile")]
        [PriroraPartNumber("628436Xn")]
        Ts300Master,

        [Description("Meter Tile with Screen")]
        [PriroraPartNumber("628438Xn")]
        Ts300MasterWithTiny,

        /// <summary>
        /// This member and Ts300MasterWithTiny have the same Description and differ only in their
        /// PriroraPartNumber text.
        /// </summary>
        [Description("Meter Tile with Screen")]
        [PriroraPartNumber("628438XF")]
        Ts400MasterWithTiny,

        [Description("L350/L550/L650 Control Tile")]
        Lx50Control,

        [Description("PRIRORA UF8")]
        NucleusX,

        [Description("PRIRORA UC1")]
        PluginController,

        [Description("L450 Master Tile")]
        L450Master,

        [Description("L650 Master Tile")]
        L650Master,

        [Description("Misc Functions Tile")]
        LiveMiscFuncTile,

        [Description("PRIRORA 12")]
        Prirora12,

        [Description("PRIRORA UF1")]
        UF1,

        [Description("Oracle Encoder Tile")]
        OSeriesEncoderTile,

        [Description("Oracle Large Fader Tile")]
        OSeriesLargeFaderTile,

        [Description("Oracle Centre Fader Tile")]
        OSeriesCentreFaderTile,

        [Description("Oracle Centre Monitor Tile")]
        OSeriesCentreMonitorTile,

        [Description("Oracle Centre Master Tile")]
        OSeriesCentreMasterTile,

        [Description("PRIRORA 18")]
        Prirora18,

        [Description("Odyssey Small Fader Tile")]
        OdysseySmallFaderTile,

        [Description("Odyssey Encoder Tile")]
        OdysseyEncoderTile
    }

    /// <summary>
    /// Silence is 0 and is described as "None", not "Silence".
    /// </summary>
    public enum ToneBusSource
    {
        [Description("None")]
        Silence,

        [Description("Oscillator")]
        Oscillator,

        [Description("Ext 4")]
        Ext4
    }

    /// <summary>
    /// TouchOn is 0, so an unassigned event reads as TouchOn rather than TouchOff.
    /// </summary>
    public enum TouchEventType
    {
        TouchOn,

        TouchOff
    }

    /// <summary>
    /// Off is 0 and so the default of an unassigned field.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum TransmissionMode
    {
        [Description("Off")]
        Off,

        [Description("Rehearsal")]
        Rehearsal,

        [Description("On Air")]
        OnAir
    }

    /// <summary>
    /// The explicit values skip 1, so casting 1 to this type gives a value with no name, and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    public enum Uf1LargeDisplayGraphicsHuiLayoutSubMode
    {
        Normal = 0x00,

        PluginMode = 0x02,

        Fader = 0x03
    }

    public enum UnitsSystem
    {
        Metric,
        Imperial
    }

    /// <summary>
    /// UpToDate is 0, so an unassigned state reads as UpToDate.
    /// </summary>
    public enum UpdaterState
    {
        UpToDate,
        Checking,
        DownloadAvailable,
        Downloading,
        InstallerReady,
        Installing,
    }

    public enum UsbAudioDeviceMeterProcessingType
    {
        AudioDeviceLinearSignalMeterProcessingType,
        AudioDeviceCompressorMeterProcessingType
    }

    /// <summary>
    /// Backed by short, with explicit values 0 to 2, so each value fits in two bytes and keeps its
    /// number if the members are reordered.
    /// </summary>
    public enum UsbAudioDeviceMeterType : short
    {
        Prirora12LinearSignalMeterType = 0,
        Prirora18LinearSignalMeterType = 1,
        Prirora18CompressorMeterType = 2
    }

    /// <summary>
    /// Explicit values 0 to 3 fix each source's number, whether it is sent through protobuf-net or
    /// stored; Unknown = 0 is the default.
    /// </summary>
    public enum UsbSendSource
    {
        [Description("Unknown USB Send Source")]
        [ProtoEnum(Name = "UsbSendSource_Unknown")]
        Unknown = 0,

        [Description("Loopback")]
        [ProtoEnum(Name = "UsbSendSource_Loopback")]
        Loopback = 1,

        [Description("S/PDIF")]
        [ProtoEnum(Name = "UsbSendSource_Spdif")]
        Spdif = 2,

        [Description("Talkback")]
        [ProtoEnum(Name = "UsbSendSource_Talkback")]
        Talkback = 3
    }

    /// <summary>
    /// Any method that takes an int major version and returns a MementoSerializationScheme fits
    /// this delegate. Which scheme a given version yields is decided entirely by the method bound
    /// to it.
    /// </summary>
    public delegate MementoSerializationScheme SerializationSchemeDelegate(int majorVer);

    /// <summary>
    /// None is 0 and the only member with a ProtoEnum name. Several Description texts contain
    /// non-ASCII characters ("°" in the two GUI entries, "Ø" for Polarity), so the source encoding
    /// and any text handling must keep them intact.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum UserKeyAssignment
    {
        [Description("None")]
        [ProtoEnum(Name = "UserKeyAssignment_None")]
        None,

        [Description("Dim")]
        MonitorDim,

        [Description("Cut")]
        MonitorCut,

        [Description("Mono Sum")]
        MonitorMonoSum,

        [Description("Alt")]
        MonitorAltOutput,

        [Description("Invert Phase Left")]
        MonitorInvertPhaseLeft,

        [Description("Talkback")]
        ActivateTalkback,

        [Description("360° PRIRORA12 GUI")]
        Prirora12GUI,

        [Description("360° PRIRORA18 GUI")]
        Prirora18GUI,

        [Description("Line")]
        Line,

        [Description("HPF")]
        Hpf,

        [Description("4K")]
        FourK,

        [Description("Ø")]
        Polarity,

        [Description("Meter Source")]
        FrontPanelMeterSource,
    }

}
