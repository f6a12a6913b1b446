/*
 * Creates and holds every DSP control object for one engine connection, registers console commands
 * that inspect and drive those objects, and runs a background loop that keeps the engine
 * connected. RebuildBitmap creates the single instance. Its constructor restores a saved IP
 * address, builds the collaborators around one shared XmlFileFactory, sizes each processing block
 * from a DSP contract, and registers the commands last. ClonePage then starts the loop. Each time
 * the link is down, the loop connects to the current address, handshakes, checks the reported
 * hardware variant against the console model, and either triggers an update and reboot or sends
 * all coefficients; it pings on every pass while connected. The hardware variant is published
 * through an ActivatorResolver and read back by LoadLine, and the IP address is persisted as an
 * XML file beside the executable.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.BulkIO;
using PRIRORA.AssignerLib;
using DspIO;
#endregion Using Directives

namespace AudioEngine
{
    /// <summary>
    /// Only one instance is meant to exist per process: RebuildBitmap throws on a second call and
    /// IncreaseDockingPane hands out the stored one. Nearly every collaborator receives mb in its
    /// constructor, so they all share the same connection object, and its ToggleDevice state
    /// decides what the loop does on each pass.
    /// </summary>
    public class ControlSettings : CommandResolver, FileList
    {
        #region Constants
        /// <summary>
        /// Length of categoryInstance, which starts at connectDefault (0), so that range yields 0
        /// to 11.
        /// </summary>
        internal const int columnSource = 12;

        private const int connectDefault = 0;

        /// <summary>
        /// Start of previousColor; with getHigh (2) as its count, previousColor yields 12 and 13.
        /// </summary>
        private const int FontCache = 12;

        /// <summary>
        /// Size of darkCommand and peakClic and the bound of the loop that fills them; also passed
        /// to NetworkTree. Together, categoryInstance (0-11), previousColor (12-13), JoinImage
        /// (14), ExitPage (15) and parentLine (16-31) cover 0 to 31 exactly once, which is this
        /// count.
        /// </summary>
        private const int closeColumn = 32;

        /// <summary>
        /// Passed as the second argument to both NetworkFactory and NetworkTree, so those two
        /// objects are sized from the same value.
        /// </summary>
        private const int manageCreate = 48;

        public const int syncObjectDisposed = 64;

        /// <summary>
        /// Number of entries created in canList and rxList. CloneAction and SearchConfig bound
        /// their ranges by these list counts, so start plus count may reach 2048 but not pass it.
        /// </summary>
        private const int getSource = 2048;

        private const int getHigh = 2;

        /// <summary>
        /// The only value yielded by JoinImage.
        /// </summary>
        private const int HighCache = 14;

        /// <summary>
        /// The only value yielded by ExitPage.
        /// </summary>
        private const int DockingPane = 15;

        /// <summary>
        /// Start of parentLine; with componentSuite (16) as its count, parentLine yields 16 to 31.
        /// </summary>
        private const int getCapacity = 16;

        private const int componentSuite = 16;

        /// <summary>
        /// Argument name for the card index of the PROG command; ProgramDevice looks the value up
        /// by this same constant, so the declaration and the lookup stay in step.
        /// </summary>
        private const string columnLength = "card index";

        /// <summary>
        /// Argument name of the SETRED flag, shared by its declaration in SearchTotal and the
        /// SaveStub lookup in SetRedundancy.
        /// </summary>
        private const string getColumn = "state";

        /// <summary>
        /// Help text shown for the SETRED state argument.
        /// </summary>
        private const string hasMenu = "True or false";
        #endregion Constants

        #region Variables
        /// <summary>
        /// Starts as defaultIpAddress, is replaced by the saved file when one exists, and is
        /// changed by SETIP. The loop reads it only when it tries to connect, so a change takes
        /// effect on the next connection attempt.
        /// </summary>
        private string ipAddress;
        /// <summary>
        /// Shared connection object. In this file ToggleDevice is read as the connected flag,
        /// ExtractTextFile is called to connect, SelectIcon is called wherever the traces report a
        /// disconnect, and QuoteDeployment and ExtractToolbar send messages.
        /// </summary>
        private readonly XmlFileFactory mb;
        /// <summary>
        /// Message built once in the constructor and sent unchanged by SendPath on every pass while
        /// connected.
        /// </summary>
        private readonly PageProvider mbStubModel;
        private readonly DirectoryScope spStubModel;
        /// <summary>
        /// Supplies the handshake payload, holds the engine version (set by SortVector, read by
        /// ReplaceToolbar), decides through QuoteStub whether an update is needed, and saves the
        /// monitor image for SAVEMON.
        /// </summary>
        private readonly IconSite dspStubModel;
        /// <summary>
        /// Receives the serial numbers from the handshake, provides the firmware version and
        /// hardware revision shown by STATUS, and runs the UPSOUND firmware update.
        /// </summary>
        private readonly OutlineCollection calStubModel;
        private readonly ProjectType bitmapStubModel;
        private readonly DeviceResolver txStubModel;
        private readonly DeploymentSettings rxStubModel;
        private readonly PRIRORA.BulkIO.LockStatus darkClic;
        private readonly NetworkTree darkList;
        private readonly StreamSerializer darkFile;
        /// <summary>
        /// Holds the test key string from the last handshake and is exposed as ShowResource; it is
        /// null until the first successful handshake.
        /// </summary>
        private string serialNumber;
        /// <summary>
        /// Backing store for LoadLine. HideDockingPane has a parameter and DispatchSvc has a local
        /// with the same name, and each hides this field inside its method.
        /// </summary>
        private readonly ActivatorResolver hardwareVariant;
        /// <summary>
        /// One entry per index 0 to 31, filled in the constructor and shared with ImageContext;
        /// ExitSelection reads from it.
        /// </summary>
        private readonly ActivatorDictionary[] darkCommand = new ActivatorDictionary[closeColumn];
        private readonly ImageContext active;
        /// <summary>
        /// One entry per index 0 to 31, shared with ProjectOptions; SendMidi and OrderDomain index
        /// into it.
        /// </summary>
        private readonly SymbolEventArgs[] peakClic = new SymbolEventArgs[closeColumn];
        private readonly ProjectOptions peakList;
        /// <summary>
        /// Holds 2048 inputs, each built with its own list position, so CloneAction can copy a
        /// slice by index.
        /// </summary>
        private readonly List<VectorOptions> canList = new List<VectorOptions>();
        private readonly RegistryStream canFile;
        /// <summary>
        /// Holds 2048 outputs; the loop calls SortVector on every entry while sending coefficients.
        /// </summary>
        private readonly List<SolutionAttribute> rxList = new List<SolutionAttribute>();
        private readonly ServerType rxConfig;
        private readonly StubEditor hello;
        /// <summary>
        /// This field and the CommandEventArgs fields after it are each one block of processors.
        /// The constructor sets each block's size from the DSP contract, the TEST commands check
        /// blocks through UncheckAction, and the loop sends every block with SortPlugin after each
        /// successful connection.
        /// </summary>
        private readonly CommandEventArgs<SymbolService> lowState;
        private readonly CommandEventArgs<NetworkType> redPan;
        private readonly CommandEventArgs<OptionsEventArgs> tipGain;
        private readonly CommandEventArgs<StoreSite> dataInstance;
        private readonly CommandEventArgs<EditorInvoker> serverProject;
        private readonly CommandEventArgs<FormSerializer> dataPosition;
        private readonly CommandEventArgs<ActivatorSettings> filterEqual;
        private readonly CommandEventArgs<AspectProvider> colorState;
        private readonly CommandEventArgs<BookmarkSerializer> deviceGain;
        private readonly CommandEventArgs<PaneContext> UrlSequence;
        private readonly CommandEventArgs<StubList> proxyCancel;
        private readonly CommandEventArgs<AspectStack> colorEqual;
        private readonly CommandEventArgs<MenuEventArgs> treeKeywords;
        private readonly CommandEventArgs<DirectorySet> PathForm;
        private readonly CommandEventArgs<LineList> proxyID;
        private readonly CommandEventArgs<ImageInvoker> userDataSwitch;
        private readonly CommandEventArgs<NetworkResolver> concealLength;
        private readonly CommandEventArgs<ContextSet> tagID;
        private readonly CommandEventArgs<StreamLayout> columnIndex;
        private readonly CommandEventArgs<OptionsStream> controlKeywords;
        private readonly CommandEventArgs<TreeNodeTable> optionsStub;
        private readonly CommandEventArgs<FileDictionary> URLIndex;
        private readonly CommandEventArgs<BitmapSettings> idInstance;
        private readonly CommandEventArgs<PackageAttribute> positionIndex;
        private readonly CommandEventArgs<TreeNodeSite> timerWindow;
        private readonly CommandEventArgs<DatabaseList> nameMenu;
        private readonly CommandEventArgs<BitmapContext> clipTemplate;
        private readonly CommandEventArgs<AspectSettings> clipLocation;
        private readonly CommandEventArgs<PluginManager> sessionMask;
        private readonly CommandEventArgs<AddinCollection> closeDialog;
        private readonly CommandEventArgs<DriveConverter> lastStack;
        private readonly CommandEventArgs<FlangerEnvelopeProcess> activeProject;
        private readonly CommandEventArgs<OutlineFactory> userDataClient;
        private readonly CommandEventArgs<MenuItemStream> portionPath;
        private readonly CommandEventArgs<BookmarkManager> historyAction;
        private readonly CommandEventArgs<ProjectStack> columnUrl;
        private readonly CommandEventArgs<PaneStream> queueVariable;
        private readonly CommandEventArgs<SolutionQueue> contractLog;
        private readonly CommandEventArgs<DialogHelper> tipVariable;
        private readonly CommandEventArgs<FormStack> popupSwitch;
        private readonly CommandEventArgs<QueueSite> bufferFilter;
        private readonly CommandEventArgs<PluginStack> containerColor;
        private readonly CommandEventArgs<PartitionDictionary> deviceState;
        private readonly CommandEventArgs<QueueQueue> citationInstance;
        private readonly CommandEventArgs<DatabaseLayout> tagTable;
        private readonly CommandEventArgs<StoreSet> closeWindow;
        private readonly CommandEventArgs<AssistantFactory> warningState;
        private readonly CommandEventArgs<ControlQueue> writeOn;
        private readonly CommandEventArgs<PackageSet> regionPlugin;
        private readonly CommandEventArgs<ControlConverter> regionGain;
        private readonly CommandEventArgs<EditorContext> regionIndex;
        private readonly CommandEventArgs<WindowConverter> guideOutline;
        private readonly CommandEventArgs<DeviceInfo> tipMask;
        private readonly CommandEventArgs<ActivatorCollection> regionTimer;
        private readonly CommandEventArgs<OptionsContext> titlePath;
        private readonly CommandEventArgs<Condition> tooltipInstance;
        private readonly CommandEventArgs<GroupCollection> writeUrl;
        private readonly CommandEventArgs<ControlContext> requestOn;
        private readonly CommandEventArgs<GroupList> bookmarkCount;
        private readonly CommandEventArgs<StoreList> groupTable;
        private readonly CommandEventArgs<TextFileOptions> registerSymbol;
        private readonly CommandEventArgs<TextFileFactory> registerTimer;
        private readonly CommandEventArgs<ToolboxSerializer> darkWait;
        private readonly CommandEventArgs<ClientDictionary> controlSwitch;
        private readonly CommandEventArgs<StreamService> listenState;
        private readonly CommandEventArgs<DomainSerializer> sendContract;
        private readonly AddinOptions passwordInstance;
        /// <summary>
        /// The initializer is always overwritten by the constructor. ClonePage starts the loop only
        /// when this flag and ProcessUtil.ConnectToDsp are both true.
        /// </summary>
        private readonly bool closeMask = false;
        /// <summary>
        /// Single instance created by RebuildBitmap; a non-null value makes later calls to
        /// RebuildBitmap throw.
        /// </summary>
        private static ControlSettings hideState;
        #endregion Variables

        #region Trace variables
        /// <summary>
        /// Trace source shared by all instances and threads, used for handshake, coefficient and
        /// exception messages.
        /// </summary>
        private static readonly SeverityTraceSource closeCursor = new SeverityTraceSource("AudioEngine", true);
        #endregion Trace variables

        #region Construction
        /// <summary>
        /// The constructor runs AddDrivePanel first, so a saved address replaces defaultIpAddress
        /// before anything uses it. It calls AddController last because the command handlers
        /// registered there use fields assigned in between. The model only sizes the blocks when
        /// ProcessUtil.ConnectToDsp is true; otherwise the maximum contract is used.
        /// </summary>
        public ControlSettings(bool connectToDsp, string defaultIpAddress, PRIRORA.NetworkTypes.Model model)
        {
            closeMask = connectToDsp;
            ipAddress = defaultIpAddress;
            // AddDrivePanel has no try block, so an unreadable or malformed address file makes
            // this constructor throw.
            AddDrivePanel();

            mb = new XmlFileFactory();
            // Built once with code 12 and an 8192 size, then reused for every ping, so its content
            // is fixed after construction.
            mbStubModel = PageProvider.ReplaceDeployment(12, 8192);
            mbStubModel.CloseEmulator();
            mbStubModel.DeleteToolbox = true;

            spStubModel = new DirectoryScope(mb);
            dspStubModel = new IconSite(mb);
            calStubModel = new OutlineCollection();
            bitmapStubModel = new ProjectType(mb);
            txStubModel = new DeviceResolver(mb);
            rxStubModel = new DeploymentSettings(mb);
            // Created as a NetworkFactory but stored as a LockStatus and handed out through
            // SortActivity.
            darkClic = new NetworkFactory(mb, manageCreate);
            darkList = new NetworkTree(mb, closeColumn, manageCreate);
            darkFile = new StreamSerializer(mb);
            hardwareVariant = new ActivatorResolver();

            // Creates getSource (2048) inputs and outputs, passing each its loop index, so entry i
            // in either list was built with index i.
            for(int i = 0; i < getSource; i++)
            {
                canList.Add(new VectorOptions(i));
                rxList.Add(new SolutionAttribute(mb, i));
            }

            // Fills both 32-entry arrays before ImageContext and ProjectOptions receive them
            // below, so this loop has to run first.
            for(int i = 0; i < closeColumn; i++)
            {
                darkCommand[i] = new ActivatorDictionary(mb, i);
                peakClic[i] = new SymbolEventArgs(mb, i);
            }

            active = new ImageContext(mb, darkCommand);
            peakList = new ProjectOptions(mb, peakClic);
            canFile = new RegistryStream(mb);
            // rxConfig is given rxStubModel, so rxStubModel must already be assigned.
            rxConfig = new ServerType(mb, rxStubModel);
            hello = new StubEditor(mb);
            passwordInstance = new AddinOptions(mb);

            // Fetched once; the counts below are fixed for the life of this instance even if the
            // model changes later.
            PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspContract dspContract = GetDspLimit(model);

            // The first nine blocks are sized from the contract's fixed-processing counts, and
            // every block after them from its provided-effects count for one rack type.
            lowState = new CommandEventArgs<SymbolService>(mb, dspContract.FixedProcessing.NumSampleMeters);
            redPan = new CommandEventArgs<NetworkType>(mb, dspContract.FixedProcessing.NumAdders);
            tipGain = new CommandEventArgs<OptionsEventArgs>(mb, dspContract.FixedProcessing.NumFaders);
            dataInstance = new CommandEventArgs<StoreSite>(mb, dspContract.FixedProcessing.NumEQs);
            serverProject = new CommandEventArgs<EditorInvoker>(mb, dspContract.FixedProcessing.NumAllPasses);
            dataPosition = new CommandEventArgs<FormSerializer>(mb, dspContract.FixedProcessing.NumComps);
            filterEqual = new CommandEventArgs<ActivatorSettings>(mb, dspContract.FixedProcessing.NumGates);
            colorState = new CommandEventArgs<AspectProvider>(mb, dspContract.FixedProcessing.NumLongDelays);
            deviceGain = new CommandEventArgs<BookmarkSerializer>(mb, dspContract.FixedProcessing.NumBuses);
            UrlSequence = new CommandEventArgs<PaneContext>(mb, dspContract.GetNumProvidedFx(EffectsRackType.FunctionGenerator));
            proxyCancel = new CommandEventArgs<StubList>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Graphic));
            colorEqual = new CommandEventArgs<AspectStack>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Reverb));
            treeKeywords = new CommandEventArgs<MenuEventArgs>(mb, dspContract.GetNumProvidedFx(EffectsRackType.DeEsser));
            PathForm = new CommandEventArgs<DirectorySet>(mb, dspContract.GetNumProvidedFx(EffectsRackType.ParametricEq10));
            proxyID = new CommandEventArgs<LineList>(mb, dspContract.GetNumProvidedFx(EffectsRackType.ParametricEq6));
            userDataSwitch = new CommandEventArgs<ImageInvoker>(mb, dspContract.GetNumProvidedFx(EffectsRackType.BusComp));
            concealLength = new CommandEventArgs<NetworkResolver>(mb, dspContract.GetNumProvidedFx(EffectsRackType.ShortSimpleDelay));
            tagID = new CommandEventArgs<ContextSet>(mb, dspContract.GetNumProvidedFx(EffectsRackType.LongSimpleDelay));
            columnIndex = new CommandEventArgs<StreamLayout>(mb, dspContract.GetNumProvidedFx(EffectsRackType.SixTapDelay));
            controlKeywords = new CommandEventArgs<OptionsStream>(mb, dspContract.GetNumProvidedFx(EffectsRackType.FourTapDelay));
            optionsStub = new CommandEventArgs<TreeNodeTable>(mb, dspContract.GetNumProvidedFx(EffectsRackType.TwoTapDelay));
            URLIndex = new CommandEventArgs<FileDictionary>(mb, dspContract.GetNumProvidedFx(EffectsRackType.FourBandDynamicEq));
            idInstance = new CommandEventArgs<BitmapSettings>(mb, dspContract.GetNumProvidedFx(EffectsRackType.TwoBandDynamicEq));
            positionIndex = new CommandEventArgs<PackageAttribute>(mb, dspContract.GetNumProvidedFx(EffectsRackType.OneBandDynamicEq));
            timerWindow = new CommandEventArgs<TreeNodeSite>(mb, dspContract.GetNumProvidedFx(EffectsRackType.VocalChorus));
            nameMenu = new CommandEventArgs<DatabaseList>(mb, dspContract.GetNumProvidedFx(EffectsRackType.GuitarChorus));
            clipTemplate = new CommandEventArgs<BitmapContext>(mb, dspContract.GetNumProvidedFx(EffectsRackType.StereoChorus));
            clipLocation = new CommandEventArgs<AspectSettings>(mb, dspContract.GetNumProvidedFx(EffectsRackType.BandSplitChorus));
            sessionMask = new CommandEventArgs<PluginManager>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Phaser));
            closeDialog = new CommandEventArgs<AddinCollection>(mb, dspContract.GetNumProvidedFx(EffectsRackType.ClassicPhaser));
            lastStack = new CommandEventArgs<DriveConverter>(mb, dspContract.GetNumProvidedFx(EffectsRackType.ClassicFlanger));
            activeProject = new CommandEventArgs<FlangerEnvelopeProcess>(mb, dspContract.GetNumProvidedFx(EffectsRackType.EnvelopeFlanger));
            userDataClient = new CommandEventArgs<OutlineFactory>(mb, dspContract.GetNumProvidedFx(EffectsRackType.BandSplitFlanger));
            portionPath = new CommandEventArgs<MenuItemStream>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Flanger));
            historyAction = new CommandEventArgs<BookmarkManager>(mb, dspContract.GetNumProvidedFx(EffectsRackType.ListenMicCompressor));
            columnUrl = new CommandEventArgs<ProjectStack>(mb, dspContract.GetNumProvidedFx(EffectsRackType.PitchShifter));
            queueVariable = new CommandEventArgs<PaneStream>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Vhd));
            contractLog = new CommandEventArgs<SolutionQueue>(mb, dspContract.GetNumProvidedFx(EffectsRackType.TransientShaper));
            tipVariable = new CommandEventArgs<DialogHelper>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Enhancer));
            popupSwitch = new CommandEventArgs<FormStack>(mb, dspContract.GetNumProvidedFx(EffectsRackType.Rta));
            bufferFilter = new CommandEventArgs<QueueSite>(mb, dspContract.GetNumProvidedFx(EffectsRackType.FftAnalyser));
            containerColor = new CommandEventArgs<PluginStack>(mb, dspContract.GetNumProvidedFx(EffectsRackType.GatedReverb));
            deviceState = new CommandEventArgs<PartitionDictionary>(mb, dspContract.GetNumProvidedFx(EffectsRackType.OriginalHallReverb));
            citationInstance = new CommandEventArgs<QueueQueue>(mb, dspContract.GetNumProvidedFx(EffectsRackType.RecordingRoomHallReverb));
            tagTable = new CommandEventArgs<DatabaseLayout>(mb, dspContract.GetNumProvidedFx(EffectsRackType.StadiumHallReverb));
            closeWindow = new CommandEventArgs<StoreSet>(mb, dspContract.GetNumProvidedFx(EffectsRackType.CathedralHallReverb));
            warningState = new CommandEventArgs<AssistantFactory>(mb, dspContract.GetNumProvidedFx(EffectsRackType.TightHallReverb));
            writeOn = new CommandEventArgs<ControlQueue>(mb, dspContract.GetNumProvidedFx(EffectsRackType.AmbientHallReverb));
            regionPlugin = new CommandEventArgs<PackageSet>(mb, dspContract.GetNumProvidedFx(EffectsRackType.PlateReverb));
            regionGain = new CommandEventArgs<ControlConverter>(mb, dspContract.GetNumProvidedFx(EffectsRackType.FenledexMeter));
            // One block covers all three auto gain rack types, so its size is their sum: for
            // example, 2 mono, 1 stereo and 0 multi-format give 3.
            regionIndex = new CommandEventArgs<EditorContext>(mb,
                dspContract.GetNumProvidedFx(EffectsRackType.AutoGainMono) +
                dspContract.GetNumProvidedFx(EffectsRackType.AutoGainStereo) +
                dspContract.GetNumProvidedFx(EffectsRackType.AutoGainMultiFormat));
            guideOutline = new CommandEventArgs<WindowConverter>(mb, dspContract.GetNumProvidedFx(EffectsRackType.DrawEq));
            tipMask = new CommandEventArgs<DeviceInfo>(mb, dspContract.GetNumProvidedFx(EffectsRackType.MultiBandComp));
            regionTimer = new CommandEventArgs<ActivatorCollection>(mb, dspContract.GetNumProvidedFx(EffectsRackType.RackGate));
            titlePath = new CommandEventArgs<OptionsContext>(mb, dspContract.GetNumProvidedFx(EffectsRackType.DegenerativeReverb));
            tooltipInstance = new CommandEventArgs<Condition>(mb, dspContract.GetNumProvidedFx(EffectsRackType.LissajousPhaseScope));
            writeUrl = new CommandEventArgs<GroupCollection>(mb, dspContract.GetNumProvidedFx(EffectsRackType.JellyfishPhaseScope));
            requestOn = new CommandEventArgs<ControlContext>(mb, dspContract.GetNumProvidedFx(EffectsRackType.AmpCab));
            bookmarkCount = new CommandEventArgs<GroupList>(mb, dspContract.GetNumProvidedFx(EffectsRackType.BassAmp));
            groupTable = new CommandEventArgs<StoreList>(mb, dspContract.GetNumProvidedFx(EffectsRackType.TapeEcho));
            registerSymbol = new CommandEventArgs<TextFileOptions>(mb, dspContract.GetNumProvidedFx(EffectsRackType.MEq8));
            registerTimer = new CommandEventArgs<TextFileFactory>(mb, dspContract.GetNumProvidedFx(EffectsRackType.MEq16));
            darkWait = new CommandEventArgs<ToolboxSerializer>(mb, dspContract.GetNumProvidedFx(EffectsRackType.MEq24));
            controlSwitch = new CommandEventArgs<ClientDictionary>(mb, dspContract.GetNumProvidedFx(EffectsRackType.PingPongDelay));
            listenState = new CommandEventArgs<StreamService>(mb, dspContract.GetNumProvidedFx(EffectsRackType.StereoMonitoring));
            sendContract = new CommandEventArgs<DomainSerializer>(mb, dspContract.GetNumProvidedFx(EffectsRackType.MultiFormatMonitoring));

            // Runs after every field is assigned, because the registered handlers read them.
            AddController();
        }
        #endregion Construction

        #region Setup Command Line

        /// <summary>
        /// Yields 0 to 11.
        /// </summary>
        public static readonly IEnumerable<int> categoryInstance =
            Enumerable.Range(connectDefault, columnSource);

        /// <summary>
        /// Yields 12 and 13.
        /// </summary>
        public static readonly IEnumerable<int> previousColor =
            Enumerable.Range(FontCache, getHigh);

        /// <summary>
        /// Yields 16 to 31.
        /// </summary>
        public static readonly IEnumerable<int> parentLine =
            Enumerable.Range(getCapacity, componentSuite);

        /// <summary>
        /// Adds the top-level commands to the AEC group, each bound to a handler method of this
        /// instance. The three SET...BLAST commands declare named arguments that their handlers
        /// read back by the same strings, so a renamed argument must be renamed in both places.
        /// </summary>
        private void AddStub(PRIRORA.CmdInterp.DatabaseSite jumpColor)
        {
            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("STATUS",
                                        "Show DSP engine connection status",
                                        ConnectElement));

            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SHOWIP",
                                        "Show DSP engine ip address",
                                        LogModel));

            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SETIP",
                                        "Set DSP engine ip address",
                                        InterceptPath));

            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SAVEMON",
                                        "Save monitor image",
                                        AttachProcess));

            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("UPSOUND",
                                        "Update sound card firmware",
                                        WrapAspect));

            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("REBOOT",
                                        "Reboot DSP engine",
                                        ShrinkBuffer));

            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("ENUMBLAST",
                                        "Enumerate the USB Blaster cables",
                                        ProjectActivity));
            // The names "card 0 enabled" and "card 1 enabled" must match the SaveStub lookups in
            // HexContext; SETEXTBLBLAST below uses the same pair for PreferredTable.
            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SETINTBLBLAST",
                                        "Set the enabled state of the internal 051 blacklight card Blasters",
                                        HexContext,
                                        new PRIRORA.CmdInterp.StubInfo("card 0 enabled", "true|false"),
                                        new PRIRORA.CmdInterp.StubInfo("card 1 enabled", "true|false")));
            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SETEXTBLBLAST",
                                        "Set the enabled state of the external 051 blacklight card Blasters",
                                        PreferredTable,
                                        new PRIRORA.CmdInterp.StubInfo("card 0 enabled", "true|false"),
                                        new PRIRORA.CmdInterp.StubInfo("card 1 enabled", "true|false")));
            jumpColor.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SETSOUNDCARDBLAST",
                                        "Set the enabled state of the 020 card Blaster",
                                        LogTipPath,
                                        new PRIRORA.CmdInterp.StubInfo("enabled", "true|false")));
        }

        /// <summary>
        /// Prints the connection flag, the engine version, the hardware variant, and the sound card
        /// version and revision. The variant prints as "Not defined!" only when LoadLine holds a
        /// value that is not a member of DspHardwareVariant.
        /// </summary>
        private void ConnectElement()
        {
            Console.WriteLine("Connection status = " + mb.ToggleDevice);
            Console.WriteLine("DSP software version = " + OpenPlugin);
            Console.WriteLine("DSP Hardware Variant = " + (Enum.IsDefined(typeof(DspHardwareVariant), LoadLine) ?
                DspHardwareVariantUtilities.GetDescription(LoadLine) : "Not defined!"));
            Console.WriteLine("Sound card firmware version = " + calStubModel.CurrentVersion);
            Console.WriteLine("Sound card hardware revision = " + calStubModel.HardwareRevision);
        }
        /// <summary>
        /// Shows the address the loop will use on its next connection attempt.
        /// </summary>
        private void LogModel()
        {
            Console.WriteLine("Ip Address = " + ipAddress);
        }
        /// <summary>
        /// Takes the next value from the interpreter, stores it and persists it at once. The
        /// current connection is left alone, and the loop uses the new address only the next time
        /// it finds the link down.
        /// </summary>
        private void InterceptPath()
        {
            ipAddress = Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.FindDrive();
            ExitPicture();
        }
        /// <summary>
        /// SAVEMON handler; delegates to dspStubModel.
        /// </summary>
        private void AttachProcess()
        {
            dspStubModel.GenerateSelection();
        }
        /// <summary>
        /// Handler for REBOOT; sends the same message the loop sends after an update.
        /// </summary>
        private void ShrinkBuffer()
        {
            ShowDialog();
        }
        /// <summary>
        /// Handler for UPSOUND; delegates to calStubModel.
        /// </summary>
        private void WrapAspect()
        {
            calStubModel.SortVector();
        }

        /// <summary>
        /// Prints each cable name, then its devices joined by single spaces after the "
        /// Devices:" prefix. For example, devices "A" and "B" print as "    Devices: A B", and an
        /// empty list prints the prefix alone.
        /// </summary>
        private void ProjectActivity()
        {
            Dictionary<string, List<string>> usbBlasterHashtable;

            if (IconToken.PublishClient(out usbBlasterHashtable))
            {
                foreach (KeyValuePair<string, List<string>> pair in usbBlasterHashtable)
                {
                    Console.WriteLine("Cable \"{0}\":", pair.Key);
                    Console.WriteLine(pair.Value.Aggregate("    Devices:", (display, drive) => display + " " + drive));
                }
            }
            else
            {
                Console.WriteLine("Failed to read USB Blaster info.");
            }
        }
        /// <summary>
        /// Both flags must parse. The &amp;&amp; stops at the first failed lookup, and then nothing
        /// is sent and nothing is printed here.
        /// </summary>
        private void HexContext(PRIRORA.CmdInterp.PluginTable jumpList)
        {
            bool currentState, commandInterpreterState;

            bool parsing =
                jumpList.SaveStub("card 0 enabled", out currentState) &&
                jumpList.SaveStub("card 1 enabled", out commandInterpreterState);

            if(parsing)
            {
                IconToken.UncheckAction(mb, currentState, commandInterpreterState);
            }
        }
        /// <summary>
        /// Parses the same two flags as HexContext and hands them to IconToken.ExitXmlFile instead.
        /// </summary>
        private void PreferredTable(PRIRORA.CmdInterp.PluginTable jumpList)
        {
            bool currentState, commandInterpreterState;

            bool parsing =
                jumpList.SaveStub("card 0 enabled", out currentState) &&
                jumpList.SaveStub("card 1 enabled", out commandInterpreterState);

            if(parsing)
            {
                IconToken.ExitXmlFile(mb, currentState, commandInterpreterState);
            }
        }
        /// <summary>
        /// Parses one flag named "enabled", matching the SETSOUNDCARDBLAST declaration, and hands
        /// it to IconToken.SortPlugin; if parsing fails, nothing is done.
        /// </summary>
        private void LogTipPath(PRIRORA.CmdInterp.PluginTable jumpList)
        {
            bool softwareDSPState;

            bool parsing =jumpList.SaveStub("enabled", out softwareDSPState);

            if(parsing)
            {
                IconToken.SortPlugin(mb, softwareDSPState);
            }
        }


        /// <summary>
        /// Builds a nested TEST group holding four commands and adds it under the parent only after
        /// those commands are in place.
        /// </summary>
        private void AddHelper(PRIRORA.CmdInterp.DatabaseSite jumpColor)
        {
            PRIRORA.CmdInterp.DatabaseSite testJump = new PRIRORA.CmdInterp.DatabaseSite("TEST", "DSP Test");
            testJump.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SH", "Show Load", UpdateLocation));
            // RES calls spStubModel.BatchBuildTemplate directly, without a named handler.
            testJump.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("RES", "Reset Load Data", delegate { spStubModel.BatchBuildTemplate(); }));
            testJump.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("CHECK", "Check DSP engine", CheckLocation));
            testJump.SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("CHECKLOOP", "Check DSP engine looping forever", CheckForever));
            jumpColor.SelectIcon(testJump);

        }

        /// <summary>
        /// Handler for SH: takes the load data from spStubModel and passes it to the static
        /// DirectoryScope.UncheckAction.
        /// </summary>
        private void UpdateLocation()
        {
            LoadData loadData = spStubModel.SortPlugin();
            DirectoryScope.UncheckAction(loadData);
        }

        /// <summary>
        /// Prints one line per block, the device name followed by OK or FAILED.
        /// </summary>
        private void ReportResult(bool pass, string device)
        {
            if (pass)
            {
                Console.WriteLine(device + " OK");
                return;
            }
            Console.WriteLine(device + " FAILED");
        }

        /// <summary>
        /// Checks the blocks one after another. Every check runs whatever earlier ones returned, so
        /// one run prints one line per block listed.
        /// </summary>
        private void CheckLocation()
        {
            ReportResult(UrlSequence.UncheckAction(), "Function generator");
            ReportResult(lowState.UncheckAction(), "Samplemeters");
            ReportResult(redPan.UncheckAction(), "Adders");
            ReportResult(tipGain.UncheckAction(), "Faders");
            ReportResult(dataInstance.UncheckAction(), "Eqs");
            ReportResult(serverProject.UncheckAction(), "AllPasses");
            ReportResult(dataPosition.UncheckAction(), "Comps");
            ReportResult(filterEqual.UncheckAction(), "Gates");
            ReportResult(colorState.UncheckAction(), "Long delays");
            ReportResult(deviceGain.UncheckAction(), "Buses");
            ReportResult(proxyCancel.UncheckAction(), "Graphics");
            ReportResult(colorEqual.UncheckAction(), "Reverbs");
            ReportResult(treeKeywords.UncheckAction(), "DeEssers");
            ReportResult(PathForm.UncheckAction(), "10-biquad Parametric eqs");
            ReportResult(proxyID.UncheckAction(), "6-biquad Parametric eqs");
            ReportResult(userDataSwitch.UncheckAction(), "Bus comps");
            ReportResult(concealLength.UncheckAction(), "Short simple delays");
            ReportResult(tagID.UncheckAction(), "Long simple delays");
            ReportResult(columnIndex.UncheckAction(), "6-tap delays");
            ReportResult(controlKeywords.UncheckAction(), "4-tap delays");
            ReportResult(optionsStub.UncheckAction(), "2-tap delays");
            ReportResult(URLIndex.UncheckAction(), "4-Band Dynamic EQs");
            ReportResult(idInstance.UncheckAction(), "2-Band Dynamic EQs");
            ReportResult(positionIndex.UncheckAction(), "1-Band Dynamic EQs");
            ReportResult(timerWindow.UncheckAction(), "Vocal choruses");
            ReportResult(nameMenu.UncheckAction(), "Guitar choruses");
            ReportResult(clipTemplate.UncheckAction(), "Stereo choruses");
            ReportResult(clipLocation.UncheckAction(), "Band Split choruses");
            ReportResult(closeDialog.UncheckAction(), "Classic phasers");
            ReportResult(lastStack.UncheckAction(), "Classic flangers");
            ReportResult(activeProject.UncheckAction(), "Envelope flangers");
            ReportResult(userDataClient.UncheckAction(), "Band Split flangers");
            ReportResult(historyAction.UncheckAction(), "Listen Mic Compressors");
            ReportResult(columnUrl.UncheckAction(), "Pitch Shifters");
            ReportResult(queueVariable.UncheckAction(), "VHDs");
            ReportResult(contractLog.UncheckAction(), "Transient Shapers");
            ReportResult(tipVariable.UncheckAction(), "Enhancers");
            ReportResult(popupSwitch.UncheckAction(), "RTAs");
            ReportResult(bufferFilter.UncheckAction(), "FFT Analysers");
            ReportResult(containerColor.UncheckAction(), "Gated Reverbs");
            ReportResult(deviceState.UncheckAction(), "Original Hall Reverbs");
            ReportResult(citationInstance.UncheckAction(), "Recording Room Hall Reverbs");
            ReportResult(tagTable.UncheckAction(), "Stadium Hall Reverbs");
            ReportResult(closeWindow.UncheckAction(), "Cathedral Hall Reverbs");
            ReportResult(warningState.UncheckAction(), "Tight Hall Reverbs");
            ReportResult(writeOn.UncheckAction(), "Ambient Hall Reverbs");
            ReportResult(regionPlugin.UncheckAction(), "Plate Reverbs");
            ReportResult(regionGain.UncheckAction(), "FENLEDEX Meters");
            ReportResult(regionIndex.UncheckAction(), "Auto Gains");
            ReportResult(guideOutline.UncheckAction(), "Draw EQs");
            ReportResult(tipMask.UncheckAction(), "Multi-Band Comps");
            ReportResult(regionTimer.UncheckAction(), "Rack Gates");
            ReportResult(titlePath.UncheckAction(), "Degenerative reverbs");
            ReportResult(tooltipInstance.UncheckAction(), "Lissajous phase scopes");
            ReportResult(writeUrl.UncheckAction(), "Jellyfish phase scopes");
            ReportResult(requestOn.UncheckAction(), "Amp Cabs");
            ReportResult(bookmarkCount.UncheckAction(), "Bass Amps");
            ReportResult(groupTable.UncheckAction(), "Tape Echos");
            ReportResult(registerSymbol.UncheckAction(), "8-biquad M-EQs");
            ReportResult(registerTimer.UncheckAction(), "16-biquad M-EQs");
            ReportResult(darkWait.UncheckAction(), "24-biquad M-EQs");
            ReportResult(controlSwitch.UncheckAction(), "Ping Pong Delays");
            ReportResult(listenState.UncheckAction(), "Stereo Monitorings");
            ReportResult(sendContract.UncheckAction(), "Multi Format Monitorings");
        }

        /// <summary>
        /// Prints only failures and returns the result unchanged, so the caller can chain it with
        /// &amp;&amp;.
        /// </summary>
        private bool TestResult(bool pass, string device)
        {
            if (!pass)
            {
                Console.WriteLine(device + " FAILED");
            }
            return pass;
        }

        /// <summary>
        /// Repeats the full check list until a block fails. After the first failure okay is false,
        /// so &amp;&amp; skips the remaining TestResult calls and their UncheckAction calls, only
        /// that failure is printed, and the while exits. Nothing prints while every check passes,
        /// and the method does not return until a check fails.
        /// </summary>
        private void CheckForever()
        {
            bool okay = true;

            while (okay)
            {
                okay = okay && TestResult(UrlSequence.UncheckAction(), "Function generator");
                okay = okay && TestResult(lowState.UncheckAction(), "Samplemeters");
                okay = okay && TestResult(redPan.UncheckAction(), "Adders");
                okay = okay && TestResult(tipGain.UncheckAction(), "Faders");
                okay = okay && TestResult(dataInstance.UncheckAction(), "Eqs");
                okay = okay && TestResult(serverProject.UncheckAction(), "AllPasses");
                okay = okay && TestResult(dataPosition.UncheckAction(), "Comps");
                okay = okay && TestResult(filterEqual.UncheckAction(), "Gates");
                okay = okay && TestResult(colorState.UncheckAction(), "Long delays");
                okay = okay && TestResult(deviceGain.UncheckAction(), "Buses");
                okay = okay && TestResult(proxyCancel.UncheckAction(), "Graphics");
                okay = okay && TestResult(colorEqual.UncheckAction(), "Reverbs");
                okay = okay && TestResult(treeKeywords.UncheckAction(), "DeEssers");
                okay = okay && TestResult(PathForm.UncheckAction(), "10-biquad Parametric eqs");
                okay = okay && TestResult(proxyID.UncheckAction(), "6-biquad Parametric eqs");
                okay = okay && TestResult(userDataSwitch.UncheckAction(), "Bus comps");
                okay = okay && TestResult(concealLength.UncheckAction(), "Short simple delays");
                okay = okay && TestResult(tagID.UncheckAction(), "Long simple delays");
                okay = okay && TestResult(columnIndex.UncheckAction(), "6-tap delays");
                okay = okay && TestResult(controlKeywords.UncheckAction(), "4-tap delays");
                okay = okay && TestResult(optionsStub.UncheckAction(), "2-tap delays");
                okay = okay && TestResult(URLIndex.UncheckAction(), "4-Band Dynamic EQs");
                okay = okay && TestResult(idInstance.UncheckAction(), "2-Band Dynamic EQs");
                okay = okay && TestResult(positionIndex.UncheckAction(), "1-Band Dynamic EQs");
                okay = okay && TestResult(timerWindow.UncheckAction(), "Vocal choruses");
                okay = okay && TestResult(nameMenu.UncheckAction(), "Guitar choruses");
                okay = okay && TestResult(clipTemplate.UncheckAction(), "Stereo choruses");
                okay = okay && TestResult(clipLocation.UncheckAction(), "Band Split choruses");
                okay = okay && TestResult(closeDialog.UncheckAction(), "Classic phasers");
                okay = okay && TestResult(lastStack.UncheckAction(), "Classic flangers");
                okay = okay && TestResult(activeProject.UncheckAction(), "Envelope flangers");
                okay = okay && TestResult(userDataClient.UncheckAction(), "Band Split flangers");
                okay = okay && TestResult(historyAction.UncheckAction(), "Listen Mic Compressors");
                okay = okay && TestResult(columnUrl.UncheckAction(), "Pitch Shifters");
                okay = okay && TestResult(queueVariable.UncheckAction(), "VHDs");
                okay = okay && TestResult(contractLog.UncheckAction(), "Transient Shapers");
                okay = okay && TestResult(tipVariable.UncheckAction(), "Enhancers");
                okay = okay && TestResult(popupSwitch.UncheckAction(), "RTAs");
                okay = okay && TestResult(bufferFilter.UncheckAction(), "FFT Analysers");
                okay = okay && TestResult(containerColor.UncheckAction(), "Gated Reverbs");
                okay = okay && TestResult(deviceState.UncheckAction(), "Original Hall Reverbs");
                okay = okay && TestResult(citationInstance.UncheckAction(), "Recording Room Hall Reverbs");
                okay = okay && TestResult(tagTable.UncheckAction(), "Stadium Hall Reverbs");
                okay = okay && TestResult(closeWindow.UncheckAction(), "Cathedral Hall Reverbs");
                okay = okay && TestResult(warningState.UncheckAction(), "Tight Hall Reverbs");
                okay = okay && TestResult(writeOn.UncheckAction(), "Ambient Hall Reverbs");
                okay = okay && TestResult(regionPlugin.UncheckAction(), "Plate Reverbs");
                okay = okay && TestResult(regionGain.UncheckAction(), "FENLEDEX Meters");
                okay = okay && TestResult(regionIndex.UncheckAction(), "Auto Gains");
                okay = okay && TestResult(guideOutline.UncheckAction(), "Draw EQs");
                okay = okay && TestResult(tipMask.UncheckAction(), "Multi-Band Comps");
                okay = okay && TestResult(regionTimer.UncheckAction(), "Rack Gates");
                okay = okay && TestResult(titlePath.UncheckAction(), "Degenerative Reverbs");
                okay = okay && TestResult(tooltipInstance.UncheckAction(), "Lissajous phase scopes");
                okay = okay && TestResult(writeUrl.UncheckAction(), "Jellyfish phase scopes");
                okay = okay && TestResult(requestOn.UncheckAction(), "Amp Cabs");
                okay = okay && TestResult(bookmarkCount.UncheckAction(), "Bass Amps");
                okay = okay && TestResult(groupTable.UncheckAction(), "Tape Echos");
                okay = okay && TestResult(registerSymbol.UncheckAction(), "8-biquad M-EQs");
                okay = okay && TestResult(registerTimer.UncheckAction(), "16-biquad M-EQs");
                okay = okay && TestResult(darkWait.UncheckAction(), "24-biquad M-EQs");
                okay = okay && TestResult(controlSwitch.UncheckAction(), "Ping Pong Delays");
                okay = okay && TestResult(listenState.UncheckAction(), "Stereo Monitorings");
                okay = okay && TestResult(sendContract.UncheckAction(), "Multi Format Monitorings");
            }
        }

        /// <summary>
        /// Uses the contract for the given model when ProcessUtil.ConnectToDsp is set, and the
        /// contract with the maximum counts otherwise, so block sizes cover any model when no DSP
        /// is used.
        /// </summary>
        private static PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspContract
        GetDspLimit(PRIRORA.NetworkTypes.Model hideSnapshot)
        {
            return ProcessUtil.ConnectToDsp
                ? ConsoleHardwareConfigStore.GetDspContract(hideSnapshot)
                : ConsoleHardwareConfigStore.MaxNumbersDspContract;
        }

        /// <summary>
        /// Creates the single instance; a second call throws before any second constructor runs.
        /// </summary>
        public static void RebuildBitmap(bool closeUsb,
                                                    string lowDevice,
                                                    PRIRORA.NetworkTypes.Model highDevice)
        {
            if(hideState != null)
            {
                throw new Exception("Attempt to create additional AudioEngine object");
            }
            hideState = new ControlSettings(closeUsb, lowDevice, highDevice);
        }
        /// <summary>
        /// Null until RebuildBitmap has run.
        /// </summary>
        public static ControlSettings IncreaseDockingPane
        {
            get
            {
                return hideState;
            }
        }

        /// <summary>
        /// Instantiate the command interpreter, register DSP commands.
        /// </summary>
        private void AddController()
        {
            // Registers the AEC group with the interpreter singleton, then fills it through
            // AddStub, SearchTotal and AddHelper in that order.
            PRIRORA.CmdInterp.DatabaseSite dspJumpList =
                new PRIRORA.CmdInterp.DatabaseSite("AEC", "DSP Engine Configuration");

            Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.ConnectStore(dspJumpList);

            AddStub(dspJumpList);
            SearchTotal(dspJumpList);
            AddHelper(dspJumpList);
        }

        /// <summary>
        /// Builds the IO group from a command supplied by a DeviceHelper bound to this instance
        /// plus PROG, SETRED, MIDI and SETCLK, and adds the group under the parent.
        /// </summary>
        private void SearchTotal(PRIRORA.CmdInterp.DatabaseSite jumpColor)
        {
            // One argument description shared by PROG and SETRED; its name "connector index"
            // matches the ShowDevice lookups in ProgramDevice and SetRedundancy.
            PRIRORA.CmdInterp.StubInfo connectorIndex =
                new PRIRORA.CmdInterp.StubInfo("connector index", "Zero-based index of the connector)");

            jumpColor.SelectIcon(
                new PRIRORA.CmdInterp.DatabaseSite("IO", "DSP IO")
                    .SelectIcon(new DeviceHelper(this).SearchComponent)
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("PROG",
                                        "Program a device on a given connector with the latest",
                                        ProgramDevice,
                                        connectorIndex,
                                        new PRIRORA.CmdInterp.StubInfo("daisy chain index", "Zero-based index of any daisy chained device"),
                                        new PRIRORA.CmdInterp.StubInfo(columnLength, "Zero-based index of any specific card")))
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SETRED",
                                        "Set I/O connector redundancy-enabled status",
                                        SetRedundancy,
                                        connectorIndex,
                                        new PRIRORA.CmdInterp.StubInfo(getColumn, hasMenu)))
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("MIDI",
                                        "Send a [status][data][data] MIDI message on daisy-chain index of a particular controller",
                                        SendMidi))
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("SETCLK",
                                        "Set clock select: source input",
                                        SetClock)));
        }

        /// <summary>
        /// Looks up the three named integers in order. The || stops at the first failed lookup and
        /// returns without programming anything. The card index is cast to GroupDictionary before
        /// the call.
        /// </summary>
        private void ProgramDevice(PRIRORA.CmdInterp.PluginTable jumpList)
        {
            int connector, daisyChain, card;

            if(!jumpList.ShowDevice("connector index", out connector) ||
               !jumpList.ShowDevice("daisy chain index", out daisyChain) ||
               !jumpList.ShowDevice(columnLength, out card))
            {
                return;
            }

            rxConfig.PublishClient.QuoteStub(connector, daisyChain, (GroupDictionary)card);
        }

        /// <summary>
        /// Reads five values from the interpreter in this order: controller, daisy chain index,
        /// then the three message bytes. In the default unchecked context the byte casts keep only
        /// the low 8 bits, so 400 becomes 144. The controller value indexes the 32-entry peakClic
        /// array directly.
        /// </summary>
        private void SendMidi()
        {
            byte[] message = new byte[3];

            int controller = Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();
            int daisyChainIndex = Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();
            message[0] = (byte)Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();
            message[1] = (byte)Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();
            message[2] = (byte)Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();

            peakClic[controller].SendData(message, daisyChainIndex);
        }

        /// <summary>
        /// Both the connector index and the state flag must parse; otherwise the method returns
        /// without changing redundancy.
        /// </summary>
        private void SetRedundancy(PRIRORA.CmdInterp.PluginTable jumpList)
        {
            int connector;
            bool state;

            if(!jumpList.ShowDevice("connector index", out connector) ||
               !jumpList.SaveStub(getColumn, out state))
            {
                return;
            }

            darkList.SetRedundant(connector, state);
        }

        /// <summary>
        /// Reads clock select, source and input from the interpreter in that order and passes them
        /// on unchanged.
        /// </summary>
        private void SetClock()
        {
            int clockSelect = Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();
            int source = Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();
            int input = Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.CloseDockingPane();

            rxStubModel.CheckForm(clockSelect, source, input);
        }
        #endregion

        #region ConnectionThread

        /// <summary>
        /// Start the thread that maintains the connection to the DSP.
        /// </summary>
        public void ClonePage()
        {
            // The thread is marked as background, so it does not keep the process alive at
            // shutdown. It is registered through Utils.CommandTableAspectToken.ExitXmlFile before
            // it starts.
            if(closeMask && ProcessUtil.ConnectToDsp)
            {
                Thread ctrThread = new Thread(DispatchSvc);
                ctrThread.IsBackground = true;
                ctrThread.Name = "DSP Driver Reconnection Thread";

                Utils.CommandTableAspectToken.ExitXmlFile(ctrThread);
                ctrThread.Start();
            }
        }

        /// <summary>
        /// Reset all connection information to nulls/zeroes.
        /// </summary>
        private void EncryptStream()
        {
            // Called by the loop only when a connection had been established and the link is found
            // down, so the cleared state matches the lost connection.
            dspStubModel.SaveStub();
            calStubModel.SaveStub();

            // Publishes Unknown to the displays, so LoadLine reads Unknown from here on.
            LoadLine = DspHardwareVariant.Unknown;
            bitmapStubModel.QuoteStub();
            txStubModel.UncheckRegistry();
        }

        /// <summary>
        /// Connect to the DSP.
        /// </summary>
        /// <param name="dspSwitchDialog">This is set to the version number read from the DSP.</param>
        /// <param name="testMask">This is set to the test key read from the DSP.</param>
        /// <returns>True if successful.</returns>
        private bool HideDockingPane(ref string dspSwitchDialog,
                                                            ref string testMask,
                                                            ref uint serialNumberIn,
                                                            ref uint serialNumberOut,
                                                            ref int hardwareVariant)
        {
            // Builds the handshake message with code 10 and a payload from dspStubModel for the
            // Standard variant.
            PageProvider initMessage = PageProvider.ReplaceDeployment(10, 8192);   // Allocate a big enough message
            initMessage.FreeMenu(dspStubModel.ClearPlugin(DspHardwareVariant.Standard));
            initMessage.CloseEmulator();

            // A null reply returns false and leaves every ref argument as the caller set it.
            IconFactory dspConnector = mb.ExtractToolbar(initMessage, true);
            if(dspConnector == null)
            {
                return false;
            }

            bool leaveOpen = false;

            // The first integer of the reply is the message ID, and it decides the layout of the
            // fields that follow.
            int messageID = dspConnector.DeployIcon();
            closeCursor.TraceEvent(TraceEventType.Information, 0, "Got handshake message with ID {0}",
                                                                                    messageID);

            // First recognised layout: version, a string that is read only to move past it, test
            // key, outgoing serial, variant. This layout has no incoming serial, so that value is
            // set to 0.
            if(messageID == 11223344)
            {
                dspSwitchDialog = dspConnector.SaveSelection();
                // Read and discarded so that the following reads line up with the reply's fields.
                dspConnector.SaveSelection();
                testMask = dspConnector.SaveSelection();
                serialNumberOut = dspConnector.ResolveServer();
                hardwareVariant = dspConnector.DeployIcon();
                serialNumberIn = 0;
                leaveOpen = true;
            }
            else if(messageID == 11223345)
            {
                // Second recognised layout: version, test key, outgoing serial, variant, then
                // incoming serial. The read order must match the reply exactly.
                dspSwitchDialog = dspConnector.SaveSelection();
                testMask = dspConnector.SaveSelection();
                serialNumberOut = dspConnector.ResolveServer();
                hardwareVariant = dspConnector.DeployIcon();
                serialNumberIn = dspConnector.ResolveServer();
                leaveOpen = true;
            }

            // Releases the reply on both recognised layouts and also on an unknown ID.
            IconFactory.UncheckEmulator(dspConnector);

            if(leaveOpen)
            {
                closeCursor.TraceEvent(TraceEventType.Information, 0,
                                "Handshake message params: {0} {1} {2} {3} {4}",
                                dspSwitchDialog, testMask, serialNumberIn, serialNumberOut,
                                hardwareVariant);
            }
            else
            {
                closeCursor.TraceEvent(TraceEventType.Error, 0,
                                "Dsp engine version handshake message error. Test key = {0}",
                                messageID);
            }

            // True only for the two recognised IDs; any other ID is traced as an error and yields
            // false.
            return leaveOpen;
        }

        /// <summary>
        /// Sends the prebuilt mbStubModel; the loop calls this at the end of each pass while still
        /// connected.
        /// </summary>
        private void SendPath()
        {
            mb.QuoteDeployment(mbStubModel, false);
        }

        /// <summary>
        /// Ask the DSP engine to reboot.
        /// </summary>
        private void ShowDialog()
        {
            // Builds a fresh code 23 message on each call and sends it with true as the second
            // argument. Other messages in this file are sent with false.
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                    "Sending reboot message to DSP.");

            PageProvider message = PageProvider.ReplaceDeployment(23, 8192);

            message.CloseEmulator();
            mb.QuoteDeployment(message, true);
        }

        /// <summary>
        /// Sends a code 43 message; the loop sends it after all coefficients, just before the send
        /// time is traced.
        /// </summary>
        private void InsertTextFile()
        {
            PageProvider message = PageProvider.ReplaceDeployment(43, 8192);

            message.CloseEmulator();
            mb.QuoteDeployment(message, false);
        }

        /// <summary>
        /// Method for thread that maintains connection to DSP.
        /// </summary>
        private void DispatchSvc()
        {
            #region Private Constants
            // The loop runs the update-and-reboot path this many times at most before it
            // disconnects on a failed update check instead.
            const int maxUpdateAttempts = 3;
            #endregion

            #region Local Variables
            // Kept across passes and never reset in this method. Once three updates have been
            // tried, every later failed update check disconnects without another update.
            int updateAttempts = 0;
            // Records that a handshake succeeded and engine state was stored, so that
            // EncryptStream runs exactly once after the link drops.
            bool connectionEstablished = false;
            #endregion

            // Called on the new thread itself, right after ClonePage made the matching call with
            // the thread object.
            Utils.CommandTableAspectToken.ExitXmlFile();

            // Each pass either watches a live link or tries one connection. Every continue jumps
            // back here, which skips the ping at the end of the pass.
            while(!ProcessUtil.ApplicationIsShuttingDown)
            {
                // Keep trying forever to connect
                try
                {
                    // While connected, the current console model is checked against the stored
                    // variant once per pass, so a model change that does not fit the variant ends
                    // the connection.
                    if(mb.ToggleDevice) // We have a connection
                    {
                        PRIRORA.NetworkTypes.Model hideSnapshot = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                        if(!ConsoleHardwareConfigStore.ModelIsCompatibleWithDsp(hideSnapshot, LoadLine))
                        {
                            // Model incompatible
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                                TraceEventType.Critical, 0,
                                "Current model '{0}' incompatible with DSP hardware variant '{1}'. " +
                                "Disconnecting from DSP.", hideSnapshot,
                                DspHardwareVariantUtilities.GetDescription(LoadLine));
                            mb.SelectIcon();
                        }
                        Thread.Sleep(1000); // Allow the GUI to read connection info, etc.
                    }
                    else
                    {
                        // Published on every pass spent disconnected, so LoadLine stays Unknown
                        // until a handshake succeeds.
                        LoadLine = DspHardwareVariant.Unknown;

                        // Reset all connection information to nulls/zeroes
                        if(connectionEstablished)
                        {
                            // Cleared only when the previous pass had set up engine state; the
                            // flag is reset so the cleanup runs once.
                            EncryptStream();
                            connectionEstablished = false;
                        }

                        // Uses the address current at this moment, so a SETIP change takes effect
                        // here.
                        mb.ExtractTextFile(ipAddress);

                        if(mb.ToggleDevice) // Connected, perform hand shaking with dsp
                        {
                            // Defaults apply when the handshake reply does not supply a field, for
                            // example the incoming serial in the first layout.
                            string dspSwitchDialog = "";
                            string testMask = "";
                            uint serialNumberIn = 0, serialNumberOut = 0;
                            int hardwareVariant = 0;
                            if(!HideDockingPane(
                                    ref dspSwitchDialog, ref testMask,
                                    ref serialNumberIn, ref serialNumberOut,
                                    ref hardwareVariant))
                            {
                                // Handshaking failed
                                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
                                        "Handshaking failed. Disconnecting from DSP.");

                                mb.SelectIcon();

                                // Waits before the next attempt so a failing handshake does not
                                // retry in a tight loop.
                                Thread.Sleep(5000);

                                // Try again
                                continue;
                            }

                            bool doDisconnect = false;

                            // Checks the raw integer against the enum before any cast, so an
                            // unknown variant number is refused rather than stored.
                            if(!Enum.IsDefined(typeof(DspHardwareVariant), hardwareVariant))
                            {
                                // Undefined DSP hardware variant number
                                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                                    TraceEventType.Critical, 0,
                                    "Unknown DSP hardware variant number '{0}'. " +
                                    "Disconnecting from DSP.", hardwareVariant);
                                doDisconnect = true;
                            }
                            else
                            {
                                // The model is read fresh here rather than taken from the
                                // constructor, so the compatibility check follows the current
                                // model.
                                PRIRORA.NetworkTypes.Model hideSnapshot = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                                if(!ConsoleHardwareConfigStore.ModelIsCompatibleWithDsp(hideSnapshot,
                                                        (DspHardwareVariant)hardwareVariant))
                                {
                                    // Model incompatible
                                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                                        TraceEventType.Critical, 0,
                                        "Current model '{0}' incompatible with DSP hardware variant '{1}'. " +
                                        "Disconnecting from DSP.", hideSnapshot,
                                        DspHardwareVariantUtilities.GetDescription((DspHardwareVariant)hardwareVariant));
                                    doDisconnect = true;
                                }
                            }

                            if(doDisconnect)
                            {
                                mb.SelectIcon();

                                Thread.Sleep(5000);

                                // Try again
                                continue;
                            }

                            // Stored only after both checks pass; from here on LoadLine reports
                            // the variant of this connection.
                            LoadLine = (DspHardwareVariant)hardwareVariant;   // save hardware variant type
                            dspStubModel.SortVector(dspSwitchDialog, LoadLine);
                            // The handshake's test key string, not a numeric serial, is what
                            // ShowResource later returns.
                            serialNumber = testMask;
                            calStubModel.ShowDevice(serialNumberIn, serialNumberOut);

                            // Set before the update check, so a reboot or disconnect from here on
                            // is followed by EncryptStream on the next pass.
                            connectionEstablished = true;

                            // On a failed check, the first three failures each save, reboot, wait
                            // and disconnect. Tracing with updateAttempts starting at 0, failures
                            // raise it to 1, 2 and 3, and the fourth failure finds 3 >= 3 and only
                            // disconnects.
                            if(!dspStubModel.QuoteStub(LoadLine))
                            {
                                if(updateAttempts >= maxUpdateAttempts)
                                {
                                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
                                        "Repeatedly failed to update DSP. Disconnecting from DSP.");
                                    mb.SelectIcon();
                                    Thread.Sleep(5000);
                                    // Try again
                                    continue;
                                }

                                // Counts this attempt before the reboot, so the limit also holds
                                // if the engine never comes back.
                                updateAttempts++;
                                dspStubModel.SaveDialog(LoadLine);
                                ShowDialog();
                                // Gives the engine time to reboot before the link is dropped and
                                // the next pass reconnects and handshakes again.
                                Thread.Sleep(45000);
                                mb.SelectIcon();
                                Thread.Sleep(1000);
                                // Try again
                                continue;
                            }

                            // Reached only after a compatible handshake and a passed update check.
                            mb.ShowDatabase();
                            darkFile.BatchBuildTemplate(darkFile.PublishClient());

                            closeCursor.TraceEvent(TraceEventType.Information, 0,
                                                                    "Sending coeffs to dsp engine...");

                            // Times the whole send from rxStubModel.SaveOptions through
                            // InsertTextFile.
                            Stopwatch sendCoeffsStopwatch = new Stopwatch();
                            sendCoeffsStopwatch.Start();
                            rxStubModel.SaveOptions();
                            darkList.SearchComponent();
                            // Sends all 2048 outputs in list order.
                            rxList.ForEach(delegate(SolutionAttribute registry)
                                { registry.SortVector(); });
                            // Sends every block field, in the order they were created in the
                            // constructor.
                            UrlSequence.SortPlugin();
                            lowState.SortPlugin();
                            redPan.SortPlugin();
                            tipGain.SortPlugin();
                            dataInstance.SortPlugin();
                            serverProject.SortPlugin();
                            dataPosition.SortPlugin();
                            filterEqual.SortPlugin();
                            colorState.SortPlugin();
                            deviceGain.SortPlugin();
                            proxyCancel.SortPlugin();
                            colorEqual.SortPlugin();
                            treeKeywords.SortPlugin();
                            PathForm.SortPlugin();
                            proxyID.SortPlugin();
                            userDataSwitch.SortPlugin();
                            concealLength.SortPlugin();
                            tagID.SortPlugin();
                            columnIndex.SortPlugin();
                            controlKeywords.SortPlugin();
                            optionsStub.SortPlugin();
                            URLIndex.SortPlugin();
                            idInstance.SortPlugin();
                            positionIndex.SortPlugin();
                            timerWindow.SortPlugin();
                            nameMenu.SortPlugin();
                            clipTemplate.SortPlugin();
                            clipLocation.SortPlugin();
                            sessionMask.SortPlugin();
                            closeDialog.SortPlugin();
                            lastStack.SortPlugin();
                            activeProject.SortPlugin();
                            userDataClient.SortPlugin();
                            portionPath.SortPlugin();
                            historyAction.SortPlugin();
                            columnUrl.SortPlugin();
                            queueVariable.SortPlugin();
                            contractLog.SortPlugin();
                            tipVariable.SortPlugin();
                            popupSwitch.SortPlugin();
                            bufferFilter.SortPlugin();
                            containerColor.SortPlugin();
                            deviceState.SortPlugin();
                            citationInstance.SortPlugin();
                            tagTable.SortPlugin();
                            closeWindow.SortPlugin();
                            warningState.SortPlugin();
                            writeOn.SortPlugin();
                            regionPlugin.SortPlugin();
                            regionGain.SortPlugin();
                            regionIndex.SortPlugin();
                            guideOutline.SortPlugin();
                            tipMask.SortPlugin();
                            regionTimer.SortPlugin();
                            titlePath.SortPlugin();
                            tooltipInstance.SortPlugin();
                            writeUrl.SortPlugin();
                            requestOn.SortPlugin();
                            bookmarkCount.SortPlugin();
                            groupTable.SortPlugin();
                            registerSymbol.SortPlugin();
                            registerTimer.SortPlugin();
                            darkWait.SortPlugin();
                            controlSwitch.SortPlugin();
                            listenState.SortPlugin();
                            sendContract.SortPlugin();
                            // Runs after every block has been sent and before the closing code 43
                            // message.
                            hello.ReduceSelection(true);

                            InsertTextFile();

                            sendCoeffsStopwatch.Stop();
                            // TotalMilliseconds divided by 1000 gives seconds with a fraction, so
                            // 2500 ms is traced as 2.5.
                            closeCursor.TraceEvent(TraceEventType.Information, 0,
                                "Sending coeffs to dsp engine completed in {0} seconds",
                                sendCoeffsStopwatch.Elapsed.TotalMilliseconds / 1000);
                        } // if connected 
                    } // else not connected 

                    // Runs after the connected branch's one-second sleep and right after a
                    // coefficient send, so a live link is pinged about once per second.
                    if(mb.ToggleDevice)  // Connection still active, send ping message
                    {
                        SendPath();  // Ping engine to let him know we're alive
                    }
                }
                catch(Exception e)
                {
                    // Only the message is traced; the exception type and stack are not written.
                    closeCursor.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e.Message);
                    
                    // If set in app.config, rethrow exception, shutting down the process
                    if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }

                    // else hang around for a while anyway - otherwise we'll probably flood the
                    // system with error logs and maybe fill up the disk.
                    Thread.Sleep(5000);
                }
            } // while not shutting down
        }
        #endregion

        #region IP address cache
        /// <summary>
        /// Recomputed on each access from the main module's directory, with a backslash separator
        /// and a fixed file name.
        /// </summary>
        private static string IpFileName =>  Path.GetDirectoryName(
                                                Process.GetCurrentProcess().MainModule.FileName)
                                                    + "\\AudioEngineAddress";

        /// <summary>
        /// Writes the address as an XML-serialized string. Any failure is traced and swallowed, so
        /// SETIP still changes the in-memory address.
        /// </summary>
        private void ExitPicture()
        {
            try
            {
                TextWriter ipFile = new StreamWriter(IpFileName);
                XmlSerializer serializer = new XmlSerializer(typeof(string));
                serializer.Serialize(ipFile, ipAddress);
                ipFile.Close();
            }
            catch(Exception ex)
            {
                closeCursor.TraceEvent(TraceEventType.Error, 0, "Failed to save IP address: {0}", ex.Message);
            }
        }
        /// <summary>
        /// Only runs when the file exists; otherwise the address passed to the constructor stays in
        /// use.
        /// </summary>
        private void AddDrivePanel()
        {
            if(File.Exists(IpFileName))
            {
                TextReader ipFile = new StreamReader(IpFileName);
                XmlSerializer serializer = new XmlSerializer(typeof(string));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTD processing is ignored and no resolver is set, so the reader does not fetch
                // external resources while reading the file.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;
                ipAddress = (string)serializer.Deserialize(XmlReader.Create(ipFile, readerSettings));
                ipFile.Close();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads the live connection flag on mb; it can change at any moment because the loop runs
        /// on its own thread.
        /// </summary>
        public bool ReduceOutline
        {
            get
            {
                return mb.ToggleDevice;
            }
        }
        /// <summary>
        /// The address the loop will use on its next connection attempt.
        /// </summary>
        public string CopyBuilder
        {
            get
            {
                return ipAddress;
            }
        }
        /// <summary>
        /// Read from dspStubModel, which the loop updates after each handshake.
        /// </summary>
        public string OpenPlugin
        {
            get
            {
                return dspStubModel.ReplaceToolbar();
            }
        }
        /// <summary>
        /// Returns the test key stored after the handshake, or null before the first one.
        /// </summary>
        public string ShowResource
        {
            get
            {
                return serialNumber;
            }
        }

        /// <summary>
        /// Reads the last value published through hardwareVariant. Any value that is not an
        /// EnumValueEventArgs of DspHardwareVariant, including no value yet, reads as Unknown.
        /// </summary>
        public DspHardwareVariant LoadLine
        {
            get
            {
                EnumValueEventArgs<DspHardwareVariant> lastValue =
                    hardwareVariant.LastDisplayedValue as EnumValueEventArgs<DspHardwareVariant>;
                return lastValue != null
                        ? lastValue.EnumValue
                        : DspHardwareVariant.Unknown;
            }
            // Private, so only this class publishes a variant; each set goes out to the displays.
            private set
            {
                hardwareVariant.SendToDisplays(new EnumValueEventArgs<DspHardwareVariant>(value));
            }
        }

        public DeploymentSettings UnregisterSelection
        {
            get
            {
                return rxStubModel;
            }
        }

        /// <summary>
        /// The NetworkFactory created in the constructor, exposed as a LockStatus.
        /// </summary>
        public PRIRORA.BulkIO.LockStatus SortActivity
        {
            get
            {
                return darkClic;
            }
        }

        /// <summary>
        /// darkList exposed as a RedundancyControl; SETRED changes the same object.
        /// </summary>
        public PRIRORA.BulkIO.RedundancyControl HideTextFile
        {
            get
            {
                return darkList;
            }
        }

        public ProjectType UncheckPane
        {
            get
            {
                return bitmapStubModel;
            }
        }

        /// <summary>
        /// Copies count inputs starting at start into a new array; the list itself is not returned.
        /// For example, start 2040 and count 8 reach 2048 and pass the check, while count 9 throws.
        /// Negative arguments pass this check and reach Array.Copy, which throws.
        /// </summary>
        public PackageDesigner[] CloneAction(int start, int count)
        {
            if((start + count) > canList.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP inputs.");
            }

            // The array is sized to count, so a count of 0 returns an empty array.
            PackageDesigner[] sourceControls = new PackageDesigner[count];

            Array.Copy(canList.ToArray(), start, sourceControls, 0, count);

            return sourceControls;
        }

        /// <summary>
        /// Same bounds rule as CloneAction, applied to the 2048 outputs: start plus count may equal
        /// rxList.Count but not exceed it.
        /// </summary>
        public MemoryResolver[] SearchConfig(int start, int count)
        {
            if((start + count) > rxList.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP outputs.");
            }

            MemoryResolver[] sourceMeters = new MemoryResolver[count];

            Array.Copy(rxList.ToArray(), start, sourceMeters, 0, count);

            return sourceMeters;
        }

        /// <summary>
        /// Always 32, the fixed size of darkCommand.
        /// </summary>
        public int SplitMenu
        {
            get
            {
                return darkCommand.Length;
            }
        }
        /// <summary>
        /// Returns a node service from the array, or null if the index is out of range.
        /// </summary>
        /// <param name="index">Index into array</param>
        public NodeService ExitSelection(int index)
        {
            // Only indexes at or past the end return null; a negative index reaches the array
            // indexer, which throws.
            if(darkCommand.Length <= index)
            {
                return null;
            }
            return darkCommand[index];
        }
        /// <summary>
        /// Returns a MIDI controller from the array, or null if the index is out of range.
        /// </summary>
        /// <param name="index">Index into array</param>
        public MidiController OrderDomain(int index)
        {
            // Same bounds rule as ExitSelection, applied to the 32-entry peakClic array.
            if(peakClic.Length <= index)
            {
                return null;
            }
            return peakClic[index];
        }

        /// <summary>
        /// Built around rxStubModel in the constructor.
        /// </summary>
        public ServerType DetachStream
        {
            get
            {
                return rxConfig;
            }
        }

        /// <summary>
        /// Iterator yielding only 14.
        /// </summary>
        public static IEnumerable<int> JoinImage
        {
            get
            {
                yield return HighCache;
            }
        }
        /// <summary>
        /// Iterator yielding only 15.
        /// </summary>
        public static IEnumerable<int> ExitPage
        {
            get
            {
                yield return DockingPane;
            }
        }

        public RegistryStream PrintDevice
        {
            get
            {
                return canFile;
            }
        }
        /// <summary>
        /// Function generator block, sized from the contract's FunctionGenerator count; the CHECK
        /// commands test it first.
        /// </summary>
        public CommandEventArgs<PaneContext> PublishActivity
        {
            get
            {
                return UrlSequence;
            }
        }
        /// <summary>
        /// Sample meter block, sized from FixedProcessing.NumSampleMeters.
        /// </summary>
        public CommandEventArgs<SymbolService> FindDatabase
        {
            get
            {
                return lowState;
            }
        }


        /// <summary>
        /// Adder block, sized from NumAdders.
        /// </summary>
        public CommandEventArgs<NetworkType> ToggleGroup
        {
            get
            {
                return redPan;
            }
        }
        /// <summary>
        /// Fader block, sized from NumFaders.
        /// </summary>
        public CommandEventArgs<OptionsEventArgs> JoinConfig
        {
            get
            {
                return tipGain;
            }
        }


        /// <summary>
        /// EQ block, sized from NumEQs.
        /// </summary>
        public CommandEventArgs<StoreSite> LoadOptions
        {
            get
            {
                return dataInstance;
            }
        }
        /// <summary>
        /// All-pass block, sized from NumAllPasses.
        /// </summary>
        public CommandEventArgs<EditorInvoker> DeployEmulator
        {
            get
            {
                return serverProject;
            }
        }
        /// <summary>
        /// Compressor block, sized from NumComps.
        /// </summary>
        public CommandEventArgs<FormSerializer> ReduceMenu
        {
            get
            {
                return dataPosition;
            }
        }
        /// <summary>
        /// Gate block, sized from NumGates.
        /// </summary>
        public CommandEventArgs<ActivatorSettings> ShowView
        {
            get
            {
                return filterEqual;
            }
        }
        /// <summary>
        /// Long delay block, sized from NumLongDelays.
        /// </summary>
        public CommandEventArgs<AspectProvider> ChangePlugin
        {
            get
            {
                return colorState;
            }
        }
        /// <summary>
        /// Bus block, sized from NumBuses; the last block sized from fixed processing.
        /// </summary>
        public CommandEventArgs<BookmarkSerializer> CopyGroup
        {
            get
            {
                return deviceGain;
            }
        }

        /// <summary>
        /// Graphic EQ block, the first sized from the provided-effects counts.
        /// </summary>
        public CommandEventArgs<StubList> EditProcess
        {
            get
            {
                return proxyCancel;
            }
        }
        /// <summary>
        /// Reverb block, sized from the Reverb rack type.
        /// </summary>
        public CommandEventArgs<AspectStack> EditProject
        {
            get
            {
                return colorEqual;
            }
        }
        /// <summary>
        /// De-esser block, sized from the DeEsser rack type.
        /// </summary>
        public CommandEventArgs<MenuEventArgs> ExitTextFile
        {
            get
            {
                return treeKeywords;
            }
        }
        /// <summary>
        /// 10-biquad parametric EQ block, sized from ParametricEq10.
        /// </summary>
        public CommandEventArgs<DirectorySet> SortDeployment
        {
            get
            {
                return PathForm;
            }
        }
        /// <summary>
        /// 6-biquad parametric EQ block, sized from ParametricEq6.
        /// </summary>
        public CommandEventArgs<LineList> InsertResource
        {
            get
            {
                return proxyID;
            }
        }
        /// <summary>
        /// Bus compressor block, sized from BusComp.
        /// </summary>
        public CommandEventArgs<ImageInvoker> InsertPackage
        {
            get
            {
                return userDataSwitch;
            }
        }
        /// <summary>
        /// Short simple delay block, sized from ShortSimpleDelay.
        /// </summary>
        public CommandEventArgs<NetworkResolver> SelectRegistry
        {
            get
            {
                return concealLength;
            }
        }
        /// <summary>
        /// Long simple delay block, sized from LongSimpleDelay.
        /// </summary>
        public CommandEventArgs<ContextSet> CopyXmlFile
        {
            get
            {
                return tagID;
            }
        }
        /// <summary>
        /// 6-tap delay block, sized from SixTapDelay.
        /// </summary>
        public CommandEventArgs<StreamLayout> DisconnectMenu
        {
            get
            {
                return columnIndex;
            }
        }
        /// <summary>
        /// 4-tap delay block, sized from FourTapDelay.
        /// </summary>
        public CommandEventArgs<OptionsStream> LoadCondition
        {
            get
            {
                return controlKeywords;
            }
        }
        /// <summary>
        /// 2-tap delay block, sized from TwoTapDelay.
        /// </summary>
        public CommandEventArgs<TreeNodeTable> SortGroup
        {
            get
            {
                return optionsStub;
            }
        }
        /// <summary>
        /// 4-band dynamic EQ block, sized from FourBandDynamicEq.
        /// </summary>
        public CommandEventArgs<FileDictionary> UnregisterAddin
        {
            get
            {
                return URLIndex;
            }
        }
        /// <summary>
        /// 2-band dynamic EQ block, sized from TwoBandDynamicEq.
        /// </summary>
        public CommandEventArgs<BitmapSettings> CheckProcess
        {
            get
            {
                return idInstance;
            }
        }
        /// <summary>
        /// 1-band dynamic EQ block, sized from OneBandDynamicEq.
        /// </summary>
        public CommandEventArgs<PackageAttribute> ShowTemplate
        {
            get
            {
                return positionIndex;
            }
        }
        /// <summary>
        /// Vocal chorus block, sized from VocalChorus.
        /// </summary>
        public CommandEventArgs<TreeNodeSite> RebuildIcon
        {
            get
            {
                return timerWindow;
            }
        }
        /// <summary>
        /// Guitar chorus block, sized from GuitarChorus.
        /// </summary>
        public CommandEventArgs<DatabaseList> BuildGroup
        {
            get
            {
                return nameMenu;
            }
        }
        /// <summary>
        /// Stereo chorus block, sized from StereoChorus.
        /// </summary>
        public CommandEventArgs<BitmapContext> BuildMenu
        {
            get
            {
                return clipTemplate;
            }
        }
        /// <summary>
        /// Band split chorus block, sized from BandSplitChorus.
        /// </summary>
        public CommandEventArgs<AspectSettings> InsertControl
        {
            get
            {
                return clipLocation;
            }
        }
        /// <summary>
        /// Phaser block, sized from the Phaser rack type; the loop sends it with the other blocks.
        /// </summary>
        public CommandEventArgs<PluginManager> DeployRegistry
        {
            get
            {
                return sessionMask;
            }
        }
        /// <summary>
        /// Classic phaser block, sized from ClassicPhaser.
        /// </summary>
        public CommandEventArgs<AddinCollection> CopyAssistant
        {
            get
            {
                return closeDialog;
            }
        }
        /// <summary>
        /// Classic flanger block, sized from ClassicFlanger.
        /// </summary>
        public CommandEventArgs<DriveConverter> ResolveStub
        {
            get
            {
                return lastStack;
            }
        }
        /// <summary>
        /// Envelope flanger block, sized from EnvelopeFlanger.
        /// </summary>
        public CommandEventArgs<FlangerEnvelopeProcess> RemoveProject
        {
            get
            {
                return activeProject;
            }
        }
        /// <summary>
        /// Band split flanger block, sized from BandSplitFlanger.
        /// </summary>
        public CommandEventArgs<OutlineFactory> SelectToolbar
        {
            get
            {
                return userDataClient;
            }
        }
        /// <summary>
        /// Flanger block, sized from the Flanger rack type.
        /// </summary>
        public CommandEventArgs<MenuItemStream> SelectSymbol
        {
            get
            {
                return portionPath;
            }
        }
        /// <summary>
        /// Listen mic compressor block, sized from ListenMicCompressor.
        /// </summary>
        public CommandEventArgs<BookmarkManager> CloneOptions
        {
            get
            {
                return historyAction;
            }
        }
        /// <summary>
        /// Pitch shifter block, sized from PitchShifter.
        /// </summary>
        public CommandEventArgs<ProjectStack> RemoveQueue
        {
            get
            {
                return columnUrl;
            }
        }
        /// <summary>
        /// Block sized from the Vhd rack type.
        /// </summary>
        public CommandEventArgs<PaneStream> ConnectResource
        {
            get
            {
                return queueVariable;
            }
        }
        /// <summary>
        /// Transient shaper block, sized from TransientShaper.
        /// </summary>
        public CommandEventArgs<SolutionQueue> SelectClient
        {
            get
            {
                return contractLog;
            }
        }
        /// <summary>
        /// Enhancer block, sized from Enhancer.
        /// </summary>
        public CommandEventArgs<DialogHelper> ProcessAspect
        {
            get
            {
                return tipVariable;
            }
        }
        /// <summary>
        /// Block sized from the Rta rack type.
        /// </summary>
        public CommandEventArgs<FormStack> PublishToolbar
        {
            get
            {
                return popupSwitch;
            }
        }
        /// <summary>
        /// FFT analyser block, sized from FftAnalyser.
        /// </summary>
        public CommandEventArgs<QueueSite> FormatToolbar
        {
            get
            {
                return bufferFilter;
            }
        }
        /// <summary>
        /// Gated reverb block, sized from GatedReverb.
        /// </summary>
        public CommandEventArgs<PluginStack> PublishPlugin
        {
            get
            {
                return containerColor;
            }
        }
        /// <summary>
        /// Original hall reverb block, sized from OriginalHallReverb.
        /// </summary>
        public CommandEventArgs<PartitionDictionary> FindResource
        {
            get
            {
                return deviceState;
            }
        }
        /// <summary>
        /// Recording room hall reverb block, sized from RecordingRoomHallReverb.
        /// </summary>
        public CommandEventArgs<QueueQueue> IncreasePartition
        {
            get
            {
                return citationInstance;
            }
        }
        /// <summary>
        /// Stadium hall reverb block, sized from StadiumHallReverb.
        /// </summary>
        public CommandEventArgs<DatabaseLayout> ViewControl
        {
            get
            {
                return tagTable;
            }
        }
        /// <summary>
        /// Cathedral hall reverb block, sized from CathedralHallReverb.
        /// </summary>
        public CommandEventArgs<StoreSet> NavigateBuilder
        {
            get
            {
                return closeWindow;
            }
        }
        /// <summary>
        /// Tight hall reverb block, sized from TightHallReverb.
        /// </summary>
        public CommandEventArgs<AssistantFactory> IncreaseTreeNode
        {
            get
            {
                return warningState;
            }
        }
        /// <summary>
        /// Ambient hall reverb block, sized from AmbientHallReverb.
        /// </summary>
        public CommandEventArgs<ControlQueue> DisposeRegistry
        {
            get
            {
                return writeOn;
            }
        }
        /// <summary>
        /// Plate reverb block, sized from PlateReverb.
        /// </summary>
        public CommandEventArgs<PackageSet> SearchTeltanex
        {
            get
            {
                return regionPlugin;
            }
        }
        public CommandEventArgs<ControlConverter> RebuildDomain
        {
            get
            {
                return regionGain;
            }
        }
        /// <summary>
        /// The one block whose size is the sum of the three auto gain counts (mono, stereo and
        /// multi-format).
        /// </summary>
        public CommandEventArgs<EditorContext> SaveDisk
        {
            get
            {
                return regionIndex;
            }
        }
        /// <summary>
        /// Draw EQ block, sized from DrawEq.
        /// </summary>
        public CommandEventArgs<WindowConverter> ExtractAction
        {
            get
            {
                return guideOutline;
            }
        }
        /// <summary>
        /// Multi-band compressor block, sized from MultiBandComp.
        /// </summary>
        public CommandEventArgs<DeviceInfo> PublishDialog
        {
            get
            {
                return tipMask;
            }
        }
        /// <summary>
        /// Rack gate block, sized from RackGate.
        /// </summary>
        public CommandEventArgs<ActivatorCollection> ViewXmlFile
        {
            get
            {
                return regionTimer;
            }
        }
        /// <summary>
        /// Degenerative reverb block, sized from DegenerativeReverb.
        /// </summary>
        public CommandEventArgs<OptionsContext> BatchBuildResource
        {
            get
            {
                return titlePath;
            }
        }
        /// <summary>
        /// Lissajous phase scope block, sized from LissajousPhaseScope.
        /// </summary>
        public CommandEventArgs<Condition> ProcessVector
        {
            get
            {
                return tooltipInstance;
            }
        }
        /// <summary>
        /// Jellyfish phase scope block, sized from JellyfishPhaseScope.
        /// </summary>
        public CommandEventArgs<GroupCollection> ViewDialog
        {
            get
            {
                return writeUrl;
            }
        }
        /// <summary>
        /// Amp cab block, sized from AmpCab.
        /// </summary>
        public CommandEventArgs<ControlContext> ChangeToolbar
        {
            get
            {
                return requestOn;
            }
        }
        /// <summary>
        /// Bass amp block, sized from BassAmp.
        /// </summary>
        public CommandEventArgs<GroupList> CheckStore
        {
            get
            {
                return bookmarkCount;
            }
        }
        /// <summary>
        /// Tape echo block, sized from TapeEcho.
        /// </summary>
        public CommandEventArgs<StoreList> CopyDockingPane
        {
            get
            {
                return groupTable;
            }
        }
        /// <summary>
        /// 8-biquad M-EQ block, sized from MEq8.
        /// </summary>
        public CommandEventArgs<TextFileOptions> SearchDevice
        {
            get
            {
                return registerSymbol;
            }
        }
        /// <summary>
        /// 16-biquad M-EQ block, sized from MEq16.
        /// </summary>
        public CommandEventArgs<TextFileFactory> EnableComponent
        {
            get
            {
                return registerTimer;
            }
        }
        /// <summary>
        /// 24-biquad M-EQ block, sized from MEq24.
        /// </summary>
        public CommandEventArgs<ToolboxSerializer> FreeDialog
        {
            get
            {
                return darkWait;
            }
        }
        /// <summary>
        /// Ping pong delay block, sized from PingPongDelay.
        /// </summary>
        public CommandEventArgs<ClientDictionary> IncreaseTemplate
        {
            get
            {
                return controlSwitch;
            }
        }
        /// <summary>
        /// Stereo monitoring block, sized from StereoMonitoring.
        /// </summary>
        public CommandEventArgs<StreamService> OrderActivity
        {
            get
            {
                return listenState;
            }
        }
        /// <summary>
        /// Multi-format monitoring block, sized from MultiFormatMonitoring; the last block the loop
        /// sends before hello.ReduceSelection.
        /// </summary>
        public CommandEventArgs<DomainSerializer> TestBookmark
        {
            get
            {
                return sendContract;
            }
        }

        /// <summary>
        /// Built on the shared mb in the constructor, like most of the other collaborators.
        /// </summary>
        public AddinOptions EnableConfig
        {
            get
            {
                return passwordInstance;
            }
        }
        #endregion
    }
}
