/*
 * Caches and builds graphics assigner functions and ties selection, range and path-list state to
 * the displays that show them. PluginInvokerRegistryTree keeps static caches of display, colour
 * and regular-format function objects, each behind its own lock, so equal requests return the same
 * FunctionId. ClientDictionaryRegistryTree holds a selected regularity/regular pair, checks input
 * against its supported regularities and their range, then pushes the pair to displays, menus and
 * paging listeners. NumberInRangeFunction keeps a value between two nested limit functions whose
 * input re-clamps it. AssistantAttributeRegistryTree links a path-list control to a grid of
 * switches: presses send Add or Remove through the control, and path lists coming back decide
 * which switches are lit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib.Functions
{
    public static class PluginInvokerRegistryTree
    {
        private static readonly Dictionary<Tuple<string, LedColourType>, DisplayFunction> displayFunctions = new Dictionary<Tuple<string, LedColourType>, DisplayFunction>();
        private static readonly Dictionary<Tuple<AssignerRegularity, int, string, bool>, RegularFormatDisplayFunction> regularFormatDisplays = new Dictionary<Tuple<AssignerRegularity, int, string, bool>, RegularFormatDisplayFunction>();
        /// <summary>
        /// Holds only ids, not the LegendFunction objects, so HashSet.Add returning false for an
        /// equal id is the only guard against building a second LegendFunction.
        /// </summary>
        private static readonly HashSet<FunctionId> legendFunctions = new HashSet<FunctionId>();
        private static readonly Dictionary<LedColourType, ColourFunction> colourFunctions = new Dictionary<LedColourType, ColourFunction>();
        /// <summary>
        /// Each cache has its own lock, so a call that fills one cache never waits on a call that
        /// fills another.
        /// </summary>
        private static readonly object displayLock = new object();
        private static readonly object regularFormatLock = new object();
        private static readonly object legendLock = new object();
        private static readonly object colourLock = new object();

        /// <summary>
        /// Returns the id of the cached DisplayFunction for this key and builds it on first use.
        /// The build runs inside the lock, so two threads asking for the same key share one object.
        /// </summary>
        public static FunctionId NavigateSolution(string urlList, LedColourType cancelInitialized = LedColourType.Green, string parentVersion = null)
        {
            lock (displayLock)
            {
                // Two calls that differ only in parentVersion get separate cached entries, while
                // the created object's name carries only colour and urlList. The key prefixes
                // urlList with its length, so "ab" with null and "a" with "b" get separate entries.
                Tuple<string, LedColourType> key = new Tuple<string, LedColourType>((urlList ?? string.Empty).Length + ":" + urlList + (parentVersion ?? string.Empty), cancelInitialized);
                DisplayFunction functionObject;
                if (!displayFunctions.TryGetValue(key, out functionObject))
                {
                    // An enum concatenates as its member name, so Green with "Mix" gives the name
                    // "Display.Green.Mix".
                    functionObject = new DisplayFunction("Display." + cancelInitialized + "." + urlList, 
                                                           AssignerRegularity.PerConsole, 0, 0, urlList, parentVersion, cancelInitialized);
                    displayFunctions.Add(key, functionObject);
                }
                return functionObject.Id;
            }
        }

        /// <summary>
        /// Returns the id even when categoryID is false or the id was already registered. Only the
        /// first call with categoryID true for an id creates a LegendFunction.
        /// </summary>
        public static FunctionId SplitStore(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AssignerFunctionLocation userDataID, bool categoryID = true)
        {
            // The id is built on every call, outside the lock, and is returned even when no
            // LegendFunction is created.
            FunctionId functionId = new FunctionId("Legend." + userDataID + "." + urlList,
                cancelInitialized, parentVersion, childUrl);
            lock (legendLock)
            {
                // The && stops the Add from running when categoryID is false, so the id is not
                // recorded and a later call with true still creates the LegendFunction. The new
                // object's reference is not kept here.
                if ((categoryID) && (legendFunctions.Add(functionId)))
                    new LegendFunction(functionId, urlList, userDataID);
            }
            return functionId;
        }

        /// <summary>
        /// Keeps one ColourFunction per colour, named "Colour." plus the colour, and returns its id
        /// on every later call with that colour.
        /// </summary>
        public static FunctionId DisconnectDialog(LedColourType urlList)
        {
            lock (colourLock)
            {
                ColourFunction ledObject;
                if (!colourFunctions.TryGetValue(urlList, out ledObject))
                {
                    ledObject = new ColourFunction("Colour." + urlList,
                                                  AssignerRegularity.PerConsole, 0, 0, urlList);
                    colourFunctions.Add(urlList, ledObject);
                }
                return ledObject.Id;
            }
        }

        /// <summary>
        /// Caches on all four arguments. The created name holds only parentVersion and childUrl, so
        /// keys that differ only in regularity or the int share a name.
        /// </summary>
        public static FunctionId SortForm(AssignerRegularity urlList, int cancelInitialized, string parentVersion, bool childUrl)
        {
            lock (regularFormatLock)
            {
                Tuple<AssignerRegularity, int, string, bool> key =
                    new Tuple<AssignerRegularity, int, string, bool>(urlList, cancelInitialized, parentVersion, childUrl);
                RegularFormatDisplayFunction displayObject;
                if (!regularFormatDisplays.TryGetValue(key, out displayObject))
                {
                    displayObject = new RegularFormatDisplayFunction("RegularFormatDisplay.." + parentVersion + "." + childUrl, urlList, cancelInitialized, 0, parentVersion, childUrl);
                    regularFormatDisplays.Add(key, displayObject);
                }
                return displayObject.Id;
            }
        }
    }

    /// <summary>
    /// Tracks one selected regularity/regular pair. Every accepted selection change goes through
    /// LoadRegistryAndTestStream, which validates it before displays, menus and listeners hear of
    /// it.
    /// </summary>
    public class ClientDictionaryRegistryTree : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectFunction");
        private readonly AssignerRegularity[] supportedRegularities;
        private static readonly RegularAndRegularity emptySelection = RegularAndRegularity.Empty;

        /// <summary>
        /// Starts as RegularAndRegularity.Empty and is replaced only by input that passes the
        /// checks in LoadRegistryAndTestStream.
        /// </summary>
        private RegularAndRegularity selection;
        /// <summary>
        /// Filled only when a menu name is passed to the constructor, with one MenuRegistryTree per
        /// regular of each supported regularity.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, MenuRegistryTree> menus = new Dictionary<RegularAndRegularity, MenuRegistryTree>();
        private readonly List<PagingFunction> listeners = new List<PagingFunction>();

        /// <summary>
        /// categoryID must have at least one element, because its first entry picks the initial
        /// selection.
        /// </summary>
        public ClientDictionaryRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string[] userDataID, AssignerRegularity[] categoryID, string keywordsCount = null)
            : base(urlList, cancelInitialized, parentVersion, childUrl, 
                   DisplayAs.DisplayAsRegularityAndRegular, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green)
        {
            base.AddLegends(userDataID);
            this.supportedRegularities = categoryID;
            this.selection = ClientDictionaryRegistryTree.emptySelection;
            if (!string.IsNullOrEmpty(keywordsCount))
            {
                foreach (AssignerRegularity regularity in categoryID)
                {
                    foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                    {
                        this.menus.Add(new RegularAndRegularity(regularity, regular), new MenuRegistryTree(keywordsCount, regularity, regular, 0, this));
                    }
                }
            }
            // Sets the first selection through the normal path, so displays and menus see it at
            // once. No paging listener can be registered yet, so no EnsureVisible call happens
            // here.
            LoadRegistryAndTestStream(categoryID[0], AssignerRegularityHelper.Min(categoryID[0]));
        }

        public RegularAndRegularity ReduceBuilderAndTestStream
        {
            get { return selection; }
        }

        /// <summary>
        /// Accepts only RegularityRegularValueEventArgs. Any other value is logged and the
        /// selection is left unchanged.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            RegularityRegularValueEventArgs action = e as RegularityRegularValueEventArgs;
            if (action == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input() received unuspported value {0}.", e);
            }
            else
            {
                LoadRegistryAndTestStream(action.Regularity, action.Regular);
            }
        }

        /// <summary>
        /// Listeners are called only on later selection changes, never with the current selection
        /// when they are added.
        /// </summary>
        public void ResolveOutlineAndTestStream(PagingFunction urlList)
        {
            this.listeners.Add(urlList);
        }

        /// <summary>
        /// NotSet skips the supported-regularity check, but it still goes through the range check
        /// with NotSet's Min and Max. Example: selection (A,1) and input (A,2) send (A,2) to
        /// displays, call SplitAction on the menus for (A,1) and then (A,2), and ask each listener
        /// to show (A,2).
        /// </summary>
        public void LoadRegistryAndTestStream(AssignerRegularity urlList, int cancelInitialized)
        {
            if ((urlList != AssignerRegularity.NotSet) && (!this.supportedRegularities.Contains(urlList)))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regularity {0}.", urlList);
            }
            else if ((cancelInitialized < AssignerRegularityHelper.Min(urlList)) || (cancelInitialized > AssignerRegularityHelper.Max(urlList)))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regular {0} for regularity {1}.", cancelInitialized, urlList);
            }
            else
            {
                RegularAndRegularity rar0 = this.selection;
                RegularAndRegularity rar1 = new RegularAndRegularity(urlList, cancelInitialized);
                // Must be set before SendSelection, which reads this.selection rather than taking
                // the pair as an argument.
                this.selection = rar1;
                SendSelection();
                MenuRegistryTree menu;
                // Both the old and the new menu are told, so the deselected entry can update too.
                // When the pair does not change, the same menu is called twice.
                if (this.menus.TryGetValue(rar0, out menu)) menu.SplitAction();
                if (this.menus.TryGetValue(rar1, out menu)) menu.SplitAction();
                // A NotSet selection still reaches displays and menus but is never passed to
                // EnsureVisible.
                if (rar1.Regularity != AssignerRegularity.NotSet)
                {
                    foreach (PagingFunction primaryDisplay in this.listeners)
                    {
                        primaryDisplay.EnsureVisible(rar1.Regularity, rar1.Regular);
                    }
                }
            }
        }

        private void SendSelection()
        {
            RegularAndRegularity rar = this.selection;
            SendToDisplays(new RegularityRegularValueEventArgs(rar.Regularity, rar.Regular));
        }
    }

    /// <summary>
    /// Value limited by two nested limit functions. Input to either limit updates the range and
    /// re-clamps the value.
    /// </summary>
    public class NumberInRangeFunction : IntAssignerFunction
    {
        /// <summary>
        /// One limit value that accepts int or real input, echoes it to its displays and raises
        /// rootQuery so the outer function can re-clamp.
        /// </summary>
        private class DomainTableRegistryTree : AssignerFunction
        {
            private int currentValue;

            public DomainTableRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion,
                                 int childUrl, int userDataID)
                : base(urlList, cancelInitialized, parentVersion, childUrl,
                       DisplayAs.DisplayAsInt, new IntValueEventArgs(userDataID), InputValidity.InputValid, OutputValidity.OutputValid)
            {
                currentValue = userDataID;
            }

            internal event EventHandler rootQuery;

            /// <summary>
            /// Copying the delegate first means a handler removed between the null check and the
            /// call cannot cause a NullReferenceException.
            /// </summary>
            private void RaiseLimitChanged()
            {
                EventHandler handler = this.rootQuery;
                if (handler != null) handler(this, new IntValueEventArgs(currentValue));
            }

            public int OrderMethodAndTestStream
            {
                get { return currentValue; }
            }

            /// <summary>
            /// Any other value type leaves currentValue unchanged, but the value is still sent to
            /// displays and rootQuery is still raised.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (e is IntValueEventArgs)
                    currentValue = (e as IntValueEventArgs).IntValue;
                else if (e is RealValueEventArgs)
                    currentValue = (e as RealValueEventArgs).RealValueAsInt;

                SendToDisplays(new IntValueEventArgs(currentValue));
                RaiseLimitChanged();
            }
        }

        private readonly DomainTableRegistryTree minimum;

        private readonly DomainTableRegistryTree maximum;

        private int currentValue;

        /// <summary>
        /// The value starts at keywordsCount when it is given, or else at the minimum. The minimum
        /// limit starts at userDataID and the maximum at categoryID.
        /// </summary>
        public NumberInRangeFunction(string urlList, AssignerRegularity cancelInitialized, int parentVersion,
                                 int childUrl, int userDataID, int categoryID,
                                 int? keywordsCount = null)
            : base(urlList, cancelInitialized, parentVersion, childUrl, 
                   DisplayAs.DisplayAsInt, new IntValueEventArgs(keywordsCount.HasValue ? keywordsCount.Value : userDataID), userDataID, categoryID, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            this.minimum = new DomainTableRegistryTree(urlList + ".Min", cancelInitialized, parentVersion, childUrl, userDataID);
            this.minimum.rootQuery += OnLimitChanged;
            this.maximum = new DomainTableRegistryTree(urlList + ".Max", cancelInitialized, parentVersion, childUrl, categoryID);
            this.maximum.rootQuery += OnLimitChanged;
            this.currentValue = keywordsCount.HasValue ? keywordsCount.Value : userDataID;
        }

        private void OnLimitChanged(object sender, EventArgs e)
        {
            SetRange(minimum.OrderMethodAndTestStream, maximum.OrderMethodAndTestStream);
            // Clamps with the maximum applied last, so it wins when the limits cross. Example: min
            // 0, max 10, value 15 gives 10. Min 8, max 5, value 3 gives Max(8,3)=8, then
            // Min(5,8)=5.
            currentValue = Math.Min(maximum.OrderMethodAndTestStream, Math.Max(minimum.OrderMethodAndTestStream, currentValue));
            SendToDisplays(new IntValueEventArgs(currentValue));
        }

        /// <summary>
        /// Stores and echoes the value as received and does no clamping itself. A later limit
        /// change clamps it.
        /// </summary>
        protected override void IntInput(IntValueEventArgs e)
        {
            currentValue = e.IntValue;
            SendToDisplays(new IntValueEventArgs(currentValue));
        }
    }

    /// <summary>
    /// Links a path-list control to a switch for each regular of each given regularity. Switches
    /// ask for changes through the control, and the control's incoming lists set which switches are
    /// on.
    /// </summary>
    public class AssistantAttributeRegistryTree
    {
        /// <summary>
        /// Control side of the link. It forwards accepted path lists and Prepare state to the
        /// owner.
        /// </summary>
        protected class ReferenceEditorRegistryTree : AssignerControl
        {
            /// <summary>
            /// Shared empty list that turns every switch off when output becomes invalid.
            /// </summary>
            private static readonly List<PathListValueEventArgs.PathId> noPathIds = new List<PathListValueEventArgs.PathId>();

            private readonly AssistantAttributeRegistryTree owner;

            private PrepareEventArgs prepareArgs;

            public ReferenceEditorRegistryTree(ControlId urlList, AssistantAttributeRegistryTree cancelInitialized)
                : base(urlList)
            {
                this.owner = cancelInitialized;
            }

            /// <summary>
            /// Only PathListValueEventArgs is accepted, and only a plain list or a Replace action,
            /// since each list replaces the whole switch state. A list that arrives while the last
            /// Prepare marked output invalid is dropped.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                PathListValueEventArgs objPathListValueEventArgs = e as PathListValueEventArgs;
                ActionPathListValueEventArgs action = e as ActionPathListValueEventArgs;
                if (objPathListValueEventArgs == null)
                {
                    AssistantAttributeRegistryTree.trace.TraceEvent(TraceEventType.Error, 0,
                                      "PathListControl received value of type {0}, needs PathListValueEventArgs",
                                      e.GetType());
                }
                else if ((action != null) && (action.PathAction != ActionPathListValueEventArgs.ValueAction.Replace))
                {
                    AssistantAttributeRegistryTree.trace.TraceEvent(
                        TraceEventType.Error, 0,
                        "PathListControl received unsupported action {0}",
                        action.PathAction);
                }
                else if (this.prepareArgs.OutputValid == OutputValidity.OutputValid)
                {
                    ApplyPathIds(objPathListValueEventArgs.PathIds);
                }
            }

            /// <summary>
            /// Invalid output clears all switches before the owner sets each switch's validity and
            /// colour from the same args.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                this.prepareArgs = e;
                if (this.prepareArgs.OutputValid != OutputValidity.OutputValid)
                {
                    ApplyPathIds(noPathIds);
                }
                owner.ExitIcon(e);
            }

            private void ApplyPathIds(IEnumerable<PathListValueEventArgs.PathId> pathIds)
            {
                owner.CloseNetwork(pathIds);
            }
        }

        /// <summary>
        /// Momentary or toggling switch for one regularity/regular, shown as an LED with the single
        /// legend "Link".
        /// </summary>
        protected class BookmarkTypeRegistryTree : AssignerFunction
        {
            private static readonly string[] legends = new[] { "Link" };

            private readonly AssistantAttributeRegistryTree owner;

            private bool active;

            public BookmarkTypeRegistryTree(FunctionId urlList, AssistantAttributeRegistryTree cancelInitialized)
                : base(urlList, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
                this.owner = cancelInitialized;
                AddLegends(legends);
                this.active = false;
                SendState();
            }

            /// <summary>
            /// Release asks for removal, Press asks for addition and On toggles against the current
            /// state. Other switch values are ignored. The switch does not change active here: it
            /// sends an Add or Remove through the owner's control and lights only when a path list
            /// comes back through CloseNetwork.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs action = e as SwitchValueEventArgs;
                if (action != null)
                {
                    bool? to = null;
                    switch (action.SwitchValue)
                    {
                        case SwitchEventType.Release:
                            to = false;
                            break;
                        case SwitchEventType.Press:
                            to = true;
                            break;
                        case SwitchEventType.On:
                            to = !this.active;
                            break;
                    }
                    if (to.HasValue)
                    {
                        if (to.Value)
                        {
                            this.owner.ReduceFile(this.Id.Regularity, this.Id.Regular);
                        }
                        else
                        {
                            this.owner.FreeAddin(this.Id.Regularity, this.Id.Regular);
                        }
                    }
                }
            }

            /// <summary>
            /// Sends the LED state only when it changes, so repeated equal lists do not flood
            /// displays.
            /// </summary>
            public void RemoveActivityAndTestStream(bool urlList)
            {
                if (urlList != this.active)
                {
                    this.active = urlList;
                    SendState();
                }
            }

            private void SendState()
            {
                SendToDisplays(this.active ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        /// <summary>
        /// The control that carries Add and Remove actions out and path lists back in.
        /// </summary>
        protected readonly ReferenceEditorRegistryTree parentVersion;

        /// <summary>
        /// Switch grid keyed by regularity, then by regular.
        /// </summary>
        protected readonly Dictionary<AssignerRegularity, Dictionary<int, BookmarkTypeRegistryTree>> cancelInitialized =
            new Dictionary<AssignerRegularity, Dictionary<int, BookmarkTypeRegistryTree>>();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PathListSwitchFunctions");

        /// <summary>
        /// When childUrl is null, urlList must be non-null because its name and location build the
        /// control id. A regularity listed twice makes Dictionary.Add throw. All switches share the
        /// name cancelInitialized and index 0, so regularity and regular are what tell them apart.
        /// </summary>
        protected AssistantAttributeRegistryTree(NetworkFunctionId urlList, string cancelInitialized, IEnumerable<AssignerRegularity> parentVersion, ControlId childUrl = null)
        {
            // The default control id is the function's name plus ".Ctrl", with the same
            // regularity, regular and index.
            ControlId ctrlId = childUrl ?? new ControlId(urlList.Name + ".Ctrl", urlList.Regularity, urlList.Regular, urlList.Index);
            this.parentVersion = new ReferenceEditorRegistryTree(ctrlId, this);
            foreach (AssignerRegularity regularity in parentVersion)
            {
                Dictionary<int, BookmarkTypeRegistryTree> dictionary = new Dictionary<int, BookmarkTypeRegistryTree>();
                foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    dictionary.Add(regular, new BookmarkTypeRegistryTree(new FunctionId(cancelInitialized, regularity, regular, 0), this));
                }
                this.cancelInitialized.Add(regularity, dictionary);
            }
            if (urlList != null)
            {
                ExtractQueue(urlList);
            }
        }

        /// <summary>
        /// Flattens the grid in dictionary enumeration order and is rebuilt lazily on each
        /// enumeration.
        /// </summary>
        protected IEnumerable<BookmarkTypeRegistryTree> CloneDevice
        {
            get { return from a in this.cancelInitialized.Values from kvp in a select kvp.Value; }
        }

        /// <summary>
        /// Binds the control to the given network function at that function's own location.
        /// </summary>
        public void ExtractQueue(NetworkFunctionId urlList)
        {
            Assigner.TheAssigner.AssignById(this.parentVersion, urlList, urlList.Location);
        }

        protected void CloneServer(bool urlList)
        {
            foreach (BookmarkTypeRegistryTree c in CloneDevice)
            {
                c.RemoveActivityAndTestStream(urlList);
            }
        }

        protected void ResolveDirectory(OutputValidity urlList)
        {
            foreach (BookmarkTypeRegistryTree c in CloneDevice)
            {
                c.SetOutputValidity(urlList);
            }
        }

        protected void FindMenu(LedColourType urlList)
        {
            foreach (BookmarkTypeRegistryTree c in CloneDevice)
            {
                c.SetBaseColour(urlList);
            }
        }

        protected void FindMenu(LedColourType urlList, AssignerRegularity cancelInitialized, int parentVersion)
        {
            BookmarkTypeRegistryTree c = DetachDrive(cancelInitialized, parentVersion);
            if (c != null)
                c.SetBaseColour(urlList);
        }

        protected void FindMenu(LedColourType urlList, PathListValueEventArgs.PathId cancelInitialized)
        {
            FindMenu(urlList, cancelInitialized.Regularity, cancelInitialized.Regular);
        }

        /// <summary>
        /// Linear search over all switches. It returns null when no switch has that regularity and
        /// regular.
        /// </summary>
        protected BookmarkTypeRegistryTree DetachDrive(AssignerRegularity urlList, int cancelInitialized)
        {
            return CloneDevice.FirstOrDefault(c => (c.Regularity == urlList) && (c.Regular == cancelInitialized));
        }

        protected BookmarkTypeRegistryTree DetachDrive(PathListValueEventArgs.PathId urlList)
        {
            return DetachDrive(urlList.Regularity, urlList.Regular);
        }

        /// <summary>
        /// Requests one path be added. The switch lights only after the resulting list comes back
        /// through the control.
        /// </summary>
        protected virtual void ReduceFile(AssignerRegularity urlList, int cancelInitialized)
        {
            this.parentVersion.Send(new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Add, new List<PathListValueEventArgs.PathId> { new PathListValueEventArgs.PathId(urlList, cancelInitialized) }));
        }

        protected virtual void FreeAddin(AssignerRegularity urlList, int cancelInitialized)
        {
            this.parentVersion.Send(new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Remove, new List<PathListValueEventArgs.PathId> { new PathListValueEventArgs.PathId(urlList, cancelInitialized) }));
        }

        /// <summary>
        /// Builds the set of switches named in the list, skipping pairs with no switch, then sets
        /// every switch on or off against that set. Example: switches (A,1) and (A,2) with the list
        /// [(A,2),(B,9)] give (A,1) off and (A,2) on, and (B,9) is ignored.
        /// </summary>
        protected virtual void CloseNetwork(IEnumerable<PathListValueEventArgs.PathId> urlList)
        {
            HashSet<BookmarkTypeRegistryTree> enabled = new HashSet<BookmarkTypeRegistryTree>();
            foreach (PathListValueEventArgs.PathId pathId in urlList)
            {
                AssignerRegularity regularity = pathId.Regularity;
                int regular = pathId.Regular;
                Dictionary<int, BookmarkTypeRegistryTree> dictionary;
                BookmarkTypeRegistryTree regularFunction;
                if (this.cancelInitialized.TryGetValue(regularity, out dictionary) &&
                    dictionary.TryGetValue(regular, out regularFunction))
                {
                    enabled.Add(regularFunction);
                }
            }

            foreach (BookmarkTypeRegistryTree c in CloneDevice)
            {
                c.RemoveActivityAndTestStream(enabled.Contains(c));
            }
        }

        /// <summary>
        /// Applies the Prepare args' output validity and base colour to every switch, in that
        /// order.
        /// </summary>
        protected virtual void ExitIcon(PrepareEventArgs urlList)
        {
            this.ResolveDirectory(urlList.OutputValid);
            this.FindMenu(urlList.BaseColour);
        }
    }
}
