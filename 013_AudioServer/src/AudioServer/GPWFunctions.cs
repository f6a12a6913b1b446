/*
 * Three generic functions (a real knob, a frequency knob and a bool switch) pass each value change
 * to a BusComp. OutlineStack is a processing block that builds a route-gain section
 * (DatabaseLayout) for every regular of each destination regularity it is given, and keeps them
 * keyed by regularity and regular. Each section stays unconnected until its regularity is created,
 * then attaches to that path. From then on it recomputes its validity whenever the path's format
 * changes or its input lock changes. The abstract ConditionDictionary class and its two subclasses
 * ask the block for a regularity's sections and forward each input to every section that is
 * connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.AudioServer.CentreSectionLib.TempestCentreSection;

namespace AudioServer
{
    /// <summary>
    /// Real-valued function running from -20 to 20 with a default of 0, shown as an integer using
    /// the DynThresholdLegends set; each value change is pushed to the owning BusComp.
    /// </summary>
    internal class EmulatorSerializer : RealGenericFunction
    {


        /// <summary>
        /// BusComp that UpdateHardware notifies after every value change.
        /// </summary>
        private BusComp containerHandle;

        /// <summary>
        /// Unlike the sibling constructors, the int comes second and the regularity third here;
        /// they are swapped back so the assigner still receives name, regularity, int, int.
        /// </summary>
        public EmulatorSerializer(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, BusComp activeNames)
            : base(optionsToken, -20, 20)
        {
            containerHandle = activeNames;

            // Wires the assigner, snapshot storage on the BusComp's AutoSection, and master/slave
            // grouping; storage and grouping are the offset variants, so stored and grouped values
            // are handled as offsets.
            SetFunctions(new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsInt, StandardLegends.DynThresholdLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        /// <summary>
        /// Static readonly, so it is initialised before any instance constructor runs and can be
        /// passed to base() even though it is declared after the constructor.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0);

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Logs the new value at Verbose level, then hands control to the BusComp through
        /// ViewAssistant.
        /// </summary>
        protected override void UpdateHardware()
        {
            ((TraceSource)BusComp.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "BusCompThresholdFunction: Update Hardware called with value {0}", CurrentRealValue);
            containerHandle.ViewAssistant();
        }
    }

    /// <summary>
    /// Real-valued function with a default of 20, shown as a frequency on a logarithmic knob;
    /// storage and grouping use the factor variants rather than the offset variants used by
    /// EmulatorSerializer.
    /// </summary>
    internal class WindowDesigner : RealGenericFunction
    {
        /// <summary>
        /// The same default as logEnabled, passed to base() separately next to the event args.
        /// </summary>
        private const double messageInitialized = 20;
        private readonly BusComp currentPath;
        private static readonly string[] nextUri = { "HPF", "HPF Freq", "HPF Frequency" };
        private static readonly RealValueEventArgs logEnabled = new RealValueEventArgs(20);

        public WindowDesigner(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BusComp activeNames)
            : base(logEnabled, messageInitialized, 185, 21)
        {
            currentPath = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsFreq, nextUri, this, false, ScaleType.Logarithmic),
                new FactorRealSnapshotStorageGenericStorage(this, currentPath.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Unlike the other two functions, this writes no trace before notifying the BusComp.
        /// </summary>
        protected override void UpdateHardware()
        {
            currentPath.RemoveMethod();
        }
    }

    class StreamList : BoolGenericFunction  // Bus Comp, External SideChain Switch
    {

        private readonly BusComp valuesToken;
        /// <summary>
        /// Initial value of the switch; it starts off.
        /// </summary>
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
        public StreamList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BusComp activeNames)
            : base(windowCount, false)
        {
            // SetFunctions runs before valuesToken is assigned, so the field is still null at that
            // point.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                StandardLegends.ExtSidechainLegends, this),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
            valuesToken = activeNames;
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Logs the bool value at Verbose level, then notifies the BusComp through
        /// IncreasePartition.
        /// </summary>
        protected override void UpdateHardware()
        {
            ((TraceSource)BusComp.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "BusCompUseExternalKeyFunction: Update Hardware called with value {0}", CurrentBoolValue);
            valuesToken.IncreasePartition();
        }
    }

    /// <summary>
    /// Holds one DatabaseLayout per (destination regularity, regular) pair. It lists a regularity's
    /// sections for the apply-to-all functions, builds the fader list, fans the input lock out to
    /// every section, and copies gain values between sections.
    /// </summary>
    internal class OutlineStack : ProcessingBlock, DeploymentTable, PartitionToken, StubFactory
    {
        private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("BusRoutingGroupMasterProcessingBlock", SourceLevels.Warning);
        /// <summary>
        /// Keeps only those of the four regularities that have at least one regular; for example,
        /// if PerDryStem and PerDryAux have none, the list is PerStem, PerAux.
        /// </summary>
        private static readonly IReadOnlyList<AssignerRegularity> activeMessage = new AssignerRegularity[] { AssignerRegularity.PerStem, AssignerRegularity.PerDryStem, AssignerRegularity.PerAux, AssignerRegularity.PerDryAux }
                                                    .Where(r => AssignerRegularityHelper.NumRegulars(r) > 0).ToArray();
        /// <summary>
        /// Total number of regulars across the filtered regularities; for example, 8 stems plus 4
        /// auxes gives 12. It sizes the fader list built in RemoveForm.
        /// </summary>
        private static readonly int messageCount = (from AssignerRegularity nameToken in BusRegularitiesForFaderGrouping
                                                    from int reasonCount in AssignerRegularityHelper.AllRegulars(nameToken)
                                                    select reasonCount).Count();

        /// <summary>
        /// Shared initial value of 0 given to every section's gain function.
        /// </summary>
        private static readonly RealValueEventArgs childQuery = new RealValueEventArgs(0);

        /// <summary>
        /// Destination regularity, then regular number, maps to that section's DatabaseLayout.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, Dictionary<int, DatabaseLayout>> keywordsMap;

        private readonly Path childLog;

        /// <summary>
        /// Builds the sections for each BuilderOptions entry, plus one all-gains GroupAttribute per
        /// regularity that targets this block.
        /// </summary>
        public OutlineStack(AssignerRegularity nameToken, int reasonCount, Path syncObjectLength, AutoSection activeKeywords, IEnumerable<BuilderOptions> activeNames)
            : base(nameToken, reasonCount, activeKeywords, default(LedColourType), false, false)
        {
            keywordsMap = new Dictionary<AssignerRegularity, Dictionary<int, DatabaseLayout>>();
            childLog = syncObjectLength;

            foreach (BuilderOptions o in activeNames)
            {
                AssignerRegularity q = o.DestMasterRegularity;
                // When an option carries no AutoSection, the block's own AutoSection is used.
                AutoSection @as = o.AutoSection ?? AutoSection;
                // The colour comes from the per-regularity defaults table; it is the default
                // colour when the regularity has no entry, and then the sections skip setting a
                // colour.
                LedColourType by = DictionaryHelperFunctions.TryGetValueOrDefault(ColourConstants.MasterRegularityDefaultColours, q, default(LedColourType));

                var di = new Dictionary<int, DatabaseLayout>();

                RealValueEventArgs @do = childQuery;


                foreach (int ew in AssignerRegularityHelper.AllRegulars(q))
                {
                    di.Add(ew, new DatabaseLayout(nameToken, reasonCount, q, ew, this, @do, @as, by));
                }

                //group
                StoreAssignerFunction(new GroupAttribute(q + "AllRouteGain", nameToken, reasonCount, 0, q, this, by));

                // Dictionary.Add throws if two options name the same destination regularity.
                keywordsMap.Add(q, di);
            }


            // The block registers itself only when EditSymbol is non-null.
            LineQueue d = EarlyAccess.EditSymbol;
            d?.JoinDrive(this);


        }

        public static IReadOnlyList<AssignerRegularity> BusRegularitiesForFaderGrouping => activeMessage;
        public static int NumRegularsForFaderGrouping => messageCount;

        public Path ParentPath => childLog;

        /// <summary>
        /// Returns every section for the regularity as a new array; an unknown regularity logs an
        /// error and yields an empty array, so callers that loop over the result do nothing.
        /// </summary>
        public AspectLayout[] ConnectServer(AssignerRegularity nameToken)
        {
            if (keywordsMap.TryGetValue(nameToken, out Dictionary<int, DatabaseLayout> di))
            {
                AspectLayout[] o = di.Values.ToArray<AspectLayout>();
                return o;
            }

            ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, "BusRoutingSectionsForBusType called for bus type {0} but there aren't any.", nameToken);
            return Array.Empty<AspectLayout>();
        }


        /// <summary>
        /// Builds one entry per (regularity, regular) pair, walking the same sequences that produce
        /// NumRegularsForFaderGrouping, so each position lines up with a fixed fader slot.
        /// </summary>
        IReadOnlyList<GenericFunction> DeploymentTable.RemoveForm
        {
            get
            {
                var faderFunctions = new List<GenericFunction>(NumRegularsForFaderGrouping);

                foreach (AssignerRegularity nameToken in BusRegularitiesForFaderGrouping)
                {
                    keywordsMap.TryGetValue(nameToken, out Dictionary<int, DatabaseLayout> di);
                    foreach (int reasonCount in AssignerRegularityHelper.AllRegulars(nameToken))
                    {
                        if (di != null)
                        {
                            di.TryGetValue(reasonCount, out DatabaseLayout n);
                            if (n != null)
                            {
                                faderFunctions.Add(n.GainFunction);
                            }
                            else
                            {
                                // A null placeholder keeps later entries in their slots; here the
                                // regularity exists but the regular does not, so an error is
                                // logged.
                                faderFunctions.Add(null);
                                ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, "Failed to find Section for {0} {1}", nameToken, reasonCount);
                            }
                        }
                        else
                        {
                            // The block has no sections of this regularity at all; every one of
                            // its slots gets null, and nothing is logged.
                            faderFunctions.Add(null);
                        }
                    }
                }

                return faderFunctions;
            }
        }

        /// <summary>
        /// Sets the input lock on every section of every regularity; each section then recomputes
        /// its validity.
        /// </summary>
        public void SplitBuilder(bool nameToken)
        {
            foreach (Dictionary<int, DatabaseLayout> sbs in keywordsMap.Values)
            {
                foreach (DatabaseLayout sb in sbs.Values)
                {
                    sb.SplitBuilder(nameToken);
                }
            }
        }

        /// <summary>
        /// Copies the ungrouped gain value from the source section to the destination section. Each
        /// failed lookup logs its own error, and the copy happens only when both sections are
        /// found.
        /// </summary>
        void PartitionToken.HideResource(AssignerRegularity nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords)
        {
            DatabaseLayout dbs = null;
            if (!keywordsMap.TryGetValue(nameToken, out Dictionary<int, DatabaseLayout> nexts))
            {
                ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, "CopyBusFeed failed to find source sections with regularity {0} within {1}", nameToken, ParentPath);
            }
            else if (!nexts.TryGetValue(reasonCount, out dbs))
            {
                ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, "CopyBusFeed failed to find source section regularity {0} regular {1} within {2}", nameToken, reasonCount, ParentPath);
            }

            DatabaseLayout destDbs = null;
            if (!keywordsMap.TryGetValue(syncObjectLength, out Dictionary<int, DatabaseLayout> destNexts))
            {
                ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, "CopyBusFeed failed to find dest sections with regularity {0} within {1}", syncObjectLength, ParentPath);
            }
            else if (!destNexts.TryGetValue(activeKeywords, out destDbs))
            {
                ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, "CopyBusFeed failed to find dest section regularity {0} regular {1} within {2}", syncObjectLength, activeKeywords, ParentPath);
            }

            if (dbs != null && destDbs != null)
            {
                destDbs.AttachDirectory(dbs);
            }
        }

        /// <summary>
        /// Pairs a destination regularity with an optional AutoSection; null means the block's own
        /// AutoSection is used.
        /// </summary>
        public class BuilderOptions
        {
            private readonly AssignerRegularity nameToken;
            private readonly AutoSection? reasonCount;

            public BuilderOptions(AssignerRegularity nameToken, AutoSection? reasonCount)
            {
                this.nameToken = nameToken;
                this.reasonCount = reasonCount;
            }

            public BuilderOptions(DirectoryContext.AssistantManager nameToken)
                : this(nameToken.DestMasterRegularity, nameToken.AutoSection)
            {
            }

            public AssignerRegularity DestMasterRegularity => nameToken;
            public AutoSection? AutoSection => reasonCount;
        }
    }

    /// <summary>
    /// One route-gain section: a single gain function that becomes usable only once the path for
    /// its regularity and regular is connected.
    /// </summary>
    internal class DatabaseLayout : AspectLayout
    {
        private readonly GenericFunction wrapperMap;
        private readonly OutlineStack parentData;
        private readonly AssignerRegularity cancelPosition;
        private readonly int addressSet;
        /// <summary>
        /// Null until DisposePackage runs; while it is null, FormatResource is false.
        /// </summary>
        private PathFormatter idHandle;
        /// <summary>
        /// Input lock set through SplitBuilder; while set, input is marked invalid even if the path
        /// is connected.
        /// </summary>
        private bool handlerSet;

        /// <summary>
        /// Creates the gain function named after the destination regularity plus "RouteGain",
        /// registers it with the parent block, and defers connecting the path until the regularity
        /// is created.
        /// </summary>
        public DatabaseLayout(AssignerRegularity nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, OutlineStack activeNames, RealValueEventArgs colorEnabled, AutoSection reasonInstance, LedColourType keywords = default(LedColourType))
        {
            parentData = activeNames;
            cancelPosition = syncObjectLength;
            addressSet = activeKeywords;

            wrapperMap = new EditorTree(syncObjectLength.ToString() + "RouteGain", nameToken, reasonCount, activeKeywords, colorEnabled, reasonInstance);
            parentData.StoreFunction(wrapperMap);

            //// subscribe to Regularity creation events - no Paths exist yet
            DiskLoader.IncreaseProject.CallWhenRegularityCreated(syncObjectLength, DisposePackage);

            if (keywords != default(LedColourType))
            {
                // This loop runs once, because PrintProcess yields only the gain function.
                foreach (GenericFunction q in PrintProcess)
                {
                    q.GenericAssignerFunction.SetBaseColour(keywords, true);   //// sets colour on the assigner function
                }
            }
        }

        public GenericFunction GainFunction => wrapperMap;
        GenericFunction AspectLayout.ResolvePath => null;

        /// <summary>
        /// The sequence of functions the validity, reset and colour loops act on; it contains just
        /// the gain function.
        /// </summary>
        private IEnumerable<GenericFunction> PrintProcess
        {
            get
            {
                yield return GainFunction;
            }
        }

        public AssignerRegularity DisableProject => cancelPosition;
        /// <summary>
        /// True only when the path has been connected and its SearchDatabase returns a non-null
        /// result.
        /// </summary>
        public bool FormatResource => idHandle != null && idHandle.SearchDatabase() != null;

        private bool AssignerInputLocked
        {
            get { return handlerSet; }
            set { handlerSet = value; }
        }

        // Connects the DbSection to the Path for that Regularity.
        private void DisposePackage(AssignerRegularity nameToken)
        {
            // Only the subscribed regularity is expected here; the asserts enforce that and a
            // successful connection.
            PriroraAssert.Assert(nameToken == cancelPosition);
            idHandle = DiskLoader.IncreaseProject.ConnectPath(cancelPosition, addressSet);
            PriroraAssert.Assert(idHandle != null);

            idHandle.UpdateWindow.FormatChangedEvent += ReduceGroup;
            // Calling the handler once with Init sets validity now instead of waiting for the
            // first format change.
            ReduceGroup(FormatChangeType.Init);
        }

        /// <summary>
        /// Only on SetFormat, and only when both this path's window and the parent path are in use,
        /// is each function reset. Its snapshot storage is registered with AddCommand unless the
        /// parent regularity is a slave, and always passed to CheckComponent. Validity is
        /// recomputed for every change type.
        /// </summary>
        private void ReduceGroup(FormatChangeType nameToken)
        {
            if (nameToken == FormatChangeType.SetFormat)
            {
                if (idHandle.UpdateWindow.InUse && parentData.ParentPath.InUse)
                {
                    bool d = AssignerRegularityHelper.IsSlaveRegularity(parentData.ParentPath.Regularity);

                    foreach (GenericFunction q in PrintProcess)
                    {
                        q.Reset();

                        var o = q.GenericStorage as SnapshotStorageGenericStorage;

                        if (o != null)
                        {
                            if (!d)
                            {
                                AssemblyType.AddCommand(o);
                            }

                            AssemblyType.CheckComponent(o);
                        }
                    }
                }
            }

            LoadContext();
        }

        /// <summary>
        /// For example, connected and unlocked gives InputValid and OutputValid; connected and
        /// locked gives InputInvalid and OutputValid; unconnected gives both invalid.
        /// </summary>
        private void LoadContext()
        {
            bool q = FormatResource;
            InputValidity d = !q || AssignerInputLocked ? InputValidity.InputInvalid : InputValidity.InputValid;
            OutputValidity e = q ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;

            foreach (GenericFunction di in PrintProcess)
            { GenericFunctionValidityApplier.SetValidity(di, d, e); }
        }

        /// <summary>
        /// Stores the lock and reapplies validity at once so the change takes effect without
        /// waiting for a format event.
        /// </summary>
        public void SplitBuilder(bool nameToken)
        {
            AssignerInputLocked = nameToken;
            LoadContext();
        }

        /// <summary>
        /// Copies from the argument into this section, and only when both have a gain function.
        /// </summary>
        public void AttachDirectory(DatabaseLayout nameToken)
        {
            if (GainFunction != null && nameToken.GainFunction != null)
            { GainFunction.CopyUngroupedValueFromFunction(nameToken.GainFunction); }
        }
    }

    /// <summary>
    /// All-In switch that drives its display LED from the incoming switch state and forwards each
    /// input to the ResolvePath function of every connected section.
    /// </summary>
    internal class ImageType : ConditionDictionary
    {

        /// <summary>
        /// Last switch state sent to the displays; it starts false, matching the initial Off LED.
        /// </summary>
        private bool filterEnabled;
        private static readonly string[] nextUri = new string[] { "All", "All In" };
        public ImageType(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssignerRegularity activeNames, StubFactory colorEnabled, LedColourType reasonInstance = default(LedColourType))
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, nextUri,
            DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, reasonInstance)
        { }

        /// <summary>
        /// The LED is updated only when the on/off state actually changes, so repeated On inputs
        /// send nothing. The raw input is then forwarded whatever type it is.
        /// </summary>
        protected override void IncreaseStream(AspectLayout nameToken, ValueEventArgs reasonCount)
        {
            var e = reasonCount as SwitchValueEventArgs;
            if (e != null)
            {
                bool q = e.SwitchValue == SwitchEventType.On;

                if (q != filterEnabled)
                {
                    filterEnabled = q;
                    SendToDisplays(filterEnabled ? LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }
            GenericFunction d = nameToken.ResolvePath;
            if (d == null)
            { PriroraAssert.Fail(string.Format("GainApplyToAllBussesOfTypeAssignerFunction received input but block doesn't have Gain for section feeding dest {0}", nameToken.DisableProject)); return; }
            d.GenericAssignerFunction.FakeAssignerInput(reasonCount);
        }

    }

    /// <summary>
    /// Apply-to-all gain control: each input is replayed into the gain function of every connected
    /// section of one destination regularity.
    /// </summary>
    internal class GroupAttribute : ConditionDictionary
    {
        private static readonly string[] nextUri = new string[] { "All", "All to", "All Gains to" };
        public GroupAttribute(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssignerRegularity activeNames, StubFactory colorEnabled, LedColourType reasonInstance = default(LedColourType))
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, nextUri,
            DisplayAs.DisplayAsInt, null, InputValidity.InputValid, OutputValidity.OutputInvalid, reasonInstance)
        { }

        protected override void IncreaseStream(AspectLayout nameToken, ValueEventArgs reasonCount)
        {
            GenericFunction d = nameToken.GainFunction;
            if (d == null)
            { PriroraAssert.Fail(string.Format("GainApplyToAllBussesOfTypeAssignerFunction received input but block doesn't have Gain for section feeding dest {0}", nameToken.DisableProject)); return; }
            d.GenericAssignerFunction.FakeAssignerInput(reasonCount);
        }

        /// <summary>
        /// Reuses the existing RealPrepareEventArgs when PrepareData already holds one, otherwise
        /// installs a new one, then sets its ranges before the base class collates it.
        /// </summary>
        protected override void CollatePrepareData()
        {
            var prepareD = PrepareData as RealPrepareEventArgs;

            if (prepareD == null)
            {

                prepareD = new RealPrepareEventArgs();

                PrepareData = prepareD;
            }

            prepareD.TravelMin = -10000; //// needed or else default 0.0 value will send -94 to engine via duplex address
            prepareD.TravelMax = 10; //// 0dB = 1.0 fader
            prepareD.ScaledMin = -85;
            // The scaled range therefore runs from -85 to 10, ending at the same top value as the
            // travel range.
            prepareD.ScaledMax = prepareD.TravelMax;

            base.CollatePrepareData();
        }
    }

    /// <summary>
    /// Base for the apply-to-all functions; each input is fanned out to the sections that a
    /// StubFactory returns for one destination regularity.
    /// </summary>
    abstract class ConditionDictionary : DisableableAssignerFunction
    {
        private readonly AssignerRegularity colorDisposed;
        private readonly StubFactory syncObjectInstance;
        protected ConditionDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssignerRegularity activeNames, StubFactory colorEnabled,
            string[] reasonInstance, DisplayAs keywords, ValueEventArgs firstId = null, InputValidity parentData = InputValidity.InputValid, OutputValidity wrapperCache = OutputValidity.OutputValid, LedColourType handlerAvailable = default(LedColourType))
            : base(new FunctionId(nameToken, reasonCount, syncObjectLength, activeKeywords), keywords, firstId, parentData, wrapperCache, DisplayUnits.DisplayUnitsUnknown, handlerAvailable)
        {
            colorDisposed = activeNames;
            syncObjectInstance = colorEnabled;
            AddLegends(reasonInstance);
        }

        /// <summary>
        /// Sections with FormatResource false (no path connected yet) are skipped, so input never
        /// reaches an unconnected section.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            foreach (var q in syncObjectInstance.ConnectServer(colorDisposed))
            {
                if (q.FormatResource)
                { IncreaseStream(q, e); }
            }
        }
        /// <summary>
        /// Called once for each connected section with the unchanged input args.
        /// </summary>
        protected abstract void IncreaseStream(AspectLayout nameToken, ValueEventArgs reasonCount);
    }

}
