/*
 * Chooses, for each connection path, which function group a menu stream shows for one activity,
 * based on what sits in that path's effects rack slot. The base class keeps one RackSlotWatcher
 * and one menu stream per path. Two insert-active LED controls decide whether the watchers follow
 * InsertRackSlotA, InsertRackSlotB or a fallback function. Slot changes go to the abstract
 * RebuildImage, and ResolveDockingPane asks the abstract QuoteSymbol for a group name, falling
 * back to the default group. PluginTableRegistryTree takes the name from page-selection switches,
 * while MenuItemSetRegistryTree looks up the slot's rack type through a monitor control.
 */
using AssignerGroups;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public abstract class ServerRegistryTree
    {
        /// <summary>
        /// Shared trace source; the nested subclasses also log through it.
        /// </summary>
        public static readonly SeverityTraceSource urlList = new SeverityTraceSource("InsertGroupSelector", true);
        /// <summary>
        /// Both dictionaries are keyed by the same path objects, with one entry per constructor
        /// path. ToDictionary throws on duplicate paths.
        /// </summary>
        private readonly Dictionary<ConnectionTable, RackSlotWatcher> slotWatchers;
        private readonly Dictionary<ConnectionTable, MenuStream> groupStreams;

        private readonly ConnectionTable[] paths;
        private readonly string activity;
        private readonly FunctionGroupId defaultGroup;
        /// <summary>
        /// Latest LED states of the two insert-active functions; together they pick the function
        /// that every watcher follows.
        /// </summary>
        private bool insertAActive;
        private bool insertBActive;

        protected ServerRegistryTree(ConnectionTable[] paths, NetworkFunctionId insertAActiveFunction, NetworkFunctionId insertBActiveFunction, string groupName, string activity, FunctionGroupId defaultGroup)
        {
            this.activity = activity;
            this.defaultGroup = defaultGroup;
            this.paths = paths;
            // Watchers are created during base construction, so their events can reach an
            // overridden RebuildImage before a subclass constructor body has run.
            slotWatchers = this.paths.ToDictionary(SlotKey, CreateSlotWatcher);
            // A path whose group stream can't be found maps to null. The loop below only logs it,
            // and ResolveDockingPane skips such paths.
            groupStreams = this.paths.ToDictionary(GroupKey, path => Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(path.JoinAspect(groupName)));

            foreach (var entry in groupStreams)
            {
                if (entry.Value == null)
                {
                    urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find FunctionGroup {0} for Path {1} {2}.", groupName, entry.Key.Regularity, entry.Key.Regular);
                }
            }

            {
                var insertAControl = new AutoEventAssignerControl("InsertGroupSelector.InsertAActiveCtrl", AssignerRegularity.Controller, 0, 0);
                insertAControl.DisplayChanged += OnInsertAActiveChanged;
                // Each LED control is assigned at its function's own location. When
                // insertBActiveFunction is null, only the A control exists and insertBActive stays
                // false.
                Assigner.TheAssigner.AssignById(insertAControl, insertAActiveFunction, insertAActiveFunction.Location);
                {
                    if (insertBActiveFunction != null)
                    {
                        var insertBControl = new AutoEventAssignerControl("InsertGroupSelector.InsertBActiveCtrl", AssignerRegularity.Controller, 0, 0);
                        insertBControl.DisplayChanged += OnInsertBActiveChanged;
                        Assigner.TheAssigner.AssignById(insertBControl, insertBActiveFunction, insertBActiveFunction.Location);
                    }
                }
            }
        }

        /// <summary>
        /// With no argument every constructor path is resolved; a path passed in must be one of
        /// them, or the dictionary lookups throw. A path gets a group built from QuoteSymbol's name
        /// plus the slot's regularity and regular only when the slot id is set, isn't NoFunction,
        /// and QuoteSymbol returns a name. Every other case selects defaultGroup.
        /// </summary>
        protected void ResolveDockingPane(ConnectionTable path = null)
        {
            var targets = path == null ? paths : new[] { path };

            foreach (var target in targets)
            {
                var stream = groupStreams[target];

                if (stream != null)
                {
                    var watcher = slotWatchers[target];
                    var slotId = watcher.RackSlotId;

                    if (slotId != null && slotId.Regularity != AssignerRegularity.NoFunction)
                    {
                        string groupName;

                        if ((groupName = QuoteSymbol(target)) != null)
                        {
                            // Example: name "Reverb" and a slot with regularity R and regular 3
                            // select FunctionGroupId("Reverb", R, 3, 0).
                            stream.SelectActivity(activity, new FunctionGroupId(groupName, slotId.Regularity, slotId.Regular, 0));
                            continue;
                        }
                    }

                    stream.SelectActivity(activity, defaultGroup);
                }
            }
        }

        private void OnInsertAActiveChanged(object sender, ValueEventArgs e)
        {
            var led = e as LedValueEventArgs;
            // Anything but an LED value reading On counts as inactive, including a value of
            // another type.
            insertAActive = led != null && led.LedStatus == LedStatus.On;
            UpdateRackSlotAssignments();
        }

        private void OnInsertBActiveChanged(object sender, ValueEventArgs e)
        {
            var led = e as LedValueEventArgs;
            insertBActive = led != null && led.LedStatus == LedStatus.On;
            UpdateRackSlotAssignments();
        }

        private void UpdateRackSlotAssignments()
        {
            foreach (var entry in slotWatchers)
            {
                NetworkFunctionId functionId;
                // Exactly one active insert selects its rack slot function for each path: for
                // example, A on and B off give InsertRackSlotA with the path's regularity and
                // regular. Both on or both off fall back to AspectProvider.childUrl.
                if (insertAActive ^ insertBActive)
                {
                    functionId = new NetworkFunctionId(insertAActive ? "InsertRackSlotA" : "InsertRackSlotB", entry.Key.Regularity, entry.Key.Regular, 0, AssignerFunctionLocation.Program);
                }
                else
                {
                    functionId = AspectProvider.childUrl;
                }
                entry.Value.InsertPane(functionId);
            }
        }

        /// <summary>
        /// Returns the group name for a path, or null to use the default group.
        /// </summary>
        protected abstract string QuoteSymbol(ConnectionTable path);
        /// <summary>
        /// Called each time a watcher's slot id is set or cleared, with the new id or null.
        /// </summary>
        protected abstract void RebuildImage(ConnectionTable path, EffectsRackSlotIdValueEventArgs slotId);
        private static ConnectionTable SlotKey(ConnectionTable path) { return path; }
        private RackSlotWatcher CreateSlotWatcher(ConnectionTable path) { return new RackSlotWatcher(path, this); }
        private static ConnectionTable GroupKey(ConnectionTable path) { return path; }

        /// <summary>
        /// Holds the slot id delivered to one control and reports each change for its path to the
        /// owner.
        /// </summary>
        private class RackSlotWatcher
        {
            private readonly ServerRegistryTree owner;
            private readonly ConnectionTable path;
            /// <summary>
            /// False until a prepare event reports Valid; display values are dropped while it is
            /// false.
            /// </summary>
            private bool outputValid;
            private readonly AutoEventAssignerControl control;
            private EffectsRackSlotIdValueEventArgs rackSlotId;

            public RackSlotWatcher(ConnectionTable path, ServerRegistryTree owner)
            {
                this.owner = owner;
                this.path = path;

                control = new AutoEventAssignerControl("InsertGroupSelectorRackSlotHelperCtrl", AssignerRegularity.Controller, 0, 0);
                control.DisplayChanged += OnDisplayChanged;
                control.PrepareChanged += OnPrepareChanged;
            }

            public EffectsRackSlotIdValueEventArgs RackSlotId
            {
                get { return rackSlotId; }

                private set { rackSlotId = value; }
            }

            public void InsertPane(NetworkFunctionId functionId) { Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.AssignerControl, functionId, functionId.Location); }

            private void OnDisplayChanged(object sender, ValueEventArgs e)
            {
                if (outputValid)
                {
                    // A value of another type becomes null through the cast and clears the slot
                    // id.
                    SetRackSlotId(e as EffectsRackSlotIdValueEventArgs);
                }
            }

            private void OnPrepareChanged(object sender, PrepareEventArgs e)
            {
                // Any state but Valid clears the slot id, so later resolves of this path use the
                // default group.
                outputValid = e.OutputValid == OutputValidity.Valid;
                if (!outputValid)
                {
                    SetRackSlotId(null);
                }
            }

            private void SetRackSlotId(EffectsRackSlotIdValueEventArgs slotId)
            {
                RackSlotId = slotId;
                // The property is set before the callback, so the owner sees the new id when it
                // reads RackSlotId.
                owner.RebuildImage(path, slotId);
            }
        }

    }

    public class PluginTableRegistryTree : ServerRegistryTree
    {
        /// <summary>
        /// Null until a page switch fires, so every path resolves to the default group until then.
        /// </summary>
        private string selectedGroup;

        /// <summary>
        /// Pairs a selection function name with the group name that its switch selects.
        /// </summary>
        public class AddinTokenRegistryTree
        {
            private string selectionFunctionName;
            private string effectFunctionGroup;

            public AddinTokenRegistryTree(string selectionFunctionName, string effectFunctionGroup)
            {
                SelectionFunctionName = selectionFunctionName;
                EffectFunctionGroup = effectFunctionGroup;
            }

            public string SelectionFunctionName
            {
                get { return selectionFunctionName; }

                private set { selectionFunctionName = value; }
            }

            public string EffectFunctionGroup
            {
                get { return effectFunctionGroup; }

                private set { effectFunctionGroup = value; }
            }
        }

        public PluginTableRegistryTree(ConnectionTable[] paths, NetworkFunctionId insertAActiveFunction, NetworkFunctionId insertBActiveFunction, string groupName, string activity, FunctionGroupId defaultGroup, IEnumerable<AddinTokenRegistryTree> pageSelections)
            : base(paths, insertAActiveFunction, insertBActiveFunction, groupName, activity, defaultGroup)
        {
            foreach (var selection in pageSelections)
            {
                // Switch edges on each function call SelectGroup with that function's group; the
                // instance isn't kept here.
                new PageSelectionFunction(selection.SelectionFunctionName, selection.EffectFunctionGroup, this);
            }
        }

        /// <summary>
        /// A selected group applies to all paths at once, but each path still needs a valid slot id
        /// to use it.
        /// </summary>
        private void SelectGroup(string groupName)
        {
            selectedGroup = groupName;
            ResolveDockingPane();
        }

        protected override string QuoteSymbol(ConnectionTable path) { return selectedGroup; }
        /// <summary>
        /// Slot changes re-resolve only the affected path.
        /// </summary>
        protected override void RebuildImage(ConnectionTable path, EffectsRackSlotIdValueEventArgs slotId) { ResolveDockingPane(path); }

        private class PageSelectionFunction : AssignerFunction
        {
            private readonly string groupName;
            private readonly PluginTableRegistryTree owner;

            public PageSelectionFunction(string name, string groupName, PluginTableRegistryTree owner)
                : base(name, AssignerRegularity.Local, 0, 0, DisplayAs.Switch, null, InputValidity.Input, OutputValidity.NotValid, DisplayUnits.None, LedColourType.LocalCtrl, true)
            {
                this.groupName = groupName;
                this.owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PageSelectionFunction received input of wrong type: {0}", e);
                    return;
                }

                // Both edges select the group, so a press and its release each trigger a full
                // resolve with the same name.
                if (switchValue.SwitchValue == SwitchEventType.Rising || switchValue.SwitchValue == SwitchEventType.Falling)
                {
                    owner.SelectGroup(groupName);
                }
            }
        }
    }

    public class MenuItemSetRegistryTree : ServerRegistryTree
    {
        /// <summary>
        /// Maps rack types to group names; a type without an entry resolves to null and so to the
        /// default group.
        /// </summary>
        private readonly Dictionary<EffectsRackType, string> groupsByRackType;
        private readonly Dictionary<ConnectionTable, SlotMonitorControl> slotMonitors;
        /// <summary>
        /// Set by its field initializer, which runs before the base constructor. It therefore
        /// exists if a watcher calls RebuildImage before the constructor body assigns slotMonitors.
        /// </summary>
        private readonly Dictionary<ConnectionTable, EffectsRackSlotIdValueEventArgs> pendingSlotIds = new Dictionary<ConnectionTable, EffectsRackSlotIdValueEventArgs>();

        public MenuItemSetRegistryTree(ConnectionTable[] paths, NetworkFunctionId insertAActiveFunction, NetworkFunctionId insertBActiveFunction, string groupName, string activity, FunctionGroupId defaultGroup, Dictionary<EffectsRackType, string> rackTypeGroups)
            : base(paths, insertAActiveFunction, insertBActiveFunction, groupName, activity, defaultGroup)
        {
            groupsByRackType = rackTypeGroups;
            slotMonitors = new Dictionary<ConnectionTable, SlotMonitorControl>();
            var monitorName = "InsertEffectSlotMonitor." + groupName + "." + activity;

            foreach (var path in paths)
            {
                slotMonitors.Add(path, new SlotMonitorControl(monitorName, path.Regularity, path.Regular, 0, path, this));
            }

            // Replays slot ids buffered while slotMonitors was null, now that each path has a
            // monitor. The buffer is keyed by path, so the latest id per path wins.
            foreach (var pending in pendingSlotIds)
            {
                RebuildImage(pending.Key, pending.Value);
            }
        }

        /// <summary>
        /// Null comes back in three cases: no monitor for the path (logged), no effect type known
        /// yet (silent), or a type missing from groupsByRackType (logged).
        /// </summary>
        protected override string QuoteSymbol(ConnectionTable path)
        {
            string groupName = null;
            SlotMonitorControl monitor;

            if (!slotMonitors.TryGetValue(path, out monitor))
            {
                urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetGroupName failed to find slot monitor control for {0} {1}.", path.Regularity, path.Regular);
            }
            else
            {
                var effectType = monitor.EffectType;

                if (effectType != null && !groupsByRackType.TryGetValue(effectType.Value, out groupName))
                {
                    urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find group for rack type {0}.", effectType.Value);
                }
            }

            return groupName;
        }

        /// <summary>
        /// Instead of resolving directly, this points the path's monitor at the slot's
        /// FXRackSlotContent function, or at NoFunctionId when the slot is empty or NoFunction. The
        /// monitor's later Display or Prepare then updates EffectType and calls
        /// OnEffectTypeChanged, which resolves the path.
        /// </summary>
        protected override void RebuildImage(ConnectionTable path, EffectsRackSlotIdValueEventArgs slotId)
        {
            if (slotMonitors != null)
            {
                SlotMonitorControl monitor;

                if (!slotMonitors.TryGetValue(path, out monitor))
                {
                    urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetGroupName failed to find slot monitor control for {0} {1}.", path.Regularity, path.Regular);
                    return;
                }

                if (slotId != null && slotId.Regularity != AssignerRegularity.NoFunction)
                {
                    Assigner.TheAssigner.AssignById(monitor, new FunctionId("FXRackSlotContent", slotId.Regularity, slotId.Regular, 0), AssignerFunctionLocation.Program);
                }
                else
                {
                    Assigner.TheAssigner.AssignById(monitor, CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.AssignerControl);
                }
            }
            else
            {
                pendingSlotIds[path] = slotId;
            }
        }

        private void OnEffectTypeChanged(ConnectionTable path) { ResolveDockingPane(path); }

        /// <summary>
        /// Records the effects rack type shown by the slot content function assigned to it and
        /// reports every update to its owner.
        /// </summary>
        private class SlotMonitorControl : AssignerControl
        {
            private readonly MenuItemSetRegistryTree owner;
            private PrepareEventArgs prepareArgs;
            private readonly ConnectionTable path;
            private EffectsRackType? effectType;

            public SlotMonitorControl(string name, AssignerRegularity regularity, int regular, int index, ConnectionTable path, MenuItemSetRegistryTree owner)
                : base(new ControlId(name, regularity, regular, index))
            {
                this.path = path;
                this.owner = owner;
            }

            public EffectsRackType? EffectType
            {
                get { return effectType; }

                private set { effectType = value; }
            }

            /// <summary>
            /// Values are ignored until a Prepare with Valid output has arrived; prepareArgs is
            /// null before the first one.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                if (prepareArgs != null && prepareArgs.OutputValid == OutputValidity.Valid)
                {
                    var content = e as EffectsRackSlotContentValueEventArgs;
                    if (content == null)
                    {
                        urlList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SlotMonitorControl received unsupported value type {0} for control {1} {2}.", e.GetType(), Regularity, Regular);
                        // A wrong value type still notifies the owner with a null type, so the
                        // path drops back to the default group.
                        SetEffectType(null);
                        return;
                    }

                    SetEffectType(content.EffectsRackType);
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                prepareArgs = e;
                if (e.OutputValid != OutputValidity.Valid)
                {
                    SetEffectType(null);
                }
            }

            private void SetEffectType(EffectsRackType? type)
            {
                EffectType = type;
                // The owner is notified even when the type is unchanged, and it resolves this path
                // each time.
                owner.OnEffectTypeChanged(path);
            }
        }
    }
}
