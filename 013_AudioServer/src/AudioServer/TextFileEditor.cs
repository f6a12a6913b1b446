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
    internal class TextFileEditor
    {
        private struct EffectTypeInfo
        {
            /// <summary>
            /// This is the group limit used when none is given. IncreaseMenuItem caps it at MaxNum.
            /// </summary>
            public const int DefaultGroupLimit = 12;

            private readonly int maxNum;
            private readonly int? dspLegs;
            private readonly int legs;
            private readonly int groupSize;
            private readonly int? groupLimit;
            private readonly int blockCount;
            private readonly int flags;
            private readonly EffectTypeFormatConstraint formatConstraint;
            private readonly SelectionHelper.OutlineResolver resolver;
            private readonly Action connectAction;

            /// <summary>
            /// Legs counts the rack legs one instance occupies. groupLimit may be null, meaning "up
            /// to MaxNum". connectAction is run once by the TextFileEditor constructor.
            /// </summary>
            public EffectTypeInfo(EffectsRackType type, int legs, SelectionHelper.OutlineResolver resolver, int groupSize = 1, int? groupLimit = DefaultGroupLimit, int blockCount = 1, int flags = 0, EffectTypeFormatConstraint formatConstraint = EffectTypeFormatConstraint.Unconstrained, int? dspLegs = null, Action connectAction = null)
            {
                // The per-type instance maximum is taken from the maximum-numbers contract at 48
                // kHz, not from the current model or sample rate. It is fixed once, when the
                // static table is built, and it is what SortStream uses to size each entry and
                // what IncreaseMenuItem caps the group limit at.
                this.maxNum = ConsoleDspContracts.MaxNumbersDspContract.Effects.GetMaxNum(type, SampleRate.Sr48);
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
        /// This is the catalogue of supported effect types. Only the types listed here can be
        /// created, counted or published as available.
        /// </summary>
        private static readonly Dictionary<EffectsRackType, EffectTypeInfo> effectTypeInfos = new Dictionary<EffectsRackType, EffectTypeInfo>
        {
            { EffectsRackType.MLimiter, new EffectTypeInfo(EffectsRackType.MLimiter, 1, CreateMLimiter, blockCount: 4) },
            { EffectsRackType.GEQ, new EffectTypeInfo(EffectsRackType.GEQ, 1, CreateGeq, groupLimit: 3) },
            { EffectsRackType.GEQ_Mono, new EffectTypeInfo(EffectsRackType.GEQ_Mono, 1, CreateGeqMono, flags: 1) },
            { EffectsRackType.ShortPlateReverb, new EffectTypeInfo(EffectsRackType.ShortPlateReverb, 1, CreateShortPlateReverb, groupLimit: 32, blockCount: 4) },
            { EffectsRackType.LongPlateReverb, new EffectTypeInfo(EffectsRackType.LongPlateReverb, 1, CreateLongPlateReverb, groupLimit: 32, blockCount: 4) },
            { EffectsRackType.ShortHallReverb, new EffectTypeInfo(EffectsRackType.ShortHallReverb, 1, CreateShortHallReverb, groupLimit: 32, flags: 1) },
            { EffectsRackType.SimpleDelay, new EffectTypeInfo(EffectsRackType.SimpleDelay, 1, CreateSimpleDelay) },
            { EffectsRackType.ShortSimpleDelay, new EffectTypeInfo(EffectsRackType.ShortSimpleDelay, 1, CreateShortSimpleDelay) },
            { EffectsRackType.MultiTapDelay, new EffectTypeInfo(EffectsRackType.MultiTapDelay, 1, CreateMultiTapDelay) },
            { EffectsRackType.Multi4TapDelay, new EffectTypeInfo(EffectsRackType.Multi4TapDelay, 1, CreateMulti4TapDelay) },
            { EffectsRackType.Multi2TapDelay, new EffectTypeInfo(EffectsRackType.Multi2TapDelay, 1, CreateMulti2TapDelay) },
            { EffectsRackType.DynamicEQ, new EffectTypeInfo(EffectsRackType.DynamicEQ, 1, CreateDynamicEQ, flags: 1) },
            { EffectsRackType.DynamicEQ2, new EffectTypeInfo(EffectsRackType.DynamicEQ2, 1, CreateDynamicEQ2, flags: 1) },
            { EffectsRackType.DynamicEQ1, new EffectTypeInfo(EffectsRackType.DynamicEQ1, 1, CreateDynamicEQ1, flags: 1) },
            { EffectsRackType.LongHallReverb, new EffectTypeInfo(EffectsRackType.LongHallReverb, 1, CreateLongHallReverb, groupLimit: 1) },
            { EffectsRackType.Comp2, new EffectTypeInfo(EffectsRackType.Comp2, 1, CreateComp2, groupLimit: 1) },
            { EffectsRackType.Comp4, new EffectTypeInfo(EffectsRackType.Comp4, 2, CreateComp4, groupLimit: 1) },
            { EffectsRackType.CompressorLimiter, new EffectTypeInfo(EffectsRackType.CompressorLimiter, 2, CreateCompressorLimiter, groupLimit: 1) },
            { EffectsRackType.AutoGainControl, new EffectTypeInfo(EffectsRackType.AutoGainControl, 2, CreateAutoGainControl, groupLimit: 1) },
            { EffectsRackType.CapsComp, new EffectTypeInfo(EffectsRackType.CapsComp, 2, CreateCapsComp, groupLimit: 1) },
            { EffectsRackType.A176Comp, new EffectTypeInfo(EffectsRackType.A176Comp, 1, CreateA176Comp) },
            { EffectsRackType.RoomMic2, new EffectTypeInfo(EffectsRackType.RoomMic2, 1, CreateRoomMic2) },
            { EffectsRackType.PhlterDrive, new EffectTypeInfo(EffectsRackType.PhlterDrive, 1, CreatePhlterDrive) },
            { EffectsRackType.BasicPanVol, new EffectTypeInfo(EffectsRackType.BasicPanVol, 1, CreateBasicPanVol) },
            { EffectsRackType.Mic1Processor, new EffectTypeInfo(EffectsRackType.Mic1Processor, 1, CreateMic1Processor) },
            { EffectsRackType.Stereobus, new EffectTypeInfo(EffectsRackType.Stereobus, 2, CreateStereobus, groupLimit: 1) },
            { EffectsRackType.U373Pre2, new EffectTypeInfo(EffectsRackType.U373Pre2, 1, CreateU373Pre2, flags: 1) },
            { EffectsRackType.StudioConsole, new EffectTypeInfo(EffectsRackType.StudioConsole, 1, CreateStudioConsole) },
            { EffectsRackType.Meter2, new EffectTypeInfo(EffectsRackType.Meter2, 1, CreateMeter2, groupLimit: 3) },
            { EffectsRackType.Meter4, new EffectTypeInfo(EffectsRackType.Meter4, 1, CreateMeter4) },
            { EffectsRackType.Meter8, new EffectTypeInfo(EffectsRackType.Meter8, 1, CreateMeter8) },
            { EffectsRackType.PassThru, new EffectTypeInfo(EffectsRackType.PassThru, 1, CreatePassThru, groupLimit: 1) },
            { EffectsRackType.UniversalChop, new EffectTypeInfo(EffectsRackType.UniversalChop, 1, CreateUniversalChop, groupLimit: 2, connectAction: IconContext.BatchBuildProcess) },
            { EffectsRackType.TransientEnhancer, new EffectTypeInfo(EffectsRackType.TransientEnhancer, 2, CreateTransientEnhancer, groupLimit: 1) },
            { EffectsRackType.ReverbHall, new EffectTypeInfo(EffectsRackType.ReverbHall, 2, CreateReverbHall, groupLimit: 1) },
            { EffectsRackType.ReverbHallRecordingRoom, new EffectTypeInfo(EffectsRackType.ReverbHallRecordingRoom, 2, CreateReverbHallRecordingRoom, groupLimit: 1) },
            { EffectsRackType.ReverbHallStadium, new EffectTypeInfo(EffectsRackType.ReverbHallStadium, 2, CreateReverbHallStadium, groupLimit: 1) },
            { EffectsRackType.ReverbHallCathedral, new EffectTypeInfo(EffectsRackType.ReverbHallCathedral, 2, CreateReverbHallCathedral, groupLimit: 1) },
            { EffectsRackType.ReverbHallTight, new EffectTypeInfo(EffectsRackType.ReverbHallTight, 2, CreateReverbHallTight, groupLimit: 1) },
            { EffectsRackType.ReverbHallAmbient, new EffectTypeInfo(EffectsRackType.ReverbHallAmbient, 2, CreateReverbHallAmbient, groupLimit: 1) },
            { EffectsRackType.Denoiser, new EffectTypeInfo(EffectsRackType.Denoiser, 2, CreateDenoiser, groupLimit: 1) },
            { EffectsRackType.DualGate, new EffectTypeInfo(EffectsRackType.DualGate, 1, CreateDualGate, groupLimit: 1) },
            { EffectsRackType.AutoGain4, new EffectTypeInfo(EffectsRackType.AutoGain4, 4, CreateAutoGain4, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.AutoGain8, new EffectTypeInfo(EffectsRackType.AutoGain8, 8, CreateAutoGain8, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.AutoGain12, new EffectTypeInfo(EffectsRackType.AutoGain12, 12, CreateAutoGain12, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.AutoGain16, new EffectTypeInfo(EffectsRackType.AutoGain16, 16, CreateAutoGain16, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.AutoGain24, new EffectTypeInfo(EffectsRackType.AutoGain24, 24, CreateAutoGain24, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.DualGateSidechain, new EffectTypeInfo(EffectsRackType.DualGateSidechain, 1, CreateDualGateSidechain, blockCount: 4) },
            { EffectsRackType.DifferentialLevelCompressor, new EffectTypeInfo(EffectsRackType.DifferentialLevelCompressor, 1, CreateDifferentialLevelCompressor, flags: 1) },
            { EffectsRackType.MelodyneCore, new EffectTypeInfo(EffectsRackType.MelodyneCore, 1, CreateMelodyneCore, flags: 1) },
            { EffectsRackType.MelodyneLayer1, new EffectTypeInfo(EffectsRackType.MelodyneLayer1, 1, CreateMelodyneLayer1, groupLimit: 3) },
            { EffectsRackType.MelodyneLayer4, new EffectTypeInfo(EffectsRackType.MelodyneLayer4, 2, CreateMelodyneLayer4, groupLimit: 1) },
            { EffectsRackType.AvidAudiosuite, new EffectTypeInfo(EffectsRackType.AvidAudiosuite, 3, CreateAvidAudiosuite, groupLimit: 1) },
            { EffectsRackType.Duplicator, new EffectTypeInfo(EffectsRackType.Duplicator, 1, CreateDuplicator) },
            { EffectsRackType.PassThru6, new EffectTypeInfo(EffectsRackType.PassThru6, 1, CreatePassThru6) },
            { EffectsRackType.DuplicatorGroup, new EffectTypeInfo(EffectsRackType.DuplicatorGroup, 1, CreateDuplicatorGroup) },
            { EffectsRackType.MEQ8, new EffectTypeInfo(EffectsRackType.MEQ8, 1, CreateMeq8, blockCount: 4) },
            { EffectsRackType.MEQ16, new EffectTypeInfo(EffectsRackType.MEQ16, 1, CreateMeq16, blockCount: 4) },
            { EffectsRackType.MEQ24, new EffectTypeInfo(EffectsRackType.MEQ24, 1, CreateMeq24, blockCount: 4) },
            { EffectsRackType.DuplicatorGroup2, new EffectTypeInfo(EffectsRackType.DuplicatorGroup2, 2, CreateDuplicatorGroup2, groupLimit: 1) },
            { EffectsRackType.DuplicatorGroup4_8, new EffectTypeInfo(EffectsRackType.DuplicatorGroup4_8, 2, CreateDuplicatorGroup4_8, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) },
            { EffectsRackType.DuplicatorGroup8_12, new EffectTypeInfo(EffectsRackType.DuplicatorGroup8_12, 6, CreateDuplicatorGroup8_12, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 4) },
            { EffectsRackType.DuplicatorGroup8_16, new EffectTypeInfo(EffectsRackType.DuplicatorGroup8_16, 1, CreateDuplicatorGroup8_16, flags: 1) },
            { EffectsRackType.DuplicatorGroup12_24, new EffectTypeInfo(EffectsRackType.DuplicatorGroup12_24, 1, CreateDuplicatorGroup12_24) },
            { EffectsRackType.SmartCompressor, new EffectTypeInfo(EffectsRackType.SmartCompressor, 1, CreateSmartCompressor) },
            { EffectsRackType.P49OpticalComp, new EffectTypeInfo(EffectsRackType.P49OpticalComp, 6, CreateP49OpticalComp, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) },
            { EffectsRackType.Mic3Processor, new EffectTypeInfo(EffectsRackType.Mic3Processor, 2, CreateMic3Processor, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) },
            { EffectsRackType.DeesserStereo, new EffectTypeInfo(EffectsRackType.DeesserStereo, 6, CreateDeesserStereo, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) },
            { EffectsRackType.NetworkReceiver, new EffectTypeInfo(EffectsRackType.NetworkReceiver, 8, CreateNetworkReceiver, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.QualityMeter, new EffectTypeInfo(EffectsRackType.QualityMeter, 8, CreateQualityMeter, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.ShortBasicDelay, new EffectTypeInfo(EffectsRackType.ShortBasicDelay, 1, CreateShortBasicDelay) },
            { EffectsRackType.LongBasicDelay, new EffectTypeInfo(EffectsRackType.LongBasicDelay, 1, CreateLongBasicDelay) },
            { EffectsRackType.TempGroup, new EffectTypeInfo(EffectsRackType.TempGroup, 6, CreateTempGroup, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 1, connectAction: TreeNodeDesigner.EditStore) },
            { EffectsRackType.Reverb72Control, new EffectTypeInfo(EffectsRackType.Reverb72Control, 6, CreateReverb72Control, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 1) },
            { EffectsRackType.AvidAudiosuiteTemp, new EffectTypeInfo(EffectsRackType.AvidAudiosuiteTemp, 1, CreateAvidAudiosuiteTemp, flags: 1) },
            { EffectsRackType.SubmixConsoleTemp, new EffectTypeInfo(EffectsRackType.SubmixConsoleTemp, 1, CreateSubmixConsoleTemp) },
            { EffectsRackType.DialogueMonitorHdr, new EffectTypeInfo(EffectsRackType.DialogueMonitorHdr, 12, CreateDialogueMonitorHdr, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.MediaBridgeLayer6, new EffectTypeInfo(EffectsRackType.MediaBridgeLayer6, 12, CreateMediaBridgeLayer6, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.MediaBridgeLayer9, new EffectTypeInfo(EffectsRackType.MediaBridgeLayer9, 12, CreateMediaBridgeLayer9, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowNewGroup) },
            { EffectsRackType.MediaBridgeLayer16, new EffectTypeInfo(EffectsRackType.MediaBridgeLayer16, 2, CreateMediaBridgeLayer16, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) },
            { EffectsRackType.Temp1, new EffectTypeInfo(EffectsRackType.Temp1, 12, CreateTemp1, groupLimit: 1, dspLegs: 2, connectAction: ResourceDictionary.BatchBuildProcess) },
            { EffectsRackType.Temp2, new EffectTypeInfo(EffectsRackType.Temp2, 12, CreateTemp2, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 4) },
            { EffectsRackType.TS3Mic1Processor, new EffectTypeInfo(EffectsRackType.TS3Mic1Processor, 1, CreateTS3Mic1Processor, groupLimit: 1) },
            { EffectsRackType.DialogueMonitorPresent, new EffectTypeInfo(EffectsRackType.DialogueMonitorPresent, 2, CreateDialogueMonitorPresent, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 1) },
            { EffectsRackType.PassThru4, new EffectTypeInfo(EffectsRackType.PassThru4, 4, CreatePassThru4, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 4) },
            { EffectsRackType.PassThru8, new EffectTypeInfo(EffectsRackType.PassThru8, 8, CreatePassThru8, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 5) },
            { EffectsRackType.PassThru12, new EffectTypeInfo(EffectsRackType.PassThru12, 12, CreatePassThru12, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType, dspLegs: 9) },
            { EffectsRackType.LexRev8, new EffectTypeInfo(EffectsRackType.LexRev8, 8, CreateLexRev8, groupLimit: 1, dspLegs: 2) },
            { EffectsRackType.LexRev12, new EffectTypeInfo(EffectsRackType.LexRev12, 12, CreateLexRev12, groupLimit: 1, dspLegs: 9) },
            { EffectsRackType.LexRev1, new EffectTypeInfo(EffectsRackType.LexRev1, 1, CreateLexRev1) },
            { EffectsRackType.LexRev4, new EffectTypeInfo(EffectsRackType.LexRev4, 1, CreateLexRev4, flags: 1) },
            { EffectsRackType.ReducedLatencyMode, new EffectTypeInfo(EffectsRackType.ReducedLatencyMode, 6, CreateReducedLatencyMode, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) },
            { EffectsRackType.ReducedLatencyMode_Basic, new EffectTypeInfo(EffectsRackType.ReducedLatencyMode_Basic, 6, CreateReducedLatencyModeBasic, groupLimit: 1, formatConstraint: EffectTypeFormatConstraint.OnlyAllowAfterSameType) }
        };

        public static readonly SeverityTraceSource activeKeywords =
new SeverityTraceSource("EffectsRack");

        private readonly WindowCollection rackDevices;
        private readonly Dictionary<EffectsRackType, SelectionHelper> entries = new Dictionary<EffectsRackType, SelectionHelper>();
        private readonly WindowFactory legUsage = new WindowFactory();
        private AvailableEffectsRackBlocksValueEventArgs availableEffectsValueEventArgs;
        private readonly AssistantQueue availableProcessingFunction;
        private readonly PackageTable dspUsedFunction;
        private readonly ComponentConverter typeDspUsedFunction;
        private double dspUsed;
        private double entriesDspUsed;
        private readonly ReadonlyIntAssignerFunction maxSlotsAllowedInUseFunction;
        private int maxSlotsAllowedInUse;
        private readonly ReadonlyIntAssignerFunction maxSlotsAllowedDspFunction;
        private int maxSlotsAllowedDsp;
        private readonly ReadonlyIntAssignerFunction numSlotsInUseFunction;
        private int numSlotsInUse;
        private readonly ReadonlyIntAssignerFunction numSlotsWithDspFunction;
        private int numSlotsWithDsp;
        private int maxLegsAllowedInUse;
        private int maxLegsAllowedDsp;
        private readonly object entriesLock = new object();
        private static readonly int channelsPerLeg = 2;

        internal AvailableEffectsRackBlocksValueEventArgs AvailableEffectsValueEventArgs
        {
            get { return availableEffectsValueEventArgs; }
            private set { availableEffectsValueEventArgs = value; }
        }

        /// <summary>
        /// This is the total DSP used, as a percentage of the budget in MemoryToken.OrderResource.
        /// </summary>
        public double OrderProcess
        {
            get { return dspUsed; }
        }

        /// <summary>
        /// This is the remaining DSP budget. It is negative when the rack is over budget.
        /// </summary>
        public double OpenProject
        {
            get { return MemoryToken.OrderResource - dspUsed; }
        }

        public double EditDockingPane
        {
            get { return entriesDspUsed; }
        }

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
            maxSlotsAllowedDspFunction = new ReadonlyIntAssignerFunction("FXRackMaxSlotsAllowedDsp", AssignerRegularity.PerConsole, 0, 0, MaxSlotsAllowedDsp);
            numSlotsInUseFunction = new ReadonlyIntAssignerFunction("FXRackNumSlotsInUse", AssignerRegularity.PerConsole, 0, 0, NumSlotsInUse);
            numSlotsWithDspFunction = new ReadonlyIntAssignerFunction("FXRackNumSlotsWithDsp", AssignerRegularity.PerConsole, 0, 0, NumSlotsWithDsp);

            // Assignable objects.
            availableProcessingFunction = new AssistantQueue("FXRackAvailableProcessing", AssignerRegularity.PerConsole, 0, 0, this);
            dspUsedFunction = new PackageTable("FXRackDspUsed", AssignerRegularity.PerConsole, 0, 0, this);
            typeDspUsedFunction = new ComponentConverter("FXTypeDspUsed", AssignerRegularity.PerConsole, 0, 0, this);

            // Build the fx available lists.
            BuildAvailableEffects();

            // Run the connect action of every effect type that has one.
            foreach (var effect in effectTypeInfos.Where(entry => entry.Value.ConnectAction != null))
            {
                // Connect actions run after the available list is first published, once per
                // constructed instance.
                effect.Value.ConnectAction();
            }
        }

        private static BitmapSettings CreateMLimiter(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MenuInvoker(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        private static BitmapSettings CreateGeq(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StreamManager(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        private static BitmapSettings CreateGeqMono(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DriveAttribute(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        private static BitmapSettings CreateShortPlateReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StubDesigner(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        private static BitmapSettings CreateLongPlateReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DirectoryList(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        private static BitmapSettings CreateShortHallReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Deployment(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        private static BitmapSettings CreateShortSimpleDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new VectorStack(regularity, index, AutoSection.FxParams, 1f, 1250f, "ShortSimpleDelay", LedColourType.Magenta);
        }

        private static BitmapSettings CreateSimpleDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new VectorStack(regularity, index, AutoSection.FxParams, 1f, 2500f, "SimpleDelay", LedColourType.Magenta);
        }

        private static BitmapSettings CreateMultiTapDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapType(regularity, index, AutoSection.FxParams, 6, "MultiTapDelay", LedColourType.Magenta);
        }

        private static BitmapSettings CreateMulti4TapDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapType(regularity, index, AutoSection.FxParams, 4, "Multi4TapDelay", LedColourType.Magenta);
        }

        private static BitmapSettings CreateMulti2TapDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapType(regularity, index, AutoSection.FxParams, 2, "Multi2TapDelay", LedColourType.Magenta);
        }

        private static BitmapSettings CreateDynamicEQ(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConfigCollection(regularity, index, AutoSection.FxParams, 4, "DynamicEQ", LedColourType.Yellow);
        }

        private static BitmapSettings CreateDynamicEQ2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConfigCollection(regularity, index, AutoSection.FxParams, 2, "DynamicEQ2", LedColourType.Yellow);
        }

        private static BitmapSettings CreateDynamicEQ1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConfigCollection(regularity, index, AutoSection.FxParams, 1, "DynamicEQ1", LedColourType.Yellow);
        }

        private static BitmapSettings CreateLongHallReverb(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AspectToken(regularity, index, AutoSection.FxParams, LedColourType.Pink, "");
        }

        private static BitmapSettings CreateComp2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexAttribute(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        private static BitmapSettings CreateComp4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ImageTree(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateCompressorLimiter(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ResourceStream(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateAutoGainControl(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PageFactory(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateCapsComp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new XmlFileStack(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateA176Comp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DockingPane(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        private static BitmapSettings CreateRoomMic2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PackageContext(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreatePhlterDrive(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AddinContext(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateBasicPanVol(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ActivityFactory(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateMic1Processor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DiskStream(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateStereobus(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StreamEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Orange);
        }

        private static BitmapSettings CreateU373Pre2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new OutlineCollection(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        private static BitmapSettings CreateStudioConsole(AssignerRegularity regularity, int index, int subIndex)
        {
            return new SelectionEditor(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        private static BitmapSettings CreateMeter2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ReferenceEditor(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        private static BitmapSettings CreateMeter4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexManager(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        private static BitmapSettings CreateMeter8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PartitionSerializer(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        private static BitmapSettings CreatePassThru(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ToolbarCollection(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        private static BitmapSettings CreateUniversalChop(AssignerRegularity regularity, int index, int subIndex)
        {
            return new IconContext(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        private static BitmapSettings CreateTransientEnhancer(AssignerRegularity regularity, int index, int subIndex)
        {
            return new OutlineEditor(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        private static BitmapSettings CreateReverbHall(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHall", null, LedColourType.Purple);
        }

        private static BitmapSettings CreateReverbHallRecordingRoom(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallRecordingRoom", ReverbHallERType.RecordingRoom, LedColourType.Purple);
        }

        private static BitmapSettings CreateReverbHallStadium(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallStadium", ReverbHallERType.Stadium, LedColourType.Purple);
        }

        private static BitmapSettings CreateReverbHallCathedral(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallCathedral", ReverbHallERType.Cathedral, LedColourType.Purple);
        }

        private static BitmapSettings CreateReverbHallTight(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallTight", ReverbHallERType.Tight, LedColourType.Purple);
        }

        private static BitmapSettings CreateReverbHallAmbient(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Stub(regularity, index, AutoSection.FxParams, "ReverbHallAmbient", ReverbHallERType.Ambient, LedColourType.Purple);
        }

        private static BitmapSettings CreateDenoiser(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ConditionAttribute(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        private static BitmapSettings CreateDualGate(AssignerRegularity regularity, int index, int subIndex)
        {
            return new SolutionDesigner(regularity, index, AutoSection.FxParams, LedColourType.Pink);
        }

        private static BitmapSettings CreateAutoGain4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ComponentEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Blue, 4, "AutoGain4");
        }

        private static BitmapSettings CreateAutoGain8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ComponentEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Blue, 8, "AutoGain8");
        }

        private static BitmapSettings CreateAutoGain12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ComponentEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Blue, 12, "AutoGain12");
        }

        private static BitmapSettings CreateAutoGain16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ComponentEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Blue, 16, "AutoGain16");
        }

        private static BitmapSettings CreateAutoGain24(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ComponentEventArgs(regularity, index, AutoSection.FxParams, LedColourType.Blue, 24, "AutoGain24");
        }

        private static BitmapSettings CreateDualGateSidechain(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DomainAttribute(regularity, index, AutoSection.FxParams, LedColourType.Cyan);
        }

        private static BitmapSettings CreateDifferentialLevelCompressor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new OutlineHelper(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        private static BitmapSettings CreateMelodyneCore(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MethodList(regularity, index, AutoSection.FxParams, LedColourType.Yellow);
        }

        private static BitmapSettings CreateMelodyneLayer1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ContextInvoker(regularity, index, AutoSection.FxParams, LedColourType.Purple);
        }

        private static BitmapSettings CreateMelodyneLayer4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new GroupSerializer(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateAvidAudiosuite(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ImageFactory(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDuplicator(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ActivatorQueue(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        private static BitmapSettings CreatePassThru6(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MethodType(regularity, index, AutoSection.FxParams, LedColourType.White);
        }

        private static BitmapSettings CreateDuplicatorGroup(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BitmapOptions(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateMeq8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new WindowStream(regularity, index, AutoSection.FxParams, 8, "MEQ8", LedColourType.Cyan);
        }

        private static BitmapSettings CreateMeq16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new WindowStream(regularity, index, AutoSection.FxParams, 16, "MEQ16", LedColourType.Cyan);
        }

        private static BitmapSettings CreateMeq24(AssignerRegularity regularity, int index, int subIndex)
        {
            return new WindowStream(regularity, index, AutoSection.FxParams, 24, "MEQ24", LedColourType.Cyan);
        }

        private static BitmapSettings CreateDuplicatorGroup2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DirectoryManager(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDuplicatorGroup4_8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProjectResolver(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDuplicatorGroup8_12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new EditorHelper(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDuplicatorGroup8_16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginSettings(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDuplicatorGroup12_24(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DockingPaneHelper(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateSmartCompressor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new Vector(regularity, index, AutoSection.FxParams, LedColourType.Pink, true);
        }

        private static BitmapSettings CreateP49OpticalComp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MenuItemStream(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateMic3Processor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DatabaseResolver(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDeesserStereo(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ReferenceTree(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateNetworkReceiver(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginStream(regularity, index, AutoSection.FxParams, false, LedColourType.Blue);
        }

        private static BitmapSettings CreateQualityMeter(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginStream(regularity, index, AutoSection.FxParams, true, LedColourType.Blue);
        }

        private static BitmapSettings CreateShortBasicDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexCollection(regularity, index, AutoSection.FxParams, true, DelayProcessingBlockType.EffectsRackShortBasic, LedColourType.Magenta);
        }

        private static BitmapSettings CreateLongBasicDelay(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexCollection(regularity, index, AutoSection.FxParams, true, DelayProcessingBlockType.EffectsRackLongBasic, LedColourType.Magenta);
        }

        private static BitmapSettings CreateTempGroup(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TreeNodeDesigner(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateReverb72Control(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TreeNodeInvoker(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateAvidAudiosuiteTemp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ReferenceFactory(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateSubmixConsoleTemp(AssignerRegularity regularity, int index, int subIndex)
        {
            return new BuilderContext(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDialogueMonitorHdr(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AspectProvider(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateMediaBridgeLayer6(AssignerRegularity regularity, int index, int subIndex)
        {
            return new NetworkTable(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateMediaBridgeLayer9(AssignerRegularity regularity, int index, int subIndex)
        {
            return new MenuItemContext(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateMediaBridgeLayer16(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ClientTable(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateTemp1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ResourceDictionary(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateTemp2(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DeploymentContext(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateTS3Mic1Processor(AssignerRegularity regularity, int index, int subIndex)
        {
            return new StoreService(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateDialogueMonitorPresent(AssignerRegularity regularity, int index, int subIndex)
        {
            return new AddinTable(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreatePassThru4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProcessResolver(regularity, index, AutoSection.FxParams, EffectsRackType.PassThru4);
        }

        private static BitmapSettings CreatePassThru8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProcessResolver(regularity, index, AutoSection.FxParams, EffectsRackType.PassThru8);
        }

        private static BitmapSettings CreatePassThru12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ProcessResolver(regularity, index, AutoSection.FxParams, EffectsRackType.PassThru12);
        }

        private static BitmapSettings CreateLexRev8(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginSite(regularity, index, AutoSection.FxParams, EffectsRackType.LexRev8);
        }

        private static BitmapSettings CreateLexRev12(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PluginSite(regularity, index, AutoSection.FxParams, EffectsRackType.LexRev12);
        }

        private static BitmapSettings CreateLexRev1(AssignerRegularity regularity, int index, int subIndex)
        {
            return new TeltanexStream(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateLexRev4(AssignerRegularity regularity, int index, int subIndex)
        {
            return new ToolbarDictionary(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateReducedLatencyMode(AssignerRegularity regularity, int index, int subIndex)
        {
            return new DeploymentProvider(regularity, index, AutoSection.FxParams);
        }

        private static BitmapSettings CreateReducedLatencyModeBasic(AssignerRegularity regularity, int index, int subIndex)
        {
            return new PartitionOptions(regularity, index, AutoSection.FxParams);
        }

        /// <summary>
        /// Build the list of available effect types and publish it.
        /// </summary>
        private void BuildAvailableEffects()
        {
            List<AvailableEffectsRackBlocksValueEventArgs.TypeData> availableEffects = new List<AvailableEffectsRackBlocksValueEventArgs.TypeData>();

            // Every enum value is visited, but only types present in effectTypeInfos are
            // published. A new enum member stays hidden until it is added to the table.
            foreach (EffectsRackType effectsRackType in Enum.GetValues(typeof(EffectsRackType)))
            {
                if (ReplaceConnection(effectsRackType))
                {
                    int groupSize;
                    int? groupLimit;
                    IncreaseMenuItem(effectsRackType, out groupSize, out groupLimit);
                    int dspLegs = CleanAssembly(effectsRackType);
                    int legs = FreeFunction(effectsRackType);
                    int blockCount = QuoteSelection(effectsRackType);
                    int available = BuildView(effectsRackType);
                    int availableDsp = NavigateGroup(effectsRackType);
                    int inUse = BuildProject(effectsRackType);
                    EffectTypeFormatConstraint formatConstraint = OpenStub(effectsRackType);

                    availableEffects.Add(new AvailableEffectsRackBlocksValueEventArgs.TypeData(effectsRackType, available, availableDsp, inUse, dspLegs, legs, blockCount, groupSize, groupLimit, MemoryToken.AddCommand(effectsRackType), formatConstraint));
                }
            }

            // Leg usage is held per channel; dividing by channelsPerLeg (2) turns it into legs, so
            // 6 channels in use counts as 3 legs. An odd channel count is truncated by the integer
            // division.
            int legsInUse = DisposeBookmark().ReplacePage() / channelsPerLeg;
            int legsWithDsp = DisposeBookmark().UpdateStub() / channelsPerLeg;

            // These can go negative when usage exceeds a limit that has since been lowered; the
            // value is published as is, without clamping.
            int legsAllowedInUse = MaxLegsAllowedInUse - legsInUse;
            int legsAllowedDsp = MaxLegsAllowedDsp - legsWithDsp;

            AvailableEffectsValueEventArgs = new AvailableEffectsRackBlocksValueEventArgs(
                MaxSlotsAllowedInUse - NumSlotsInUse,
                MaxSlotsAllowedDsp - NumSlotsWithDsp,
                legsAllowedInUse,
                legsAllowedDsp,
                OpenProject,
                availableEffects);

            // The capability and engine hooks are attached before this function is assigned in the
            // constructor, so an event fired in that window arrives while it is still null.
            if (availableProcessingFunction != null)
            {
                availableProcessingFunction.DisposeConfig(AvailableEffectsValueEventArgs);
            }
        }

        /// <summary>
        /// Update the system capability limits.
        /// </summary>
        private void UpdateLimits()
        {
            MaxSlotsAllowedInUse = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(AssignerRegularity.NumberOfFxRackSlots);
            MaxSlotsAllowedDsp = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(AssignerRegularity.NumberOfFxRackSlots);
            // System capabilities report the leg limits in channels, so they are divided by
            // channelsPerLeg to match the leg counts used in BuildAvailableEffects. For example, a
            // limit of 24 channels gives 12 legs.
            MaxLegsAllowedInUse = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(AssignerRegularity.NumberOfFxRackLegs)/channelsPerLeg;
            MaxLegsAllowedDsp = Singleton<SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(AssignerRegularity.NumberOfFxRackLegs)/channelsPerLeg;
        }

        private void OnLimitedNumRegularsChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Only slot-count changes trigger a recalculation. A change reported only for
            // NumberOfFxRackLegs does not refresh the leg limits here.
            if (e.Regularity == AssignerRegularity.NumberOfFxRackSlots)
            {
                UpdateLimits();

                // These functions are assigned after the event is hooked in the constructor, so
                // they may still be null when an early event arrives.
                if (maxSlotsAllowedInUseFunction != null)
                {
                    maxSlotsAllowedInUseFunction.SendValue(MaxSlotsAllowedInUse);
                }

                if (maxSlotsAllowedDspFunction != null)
                {
                    maxSlotsAllowedDspFunction.SendValue(MaxSlotsAllowedDsp);
                }

                BuildAvailableEffects();
            }
        }

        /// <summary>
        /// A reconnect rebuilds availability but does not recount slots or DSP; that only happens
        /// in PublishGroup.
        /// </summary>
        private void OnEngineConnected(object sender, EventArgs e)
        {
            BuildAvailableEffects();

            typeDspUsedFunction.DisposeConfig();
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            PublishGroup();
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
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

            if (slot.LoadMenuItem)
            {
                EffectsRackType eRackSlotType;
                int aRackSlotDspNum;
                int aRackSlotLegNum;

                slot.DetachVector(out eRackSlotType, out aRackSlotDspNum, out aRackSlotLegNum);

                // A slot's cost is the per-type DSP cost multiplied by the number of DSP instances
                // the slot reports. For example, a cost of 1.5 with 2 instances gives 3.0.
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
            // Rack slots and pooled entries are summed separately. entriesDspUsed is kept on its
            // own because EditDockingPane exposes it.
            double easeProcessingCost = rackDevices.JoinStub.SelectMany(device => device.EffectRackSlots).Sum(slot => CalculateSlotDsp(slot));

            // Entries can be created from other threads through SortStream, so the dictionary is
            // only enumerated while the lock is held.
            lock (entriesLock)
            {
                entriesDspUsed = entries.Sum(entry => entry.Value.AddTemplate() * MemoryToken.AddCommand(entry.Key));
            }

            dspUsed = easeProcessingCost + entriesDspUsed;

            // The warning is sent on every recalculation while usage stays over the limit. Nothing
            // here clears it once usage drops back.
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
            NumSlotsInUse = rackDevices.JoinStub.SelectMany(device => device.DeployCommand).Count(slot => slot.PrintSymbol());
        }

        /// <summary>
        /// Update the number of slots that are in use and using DSP.
        /// </summary>
        private void CountSlotsWithDsp()
        {
            NumSlotsWithDsp = rackDevices.JoinStub.SelectMany(device => device.DeployCommand).Count(slot => slot.LoadMenuItem);
        }

        public SelectionHelper SortStream(EffectsRackType effectType, bool create = true)
        {
            SelectionHelper entry;

            lock (entriesLock)
            {
                // An entry is created lazily on first request and then reused for the lifetime of
                // this object. With create set to false, an unknown type returns null.
                if (!entries.TryGetValue(effectType, out entry))
                {
                    if (create)
                    {
                        EffectTypeInfo info;

                        if (effectTypeInfos.TryGetValue(effectType, out info))
                        {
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
                // A snapshot is returned so that callers can enumerate it after the lock is
                // released without racing SortStream.
                return entries.Values.ToArray();
            }
        }

        public WindowFactory DisposeBookmark()
        {
            return legUsage;
        }

        public static bool ReplaceConnection(EffectsRackType effectType)
        {
            EffectTypeInfo info;
            return effectTypeInfos.TryGetValue(effectType, out info);
        }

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
                // When the engine reports ViewStore, availability is measured against the
                // maximum-numbers contract rather than the current model's contract. A missing
                // contract yields 0 available.
                var contract = Singleton<AssistantDesigner>.Instance.ViewStore ?
                    ConsoleDspContracts.MaxNumbersDspContract :
                    ConsoleDspContracts.GetCurrentModelDspContract();
                maxNum = contract?.Effects.GetMaxNum(effectType, ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue()) ?? 0;
            }
            return maxNum;
        }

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
                // DSP availability always uses the current model's contract at the current sample
                // rate. A missing contract gives 0, so NavigateGroup can return a negative value
                // when entries are already in use.
                var contract = ConsoleDspContracts.GetCurrentModelDspContract();
                maxNum = contract?.Effects.GetMaxNum(effectType, ((EnumSettingViewer<SampleRate>)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).GetValue()) ?? 0;
            }
            return maxNum;
        }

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
            // This is the limit minus the instances already allocated, so it can go negative after
            // a model or sample-rate change lowers the limit.
            return RegisterXmlFile(effectType) - used;
        }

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

        public static int CleanAssembly(EffectsRackType effectType)
        {
            int dspLegs = 0;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                // When a type has no separate DSP leg count, its DSP cost in legs equals its leg
                // count. DuplicatorGroup8_12, for example, has 6 legs but costs 4 DSP legs.
                dspLegs = info.DspLegs ?? info.Legs;
            }
            return dspLegs;
        }

        public static int QuoteSelection(EffectsRackType effectType)
        {
            // Unknown types report one block, so callers never get zero.
            int blockCount = 1;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                blockCount = info.BlockCount;
            }
            return blockCount;
        }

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

        public static void IncreaseMenuItem(EffectsRackType effectType, out int groupSize, out int? groupLimit)
        {
            groupSize = 1;
            // These defaults only reach callers for types missing from the table.
            // BuildAvailableEffects never sees them, because it skips unknown types first.
            groupLimit = 0;
            EffectTypeInfo info;
            if (effectTypeInfos.TryGetValue(effectType, out info))
            {
                groupSize = info.GroupSize;
                // The group limit published is the smaller of the configured limit and MaxNum. A
                // null limit always falls back to MaxNum. For example, GEQ has a limit of 3, so
                // with a MaxNum of 8 it publishes 3; with a MaxNum of 2 it publishes 2.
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
        /// The order matters here. The DSP totals and slot counts are refreshed first because
        /// BuildAvailableEffects reads NumSlotsInUse, NumSlotsWithDsp and OpenProject from them.
        /// </summary>
        public void PublishGroup()
        {
            CalculateDspUsed();
            CountSlotsInUse();
            numSlotsInUseFunction.SendValue(NumSlotsInUse);
            CountSlotsWithDsp();
            numSlotsWithDspFunction.SendValue(NumSlotsWithDsp);
            BuildAvailableEffects();
            dspUsedFunction.DisposeConfig();
            typeDspUsedFunction.DisposeConfig();
        }
    }
}
