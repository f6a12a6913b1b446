/*
 * Builds the controls of a dynamics block that holds a compressor, a limiter, a de-esser and a
 * gate, and copies each control value into the DSP settings of the attached process. The
 * constructor creates one generic function per parameter and files each one into a per-section
 * reset list. It then runs a fixed sequence of validity, make-up and filter-graph refreshes. Two
 * switches steer everything: de-esser mode (DeleteNetwork) overrides the limiter switch
 * (FormatConfig), and every Comp writer picks between limiter and compressor controls by
 * FormatConfig. Writes to the process happen under the base-class lock logIDAndlastLog and are
 * skipped while no process is held; SearchFile attaches a process from DisablePath, and
 * InsertDomain hands it back through SaveProject.
 */
#region Using Statements

using System;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.UtilsLib.AsyncProcessing;
using PRIRORA.UtilsLib.ExceptionHandling;
using PRIRORA.GenericFunctionLib.Bundle.GenericFunctions;
using PRIRORA.NetworkTypes.Core.Communications.Messages.Components;
using PRIRORA.SolraLorLib.Device;
using PRIRORA.UtilsLib.DataTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SoundEngineLib.DataTypes;
using PRIRORA.DisplayUtilsLib.Bundle.DataTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.ListItem;
using PRIRORA.NetworkTypes.Core.Communications.Messages.Events.ValueEvents;
using PRIRORA.AudioServerLib.Bundle.Communications;
using PRIRORA.AssignerLib.BrowserSwitch;
using PRIRORA.AssignerLib.Bundle.Assigner.Styles;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AssignerLib.GenericAssigner.Bundle;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib.Streaming.Protocol.Messages;
using PRIRORA.SolraLorLib;
using PRIRORA.GenericFunctionLib.Bundle;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes.Core.Communications.Messages.Packets;
using MenuItem = PRIRORA.AssignerLib.CommandPaletteHelpers.MenuItem;
using PRIRORA.UtilsLib.Numeric;
using PRIRORA.UtilsLib.Xml;
using PRIRORA.AudioServerLib.Bundle.ProcessingBlockContainers.ProcessingBlocks;
using PRIRORA.AudioServerLib.Bundle.ProcessingBlockContainers.ProcessingBlocks.ProcessingBlockLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.DisplayUtilsLib.Bundle;
using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.AudioServerLib.Bundle.ProcessingBlockContainers.ProcessingBlocks.ProcessingBlockLib.Bundle.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.WavBrowserLib;
using ConditionService = PRIRORA.AssignerLib.Bundle.Assigner.ConditionService;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;

#endregion


namespace AudioServer
{
    /// <summary>
    /// Base class for dynamics (compressor, limiter, de-esser and gate) processing blocks.
    /// </summary>
    abstract class ToolboxSet : MenuItemDictionary, QueueEditor
    {
        #region Constants

        /// <summary>
        /// About 0.7071. It is passed as the fourth BiquadParams argument of every second-order
        /// low-pass and high-pass section that LoadMenuItem builds. Band-pass and band-stop
        /// sections pass a value from ResolveAddin in that position instead.
        /// </summary>
        static readonly double                                                                             addressDisposed            = 1.0 / Math.Sqrt(2.0);

        /// <summary>
        /// Sidechain type that TestVector writes whenever FormatConfig is set. Because it is not
        /// kSidechanNone, the static constructor also lights the readonly limiter peak-mode LED.
        /// </summary>
        static readonly DynamicsCompSidechainType                                                          childLine            = DynamicsCompSidechainType.kSidechanCompositeStereo;

        /// <summary>
        /// Fixed limiter ratio. The readonly DynamicsLimiterRatio display shows it, and
        /// RegisterDockingPane sends it as Comp.Ratio in limiter mode. At this size 1/ratio is
        /// about 1e-12, so ReplaceImage-style gain math treats it as (1/ratio − 1) ≈ −1.
        /// </summary>
        const float                                                                                        rootSyncObject        = 1.0e12f;
        const float                                                                                        childVariable          = +0.0f;
        const float                                                                                        variableCollection       = +0.0f;
        const float                                                                                        colorSet       = +0.0f;
        const float                                                                                        currentColor        = +0.0f;
        const float                                                                                        namesCount        = +0.0f;
        /// <summary>
        /// Gate ratio that AttachPlugin sends in expander mode; activeLine (20) is sent otherwise.
        /// The constructor also uses the pair as the Math.Min/Math.Max range of the readonly gate
        /// ratio display, so their order does not matter there.
        /// </summary>
        const float                                                                                        propStoreList       = +2.0f;
        const float                                                                                        activeLine      = +20.0f;
        const float                                                                                        captionAvailable      =  0.0f;
        /// <summary>
        /// Gate hysteresis in dB that LoadControl sends when expander mode is off and the gate
        /// peak-mode switch is on. nameID (6) is used when peak mode is off.
        /// </summary>
        const float                                                                                        propStoreCount        = 12.0f;
        const float                                                                                        nameID        = +6.0f;
        const float                                                                                        containerCount      = +3.0f;

        /// <summary>
        /// Value that PublishDisk forces onto the gate knee display while expander mode is off. It
        /// matches the 0 dB that ResolveToolbox sends as Gate.KneeDb in that state.
        /// </summary>
        static readonly RealValueEventArgs                                                                 propStoreSet                = new RealValueEventArgs(   0.0);
        /// <summary>
        /// Readouts that ReduceServer sends to the readonly gate ratio display: this 2 in expander
        /// mode, activeReason's 20 otherwise. They mirror the values AttachPlugin writes to
        /// Gate.Ratio.
        /// </summary>
        static readonly RealValueEventArgs                                                                 reasonMap                = new RealValueEventArgs(   2.0);
        static readonly RealValueEventArgs                                                                 activeReason               = new RealValueEventArgs(  20.0);

        static double SearchForm => SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

        /// <summary>
        /// Number of link-bus channels. ShowBitmap and ClearTemplate both cover positions 0 to 32
        /// inclusive, which is 33 entries, and position 0 is the OFF position.
        /// </summary>
        protected const int                                                                                @lock                   = 32;

        /// <summary>
        /// Gives each filter type the name suffix and legends of its dedicated switch, used by
        /// EnableStore. If a type list passed to EnableStore contains a type missing from this
        /// table, the dictionary indexer throws KeyNotFoundException during construction.
        /// </summary>
        static readonly Dictionary<DynamicsFilterType, Tuple<string, string[]>>                            valuesPosition       = new Dictionary<DynamicsFilterType, Tuple<string, string[]>>
                                                                                                                                               {
                                                                                                                                                   { DynamicsFilterType.LowPass12,
                                                                                                                                                       new Tuple<string, string[]>(".LowPass12",
                                                                                                                                                                                   new[] { "LP12",
                                                                                                                                                                                       "Low Pass 12",
                                                                                                                                                                                       "Low Pass 12dB/oct" }) },
                                                                                                                                                   { DynamicsFilterType.LowPass18,
                                                                                                                                                       new Tuple<string, string[]>(".LowPass18",
                                                                                                                                                                                   new[] { "LP18",
                                                                                                                                                                                       "Low Pass 18",
                                                                                                                                                                                       "Low Pass 18dB/oct" }) },
                                                                                                                                                   { DynamicsFilterType.LowPass24,
                                                                                                                                                       new Tuple<string, string[]>(".LowPass24",
                                                                                                                                                                                   new[] { "LP24",
                                                                                                                                                                                       "Low Pass 24",
                                                                                                                                                                                       "Low Pass 24dB/oct" }) },
                                                                                                                                                   { DynamicsFilterType.HighPass12,
                                                                                                                                                       new Tuple<string, string[]>(".HighPass12",
                                                                                                                                                                                   new[] { "HP12",
                                                                                                                                                                                       "High Pass 12",
                                                                                                                                                                                       "High Pass 12dB/oct" }) },
                                                                                                                                                   { DynamicsFilterType.HighPass18,
                                                                                                                                                       new Tuple<string, string[]>(".HighPass18",
                                                                                                                                                                                   new[] { "HP18",
                                                                                                                                                                                       "High Pass 18",
                                                                                                                                                                                       "High Pass 18dB/oct" }) },
                                                                                                                                                   { DynamicsFilterType.HighPass24,
                                                                                                                                                       new Tuple<string, string[]>(".HighPass24",
                                                                                                                                                                                   new[] { "HP24",
                                                                                                                                                                                       "High Pass 24",
                                                                                                                                                                                       "High Pass 24dB/oct" }) },
                                                                                                                                                   { DynamicsFilterType.BandPass,
                                                                                                                                                       new Tuple<string, string[]>(".BandPass",
                                                                                                                                                                                   new[] { "BP",
                                                                                                                                                                                       "Band Pass" }) },
                                                                                                                                                   { DynamicsFilterType.BandStop,
                                                                                                                                                       new Tuple<string, string[]>(".BandStop",
                                                                                                                                                                                   new[] { "BS",
                                                                                                                                                                                       "Band Stop" }) }
                                                                                                                                               };

        /// <summary>
        /// Key-solo legends for the compressor. managerHeader and lineCount below are the de-esser
        /// and gate sets. ListResource swaps the compressor key-solo between this set and
        /// managerHeader as de-esser mode changes, while the gate key-solo keeps lineCount.
        /// </summary>
        static readonly string[]                                                                           lineHeader          = { "Solo",
                                                                                                                                   "Key Solo",
                                                                                                                                   "Comp Key Solo" };

        static readonly string[]                                                                           managerHeader         = { "Solo",
                                                                                                                                   "Key Solo",
                                                                                                                                   "DeEsser Key Solo" };

        static readonly string[]                                                                           lineCount          = { "Solo",
                                                                                                                                   "Key Solo",
                                                                                                                                   "Gate Key Solo" };

        /// <summary>
        /// Legends shown at link-bus position 0, the OFF position.
        /// </summary>
        static readonly string[]                                                                           sessionHeader       = { "OFF",
                                                                                                                                   "LB OFF",
                                                                                                                                   "Link Bus OFF" };

        /// <summary>
        /// Formats link-bus legends from a bus number through the three patterns given, from the
        /// bare number to the full "Link Bus" text.
        /// </summary>
        static readonly FormattedLegendCache                                                               lockDisposed           = new FormattedLegendCache("{0}",
                                                                                                                                                               "LB{0}",
                                                                                                                                                               "Link Bus {0}");

        /// <summary>
        /// Builds the legend sets for the 33 link-bus positions. Position 0 always gets
        /// sessionHeader, and every other position asks lockDisposed for the bus number shifted by
        /// lockCache. Example: with lockCache 0, position 5 asks for bus 5; with lockCache 1 it
        /// asks for bus 6.
        /// </summary>
        static string[][] ShowBitmap(int lockCache)
        {
            // @lock + 1 entries, because position 0 (OFF) sits in front of the 32 bus positions.
            string[][] legends = new string[@lock + 1][];
            for(int channel = 0; channel <= @lock; channel++ )
            {
                // The offset applies to every non-zero position, so with offset N the positions 1
                // to 32 show buses N+1 to N+32.
                int linkBus = channel + lockCache;
                legends[channel] = channel == 0 ? sessionHeader : lockDisposed.GetLegends(linkBus);
            }
            return legends;
        }
        #endregion Constants

