/*
 * Binds hardware control groups to function groups, driven by selections that automatic assigner
 * controls report. It has three forms: a page of consecutive control groups, a single control
 * group, and a bank of twelve line controls filled from a layer lane. Each class stores the latest
 * wanted state in a small struct under a lock and signals an AutoResetEvent. Its own background
 * thread then copies that struct and makes the MenuService calls, so event handlers never do the
 * assignment work. DirectoryTokenRegistryTree adds increment and decrement functions on top of the
 * single-group class; they walk a layer lane and send the chosen entry through the automatic
 * control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using AssignerGroups;
using PRIRORA.UtilsLib;
using IControlTypes = PRIRORA.NetworkTypes.NetworkFunctionId;
using IControlGroupIds = PRIRORA.NetworkTypes.ControlGroupId;
using IFunctionGroupIds = PRIRORA.NetworkTypes.FunctionGroupId;

namespace GraphicsAssigner
{


    /// <summary>
    /// Spreads one selection over a page of control groups. The page size equals the number of
    /// control groups, and control group i gets the function at offset i within the page that holds
    /// the selected regular.
    /// </summary>
    public class MethodResolverRegistryTree
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("PagedGroupAssigner", true);

        /// <summary>
        /// Control groups are kept in index order from firstIndex to lastIndex, so a list position
        /// is also the offset within the page.
        /// </summary>
        private readonly List<RegistryTree> controlGroups;

        private readonly int pageSize;

        private readonly string functionGroupName;

        private readonly IFunctionGroupIds blankFunctionGroup;

        private readonly object syncRoot = new object();

        /// <summary>
        /// Auto-reset, so several requests made before the thread wakes merge into one pass, and
        /// that pass reads only the newest pending values.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        /// <summary>
        /// Written by RequestAssign and read by AssignThread, in both cases only under syncRoot.
        /// </summary>
        private PageRecord pendingPage;

        /// <summary>
        /// Starts at -1 and default regularity; firstDisplay makes sure the first display event
        /// still assigns when it reports these same values.
        /// </summary>
        private int currentRegular = -1;

        private AssignerRegularity currentRegularity;

        private bool firstDisplay = true;

        private readonly AutoEventAssignerControl automaticControl;

        private readonly AssignerRegularity defaultRegularity;

        public MethodResolverRegistryTree(string controlGroupName,
                                         AssignerRegularity controlRegularity,
                                         int firstIndex,
                                         int lastIndex,
                                         string functionGroupName,
                                         NetworkFunctionId functionId,
                                         AssignerRegularity defaultRegularity = default(AssignerRegularity),
                                         IFunctionGroupIds blankFunctionGroup = null)
        {
            this.defaultRegularity = defaultRegularity;
            this.blankFunctionGroup = blankFunctionGroup;
            // The capacity is the size of the inclusive range; a negative result, for example
            // firstIndex 3 and lastIndex 1, makes the List constructor throw.
            this.controlGroups = new List<RegistryTree>(1 + lastIndex - firstIndex);

            for (int i = firstIndex; i <= lastIndex; i++)
            {
                IControlGroupIds controlGroupId = new IControlGroupIds(controlGroupName, controlRegularity, i, 0);
                RegistryTree groupControlRegistryTree = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);
                // A missing group throws before the thread is started or the automatic control is
                // assigned, so a failed construction leaves neither running.
                if (groupControlRegistryTree == null)
                {
                    MethodResolverRegistryTree.traceSource.TraceEvent(TraceEventType.Error,
                                                                       0,
                                                                       "PagedGroupAssigner: Cannot find control group {0}",
                                                                       controlGroupId);
                    throw new ArgumentException("PagedGroupAssigner: Cannot find control group " +
                                                controlGroupId);
                }
                this.controlGroups.Add(groupControlRegistryTree);
            }

            // Fixed at one per control group, for example indices 1 to 8 give pages of 8
            // functions.
            this.pageSize = this.controlGroups.Count;
            this.functionGroupName = functionGroupName;

            // The constructor makes no initial request, so nothing is assigned until the automatic
            // control first reports a display value.
            Thread thread = new Thread(this.AssignThread)
            {
                IsBackground = true,
                Name = String.Format("SelectedPathGroupAssigner {0} Assign Thread", controlGroupName)
            };
            Utils.StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            this.automaticControl = new AutoEventAssignerControl("Automatic",
                                                                  AssignerRegularity.InfoLines,
                                                                  0,
                                                                  0);
            this.automaticControl.DisplayChanged += this.OnAutomaticDisplayChanged;
            Assigner.TheAssigner.AssignById(this.automaticControl, functionId, functionId.Location);
        }

        /// <summary>
        /// Reacts only to regularity/regular events, and only when one of the two values changes or
        /// no event has arrived yet. This keeps repeated identical reports from waking the assign
        /// thread.
        /// </summary>
        private void OnAutomaticDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs RegularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            if (RegularityRegularValueEventArgs != null)
            {
                bool flag = RegularityRegularValueEventArgs.Regularity != this.currentRegularity ||
                            RegularityRegularValueEventArgs.Regular != this.currentRegular ||
                            this.firstDisplay;
                if (flag)
                {
                    this.currentRegularity = RegularityRegularValueEventArgs.Regularity;
                    this.currentRegular = RegularityRegularValueEventArgs.Regular;
                    this.firstDisplay = false;
                    this.RequestAssign();
                }
            }
        }

        /// <summary>
        /// The pending values are published under the lock before the event is set, so the thread
        /// never wakes to a half-written record.
        /// </summary>
        private void RequestAssign()
        {
            lock (this.syncRoot)
            {
                this.pendingPage.regularity = this.currentRegularity;
                this.pendingPage.regular = this.currentRegular;
            }
            this.assignEvent.Set();
        }

        /// <summary>
        /// With Blank requested, the default regularity is used, starting at its minimum regular.
        /// If that regularity is also Blank, the blank group is used. Otherwise it finds the page
        /// holding the regular and adds the control offset. Example with pageSize 8, minimum 1 and
        /// regular 10: page (10-1)/8 = 1, and index 3 gives 1*8+3+1 = 12. That exceeds a maximum of
        /// 10, so it returns blankFunctionGroup, which may be null.
        /// </summary>
        private IFunctionGroupIds GetFunctionGroup(AssignerRegularity requestedRegularity, int requestedRegular, int index)
        {
            IFunctionGroupIds result;
            AssignerRegularity regularity;
            int regular;
            if (requestedRegularity == AssignerRegularity.Blank)
            {
                regularity = this.defaultRegularity;
                regular = AssignerRegularityHelper.Min(regularity);
            }
            else
            {
                regularity = requestedRegularity;
                regular = requestedRegular;
            }
            if (regularity == AssignerRegularity.Blank)
            {
                result = this.blankFunctionGroup;
            }
            else
            {
                // Integer division rounds down to the start of the page, so every regular on the
                // same page gives the same page number and the same mapping.
                int page = (regular - AssignerRegularityHelper.Min(regularity)) / this.pageSize;
                int functionIndex = page * this.pageSize + index + AssignerRegularityHelper.Min(regularity);
                if (functionIndex > AssignerRegularityHelper.Max(regularity))
                {
                    result = this.blankFunctionGroup;
                }
                else
                {
                    result = new IFunctionGroupIds(this.functionGroupName, regularity, functionIndex, 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Each wake-up copies the pending record under the lock, then assigns every control group
        /// outside the lock, so new requests can be posted while a pass runs.
        /// </summary>
        private void AssignThread()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();
            var record = new PageRecord();
            // WaitOne with no timeout returns true each time the event is set, so this loop runs
            // for as long as the background thread lives.
            while (this.assignEvent.WaitOne())
            {
                // An exception is only traced, and the loop waits for the next signal. Control
                // groups after the failing one keep their old assignment until a later pass.
                try
                {
                    lock (this.syncRoot)
                    {
                        record.CopyFrom(this.pendingPage);
                    }

                    var index = 0;
                    while (index < this.controlGroups.Count)
                    {
                        var controlGroup = this.controlGroups[index];
                        var functionGroupId = this.GetFunctionGroup(record.regularity, record.regular, index);
                        MenuStream stream;
                        // A null id (no blank group given) and a lookup that finds no stream both
                        // fall through to AllocateToolboxAndTestStream below.
                        if (functionGroupId != null)
                        {
                            stream = Singleton<AssignerGroups.MenuService>.Instance.DeleteAssemblyAndTestStream(functionGroupId);
                            if (stream == null)
                            {
                                MethodResolverRegistryTree.traceSource.TraceEvent(TraceEventType.Error, 0,
                                                                                   "Failed to find FunctionGroup {0}",
                                                                                   functionGroupId);
                            }
                        }
                        else
                        {
                            stream = null;
                        }
                        if (stream != null)
                        {
                            Singleton<AssignerGroups.MenuService>.Instance.NavigateDomainAndTestStream(controlGroup, stream);
                        }
                        else
                        {
                            Singleton<AssignerGroups.MenuService>.Instance.AllocateToolboxAndTestStream(controlGroup);
                        }
                        index = index + 1;
                    }
                }
                catch (Exception e)
                {
                    MethodResolverRegistryTree.traceSource.TraceEvent(TraceEventType.Error,
                                                                       0,
                                                                       e.Message);
                }
            }
        }

        /// <summary>
        /// A value-type snapshot, so the copy the thread works on cannot change while the handler
        /// thread updates pendingPage.
        /// </summary>
        private struct PageRecord
        {
            public AssignerRegularity regularity;
            public int regular;

            public void CopyFrom(PageRecord other)
            {
                this.regularity = other.regularity;
                this.regular = other.regular;
            }
        }
    }

    /// <summary>
    /// Binds one control group to the function group selected by the automatic control. A fixed
    /// regular, when given, replaces the reported regular, and a Blank regularity uses the blank
    /// group.
    /// </summary>
    public class DomainAttributeRegistryTree 
    {
        private readonly RegistryTree controlGroup;

        private readonly string functionGroupName;

        private readonly IFunctionGroupIds blankFunctionGroup;

        private readonly object syncRoot = new object();

        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        private SelectionRecord pendingSelection;

        /// <summary>
        /// The regular from the last display event, -1 until one arrives; together with
        /// categoryEnabled it is the state derived classes read.
        /// </summary>
        protected int lineList = -1;

        protected AssignerRegularity categoryEnabled;

        protected readonly AutoEventAssignerControl namesLength;

        /// <summary>
        /// When set, every assignment uses this regular and ignores the one the event reports; only
        /// the regularity still follows the selection.
        /// </summary>
        private readonly int? fixedRegular;

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("RegularityRegularGroupAssigner", true);

        public DomainAttributeRegistryTree(string controlGroupName,
                                         AssignerRegularity controlRegularity,
                                         int controlIndex,
                                         string functionGroupName,
                                         NetworkFunctionId functionId,
                                         IFunctionGroupIds blankFunctionGroup = null,
                                         int? fixedRegular = default(int?))
        {
            this.blankFunctionGroup = blankFunctionGroup;
            this.fixedRegular = fixedRegular;

            IControlGroupIds controlGroupId = new IControlGroupIds(controlGroupName, controlRegularity, controlIndex, 0);
            this.controlGroup = Singleton<AssignerGroups.MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);
            if (this.controlGroup == null)
            {
                DomainAttributeRegistryTree.traceSource.TraceEvent(TraceEventType.Error,
                                                                    0,
                                                                    "Cannot find control group {0}",
                                                                    controlGroupId);
                throw new ArgumentException("RegularityRegularGroupAssigner: Cannot find control group " +
                                            controlGroupId);
            }
            this.functionGroupName = functionGroupName;

            Thread thread = new Thread(this.AssignThread)
            {
                IsBackground = true,
                Name = String.Format("SelectedPathGroupAssigner {0} Assign Thread", controlGroupName)
            };
            Utils.StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            this.namesLength = new AutoEventAssignerControl("Automatic",
                                                           AssignerRegularity.InfoLines,
                                                           0,
                                                           0);
            // PrepareChanged goes to a virtual hook that does nothing here, so derived classes can
            // follow input validity. The handlers are subscribed before AssignById, so any event
            // raised during assignment reaches them.
            this.namesLength.PrepareChanged += this.DisposeDirectory;
            this.namesLength.DisplayChanged += this.OnDisplayChanged;
            Assigner.TheAssigner.AssignById(this.namesLength, functionId, functionId.Location);
            // This first request posts the initial lineList of -1 and the default regularity, so
            // the control group gets an assignment right away.
            this.RequestAssign();
        }

        protected virtual void DisposeDirectory(object urlList, PrepareEventArgs cancelInitialized)
        {

        }

        /// <summary>
        /// The virtual step run after a changed selection; overrides must call the base so the
        /// assign thread is still signalled.
        /// </summary>
        protected virtual void ProcessNetwork()
        {
            this.RequestAssign();
        }

        /// <summary>
        /// Unlike the paged class there is no first-display flag, so an event matching the initial
        /// state (-1 and default regularity) does not trigger ProcessNetwork.
        /// </summary>
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs RegularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            if (RegularityRegularValueEventArgs != null)
            {
                bool flag = RegularityRegularValueEventArgs.Regularity != this.categoryEnabled ||
                            RegularityRegularValueEventArgs.Regular != this.lineList;
                if (flag)
                {
                    this.categoryEnabled = RegularityRegularValueEventArgs.Regularity;
                    this.lineList = RegularityRegularValueEventArgs.Regular;
                    this.ProcessNetwork();
                }
            }
        }

        private void RequestAssign()
        {
            lock (this.syncRoot)
            {
                this.pendingSelection.regularity = this.categoryEnabled;
                this.pendingSelection.regular = this.lineList;
            }
            this.assignEvent.Set();
        }

 
        /// <summary>
        /// Works like the paged thread but for one control group: snapshot under the lock, build
        /// the id, look up the stream, and attach it or allocate the toolbox when there is none.
        /// </summary>
        private void AssignThread()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();
            SelectionRecord record = new SelectionRecord();
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.syncRoot)
                    {
                        record.CopyFrom(this.pendingSelection);
                    }
                    IFunctionGroupIds functionGroupId;
                    if (record.regularity != AssignerRegularity.Blank)
                    {
                        // Example: with fixedRegular 5 and a reported regular of 9, the id uses 5.
                        int value = this.fixedRegular ?? record.regular;
                        functionGroupId = new IFunctionGroupIds(this.functionGroupName, record.regularity, value, 0);
                    }
                    else
                    {
                        functionGroupId = this.blankFunctionGroup;
                    }
                    MenuStream stream;
                    if (functionGroupId != null)
                    {
                        stream = Singleton<AssignerGroups.MenuService>.Instance.DeleteAssemblyAndTestStream(functionGroupId);
                        if (stream == null)
                        {
                            DomainAttributeRegistryTree.traceSource.TraceEvent(TraceEventType.Error,
                                                                                0,
                                                                                "Failed to find FunctionGroup {0}",
                                                                                functionGroupId);
                        }
                    }
                    else
                    {
                        stream = null;
                    }
                    if (stream != null)
                    {
                        Singleton<AssignerGroups.MenuService>.Instance.NavigateDomainAndTestStream(this.controlGroup, stream);
                    }
                    else
                    {
                        Singleton<AssignerGroups.MenuService>.Instance.AllocateToolboxAndTestStream(this.controlGroup);
                    }
                }
                catch (Exception e)
                {
                    DomainAttributeRegistryTree.traceSource.TraceEvent(TraceEventType.Error,
                                                                        0,
                                                                        e.Message);
                }
            }
        }

        /// <summary>
        /// Snapshot type copied under the lock so the assign thread works on stable values.
        /// </summary>
        private struct SelectionRecord
        {
            public AssignerRegularity regularity;
            public int regular;

            public void CopyFrom(SelectionRecord other)
            {
                this.regularity = other.regularity;
                this.regular = other.regular;
            }
        }
    }

    /// <summary>
    /// Adds Inc and Dec functions that move the selection to the next or previous usable entry of a
    /// named layer lane. They stay valid only while the last input-validity report was Valid and
    /// the current selection is found in the lane.
    /// </summary>
    public class DirectoryTokenRegistryTree : DomainAttributeRegistryTree
    {

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SelectedPathGroupAssigner", true);

        private static readonly IControlTypes MasterSelectedPathFunction =
            new IControlTypes("MasterSelectedPath", AssignerRegularity.Group, 0, 0, AssignerFunctionLocation.Rcp);

        /// <summary>
        /// Null after a lookup fails, so calling SetLayer again with the same name retries instead
        /// of returning early.
        /// </summary>
        private string currentLayerName;

        private DomainStreamRegistryTree layerLane;

        /// <summary>
        /// The selection's position in the lane, or -1 when there is no lane or the selection is
        /// not found; Step starts from here.
        /// </summary>
        private int selectedIndex = -1;

        private readonly EventTriggerSwitchAssignerFunction incrementFunction;

        private readonly EventTriggerSwitchAssignerFunction decrementFunction;

        /// <summary>
        /// Set only from PrepareChanged events, so it stays false and both functions stay invalid
        /// until a Valid report arrives.
        /// </summary>
        private bool inputValid;

        public DirectoryTokenRegistryTree(string controlGroupName,
                                         AssignerRegularity controlRegularity,
                                         int controlIndex,
                                         string functionGroupName,
                                         string layerName,
                                         NetworkFunctionId functionId,
                                         IFunctionGroupIds blankFunctionGroup = null,
                                         int? fixedRegular = default(int?)) :
            base(controlGroupName, controlRegularity, controlIndex, functionGroupName, functionId, blankFunctionGroup, fixedRegular)
        {
            this.incrementFunction = new LedEventTriggerSwitchAssignerFunction(controlGroupName + ".IncrementSelectedPath",
                                                                             AssignerRegularity.Group,
                                                                             0,
                                                                             0,
                                                                             new string[]
                                                                             {
                                                                                 "Inc"
                                                                             },
                                                                             this.Increment,
                                                                             LedStatus.On,
                                                                             LedStatus.Off);
            this.decrementFunction = new LedEventTriggerSwitchAssignerFunction(controlGroupName + ".DecrementSelectedPath",
                                                                       AssignerRegularity.Group,
                                                                       0,
                                                                       0,
                                                                       new string[]
                                                                       {
                                                                           "Dec"
                                                                       },
                                                                       this.Decrement,
                                                                       LedStatus.On,
                                                                       LedStatus.Off);
            // The layer is set before validity is computed, so the first UpdateInputValidity call
            // sees the lane (or its absence).
            this.SetLayer(layerName);
            this.UpdateInputValidity();
        }

        public DomainStreamRegistryTree CopyBookmark
        {
            get
            {
                return this.layerLane;
            }
        }

        /// <summary>
        /// Unsubscribes from the old lane before replacing it, so a lane that is dropped no longer
        /// calls OnLaneChanged. The lane field is overwritten even when the lookup fails, leaving
        /// no lane and a null name.
        /// </summary>
        private void SetLayer(string layerName)
        {
            if (this.currentLayerName == layerName)
            {
                return;
            }
            if (this.layerLane != null)
            {
                this.layerLane.categoryEnabled -= new ConfigAttributeRegistryTree(this.OnLaneChanged);
            }
            this.layerLane = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream(layerName);
            if (this.layerLane != null)
            {
                this.currentLayerName = layerName;
                this.layerLane.categoryEnabled += new ConfigAttributeRegistryTree(this.OnLaneChanged);
            }
            else
            {
                this.currentLayerName = null;
                DirectoryTokenRegistryTree.traceSource.TraceEvent(TraceEventType.Error,
                                                                  0,
                                                                  "SelectedPathGroupAssigner: Unknown layer {0}",
                                                                  layerName);
            }
        }

        /// <summary>
        /// The lane's contents changed, so the selection's position is searched for again and
        /// validity is worked out again; row and lastRow are not used.
        /// </summary>
        private void OnLaneChanged(int row, int lastRow)
        {
            this.UpdateSelectedIndex();
            this.UpdateInputValidity();
        }

        /// <summary>
        /// Stores the reported validity, then combines it with the current selection in
        /// UpdateInputValidity.
        /// </summary>
        protected override void DisposeDirectory(object urlList, PrepareEventArgs cancelInitialized)
        {
            base.DisposeDirectory(urlList, cancelInitialized);
            this.inputValid = cancelInitialized.InputValid == InputValidity.Valid;
            this.UpdateInputValidity();
        }

        /// <summary>
        /// The base call queues the assignment first; then the new lineList and categoryEnabled are
        /// located in the lane.
        /// </summary>
        protected override void ProcessNetwork()
        {
            base.ProcessNetwork();
            this.UpdateSelectedIndex();
            this.UpdateInputValidity();
        }

        private void UpdateSelectedIndex()
        {
            if (this.layerLane != null)
            {
                // Searches the lane from position 0 for the current regular and regularity; a
                // negative result is taken as not found.
                this.selectedIndex = this.layerLane.DetachBuilder(0, this.lineList, this.categoryEnabled);
            }
            else
            {
                this.selectedIndex = -1;
            }
        }

        /// <summary>
        /// The null check lets this run from base-class handlers, which are subscribed in the base
        /// constructor before either function exists. Both functions always get the same validity.
        /// </summary>
        private void UpdateInputValidity()
        {
            if (this.incrementFunction != null && this.decrementFunction != null)
            {
                InputValidity inputValidity = this.inputValid && this.selectedIndex >= 0
                                                  ? InputValidity.Valid
                                                  : InputValidity.Invalid;
                this.incrementFunction.SetInputValidity(inputValidity, true);
                this.decrementFunction.SetInputValidity(inputValidity, true);
            }
        }

        /// <summary>
        /// Walks from the position next to the current selection in the given direction, skipping
        /// positions that give no entry or a Blank regularity, and selects the first usable one. It
        /// stops at either end without wrapping. Example: selectedIndex 2, direction -1, position 1
        /// is Blank and position 0 is usable, so position 0 is sent. From selectedIndex -1,
        /// Increment starts at position 0.
        /// </summary>
        private void Step(int direction)
        {
            if (this.layerLane != null && direction != 0)
            {
                // The lane's count is read once; the loop keeps to 0..count-1.
                int count = this.layerLane.AllocateNode();
                int position = this.selectedIndex + direction;
                while (position >= 0 && position < count)
                {
                    int regular;
                    AssignerRegularity regularity;
                    bool hasEntry = this.layerLane.PublishDockingPane(position, out regular, out regularity);
                    bool found = hasEntry && regularity != AssignerRegularity.Blank;
                    if (found)
                    {
                        this.SelectPath(regularity, regular);
                        return;
                    }
                    if (direction > 0)
                    {
                        position++;
                    }
                    else
                    {
                        position--;
                    }
                }
            }
        }

        /// <summary>
        /// The selection goes out through the automatic control and is not written into the fields
        /// here; lineList and categoryEnabled change only when OnDisplayChanged receives a new
        /// value.
        /// </summary>
        private void SelectPath(AssignerRegularity regularity, int regular)
        {
            this.namesLength.Send(new RegularityRegularValueEventArgs(regularity, regular));
        }

        private void Increment()
        {
            this.Step(1);
        }

        private void Decrement()
        {
            this.Step(-1);
        }
    }

    /// <summary>
    /// Fills twelve line control groups with the function groups of twelve consecutive rows of a
    /// layer lane, starting at the bank's first row. It can also follow a spill-info control that
    /// rebuilds the lane for a layer position.
    /// </summary>
    public class LineSettingsRegistryTree : NetworkContextRegistryTree
    {
        public LineSettingsRegistryTree(string controlGroupName,
                                       string functionGroupName,
                                       int bank,
                                       bool padding = false)
        {
            this.controlGroupName = controlGroupName;
            this.functionGroupName = functionGroupName;

            // The thread only waits for the event, so it is started before DetachDrive posts the
            // first request.
            Thread thread = new Thread(this.AssignBankThread)
            {
                IsBackground = true,
                Name = string.Format("OverviewBankGroupAssigner {0} {1} Assign Bank Thread",
                                     controlGroupName,
                                     bank)
            };
            Utils.StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            // The padding flag only picks which of two layer names to show, and bank selects the
            // starting row.
            this.DetachDrive(padding ? "Overview" : "OverviewNoPadding",
                        bank);
        }

        private static readonly IFunctionGroupIds BlankFunctions =
            new IFunctionGroupIds("BlankOverviewFunctions",
                                 AssignerRegularity.Single,
                                 0,
                                 0);

        public static readonly SeverityTraceSource categoryID =
            new SeverityTraceSource("OverviewBankGroupAssigner",
                                    true);

        private static readonly AssignerRegularity LineRegularity = AssignerRegularity.Lines;

        private static readonly int FirstLine = 1;

        private static readonly int LinesPerBank = 12;

        private static readonly int LineSubGroup = 0;

        /// <summary>
        /// Creates and assigns the spill-info control only once; turning spill info off later
        /// leaves it subscribed, and UpdateLane then passes -1.
        /// </summary>
        private void EnableSpillInfo()
        {
            if (this.spillInfoControl == null)
            {
                this.spillInfoControl = new AutoEventAssignerControl("OverviewBankGroupAssigner.SpillInfo",
                                                              AssignerRegularity.InfoLines,
                                                              0,
                                                              0);
                this.spillInfoControl.DisplayChanged += this.OnSpillInfoDisplayChanged;
                Assigner.TheAssigner.AssignByName(this.spillInfoControl, "SpillInfo", AssignerRegularity.Group, 0, 1, AssignerFunctionLocation.Rcp);
            }
        }

        /// <summary>
        /// With spill info on and a position naming this layer, it returns a new
        /// SolutionCollectionRegistryTree. That tree wraps the lane currently held in childUrl and
        /// is rebuilt for the position's layer index. In every other case it returns the lane found
        /// by name, which may be null.
        /// </summary>
        private DomainStreamRegistryTree GetLayerLane(string layerName)
        {
            if (layerName == null)
            {
                return null;
            }

            DomainStreamRegistryTree currentLane = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream(layerName);
            //判断layer变更
            if (currentLane != null && spillInfoEnabled && layerPosition != null &&
                layerName.Equals(layerPosition.LayerName))
            {
                //解耦以后的拼图标识变更,如果拼图标识变化，更新bank信息
                var solutionBookmarkRegistryTree = new SolutionCollectionRegistryTree(childUrl);
                solutionBookmarkRegistryTree.RebuildConfig(layerPosition.LayerIndex);
                return solutionBookmarkRegistryTree;
            }
            else
                return currentLane;
        }

        /// <summary>
        /// Runs only when a position exists for the current layer and a lane is held. A
        /// SolutionCollectionRegistryTree is rebuilt in place, using the layer index while spill
        /// info is on and -1 otherwise, with no assign request. Any other lane is replaced through
        /// GetLayerLane, its subscription is moved, and a reassignment is requested.
        /// </summary>
        private void UpdateLane()
        {
            if (this.layerPosition == null || this.parentVersion != this.layerPosition.LayerName || this.childUrl == null)
            {
                return;
            }
            SolutionCollectionRegistryTree solutionBookmarkRegistryTree = this.childUrl as SolutionCollectionRegistryTree;
            if (solutionBookmarkRegistryTree != null)
            {
                solutionBookmarkRegistryTree.RebuildConfig(spillInfoEnabled && layerPosition != null &&
                layerPosition.LayerName.Equals(parentVersion)
                                       ? layerPosition.LayerIndex
                                       : -1);
            }
            else
            {
                if (this.childUrl != null)
                {
                    this.childUrl.categoryEnabled -= new ConfigAttributeRegistryTree(this.OnLaneChanged);
                }
                this.childUrl = this.GetLayerLane(this.parentVersion);
                if (this.childUrl != null)
                {
                    this.childUrl.categoryEnabled += new ConfigAttributeRegistryTree(this.OnLaneChanged);
                }
                this.RequestAssign();
            }
        }
        /// <summary>
        /// Does nothing when the flag is unchanged, so repeated calls with the same value do no
        /// work.
        /// </summary>
        public void CloneDevice(bool enabled)
        {
            if (enabled != this.spillInfoEnabled)
            {
                this.spillInfoEnabled = enabled;
                if (this.spillInfoEnabled)
                {
                    this.EnableSpillInfo();
                }
                this.UpdateLane();
            }
        }

        /// <summary>
        /// Any other kind of event clears the stored position, and a later UpdateLane then returns
        /// without doing anything.
        /// </summary>
        private void OnSpillInfoDisplayChanged(object sender, ValueEventArgs e)
        {
            this.layerPosition = e as LayerPositionValueEventArgs;
            if (this.layerPosition == null)
            {
                return;
            }
            this.UpdateLane();
        }

        /// <summary>
        /// A reassignment is requested when the changed span can reach the bank's rows. Example
        /// with bank start 12: row 5 and lastRow 15 pass both tests, while row 30 fails the first
        /// test. A lastRow of -1 counts as reaching the bank.
        /// </summary>
        private void OnLaneChanged(int row, int lastRow)
        {
            //如果当前LSK行变化，更新Source
            if (row <= this.userDataID + LineSettingsRegistryTree.LinesPerBank)
            {
                if (lastRow >= this.userDataID || lastRow == -1)
                {
                    this.RequestAssign();
                }
            }
            //树解耦后会改变menu的值,所以每一行都要判断
            this.ReduceFile(row, lastRow);
        }

        /// <summary>
        /// Returns false when the name is unchanged, and true when it switched to and subscribed a
        /// new lane. It returns null when no lane is found; in that case the old lane is already
        /// unsubscribed, childUrl is null and parentVersion keeps the old name.
        /// </summary>
        private bool? ChangeLayer(string layerName)
        {
            if (this.parentVersion == layerName)
            {
                return false;
            }
            if (this.childUrl != null)
            {
                this.childUrl.categoryEnabled -= new ConfigAttributeRegistryTree(this.OnLaneChanged);
            }
            this.childUrl = this.GetLayerLane(layerName);
            if (this.childUrl == null)
            {
                return null;
            }
            this.parentVersion = layerName;
            this.childUrl.categoryEnabled += new ConfigAttributeRegistryTree(this.OnLaneChanged);
            return true;
        }

        private readonly object syncRoot = new object();

        /// <summary>
        /// The lane reference and first row are published together under the lock, so a pass never
        /// combines one layer's lane with another request's row.
        /// </summary>
        private void RequestAssign()
        {
            lock (this.syncRoot)
            {
                this.pendingBank.lane = this.childUrl;
                this.pendingBank.firstRow = this.userDataID;
            }
            this.assignEvent.Set();
        }

        /// <summary>
        /// Null arguments keep the current layer or the current first row. Example: bank 2 gives
        /// first row (2-1)*12 = 12.
        /// </summary>
        public void DetachDrive(string layerName,
                                int? bank = null)
        {
            int firstRow = bank.HasValue
                          ? (bank.Value - 1) * LineSettingsRegistryTree.LinesPerBank
                          : this.userDataID;
            if (layerName == null)
            {
                layerName = this.parentVersion;
            }
            bool? layerChanged = this.ChangeLayer(layerName);
            bool rowChanged = false;
            if (firstRow != userDataID)
            {
                rowChanged = true;
                userDataID = firstRow;
            }
            // When the layer lookup failed (null), no assignment is requested even if the row
            // moved, but the new first row is still stored and passed to FormatDomain.
            if (layerChanged.HasValue)
            {
                if (rowChanged || layerChanged.Value)
                {
                    this.RequestAssign();
                }
            }
            // A real layer switch calls ReduceFile over the whole lane, the same call
            // OnLaneChanged makes for a changed span.
            if (layerChanged.HasValue && layerChanged.Value)
            {
                this.ReduceFile(0, -1);
            }
            if (rowChanged)
            {
                this.FormatDomain(userDataID);
            }
        }

        private void AssignBankThread()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();
            BankRecord record = new BankRecord();
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.syncRoot)
                    {
                        record.CopyFrom(this.pendingBank);
                    }
                    int row = record.firstRow;
                    for (int i = LineSettingsRegistryTree.FirstLine; i <= LineSettingsRegistryTree.LinesPerBank; i++)
                    {
                        IControlGroupIds controlGroupId = new IControlGroupIds(this.controlGroupName,
                                                                                 LineSettingsRegistryTree.LineRegularity,
                                                                                 i,
                                                                                 LineSettingsRegistryTree.LineSubGroup);
                        // Short-circuit order matters: PublishDockingPane is called only when a
                        // lane exists, and regularity is compared only after it returns true.
                        if (record.lane == null ||
                            !record.lane.PublishDockingPane(row,
                                                                             out int regular,
                                                                             out AssignerRegularity regularity) ||
                            regularity == AssignerRegularity.Blank)
                        {
                            Singleton<AssignerGroups.MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId,
                                                                                                        LineSettingsRegistryTree.BlankFunctions);
                        }
                        else
                        {
                            IFunctionGroupIds functionGroupId = new IFunctionGroupIds(this.functionGroupName,
                                                              regularity,
                                                              regular,
                                                              0);
                            Singleton<AssignerGroups.MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, functionGroupId);
                        }
                        row = row + 1;
                    }
                }
                catch (Exception e)
                {
                    LineSettingsRegistryTree.categoryID.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Copying the lane reference into the snapshot means a lane swapped in during a pass
        /// affects only the next pass.
        /// </summary>
        private struct BankRecord
        {
            public DomainStreamRegistryTree lane;
            public int firstRow;

            public void CopyFrom(BankRecord other)
            {
                this.lane = other.lane;
                firstRow = other.firstRow;
            }
        }

        private readonly string controlGroupName;

        private readonly string functionGroupName;

        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        private LayerPositionValueEventArgs layerPosition;

        private bool spillInfoEnabled;

        private AutoEventAssignerControl spillInfoControl;

        /// <summary>
        /// The latest requested lane and first row, shared between RequestAssign and the assign
        /// thread under syncRoot.
        /// </summary>
        private BankRecord pendingBank;
    }

}
