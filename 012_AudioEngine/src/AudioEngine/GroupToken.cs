/*
 * Holds the single audio-engine object that owns the DSP connections and every processing pool
 * whose settings are sent to the DSPs. The constructor merges the given and saved IP addresses and
 * builds a redundancy controller with one or two connections, depending on the options. It then
 * creates the optional controllers, the routable channels and connector objects, and one
 * MenuItemDesigner per rank. Next it sizes each pool it creates from the DSP contract for the
 * default model and sample rate, makes Main active and registers console commands. StartConnecting
 * then launches the per-rank threads, which call back into GetIpAddresses, SendAllSettings,
 * SendKeepAlive and OnDspDisconnected; SetIpAddress saves address changes to XML and resets the
 * affected connection.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Manages the connections to the main and backup DSP engines and the settings sent to them.
    /// </summary>
    public partial class GroupToken
    {
        #region Fields

        public const int MaxChannelsPerConnector = 64;
        /// <summary>
        /// Sizes the connector memory array and the MIDI controller array (32 entries each) and is
        /// passed to the MADI redundancy controller. Valid connector indexes are 0 to 31.
        /// </summary>
        private const int NumberOfConnectors = 32;
        /// <summary>
        /// Number of routable input and output objects, indexes 0 to 2047. GetInputs and GetOutputs
        /// check index plus count against the lists built from this value.
        /// </summary>
        private const int NumberOfRoutableChannels = 2048;
        /// <summary>
        /// Argument names and help text shared by command definitions and their handlers; a handler
        /// reads each argument by the same string it was registered with.
        /// </summary>
        private const string CardIndexParam = "card index";
        private const string StateParam = "state";
        private const string TrueOrFalseHelp = "True or false";

        /// <summary>
        /// Shared m and b switches attached to most commands. SelectConnection reads them through
        /// their Name to choose between the Main and Backup connection.
        /// </summary>
        private static readonly PRIRORA.CmdInterp.SelectionConverter _mainSolution = new PRIRORA.CmdInterp.SelectionConverter('m', "main", "Access Main DSP (rather than whichever is Active)");
        private static readonly PRIRORA.CmdInterp.SelectionConverter _backupSolution = new PRIRORA.CmdInterp.SelectionConverter('b', "backup", "Access Backup DSP (rather than whichever is Active)");
        /// <summary>
        /// Static, so static helpers such as SetDspTime and the nested MenuItemDesigner also log
        /// here, apart from each manager's own per-rank source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("AudioEngine", true);
        /// <summary>
        /// Connector number ranges: Low covers 0 to 11, Mid covers 12 and 13, and High covers 16 to
        /// 31. Connectors 14 and 15 are exposed singly by Connector14Nums and Connector15Nums.
        /// </summary>
        public static readonly IEnumerable<int> LowConnectorNums = Enumerable.Range(0, 12);
        public static readonly IEnumerable<int> MidConnectorNums = Enumerable.Range(12, 2);
        public static readonly IEnumerable<int> HighConnectorNums = Enumerable.Range(16, 16);
        /// <summary>
        /// Assigned once by CreateAudioEngine, which throws on a second call, and read through
        /// TheAudioEngine.
        /// </summary>
        private static GroupToken _theAudioEngine;

        /// <summary>
        /// Primary and secondary address strings per redundancy rank. The constructor arguments
        /// fill it, the saved file overwrites it, SetIpAddress changes it, and every connection
        /// thread reads it through GetIpAddresses on each attempt.
        /// </summary>
        private readonly Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> _additionalIpAddrStrings;
        /// <summary>
        /// Holds one connection per rank: Main, plus Backup when redundant DSP is supported. Nearly
        /// every controller and pool built in the constructor is given it or its DetachBuilder.
        /// </summary>
        private readonly OptionsSerializer _redundancyController;
        /// <summary>
        /// Built once in the constructor and sent again by SendKeepAlive on every connection-loop
        /// pass that ends with the link up.
        /// </summary>
        private readonly ConfigQueue _keepAliveMessage;
        private readonly OptionsService _redundantTxMessageController;
        private readonly Page _redundantRxMessageController;
        private readonly ImageHelper _redundantDanteController;
        private readonly PageToken _sendDanteController;
        private readonly CommandService _commandController;
        private readonly PackageInfo _madiLockStatusController;
        private readonly ConditionSet _blacklightLockStatusController;
        private readonly Toolbox _madiRedundancyController;
        private readonly ControlSerializer _blacklightRedundancyController;
        private readonly ContextSet _txMessageController;
        private readonly TextFileStack _getControlMessController;
        private readonly DiskResolver _getHubDeviceController;
        private readonly ViewSite _videoOverPcieController;
        private readonly ResourceTable _syncMonitorController;
        private readonly PartitionSet _blacklightController;
        private readonly DriveDesigner _danteController;
        /// <summary>
        /// Processing pools. The constructor creates pools with counts from the DSP contract for
        /// the default model and sample rate. SendAllSettings and the CHECK commands walk them in a
        /// fixed order, and each has a public accessor.
        /// </summary>
        private readonly FileSite<ClientEventArgs> _sampleMeters;
        private readonly FileSite<IconConverter> _adders;
        private readonly FileSite<ToolbarManager> _faders;
        private readonly FileSite<ReferenceAttribute> _eqs;
        private readonly FileSite<DriveResolver> _allPasses;
        private readonly FileSite<TreeNodeDesigner> _comps;
        private readonly FileSite<ReferenceTree> _gates;
        private readonly FileSite<StreamService> _longDelays;
        private readonly FileSite<DriveConverter> _buses;
        private readonly FileSite<StreamFactory> _dynamics1;
        private readonly FileSite<AssistantResolver> _dynamics2;
        private readonly FileSite<StoreService> _autoFaders;
        private readonly FileSite<RegistryOptions> _autoMixMembers;
        private readonly FileSite<FileToken> _autoMixGroups;
        private readonly FileSite<SelectionCollection> _monitorSections;
        private readonly FileSite<PageOptions> _studioMonitors;
        private readonly FileSite<FunctionGeneratorProcess> _functionGenerators;
        private readonly FileSite<AssemblyQueue> _functionGeneratorPluses;
        private readonly FileSite<GraphicProcess> _graphics;
        private readonly FileSite<ProcessToken> _reverbs;
        private readonly FileSite<AssistantManager> _deEssers;
        private readonly FileSite<DeviceTree> _parametricEqs10;
        private readonly FileSite<ServerManager> _parametricEqs6;
        private readonly FileSite<SelectionList> _busComps;
        private readonly FileSite<ActionSettings> _shortSimpleDelays;
        private readonly FileSite<ControlType> _longSimpleDelays;
        private readonly FileSite<LineOptions> _sixTapDelays;
        private readonly FileSite<SelectionSerializer> _fourTapDelays;
        private readonly FileSite<ToolbarTree> _twoTapDelays;
        private readonly FileSite<DomainStack> _fourBandDynamicEqs;
        private readonly FileSite<DriveList> _twoBandDynamicEqs;
        private readonly FileSite<ActivityTree> _oneBandDynamicEqs;
        private readonly FileSite<ChorusVocalProcess> _vocalChoruses;
        private readonly FileSite<DialogInvoker> _guitarChoruses;
        private readonly FileSite<MenuItem> _stereoChoruses;
        private readonly FileSite<MenuItemSite> _bandSplitChoruses;
        private readonly FileSite<TeltanexList> _phasers;
        private readonly FileSite<ServerLayout> _classicPhasers;
        private readonly FileSite<VectorSerializer> _classicFlangers;
        private readonly FileSite<PathInfo> _envelopeFlangers;
        private readonly FileSite<ReferenceContext> _bandSplitFlangers;
        private readonly FileSite<FileFactory> _flangers;
        private readonly FileSite<XmlFileDesigner> _listenMicCompressors;
        private readonly FileSite<CommandTree> _pitchShifters;
        private readonly FileSite<ImageSet> _vhds;
        private readonly FileSite<TransientShaperProcess> _transientShapers;
        private readonly FileSite<TemplateStack> _enhancers;
        private readonly FileSite<StubInvoker> _rtas;
        private readonly FileSite<FftAnalyserProcess> _fftAnalysers;
        private readonly FileSite<MethodLoader> _gatedReverbs;
        private readonly FileSite<ClientProvider> _originalHallReverbs;
        private readonly FileSite<ToolboxOptions> _recordingRoomHallReverbs;
        private readonly FileSite<DiskLoader> _stadiumHallReverbs;
        private readonly FileSite<PathResolver> _cathedralHallReverbs;
        private readonly FileSite<DockingPaneQueue> _tightHallReverbs;
        private readonly FileSite<ImageEditor> _ambientHallReverbs;
        private readonly FileSite<ActivatorDictionary> _plateReverbs;
        private readonly FileSite<AssemblySerializer> _fenledexMeters;
        private readonly FileSite<AutoGainProcess> _autoGains;
        private readonly FileSite<GroupQueue> _drawEqs;
        private readonly FileSite<PathStream> _multiBandComps;
        private readonly FileSite<OutlineHelper> _rackGates;
        private readonly FileSite<TextFileSite> _degenerativeReverbs;
        private readonly FileSite<ComponentEditor> _lissajousPhaseScopes;
        private readonly FileSite<EditorEventArgs> _jellyfishPhaseScopes;
        private readonly FileSite<AmpCabProcess> _ampCabs;
        private readonly FileSite<AssistantType> _bassAmps;
        private readonly FileSite<ControlStack> _tapeEchos;
        private readonly FileSite<OptionsFactory> _mEqs8;
        private readonly FileSite<ToolboxEventArgs> _mEqs16;
        private readonly FileSite<ResourceStream> _mEqs24;
        private readonly FileSite<QueueSerializer> _pingPongDelays;
        private readonly FileSite<ClientStream> _stereoMonitorings;
        private readonly FileSite<IconQueue> _multiFormatMonitorings;
        private readonly FileSite<BookmarkLoader> _autoBpms;
        private readonly FileSite<EditorContext> _blitsGenerators;
        private readonly FileSite<MemoryResolver> _stereoIdentGenerators;
        private readonly FileSite<AddinConverter> _upMixers;
        private readonly FileSite<EmulatorEventArgs> _downMixers;
        private readonly FileSite<CommandFactory> _shortBasicDelays;
        private readonly FileSite<ContextHelper> _longBasicDelays;
        private readonly FileSite<DatabaseAttribute> _loudnessMeters;
        private readonly FileSite<NetworkDesigner> _truePeakMeters;
        private readonly FileSite<ProcessStream> _summers;
        /// <summary>
        /// Set from the constructor argument. StartConnecting starts threads only when this and
        /// ProcessUtil.ConnectToDsp are both true.
        /// </summary>
        private readonly bool _connectsToDsp;

        /// <summary>
        /// Twice the Blacklight maximum from AssignerRegularityHelper. It sizes the Blacklight
        /// lock-status controller and the Blacklight redundancy controller.
        /// </summary>
        private readonly int _blacklightChannelCount = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) * 2;
        /// <summary>
        /// Filled with one manager per rank that the redundancy controller holds, so a Backup entry
        /// exists only on redundant systems. GetConnectionManager returns null for other ranks.
        /// </summary>
        private readonly Dictionary<RedundancyRank, MenuItemDesigner> _connectionManagerByRedundancyRank = new Dictionary<RedundancyRank, MenuItemDesigner>();
        /// <summary>
        /// Both arrays have NumberOfConnectors slots, filled together in the constructor, and are
        /// later handed whole to the control and hub controllers.
        /// </summary>
        private readonly TemplateType[] _connectorMemories = new TemplateType[NumberOfConnectors];
        private readonly ActionSet[] _midiControllers = new ActionSet[NumberOfConnectors];
        /// <summary>
        /// Inputs and outputs are parallel lists built in one loop with the same index. Only the
        /// outputs take the redundancy controller and are resent by SendAllSettings.
        /// </summary>
        private readonly List<ActivatorResolver> _routableInputs = new List<ActivatorResolver>();
        private readonly List<ActionInvoker> _routableOutputs = new List<ActionInvoker>();

        #endregion //Fields

        #region Constructor and Initialisation

        /// <summary>
        /// Initializes a new instance of the GroupToken class.
        /// </summary>
        /// <param name="connectsToDsp">whether the connection threads may be started</param>
        /// <param name="defaultModel">The model that is our best guess for connection time, before the real model is known</param>
        /// <param name="groupList">supplies the sample rate and the command settings</param>
        /// <param name="dspSoftwareLocation">where the DSP software is found</param>
        /// <param name="dspSoftwareFiles">DSP software per hardware variant</param>
        /// <param name="mainPrimaryIpAddr">primary network address of the main DSP</param>
        /// <param name="mainSecondaryIpAddr">secondary network address of the main DSP</param>
        /// <param name="backupPrimaryIpAddr">primary network address of the backup DSP</param>
        /// <param name="backupSecondaryIpAddr">secondary network address of the backup DSP</param>
        public GroupToken(bool connectsToDsp, Model defaultModel, GroupList groupList, string dspSoftwareLocation, Dictionary<DspHardwareVariant, string> dspSoftwareFiles, string mainPrimaryIpAddr, string mainSecondaryIpAddr, string backupPrimaryIpAddr, string backupSecondaryIpAddr)
        {
            this._connectsToDsp = connectsToDsp;

            // Entries for both ranks always exist, even when the arguments are empty
            // (CreateAudioEngine defaults them to empty strings), so GetIpAddresses finds a key
            // for Main and for Backup.
            this._additionalIpAddrStrings = new Dictionary<RedundancyRank, Dictionary<NetworkRank, string>>
            {
                { RedundancyRank.Main, this.MakeRedundantIpAddrs(mainPrimaryIpAddr, mainSecondaryIpAddr) },
                { RedundancyRank.Backup, this.MakeRedundantIpAddrs(backupPrimaryIpAddr, backupSecondaryIpAddr) }
            };

            // addresses saved in the xml file take precedence
            this.LoadIpAddresses();

            // With redundant DSP, two named connections are made for Main and Backup; otherwise
            // there is one, for Main only. The code elsewhere checks for a null Backup connection
            // for this reason.
            this._redundancyController = Options.Options.SupportsRedundantDsp
                                            ? new OptionsSerializer(new EditorConverter("T-Engine 1 OCP", RedundancyRank.Main), new EditorConverter("T-Engine 2 OCP", RedundancyRank.Backup))
                                            : new OptionsSerializer(new EditorConverter("OCP", RedundancyRank.Main));

            // The keep-alive message is built once here and reused for every send, rather than
            // rebuilt per pass.
            this._keepAliveMessage = ConfigQueue.UnregisterEditor(12, 128);

            this._redundantTxMessageController = new OptionsService(this._redundancyController);
            // Each optional controller stays null when its option is off. Its accessor then
            // returns null, and SendAllSettings, OnDspDisconnected and the command handlers test
            // for null before use.
            if (Options.Options.SupportsMadiLockStatus)
            {
                this._madiLockStatusController = new PackageInfo(this._redundancyController, 48);
            }

            if (Options.Options.SupportsBlacklightLockStatus)
            {
                this._blacklightLockStatusController = new ConditionSet(this._redundancyController, this._blacklightChannelCount);
            }

            if (Options.Options.SupportsRedundantMadi)
            {
                this._madiRedundancyController = new Toolbox(this._redundancyController, NumberOfConnectors, 48);
            }

            if (Options.Options.SupportsRedundantBlacklight)
            {
                this._blacklightRedundancyController = new ControlSerializer(this._redundancyController, 1, this._blacklightChannelCount);
            }

            this._commandController = new CommandService(this._redundancyController, groupList);

            // Live and Broadcast families get different Tx message controllers, both held as
            // ContextSet. The Rx, redundant Dante and Blacklight controllers exist only for Live,
            // and the Dante send controller only for Broadcast. With neither family set, all of
            // them stay null.
            if (Options.Options.IsLiveFamily)
            {
                this._txMessageController = new EmulatorDictionary(this._redundancyController);
                // Built from the Tx message controller just created, so it must follow that
                // assignment.
                this._redundantRxMessageController = new Page(this._txMessageController);
                this._redundantDanteController = new ImageHelper(this._redundancyController);
                // Takes the command controller, so _commandController must be set before this
                // branch.
                this._blacklightController = new PartitionSet(this._redundancyController, this._commandController);
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                this._txMessageController = new ProcessInvoker(this._redundancyController);
                this._sendDanteController = new PageToken(this._txMessageController);
            }

            // Creates 2048 input and output objects with indexes 0 to 2047, in index order, so a
            // list position equals the channel index that GetInputs and GetOutputs rely on.
            for (int i = 0; i < NumberOfRoutableChannels; i++)
            {
                this._routableInputs.Add(new ActivatorResolver(i));
                this._routableOutputs.Add(new ActionInvoker(this._redundancyController, i));
            }

            // Each connector index gets a memory object and a MIDI controller. Both arrays are
            // complete before the two controllers below receive them.
            for (int i = 0; i < NumberOfConnectors; i++)
            {
                this._connectorMemories[i] = new TemplateType(this._redundancyController, i);
                this._midiControllers[i] = new ActionSet(this._redundancyController, i);
            }

            this._getControlMessController = new TextFileStack(this._redundancyController, this._connectorMemories);
            this._getHubDeviceController = new DiskResolver(this._redundancyController, this._midiControllers);

            if (Options.Options.HasDanteBrooklynOnSoundCard)
            {
                this._videoOverPcieController = new ViewSite(this._redundancyController);
                this._syncMonitorController = new ResourceTable(this._redundancyController);
            }

            // One manager per rank listed by FormatQueue. Each manager registers its update
            // handler on its connection but starts no thread until StartConnecting.
            foreach (RedundancyRank redundancyRank in this._redundancyController.FormatQueue)
            {
                EditorConverter redundancyItem = this._redundancyController.TestMethod(redundancyRank);

                MenuItemDesigner dspConnection = new MenuItemDesigner(this, redundancyItem, dspSoftwareLocation, dspSoftwareFiles);

                this._connectionManagerByRedundancyRank.Add(redundancyRank, dspConnection);
            }

            // Pools are built on DetachBuilder when that is non-null, and on the redundancy
            // controller itself otherwise.
            BuilderOptions builder = this._redundancyController.DetachBuilder ?? this._redundancyController;
            // When ProcessUtil.ConnectToDsp is set, the contract is the default model's; otherwise
            // it is MaxNumbersDspContract. All pool sizes below depend on this choice and on the
            // group list's sample rate.
            DspContract contract = GroupToken.SelectDspContract(defaultModel);
            DspContract.FixedProcessingResource fixedProcessing = contract.FixedProcessing;
            DspContract.EffectsResource effects = contract.Effects;
            SampleRate sampleRate = groupList.ToggleTextFile;

            // Fixed-processing pools are sized by fixedProcessing.GetNum, and the effects pools
            // further down by effects.GetMaxNum, each for the current sample rate.
            this._sampleMeters = new FileSite<ClientEventArgs>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.SampleMeter, sampleRate));
            this._adders = new FileSite<IconConverter>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Adder, sampleRate));
            this._faders = new FileSite<ToolbarManager>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Fader, sampleRate));
            this._eqs = new FileSite<ReferenceAttribute>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Eq, sampleRate));
            this._comps = new FileSite<TreeNodeDesigner>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Comp, sampleRate));
            this._gates = new FileSite<ReferenceTree>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Gate, sampleRate));
            this._longDelays = new FileSite<StreamService>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.LongDelay, sampleRate));
            this._buses = new FileSite<DriveConverter>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Bus, sampleRate));
            this._dynamics1 = new FileSite<StreamFactory>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Dynamics1, sampleRate));
            this._dynamics2 = new FileSite<AssistantResolver>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.Dynamics2, sampleRate));
            this._autoFaders = new FileSite<StoreService>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.AutoFader, sampleRate));
            this._autoMixMembers = new FileSite<RegistryOptions>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.AutoMixMember, sampleRate));
            this._autoMixGroups = new FileSite<FileToken>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.AutoMixGroup, sampleRate));
            this._monitorSections = new FileSite<SelectionCollection>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.MonitorSection, sampleRate));
            this._studioMonitors = new FileSite<PageOptions>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.StudioMonitor, sampleRate));
            // On Live DSPs the all-pass count comes from fixed processing, and on Broadcast DSPs
            // from the effects rack; this pool is not created when neither option is set.
            if (Options.Options.UsesLiveDsp)
            {
                this._allPasses = new FileSite<DriveResolver>(builder, fixedProcessing.GetNum(DspContract.FixedProcessingType.AllPass, sampleRate));
            }
            else if (Options.Options.UsesBroadcastDsp)
            {
                this._allPasses = new FileSite<DriveResolver>(builder, effects.GetMaxNum(EffectsRackType.AllPass, sampleRate));
            }

            this._functionGenerators = new FileSite<FunctionGeneratorProcess>(builder, effects.GetMaxNum(EffectsRackType.FunctionGenerator, sampleRate));
            this._functionGeneratorPluses = new FileSite<AssemblyQueue>(builder, effects.GetMaxNum(EffectsRackType.FunctionGeneratorPlus, sampleRate));
            this._graphics = new FileSite<GraphicProcess>(builder, effects.GetMaxNum(EffectsRackType.Graphic, sampleRate));
            this._reverbs = new FileSite<ProcessToken>(builder, effects.GetMaxNum(EffectsRackType.Reverb, sampleRate));
            this._deEssers = new FileSite<AssistantManager>(builder, effects.GetMaxNum(EffectsRackType.DeEsser, sampleRate));
            this._parametricEqs10 = new FileSite<DeviceTree>(builder, effects.GetMaxNum(EffectsRackType.ParametricEq10, sampleRate));
            this._parametricEqs6 = new FileSite<ServerManager>(builder, effects.GetMaxNum(EffectsRackType.ParametricEq6, sampleRate));
            this._busComps = new FileSite<SelectionList>(builder, effects.GetMaxNum(EffectsRackType.BusComp, sampleRate));
            this._shortSimpleDelays = new FileSite<ActionSettings>(builder, effects.GetMaxNum(EffectsRackType.ShortSimpleDelay, sampleRate));
            this._longSimpleDelays = new FileSite<ControlType>(builder, effects.GetMaxNum(EffectsRackType.LongSimpleDelay, sampleRate));
            this._sixTapDelays = new FileSite<LineOptions>(builder, effects.GetMaxNum(EffectsRackType.SixTapDelay, sampleRate));
            this._fourTapDelays = new FileSite<SelectionSerializer>(builder, effects.GetMaxNum(EffectsRackType.FourTapDelay, sampleRate));
            this._twoTapDelays = new FileSite<ToolbarTree>(builder, effects.GetMaxNum(EffectsRackType.TwoTapDelay, sampleRate));
            this._fourBandDynamicEqs = new FileSite<DomainStack>(builder, effects.GetMaxNum(EffectsRackType.FourBandDynamicEq, sampleRate));
            this._twoBandDynamicEqs = new FileSite<DriveList>(builder, effects.GetMaxNum(EffectsRackType.TwoBandDynamicEq, sampleRate));
            this._oneBandDynamicEqs = new FileSite<ActivityTree>(builder, effects.GetMaxNum(EffectsRackType.OneBandDynamicEq, sampleRate));
            this._vocalChoruses = new FileSite<ChorusVocalProcess>(builder, effects.GetMaxNum(EffectsRackType.VocalChorus, sampleRate));
            this._guitarChoruses = new FileSite<DialogInvoker>(builder, effects.GetMaxNum(EffectsRackType.GuitarChorus, sampleRate));
            this._stereoChoruses = new FileSite<MenuItem>(builder, effects.GetMaxNum(EffectsRackType.StereoChorus, sampleRate));
            this._bandSplitChoruses = new FileSite<MenuItemSite>(builder, effects.GetMaxNum(EffectsRackType.BandSplitChorus, sampleRate));
            this._phasers = new FileSite<TeltanexList>(builder, effects.GetMaxNum(EffectsRackType.Phaser, sampleRate));
            this._classicPhasers = new FileSite<ServerLayout>(builder, effects.GetMaxNum(EffectsRackType.ClassicPhaser, sampleRate));
            this._classicFlangers = new FileSite<VectorSerializer>(builder, effects.GetMaxNum(EffectsRackType.ClassicFlanger, sampleRate));
            this._envelopeFlangers = new FileSite<PathInfo>(builder, effects.GetMaxNum(EffectsRackType.EnvelopeFlanger, sampleRate));
            this._bandSplitFlangers = new FileSite<ReferenceContext>(builder, effects.GetMaxNum(EffectsRackType.BandSplitFlanger, sampleRate));
            this._flangers = new FileSite<FileFactory>(builder, effects.GetMaxNum(EffectsRackType.Flanger, sampleRate));
            this._listenMicCompressors = new FileSite<XmlFileDesigner>(builder, effects.GetMaxNum(EffectsRackType.ListenMicCompressor, sampleRate));
            this._pitchShifters = new FileSite<CommandTree>(builder, effects.GetMaxNum(EffectsRackType.PitchShifter, sampleRate));
            this._vhds = new FileSite<ImageSet>(builder, effects.GetMaxNum(EffectsRackType.Vhd, sampleRate));
            this._transientShapers = new FileSite<TransientShaperProcess>(builder, effects.GetMaxNum(EffectsRackType.TransientShaper, sampleRate));
            this._enhancers = new FileSite<TemplateStack>(builder, effects.GetMaxNum(EffectsRackType.Enhancer, sampleRate));
            this._rtas = new FileSite<StubInvoker>(builder, effects.GetMaxNum(EffectsRackType.Rta, sampleRate));
            this._fftAnalysers = new FileSite<FftAnalyserProcess>(builder, effects.GetMaxNum(EffectsRackType.FftAnalyser, sampleRate));
            this._gatedReverbs = new FileSite<MethodLoader>(builder, effects.GetMaxNum(EffectsRackType.GatedReverb, sampleRate));
            this._originalHallReverbs = new FileSite<ClientProvider>(builder, effects.GetMaxNum(EffectsRackType.OriginalHallReverb, sampleRate));
            this._recordingRoomHallReverbs = new FileSite<ToolboxOptions>(builder, effects.GetMaxNum(EffectsRackType.RecordingRoomHallReverb, sampleRate));
            this._stadiumHallReverbs = new FileSite<DiskLoader>(builder, effects.GetMaxNum(EffectsRackType.StadiumHallReverb, sampleRate));
            this._cathedralHallReverbs = new FileSite<PathResolver>(builder, effects.GetMaxNum(EffectsRackType.CathedralHallReverb, sampleRate));
            this._tightHallReverbs = new FileSite<DockingPaneQueue>(builder, effects.GetMaxNum(EffectsRackType.TightHallReverb, sampleRate));
            this._ambientHallReverbs = new FileSite<ImageEditor>(builder, effects.GetMaxNum(EffectsRackType.AmbientHallReverb, sampleRate));
            this._plateReverbs = new FileSite<ActivatorDictionary>(builder, effects.GetMaxNum(EffectsRackType.PlateReverb, sampleRate));
            this._fenledexMeters = new FileSite<AssemblySerializer>(builder, effects.GetMaxNum(EffectsRackType.FenledexMeter, sampleRate));
            // Three auto-gain rack types share one pool sized by the sum of their maxima. For
            // example, maxima of 4, 2 and 2 give a pool of 8.
            this._autoGains = new FileSite<AutoGainProcess>(builder, effects.GetMaxNum(EffectsRackType.AutoGain1, sampleRate) + effects.GetMaxNum(EffectsRackType.AutoGain2, sampleRate) + effects.GetMaxNum(EffectsRackType.AutoGain3, sampleRate));
            this._drawEqs = new FileSite<GroupQueue>(builder, effects.GetMaxNum(EffectsRackType.DrawEq, sampleRate));
            this._multiBandComps = new FileSite<PathStream>(builder, effects.GetMaxNum(EffectsRackType.MultiBandComp, sampleRate));
            this._rackGates = new FileSite<OutlineHelper>(builder, effects.GetMaxNum(EffectsRackType.RackGate, sampleRate));
            this._degenerativeReverbs = new FileSite<TextFileSite>(builder, effects.GetMaxNum(EffectsRackType.DegenerativeReverb, sampleRate));
            this._lissajousPhaseScopes = new FileSite<ComponentEditor>(builder, effects.GetMaxNum(EffectsRackType.LissajousPhaseScope, sampleRate));
            this._jellyfishPhaseScopes = new FileSite<EditorEventArgs>(builder, effects.GetMaxNum(EffectsRackType.JellyfishPhaseScope, sampleRate));
            this._ampCabs = new FileSite<AmpCabProcess>(builder, effects.GetMaxNum(EffectsRackType.AmpCab, sampleRate));
            this._bassAmps = new FileSite<AssistantType>(builder, effects.GetMaxNum(EffectsRackType.BassAmp, sampleRate));
            this._tapeEchos = new FileSite<ControlStack>(builder, effects.GetMaxNum(EffectsRackType.TapeEcho, sampleRate));
            this._mEqs8 = new FileSite<OptionsFactory>(builder, effects.GetMaxNum(EffectsRackType.MEq8, sampleRate));
            this._mEqs16 = new FileSite<ToolboxEventArgs>(builder, effects.GetMaxNum(EffectsRackType.MEq16, sampleRate));
            this._mEqs24 = new FileSite<ResourceStream>(builder, effects.GetMaxNum(EffectsRackType.MEq24, sampleRate));
            this._pingPongDelays = new FileSite<QueueSerializer>(builder, effects.GetMaxNum(EffectsRackType.PingPongDelay, sampleRate));
            this._stereoMonitorings = new FileSite<ClientStream>(builder, effects.GetMaxNum(EffectsRackType.StereoMonitoring, sampleRate));
            this._multiFormatMonitorings = new FileSite<IconQueue>(builder, effects.GetMaxNum(EffectsRackType.MultiFormatMonitoring, sampleRate));
            this._autoBpms = new FileSite<BookmarkLoader>(builder, effects.GetMaxNum(EffectsRackType.AutoBpm, sampleRate));
            this._blitsGenerators = new FileSite<EditorContext>(builder, effects.GetMaxNum(EffectsRackType.BlitsGenerator, sampleRate));
            this._stereoIdentGenerators = new FileSite<MemoryResolver>(builder, effects.GetMaxNum(EffectsRackType.StereoIdentGenerator, sampleRate));
            this._upMixers = new FileSite<AddinConverter>(builder, effects.GetMaxNum(EffectsRackType.UpMixer, sampleRate));
            // The two down-mixer types share one pool in the same way. For example, maxima of 3
            // and 1 give 4.
            this._downMixers = new FileSite<EmulatorEventArgs>(builder, effects.GetMaxNum(EffectsRackType.DownMixer1, sampleRate) + effects.GetMaxNum(EffectsRackType.DownMixer2, sampleRate));
            this._shortBasicDelays = new FileSite<CommandFactory>(builder, effects.GetMaxNum(EffectsRackType.ShortBasicDelay, sampleRate));
            this._longBasicDelays = new FileSite<ContextHelper>(builder, effects.GetMaxNum(EffectsRackType.LongBasicDelay, sampleRate));
            this._loudnessMeters = new FileSite<DatabaseAttribute>(builder, effects.GetMaxNum(EffectsRackType.LoudnessMeter, sampleRate));
            this._truePeakMeters = new FileSite<NetworkDesigner>(builder, effects.GetMaxNum(EffectsRackType.TruePeakMeter, sampleRate));
            this._summers = new FileSite<ProcessStream>(builder, effects.GetMaxNum(EffectsRackType.Summer, sampleRate));

            // The Dante controller receives JoinAspect of the auto-BPM pool, so _autoBpms must be
            // built before this line.
            this._danteController = new DriveDesigner(this._redundancyController, this._autoBpms.JoinAspect());
            // Built with the BLITS generator and loudness meter pools, the numbers 7821 and 8415,
            // and the redundancy controller; the instances are not kept in fields.
            new ConfigSite<EditorContext>(this.BlitsGenerators, 7821, this._redundancyController);
            new ConfigSite<DatabaseAttribute>(this.LoudnessMeters, 8415, this._redundancyController);

            // Main is made active before any connection thread runs. Through EnableSends this also
            // enables sends on Main's manager and disables them on Backup's, when there is a
            // Backup.
            this.SetActiveDSP(RedundancyRank.Main);

            // Commands are registered last, so the handlers they bind see a fully built object.
            this.BuildConsoleCommands();
        }

        /// <summary>
        /// Set only by SetActiveDSP when a manager exists for the rank. It is set even if
        /// activation through the redundancy controller then fails.
        /// </summary>
        public RedundancyRank ActiveDspRank { get; private set; }
        #endregion

        #region AudioEngine external events
        public event EventHandler Changed;
        private void OnChanged()
        {
            // The delegate is copied before the null test, so a handler removed on another thread
            // cannot lead to a call through null.
            var handler = this.Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Creates the AudioEngine singleton
        /// </summary>
        public static void CreateAudioEngine(bool connectsToDsp, Model defaultModel, GroupList groupList, string dspSoftwareLocation, Dictionary<DspHardwareVariant, string> dspSoftwareFiles, string mainPrimaryIpAddr = "", string mainSecondaryIpAddr = "", string backupPrimaryIpAddr = "", string backupSecondaryIpAddr = "")
        {
            // A second call throws before anything is built, so the first instance and its
            // connections stay in place.
            if (null != GroupToken._theAudioEngine)
            {
                throw new Exception("Attempt to create additional AudioEngine object");
            }

            GroupToken._theAudioEngine = new GroupToken(connectsToDsp, defaultModel, groupList, dspSoftwareLocation, dspSoftwareFiles, mainPrimaryIpAddr, mainSecondaryIpAddr, backupPrimaryIpAddr, backupSecondaryIpAddr);
        }
        #endregion Construction
        #region RemoteProcedureCall Singleton
        public static GroupToken TheAudioEngine
        {
            // Null until CreateAudioEngine has run.
            get { return GroupToken._theAudioEngine; }
        }
        #endregion RemoteProcedureCall Singleton

        #region Public Accessors
        /// <summary>
        /// Returns null for a rank without a manager, such as Backup on a system without redundant
        /// DSP.
        /// </summary>
        public MenuItemDesigner GetConnectionManager(RedundancyRank whichRank)
        {
            MenuItemDesigner rc;
            this._connectionManagerByRedundancyRank.TryGetValue(whichRank, out rc);
            return rc;
        }

        public void NotifyAllDsps()
        {
            // Built fresh on each call and sent through the redundancy controller rather than
            // through one connection. Like the other sends except the reboot, it passes false to
            // DeleteToolbox.
            ConfigQueue message = ConfigQueue.UnregisterEditor(7400, 128);
            this._redundancyController.DeleteToolbox(message, false);
        }

        public void StartConnecting()
        {
            // Does nothing unless both the constructor's connectsToDsp and
            // ProcessUtil.ConnectToDsp are true. Each manager then gets one background thread.
            if (this._connectsToDsp && ProcessUtil.ConnectToDsp)
            {
                foreach (MenuItemDesigner connectionManager in this._connectionManagerByRedundancyRank.Values)
                {
                    connectionManager.StartConnectionThread();
                }
            }
        }

        public void RebootAllDsps()
        {
            // Iterates every RedundancyRank value and skips ranks with no connection, so it works
            // for systems with one DSP or two.
            foreach (RedundancyRank rank in Enum.GetValues(typeof(RedundancyRank)))
            {
                EditorConverter connection = this._redundancyController.TestMethod(rank);
                if (connection != null)
                {
                    GroupToken.RebootDsp(connection);
                }
            }
        }

        public bool IsAnyDspConnected
        {
            // True if any manager's connection flag is set. OnDspDisconnected uses it to decide
            // whether to clear shared receive and Dante state.
            get { return this._connectionManagerByRedundancyRank.Values.Any(connectionManager => connectionManager.IsConnected); }
        }

        public CommandService CommandController
        {
            get { return this._commandController; }
        }

        /// <summary>
        /// Null unless SupportsMadiLockStatus is set.
        /// </summary>
        public PackageInfo MadiLockStatusController
        {
            get { return this._madiLockStatusController; }
        }

        /// <summary>
        /// Null unless SupportsBlacklightLockStatus is set.
        /// </summary>
        public ConditionSet BlacklightLockStatusController
        {
            get { return this._blacklightLockStatusController; }
        }

        /// <summary>
        /// Null unless SupportsRedundantMadi is set; SetMadiRedundancy and SendAllSettings check
        /// for this.
        /// </summary>
        public Toolbox MadiRedundancyController
        {
            get { return this._madiRedundancyController; }
        }

        /// <summary>
        /// Null unless SupportsRedundantBlacklight is set.
        /// </summary>
        public ControlSerializer BlacklightRedundancyController
        {
            get { return this._blacklightRedundancyController; }
        }

        /// <summary>
        /// Called by each connection thread on every attempt. A rank with no entry yields two empty
        /// strings. A present rank lacking a network key leaves that output null, which the
        /// caller's IsNullOrEmpty treats like empty.
        /// </summary>
        public void GetIpAddresses(RedundancyRank rank, out string primaryAddress, out string secondaryAddress)
        {
            Dictionary<NetworkRank, string> addresses;
            if (this._additionalIpAddrStrings.TryGetValue(rank, out addresses))
            {
                addresses.TryGetValue(NetworkRank.Primary, out primaryAddress);
                addresses.TryGetValue(NetworkRank.Secondary, out secondaryAddress);
            }
            else
            {
                primaryAddress = string.Empty;
                secondaryAddress = string.Empty;
            }
        }

        /// <summary>
        /// Copies count entries starting at index. For example, index 2040 with count 8 returns
        /// inputs 2040 to 2047, while count 9 throws. ToArray copies the whole list on each call.
        /// </summary>
        public DspIO.DialogFactoryRegistryTree[] GetInputs(int index, int count)
        {
            if (index + count > this._routableInputs.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP inputs.");
            }

            DspIO.DialogFactoryRegistryTree[] inputs = new DspIO.DialogFactoryRegistryTree[count];
            Array.Copy(this._routableInputs.ToArray(), index, inputs, 0, count);
            return inputs;
        }

        /// <summary>
        /// Same bounds rule as GetInputs, over the 2048 routable outputs; the returned array holds
        /// the same objects that SendAllSettings resends.
        /// </summary>
        public DspIO.AspectProviderRegistryTree[] GetOutputs(int index, int count)
        {
            if (index + count > this._routableOutputs.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP outputs.");
            }

            DspIO.AspectProviderRegistryTree[] outputs = new DspIO.AspectProviderRegistryTree[count];
            Array.Copy(this._routableOutputs.ToArray(), index, outputs, 0, count);
            return outputs;
        }

        public int ConnectorCount
        {
            // Always NumberOfConnectors, since the array is allocated at that size and never
            // replaced.
            get { return this._connectorMemories.Length; }
        }

        /// <summary>
        /// Returns null for an index of 32 or more, and otherwise the memory object built for that
        /// connector in the constructor.
        /// </summary>
        public IODevice.Memory.MemoryDesignerRegistryTree GetConnectorMemory(int connector)
        {
            if (this._connectorMemories.Length <= connector)
            {
                return null;
            }

            return this._connectorMemories[connector];
        }

        /// <summary>
        /// Returns null for an index of 32 or more, and otherwise the MIDI controller for that
        /// connector; SendMidiMessage indexes the same array.
        /// </summary>
        public PRIRORA.TalbeVik.IO.MidiController GetMidiController(int connector)
        {
            if (this._midiControllers.Length <= connector)
            {
                return null;
            }

            return this._midiControllers[connector];
        }

        /// <summary>
        /// Null except on Live-family systems; ProgramDevice checks for this.
        /// </summary>
        public PartitionSet BlacklightController
        {
            get { return this._blacklightController; }
        }

        /// <summary>
        /// EmulatorDictionary on Live systems, ProcessInvoker on Broadcast systems, and null
        /// otherwise.
        /// </summary>
        public ContextSet TxMessageController
        {
            get { return this._txMessageController; }
        }

        public static IEnumerable<int> Connector14Nums
        {
            // An iterator yielding one connector number, giving the same IEnumerable shape as the
            // Low, Mid and High ranges.
            get { yield return 14; }
        }

        public static IEnumerable<int> Connector15Nums
        {
            get { yield return 15; }
        }

        /// <summary>
        /// Null unless HasDanteBrooklynOnSoundCard is set; the same option controls
        /// SyncMonitorController.
        /// </summary>
        public ViewSite VideoOverPcieController
        {
            get { return this._videoOverPcieController; }
        }

        public ResourceTable SyncMonitorController
        {
            get { return this._syncMonitorController; }
        }

        /// <summary>
        /// The pool accessors below return the objects built in the constructor unchanged;
        /// AllPasses is null when neither DSP family option is set.
        /// </summary>
        public FileSite<FunctionGeneratorProcess> FunctionGenerators
        {
            get { return this._functionGenerators; }
        }

        public FileSite<AssemblyQueue> FunctionGeneratorPluses
        {
            get { return this._functionGeneratorPluses; }
        }

        public FileSite<ClientEventArgs> SampleMeters
        {
            get { return this._sampleMeters; }
        }

        public FileSite<IconConverter> Adders
        {
            get { return this._adders; }
        }

        public FileSite<ToolbarManager> Faders
        {
            get { return this._faders; }
        }

        public FileSite<ReferenceAttribute> Eqs
        {
            get { return this._eqs; }
        }

        public FileSite<DriveResolver> AllPasses
        {
            get { return this._allPasses; }
        }

        public FileSite<TreeNodeDesigner> Comps
        {
            get { return this._comps; }
        }

        public FileSite<ReferenceTree> Gates
        {
            get { return this._gates; }
        }

        public FileSite<StreamService> LongDelays
        {
            get { return this._longDelays; }
        }

        public FileSite<DriveConverter> Buses
        {
            get { return this._buses; }
        }

        public FileSite<StreamFactory> Dynamics1
        {
            get { return this._dynamics1; }
        }

        public FileSite<AssistantResolver> Dynamics2
        {
            get { return this._dynamics2; }
        }

        public FileSite<StoreService> AutoFaders
        {
            get { return this._autoFaders; }
        }

        public FileSite<RegistryOptions> AutoMixMembers
        {
            get { return this._autoMixMembers; }
        }

        public FileSite<FileToken> AutoMixGroups
        {
            get { return this._autoMixGroups; }
        }

        public FileSite<SelectionCollection> MonitorSections
        {
            get { return this._monitorSections; }
        }

        public FileSite<PageOptions> StudioMonitors
        {
            get { return this._studioMonitors; }
        }

        public FileSite<GraphicProcess> Graphics
        {
            get { return this._graphics; }
        }

        public FileSite<ProcessToken> Reverbs
        {
            get { return this._reverbs; }
        }

        public FileSite<AssistantManager> DeEssers
        {
            get { return this._deEssers; }
        }

        public FileSite<DeviceTree> ParametricEqs10
        {
            get { return this._parametricEqs10; }
        }

        public FileSite<ServerManager> ParametricEqs6
        {
            get { return this._parametricEqs6; }
        }

        public FileSite<SelectionList> BusComps
        {
            get { return this._busComps; }
        }

        public FileSite<ActionSettings> ShortSimpleDelays
        {
            get { return this._shortSimpleDelays; }
        }

        public FileSite<ControlType> LongSimpleDelays
        {
            get { return this._longSimpleDelays; }
        }

        public FileSite<LineOptions> SixTapDelays
        {
            get { return this._sixTapDelays; }
        }

        public FileSite<SelectionSerializer> FourTapDelays
        {
            get { return this._fourTapDelays; }
        }

        public FileSite<ToolbarTree> TwoTapDelays
        {
            get { return this._twoTapDelays; }
        }

        public FileSite<DomainStack> FourBandDynamicEqs
        {
            get { return this._fourBandDynamicEqs; }
        }

        public FileSite<DriveList> TwoBandDynamicEqs
        {
            get { return this._twoBandDynamicEqs; }
        }

        public FileSite<ActivityTree> OneBandDynamicEqs
        {
            get { return this._oneBandDynamicEqs; }
        }

        public FileSite<ChorusVocalProcess> VocalChoruses
        {
            get { return this._vocalChoruses; }
        }

        public FileSite<DialogInvoker> GuitarChoruses
        {
            get { return this._guitarChoruses; }
        }

        public FileSite<MenuItem> StereoChoruses
        {
            get { return this._stereoChoruses; }
        }

        public FileSite<MenuItemSite> BandSplitChoruses
        {
            get { return this._bandSplitChoruses; }
        }

        public FileSite<TeltanexList> Phasers
        {
            get { return this._phasers; }
        }

        public FileSite<ServerLayout> ClassicPhasers
        {
            get { return this._classicPhasers; }
        }

        public FileSite<VectorSerializer> ClassicFlangers
        {
            get { return this._classicFlangers; }
        }

        public FileSite<PathInfo> EnvelopeFlangers
        {
            get { return this._envelopeFlangers; }
        }

        public FileSite<ReferenceContext> BandSplitFlangers
        {
            get { return this._bandSplitFlangers; }
        }

        public FileSite<FileFactory> Flangers
        {
            get { return this._flangers; }
        }

        public FileSite<XmlFileDesigner> ListenMicCompressors
        {
            get { return this._listenMicCompressors; }
        }

        public FileSite<CommandTree> PitchShifters
        {
            get { return this._pitchShifters; }
        }

        public FileSite<ImageSet> Vhds
        {
            get { return this._vhds; }
        }

        public FileSite<TransientShaperProcess> TransientShapers
        {
            get { return this._transientShapers; }
        }

        public FileSite<TemplateStack> Enhancers
        {
            get { return this._enhancers; }
        }

        public FileSite<StubInvoker> Rtas
        {
            get { return this._rtas; }
        }

        public FileSite<FftAnalyserProcess> FftAnalysers
        {
            get { return this._fftAnalysers; }
        }

        public FileSite<MethodLoader> GatedReverbs
        {
            get { return this._gatedReverbs; }
        }

        public FileSite<ClientProvider> OriginalHallReverbs
        {
            get { return this._originalHallReverbs; }
        }

        public FileSite<ToolboxOptions> RecordingRoomHallReverbs
        {
            get { return this._recordingRoomHallReverbs; }
        }

        public FileSite<DiskLoader> StadiumHallReverbs
        {
            get { return this._stadiumHallReverbs; }
        }

        public FileSite<PathResolver> CathedralHallReverbs
        {
            get { return this._cathedralHallReverbs; }
        }

        public FileSite<DockingPaneQueue> TightHallReverbs
        {
            get { return this._tightHallReverbs; }
        }

        public FileSite<ImageEditor> AmbientHallReverbs
        {
            get { return this._ambientHallReverbs; }
        }

        public FileSite<ActivatorDictionary> PlateReverbs
        {
            get { return this._plateReverbs; }
        }

        public FileSite<AssemblySerializer> FenledexMeters
        {
            get { return this._fenledexMeters; }
        }

        public FileSite<AutoGainProcess> AutoGains
        {
            get { return this._autoGains; }
        }

        public FileSite<GroupQueue> DrawEqs
        {
            get { return this._drawEqs; }
        }

        public FileSite<PathStream> MultiBandComps
        {
            get { return this._multiBandComps; }
        }

        public FileSite<OutlineHelper> RackGates
        {
            get { return this._rackGates; }
        }

        public FileSite<TextFileSite> DegenerativeReverbs
        {
            get { return this._degenerativeReverbs; }
        }

        public FileSite<ComponentEditor> LissajousPhaseScopes
        {
            get { return this._lissajousPhaseScopes; }
        }

        public FileSite<EditorEventArgs> JellyfishPhaseScopes
        {
            get { return this._jellyfishPhaseScopes; }
        }

        public FileSite<AmpCabProcess> AmpCabs
        {
            get { return this._ampCabs; }
        }

        public FileSite<AssistantType> BassAmps
        {
            get { return this._bassAmps; }
        }

        public FileSite<ControlStack> TapeEchos
        {
            get { return this._tapeEchos; }
        }

        public FileSite<OptionsFactory> MEqs8
        {
            get { return this._mEqs8; }
        }

        public FileSite<ToolboxEventArgs> MEqs16
        {
            get { return this._mEqs16; }
        }

        public FileSite<ResourceStream> MEqs24
        {
            get { return this._mEqs24; }
        }

        public FileSite<QueueSerializer> PingPongDelays
        {
            get { return this._pingPongDelays; }
        }

        public FileSite<ClientStream> StereoMonitorings
        {
            get { return this._stereoMonitorings; }
        }

        public FileSite<IconQueue> MultiFormatMonitorings
        {
            get { return this._multiFormatMonitorings; }
        }

        public FileSite<BookmarkLoader> AutoBpms
        {
            get { return this._autoBpms; }
        }

        public FileSite<EditorContext> BlitsGenerators
        {
            get { return this._blitsGenerators; }
        }

        public FileSite<MemoryResolver> StereoIdentGenerators
        {
            get { return this._stereoIdentGenerators; }
        }

        public FileSite<AddinConverter> UpMixers
        {
            get { return this._upMixers; }
        }

        public FileSite<EmulatorEventArgs> DownMixers
        {
            get { return this._downMixers; }
        }

        public FileSite<CommandFactory> ShortBasicDelays
        {
            get { return this._shortBasicDelays; }
        }

        public FileSite<ContextHelper> LongBasicDelays
        {
            get { return this._longBasicDelays; }
        }

        public FileSite<DatabaseAttribute> LoudnessMeters
        {
            get { return this._loudnessMeters; }
        }

        public FileSite<NetworkDesigner> TruePeakMeters
        {
            get { return this._truePeakMeters; }
        }

        public FileSite<ProcessStream> Summers
        {
            get { return this._summers; }
        }

        /// <summary>
        /// Built from the auto-BPM pool in the constructor; never null after construction.
        /// </summary>
        public DriveDesigner DanteController
        {
            get { return this._danteController; }
        }
        #endregion Public Accessors

        #region Console Commands
        private void BuildConsoleCommands()
        {
            // The AEC scope is registered with the interpreter singleton first and filled
            // afterwards by the three Add methods.
            var engineSolution = new PRIRORA.CmdInterp.SymbolScope("AEC", "DSP Engine Configuration");
            Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.InsertConditionAndTestStream(engineSolution);
            this.AddConnectionCommands(engineSolution);
            this.AddIoCommands(engineSolution);
            this.AddTestCommands(engineSolution);
        }

        private void AddConnectionCommands(PRIRORA.CmdInterp.SymbolScope engineSolution)
        {
            // Most commands take the shared m and b switches, which are later resolved by
            // SelectConnection. ENUMBLAST is wrapped in PartitionInfo because its handler takes no
            // arguments.
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "STATUS",
                    "Show DSP engine connection status",
                    this.ShowStatus,
                    _mainSolution,
                    _backupSolution));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SHOWIP",
                    "Show DSP engine IP address(es)",
                    this.ShowIpAddresses,
                    _mainSolution,
                    _backupSolution));
            // SETIP takes an ipaddr argument plus the m/b switches and p/s switches;
            // SetIpAddressCommand reads them by these same names.
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SETIP",
                    "Set DSP engine IP address",
                    this.SetIpAddressCommand,
                    new PRIRORA.CmdInterp.ComponentCollection("ipaddr", "The DSP computer IP address"),
                    _mainSolution,
                    _backupSolution,
                    new PRIRORA.CmdInterp.SelectionConverter('p', "primary", "set address for primary network connection to DSP rather than secondary"),
                    new PRIRORA.CmdInterp.SelectionConverter('s', "secondary", "set address for secondary network connection to DSP rather than primary")));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SAVEMON",
                    "Save monitor image",
                    this.SaveMonitorImage,
                    _mainSolution,
                    _backupSolution));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "REBOOT",
                    "Reboot DSP engine",
                    this.Reboot,
                    _mainSolution,
                    _backupSolution));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "ENUMBLAST",
                    "Enumerate the USB Blaster cables",
                    new PRIRORA.CmdInterp.PartitionInfo(this.ListUsbBlasters)));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SETINTBLBLAST",
                    "Set the enabled state of the internal 051 blacklight card Blasters",
                    this.SetInternalBlacklightBlasters,
                    new PRIRORA.CmdInterp.ComponentCollection("card 0 enabled", "true|false"),
                    new PRIRORA.CmdInterp.ComponentCollection("card 1 enabled", "true|false"),
                    _mainSolution,
                    _backupSolution));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SETEXTBLBLAST",
                    "Set the enabled state of the external 051 blacklight card Blasters",
                    this.SetExternalBlacklightBlasters,
                    new PRIRORA.CmdInterp.ComponentCollection("card 0 enabled", "true|false"),
                    new PRIRORA.CmdInterp.ComponentCollection("card 1 enabled", "true|false"),
                    _mainSolution,
                    _backupSolution));
            engineSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SETSOUNDCARDBLAST",
                    "Set the enabled state of the 020 card Blaster",
                    this.SetSoundCardBlaster,
                    new PRIRORA.CmdInterp.ComponentCollection("enabled", "true|false"),
                    _mainSolution,
                    _backupSolution));
        }

        /// <summary>
        /// Needs both the connection and its manager. With m and b both given, SelectConnection
        /// prints an error and nothing is shown.
        /// </summary>
        private void ShowStatus(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            MenuItemDesigner connectionManager = this.SelectConnectionManager(operationInfo);
            if (redundancyItem != null && connectionManager != null)
            {
                Console.WriteLine("Connection status = " + connectionManager.IsConnected);
                // The per-network lines appear only on systems with redundant DSP networks; a true
                // DetachDrive result adds the sync note after the state.
                if (Options.Options.SupportsRedundantNetworksForDsp)
                {
                    Console.WriteLine("  primary nework connection status = {0}{1}", redundancyItem.FindMenu(NetworkRank.Primary), redundancyItem.DetachDrive(NetworkRank.Primary) ? " (waiting for Tx/Rx sync)" : string.Empty);
                    Console.WriteLine("  secondary nework connection status = {0}{1}", redundancyItem.FindMenu(NetworkRank.Secondary), redundancyItem.DetachDrive(NetworkRank.Secondary) ? " (waiting for Tx/Rx sync)" : string.Empty);
                }

                Console.WriteLine("DSP software version = " + connectionManager.DspSoftwareVersion);
                Console.WriteLine("DSP Hardware Variant = " + (Enum.IsDefined(typeof(DspHardwareVariant), connectionManager.ConnectedDspHardwareVariant) ? Utils.PackageSiteStubLoader.ConnectWindow(connectionManager.ConnectedDspHardwareVariant) : "Not defined!"));
                // With no sound card updater, the ?. operators yield null and an empty value is
                // printed.
                Console.WriteLine("Sound card firmware version = " + connectionManager.DspSoundCardFirmwareUpdater?.CurrentVersion);
                Console.WriteLine("Sound card hardware revision = " + connectionManager.DspSoundCardFirmwareUpdater?.HardwareRevision);
                Console.WriteLine("Tx message protocol = " + redundancyItem.ProtocolVersionToSend);
                // Active or Dormant is decided by QuotePackage on the redundancy controller, not
                // by ActiveDspRank.
                Console.WriteLine("Redundancy Status = " + redundancyItem.DspRedundancyRank + ", " + (this._redundancyController.QuotePackage(redundancyItem) ? "Active" : "Dormant"));
            }
        }

        private void ShowIpAddresses(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                string primaryAddress;
                string secondaryAddress;
                this.GetIpAddresses(redundancyItem.DspRedundancyRank, out primaryAddress, out secondaryAddress);
                // Written with Console.Write, so no line break follows the addresses.
                Console.Write("{0} IP Address(es) = \"{1}\", \"{2}\"", redundancyItem.DisplayName, primaryAddress, secondaryAddress);
            }
        }

        private void SetIpAddressCommand(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            // On redundant systems useActiveIfUnspecified is false, so m or b must be given;
            // single-DSP systems fall back to the active connection.
            EditorConverter redundancyItem = this.SelectConnection(operationInfo, !Options.Options.SupportsRedundantDsp);
            if (redundancyItem != null)
            {
                bool primary = operationInfo.LoadControl("primary");
                bool secondary = operationInfo.LoadControl("secondary");
                if (Options.Options.SupportsRedundantNetworksForDsp && !primary && !secondary)
                {
                    Console.WriteLine("Error: must specify whether Primary or Secondary IP address is to be set");
                    return;
                }

                // With both p and s given, secondary is chosen. With neither given on a
                // single-network system, primary is used.
                NetworkRank networkRank = secondary ? NetworkRank.Secondary : NetworkRank.Primary;
                string ipAddress;
                if (operationInfo.QuoteOptions("ipaddr", out ipAddress))
                {
                    // An empty value is allowed for secondary even without redundant networks, so
                    // that slot can still be cleared.
                    if (networkRank == NetworkRank.Secondary && !Options.Options.SupportsRedundantNetworksForDsp && !string.IsNullOrEmpty(ipAddress))
                    {
                        Console.WriteLine("Error: This system doesn't support secondary DSP connections so IP address can't be set.");
                        return;
                    }

                    // The address not being set is passed as null, which SetIpAddress treats as
                    // leave unchanged.
                    this.SetIpAddress(redundancyItem.DspRedundancyRank, networkRank == NetworkRank.Primary ? ipAddress : null, networkRank == NetworkRank.Secondary ? ipAddress : null);
                    return;
                }

                Console.WriteLine("Error: an IP address must be specified.");
            }
        }

        private void SaveMonitorImage(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            MenuItemDesigner connectionManager = this.SelectConnectionManager(operationInfo);
            if (connectionManager != null)
            {
                // Acts through the chosen manager's software updater; nothing happens when no
                // manager matches the switches.
                connectionManager.DspSoftwareUpdater.ProcessNetwork();
            }
        }

        private void Reboot(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                // The same reboot message the connection loop sends after a software update.
                GroupToken.RebootDsp(redundancyItem);
            }
        }

        private void ListUsbBlasters()
        {
            Dictionary<string, List<string>> cables;
            // Cables are printed only when JoinAspect reports success.
            if (FormConverter.JoinAspect(out cables))
            {
                foreach (KeyValuePair<string, List<string>> cable in cables)
                {
                    Console.WriteLine("Cable \"" + cable.Key + "\":");
                    // Aggregate starts from the label and appends each device after a space, so an
                    // empty device list prints the label alone.
                    Console.WriteLine(cable.Value.Aggregate("    Devices:", (text, device) => text + " " + device));
                }
            }
            else
            {
                Console.WriteLine("Failed to read USB Blaster info.");
            }
        }

        private void SetInternalBlacklightBlasters(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            // On redundant systems m or b is required. The FormConverter call is skipped when
            // QuoteSymbol returns false for either card value.
            EditorConverter redundancyItem = this.SelectConnection(operationInfo, !Options.Options.SupportsRedundantDsp);
            bool card0Enabled;
            bool card1Enabled;
            if (redundancyItem != null && operationInfo.QuoteSymbol("card 0 enabled", out card0Enabled) && operationInfo.QuoteSymbol("card 1 enabled", out card1Enabled))
            {
                FormConverter.LoadControl(redundancyItem, card0Enabled, card1Enabled);
            }
        }

        private void SetExternalBlacklightBlasters(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            // Same argument handling as SetInternalBlacklightBlasters, but it calls
            // FormConverter.QuoteOptions for the external cards.
            EditorConverter redundancyItem = this.SelectConnection(operationInfo, !Options.Options.SupportsRedundantDsp);
            bool card0Enabled;
            bool card1Enabled;
            if (redundancyItem != null && operationInfo.QuoteSymbol("card 0 enabled", out card0Enabled) && operationInfo.QuoteSymbol("card 1 enabled", out card1Enabled))
            {
                FormConverter.QuoteOptions(redundancyItem, card0Enabled, card1Enabled);
            }
        }

        private void SetSoundCardBlaster(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            // On redundant systems m or b is required; the call is skipped when QuoteSymbol
            // returns false for enabled.
            EditorConverter redundancyItem = this.SelectConnection(operationInfo, !Options.Options.SupportsRedundantDsp);
            bool enabled;
            if (redundancyItem != null && operationInfo.QuoteSymbol("enabled", out enabled))
            {
                FormConverter.InsertPane(redundancyItem, enabled);
            }
        }

        /// <summary>
        /// Cases: both switches give an error and null. Main alone gives the Main connection.
        /// Backup alone gives Backup, with an error printed if the system has none. Neither gives
        /// the active connection (PublishDockingPane) when useActiveIfUnspecified is true, and
        /// otherwise an error and null.
        /// </summary>
        private EditorConverter SelectConnection(PRIRORA.CmdInterp.IconDesigner operationInfo, bool useActiveIfUnspecified = true)
        {
            EditorConverter redundancyItem = null;
            bool main = operationInfo.LoadControl(_mainSolution.Name);
            bool backup = operationInfo.LoadControl(_backupSolution.Name);
            if (main && backup)
            {
                Console.WriteLine("Invalid parameters: More than one DSP computer specified.");
            }
            else if (main)
            {
                redundancyItem = this._redundancyController.TestMethod(RedundancyRank.Main);
            }
            else if (backup)
            {
                redundancyItem = this._redundancyController.TestMethod(RedundancyRank.Backup);
                if (redundancyItem == null)
                {
                    Console.WriteLine("Invalid DSP specified: System doesn't have Backup DSP connection.");
                }
            }
            else if (useActiveIfUnspecified)
            {
                redundancyItem = this._redundancyController.PublishDockingPane;
            }
            else
            {
                Console.WriteLine("Invalid parameters: A DSP computer must be specified.");
            }

            return redundancyItem;
        }

        /// <summary>
        /// Maps the chosen connection's rank to its manager, so every null case of SelectConnection
        /// also gives null here.
        /// </summary>
        private MenuItemDesigner SelectConnectionManager(PRIRORA.CmdInterp.IconDesigner operationInfo, bool useActiveIfUnspecified = true)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo, useActiveIfUnspecified);
            return redundancyItem != null ? this.GetConnectionManager(redundancyItem.DspRedundancyRank) : null;
        }

        /// <summary>
        /// Adds the DSP test commands.
        /// </summary>
        private void AddTestCommands(PRIRORA.CmdInterp.SymbolScope engineSolution)
        {
            // Each HideMethod returns the scope it was called on, so the chain adds seven commands
            // to TEST. TEST is then nested under AEC.
            var testSolution = new PRIRORA.CmdInterp.SymbolScope("TEST",
                                        "DSP Test");
            testSolution.HideMethod(
                new PRIRORA.CmdInterp.TeltanexScope(
                    "SH",
                    "Show Load",
                    this.ShowLoad,
                    _mainSolution,
                    _backupSolution
                    )
                ).HideMethod(
                    new PRIRORA.CmdInterp.TeltanexScope(
                        "RES",
                        "Reset Load Data",
                        this.ResetLoadData,
                        _mainSolution,
                        _backupSolution
                        )
                    ).HideMethod(
                        new PRIRORA.CmdInterp.TeltanexScope(
                            "CHECK",
                            "Check DSP engine",
                            this.CheckDspEngine,
                            _mainSolution,
                            _backupSolution
                            )
                            ).HideMethod(
                            new PRIRORA.CmdInterp.TeltanexScope(
                                "CHECKLOOP",
                                "Check DSP engine looping forever",
                                 this.CheckDspEngineLoop,
                                _mainSolution,
                                _backupSolution
                                )
                                ).HideMethod(
                                new PRIRORA.CmdInterp.TeltanexScope(
                                    "NETworkstats",
                                    "Show network stats",
                                    this.ShowNetworkStats,
                                    _mainSolution,
                                    _backupSolution
                                    )
                                    ).HideMethod(
                                    new PRIRORA.CmdInterp.TeltanexScope(
                                        "RESETNETworkstats",
                                        "Reset network stats",
                                        this.ResetNetworkStats,
                                        _mainSolution,
                                        _backupSolution
                                        )
                                        ).HideMethod(
                                        new PRIRORA.CmdInterp.TeltanexScope(
                                            "ResendAllMessages",
                                            "Resends all messages to the DSP",
                                            this.ResendAllMessages,
                                            _mainSolution,
                                            _backupSolution
                                            )
                                            );
            engineSolution.HideMethod(testSolution);
        }

        /// <summary>
        /// Resends all settings to the selected DSP
        /// </summary>
        private void ResendAllMessages(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                // Sends only the settings: no handshake, time message or completion message is
                // sent around them, unlike the setup in the connection loop.
                this.SendAllSettings(redundancyItem);
            }
        }

        private void ShowLoad(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                // Reads the load data for the chosen connection from the Tx message controller and
                // passes it to OptionsService.LoadControl.
                LoadData load = this._redundantTxMessageController.InsertPane(redundancyItem);
                OptionsService.LoadControl(load);
            }
        }

        private void ResetLoadData(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                // Works on the same controller and connection as SH.
                this._redundantTxMessageController.UnregisterEditor(redundancyItem);
            }
        }

        private void ShowNetworkStats(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                // Acts on the chosen connection's CloseNetwork object; RESETNETworkstats uses the
                // same object.
                redundancyItem.CloseNetwork.InsertPane();
            }
        }

        private void ResetNetworkStats(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                redundancyItem.CloseNetwork.LoadControl();
            }
        }

        /// <summary>
        /// Prints the test name followed by OK or FAILED.
        /// </summary>
        private void ReportTestResult(bool success, string testName)
        {
            if (success)
            {
                Console.WriteLine(testName + " OK");
            }
            else
            {
                Console.WriteLine(testName + " FAILED");
            }
        }

        /// <summary>
        /// Runs QuoteOptions on each listed pool for the chosen connection and prints one line per
        /// pool. Every check runs, even after a failure.
        /// </summary>
        private void CheckDspEngine(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                this.ReportTestResult(this._functionGenerators.QuoteOptions(redundancyItem), "Function generator");
                this.ReportTestResult(this._functionGeneratorPluses.QuoteOptions(redundancyItem), "Function generator pluses");
                this.ReportTestResult(this._sampleMeters.QuoteOptions(redundancyItem), "Samplemeters");
                this.ReportTestResult(this._adders.QuoteOptions(redundancyItem), "Adders");
                this.ReportTestResult(this._faders.QuoteOptions(redundancyItem), "Faders");
                this.ReportTestResult(this._eqs.QuoteOptions(redundancyItem), "Eqs");
                this.ReportTestResult(this._allPasses.QuoteOptions(redundancyItem), "AllPasses");
                this.ReportTestResult(this._comps.QuoteOptions(redundancyItem), "Comps");
                this.ReportTestResult(this._gates.QuoteOptions(redundancyItem), "Gates");
                this.ReportTestResult(this._longDelays.QuoteOptions(redundancyItem), "Long delays");
                this.ReportTestResult(this._buses.QuoteOptions(redundancyItem), "Buses");
                this.ReportTestResult(this._dynamics1.QuoteOptions(redundancyItem), "Dynamics1");
                this.ReportTestResult(this._dynamics2.QuoteOptions(redundancyItem), "Dynamics2");
                this.ReportTestResult(this._autoFaders.QuoteOptions(redundancyItem), "AutoFaders");
                this.ReportTestResult(this._autoMixMembers.QuoteOptions(redundancyItem), "AutoMixMembers");
                this.ReportTestResult(this._autoMixGroups.QuoteOptions(redundancyItem), "AutoMixGroups");
                this.ReportTestResult(this._monitorSections.QuoteOptions(redundancyItem), "MonitorSections");
                this.ReportTestResult(this._studioMonitors.QuoteOptions(redundancyItem), "StudioMonitors");
                this.ReportTestResult(this._graphics.QuoteOptions(redundancyItem), "Graphics");
                this.ReportTestResult(this._reverbs.QuoteOptions(redundancyItem), "Reverbs");
                this.ReportTestResult(this._deEssers.QuoteOptions(redundancyItem), "DeEssers");
                this.ReportTestResult(this._parametricEqs10.QuoteOptions(redundancyItem), "10-biquad Parametric eqs");
                this.ReportTestResult(this._parametricEqs6.QuoteOptions(redundancyItem), "6-biquad Parametric eqs");
                this.ReportTestResult(this._busComps.QuoteOptions(redundancyItem), "Bus comps");
                this.ReportTestResult(this._shortSimpleDelays.QuoteOptions(redundancyItem), "Short simple delays");
                this.ReportTestResult(this._longSimpleDelays.QuoteOptions(redundancyItem), "Long simple delays");
                this.ReportTestResult(this._sixTapDelays.QuoteOptions(redundancyItem), "6-tap delays");
                this.ReportTestResult(this._fourTapDelays.QuoteOptions(redundancyItem), "4-tap delays");
                this.ReportTestResult(this._twoTapDelays.QuoteOptions(redundancyItem), "2-tap delays");
                this.ReportTestResult(this._fourBandDynamicEqs.QuoteOptions(redundancyItem), "4-Band Dynamic EQs");
                this.ReportTestResult(this._twoBandDynamicEqs.QuoteOptions(redundancyItem), "2-Band Dynamic EQs");
                this.ReportTestResult(this._oneBandDynamicEqs.QuoteOptions(redundancyItem), "1-Band Dynamic EQs");
                this.ReportTestResult(this._vocalChoruses.QuoteOptions(redundancyItem), "Vocal choruses");
                this.ReportTestResult(this._guitarChoruses.QuoteOptions(redundancyItem), "Guitar choruses");
                this.ReportTestResult(this._stereoChoruses.QuoteOptions(redundancyItem), "Stereo choruses");
                this.ReportTestResult(this._bandSplitChoruses.QuoteOptions(redundancyItem), "Band Split choruses");
                this.ReportTestResult(this._classicPhasers.QuoteOptions(redundancyItem), "Classic phasers");
                this.ReportTestResult(this._classicFlangers.QuoteOptions(redundancyItem), "Classic flangers");
                this.ReportTestResult(this._envelopeFlangers.QuoteOptions(redundancyItem), "Envelope flangers");
                this.ReportTestResult(this._bandSplitFlangers.QuoteOptions(redundancyItem), "Band Split flangers");
                this.ReportTestResult(this._listenMicCompressors.QuoteOptions(redundancyItem), "Listen Mic Compressors");
                this.ReportTestResult(this._pitchShifters.QuoteOptions(redundancyItem), "Pitch Shifters");
                this.ReportTestResult(this._vhds.QuoteOptions(redundancyItem), "VHDs");
                this.ReportTestResult(this._transientShapers.QuoteOptions(redundancyItem), "Transient Shapers");
                this.ReportTestResult(this._enhancers.QuoteOptions(redundancyItem), "Enhancers");
                this.ReportTestResult(this._rtas.QuoteOptions(redundancyItem), "RTAs");
                this.ReportTestResult(this._fftAnalysers.QuoteOptions(redundancyItem), "FFT Analysers");
                this.ReportTestResult(this._gatedReverbs.QuoteOptions(redundancyItem), "Gated Reverbs");
                this.ReportTestResult(this._originalHallReverbs.QuoteOptions(redundancyItem), "Original Hall Reverbs");
                this.ReportTestResult(this._recordingRoomHallReverbs.QuoteOptions(redundancyItem), "Recording Room Hall Reverbs");
                this.ReportTestResult(this._stadiumHallReverbs.QuoteOptions(redundancyItem), "Stadium Hall Reverbs");
                this.ReportTestResult(this._cathedralHallReverbs.QuoteOptions(redundancyItem), "Cathedral Hall Reverbs");
                this.ReportTestResult(this._tightHallReverbs.QuoteOptions(redundancyItem), "Tight Hall Reverbs");
                this.ReportTestResult(this._ambientHallReverbs.QuoteOptions(redundancyItem), "Ambient Hall Reverbs");
                this.ReportTestResult(this._plateReverbs.QuoteOptions(redundancyItem), "Plate Reverbs");
                this.ReportTestResult(this._fenledexMeters.QuoteOptions(redundancyItem), "FENLEDEX Meters");
                this.ReportTestResult(this._autoGains.QuoteOptions(redundancyItem), "Auto Gains");
                this.ReportTestResult(this._drawEqs.QuoteOptions(redundancyItem), "Draw EQs");
                this.ReportTestResult(this._multiBandComps.QuoteOptions(redundancyItem), "Multi-Band Comps");
                this.ReportTestResult(this._rackGates.QuoteOptions(redundancyItem), "Rack Gates");
                this.ReportTestResult(this._degenerativeReverbs.QuoteOptions(redundancyItem), "Degenerative reverbs");
                this.ReportTestResult(this._lissajousPhaseScopes.QuoteOptions(redundancyItem), "Lissajous phase scopes");
                this.ReportTestResult(this._jellyfishPhaseScopes.QuoteOptions(redundancyItem), "Jellyfish phase scopes");
                this.ReportTestResult(this._ampCabs.QuoteOptions(redundancyItem), "Amp Cabs");
                this.ReportTestResult(this._bassAmps.QuoteOptions(redundancyItem), "Bass Amps");
                this.ReportTestResult(this._tapeEchos.QuoteOptions(redundancyItem), "Tape Echos");
                this.ReportTestResult(this._mEqs8.QuoteOptions(redundancyItem), "8-biquad M-EQs");
                this.ReportTestResult(this._mEqs16.QuoteOptions(redundancyItem), "16-biquad M-EQs");
                this.ReportTestResult(this._mEqs24.QuoteOptions(redundancyItem), "24-biquad M-EQs");
                this.ReportTestResult(this._pingPongDelays.QuoteOptions(redundancyItem), "Ping Pong Delays");
                this.ReportTestResult(this._stereoMonitorings.QuoteOptions(redundancyItem), "Stereo Monitorings");
                this.ReportTestResult(this._multiFormatMonitorings.QuoteOptions(redundancyItem), "Multi Format Monitorings");
                this.ReportTestResult(this._autoBpms.QuoteOptions(redundancyItem), "Auto BPMs");
                this.ReportTestResult(this._blitsGenerators.QuoteOptions(redundancyItem), "BLITS Generators");
                this.ReportTestResult(this._stereoIdentGenerators.QuoteOptions(redundancyItem), "Stereo Ident Generators");
                this.ReportTestResult(this._upMixers.QuoteOptions(redundancyItem), "Up-Mixers");
                this.ReportTestResult(this._downMixers.QuoteOptions(redundancyItem), "Down-Mixers");
                this.ReportTestResult(this._shortBasicDelays.QuoteOptions(redundancyItem), "Short Basic Delays");
                this.ReportTestResult(this._longBasicDelays.QuoteOptions(redundancyItem), "Long Basic Delays");
                this.ReportTestResult(this._loudnessMeters.QuoteOptions(redundancyItem), "Loudness Meters");
                this.ReportTestResult(this._truePeakMeters.QuoteOptions(redundancyItem), "True Peak Meters");
                this.ReportTestResult(this._summers.QuoteOptions(redundancyItem), "Summers");
            }
        }

        /// <summary>
        /// Prints only on failure and returns the result unchanged, so it can gate the &amp;&amp;
        /// chain in CheckDspEngineLoop.
        /// </summary>
        private bool ReportFailure(bool success, string testName)
        {
            if (!success)
            {
                Console.WriteLine(testName + " FAILED");
            }

            return success;
        }

        private void CheckDspEngineLoop(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            EditorConverter redundancyItem = this.SelectConnection(operationInfo);
            if (redundancyItem != null)
            {
                // The && short-circuit stops calling QuoteOptions after the first failure, and
                // that failure also ends the while loop. Until some check fails, the command does
                // not return.
                bool continueTesting = true;

                while (continueTesting)
                {
                    continueTesting = continueTesting && this.ReportFailure(this._functionGenerators.QuoteOptions(redundancyItem), "Function generator");
                    continueTesting = continueTesting && this.ReportFailure(this._functionGeneratorPluses.QuoteOptions(redundancyItem), "Function generator pluses");
                    continueTesting = continueTesting && this.ReportFailure(this._sampleMeters.QuoteOptions(redundancyItem), "Samplemeters");
                    continueTesting = continueTesting && this.ReportFailure(this._adders.QuoteOptions(redundancyItem), "Adders");
                    continueTesting = continueTesting && this.ReportFailure(this._faders.QuoteOptions(redundancyItem), "Faders");
                    continueTesting = continueTesting && this.ReportFailure(this._eqs.QuoteOptions(redundancyItem), "Eqs");
                    continueTesting = continueTesting && this.ReportFailure(this._allPasses.QuoteOptions(redundancyItem), "AllPasses");
                    continueTesting = continueTesting && this.ReportFailure(this._comps.QuoteOptions(redundancyItem), "Comps");
                    continueTesting = continueTesting && this.ReportFailure(this._gates.QuoteOptions(redundancyItem), "Gates");
                    continueTesting = continueTesting && this.ReportFailure(this._longDelays.QuoteOptions(redundancyItem), "Long delays");
                    continueTesting = continueTesting && this.ReportFailure(this._buses.QuoteOptions(redundancyItem), "Buses");
                    continueTesting = continueTesting && this.ReportFailure(this._dynamics1.QuoteOptions(redundancyItem), "Dynamics1");
                    continueTesting = continueTesting && this.ReportFailure(this._dynamics2.QuoteOptions(redundancyItem), "Dynamics2");
                    continueTesting = continueTesting && this.ReportFailure(this._autoFaders.QuoteOptions(redundancyItem), "AutoFaders");
                    continueTesting = continueTesting && this.ReportFailure(this._autoMixMembers.QuoteOptions(redundancyItem), "AutoMixMembers");
                    continueTesting = continueTesting && this.ReportFailure(this._autoMixGroups.QuoteOptions(redundancyItem), "AutoMixGroups");
                    continueTesting = continueTesting && this.ReportFailure(this._monitorSections.QuoteOptions(redundancyItem), "MonitorSections");
                    continueTesting = continueTesting && this.ReportFailure(this._studioMonitors.QuoteOptions(redundancyItem), "StudioMonitors");
                    continueTesting = continueTesting && this.ReportFailure(this._graphics.QuoteOptions(redundancyItem), "Graphics");
                    continueTesting = continueTesting && this.ReportFailure(this._reverbs.QuoteOptions(redundancyItem), "Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._deEssers.QuoteOptions(redundancyItem), "DeEssers");
                    continueTesting = continueTesting && this.ReportFailure(this._parametricEqs10.QuoteOptions(redundancyItem), "10-biquad Parametric eqs");
                    continueTesting = continueTesting && this.ReportFailure(this._parametricEqs6.QuoteOptions(redundancyItem), "6-biquad Parametric eqs");
                    continueTesting = continueTesting && this.ReportFailure(this._busComps.QuoteOptions(redundancyItem), "Bus comps");
                    continueTesting = continueTesting && this.ReportFailure(this._shortSimpleDelays.QuoteOptions(redundancyItem), "Short simple delays");
                    continueTesting = continueTesting && this.ReportFailure(this._longSimpleDelays.QuoteOptions(redundancyItem), "Long simple delays");
                    continueTesting = continueTesting && this.ReportFailure(this._sixTapDelays.QuoteOptions(redundancyItem), "6-tap delays");
                    continueTesting = continueTesting && this.ReportFailure(this._fourTapDelays.QuoteOptions(redundancyItem), "4-tap delays");
                    continueTesting = continueTesting && this.ReportFailure(this._twoTapDelays.QuoteOptions(redundancyItem), "2-tap delays");
                    continueTesting = continueTesting && this.ReportFailure(this._fourBandDynamicEqs.QuoteOptions(redundancyItem), "4-Band Dynamic EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._twoBandDynamicEqs.QuoteOptions(redundancyItem), "2-Band Dynamic EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._oneBandDynamicEqs.QuoteOptions(redundancyItem), "1-Band Dynamic EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._vocalChoruses.QuoteOptions(redundancyItem), "Vocal choruses");
                    continueTesting = continueTesting && this.ReportFailure(this._guitarChoruses.QuoteOptions(redundancyItem), "Guitar choruses");
                    continueTesting = continueTesting && this.ReportFailure(this._stereoChoruses.QuoteOptions(redundancyItem), "Stereo choruses");
                    continueTesting = continueTesting && this.ReportFailure(this._bandSplitChoruses.QuoteOptions(redundancyItem), "Band Split choruses");
                    continueTesting = continueTesting && this.ReportFailure(this._classicPhasers.QuoteOptions(redundancyItem), "Classic phasers");
                    continueTesting = continueTesting && this.ReportFailure(this._classicFlangers.QuoteOptions(redundancyItem), "Classic flangers");
                    continueTesting = continueTesting && this.ReportFailure(this._envelopeFlangers.QuoteOptions(redundancyItem), "Envelope flangers");
                    continueTesting = continueTesting && this.ReportFailure(this._bandSplitFlangers.QuoteOptions(redundancyItem), "Band Split flangers");
                    continueTesting = continueTesting && this.ReportFailure(this._listenMicCompressors.QuoteOptions(redundancyItem), "Listen Mic Compressors");
                    continueTesting = continueTesting && this.ReportFailure(this._pitchShifters.QuoteOptions(redundancyItem), "Pitch Shifters");
                    continueTesting = continueTesting && this.ReportFailure(this._vhds.QuoteOptions(redundancyItem), "VHDs");
                    continueTesting = continueTesting && this.ReportFailure(this._transientShapers.QuoteOptions(redundancyItem), "Transient Shapers");
                    continueTesting = continueTesting && this.ReportFailure(this._enhancers.QuoteOptions(redundancyItem), "Enhancers");
                    continueTesting = continueTesting && this.ReportFailure(this._rtas.QuoteOptions(redundancyItem), "RTAs");
                    continueTesting = continueTesting && this.ReportFailure(this._fftAnalysers.QuoteOptions(redundancyItem), "FFT Analysers");
                    continueTesting = continueTesting && this.ReportFailure(this._gatedReverbs.QuoteOptions(redundancyItem), "Gated Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._originalHallReverbs.QuoteOptions(redundancyItem), "Original Hall Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._recordingRoomHallReverbs.QuoteOptions(redundancyItem), "Recording Room Hall Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._stadiumHallReverbs.QuoteOptions(redundancyItem), "Stadium Hall Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._cathedralHallReverbs.QuoteOptions(redundancyItem), "Cathedral Hall Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._tightHallReverbs.QuoteOptions(redundancyItem), "Tight Hall Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._ambientHallReverbs.QuoteOptions(redundancyItem), "Ambient Hall Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._plateReverbs.QuoteOptions(redundancyItem), "Plate Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._fenledexMeters.QuoteOptions(redundancyItem), "FENLEDEX Meters");
                    continueTesting = continueTesting && this.ReportFailure(this._autoGains.QuoteOptions(redundancyItem), "Auto Gains");
                    continueTesting = continueTesting && this.ReportFailure(this._drawEqs.QuoteOptions(redundancyItem), "Draw EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._multiBandComps.QuoteOptions(redundancyItem), "Multi-Band Comps");
                    continueTesting = continueTesting && this.ReportFailure(this._rackGates.QuoteOptions(redundancyItem), "Rack Gates");
                    continueTesting = continueTesting && this.ReportFailure(this._degenerativeReverbs.QuoteOptions(redundancyItem), "Degenerative Reverbs");
                    continueTesting = continueTesting && this.ReportFailure(this._lissajousPhaseScopes.QuoteOptions(redundancyItem), "Lissajous phase scopes");
                    continueTesting = continueTesting && this.ReportFailure(this._jellyfishPhaseScopes.QuoteOptions(redundancyItem), "Jellyfish phase scopes");
                    continueTesting = continueTesting && this.ReportFailure(this._ampCabs.QuoteOptions(redundancyItem), "Amp Cabs");
                    continueTesting = continueTesting && this.ReportFailure(this._bassAmps.QuoteOptions(redundancyItem), "Bass Amps");
                    continueTesting = continueTesting && this.ReportFailure(this._tapeEchos.QuoteOptions(redundancyItem), "Tape Echos");
                    continueTesting = continueTesting && this.ReportFailure(this._mEqs8.QuoteOptions(redundancyItem), "8-biquad M-EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._mEqs16.QuoteOptions(redundancyItem), "16-biquad M-EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._mEqs24.QuoteOptions(redundancyItem), "24-biquad M-EQs");
                    continueTesting = continueTesting && this.ReportFailure(this._pingPongDelays.QuoteOptions(redundancyItem), "Ping Pong Delays");
                    continueTesting = continueTesting && this.ReportFailure(this._stereoMonitorings.QuoteOptions(redundancyItem), "Stereo Monitorings");
                    continueTesting = continueTesting && this.ReportFailure(this._multiFormatMonitorings.QuoteOptions(redundancyItem), "Multi Format Monitorings");
                    continueTesting = continueTesting && this.ReportFailure(this._autoBpms.QuoteOptions(redundancyItem), "Auto BPMs");
                    continueTesting = continueTesting && this.ReportFailure(this._blitsGenerators.QuoteOptions(redundancyItem), "BLITS Generators");
                    continueTesting = continueTesting && this.ReportFailure(this._stereoIdentGenerators.QuoteOptions(redundancyItem), "Stereo Ident Generators");
                    continueTesting = continueTesting && this.ReportFailure(this._upMixers.QuoteOptions(redundancyItem), "Up-Mixers");
                    continueTesting = continueTesting && this.ReportFailure(this._downMixers.QuoteOptions(redundancyItem), "Down-Mixers");
                    continueTesting = continueTesting && this.ReportFailure(this._shortBasicDelays.QuoteOptions(redundancyItem), "Short Basic Delays");
                    continueTesting = continueTesting && this.ReportFailure(this._longBasicDelays.QuoteOptions(redundancyItem), "Long Basic Delays");
                    continueTesting = continueTesting && this.ReportFailure(this._loudnessMeters.QuoteOptions(redundancyItem), "Loudness Meters");
                    continueTesting = continueTesting && this.ReportFailure(this._truePeakMeters.QuoteOptions(redundancyItem), "True Peak Meters");
                    continueTesting = continueTesting && this.ReportFailure(this._summers.QuoteOptions(redundancyItem), "Summers");
                } // while continueTesting
            }
        }

        private void AddIoCommands(PRIRORA.CmdInterp.SymbolScope engineSolution)
        {
            // connectorIndex is shared by PROG and SETMADIRED; their handlers read it by the same
            // name.
            var connectorIndex = new PRIRORA.CmdInterp.ComponentCollection("connector index", "Zero-based index of the connector)");
            PRIRORA.CmdInterp.SymbolScope ioSolution = new PRIRORA.CmdInterp.SymbolScope("IO", "DSP IO").HideMethod(new IODevice.Memory.ControlTreeRegistryTree((IODevice.Memory.StoreSettingsRegistryTree)OptionsScope.urlList).NavigateSolution);
            engineSolution.HideMethod(
                ioSolution.HideMethod(
                    new PRIRORA.CmdInterp.TeltanexScope(
                        "PROG",
                        "Program a device on a given connector with the latest",
                        this.ProgramDevice,
                        connectorIndex,
                        new PRIRORA.CmdInterp.ComponentCollection("daisy chain index", "Zero-based index of any daisy chained device"),
                        new PRIRORA.CmdInterp.ComponentCollection(CardIndexParam, "Zero-based index of any specific card"))
                    ).HideMethod(
                        new PRIRORA.CmdInterp.TeltanexScope(
                            "MIDI",
                            "Send a [status][data][data] MIDI message on daisy-chain index of a particular controller",
                            new PRIRORA.CmdInterp.PartitionInfo(this.SendMidiMessage))
                    ).HideMethod(
                        new PRIRORA.CmdInterp.TeltanexScope(
                            "SETCLK",
                            "Set clock select: source input",
                            new PRIRORA.CmdInterp.PartitionInfo(this.SetClockSelect))));
            // SETMADIRED is registered only on redundant-MADI systems, where
            // _madiRedundancyController exists.
            if (Options.Options.SupportsRedundantMadi)
            {
                engineSolution.HideMethod(
                    new PRIRORA.CmdInterp.TeltanexScope(
                        "SETMADIRED",
                        "Set Madi I/O connector redundancy-enabled status",
                        this.SetMadiRedundancy,
                        connectorIndex,
                        new PRIRORA.CmdInterp.ComponentCollection(StateParam, TrueOrFalseHelp)));
            }
        }

        private void ProgramDevice(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            int connector;
            int daisyChainIndex;
            int cardIndex;
            // All three integers must be read; otherwise the handler returns without doing
            // anything.
            if (!operationInfo.DisconnectDialog("connector index", out connector) || !operationInfo.DisconnectDialog("daisy chain index", out daisyChainIndex) || !operationInfo.DisconnectDialog(CardIndexParam, out cardIndex))
            {
                return;
            }

            // The Blacklight controller is built only on Live-family systems, so elsewhere this
            // error is printed instead.
            if (this._blacklightController == null)
            {
                Console.WriteLine("Error: this system has no Blacklight controller.");
                return;
            }

            this._blacklightController.UnregisterEditor.RebuildImage(connector, daisyChainIndex, (MemoryOptions)cardIndex);
        }

        private void SendMidiMessage()
        {
            byte[] midiMessage = new byte[3];
            // Reads five integers in order from the interpreter: connector, daisy-chain index,
            // then the three message bytes. The byte casts keep the low 8 bits, e.g. 300 becomes
            // 44.
            int connector = Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            int daisyChainIndex = Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            midiMessage[0] = (byte)Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            midiMessage[1] = (byte)Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            midiMessage[2] = (byte)Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            // A connector index outside 0 to 31 is reported and nothing is sent.
            if (connector < 0 || connector >= this._midiControllers.Length)
            {
                Console.WriteLine("Error: connector index must be 0 to {0}.", this._midiControllers.Length - 1);
                return;
            }

            this._midiControllers[connector].SendData(midiMessage, daisyChainIndex);
        }

        private void SetMadiRedundancy(PRIRORA.CmdInterp.IconDesigner operationInfo)
        {
            int connector;
            bool enabled;
            // Both the connector index and the state must parse before anything is sent.
            if (!operationInfo.DisconnectDialog("connector index", out connector) || !operationInfo.QuoteSymbol(StateParam, out enabled))
            {
                return;
            }

            // Taken into a local before the null test, which guards systems without redundant
            // MADI.
            Toolbox madiRedundancyController = this._madiRedundancyController;
            if (madiRedundancyController == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SendRedundantMadiCmd is not valid if m_madiPortsRedundancyControl is null");
                return;
            }

            madiRedundancyController.ProcessNetwork.ResolveDockingPane(connector, enabled);
        }

        private void SetClockSelect()
        {
            // Reads three integers in order and passes them to PublishDockingPane, with null for
            // the three remaining parameters.
            int first = Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            int second = Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            int third = Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.IncreaseMemoryAndTestStream();
            this._commandController.PublishDockingPane(first, second, third, null, null, null);
        }
        #endregion Console Commands

        #region RedundantDsp Engine Public Accessors

        /// <summary>
        /// Set the active dsp's redundancy controller. Returns whether all went well.
        /// </summary>
        /// <param name="activeRank"></param>
        public bool SetActiveDSP(RedundancyRank activeRank)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "AudioEngine.RedundancyController requested to set {0} DSP Active.", activeRank);
            // Returns false when no manager exists for the rank, which leaves ActiveDspRank
            // unchanged. It also returns false when ReduceFile fails, in which case the rank is
            // still recorded.
            bool allOk = true;

            MenuItemDesigner dspConnection = this.GetConnectionManager(activeRank);
            if (dspConnection == null)
            {
                allOk = false;
                TraceSource.TraceEvent(TraceEventType.Error, 0, "SetActiveDsp: No Connection manager for {0} DSP.", activeRank);
            }
            else
            {
                this.ActiveDspRank = activeRank;
                if (!this._redundancyController.ReduceFile(activeRank))
                {
                    allOk = false;
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "SetActiveDsp: Failed to activate connection for {0} DSP.", activeRank);
                }

                // mute from inactive DSPs
                foreach (var entry in this._connectionManagerByRedundancyRank)
                {
                    // Every manager is updated, so only the active rank gets true. For example,
                    // activating Backup enables sends on Backup and disables them on Main.
                    this.EnableSends(entry.Value, entry.Key == activeRank);
                }
            }

            return allOk;
        }
        private void EnableSends(MenuItemDesigner connectionManager, bool enableSends)
        {
            // One flag goes to both the manager's DspRedundancyControl and the connection's
            // MeterControl, so the two are always switched together.
            connectionManager.DspRedundancyControl.UnregisterEditor(enableSends);
            connectionManager.Connection.MeterControl.LoadControl(enableSends);
        }
        #endregion

        #region DSP messages
        private static DspContract SelectDspContract(Model model)
        {
            // The same contract choice applies to every pool size. When not connecting to DSPs,
            // MaxNumbersDspContract is used whatever the model.
            if (ProcessUtil.ConnectToDsp)
            {
                return ConsoleDspContracts.GetDspContract(model);
            }
            else
            {
                return ConsoleDspContracts.MaxNumbersDspContract;
            }
        }

        private void OnDspDisconnected(MenuItemDesigner connectionManager)
        {
            // Acts only when no DSP is left connected, so shared receive and Dante state is left
            // alone while another DSP is still up. Each controller is tested for null because it
            // exists only in one family.
            if (!this.IsAnyDspConnected)
            {
                if (this._redundantRxMessageController != null)
                {
                    this._redundantRxMessageController.LoadWindow();
                }

                if (this._redundantDanteController != null)
                {
                    this._redundantDanteController.SplitStore();
                }

                if (this._sendDanteController != null)
                {
                    this._sendDanteController.DisconnectDialog();
                }
            }
        }

        private void SendKeepAlive(EditorConverter connection)
        {
            // Called from the connection threads; it reuses the message built once in the
            // constructor.
            connection.DeleteToolbox(this._keepAliveMessage, false);
        }

        private static void RebootDsp(EditorConverter connection)
        {
            // Static, so MenuItemDesigner can use it after a software update; RebootAllDsps and
            // the REBOOT command use it too.
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sending reboot message to {0} DSP.", connection.DisplayName);
            ConfigQueue rebootMessage = ConfigQueue.UnregisterEditor(23, 128);
            // The only send in this class that passes true as DeleteToolbox's second argument.
            connection.DeleteToolbox(rebootMessage, true);
        }

        private static void SendSettingsComplete(EditorConverter connection)
        {
            // Sent by the connection loop after SendAllSettings and StartMonitoring, ending the
            // settings sequence.
            ConfigQueue completeMessage = ConfigQueue.UnregisterEditor(43, 128);
            connection.DeleteToolbox(completeMessage, false);
        }

        private static void SetDspTime(EditorConverter connection)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "Setting time on {0} DSP.", connection.DisplayName);
            ConfigQueue timeMessage = ConfigQueue.UnregisterEditor(16, 128);
            // Uses local time from DateTime.Now, packed as eight ushorts: year, month, day of week
            // (0 for Sunday), day, hour, minute, second, millisecond.
            DateTime now = DateTime.Now;
            timeMessage.LoadWindow((ushort)now.Year);
            timeMessage.LoadWindow((ushort)now.Month);
            timeMessage.LoadWindow((ushort)now.DayOfWeek);
            timeMessage.LoadWindow((ushort)now.Day);
            timeMessage.LoadWindow((ushort)now.Hour);
            timeMessage.LoadWindow((ushort)now.Minute);
            timeMessage.LoadWindow((ushort)now.Second);
            timeMessage.LoadWindow((ushort)now.Millisecond);
            connection.DeleteToolbox(timeMessage, false);
        }

        private void SendAllSettings(BuilderOptions target)
        {
            // Order: command settings first, then MADI and Blacklight redundancy when present, all
            // 2048 outputs, the sync monitor when present, and finally the processing pools. The
            // target is a BuilderOptions, so ResendAllMessages can pass one connection.
            this._commandController.DetachBuilder(target);
            if (this._madiRedundancyController != null)
            {
                this._madiRedundancyController.ExtractBuilder(target);
            }

            if (this._blacklightRedundancyController != null)
            {
                this._blacklightRedundancyController.ExtractBuilder(target);
            }

            // Every routable output is resent, in index order.
            this._routableOutputs.ForEach(output => output.RebuildImage(target));
            if (this._syncMonitorController != null)
            {
                this._syncMonitorController.QuoteOptions(target);
            }

            this._functionGenerators.LoadControl(target);
            this._functionGeneratorPluses.LoadControl(target);
            this._sampleMeters.LoadControl(target);
            this._adders.LoadControl(target);
            this._faders.LoadControl(target);
            this._eqs.LoadControl(target);
            this._allPasses.LoadControl(target);
            this._comps.LoadControl(target);
            this._gates.LoadControl(target);
            this._longDelays.LoadControl(target);
            this._buses.LoadControl(target);
            this._dynamics1.LoadControl(target);
            this._dynamics2.LoadControl(target);
            this._autoFaders.LoadControl(target);
            this._autoMixMembers.LoadControl(target);
            this._autoMixGroups.LoadControl(target);
            this._monitorSections.LoadControl(target);
            this._studioMonitors.LoadControl(target);
            this._graphics.LoadControl(target);
            this._reverbs.LoadControl(target);
            this._deEssers.LoadControl(target);
            this._parametricEqs10.LoadControl(target);
            this._parametricEqs6.LoadControl(target);
            this._busComps.LoadControl(target);
            this._shortSimpleDelays.LoadControl(target);
            this._longSimpleDelays.LoadControl(target);
            this._sixTapDelays.LoadControl(target);
            this._fourTapDelays.LoadControl(target);
            this._twoTapDelays.LoadControl(target);
            this._fourBandDynamicEqs.LoadControl(target);
            this._twoBandDynamicEqs.LoadControl(target);
            this._oneBandDynamicEqs.LoadControl(target);
            this._vocalChoruses.LoadControl(target);
            this._guitarChoruses.LoadControl(target);
            this._stereoChoruses.LoadControl(target);
            this._bandSplitChoruses.LoadControl(target);
            this._phasers.LoadControl(target);
            this._classicPhasers.LoadControl(target);
            this._classicFlangers.LoadControl(target);
            this._envelopeFlangers.LoadControl(target);
            this._bandSplitFlangers.LoadControl(target);
            this._flangers.LoadControl(target);
            this._listenMicCompressors.LoadControl(target);
            this._pitchShifters.LoadControl(target);
            this._vhds.LoadControl(target);
            this._transientShapers.LoadControl(target);
            this._enhancers.LoadControl(target);
            this._rtas.LoadControl(target);
            this._fftAnalysers.LoadControl(target);
            this._gatedReverbs.LoadControl(target);
            this._originalHallReverbs.LoadControl(target);
            this._recordingRoomHallReverbs.LoadControl(target);
            this._stadiumHallReverbs.LoadControl(target);
            this._cathedralHallReverbs.LoadControl(target);
            this._tightHallReverbs.LoadControl(target);
            this._ambientHallReverbs.LoadControl(target);
            this._plateReverbs.LoadControl(target);
            this._fenledexMeters.LoadControl(target);
            this._autoGains.LoadControl(target);
            this._drawEqs.LoadControl(target);
            this._multiBandComps.LoadControl(target);
            this._rackGates.LoadControl(target);
            this._degenerativeReverbs.LoadControl(target);
            this._lissajousPhaseScopes.LoadControl(target);
            this._jellyfishPhaseScopes.LoadControl(target);
            this._ampCabs.LoadControl(target);
            this._bassAmps.LoadControl(target);
            this._tapeEchos.LoadControl(target);
            this._mEqs8.LoadControl(target);
            this._mEqs16.LoadControl(target);
            this._mEqs24.LoadControl(target);
            this._pingPongDelays.LoadControl(target);
            this._stereoMonitorings.LoadControl(target);
            this._multiFormatMonitorings.LoadControl(target);
            this._autoBpms.LoadControl(target);
            this._blitsGenerators.LoadControl(target);
            this._stereoIdentGenerators.LoadControl(target);
            this._upMixers.LoadControl(target);
            this._downMixers.LoadControl(target);
            this._shortBasicDelays.LoadControl(target);
            this._longBasicDelays.LoadControl(target);
            this._loudnessMeters.LoadControl(target);
            this._truePeakMeters.LoadControl(target);
            this._summers.LoadControl(target);
        }
        #endregion

        #region IP addresses
        private Dictionary<NetworkRank, string> MakeRedundantIpAddrs(string primaryAddress, string secondaryAddress)
        {
            // A new dictionary on each call, so no two ranks share one mutable table.
            return new Dictionary<NetworkRank, string>
            {
                { NetworkRank.Primary, primaryAddress },
                { NetworkRank.Secondary, secondaryAddress }
            };
        }

        private static string GetIpAddressFilePath()
        {
            // The file name is joined to the folder from PaneTokenStubLoader.SelectActivity with a
            // backslash.
            string folder = Utils.PaneTokenStubLoader.SelectActivity;
            return folder + "\\AudioEngineAddress.xml";
        }

        private void SaveIpAddresses()
        {
            string path = GroupToken.GetIpAddressFilePath();
            try
            {
                // The memento always stamps the current version, so a saved file keeps the
                // secondary addresses. Any exception is traced and not rethrown, so a failed save
                // leaves the file older than the table in memory.
                IpAddressFileMemento memento = new IpAddressFileMemento(this._additionalIpAddrStrings);
                TextWriter writer = new StreamWriter(path);
                new XmlSerializer(typeof(IpAddressFileMemento)).Serialize(writer, memento);
                writer.Close();
            }
            catch (Exception exc)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to save IP addresses: {0}", exc.Message);
            }
        }

        private void LoadIpAddresses()
        {
            string path = GroupToken.GetIpAddressFilePath();
            if (File.Exists(path))
            {
                // The reader prohibits DTD processing and has no XmlResolver. It is closed in the
                // finally block whether or not deserialization succeeds.
                XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                IpAddressFileMemento memento = null;
                try
                {
                    memento = (IpAddressFileMemento)new XmlSerializer(typeof(IpAddressFileMemento)).Deserialize(reader);
                }
                catch (Exception exc)
                {
                    // A malformed file is traced and leaves the values from the constructor in
                    // place; the file is not rewritten in this case.
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to load IP addresses: {0}", exc.Message);
                }
                finally
                {
                    reader.Close();
                }
                if (memento != null)
                {
                    foreach (KeyValuePair<RedundancyRank, Dictionary<NetworkRank, string>> entry in memento.ToAddressDictionary())
                    {
                        // Indexer assignment replaces the existing rank entry, which the
                        // constructor always created for Main and Backup.
                        this._additionalIpAddrStrings[entry.Key] = entry.Value;
                    }
                }
            }
            else
            {
                // With no file present, the current values are written, so the next start finds a
                // file.
                this.SaveIpAddresses();
            }
        }

        public void SetIpAddress(RedundancyRank rank, string primaryAddress = null, string secondaryAddress = null)
        {
            // null means leave unchanged, while an empty string clears a slot. For example,
            // SetIpAddress(Main, null, "") clears only Main's secondary.
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                TraceEventType.Information,
                0,
                "AudioEngine setting IP address for {0} DSP;{1}{2}",
                rank,
                primaryAddress != null ? " Primary=\"" + primaryAddress + "\"" : string.Empty,
                secondaryAddress != null ? " Secondary=\"" + secondaryAddress + "\"" : string.Empty);

            Dictionary<NetworkRank, string> addresses;
            if (!this._additionalIpAddrStrings.TryGetValue(rank, out addresses))
            {
                // A rank absent from the table is first added with two empty strings, so both keys
                // exist for the lookups below.
                addresses = this.MakeRedundantIpAddrs(string.Empty, string.Empty);
                this._additionalIpAddrStrings.Add(rank, addresses);
            }

            if (primaryAddress != null)
            {
                addresses[NetworkRank.Primary] = primaryAddress;
            }

            if (secondaryAddress != null)
            {
                addresses[NetworkRank.Secondary] = secondaryAddress;
            }

            // Saved before the checks below. Those checks only trace, so a duplicate address is
            // still stored and used.
            this.SaveIpAddresses();

            // After the save, both slots are compared. Two empty slots are equal too, so clearing
            // both also traces this error.
            if (addresses[NetworkRank.Primary].Equals(addresses[NetworkRank.Secondary]))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Primary and Secondary {0} DSP IP address both set to \"{1}\".", rank, addresses[NetworkRank.Primary]);
            }

            // Any rank other than Main is compared with Main, and Main is compared with Backup.
            RedundancyRank otherRank = rank == RedundancyRank.Main ? RedundancyRank.Backup : RedundancyRank.Main;
            string otherPrimaryAddress;
            string otherSecondaryAddress;
            this.GetIpAddresses(otherRank, out otherPrimaryAddress, out otherSecondaryAddress);
            // Only an address given in this call and non-empty is checked, against both addresses
            // of the other rank.
            if (!string.IsNullOrEmpty(primaryAddress))
            {
                if (primaryAddress == otherPrimaryAddress || primaryAddress == otherSecondaryAddress)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "New Primary {0} DSP IP address {1} matches a {2} IP address ({3} {4}).", rank, primaryAddress, otherRank, otherPrimaryAddress, otherSecondaryAddress);
                }
            }

            if (!string.IsNullOrEmpty(secondaryAddress))
            {
                if (secondaryAddress == otherPrimaryAddress || secondaryAddress == otherSecondaryAddress)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "New Secondary {0} DSP IP address {1} matches a {2} IP address ({3} {4}).", rank, secondaryAddress, otherRank, otherPrimaryAddress, otherSecondaryAddress);
                }
            }

            // The reset drops the link and zeroes the attempt count, so the connection thread
            // connects to the new addresses on its next pass. Ranks without a manager only get the
            // save.
            MenuItemDesigner connectionManager = this.GetConnectionManager(rank);
            if (connectionManager != null)
            {
                connectionManager.ResetConnection();
            }

            // Raised after the save and the reset, once for each call.
            this.OnChanged();
        }
        #endregion
    }
}