        #region Fields

        /// <summary>
        /// Lookahead delay control. BatchBuildDirectory sends it as LookaheadDelayMs, except in
        /// limiter mode, where 0 is sent. It joins the Comp reset list.
        /// </summary>
        readonly StoreConverter                                                                            filterInitialized;
        /// <summary>
        /// Compressor controls, built with the "{prefix}Comp" names In, UseExtKey, FilterIn,
        /// FilterBandwidth, FilterType, FilterFreq, PeakMode, Threshold, Ratio, Knee, Attack, Hold,
        /// Release, MakeUp and AutoMakeUp, in the order of these fields. keywordsDisposed (In) also
        /// serves the limiter, which has no In switch of its own: QuoteComponent and InsertStore
        /// read it in limiter mode too.
        /// </summary>
        readonly PartitionDesigner                                                                         keywordsDisposed;
        readonly XmlFileSet                                                                                lastKeywords;
        readonly CommandCollection                                                                         timerToken;
        readonly AssemblySite                                                                              nextVersion;
        readonly NetworkQueue                                                                              valuesHeader;
        readonly PluginProvider                                                                            currentUri;
        readonly ReferenceCollection                                                                       uriList;
        readonly ImageQueue                                                                                lockID;
        readonly ViewSet                                                                                   activeOutput;
        readonly SelectionToken                                                                            nodeCache;
        readonly SymbolLoader                                                                              fontList;
        readonly AssistantStream                                                                           nextMessage;
        readonly NetworkType                                                                               valuesSet;
        readonly VectorService                                                                             keywordsCache;
        readonly DatabaseSerializer                                                                        queryDisposed;

        /// <summary>
        /// Limiter controls, built with the "{prefix}Limiter" names Mode, UseExtKey, FilterIn,
        /// FilterType, FilterFreq, FilterBandwidth, Threshold, Release and MakeUp, in field order.
        /// addressID (Mode) is the FormatConfig switch; while it is on, every Comp writer reads
        /// these fields or fixed constants instead of the compressor controls.
        /// </summary>
        readonly ComponentEditor                                                                           addressID;
        readonly RegistryTable                                                                             versionSet;
        readonly ActivityCollection                                                                        parentVersion;
        readonly ConnectionContext                                                                         lastNode;
        readonly Bookmark                                                                                  firstHandler;
        readonly PluginProvider                                                                            categoryList;
        readonly QueueCollection                                                                           rootAddress;
        readonly WindowFactory                                                                             uriDisposed;
        readonly TextFileStack                                                                             previousKeywords;

        /// <summary>
        /// De-esser controls, built with the "{prefix}DeEsser" names In, Mode, FilterType,
        /// FilterFreq, FilterBandwidth, PeakMode, Threshold, Ratio and SplitMode, in field order.
        /// keywords (Mode) is DeleteNetwork; it hides the compressor, limiter and gate views and
        /// routes Comp.InState to addressList.
        /// </summary>
        readonly DeviceInvoker                                                                             addressList;
        readonly VectorStack                                                                               keywords;
        readonly DriveConverter                                                                            logCollection;
        readonly DeploymentScope                                                                           parentId;
        readonly ConditionTree                                                                             filterToken;
        readonly TreeNodeStream                                                                            sessionAvailable;
        readonly ViewToken                                                                                 filterCount;
        readonly ToolboxTable                                                                              variableList;
        readonly AspectScope                                                                               colorList;

        /// <summary>
        /// Gate controls, built with the "{prefix}Gate" names In, UseExtKey, FilterIn, FilterType,
        /// FilterFreq, FilterBandwidth, PeakMode, Threshold, Knee, Attack, Hold, Release, Range,
        /// ExpanderMode and InvertMode, in field order. keywordsCount (ExpanderMode) is
        /// ClonePlugin, which selects gate ratio, knee and hysteresis values.
        /// </summary>
        readonly EmulatorQueue                                                                             valuesCount;
        readonly MenuManager                                                                               firstCancel;
        readonly DatabaseSite                                                                              lineList;
        readonly ComponentHelper                                                                           nameMap;
        readonly DirectoryEventArgs                                                                        previousQuery;
        readonly MemoryQueue                                                                               timer;
        readonly ActivityStream                                                                            nextName;
        readonly PackageSet                                                                                messageCount;
        readonly FunctionSerializer                                                                        previousWindow;
        readonly SolutionSet                                                                               namesAvailable;
        readonly MenuResolver                                                                              categoryPosition;
        readonly ComponentFactory                                                                          windowInitialized;
        readonly Package                                                                                   managerLength;
        readonly Memory                                                                                    keywordsCount;
        readonly DockingPaneTable                                                                          idCollection;
        /// <summary>
        /// Readonly gate ratio display. It is never read. It only shows the 2 or 20 that
        /// ReduceServer sends, and DisableDomain hides it in de-esser mode.
        /// </summary>
        readonly ReadonlyRealAssignerFunction                                                              managerMap;

        /// <summary>
        /// Meters. reasonToken is built with the Comp prefix under the DeEsserGainMeter name and
        /// index 0. lineEnabled is the gate gain meter (index 1) and timerHandle the gate status
        /// meter (index 2). ResolveDockingPane calls CopyOptions on all three, and CopyAssembly
        /// switches timerHandle's output between Internal and External.
        /// </summary>
        readonly CommandSite                                                                               reasonToken;
        readonly CommandSite                                                                               lineEnabled;
        readonly CommandSite                                                                               timerHandle;

        /// <summary>
        /// Filter-graph displays for the compressor, limiter, de-esser and gate, in that order.
        /// LoadMenuItem fills slots 0 and 1 of each, and FindStub switches each on or off from its
        /// section's In and FilterIn state.
        /// </summary>
        readonly ComponentProvider                                                                         previousUrl;
        readonly ComponentProvider                                                                         previousCaption;
        readonly ComponentProvider                                                                         colorDisposed;
        readonly ComponentProvider                                                                         activeName;

        /// <summary>
        /// Key-solo wrappers. activeWrapper serves the compressor and de-esser with output index 1;
        /// containerCache serves the gate with output index 2.
        /// </summary>
        readonly TreeNodeCollection                                                                        activeWrapper;
        readonly TreeNodeCollection                                                                        containerCache;

        /// <summary>
        /// Link-bus plumbing. The loaders and tables are built only for slave regularity:
        /// wrapperEnabled with dataCache for Comp, and outputToken with childVersion for Gate.
        /// Otherwise they stay null, and the methods that touch their members check for null first.
        /// generatorCount and url are the link-bus functions and always exist.
        /// </summary>
        readonly ToolbarTable                                                                              dataCache;
        readonly DomainStream                                                                              generatorCount;
        readonly LineFactory                                                                               wrapperEnabled;
        readonly ToolbarTable                                                                              childVersion;
        readonly DomainStream                                                                              url;
        readonly EmulatorScope                                                                             outputToken;

        /// <summary>
        /// Lists handed to the three reset functions. currentAddress (Comp reset) gets the
        /// lookahead, every compressor and limiter control, the compressor link bus and the
        /// compressor key-solo. currentWindow (Gate reset) gets the gate controls, link bus and
        /// key-solo. previousNames (DeEsser reset) gets the de-esser controls, without the de-esser
        /// Mode switch.
        /// </summary>
        readonly List<GenericFunction>                                                                     currentAddress = new List<GenericFunction>();
        readonly List<GenericFunction>                                                                     currentWindow  = new List<GenericFunction>();
        readonly List<GenericFunction>                                                                     previousNames  = new List<GenericFunction>();

        #endregion Fields

        #region Abstract members

        /// <summary>
        /// Trace source for every "written DSP value" verbose line and for the unsupported-filter
        /// error in LoadMenuItem. It is called once per write, and several of those calls happen
        /// while logIDAndlastLog is held.
        /// </summary>
        protected abstract SeverityTraceSource CloneProcess();

        /// <summary>
        /// Supplies the process that SearchFile stores as RebuildOptions while holding
        /// logIDAndlastLog. A null result leaves every writer skipping its DSP write.
        /// </summary>
        protected abstract DynamicsProcess DisablePath();

        /// <summary>
        /// Receives the held process in InsertDomain, under the lock, just before RebuildOptions is
        /// cleared. It is not called when no process is held.
        /// </summary>
        protected abstract void SaveProject(DynamicsProcess lockCache);

        #endregion Abstract members

        #region Constructor and destructor

        /// <summary>
        /// Passed to the base constructor and read by UncheckDisk. As declared false, UncheckDisk
        /// is false, so CloneBuilder sets SaveAssembly true on both link-bus tables and
        /// ToggleActivity and LoadBitmap write MuteSidechain false.
        /// </summary>
        static readonly bool                                                                               outputCount = false;

        /// <summary>
        /// Runs once for the type and builds Global-regularity readonly displays for the limiter
        /// and de-esser parameters that have no controls. The trailing numbers follow the
        /// constructor's gate ratio display, which passes a value followed by Math.Min and Math.Max
        /// of a pair. Ratio is pinned at 1e12 and knee at 0, while attack, hold and lookahead show
        /// 0 within ranges up to 100, 1000 and 10. The limiter displays are red and the de-esser
        /// ones green.
        /// </summary>
        static ToolboxSet()
        {
            // Lit because childLine is kSidechanCompositeStereo, the same sidechain TestVector
            // writes in limiter mode.
            AssignerFunction peakMode = new ReadonlyLedAssignerFunction("DynamicsLimiterPeakMode", AssignerRegularity.Global, 0, 0, childLine == DynamicsCompSidechainType.kSidechanNone ? LedStatus.Off : LedStatus.On, null, LedColourType.ledOff);
            peakMode.AddLegends(StandardLegends.DynPeakModeLegends);
            peakMode.SetBaseColour(LedColourType.ledRed, true);

            AssignerFunction ratio = new ReadonlyRealAssignerFunction("DynamicsLimiterRatio", AssignerRegularity.Global, 0, 0, DisplayAs.Ratio, rootSyncObject, rootSyncObject, rootSyncObject, null);
            ratio.AddLegends(StandardLegends.DynRatioLegends);
            ratio.SetBaseColour(LedColourType.ledRed, true);

            AssignerFunction knee = new ReadonlyRealAssignerFunction("DynamicsLimiterKnee", AssignerRegularity.Global, 0, 0, DisplayAs.Knee, 0.0, 0.0, 0.0, null);
            knee.AddLegends(StandardLegends.DynKneeLegends);
            knee.SetBaseColour(LedColourType.ledRed, true);

            AssignerFunction attack = new ReadonlyRealAssignerFunction("DynamicsLimiterAttack", AssignerRegularity.Global, 0, 0, DisplayAs.Milliseconds, 0.0, 0.0, 100.0, null);
            attack.AddLegends(StandardLegends.DynAttackLegends);
            attack.SetBaseColour(LedColourType.ledRed, true);

            AssignerFunction hold = new ReadonlyRealAssignerFunction("DynamicsLimiterHold", AssignerRegularity.Global, 0, 0, DisplayAs.Milliseconds, 0.0, 0.0, 1000.0, null);
            hold.AddLegends(StandardLegends.DynHoldLegends);
            hold.SetBaseColour(LedColourType.ledRed, true);

            // Shown Off. In limiter mode ListMenuItem always sends the manual limiter make-up, and
            // SavePath excludes limiter mode from auto make-up.
            AssignerFunction autoMakeUp = new ReadonlyLedAssignerFunction("DynamicsLimiterAutoMakeUp", AssignerRegularity.Global, 0, 0, LedStatus.Off, null, LedColourType.ledOff);
            autoMakeUp.AddLegends(StandardLegends.DynAutoMakeUpGainLegends);
            autoMakeUp.SetBaseColour(LedColourType.ledRed, true);

            AssignerFunction lookahead = new ReadonlyRealAssignerFunction("DynamicsLimiterLookaheadDelay", AssignerRegularity.Global, 0, 0, DisplayAs.Milliseconds, 0.0, 0.0, 10.0, null);
            lookahead.AddLegends(StandardLegends.DelayLegends);
            lookahead.SetBaseColour(LedColourType.ledRed, true);

            // The de-esser knee display reads a constant 3 dB. No de-esser knee control is built,
            // and no de-esser writer sends a knee value.
            AssignerFunction deEsserKnee = new ReadonlyRealAssignerFunction("DynamicsDeEsserKnee", AssignerRegularity.Global, 0, 0, DisplayAs.Knee, 3.0, 3.0, 3.0, null);
            deEsserKnee.AddLegends(StandardLegends.DynKneeLegends);
            deEsserKnee.SetBaseColour(LedColourType.ledGreen, true);

            // The de-esser filter-in display is shown On. ProcessPartition shows the de-esser
            // graph from the de-esser In switch alone, with no filter-in condition.
            AssignerFunction deEsserFilterIn = new ReadonlyLedAssignerFunction("DynamicsDeEsserFilterIn", AssignerRegularity.Global, 0, 0, LedStatus.On, null, LedColourType.ledOff);
            deEsserFilterIn.AddLegends(StandardLegends.DynFiltersInLegends);
            deEsserFilterIn.SetBaseColour(LedColourType.ledGreen, true);
        }

