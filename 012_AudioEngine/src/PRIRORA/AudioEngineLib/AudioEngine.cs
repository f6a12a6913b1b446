/*
 * Builds and holds the console side of a DSP engine. At construction it creates the Main
 * connection, and a Backup one where redundant DSP is supported, the option-dependent status
 * handlers and controllers, a core input and output per routable IO slot, an IO memory and MIDI
 * controller per MADI connector, and a ProcessStore per processing type sized from the model's DSP
 * contract. Each connection gets an AudioEngineConnectionManager whose thread connects, handshakes
 * and then calls ResendAllMessages so the DSP receives every store's state. SetActiveDsp picks the
 * active rank, registered granters jointly permit or forbid connecting, and IP addresses are kept
 * in an XML file. Init must run once before Instance is used, and the AEC console commands are
 * registered at the end of construction.
 */
using System;
using AudioEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.Blacklight;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.RobustFile;
using PRIRORA.UtilsLib;
using FixedProcessingType = PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration.DspContract.FixedProcessingType;

namespace PRIRORA.AudioEngineLib
{
    public partial class AudioEngine
    {
        /// <summary>
        /// CardIndexArgName and StateArgName are used both when a command's arguments are declared
        /// and when their values are read back, so one constant keeps the two names equal;
        /// "connector index" is instead repeated as a literal in both places and must be kept
        /// identical by hand.
        /// </summary>
        private const string CardIndexArgName = "card index";
        private const string LocalArgName = "loca;";
        private const string StateArgName = "state";
        private const string StateArgDescription = "True or false";

        /// <summary>
        /// MADI connector index space, 36 slots in all: 0 to 15 local, 16 to 31 remote, 32 and 33
        /// internal, 34 the FX loop and 35 the DanteMadiConnectorIndex slot. The IO memory and MIDI
        /// controller arrays are indexed by these same numbers.
        /// </summary>
        private const int FirstLocalMadiConnectorIndex = 0;
        private const int NumLocalMadiConnectors = 16;
        private const int FirstRemoteMadiConnectorIndex = 16;
        private const int NumRemoteMadiConnectors = 16;
        internal const int FirstInternalMadiConnectorIndex = 32;
        private const int NumInternalMadiConnectors = 2;
        private const int FxLoopMadiConnectorIndex = 34;
        private const int DanteMadiConnectorIndex = 35;
        private const int NumMadiConnectors = 36;
        /// <summary>
        /// Lock status uses a separate index space of 52 entries. The internal, FX loop and
        /// DanteLockStatusIndex entries sit 16 above their connector indices (32→48, 33→49, 34→50,
        /// 35→51), so a connector index must never be passed where a lock status index is expected.
        /// </summary>
        private const int FirstInternalLockStatusIndex = 48;
        private const int NumInternalLockStatusIndices = 2;
        private const int FxLoopLockStatusIndex = 50;
        private const int DanteLockStatusIndex = 51;
        private const int NumLockStatusIndices = 52;
        public const int MaxIOSlotsPerMadiConnector = 0x40;
        /// <summary>
        /// Every connector gets the maximum of 0x40 (64) slots, so this is 36 × 64 = 2304; the
        /// constructor makes exactly that many core inputs and outputs, and GetIndexedInputs and
        /// GetIndexedOutputs bound requests against that count.
        /// </summary>
        private const int NumRoutableDspIo = NumMadiConnectors * MaxIOSlotsPerMadiConnector;

        /// <summary>
        /// These IDs go straight into TxMessage.Allocate, into Connection.AddActivator in the
        /// connection manager, or into the ProcessDataReceivers. Changing a value changes which
        /// message the DSP is sent or which incoming message is handled.
        /// </summary>
        private const int DisconnectingForNewConnectionMessageId = 5;
        private const int HandshakeMessageId = 10;
        private const int CheckLoadMessageId = 12;
        private const int SetTimeMessageId = 16;
        private const int RebootMessageId = 23;
        private const int SoftwareBlockCompleteMessageId = 24;
        private const int CoeffsSentMessageId = 43;
        private const int LevelInterpolatorBarrierMessageId = 7400;
        private const int BlitsGeneratorDataMessageId = 7821;
        private const int LoudnessMeterDataMessageId = 8415;
        /// <summary>
        /// Handshake compares the first value of the reply with these two keys to choose between
        /// the V1 and V2 reply layouts; any other value makes the handshake return false.
        /// </summary>
        private const int HandshakeTestKeyV1 = 11223344;
        private const int HandshakeTestKeyV2 = 11223345;

        /// <summary>
        /// Shared by most commands. GetConnectionFromArgs looks up their names to choose the Main
        /// DSP, the Backup DSP or the active DSP, and it rejects a command that gives both
        /// switches.
        /// </summary>
        private static readonly SwitchArgument m_mainArg =
            new SwitchArgument('m', "main", "Access Main DSP (rather than whichever is Active)");

        private static readonly SwitchArgument m_backupArg =
            new SwitchArgument('b', "backup", "Access Backup DSP (rather than whichever is Active)");

        /// <summary>
        /// Engine-wide trace source, also used by the nested connection manager for handshake and
        /// update events; per-connection management events go to each manager's own
        /// m_managementTrace.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace =
            new PRIRORA.Severity.SeverityTraceSource("AudioEngine", SourceLevels.Information);

        /// <summary>
        /// Each range is rebuilt from the constants on every enumeration, so changing a count or a
        /// first index changes what every caller enumerates; for example, LocalMadiConnectorIndices
        /// yields 0 to 15.
        /// </summary>
        public static readonly IEnumerable<int> LocalMadiConnectorIndices = Enumerable.Range(FirstLocalMadiConnectorIndex, NumLocalMadiConnectors);
        public static readonly IEnumerable<int> InternalMadiConnectorIndices = Enumerable.Range(FirstInternalMadiConnectorIndex, NumInternalMadiConnectors);
        public static readonly IEnumerable<int> InternalLockStatusIndices = Enumerable.Range(FirstInternalLockStatusIndex, NumInternalLockStatusIndices);
        /// <summary>
        /// Yields the same two indices, 48 and 49, as InternalLockStatusIndices.
        /// </summary>
        public static readonly IEnumerable<int> InternalRedundancyStatusIndices = Enumerable.Range(FirstInternalLockStatusIndex, NumInternalLockStatusIndices);
        /// <summary>
        /// The single-member groups are iterator properties; each enumeration yields one constant,
        /// so FxLoopMadiConnectorIndices yields only 34 and DanteMadiConnectorIndices only 35.
        /// </summary>
        public static IEnumerable<int> FxLoopMadiConnectorIndices
        {
            get
            {
                yield return FxLoopMadiConnectorIndex;
            }
        }
        public static IEnumerable<int> FxLoopLockStatusIndices
        {
            get
            {
                yield return FxLoopLockStatusIndex;
            }
        }
        /// <summary>
        /// The FX loop's redundancy status index is its lock status index, 50.
        /// </summary>
        public static IEnumerable<int> FxLoopRedundancyStatusIndices
        {
            get
            {
                yield return FxLoopLockStatusIndex;
            }
        }
        public static IEnumerable<int> DanteMadiConnectorIndices
        {
            get
            {
                yield return DanteMadiConnectorIndex;
            }
        }
        public static IEnumerable<int> DanteLockStatusIndices
        {
            get
            {
                yield return DanteLockStatusIndex;
            }
        }
        /// <summary>
        /// Redundancy status for this group uses the lock status index 51, the same value as
        /// DanteLockStatusIndices.
        /// </summary>
        public static IEnumerable<int> DanteRedundancyStatusIndices
        {
            get
            {
                yield return DanteLockStatusIndex;
            }
        }
        public static readonly IEnumerable<int> RemoteMadiConnectorIndices = Enumerable.Range(FirstRemoteMadiConnectorIndex, NumRemoteMadiConnectors);

        /// <summary>
        /// Primary and secondary address strings for each DSP rank. They are seeded from the
        /// constructor defaults, overwritten by LoadIpAddresses, changed by SetIpAddrStrings and
        /// read by each manager's thread before every connect attempt.
        /// </summary>
        private readonly Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> m_ipAddrStrings;
        /// <summary>
        /// StartReconnectionThreads starts threads only when this flag and ProcessUtil.ConnectToDsp
        /// are both true.
        /// </summary>
        private readonly bool m_connectToDsp;
        /// <summary>
        /// Holds the Main connection and, on redundant systems, the Backup one; nearly every
        /// handler, controller and store sends through it or through its sole connection.
        /// </summary>
        private readonly DspConnections m_connections;
        /// <summary>
        /// Allocated once in the constructor and sent again by CheckLoad on each pass of a
        /// connected manager's loop.
        /// </summary>
        private readonly TxMessage m_checkLoadMessage;
        /// <summary>
        /// Handlers from here to m_signalDetectorRxMessageHandler that the constructor creates only
        /// under an option or a product family stay null when that condition is false, and their
        /// public properties then return null.
        /// </summary>
        private readonly DspLoadMonitor m_loadMonitor;
        private readonly BlacklightDeviceMonitor m_blacklightDeviceMonitor;
        private readonly LiveIoStatusMonitor m_liveIoStatusMonitor;
        private readonly BlacklightSampleRateMonitor m_blacklightSampleRateMonitor;
        private readonly ClockControl m_clockControl;
        private readonly MadiPortsLockStatusPushHandler m_madiPortsLockStatus;
        private readonly BlacklightPortsLockStatusPushHandler m_blacklightPortsLockStatus;
        private readonly MadiPortsRedundancyControl m_madiPortsRedundancyControl;
        private readonly BlacklightPortsRedundancyControl m_blacklightPortsRedundancyControl;
        private readonly BlacklightHardwareStatusPushHandler m_blacklightStatusPushHandler;
        private readonly LiveDanteExpansionMonitor m_liveDanteExpansionMonitor;
        private readonly IOMemoryMessageHandler m_ioMemoryMessageHandler;
        private readonly MidiFromMadiHandler m_midiFromMadiHandler;
        private readonly DanteSampleRatePushHandler m_danteSampleRatePushHandler;
        private readonly DanteBrooklynSrcController m_danteBrooklynSrcController;
        private readonly ZenleLinSrcStateController m_zenleLinSrcStateController;
        private readonly ZenleLinSyncStateController m_zenleLinSyncStateController;
        private readonly DspPsuStatusMessageHandler m_dspPsuStatusMessageHandler;
        private readonly IOFirmwareUpdater m_ioFirmwareUpdater;
        private readonly PhysicalPortModeHardwareController m_physicalPortModeConfigurationHardwareController;
        private readonly AutoBpmDataPushReceiver m_autoBpmDataPushReceiver;
        private readonly SignalDetectorRxMessageHandler m_signalDetectorRxMessageHandler;

        /// <summary>
        /// One store per process type, each sized in the constructor from the DSP contract at the
        /// sample rate current then. A new process type needs a field, a constructor line, a line
        /// in ResendAllMessages, usually a line in CheckProcessStores and a property.
        /// </summary>
        private readonly ProcessStore<SampleMeter> m_sampleMeters;
        private readonly ProcessStore<AdderProcess> m_adders;
        private readonly ProcessStore<FaderProcess> m_faders;
        private readonly ProcessStore<EqProcess> m_eqs;
        private readonly ProcessStore<AllPassProcess> m_allpasses;
        private readonly ProcessStore<CompProcess> m_comps;
        private readonly ProcessStore<GateProcess> m_gates;
        private readonly ProcessStore<LongDelayProcess> m_longDelays;
        private readonly ProcessStore<BusProcess> m_buses;
        private readonly ProcessStore<Dynamics1Process> m_dynamics1;
        private readonly ProcessStore<Dynamics2Process> m_dynamics2;
        private readonly ProcessStore<AutoFaderProcess> m_autoFaders;
        private readonly ProcessStore<AutoMixMemberProcess> m_autoMixMembers;
        private readonly ProcessStore<AutoMixGroupProcess> m_autoMixGroups;
        private readonly ProcessStore<MonitorSectionProcess> m_monitorSections;
        private readonly ProcessStore<StudioMonitorProcess> m_studioMonitors;
        private readonly ProcessStore<FftOverlayProcess> m_fftOverlays;
        private readonly ProcessStore<FunctionGeneratorProcess> m_functionGenerators;
        private readonly ProcessStore<FunctionGeneratorPlusProcess> m_functionGeneratorPluses;
        private readonly ProcessStore<GraphicProcess> m_graphics;
        private readonly ProcessStore<ReverbProcess> m_reverbs;
        private readonly ProcessStore<DeEsserProcess> m_deessers;
        private readonly ProcessStore<Parametric10EqProcess> m_pareqs;
        private readonly ProcessStore<Parametric6EqProcess> m_parhem;
        private readonly ProcessStore<BusCompProcess> m_buscomps;
        private readonly ProcessStore<ShortSimpleDelayProcess> m_shortsimpledelays;
        private readonly ProcessStore<LongSimpleDelayProcess> m_longsimpledelays;
        private readonly ProcessStore<Multi6TapDelayProcess> m_multi6tapdelays;
        private readonly ProcessStore<Multi4TapDelayProcess> m_multi4tapdelays;
        private readonly ProcessStore<Multi2TapDelayProcess> m_multi2tapdelays;
        private readonly ProcessStore<DynamicEq4Process> m_dynamiceq4s;
        private readonly ProcessStore<DynamicEq2Process> m_dynamiceq2s;
        private readonly ProcessStore<DynamicEq1Process> m_dyquad1s;
        private readonly ProcessStore<ChorusVocalProcess> m_chorusesvocal;
        private readonly ProcessStore<ChorusGuitarProcess> m_chorusesguitar;
        private readonly ProcessStore<ChorusStereoProcess> m_chorusesstereo;
        private readonly ProcessStore<ChorusBandSplitProcess> m_chorusesbandsplit;
        private readonly ProcessStore<DeNoiserProcess> m_denoisers;
        private readonly ProcessStore<PhaserClassicProcess> m_phasersclassic;
        private readonly ProcessStore<FlangerClassicProcess> m_flangersclassic;
        private readonly ProcessStore<FlangerEnvelopeProcess> m_flangersenvelope;
        private readonly ProcessStore<FlangerBandsplitProcess> m_flangersbandsplit;
        private readonly ProcessStore<FlangerPanningProcess> m_flangerspanning;
        private readonly ProcessStore<ListenMicCompProcess> m_listenmiccomps;
        private readonly ProcessStore<PitchShifterProcess> m_pitchshifters;
        private readonly ProcessStore<VhdProcess> m_vhds;
        private readonly ProcessStore<TransientShaperProcess> m_transientshapers;
        private readonly ProcessStore<EnhancerProcess> m_enhancers;
        private readonly ProcessStore<RtaProcess> m_rtas;
        private readonly ProcessStore<FftAnalyserProcess> m_fftanalysers;
        private readonly ProcessStore<ReverbGatedProcess> m_reverbsgated;
        private readonly ProcessStore<ReverbHallOriginalProcess> m_reverbshalloriginal;
        private readonly ProcessStore<ReverbHallRecordingRoomProcess> m_reverbshallrecordingroom;
        private readonly ProcessStore<ReverbHallStadiumProcess> m_reverbshallstadium;
        private readonly ProcessStore<ReverbHallCathedralProcess> m_reverbshallcathedral;
        private readonly ProcessStore<ReverbHallTightProcess> m_reverbshalltight;
        private readonly ProcessStore<ReverbHallAmbientProcess> m_reverbshallambient;
        private readonly ProcessStore<ReverbPlateProcess> m_reverbsplate;
        private readonly ProcessStore<FenledexMeterProcess> m_splmeters;
        private readonly ProcessStore<AutoGainProcess> m_autogains;
        private readonly ProcessStore<DrawEQProcess> m_draweqs;
        private readonly ProcessStore<MultiBandCompProcess> m_multibandcomps;
        private readonly ProcessStore<RackGateProcess> m_rackgates;
        private readonly ProcessStore<ReverbDegenProcess> m_reverbsdegen;
        private readonly ProcessStore<LissajousPhaseScopeProcess> m_lissajousphasescopes;
        private readonly ProcessStore<JellyfishPhaseScopeProcess> m_jellyfishphasescopes;
        private readonly ProcessStore<AmpCabProcess> m_ampcabs;
        private readonly ProcessStore<BassAmpProcess> m_bassamps;
        private readonly ProcessStore<TapeEchoProcess> m_tapeechos;
        private readonly ProcessStore<MEq8Process> m_meq8s;
        private readonly ProcessStore<MEq16Process> m_meq16s;
        private readonly ProcessStore<MEq24Process> m_meq24s;
        private readonly ProcessStore<PingPongDelayProcess> m_pingpongdelays;
        private readonly ProcessStore<StereoMonitoringProcess> m_stereomonitorings;
        private readonly ProcessStore<MultiFormatMonitoringProcess> m_multiformatmonitorings;
        private readonly ProcessStore<AutoBpmProcess> m_autobpms;
        private readonly ProcessStore<BlitsGeneratorProcess> m_blitsgenerators;
        private readonly ProcessStore<StereoIdentGeneratorProcess> m_stereoidentgenerators;
        private readonly ProcessStore<UpMixerProcess> m_upmixers;
        private readonly ProcessStore<DownMixerProcess> m_downmixers;
        /// <summary>
        /// Holds ShortBasicDelayProcess instances and is exposed as ShortBasicDelays; the next
        /// field holds LongBasicDelayProcess instances, exposed as LongBasicDelays.
        /// </summary>
        private readonly ProcessStore<ShortBasicDelayProcess> m_itsybitsy;
        private readonly ProcessStore<LongBasicDelayProcess> m_biggerbasic;
        private readonly ProcessStore<LoudnessMeterProcess> m_loudnessmeters;
        private readonly ProcessStore<TruePeakMeterProcess> m_truepeakmeters;
        private readonly ProcessStore<SummerProcess> m_summers;
        private readonly ProcessStore<SubSynthProcess> m_subsynths;
        private readonly ProcessStore<AmbisonicsEncoderProcess> m_ambisonicsencoders;
        private readonly ProcessStore<AmbisonicsDecoderProcess> m_ambisonicsdecoders;
        private readonly ProcessStore<AmbisonicsDecoder2Process> m_ambisonicsdecoders2;
        private readonly ProcessStore<AutoPanProcess> m_autopans;
        private readonly ProcessStore<TfAnalyserProcess> m_tfanalysers;
        private readonly ProcessStore<AmbisonicsTranscoderProcess> m_ambisonicstranscoders;
        private readonly ProcessStore<SignalDetectorProcess> m_signaldetectors;
        private readonly ProcessStore<BbcPpmProcess> m_bbcppms;
        private readonly ProcessStore<BinauralRendererProcess> m_binaurs;
        private readonly ProcessStore<MatrixMixerProcess> m_matrixmixers;
        private readonly ProcessStore<BlitzerProcess> m_blitzers;
        private readonly ProcessStore<PrimarySourceExpanderProcess> m_primsourcexps;
        private readonly ProcessStore<LtRtDownMixerProcess> m_ltrtdownmixers;
        private readonly ProcessStore<LtRtDecoderProcess> m_ltrtdecoders;

