/*
 * Builds and drives the control functions for one channel's dynamics section, which runs as a
 * compressor, a limiter or a de-esser, with a gate alongside. The constructor creates one generic
 * function per parameter and files each into one of three reset lists. It also wires filter-type
 * cycle switches, link-bus selectors and key-solo helpers. The update methods read current
 * function values and, under the cancelList lock, write them into the DynamicsProcess that
 * ListWindow returns; DisposeMenu creates that process and SaveFunction removes it. Validity
 * methods enable only the functions that matter in the current mode, FreeClient computes biquad
 * coefficients for the filter graphs, and the nested classes route link-bus group numbers and solo
 * output slots to the live process.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib.Ranges;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Subclasses supply three things: the trace source, the process to create for the channel, and
    /// how to remove it. Two flags decide which parameter set is live. DeployDialog is the de-esser
    /// mode and DetachMemory is the limiter mode. Where both are checked, as in ReduceXmlFile,
    /// de-esser mode takes precedence. Nearly every update method returns quietly when no process
    /// exists, so the method can be called before DisposeMenu without effect.
    /// </summary>
    internal abstract class AssistantStream : OptionsDesigner, GroupInfo
    {
        #region ======== Static Variables =======
        /// <summary>
        /// Equals 1/√2, about 0.7071. FreeClient passes it as the Q of its second-order low-pass
        /// and high-pass sections, which is the well-known maximally flat (Butterworth) Q for a
        /// single second-order stage.
        /// </summary>
        private static readonly double sessionEnabled = 1d / Math.Sqrt(2);
        /// <summary>
        /// IncreaseLine writes this sidechain type in limiter mode. The static constructor also
        /// uses it to decide the read-only limiter peak-mode LED, which is On unless the value is
        /// FeedForwardRms.
        /// </summary>
        private static readonly DynamicsCompSidechainType uriAvailable = DynamicsCompSidechainType.FeedForwardTruePeak;
        /// <summary>
        /// Assigned only in the static constructor, where it is set to false. It is passed to the
        /// base constructor and also gates UncheckClient, so while it stays false UncheckClient is
        /// false.
        /// </summary>
        private static readonly bool timerInitialized;
        /// <summary>
        /// ExtractXmlFile writes this very large ratio to the DSP in limiter mode. The static
        /// DynamicsLimiterRatio display function uses the same value for all three of its numeric
        /// arguments.
        /// </summary>
        private const float currentValues = 1e12f;
        private const float propStoreID = 0f;
        private const float versionMap = 0f;
        private const float nextPath = 0f;
        private const float parentOptions = 0;
        private const float windowList = 0;
        private const float dataHandle = 2;
        /// <summary>
        /// The gate ratio written by EditPackage when expander mode is off. It is also the upper
        /// end of the gate ratio display, where Math.Max(2f, 20f) gives 20.
        /// </summary>
        private const float parentPropStore = 20f;
        private const float keywordsCollection = 0f;
        /// <summary>
        /// The gate hysteresis in dB that ReplaceOutline writes when gate peak detection is on and
        /// expander mode is off.
        /// </summary>
        private const float lastNode = 12;
        /// <summary>
        /// The gate hysteresis in dB that ReplaceOutline writes when gate peak detection is off and
        /// expander mode is off.
        /// </summary>
        private const float cancelToken = 6;
        private const float rootAddress = 3;
        #endregion
        #region ======= Private Readonly Variables =======
        /// <summary>
        /// These are shared, read-only display values. ConnectMemory forces 0 onto the gate knee,
        /// and RemoveAspect sends 2 or 20 to the gate ratio display.
        /// </summary>
        private static readonly RealValueEventArgs syncObjectSet = new RealValueEventArgs(0d);
        private static readonly RealValueEventArgs messageAvailable = new RealValueEventArgs(2d);
        private static readonly RealValueEventArgs cancelMap = new RealValueEventArgs(20d);
        /// <summary>
        /// The lookahead delay function. CopyLine reads it, but only outside limiter mode. It
        /// belongs to the compressor reset list.
        /// </summary>
        private readonly ActivityList namePosition;
        private readonly VectorResolver keywordsInitialized;
        private readonly DeviceScope windowCache;
        private readonly DirectoryResolver pathCache;
        /// <summary>
        /// The compressor filter-type enum. ReplaceAspect reads it to decide whether bandwidth is
        /// editable, and RegisterWindow and AddActivity map it to a DSP filter type.
        /// </summary>
        private readonly GroupSite variableInstance;
        private readonly GroupLoader handlerID;
        private readonly ServerScope queryList;
        private readonly LineInvoker cancelInstance;
        private readonly ConnectionScope childManager;
        private readonly TemplateCollection outputDisposed;
        private readonly ProjectEventArgs nameInitialized;
        private readonly DiskEditor idPosition;
        private readonly DriveContext nextHandler;
        private readonly AddinLoader firstVersion;
        private readonly WindowTree childId;
        /// <summary>
        /// The compressor auto make-up toggle, read through JoinDialog. When it is on, outside
        /// limiter mode, the make-up gain is computed from threshold and ratio, and the manual
        /// make-up function in childId is locked for input.
        /// </summary>
        private readonly StoreSite nextNode;
        /// <summary>
        /// The limiter-mode toggle, read through DetachMemory. Most compressor write methods use it
        /// to choose between the compressor and limiter functions, or a fixed limiter value.
        /// </summary>
        private readonly BuilderFactory managerHandle;
        private readonly ConfigFactory generatorID;
        private readonly EditorInvoker lineCount;
        private readonly MenuQueue nameEnabled;
        private readonly NodeQueue previousMessage;
        private readonly ServerScope nodeHeader;
        private readonly ControlToken variableMap;
        private readonly TeltanexProvider parentReason;
        private readonly OutlineConverter lockMap;
        private readonly ToolboxDictionary pathLength;
        /// <summary>
        /// The de-esser mode toggle, read through DeployDialog. It is stored directly with
        /// base.StoreFunction, so it is not in any reset list, and the DeEsser reset does not
        /// change the mode.
        /// </summary>
        private readonly CommandSerializer logMap;
        private readonly FormDesigner userDataLength;
        private readonly EmulatorEventArgs windowSet;
        private readonly ConditionType pathList;
        private readonly NetworkDesigner previousLock;
        private readonly EmulatorLayout colorCollection;
        private readonly FormCollection categoryToken;
        private readonly AddinStack sessionSet;
        private readonly LineList outputLength;
        private readonly ServerProvider parentContainer;
        private readonly PageResolver lastVariable;
        private readonly ImageInvoker firstFilter;
        private readonly XmlFileEventArgs syncObjectHandle;
        private readonly FileAttribute messageSet;
        private readonly DirectoryOptions sessionList;
        private readonly AssemblyInfo nameTokenAndreasonCount;
        private readonly DockingPaneToken reasonCountAndreasonCount;
        private readonly StreamService syncObjectLengthAndreasonCount;
        private readonly DriveList activeKeywordsAndreasonCount;
        private readonly AssemblyDictionary activeNamesAndreasonCount;
        private readonly OptionsSerializer colorEnabledAndreasonCount;
        private readonly DiskStack reasonInstanceAndreasonCount;
        private readonly ClientManager keywordsAndreasonCount;
        /// <summary>
        /// A read-only gate ratio display. RemoveAspect sends it 2 in expander mode and 20
        /// otherwise, matching what EditPackage writes.
        /// </summary>
        private readonly ReadonlyRealAssignerFunction firstIdAndreasonCount;
        /// <summary>
        /// These are the three meter functions. The compressor section's meter uses slot 0, the
        /// gate gain meter uses slot 1 and the gate status meter uses slot 2. RemoveIcon refreshes
        /// their source info.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction parentDataAndreasonCount;
        private readonly GroupAwareMeterAssignerFunction firstManager;
        private readonly GroupAwareMeterAssignerFunction wrapperCacheAndreasonCount;
        /// <summary>
        /// These are the four filter-graph displays: compressor (handlerAvailable…), limiter
        /// (wrapperLength…), de-esser (optionsCache…) and gate (nextKeywords…). FreeClient fills
        /// each one with two coefficient sets, and EditPlugin turns each one on or off from the
        /// section's In and FilterIn states.
        /// </summary>
        private readonly SymbolSerializer handlerAvailableAndreasonCount;
        private readonly SymbolSerializer wrapperLengthAndreasonCount;
        private readonly SymbolSerializer optionsCacheAndreasonCount;
        private readonly SymbolSerializer nextKeywordsAndreasonCount;
        private readonly ConfigEventArgs nameInstanceAndreasonCount;
        private readonly ConfigEventArgs windowCollectionAndreasonCount;
        /// <summary>
        /// The link-bus queues and their group routers are created only for slave regularity and
        /// stay null otherwise. Every use in this class therefore checks for null or uses ?..
        /// </summary>
        private readonly IconQueue generatorListAndreasonCount;
        private readonly SymbolLoader managerListAndreasonCount;
        private readonly XmlFileSite uriInitializedAndreasonCount;
        private readonly IconQueue activeSyncObjectAndreasonCount;
        private readonly SymbolLoader lockInitializedAndreasonCount;
        private readonly DomainStream previousLineAndreasonCount;
        /// <summary>
        /// These are the reset lists, one each for the compressor (which also holds the limiter
        /// functions), the gate and the de-esser. ReduceTreeNode, ReplaceBookmark and InsertAddin
        /// fill them, and the three SelectiveResetGenericFunction instances at the end of the
        /// constructor consume them.
        /// </summary>
        private readonly List<GenericFunction> propStoreInstanceAndreasonCount = new List<GenericFunction>();
        private readonly List<GenericFunction> currentGeneratorAndreasonCount = new List<GenericFunction>();
        private readonly List<GenericFunction> lineLengthAndreasonCount = new List<GenericFunction>();
        #endregion
        #region ========== Private Variables ==========
        /// <summary>
        /// GroupInfo.FormatPath sets this, and ConfigEventArgs.OrderDeployment reads it. It stays
        /// null until FormatPath runs, so solo-bus queries must come after that call.
        /// </summary>
        private SoloBusToFeed lineToken;
        #endregion
        #region ========== Private Readonly Variables ==========
        /// <summary>
        /// Maps each front-panel filter type to a switch-name suffix and its legends.
        /// DeployAssistant looks up every type in the list it is given with the dictionary indexer,
        /// so any type missing here throws KeyNotFoundException during construction.
        /// </summary>
        private static readonly Dictionary<DynamicsFilterType, Tuple<string, string[]>> syncObjectList = new Dictionary<DynamicsFilterType, Tuple<string, string[]>>()
        {
            { DynamicsFilterType.LowPass12, new Tuple<string, string[]>(".LowPass12", new [] { "LP12", "Low Pass 12", "Low Pass 12dB/oct"}) },
            { DynamicsFilterType.LowPass18, new Tuple<string, string[]>(".LowPass18", new [] { "LP18", "Low Pass 18", "Low Pass 18dB/oct"}) },
            { DynamicsFilterType.LowPass24, new Tuple<string, string[]>(".LowPass24", new [] { "LP24", "Low Pass 24", "Low Pass 24dB/oct"}) },
            { DynamicsFilterType.HighPass12, new Tuple<string, string[]>(".HighPass12", new [] { "HP12", "High Pass 12", "High Pass 12dB/oct"}) },
            { DynamicsFilterType.HighPass18, new Tuple<string, string[]>(".HighPass18", new [] { "HP18", "High Pass 18", "High Pass 18dB/oct"}) },
            { DynamicsFilterType.HighPass24, new Tuple<string, string[]>(".HighPass24", new [] { "HP24", "High Pass 24", "High Pass 24dB/oct"}) },
            { DynamicsFilterType.BandPass, new Tuple<string, string[]>(".BandPass", new [] { "BP", "Band Pass"}) },
            { DynamicsFilterType.BandStop, new Tuple<string, string[]>(".BandStop", new [] { "BS", "Band Stop"}) },
        };
        /// <summary>
        /// These are the key-solo legend sets. The compressor key solo starts with childContainer
        /// and switches to filterHandle in de-esser mode through DisposeAssistant. The gate key
        /// solo always uses nextQuery.
        /// </summary>
        private static readonly string[] childContainer = new [] { "Solo", "Key Solo", "Comp Key Solo" };
        private static readonly string[] filterHandle = new [] { "Solo", "Key Solo", "DeEsser Key Solo" };
        private static readonly string[] nextQuery = new [] { "Solo", "Key Solo", "Gate Key Solo" };
        /// <summary>
        /// Link-bus legends. Entry 0 (off) uses the fixed texts, and entries 1 to 32 are produced
        /// from the three format strings with a bus number.
        /// </summary>
        private static readonly string[] previousCategory = new [] { "OFF", "LB OFF", "Link Bus OFF" };
        private static readonly FormattedLegendCache userDataHeader = new FormattedLegendCache(new[] { "{0}", "LB{0}", "Link Bus {0}" });
        #endregion
        #region ======== Protected Constant Variables =======
        /// <summary>
        /// The highest link-bus number. ReplaceTeltanex and UnregisterImage both run 0 to 32
        /// inclusive, which gives 33 entries where entry 0 means off.
        /// </summary>
        protected const int activeGenerator = 32;
        #endregion
        #region ========== Protected Abstract Functions and Methods ==========
        /// <summary>
        /// Override to return the specific <see cref="SeverityTraceSource"/> for this <see cref="AssistantStream"/> instance.
        /// </summary>
        /// <returns> The <see cref="SeverityTraceSource"/> for this <see cref="AssistantStream"/> instance.</returns>
        protected abstract SeverityTraceSource ViewAction();

        /// <summary>
        /// Override to return the appropriate <see cref="DynamicsProcess"/> for this <see cref="AssistantStream"/> instance.
        /// </summary>
        /// <returns> The <see cref="DynamicsProcess"/> for this <see cref="AssistantStream"/> instance.</returns>
        protected abstract DynamicsProcess ListWindow();

        /// <summary>
        /// Remove the specified <see cref="DynamicsProcess"/> plugin from this Audio Channel.
        /// </summary>
        /// <param name="dynamicsProcess">The <see cref="DynamicsProcess"/> to be removed.</param>
        protected abstract void RemovePlugin(DynamicsProcess dynamicsProcess);
        #endregion
        #region ========== Static Constructors ==========
        /// <summary>
        /// Runs once per process before the type is first used, so these per-console read-only
        /// functions exist only once, however many channels are built. They display the limiter's
        /// and de-esser's fixed parameters, which have no user control. Limiter items take a red
        /// base colour and de-esser items orange, the same colours the instance constructor uses
        /// when it stores those sections' functions.
        /// </summary>
        static AssistantStream()
        {
            timerInitialized = false;
            // Because uriAvailable is FeedForwardTruePeak, the condition evaluates to
            // LedStatus.On.
            AssignerFunction dynamicsLimiterPeakMode = new ReadonlyLedAssignerFunction("DynamicsLimiterPeakMode",
                AssignerRegularity.PerConsole, 0, 0,
                uriAvailable == DynamicsCompSidechainType.FeedForwardRms ? LedStatus.Off : LedStatus.On,
                null,
                default(LedColourType));

            dynamicsLimiterPeakMode.AddLegends(StandardLegends.DynPeakModeLegends);
            dynamicsLimiterPeakMode.SetBaseColour(LedColourType.Red, true);

            AssignerFunction dynLimiterRatio = new ReadonlyRealAssignerFunction("DynamicsLimiterRatio",
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsPercentRatio, currentValues, currentValues, currentValues,
                null, false);

            dynLimiterRatio.AddLegends(StandardLegends.DynRatioLegends);
            dynLimiterRatio.SetBaseColour(LedColourType.Red, true);

            // Knee, attack and hold for the limiter are display-only here. In limiter mode,
            // ListProject, UnregisterTeltanex and ListMethod all write 0 to the DSP.
            AssignerFunction dynLimiterKnee = new ReadonlyRealAssignerFunction("DynamicsLimiterKnee",
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, 0.0, 0.0, 0.0, null, false);

            dynLimiterKnee.AddLegends(StandardLegends.DynKneeLegends);
            dynLimiterKnee.SetBaseColour(LedColourType.Red, true);

            AssignerFunction dynLimiterAttack = new ReadonlyRealAssignerFunction("DynamicsLimiterAttack",
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsTime, 0.0, 0.0, 100.0, null, false);

            dynLimiterAttack.AddLegends(StandardLegends.DynAttackLegends);
            dynLimiterAttack.SetBaseColour(LedColourType.Red, true);

            AssignerFunction dynLimiterHold = new ReadonlyRealAssignerFunction("DynamicsLimiterHold",
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsTime, 0.0, 0.0, 1000.0, null, false);

            dynLimiterHold.AddLegends(StandardLegends.DynHoldLegends);
            dynLimiterHold.SetBaseColour(LedColourType.Red, true);

            AssignerFunction dynLimiterAutoMakeup = new ReadonlyLedAssignerFunction("DynamicsLimiterAutoMakeUp",
                AssignerRegularity.PerConsole, 0, 0,
                LedStatus.Off, null, default(LedColourType));

            dynLimiterAutoMakeup.AddLegends(StandardLegends.DynAutoMakeUpGainLegends);
            dynLimiterAutoMakeup.SetBaseColour(LedColourType.Red, true);

            // In limiter mode, CopyLine writes a lookahead delay of 0 to the DSP, whatever the
            // lookahead function holds.
            AssignerFunction dynLimiterLookaheadDelay = new ReadonlyRealAssignerFunction("DynamicsLimiterLookaheadDelay",
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsTime, 0.0, 0.0, 10.0, null, false);

            dynLimiterLookaheadDelay.AddLegends(StandardLegends.DelayLegends);
            dynLimiterLookaheadDelay.SetBaseColour(LedColourType.Red, true);

            // The de-esser knee uses 3 for all three numeric arguments, and the de-esser filter-in
            // LED below is fixed On. Neither has a matching write method in this class.
            AssignerFunction dynDeEsserKnee = new ReadonlyRealAssignerFunction("DynamicsDeEsserKnee",
                AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, 3, 3, 3, null, false);

            dynDeEsserKnee.AddLegends(StandardLegends.DynKneeLegends);
            dynDeEsserKnee.SetBaseColour(LedColourType.Orange, true);

            AssignerFunction dynDeEsserFilterIn = new ReadonlyLedAssignerFunction("DynamicsDeEsserFilterIn",
                AssignerRegularity.PerConsole, 0, 0,
                LedStatus.On, null, default(LedColourType));

            dynDeEsserFilterIn.AddLegends(StandardLegends.DynFiltersInLegends);
            dynDeEsserFilterIn.SetBaseColour(LedColourType.Orange, true);
        }
        #endregion
        #region ========== Constructors ==========
        /// <summary>
        /// The order of steps matters. Every function must be created and stored before the
        /// validity and graph routines at the end run, because those routines dereference nearly
        /// every field. The name prefixes every function name; for example, "Ch" yields
        /// "ChCompThreshold", "ChLimiterMode", "ChDeEsserRatio" and "ChGateHold". The keywords
        /// argument offsets the link-bus legend numbers. The activeKeywords and reasonInstance
        /// arguments reach the link-bus queues only on slave regularity.
        /// </summary>
        protected AssistantStream(string name,
            AssignerRegularity regulariy, int regular, AutoSection generator, bool activeName,
            DirectoryScope activeKeywords, DirectoryScope reasonInstance, int keywords)
            : base(regulariy, regular, generator, LedColourType.Red, timerInitialized)
        {
            #region Lookahead
            // The lookahead delay is stored directly and added to the compressor reset list by
            // hand rather than through ReduceTreeNode.
            StoreFunction(namePosition = new ActivityList($"{name}LookaheadDelay",
                regulariy, regular, 0, this));
            propStoreInstanceAndreasonCount.Add(namePosition);
            #endregion

            #region Compressor
            var prefix = $"{name}Comp";

            // ReduceTreeNode stores each compressor function and also adds it to the compressor
            // reset list. The "In" function additionally takes the activeName flag.
            ReduceTreeNode(keywordsInitialized = new VectorResolver($"{prefix}In",
                regulariy, regular, 0, activeName, this));
            ReduceTreeNode(windowCache = new DeviceScope($"{prefix}UseExtKey",
                regulariy, regular, 0, this));
            ReduceTreeNode(pathCache = new DirectoryResolver($"{prefix}FilterIn",
                regulariy, regular, 0, this));

            ReduceTreeNode(queryList = new ServerScope($"{prefix}FilterBandwidth",
                regulariy, regular, 0, this));
            ReduceTreeNode(variableInstance = new GroupSite($"{prefix}FilterType",
                regulariy, regular, 0, this));
            ReduceTreeNode(handlerID = new GroupLoader($"{prefix}FilterFreq",
                regulariy, regular, 0, this));

            ReduceTreeNode(cancelInstance = new LineInvoker($"{prefix}PeakMode",
                regulariy, regular, 0, this));
            ReduceTreeNode(childManager = new ConnectionScope($"{prefix}Threshold",
                regulariy, regular, 0, this));
            ReduceTreeNode(outputDisposed = new TemplateCollection($"{prefix}Ratio",
                regulariy, regular, 0, this));
            ReduceTreeNode(nameInitialized = new ProjectEventArgs($"{prefix}Knee", regulariy,
                regular, 0, this));
            ReduceTreeNode(idPosition = new DiskEditor($"{prefix}Attack",
                regulariy, regular, 0, this));
            ReduceTreeNode(nextHandler = new DriveContext($"{prefix}Hold",
                regulariy, regular, 0, this));
            ReduceTreeNode(firstVersion = new AddinLoader($"{prefix}Release",
                regulariy, regular, 0, this));
            ReduceTreeNode(childId = new WindowTree($"{prefix}MakeUp",
                regulariy, regular, 0, this));
            ReduceTreeNode(nextNode = new StoreSite($"{prefix}AutoMakeUp",
                regulariy, regular, 0, this));


            // Sets the emulator colour for the compressor filter type, then builds a cycle switch
            // plus one direct switch for each type in GroupSite.nextQuery.
            variableInstance.UncheckEmulator(LedColourType.Red);
            DeployAssistant(variableInstance, GroupSite.nextQuery);
            #endregion

            #region Link Bus
            // Link-bus group routing exists only on slave regularity. XmlFileSite forwards group
            // numbers to the compressor's read and write groups.
            if (regulariy.IsSlaveRegularity())
            {
                uriInitializedAndreasonCount = new XmlFileSite(this);
                generatorListAndreasonCount = new IconQueue(activeKeywords, uriInitializedAndreasonCount);
            }

            // The link-bus selector is created whether or not the queue exists, so on non-slave
            // regularity it receives a null queue. UnregisterImage then attaches 33 numbered
            // switches to it.
            ReduceTreeNode(managerListAndreasonCount = new SymbolLoader($"{prefix}LinkBus",
                regulariy, regular, 0, base.AutoSection, activeGenerator, generatorListAndreasonCount));
            UnregisterImage(managerListAndreasonCount, keywords);
            #endregion

            #region Key Solo
            // The compressor key-solo helper. It registers its PluginDictionary through
            // ReduceTreeNode, so the key solo joins the compressor reset list. It reports output
            // slot 1 when solo routing asks for a slot.
            nameInstanceAndreasonCount = new ConfigEventArgs(this, $"{prefix}KeySolo", regulariy, regular, 0,
                childContainer, 1, ReduceTreeNode);

            new LatchToMomentarySwitch($"{prefix}KeySolo", Regularity, Regular, 0, $"{prefix}MomentaryKeySolo");
            #endregion

            // The compressor section's meter reads meter slot 0. It is kept in
            // parentDataAndreasonCount so that RemoveIcon can refresh its source.
            var peakGainMeterAssignerFunction = new SolutionList($"{prefix}DeEsserGainMeter",
                regulariy, regular, 0, this, null, 0, DisplayAs.DisplayAsGain);
            base.StoreAssignerFunction(parentDataAndreasonCount = peakGainMeterAssignerFunction, LedColourType.Red);

            // The compressor filter-graph display. FreeClient later fills its two stages, and
            // ViewDockingPane switches it on or off.
            base.StoreAssignerFunction(handlerAvailableAndreasonCount = new SymbolSerializer($"{prefix}FilterGraph",
                regulariy, regular, 0, 2), LedColourType.Red);
            #region Limiter

            // Limiter functions also go through ReduceTreeNode, so the compressor reset also
            // resets every limiter control.
            prefix = $"{name}Limiter";

            ReduceTreeNode(managerHandle = new BuilderFactory($"{prefix}Mode",
                regulariy, regular, 0, this));

            ReduceTreeNode(generatorID = new ConfigFactory($"{prefix}UseExtKey",
                regulariy, regular, 0, this));

            // Advanced Filter
            ReduceTreeNode(lineCount = new EditorInvoker($"{prefix}FilterIn",
                regulariy, regular, 0, this));
            ReduceTreeNode(nodeHeader = new ServerScope($"{prefix}FilterBandwidth",
                regulariy, regular, 0, this));
            ReduceTreeNode(nameEnabled = new MenuQueue($"{prefix}FilterType",
                regulariy, regular, 0, this));
            ReduceTreeNode(previousMessage = new NodeQueue($"{prefix}FilterFreq",
                regulariy, regular, 0, this));

            // Limiter
            ReduceTreeNode(variableMap = new ControlToken($"{prefix}Threshold",
                regulariy, regular, 0, this));
            ReduceTreeNode(parentReason = new TeltanexProvider($"{prefix}Release",
                regulariy, regular, 0, this));
            ReduceTreeNode(lockMap = new OutlineConverter($"{prefix}MakeUp",
                regulariy, regular, 0, this));

            // Builds the same kind of cycle and per-type switches for the limiter filter type,
            // using MenuQueue.nextQuery.
            nameEnabled.UncheckEmulator(LedColourType.Red);
            DeployAssistant(nameEnabled, MenuQueue.nextQuery);

            base.StoreAssignerFunction(wrapperLengthAndreasonCount = new SymbolSerializer($"{prefix}FilterGraph",
                regulariy, regular, 0, 2), LedColourType.Red);

            // Must run after both the compressor and limiter threshold and make-up functions
            // exist, because it reads their assigner ids.
            ChangeStore(name, regulariy, regular);
            #endregion

            #region DeEsser
            // The de-esser functions use InsertAddin with orange, so they land in the de-esser
            // reset list. The de-esser mode function is the exception, as noted on logMap.
            prefix = $"{name}DeEsser";

            // Mode
            base.StoreFunction(logMap = new CommandSerializer($"{prefix}Mode",
                regulariy, regular, 0, this), LedColourType.Orange);

            // Advanced Filter
            InsertAddin(pathLength = new ToolboxDictionary($"{prefix}In",
                regulariy, regular, 0, activeName, this), LedColourType.Orange);

            InsertAddin(pathList = new ConditionType($"{prefix}FilterBandwidth",
                regulariy, regular, 0, this), LedColourType.Orange);
            InsertAddin(userDataLength = new FormDesigner($"{prefix}FilterType",
                regulariy, regular, 0, this), LedColourType.Orange);
            InsertAddin(windowSet = new EmulatorEventArgs($"{prefix}FilterFreq",
                regulariy, regular, 0, this), LedColourType.Orange);

            // Peak Detection
            InsertAddin(previousLock = new NetworkDesigner($"{prefix}PeakMode",
                regulariy, regular, 0, this), LedColourType.Orange);

            // Limiter
            InsertAddin(colorCollection = new EmulatorLayout($"{prefix}Threshold",
                regulariy, regular, 0, this), LedColourType.Orange);
            InsertAddin(categoryToken = new FormCollection($"{prefix}Ratio",
                regulariy, regular, 0, this), LedColourType.Orange);
            InsertAddin(sessionSet = new AddinStack($"{prefix}SplitMode",
                regulariy, regular, 0, this), LedColourType.Orange);

            // Adds a press-and-hold switch for the de-esser mode function, registered under the
            // "PressHold." name prefix.
            new PressHoldSwitch($"{prefix}Mode",
                regulariy, regular, 0, AssignerFunctionLocation.Here, $"PressHold.{prefix}Mode");

            // Builds the cycle and per-type filter switches for the de-esser filter type, using
            // FormDesigner.nextQuery.
            userDataLength.UncheckEmulator(LedColourType.Orange);
            DeployAssistant(userDataLength, FormDesigner.nextQuery);

            base.StoreAssignerFunction(optionsCacheAndreasonCount = new SymbolSerializer($"{prefix}FilterGraph",
                regulariy, regular, 0, 2), LedColourType.Orange);
            #endregion
            #region Gate
            // Gate functions use ReplaceBookmark with yellow, which stores each one and adds it to
            // the gate reset list.
            prefix = $"{name}Gate";

            // Advanced Filter
            ReplaceBookmark(outputLength = new LineList($"{prefix}In",
                regulariy, regular, 0, activeName, this), LedColourType.Yellow);
            ReplaceBookmark(parentContainer = new ServerProvider($"{prefix}UseExtKey",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(lastVariable = new PageResolver($"{prefix}FilterIn",
                regulariy, regular, 0, this), LedColourType.Yellow);

            ReplaceBookmark(messageSet = new FileAttribute($"{prefix}FilterBandwidth",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(firstFilter = new ImageInvoker($"{prefix}FilterType",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(syncObjectHandle = new XmlFileEventArgs($"{prefix}FilterFreq",
                regulariy, regular, 0, this), LedColourType.Yellow);

            // Peak Detection
            ReplaceBookmark(sessionList = new DirectoryOptions($"{prefix}PeakMode",
                regulariy, regular, 0, this), LedColourType.Yellow);

            // Gate
            ReplaceBookmark(nameTokenAndreasonCount = new AssemblyInfo($"{prefix}Threshold",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(reasonCountAndreasonCount = new DockingPaneToken($"{prefix}Knee",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(syncObjectLengthAndreasonCount = new StreamService($"{prefix}Attack",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(activeKeywordsAndreasonCount = new DriveList($"{prefix}Hold",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(activeNamesAndreasonCount = new AssemblyDictionary($"{prefix}Release",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(colorEnabledAndreasonCount = new OptionsSerializer($"{prefix}Range",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(reasonInstanceAndreasonCount = new DiskStack($"{prefix}ExpanderMode",
                regulariy, regular, 0, this), LedColourType.Yellow);
            ReplaceBookmark(keywordsAndreasonCount = new ClientManager($"{prefix}InvertMode",
                regulariy, regular, 0, this), LedColourType.Yellow);

            // The gate ratio display shows whole numbers. Math.Min and Math.Max of 2 and
            // parentPropStore give the bounds 2 and 20.
            base.StoreAssignerFunction(firstIdAndreasonCount = new ReadonlyRealAssignerFunction($"{prefix}Ratio",
                regulariy, regular, 0, DisplayAs.DisplayAsInt, 20, Math.Min(2f, parentPropStore), Math.Max(2f, parentPropStore)), LedColourType.Yellow);
            firstFilter.UncheckEmulator(LedColourType.Yellow);
            DeployAssistant(firstFilter, ImageInvoker.nextQuery);

            // The gate link bus is slave-only like the compressor's. Its queue starts with
            // IncreaseProject true, while the compressor queue's flag is set later by
            // DisposeAssistant.
            if (regulariy.IsSlaveRegularity())
            {
                previousLineAndreasonCount = new DomainStream(this);
                activeSyncObjectAndreasonCount = new IconQueue(reasonInstance, previousLineAndreasonCount) { IncreaseProject = true };
            }

            // Unlike the compressor selector, this one is created first and stored through
            // ReplaceBookmark afterwards, so it still lands in the gate reset list before its 33
            // switches are attached.
            lockInitializedAndreasonCount = new SymbolLoader($"{prefix}LinkBus",
                regulariy, regular, 0, base.AutoSection, activeGenerator, activeSyncObjectAndreasonCount);
            ReplaceBookmark(lockInitializedAndreasonCount, LedColourType.Yellow);
            UnregisterImage(lockInitializedAndreasonCount, keywords);

            // The gate key-solo helper uses the gate legends and output slot 2. It registers
            // through ReplaceBookmark, so the key solo resets with the gate.
            windowCollectionAndreasonCount = new ConfigEventArgs(this, $"{prefix}KeySolo", regulariy, regular, 0,
                nextQuery, 2, ReplaceBookmark);
            new LatchToMomentarySwitch($"{prefix}KeySolo", Regularity, Regular, 0, $"{prefix}MomentaryKeySolo");

            // The gate gain meter reads meter slot 1 and the gate status meter below reads slot 2.
            // Both are kept in fields for RemoveIcon and for SearchResource's validity.
            var peakLevelAssignerFunction = new SolutionList($"{prefix}GainMeter",
                regulariy, regular, 0, this, null, 1, DisplayAs.DisplayAsGain);
            firstManager = peakLevelAssignerFunction;
            base.StoreAssignerFunction(peakLevelAssignerFunction, LedColourType.Yellow);

            var gateMeter = new SolutionList($"{prefix}StatusMeter",
                regulariy, regular, 0, this, null, 2, DisplayAs.DisplayAsGain);
            wrapperCacheAndreasonCount = gateMeter;
            base.StoreAssignerFunction(gateMeter, LedColourType.Yellow);
            base.StoreAssignerFunction(nextKeywordsAndreasonCount = new SymbolSerializer($"{prefix}FilterGraph",
                regulariy, regular, 0, 2), LedColourType.Yellow);
            #endregion
            #region Reset

            // Either queue in this list may be null on non-slave regularity.
            InsertPane(new List<IconQueue> { generatorListAndreasonCount, activeSyncObjectAndreasonCount });

            // The reset functions are built only after every registration above, so each list
            // already holds all of its section's functions.
            base.StoreFunction(new SelectiveResetGenericFunction($"{name}CompReset", regulariy, regular, 0,
                propStoreInstanceAndreasonCount,
                new[] { "Rset", "Reset", "Reset Comp" }), LedColourType.Red);
            base.StoreFunction(new SelectiveResetGenericFunction($"{name}GateReset", regulariy, regular, 0,
                currentGeneratorAndreasonCount,
                new[] { "Rset", "Reset", "Reset Gate" }), LedColourType.Yellow);
            base.StoreFunction(new SelectiveResetGenericFunction($"{name}DeEsserReset", regulariy, regular, 0,
                lineLengthAndreasonCount,
                new[] { "Rset", "Reset", "Reset DeEsser" }), LedColourType.Orange);
            #endregion

            // Sets up the initial state. Mode validity comes first, then gate validity, then the
            // make-up display and validity, then the gate knee display.
            ReduceXmlFile();
            SearchResource();
            ExitActivity();
            ConnectMemory();


            // UncheckFile is deferred until the format component info exists. A sample-rate change
            // raises EnableFile, which rebuilds all four filter graphs.
            base.CallWhenFormatComponentInfoReady(UncheckFile);
            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += EnableFile;
            // Turns each filter graph on or off and fills it with coefficients from the current
            // function values, covering the compressor, limiter, gate and de-esser.
            ViewDockingPane();
            RegisterWindow();
            SplitStub();
            IncreaseFunction();
            EnableComponent();
            JoinMethod();
            UncheckPane();
            GenerateSelection();
        }
        #endregion
        #region ========== Private (-ish) Properties ==========
        private static double SplitFunction => SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        /// <summary>
        /// Builds one legend array per link-bus position, 0 to 32. Position 0 gets the off legends,
        /// and each other position asks the format cache for its index plus the offset. For
        /// example, with an offset of 8, position 1 uses number 9 and position 32 uses number 40.
        /// </summary>
        private static string[][] ReplaceTeltanex(int nameToken)
        {
            var d = new string[activeGenerator + 1][];
            for (var index = 0; index <= activeGenerator; ++index)
            {
                var command = index + nameToken;
                d[index] = index == 0 ? previousCategory : userDataHeader.GetLegends(command);
            }
            return d;
        }
        /// <summary>
        /// Wraps the base field messageList. The as cast yields null when the field holds something
        /// other than a DynamicsProcess. Every access in this class takes the cancelList lock,
        /// except SortVector.
        /// </summary>
        private DynamicsProcess DisableSymbol
        {
            get => messageList as DynamicsProcess;
            set => messageList = value;
        }
        /// <summary>
        /// The key-solo helpers ask the process for output slots 1 and 2.
        /// </summary>
        public override int NumOutputs => 3;
        public override int NumInputs => 2;


        #endregion
        #region ========== Private (-ish) Functions and Methods ==========
        /// <summary>
        /// Stores the function with the base class and adds it to the compressor reset list. The
        /// colour defaults to null here, while the gate and de-esser helpers below default to
        /// yellow and orange.
        /// </summary>
        private void ReduceTreeNode(GenericFunction nameToken, LedColourType? reasonCount = null)
        {
            base.StoreFunction(nameToken, reasonCount);
            propStoreInstanceAndreasonCount.Add(nameToken);
        }
        private void ReplaceBookmark(GenericFunction nameToken, LedColourType? reasonCount = LedColourType.Yellow)
        {
            base.StoreFunction(nameToken, reasonCount);
            currentGeneratorAndreasonCount.Add(nameToken);
        }
        private void InsertAddin(GenericFunction nameToken, LedColourType? reasonCount = LedColourType.Orange)
        {
            base.StoreFunction(nameToken, reasonCount);
            lineLengthAndreasonCount.Add(nameToken);
        }


        /// <summary>
        /// Creates two forwarding functions driven by the limiter-mode LED, which is turned into 1
        /// when On and 0 when Off. The first covers the compressor and limiter thresholds and the
        /// second covers the compressor and limiter make-up functions, each listed compressor first
        /// and limiter second.
        /// </summary>
        private void ChangeStore(string nameToken, AssignerRegularity reasonCount, int syncObjectLength)
        {
            new FunctionForwardingAssignerFunction<LedValueEventArgs>($"{nameToken}CompLimiterThreshold",
                reasonCount, syncObjectLength, 0, managerHandle.GenericAssignerFunction.Id,
                AssignerFunctionLocation.Here,
                value => value.LedStatus == LedStatus.On ? 1 : 0,
                AssignerFunctionLocation.Here,
                childManager.GenericAssignerFunction.Id, variableMap.GenericAssignerFunction.Id);
            new FunctionForwardingAssignerFunction<LedValueEventArgs>($"{nameToken}CompLimiterMakeUp",
                reasonCount, syncObjectLength, 0, managerHandle.GenericAssignerFunction.Id,
                AssignerFunctionLocation.Here,
                value => value.LedStatus == LedStatus.On ? 1 : 0,
                AssignerFunctionLocation.Here,
                childId.GenericAssignerFunction.Id, lockMap.GenericAssignerFunction.Id);
        }

        /// <summary>
        /// Runs once the format component info is ready. It subscribes PrintAssistant to format
        /// changes and applies it immediately. If the info is still null, nothing is subscribed.
        /// </summary>
        private void UncheckFile()
        {
            if (base.FormatComponentInfo != null)
            {
                base.FormatComponentInfo.FormatComponentChangedEvent += PrintAssistant;
                PrintAssistant();
            }
        }
        /// <summary>
        /// True only when timerInitialized is set and the current format component is of type Xyz.
        /// It decides whether the sidechains are muted and link-bus updates are stubbed.
        /// </summary>
        private bool UncheckClient => timerInitialized && base.FormatComponent is not null && base.FormatComponent.ComponentType == FormatComponentType.Xyz;
        /// <summary>
        /// Reapplies the format-dependent state: each existing link-bus queue gets UpdateStub as
        /// the inverse of UncheckClient, and then both sidechain mute flags are rewritten.
        /// </summary>
        private void PrintAssistant()
        {
            if (generatorListAndreasonCount is not null) generatorListAndreasonCount.UpdateStub = !UncheckClient;
            if (activeSyncObjectAndreasonCount is not null) activeSyncObjectAndreasonCount.UpdateStub = !UncheckClient;
            JoinResource();
            ReduceBuilder();
        }
        /// <summary>
        /// Yields the gate, compressor and de-esser "In" functions, in that order.
        /// </summary>
        public override IEnumerable<PathLoader> LoadDisk()
        {
            yield return outputLength;
            yield return keywordsInitialized;
            yield return pathLength;
        }
        /// <summary>
        /// Creates one cycle switch over the whole list, then one direct switch per type, named
        /// with the function name plus the suffix from syncObjectList. For example, a function
        /// named "ChCompFilterType" gets "ChCompFilterTypeCycle" and "ChCompFilterType.BandPass".
        /// </summary>
        private void DeployAssistant(EnumGenericFunction<DynamicsFilterType> nameToken, List<DynamicsFilterType> reasonCount)
        {
            new EnumToSwitch<DynamicsFilterType>(nameToken.GenericAssignerFunction.Id, nameToken.GenericAssignerFunction.Name + "Cycle",
                StandardLegends.FilterTypeLegends, reasonCount, null, AssignerFunctionLocation.Here, null, null, null, true);

            foreach (var t in reasonCount)
                new EnumToSwitch<DynamicsFilterType>(nameToken.GenericAssignerFunction.Id, nameToken.GenericAssignerFunction.Name + syncObjectList[t].Item1,
                    syncObjectList[t].Item2, t, AssignerFunctionLocation.Here, null, null, true);
        }

        /// <summary>
        /// Creates one RealToSwitch per link-bus value, named with the selector's name, a dot and
        /// the index. Each switch carries its index as its value and takes its legends from
        /// ReplaceTeltanex, so switch 0 shows the off legends.
        /// </summary>
        private void UnregisterImage(SymbolLoader nameToken, int reasonCount)
        {
            var ledCommandLegends = ReplaceTeltanex(reasonCount);
            // One switch is created per table entry, 0 through 32 inclusive, so this loop bound
            // must match the one used in ReplaceTeltanex.
            for (var index = 0; index <= activeGenerator; ++index)
                new RealToSwitch(nameToken.GenericAssignerFunction.Name, nameToken.GenericAssignerFunction.Regularity, nameToken.GenericAssignerFunction.Regular, nameToken.GenericAssignerFunction.Index, nameToken.GenericAssignerFunction.Name + "." + index, ledCommandLegends[index], index);
        }
        /// <summary>
        /// Tells both group routers that the process has appeared or gone. The ?. operator skips
        /// routers that were never created on non-slave regularity.
        /// </summary>
        private void CheckCondition()
        {
            uriInitializedAndreasonCount?.ReplacePage();
            previousLineAndreasonCount?.ReplacePage();
        }
        #endregion
        #region ====== Protected Functions and Methods ====== 
        /// <summary>
        /// Creates the process under the lock and then notifies the link-bus routers so they can
        /// push group numbers. It then applies both sidechain mutes, which were skipped while no
        /// process existed.
        /// </summary>
        protected sealed override void DisposeMenu()
        {
            lock (cancelList) DisableSymbol = ListWindow();
            CheckCondition();
            JoinResource();
            ReduceBuilder();
        }
        /// <summary>
        /// Removes and clears the process under the lock. If there is none, it returns before
        /// notifying the routers, so listeners are told only when a process was actually removed.
        /// </summary>
        protected sealed override void SaveFunction()
        {
            lock (cancelList)
            {
                if (DisableSymbol is null) return;
                RemovePlugin(DisableSymbol);
                DisableSymbol = null;
            }
            CheckCondition();
        }
        /// <summary>
        /// After the base work, re-resolves the meter source for all three meter functions.
        /// </summary>
        public override void RemoveIcon()
        {
            base.RemoveIcon();
            parentDataAndreasonCount.UpdateMeterSourceInfo();
            firstManager.UpdateMeterSourceInfo();
            wrapperCacheAndreasonCount.UpdateMeterSourceInfo();
        }
        #endregion
        #region ========== Private Functions and Methods ==========

        /// <summary>
        /// Forces a value onto the function's display and marks both its input and its output
        /// valid. ConnectMemory uses it to show a gate knee of 0.
        /// </summary>
        private void ResolveRegistry(GenericFunction nameToken, ValueEventArgs reasonCount)
        {
            nameToken.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
            nameToken.GenericAssignerFunction.ForceDisplay(reasonCount);
            nameToken.GenericAssignerFunction.SetOutputValidity(OutputValidity.OutputValid, true);
        }
        /// <summary>
        /// Clears any forced display and re-enables the function. The cast requires the function's
        /// assigner to be a DisableableAssignerFunction; any other type throws
        /// InvalidCastException.
        /// </summary>
        private void HideAssistant(GenericFunction nameToken)
        {
            nameToken.GenericAssignerFunction.ForceDisplay(null);
            ((DisableableAssignerFunction)nameToken.GenericAssignerFunction).SetValidity(true);
        }
        /// <summary>
        /// Converts a bandwidth in octaves N to a filter Q using Q = 1 / (2·sinh(ln2/2 · N)). For N
        /// = 1, sinh(0.3466) ≈ 0.3536, so Q ≈ 1/0.7071 ≈ 1.414. Wider bands give a lower Q: N = 2
        /// gives about 0.667.
        /// </summary>
        private static double InsertTreeNode(double nameToken)
        {
            return 1d / (2 * Math.Sinh(Math.Log(2) / 2 * nameToken));
        }
        /// <summary>
        /// Fills a filter graph with two coefficient sets for the chosen DSP filter type, at the
        /// given frequency, with bandwidth used only by the band types. Most types put the same
        /// coefficients in both stages. The mixed types, such as Lp18, Hp18, the two Lr2 types and
        /// the third-order Butterworth types, fill the stages differently.
        /// </summary>
        private void FreeClient(SymbolSerializer nameToken, DynamicsDspFilterType reasonCount, double syncObjectLength, double activeKeywords)
        {
            var dnl = new BiquadCoeffs[2];
            switch (reasonCount)
            {
                // Both stages hold the same first-order low-pass section.
                case DynamicsDspFilterType.Lp12:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderLpf, syncObjectLength, 0, 0), true);
                    break;
                // Combines a first-order section with a second-order section at Q 1/√2, one of
                // each.
                case DynamicsDspFilterType.Lp18:
                    dnl[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderLpf, syncObjectLength, 0, 0), true);
                    dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, syncObjectLength, 0, sessionEnabled), false);
                    break;
                case DynamicsDspFilterType.Lp24:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, syncObjectLength, 0, sessionEnabled), false);
                    break;
                case DynamicsDspFilterType.Hp12:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderHpf, syncObjectLength, 0, 0), true);
                    break;
                case DynamicsDspFilterType.Hp18:
                    dnl[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderHpf, syncObjectLength, 0, 0), true);
                    dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, syncObjectLength, 0, sessionEnabled), false);
                    break;
                case DynamicsDspFilterType.Hp24:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, syncObjectLength, 0, sessionEnabled), false);
                    break;
                case DynamicsDspFilterType.Bp:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandPass, syncObjectLength, 0, InsertTreeNode(activeKeywords)), true);
                    break;
                case DynamicsDspFilterType.Bs:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandStop, syncObjectLength, 0, InsertTreeNode(activeKeywords)), true);
                    break;
                // The second-order section here uses Q 0.5, and the second stage is flat.
                case DynamicsDspFilterType.LpLr2:
                    dnl[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, syncObjectLength, 0, 0.5), false);
                    dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.Flat, 0, 0, 0), false);
                    break;
                // Same arrangement as LpLr2 with a high-pass section, except that CoeffE of the
                // flat second stage is negated.
                case DynamicsDspFilterType.HpLr2:
                    dnl[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, syncObjectLength, 0, 0.5), false);
                    dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.Flat, 0, 0, 0), false);
                    dnl[1].CoeffE = -dnl[1].CoeffE;
                    break;
                // The third-order Butterworth calculation returns its sections as an array, and
                // the first two elements become the two stages.
                case DynamicsDspFilterType.LpBw3:
                    var c0 = BiquadCoeffCalculator.CalcLowPassButterworthCoeffs(3, syncObjectLength);
                    dnl[0] = c0[0];
                    dnl[1] = c0[1];
                    break;
                case DynamicsDspFilterType.HpBw3:
                    var c1 = BiquadCoeffCalculator.CalcHighPassButterworthCoeffs(3, syncObjectLength);
                    dnl[0] = c1[0];
                    dnl[1] = c1[1];
                    break;
                case DynamicsDspFilterType.LpLr4:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, syncObjectLength, 0, sessionEnabled), false);
                    break;
                case DynamicsDspFilterType.HpLr4:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, syncObjectLength, 0, sessionEnabled), false);
                    break;
                // Uses the band-pass coefficients, passing false as the second argument where the
                // plain Bp case passes true, and negates CoeffE through dnl[1].
                case DynamicsDspFilterType.BpCmpltry:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandPass, syncObjectLength, 0, InsertTreeNode(activeKeywords)), false);
                    dnl[1].CoeffE = -dnl[1].CoeffE;
                    break;
                case DynamicsDspFilterType.BsCmpltry:
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandStop, syncObjectLength, 0, InsertTreeNode(activeKeywords)), false);
                    break;
                // An unmapped type is logged as an error, and both stages are then made flat so
                // the graph still gets valid coefficients.
                default:
                    ViewAction().TraceEvent(TraceEventType.Error, 0, "UpdateFilterGraphFunctionBiquads: Unsupported filter type {0}", reasonCount);
                    dnl[0] = dnl[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.Flat, syncObjectLength, 0, 0), false);
                    break;
            }
            // Stage 0 is written with false as the final argument and stage 1 with true.
            nameToken.InsertBitmap(0, dnl[0], syncObjectLength, false);
            nameToken.InsertBitmap(1, dnl[1], syncObjectLength, true);
        }
        /// <summary>
        /// Handles a sample-rate change by recomputing all four filter graphs. Their on/off states
        /// do not depend on the rate, so they are left unchanged.
        /// </summary>
        private void EnableFile(object nameToken, EventArgs reasonCount)
        {
            RegisterWindow();
            IncreaseFunction();
            JoinMethod();
            GenerateSelection();
        }


        /// <summary>
        /// The compressor sidechain is muted only when UncheckClient is true and de-esser mode is
        /// off.
        /// </summary>
        private void JoinResource()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                    DisableSymbol.Comp.MuteSidechain = UncheckClient && !DeployDialog;
        }
        /// <summary>
        /// The gate sidechain mute follows UncheckClient alone, with no mode check.
        /// </summary>
        private void ReduceBuilder()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                    DisableSymbol.Gate.MuteSidechain = UncheckClient;
        }
        /// <summary>
        /// In limiter mode the DSP lookahead is forced to 0. Otherwise the lookahead function's
        /// value is narrowed to float and written.
        /// </summary>
        public void CopyLine()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.LookaheadDelayMs = DetachMemory ? 0 : (float)namePosition.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value LookaheadDelayMs={2}", Regularity, Regular, DisableSymbol.LookaheadDelayMs);
                }
        }
        /// <summary>
        /// Compressor filter bandwidth is editable only in compressor mode, meaning neither
        /// de-esser nor limiter is active, and only with the BandPass filter type.
        /// </summary>
        public void ReplaceAspect()
        {
            ((DisableableAssignerFunction)queryList.GenericAssignerFunction).SetValidity(!DeployDialog && !DetachMemory && variableInstance.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }
        /// <summary>
        /// Limiter filter bandwidth is editable only in limiter mode without de-esser, and only
        /// with BandPass.
        /// </summary>
        public void SaveEditor()
        {
            ((DisableableAssignerFunction)nodeHeader.GenericAssignerFunction).SetValidity(!DeployDialog && DetachMemory && nameEnabled.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }
        /// <summary>
        /// Gate filter bandwidth depends only on de-esser mode being off and the gate filter type
        /// being BandPass.
        /// </summary>
        public void PublishDisk()
        {
            ((DisableableAssignerFunction)messageSet.GenericAssignerFunction).SetValidity(!DeployDialog && firstFilter.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }
        /// <summary>
        /// De-esser filter bandwidth is editable only in de-esser mode with BandPass.
        /// </summary>
        public void LoadAddin()
        {
            ((DisableableAssignerFunction)pathList.GenericAssignerFunction).SetValidity(DeployDialog && userDataLength.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }

        /// <summary>
        /// Splits the three modes so exactly one is active, with de-esser first, then limiter, then
        /// compressor. For example, with de-esser on and limiter on, deEsserActive is true and
        /// limiterActive and compActive are both false. With only limiter on, limiterActive is
        /// true. The limiter-mode toggle, the compressor "In" function and the link-bus selector
        /// stay enabled in both compressor and limiter modes.
        /// </summary>
        private void ReduceXmlFile()
        {
            var deEsserActive = DeployDialog;
            var limiterActive = DetachMemory && !deEsserActive;
            var compActive = !(deEsserActive || limiterActive);

            // Compressor
            ((DisableableAssignerFunction)namePosition.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)windowCache.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)pathCache.GenericAssignerFunction).SetValidity(compActive);
            ReplaceAspect();
            ((DisableableAssignerFunction)variableInstance.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)handlerID.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)cancelInstance.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)childManager.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)outputDisposed.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)nameInitialized.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)idPosition.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)nextHandler.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)firstVersion.GenericAssignerFunction).SetValidity(compActive);
            ((DisableableAssignerFunction)nextNode.GenericAssignerFunction).SetValidity(compActive);
            handlerAvailableAndreasonCount.SetValidity(compActive);


            // Limiter
            ((DisableableAssignerFunction)generatorID.GenericAssignerFunction).SetValidity(limiterActive);
            ((DisableableAssignerFunction)lineCount.GenericAssignerFunction).SetValidity(limiterActive);
            // Advanced Filter
            SaveEditor();
            ((DisableableAssignerFunction)nameEnabled.GenericAssignerFunction).SetValidity(limiterActive);
            ((DisableableAssignerFunction)previousMessage.GenericAssignerFunction).SetValidity(limiterActive);
            ((DisableableAssignerFunction)variableMap.GenericAssignerFunction).SetValidity(limiterActive);
            ((DisableableAssignerFunction)parentReason.GenericAssignerFunction).SetValidity(limiterActive);
            ((DisableableAssignerFunction)lockMap.GenericAssignerFunction).SetValidity(limiterActive);
            wrapperLengthAndreasonCount.SetValidity(limiterActive);

            // DeEsser
            ((DisableableAssignerFunction)pathLength.GenericAssignerFunction).SetValidity(deEsserActive);
            // Advanced Filter
            LoadAddin();
            ((DisableableAssignerFunction)userDataLength.GenericAssignerFunction).SetValidity(deEsserActive);
            ((DisableableAssignerFunction)windowSet.GenericAssignerFunction).SetValidity(deEsserActive);
            // Peak Detection
            ((DisableableAssignerFunction)previousLock.GenericAssignerFunction).SetValidity(deEsserActive);
            // Limiter
            ((DisableableAssignerFunction)colorCollection.GenericAssignerFunction).SetValidity(deEsserActive);
            ((DisableableAssignerFunction)categoryToken.GenericAssignerFunction).SetValidity(deEsserActive);
            ((DisableableAssignerFunction)sessionSet.GenericAssignerFunction).SetValidity(deEsserActive);
            optionsCacheAndreasonCount.SetValidity(deEsserActive);


            // Mode dependant
            // Compressor and Limiter
            ((DisableableAssignerFunction)managerHandle.GenericAssignerFunction).SetValidity(!deEsserActive);
            ((DisableableAssignerFunction)keywordsInitialized.GenericAssignerFunction).SetValidity(!deEsserActive);
            ((DisableableAssignerFunction)managerListAndreasonCount.GenericAssignerFunction).SetValidity(!deEsserActive);

            // Refreshes make-up gain validity last, because it also depends on de-esser mode.
            EditDirectory();
        }
        /// <summary>
        /// Enables every gate function, the gate displays, meters and key solo only when de-esser
        /// mode is off. The gate knee is excluded here and handled by ConnectMemory, which also
        /// checks expander mode.
        /// </summary>
        private void SearchResource()
        {
            var isNotDeEsser = !DeployDialog;

            // Advanced Filter
            ((DisableableAssignerFunction)outputLength.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)parentContainer.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)lastVariable.GenericAssignerFunction).SetValidity(isNotDeEsser);

            PublishDisk();
            ((DisableableAssignerFunction)firstFilter.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)syncObjectHandle.GenericAssignerFunction).SetValidity(isNotDeEsser);
            // Peak Detection
            ((DisableableAssignerFunction)sessionList.GenericAssignerFunction).SetValidity(isNotDeEsser);
            // Gate
            ((DisableableAssignerFunction)nameTokenAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)syncObjectLengthAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)activeKeywordsAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)activeNamesAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)colorEnabledAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)reasonInstanceAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)keywordsAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            ((DisableableAssignerFunction)lockInitializedAndreasonCount.GenericAssignerFunction).SetValidity(isNotDeEsser);
            firstIdAndreasonCount.SetValidity(isNotDeEsser);
            firstManager.SetValidity(isNotDeEsser);
            wrapperCacheAndreasonCount.SetValidity(isNotDeEsser);
            nextKeywordsAndreasonCount.SetValidity(isNotDeEsser);

            windowCollectionAndreasonCount.DetachRegistry(isNotDeEsser);
            ConnectMemory();
        }
        /// <summary>
        /// In de-esser mode, the compressor's DSP in-state follows the de-esser "In" function
        /// rather than the compressor's own.
        /// </summary>
        public void ListSolution()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.InState = DeployDialog ? pathLength.CurrentBoolValue.BoolValue : keywordsInitialized.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.InState={2}", Regularity, Regular, DisableSymbol.Comp.InState);
                }
        }
        private bool DetachMemory => managerHandle.CurrentBoolValue.BoolValue;
        /// <summary>
        /// Pushes every compressor and limiter parameter to the process. It runs ExitActivity after
        /// the threshold and ratio writes so auto make-up uses current values, and it refreshes
        /// validity last.
        /// </summary>
        public void PublishTemplate()
        {
            CopyLine();
            CloseSymbol();
            CloseTreeNode();
            AddActivity();
            AttachDeployment();
            PublishPackage();
            IncreaseLine();
            RebuildTreeNode();
            ExtractXmlFile();
            ListProject();
            UnregisterTeltanex();
            ListMethod();
            CloneProject();
            InsertActivator();
            ExitActivity();
            ReduceXmlFile();
        }
        /// <summary>
        /// Refreshes both the compressor and limiter graph on/off states and the DSP in-state, all
        /// of which depend on the compressor "In" function.
        /// </summary>
        public void BatchBuildResource()
        {
            ViewDockingPane();
            SplitStub();
            ListSolution();
        }
        /// <summary>
        /// Writes external-key use from the limiter's function in limiter mode, otherwise from the
        /// compressor's.
        /// </summary>
        public void CloseSymbol()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.UseExternalKey = DetachMemory ? generatorID.CurrentBoolValue.BoolValue : windowCache.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.UseExternalKey={2}", Regularity, Regular, DisableSymbol.Comp.UseExternalKey);
                }
        }
        /// <summary>
        /// Chooses the filter-in state from the active mode's function and refreshes that mode's
        /// graph on/off state before writing the value to the DSP.
        /// </summary>
        public void CloseTreeNode()
        {
            bool keySolo;
            if (DetachMemory)
            {
                keySolo = lineCount.CurrentBoolValue.BoolValue;
                SplitStub();
            }
            else
            {
                keySolo = pathCache.CurrentBoolValue.BoolValue;
                ViewDockingPane();
            }

            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.FilterInState = keySolo;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterInState={2}", Regularity, Regular, DisableSymbol.Comp.FilterInState);
                }
        }
        /// <summary>
        /// The limiter graph is shown only when both the compressor "In" function and the limiter
        /// filter-in function are on.
        /// </summary>
        private void SplitStub()
        {
            wrapperLengthAndreasonCount.EditPlugin(keywordsInitialized.CurrentBoolValue.BoolValue && lineCount.CurrentBoolValue.BoolValue, true);
        }
        /// <summary>
        /// The compressor graph is shown only when both the compressor "In" function and the
        /// compressor filter-in function are on.
        /// </summary>
        private void ViewDockingPane()
        {
            handlerAvailableAndreasonCount.EditPlugin(keywordsInitialized.CurrentBoolValue.BoolValue && pathCache.CurrentBoolValue.BoolValue, true);
        }
        private void IncreaseFunction()
        {
            FreeClient(wrapperLengthAndreasonCount, DynamicsProcess.GetCompGateDspFilterType(nameEnabled.CurrentEnumValue.EnumValue), previousMessage.CurrentRealValue.RealValue, nodeHeader.CurrentRealValue.RealValue);
        }
        private void RegisterWindow()
        {
            FreeClient(handlerAvailableAndreasonCount, DynamicsProcess.GetCompGateDspFilterType(variableInstance.CurrentEnumValue.EnumValue), handlerID.CurrentRealValue.RealValue, queryList.CurrentRealValue.RealValue);
        }
        /// <summary>
        /// Writes the DSP filter type for the active mode and then rebuilds only that mode's graph.
        /// The other graph keeps its last coefficients.
        /// </summary>
        public void AddActivity()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.DspFilterType = DynamicsProcess.GetCompGateDspFilterType(DetachMemory ? nameEnabled.CurrentEnumValue.EnumValue : variableInstance.CurrentEnumValue.EnumValue);
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.DspFilterType={2}", Regularity, Regular, DisableSymbol.Comp.DspFilterType);
                }
            if (DetachMemory) IncreaseFunction();
            else RegisterWindow();
        }
        /// <summary>
        /// The frequency comes from the active mode's function and is narrowed to float. Only the
        /// active mode's graph is then rebuilt.
        /// </summary>
        public void AttachDeployment()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.FilterFreqHz = DetachMemory ? (float)previousMessage.CurrentRealValue.RealValue : (float)handlerID.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterFreqHz={2}", Regularity, Regular, DisableSymbol.Comp.FilterFreqHz);
                }
            if (DetachMemory) IncreaseFunction();
            else RegisterWindow();
        }
        /// <summary>
        /// The bandwidth in octaves is taken from the active mode, and then the active graph is
        /// rebuilt, because band-pass and band-stop Q depend on it.
        /// </summary>
        public void PublishPackage()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.FilterBandwidthOct = DetachMemory ? (float)nodeHeader.CurrentRealValue.RealValue : (float)queryList.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterBandwidthOct={2}", Regularity, Regular, DisableSymbol.Comp.FilterBandwidthOct);
                }
            if (DetachMemory) IncreaseFunction();
            else RegisterWindow();
        }
        /// <summary>
        /// Limiter mode always uses uriAvailable. Otherwise the peak-mode function selects
        /// FeedForwardPeak when on and FeedForwardRms when off.
        /// </summary>
        public void IncreaseLine()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.SidechainType = DetachMemory ? uriAvailable : (cancelInstance.CurrentBoolValue.BoolValue ? DynamicsCompSidechainType.FeedForwardPeak : DynamicsCompSidechainType.FeedForwardRms);
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.SidechainType={2}", Regularity, Regular, DisableSymbol.Comp.SidechainType);
                }
        }
        /// <summary>
        /// Calls SelectPath while still holding the lock, so a threshold change recomputes auto
        /// make-up. Monitor locks are re-entrant, so the nested lock inside AddBuilder does not
        /// block on the same thread.
        /// </summary>
        public void RebuildTreeNode()
        {
            lock (cancelList)
            {
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.ThresholdDb = DetachMemory ? (float)variableMap.CurrentRealValue.RealValue : (float)childManager.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.RelativeThresholdDb={2}", Regularity, Regular, DisableSymbol.Comp.ThresholdDb);
                }
                SelectPath();
            }
        }
        /// <summary>
        /// In limiter mode the ratio is the constant 1e12; otherwise it comes from the compressor
        /// ratio function. The auto make-up is recomputed under the same lock.
        /// </summary>
        public void ExtractXmlFile()
        {
            lock (cancelList)
            {
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.Ratio = DetachMemory ? currentValues : (float)outputDisposed.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.Ratio={2}", Regularity, Regular, DisableSymbol.Comp.Ratio);
                }
                SelectPath();
            }
        }
        /// <summary>
        /// Limiter mode forces a knee of 0. The attack and hold writers below follow the same
        /// pattern.
        /// </summary>
        public void ListProject()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.KneeDb = DetachMemory ? 0 : (float)nameInitialized.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.KneeDb={2}", Regularity, Regular, DisableSymbol.Comp.KneeDb);
                }
        }
        public void UnregisterTeltanex()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.AttackMs = DetachMemory ? 0 : (float)idPosition.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.AttackMs={2}", Regularity, Regular, DisableSymbol.Comp.AttackMs);
                }
        }
        public void ListMethod()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.HoldMs = DetachMemory ? 0 : (float)nextHandler.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.HoldMs={2}", Regularity, Regular, DisableSymbol.Comp.HoldMs);
                }
        }
        /// <summary>
        /// Release is one of the few compressor parameters with a separate limiter function, so
        /// both modes write a user value.
        /// </summary>
        public void CloneProject()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.ReleaseMs = DetachMemory ? (float)parentReason.CurrentRealValue.RealValue : (float)firstVersion.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.ReleaseMs={2}", Regularity, Regular, DisableSymbol.Comp.ReleaseMs);
                }
        }
        /// <summary>
        /// Make-up gain is written in dB, and the caller decides whether the value is manual,
        /// limiter or computed.
        /// </summary>
        private void AddBuilder(double nameToken)
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Comp.MakeUpGainDb = (float)nameToken;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.MakeUpGainDb={2}", Regularity, Regular, DisableSymbol.Comp.MakeUpGainDb);
                }
        }
        private bool JoinDialog => nextNode.CurrentBoolValue.BoolValue;
        /// <summary>
        /// Computes auto make-up gain in dB from the compressor threshold and ratio, and returns 0
        /// for thresholds above -18. For example, a threshold of -30 and ratio 4 give (-30 +
        /// 18)·(1/4 − 1) = (-12)·(-0.75) = 9, which then goes through RangeLimit with bounds -36
        /// and 36.
        /// </summary>
        private double ToggleAction()
        {
            var threshold = childManager.CurrentRealValue.RealValue;
            var ratio = outputDisposed.CurrentRealValue.RealValue;
            return threshold <= -18 ? RangeLimitHelper.RangeLimit((threshold - -18) * (1 / ratio - 1), -36, 36) : 0;
        }
        /// <summary>
        /// Writes manual make-up: the limiter's value in limiter mode, or the compressor's value
        /// when auto make-up is off. With auto make-up on outside limiter mode nothing is written
        /// here, because SelectPath owns that value.
        /// </summary>
        public void InsertActivator()
        {
            if (DetachMemory) AddBuilder(lockMap.CurrentRealValue.RealValue);
            else if (!JoinDialog) AddBuilder(childId.CurrentRealValue.RealValue);
        }
        /// <summary>
        /// Auto make-up applies only in compressor or de-esser operation. Limiter mode always uses
        /// its own manual make-up function.
        /// </summary>
        private bool RemoveToolbox()
        {
            return JoinDialog && !DetachMemory;
        }
        /// <summary>
        /// When auto make-up applies, the computed gain is both forced onto the compressor make-up
        /// display and written to the DSP, so the two cannot disagree.
        /// </summary>
        private void SelectPath()
        {
            if (RemoveToolbox())
            {
                var compMakeUp = ToggleAction();
                childId.GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(compMakeUp));
                AddBuilder(compMakeUp);
            }
        }
        /// <summary>
        /// When auto make-up is off, the forced display is cleared so the make-up function shows
        /// its own value again, and then the manual value is written. In both cases make-up
        /// validity is refreshed.
        /// </summary>
        public void ExitActivity()
        {
            if (RemoveToolbox()) SelectPath();
            else
            {
                childId.GenericAssignerFunction.ForceDisplay(null);
                InsertActivator();
            }
            EditDirectory();
        }
        /// <summary>
        /// In de-esser mode the compressor make-up function is disabled outright. Otherwise its
        /// output stays valid, and only its input validity depends on auto make-up.
        /// </summary>
        private void EditDirectory()
        {
            if (DeployDialog) ((DisableableAssignerFunction)childId.GenericAssignerFunction).SetValidity(false);
            else
            {
                childId.GenericAssignerFunction.SetOutputValidity(OutputValidity.OutputValid, true);
                // While auto make-up is active the make-up control's input is invalid, so user
                // input does not override the computed gain.
                childId.GenericAssignerFunction.SetInputValidity(RemoveToolbox() ? InputValidity.InputInvalid : InputValidity.InputValid, true);
            }
        }
        private bool DeployDialog => logMap.CurrentBoolValue.BoolValue;
        /// <summary>
        /// Switches de-esser mode and then replays everything that depends on it. That covers the
        /// DSP in-state, the compressor sidechain mute, the gate meter output validity, the
        /// key-solo legends, and both sets of mode validity.
        /// </summary>
        public void DisposeAssistant()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsserMode = DeployDialog;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsserMode={2}", Regularity, Regular, DisableSymbol.DeEsserMode);
                }
            ListSolution();
            JoinResource();
            ListFunction();
            nameInstanceAndreasonCount.RegisterCondition(DeployDialog ? filterHandle : childContainer);
            ReduceXmlFile();
            SearchResource();

            // Entering de-esser mode stops the compressor link-bus queue from updating its
            // project, and sets the compressor's read and write groups to the process's own
            // number. Leaving de-esser mode sets that queue's IncreaseProject flag back on.
            if (DeployDialog)
            {
                if (generatorListAndreasonCount is not null) generatorListAndreasonCount.IncreaseProject = false;
                lock (cancelList)
                    if (DisableSymbol != null)
                    {
                        DisableSymbol.Comp.ReadGroup = DisableSymbol.Num;
                        DisableSymbol.Comp.WriteGroup = DisableSymbol.Num;
                        ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP values Comp.ReadGroup={2}, Comp.WriteGroup={3}", Regularity, Regular, DisableSymbol.Comp.ReadGroup, DisableSymbol.Comp.WriteGroup);
                    }
            }
            else if (generatorListAndreasonCount is not null) generatorListAndreasonCount.IncreaseProject = true;
        }
        /// <summary>
        /// The de-esser "In" function affects both the de-esser graph and, in de-esser mode, the
        /// compressor's DSP in-state, so both are refreshed.
        /// </summary>
        public void DisconnectWindow()
        {
            UncheckPane();
            ListSolution();
        }
        /// <summary>
        /// The de-esser graph is shown whenever the de-esser "In" function is on. There is no
        /// separate filter-in toggle for it.
        /// </summary>
        private void UncheckPane()
        {
            optionsCacheAndreasonCount.EditPlugin(pathLength.CurrentBoolValue.BoolValue, true);
        }
        /// <summary>
        /// Rebuilds the de-esser graph using the de-esser type mapping, which differs from the
        /// compressor and gate mapping.
        /// </summary>
        private void GenerateSelection()
        {
            FreeClient(optionsCacheAndreasonCount, DynamicsProcess.GetDeEsserDspFilterType(userDataLength.CurrentEnumValue.EnumValue), windowSet.CurrentRealValue.RealValue, pathList.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Writes the de-esser filter type and then rebuilds its graph. The frequency and bandwidth
        /// writers below follow the same write-then-rebuild order.
        /// </summary>
        public void PublishCommand()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.DspFilterType = DynamicsProcess.GetDeEsserDspFilterType(userDataLength.CurrentEnumValue.EnumValue);
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.DspFilterType={2}", Regularity, Regular, DisableSymbol.DeEsser.DspFilterType);
                }
            GenerateSelection();
        }
        public void AttachCondition()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.FreqHz = (float)windowSet.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.FreqHz={2}", Regularity, Regular, DisableSymbol.DeEsser.FreqHz);
                }
            GenerateSelection();
        }
        public void ClearTextFile()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.BandwidthOct = (float)pathList.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.BandwidthOct={2}", Regularity, Regular, DisableSymbol.DeEsser.BandwidthOct);
                }
            GenerateSelection();
        }
        /// <summary>
        /// Writes the de-esser peak-detector flag with no graph or validity side effects. The
        /// threshold, ratio and split writers below likewise write one value each.
        /// </summary>
        public void ClearProject()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.UsePeakDetector = previousLock.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.UsePeakDetector={2}", Regularity, Regular, DisableSymbol.DeEsser.UsePeakDetector);
                }
        }
        public void InsertContext()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.RelativeThresholdDb = (float)colorCollection.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.RelativeThresholdDb={2}", Regularity, Regular, DisableSymbol.DeEsser.RelativeThresholdDb);
                }
        }
        public void DisposeToolbar()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.Ratio = (float)categoryToken.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.Ratio={2}", Regularity, Regular, DisableSymbol.DeEsser.Ratio);
                }
        }
        public void ProcessBitmap()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.DeEsser.Split = sessionSet.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.Split={2}", Regularity, Regular, DisableSymbol.DeEsser.Split);
                }
        }
        private bool AddDirectory => reasonInstanceAndreasonCount.CurrentBoolValue.BoolValue;

        /// <summary>
        /// Sets the gate knee state for three cases. In de-esser mode it is disabled. In expander
        /// mode it is enabled and shows its own value. Otherwise it is locked to a displayed 0,
        /// matching the 0 that DetachProcess writes.
        /// </summary>
        private void ConnectMemory()
        {
            if (DeployDialog) ((DisableableAssignerFunction)reasonCountAndreasonCount.GenericAssignerFunction).SetValidity(false);
            else if (AddDirectory) HideAssistant(reasonCountAndreasonCount);
            else ResolveRegistry(reasonCountAndreasonCount, syncObjectSet);
        }
        private void ListFunction()
        {
            wrapperCacheAndreasonCount.SetOutputValidity(outputLength.CurrentBoolValue.BoolValue && !DeployDialog ? OutputValidity.OutputValid : OutputValidity.OutputValid, true);
        }
        /// <summary>
        /// Refreshes the gate meter validity and the graph on/off state before writing the gate's
        /// DSP in-state.
        /// </summary>
        public void ListPackage()
        {
            ListFunction();
            EnableComponent();
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.InState = outputLength.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.InState={2}", Regularity, Regular, DisableSymbol.Gate.InState);
                }
        }
        public void ViewPlugin()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.UseExternalKey = parentContainer.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.UseExternalKey={2}", Regularity, Regular, DisableSymbol.Gate.UseExternalKey);
                }
        }
        /// <summary>
        /// Filter-in affects the gate graph's visibility, so the graph state is refreshed before
        /// the DSP write.
        /// </summary>
        public void SortBitmap()
        {
            EnableComponent();
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.FilterInState = lastVariable.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.FilterInState={2}", Regularity, Regular, DisableSymbol.Gate.FilterInState);
                }
        }

        /// <summary>
        /// The gate graph is shown only when both the gate "In" function and the gate filter-in
        /// function are on.
        /// </summary>
        private void EnableComponent()
        {
            nextKeywordsAndreasonCount.EditPlugin(outputLength.CurrentBoolValue.BoolValue && lastVariable.CurrentBoolValue.BoolValue, true);
        }
        /// <summary>
        /// Rebuilds the gate graph from the gate's type, frequency and bandwidth functions, using
        /// the compressor/gate type mapping.
        /// </summary>
        private void JoinMethod()
        {
            FreeClient(nextKeywordsAndreasonCount, DynamicsProcess.GetCompGateDspFilterType(firstFilter.CurrentEnumValue.EnumValue), syncObjectHandle.CurrentRealValue.RealValue, messageSet.CurrentRealValue.RealValue);
        }
        /// <summary>
        /// Writes the gate filter type and then rebuilds the gate graph. The frequency and
        /// bandwidth writers below follow the same order.
        /// </summary>
        public void DeleteMemory()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.DspFilterType = DynamicsProcess.GetCompGateDspFilterType(firstFilter.CurrentEnumValue.EnumValue);
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.DspFilterType={2}", Regularity, Regular, DisableSymbol.Gate.DspFilterType);
                }
            JoinMethod();
        }
        public void ConnectXmlFile()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.FilterFreqHz = (float)syncObjectHandle.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.FilterFreqHz={2}", Regularity, Regular, DisableSymbol.Gate.FilterFreqHz);
                }
            JoinMethod();
        }
        public void InsertStream()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.FilterBandwidthOct = (float)messageSet.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.FilterBandwidthOct={2}", Regularity, Regular, DisableSymbol.Gate.FilterBandwidthOct);
                }
            JoinMethod();
        }
        /// <summary>
        /// Hysteresis depends on peak detection, so the hysteresis is rewritten right after the
        /// peak-detector flag.
        /// </summary>
        public void DisconnectPath()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.UsePeakDetector = sessionList.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.UsePeakDetector={2}", Regularity, Regular, DisableSymbol.Gate.UsePeakDetector);
                }
            ReplaceOutline();
        }
        public void DisableNode()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.ThresholdDb = (float)nameTokenAndreasonCount.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.ThresholdDb={2}", Regularity, Regular, DisableSymbol.Gate.ThresholdDb);
                }
        }
        /// <summary>
        /// Expander mode writes a gate ratio of 2 and gate mode writes 20; the ratio has no user
        /// control.
        /// </summary>
        private void EditPackage()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.Ratio = AddDirectory ? 2 : parentPropStore;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.Ratio={2}", Regularity, Regular, DisableSymbol.Gate.Ratio);
                }
        }
        /// <summary>
        /// The user's knee is applied only in expander mode. Gate mode writes 0.
        /// </summary>
        public void DetachProcess()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.KneeDb = AddDirectory ? (float)reasonCountAndreasonCount.CurrentRealValue.RealValue : 0;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.KneeDb={2}", Regularity, Regular, DisableSymbol.Gate.KneeDb);
                }
        }
        /// <summary>
        /// Expander mode writes 0 hysteresis. Gate mode writes 12 dB with peak detection and 6 dB
        /// without.
        /// </summary>
        private void ReplaceOutline()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.HysteresisDb = AddDirectory ? 0 : (sessionList.CurrentBoolValue.BoolValue ? lastNode : cancelToken);
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.HysteresisDb={2}", Regularity, Regular, DisableSymbol.Gate.HysteresisDb);
                }
        }
        public void DisposeNetwork()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.AttackMs = (float)syncObjectLengthAndreasonCount.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.AttackMs={2}", Regularity, Regular, DisableSymbol.Gate.AttackMs);
                }
        }
        public void ListDevice()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.HoldMs = (float)activeKeywordsAndreasonCount.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.HoldMs={2}", Regularity, Regular, DisableSymbol.Gate.HoldMs);
                }
        }
        public void GenerateTemplate()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.ReleaseMs = (float)activeNamesAndreasonCount.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.ReleaseMs={2}", Regularity, Regular, DisableSymbol.Gate.ReleaseMs);
                }
        }
        /// <summary>
        /// Writes the gate "Range" function's value to the DSP as its depth in dB.
        /// </summary>
        public void AllocateNode()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.DepthDb = (float)colorEnabledAndreasonCount.CurrentRealValue.RealValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.DepthDb={2}", Regularity, Regular, DisableSymbol.Gate.DepthDb);
                }
        }
        /// <summary>
        /// An expander-mode change alters the knee, ratio, hysteresis and knee display together,
        /// and the fixed ratio display is updated to match what EditPackage wrote.
        /// </summary>
        public void RemoveAspect()
        {
            DetachProcess();
            EditPackage();
            ReplaceOutline();
            ConnectMemory();
            firstIdAndreasonCount.SendToDisplays(AddDirectory ? messageAvailable : cancelMap);
        }
        public void UncheckForm()
        {
            lock (cancelList)
                if (DisableSymbol != null)
                {
                    DisableSymbol.Gate.Invert = keywordsAndreasonCount.CurrentBoolValue.BoolValue;
                    ViewAction().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.Invert={2}", Regularity, Regular, DisableSymbol.Gate.Invert);
                }
        }
        /// <summary>
        /// Stores the solo-bus feed and then asks both key-solo helpers to refresh. The field must
        /// be set first because their solo queries read it.
        /// </summary>
        void GroupInfo.FormatPath(SoloBusToFeed nameToken)
        {
            lineToken = nameToken;
            ((TeltanexHelper)nameInstanceAndreasonCount).AllocateBuilder();
            ((TeltanexHelper)windowCollectionAndreasonCount).AllocateBuilder();
        }

        #endregion
        #region ========= Nested classes/structs =========
        /// <summary>
        /// Connects a key-solo function to the parent channel. It answers whether a given
        /// regularity and index feeds the solo bus, and which process output slot the key listens
        /// on.
        /// </summary>
        private class ConfigEventArgs : TeltanexHelper
        {
            private readonly AssistantStream parentData;
            private readonly PluginDictionary managerHeader;
            private readonly int logLengthAndreasonCount;

            /// <summary>
            /// Creates the key-solo function and hands it to the parent's registration delegate
            /// with green. Which delegate is passed decides which reset list the function joins.
            /// reasonInstance is the output slot index later asked of the process.
            /// </summary>
            public ConfigEventArgs(AssistantStream nameToken, string reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, int activeNames, string[] colorEnabled, int reasonInstance, Action<GenericFunction, LedColourType?> keywords)
            {
                parentData = nameToken;
                logLengthAndreasonCount = reasonInstance;
                keywords.Invoke(managerHeader = new PluginDictionary(reasonCount, syncObjectLength, activeKeywords, activeNames, this, colorEnabled, null, null, false), LedColourType.Green);
            }

            /// <summary>
            /// Replaces the key-solo legends in place. DisposeAssistant uses it to swap the
            /// compressor and de-esser texts.
            /// </summary>
            internal void RegisterCondition(string[] nameToken) => managerHeader.GenericAssignerFunction.ReplaceLegends(nameToken, true);

            internal void DetachRegistry(bool nameToken) => ((DisableableAssignerFunction)managerHeader.GenericAssignerFunction).SetValidity(nameToken);
            /// <summary>
            /// Dereferences the parent's lineToken, so this throws NullReferenceException if
            /// GroupInfo.FormatPath has not run yet.
            /// </summary>
            bool TeltanexHelper.OrderDeployment(AssignerRegularity nameToken, int reasonCount) => parentData.lineToken.FeedsSoloBus(nameToken, reasonCount);
            /// <summary>
            /// Returns null while no process exists; otherwise it returns the process's output slot
            /// for this helper's index, read under the parent's lock.
            /// </summary>
            int? TeltanexHelper.QuoteConfig()
            {
                int? d = null;
                lock (parentData.cancelList)
                    if (parentData.DisableSymbol != null)
                        d = parentData.DisableSymbol.GetOutputSlot(logLengthAndreasonCount);
                return d;
            }
            FormatComponent TeltanexHelper.CleanEditor => null;

            void TeltanexHelper.AllocateBuilder() => managerHeader.NavigateActivator();
            IPannerGains TeltanexHelper.NavigateMemory() => null;
        }
        /// <summary>
        /// Routes link-bus group numbers from a queue to one dynamics section of the live process.
        /// Each call is ignored while no process exists, and the subclass chooses which section's
        /// groups receive the number.
        /// </summary>
        private abstract class MenuContext : GroupEventArgs
        {
            protected MenuContext(AssistantStream nameToken) => ParentBlock = nameToken;
            protected AssistantStream ParentBlock { get; private set; }
            /// <summary>
            /// A null group becomes -1 before QuoteActivity writes it as the section's write group.
            /// The check and the write happen under the parent's lock.
            /// </summary>
            void GroupEventArgs.CheckComponent(int? nameToken)
            {
                lock (ParentBlock.cancelList)
                    if (ParentBlock.DisableSymbol != null)
                        QuoteActivity(nameToken ?? -1);
            }

            /// <summary>
            /// A null group becomes -1 before BatchBuildEmulator writes it as the section's read
            /// group, under the same lock.
            /// </summary>
            void GroupEventArgs.CleanAspect(int? nameToken)
            {
                lock (ParentBlock.cancelList)
                    if (ParentBlock.DisableSymbol != null)
                        BatchBuildEmulator(nameToken ?? -1);
            }

            /// <summary>
            /// Returns the process's number, or null with no process. This read takes no lock.
            /// </summary>
            int? GroupEventArgs.SortVector() => ParentBlock.DisableSymbol?.Num;
            public event Action reasonCount;
            /// <summary>
            /// Raises the change event. The parent's CheckCondition calls it whenever a process is
            /// created or removed.
            /// </summary>
            public void ReplacePage() => reasonCount?.Invoke();
            protected abstract void QuoteActivity(int nameToken);
            protected abstract void BatchBuildEmulator(int nameToken);
        }
        /// <summary>
        /// Sends group numbers to the compressor section's read and write groups.
        /// </summary>
        private class XmlFileSite(AssistantStream nameToken) : MenuContext(nameToken)
        {
            protected override void BatchBuildEmulator(int nameToken) => ParentBlock.DisableSymbol.Comp.ReadGroup = nameToken;
            protected override void QuoteActivity(int nameToken) => ParentBlock.DisableSymbol.Comp.WriteGroup = nameToken;
        }
        /// <summary>
        /// Sends group numbers to the gate section's read and write groups.
        /// </summary>
        private class DomainStream(AssistantStream nameToken) : MenuContext(nameToken)
        {
            protected override void BatchBuildEmulator(int nameToken) => ParentBlock.DisableSymbol.Gate.ReadGroup = nameToken;
            protected override void QuoteActivity(int nameToken) => ParentBlock.DisableSymbol.Gate.WriteGroup = nameToken;
        }
        #endregion
    }
}