        /// <summary>
        /// lockCache prefixes every function name. lastLog and userDataMap go to every function,
        /// currentTimer only to the three In switches, and pathAvailable and userDataHeader build
        /// the Comp and Gate link-bus tables in slave regularity. previousName offsets the link-bus
        /// legends. The order is required: the helpers fill the reset lists before the reset
        /// functions take them, ReduceNode reads fields from two sections, and the closing refresh
        /// calls read every field.
        /// </summary>
        protected ToolboxSet(string lockCache, AssignerRegularity lastLog, int userDataMap, AutoSection parentPath, bool currentTimer, MethodFactory pathAvailable, MethodFactory userDataHeader, int previousName)
            : base(lastLog, userDataMap, parentPath, LedColourType.ledRed, outputCount)
        {
            // Stored and added to currentAddress by hand with the default colour, which has the
            // same effect as CheckDomain.
            StoreFunction(filterInitialized = new StoreConverter($"{lockCache}LookaheadDelay", lastLog, userDataMap, 0, this));
            currentAddress.Add(filterInitialized);

            // Reassigned before each section, so each block below builds its names from the
            // current prefix.
            string                             prefix  = $"{lockCache}Comp";

            CheckDomain(keywordsDisposed = new PartitionDesigner($"{prefix}In", lastLog, userDataMap, 0, currentTimer, this));
            CheckDomain(lastKeywords = new XmlFileSet($"{prefix}UseExtKey", lastLog, userDataMap, 0, this));
            CheckDomain(timerToken = new CommandCollection($"{prefix}FilterIn", lastLog, userDataMap, 0, this));
            CheckDomain(currentUri = new PluginProvider($"{prefix}FilterBandwidth", lastLog, userDataMap, 0, this));
            CheckDomain(nextVersion = new AssemblySite($"{prefix}FilterType", lastLog, userDataMap, 0, this));

            CheckDomain(valuesHeader = new NetworkQueue($"{prefix}FilterFreq", lastLog, userDataMap, 0, this));
            CheckDomain(uriList = new ReferenceCollection($"{prefix}PeakMode", lastLog, userDataMap, 0, this));
            CheckDomain(lockID = new ImageQueue($"{prefix}Threshold", lastLog, userDataMap, 0, this));
            CheckDomain(activeOutput = new ViewSet($"{prefix}Ratio", lastLog, userDataMap, 0, this));
            CheckDomain(nodeCache = new SelectionToken($"{prefix}Knee", lastLog, userDataMap, 0, this));
            CheckDomain(fontList = new SymbolLoader($"{prefix}Attack", lastLog, userDataMap, 0, this));
            CheckDomain(nextMessage = new AssistantStream($"{prefix}Hold", lastLog, userDataMap, 0, this));
            CheckDomain(valuesSet = new NetworkType($"{prefix}Release", lastLog, userDataMap, 0, this));
            CheckDomain(keywordsCache = new VectorService($"{prefix}MakeUp", lastLog, userDataMap, 0, this));
            CheckDomain(queryDisposed = new DatabaseSerializer($"{prefix}AutoMakeUp", lastLog, userDataMap, 0, this));
            // DeleteDrive with the section colour, then EnableStore builds the cycle switch and
            // the per-type switches from the allowed list AssemblySite.versionLength. The limiter,
            // de-esser and gate filter types repeat this pair with their own lists and colours.
            nextVersion.DeleteDrive(LedColourType.ledRed);
            EnableStore(nextVersion, AssemblySite.versionLength);

            // Only slave regularity gets a loader and table, which forward group numbers into
            // Comp.ReadGroup and Comp.WriteGroup. Otherwise dataCache is null when the
            // DomainStream below receives it.
            if (AssignerRegularityHelper.IsSlaveRegularity(lastLog))
            {
                wrapperEnabled = new LineFactory(this);
                dataCache     = new ToolbarTable(pathAvailable, wrapperEnabled);
            }

            // The compressor link bus has @lock channels plus OFF. ClearTemplate then builds its
            // 33 position switches with legends shifted by previousName.
            CheckDomain(generatorCount = new DomainStream($"{prefix}LinkBus", lastLog, userDataMap, 0, AutoSection, @lock, dataCache));
            ClearTemplate(generatorCount, previousName);

            // The wrapper registers its ProjectEditor through CheckDomain, so the key-solo joins
            // the Comp reset list. It also stores output index 1, which ResolveWindow uses. The
            // momentary-switch object on the next line is not kept in a field.
            activeWrapper   = new TreeNodeCollection(this, $"{prefix}KeySolo", lastLog, userDataMap, 0, lineHeader, 1, this.CheckDomain);
            new LatchToMomentarySwitch($"{prefix}KeySolo", Regularity, Regular, 0, $"{prefix}MomentaryKeySolo", true);

            // Built under the Comp prefix although named for the de-esser, as meter index 0. It is
            // not in any reset list.
            StoreAssignerFunction(reasonToken = new CommandSite($"{prefix}DeEsserGainMeter", lastLog, userDataMap, 0, this, m_groupingAwareFunction, null, 0, DisplayAs.SignedDecibels), LedColourType.ledRed);

            // Compressor filter graph. LoadMenuItem later writes its slots 0 and 1, and
            // CloneReference switches it on or off.
            StoreAssignerFunction(previousUrl = new ComponentProvider($"{prefix}FilterGraph", lastLog, userDataMap, 0, 2), LedColourType.ledRed);

            // Limiter functions also go through CheckDomain, so Comp reset covers them as well.
            prefix                                      = $"{lockCache}Limiter";
            CheckDomain(addressID          = new ComponentEditor($"{prefix}Mode", lastLog, userDataMap, 0, this));
            CheckDomain(versionSet = new RegistryTable($"{prefix}UseExtKey", lastLog, userDataMap, 0, this));
            CheckDomain(parentVersion   = new ActivityCollection($"{prefix}FilterIn", lastLog, userDataMap, 0, this));
            CheckDomain(categoryList     = new PluginProvider($"{prefix}FilterBandwidth", lastLog, userDataMap, 0, this));
            CheckDomain(lastNode           = new ConnectionContext($"{prefix}FilterType", lastLog, userDataMap, 0, this));
            CheckDomain(firstHandler      = new Bookmark($"{prefix}FilterFreq", lastLog, userDataMap, 0, this));
            CheckDomain(rootAddress        = new QueueCollection($"{prefix}Threshold", lastLog, userDataMap, 0, this));
            CheckDomain(uriDisposed        = new WindowFactory($"{prefix}Release", lastLog, userDataMap, 0, this));
            CheckDomain(previousKeywords  = new TextFileStack($"{prefix}MakeUp", lastLog, userDataMap, 0, this));
            lastNode.DeleteDrive(LedColourType.ledRed);
            EnableStore(lastNode, ConnectionContext.versionLength);

            StoreAssignerFunction(previousCaption = new ComponentProvider($"{prefix}FilterGraph", lastLog, userDataMap, 0, 2), LedColourType.ledRed);

            // Must follow the limiter block, because it reads addressID, lockID, rootAddress,
            // keywordsCache and previousKeywords.
            ReduceNode(lockCache, lastLog, userDataMap);

            prefix = $"{lockCache}DeEsser";
            // The de-esser Mode switch is stored directly rather than through ReplaceXmlFile, so
            // it is not in previousNames, the list given to DeEsser reset.
            StoreFunction(keywords                 = new VectorStack($"{prefix}Mode", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(addressList    = new DeviceInvoker($"{prefix}In", lastLog, userDataMap, 0, currentTimer, this), LedColourType.ledGreen);
            ReplaceXmlFile(filterToken = new ConditionTree($"{prefix}FilterBandwidth", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(logCollection    = new DriveConverter($"{prefix}FilterType", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(parentId     = new DeploymentScope($"{prefix}FilterFreq", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(sessionAvailable      = new TreeNodeStream($"{prefix}PeakMode", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(filterCount      = new ViewToken($"{prefix}Threshold", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(variableList               = new ToolboxTable($"{prefix}Ratio", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            ReplaceXmlFile(colorList              = new AspectScope($"{prefix}SplitMode", lastLog, userDataMap, 0, this), LedColourType.ledGreen);
            // Press-and-hold switch for the de-esser Mode; the object is not kept.
            new PressHoldSwitch($"{prefix}Mode", lastLog, userDataMap, 0, AssignerFunctionLocation.EditBlock, $"PressHold.{prefix}Mode");
            logCollection.DeleteDrive(LedColourType.ledGreen);
            EnableStore(logCollection, DriveConverter.versionLength);

            StoreAssignerFunction(colorDisposed = new ComponentProvider($"{prefix}FilterGraph", lastLog, userDataMap, 0, 2), LedColourType.ledGreen);


            prefix = $"{lockCache}Gate";
            // Gate functions go through SaveDatabase, which adds each to currentWindow. Each call
            // names yellow, the same as its default.
            SaveDatabase(valuesCount           = new EmulatorQueue($"{prefix}In", lastLog, userDataMap, 0, currentTimer, this), LedColourType.ledYellow);
            SaveDatabase(firstCancel = new MenuManager($"{prefix}UseExtKey", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(lineList = new DatabaseSite($"{prefix}FilterIn", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(timer           = new MemoryQueue($"{prefix}FilterBandwidth", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(nameMap                = new ComponentHelper($"{prefix}FilterType", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(previousQuery           = new DirectoryEventArgs($"{prefix}FilterFreq", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(nextName     = new ActivityStream($"{prefix}PeakMode", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(messageCount     = new PackageSet($"{prefix}Threshold", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(previousWindow         = new FunctionSerializer($"{prefix}Knee", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(namesAvailable        = new SolutionSet($"{prefix}Attack", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(categoryPosition         = new MenuResolver($"{prefix}Hold", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(windowInitialized        = new ComponentFactory($"{prefix}Release", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(managerLength         = new Package($"{prefix}Range", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(keywordsCount       = new Memory($"{prefix}ExpanderMode", lastLog, userDataMap, 0, this), LedColourType.ledYellow);
            SaveDatabase(idCollection           = new DockingPaneTable($"{prefix}InvertMode", lastLog, userDataMap, 0, this), LedColourType.ledYellow);

            // Readonly gate ratio display starting at 20. Its range runs from Math.Min to Math.Max
            // of 2 and 20, so it is 2 to 20 whichever order the constants take.
            StoreAssignerFunction(managerMap      = new ReadonlyRealAssignerFunction($"{prefix}Ratio", lastLog, userDataMap, 0, DisplayAs.Decibels, 20.0, Math.Min(propStoreList, activeLine), Math.Max(propStoreList, activeLine)), LedColourType.ledYellow);

            nameMap.DeleteDrive(LedColourType.ledYellow);
            EnableStore(nameMap, ComponentHelper.versionLength);

            // Mirrors the compressor case. The gate table starts with DisconnectPackage true, and
            // ListResource only ever changes dataCache's flag, not this one.
            if (AssignerRegularityHelper.IsSlaveRegularity(lastLog))
            {
                outputToken           = new EmulatorScope(this);
                childVersion = new ToolbarTable(userDataHeader, outputToken) { DisconnectPackage = true};
            }

            SaveDatabase(url        = new DomainStream($"{prefix}LinkBus", lastLog, userDataMap, 0, AutoSection, @lock, childVersion), LedColourType.ledYellow);

            ClearTemplate(url, previousName);

            // The gate key-solo registers through SaveDatabase, so it joins the Gate reset list
            // with amber colour. It carries output index 2.
            containerCache = new TreeNodeCollection(this, $"{prefix}KeySolo", lastLog, userDataMap, 0, lineCount, 2, this.SaveDatabase);
            new LatchToMomentarySwitch($"{prefix}KeySolo", Regularity, Regular, 0, $"{prefix}MomentaryKeySolo", true);


            // Gate gain meter (index 1) and status meter (index 2), after the compressor meter's
            // index 0.
            StoreAssignerFunction(lineEnabled            = new CommandSite($"{prefix}GainMeter", lastLog, userDataMap, 0, this, m_groupingAwareFunction, null, 1, DisplayAs.SignedDecibels), LedColourType.ledYellow);
            StoreAssignerFunction(timerHandle            = new CommandSite($"{prefix}StatusMeter", lastLog, userDataMap, 0, this, m_groupingAwareFunction, null, 2, DisplayAs.SignedDecibels), LedColourType.ledYellow);

            StoreAssignerFunction(activeName       = new ComponentProvider($"{prefix}FilterGraph", lastLog, userDataMap, 0, 2), LedColourType.ledYellow);

            // Both tables are handed over in one list; outside slave regularity both entries are
            // null.
            NavigateDialog(new List<ToolbarTable> { dataCache, childVersion });


            // By this point each helper has added its section's functions, so each list holds its
            // full set. Comp reset is red, Gate reset yellow and DeEsser reset green.
            StoreFunction(new SelectiveResetGenericFunction($"{lockCache}CompReset", lastLog, userDataMap, 0, currentAddress, "Rset", "Reset", "Reset Comp"), LedColourType.ledRed);
            StoreFunction(new SelectiveResetGenericFunction($"{lockCache}GateReset", lastLog, userDataMap, 0, currentWindow, "Rset", "Reset", "Reset Gate"), LedColourType.ledYellow);
            StoreFunction(new SelectiveResetGenericFunction($"{lockCache}DeEsserReset", lastLog, userDataMap, 0, previousNames, "Rset", "Reset", "Reset DeEsser"), LedColourType.ledGreen);

            // Initial sync: compressor, limiter and de-esser validity; gate validity; make-up
            // display; gate knee state. AttachControl waits until the format component info is
            // ready.
            PrintStream();
            DisableDomain();
            ToggleSymbol();
            PublishDisk();
            CallWhenFormatComponentInfoReady(AttachControl);

            // Every later sample-rate change redraws the four filter curves through EditRegistry.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += EditRegistry;

            // Initial graphs, one section at a time: first whether the graph is shown, then its
            // curve. The order is compressor, limiter, gate, de-esser.
            CloneReference();
            DetachDisk();
            InsertStore();
            HideOutline();
            NavigateNetwork();
            CleanActivator();
            ProcessPartition();
            CleanEmulator();
        }
        #endregion Constructor and destructor

        #region Properties

        public override int NumOutputs => 3;

        public override int NumInputs => 2;

        #endregion Properties

        #region Constructor subs

        /// <summary>
        /// Registers a function with an optional colour (none by default) and adds it to the Comp
        /// reset list. The compressor TreeNodeCollection receives this method as its registration
        /// callback.
        /// </summary>
        void CheckDomain(GenericFunction                                                                   lockCache, LedColourType? lastLog = null)
        {
            StoreFunction(lockCache, lastLog);
            currentAddress.Add(lockCache);
        }

        /// <summary>
        /// Gate counterpart of CheckDomain: registers in yellow by default and adds to
        /// currentWindow.
        /// </summary>
        void SaveDatabase(GenericFunction lockCache, LedColourType? lastLog = LedColourType.ledYellow)
        {
            StoreFunction(lockCache, lastLog);
            currentWindow.Add(lockCache);
        }

        /// <summary>
        /// De-esser counterpart of CheckDomain: registers in green by default and adds to
        /// previousNames.
        /// </summary>
        void ReplaceXmlFile(GenericFunction lockCache, LedColourType? lastLog = LedColourType.ledGreen)
        {
            StoreFunction(lockCache, lastLog);
            previousNames.Add(lockCache);
        }

        /// <summary>
        /// Creates two forwarding functions driven by the limiter Mode LED. The lambda turns Off
        /// into 0 and On into 1, matching the order of the two target ids that follow: compressor
        /// first, limiter second. Example: with limiter Mode On, "{prefix}CompLimiterThreshold"
        /// maps to index 1, the id of rootAddress.
        /// </summary>
        void ReduceNode(string lockCache, AssignerRegularity lastLog, int userDataMap)
        {
            new FunctionForwardingAssignerFunction<LedValueEventArgs>($"{lockCache}CompLimiterThreshold", lastLog, userDataMap, 0, addressID.GenericAssignerFunction.Id, AssignerFunctionLocation.EditBlock, status => status.LedStatus == LedStatus.On ? 1 : 0, AssignerFunctionLocation.EditBlock, lockID.GenericAssignerFunction.Id, rootAddress.GenericAssignerFunction.Id);
            new FunctionForwardingAssignerFunction<LedValueEventArgs>($"{lockCache}CompLimiterMakeUp", lastLog, userDataMap, 0, addressID.GenericAssignerFunction.Id, AssignerFunctionLocation.EditBlock, status => status.LedStatus == LedStatus.On ? 1 : 0, AssignerFunctionLocation.EditBlock, keywordsCache.GenericAssignerFunction.Id, previousKeywords.GenericAssignerFunction.Id);
        }

        #endregion Constructor subs

        #region AttachControl and CloneBuilder

        /// <summary>
        /// Subscribes only when FormatComponentInfo exists; without it, later format changes never
        /// reach CloneBuilder. The direct call applies the current format state once.
        /// </summary>
        void AttachControl()
        {
            if(FormatComponentInfo != null)
            {
                FormatComponentInfo.FormatComponentChangedEvent += CloneBuilder;
                CloneBuilder();
            }
        }

        /// <summary>
        /// True only when outputCount is set and a format component of type
        /// ActiveEngineThroughMeteredNodeSink exists. With outputCount false, this is false for
        /// every format component.
        /// </summary>
        bool UncheckDisk => outputCount && FormatComponent != null && FormatComponent.ComponentType == FormatComponentType.ActiveEngineThroughMeteredNodeSink;

        /// <summary>
        /// Sets SaveAssembly on whichever link-bus tables exist to the opposite of UncheckDisk. It
        /// then re-sends both sidechain mute flags, which also depend on UncheckDisk.
        /// </summary>
        void CloneBuilder()
        {
            if(dataCache!= null)
            {
                dataCache.SaveAssembly = !UncheckDisk;
            }
            if( childVersion != null)
            {
                childVersion.SaveAssembly = !UncheckDisk;
            }
            ToggleActivity();
            LoadBitmap();
        }

        #endregion AttachControl and CloneBuilder

        #region Public methods

        /// <summary>
        /// Yields the gate, compressor and de-esser In switches, in that order.
        /// </summary>
        public override IEnumerable<StubEditor> CopyCondition()
        {
            yield return valuesCount;
            yield return keywordsDisposed;
            yield return addressList;
        }

        /// <summary>
        /// First builds a cycle switch named "{name}Cycle" that steps through the allowed types.
        /// Then it builds one switch per allowed type, named with the valuesPosition suffix and
        /// legends. Example: a filter-type function whose list holds LowPass12 and BandPass gets
        /// "…Cycle", "….LowPass12" and "….BandPass". The list order sets the order in which the
        /// switches are created.
        /// </summary>
        void EnableStore(EnumGenericFunction<DynamicsFilterType> lockCache, List<DynamicsFilterType> lastLog)
        {
            new EnumToSwitch<DynamicsFilterType>(lockCache.GenericAssignerFunction.Id, $"{lockCache.GenericAssignerFunction.Name}Cycle", StandardLegends.FilterTypeLegends, lastLog, null, AssignerFunctionLocation.EditBlockMux);
            foreach (var filterType in lastLog)
            {
                new EnumToSwitch<DynamicsFilterType>(lockCache.GenericAssignerFunction.Id, lockCache.GenericAssignerFunction.Name + valuesPosition[filterType].Item1, valuesPosition[filterType].Item2, filterType, AssignerFunctionLocation.EditBlockMux);
            }
        }

        /// <summary>
        /// Creates one RealToSwitch per link-bus position, named "{name}.0" to "{name}.32". Each
        /// carries its position as the value and the legends ShowBitmap built for it, so position 0
        /// carries the OFF legends.
        /// </summary>
        void ClearTemplate(DomainStream lockCache, int lastLog)
        {
            string[][] legends = ShowBitmap(lastLog);
            for(int channel = 0; channel <= @lock; channel++)
            {
                new RealToSwitch(lockCache.GenericAssignerFunction.Name, lockCache.GenericAssignerFunction.Regularity, lockCache.GenericAssignerFunction.Regular, lockCache.GenericAssignerFunction.Index, lockCache.GenericAssignerFunction.Name + "." + channel, legends[channel], channel, null, null, AssignerFunctionLocation.EditBlockMux);
            }
        }

        /// <summary>
        /// Raises the event of each loader that exists. SearchFile and InsertDomain call this after
        /// attaching or releasing the process, so listeners see the new state.
        /// </summary>
        void EnablePartition()
        {
            if(wrapperEnabled != null)
            {
                wrapperEnabled.DetachDirectory();
            }
            if (outputToken != null)
            {
                outputToken.DetachDirectory();
            }
        }

        /// <summary>
        /// The process must be stored before ToggleActivity and LoadBitmap run, because both skip
        /// their writes while RebuildOptions is null. Those calls take the lock again themselves.
        /// </summary>
        protected sealed override void SearchFile()
        {
            lock (logIDAndlastLog)
            {
                RebuildOptions = DisablePath();
            }

            EnablePartition();
            ToggleActivity();
            LoadBitmap();
        }

        /// <summary>
        /// Hands the held process to SaveProject and clears it within one lock. Any writer that
        /// runs afterward then skips its DSP write. The loaders are told after the lock is
        /// released.
        /// </summary>
        protected sealed override void InsertDomain()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    SaveProject(RebuildOptions);
                    RebuildOptions = null;
                }
            }
            EnablePartition();
        }

        /// <summary>
        /// Backed by the base-class field querySetAndlastLog. The `as` cast yields null if that
        /// field holds anything other than a DynamicsProcess, and every writer treats that like
        /// having no process. Readers and writers in this file take logIDAndlastLog around it,
        /// except Disk.CopyBuilder.
        /// </summary>
        DynamicsProcess RebuildOptions
        {
            get { return querySetAndlastLog as DynamicsProcess; }
            set { querySetAndlastLog = value; }
        }

        /// <summary>
        /// After the base refresh, the three meters copy their options.
        /// </summary>
        public override void ResolveDockingPane()
        {
            base.ResolveDockingPane();
            reasonToken.CopyOptions();
            lineEnabled.CopyOptions();
            timerHandle.CopyOptions();
        }

        /// <summary>
        /// Shows a fixed value on a function while keeping its input Valid and its output Internal.
        /// PublishDisk uses it to hold the gate knee display at 0 outside expander mode.
        /// </summary>
        void DisposeOptions(GenericFunction lockCache, ValueEventArgs lastLog)
        {
            lockCache.GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
            lockCache.GenericAssignerFunction.ForceDisplay(lastLog);
            lockCache.GenericAssignerFunction.SetOutputValidity(OutputValidity.Internal, true);
        }

        /// <summary>
        /// Clears a forced display and makes the function valid again. PublishDisk uses it when
        /// expander mode makes the gate knee editable.
        /// </summary>
        void AddPage(GenericFunction lockCache)
        {
            lockCache.GenericAssignerFunction.ForceDisplay(null);
            lockCache.GenericAssignerFunction.SetValidity(true);
        }

        /// <summary>
        /// Converts a bandwidth in octaves to Q as 1 / (2·sinh(ln2/2·bw)). Example: bw 1 gives
        /// sinh(0.3466) ≈ 0.3536 and Q ≈ 1.414; bw 2 gives sinh(0.6931) = 0.75 and Q ≈ 0.667. A
        /// bandwidth of 0 makes the divisor 0 and yields positive infinity.
        /// </summary>
        static double ResolveAddin(double lockCache) => 1.0 / (2.0 * Math.Sinh(Math.Log(2.0) / 2.0 * lockCache));

        /// <summary>
        /// Builds two cascaded biquad sections for a filter graph from a DSP filter type, a
        /// frequency (userDataMap) and a bandwidth in octaves (parentPath), then writes them to
        /// slots 0 and 1. The slope comes from the cascade: two first-order sections for 12 dB/oct,
        /// a first-order plus a second-order for 18, and two second-order sections for 24.
        /// Bandwidth is only read for band-pass and band-stop.
        /// </summary>
        void LoadMenuItem(ComponentProvider            lockCache, DynamicsDspFilterType lastLog, double       userDataMap, double parentPath)
        {
            BiquadCoeffs[]                     coeffs = new BiquadCoeffs[2];
            switch (lastLog)
            {
#pragma warning disable CS0612
                case DynamicsDspFilterType.LowPass12:
                        coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderLpf, userDataMap, 0.0, 0.0), true));
                    break;
                case DynamicsDspFilterType.LowPass18:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderLpf, userDataMap, 0.0, 0.0), true);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, userDataMap, 0.0, addressDisposed), false);
                    break;
                case DynamicsDspFilterType.LowPass24:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, userDataMap, 0.0, addressDisposed), false));
                    break;
                case DynamicsDspFilterType.HighPass12:
                        coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderHpf, userDataMap, 0.0, 0.0), true));
                    break;
                case DynamicsDspFilterType.HighPass18:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.FirstOrderHpf, userDataMap, 0.0, 0.0), true);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, userDataMap, 0.0, addressDisposed), false);
                    break;
                case DynamicsDspFilterType.HighPass24:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, userDataMap, 0.0, addressDisposed), false));
                    break;
                case DynamicsDspFilterType.BandPass:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandPass, userDataMap, 0.0, ResolveAddin(parentPath)), true));
                    break;
                case DynamicsDspFilterType.BandStop:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandStop, userDataMap, 0.0, ResolveAddin(parentPath)), true));
                    break;
                // Deprecated 12 dB types use one second-order section with 0.5 in the fourth
                // argument and a flat second section. The high-pass variant also negates CoeffE of
                // that flat section.
                case DynamicsDspFilterType.LowPass12_Deprecated:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, userDataMap, 0.0, 0.5), false);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.Flat, 0.0, 0.0, 0.0), false);
                    break;
                case DynamicsDspFilterType.HighPass12_Deprecated:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, userDataMap, 0.0, 0.5), false);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.Flat, 0.0, 0.0, 0.0), false);
                    coeffs[1].CoeffE *= -1.0;
                    break;
#pragma warning restore CS0612
                // The 18 dB Oneiric types take the first two sections of a third-order Butterworth
                // design from BiquadCoeffCalculator instead of a first-order plus second-order
                // pair.
                case DynamicsDspFilterType.LowPass18_Oneiric:
                    {
                        BiquadCoeffs[]             butterworth = BiquadCoeffCalculator.CalcLowPassButterworthCoeffs(3, userDataMap);
                        coeffs[0] = butterworth[0];
                        coeffs[1] = butterworth[1];
                    }
                    break;
                case DynamicsDspFilterType.HighPass18_Oneiric:
                    {
                        BiquadCoeffs[]             butterworth = BiquadCoeffCalculator.CalcHighPassButterworthCoeffs(3, userDataMap);
                        coeffs[0] = butterworth[0];
                        coeffs[1] = butterworth[1];
                    }
                    break;
                case DynamicsDspFilterType.LowPass24_Oneiric:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderLpf, userDataMap, 0.0, addressDisposed), false));
                    break;
                case DynamicsDspFilterType.HighPass24_Oneiric:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderHpf, userDataMap, 0.0, addressDisposed), false));
                    break;
                // After both slots are assigned from the same call, CoeffE of slot 1 is negated.
                // No other Oneiric case does this.
                case DynamicsDspFilterType.BandPass_Oneiric:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandPass, userDataMap, 0.0, ResolveAddin(parentPath)), false));
                    coeffs[1].CoeffE *= -1.0;
                    break;
                case DynamicsDspFilterType.BandStop_Oneiric:
                    coeffs[0] = (coeffs[1]                     = BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.SecondOrderBandStop, userDataMap, 0.0, ResolveAddin(parentPath)), false));
                    break;
                // An unmapped type logs an error through CloneProcess and still fills both slots
                // with a flat response, so the graph always gets two sections.
                default:
                    CloneProcess().TraceEvent(TraceEventType.Error, 0, "UpdateFilterGraphFunctionBiquads: Unsupported filter type {0}", lastLog);
                    coeffs[0] = (coeffs[1]                     =BiquadCoeffCalculator.GetCoeffs(new BiquadParams(BiquadMode.Flat, userDataMap, 0.0, 0.0), false));
                    break;
            }
            // Slot 0 is written with false and slot 1 with true, so the write carrying true is
            // always the last of the pair.
            lockCache.DisableNode(0, coeffs[0], userDataMap, false);
            lockCache.DisableNode(1, coeffs[1], userDataMap, true);
        }

        /// <summary>
        /// Sample-rate handler: it ignores both arguments and redraws the compressor, limiter, gate
        /// and de-esser curves. Whether each graph is shown is left unchanged.
        /// </summary>
        void EditRegistry(object lockCache, EventArgs lastLog)
        {
            DetachDisk();
            HideOutline();
            CleanActivator();
            CleanEmulator();
        }

        /// <summary>
        /// Mutes the Comp sidechain only when UncheckDisk is true and de-esser mode is off. Because
        /// UncheckDisk is false as declared, it writes false.
        /// </summary>
        void ToggleActivity()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.MuteSidechain = UncheckDisk && DeleteNetwork == false;
                }
            }
        }

        /// <summary>
        /// The Gate mute follows UncheckDisk alone; unlike the Comp mute, it ignores de-esser mode.
        /// </summary>
        void LoadBitmap()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.MuteSidechain = UncheckDisk;
                }
            }
        }

        /// <summary>
        /// In limiter mode the lookahead is sent as 0 whatever the control holds.
        /// </summary>
        public void BatchBuildDirectory()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.LookaheadDelayMs = FormatConfig ? 0.0f : (float)filterInitialized.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value LookaheadDelayMs={2}", Regularity, Regular, RebuildOptions.LookaheadDelayMs);
                }
            }
        }

        /// <summary>
        /// Compressor bandwidth is usable only in compressor mode (neither de-esser nor limiter)
        /// with filter type BandPass. Example: limiter Mode on gives false even when the compressor
        /// type is BandPass.
        /// </summary>
        public void ResolvePartition()
        {
            currentUri.GenericAssignerFunction.SetValidity(!DeleteNetwork && !FormatConfig && nextVersion.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }

        /// <summary>
        /// Limiter bandwidth is usable only with limiter Mode on, de-esser off and limiter type
        /// BandPass.
        /// </summary>
        public void DisableEditor()
        {
            categoryList.GenericAssignerFunction.SetValidity(!DeleteNetwork && FormatConfig && lastNode.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }

        /// <summary>
        /// Gate bandwidth is usable in any mode except de-esser, with gate type BandPass.
        /// </summary>
        public void CloseControl()
        {
            timer.GenericAssignerFunction.SetValidity(!DeleteNetwork && nameMap.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }

        /// <summary>
        /// De-esser bandwidth is usable only in de-esser mode with de-esser type BandPass.
        /// </summary>
        public void ProcessDialog()
        {
            filterToken.GenericAssignerFunction.SetValidity(DeleteNetwork && logCollection.CurrentEnumValue.EnumValue == DynamicsFilterType.BandPass);
        }

        /// <summary>
        /// Derives exactly one active view: de-esser takes precedence over the limiter switch, then
        /// limiter, then compressor. Example: de-esser Mode on with limiter Mode on gives deEsser
        /// true, limiter false and compressor false. Each section's controls and graph are valid
        /// only in its view. The bandwidth controls go through their own BandPass checks, and
        /// compressor make-up goes through UpdateNode.
        /// </summary>
        void PrintStream()
        {
            bool                               deEsser = DeleteNetwork;
            bool                               limiter = FormatConfig && !deEsser;
            bool                               compressor = !(deEsser || limiter);

            filterInitialized.GenericAssignerFunction.SetValidity(compressor);
            lastKeywords.GenericAssignerFunction.SetValidity(compressor);
            timerToken.GenericAssignerFunction.SetValidity(compressor);

            ResolvePartition();

            nextVersion.GenericAssignerFunction.SetValidity(compressor);
            valuesHeader.GenericAssignerFunction.SetValidity(compressor);
            uriList.GenericAssignerFunction.SetValidity(compressor);
            lockID.GenericAssignerFunction.SetValidity(compressor);
            activeOutput.GenericAssignerFunction.SetValidity(compressor);
            nodeCache.GenericAssignerFunction.SetValidity(compressor);
            fontList.GenericAssignerFunction.SetValidity(compressor);
            nextMessage.GenericAssignerFunction.SetValidity(compressor);
            valuesSet.GenericAssignerFunction.SetValidity(compressor);
            queryDisposed.GenericAssignerFunction.SetValidity(compressor);
            previousUrl.SetValidity(compressor);

            versionSet.GenericAssignerFunction.SetValidity(limiter);
            parentVersion.GenericAssignerFunction.SetValidity(limiter);
            DisableEditor();
            lastNode.GenericAssignerFunction.SetValidity(limiter);
            firstHandler.GenericAssignerFunction.SetValidity(limiter);
            rootAddress.GenericAssignerFunction.SetValidity(limiter);
            uriDisposed.GenericAssignerFunction.SetValidity(limiter);
            previousKeywords.GenericAssignerFunction.SetValidity(limiter);
            previousCaption.SetValidity(limiter);

            addressList.GenericAssignerFunction.SetValidity(deEsser);
            ProcessDialog();
            logCollection.GenericAssignerFunction.SetValidity(deEsser);
            parentId.GenericAssignerFunction.SetValidity(deEsser);
            sessionAvailable.GenericAssignerFunction.SetValidity(deEsser);
            filterCount.GenericAssignerFunction.SetValidity(deEsser);
            variableList.GenericAssignerFunction.SetValidity(deEsser);
            colorList.GenericAssignerFunction.SetValidity(deEsser);
            colorDisposed.SetValidity(deEsser);

            // These three serve both compressor and limiter: the limiter Mode switch, compressor
            // In and the compressor link bus stay valid unless de-esser mode is on.
            addressID.GenericAssignerFunction.SetValidity(!deEsser);
            keywordsDisposed.GenericAssignerFunction.SetValidity(!deEsser);
            generatorCount.GenericAssignerFunction.SetValidity(!deEsser);

            UpdateNode();
        }

        /// <summary>
        /// The whole gate is hidden in de-esser mode. Its bandwidth is left to CloseControl and its
        /// knee to PublishDisk, which is why the knee does not appear in the list below.
        /// </summary>
        void DisableDomain()
        {
            bool                               gateValid = !DeleteNetwork;

            valuesCount.GenericAssignerFunction.SetValidity(gateValid);
            firstCancel.GenericAssignerFunction.SetValidity(gateValid);
            lineList.GenericAssignerFunction.SetValidity(gateValid);

            CloseControl();
            nameMap.GenericAssignerFunction.SetValidity(gateValid);
            previousQuery.GenericAssignerFunction.SetValidity(gateValid);
            nextName.GenericAssignerFunction.SetValidity(gateValid);
            messageCount.GenericAssignerFunction.SetValidity(gateValid);
            namesAvailable.GenericAssignerFunction.SetValidity(gateValid);
            categoryPosition.GenericAssignerFunction.SetValidity(gateValid);
            windowInitialized.GenericAssignerFunction.SetValidity(gateValid);
            managerLength.GenericAssignerFunction.SetValidity(gateValid);
            keywordsCount.GenericAssignerFunction.SetValidity(gateValid);
            idCollection.GenericAssignerFunction.SetValidity(gateValid);
            url.GenericAssignerFunction.SetValidity(gateValid);

            managerMap.SetValidity(gateValid);
            lineEnabled.SetValidity(gateValid);
            timerHandle.SetValidity(gateValid);
            activeName.SetValidity(gateValid);

            containerCache.OrderConnection(gateValid);

            PublishDisk();

        }
        /// <summary>
        /// In de-esser mode the Comp DSP In state follows the de-esser In switch. Limiter and
        /// compressor modes share the compressor In switch.
        /// </summary>
        public void QuoteComponent()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.InState = DeleteNetwork ? addressList.CurrentBoolValue.BoolValue : keywordsDisposed.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.InState={2}", Regularity, Regular, RebuildOptions.Comp.InState);
                }
            }
        }

        /// <summary>
        /// The limiter Mode LED. Comp writers read it directly, so even with de-esser mode on they
        /// pick limiter or compressor sources by this switch.
        /// </summary>
        bool FormatConfig => addressID.CurrentBoolValue.BoolValue;

        /// <summary>
        /// Re-sends every Comp value whose source or constant depends on FormatConfig, plus
        /// lookahead. It then refreshes make-up and validity. After the limiter switch changes, one
        /// call brings the process and the views back in line.
        /// </summary>
        public void PrintQueue()
        {
            BatchBuildDirectory();
            OrderXmlFile();
            ExtractOptions();
            SplitIcon();
            FreeGroup();
            SortPartition();
            TestVector();
            NavigateOutline();
            RegisterDockingPane();
            ToggleDisk();
            DisconnectComponent();
            CloneConnection();
            ListView();
            ListMenuItem();
            ToggleSymbol();
            PrintStream();
        }

        /// <summary>
        /// Compressor In affects the compressor and limiter graph visibility and Comp.InState, so
        /// all three are refreshed.
        /// </summary>
        public void DeployFile()
        {
            CloneReference();
            InsertStore();
            QuoteComponent();
        }

        /// <summary>
        /// External key comes from the limiter's UseExtKey in limiter mode and from the
        /// compressor's otherwise.
        /// </summary>
        public void OrderXmlFile()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.UseExternalKey = FormatConfig ? versionSet.CurrentBoolValue.BoolValue : lastKeywords.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.UseExternalKey={2}", Regularity, Regular, RebuildOptions.Comp.UseExternalKey);
                }
            }
        }

        /// <summary>
        /// Picks the filter-in source by FormatConfig and refreshes that side's graph visibility
        /// outside the lock, then writes Comp.FilterInState.
        /// </summary>
        public void ExtractOptions()
        {
            bool filterIn;
            if (FormatConfig)
            {
                filterIn =parentVersion.CurrentBoolValue.BoolValue;
                InsertStore();
            }
            else
            {
                filterIn = timerToken.CurrentBoolValue.BoolValue;
                CloneReference();
            }

            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.FilterInState = filterIn;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterInState={2}", Regularity, Regular, RebuildOptions.Comp.FilterInState);
                }
            }

        }

        /// <summary>
        /// The limiter graph is shown only when compressor In and limiter FilterIn are both on.
        /// </summary>
        void InsertStore()
        {
            previousCaption.FindStub(keywordsDisposed.CurrentBoolValue.BoolValue && parentVersion.CurrentBoolValue.BoolValue, true);
        }

        /// <summary>
        /// The compressor graph is shown only when compressor In and compressor FilterIn are both
        /// on.
        /// </summary>
        void CloneReference()
        {
            previousUrl.FindStub(keywordsDisposed.CurrentBoolValue.BoolValue && timerToken.CurrentBoolValue.BoolValue, true);
        }

        /// <summary>
        /// Redraws the limiter curve from the limiter type (mapped by GetCompGateDspFilterType),
        /// frequency and bandwidth.
        /// </summary>
        void HideOutline()
        {
            LoadMenuItem(previousCaption, DynamicsProcess.GetCompGateDspFilterType(lastNode.CurrentEnumValue.EnumValue), firstHandler.CurrentRealValue.RealValue, categoryList.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Redraws the compressor curve from the compressor type, frequency and bandwidth.
        /// </summary>
        void DetachDisk()
        {
            LoadMenuItem(previousUrl, DynamicsProcess.GetCompGateDspFilterType(nextVersion.CurrentEnumValue.EnumValue), valuesHeader.CurrentRealValue.RealValue, currentUri.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Writes the mapped type of the active side, then redraws only that side's curve. After a
        /// limiter switch change, PrintQueue's call here redraws the newly active curve.
        /// </summary>
        public void SplitIcon()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.DspFilterType = DynamicsProcess.GetCompGateDspFilterType(FormatConfig ? lastNode.CurrentEnumValue.EnumValue : nextVersion.CurrentEnumValue.EnumValue);
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.DspFilterType={2}", Regularity, Regular, RebuildOptions.Comp.DspFilterType);
                }
            }
            if(FormatConfig)
            {
                HideOutline();
            }
            else
            {
                DetachDisk();
            }
        }

        /// <summary>
        /// Same pattern as SplitIcon for frequency: write the active side's value, then redraw that
        /// side's curve.
        /// </summary>
        public void FreeGroup()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.FilterFreqHz = FormatConfig ? (float)firstHandler.CurrentRealValue.RealValue : (float)valuesHeader.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterFreqHz={2}", Regularity, Regular, RebuildOptions.Comp.FilterFreqHz);
                }
            }
            if(FormatConfig)
            {
                HideOutline();
            }
            else
            {
                DetachDisk();
            }
        }

        /// <summary>
        /// Same pattern for bandwidth. The value is sent whatever the filter type, even though only
        /// band types read it when drawing.
        /// </summary>
        public void SortPartition()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.FilterBandwidthOct = (float)((FormatConfig ? categoryList : currentUri).CurrentRealValue.RealValue);
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterBandwidthOct={2}", Regularity, Regular, RebuildOptions.Comp.FilterBandwidthOct);
                }
            }
            if(FormatConfig)
            {
                HideOutline();
            }
            else
            {
                DetachDisk();
            }
        }

        /// <summary>
        /// Example: in compressor mode, PeakMode on gives kSidechanCompositeMono and PeakMode off
        /// gives kSidechanNone. In limiter mode the result is kSidechanCompositeStereo whatever
        /// PeakMode holds.
        /// </summary>
        public void TestVector()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.SidechainType = FormatConfig ? childLine : uriList.CurrentBoolValue.BoolValue ? DynamicsCompSidechainType.kSidechanCompositeMono : DynamicsCompSidechainType.kSidechanNone;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.SidechainType={2}", Regularity, Regular, RebuildOptions.Comp.SidechainType);
                }
            }
        }

        /// <summary>
        /// Auto make-up depends on threshold, so ReplaceMethod runs inside the same lock.
        /// PrintOutline takes the lock again, which the Monitor behind C# lock allows on the same
        /// thread.
        /// </summary>
        public void NavigateOutline()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.ThresholdDb = FormatConfig ? (float)rootAddress.CurrentRealValue.RealValue : (float)lockID.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.RelativeThresholdDb={2}", Regularity, Regular, RebuildOptions.Comp.ThresholdDb);
                }
                ReplaceMethod();
            }
        }

        /// <summary>
        /// The limiter sends the fixed 1e12 ratio. Ratio also feeds auto make-up, so ReplaceMethod
        /// follows.
        /// </summary>
        public void RegisterDockingPane()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.Ratio = FormatConfig ? rootSyncObject : (float)activeOutput.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.Ratio={2}", Regularity, Regular, RebuildOptions.Comp.Ratio);
                }
                ReplaceMethod();
            }
        }

        /// <summary>
        /// The limiter sends a hard 0 dB knee, matching the readonly limiter knee display.
        /// </summary>
        public void ToggleDisk()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.KneeDb = FormatConfig ? 0.0f : (float)nodeCache.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.KneeDb={2}", Regularity, Regular, RebuildOptions.Comp.KneeDb);
                }
            }
        }

        /// <summary>
        /// The limiter sends 0 ms attack.
        /// </summary>
        public void DisconnectComponent()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.AttackMs = FormatConfig ? 0.0f : (float)fontList.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.AttackMs={2}", Regularity, Regular, RebuildOptions.Comp.AttackMs);
                }
            }
        }

        /// <summary>
        /// The limiter sends 0 ms hold.
        /// </summary>
        public void CloneConnection()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.HoldMs = FormatConfig ? 0.0f : (float)nextMessage.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.HoldMs={2}", Regularity, Regular, RebuildOptions.Comp.HoldMs);
                }
            }
        }

        /// <summary>
        /// Release is the one time constant the limiter takes from its own control.
        /// </summary>
        public void ListView()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.ReleaseMs = FormatConfig ? (float)uriDisposed.CurrentRealValue.RealValue : (float)valuesSet.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.ReleaseMs={2}", Regularity, Regular, RebuildOptions.Comp.ReleaseMs);
                }
            }
        }

        /// <summary>
        /// The only writer of Comp.MakeUpGainDb. The value comes from ListMenuItem for manual
        /// make-up or from ReplaceMethod for auto make-up.
        /// </summary>
        void PrintOutline(double lockCache)
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Comp.MakeUpGainDb = (float)lockCache;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.MakeUpGainDb={2}", Regularity, Regular, RebuildOptions.Comp.MakeUpGainDb);
                }
            }
        }

        /// <summary>
        /// The compressor AutoMakeUp switch.
        /// </summary>
        bool GenerateAssembly => queryDisposed.CurrentBoolValue.BoolValue;

        /// <summary>
        /// Auto make-up from the compressor threshold and ratio. The result is 0 at thresholds
        /// above −18 dB; otherwise it is (threshold + 18)·(1/ratio − 1), limited to ±36. Example:
        /// threshold −30 and ratio 4 give (−12)·(−0.75) = 9 dB. Threshold −18 or ratio 1 give 0.
        /// </summary>
        double ReplaceImage()
        {
            double                             threshold = lockID.CurrentRealValue.RealValue;
            double                             ratio = activeOutput.CurrentRealValue.RealValue;
            // Because the test is negated, a NaN threshold also returns 0.
            if (!(threshold <= -18.0))
            {
                return 0.0;
            }
            return ((threshold + 18.0) * (1.0 / ratio - 1.0)).RangeLimit(-36.0, 36.0);
        }

        /// <summary>
        /// Sends the manual make-up. Limiter mode sends the limiter's make-up. Compressor mode
        /// sends the compressor's make-up unless auto make-up is on, in which case nothing is sent
        /// here and ReplaceMethod supplies the value.
        /// </summary>
        public void ListMenuItem()
        {
            if (FormatConfig)
            {
                PrintOutline(previousKeywords.CurrentRealValue.RealValue);
            }
            else if (!GenerateAssembly)
            {
                PrintOutline(keywordsCache.CurrentRealValue.RealValue);
            }
        }

        /// <summary>
        /// Auto make-up applies only with AutoMakeUp on and the limiter switch off.
        /// </summary>
        bool SavePath() => GenerateAssembly && !FormatConfig;

        /// <summary>
        /// Computes the auto gain, shows it on the compressor make-up control and sends it. It does
        /// nothing when SavePath is false.
        /// </summary>
        void ReplaceMethod()
        {
            if (SavePath())
            {
                var gain = ReplaceImage();
                keywordsCache.GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(gain));
                PrintOutline(gain);
            }
        }

        /// <summary>
        /// With auto make-up off, the forced display is cleared and the manual value is resent.
        /// Then UpdateNode sets whether the make-up control accepts input.
        /// </summary>
        public void ToggleSymbol()
        {
            if (SavePath())
            {
                ReplaceMethod();
            }
            else
            {
                keywordsCache.GenericAssignerFunction.ForceDisplay(null);
                ListMenuItem();
            }

            UpdateNode();

        }

        /// <summary>
        /// In de-esser mode make-up is hidden. Otherwise it always drives its output, but accepts
        /// input only while auto make-up is not computing it.
        /// </summary>
        void UpdateNode()
        {
            if (DeleteNetwork)
            {
                keywordsCache.GenericAssignerFunction.SetValidity(false);
            }
            else
            {
                keywordsCache.GenericAssignerFunction.SetOutputValidity(OutputValidity.Internal, true);
                keywordsCache.GenericAssignerFunction.SetInputValidity(SavePath() ? InputValidity.Invalid : InputValidity.Valid, true);
            }
        }

        /// <summary>
        /// The de-esser Mode switch.
        /// </summary>
        bool DeleteNetwork => keywords.CurrentBoolValue.BoolValue;

        /// <summary>
        /// A de-esser mode change reaches several places: DeEsserMode, the Comp.InState source, the
        /// Comp sidechain mute, gate status meter routing, compressor key-solo legends and all
        /// section validity. The Comp read and write groups are set to the process Num only on the
        /// de-esser branch.
        /// </summary>
        public void ListResource()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsserMode = DeleteNetwork;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsserMode={2}", Regularity, Regular, RebuildOptions.DeEsserMode);
                }
            }
            QuoteComponent();
            ToggleActivity();
            CopyAssembly();

            activeWrapper.SaveMenuItem(DeleteNetwork ? managerHeader : lineHeader);

            PrintStream();
            DisableDomain();
            // dataCache's DisconnectPackage is false in de-esser mode and true otherwise. The gate
            // table is not touched.
            if (DeleteNetwork)
            {
                if(dataCache!=null)
                {
                    dataCache.DisconnectPackage = false;
                }
                lock (logIDAndlastLog)
                {
                    if (RebuildOptions != null)
                    {
                        RebuildOptions.Comp.ReadGroup = RebuildOptions.Num;
                        RebuildOptions.Comp.WriteGroup = RebuildOptions.Num;
                        CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP values Comp.ReadGroup={2}, Comp.WriteGroup={3}", Regularity, Regular, RebuildOptions.Comp.ReadGroup, RebuildOptions.Comp.WriteGroup);
                    }
                }
            }
            else
            {
                if (dataCache != null)
                {
                    dataCache.DisconnectPackage = true;
                }
            }
        }

        /// <summary>
        /// De-esser In shows or hides its graph and, through QuoteComponent, drives Comp.InState.
        /// </summary>
        public void DisconnectPartition()
        {
            ProcessPartition();
            QuoteComponent();
        }

        /// <summary>
        /// The de-esser graph follows de-esser In alone.
        /// </summary>
        void ProcessPartition()
        {
            colorDisposed.FindStub(addressList.CurrentBoolValue.BoolValue, true);
        }

        /// <summary>
        /// Uses GetDeEsserDspFilterType, a different mapping from the GetCompGateDspFilterType used
        /// by the other three graphs.
        /// </summary>
        void CleanEmulator()
        {
            LoadMenuItem(colorDisposed, DynamicsProcess.GetDeEsserDspFilterType(logCollection.CurrentEnumValue.EnumValue), parentId.CurrentRealValue.RealValue, filterToken.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Writes the de-esser DSP filter type and redraws the de-esser curve with the same
        /// mapping.
        /// </summary>
        public void CopySelection()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.DspFilterType = DynamicsProcess.GetDeEsserDspFilterType(logCollection.CurrentEnumValue.EnumValue);
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.DspFilterType={2}", Regularity, Regular, RebuildOptions.DeEsser.DspFilterType);
                }
            }
            CleanEmulator();
        }

        /// <summary>
        /// Writes the de-esser frequency, then redraws, since the curve depends on it.
        /// </summary>
        public void TestXmlFile()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.FreqHz = (float)parentId.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.FreqHz={2}", Regularity, Regular, RebuildOptions.DeEsser.FreqHz);
                }
            }
            CleanEmulator();
        }

        /// <summary>
        /// Writes the de-esser bandwidth, then redraws; only band types read it when drawing.
        /// </summary>
        public void JoinMenu()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.BandwidthOct = (float)filterToken.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.BandwidthOct={2}", Regularity, Regular, RebuildOptions.DeEsser.BandwidthOct);
                }
            }
            CleanEmulator();
        }

        /// <summary>
        /// The de-esser PeakMode switch drives DeEsser.UsePeakDetector.
        /// </summary>
        public void ConnectResource()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.UsePeakDetector = sessionAvailable.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.UsePeakDetector={2}", Regularity, Regular, RebuildOptions.DeEsser.UsePeakDetector);
                }
            }
        }

        public void EnableProcess()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.RelativeThresholdDb = (float)filterCount.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.RelativeThresholdDb={2}", Regularity, Regular, RebuildOptions.DeEsser.RelativeThresholdDb);
                }
            }
        }

        public void CloneTreeNode()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.Ratio = (float)variableList.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.Ratio={2}", Regularity, Regular, RebuildOptions.DeEsser.Ratio);
                }
            }
        }

        /// <summary>
        /// The de-esser SplitMode switch drives DeEsser.Split.
        /// </summary>
        public void BatchBuildResource()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.DeEsser.Split = colorList.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value DeEsser.Split={2}", Regularity, Regular, RebuildOptions.DeEsser.Split);
                }
            }
        }

        /// <summary>
        /// The gate ExpanderMode switch.
        /// </summary>
        bool ClonePlugin => keywordsCount.CurrentBoolValue.BoolValue;

        /// <summary>
        /// The gate knee has three states: hidden in de-esser mode, editable in expander mode, and
        /// otherwise pinned to a displayed 0. The pinned 0 matches the 0 ResolveToolbox sends.
        /// </summary>
        void PublishDisk()
        {
            if (DeleteNetwork)
            {
                previousWindow.GenericAssignerFunction.SetValidity(false);
            }
            else
            {
                if (ClonePlugin)
                {
                    AddPage(previousWindow);
                }
                else
                {
                    DisposeOptions(previousWindow, propStoreSet);
                }
            }
        }

        /// <summary>
        /// The gate status meter output is Internal only when gate In is on and de-esser mode is
        /// off; otherwise it is External.
        /// </summary>
        void CopyAssembly()
        {
            timerHandle.SetOutputValidity(valuesCount.CurrentBoolValue.BoolValue && !DeleteNetwork ? OutputValidity.Internal : OutputValidity.External, true);
        }

        /// <summary>
        /// Gate In drives status meter routing, gate graph visibility and Gate.InState.
        /// </summary>
        public void ProcessRegistry()
        {
            CopyAssembly();
            NavigateNetwork();
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.InState = valuesCount.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.InState={2}", Regularity, Regular, RebuildOptions.Gate.InState);
                }
            }
        }

        public void AttachProcess()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.UseExternalKey = firstCancel.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.UseExternalKey={2}", Regularity, Regular, RebuildOptions.Gate.UseExternalKey);
                }
            }
        }

        /// <summary>
        /// Gate FilterIn affects graph visibility as well as Gate.FilterInState.
        /// </summary>
        public void DisconnectDialog()
        {
            NavigateNetwork();
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.FilterInState = lineList.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.FilterInState={2}", Regularity, Regular, RebuildOptions.Gate.FilterInState);
                }
            }
        }

        /// <summary>
        /// The gate graph is shown only when gate In and gate FilterIn are both on.
        /// </summary>
        void NavigateNetwork()
        {
            activeName.FindStub(valuesCount.CurrentBoolValue.BoolValue && lineList.CurrentBoolValue.BoolValue, true);
        }

        /// <summary>
        /// Redraws the gate curve from the gate type, frequency and bandwidth.
        /// </summary>
        void CleanActivator()
        {
            LoadMenuItem(activeName, DynamicsProcess.GetCompGateDspFilterType(nameMap.CurrentEnumValue.EnumValue), previousQuery.CurrentRealValue.RealValue, timer.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Writes the mapped gate filter type and redraws the gate curve.
        /// </summary>
        public void BatchBuildTeltanex()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.DspFilterType = DynamicsProcess.GetCompGateDspFilterType(nameMap.CurrentEnumValue.EnumValue);
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.DspFilterType={2}", Regularity, Regular, RebuildOptions.Gate.DspFilterType);
                }
            }
            CleanActivator();
        }

        public void RebuildDialog()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.FilterFreqHz = (float)previousQuery.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.FilterFreqHz={2}", Regularity, Regular, RebuildOptions.Gate.FilterFreqHz);
                }
            }
            CleanActivator();
        }

        public void ChangeMenu()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.FilterBandwidthOct = (float)timer.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.FilterBandwidthOct={2}", Regularity, Regular, RebuildOptions.Gate.FilterBandwidthOct);
                }
            }
            CleanActivator();
        }

        /// <summary>
        /// Hysteresis depends on peak mode, so LoadControl re-sends it after the peak detector
        /// flag.
        /// </summary>
        public void FormatView()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.UsePeakDetector = nextName.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.UsePeakDetector={2}", Regularity, Regular, RebuildOptions.Gate.UsePeakDetector);
                }
            }
            LoadControl();
        }

        public void UpdateSymbol()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.ThresholdDb = (float)messageCount.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.ThresholdDb={2}", Regularity, Regular, RebuildOptions.Gate.ThresholdDb);
                }
            }
        }

        /// <summary>
        /// Example: expander on gives Gate.Ratio 2; expander off gives 20.
        /// </summary>
        void AttachPlugin()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.Ratio = ClonePlugin ? propStoreList : activeLine;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.Ratio={2}", Regularity, Regular, RebuildOptions.Gate.Ratio);
                }
            }
        }

        /// <summary>
        /// The knee comes from the control only in expander mode; otherwise 0 is sent.
        /// </summary>
        public void ResolveToolbox()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.KneeDb = ClonePlugin ? (float)previousWindow.CurrentRealValue.RealValue : 0.0f;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.KneeDb={2}", Regularity, Regular, RebuildOptions.Gate.KneeDb);
                }
            }
        }

        /// <summary>
        /// Example: expander off with peak mode on gives 12 dB; expander off with peak mode off
        /// gives 6 dB; expander on gives 0 whatever the peak mode.
        /// </summary>
        void LoadControl()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.HysteresisDb = ClonePlugin ? 0.0f : nextName.CurrentBoolValue.BoolValue ? propStoreCount : nameID;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.HysteresisDb={2}", Regularity, Regular, RebuildOptions.Gate.HysteresisDb);
                }
            }
        }

        public void RegisterAction()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.AttackMs = (float)namesAvailable.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.AttackMs={2}", Regularity, Regular, RebuildOptions.Gate.AttackMs);
                }
            }
        }

        public void EditContext()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.HoldMs = (float)categoryPosition.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.HoldMs={2}", Regularity, Regular, RebuildOptions.Gate.HoldMs);
                }
            }
        }

        public void ViewEditor()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.ReleaseMs = (float)windowInitialized.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.ReleaseMs={2}", Regularity, Regular, RebuildOptions.Gate.ReleaseMs);
                }
            }
        }

        /// <summary>
        /// The gate Range control drives Gate.DepthDb.
        /// </summary>
        public void ViewImage()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.DepthDb = (float)managerLength.CurrentRealValue.RealValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.DepthDb={2}", Regularity, Regular, RebuildOptions.Gate.DepthDb);
                }
            }
        }

        /// <summary>
        /// The expander switch touches knee, ratio and hysteresis in the DSP, then the knee display
        /// and the ratio readout.
        /// </summary>
        public void ReduceServer()
        {
            ResolveToolbox();
            AttachPlugin();
            LoadControl();
            PublishDisk();
            managerMap.SendToDisplays(ClonePlugin ? reasonMap : activeReason);
        }

        public void DeleteProcess()
        {
            lock (logIDAndlastLog)
            {
                if (RebuildOptions != null)
                {
                    RebuildOptions.Gate.Invert = idCollection.CurrentBoolValue.BoolValue;
                    CloneProcess().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.Invert={2}", Regularity, Regular, RebuildOptions.Gate.Invert);
                }
            }
        }

        #endregion Public methods

        /// <summary>
        /// Refreshes both key-solo functions, then stores the solo bus that DisableAction passes to
        /// SoloFeedHelpers.
        /// </summary>
        void QueueEditor.LoadStub(SoloBusToFeed lockCache)
        {
            ((ControlSerializer)activeWrapper).ResolveComponent();
            ((ControlSerializer)containerCache).ResolveComponent();
            uriInitialized = lockCache;
        }
        /// <summary>
        /// Null until the first LoadStub call.
        /// </summary>
        SoloBusToFeed uriInitialized;

        #region Nested types

        /// <summary>
        /// Wraps one key-solo ProjectEditor and answers its ControlSerializer queries from the
        /// owning block. Feed checks use the block's stored solo bus, and the output slot comes
        /// from the block's process for this wrapper's output index.
        /// </summary>
        class TreeNodeCollection : ControlSerializer
        {
            readonly ProjectEditor uriLength;
            readonly ToolboxSet                                                                            queryCount;
            /// <summary>
            /// Output index passed to GetOutputSlot: 1 for the compressor/de-esser key-solo, 2 for
            /// the gate.
            /// </summary>
            readonly int                                                                                   lockLengthAndlastLog;
            public TreeNodeCollection(ToolboxSet lockCache, string             lastLog, AssignerRegularity userDataMap, int parentPath, int currentTimer, string[] pathAvailable, int userDataHeader, Action<GenericFunction, LedColourType?> previousName)
            {
                queryCount          = lockCache;
                lockLengthAndlastLog =userDataHeader;
                // Registers through the owner's section helper, so the key-solo joins that
                // section's reset list. The amber colour overrides the helper's default.
                previousName(uriLength = new ProjectEditor(lastLog, userDataMap, parentPath, currentTimer, this, pathAvailable), LedColourType.ledAmber);
            }

            /// <summary>
            /// Replaces the legends; ListResource uses it to switch between the compressor and
            /// de-esser key-solo names.
            /// </summary>
            internal void SaveMenuItem(string[] lockCache)
            {
                uriLength.GenericAssignerFunction.ReplaceLegends(lockCache, true);
            }
            internal void OrderConnection(bool lockCache)
            {
                uriLength.GenericAssignerFunction.SetValidity(lockCache);
            }

            bool ControlSerializer.DisableAction(AssignerRegularity lockCache, int lastLog) => SoloFeedHelpers.FeedsSoloBus(queryCount.uriInitialized, lockCache, lastLog);
            /// <summary>
            /// Returns null while the block holds no process; otherwise it returns the process's
            /// slot for this output, read under the block lock.
            /// </summary>
            int? ControlSerializer.ResolveWindow()
            {
                int ?                              slot = null;
                lock (queryCount.logIDAndlastLog)
                {
                    if (queryCount.RebuildOptions != null)
                    {
                        slot = queryCount.RebuildOptions.GetOutputSlot(lockLengthAndlastLog);
                    }
                }
                return slot;
            }
            FormatComponent ControlSerializer.SplitMemory => null;

            void ControlSerializer.ResolveComponent() => uriLength.CleanAddin();

            IPannerGains ControlSerializer.IncreaseStore() => null;
        }

        /// <summary>
        /// Base of the link-bus loaders. Both Disk callbacks run under the block lock and only
        /// while a process is held, so subclasses can dereference RebuildOptions. A null group
        /// number arrives as −1.
        /// </summary>
        abstract class EditorLoader : Disk
        {
            ToolboxSet                             lockCache;
            protected EditorLoader(ToolboxSet lockCache)
            {
                ParentBlock = lockCache;
            }
            protected ToolboxSet                             ParentBlock
            {
                get {
                    return lockCache;
                }
                private set {
                    lockCache =value;
                }
            }

            void                                            Disk.ShowNetwork(int? lockCache)
            {
                lock (ParentBlock.logIDAndlastLog)
                {
                    if (ParentBlock.RebuildOptions != null)
                    {
                        OpenCondition(lockCache ?? -1);
                    }
                }
            }

            void                                            Disk.AttachWindow(int? lockCache)
            {
                lock (ParentBlock.logIDAndlastLog)
                {
                    if (ParentBlock.RebuildOptions != null)
                    {
                        BuildMethod(lockCache ?? -1);
                    }
                }
            }

            /// <summary>
            /// Returns the held process's Num, or null when none is held.
            /// </summary>
            int?                                            Disk.CopyBuilder()
            {
                DynamicsProcess                    process = ParentBlock.RebuildOptions;
                return process?.Num;
            }

            protected abstract void                         OpenCondition(int                       lockCache);

            protected abstract void                         BuildMethod(int                       lockCache);

            /// <summary>
            /// Raised by DetachDirectory, which EnablePartition calls after the process is attached
            /// or released.
            /// </summary>
            public event Action lastLog;
            public void DetachDirectory()
            {
                lastLog?.Invoke();
            }
        }

        /// <summary>
        /// Comp loader: AttachWindow sets Comp.ReadGroup and ShowNetwork sets Comp.WriteGroup.
        /// Example: ShowNetwork(null) writes −1 to Comp.WriteGroup.
        /// </summary>
        class LineFactory : EditorLoader
        {
            public LineFactory(ToolboxSet lockCache) : base(lockCache)
            {
            }
            protected override void                         BuildMethod(int lockCache)
            {
                ParentBlock.RebuildOptions.Comp.ReadGroup = lockCache;
            }
            protected override void                         OpenCondition(int lockCache)
            {
                ParentBlock.RebuildOptions.Comp.WriteGroup = lockCache;
            }

        }

        /// <summary>
        /// Gate loader: the same mapping as LineFactory, writing Gate.ReadGroup and Gate.WriteGroup
        /// instead.
        /// </summary>
        class EmulatorScope : EditorLoader
        {
            public EmulatorScope(ToolboxSet lockCache) : base(lockCache)
            {
            }
            protected override void                         BuildMethod(int lockCache)
            {
                ParentBlock.RebuildOptions.Gate.ReadGroup = lockCache;
            }
            protected override void                         OpenCondition(int lockCache)
            {
                ParentBlock.RebuildOptions.Gate.WriteGroup = lockCache;
            }

        }
        #endregion Nested types

    }
}