        /// <summary>
        /// One manager per rank that has a connection, filled in the constructor. A rank with no
        /// entry makes GetPerConnectionManager return null and SetActiveDsp return false.
        /// </summary>
        private readonly Dictionary<RedundancyRank, AudioEngineConnectionManager> m_audioEngineConnectionManagers 
            = new Dictionary<RedundancyRank, AudioEngineConnectionManager>();

        /// <summary>
        /// Lock object for m_localProcessingConnectionPermissionGranter; the list is only added to
        /// and copied while holding it.
        /// </summary>
        private readonly object _mOpticonPlacementTokenSource = new object();

        /// <summary>
        /// Twice the per-card maximum reported by AssignerRegularityHelper; it sizes the Blacklight
        /// lock-status and redundancy handlers.
        /// </summary>
        private readonly int m_numBlacklightPorts =
            PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard) * 2;

        /// <summary>
        /// Every granter here must permit connecting for ConnectionPermitted to be true; with no
        /// granters the combined value stays at its initial true.
        /// </summary>
        private readonly List<IGrantsDspConnectionPermission> m_localProcessingConnectionPermissionGranter
            = new List<IGrantsDspConnectionPermission>();

        /// <summary>
        /// Indexed by MADI connector index, 0 to 35. Both arrays are filled in the constructor
        /// before the IO memory and MIDI message handlers are created, because those handlers take
        /// the arrays whole.
        /// </summary>
        private readonly IOMemoryController[] m_ioMemoryControllers = new IOMemoryController[NumMadiConnectors];
        private readonly MidiDataController[] m_midiDataControllers = new MidiDataController[NumMadiConnectors];
        /// <summary>
        /// Position i in each list is the core input or output created with io number i, 0 to 2303;
        /// GetIndexedInputs and GetIndexedOutputs depend on that position.
        /// </summary>
        private readonly List<DspCoreInput> m_coreInputs = new List<DspCoreInput>();
        private readonly List<DspCoreOutput> m_coreOutputs = new List<DspCoreOutput>();

        /// <summary>
        /// Starts true, so connecting is allowed until a registered granter says otherwise;
        /// UpdateDspConnectionStatus is the only code here that changes it.
        /// </summary>
        private bool m_localProcessingConnectionPermitted = true;

