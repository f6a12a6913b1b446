/*
 * Builds the routable audio points of one monitor section and registers them with the local audio
 * IO registry. NetworkToken creates a shared BitmapInfo, then the source objects (output slots)
 * and destination objects (input slots), and passes that BitmapInfo to each of them. Most routing
 * calls on these objects are forwarded to methods on that shared instance. Two external banks of
 * 24 OptionsFactory destinations also get source-name labels. FileFactory keeps every component's
 * format in step with the section's enabled flag: it clears every format while disabled, follows
 * the selected format for Main, and uses fixed formats for the other categories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    /// <summary>
    /// Owns one monitor section. The constructor order matters: functions first, then sources and
    /// destinations, then registration, formats and labels, because each later step reads what the
    /// earlier ones built.
    /// </summary>
    internal class NetworkToken
    {
        /// <summary>
        /// Equals the per-bank size of 24 that externalDests and sourceNameLabels are built with.
        /// </summary>
        public const int nameToken = 24;
        /// <summary>
        /// Number of external banks. It sizes the outer arrays below and also the count of
        /// DiskCollection sources in CreateSources.
        /// </summary>
        public const int reasonCount = 2;

        private readonly AssignerRegularity regularity;
        private readonly int regular;

        private IEnumerable<QueueSerializer> sources;
        private IEnumerable<ConditionTree> dests;
        private readonly IEnumerable<ContextConverter> allRoutableComponents;

        private readonly FileFactory formatter;

        /// <summary>
        /// Indexed as [externalNum - 1][sourceInputNum - 1]. CreateDests fills it, and the
        /// constructor's label loop reads it.
        /// </summary>
        private readonly OptionsFactory[][] externalDests = new OptionsFactory[reasonCount][];
        private readonly TreeNodeQueue[][] sourceNameLabels = new TreeNodeQueue[reasonCount][];

        /// <summary>
        /// Starts false, so the section's functions are disabled at construction, and FileFactory's
        /// first push gives every category a null format.
        /// </summary>
        private bool enabled;

        private readonly BitmapInfo functions;

        public NetworkToken(AssignerRegularity regularity, int regular, TextFileFactory textFileFactory,
            bool sortMenu)
        {
            this.regularity = regularity;
            this.regular = regular;
            functions = new BitmapInfo(regularity, regular, AutoSection.Monitor, this, textFileFactory, sortMenu,
                LedColourType.Green);

            // Sets the disabled state before any component exists. CopyCondition is still false at
            // this point.
            UpdateFunctionEnableState();
            CreateSources();
            CreateDests();
            // Concat is lazy, so each enumeration walks sources and then dests again.
            // FileFactory.DeployCommand filters this sequence by FormatCategory every time it
            // runs.
            allRoutableComponents = sources.Concat<ContextConverter>(dests);
            RegisterAudioIO();

            var sections =
                new PluginTree(regularity, regular, AutoSection.Monitor, this, 1);

            if (sortMenu)
                sections.SortMenu();

            // FileFactory's constructor subscribes to parentData and pushes formats immediately,
            // so allRoutableComponents must already be assigned here.
            formatter = new FileFactory(this);

            var routedSourceLabellersAllDsps =
                new Dictionary<IDspDest, RoutedSourceNameLabeller>[reasonCount];
            // For each bank, every OptionsFactory gets a RoutedSourceNameLabeller from ShowGroup
            // and a TreeNodeQueue built on it. For example, bank 2's third destination gets key
            // "MonitorSectionExternal2SourceNameLabel" with row 2.
            for (int externalNum = 1; externalNum <= reasonCount; externalNum++)
            {
                routedSourceLabellersAllDsps[externalNum - 1] =
                    new Dictionary<IDspDest, RoutedSourceNameLabeller>();

                sourceNameLabels[externalNum - 1] = new TreeNodeQueue[24];
                int row = 0;

                string routedSourceLabelKeyName =
                    "MonitorSectionExternal" + externalNum + "SourceNameLabel";

                // row follows the position in externalDests, which holds 24 entries, matching the
                // 24 slots of sourceNameLabels.
                foreach (OptionsFactory externalDest in externalDests[externalNum - 1])
                {
                    routedSourceLabellersAllDsps[externalNum - 1][externalDest] = externalDest.ShowGroup();

                    sourceNameLabels[externalNum - 1][row] =
                        new TreeNodeQueue(routedSourceLabelKeyName, regularity, regular, row,
                            routedSourceLabellersAllDsps[externalNum - 1][externalDest], functions, externalNum);

                    row++;
                }
            }

            // Bank 1's labellers are handed to EditAssembly and bank 2's to DisconnectControl,
            // each with the same trailing argument of 1.
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction(functions.EditAssembly,
                routedSourceLabellersAllDsps[0], 1);
            MultiDspRoutePointSwitching.AdaptDestSelectorFunction(functions.DisconnectControl,
                routedSourceLabellersAllDsps[1], 1);

            functions.SplitEmulator();
        }

        public AssignerRegularity Regularity =>
            regularity;

        public int Regular =>
            regular;

        public IEnumerable<ContextConverter> AllRoutableComponents =>
            allRoutableComponents;

        public FileFactory Formatter =>
            formatter;

        /// <summary>
        /// The setter returns early on an unchanged value, so parentData fires only on a real
        /// change. It stores the value and updates the enable state before notifying, so
        /// FileFactory reads the new value.
        /// </summary>
        public bool CopyCondition
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;

                enabled = value;
                UpdateFunctionEnableState();

                parentData?.Invoke();
            }
        }

        /// <summary>
        /// Raised only by the CopyCondition setter. FileFactory subscribes to it to re-deploy
        /// formats.
        /// </summary>
        public event Action parentData;

        /// <summary>
        /// externalNum is 1-based (1 or 2) and is not range-checked here.
        /// </summary>
        public OptionsFactory[] IncreaseProject(int externalNum) =>
            externalDests[externalNum - 1];


        public BitmapInfo ListMemory =>
            functions;

        /// <summary>
        /// The section's 1-based position within its regularity. For example, Regular 5 with
        /// Regularity.Min() of 3 gives 3.
        /// </summary>
        public int ExitPackage =>
            Regular - Regularity.Min() + 1;

        /// <summary>
        /// Used as the slot name when the section registers its audio IO.
        /// </summary>
        public string InsertControl =>
            ExitPackage.ToString();

        /// <summary>
        /// After both indices pass validation, asks that one destination to push all 12 of its
        /// stored leg slots. Out-of-range input asserts and then does nothing.
        /// </summary>
        public void FormatStream(int externalNum, int sourceInputNum)
        {
            if (sourceInputNum < 1 || sourceInputNum > 24)
            {
                PriroraAssert.Assert(false, string.Format("sourceInputNum={0} out of range", sourceInputNum));
                return;
            }

            if (externalNum < 1 || externalNum > 2)
            {
                PriroraAssert.Assert(false, string.Format("externalNum={0} out of range", externalNum));
                return;
            }

            externalDests[externalNum - 1][sourceInputNum - 1]?.CheckProcess();
        }

        /// <summary>
        /// Both indices are 1-based. The TreeNodeQueue label's text takes precedence; the
        /// destination's routed source name is the fallback, and it is empty when ShowGroup was
        /// never called.
        /// </summary>
        public string ExtractControl(int externalNum, int sourceInputNum)
        {
            var label = sourceNameLabels[externalNum - 1]?[sourceInputNum - 1];
            if (label != null)
                return label.ProcessXmlFile();

            var dests = externalDests[externalNum - 1];
            return dests == null ? string.Empty : dests[sourceInputNum - 1].JoinMenuItem();
        }

        /// <summary>
        /// Assigns source Index values 1 to 9 in creation order, but the sequence order differs.
        /// The sequence yields DomainScope 1, TeltanexInfo 2, ServerFactory 3 and 8, DriveTable 4
        /// and 9, ConnectionSerializer 5, then DiskCollection 6 and 7.
        /// </summary>
        private void CreateSources()
        {
            int id = 1;

            var activeMonitoringSources = new Dictionary<int, QueueSerializer>();
            var activeMonitoringDests = new Dictionary<int, QueueSerializer>();

            var monitorSectionMainSource = new DomainScope(functions) { Index = id++ };
            var monitorSectionMainDest = new TeltanexInfo(functions) { Index = id++ };

            activeMonitoringSources[1] = new ServerFactory(1, functions) { Index = id++ };
            activeMonitoringDests[1] = new DriveTable(1, functions) { Index = id++ };

            var monitorSectionMainAltSource = new ConnectionSerializer(functions) { Index = id++ };
            var monitorSectionAltDests = new Dictionary<int, QueueSerializer>();
            for (int mainSectionNum = 1; mainSectionNum <= reasonCount; mainSectionNum++)
                monitorSectionAltDests[mainSectionNum] = new DiskCollection(mainSectionNum, functions) { Index = id++ };
            
            activeMonitoringSources[2] = new ServerFactory(2, functions) { Index = id++ };
            // This is the last source, so id is not incremented.
            activeMonitoringDests[2] = new DriveTable(2, functions) { Index = id };
            
            sources = new QueueSerializer[] { monitorSectionMainSource }.
                Concat(new[] { monitorSectionMainDest }).
                Concat(activeMonitoringSources.Values).
                Concat(activeMonitoringDests.Values).
                Concat(new[] { monitorSectionMainAltSource }).
                Concat(monitorSectionAltDests.Values);
        }

        /// <summary>
        /// Destination indexes are numbered separately from sources, also starting at 1.
        /// ConfigProvider is 1, bank 1 is 2 to 25, bank 2 is 26 to 49, then PartitionStream 50 up
        /// to ConditionContext 55. Here the sequence order matches the Index order.
        /// </summary>
        private void CreateDests()
        {
            int id = 1;

            var monitorSectionCalibrateStreams = new ConfigProvider(functions) { Index = id++ };

            for (int externalNum = 1; externalNum <= reasonCount; externalNum++)
            {
                externalDests[externalNum - 1] = new OptionsFactory[24];
                for (int sourceInputNum = 1; sourceInputNum <= 24; sourceInputNum++)
                    externalDests[externalNum - 1][sourceInputNum - 1] =
                        new OptionsFactory(externalNum, sourceInputNum, functions) { Index = id++ };
            }

            var monitorSectionInsertA = new PartitionStream(functions) { Index = id++ };
            var monitorSectionInsertB = new MenuLayout(functions) { Index = id++ };
            var monitorSectionDualReturn = new StubLayout(functions) { Index = id++ };
            var monitorSectionDualUserReturn = new ToolboxInvoker(functions) { Index = id++ };
            var monitorSectionStereoReturn = new PathManager(functions) { Index = id++ };
            var monitorSectionAuxReturn = new ConditionContext(functions) { Index = id };
            
            dests = new ConditionTree[] { monitorSectionCalibrateStreams }.
                Concat(externalDests[0]).
                Concat(externalDests[1]).
                Concat(new[] { monitorSectionInsertA }).
                Concat(new[] { monitorSectionInsertB }).
                Concat(new[] { monitorSectionDualReturn }).
                Concat(new[] { monitorSectionDualUserReturn }).
                Concat(new[] { monitorSectionStereoReturn }).
                Concat(new[] { monitorSectionAuxReturn });
        }

        /// <summary>
        /// Registers one slot range, keyed by the PerMonitorSection sub-host id and Regular, that
        /// carries both sequences. It must run after CreateSources and CreateDests.
        /// </summary>
        private void RegisterAudioIO()
        {
            var registry =
                LocalAudioIORegistry.Instance;

            // The OR of PerMonitorSection with itself is just PerMonitorSection.
            var rensavia3 =
                new AudioSlotIORange((AssignerRegularity.PerMonitorSection |
                                      AssignerRegularity.PerMonitorSection |
                                      AssignerRegularity.PerMonitorSection).ToSubHostId(), Regular);

            rensavia3.SlotName = InsertControl;
            rensavia3.Dests = dests;
            rensavia3.Sources = sources;

            registry.Register(rensavia3);
        }

        /// <summary>
        /// The functions are enabled exactly when CopyCondition is true.
        /// </summary>
        private void UpdateFunctionEnableState() =>
            functions.SetAssignerFunctionEnableState(CopyCondition ? FunctionEnableState.Enabled : FunctionEnableState.Disabled);
    }

    /// <summary>
    /// Source for the currently active input of external bank 1 or 2. Its output slot is looked up
    /// per bank and leg. Any other number asserts and subscribes to no event, so slot changes are
    /// never reported.
    /// </summary>
    internal class DiskCollection : QueueSerializer
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MonitorSectionActiveExternalInputSource");

        private readonly int externalNum;
        private readonly BitmapInfo functions;
        /// <summary>
        /// Tail of a task chain, so that change notifications are handled in arrival order, away
        /// from the thread that raised the event.
        /// </summary>
        private Task outputSlotChangedTask;
        private readonly string routeName;

        public DiskCollection(int externalNum, BitmapInfo functions) : base(MonitorSectionFormatCategory.Main)
        {
            routeName = "Ext " + externalNum + " - Current Active Input";
            this.externalNum = externalNum;
            this.functions = functions;

            switch (externalNum)
            {
                case 1:
                    functions.childMessageAndreasonCount += OnOutputSlotChanged;
                    break;
                case 2:
                    functions.variableCollectionAndreasonCount += OnOutputSlotChanged;
                    break;
                default:
                    PriroraAssert.Assert(false, "MonitorSectionActiveExternalInputSource given invalid ext section number " + externalNum);
                    break;
            }
        }

        public override string RouteName =>
            routeName;

        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return functions.SortToolbox(externalNum, leg, out outputSlot);
        }

        private void OnOutputSlotChanged(object sender, DspSlotEventArgs e)
        {
            // The first event starts the chain with Task.Run. Each later event continues the
            // previous task, so PrintPane calls run one at a time, each with its own captured
            // event args. ContinueWith runs whether or not the previous task succeeded.
            if (outputSlotChangedTask == null)
                outputSlotChangedTask = Task.Run(() => OutputSlotChangedTask(e));
            else
                outputSlotChangedTask = outputSlotChangedTask.ContinueWith(_ => OutputSlotChangedTask(e));
        }

        private void OutputSlotChangedTask(DspSlotEventArgs e)
        {
            // Exceptions from PrintPane are logged at Error level and not rethrown. The thread
            // debug name is cleared in every case.
            try
            {
                ThreadManager.AddAndSetDebugName("MonitorSectionActiveExternalInputSource.OutputSlotChangedTask");

                PrintPane(e);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "MonitorSectionActiveExternalInputSource.OutputSlotChangedTask: Got exception: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }

    /// <summary>
    /// Alt-category destination that passes leg and slot to AllocateFunction.
    /// </summary>
    internal class ToolboxInvoker : ConditionTree
    {
        private readonly BitmapInfo functions;

        public ToolboxInvoker(BitmapInfo functions) : base(MonitorSectionFormatCategory.Alt) =>
            this.functions = functions;

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return functions.AllocateFunction(leg, inputSlot);
        }

        public override string RouteName =>
            "Alt Mon Input";
    }

    /// <summary>
    /// Alt-category source for main section 1 or 2. Unlike DiskCollection, it handles slot changes
    /// synchronously on the raising thread. Any other section number asserts and subscribes to
    /// nothing.
    /// </summary>
    internal class DriveTable : QueueSerializer
    {
        private readonly BitmapInfo functions;
        private readonly int mainSectionNum;
        private readonly string routeName;

        public DriveTable(int mainSectionNum, BitmapInfo functions) : base(MonitorSectionFormatCategory.Alt)
        {
            routeName = "Alt " + mainSectionNum;
            this.mainSectionNum = mainSectionNum;
            this.functions = functions;

            switch (mainSectionNum)
            {
                case 1:
                    functions.lineInitializedAndreasonCount += OnOutputSlotChanged;
                    break;
                case 2:
                    functions.fontPositionAndreasonCount += OnOutputSlotChanged;
                    break;
                default:
                    PriroraAssert.Assert(false, "MonitorSectionMainOutputSource given invalid main section number " + mainSectionNum);
                    break;
            }
        }

        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return functions.TestPane(mainSectionNum, out outputSlot, leg);
        }

        public override string RouteName =>
            routeName;

        private void OnOutputSlotChanged(object sender, DspSlotEventArgs e)
        {
            PrintPane(e);
        }
    }

    /// <summary>
    /// Alt-category destination that passes leg and slot to ExitDatabase.
    /// </summary>
    internal class PathManager : ConditionTree
    {
        private readonly BitmapInfo functions;

        public PathManager(BitmapInfo functions) : base(MonitorSectionFormatCategory.Alt) =>
            this.functions = functions;

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return functions.ExitDatabase(leg, inputSlot);
        }

        public override string RouteName =>
            "Alt Stereo Return";
    }

    /// <summary>
    /// Calibrate-category destination. It ignores leg and passes only the slot to AddReference.
    /// </summary>
    internal class StubLayout : ConditionTree
    {
        private readonly BitmapInfo functions;

        public StubLayout(BitmapInfo functions) : base(MonitorSectionFormatCategory.Calibrate) =>
            this.functions = functions;

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return functions.AddReference(inputSlot);
        }

        public override string RouteName =>
            "Calibrate";
    }

    /// <summary>
    /// Base class for every destination here. RoutingPoint is always Output, and Index is assigned
    /// through object initializers in CreateDests.
    /// </summary>
    internal abstract class ConditionTree : ContextConverter, IDspDest, IRoutable, IIndexed<int>, IHasLegs
    {
        public const int propStoreCollection = 1;
        private int index;

        public abstract string RouteName { get; }

        public abstract bool MakeInputRoute(int inputSlot, int leg = 0);

        protected ConditionTree(MonitorSectionFormatCategory formatCategory) : base(formatCategory)
        {
        }

        /// <summary>
        /// The setter is internal, so only code in this assembly can assign indexes.
        /// </summary>
        public int Index { get => index; internal set => index = value; }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint =>
            RoutingAssignerArgs.RoutingPoint.Output;

        /// <summary>
        /// Clearing a leg means routing FixedRoutes.SILENCE into it through the IDspDest interface,
        /// which reaches the subclass's MakeInputRoute.
        /// </summary>
        bool IDspDest.ClearInputRoute(int leg) => ((IDspDest)this).MakeInputRoute(FixedRoutes.SILENCE, 
            leg);
    }

    /// <summary>
    /// Two-position switch named "Dual" and "Dual User" that starts false. Each hardware update
    /// rebuilds state through the PathConverter.
    /// </summary>
    internal class QueueService : BoolGenericFunction
    {
        private static readonly string[] switchNames = { "Dual", "Dual User" };
        private readonly PathConverter pathConverter;

        public QueueService(string name, AssignerRegularity regularity,
            int regular, int functionIndex, PathConverter pathConverter) : base(BoolValueEventArgs.False, false)
        {
            this.pathConverter = pathConverter;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular,
                    functionIndex, switchNames, this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));

            GenericAssignerFunction.SetBaseColour(LedColourType.Green, true);
        }

        /// <summary>
        /// While GenericStorage.Loading is true, only BatchBuildEmulator runs; DeployCommand is
        /// called only outside loading.
        /// </summary>
        protected override void UpdateHardware()
        {
            pathConverter.BatchBuildEmulator();

            if (!GenericStorage.Loading)
                pathConverter.DeployCommand();
        }
    }

    /// <summary>
    /// One of the 24 destinations in an external bank. It remembers the slot routed into each of
    /// its 12 legs.
    /// </summary>
    internal class OptionsFactory : ConditionTree
    {
        private readonly int extNum;
        private readonly int destNum;
        private readonly BitmapInfo functions;
        private RoutedSourceNameLabeller sourceNameLabeller;

        /// <summary>
        /// Last slot routed per leg. Each value stays 0 until MakeInputRoute sets it.
        /// </summary>
        private readonly int[] inputSlots = new int[12];

        public OptionsFactory(int extNum, int destNum, BitmapInfo functions) : base(MonitorSectionFormatCategory.Main)
        {
            this.extNum = extNum;
            this.destNum = destNum;
            this.functions = functions;
        }

        public int ExtNum => extNum;

        public int DestNum => destNum;

        /// <summary>
        /// No bounds check, so a leg outside 0 to 11 throws IndexOutOfRangeException.
        /// </summary>
        public int SaveBookmark(int leg) => inputSlots[leg];

        public event EventHandler<DspSlotEventArgs> captionHeader;

        /// <summary>
        /// A leg outside 0 to 11 returns false and changes nothing. Otherwise the slot is stored,
        /// then captionHeader fires, then DisconnectDisk is told. For example, leg 3 with slot 40
        /// stores inputSlots[3] = 40 and raises args (3, 40).
        /// </summary>
        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            if (leg < 0 || leg >= 12)
                return false;

            if (inputSlots.Length <= leg)
                return false;

            inputSlots[leg] = inputSlot;
            captionHeader?.Invoke(this, new DspSlotEventArgs(leg, inputSlot));
            functions.DisconnectDisk(ExtNum, DestNum);
            return true;
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so DeployVector is called for all 12 legs even after
        /// one fails. The result is true only if every leg succeeded. DeployVector receives ExtNum,
        /// the leg and the slot, but not DestNum.
        /// </summary>
        public bool CheckProcess()
        {
            var outcome = true;
            for (var i = 0; i < 12; i++)
                outcome &= functions.DeployVector(ExtNum, i, inputSlots[i]);

            return outcome;
        }

        public override string RouteName =>
            "External " + ExtNum + " " + DestNum;

        /// <summary>
        /// Each call creates and subscribes a new labeller and replaces the stored reference. The
        /// constructor of NetworkToken calls it once per destination.
        /// </summary>
        public RoutedSourceNameLabeller ShowGroup()
        {
            sourceNameLabeller = new RoutedSourceNameLabeller(this);
            sourceNameLabeller.RoutedSourceNameChanged += OnRoutedSourceNameChanged;
            return sourceNameLabeller;
        }

        /// <summary>
        /// Any routed-source name change is forwarded as this destination's bank and number.
        /// </summary>
        private void OnRoutedSourceNameChanged(object sender, EventArgs e) =>
            functions.SaveDisk(ExtNum, DestNum);

        public string JoinMenuItem() =>
            sourceNameLabeller == null ? string.Empty : sourceNameLabeller.GetRoutedSourceName();
    }

    /// <summary>
    /// Decides the format of each category and pushes it to the matching components and to the
    /// section's functions.
    /// </summary>
    internal class FileFactory
    {
        /// <summary>
        /// Every MonitorSectionFormatCategory value. It is used when DeployCommand gets no
        /// category.
        /// </summary>
        private static readonly IEnumerable<MonitorSectionFormatCategory> allCategories = Enum.GetValues(
                typeof(MonitorSectionFormatCategory)).
            Cast<MonitorSectionFormatCategory>();

        private readonly NetworkToken monitorSection;
        private readonly DockingPaneSite formatFunction;

        private static readonly FormatIdValueEventArgs noFormatArgs =
            new FormatIdValueEventArgs(FormatId.NoFormatId);

        private static readonly FormatIdValueEventArgs defaultFormatArgs =
            new FormatIdValueEventArgs(PathConverter.SurroundFormatId);

        /// <summary>
        /// Main is not a key here because it follows the selected format. While the section is
        /// enabled, a category that is neither Main nor a key here makes DisposeStream throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<MonitorSectionFormatCategory, Format> fixedFormats =
            new Dictionary<MonitorSectionFormatCategory, Format>
            {
                {MonitorSectionFormatCategory.Alt, StandardFormats.StereoFormat},
                {MonitorSectionFormatCategory.Pfl, StandardFormats.StereoFormat},
                {MonitorSectionFormatCategory.Calibrate, StandardFormats.MonoFormat}
            };

        public NetworkToken MonitorSection =>
            monitorSection;

        public FileFactory(NetworkToken monitorSection)
        {
            this.monitorSection = monitorSection;
            // The format function starts at PathConverter.SurroundFormatId.
            formatFunction = new DockingPaneSite(monitorSection.Regularity, monitorSection.Regular, this, defaultFormatArgs);

            // Subscribes and then applies the current state at once. Because the section starts
            // disabled, the first push sets every category's format to null.
            MonitorSection.parentData += OnEnabledChanged;
            OnEnabledChanged();
        }

        /// <summary>
        /// While disabled, forces the no-format display; while enabled, removes the forced display.
        /// Input validity is set to valid in both branches, just in the opposite order. All
        /// categories are re-deployed afterwards.
        /// </summary>
        private void OnEnabledChanged()
        {
            if (!MonitorSection.CopyCondition)
            {
                formatFunction.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                formatFunction.GenericAssignerFunction.ForceDisplay(noFormatArgs);
            }
            else
            {
                formatFunction.GenericAssignerFunction.ForceDisplay(null);
                formatFunction.GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
            }

            DeployCommand();
        }

        /// <summary>
        /// Returns null while disabled. Main uses the format function's SplitDeployment, and other
        /// categories use fixedFormats.
        /// </summary>
        public Format DisposeStream(MonitorSectionFormatCategory category)
        {
            if (!MonitorSection.CopyCondition)
                return null;

            return category == MonitorSectionFormatCategory.Main ? formatFunction.SplitDeployment : fixedFormats[category];
        }

        /// <summary>
        /// Only sets the format function's value with a false flag; it does not call DeployCommand
        /// itself.
        /// </summary>
        public void BatchBuildEmulator(FormatId formatId)
        {
            formatFunction.SetValue(new FormatIdValueEventArgs(formatId), false);
        }

        /// <summary>
        /// A null category means all categories. For each category, the format is computed once and
        /// assigned to every routable component of that category, then passed to CopyAssembly. For
        /// example, DeployCommand(Calibrate) while enabled gives MonoFormat to StubLayout and to
        /// any other Calibrate component.
        /// </summary>
        public void DeployCommand(MonitorSectionFormatCategory? category = null)
        {
            var categoriesToUpdate = category == null ? allCategories : new[] { category.Value };

            foreach (var formatCategory in categoriesToUpdate)
            {
                var format = DisposeStream(formatCategory);

                foreach (var component in MonitorSection.AllRoutableComponents.Where(
                    c => c.FormatCategory == formatCategory))
                    component.AllocatePackage = format;

                MonitorSection.ListMemory.CopyAssembly(formatCategory, format);
            }
        }
    }

    /// <summary>
    /// Main-category destination with route name "Insert A" that passes leg and slot to
    /// CopyXmlFile.
    /// </summary>
    internal class PartitionStream : ConditionTree
    {
        private readonly BitmapInfo functions;

        public PartitionStream(BitmapInfo functions) : base(MonitorSectionFormatCategory.Main) =>
            this.functions = functions;

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return functions.CopyXmlFile(leg, inputSlot);
        }

        public override string RouteName =>
            "Insert A";
    }

    /// <summary>
    /// Main-category source that shares the route name "Insert A" with PartitionStream. Its output
    /// slot comes from DeleteNetwork.
    /// </summary>
    internal class DomainScope : QueueSerializer
    {
        private readonly BitmapInfo functions;

        public DomainScope(BitmapInfo functions) : base(MonitorSectionFormatCategory.Main) =>
            this.functions = functions;

        public override bool GetDspOutputSlot(out int outputSlot, int leg)
            => functions.DeleteNetwork(out outputSlot, leg);

        public override string RouteName =>
            "Insert A";
    }

    /// <summary>
    /// Main-category destination with route name "Insert B" that passes leg and slot to
    /// DisposeAspect.
    /// </summary>
    internal class MenuLayout : ConditionTree
    {
        private readonly BitmapInfo functions;

        public MenuLayout(BitmapInfo functions) : base(MonitorSectionFormatCategory.Main) =>
            this.functions = functions;

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return functions.DisposeAspect(leg, inputSlot);
        }

        public override string RouteName =>
            "Insert B";
    }

    /// <summary>
    /// Main-category source that shares the route name "Insert B" with MenuLayout. Its output slot
    /// comes from ConnectReference.
    /// </summary>
    internal class TeltanexInfo : QueueSerializer
    {
        private readonly BitmapInfo functions;

        public TeltanexInfo(BitmapInfo functions) : base(MonitorSectionFormatCategory.Main) =>
            this.functions = functions;

        public override bool GetDspOutputSlot(out int outputSlot, int leg) =>
            functions.ConnectReference(out outputSlot, leg);

        public override string RouteName =>
            "Insert B";
    }
}
