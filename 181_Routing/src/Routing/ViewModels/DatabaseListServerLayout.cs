/*
 * Keeps five cascading levels of SymbolTypeServerLayout lists, where each level below the root
 * holds the visible children of an item chosen in the level above. Callers set the root list
 * through UnregisterAssembly, which either picks one item per level through
 * MenuItemStackServerLayout.DisableWindow or rebuilds the levels from items already selected.
 * Selection changes come in through IMultiListSelector.RefreshSelections, which clears the deeper
 * levels, fills the next level from the first selected item, and tracks a manual anchor address
 * for optional range selection. Work on the lists and the pending auto-selections runs under
 * syncRoot, and SelectionsChanged is raised after the lock is released.
 */
namespace Routing.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Input;

    using PRIRORA.DisplayUtils;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using Utils;
    using PRIRORA.Severity;

    using AttachedCommandBehavior;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Encapsulates a 5-level cascaded list of <see cref="SymbolTypeServerLayout">configurations</see>.
    /// </summary>
    public class DatabaseListServerLayout : ViewModel, IMultiListSelector
    {
        /// <summary>
        /// The <see cref="SeverityTraceSource"/> that all instance of this type use to emit internal traces.
        /// </summary>
        public static readonly SeverityTraceSource userData = new SeverityTraceSource("Routing.DomainListsViewModel", true);
        /// <summary>
        /// One shared empty collection, used by every instance, that ResetListAtIndex assigns to
        /// each level it clears.
        /// </summary>
        private static readonly ObservableCollection<SymbolTypeServerLayout> EmptyList = new ObservableCollection<SymbolTypeServerLayout>();
        /// <summary>
        /// Source of instanceId values; each constructor call takes the current value and then
        /// increments it.
        /// </summary>
        private static int nextInstanceId = 1;
        /// <summary>
        /// The number of levels that this object represents.
        /// </summary>
        public const int dataAvailable = 5;
        /// <summary>
        /// Index of the root level; it is the start of the range that builds the lists array and
        /// the index UnregisterAssembly writes the root results to.
        /// </summary>
        public const int rootCaption = 0;
        /// <summary>
        /// Passed as the event id on every trace so that output from different instances can be
        /// told apart.
        /// </summary>
        private readonly int instanceId;
        /// <summary>
        /// Guards lists, pendingAutoSelections and the anchor address. Methods that already hold it
        /// call DeleteDirectory, which locks it again; this works because C# lock is reentrant on
        /// the same thread.
        /// </summary>
        private readonly object syncRoot;
        private NodeContextServerLayout resultsAutoSelectMode;
        private bool canSelectRanges;
        private bool rangeSelectionIsEngaged;
        private string lastManuallySelectedResultAddressString;
        /// <summary>
        /// One collection per level, index 0 being the root; a slot is replaced as a whole through
        /// SetListAtIndex or a LevelN setter, not edited in place.
        /// </summary>
        private readonly ObservableCollection<SymbolTypeServerLayout>[] lists;
        private readonly ObservableCollection<bool> levelEnabledStates;
        /// <summary>
        /// Items this class selects itself; RefreshSelections drops them from this list and ignores
        /// the change, so automatic selections don't trigger a second cascade.
        /// </summary>
        private readonly List<SymbolTypeServerLayout> pendingAutoSelections;
        /// <summary>
        /// The level that last received a newly selected item in RefreshSelections;
        /// UpdateLevelEnabledStates finds it by reference.
        /// </summary>
        private ObservableCollection<SymbolTypeServerLayout> lastSelectedList;

        /// <summary>
        /// Creates five separate empty levels, all enabled, and defaults to the syncObjectCache
        /// mode, in which UnregisterAssembly rebuilds the lower levels from existing selections
        /// instead of auto-selecting.
        /// </summary>
        public DatabaseListServerLayout()
        {
            this.syncRoot = new object();
            // Enumerable.Range(0, 5) yields 0..4, so exactly dataAvailable collections are
            // created.
            var rootCaptionRange = Enumerable.Range(rootCaption, dataAvailable);

            this.lists = rootCaptionRange.Select(i => new ObservableCollection<SymbolTypeServerLayout>()).ToArray();

            this.pendingAutoSelections = new List<SymbolTypeServerLayout>();
            this.levelEnabledStates = new ObservableCollection<bool>(Enumerable.Range(1, dataAvailable).Select(i => true));
            this.instanceId = DatabaseListServerLayout.nextInstanceId++;

            this.ResultsAutoSelectMode = NodeContextServerLayout.syncObjectCache;
            this.CreateCommands();
        }

        /// <summary>
        /// Chosen before UnregisterAssembly runs: activeManager re-selects root items matching the
        /// last manual address, and any mode other than syncObjectCache auto-populates and
        /// auto-selects one item per level.
        /// </summary>
        internal NodeContextServerLayout ResultsAutoSelectMode
        {
            get
            {
                return this.resultsAutoSelectMode;
            }

            set
            {
                this.resultsAutoSelectMode = value;
            }
        }

        /// <summary>
        /// One flag per level, all true unless range selection is engaged, in which case only the
        /// level of LastSelectedList is true.
        /// </summary>
        public ObservableCollection<bool> LevelEnabledStates
        {
            get
            {
                return this.levelEnabledStates;
            }
        }

        /// <summary>
        /// Each LevelN property reads and writes slot N-1 of lists and passes its own name to
        /// RebuildFunction on set, as SetListAtIndex does.
        /// </summary>
        public ObservableCollection<SymbolTypeServerLayout> Level1
        {
            get
            {
                return this.lists[0];
            }

            set
            {
                this.lists[0] = value;
                this.RebuildFunction("Level1");
            }
        }

        public ObservableCollection<SymbolTypeServerLayout> Level2
        {
            get
            {
                return this.lists[1];
            }

            set
            {
                this.lists[1] = value;
                this.RebuildFunction("Level2");
            }
        }

        public ObservableCollection<SymbolTypeServerLayout> Level3
        {
            get
            {
                return this.lists[2];
            }

            set
            {
                this.lists[2] = value;
                this.RebuildFunction("Level3");
            }
        }

        public ObservableCollection<SymbolTypeServerLayout> Level4
        {
            get
            {
                return this.lists[3];
            }

            set
            {
                this.lists[3] = value;
                this.RebuildFunction("Level4");
            }
        }

        public ObservableCollection<SymbolTypeServerLayout> Level5
        {
            get
            {
                return this.lists[4];
            }

            set
            {
                this.lists[4] = value;
                this.RebuildFunction("Level5");
            }
        }

        /// <summary>
        /// Address of the item that was last newly selected while range selection was off; it is
        /// the anchor that range selection keeps selected.
        /// </summary>
        private string LastManuallySelectedResultAddressString
        {
            get
            {
                return this.lastManuallySelectedResultAddressString;
            }

            set
            {
                this.lastManuallySelectedResultAddressString = value;
            }
        }

        /// <summary>
        /// Turning this off first disengages range selection, so RangeSelectionIsEngaged is never
        /// true while ranges are not allowed.
        /// </summary>
        public bool CanSelectRanges
        {
            get
            {
                return this.canSelectRanges;
            }

            private set
            {
                if (this.canSelectRanges == value)
                {
                    return;
                }

                if (!value)
                {
                    this.RangeSelectionIsEngaged = false;
                }

                this.canSelectRanges = value;
                this.RebuildFunction("CanSelectRanges");
            }
        }

        /// <summary>
        /// Setting the same value does nothing, and a request to engage is dropped while
        /// CanSelectRanges is false.
        /// </summary>
        public bool RangeSelectionIsEngaged
        {
            get
            {
                return this.rangeSelectionIsEngaged;
            }

            private set
            {
                if (this.rangeSelectionIsEngaged == value)
                {
                    return;
                }

                if (value && !this.CanSelectRanges)
                {
                    return;
                }

                this.rangeSelectionIsEngaged = value;
                // currentNames is raised before the property name goes to RebuildFunction and
                // before the per-level enabled states are recomputed.
                this.RaiseCurrentNames();
                this.RebuildFunction("RangeSelectionIsEngaged");

                // Update toggle data for all levels.
                this.UpdateLevelEnabledStates();
            }
        }

        /// <summary>
        /// Only disengages range selection; selections and lists stay as they are.
        /// </summary>
        public void RegisterPath()
        {
            this.RangeSelectionIsEngaged = false;
        }

        /// <summary>
        /// When disengaged every level is enabled. When engaged only the level holding
        /// LastSelectedList is enabled; for example, if it is lists[2], the states become false,
        /// false, true, false, false.
        /// </summary>
        private void UpdateLevelEnabledStates()
        {
            if (!this.RangeSelectionIsEngaged)
            {
                for (int i = 0; i < dataAvailable; i++)
                {
                    this.levelEnabledStates[i] = true;
                }

                return;
            }

            // If LastSelectedList is null or matches no level, the engaged branch leaves the
            // states unchanged.
            int? lastSelectedIndex = null;

            for (int i = 0; i < dataAvailable; i++)
            {
                if (ReferenceEquals(this.lists[i], this.LastSelectedList))
                {
                    lastSelectedIndex = i;
                    break;
                }
            }

            if (lastSelectedIndex.HasValue)
            {
                for (int i = 0; i < dataAvailable; i++)
                {
                    this.levelEnabledStates[i] = i == lastSelectedIndex.Value;
                }
            }
        }

        /// <summary>
        /// Bound to ToggleRangeSelection by CreateCommands in the constructor.
        /// </summary>
        public ICommand ToggleRangeSelectionIsEngaged
        {
            get
            {
                return this.toggleRangeSelectionIsEngaged;
            }

            private set
            {
                this.toggleRangeSelectionIsEngaged = value;
            }
        }

        private ICommand toggleRangeSelectionIsEngaged;

        internal ObservableCollection<SymbolTypeServerLayout> LastSelectedList
        {
            get
            {
                return this.lastSelectedList;
            }

            private set
            {
                this.lastSelectedList = value;
            }
        }

        private void CreateCommands()
        {
            this.ToggleRangeSelectionIsEngaged = new SimpleCommand { ExecuteDelegate = this.ToggleRangeSelection };
        }

        /// <summary>
        /// Deselects every selected root item, rebuilds the lower levels from the now empty root
        /// selection, and raises SelectionsChanged.
        /// </summary>
        public void UncheckPlugin()
        {
            userData.TraceEvent(TraceEventType.Start, this.instanceId, "ClearSelections()");

            try
            {
                // get first list
                lock (this.syncRoot)
                {
                    // The anchor address is cleared even when the early return below skips
                    // everything else.
                    this.LastManuallySelectedResultAddressString = null;
                    var firstList = this.lists[0];

                    SymbolTypeServerLayout[] selectedItems = firstList.Where(x => x.IsSelected).ToArray();

                    // With no root selection nothing changes, so the method returns without
                    // touching pendingAutoSelections or raising SelectionsChanged; the finally
                    // block still traces Stop.
                    if (selectedItems.Length == 0)
                    {
                        return;
                    }

                    foreach (SymbolTypeServerLayout item in selectedItems)
                    {
                        item.IsSelected = false;
                    }

                    // No root item is selected now, so PopulateListFromSelection fails for level 1
                    // and DeleteDirectory clears levels 2 to 5.
                    this.DeleteDirectory();
                    this.pendingAutoSelections.Clear();
                }

                // Raised outside the lock so handlers run without holding syncRoot.
                this.OnSelectionsChanged();
            }
            finally
            {
                userData.TraceEvent(TraceEventType.Stop, this.instanceId, "ClearSelections()");
            }
        }

        /// <summary>
        /// Clears every level, deepest first, deselecting the items they held; unlike UncheckPlugin
        /// it does not raise SelectionsChanged.
        /// </summary>
        internal void NavigateFile()
        {
            userData.TraceEvent(TraceEventType.Start, this.instanceId, "ResetAll()");

            try
            {
                lock (this.syncRoot)
                {
                    // reset list
                    for (int listIndex = 4; listIndex >= 0; listIndex--)
                    {
                        // After the loop every level refers to the shared EmptyList.
                        this.ResetListAtIndex(listIndex);
                    }
                }
            }
            finally
            {
                userData.TraceEvent(TraceEventType.Stop, this.instanceId, "ResetAll()");
            }
        }

        /// <summary>
        /// Replaces the root list and refills the levels below according to ResultsAutoSelectMode,
        /// then applies any auto-selections once syncRoot is released.
        /// </summary>
        internal void UnregisterAssembly(ObservableCollection<SymbolTypeServerLayout> rootResults)
        {
            userData.TraceEvent(TraceEventType.Start, this.instanceId, "SetRootResults");
            SymbolTypeServerLayout[] autoSelectedItems;


            try
            {
                lock (this.syncRoot)
                {
                    this.pendingAutoSelections.Clear();
                    // Pending auto-selections are cleared first so only items picked for this root
                    // list end up being selected below.
                    this.SetListAtIndex(rootCaption, rootResults);

                    // mark all root items for auto-select if automatically selecting networks as opposed to names
                    if (this.ResultsAutoSelectMode == NodeContextServerLayout.activeManager)
                    {
                        foreach (SymbolTypeServerLayout item in this.FindRootItemsForLastAddress().ToArray())
                        {
                            item.IsSelected = true;
                        }
                    }

                    if (this.ResultsAutoSelectMode != NodeContextServerLayout.syncObjectCache)
                    {
                        // populate lower levels with all first children
                        this.AutoPopulateLists();
                    }
                    else
                    {
                        // rebuild lower levels from the selections still in the new root list
                        this.DeleteDirectory();
                    }

                    // Copied under the lock so the loop below works on a stable snapshot after the
                    // lock is released.
                    autoSelectedItems = this.pendingAutoSelections.ToArray();
                }

                if (this.ResultsAutoSelectMode != NodeContextServerLayout.syncObjectCache)
                {
                    userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "SetRootResults: Auto-selecting \"{0}\".", autoSelectedItems.SearchPartition(false, true));

                    // select all instances that were auto-selected
                    foreach (SymbolTypeServerLayout item in autoSelectedItems)
                    {
                        // When such a selection change reaches RefreshSelections, the item is
                        // found in pendingAutoSelections, removed from it, and no cascade is
                        // rebuilt, because the levels were already filled by AutoPopulateLists.
                        item.IsSelected = true;
                    }
                }
            }
            finally
            {
                userData.TraceEvent(TraceEventType.Stop, this.instanceId, "SetRootResults");
            }
        }

        /// <summary>
        /// Returns no items when there is no root list or no stored anchor address; otherwise
        /// returns what MenuItemStackServerLayout.AttachNode yields for the root list and that
        /// address.
        /// </summary>
        private IEnumerable<SymbolTypeServerLayout> FindRootItemsForLastAddress()
        {
            ObservableCollection<SymbolTypeServerLayout> rootList = this.lists[0];
            string lastManuallySelectedResultAddressString = this.LastManuallySelectedResultAddressString;

            return rootList == null || string.IsNullOrEmpty(lastManuallySelectedResultAddressString) ? Enumerable.Empty<SymbolTypeServerLayout>() : MenuItemStackServerLayout.AttachNode(rootList, lastManuallySelectedResultAddressString);
        }

        /// <summary>
        /// Walks down from the root, filling levels 1 to 4 one after another, and stops at the
        /// first level that can't be filled.
        /// </summary>
        private void AutoPopulateLists()
        {
            ObservableCollection<SymbolTypeServerLayout> previous = this.lists[0];
            ObservableCollection<SymbolTypeServerLayout> next = previous;

            // next begins as the root list and is replaced by each newly filled level through the
            // ref argument.
            for (int listIndex = 1; listIndex < dataAvailable; listIndex++)
            {
                if (!this.AutoPopulateList(listIndex, ref next))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Picks one item from list with MenuItemStackServerLayout.DisableWindow, marks it for
        /// auto-selection and puts its visible children in level listIndex; on success list becomes
        /// that new level, and on failure every level from listIndex downward is cleared.
        /// </summary>
        private bool AutoPopulateList(int listIndex, ref ObservableCollection<SymbolTypeServerLayout> list)
        {
            SymbolTypeServerLayout next = MenuItemStackServerLayout.DisableWindow(list, DatabaseListServerLayout.userData);
            if (next == null)
            {
                // ResetAllListsAboveIndex(listIndex - 1) clears listIndex and deeper; for example,
                // with listIndex 3 it clears indices 4 and 3.
                this.ResetAllListsAboveIndex(listIndex - 1);

                return false;
            }

            userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "AutoPopulateList: marking \"{0}\" for auto-select.", next);
            // The item is added even when it turns out to have no visible children, so it is still
            // auto-selected.
            this.pendingAutoSelections.Add(next);

            var children = next.ChildDomains;
            ObservableCollection<SymbolTypeServerLayout> nextList;

            // Hidden children are filtered out; a null child collection and an all-hidden one are
            // both treated as having no children.
            if (children == null || (nextList = new ObservableCollection<SymbolTypeServerLayout>(children.Where(s => !s.IsHidden))).Count == 0)
            {
                // no children

                this.ResetAllListsAboveIndex(listIndex - 1);
                return false;
            }

            // For example, if the picked root item has visible children B1 and B2, level index 1
            // (Level2) becomes [B1, B2] and the next call picks from it.
            this.SetListAtIndex(listIndex, nextList);
            list = nextList;

            return true;
        }

        /// <summary>
        /// Rebuilds levels 1 to 4 from the selections above them, stopping at the first level whose
        /// parent has no selected item with visible children.
        /// </summary>
        internal void DeleteDirectory()
        {
            userData.TraceEvent(TraceEventType.Start, this.instanceId, "ValidateSelections");

            try
            {
                lock (this.syncRoot)
                {
                    for (int listIndex = 1; listIndex < dataAvailable; listIndex++)
                    {
                        int previousIndex = listIndex - 1;
                        // For example, if the root has a selected item with children but Level2
                        // has no selection, the call for index 2 fails and indices 2, 3 and 4 are
                        // cleared.
                        if (!this.PopulateListFromSelection(listIndex, this.lists[previousIndex]))
                        {
                            this.ResetAllListsAboveIndex(previousIndex);

                            break;
                        }
                    }
                }
            }
            finally
            {
                userData.TraceEvent(TraceEventType.Stop, this.instanceId, "ValidateSelections");
            }
        }

        /// <summary>
        /// Fills level listIndex with the visible children of the first selected item in
        /// parentList; it never changes selections or clears any level itself.
        /// </summary>
        private bool PopulateListFromSelection(int listIndex, IEnumerable<SymbolTypeServerLayout> parentList)
        {
            // Index 5 arrives when RefreshSelections handles the last level, so there is no deeper
            // level to fill.
            if (listIndex > 4)
            {
                return false;
            }

            var selection = parentList.Where(s => s.IsSelected).ToArray();
            if (selection.Length == 0)
            {
                userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "PopulateListFromSelection({0}): no children to populate with.", listIndex);
                return false;
            }

            // With several items selected, only the first one in list order decides the next
            // level.
            var selectedItem = selection.First();
            var children = selectedItem.ChildDomains;
            ObservableCollection<SymbolTypeServerLayout> nextContent;

            if (children == null || (nextContent = new ObservableCollection<SymbolTypeServerLayout>(children.Where(s => !s.IsHidden))).Count == 0)
            {
                // no children
                userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "PopulateListFromSelection({0}): no children of selected parent \"{1}\".", listIndex, selectedItem.Name);
                return false;
            }

            userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "PopulateListFromSelection({0}): populating with children of \"{1}\".", listIndex, selectedItem.Name);

            this.SetListAtIndex(listIndex, nextContent);

            return true;
        }

        /// <summary>
        /// Replaces the level with EmptyList and then deselects whatever was selected in the list
        /// it held.
        /// </summary>
        private void ResetListAtIndex(int listIndex)
        {
            userData.TraceEvent(TraceEventType.Start, this.instanceId, "ResetListAtIndex({0})", listIndex);
            
            try
            {
                ObservableCollection<SymbolTypeServerLayout> nextList = this.lists[listIndex];
                // The slot is emptied before any IsSelected change, so the level is already empty
                // when each deselection takes effect.
                this.SetListAtIndex(listIndex, EmptyList);
                var selected = nextList.Where(s => s.IsSelected);
                foreach (var item in selected)
                {
                    userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "ResetListAtIndex({0}): Clearing selection of \"{1}\"", listIndex, item.Name);
                    item.IsSelected = false;
                }
            }
            finally
            {
                userData.TraceEvent(TraceEventType.Stop, this.instanceId, "ResetListAtIndex({0})", listIndex);
            }
        }

        /// <summary>
        /// Clears the levels deeper than listIndex, deepest first; for example, with listIndex 1 it
        /// resets indices 4, 3 and 2, and with index 4, the last level, it does nothing.
        /// </summary>
        private void ResetAllListsAboveIndex(int listIndex)
        {
            userData.TraceEvent(TraceEventType.Start, this.instanceId, "ResetAllListsAboveIndex({0})", listIndex);

            try
            {
                if (listIndex == dataAvailable - 1)
                {
                    return;
                }

                for (int i = dataAvailable - 1; i > listIndex; i--)
                {
                    this.ResetListAtIndex(i);
                }
            }
            finally
            {
                userData.TraceEvent(TraceEventType.Stop, this.instanceId, "ResetAllListsAboveIndex({0})", listIndex);
            }
        }

        /// <summary>
        /// Assigns the slot and passes the 1-based property name to RebuildFunction; index 2, for
        /// example, gives "Level3".
        /// </summary>
        private void SetListAtIndex(int listIndex, ObservableCollection<SymbolTypeServerLayout> list)
        {
            this.lists[listIndex] = list;
            this.RebuildFunction(string.Format("Level{0}", listIndex + 1));
        }

        private EventHandler selectionsChanged;

        /// <summary>
        /// Subscribing and unsubscribing are lock-free: the new delegate is stored only if the
        /// field still holds the value it was built from, and otherwise the loop retries with the
        /// newer value.
        /// </summary>
        public event EventHandler SelectionsChanged
        {
            add
            {
                EventHandler original;
                EventHandler current = this.selectionsChanged;
                do
                {
                    original = current;
                    EventHandler eventHandler = (EventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.selectionsChanged, eventHandler, original);
                }
                while (current != original);
            }

            remove
            {
                EventHandler original;
                EventHandler current = this.selectionsChanged;
                do
                {
                    original = current;
                    EventHandler eventHandler = (EventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.selectionsChanged, eventHandler, original);
                }
                while (current != original);
            }
        }

        private void OnSelectionsChanged()
        {
            // Reading the field into a local once means a handler removed on another thread after
            // the null check can't leave a null delegate to invoke.
            EventHandler eventHandler = this.selectionsChanged;
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, EventArgs.Empty);
            }
        }

        private EventHandler currentNamesHandler;

        /// <summary>
        /// Raised through RaiseCurrentNames whenever RangeSelectionIsEngaged changes value.
        /// </summary>
        public event EventHandler currentNames
        {
            add
            {
                EventHandler original;
                EventHandler current = this.currentNamesHandler;
                do
                {
                    original = current;
                    EventHandler eventHandler = (EventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.currentNamesHandler, eventHandler, original);
                }
                while (current != original);
            }

            remove
            {
                EventHandler original;
                EventHandler current = this.currentNamesHandler;
                do
                {
                    original = current;
                    EventHandler eventHandler = (EventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.currentNamesHandler, eventHandler, original);
                }
                while (current != original);
            }
        }

        private void RaiseCurrentNames()
        {
            EventHandler eventHandler = this.currentNamesHandler;
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles a selection change at one level: it clears the deeper levels, fills the next
        /// level from the current selection, updates the range anchor and flags, and raises
        /// SelectionsChanged. It returns early for pure deselections, changes that cancel out,
        /// auto-selections and empty levels.
        /// </summary>
        void IMultiListSelector.RefreshSelections(int listIndex, IList added, IList removed)
        {
            if (listIndex < 0 || listIndex >= DatabaseListServerLayout.dataAvailable)
            {
                throw new ArgumentOutOfRangeException("listIndex");
            }

            if (added == null)
            {
                throw new ArgumentNullException("added");
            }

            if (removed == null)
            {
                throw new ArgumentNullException("removed");
            }

            if (listIndex >= DatabaseListServerLayout.dataAvailable)
            {
                throw new ArgumentException("Invalid list index", "listIndex");
            }

            // Checked first so the SearchPartition text is built only when Start traces will be
            // written.
            if (DatabaseListServerLayout.userData.Switch.ShouldTrace(TraceEventType.Start))
            {
                userData.TraceEvent(TraceEventType.Start, this.instanceId, "RefreshSelections(listIndex={0}, added={1}, removed={2})", listIndex, added.SearchPartition(), removed.SearchPartition());
            }

            try
            {
                // A change that only removes items doesn't rebuild the cascade; the deeper levels
                // keep showing the old children.
                if (added.Count == 0 && removed.Count > 0)
                {
                    // Nothing newly selected.
                    userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "RefreshSelections: Nothing newly selected: returning.");

                    return;
                }

                // For example, added [A] with removed [A] changes nothing; two empty lists also
                // return here.
                if (added.Count == removed.Count && (added.Count == 0 || added.Cast<object>().All(removed.Contains)))
                {
                    // Nothing to change.

                    return;
                }

                lock (this.syncRoot)
                {
                    // If any pending auto-selection is among the added items, every such match is
                    // removed from the pending list and the whole change is ignored, including any
                    // other added items.
                    if (this.pendingAutoSelections.Any(added.Contains))
                    {
                        userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "RefreshSelections: ignoring {0} (previously auto-selected).", added.SearchPartition());
                        this.pendingAutoSelections.RemoveAll(added.Contains);
                        return;
                    }

                    ObservableCollection<SymbolTypeServerLayout> currentList = this.lists[listIndex];

                    // A null or empty level can't be the source of a selection, so nothing is
                    // rebuilt.
                    if (currentList == null || currentList.Count == 0)
                    {
                        userData.TraceEvent(TraceEventType.Verbose, this.instanceId, "RefreshSelections: list {0} is empty: returning.", listIndex);
                        return;
                    }

                    // Shorten the following lists.
                    this.ResetAllListsAboveIndex(listIndex);

                    // Populate the next list.
                    this.PopulateListFromSelection(listIndex + 1, currentList);

                    // Save the address string of the last newly selected item.
                    var lastSelected = added[added.Count - 1] as SymbolTypeServerLayout;

                    // Only the last entry of added decides the anchor and range flags; if it isn't
                    // a SymbolTypeServerLayout, the else branch clears both.
                    if (lastSelected != null)
                    {
                        RoutingQueryResult routingQueryResult = lastSelected.MostNestedWrappedQueryResult;

                        // Ranges can be selected unless the I/O style is Other.
                        this.CanSelectRanges = routingQueryResult.IoStyle != IoStyle.Other;

                        // Setting CanSelectRanges to false just above has already disengaged range
                        // selection through its setter.
                        if (this.RangeSelectionIsEngaged)
                        {
                            // Ranges enabled: with more than two items selected, deselect those neither newly added nor matching the last manual selection.
                            if (currentList.Count(s => s.IsSelected) > 2)
                            {
                                // Keeps the anchor and the newly added items. For example, with
                                // anchor A selected and B then C added, the selection grows to {A,
                                // B, C}; that is more than two, so B is deselected and A and C
                                // remain.
                                foreach (var toBeDeSelected in currentList.Where(s => s.IsSelected).Where(s => !added.Contains(s)).Where(s => this.DiffersFromLastManualSelection(s)))
                                {
                                    toBeDeSelected.IsSelected = false;
                                }
                            }
                        }
                        else
                        {
                            // With ranges off, each new selection becomes the anchor for a later
                            // range.
                            this.LastManuallySelectedResultAddressString = routingQueryResult.AddressString;
                        }
                    }
                    else
                    {
                        this.LastManuallySelectedResultAddressString = null;
                        this.CanSelectRanges = false;
                    }

                    // Recorded after the early returns, so it names the level of the last change
                    // that got past them.
                    this.LastSelectedList = currentList;
                }

                // Raised outside the lock, after the deeper levels have been rebuilt.
                this.OnSelectionsChanged();
            }
            finally
            {
                // Uses the same guard as the Start trace, so the formatting work is skipped when
                // Stop traces are off.
                if (DatabaseListServerLayout.userData.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    userData.TraceEvent(TraceEventType.Stop, this.instanceId, "RefreshSelections(listIndex={0}, added={1}, removed={2})", listIndex, added.SearchPartition(), removed.SearchPartition());
                }
            }
        }

        /// <summary>
        /// The command parameter is ignored; engaging has no effect while CanSelectRanges is false.
        /// </summary>
        private void ToggleRangeSelection(object parameter)
        {
            this.RangeSelectionIsEngaged = !this.RangeSelectionIsEngaged;
        }

        /// <summary>
        /// An ordinal string comparison; when no anchor is stored, every item with a non-null
        /// address counts as different.
        /// </summary>
        private bool DiffersFromLastManualSelection(SymbolTypeServerLayout s)
        {
            return !string.Equals(s.MostNestedWrappedQueryResult.AddressString, this.LastManuallySelectedResultAddressString);
        }
    }
}