        /// <summary>
        /// The order of steps matters: addresses are loaded before any manager exists, the
        /// connections are built before every object that takes m_connections, ClockControl exists
        /// before IOFirmwareUpdater, stores exist before the receivers that read them, and
        /// SetActiveDsp runs only once the managers are in the dictionary.
        /// </summary>
        public AudioEngine(bool connectToDsp, Model modelForInit, ISystemSampleRateProvider sampleRateProvider,
            string monitorFile, Dictionary<DspHardwareVariant, string> hwVarToAppFile,
            string defaultMainDspPrimaryIpAddr, string defaultMainDspSecondaryIpAddr,
            string defaultBackupDspPrimaryIpAddr, string defaultBackupDspSecondaryIpAddr)
        {
            m_connectToDsp = connectToDsp;
            // Defaults go in first so that LoadIpAddresses replaces only the ranks it finds in the
            // file; a rank the file lacks keeps the defaults given here.
            m_ipAddrStrings = new Dictionary<RedundancyRank, Dictionary<NetworkRank, string>>
            {
                {RedundancyRank.Main, MakeIpAddrPair(defaultMainDspPrimaryIpAddr, defaultMainDspSecondaryIpAddr)},
                {RedundancyRank.Backup, MakeIpAddrPair(defaultBackupDspPrimaryIpAddr, defaultBackupDspSecondaryIpAddr)}
            };
            // If no address file exists this writes one from the defaults; read and write errors
            // are traced and never stop construction.
            LoadIpAddresses();

            // With redundant DSP two connections are made, Main and Backup; otherwise only Main
            // exists, which is why GetConnectionFromArgs and GetPerConnectionManager must cope
            // with a Backup lookup returning nothing.
            m_connections = Options.Options.SupportsRedundantDsp
                ? new DspConnections(new Connection("T-Engine 1 OCP", RedundancyRank.Main),
                    new Connection("T-Engine 2 OCP", RedundancyRank.Backup))
                : new DspConnections(new Connection("OCP", RedundancyRank.Main));

            m_checkLoadMessage = TxMessage.Allocate(CheckLoadMessageId, 128);
            m_loadMonitor = new DspLoadMonitor(m_connections);

            // Each handler in these blocks exists only when its option is set; the matching public
            // property then returns the handler, and otherwise null.
            if (Options.Options.SupportsMadiLockStatus)
            {
                m_madiPortsLockStatus = new MadiPortsLockStatusPushHandler(m_connections, NumLockStatusIndices);
            }
            if (Options.Options.SupportsBlacklightLockStatus)
            {
                m_blacklightPortsLockStatus = new BlacklightPortsLockStatusPushHandler(m_connections, m_numBlacklightPorts);
            }
            if (Options.Options.SupportsRedundantMadi)
            {
                m_madiPortsRedundancyControl = new MadiPortsRedundancyControl(m_connections, NumMadiConnectors, NumLockStatusIndices);
            }
            if (Options.Options.SupportsRedundantBlacklight)
            {
                m_blacklightPortsRedundancyControl = new BlacklightPortsRedundancyControl(m_connections, 1, m_numBlacklightPorts);
            }

            // Created on every system and before the family branch, because IOFirmwareUpdater
            // takes it as a constructor argument.
            m_clockControl = new ClockControl(m_connections, sampleRateProvider);

            // Live systems get the full set of Blacklight status, expansion, IO status, firmware
            // and port-mode objects. Broadcast systems get only the Blacklight status push handler
            // and sample-rate monitor, and any other family leaves all of them null. The device
            // and sample-rate monitors take the status push handler, so it is created first.
            if (Options.Options.IsLiveFamily)
            {
                m_blacklightStatusPushHandler = new LiveBlacklightStatusPushHandler(m_connections);
                m_liveDanteExpansionMonitor = new LiveDanteExpansionMonitor(m_connections);
                m_blacklightDeviceMonitor = new BlacklightDeviceMonitor(m_blacklightStatusPushHandler);
                m_liveIoStatusMonitor = new LiveIoStatusMonitor(m_connections);
                m_blacklightSampleRateMonitor = new BlacklightSampleRateMonitor(m_blacklightStatusPushHandler);
                m_ioFirmwareUpdater = new IOFirmwareUpdater(m_connections, m_clockControl);
                m_physicalPortModeConfigurationHardwareController = new PhysicalPortModeHardwareController(m_connections);
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                m_blacklightStatusPushHandler = new BroadcastBlacklightStatusPushHandler(m_connections);
                m_blacklightSampleRateMonitor = new BlacklightSampleRateMonitor(m_blacklightStatusPushHandler);
            }

            // Creates 2304 input and output pairs; each output is given the connections so that
            // ResendAllMessages can send its input route again later.
            for (int io = 0; io < NumRoutableDspIo; io++)
            {
                m_coreInputs.Add(new DspCoreInput(io));
                m_coreOutputs.Add(new DspCoreOutput(m_connections, io));
            }

            // One IO memory controller and one MIDI controller for each connector index, 0 to 35,
            // each given its own index.
            for (int connectorIndex = 0; connectorIndex < NumMadiConnectors; connectorIndex++)
            {
                m_ioMemoryControllers[connectorIndex] = new IOMemoryController(m_connections, connectorIndex);
                m_midiDataControllers[connectorIndex] = new MidiDataController(m_connections, connectorIndex);
            }

            m_ioMemoryMessageHandler = new IOMemoryMessageHandler(m_connections, m_ioMemoryControllers);
            if (Options.Options.SupportsMidiFromMadiConnectors)
            {
                m_midiFromMadiHandler = new MidiFromMadiHandler(m_connections, m_midiDataControllers);
            }
            if (Options.Options.HasDanteBrooklynOnSoundCard)
            {
                m_danteSampleRatePushHandler = new DanteSampleRatePushHandler(m_connections);
                m_danteBrooklynSrcController = new DanteBrooklynSrcController(m_connections);
            }
            if (Options.Options.CanConfigureZenleLinClockingOverBlacklight)
            {
                m_zenleLinSyncStateController = new ZenleLinSyncStateController(m_connections);
                m_zenleLinSrcStateController = new ZenleLinSrcStateController(m_connections);
            }
            if (Options.Options.SupportsDspPsuStatusMessages)
            {
                m_dspPsuStatusMessageHandler = new DspPsuStatusMessageHandler(m_connections);
            }
            // No reference to this handler is stored in the class; only its construction with
            // m_connections happens here.
            new DspSoundcardBootErrorMessageHandler(m_connections);

            // Managers exist only for ranks that have a connection: one on non-redundant systems
            // and two otherwise. Each manager registers its message activators on its own
            // connection when it is constructed.
            foreach (RedundancyRank rank in m_connections.RedundancyRanksWithConnections)
            {
                Connection connection = m_connections.GetConnection(rank);
                var conManager = new AudioEngineConnectionManager(this, connection, monitorFile, hwVarToAppFile);
                m_audioEngineConnectionManagers.Add(rank, conManager);
            }

            // Stores send through the sole connection when there is exactly one, and otherwise
            // through m_connections itself.
            ISendsToConnections soleConnection = m_connections.SoleConnection;
            ISendsToConnections sender = soleConnection ?? m_connections;
            // GetDspContract returns the model's contract only when ProcessUtil.ConnectToDsp is
            // set; otherwise the maximum-numbers contract sizes every store below.
            DspContract contract = GetDspContract(modelForInit);
            DspContract.FixedProcessingResource fixedProcessing = contract.FixedProcessing;
            DspContract.EffectsResource effects = contract.Effects;
            SampleRate sampleRate = sampleRateProvider.CurrentSampleRate;

            // Fixed processing counts come from FixedProcessing.GetNum and effects counts from
            // Effects.GetMaxNum, both for the sample rate read above; this constructor does not
            // resize any store afterwards.
            m_sampleMeters = new ProcessStore<SampleMeter>(sender, fixedProcessing.GetNum(FixedProcessingType.SampleMeter, sampleRate));
            m_adders = new ProcessStore<AdderProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.Adder, sampleRate));
            m_faders = new ProcessStore<FaderProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.Fader, sampleRate));
            m_eqs = new ProcessStore<EqProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.Eq, sampleRate));
            m_comps = new ProcessStore<CompProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.Comp, sampleRate));
            m_gates = new ProcessStore<GateProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.Gate, sampleRate));
            m_longDelays = new ProcessStore<LongDelayProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.LongDelay, sampleRate));
            m_buses = new ProcessStore<BusProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.Bus, sampleRate));
            m_dynamics1 = new ProcessStore<Dynamics1Process>(sender, fixedProcessing.GetNum(FixedProcessingType.Dynamics1, sampleRate));
            m_dynamics2 = new ProcessStore<Dynamics2Process>(sender, fixedProcessing.GetNum(FixedProcessingType.Dynamics2, sampleRate));
            m_autoFaders = new ProcessStore<AutoFaderProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.AutoFader, sampleRate));
            m_autoMixMembers = new ProcessStore<AutoMixMemberProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.AutoMixMember, sampleRate));
            m_autoMixGroups = new ProcessStore<AutoMixGroupProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.AutoMixGroup, sampleRate));
            m_monitorSections = new ProcessStore<MonitorSectionProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.MonitorSection, sampleRate));
            m_studioMonitors = new ProcessStore<StudioMonitorProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.StudioMonitor, sampleRate));
            m_fftOverlays = new ProcessStore<FftOverlayProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.FFTOverlay, sampleRate));
            // The AllPass count comes from fixed processing on live DSP and from the effects rack
            // on broadcast DSP; when neither option is set, m_allpasses is not assigned.
            if (Options.Options.UsesLiveDsp)
            {
                m_allpasses = new ProcessStore<AllPassProcess>(sender, fixedProcessing.GetNum(FixedProcessingType.AllPass, sampleRate));
            }
            else if (Options.Options.UsesBroadcastDsp)
            {
                m_allpasses = new ProcessStore<AllPassProcess>(sender, effects.GetMaxNum(EffectsRackType.AllPass, sampleRate));
            }
            m_functionGenerators = new ProcessStore<FunctionGeneratorProcess>(sender, effects.GetMaxNum(EffectsRackType.FuncGen, sampleRate));
            m_functionGeneratorPluses = new ProcessStore<FunctionGeneratorPlusProcess>(sender, effects.GetMaxNum(EffectsRackType.FuncGenPlus, sampleRate));
            m_graphics = new ProcessStore<GraphicProcess>(sender, effects.GetMaxNum(EffectsRackType.GraphicEQ, sampleRate));
            m_reverbs = new ProcessStore<ReverbProcess>(sender, effects.GetMaxNum(EffectsRackType.Reverb, sampleRate));
            m_deessers = new ProcessStore<DeEsserProcess>(sender, effects.GetMaxNum(EffectsRackType.DeEsser, sampleRate));
            m_pareqs = new ProcessStore<Parametric10EqProcess>(sender, effects.GetMaxNum(EffectsRackType.ParametricEQ, sampleRate));
            m_parhem = new ProcessStore<Parametric6EqProcess>(sender, effects.GetMaxNum(EffectsRackType.Parametric6EQ, sampleRate));
            m_buscomps = new ProcessStore<BusCompProcess>(sender, effects.GetMaxNum(EffectsRackType.BusComp, sampleRate));
            m_shortsimpledelays = new ProcessStore<ShortSimpleDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.ShortSimpleDelay, sampleRate));
            m_longsimpledelays = new ProcessStore<LongSimpleDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.SimpleDelay, sampleRate));
            m_multi6tapdelays = new ProcessStore<Multi6TapDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.MultiTapDelay, sampleRate));
            m_multi4tapdelays = new ProcessStore<Multi4TapDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.Multi4TapDelay, sampleRate));
            m_multi2tapdelays = new ProcessStore<Multi2TapDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.Multi2TapDelay, sampleRate));
            m_dynamiceq4s = new ProcessStore<DynamicEq4Process>(sender, effects.GetMaxNum(EffectsRackType.DynamicEQ, sampleRate));
            m_dynamiceq2s = new ProcessStore<DynamicEq2Process>(sender, effects.GetMaxNum(EffectsRackType.DynamicEQ2, sampleRate));
            m_dyquad1s = new ProcessStore<DynamicEq1Process>(sender, effects.GetMaxNum(EffectsRackType.DynamicEQ1, sampleRate));
            m_chorusesvocal = new ProcessStore<ChorusVocalProcess>(sender, effects.GetMaxNum(EffectsRackType.ChorusVocal, sampleRate));
            m_chorusesguitar = new ProcessStore<ChorusGuitarProcess>(sender, effects.GetMaxNum(EffectsRackType.ChorusGuitar, sampleRate));
            m_chorusesstereo = new ProcessStore<ChorusStereoProcess>(sender, effects.GetMaxNum(EffectsRackType.ChorusStereo, sampleRate));
            m_chorusesbandsplit = new ProcessStore<ChorusBandSplitProcess>(sender, effects.GetMaxNum(EffectsRackType.ChorusBandSplit, sampleRate));
            m_denoisers = new ProcessStore<DeNoiserProcess>(sender, effects.GetMaxNum(EffectsRackType.DeNoiser, sampleRate));
            m_phasersclassic = new ProcessStore<PhaserClassicProcess>(sender, effects.GetMaxNum(EffectsRackType.PhaserClassic, sampleRate));
            m_flangersclassic = new ProcessStore<FlangerClassicProcess>(sender, effects.GetMaxNum(EffectsRackType.FlangerClassic, sampleRate));
            m_flangersenvelope = new ProcessStore<FlangerEnvelopeProcess>(sender, effects.GetMaxNum(EffectsRackType.FlangerEnvelope, sampleRate));
            m_flangersbandsplit = new ProcessStore<FlangerBandsplitProcess>(sender, effects.GetMaxNum(EffectsRackType.FlangerBandsplit, sampleRate));
            m_flangerspanning = new ProcessStore<FlangerPanningProcess>(sender, effects.GetMaxNum(EffectsRackType.FlangerPanning, sampleRate));
            m_listenmiccomps = new ProcessStore<ListenMicCompProcess>(sender, effects.GetMaxNum(EffectsRackType.ListenMicComp, sampleRate));
            m_pitchshifters = new ProcessStore<PitchShifterProcess>(sender, effects.GetMaxNum(EffectsRackType.PitchShifter, sampleRate));
            m_vhds = new ProcessStore<VhdProcess>(sender, effects.GetMaxNum(EffectsRackType.VHD, sampleRate));
            m_transientshapers = new ProcessStore<TransientShaperProcess>(sender, effects.GetMaxNum(EffectsRackType.TransientShaper, sampleRate));
            m_enhancers = new ProcessStore<EnhancerProcess>(sender, effects.GetMaxNum(EffectsRackType.Enhancer, sampleRate));
            m_rtas = new ProcessStore<RtaProcess>(sender, effects.GetMaxNum(EffectsRackType.RTA, sampleRate));
            m_fftanalysers = new ProcessStore<FftAnalyserProcess>(sender, effects.GetMaxNum(EffectsRackType.FFTAnalyser, sampleRate));
            m_reverbsgated = new ProcessStore<ReverbGatedProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbGated, sampleRate));
            m_reverbshalloriginal = new ProcessStore<ReverbHallOriginalProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbHall, sampleRate));
            m_reverbshallrecordingroom = new ProcessStore<ReverbHallRecordingRoomProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbHallRecordingRoom, sampleRate));
            m_reverbshallstadium = new ProcessStore<ReverbHallStadiumProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbHallStadium, sampleRate));
            m_reverbshallcathedral = new ProcessStore<ReverbHallCathedralProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbHallCathedral, sampleRate));
            m_reverbshalltight = new ProcessStore<ReverbHallTightProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbHallTight, sampleRate));
            m_reverbshallambient = new ProcessStore<ReverbHallAmbientProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbHallAmbient, sampleRate));
            m_reverbsplate = new ProcessStore<ReverbPlateProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbPlate, sampleRate));
            m_splmeters = new ProcessStore<FenledexMeterProcess>(sender, effects.GetMaxNum(EffectsRackType.FENLEDEXMeter, sampleRate));
            // Stores covering several rack variants are sized by summing them: for example, if
            // AutoGain4, AutoGain8 and AutoGain12 allow 2, 1 and 1, this store holds 4 auto gains.
            // Down-mixers, binaural renderers and matrix mixers below are summed the same way.
            m_autogains = new ProcessStore<AutoGainProcess>(sender,
                effects.GetMaxNum(EffectsRackType.AutoGain4, sampleRate)
                + effects.GetMaxNum(EffectsRackType.AutoGain8, sampleRate)
                + effects.GetMaxNum(EffectsRackType.AutoGain12, sampleRate));
            m_draweqs = new ProcessStore<DrawEQProcess>(sender, effects.GetMaxNum(EffectsRackType.DrawEQ, sampleRate));
            m_multibandcomps = new ProcessStore<MultiBandCompProcess>(sender, effects.GetMaxNum(EffectsRackType.MultiBandComp, sampleRate));
            m_rackgates = new ProcessStore<RackGateProcess>(sender, effects.GetMaxNum(EffectsRackType.RackGate, sampleRate));
            m_reverbsdegen = new ProcessStore<ReverbDegenProcess>(sender, effects.GetMaxNum(EffectsRackType.ReverbDegen, sampleRate));
            m_lissajousphasescopes = new ProcessStore<LissajousPhaseScopeProcess>(sender, effects.GetMaxNum(EffectsRackType.LissajousPhaseScope, sampleRate));
            m_jellyfishphasescopes = new ProcessStore<JellyfishPhaseScopeProcess>(sender, effects.GetMaxNum(EffectsRackType.JellyfishPhaseScope, sampleRate));
            m_ampcabs = new ProcessStore<AmpCabProcess>(sender, effects.GetMaxNum(EffectsRackType.AmpCab, sampleRate));
            m_bassamps = new ProcessStore<BassAmpProcess>(sender, effects.GetMaxNum(EffectsRackType.BassAmp, sampleRate));
            m_tapeechos = new ProcessStore<TapeEchoProcess>(sender, effects.GetMaxNum(EffectsRackType.TapeEcho, sampleRate));
            m_meq8s = new ProcessStore<MEq8Process>(sender, effects.GetMaxNum(EffectsRackType.MEQ8, sampleRate));
            m_meq16s = new ProcessStore<MEq16Process>(sender, effects.GetMaxNum(EffectsRackType.MEQ16, sampleRate));
            m_meq24s = new ProcessStore<MEq24Process>(sender, effects.GetMaxNum(EffectsRackType.MEQ24, sampleRate));
            m_pingpongdelays = new ProcessStore<PingPongDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.PingPongDelay, sampleRate));
            m_stereomonitorings = new ProcessStore<StereoMonitoringProcess>(sender, effects.GetMaxNum(EffectsRackType.StereoMonitoring, sampleRate));
            m_multiformatmonitorings = new ProcessStore<MultiFormatMonitoringProcess>(sender, effects.GetMaxNum(EffectsRackType.MultiFormatMonitoring, sampleRate));
            m_autobpms = new ProcessStore<AutoBpmProcess>(sender, effects.GetMaxNum(EffectsRackType.AutoBpm, sampleRate));
            m_blitsgenerators = new ProcessStore<BlitsGeneratorProcess>(sender, effects.GetMaxNum(EffectsRackType.BlitsGenerator, sampleRate));
            m_stereoidentgenerators = new ProcessStore<StereoIdentGeneratorProcess>(sender, effects.GetMaxNum(EffectsRackType.StereoIdentGenerator, sampleRate));
            m_upmixers = new ProcessStore<UpMixerProcess>(sender, effects.GetMaxNum(EffectsRackType.UpMixer, sampleRate));
            m_downmixers = new ProcessStore<DownMixerProcess>(sender,
                effects.GetMaxNum(EffectsRackType.DownMixerMono, sampleRate)
                + effects.GetMaxNum(EffectsRackType.DownMixerStereo, sampleRate));
            m_itsybitsy = new ProcessStore<ShortBasicDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.ShortBasicDelay, sampleRate));
            m_biggerbasic = new ProcessStore<LongBasicDelayProcess>(sender, effects.GetMaxNum(EffectsRackType.LongBasicDelay, sampleRate));
            m_loudnessmeters = new ProcessStore<LoudnessMeterProcess>(sender, effects.GetMaxNum(EffectsRackType.LoudnessMeter, sampleRate));
            m_truepeakmeters = new ProcessStore<TruePeakMeterProcess>(sender, effects.GetMaxNum(EffectsRackType.TruePeakMeter, sampleRate));
            m_summers = new ProcessStore<SummerProcess>(sender, effects.GetMaxNum(EffectsRackType.Summer, sampleRate));
            m_subsynths = new ProcessStore<SubSynthProcess>(sender, effects.GetMaxNum(EffectsRackType.SubSynth, sampleRate));
            m_ambisonicsencoders = new ProcessStore<AmbisonicsEncoderProcess>(sender, effects.GetMaxNum(EffectsRackType.AmbisonicsEncoder, sampleRate));
            m_ambisonicsdecoders = new ProcessStore<AmbisonicsDecoderProcess>(sender, effects.GetMaxNum(EffectsRackType.AmbisonicsDecoder, sampleRate));
            m_ambisonicsdecoders2 = new ProcessStore<AmbisonicsDecoder2Process>(sender, effects.GetMaxNum(EffectsRackType.AmbisonicsDecoder2, sampleRate));
            m_autopans = new ProcessStore<AutoPanProcess>(sender, effects.GetMaxNum(EffectsRackType.AutoPan, sampleRate));
            m_tfanalysers = new ProcessStore<TfAnalyserProcess>(sender, effects.GetMaxNum(EffectsRackType.TransferFunctionAnalyser, sampleRate));
            m_ambisonicstranscoders = new ProcessStore<AmbisonicsTranscoderProcess>(sender, effects.GetMaxNum(EffectsRackType.AmbisonicsTranscoder, sampleRate));
            m_signaldetectors = new ProcessStore<SignalDetectorProcess>(sender, effects.GetMaxNum(EffectsRackType.SignalDetector, sampleRate));
            m_bbcppms = new ProcessStore<BbcPpmProcess>(sender, effects.GetMaxNum(EffectsRackType.BbcPpm, sampleRate));
            m_binaurs = new ProcessStore<BinauralRendererProcess>(sender,
                effects.GetMaxNum(EffectsRackType.BinauralRendererSmall, sampleRate)
                + effects.GetMaxNum(EffectsRackType.BinauralRendererMedium, sampleRate)
                + effects.GetMaxNum(EffectsRackType.BinauralRendererLarge, sampleRate));
            m_matrixmixers = new ProcessStore<MatrixMixerProcess>(sender,
                effects.GetMaxNum(EffectsRackType.MatrixMixerSmall, sampleRate)
                + effects.GetMaxNum(EffectsRackType.MatrixMixerLarge, sampleRate));
            m_blitzers = new ProcessStore<BlitzerProcess>(sender, effects.GetMaxNum(EffectsRackType.Blitzer, sampleRate));
            m_primsourcexps = new ProcessStore<PrimarySourceExpanderProcess>(sender, effects.GetMaxNum(EffectsRackType.PrimarySourceExpander, sampleRate));
            m_ltrtdownmixers = new ProcessStore<LtRtDownMixerProcess>(sender, effects.GetMaxNum(EffectsRackType.LtRtDownMixer, sampleRate));
            m_ltrtdecoders = new ProcessStore<LtRtDecoderProcess>(sender, effects.GetMaxNum(EffectsRackType.LtRtDecoder, sampleRate));

            // Sized from the store that was just created, so it always matches m_autobpms; the
            // signal detector handler is given the same contract number that sized
            // m_signaldetectors.
            m_autoBpmDataPushReceiver = new AutoBpmDataPushReceiver(m_connections, m_autobpms.GetCount());
            m_signalDetectorRxMessageHandler = new SignalDetectorRxMessageHandler(m_connections,
                effects.GetMaxNum(EffectsRackType.SignalDetector, sampleRate));
            // Neither receiver is stored in a field. They take their stores through the
            // BlitsGenerators and LoudnessMeters properties, which return the fields as is, so
            // these lines must stay after the stores are created or they would receive null.
            new ProcessDataReceiver<BlitsGeneratorProcess>(BlitsGenerators, BlitsGeneratorDataMessageId, m_connections);
            new ProcessDataReceiver<LoudnessMeterProcess>(LoudnessMeters, LoudnessMeterDataMessageId, m_connections);

            // Marks Main active and tells every manager whether it is active; it must come after
            // the managers exist. RegisterCommands then adds the AEC tree to the singleton
            // interpreter.
            SetActiveDsp(RedundancyRank.Main);
            RegisterCommands();
        }

        /// <summary>
        /// Returns false and changes nothing when the rank has no manager. Otherwise ActiveDspRank
        /// is set before the connection switch is tried, so it changes even when
        /// SetActiveRedundancyRank fails, and every manager is told its active state either way.
        /// For example, SetActiveDsp(Backup) on a non-redundant system returns false and Main stays
        /// active.
        /// </summary>
        public bool SetActiveDsp(RedundancyRank activeRedundancyRank)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "AudioEngine.RedundancyController requested to set {0} DSP Active.", activeRedundancyRank);

            var success = true;

            if (GetPerConnectionManager(activeRedundancyRank) == null)
            {
                success = false;
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetActiveDsp: No Connection manager for {0} DSP.", activeRedundancyRank);
            }
            else
            {
                ActiveDspRank = activeRedundancyRank;

                if (!m_connections.SetActiveRedundancyRank(activeRedundancyRank))
                {
                    success = false;
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SetActiveDsp: Failed to activate connection for {0} DSP.", activeRedundancyRank);
                }

                foreach (var conManager in m_audioEngineConnectionManagers)
                {
                    bool isDspActive = (conManager.Key == activeRedundancyRank);
                    PropagateDspActivityToConnectionManager(conManager.Value, isDspActive);
                }
            }

            return success;
        }

        /// <summary>
        /// The active DSP gets its redundancy control set active and EnableTxToMyIpAddr called with
        /// true; every other DSP gets both calls with false.
        /// </summary>
        private void PropagateDspActivityToConnectionManager(AudioEngineConnectionManager conManager, bool isDspActive)
        {
            conManager.DspRedundancyControl.SetDspActiveState(isDspActive);
            conManager.Connection.MeterControl.EnableTxToMyIpAddr(isDspActive);
        }

        /// <summary>
        /// The combined permission of all granters; only UpdateDspConnectionStatus sets it.
        /// </summary>
        public bool ConnectionPermitted
        {
            get { return m_localProcessingConnectionPermitted; }
            private set { m_localProcessingConnectionPermitted = value; }
        }

        /// <summary>
        /// A null granter is ignored. The granter is added under the lock, subscribed to its change
        /// event, and then evaluated at once, so a granter that already forbids connecting takes
        /// effect at registration without waiting for its event.
        /// </summary>
        public void RegisterDspConnectionPermissionGranter(IGrantsDspConnectionPermission obj)
        {
            if (obj != null)
            {
                lock (_mOpticonPlacementTokenSource)
                {
                    m_localProcessingConnectionPermissionGranter.Add(obj);
                }
                obj.DspConnectionPermittedChanged += UpdateDspConnectionStatus;
                UpdateDspConnectionStatus();
            }
        }

        /// <summary>
        /// Copies the list under the lock and evaluates it outside, so granter properties are not
        /// read while the lock is held. The managers are told only when the combined value changes:
        /// for example, with two granters, one turning false makes allowed false, and each manager
        /// then disconnects if it is connected.
        /// </summary>
        private void UpdateDspConnectionStatus()
        {
            List<IGrantsDspConnectionPermission> copy;
            lock (_mOpticonPlacementTokenSource)
            {
                copy = new List<IGrantsDspConnectionPermission>(m_localProcessingConnectionPermissionGranter);
            }

            var allowed = copy.TrueForAll(granter => granter.DspConnectionPermitted);

            if (ConnectionPermitted != allowed)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "Set DSP connection(s) {0}.", allowed ? "Permitted" : "Not Permitted");
                ConnectionPermitted = allowed;

                foreach (var conManager in m_audioEngineConnectionManagers.Values)
                {
                    conManager.SetConnectionPermitted(allowed);
                }
            }
        }

        /// <summary>
        /// The model is consulted only when ProcessUtil.ConnectToDsp is true.
        /// </summary>
        private static DspContract GetDspContract(Model nameToken)
        {
            return PRIRORA.UtilsLib.ProcessUtil.ConnectToDsp ? ConsoleDspContracts.GetDspContract(nameToken)
                : ConsoleDspContracts.MaxNumbersDspContract;
        }

        public PhysicalPortModeHardwareController PhysicalPortModeHardwareController =>
            m_physicalPortModeConfigurationHardwareController;

        public SignalDetectorRxMessageHandler SignalDetectorRxMessageHandler =>
            m_signalDetectorRxMessageHandler;

        /// <summary>
        /// Raised at the end of every SetIpAddrStrings call, whether or not any value changed.
        /// </summary>
        public event EventHandler DspIpAddressChanged;

        private void OnDspIpAddressChanged()
        {
            DspIpAddressChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Set once by Init; Instance returns null until Init has run.
        /// </summary>
        private static AudioEngine m_instance = null;

        /// <summary>
        /// Throws on a second call rather than replacing the instance. The address defaults are
        /// empty strings, and a rank whose primary and secondary addresses are both empty is never
        /// connected by its manager's thread until addresses are set or loaded from the file.
        /// </summary>
        public static void Init(bool connectToDsp, Model modelForInit, ISystemSampleRateProvider sampleRateProvider,
            string monitorFile, Dictionary<DspHardwareVariant, string> hwVarToAppFile,
            string defaultMainDspPrimaryIpAddr = "", string defaultMainDspSecondaryIpAddr = "",
            string defaultBackupDspPrimaryIpAddr = "", string defaultBackupDspSecondaryIpAddr = "")
        {
            if (m_instance != null)
            {
                throw new Exception("Attempt to create additional AudioEngine object");
            }
            m_instance = new AudioEngine(connectToDsp, modelForInit, sampleRateProvider, monitorFile, hwVarToAppFile,
                defaultMainDspPrimaryIpAddr, defaultMainDspSecondaryIpAddr,
                defaultBackupDspPrimaryIpAddr, defaultBackupDspSecondaryIpAddr);
        }

        public static AudioEngine Instance => m_instance;

        /// <summary>
        /// Returns null for a rank that has no connection, for example Backup on a non-redundant
        /// system.
        /// </summary>
        public AudioEngineConnectionManager GetPerConnectionManager(RedundancyRank redundancyRank)
        {
            AudioEngineConnectionManager conManager;
            m_audioEngineConnectionManagers.TryGetValue(redundancyRank, out conManager);
            return conManager;
        }

        /// <summary>
        /// Allocates a new message on every call and sends it through m_connections, not just the
        /// active connection.
        /// </summary>
        public void InsertLevelInterpolatorBarrier()
        {
            TxMessage msg = TxMessage.Allocate(LevelInterpolatorBarrierMessageId, 128);
            m_connections.SendMessage(msg, false);
        }

        /// <summary>
        /// Builds the AEC level with its connection commands, the IO and TEST sublevels and
        /// CountBusCrosspoints, then adds it to the singleton interpreter.
        /// </summary>
        private void RegisterCommands()
        {
            var engineRoot = new CmdLevel("AEC", "DSP Engine Configuration");
            Singleton<Interp>.Instance.AddCmd(engineRoot);
            AddConnectionCommands(engineRoot);
            AddIoCommands(engineRoot);
            AddTestCommands(engineRoot);
            engineRoot.AddCmd(new Cmd("CountBusCrosspoints", "Counts the number of active (i.e. non-zero gain) " + 
                "crosspoints on each DSP bus", CountBusCrosspoints));
        }

        /// <summary>
        /// Commands taking the -m and -b switches resolve their DSP through GetConnectionFromArgs.
        /// When neither switch is given, SETIP and the three SET…BLAST commands need one on
        /// redundant systems, while the other commands here use the active DSP.
        /// </summary>
        private void AddConnectionCommands(CmdLevel level)
        {
            level.AddCmd(new Cmd("STATUS", "Show DSP engine connection status",
                new CmdArgsDelegate(ShowStatusCmd), new Argument[] { m_mainArg, m_backupArg }));
            level.AddCmd(new Cmd("SHOWIP", "Show DSP engine IP address(es)",
                new CmdArgsDelegate(ShowIpCmd), new Argument[] { m_mainArg, m_backupArg }));
            level.AddCmd(new Cmd("SETIP", "Set DSP engine IP address",
                new CmdArgsDelegate(SetIpCmd), new Argument[]
                {
                    new MandatoryArgument("ipaddr", "The DSP computer IP address"),
                    m_mainArg,
                    m_backupArg,
                    new SwitchArgument('p', "primary", "set address for primary network connection to DSP rather than secondary"),
                    new SwitchArgument('s', "secondary", "set address for secondary network connection to DSP rather than primary")
                }));
            level.AddCmd(new Cmd("SAVEMON", "Save monitor image",
                new CmdArgsDelegate(SaveMonitorImageCmd), new Argument[] { m_mainArg, m_backupArg }));
            level.AddCmd(new Cmd("SAVEAPP", "Save application image",
                new CmdArgsDelegate(SaveAppImageCmd), new Argument[] { m_mainArg, m_backupArg }));
            level.AddCmd(new Cmd("REBOOT", "Reboot DSP engine",
                new CmdArgsDelegate(RebootCmd), new Argument[] { m_mainArg, m_backupArg }));
            level.AddCmd(new Cmd("ENUMBLAST", "Enumerate the USB Blaster cables",
                new CmdDelegate(EnumerateBlastersCmd)));
            level.AddCmd(new Cmd("SETINTBLBLAST", "Set the enabled state of the internal 051 blacklight card Blasters",
                new CmdArgsDelegate(SetInternalBlacklightBlastersCmd), new Argument[]
                {
                    new MandatoryArgument("card 0 enabled", "true|false"),
                    new MandatoryArgument("card 1 enabled", "true|false"),
                    m_mainArg,
                    m_backupArg
                }));
            level.AddCmd(new Cmd("SETEXTBLBLAST", "Set the enabled state of the external 051 blacklight card Blasters",
                new CmdArgsDelegate(SetExternalBlacklightBlastersCmd), new Argument[]
                {
                    new MandatoryArgument("card 0 enabled", "true|false"),
                    new MandatoryArgument("card 1 enabled", "true|false"),
                    m_mainArg,
                    m_backupArg
                }));
            level.AddCmd(new Cmd("SETSOUNDCARDBLAST", "Set the enabled state of the 020 card Blaster",
                new CmdArgsDelegate(SetSoundCardBlasterCmd), new Argument[]
                {
                    new MandatoryArgument("enabled", "true|false"),
                    m_mainArg,
                    m_backupArg
                }));
        }

        /// <summary>
        /// Prints nothing when no connection or manager can be resolved. The hardware variant is
        /// printed only if it is a defined enum value, and the two sound card lines end empty when
        /// the manager has no sound card updater, because of the null-conditional access.
        /// </summary>
        private void ShowStatusCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            AudioEngineConnectionManager conManager = GetConnectionManagerFromArgs(args);
            if (connection != null && conManager != null)
            {
                Console.WriteLine("Connection permitted = " + conManager.GetConnectionPermitted());
                Console.WriteLine("Connection status = " + conManager.Connected);
                if (Options.Options.SupportsRedundantNetworksForDsp)
                {
                    Console.WriteLine("  primary network connection status = {0}{1}",
                        connection.NetworkConnectionUp(NetworkRank.Primary),
                        connection.NetworkConnectionPendingSync(NetworkRank.Primary) ? " (waiting for Tx/Rx sync)" : string.Empty);
                    Console.WriteLine("  secondary network connection status = {0}{1}",
                        connection.NetworkConnectionUp(NetworkRank.Secondary),
                        connection.NetworkConnectionPendingSync(NetworkRank.Secondary) ? " (waiting for Tx/Rx sync)" : string.Empty);
                }
                Console.WriteLine("DSP software version = " + conManager.DspSoftwareVersion);
                Console.WriteLine("DSP Hardware Variant = " +
                    (Enum.IsDefined(typeof(DspHardwareVariant), conManager.DspHardwareVariant)
                        ? conManager.DspHardwareVariant.ToDescription()
                        : "Not defined!"));
                Console.WriteLine("Sound card firmware version = " + conManager.DspSoundCardFirmwareUpdater?.CurrentVersion);
                Console.WriteLine("Sound card hardware variant = " + conManager.DspSoundCardFirmwareUpdater?.HardwareVariant);
                Console.WriteLine("Tx message protocol = " + connection.ProtocolVersionToSend);
                Console.WriteLine("Redundancy Status = " + connection.DspRedundancyRank + ", " +
                    (m_connections.ConnectionIsActiveConnection(connection) ? "Active" : "Dormant"));
            }
        }

        /// <summary>
        /// Prints the stored address strings for the chosen rank, not what the connection is using
        /// at the moment; Console.Write adds no newline after them.
        /// </summary>
        private void ShowIpCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                string primaryIpAddr, secondaryIpAddr;
                GetIpAddrStrings(connection.DspRedundancyRank, out primaryIpAddr, out secondaryIpAddr);
                Console.Write("{0} IP Address(es) = \"{1}\", \"{2}\"", connection.DisplayName, primaryIpAddr, secondaryIpAddr);
            }
        }

        /// <summary>
        /// On systems with redundant networks, -p or -s is required and -s wins when both are
        /// given. Only the chosen slot is passed and the other is null, so SetIpAddrStrings leaves
        /// it unchanged. For example, SETIP with an address plus -m -p changes only Main's primary
        /// address and then makes Main's connection drop and reconnect.
        /// </summary>
        private void SetIpCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args, !Options.Options.SupportsRedundantDsp);
            if (connection == null)
                return;

            bool primarySpecified = args.ArgumentIsPresent("primary");
            bool secondarySpecified = args.ArgumentIsPresent("secondary");
            if (Options.Options.SupportsRedundantNetworksForDsp && !(primarySpecified || secondarySpecified))
            {
                Console.WriteLine("Error: must specify whether Primary or Secondary IP address is to be set");
                return;
            }

            NetworkRank networkRank = args.ArgumentIsPresent("secondary") ? NetworkRank.Secondary : NetworkRank.Primary;
            string ipAddr;
            if (args.GetValueForArgument("ipaddr", out ipAddr))
            {
                // An empty secondary address is accepted even without redundant networks, so the
                // secondary slot can always be cleared.
                if (networkRank == NetworkRank.Secondary && !Options.Options.SupportsRedundantNetworksForDsp && !string.IsNullOrEmpty(ipAddr))
                {
                    Console.WriteLine("Error: This system doesn't support secondary DSP connections so IP address can't be set.");
                    return;
                }
                SetIpAddrStrings(connection.DspRedundancyRank,
                    networkRank == NetworkRank.Primary ? ipAddr : null,
                    networkRank == NetworkRank.Secondary ? ipAddr : null);
                return;
            }
            Console.WriteLine("Error: an IP address must be specified.");
        }

        /// <summary>
        /// Uses the active DSP when no switch is given, and does nothing if no manager is found for
        /// the rank.
        /// </summary>
        private void SaveMonitorImageCmd(UserArgumentValues args)
        {
            AudioEngineConnectionManager conManager = GetConnectionManagerFromArgs(args);
            if (conManager != null)
            {
                conManager.DspSoftwareUpdater.UpdateMonitor();
            }
        }

        private void SaveAppImageCmd(UserArgumentValues args)
        {
            AudioEngineConnectionManager conManager = GetConnectionManagerFromArgs(args);
            if (conManager != null)
            {
                // Downloads using the variant that was recorded at handshake. Before any handshake
                // that value is Unknown.
                conManager.DspSoftwareUpdater.UpdateApp(conManager.DspHardwareVariant);
            }
        }

        /// <summary>
        /// Sends the reboot message only to the chosen connection; RebootDspComputers sends it
        /// through m_connections instead.
        /// </summary>
        private void RebootCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                RebootADsp(connection);
            }
        }

        /// <summary>
        /// For each cable, prints its name and then its devices on one line; for example, devices A
        /// and B print as "    Devices: A B". Any false result from the driver prints one failure
        /// line.
        /// </summary>
        private void EnumerateBlastersCmd()
        {
            Dictionary<string, List<string>> cables;
            if (UsbBlasterDriver.CleanAspect(out cables))
            {
                foreach (var cable in cables)
                {
                    Console.WriteLine("Cable \"" + cable.Key + "\":");
                    Console.WriteLine(cable.Value.Aggregate("    Devices:", (text, device) => text + " " + device));
                }
            }
            else
            {
                Console.WriteLine("Failed to read USB Blaster info.");
            }
        }

        /// <summary>
        /// Needs -m or -b on redundant systems. If the connection cannot be resolved or either card
        /// value is not a boolean, nothing is passed to the driver.
        /// </summary>
        private void SetInternalBlacklightBlastersCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args, !Options.Options.SupportsRedundantDsp);
            bool card0Enabled, card1Enabled;
            if (connection != null && args.GetBoolValueForArgument("card 0 enabled", out card0Enabled)
                && args.GetBoolValueForArgument("card 1 enabled", out card1Enabled))
            {
                UsbBlasterDriver.QuoteActivity(connection, card0Enabled, card1Enabled);
            }
        }

        /// <summary>
        /// Same argument rules as SETINTBLBLAST, but the values go to
        /// UsbBlasterDriver.DisposeStream.
        /// </summary>
        private void SetExternalBlacklightBlastersCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args, !Options.Options.SupportsRedundantDsp);
            bool card0Enabled, card1Enabled;
            if (connection != null && args.GetBoolValueForArgument("card 0 enabled", out card0Enabled)
                && args.GetBoolValueForArgument("card 1 enabled", out card1Enabled))
            {
                UsbBlasterDriver.DisposeStream(connection, card0Enabled, card1Enabled);
            }
        }

        /// <summary>
        /// Same rule for choosing the DSP as the other blaster commands, with one boolean, passed
        /// to UsbBlasterDriver.DisposeGroup.
        /// </summary>
        private void SetSoundCardBlasterCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args, !Options.Options.SupportsRedundantDsp);
            bool enabled;
            if (connection != null && args.GetBoolValueForArgument("enabled", out enabled))
            {
                UsbBlasterDriver.DisposeGroup(connection, enabled);
            }
        }

        /// <summary>
        /// Decision order: both switches print an error and give null; -m gives Main; -b gives
        /// Backup, or null with a message if there is none; neither switch gives the active
        /// connection when useActiveByDefault is true, and otherwise an error and null.
        /// </summary>
        private Connection GetConnectionFromArgs(UserArgumentValues args, bool useActiveByDefault = true)
        {
            Connection connection = null;
            bool mainSpecified = args.ArgumentIsPresent(((Argument)m_mainArg).Name);
            bool backupSpecified = args.ArgumentIsPresent(((Argument)m_backupArg).Name);
            if (mainSpecified && backupSpecified)
            {
                Console.WriteLine("Invalid parameters: More than one DSP computer specified.");
            }
            else if (mainSpecified)
            {
                connection = m_connections.GetConnection(RedundancyRank.Main);
            }
            else if (backupSpecified)
            {
                connection = m_connections.GetConnection(RedundancyRank.Backup);
                if (connection == null)
                {
                    Console.WriteLine("Invalid DSP specified: System doesn't have Backup DSP connection.");
                }
            }
            else if (useActiveByDefault)
            {
                connection = m_connections.ActiveConnection;
            }
            else
            {
                Console.WriteLine("Invalid parameters: A DSP computer must be specified.");
            }
            return connection;
        }

        /// <summary>
        /// Null when no connection could be resolved from the switches.
        /// </summary>
        private RedundancyRank? GetRedundancyRankFromArgs(UserArgumentValues args, bool useActiveByDefault = true)
        {
            return GetConnectionFromArgs(args, useActiveByDefault)?.DspRedundancyRank;
        }

        /// <summary>
        /// Resolves the connection first, so the same switch rules and messages apply; the result
        /// is null when there is no connection or no manager for its rank.
        /// </summary>
        private AudioEngineConnectionManager GetConnectionManagerFromArgs(UserArgumentValues args, bool useActiveByDefault = true)
        {
            RedundancyRank? rank = GetRedundancyRankFromArgs(args, useActiveByDefault);
            return rank.HasValue ? GetPerConnectionManager(rank.Value) : null;
        }

        /// <summary>
        /// connectorIndexArg is shared by PROG and SETMADIRED, and both read it back by the literal
        /// name "connector index". The commands built with CmdDelegate take their values straight
        /// from the interpreter with GetInt or GetBoolean, in the order the user types them.
        /// SETMADIRED is registered only on systems with redundant MADI.
        /// </summary>
        private void AddIoCommands(CmdLevel level)
        {
            var connectorIndexArg = new MandatoryArgument("connector index", "Zero-based index of the connector)");
            level.AddCmd(new CmdLevel("IO", "DSP IO")
                .AddCmd(new PRIRORA.IODevice.Memory.Diagnostics.Commands((PRIRORA.IODevice.Memory.IHasMemoryControllers)MemoryControllersProvider.Instance).CmdLevel)
                .AddCmd(new Cmd("PROG", "Program a device on a given connector with the latest firmware",
                    new CmdArgsDelegate(ProgramIoDeviceCmd), new Argument[]
                    {
                        connectorIndexArg,
                        new MandatoryArgument("daisy chain index", "Zero-based index of any daisy chained device"),
                        new MandatoryArgument(CardIndexArgName, "Zero-based index of any specific card"),
                        new MandatoryArgument(LocalArgName, "Whether the card is local or external")
                    }))
                .AddCmd(new Cmd("BLACKLIGHT", "Send a global BLII redundancy enabled message (t/f)",
                    new CmdDelegate(SendBlacklightRedundancyCmd)))
                .AddCmd(new Cmd("MIDI", "Send a [status][data][data] MIDI message on daisy-chain index of a particular controller",
                    new CmdDelegate(SendMidiCmd)))
                .AddCmd(new Cmd("SETCLK", "Set clock select: source input", new CmdDelegate(SetClockCmd)))
                .AddCmd(new Cmd("SETFALLBACK", "Set clock select: source input", new CmdDelegate(SetFallbackClockCmd))));

            if (Options.Options.SupportsRedundantMadi)
            {
                level.AddCmd(new Cmd("SETMADIRED", "Set Madi I/O connector redundancy-enabled status",
                    new CmdArgsDelegate(SetMadiRedundancyCmd), new Argument[]
                    {
                        connectorIndexArg,
                        new MandatoryArgument(StateArgName, StateArgDescription)
                    }));
            }
        }

        /// <summary>
        /// Returns silently if any argument fails to parse, and prints an error when the system has
        /// no IO firmware updater, which only live systems create. The card index is cast directly
        /// to FirmwareUpdateTarget.
        /// </summary>
        private void ProgramIoDeviceCmd(UserArgumentValues args)
        {
            int connectorIndex, daisyChainIndex, cardIndex;
            bool isLocal;
            if (!args.GetInt32ValueForArgument("connector index", out connectorIndex)
                || !args.GetInt32ValueForArgument("daisy chain index", out daisyChainIndex)
                || !args.GetInt32ValueForArgument(CardIndexArgName, out cardIndex)
                || !args.GetBoolValueForArgument(LocalArgName, out isLocal))
            {
                return;
            }
            if (m_ioFirmwareUpdater == null)
            {
                Console.WriteLine("Error: this system has no IO firmware updater.");
                return;
            }
            m_ioFirmwareUpdater.DeviceProgrammer.Program(connectorIndex, daisyChainIndex, (FirmwareUpdateTarget)cardIndex, isLocal);
        }

        /// <summary>
        /// Takes five integers in order: controller index, daisy-chain index, then the three MIDI
        /// bytes. Each byte keeps only its low 8 bits after the cast, so 300 becomes 44. Only the
        /// controller index is range-checked, from 0 to 35.
        /// </summary>
        private void SendMidiCmd()
        {
            var midiMessage = new byte[3];
            int controllerIndex = Singleton<Interp>.Instance.GetInt();
            int daisyChainIndex = Singleton<Interp>.Instance.GetInt();
            midiMessage[0] = (byte)Singleton<Interp>.Instance.GetInt();
            midiMessage[1] = (byte)Singleton<Interp>.Instance.GetInt();
            midiMessage[2] = (byte)Singleton<Interp>.Instance.GetInt();
            if (controllerIndex < 0 || controllerIndex >= m_midiDataControllers.Length)
            {
                Console.WriteLine("Error: controller index must be 0 to {0}.", m_midiDataControllers.Length - 1);
                return;
            }
            m_midiDataControllers[controllerIndex].SendData(midiMessage, daisyChainIndex);
        }

        /// <summary>
        /// Returns silently on bad arguments and only traces when redundancy control is absent; the
        /// connector index is passed on without a range check.
        /// </summary>
        private void SetMadiRedundancyCmd(UserArgumentValues args)
        {
            int connectorIndex;
            bool state;
            if (!args.GetInt32ValueForArgument("connector index", out connectorIndex)
                || !args.GetBoolValueForArgument(StateArgName, out state))
            {
                return;
            }

            MadiPortsRedundancyControl redundancyControl = m_madiPortsRedundancyControl;
            if (redundancyControl == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SendRedundantMadiCmd is not valid if m_madiPortsRedundancyControl is null");
                return;
            }
            redundancyControl.HardwareRangeRedundancyController.SetIsRedundancyEnabledPerPortIndex(connectorIndex, state);
        }

        /// <summary>
        /// Takes one boolean and applies it as a one-element state array through the
        /// IAppliesRedundancyToHardware interface.
        /// </summary>
        private void SendBlacklightRedundancyCmd()
        {
            bool enabled = Singleton<Interp>.Instance.GetBoolean();
            s_trace.TraceEvent(TraceEventType.Information, 0,
                string.Format("Sending global BLII redundancy state '{0}' to the DSP", enabled));
            ((IAppliesRedundancyToHardware)m_blacklightPortsRedundancyControl).ApplyRedundantStatesToHardware(new[] { enabled });
        }

        /// <summary>
        /// Takes three integers: the first is cast to SyncSource, the next two are passed as is,
        /// and SetClockSelect's last three arguments are null. SETFALLBACK does the same at
        /// ClockLevel.Fallback.
        /// </summary>
        private void SetClockCmd()
        {
            int first = Singleton<Interp>.Instance.GetInt();
            int second = Singleton<Interp>.Instance.GetInt();
            int third = Singleton<Interp>.Instance.GetInt();
            m_clockControl.SetClockSelect(ClockLevel.Main, (SyncSource)first, second, third, null, null, null);
        }

        private void SetFallbackClockCmd()
        {
            int first = Singleton<Interp>.Instance.GetInt();
            int second = Singleton<Interp>.Instance.GetInt();
            int third = Singleton<Interp>.Instance.GetInt();
            m_clockControl.SetClockSelect(ClockLevel.Fallback, (SyncSource)first, second, third, null, null, null);
        }

        /// <summary>
        /// Every TEST command takes -m or -b and otherwise uses the active DSP.
        /// </summary>
        private void AddTestCommands(CmdLevel level)
        {
            var testLevel = new CmdLevel("TEST", "DSP Test");
            testLevel.AddCmd(new Cmd("SH", "Show Load", new CmdArgsDelegate(ShowLoadCmd), new Argument[] { m_mainArg, m_backupArg }));
            testLevel.AddCmd(new Cmd("RES", "Reset Load Data", new CmdArgsDelegate(ResetLoadCmd), new Argument[] { m_mainArg, m_backupArg }));
            testLevel.AddCmd(new Cmd("CHECK", "Check DSP engine", new CmdArgsDelegate(CheckCmd), new Argument[] { m_mainArg, m_backupArg }));
            testLevel.AddCmd(new Cmd("CHECKLOOP", "Check DSP engine looping forever", new CmdArgsDelegate(CheckLoopCmd), new Argument[] { m_mainArg, m_backupArg }));
            testLevel.AddCmd(new Cmd("NETworkstats", "Show network stats", new CmdArgsDelegate(ShowNetworkStatsCmd), new Argument[] { m_mainArg, m_backupArg }));
            testLevel.AddCmd(new Cmd("RESETNETworkstats", "Reset network stats", new CmdArgsDelegate(ResetNetworkStatsCmd), new Argument[] { m_mainArg, m_backupArg }));
            testLevel.AddCmd(new Cmd("ResendAllMessages", "Resends all messages to the DSP", new CmdArgsDelegate(ResendAllMessagesCmd), new Argument[] { m_mainArg, m_backupArg }));
            level.AddCmd(testLevel);
        }

        /// <summary>
        /// Resends only to the resolved connection, not to both DSPs.
        /// </summary>
        private void ResendAllMessagesCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                ResendAllMessages(connection);
            }
        }

        /// <summary>
        /// Load data is kept per connection by m_loadMonitor, so SH and RES each act on the chosen
        /// DSP only.
        /// </summary>
        private void ShowLoadCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                DspLoadMonitor.PrintLoadData(m_loadMonitor.GetLoadData(connection));
            }
        }

        private void ResetLoadCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                m_loadMonitor.ClearLoadData(connection);
            }
        }

        private void ShowNetworkStatsCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                connection.DiagCounters.PrintCounterStatus();
            }
        }

        private void ResetNetworkStatsCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                connection.DiagCounters.ResetCounters();
            }
        }

        /// <summary>
        /// Prints every result, OK or FAILED; CHECK uses it to report each store.
        /// </summary>
        private void PrintCheckResult(bool ok, string description)
        {
            if (ok)
            {
                Console.WriteLine(description + " OK");
                return;
            }
            Console.WriteLine(description + " FAILED");
        }

        /// <summary>
        /// Prints only failures and passes the result back, so CHECKLOOP can stop at the first
        /// failing store.
        /// </summary>
        private bool ReportCheckFailure(bool ok, string description)
        {
            if (!ok)
            {
                Console.WriteLine(description + " FAILED");
            }
            return ok;
        }

        // Checked lazily, so a caller that stops at the first failure checks no further stores
        private IEnumerable<Tuple<string, bool>> CheckProcessStores(Connection connection)
        {
            yield return Tuple.Create("Function generator", m_functionGenerators.Check(connection));
            yield return Tuple.Create("Function generator pluses", m_functionGeneratorPluses.Check(connection));
            yield return Tuple.Create("Samplemeters", m_sampleMeters.Check(connection));
            yield return Tuple.Create("Adders", m_adders.Check(connection));
            yield return Tuple.Create("Faders", m_faders.Check(connection));
            yield return Tuple.Create("Eqs", m_eqs.Check(connection));
            yield return Tuple.Create("AllPasses", m_allpasses.Check(connection));
            yield return Tuple.Create("Comps", m_comps.Check(connection));
            yield return Tuple.Create("Gates", m_gates.Check(connection));
            yield return Tuple.Create("Long delays", m_longDelays.Check(connection));
            yield return Tuple.Create("Buses", m_buses.Check(connection));
            yield return Tuple.Create("Dynamics1", m_dynamics1.Check(connection));
            yield return Tuple.Create("Dynamics2", m_dynamics2.Check(connection));
            yield return Tuple.Create("AutoFaders", m_autoFaders.Check(connection));
            yield return Tuple.Create("AutoMixMembers", m_autoMixMembers.Check(connection));
            yield return Tuple.Create("AutoMixGroups", m_autoMixGroups.Check(connection));
            yield return Tuple.Create("MonitorSections", m_monitorSections.Check(connection));
            yield return Tuple.Create("StudioMonitors", m_studioMonitors.Check(connection));
            yield return Tuple.Create("Graphics", m_graphics.Check(connection));
            yield return Tuple.Create("Reverbs", m_reverbs.Check(connection));
            yield return Tuple.Create("DeEssers", m_deessers.Check(connection));
            yield return Tuple.Create("10-biquad Parametric eqs", m_pareqs.Check(connection));
            yield return Tuple.Create("6-biquad Parametric eqs", m_parhem.Check(connection));
            yield return Tuple.Create("Bus comps", m_buscomps.Check(connection));
            yield return Tuple.Create("Short simple delays", m_shortsimpledelays.Check(connection));
            yield return Tuple.Create("Long simple delays", m_longsimpledelays.Check(connection));
            yield return Tuple.Create("6-tap delays", m_multi6tapdelays.Check(connection));
            yield return Tuple.Create("4-tap delays", m_multi4tapdelays.Check(connection));
            yield return Tuple.Create("2-tap delays", m_multi2tapdelays.Check(connection));
            yield return Tuple.Create("4-Band Dynamic EQs", m_dynamiceq4s.Check(connection));
            yield return Tuple.Create("2-Band Dynamic EQs", m_dynamiceq2s.Check(connection));
            yield return Tuple.Create("1-Band Dynamic EQs", m_dyquad1s.Check(connection));
            yield return Tuple.Create("Vocal choruses", m_chorusesvocal.Check(connection));
            yield return Tuple.Create("Guitar choruses", m_chorusesguitar.Check(connection));
            yield return Tuple.Create("Stereo choruses", m_chorusesstereo.Check(connection));
            yield return Tuple.Create("Band Split choruses", m_chorusesbandsplit.Check(connection));
            yield return Tuple.Create("Classic phasers", m_phasersclassic.Check(connection));
            yield return Tuple.Create("Classic flangers", m_flangersclassic.Check(connection));
            yield return Tuple.Create("Envelope flangers", m_flangersenvelope.Check(connection));
            yield return Tuple.Create("Band Split flangers", m_flangersbandsplit.Check(connection));
            yield return Tuple.Create("Listen Mic Compressors", m_listenmiccomps.Check(connection));
            yield return Tuple.Create("Pitch Shifters", m_pitchshifters.Check(connection));
            yield return Tuple.Create("VHDs", m_vhds.Check(connection));
            yield return Tuple.Create("Transient Shapers", m_transientshapers.Check(connection));
            yield return Tuple.Create("Enhancers", m_enhancers.Check(connection));
            yield return Tuple.Create("RTAs", m_rtas.Check(connection));
            yield return Tuple.Create("FFT Analysers", m_fftanalysers.Check(connection));
            yield return Tuple.Create("Gated Reverbs", m_reverbsgated.Check(connection));
            yield return Tuple.Create("Original Hall Reverbs", m_reverbshalloriginal.Check(connection));
            yield return Tuple.Create("Recording Room Hall Reverbs", m_reverbshallrecordingroom.Check(connection));
            yield return Tuple.Create("Stadium Hall Reverbs", m_reverbshallstadium.Check(connection));
            yield return Tuple.Create("Cathedral Hall Reverbs", m_reverbshallcathedral.Check(connection));
            yield return Tuple.Create("Tight Hall Reverbs", m_reverbshalltight.Check(connection));
            yield return Tuple.Create("Ambient Hall Reverbs", m_reverbshallambient.Check(connection));
            yield return Tuple.Create("Plate Reverbs", m_reverbsplate.Check(connection));
            yield return Tuple.Create("FENLEDEX Meters", m_splmeters.Check(connection));
            yield return Tuple.Create("Auto Gains", m_autogains.Check(connection));
            yield return Tuple.Create("Draw EQs", m_draweqs.Check(connection));
            yield return Tuple.Create("Multi-Band Comps", m_multibandcomps.Check(connection));
            yield return Tuple.Create("Rack Gates", m_rackgates.Check(connection));
            yield return Tuple.Create("Degenerative reverbs", m_reverbsdegen.Check(connection));
            yield return Tuple.Create("Lissajous phase scopes", m_lissajousphasescopes.Check(connection));
            yield return Tuple.Create("Jellyfish phase scopes", m_jellyfishphasescopes.Check(connection));
            yield return Tuple.Create("Amp Cabs", m_ampcabs.Check(connection));
            yield return Tuple.Create("Bass Amps", m_bassamps.Check(connection));
            yield return Tuple.Create("Tape Echos", m_tapeechos.Check(connection));
            yield return Tuple.Create("8-biquad M-EQs", m_meq8s.Check(connection));
            yield return Tuple.Create("16-biquad M-EQs", m_meq16s.Check(connection));
            yield return Tuple.Create("24-biquad M-EQs", m_meq24s.Check(connection));
            yield return Tuple.Create("Ping Pong Delays", m_pingpongdelays.Check(connection));
            yield return Tuple.Create("Stereo Monitorings", m_stereomonitorings.Check(connection));
            yield return Tuple.Create("Multi Format Monitorings", m_multiformatmonitorings.Check(connection));
            yield return Tuple.Create("Auto BPMs", m_autobpms.Check(connection));
            yield return Tuple.Create("BLITS Generators", m_blitsgenerators.Check(connection));
            yield return Tuple.Create("Stereo Ident Generators", m_stereoidentgenerators.Check(connection));
            yield return Tuple.Create("Up-Mixers", m_upmixers.Check(connection));
            yield return Tuple.Create("Down-Mixers", m_downmixers.Check(connection));
            yield return Tuple.Create("Short Basic Delays", m_itsybitsy.Check(connection));
            yield return Tuple.Create("Long Basic Delays", m_biggerbasic.Check(connection));
            yield return Tuple.Create("Loudness Meters", m_loudnessmeters.Check(connection));
            yield return Tuple.Create("True Peak Meters", m_truepeakmeters.Check(connection));
            yield return Tuple.Create("Summers", m_summers.Check(connection));
            yield return Tuple.Create("Sub Synths", m_subsynths.Check(connection));
            yield return Tuple.Create("Ambisonics Encoders", m_ambisonicsencoders.Check(connection));
            yield return Tuple.Create("Ambisonics Decoders", m_ambisonicsdecoders.Check(connection));
            yield return Tuple.Create("Ambisonics Decoders v2", m_ambisonicsdecoders2.Check(connection));
            yield return Tuple.Create("Auto Pan", m_autopans.Check(connection));
            yield return Tuple.Create("Transfer Function Analysers", m_tfanalysers.Check(connection));
            yield return Tuple.Create("Ambisonics Transcoders", m_ambisonicstranscoders.Check(connection));
            yield return Tuple.Create("Signal Detectors", m_signaldetectors.Check(connection));
            yield return Tuple.Create("BBC PPM", m_bbcppms.Check(connection));
            yield return Tuple.Create("Binaural Renderers", m_binaurs.Check(connection));
            yield return Tuple.Create("Matrix Mixers", m_matrixmixers.Check(connection));
            yield return Tuple.Create("Blitzers", m_blitzers.Check(connection));
            yield return Tuple.Create("PSEs", m_primsourcexps.Check(connection));
            yield return Tuple.Create("Lt Rt Down-Mixers", m_ltrtdownmixers.Check(connection));
            yield return Tuple.Create("Lt Rt Decoders", m_ltrtdecoders.Check(connection));
        }

        /// <summary>
        /// Results come from the lazy sequence, so each store is checked just before its line is
        /// printed.
        /// </summary>
        private void CheckCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                foreach (var result in CheckProcessStores(connection))
                {
                    PrintCheckResult(result.Item2, result.Item1);
                }
            }
        }

        /// <summary>
        /// Runs full check passes again and again, printing nothing while every store passes, and
        /// does not return until one fails. On a failure the break ends that pass, so later stores
        /// in it are not checked, and allOk ends the loop.
        /// </summary>
        private void CheckLoopCmd(UserArgumentValues args)
        {
            Connection connection = GetConnectionFromArgs(args);
            if (connection != null)
            {
                var allOk = true;
                while (allOk)
                {
                    foreach (var result in CheckProcessStores(connection))
                    {
                        if (!ReportCheckFailure(result.Item2, result.Item1))
                        {
                            allOk = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts, for each bus, the inputs whose gain is above zero, and prints only buses with at
        /// least one. For example, a bus with input gains 0, 0.5 and 1 prints "num XPs=2". The
        /// total line counts only buses that had crosspoints.
        /// </summary>
        private void CountBusCrosspoints()
        {
            int totalCrosspoints = 0;
            int numActiveBuses = 0;
            for (int busIndex = 0; busIndex < Buses.GetCount(); busIndex++)
            {
                BusProcess bus = Buses.Get(busIndex);
                int crosspoints = 0;
                for (int input = 0; input < bus.NumInputs; input++)
                {
                    if (bus.GetInputGain(input) > 0d)
                    {
                        crosspoints++;
                    }
                }
                if (crosspoints != 0)
                {
                    Console.WriteLine(string.Format("Bus {0}, num XPs={1}", busIndex, crosspoints));
                    numActiveBuses++;
                    totalCrosspoints += crosspoints;
                }
            }
            Console.WriteLine(string.Format("Total num buses={0}, total num XPs={1}", numActiveBuses, totalCrosspoints));
        }

        /// <summary>
        /// Always returns both keys, so GetIpAddrStrings finds both slots for any rank created
        /// through this method.
        /// </summary>
        private Dictionary<NetworkRank, string> MakeIpAddrPair(string primaryIpAddr, string secondaryIpAddr)
        {
            return new Dictionary<NetworkRank, string>
            {
                { NetworkRank.Primary, primaryIpAddr },
                { NetworkRank.Secondary, secondaryIpAddr }
            };
        }

        /// <summary>
        /// Starts one background thread per manager only when both flags are true; each call starts
        /// a further thread for every manager.
        /// </summary>
        public void StartReconnectionThreads()
        {
            if (m_connectToDsp && PRIRORA.UtilsLib.ProcessUtil.ConnectToDsp)
            {
                foreach (var conManager in m_audioEngineConnectionManagers.Values)
                {
                    conManager.StartReconnectionThread();
                }
            }
        }

        /// <summary>
        /// Drops each connection without stopping the manager threads, which try to connect again
        /// on their next pass.
        /// </summary>
        public void DisconnectFromDspComputers()
        {
            foreach (var conManager in m_audioEngineConnectionManagers.Values)
            {
                conManager.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Called by a manager after its connection is lost. The monitors are told only when no
        /// manager is still connected, so losing Backup while Main is up notifies none of them.
        /// </summary>
        private void OnDspDisconnected()
        {
            if (!AnyDspConnected)
            {
                m_blacklightDeviceMonitor?.OnAllDspsDisconnected();
                m_liveIoStatusMonitor?.OnAllDspsDisconnected();
                m_blacklightSampleRateMonitor?.OnAllDspsDisconnected();
            }
        }

        /// <summary>
        /// Sends the shared check-load message; each connected manager calls this at the end of
        /// every loop pass.
        /// </summary>
        private void CheckLoad(Connection connection)
        {
            connection.SendMessage(m_checkLoadMessage, false);
        }

        public void RebootDspComputers()
        {
            RebootADsp(m_connections);
        }

        /// <summary>
        /// Accepts any sender. A single Connection is named in the trace and anything else is
        /// traced as "all". A new message is allocated on each call, and SendMessage is passed true
        /// here, unlike the other sends in this class.
        /// </summary>
        private static void RebootADsp(ISendsToConnections target)
        {
            var connection = target as Connection;
            s_trace.TraceEvent(TraceEventType.Information, 0, "Sending reboot message to {0} DSP.",
                connection != null ? connection.DisplayName : "all");
            TxMessage msg = TxMessage.Allocate(RebootMessageId, 128);
            target.SendMessage(msg, true);
        }

        /// <summary>
        /// Sent once per successful connection, after the full resend and the manager's own
        /// initialisation.
        /// </summary>
        private static void SendCoeffsSentMessage(Connection connection)
        {
            TxMessage msg = TxMessage.Allocate(CoeffsSentMessageId, 128);
            connection.SendMessage(msg, false);
        }

        /// <summary>
        /// Sends local time from DateTime.Now as eight unsigned 16-bit fields: year, month, day of
        /// week (Sunday is 0), day, hour, minute, second and millisecond.
        /// </summary>
        private static void SetDspTime(Connection connection)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "Setting time on {0} DSP.", connection.DisplayName);
            TxMessage msg = TxMessage.Allocate(SetTimeMessageId, 128);
            DateTime now = DateTime.Now;
            msg.AddUInt16((ushort)now.Year);
            msg.AddUInt16((ushort)now.Month);
            msg.AddUInt16((ushort)(int)now.DayOfWeek);
            msg.AddUInt16((ushort)now.Day);
            msg.AddUInt16((ushort)now.Hour);
            msg.AddUInt16((ushort)now.Minute);
            msg.AddUInt16((ushort)now.Second);
            msg.AddUInt16((ushort)now.Millisecond);
            connection.SendMessage(msg, false);
        }

        /// <summary>
        /// Called with a single connection after each successful handshake, and by the
        /// ResendAllMessages test command. Engine-wide controllers go first: clock, redundancy, the
        /// 2304 core output routes and the optional controllers, which are skipped when null. Then
        /// every process store sends its state to the same sender.
        /// </summary>
        private void ResendAllMessages(ISendsToConnections sender)
        {
            m_clockControl.ResendMessages(sender);
            m_madiPortsRedundancyControl?.ResendMessages(sender);
            m_blacklightPortsRedundancyControl?.ResendMessages(sender);
            m_coreOutputs.ForEach(output => output.ResendInputRoute(sender));
            m_danteBrooklynSrcController?.ResendMessages(sender);
            m_zenleLinSyncStateController?.ResendMessages(sender);
            m_zenleLinSrcStateController?.ResendMessages(sender);
            // Goes through the property, which returns the field, null on systems that are not
            // live.
            PhysicalPortModeHardwareController?.ResendMessages(sender);

            m_functionGenerators.ResendMessages(sender);
            m_functionGeneratorPluses.ResendMessages(sender);
            m_sampleMeters.ResendMessages(sender);
            m_adders.ResendMessages(sender);
            m_faders.ResendMessages(sender);
            m_eqs.ResendMessages(sender);
            m_allpasses.ResendMessages(sender);
            m_comps.ResendMessages(sender);
            m_gates.ResendMessages(sender);
            m_longDelays.ResendMessages(sender);
            m_buses.ResendMessages(sender);
            m_dynamics1.ResendMessages(sender);
            m_dynamics2.ResendMessages(sender);
            m_autoFaders.ResendMessages(sender);
            m_autoMixMembers.ResendMessages(sender);
            m_autoMixGroups.ResendMessages(sender);
            m_monitorSections.ResendMessages(sender);
            m_studioMonitors.ResendMessages(sender);
            m_fftOverlays.ResendMessages(sender);
            m_graphics.ResendMessages(sender);
            m_reverbs.ResendMessages(sender);
            m_deessers.ResendMessages(sender);
            m_pareqs.ResendMessages(sender);
            m_parhem.ResendMessages(sender);
            m_buscomps.ResendMessages(sender);
            m_shortsimpledelays.ResendMessages(sender);
            m_longsimpledelays.ResendMessages(sender);
            m_multi6tapdelays.ResendMessages(sender);
            m_multi4tapdelays.ResendMessages(sender);
            m_multi2tapdelays.ResendMessages(sender);
            m_dynamiceq4s.ResendMessages(sender);
            m_dynamiceq2s.ResendMessages(sender);
            m_dyquad1s.ResendMessages(sender);
            m_chorusesvocal.ResendMessages(sender);
            m_chorusesguitar.ResendMessages(sender);
            m_chorusesstereo.ResendMessages(sender);
            m_chorusesbandsplit.ResendMessages(sender);
            m_denoisers.ResendMessages(sender);
            m_phasersclassic.ResendMessages(sender);
            m_flangersclassic.ResendMessages(sender);
            m_flangersenvelope.ResendMessages(sender);
            m_flangersbandsplit.ResendMessages(sender);
            m_flangerspanning.ResendMessages(sender);
            m_listenmiccomps.ResendMessages(sender);
            m_pitchshifters.ResendMessages(sender);
            m_vhds.ResendMessages(sender);
            m_transientshapers.ResendMessages(sender);
            m_enhancers.ResendMessages(sender);
            m_rtas.ResendMessages(sender);
            m_fftanalysers.ResendMessages(sender);
            m_reverbsgated.ResendMessages(sender);
            m_reverbshalloriginal.ResendMessages(sender);
            m_reverbshallrecordingroom.ResendMessages(sender);
            m_reverbshallstadium.ResendMessages(sender);
            m_reverbshallcathedral.ResendMessages(sender);
            m_reverbshalltight.ResendMessages(sender);
            m_reverbshallambient.ResendMessages(sender);
            m_reverbsplate.ResendMessages(sender);
            m_splmeters.ResendMessages(sender);
            m_autogains.ResendMessages(sender);
            m_draweqs.ResendMessages(sender);
            m_multibandcomps.ResendMessages(sender);
            m_rackgates.ResendMessages(sender);
            m_reverbsdegen.ResendMessages(sender);
            m_lissajousphasescopes.ResendMessages(sender);
            m_jellyfishphasescopes.ResendMessages(sender);
            m_ampcabs.ResendMessages(sender);
            m_bassamps.ResendMessages(sender);
            m_tapeechos.ResendMessages(sender);
            m_meq8s.ResendMessages(sender);
            m_meq16s.ResendMessages(sender);
            m_meq24s.ResendMessages(sender);
            m_pingpongdelays.ResendMessages(sender);
            m_stereomonitorings.ResendMessages(sender);
            m_multiformatmonitorings.ResendMessages(sender);
            m_autobpms.ResendMessages(sender);
            m_blitsgenerators.ResendMessages(sender);
            m_stereoidentgenerators.ResendMessages(sender);
            m_upmixers.ResendMessages(sender);
            m_downmixers.ResendMessages(sender);
            m_itsybitsy.ResendMessages(sender);
            m_biggerbasic.ResendMessages(sender);
            m_loudnessmeters.ResendMessages(sender);
            m_truepeakmeters.ResendMessages(sender);
            m_summers.ResendMessages(sender);
            m_subsynths.ResendMessages(sender);
            m_ambisonicsencoders.ResendMessages(sender);
            m_ambisonicsdecoders.ResendMessages(sender);
            m_ambisonicsdecoders2.ResendMessages(sender);
            m_autopans.ResendMessages(sender);
            m_tfanalysers.ResendMessages(sender);
            m_ambisonicstranscoders.ResendMessages(sender);
            m_signaldetectors.ResendMessages(sender);
            m_bbcppms.ResendMessages(sender);
            m_binaurs.ResendMessages(sender);
            m_matrixmixers.ResendMessages(sender);
            m_blitzers.ResendMessages(sender);
            m_primsourcexps.ResendMessages(sender);
            m_ltrtdownmixers.ResendMessages(sender);
            m_ltrtdecoders.ResendMessages(sender);
        }

        /// <summary>
        /// A null argument leaves that slot as it was and an empty string clears it. A missing rank
        /// entry is created, the whole table is saved, and two kinds of clash are traced but not
        /// refused: primary equal to secondary, which also fires when both are empty, and a new
        /// address equal to either address of the other rank. Finally the rank's manager
        /// disconnects so it reconnects with the new addresses.
        /// </summary>
        public void SetIpAddrStrings(RedundancyRank redundancyRank, string primaryIpAddrString = null, string secondaryIpAddrString = null)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "AudioEngine setting IP address for {0} DSP;{1}{2}",
                redundancyRank,
                primaryIpAddrString != null ? " Primary=\"" + primaryIpAddrString + "\"" : string.Empty,
                secondaryIpAddrString != null ? " Secondary=\"" + secondaryIpAddrString + "\"" : string.Empty);

            Dictionary<NetworkRank, string> addrPair;
            if (!m_ipAddrStrings.TryGetValue(redundancyRank, out addrPair))
            {
                addrPair = MakeIpAddrPair(string.Empty, string.Empty);
                m_ipAddrStrings.Add(redundancyRank, addrPair);
            }
            if (primaryIpAddrString != null)
            {
                addrPair[NetworkRank.Primary] = primaryIpAddrString;
            }
            if (secondaryIpAddrString != null)
            {
                addrPair[NetworkRank.Secondary] = secondaryIpAddrString;
            }
            SaveIpAddresses();

            if (addrPair[NetworkRank.Primary].Equals(addrPair[NetworkRank.Secondary]))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Primary and Secondary {0} DSP IP address both set to \"{1}\".",
                    redundancyRank, addrPair[NetworkRank.Primary]);
            }

            // Main is checked against Backup, and every other rank against Main.
            RedundancyRank otherRank = redundancyRank == RedundancyRank.Main ? RedundancyRank.Backup : RedundancyRank.Main;
            string otherPrimaryIpAddr, otherSecondaryIpAddr;
            GetIpAddrStrings(otherRank, out otherPrimaryIpAddr, out otherSecondaryIpAddr);
            if (!string.IsNullOrEmpty(primaryIpAddrString)
                && (primaryIpAddrString == otherPrimaryIpAddr || primaryIpAddrString == otherSecondaryIpAddr))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "New Primary {0} DSP IP address {1} matches a {2} IP address ({3} {4}).",
                    redundancyRank, primaryIpAddrString, otherRank, otherPrimaryIpAddr, otherSecondaryIpAddr);
            }
            if (!string.IsNullOrEmpty(secondaryIpAddrString)
                && (secondaryIpAddrString == otherPrimaryIpAddr || secondaryIpAddrString == otherSecondaryIpAddr))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "New Secondary {0} DSP IP address {1} matches a {2} IP address ({3} {4}).",
                    redundancyRank, secondaryIpAddrString, otherRank, otherPrimaryIpAddr, otherSecondaryIpAddr);
            }

            // For a rank without a manager, only the event is raised.
            GetPerConnectionManager(redundancyRank)?.HandleDspIpAddressChange();
            OnDspIpAddressChanged();
        }

        /// <summary>
        /// True when at least one manager's connection is up; false when there are no managers.
        /// </summary>
        public bool AnyDspConnected => m_audioEngineConnectionManagers.Values.Any(conManager => conManager.Connected);

        public ClockControl ClockControl => m_clockControl;

        public MadiPortsLockStatusPushHandler MadiPortsLockStatus => m_madiPortsLockStatus;

        public BlacklightPortsLockStatusPushHandler BlacklightPortsLockStatus => m_blacklightPortsLockStatus;

        public MadiPortsRedundancyControl MadiPortsRedundancyControl => m_madiPortsRedundancyControl;

        public BlacklightPortsRedundancyControl BlacklightPortsRedundancyControl => m_blacklightPortsRedundancyControl;

        /// <summary>
        /// For an unknown rank both outputs are empty strings and an assertion fires. For a known
        /// rank each missing key asserts, and TryGetValue then leaves that output null.
        /// </summary>
        public void GetIpAddrStrings(RedundancyRank redundancyRank, out string primaryIpAddr, out string secondaryIpAddr)
        {
            Dictionary<NetworkRank, string> addrPair;
            if (m_ipAddrStrings.TryGetValue(redundancyRank, out addrPair))
            {
                if (!addrPair.TryGetValue(NetworkRank.Primary, out primaryIpAddr))
                {
                    PriroraAssert.Assert(false);
                }
                if (!addrPair.TryGetValue(NetworkRank.Secondary, out secondaryIpAddr))
                {
                    PriroraAssert.Assert(false);
                }
            }
            else
            {
                primaryIpAddr = string.Empty;
                secondaryIpAddr = string.Empty;
                PriroraAssert.Assert(false);
            }
        }

        /// <summary>
        /// Throws only when the range runs past the end: for example, start 2300 with count 10
        /// reaches 2310, beyond 2304. The result is a new array of the same objects, made from a
        /// full ToArray copy of the list on each call.
        /// </summary>
        public CoreInput[] GetIndexedInputs(int startIndex, int count)
        {
            if (startIndex + count > m_coreInputs.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP inputs.");
            }
            var inputs = new CoreInput[count];
            Array.Copy(m_coreInputs.ToArray(), startIndex, inputs, 0, count);
            return inputs;
        }

        /// <summary>
        /// Same bounds rule and copying as GetIndexedInputs, applied to the core outputs.
        /// </summary>
        public CoreOutput[] GetIndexedOutputs(int startIndex, int count)
        {
            if (startIndex + count > m_coreOutputs.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP outputs.");
            }
            var outputs = new CoreOutput[count];
            Array.Copy(m_coreOutputs.ToArray(), startIndex, outputs, 0, count);
            return outputs;
        }

        /// <summary>
        /// 36, one controller per MADI connector index.
        /// </summary>
        public int NumberOfControllers => m_ioMemoryControllers.Length;

        /// <summary>
        /// Returns null for an index of 36 or more; otherwise the controller made for that
        /// connector in the constructor.
        /// </summary>
        public PRIRORA.IODevice.Memory.MemoryController GetIOMemoryController(int index)
        {
            if (m_ioMemoryControllers.Length <= index)
            {
                return null;
            }
            return m_ioMemoryControllers[index];
        }

        /// <summary>
        /// Same bounds rule as GetIOMemoryController, applied to the MIDI controllers.
        /// </summary>
        public PRIRORA.TalbeVik.IO.MidiController GetMidiController(int index)
        {
            if (m_midiDataControllers.Length <= index)
            {
                return null;
            }
            return m_midiDataControllers[index];
        }

        public IOFirmwareUpdater IoFirmwareUpdater => m_ioFirmwareUpdater;

        public IAnnouncesBlacklightHardwareStatusChanges BlacklightStatusPushHandler => m_blacklightStatusPushHandler;

        public IAnnouncesConnectedDeviceChanged LiveDanteExpansionConnectedDeviceChangedAnnouncer => m_liveDanteExpansionMonitor;

        public DanteSampleRatePushHandler DanteSampleRatePushHandler => m_danteSampleRatePushHandler;

        public DanteBrooklynSrcController DanteBrooklynSrcController => m_danteBrooklynSrcController;

        public DspPsuStatusMessageHandler DspPsuStatusMessageHandler => m_dspPsuStatusMessageHandler;
            
        // Access to various other bits we manage which can be useful
        public ProcessStore<FunctionGeneratorProcess> FunctionGenerators => m_functionGenerators;
        /// <summary>
        /// Each of these properties returns its field as is; stores are assigned once in the
        /// constructor and never replaced.
        /// </summary>
        public ProcessStore<FunctionGeneratorPlusProcess> FunctionGeneratorPluses => m_functionGeneratorPluses;
        public ProcessStore<SampleMeter> SampleMeters => m_sampleMeters;
        public ProcessStore<AdderProcess> Adders => m_adders;
        public ProcessStore<FaderProcess> Faders => m_faders;
        public ProcessStore<EqProcess> Eqs => m_eqs;
        public ProcessStore<AllPassProcess> AllPasses => m_allpasses;
        public ProcessStore<CompProcess> Comps => m_comps;
        public ProcessStore<GateProcess> Gates => m_gates;
        public ProcessStore<LongDelayProcess> LongDelays => m_longDelays;
        public ProcessStore<BusProcess> Buses => m_buses;
        public ProcessStore<Dynamics1Process> Dynamics1 => m_dynamics1;
        public ProcessStore<Dynamics2Process> Dynamics2 => m_dynamics2;
        public ProcessStore<AutoFaderProcess> AutoFaders => m_autoFaders;
        public ProcessStore<AutoMixMemberProcess> AutoMixMembers => m_autoMixMembers;
        public ProcessStore<AutoMixGroupProcess> AutoMixGroups => m_autoMixGroups;
        public ProcessStore<MonitorSectionProcess> MonitorSections => m_monitorSections;
        public ProcessStore<StudioMonitorProcess> StudioMonitors => m_studioMonitors;
        public ProcessStore<FftOverlayProcess> FftOverlays => m_fftOverlays;
        public ProcessStore<GraphicProcess> Graphics => m_graphics;
        public ProcessStore<ReverbProcess> Reverbs => m_reverbs;
        public ProcessStore<DeEsserProcess> DeEssers => m_deessers;
        public ProcessStore<Parametric10EqProcess> Parametric10Eqs => m_pareqs;
        public ProcessStore<Parametric6EqProcess> Parametric6Eqs => m_parhem;
        public ProcessStore<BusCompProcess> BusComps => m_buscomps;
        public ProcessStore<ShortSimpleDelayProcess> ShortSimpleDelays => m_shortsimpledelays;
        public ProcessStore<LongSimpleDelayProcess> LongSimpleDelays => m_longsimpledelays;
        public ProcessStore<Multi6TapDelayProcess> Multi6TapDelays => m_multi6tapdelays;
        public ProcessStore<Multi4TapDelayProcess> Multi4TapDelays => m_multi4tapdelays;
        public ProcessStore<Multi2TapDelayProcess> Multi2TapDelays => m_multi2tapdelays;
        public ProcessStore<DynamicEq4Process> DynamicEq4s => m_dynamiceq4s;
        public ProcessStore<DynamicEq2Process> DynamicEq2s => m_dynamiceq2s;
        public ProcessStore<DynamicEq1Process> DynamicEq1s => m_dyquad1s;
        public ProcessStore<ChorusVocalProcess> ChorusesVocal => m_chorusesvocal;
        public ProcessStore<ChorusGuitarProcess> ChorusesGuitar => m_chorusesguitar;
        public ProcessStore<ChorusStereoProcess> ChorusesStereo => m_chorusesstereo;
        public ProcessStore<ChorusBandSplitProcess> ChorusesBandSplit => m_chorusesbandsplit;
        public ProcessStore<DeNoiserProcess> DeNoisers => m_denoisers;
        public ProcessStore<PhaserClassicProcess> PhasersClassic => m_phasersclassic;
        public ProcessStore<FlangerClassicProcess> FlangersClassic => m_flangersclassic;
        public ProcessStore<FlangerEnvelopeProcess> FlangersEnvelope => m_flangersenvelope;
        public ProcessStore<FlangerBandsplitProcess> FlangersBandsplit => m_flangersbandsplit;
        public ProcessStore<FlangerPanningProcess> FlangersPanning => m_flangerspanning;
        public ProcessStore<ListenMicCompProcess> ListenMicComps => m_listenmiccomps;
        public ProcessStore<PitchShifterProcess> PitchShifters => m_pitchshifters;
        public ProcessStore<VhdProcess> Vhds => m_vhds;
        public ProcessStore<TransientShaperProcess> TransientShapers => m_transientshapers;
        public ProcessStore<EnhancerProcess> Enhancers => m_enhancers;
        public ProcessStore<RtaProcess> Rtas => m_rtas;
        public ProcessStore<FftAnalyserProcess> FftAnalysers => m_fftanalysers;
        public ProcessStore<ReverbGatedProcess> ReverbsGated => m_reverbsgated;
        public ProcessStore<ReverbHallOriginalProcess> ReverbsHallOriginal => m_reverbshalloriginal;
        public ProcessStore<ReverbHallRecordingRoomProcess> ReverbsHallRecordingRoom => m_reverbshallrecordingroom;
        public ProcessStore<ReverbHallStadiumProcess> ReverbsHallStadium => m_reverbshallstadium;
        public ProcessStore<ReverbHallCathedralProcess> ReverbsHallCathedral => m_reverbshallcathedral;
        public ProcessStore<ReverbHallTightProcess> ReverbsHallTight => m_reverbshalltight;
        public ProcessStore<ReverbHallAmbientProcess> ReverbsHallAmbient => m_reverbshallambient;
        public ProcessStore<ReverbPlateProcess> ReverbsPlate => m_reverbsplate;
        public ProcessStore<FenledexMeterProcess> FenledexMeters => m_splmeters;
        public ProcessStore<AutoGainProcess> AutoGains => m_autogains;
        public ProcessStore<DrawEQProcess> DrawEqs => m_draweqs;
        public ProcessStore<MultiBandCompProcess> MultiBandComps => m_multibandcomps;
        public ProcessStore<RackGateProcess> RackGates => m_rackgates;
        public ProcessStore<ReverbDegenProcess> ReverbsDegen => m_reverbsdegen;
        public ProcessStore<LissajousPhaseScopeProcess> LissajousPhaseScopes => m_lissajousphasescopes;
        public ProcessStore<JellyfishPhaseScopeProcess> JellyfishPhaseScopes => m_jellyfishphasescopes;
        public ProcessStore<AmpCabProcess> AmpCabs => m_ampcabs;
        public ProcessStore<BassAmpProcess> BassAmps => m_bassamps;
        public ProcessStore<TapeEchoProcess> TapeEchos => m_tapeechos;
        public ProcessStore<MEq8Process> MEq8s => m_meq8s;
        public ProcessStore<MEq16Process> MEq16s => m_meq16s;
        public ProcessStore<MEq24Process> MEq24s => m_meq24s;
        public ProcessStore<PingPongDelayProcess> PingPongDelays => m_pingpongdelays;
        public ProcessStore<StereoMonitoringProcess> StereoMonitorings => m_stereomonitorings;
        public ProcessStore<MultiFormatMonitoringProcess> MultiFormatMonitorings => m_multiformatmonitorings;
        public ProcessStore<AutoBpmProcess> AutoBpms => m_autobpms;
        public ProcessStore<BlitsGeneratorProcess> BlitsGenerators => m_blitsgenerators;
        public ProcessStore<StereoIdentGeneratorProcess> StereoIdentGenerators => m_stereoidentgenerators;
        public ProcessStore<UpMixerProcess> UpMixers => m_upmixers;
        public ProcessStore<DownMixerProcess> DownMixers => m_downmixers;
        public ProcessStore<ShortBasicDelayProcess> ShortBasicDelays => m_itsybitsy;
        public ProcessStore<LongBasicDelayProcess> LongBasicDelays => m_biggerbasic;
        public ProcessStore<LoudnessMeterProcess> LoudnessMeters => m_loudnessmeters;
        public ProcessStore<TruePeakMeterProcess> TruePeakMeters => m_truepeakmeters;
        public ProcessStore<SummerProcess> Summers => m_summers;
        public ProcessStore<SubSynthProcess> SubSynths => m_subsynths;
        public ProcessStore<AutoPanProcess> AutoPans => m_autopans;
        public ProcessStore<BbcPpmProcess> BbcPpms => m_bbcppms;
        public ProcessStore<AmbisonicsEncoderProcess> AmbisonicsEncoders => m_ambisonicsencoders;
        public ProcessStore<AmbisonicsDecoderProcess> AmbisonicsDecoders => m_ambisonicsdecoders;
        public ProcessStore<AmbisonicsDecoder2Process> AmbisonicsDecoders2 => m_ambisonicsdecoders2;
        public ProcessStore<TfAnalyserProcess> TfAnalysers => m_tfanalysers;
        public ProcessStore<AmbisonicsTranscoderProcess> AmbisonicsTranscoders => m_ambisonicstranscoders;
        public ProcessStore<SignalDetectorProcess> SignalDetectors => m_signaldetectors;
        public ProcessStore<BinauralRendererProcess> BinauralRenderers => m_binaurs;
        public ProcessStore<MatrixMixerProcess> MatrixMixers => m_matrixmixers;
        public ProcessStore<BlitzerProcess> Blitzers => m_blitzers;
        public ProcessStore<PrimarySourceExpanderProcess> PrimarySourceExpanders => m_primsourcexps;
        public ProcessStore<LtRtDownMixerProcess> LtRtDownMixers => m_ltrtdownmixers;
        public ProcessStore<LtRtDecoderProcess> LtRtDecoders => m_ltrtdecoders;
        public AutoBpmDataPushReceiver AutoBpmDataPushReceiver => m_autoBpmDataPushReceiver;

        /// <summary>
        /// Looks up the port on the active DSP rank. It returns null, with an error trace, when
        /// there is no Blacklight status handler or the handler gives no status.
        /// </summary>
        public PRIRORA.IODevice.SampleRateStatus GetActiveDspBlacklightDeviceDanteSampleRateStatus(int portNumber)
        {
            PRIRORA.IODevice.SampleRateStatus status = m_blacklightStatusPushHandler?.GetSampleRateStatus(ActiveDspRank, portNumber);
            if (status != null)
                return status;

            s_trace.TraceEvent(TraceEventType.Error, 0, "Could not get a SampleRateStatus for port {0}", portNumber);
            return null;
        }

        /// <summary>
        /// Starts at Main; only SetActiveDsp changes it.
        /// </summary>
        public RedundancyRank ActiveDspRank { get; private set; } = RedundancyRank.Main;
    }

    #region IP Address data save/load

    public partial class AudioEngine
    {
        /// <summary>
        /// Saving and loading both use this single path under SystemFilePaths.ConfigFileDir.
        /// </summary>
        private static string IpAddressFilePath => Path.Combine(SystemFilePaths.ConfigFileDir, "AudioEngineAddress.xml");

        /// <summary>
        /// Serialises every rank through LegacyRobustFile. Any exception, including one from
        /// XmlSerializer, is traced and swallowed, so the in-memory table stays in use even when
        /// the file could not be written.
        /// </summary>
        private void SaveIpAddresses()
        {
            try
            {
                var memento = new IpAddressFileMemento(m_ipAddrStrings);
                LegacyRobustFile.WriteData(IpAddressFilePath,
                    stream => WriteIpAddressFile(stream, memento));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to save IP addresses: {0}", e);
            }
        }

        private static void WriteIpAddressFile(Stream stream, IpAddressFileMemento memento)
        {
            var serializer = new XmlSerializer(typeof(IpAddressFileMemento));
            serializer.Serialize(stream, memento);
        }

        /// <summary>
        /// Ranks found in the file replace the constructor defaults, and ranks it lacks keep them.
        /// When no file exists, one is written from the current values. Any exception that reaches
        /// here is traced and leaves the table as it was before the failing step.
        /// </summary>
        private void LoadIpAddresses()
        {
            try
            {
                var filePath = IpAddressFilePath;
                if (LegacyRobustFile.Exists(filePath))
                {
                    var memento = LegacyRobustFile.ReadData<IpAddressFileMemento>(filePath, ReadIpAddressFile);
                    if (memento != null)
                    {
                        foreach (var kvp in memento.GetIpAddrStrings())
                        {
                            m_ipAddrStrings[kvp.Key] = kvp.Value;
                        }
                    }
                }
                else
                {
                    SaveIpAddresses();
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to load IP addresses: {0}", e);
            }
        }

        /// <summary>
        /// Turns any deserialisation error into FileCorruptException after tracing it, so callers
        /// see a single exception type for an unreadable file.
        /// </summary>
        private static IpAddressFileMemento ReadIpAddressFile(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(IpAddressFileMemento));
            try
            {
                return (IpAddressFileMemento)serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to read IpAddressFileMemento: {0}", ex);
                throw new FileCorruptException();
            }
        }

        /// <summary>
        /// XML shape of the address file: a file version plus one RankAndAddress entry per rank,
        /// with the rank stored as its enum name.
        /// </summary>
        [Serializable]
        public class IpAddressFileMemento
        {
            /// <summary>
            /// Version 1 files carry no usable secondary address and version 2 adds it; the writing
            /// constructor always stamps version 2.
            /// </summary>
            const int kFreshFileVersion = 1;
            const int kMissingSecondaryIpAddrFileVersion = kFreshFileVersion;
            const int kSupportsSecondaryIpAddrFileVersion = 2;
            const int kCurrentFileVersion = kSupportsSecondaryIpAddrFileVersion;

            /// <summary>
            /// Writes an entry for every RedundancyRank value, putting in empty strings for a rank
            /// or network slot missing from the table, so a saved file always lists every rank.
            /// </summary>
            public IpAddressFileMemento(Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> ipAddrStrings)
            {
                FileVersion = kCurrentFileVersion;
                IpAddrStrings = new List<RankAndAddress>();

                foreach (RedundancyRank rank in
                    Enum.GetValues(typeof(RedundancyRank)))
                {
                    Dictionary<NetworkRank, string> addressPair;
                    if (!ipAddrStrings.TryGetValue(rank, out addressPair))
                    {
                        addressPair = new Dictionary<NetworkRank, string>();
                    }

                    string primaryAddr;
                    if (!addressPair.TryGetValue(NetworkRank.Primary, out primaryAddr))
                    {
                        primaryAddr = string.Empty;
                    }
                    string secondaryAddr;
                    if (!addressPair.TryGetValue(NetworkRank.Secondary, out secondaryAddr))
                    {
                        secondaryAddr = string.Empty;
                    }

                    IpAddrStrings.Add(new RankAndAddress
                    {
                        RedundancyRank = rank.ToString(),
                        IpAddr = primaryAddr,
                        SecondaryIpAddr = secondaryAddr
                    });
                }
            }

            public IpAddressFileMemento()
            {
                // needed for xml serializer
            }

            public int FileVersion { get; set; }
            public List<RankAndAddress> IpAddrStrings { get; set; }

            /// <summary>
            /// Rebuilds the table from the entries. A file at version 1 or below gives an empty
            /// secondary address whatever SecondaryIpAddr holds. A rank name that does not parse is
            /// traced and skipped, and a rank listed twice makes Dictionary.Add throw, which
            /// LoadIpAddresses traces. A null list gives an empty table.
            /// </summary>
            public Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> GetIpAddrStrings()
            {
                var ips = new Dictionary<RedundancyRank, Dictionary<NetworkRank, string>>();
                if (IpAddrStrings != null)
                {
                    foreach (var rankAndAddress in IpAddrStrings)
                    {
                        RedundancyRank rank;
                        if (Enum.TryParse(rankAndAddress.RedundancyRank, out rank))
                        {
                            var addrPair = new Dictionary<NetworkRank, string>();
                            addrPair.Add(NetworkRank.Primary, rankAndAddress.IpAddr);
                            addrPair.Add(NetworkRank.Secondary, (FileVersion > kMissingSecondaryIpAddrFileVersion) ? 
                                rankAndAddress.SecondaryIpAddr :
                                "");
                            ips.Add(rank, addrPair);
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "IpAddressFileMemento doesn't recognise RedundancyRank.{0}", rankAndAddress.RedundancyRank);
                        }
                    }
                }
                return ips;
            }

            /// <summary>
            /// XmlSerializer uses these property names as element names, so renaming one stops
            /// existing files from loading that value; IpAddr holds the primary address.
            /// </summary>
            [Serializable]
            public class RankAndAddress
            {
                public RankAndAddress()
                {
                }

                public string RedundancyRank { get; set; }
                public string IpAddr { get; set; }

                public string SecondaryIpAddr { get; set; }
            }
        }
    }

    #endregion
}
