/*
 * Defines the shared base for the "prepare" argument objects, which are serialized both by
 * protobuf-net and by the DataContract serializer. The protobuf-net side finds subtypes through
 * the numbered ProtoInclude attributes. The DataContract side gets them from a static type set
 * that the KnownType attribute reaches through GetKnownTypes, and AddKnownTypes can extend that
 * set at run time under a lock. Each instance carries input and output validity, display style,
 * base LED colour, units, a set of alternative legend strings and the set of surface ids that
 * touched it. LegendNotLongerThan chooses the longest legend that fits a character budget, or
 * optionally compacts the shortest one. ToString and TouchedByDiagString build diagnostic text
 * from these values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.UtilsLib;
using Model = PRIRORA.NetworkTypes.Model;

namespace PRIRORA.NetworkTypes
{
    // Each ProtoInclude number is the wire field tag protobuf-net writes to say which subtype
    // follows. A number must stay tied to its type, or data from another peer would decode as the
    // wrong class. A number must also differ from this class's own ProtoMember tags, 1 to 7.
    // KnownType("GetKnownTypes") names the static method below by string, so renaming that method
    // breaks DataContract serialization. This set of attributes covers only protobuf-net, and the
    // HashSet below covers only the DataContract serializer, so a new subtype has to appear in
    // both for both serializers to accept it.
    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(RealPrepareEventArgs))]
    [ProtoInclude(101, typeof(IntPrepareEventArgs))]
    [ProtoInclude(102, typeof(MeterPrepareEventArgs))]
    [ProtoInclude(104, typeof(MeterGraphPrepareEventArgs))]
    [ProtoInclude(105, typeof(ProcessingOrderPrepareEventArgs))]
    [ProtoInclude(106, typeof(EnumPrepareEventArgs<DelayMode>))]
    [ProtoInclude(107, typeof(EnumPrepareEventArgs<SampleRate>))]
    [ProtoInclude(108, typeof(EnumPrepareEventArgs<UnitsSystem>))]
    [ProtoInclude(109, typeof(EnumPrepareEventArgs<LedColourType>))]
    [ProtoInclude(110, typeof(EnumPrepareEventArgs<PRIRORA.NetworkTypes.TimecodeLib.eFrameRate>))]
    [ProtoInclude(111, typeof(EnumPrepareEventArgs<AnalogueInputMode>))]
    [ProtoInclude(112, typeof(EnumPrepareEventArgs<ChannelSource>))]
    [ProtoInclude(113, typeof(EnumPrepareEventArgs<ConnectivityMode>))]
    [ProtoInclude(114, typeof(EnumPrepareEventArgs<NoteValue>))]
    [ProtoInclude(115, typeof(EnumPrepareEventArgs<PathMainSoloFeedPoint>))]
    [ProtoInclude(116, typeof(EnumPrepareEventArgs<PhaseScopeLeqIntegration>))]
    [ProtoInclude(117, typeof(EnumPrepareEventArgs<PhaseScopeMeterType>))]
    [ProtoInclude(118, typeof(EnumPrepareEventArgs<PhaseScopePeakHoldTime>))]
    [ProtoInclude(119, typeof(EnumPrepareEventArgs<ReverbHallERType>))]
    [ProtoInclude(120, typeof(EnumPrepareEventArgs<SoloBusToFeed>))]
    [ProtoInclude(121, typeof(EnumPrepareEventArgs<SyncSource>))]
    [ProtoInclude(122, typeof(EnumPrepareEventArgs<CueManagerMode>))]
    [ProtoInclude(123, typeof(EnumPrepareEventArgs<AutomationSceneRecallMode>))]
    [ProtoInclude(124, typeof(EnumPrepareEventArgs<BacklightColour>))]
    [ProtoInclude(125, typeof(EnumPrepareEventArgs<Model>))]
    [ProtoInclude(126, typeof(EnumPrepareEventArgs<BusCompAttack>))]
    [ProtoInclude(127, typeof(EnumPrepareEventArgs<BusCompRelease>))]
    [ProtoInclude(128, typeof(EnumPrepareEventArgs<BusCompRatio>))]
    [ProtoInclude(129, typeof(EnumPrepareEventArgs<MasterTileMuteUserMode>))]
    [ProtoInclude(130, typeof(EnumPrepareEventArgs<PannerDownmix>))]
    [ProtoInclude(131, typeof(EnumPrepareEventArgs<PathLabelLcd>))]
    [ProtoInclude(132, typeof(EnumPrepareEventArgs<PhysicalModel>))]
    [ProtoInclude(133, typeof(EnumPrepareEventArgs<StereoChannelMonoMode>))]
    [ProtoInclude(134, typeof(EnumPrepareEventArgs<SoloChannelDirectInput>))]
    [ProtoInclude(135, typeof(EnumPrepareEventArgs<QueryMode>))]
    [ProtoInclude(136, typeof(EnumPrepareEventArgs<ShowMode>))]
    [ProtoInclude(137, typeof(EnumPrepareEventArgs<StereoMonitoringLegChoice>))]
    [ProtoInclude(138, typeof(EnumPrepareEventArgs<BassManagementFilterOrder>))]
    [ProtoInclude(139, typeof(EnumPrepareEventArgs<FormatMonitoringMuteSoloMode>))]
    [ProtoInclude(140, typeof(EnumPrepareEventArgs<AutoBpmSignalType>))]
    [ProtoInclude(141, typeof(EnumPrepareEventArgs<DynamicsFilterType>))]
    [ProtoInclude(142, typeof(EnumPrepareEventArgs<StereoIdentType>))]
    [ProtoInclude(143, typeof(EnumPrepareEventArgs<StereoIdentGainOption>))]
    [ProtoInclude(144, typeof(EnumPrepareEventArgs<GeneratorFunction>))]
    [ProtoInclude(145, typeof(EnumPrepareEventArgs<StudioMonitorSoloSource>))]
    [ProtoInclude(146, typeof(EnumPrepareEventArgs<StudioMonitorMonitorSource>))]
    [ProtoInclude(147, typeof(EnumPrepareEventArgs<MonitorSectionMainMonitorMode>))]
    [ProtoInclude(148, typeof(EnumPrepareEventArgs<MonitorSectionMainMonitorSource>))]
    [ProtoInclude(149, typeof(EnumPrepareEventArgs<MonitorSectionAFLSource>))]
    [ProtoInclude(150, typeof(EnumPrepareEventArgs<MonitorSectionPFLSource>))]
    [ProtoInclude(151, typeof(EnumPrepareEventArgs<MiscLevelMode>))]
    [ProtoInclude(152, typeof(EnumPrepareEventArgs<DownMixerAttenuation>))]
    [ProtoInclude(153, typeof(EnumPrepareEventArgs<PathFaderType>))]
    [ProtoInclude(154, typeof(EnumPrepareEventArgs<BusFeedPoint>))]
    [KnownType("GetKnownTypes")]
    [ProtoInclude(156, typeof(TimecodeSourcePrepareEventArgs))]
    [ProtoInclude(157, typeof(LissajousGraphPrepareEventArgs))]
    [ProtoInclude(158, typeof(JellyfishGraphPrepareEventArgs))]
    [ProtoInclude(159, typeof(EnumPrepareEventArgs<RedundancyRank>))]
    [ProtoInclude(160, typeof(RegularityRegularPrepareEventArgs))]
    [ProtoInclude(161, typeof(EnumPrepareEventArgs<MultiBandCompSoloSource>))]
    [ProtoInclude(162, typeof(EnumPrepareEventArgs<LoudnessMeterMode>))]
    [ProtoInclude(163, typeof(EnumPrepareEventArgs<SwapMode>))]
    [ProtoInclude(164, typeof(EnumPrepareEventArgs<LoudnessDisplayMode>))]
    [ProtoInclude(165, typeof(EnumPrepareEventArgs<LoudnessUnitsStyle>))]
    [ProtoInclude(166, typeof(EnumPrepareEventArgs<LoudnessMeterScaleMax>))]
    [ProtoInclude(168, typeof(EnumPrepareEventArgs<FaderFeelMode>))]
    [ProtoInclude(169, typeof(EnumPrepareEventArgs<KvmDisplayConnections>))]
    [ProtoInclude(170, typeof(EnumPrepareEventArgs<MonitorSectionId>))]
    [ProtoInclude(171, typeof(EnumPrepareEventArgs<PathProcessingLocation>))]
    [ProtoInclude(172, typeof(EnumPrepareEventArgs<PathLinkMode>))]
    [ProtoInclude(173, typeof(EnumPrepareEventArgs<PathNumberingScheme>))]
    [ProtoInclude(174, typeof(EnumPrepareEventArgs<VideoFormat>))]
    [ProtoInclude(175, typeof(EnumPrepareEventArgs<TransmissionMode>))]
    [ProtoInclude(176, typeof(EnumPrepareEventArgs<DawType>))]
    [ProtoInclude(177, typeof(EnumPrepareEventArgs<AmbisonicsMultiSpeakerDecoderType>))]
    [ProtoInclude(178, typeof(DeltaPrepareEventArgs))]
    [ProtoInclude(179, typeof(EnumPrepareEventArgs<AmbisonicsDecoderOutputTarget>))]
    [ProtoInclude(180, typeof(EnumPrepareEventArgs<AmbisonicsBinauralVirtualSpeakerArray>))]
    [ProtoInclude(181, typeof(EnumPrepareEventArgs<AmbisonicsBinauralHrtfData>))]
    [ProtoInclude(182, typeof(EnumPrepareEventArgs<AmbisonicsRegularArrayShelfFreq>))]
    [ProtoInclude(183, typeof(EnumPrepareEventArgs<AmbisonicsComponentOrdering>))]
    [ProtoInclude(184, typeof(EnumPrepareEventArgs<AmbisonicsNormalisation>))]
    [ProtoInclude(185, typeof(EnumPrepareEventArgs<BlacklightPortMode>))]
    [ProtoInclude(186, typeof(EnumPrepareEventArgs<DawAutoMode>))]
    [ProtoInclude(187, typeof(EnumPrepareEventArgs<HibernationState>))]
    [ProtoInclude(188, typeof(EnumPrepareEventArgs<HibernationSource>))]
    [ProtoInclude(189, typeof(EnumPrepareEventArgs<AmbisonicsDecoderMultiSpeakerFormat>))]
    [ProtoInclude(190, typeof(EnumPrepareEventArgs<AmbisonicsOrder>))]
    [ProtoInclude(191, typeof(EnumPrepareEventArgs<AmbisonicsDecoderMode>))]
    [ProtoInclude(192, typeof(EnumPrepareEventArgs<PathSelectMode>))]
    [ProtoInclude(193, typeof(EnumPrepareEventArgs<AutoPanLfoShape>))]
    [ProtoInclude(194, typeof(EnumPrepareEventArgs<TfAnalyserFftLength>))]
    [ProtoInclude(195, typeof(EnumPrepareEventArgs<TfAnalyserIrDisplayMode>))]
    [ProtoInclude(196, typeof(EnumPrepareEventArgs<TfAnalyserAveragingMode>))]
    [ProtoInclude(197, typeof(EnumPrepareEventArgs<TfAnalyserGraph>))]
    [ProtoInclude(198, typeof(EnumPrepareEventArgs<MonitorSectionFormatComponentSwitchMode>))]
    [ProtoInclude(199, typeof(EnumPrepareEventArgs<AutomationMode>))]
    [ProtoInclude(200, typeof(EnumPrepareEventArgs<AmbisonicsTranscoderInputFormat>))]
    [ProtoInclude(201, typeof(EnumPrepareEventArgs<AmbisonicsDecoderSpeakerPairWidth>))]
    [ProtoInclude(202, typeof(EnumPrepareEventArgs<PhysicalPortMode>))]
    [ProtoInclude(203, typeof(EnumPrepareEventArgs<SnmpPrivacyProtocol>))]
    [ProtoInclude(204, typeof(EnumPrepareEventArgs<SnmpAuthenticationProtocol>))]
    [ProtoInclude(205, typeof(EnumPrepareEventArgs<MasterTileMuteOrMuteUserMode>))]
    [ProtoInclude(206, typeof(EnumPrepareEventArgs<ScreenID>))]
    [ProtoInclude(207, typeof(EnumPrepareEventArgs<DeviceListSortingType>))]
    [ProtoInclude(208, typeof(EnumPrepareEventArgs<DynamicEqTriggerMode>))]
    [ProtoInclude(209, typeof(EncryptedTextPrepareEventArgs))]
    [ProtoInclude(210, typeof(EnumPrepareEventArgs<FftOverlayPathFeedPoint>))]
    [ProtoInclude(211, typeof(EnumPrepareEventArgs<FftOverlayControllerType>))]
    [ProtoInclude(212, typeof(EnumPrepareEventArgs<FftOverlaySectionFeedPoint>))]
    [ProtoInclude(213, typeof(EnumPrepareEventArgs<BlitzerNominalRatio>))]
    [ProtoInclude(214, typeof(EnumPrepareEventArgs<OscDeviceType>))]
    [ProtoInclude(215, typeof(EnumPrepareEventArgs<SoftKeyFunctionType>))]
    [ProtoInclude(216, typeof(ScrollPrepareEventArgs))]
    [ProtoInclude(217, typeof(EnumPrepareEventArgs<NucleusXGraphicsLowZoneMode>))]
    [ProtoInclude(218, typeof(EnumPrepareEventArgs<NcGraphicsTopMode>))]
    [ProtoInclude(219, typeof(EnumPrepareEventArgs<DawAutoStatus>))]
    [ProtoInclude(220, typeof(EnumPrepareEventArgs<NcGraphicsHuiLayoutSubMode>))]
    [ProtoInclude(221, typeof(EnumPrepareEventArgs<NcGraphicsMcuLayoutSubMode>))]
    [ProtoInclude(222, typeof(EnumPrepareEventArgs<PrimarySourceExpanderTimeConstant>))]
    [ProtoInclude(223, typeof(EnumPrepareEventArgs<PrimarySourceExpanderDetectorMode>))]
    [ProtoInclude(224, typeof(EnumPrepareEventArgs<NcUc1GraphicsMode>))]
    [ProtoInclude(225, typeof(EnumPrepareEventArgs<AudioProcessingPack>))]
    [ProtoInclude(226, typeof(EnumPrepareEventArgs<TileScreenSaverState>))]
    [ProtoInclude(227, typeof(EnumPrepareEventArgs<DigitalAudioProtocol>))]
    [ProtoInclude(229, typeof(EnumPrepareEventArgs<LoopbackSource>))]
    [ProtoInclude(230, typeof(EnumPrepareEventArgs<UserKeyAssignment>))]
    [ProtoInclude(231, typeof(EnumPrepareEventArgs<HeadphoneGainMode>))]
    [ProtoInclude(232, typeof(EnumPrepareEventArgs<DbSoundscapeMappingArea>))]
    [ProtoInclude(233, typeof(EnumPrepareEventArgs<DbSoundscapeAxis>))]
    [ProtoInclude(234, typeof(EnumPrepareEventArgs<DbSoundscapeDelay>))]
    [ProtoInclude(235, typeof(SelectableItemListPrepareArgs))]
    [ProtoInclude(244, typeof(EnumPrepareEventArgs<MeterScale>))]
    public class PrepareEventArgs : AssignerArgs, ICloneable
    {
        #region KnownTypes

        /// <summary>
        /// This is the list handed to the DataContract serializer. It also holds types that have no
        /// ProtoInclude tag, such as the nested DspPeakSourceInfo and the non-generic
        /// EnumPrepareEventArgs. Being a HashSet, it keeps one entry per type, so adding the same
        /// type twice changes nothing. The set also serves as the lock object for AddKnownTypes and
        /// GetKnownTypes.
        /// </summary>
        private static readonly HashSet<Type> _knownTypes = new HashSet<Type>
        {
            typeof(RealPrepareEventArgs),
            typeof(IntPrepareEventArgs),
            typeof(MeterPrepareEventArgs),
            typeof(MeterPrepareEventArgs.DspPeakSourceInfo),
            typeof(MeterGraphPrepareEventArgs),
            typeof(ProcessingOrderPrepareEventArgs),
            typeof(EnumPrepareEventArgs),
            typeof(EnumPrepareEventArgs<DelayMode>),
            typeof(EnumPrepareEventArgs<SampleRate>),
            typeof(EnumPrepareEventArgs<UnitsSystem>),
            typeof(EnumPrepareEventArgs<LedColourType>),
            typeof(EnumPrepareEventArgs<eFrameRate>),
            typeof(EnumPrepareEventArgs<AnalogueInputMode>),
            typeof(EnumPrepareEventArgs<ChannelSource>),
            typeof(EnumPrepareEventArgs<ConnectivityMode>),
            typeof(EnumPrepareEventArgs<NoteValue>),
            typeof(EnumPrepareEventArgs<PathMainSoloFeedPoint>),
            typeof(EnumPrepareEventArgs<PhaseScopeLeqIntegration>),
            typeof(EnumPrepareEventArgs<PhaseScopeMeterType>),
            typeof(EnumPrepareEventArgs<PhaseScopePeakHoldTime>),
            typeof(EnumPrepareEventArgs<ReverbHallERType>),
            typeof(EnumPrepareEventArgs<SoloBusToFeed>),
            typeof(EnumPrepareEventArgs<SyncSource>),
            typeof(EnumPrepareEventArgs<CueManagerMode>),
            typeof(EnumPrepareEventArgs<AutomationSceneRecallMode>),
            typeof(EnumPrepareEventArgs<BacklightColour>),
            typeof(EnumPrepareEventArgs<Model>),
            typeof(EnumPrepareEventArgs<BusCompAttack>),
            typeof(EnumPrepareEventArgs<BusCompRelease>),
            typeof(EnumPrepareEventArgs<BusCompRatio>),
            typeof(EnumPrepareEventArgs<MasterTileMuteUserMode>),
            typeof(EnumPrepareEventArgs<PannerDownmix>),
            typeof(EnumPrepareEventArgs<PathLabelLcd>),
            typeof(EnumPrepareEventArgs<PathProcessingLocation>),
            typeof(EnumPrepareEventArgs<PhysicalModel>),
            typeof(EnumPrepareEventArgs<StereoChannelMonoMode>),
            typeof(EnumPrepareEventArgs<SoloChannelDirectInput>),
            typeof(EnumPrepareEventArgs<QueryMode>),
            typeof(EnumPrepareEventArgs<ShowMode>),
            typeof(EnumPrepareEventArgs<StereoMonitoringLegChoice>),
            typeof(EnumPrepareEventArgs<BassManagementFilterOrder>),
            typeof(EnumPrepareEventArgs<FormatMonitoringMuteSoloMode>),
            typeof(EnumPrepareEventArgs<AutoBpmSignalType>),
            typeof(EnumPrepareEventArgs<DynamicsFilterType>),
            typeof(EnumPrepareEventArgs<StereoIdentType>),
            typeof(EnumPrepareEventArgs<StereoIdentGainOption>),
            typeof(EnumPrepareEventArgs<GeneratorFunction>),
            typeof(EnumPrepareEventArgs<StudioMonitorSoloSource>),
            typeof(EnumPrepareEventArgs<StudioMonitorMonitorSource>),
            typeof(EnumPrepareEventArgs<MonitorSectionMainMonitorMode>),
            typeof(EnumPrepareEventArgs<MonitorSectionMainMonitorSource>),
            typeof(EnumPrepareEventArgs<MonitorSectionAFLSource>),
            typeof(EnumPrepareEventArgs<MonitorSectionPFLSource>),
            typeof(EnumPrepareEventArgs<MiscLevelMode>),
            typeof(EnumPrepareEventArgs<DownMixerAttenuation>),
            typeof(EnumPrepareEventArgs<PathFaderType>),
            typeof(BusFeedPrepareEventArgs),
            typeof(TimecodeSourcePrepareEventArgs),
            typeof(LissajousGraphPrepareEventArgs),
            typeof(JellyfishGraphPrepareEventArgs),
            typeof(EnumPrepareEventArgs<RedundancyRank>),
            typeof(RegularityRegularPrepareEventArgs),
            typeof(EnumPrepareEventArgs<MultiBandCompSoloSource>),
            typeof(EnumPrepareEventArgs<LoudnessMeterMode>),
            typeof(EnumPrepareEventArgs<SwapMode>),
            typeof(EnumPrepareEventArgs<LoudnessDisplayMode>),
            typeof(EnumPrepareEventArgs<LoudnessUnitsStyle>),
            typeof(EnumPrepareEventArgs<LoudnessMeterScaleMax>),
            typeof(EnumPrepareEventArgs<FaderFeelMode>),
            typeof(EnumPrepareEventArgs<KvmDisplayConnections>),
            typeof(RestrictedRealPrepareEventArgs),
            typeof(EnumPrepareEventArgs<MonitorSectionId>),
            typeof(EnumPrepareEventArgs<PathLinkMode>),
            typeof(EnumPrepareEventArgs<PathNumberingScheme>),
            typeof(EnumPrepareEventArgs<VideoFormat>),
            typeof(EnumPrepareEventArgs<TransmissionMode>),
            typeof(EnumPrepareEventArgs<DawType>),
            typeof(EnumPrepareEventArgs<AmbisonicsMultiSpeakerDecoderType>),
            typeof(DeltaPrepareEventArgs),
            typeof(EnumPrepareEventArgs<AmbisonicsDecoderOutputTarget>),
            typeof(EnumPrepareEventArgs<AmbisonicsBinauralVirtualSpeakerArray>),
            typeof(EnumPrepareEventArgs<AmbisonicsBinauralHrtfData>),
            typeof(EnumPrepareEventArgs<AmbisonicsRegularArrayShelfFreq>),
            typeof(EnumPrepareEventArgs<AmbisonicsComponentOrdering>),
            typeof(EnumPrepareEventArgs<AmbisonicsNormalisation>),
            typeof(EnumPrepareEventArgs<BlacklightPortMode>),
            typeof(EnumPrepareEventArgs<DawAutoMode>),
            typeof(EnumPrepareEventArgs<HibernationState>),
            typeof(EnumPrepareEventArgs<HibernationSource>),
            typeof(EnumPrepareEventArgs<AmbisonicsDecoderMultiSpeakerFormat>),
            typeof(EnumPrepareEventArgs<AmbisonicsOrder>),
            typeof(EnumPrepareEventArgs<AmbisonicsDecoderMode>),
            typeof(EnumPrepareEventArgs<PathSelectMode>),
            typeof(EnumPrepareEventArgs<AutoPanLfoShape>),
            typeof(EnumPrepareEventArgs<TfAnalyserFftLength>),
            typeof(EnumPrepareEventArgs<TfAnalyserIrDisplayMode>),
            typeof(EnumPrepareEventArgs<TfAnalyserAveragingMode>),
            typeof(EnumPrepareEventArgs<TfAnalyserGraph>),
            typeof(EnumPrepareEventArgs<MonitorSectionFormatComponentSwitchMode>),
            typeof(EnumPrepareEventArgs<AutomationMode>),
            typeof(EnumPrepareEventArgs<AmbisonicsTranscoderInputFormat>),
            typeof(EnumPrepareEventArgs<AmbisonicsDecoderSpeakerPairWidth>),
            typeof(EnumPrepareEventArgs<PhysicalPortMode>),
            typeof(EnumPrepareEventArgs<SnmpPrivacyProtocol>),
            typeof(EnumPrepareEventArgs<SnmpAuthenticationProtocol>),
            typeof(EnumPrepareEventArgs<MasterTileMuteOrMuteUserMode>),
            typeof(EnumPrepareEventArgs<ScreenID>),
            typeof(EnumPrepareEventArgs<DeviceListSortingType>),
            typeof(EnumPrepareEventArgs<DynamicEqTriggerMode>),
            typeof(EncryptedTextPrepareEventArgs),
            typeof(EnumPrepareEventArgs<FftOverlayPathFeedPoint>),
            typeof(EnumPrepareEventArgs<FftOverlayControllerType>),
            typeof(EnumPrepareEventArgs<FftOverlaySectionFeedPoint>),
            typeof(EnumPrepareEventArgs<BlitzerNominalRatio>),
            typeof(EnumPrepareEventArgs<OscDeviceType>),
            typeof(EnumPrepareEventArgs<SoftKeyFunctionType>),
            typeof(ScrollPrepareEventArgs),
            typeof(EnumPrepareEventArgs<NucleusXGraphicsLowZoneMode>),
            typeof(EnumPrepareEventArgs<NcGraphicsTopMode>),
            typeof(EnumPrepareEventArgs<DawAutoStatus>),
            typeof(EnumPrepareEventArgs<NcGraphicsHuiLayoutSubMode>),
            typeof(EnumPrepareEventArgs<NcGraphicsMcuLayoutSubMode>),
            typeof(DelayedValueRealPrepareEventArgs),
            typeof(EnumPrepareEventArgs<PrimarySourceExpanderTimeConstant>),
            typeof(EnumPrepareEventArgs<PrimarySourceExpanderDetectorMode>),
            typeof(EnumPrepareEventArgs<NcUc1GraphicsMode>),
            typeof(SendScrollReceiveRealPrepareEventArgs),
            typeof(EnumPrepareEventArgs<AudioProcessingPack>),
            typeof(EnumPrepareEventArgs<TileScreenSaverState>),
            typeof(EnumPrepareEventArgs<DigitalAudioProtocol>),
            typeof(EnumPrepareEventArgs<LoopbackSource>),
            typeof(EnumPrepareEventArgs<UserKeyAssignment>),
            typeof(EnumPrepareEventArgs<HeadphoneGainMode>),
            typeof(EnumPrepareEventArgs<DbSoundscapeMappingArea>),
            typeof(EnumPrepareEventArgs<DbSoundscapeAxis>),
            typeof(EnumPrepareEventArgs<DbSoundscapeDelay>),
            typeof(SelectableItemListPrepareArgs),
            typeof(EnumPrepareEventArgs<MeterScale>)
        };

        /// <summary>
        /// Lets other assemblies register their own subtypes with the DataContract known-type list
        /// without editing this class. The two asserts state the preconditions: the array itself
        /// and each element in it are non-null.
        /// </summary>
        public static void AddKnownTypes(params Type[] types)
        {
            PriroraAssert.Assert(types != null, "types != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(types, type => type != null), "PriroraAssert.ForAll(types, type => type != null)");

            // Locking on the shared set keeps concurrent registrations from modifying the HashSet
            // at the same time.
            lock (_knownTypes)
            {
                // UnionWith adds only types not already present, so calling this again with the
                // same types leaves the set unchanged.
                _knownTypes.UnionWith(types);
            }
        }

        /// <summary>
        /// The DataContract serializer calls this by the name given in the KnownType attribute. It
        /// returns the live set itself, not a snapshot, so types added later show up to anyone who
        /// enumerates it again.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            lock (_knownTypes)
            {
                return _knownTypes;
            }
        }

        #endregion

        /// <summary>
        /// Starts every field at its "unknown" or NotSet member, so a new instance claims no
        /// validity, display style, colour or units until a producer fills them in. Legends stays
        /// null, which LegendNotLongerThan treats as having no legend.
        /// </summary>
        public PrepareEventArgs()
        {
            InputValid = InputValidity.InputValidUnknown;
            OutputValid = OutputValidity.OutputValidUnknown;
            DisplayAs = DisplayAs.DisplayAsUnknown;
            BaseColour = LedColourType.NotSet;
            DisplayUnits = DisplayUnits.DisplayUnitsUnknown;
            // A null TouchedBy means untouched: IsTouched returns false, and ToString leaves out
            // the bracketed surface list.
            TouchedBy = null;
        }

        /// <summary>
        /// ProtoMember numbers 1 to 7 are the wire tags for this base class's fields. Changing one
        /// breaks compatibility with data written using the old tag, and a subtype's ProtoInclude
        /// number must not reuse any of them.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public InputValidity InputValid { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public OutputValidity OutputValid { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public DisplayAs DisplayAs { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public LedColourType BaseColour { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public DisplayUnits DisplayUnits { get; set; }

        /// <summary>
        /// Holds alternative texts for the same item, typically of different lengths, from which a
        /// display picks one that fits its width. LegendNotLongerThan reads Length on every element
        /// without a null check, so elements are expected to be non-null.
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        public string[] Legends { get; set; }

        /// <summary>
        /// Holds short surface ids, which TouchedByDiagString casts to SurfaceId for display. Null
        /// and empty both count as not touched.
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        public HashSet<short> TouchedBy { get; set; }

        /// <summary>
        /// This is a computed property with no DataMember or ProtoMember attribute, so it is never
        /// serialized; it is rebuilt from TouchedBy on each read.
        /// </summary>
        public bool IsTouched
        {
            get => TouchedBy != null && TouchedBy.Count > 0;
        }

        /// <summary>
        /// Passing int.MaxValue as the budget lets every legend fit, so this returns the longest
        /// non-empty legend, keeping the first one when several have equal length. It returns
        /// string.Empty when Legends is null, empty, or holds only empty strings.
        /// </summary>
        public string LongestLegend()
        {
            return LegendNotLongerThan(int.MaxValue);
        }

        /// <summary>
        /// Instance convenience overload that applies the static selection to this object's
        /// Legends.
        /// </summary>
        public string LegendNotLongerThan(int maxChars, bool compactLegendIfRequired = false)
        {
            return LegendNotLongerThan(Legends, maxChars, compactLegendIfRequired);
        }

        /// <summary>
        /// Makes a single pass that tracks two things: the longest legend within maxChars, and the
        /// shortest legend overall. If any legend fits, the longest fitting one wins. Otherwise the
        /// shortest legend is compacted when compaction is requested, and string.Empty is returned
        /// when it is not. Example with {"Input Gain","Gain","G"}: maxChars 5 gives "Gain", and
        /// maxChars 20 gives "Input Gain". With maxChars 0, nothing fits, so the result is "G"
        /// passed through Compact with a 0-character limit when compactLegendIfRequired is true, or
        /// string.Empty when it is false.
        /// </summary>
        public static string LegendNotLongerThan(string[] legends, int maxChars, bool compactLegendIfRequired = false)
        {
            // A missing legend array yields an empty string, not an exception, so callers can
            // always display the result directly.
            if (legends == null)
            {
                return string.Empty;
            }

            string lengthMatchLegend = null;
            string shortestLengthLegend = null;
            // Starting at 0 together with the strict greater-than test means a zero-length legend
            // is never chosen as the fitting one. That gives the same visible result, an empty
            // string, as having no match.
            var curLongestLengthSoFar = 0;
            // Starting at int.MaxValue guarantees the first legend becomes the shortest candidate,
            // so shortestLengthLegend is non-null whenever the array has at least one element.
            var curShortestLengthSoFar = int.MaxValue;

            foreach (var leg in legends)
            {
                int curLen = leg.Length;
                // The strict greater-than keeps the earliest legend among those of equal length.
                // The maxChars test excludes legends that are too long, but they still take part
                // in the shortest-legend tracking below.
                if (curLen > curLongestLengthSoFar && curLen <= maxChars)
                {
                    lengthMatchLegend = leg;
                    curLongestLengthSoFar = curLen;
                }

                // This check ignores maxChars, because the compaction fallback needs the shortest
                // legend even when it is longer than the budget. With strict less-than, the
                // earliest of equally short legends is kept.
                if (curLen < curShortestLengthSoFar)
                {
                    shortestLengthLegend = leg;
                    curShortestLengthSoFar = curLen;
                }
            }

            // Order of preference: a legend that fits as it is, then a compacted copy of the
            // shortest legend (only when requested and the array is non-empty), then an empty
            // string. Compact is given CompactMode.RemoveLowercaseVowels and the same maxChars
            // budget.
            if (lengthMatchLegend != null)
            {
                return lengthMatchLegend;
            }
            else if (compactLegendIfRequired && shortestLengthLegend != null)
            {
                //Compact the legend
                return StringHelperFunctions.Compact(shortestLengthLegend, CompactMode.RemoveLowercaseVowels, maxChars);
            }
            else
            {
                // Reached when no legend fits and compaction is off, when the array is empty, or
                // when every fitting legend is zero-length.
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a diagnostic string by concatenating the SurfaceId name of each id with no
        /// separator, in the HashSet's enumeration order, which is not sorted. A null set and an
        /// empty set both give an empty string.
        /// </summary>
        public static string TouchedByDiagString(HashSet<short> touchedBy)
        {
            if (touchedBy == null)
            {
                return "";
            }

            // Aggregate starts from an empty string and appends each converted id in turn. An id
            // with no matching named SurfaceId member prints as its number, because that is how
            // enum ToString handles undefined values.
            return touchedBy.Aggregate("", (current, surfaceId) => current + ((SurfaceId)surfaceId).ToString());
        }

        /// <summary>
        /// Diagnostic text: the base description followed by the five enum fields separated by
        /// spaces, then the legends in square brackets. The touched-by bracket is added only when
        /// TouchedBy is non-null, so an empty set prints "[]" while a null set prints nothing.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + InputValid.ToString() + " " + OutputValid.ToString() + " " +
                   DisplayAs.ToString() + " " + BaseColour.ToString() + " " + DisplayUnits.ToString() + " [" +
                   Legends.AsString(false, true) + "] " + (TouchedBy == null ? "" : "[" + TouchedByDiagString(TouchedBy) + "]");
        }
    }
}
