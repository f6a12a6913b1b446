/*
 * Tracks effects-rack capacity for the console and publishes it to assigners. A static table maps
 * each supported EffectsRackType to its leg count, grouping and block data, format constraint and
 * a factory that builds its processing block. An instance keeps one SelectionHelper entry per
 * type, counts the rack slots on the devices in rackDevices, totals DSP cost, and works out how
 * many slots, legs and instances of each type are still free. BuildAvailableEffects packs these
 * figures into an AvailableEffectsRackBlocksValueEventArgs and sends it through the
 * available-processing assigner. Capability, engine-connect, model and sample-rate events trigger
 * recalculation, and PublishGroup must refresh the DSP and slot counts before that rebuild.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// The counters are plain fields set by the recalculation methods, and readers see the values
    /// from the last completed pass. Only the entries map is guarded by a lock.
    /// </summary>
    internal class TextFileEditor
    {
        /// <summary>
        /// Read-only description of one effect type, stored in effectTypeInfos. It is a struct read
        /// out through TryGetValue, so callers get a copy and cannot change the table through it.
        /// </summary>
        private struct EffectTypeInfo
        {
            /// <summary>
            /// Applied when an entry passes no groupLimit. IncreaseMenuItem still lowers it to
            /// MaxNum when MaxNum is smaller, so MaxNum 8 reports 8 rather than 12.
            /// </summary>
            public const int DefaultGroupLimit = 12;

            /// <summary>
            /// Highest instance count for the type under the max-numbers contract at the 48000
            /// rate, fixed when the table is built. It sizes the SelectionHelper entries and caps
            /// GroupLimit.
            /// </summary>
            private readonly int maxNum;
            /// <summary>
            /// Optional leg count charged for DSP. CleanAssembly falls back to legs when this is
            /// null.
            /// </summary>
            private readonly int? dspLegs;
            /// <summary>
            /// Leg count of one instance, returned by FreeFunction and used as the DSP leg count
            /// when dspLegs is absent.
            /// </summary>
            private readonly int legs;
            private readonly int groupSize;
            /// <summary>
            /// Nullable, so an entry could pass null explicitly. IncreaseMenuItem then reports
            /// MaxNum as the limit.
            /// </summary>
            private readonly int? groupLimit;
            private readonly int blockCount;
            private readonly int flags;
            private readonly EffectTypeFormatConstraint formatConstraint;
            /// <summary>
            /// Builds the processing block for one instance. SortStream hands it to the
            /// SelectionHelper it creates for the type.
            /// </summary>
            private readonly SelectionHelper.OutlineResolver resolver;
            /// <summary>
            /// Optional static hook that the TextFileEditor constructor runs. It is null for most
            /// types in the table.
            /// </summary>
            private readonly Action connectAction;

            /// <summary>
            /// Only type, legs and resolver are required. The other parameters default to group
            /// size 1, the default group limit, one block, flags 0, no format constraint, no
            /// separate DSP leg count and no connect hook.
            /// </summary>
            public EffectTypeInfo(EffectsRackType type, int legs, SelectionHelper.OutlineResolver resolver, int groupSize = 1, int? groupLimit = DefaultGroupLimit, int blockCount = 1, int flags = 0, EffectTypeFormatConstraint formatConstraint = EffectTypeFormatConstraint.Unconstrained, int? dspLegs = null, Action connectAction = null)
            {
                // The contract is read at the fixed 48000 rate rather than the current rate, so
                // MaxNum does not change with the sample rate; RegisterXmlFile and UnregisterDisk
                // give the rate-dependent figures. This runs during static initialization of
                // effectTypeInfos, so the contract must be readable before TextFileEditor is first
                // used.
                this.maxNum = ConsoleDspContracts.MaxNumbersDspContract.Effects.GetMaxNum(type, SampleRate.Rate48000);
                this.legs = legs;
                this.dspLegs = dspLegs;
                this.groupSize = groupSize;
                this.groupLimit = groupLimit;
                this.blockCount = blockCount;
                this.flags = flags;
                this.formatConstraint = formatConstraint;
                this.resolver = resolver;
                this.connectAction = connectAction;
            }

            public int MaxNum
            {
                get
                {
                    return maxNum;
                }
            }

            public int Legs
            {
                get { return legs; }
            }

            public int? DspLegs
            {
                get { return dspLegs; }
            }

            public int GroupSize
            {
                get { return groupSize; }
            }

            public int? GroupLimit
            {
                get { return groupLimit; }
            }

            public int BlockCount
            {
                get { return blockCount; }
            }

            public int Flags
            {
                get { return flags; }
            }

            public EffectTypeFormatConstraint FormatConstraint
            {
                get { return formatConstraint; }
            }

            public SelectionHelper.OutlineResolver Resolver
            {
                get { return resolver; }
            }

            public Action ConnectAction
            {
                get { return connectAction; }
            }
        }

        /// <summary>
        /// Registry of supported effect types. ReplaceConnection treats a type missing here as
        /// unsupported, the lookup helpers give it zero or default values, and SortStream cannot
        /// create an entry for it. The collection initializer calls Add, so listing a type twice
        /// throws during static initialization and the class then fails to load. Unset options take
        /// the EffectTypeInfo defaults: SimpleDelay, for example, ends up with 1 leg, group size 1,
        /// group limit 12, 1 block, flags 0 and no format constraint.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, EffectTypeInfo> effectTypeInfos = new Dictionary<EffectsRackType, EffectTypeInfo>
        {
            { EffectsRackType.GraphicEQ, new EffectTypeInfo(EffectsRackType.GraphicEQ, 1, CreateMLimiter, blockCount: 4) },
            { EffectsRackType.Reverb, new EffectTypeInfo(EffectsRackType.Reverb, 1, CreateGeq, groupLimit: 3) },
            { EffectsRackType.DeEsser, new EffectTypeInfo(EffectsRackType.DeEsser, 1, CreateGeqMono, flags: 1) },
            { EffectsRackType.ParametricEQ, new EffectTypeInfo(EffectsRackType.ParametricEQ, 1, CreateShortPlateReverb, groupLimit: 32, blockCount: 4) },
            { EffectsRackType.Parametric6EQ, new EffectTypeInfo(EffectsRackType.Parametric6EQ, 1, CreateLongPlateReverb, groupLimit: 32, blockCount: 4) },
            { EffectsRackType.BusComp, new EffectTypeInfo(EffectsRackType.BusComp, 1, CreateShortHallReverb, groupLimit: 32, flags: 1) },
            { EffectsRackType.SimpleDelay, new EffectTypeInfo(EffectsRackType.SimpleDelay, 1, CreateSimpleDelay) },
            { EffectsRackType.ShortSimpleDelay, new EffectTypeInfo(EffectsRackType.ShortSimpleDelay, 1, CreateShortSimpleDelay) },
            { EffectsRackType.MultiTapDelay, new EffectTypeInfo(EffectsRackType.MultiTapDelay, 1, CreateMultiTapDelay) },
            { EffectsRackType.Multi4TapDelay, new EffectTypeInfo(EffectsRackType.Multi4TapDelay, 1, CreateMulti4TapDelay) },
            { EffectsRackType.Multi2TapDelay, new EffectTypeInfo(EffectsRackType.Multi2TapDelay, 1, CreateMulti2TapDelay) },
            { EffectsRackType.DynamicEQ, new EffectTypeInfo(EffectsRackType.DynamicEQ, 1, CreateDynamicEQ, flags: 1) },
            { EffectsRackType.DynamicEQ2, new EffectTypeInfo(EffectsRackType.DynamicEQ2, 1, CreateDynamicEQ2, flags: 1) },
            { EffectsRackType.DynamicEQ1, new EffectTypeInfo(EffectsRackType.DynamicEQ1, 1, CreateDynamicEQ1, flags: 1) },
            { EffectsRackType.FuncGen, new EffectTypeInfo(EffectsRackType.FuncGen, 1, CreateLongHallReverb, groupLimit: 1) },
            { EffectsRackType.FuncGenPlus, new EffectTypeInfo(EffectsRackType.FuncGenPlus, 1, CreateComp2, groupLimit: 1) },
            { EffectsRackType.ChorusVocal, new EffectTypeInfo(EffectsRackType.ChorusVocal, 2, CreateComp4, groupLimit: 1) },
            { EffectsRackType.ChorusGuitar, new EffectTypeInfo(EffectsRackType.ChorusGuitar, 2, CreateCompressorLimiter, groupLimit: 1) },
            { EffectsRackType.ChorusStereo, new EffectTypeInfo(EffectsRackType.ChorusStereo, 2, CreateAutoGainControl, groupLimit: 1) },
            { EffectsRackType.ChorusBandSplit, new EffectTypeInfo(EffectsRackType.ChorusBandSplit, 2, CreateCapsComp, groupLimit: 1) },
            { EffectsRackType.DeNoiser, new EffectTypeInfo(EffectsRackType.DeNoiser, 1, CreateA176Comp) },
            { EffectsRackType.PhaserClassic, new EffectTypeInfo(EffectsRackType.PhaserClassic, 1, CreateRoomMic2) },
            { EffectsRackType.FlangerClassic, new EffectTypeInfo(EffectsRackType.FlangerClassic, 1, CreatePhlterDrive) },
            { EffectsRackType.FlangerEnvelope, new EffectTypeInfo(EffectsRackType.FlangerEnvelope, 1, CreateBasicPanVol) },
            { EffectsRackType.FlangerBandsplit, new EffectTypeInfo(EffectsRackType.FlangerBandsplit, 1, CreateMic1Processor) },
            { EffectsRackType.FlangerPanning, new EffectTypeInfo(EffectsRackType.FlangerPanning, 2, CreateStereobus, groupLimit: 1) },
            { EffectsRackType.ListenMicComp, new EffectTypeInfo(EffectsRackType.ListenMicComp, 1, CreateU373Pre2, flags: 1) },
            { EffectsRackType.PitchShifter, new EffectTypeInfo(EffectsRackType.PitchShifter, 1, CreateStudioConsole) },
            { EffectsRackType.VHD, new EffectTypeInfo(EffectsRackType.VHD, 1, CreateMeter2, groupLimit: 3) },
            { EffectsRackType.TransientShaper, new EffectTypeInfo(EffectsRackType.TransientShaper, 1, CreateMeter4) },
            { EffectsRackType.Enhancer, new EffectTypeInfo(EffectsRackType.Enhancer, 1, CreateMeter8) },
            { EffectsRackType.RTA, new EffectTypeInfo(EffectsRackType.RTA, 1, CreatePassThru, groupLimit: 1) },
            { EffectsRackType.FFTAnalyser, new EffectTypeInfo(EffectsRackType.FFTAnalyser, 1, CreateUniversalChop, groupLimit: 2, connectAction: FftAnalyserBlock.BatchBuildProcess) },
            { EffectsRackType.ReverbGated, new EffectTypeInfo(EffectsRackType.ReverbGated, 2, CreateTransientEnhancer, groupLimit: 1) },
            { EffectsRackType.ReverbHall, new EffectTypeInfo(EffectsRackType.ReverbHall, 2, CreateReverbHall, groupLimit: 1) },
            { EffectsRackType.ReverbHallRecordingRoom, new EffectTypeInfo(EffectsRackType.ReverbHallRecordingRoom, 2, CreateReverbHallRecordingRoom, groupLimit: 1) },
            { EffectsRackType.ReverbHallStadium, new EffectTypeInfo(EffectsRackType.ReverbHallStadium, 2, CreateReverbHallStadium, groupLimit: 1) },
            { EffectsRackType.ReverbHallCathedral, new EffectTypeInfo(EffectsRackType.ReverbHallCathedral, 2, CreateReverbHallCathedral, groupLimit: 1) },
            { EffectsRackType.ReverbHallTight, new EffectTypeInfo(EffectsRackType.ReverbHallTight, 2, CreateReverbHallTight, groupLimit: 1) },
            { EffectsRackType.ReverbHallAmbient, new EffectTypeInfo(EffectsRackType.ReverbHallAmbient, 2, CreateReverbHallAmbient, groupLimit: 1) },
            { EffectsRackType.ReverbPlate, new EffectTypeInfo(EffectsRackType.ReverbPlate, 2, CreateDenoiser, groupLimit: 1) },
            { EffectsRackType.FENLEDEXMeter, new EffectTypeInfo(EffectsRackType.FENLEDEXMeter, 1, CreateDualGate, groupLimit: 1) },
            { EffectsRackType.AutoGain4, new EffectTypeInfo(EffectsRackType.AutoGain4, 4, CreateAutoGain4, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AutoGain8, new EffectTypeInfo(EffectsRackType.AutoGain8, 8, CreateAutoGain8, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AutoGain12, new EffectTypeInfo(EffectsRackType.AutoGain12, 12, CreateAutoGain12, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AutoGain16, new EffectTypeInfo(EffectsRackType.AutoGain16, 16, CreateAutoGain16, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AutoGain24, new EffectTypeInfo(EffectsRackType.AutoGain24, 24, CreateAutoGain24, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.DrawEQ, new EffectTypeInfo(EffectsRackType.DrawEQ, 1, CreateDualGateSidechain, blockCount: 4) },
            { EffectsRackType.MultiBandComp, new EffectTypeInfo(EffectsRackType.MultiBandComp, 1, CreateDifferentialLevelCompressor, flags: 1) },
            { EffectsRackType.RackGate, new EffectTypeInfo(EffectsRackType.RackGate, 1, CreateMelodyneCore, flags: 1) },
            { EffectsRackType.ReverbDegen, new EffectTypeInfo(EffectsRackType.ReverbDegen, 1, CreateMelodyneLayer1, groupLimit: 3) },
            { EffectsRackType.LissajousPhaseScope, new EffectTypeInfo(EffectsRackType.LissajousPhaseScope, 2, CreateMelodyneLayer4, groupLimit: 1) },
            { EffectsRackType.JellyfishPhaseScope, new EffectTypeInfo(EffectsRackType.JellyfishPhaseScope, 3, CreateAvidAudiosuite, groupLimit: 1) },
            { EffectsRackType.AmpCab, new EffectTypeInfo(EffectsRackType.AmpCab, 1, CreateDuplicator) },
            { EffectsRackType.BassAmp, new EffectTypeInfo(EffectsRackType.BassAmp, 1, CreatePassThru6) },
            { EffectsRackType.TapeEcho, new EffectTypeInfo(EffectsRackType.TapeEcho, 1, CreateDuplicatorGroup) },
            { EffectsRackType.MEQ8, new EffectTypeInfo(EffectsRackType.MEQ8, 1, CreateMeq8, blockCount: 4) },
            { EffectsRackType.MEQ16, new EffectTypeInfo(EffectsRackType.MEQ16, 1, CreateMeq16, blockCount: 4) },
            { EffectsRackType.MEQ24, new EffectTypeInfo(EffectsRackType.MEQ24, 1, CreateMeq24, blockCount: 4) },
            { EffectsRackType.PingPongDelay, new EffectTypeInfo(EffectsRackType.PingPongDelay, 2, CreateDuplicatorGroup2, groupLimit: 1) },
            { EffectsRackType.StereoMonitoring, new EffectTypeInfo(EffectsRackType.StereoMonitoring, 2, CreateDuplicatorGroup4_8, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) },
            { EffectsRackType.MultiFormatMonitoring, new EffectTypeInfo(EffectsRackType.MultiFormatMonitoring, 6, CreateDuplicatorGroup8_12, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 4) },
            { EffectsRackType.Blank, new EffectTypeInfo(EffectsRackType.Blank, 1, CreateDuplicatorGroup8_16, flags: 1) },
            { EffectsRackType.AutoBpm, new EffectTypeInfo(EffectsRackType.AutoBpm, 1, CreateDuplicatorGroup12_24) },
            { EffectsRackType.AllPass, new EffectTypeInfo(EffectsRackType.AllPass, 1, CreateSmartCompressor) },
            { EffectsRackType.BlitsGenerator, new EffectTypeInfo(EffectsRackType.BlitsGenerator, 6, CreateP49OpticalComp, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) },
            { EffectsRackType.StereoIdentGenerator, new EffectTypeInfo(EffectsRackType.StereoIdentGenerator, 2, CreateMic3Processor, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) },
            { EffectsRackType.UpMixer, new EffectTypeInfo(EffectsRackType.UpMixer, 6, CreateDeesserStereo, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) },
            { EffectsRackType.DownMixerMono, new EffectTypeInfo(EffectsRackType.DownMixerMono, 8, CreateNetworkReceiver, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.DownMixerStereo, new EffectTypeInfo(EffectsRackType.DownMixerStereo, 8, CreateQualityMeter, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.ShortBasicDelay, new EffectTypeInfo(EffectsRackType.ShortBasicDelay, 1, CreateShortBasicDelay) },
            { EffectsRackType.LongBasicDelay, new EffectTypeInfo(EffectsRackType.LongBasicDelay, 1, CreateLongBasicDelay) },
            { EffectsRackType.LoudnessMeter, new EffectTypeInfo(EffectsRackType.LoudnessMeter, 6, CreateTempGroup, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 1, connectAction: TreeNodeDesigner.EditStore) },
            { EffectsRackType.TruePeakMeter, new EffectTypeInfo(EffectsRackType.TruePeakMeter, 6, CreateReverb72Control, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 1) },
            { EffectsRackType.Summer, new EffectTypeInfo(EffectsRackType.Summer, 1, CreateAvidAudiosuiteTemp, flags: 1) },
            { EffectsRackType.SubSynth, new EffectTypeInfo(EffectsRackType.SubSynth, 1, CreateSubmixConsoleTemp) },
            { EffectsRackType.AmbisonicsEncoder, new EffectTypeInfo(EffectsRackType.AmbisonicsEncoder, 12, CreateDialogueMonitorHdr, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AmbisonicsDecoder, new EffectTypeInfo(EffectsRackType.AmbisonicsDecoder, 12, CreateMediaBridgeLayer6, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AmbisonicsDecoder2, new EffectTypeInfo(EffectsRackType.AmbisonicsDecoder2, 12, CreateMediaBridgeLayer9, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Unformatted) },
            { EffectsRackType.AutoPan, new EffectTypeInfo(EffectsRackType.AutoPan, 2, CreateMediaBridgeLayer16, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) },
            { EffectsRackType.TransferFunctionAnalyser, new EffectTypeInfo(EffectsRackType.TransferFunctionAnalyser, 12, CreateTemp1, groupLimit: 1, dspLegs: 2, connectAction: ResourceDictionary.BatchBuildProcess) },
            { EffectsRackType.AmbisonicsTranscoder, new EffectTypeInfo(EffectsRackType.AmbisonicsTranscoder, 12, CreateTemp2, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 4) },
            { EffectsRackType.SignalDetector, new EffectTypeInfo(EffectsRackType.SignalDetector, 1, CreateTS3Mic1Processor, groupLimit: 1) },
            { EffectsRackType.BbcPpm, new EffectTypeInfo(EffectsRackType.BbcPpm, 2, CreateDialogueMonitorPresent, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 1) },
            { EffectsRackType.BinauralRendererSmall, new EffectTypeInfo(EffectsRackType.BinauralRendererSmall, 4, CreatePassThru4, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 4) },
            { EffectsRackType.BinauralRendererMedium, new EffectTypeInfo(EffectsRackType.BinauralRendererMedium, 8, CreatePassThru8, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 5) },
            { EffectsRackType.BinauralRendererLarge, new EffectTypeInfo(EffectsRackType.BinauralRendererLarge, 12, CreatePassThru12, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted, dspLegs: 9) },
            { EffectsRackType.MatrixMixerSmall, new EffectTypeInfo(EffectsRackType.MatrixMixerSmall, 8, CreateLexRev8, groupLimit: 1, dspLegs: 2) },
            { EffectsRackType.MatrixMixerLarge, new EffectTypeInfo(EffectsRackType.MatrixMixerLarge, 12, CreateLexRev12, groupLimit: 1, dspLegs: 9) },
            { EffectsRackType.Blitzer, new EffectTypeInfo(EffectsRackType.Blitzer, 1, CreateLexRev1) },
            { EffectsRackType.PrimarySourceExpander, new EffectTypeInfo(EffectsRackType.PrimarySourceExpander, 1, CreateLexRev4, flags: 1) },
            { EffectsRackType.LtRtDownMixer, new EffectTypeInfo(EffectsRackType.LtRtDownMixer, 6, CreateReducedLatencyMode, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) },
            { EffectsRackType.LtRtDecoder, new EffectTypeInfo(EffectsRackType.LtRtDecoder, 6, CreateReducedLatencyModeBasic, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.Formatted) }
        };

        /// <summary>
        /// Trace channel for this rack logic. SortStream casts it to TraceSource to log types it
        /// cannot create entries for.
        /// </summary>
        public static readonly SeverityTraceSource activeKeywords =
new SeverityTraceSource("EffectsRack");

        /// <summary>
        /// Device collection supplied by the caller. It is stored first in the constructor, so
        /// recalculations started by events have devices to walk. Every slot count and slot DSP
        /// total goes through its JoinStub devices.
        /// </summary>
        private readonly WindowCollection rackDevices;
        /// <summary>
        /// One SelectionHelper per effect type, created lazily by SortStream. Every read and write
        /// of this map in the class happens under entriesLock.
        /// </summary>
        private readonly Dictionary<EffectsRackType, SelectionHelper> entries = new Dictionary<EffectsRackType, SelectionHelper>();
        /// <summary>
        /// Shared channel-usage source. BuildAvailableEffects divides its two counts by
        /// channelsPerLeg to get legs, and DisposeBookmark hands out this same instance.
        /// </summary>
        private readonly WindowFactory legUsage = new WindowFactory();
        /// <summary>
        /// Replaced as a whole on each BuildAvailableEffects, never edited in place.
        /// </summary>
        private AvailableEffectsRackBlocksValueEventArgs availableEffectsValueEventArgs;
        private readonly AssistantQueue availableProcessingFunction;
        private readonly PackageTable dspUsedFunction;
        private readonly ComponentConverter typeDspUsedFunction;
        /// <summary>
        /// Sum of the per-slot cost and the entries cost, set by CalculateDspUsed.
        /// </summary>
        private double dspUsed;
        /// <summary>
        /// The share of dspUsed that comes from the entries map.
        /// </summary>
        private double entriesDspUsed;
        /// <summary>
        /// The assigner functions carry the counter values below to their clients through
        /// SendValue. The int fields hold the values themselves.
        /// </summary>
        private readonly ReadonlyIntAssignerFunction maxSlotsAllowedInUseFunction;
        private int maxSlotsAllowedInUse;
        private readonly ReadonlyIntAssignerFunction maxSlotsAllowedDspFunction;
        private int maxSlotsAllowedDsp;
        private readonly ReadonlyIntAssignerFunction numSlotsInUseFunction;
        private int numSlotsInUse;
        private readonly ReadonlyIntAssignerFunction numSlotsWithDspFunction;
        private int numSlotsWithDsp;
        /// <summary>
        /// Already converted from channels to legs by UpdateLimits. They have no assigner function
        /// and reach clients only inside the availability snapshot.
        /// </summary>
        private int maxLegsAllowedInUse;
        private int maxLegsAllowedDsp;
        /// <summary>
        /// Hold this only around dictionary access. BuildView and NavigateGroup release it before
        /// they look up contracts.
        /// </summary>
        private readonly object entriesLock = new object();
        /// <summary>
        /// Turns channel counts from the capabilities and from legUsage into legs by integer
        /// division, so 5 channels count as 2 legs.
        /// </summary>
        private static readonly int channelsPerLeg = 2;

        /// <summary>
        /// Snapshot from the most recent BuildAvailableEffects. The constructor performs the first
        /// build, so it is set once construction finishes.
        /// </summary>
        internal AvailableEffectsRackBlocksValueEventArgs AvailableEffectsValueEventArgs
        {
            get { return availableEffectsValueEventArgs; }
            private set { availableEffectsValueEventArgs = value; }
        }

        /// <summary>
        /// Total DSP in use, as last computed by CalculateDspUsed.
        /// </summary>
        public double OrderProcess
        {
            get { return dspUsed; }
        }

        /// <summary>
        /// DSP headroom: the budget that CalculateDspUsed warns against, minus current use. A
        /// budget of 100 with 37.5 used gives 62.5, and the value goes negative once the rack is
        /// over budget.
        /// </summary>
        public double OpenProject
        {
            get { return MemoryToken.OrderResource - dspUsed; }
        }

        /// <summary>
        /// DSP used by the entries alone, without the per-slot cost.
        /// </summary>
        public double EditDockingPane
        {
            get { return entriesDspUsed; }
        }

        /// <summary>
        /// The slot maxima and counts are set only inside this class, by UpdateLimits and the Count
        /// methods, and each is published through its matching assigner function.
        /// </summary>
        public int MaxSlotsAllowedInUse
        {
            get { return maxSlotsAllowedInUse; }
            private set { maxSlotsAllowedInUse = value; }
        }

        public int MaxSlotsAllowedDsp
        {
            get { return maxSlotsAllowedDsp; }
            private set { maxSlotsAllowedDsp = value; }
        }

        public int NumSlotsInUse
        {
            get { return numSlotsInUse; }
            private set { numSlotsInUse = value; }
        }

        public int NumSlotsWithDsp
        {
            get { return numSlotsWithDsp; }
            private set { numSlotsWithDsp = value; }
        }

        public int MaxLegsAllowedInUse
        {
            get { return maxLegsAllowedInUse; }
            private set { maxLegsAllowedInUse = value; }
        }

        public int MaxLegsAllowedDsp
        {
            get { return maxLegsAllowedDsp; }
            private set { maxLegsAllowedDsp = value; }
        }

        /// <summary>
        /// The order of steps matters. Limits are read before the assigner functions are created,
        /// so those start with the current maxima. BuildAvailableEffects runs only after
        /// availableProcessingFunction exists, so the first snapshot is actually sent. Slot counts
        /// and DSP use stay zero until PublishGroup first runs.
        /// </summary>
        public TextFileEditor(WindowCollection initialDeviceList)
        {
            rackDevices = initialDeviceList;

            // System Capabilities Hook
            Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegularsChanged += OnLimitedNumRegularsChanged;

            // Build the limits based on the system capabilities that have already been loaded.
            UpdateLimits();

            // Do the work when the audio engine connects (or reconnects)
            Singleton<AssistantDesigner>.Instance.firstTimer += OnEngineConnected;

            // Recalculate when the console model changes.
            Singleton<SystemModel>.Instance.ModelChanged += OnModelChanged;

            // Hook up to current model's sample rate.
            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;

            // Initializing the limit assigners.
            maxSlotsAllowedInUseFunction = new ReadonlyIntAssignerFunction("FXRackMaxSlotsAllowedInUse", AssignerRegularity.PerConsole, 0, 0, MaxSlotsAllowedInUse);
            // Each read-only assigner is seeded with the counter value at this moment. The
            // slot-count counters are still zero here, and later values go out through SendValue.
            maxSlotsAllowedDspFunction = new ReadonlyIntAssignerFunction("FXRackMaxSlotsAllowedDsp", AssignerRegularity.PerConsole, 0, 0, MaxSlotsAllowedDsp);
            numSlotsInUseFunction = new ReadonlyIntAssignerFunction("FXRackNumSlotsInUse", AssignerRegularity.PerConsole, 0, 0, NumSlotsInUse);
            numSlotsWithDspFunction = new ReadonlyIntAssignerFunction("FXRackNumSlotsWithDsp", AssignerRegularity.PerConsole, 0, 0, NumSlotsWithDsp);

            // Assignable objects.
            availableProcessingFunction = new AssistantQueue("FXRackAvailableProcessing", AssignerRegularity.PerConsole, 0, 0, this);
            // These assigners are given the editor itself rather than a single value.
            dspUsedFunction = new PackageTable("FXRackDspUsed", AssignerRegularity.PerConsole, 0, 0, this);
            typeDspUsedFunction = new ComponentConverter("FXTypeDspUsed", AssignerRegularity.PerConsole, 0, 0, this);

            // Build the fx available lists.
            BuildAvailableEffects();

            // Run the connect action of every effect type that has one.
            foreach (var effect in effectTypeInfos.Where(entry => entry.Value.ConnectAction != null))
            {
                // This runs on every construction, so a second TextFileEditor runs these hooks
                // again. They belong to the FFTAnalyser, LoudnessMeter and
                // TransferFunctionAnalyser entries.
                effect.Value.ConnectAction();
            }
        }

        /// <summary>
        /// Each resolver factory returns a new block bound to the given regularity and index in the
        /// FxParams section, with the LED colour chosen here; subIndex is not passed on. Check
        /// effectTypeInfos to see which type uses a factory. This one serves GraphicEQ.
        /// </summary>
        private static BitmapSettings CreateMLimiter(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MenuInvoker(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        /// <summary>
        /// Used by Reverb.
        /// </summary>
        private static BitmapSettings CreateGeq(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StreamManager(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        /// <summary>
        /// Used by DeEsser.
        /// </summary>
        private static BitmapSettings CreateGeqMono(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DeEsserBlock(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        /// <summary>
        /// Used by ParametricEQ.
        /// </summary>
        private static BitmapSettings CreateShortPlateReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StubDesigner(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        /// <summary>
        /// Used by Parametric6EQ.
        /// </summary>
        private static BitmapSettings CreateLongPlateReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DirectoryList(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        /// <summary>
        /// Used by BusComp.
        /// </summary>
        private static BitmapSettings CreateShortHallReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BusComp(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        /// <summary>
        /// Used by ShortSimpleDelay. It builds the same SimpleDelayBlock as CreateSimpleDelay, with
        /// 1250 in place of 2500 and its own name string.
        /// </summary>
        private static BitmapSettings CreateShortSimpleDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new SimpleDelayBlock(regularity, index, AutoSection.FxParams, 1f, 1250f, "ShortSimpleDelay", LedColourType.Magenta);
        }

        /// <summary>
        /// Used by SimpleDelay. Its second numeric argument, 2500, is twice the ShortSimpleDelay
        /// value.
        /// </summary>
        private static BitmapSettings CreateSimpleDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new SimpleDelayBlock(regularity, index, AutoSection.FxParams, 1f, 2500f, "SimpleDelay", LedColourType.Magenta);
        }

        /// <summary>
        /// Used by MultiTapDelay. The three tap-delay factories share BitmapType and differ only in
        /// the count argument (6, 4 or 2) and the name.
        /// </summary>
        private static BitmapSettings CreateMultiTapDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapType(regularity, index, AutoSection.FxParams, 6, "MultiTapDelay", LedColourType.Magenta);
        }

        /// <summary>
        /// Used by Multi4TapDelay, with count 4.
        /// </summary>
        private static BitmapSettings CreateMulti4TapDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapType(regularity, index, AutoSection.FxParams, 4, "Multi4TapDelay", LedColourType.Magenta);
        }

        /// <summary>
        /// Used by Multi2TapDelay, with count 2.
        /// </summary>
        private static BitmapSettings CreateMulti2TapDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapType(regularity, index, AutoSection.FxParams, 2, "Multi2TapDelay", LedColourType.Magenta);
        }

        /// <summary>
        /// Used by DynamicEQ. The three dynamic EQ factories share ConfigCollection with counts 4,
        /// 2 and 1.
        /// </summary>
        private static BitmapSettings CreateDynamicEQ(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConfigCollection(regularity, index, AutoSection.FxParams, 4, "DynamicEQ", LedColourType.Yellow);
        }

        /// <summary>
        /// Used by DynamicEQ2, with count 2.
        /// </summary>
        private static BitmapSettings CreateDynamicEQ2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConfigCollection(regularity, index, AutoSection.FxParams, 2, "DynamicEQ2", LedColourType.Yellow);
        }

        /// <summary>
        /// Used by DynamicEQ1, with count 1.
        /// </summary>
        private static BitmapSettings CreateDynamicEQ1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConfigCollection(regularity, index, AutoSection.FxParams, 1, "DynamicEQ1", LedColourType.Yellow);
        }

        /// <summary>
        /// Used by FuncGen.
        /// </summary>
        private static BitmapSettings CreateLongHallReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AspectToken(regularity, index, AutoSection.FxParams, LedColourType.Pink, "");
        }

        /// <summary>
        /// Used by FuncGenPlus.
        /// </summary>
        private static BitmapSettings CreateComp2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexAttribute(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        /// <summary>
        /// Used by ChorusVocal, a two-leg entry.
        /// </summary>
        private static BitmapSettings CreateComp4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ImageTree(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by ChorusGuitar.
        /// </summary>
        private static BitmapSettings CreateCompressorLimiter(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ResourceStream(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by ChorusStereo.
        /// </summary>
        private static BitmapSettings CreateAutoGainControl(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ChorusStereoBlock(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by ChorusBandSplit.
        /// </summary>
        private static BitmapSettings CreateCapsComp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new XmlFileStack(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by DeNoiser.
        /// </summary>
        private static BitmapSettings CreateA176Comp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AssistantSettings(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        /// <summary>
        /// Used by PhaserClassic. The block type is written with its full namespace.
        /// </summary>
        private static BitmapSettings CreateRoomMic2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PRIRORA.AudioServer.PhaserClassicProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by FlangerClassic.
        /// </summary>
        private static BitmapSettings CreatePhlterDrive(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AddinContext(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by FlangerEnvelope.
        /// </summary>
        private static BitmapSettings CreateBasicPanVol(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ActivityFactory(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by FlangerBandsplit.
        /// </summary>
        private static BitmapSettings CreateMic1Processor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DiskStream(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by FlangerPanning, a two-leg entry.
        /// </summary>
        private static BitmapSettings CreateStereobus(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StreamEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        /// <summary>
        /// Used by ListenMicComp.
        /// </summary>
        private static BitmapSettings CreateU373Pre2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new OutlineCollection(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        /// <summary>
        /// Used by PitchShifter.
        /// </summary>
        private static BitmapSettings CreateStudioConsole(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PitchShifterProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        /// <summary>
        /// Used by VHD.
        /// </summary>
        private static BitmapSettings CreateMeter2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ReferenceEditor(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        /// <summary>
        /// Used by TransientShaper.
        /// </summary>
        private static BitmapSettings CreateMeter4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexManager(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        /// <summary>
        /// Used by Enhancer.
        /// </summary>
        private static BitmapSettings CreateMeter8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PRIRORA.AudioServer.AudioUtilsLib.EnhancerProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        /// <summary>
        /// Used by RTA.
        /// </summary>
        private static BitmapSettings CreatePassThru(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ToolbarCollection(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        /// <summary>
        /// Used by FFTAnalyser, whose connect hook FftAnalyserBlock.BatchBuildProcess runs from the
        /// constructor.
        /// </summary>
        private static BitmapSettings CreateUniversalChop(AssignerRegularity regularity, int index, int subIndex)
        {
            return new FftAnalyserBlock(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        /// <summary>
        /// Used by ReverbGated.
        /// </summary>
        private static BitmapSettings CreateTransientEnhancer(AssignerRegularity regularity, int index, int subIndex)
        {
            return new OutlineEditor(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbHall. It passes null for the hall type, while the variants below pass a
        /// ReverbHallERType.
        /// </summary>
        private static BitmapSettings CreateReverbHall(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHall", null, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbHallRecordingRoom.
        /// </summary>
        private static BitmapSettings CreateReverbHallRecordingRoom(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallRecordingRoom", ReverbHallERType.RecordingRoom, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbHallStadium.
        /// </summary>
        private static BitmapSettings CreateReverbHallStadium(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallStadium", ReverbHallERType.Stadium, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbHallCathedral.
        /// </summary>
        private static BitmapSettings CreateReverbHallCathedral(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallCathedral", ReverbHallERType.Cathedral, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbHallTight.
        /// </summary>
        private static BitmapSettings CreateReverbHallTight(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallTight", ReverbHallERType.Tight, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbHallAmbient, which maps to the Ambience value.
        /// </summary>
        private static BitmapSettings CreateReverbHallAmbient(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallAmbient", ReverbHallERType.Ambience, LedColourType.Purple);
        }

        /// <summary>
        /// Used by ReverbPlate.
        /// </summary>
        private static BitmapSettings CreateDenoiser(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConditionAttribute(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        /// <summary>
        /// Used by FENLEDEXMeter.
        /// </summary>
        private static BitmapSettings CreateDualGate(AssignerRegularity regularity, int index, int subIndex)
        {
            return new FenledexMeterBlock(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        /// <summary>
        /// Used by AutoGain4. The count argument matches the 4 legs in the table, and the same
        /// pattern holds for the 8, 12, 16 and 24 variants.
        /// </summary>
        private static BitmapSettings CreateAutoGain4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AutoGainProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.Blue, 4, "AutoGain4");
        }

        /// <summary>
        /// Used by AutoGain8.
        /// </summary>
        private static BitmapSettings CreateAutoGain8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AutoGainProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.Blue, 8, "AutoGain8");
        }

        /// <summary>
        /// Used by AutoGain12.
        /// </summary>
        private static BitmapSettings CreateAutoGain12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AutoGainProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.Blue, 12, "AutoGain12");
        }

        /// <summary>
        /// Used by AutoGain16.
        /// </summary>
        private static BitmapSettings CreateAutoGain16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AutoGainProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.Blue, 16, "AutoGain16");
        }

        /// <summary>
        /// Used by AutoGain24.
        /// </summary>
        private static BitmapSettings CreateAutoGain24(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AutoGainProcessingBlock(regularity, index, AutoSection.FxParams, LedColourType.Blue, 24, "AutoGain24");
        }

        /// <summary>
        /// Used by DrawEQ, a four-block entry.
        /// </summary>
        private static BitmapSettings CreateDualGateSidechain(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DrawEQBlock(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        /// <summary>
        /// Used by MultiBandComp.
        /// </summary>
        private static BitmapSettings CreateDifferentialLevelCompressor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new OutlineHelper(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        /// <summary>
        /// Used by RackGate.
        /// </summary>
        private static BitmapSettings CreateMelodyneCore(AssignerRegularity regularity, int index, int subIndex)
        {
            return new RackGate(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        /// <summary>
        /// Used by ReverbDegen.
        /// </summary>
        private static BitmapSettings CreateMelodyneLayer1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ContextInvoker(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        /// <summary>
        /// Used by LissajousPhaseScope. No LED colour is passed.
        /// </summary>
        private static BitmapSettings CreateMelodyneLayer4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new GroupSerializer(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by JellyfishPhaseScope, the only three-leg entry.
        /// </summary>
        private static BitmapSettings CreateAvidAudiosuite(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PRIRORA.AudioServer.JellyfishPhaseScopeProcessingBlock(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AmpCab.
        /// </summary>
        private static BitmapSettings CreateDuplicator(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ActivatorQueue(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        /// <summary>
        /// Used by BassAmp.
        /// </summary>
        private static BitmapSettings CreatePassThru6(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MethodType(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        /// <summary>
        /// Used by TapeEcho.
        /// </summary>
        private static BitmapSettings CreateDuplicatorGroup(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapOptions(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by MEQ8. The MEQ factories share WindowStream with counts 8, 16 and 24.
        /// </summary>
        private static BitmapSettings CreateMeq8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new WindowStream(regularity, index, AutoSection.FxParams, 8, "MEQ8", LedColourType.Cyan);
        }

        /// <summary>
        /// Used by MEQ16.
        /// </summary>
        private static BitmapSettings CreateMeq16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new WindowStream(regularity, index, AutoSection.FxParams, 16, "MEQ16", LedColourType.Cyan);
        }

        /// <summary>
        /// Used by MEQ24.
        /// </summary>
        private static BitmapSettings CreateMeq24(AssignerRegularity regularity, int index, int subIndex)
        {
            return new WindowStream(regularity, index, AutoSection.FxParams, 24, "MEQ24", LedColourType.Cyan);
        }

        /// <summary>
        /// Used by PingPongDelay.
        /// </summary>
        private static BitmapSettings CreateDuplicatorGroup2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DirectoryManager(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by StereoMonitoring.
        /// </summary>
        private static BitmapSettings CreateDuplicatorGroup4_8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProjectResolver(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by MultiFormatMonitoring, which has 6 legs but 4 DSP legs.
        /// </summary>
        private static BitmapSettings CreateDuplicatorGroup8_12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new EditorHelper(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by Blank.
        /// </summary>
        private static BitmapSettings CreateDuplicatorGroup8_16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginSettings(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AutoBpm.
        /// </summary>
        private static BitmapSettings CreateDuplicatorGroup12_24(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ServerQueue(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AllPass, which passes true as an extra argument.
        /// </summary>
        private static BitmapSettings CreateSmartCompressor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AllPass(regularity, index, AutoSection.FxParams, LedColourType.Pink, true);
        }

        /// <summary>
        /// Used by BlitsGenerator.
        /// </summary>
        private static BitmapSettings CreateP49OpticalComp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MenuItemStream(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by StereoIdentGenerator.
        /// </summary>
        private static BitmapSettings CreateMic3Processor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DatabaseResolver(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by UpMixer.
        /// </summary>
        private static BitmapSettings CreateDeesserStereo(AssignerRegularity regularity, int index, int subIndex)
        {
            return new UpMixerBlock(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by DownMixerMono. It differs from the DownMixerStereo factory only in the false
        /// flag.
        /// </summary>
        private static BitmapSettings CreateNetworkReceiver(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginStream(regularity, index, AutoSection.FxParams, false, LedColourType.Blue);
        }

        /// <summary>
        /// Used by DownMixerStereo, which passes true.
        /// </summary>
        private static BitmapSettings CreateQualityMeter(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginStream(regularity, index, AutoSection.FxParams, true, LedColourType.Blue);
        }

        /// <summary>
        /// Used by ShortBasicDelay. It shares TeltanexCollection with LongBasicDelay, and the two
        /// differ in the DelayProcessingBlockType they pass.
        /// </summary>
        private static BitmapSettings CreateShortBasicDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexCollection(regularity, index, AutoSection.FxParams, true, DelayProcessingBlockType.EffectsRackShortBasic, LedColourType.Magenta);
        }

        /// <summary>
        /// Used by LongBasicDelay.
        /// </summary>
        private static BitmapSettings CreateLongBasicDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexCollection(regularity, index, AutoSection.FxParams, true, DelayProcessingBlockType.EffectsRackLongBasic, LedColourType.Magenta);
        }

        /// <summary>
        /// Used by LoudnessMeter. The same class supplies that entry's EditStore connect hook.
        /// </summary>
        private static BitmapSettings CreateTempGroup(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TreeNodeDesigner(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by TruePeakMeter.
        /// </summary>
        private static BitmapSettings CreateReverb72Control(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TruePeakMeter(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by Summer.
        /// </summary>
        private static BitmapSettings CreateAvidAudiosuiteTemp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ReferenceFactory(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by SubSynth.
        /// </summary>
        private static BitmapSettings CreateSubmixConsoleTemp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BuilderContext(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AmbisonicsEncoder.
        /// </summary>
        private static BitmapSettings CreateDialogueMonitorHdr(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AspectProvider(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AmbisonicsDecoder.
        /// </summary>
        private static BitmapSettings CreateMediaBridgeLayer6(AssignerRegularity regularity, int index, int subIndex)
        {
            return new NetworkTable(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AmbisonicsDecoder2.
        /// </summary>
        private static BitmapSettings CreateMediaBridgeLayer9(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MenuItemContext(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AutoPan.
        /// </summary>
        private static BitmapSettings CreateMediaBridgeLayer16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AutoPanServer(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by TransferFunctionAnalyser, whose connect hook
        /// ResourceDictionary.BatchBuildProcess runs from the constructor.
        /// </summary>
        private static BitmapSettings CreateTemp1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ResourceDictionary(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by AmbisonicsTranscoder.
        /// </summary>
        private static BitmapSettings CreateTemp2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DeploymentContext(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by SignalDetector.
        /// </summary>
        private static BitmapSettings CreateTS3Mic1Processor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StoreService(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDialogueMonitorPresent(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AddinTable(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by BinauralRendererSmall. Passing the type lets one ProcessResolver class serve all
        /// three renderer sizes.
        /// </summary>
        private static BitmapSettings CreatePassThru4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProcessResolver(regularity, index, AutoSection.FxParams, EffectsRackType.BinauralRendererSmall);
        }

        /// <summary>
        /// Used by BinauralRendererMedium.
        /// </summary>
        private static BitmapSettings CreatePassThru8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProcessResolver(regularity, index, AutoSection.FxParams, EffectsRackType.BinauralRendererMedium);
        }

        /// <summary>
        /// Used by BinauralRendererLarge.
        /// </summary>
        private static BitmapSettings CreatePassThru12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProcessResolver(regularity, index, AutoSection.FxParams, EffectsRackType.BinauralRendererLarge);
        }

        /// <summary>
        /// Used by MatrixMixerSmall. PluginSite serves both matrix sizes through the type argument.
        /// </summary>
        private static BitmapSettings CreateLexRev8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginSite(regularity, index, AutoSection.FxParams, EffectsRackType.MatrixMixerSmall);
        }

        /// <summary>
        /// Used by MatrixMixerLarge.
        /// </summary>
        private static BitmapSettings CreateLexRev12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginSite(regularity, index, AutoSection.FxParams, EffectsRackType.MatrixMixerLarge);
        }

        /// <summary>
        /// Used by Blitzer.
        /// </summary>
        private static BitmapSettings CreateLexRev1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BlitzerBlock(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by PrimarySourceExpander.
        /// </summary>
        private static BitmapSettings CreateLexRev4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ToolbarDictionary(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by LtRtDownMixer.
        /// </summary>
        private static BitmapSettings CreateReducedLatencyMode(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DeploymentProvider(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Used by LtRtDecoder.
        /// </summary>
        private static BitmapSettings CreateReducedLatencyModeBasic(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PartitionOptions(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Build the list of available effect types and publish it.
        /// </summary>
        private void BuildAvailableEffects()
        {
            // The loop walks every EffectsRackType value rather than the table, so the published
            // list follows enum order. Values missing from effectTypeInfos are left out.
            List<AvailableEffectsRackBlocksValueEventArgs.TypeData> availableEffects = new List<AvailableEffectsRackBlocksValueEventArgs.TypeData>();

            foreach (EffectsRackType effectsRackType in Enum.GetValues(typeof(EffectsRackType)))
            {
                if (ReplaceConnection(effectsRackType))
                {
                    int groupSize;
                    int? groupLimit;
                    // groupLimit comes back already clamped to MaxNum.
                    IncreaseMenuItem(effectsRackType, out groupSize, out groupLimit);
                    int dspLegs = CleanAssembly(effectsRackType);
                    int legs = FreeFunction(effectsRackType);
                    int blockCount = QuoteSelection(effectsRackType);
                    // These remaining counts are not clamped, so either can go below zero when an
                    // entry reports more use than the current contract allows.
                    int available = BuildView(effectsRackType);
                    int availableDsp = NavigateGroup(effectsRackType);
                    int inUse = BuildProject(effectsRackType);
                    EffectTypeFormatConstraint formatConstraint = OpenStub(effectsRackType);

                    // The per-type DSP cost from MemoryToken.AddCommand travels with the other
                    // figures. The final argument is passed as null.
                    availableEffects.Add(new AvailableEffectsRackBlocksValueEventArgs.TypeData(effectsRackType, available, availableDsp, inUse, dspLegs, legs, blockCount, groupSize, groupLimit, MemoryToken.AddCommand(effectsRackType), formatConstraint, null));
                }
            }

            // legUsage reports channels, and integer division turns them into legs: 10 channels
            // gives 5 legs, and 11 also gives 5.
            int legsInUse = DisposeBookmark().ReplacePage() / channelsPerLeg;
            int legsWithDsp = DisposeBookmark().UpdateStub() / channelsPerLeg;

            // Both maxima were already divided by channelsPerLeg in UpdateLimits, so legs are
            // subtracted from legs. For example, 32 allowed minus 5 in use leaves 27.
            int legsAllowedInUse = MaxLegsAllowedInUse - legsInUse;
            int legsAllowedDsp = MaxLegsAllowedDsp - legsWithDsp;

            // The slot remainders use the counters as last set by CountSlotsInUse and
            // CountSlotsWithDsp, and OpenProject uses the last dspUsed. Callers that want fresh
            // totals must run those steps first, as PublishGroup does.
            AvailableEffectsValueEventArgs = new AvailableEffectsRackBlocksValueEventArgs(
                MaxSlotsAllowedInUse - NumSlotsInUse,
                MaxSlotsAllowedDsp - NumSlotsWithDsp,
                legsAllowedInUse,
                legsAllowedDsp,
                OpenProject,
                availableEffects);

            // Sending is skipped while the assigner has not yet been created. The snapshot is
            // still stored in AvailableEffectsValueEventArgs.
            if (availableProcessingFunction != null)
            {
                availableProcessingFunction.SendAvailableBlocks(AvailableEffectsValueEventArgs);
            }
        }

        /// <summary>
        /// Update the system capability limits.
        /// </summary>
        private void UpdateLimits()
        {
            // Slot limits come straight from the per-rack-slot counts. Leg limits come from the
            // per-rack-object counts divided by channelsPerLeg, so 64 gives 32 legs. The non-DSP
            // and DSP figures come from two separate capability queries.
            MaxSlotsAllowedInUse = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(AssignerRegularity.PerRackSlot);
            MaxSlotsAllowedDsp = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(AssignerRegularity.PerRackSlot);
            MaxLegsAllowedInUse = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(AssignerRegularity.PerRackObject)/channelsPerLeg;
            MaxLegsAllowedDsp = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(AssignerRegularity.PerRackObject)/channelsPerLeg;
        }

        private void OnLimitedNumRegularsChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Only per-rack-slot changes are acted on. On this path the leg limits are refreshed
            // too, because UpdateLimits reads all four values.
            if (e.Regularity == AssignerRegularity.PerRackSlot)
            {
                UpdateLimits();

                // The null checks cover an event that arrives before the constructor has created
                // these assigners, since this handler is hooked up earlier. The leg limits have no
                // assigner and are not sent here.
                if (maxSlotsAllowedInUseFunction != null)
                {
                    maxSlotsAllowedInUseFunction.SendValue(MaxSlotsAllowedInUse);
                }

                if (maxSlotsAllowedDspFunction != null)
                {
                    maxSlotsAllowedDspFunction.SendValue(MaxSlotsAllowedDsp);
                }

                // Rebuilds the snapshot so the published remaining slots and legs reflect the new
                // maxima.
                BuildAvailableEffects();
            }
        }

        private void OnEngineConnected(object sender, EventArgs e)
        {
            // Availability is republished on each engine connection, then DisposeConfig is called
            // on the per-type DSP assigner. Slot counts and DSP totals are not recomputed on this
            // path.
            BuildAvailableEffects();

            typeDspUsedFunction.DisposeConfig();
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            // A model change can change the contract that RegisterXmlFile and UnregisterDisk read,
            // so everything is recomputed and republished.
            PublishGroup();
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // Per-type maxima depend on the current sample rate, so the full publish runs again.
            PublishGroup();
        }

        /// <summary>
        /// Calculates the DSP cost of a single slot; a slot without DSP costs nothing.
        /// </summary>
        /// <param name="slot"></param>
        /// <returns></returns>
        private static double CalculateSlotDsp(EffectsRackSlot slot)
        {
            double dspCost;

            // Only slots whose LoadMenuItem is true carry a cost. All other slots count as zero.
            if (slot.LoadMenuItem)
            {
                EffectsRackType eRackSlotType;
                int aRackSlotDspNum;
                int aRackSlotLegNum;

                // The slot's type and DSP count are unpacked. The leg count output plays no part
                // in the cost.
                slot.DetachVector(out eRackSlotType, out aRackSlotDspNum, out aRackSlotLegNum);

                // The cost is the type's per-instance cost times the slot's DSP count: 2.5 times 3
                // gives 7.5.
                dspCost = MemoryToken.AddCommand(eRackSlotType) * aRackSlotDspNum;
            }
            else
            {
                dspCost = 0;
            }

            return dspCost;
        }

        /// <summary>
        /// Recalculate the DSP used by the rack and warn when it is exceeded.
        /// </summary>
        private void CalculateDspUsed()
        {
            // The slot cost is summed across every device in the collection. This part runs
            // outside the lock because it does not touch entries.
            double easeProcessingCost = rackDevices.JoinStub.SelectMany(device => device.EffectRackSlots).Sum(slot => CalculateSlotDsp(slot));

            lock (entriesLock)
            {
                // Each entry costs its in-use count times the type's per-instance cost, so 4 in
                // use at 1.5 adds 6. This share is kept separately for EditDockingPane.
                entriesDspUsed = entries.Sum(entry => entry.Value.AddTemplate() * MemoryToken.AddCommand(entry.Key));
            }

            // The total combines both sources. OpenProject subtracts it from the budget.
            dspUsed = easeProcessingCost + entriesDspUsed;

            // A warning goes to the status bar on every recalculation that ends over budget, not
            // only the first time the budget is crossed. Use exactly equal to the budget raises no
            // warning.
            if (dspUsed > MemoryToken.OrderResource)
            {
                StatusBar.SendMessage(new WarningMsgEventArgs("Effect Rack is using too much DSP (" + MemoryToken.CheckComponent(dspUsed) + "%)"));
            }
        }

        /// <summary>
        /// Update the number of slots that are in use.
        /// </summary>
        private void CountSlotsInUse()
        {
            // A slot counts as in use when PrintSymbol returns true. This test is separate from
            // the LoadMenuItem test in CountSlotsWithDsp.
            NumSlotsInUse = rackDevices.JoinStub.SelectMany(device => device.EffectRackSlots).Count(slot => slot.PrintSymbol());
        }

        /// <summary>
        /// Update the number of slots that are in use and using DSP.
        /// </summary>
        private void CountSlotsWithDsp()
        {
            // Counts the same slots that CalculateSlotDsp charges for.
            NumSlotsWithDsp = rackDevices.JoinStub.SelectMany(device => device.EffectRackSlots).Count(slot => slot.LoadMenuItem);
        }

        /// <summary>
        /// Get-or-create lookup under entriesLock. An existing entry is returned as is. Otherwise,
        /// when create is true and the type is in effectTypeInfos, a new SelectionHelper is stored
        /// and returned. The result is null when create is false and no entry exists, or when the
        /// type is unknown, in which case an error is traced instead.
        /// </summary>
        public SelectionHelper SortStream(EffectsRackType effectType, bool create = true)
        {
            SelectionHelper entry;

            lock (entriesLock)
            {
                if (!entries.TryGetValue(effectType, out entry))
                {
                    if (create)
                    {
                        EffectTypeInfo info;

                        if (effectTypeInfos.TryGetValue(effectType, out info))
                        {
                            // The entry is sized by the 48000-rate MaxNum, not by the current-rate
                            // limit from RegisterXmlFile.
                            entry = new SelectionHelper(effectType, info.MaxNum, info.Resolver);
                            entries.Add(effectType, entry);
                        }
                        else
                        {
                            ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0, "Don't know how to create Effects Rack Entries for {0}", effectType);
                        }
                    }
                }
            }

            return entry;
        }

        public IEnumerable<SelectionHelper> ExitDevice()
        {
            lock (entriesLock)
            {
                // The values are copied under the lock so callers can enumerate while other
                // threads add entries.
                return entries.Values.ToArray();
            }
        }

        /// <summary>
        /// Always returns the same shared instance.
        /// </summary>
        public WindowFactory DisposeBookmark()
        {
            return legUsage;
        }

        /// <summary>
        /// True only for types listed in effectTypeInfos. BuildAvailableEffects uses it to filter
        /// the enum.
        /// </summary>
        public static bool ReplaceConnection(EffectsRackType effectType)
        {
            EffectTypeInfo info;
            return effectTypeInfos.TryGetValue(effectType, out info);
        }

        /// <summary>
        /// Gives the current-rate maximum for a listed type. When the AssistantDesigner ViewStore
        /// flag is set it reads the max-numbers contract, otherwise the current model's contract.
        /// An unlisted type or a null contract gives 0.
        /// </summary>
        public static int RegisterXmlFile(EffectsRackType effectType)
        {
            int maxNum;
            EffectTypeInfo info;
            if (!effectTypeInfos.TryGetValue(effectType, out info))
            {
                maxNum = 0;
            }
            else
            {
                var contract = Singleton<AssistantDesigner>.Instance.ViewStore ?
                    ConsoleDspContracts.MaxNumbersDspContract :
                    ConsoleDspContracts.GetCurrentModelDspContract();
                // The sample rate comes from the settings viewer, so the result follows rate
                // changes, unlike EffectTypeInfo.MaxNum.
                maxNum = contract?.Effects.GetMaxNum(effectType, ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue()) ?? 0;
            }
            return maxNum;
        }

        /// <summary>
        /// Works like RegisterXmlFile but always reads the current model's contract, whatever
        /// ViewStore says. NavigateGroup uses it for the DSP availability figure.
        /// </summary>
        public static int UnregisterDisk(EffectsRackType effectType)
        {
            int maxNum;
            EffectTypeInfo info;
            if (!effectTypeInfos.TryGetValue(effectType, out info))
            {
                maxNum = 0;
            }
            else
            {
                var contract = ConsoleDspContracts.GetCurrentModelDspContract();
                maxNum = contract?.Effects.GetMaxNum(effectType, ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue()) ?? 0;
            }
            return maxNum;
        }

        /// <summary>
        /// Remaining instances: the maximum from RegisterXmlFile minus the entry's CheckEmulator
        /// count, or minus 0 when no entry exists yet. For example, 8 minus 3 gives 5.
        /// </summary>
        public int BuildView(EffectsRackType effectType)
        {
            int used;
            lock (entriesLock)
            {
                SelectionHelper slot;
                if (entries.TryGetValue(effectType, out slot))
                {
                    used = slot.CheckEmulator();
                }
                else
                {
                    used = 0;
                }
            }
            // The contract lookup runs after the lock has been released.
            return RegisterXmlFile(effectType) - used;
        }

        /// <summary>
        /// DSP counterpart of BuildView: UnregisterDisk minus the entry's ToggleDirectory count,
        /// unclamped like BuildView.
        /// </summary>
        public int NavigateGroup(EffectsRackType effectType)
        {
            int used;
            lock (entriesLock)
            {
                SelectionHelper slot;
                if (entries.TryGetValue(effectType, out slot))
                {
                    used = slot.ToggleDirectory();
                }
                else
                {
                    used = 0;
                }
            }
            return UnregisterDisk(effectType) - used;
        }

        /// <summary>
        /// In-use count from the entry's AddTemplate, or 0 for unlisted types and types without an
        /// entry. CalculateDspUsed multiplies this same AddTemplate value by the per-type cost.
        /// </summary>
        public int BuildProject(EffectsRackType effectType)
        {
            int used;
            EffectTypeInfo info;
            if (!effectTypeInfos.TryGetValue(effectType, out info))
            {
                used = 0;
            }
            else
            {
                lock (entriesLock)
                {
                    SelectionHelper slot;
                    if (entries.TryGetValue(effectType, out slot))
                    {
                        used = slot.AddTemplate();
                    }
                    else
                    {
                        used = 0;
                    }
                }
            }
            return used;
        }

        /// <summary>
        /// Leg count from the table, or 0 for unlisted types.
        /// </summary>
        public static int FreeFunction(EffectsRackType effectType)
        {
            int legs = 0;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                legs = info.Legs;
            }
            return legs;
        }

        /// <summary>
        /// DSP leg count: the explicit dspLegs when one is given, else Legs. MultiFormatMonitoring
        /// has 6 legs and dspLegs 4, so it gives 4; ReverbHall has 2 legs and no dspLegs, so it
        /// gives 2; unlisted types give 0.
        /// </summary>
        public static int CleanAssembly(EffectsRackType effectType)
        {
            int dspLegs = 0;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                dspLegs = info.DspLegs ?? info.Legs;
            }
            return dspLegs;
        }

        /// <summary>
        /// Block count, which is 4 for GraphicEQ, the parametric EQs, DrawEQ and the MEQ entries.
        /// It defaults to 1 even for unlisted types, unlike the leg lookups, which return 0.
        /// </summary>
        public static int QuoteSelection(EffectsRackType effectType)
        {
            int blockCount = 1;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                blockCount = info.BlockCount;
            }
            return blockCount;
        }

        /// <summary>
        /// The table's flags value, or 0 when the type is unlisted or sets no flags.
        /// </summary>
        public static int AttachGroup(EffectsRackType effectType)
        {
            int flags = 0;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                flags = info.Flags;
            }
            return flags;
        }

        /// <summary>
        /// Group size and clamped group limit. A limit below MaxNum is used as is, otherwise MaxNum
        /// is used: Reverb with limit 3 and MaxNum 8 gives 3, while the default 12 with MaxNum 4
        /// gives 4. A null limit also gives MaxNum. Unlisted types get size 1 and limit 0.
        /// </summary>
        public static void IncreaseMenuItem(EffectsRackType effectType, out int groupSize, out int? groupLimit)
        {
            groupSize = 1;
            groupLimit = 0;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                groupSize = info.GroupSize;
                if (info.GroupLimit.HasValue && info.GroupLimit.Value < info.MaxNum)
                {
                    groupLimit = info.GroupLimit;
                }
                else
                {
                    groupLimit = info.MaxNum;
                }
            }
        }

        /// <summary>
        /// Format constraint from the table. Unlisted types get Unconstrained, which is also the
        /// default for listed types that set none.
        /// </summary>
        public static EffectTypeFormatConstraint OpenStub(EffectsRackType effectType)
        {
            EffectTypeInfo info;
            if (!effectTypeInfos.TryGetValue(effectType, out info))
            {
                return EffectTypeFormatConstraint.Unconstrained;
            }

            return info.FormatConstraint;
        }

        /// <summary>
        /// Full refresh in a fixed order. DSP totals and slot counts come first, and each count
        /// goes to its assigner as soon as it is computed. Then the availability snapshot is
        /// rebuilt, which reads those values, so moving BuildAvailableEffects earlier would publish
        /// stale remainders.
        /// </summary>
        public void PublishGroup()
        {
            CalculateDspUsed();
            CountSlotsInUse();
            numSlotsInUseFunction.SendValue(NumSlotsInUse);
            CountSlotsWithDsp();
            numSlotsWithDspFunction.SendValue(NumSlotsWithDsp);
            BuildAvailableEffects();
            // These calls run after the totals and the snapshot have been updated.
            dspUsedFunction.DisposeConfig();
            typeDspUsedFunction.DisposeConfig();
        }
    }
}
