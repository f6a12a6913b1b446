/*
 * Manages the cue list, its settings and the storing, recalling and firing of cue snapshots. The
 * private and internal properties hold automation settings. Most setters mark the project for
 * saving, many bracket the change between ClearReference and EditBuilder, and they report the
 * affected ItemsToUpdate through BatchBuildPartition. The cue list (_cues, with _currentCueIndex
 * and _currentLockLessCue) is read or changed under _listOperationsLock. New cues get a unique
 * routing id and event handlers, and removed cues are torn down on a worker task. Stores can
 * spread the current cue's changes to other cues through snapshots, and snapshot recalls pair
 * JoinPane with CloneDevice whenever JoinPane reports that tracking was suspended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using AudioServer;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.EventManagement;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using MenuItemType = AudioServer.MenuItemType;
using ServerOptions = PRIRORA.AudioServer.CueAutomation.CueFireStats;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        #region scene edit mode

        /// <summary>
        /// Changing the work mode is bracketed by ClearReference and EditBuilder, and EditBuilder
        /// runs in the finally so it runs even if a later step throws. Theatre mode forces
        /// DeployTeltanex off; that nested setter does its own ClearReference/EditBuilder pair and,
        /// being set to false, does not renumber.
        /// </summary>
        private CueManagerMode WorkAutomationState
        {
            get
            {
                return _sceneEditMode;
            }
            set
            {
                // NeedToSave is set before anything that can throw, so the project is marked dirty
                // even if the update fails part way.
                this.NeedToSave = true;
                ClearReference();
                try
                {
                    _sceneEditMode = value;
                    if (this._sceneEditMode == CueManagerMode.Theatre)
                    {
                        DeployTeltanex = false;
                    }
                    BatchBuildPartition(new ItemsToUpdate[] { ItemsToUpdate.OperationMode, ItemsToUpdate.AutoId });
                }
                finally
                {
                    EditBuilder();
                }
            }
        }


        #endregion

        #region mode

        /// <summary>
        /// Recall mode of the automation; the value is logged with every snapshot fire in
        /// ResolveNetwork.
        /// </summary>
        private AutomationSceneRecallMode TestXmlFile
        {
            get
            {
                return _mode;
            }
            set
            {
                this.NeedToSave = true;
                ClearReference();
                try
                {
                    _mode = value;
                    BatchBuildPartition(ItemsToUpdate.RecallMode);

                    // Switching to RolledUp runs OrderSymbol(true) under the list write lock;
                    // every OrderSymbol call in this file is made while holding that write lock.
                    if (_mode == AutomationSceneRecallMode.RolledUp)
                    {
                        using (_listOperationsLock.Write("RecallMode"))
                        {
                            OrderSymbol(true);
                        }
                    }

                }
                finally
                {
                    EditBuilder();
                }
            }
        }

        #endregion

        #region deploy renumber

        /// <summary>
        /// When this flag is turned on, all cues are renumbered at once through FreeProcess;
        /// TestAction also renumbers after each inserted cue while it is on.
        /// </summary>
        private bool DeployTeltanex
        {
            get
            {
                return _deployRenumber;
            }
            set
            {
                this.NeedToSave = true;
                ClearReference();
                try
                {
                    _deployRenumber = value;
                    // Tests the property after the field was assigned, so it sees the new value.
                    if (DeployTeltanex)
                    {
                        FreeProcess();
                    }
                    BatchBuildPartition(ItemsToUpdate.AutoId);
                }
                finally
                {
                    EditBuilder();
                }
            }
        }
        #endregion

        #region merge type

        /// <summary>
        /// Merge type handed to ListEmulator when SearchView merges stored changes into other cues;
        /// setting it does not use the ClearReference/EditBuilder bracket.
        /// </summary>
        private MergeType ResolveEmulator
        {
            get
            {
                return _mergeType;
            }
            set
            {
                this.NeedToSave = true;
                _mergeType = value;
                BatchBuildPartition(ItemsToUpdate.MergeType);
            }
        }

        #endregion

        #region editing enabled

        /// <summary>
        /// Only stores the flag and marks the project dirty; it triggers no refresh.
        /// </summary>
        private bool CopyEmulator
        {
            get
            {
                return _editingEnabled;
            }
            set
            {
                this.NeedToSave = true;
                _editingEnabled = value;
            }
        }
        #endregion

        #region edit group enables

        /// <summary>
        /// When true, group editing is bypassed: UncheckBuilder returns false, OrderNode toggles
        /// nothing and SearchView spreads no changes to other cues.
        /// </summary>
        internal bool SearchClient
        {
            get
            {
                return _editGroupsEnabled;
            }
            set
            {
                this.NeedToSave = true;
                _editGroupsEnabled = value;
                ViewSymbol();
                BatchBuildPartition(ItemsToUpdate.GroupEditBypass, ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
            }
        }

        /// <summary>
        /// All-cues edit mode: when true, OrderNode and ExtractNode act on BatchBuildOptions
        /// instead of the current cue's group flag, and SearchView merges into every cue that
        /// passes CloneVector.
        /// </summary>
        internal bool SaveMenu
        {
            get
            {
                return _editingAllCues;
            }
            set
            {
                this.NeedToSave = true;
                _editingAllCues = value;
                ViewSymbol();
                BatchBuildPartition(ItemsToUpdate.GroupEditAll, ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
            }
        }

        /// <summary>
        /// Edit enable used in all-cues mode; UncheckBuilder returns it directly when SaveMenu is
        /// true and SearchClient is false.
        /// </summary>
        internal bool BatchBuildOptions
        {
            get
            {
                return _editingAll;
            }
            set
            {
                this.NeedToSave = true;
                _editingAll = value;
                ViewSymbol();
                BatchBuildPartition(ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
            }
        }
        #endregion

        #region GroupEditMode

        /// <summary>
        /// Unlike the neighbouring setters this one does not set NeedToSave.
        /// PendingChangesFromPress makes OrderNode capture a baseline snapshot that SearchView
        /// later subtracts.
        /// </summary>
        internal GroupEditMode DeleteOutline
        {
            get
            {
                return _groupEditMode;
            }
            set
            {
                _groupEditMode = value;
                ViewSymbol();
                BatchBuildPartition(ItemsToUpdate.GroupEdit);
            }
        }
        #endregion

        #region cueLockMode

        /// <summary>
        /// Cue lock mode; a change refreshes the locked status and the cue list.
        /// </summary>
        internal CueLockMode RegisterProcess
        {
            get
            {
                return _cueLockMode;
            }
            set
            {
                this.NeedToSave = true;
                _cueLockMode = value;
                ViewSymbol();
                BatchBuildPartition(ItemsToUpdate.LockedStatus, ItemsToUpdate.CueList);
            }
        }
        #endregion

        #region sendAutoChanges

        /// <summary>
        /// Turning automatic change sending off also clears the current cue's edit enable, or the
        /// all-cues enable, through ExtractNode(false). ExtractNode takes the list write lock
        /// itself, so it runs inside the ClearReference/EditBuilder bracket but not under the lock.
        /// </summary>
        private bool DisconnectSymbol
        {
            get
            {
                return _sendAutoChanges;
            }
            set
            {
                this.NeedToSave = true;
                ClearReference();
                try
                {
                    _sendAutoChanges = value;

                    if (!_sendAutoChanges)
                    {
                        ExtractNode(false);
                    }
                    BatchBuildPartition(ItemsToUpdate.AutoStore);
                }
                finally
                {
                    EditBuilder();
                }
                // Runs after EditBuilder, outside the finally, so it is skipped if the update
                // throws.
                ViewSymbol();
            }
        }

        #endregion

        #region ignoreTriggerTimes

        /// <summary>
        /// Only stores the flag, marks the project dirty and reports BypassTriggerTimes.
        /// </summary>
        private bool UncheckContext
        {
            get
            {
                return _ignoreTriggerTimes;
            }
            set
            {
                this.NeedToSave = true;
                _ignoreTriggerTimes = value;

                BatchBuildPartition(ItemsToUpdate.BypassTriggerTimes);
            }
        }

        #endregion

        #region preview mode

        /// <summary>
        /// Plain flag with no save marking or refresh; it is set through DisposeMethod.
        /// </summary>
        private bool PreviewModeEnabled
        {
            get
            {
                return _previewModeEnabled;
            }
            set
            {
                _previewModeEnabled = value;
            }
        }

        /// <summary>
        /// Order is mirrored: when enabling, the flag is true before DisposeDevice runs; when
        /// disabling, ReduceFile runs while the flag is still true and the flag is cleared
        /// afterwards.
        /// </summary>
        private void DisposeMethod(bool where)
        {
            if (where)
            {
                PreviewModeEnabled = true;
                DisposeDevice();
            }
            else
            {
                ReduceFile();
                PreviewModeEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Handler attached to each cue's scene filter in InsertConfig, so any cue filter change
        /// reorders through OrderSymbol(true) under the write lock.
        /// </summary>
        private void ListDomain()
        {
            using (_listOperationsLock.Write("AnySceneFilterChanged"))
            {
                OrderSymbol(true);
            }
        }

        /// <summary>
        /// A change to the selected scene filter counts as a project change and is saved.
        /// </summary>
        private void IncreaseCommand()
        {
            _trace.TraceEvent(TraceEventType.Verbose, 0, "SELECTED scene filter has changed.");
            BatchBuildPartition(ItemsToUpdate.SelectedSceneFileter);
            ViewSymbol();
            NeedToSave = true;
        }

        /// <summary>
        /// A display-only change: it refreshes the same ItemsToUpdate entry with extra arguments
        /// but does not set NeedToSave.
        /// </summary>
        private void CheckMemory()
        {
            _trace.TraceEvent(TraceEventType.Verbose, 0, "SELECTED scene filter display has changed.");

            BatchBuildPartition(new HashSet<ItemsToUpdate> { ItemsToUpdate.SelectedSceneFileter },
                false, 50);
            ViewSymbol();
        }

        /// <summary>
        /// Handler for crossfade filter changes; it refreshes the cue list as well as the filter
        /// and marks the project dirty.
        /// </summary>
        private void DisposeView(object sender, CrossfadeFilter.CrossfadeFilterChangedEventArgs e)
        {
            BatchBuildPartition(ItemsToUpdate.SelectedSceneCrossfadeFilter, ItemsToUpdate.CueList);
            NeedToSave = true;
        }

        /// <summary>
        /// Returns the live per-group list, not a copy; it is indexed by GroupId.GroupId.
        /// </summary>
        private List<bool> SelectComponent
        {
            get
            {
                return _groupEditEnabled;
            }
        }

        /// <summary>
        /// Reacts to user input only when _autoSelectOnCueListCellClick is set; it then sets
        /// HideTemplate on FilterSummary and Notes.
        /// </summary>
        private void valuesList(object sender, EventArgs e)
        {
            if (_autoSelectOnCueListCellClick)
            {
                _trace.TraceEvent(TraceEventType.Verbose, 0, "Cue manager sees user input from {0} value {1}", sender, e);

                ViewSymbol();

                FilterSummary.HideTemplate = true;
                Notes.HideTemplate = true;
            }
        }

        /// <summary>
        /// Clears the first CueGroupId.MaxGroupId group enables, so _groupEditEnabled must hold at
        /// least that many entries.
        /// </summary>
        private void ConnectDomain()
        {
            for (int i = 0; i < CueGroupId.MaxGroupId; i++)
            {
                _groupEditEnabled[i] = false;
            }
        }

        /// <summary>
        /// Starts ExtractSelection on the thread pool and returns at once; the task is not kept.
        /// </summary>
        public void StartThreads()
        {
            Task.Run(ExtractSelection);
        }

        /// <summary>
        /// Copies the list under the read lock so callers can iterate without holding the lock; the
        /// new list refers to the same Cue objects.
        /// </summary>
        internal List<Cue> InsertPlugin()
        {
            using (_listOperationsLock.Read("Cue List Copy"))
            {
                return new List<Cue>(_cues);
            }
        }

        /// <summary>
        /// Busy test: TestAction and SearchView do nothing while it returns true.
        /// </summary>
        private bool ClearDialog()
        {
            return Singleton<MenuItemType>.Instance.ClearDialog() || _movingCues;
        }

        private bool ClearDisk()
        {
            return _renumberingCues;
        }

        /// <summary>
        /// Sets the group edit mode, then toggles the enable that applies. In all-cues mode it
        /// flips BatchBuildOptions. Otherwise, if the current cue is in a group and
        /// IncreaseReference returns more than 1 for that group, it flips that group's flag.
        /// Example: the current cue is in group 3 with the flag false; the flag becomes true, and
        /// in PendingChangesFromPress mode a baseline snapshot is taken. When group edits are
        /// bypassed, newState stays false.
        /// </summary>
        private void OrderNode(GroupEditMode where)
        {
            using (_listOperationsLock.Write("ToggleCurrentCueGroupEditEnableAndSetMode"))
            {
                DeleteOutline = where;

                var newState = false;
                if (!SearchClient)
                {
                    if (SaveMenu)
                    {
                        BatchBuildOptions = !BatchBuildOptions;
                        newState = BatchBuildOptions;
                    }
                    else if (_cues[_currentCueIndex].GroupId.InGroup)
                    {
                        if (IncreaseReference(_cues[_currentCueIndex].GroupId.GroupId) > 1)
                        {
                            NeedToSave = true;
                            // Indexes _groupEditEnabled by the current cue's group id, so the list
                            // must be long enough for every group id a cue can carry.
                            this._groupEditEnabled[_cues[_currentCueIndex].GroupId.GroupId] = !this._groupEditEnabled[_cues[_currentCueIndex].GroupId.GroupId];
                            newState = this._groupEditEnabled[_cues[_currentCueIndex].GroupId.GroupId];
                        }
                    }
                }
                // The baseline is dropped on every toggle, so turning editing off or using another
                // mode leaves no stale baseline for SearchView to subtract.
                _pendingChangesFromPress = null;

                if (newState && where == GroupEditMode.PendingChangesFromPress)
                {
                    _pendingChangesFromPress = new Snapshot();
                    // Captures the state at the moment editing is enabled; SearchView subtracts it
                    // so that only later edits spread to other cues.
                    Singleton<MenuItemType>.Instance.CopyMethod(_pendingChangesFromPress, null);
                }
                ViewSymbol();
            }

            NeedToSave = true;
            BatchBuildPartition(ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
        }

        #region set current cue edit group enable

        /// <summary>
        /// Sets rather than toggles the edit enable. In all-cues mode it sets BatchBuildOptions
        /// without taking the list lock. A current cue outside any group is left unchanged, but the
        /// refresh still runs.
        /// </summary>
        private void ExtractNode(bool toggle)
        {
            if (SaveMenu)
            {
                BatchBuildOptions = toggle;
            }
            else
            {
                using (_listOperationsLock.Write("SetCurrentCueEditGroupEnable"))
                {
                    if (_cues[_currentCueIndex].GroupId.InGroup)
                    {
                        NeedToSave = true;
                        this._groupEditEnabled[_cues[_currentCueIndex].GroupId.GroupId] = toggle;
                    }
                }
            }
            ViewSymbol();
            BatchBuildPartition(ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
        }

        #endregion

        /// <summary>
        /// Hides a section of the cue's scene filter from the user and turns off both storing and
        /// recalling it.
        /// </summary>
        private void OrderAspect(PerSceneFilter sceneFilter, AutoSection section)
        {
            sceneFilter.HideSectionFromUser(section);
            sceneFilter.SetSectionStore(section, false);
            sceneFilter.SetSectionRecall(section, false);
        }

        /// <summary>
        /// Finds the next free routing id by bumping _lastCueId until no cue uses it. Example:
        /// _lastCueId is 5 and cues already use 6 and 7, so 6 and 7 are tried and 8 is returned,
        /// leaving _lastCueId at 8.
        /// </summary>
        private ushort DisconnectVector()
        {
            ushort newGuid;
            using (_listOperationsLock.Read("CreateUniqueRotingId"))
            {
                do
                {
                    newGuid = (ushort)++_lastCueId;
                } while (FindCueByRoutingId(newGuid) != null);
            }
            return newGuid;
        }

        /// <summary>
        /// Wires a new cue into the manager: filter changes trigger reordering, cue changes are
        /// forwarded to _cueDataChanged, and the cue's UniqueId is registered there.
        /// NavigateDatabase undoes the two subscriptions.
        /// </summary>
        private void InsertConfig(Cue cue)
        {
            cue.EditSymbol.Filter.FilterChanged += ListDomain;
            cue.CueChanged += UpdatePlugin;

            try
            {
                _cueDataChanged.EnableView(cue.UniqueId);
            }
            catch (Exception ex)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "RegisterNewCue: Failed to add child project item for Cue because {0}", ex);

                // The registration failure is rethrown only when the process is set to end on
                // unhandled exceptions; otherwise the cue stays subscribed but unregistered.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Forwards the changed cue's UniqueId to _cueDataChanged, the same call the store paths
        /// make after changing a cue.
        /// </summary>
        private void UpdatePlugin(object sender, Cue.CueChangedEventArgs e)
        {
            _cueDataChanged.BatchBuildRegistry(e.UniqueId);
        }

        /// <summary>
        /// Builds a cue with its own Clone of the current crossfade filter, the given scene filter
        /// and a fresh routing id. It hides and disables the Labels and DisplaySettings sections,
        /// and PathLink too when that option is on, then registers the cue.
        /// </summary>
        private Cue ConnectDeployment
            (PerSceneFilter renumberAllSceneFilter)
        {
            var newCue = new Cue((CrossfadeFilter) _currentCueCrossfadeFilter.Clone(),
                        renumberAllSceneFilter, DisconnectVector());

            OrderAspect(newCue.EditSymbol.Filter, AutoSection.Labels);
            OrderAspect(newCue.EditSymbol.Filter, AutoSection.Labels);
            OrderAspect(newCue.EditSymbol.Filter, AutoSection.Labels);
            OrderAspect(newCue.EditSymbol.Filter, AutoSection.DisplaySettings);

            if (Options.Options.HasPathLive)
            {
                OrderAspect(newCue.EditSymbol.Filter, AutoSection.PathLink);
            }

            InsertConfig(newCue);

            return newCue;
        }

        /// <summary>
        /// Tears the cue down and removes its handlers on the calling thread, then runs the
        /// remaining work (args.CheckComponent, holding this manager and the cue) on the thread
        /// pool.
        /// </summary>
        private void NavigateDatabase(Cue cue)
        {
            var args = new PluginEventArgs()
            {
                manager = this,
                cue = cue
            };
            args.cue.TearDown();
            args.cue.EditSymbol.Filter.FilterChanged -= ListDomain;
            args.cue.CueChanged -= UpdatePlugin;

            Task.Run(args.CheckComponent);
        }

        /// <summary>
        /// Tears down every existing cue, tolerating a null list on first use, and always ends with
        /// an empty list.
        /// </summary>
        private void ConnectCondition(bool updateSatellites)
        {
            if (_cues != null)
            {
                foreach (var cue in _cues)
                {
                    NavigateDatabase(cue);
                }
            }

            if (updateSatellites)
            {
                // Waits, passing 10 * 1000, for _cueDataChanged; a timeout is only logged and the
                // reset continues.
                if (!_cueDataChanged.PrintReference(10 * 1000))
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "ResetCueList: Failed to wait for Cues to be removed from Cues' parent project item!");
                }
            }

            _cues = new List<Cue>();
        }

        /// <summary>
        /// The whole reset runs under one write lock, so readers never see the empty list in
        /// between. It always leaves exactly one cue, with a new PerSceneFilter, selected at index
        /// 0.
        /// </summary>
        private void QuotePath(bool removeFilter)
        {
            using (_listOperationsLock.Write("NewCueList"))
            {
                ConnectCondition(removeFilter);
                var newCue = ConnectDeployment(new PerSceneFilter());

                AddToCueList(newCue);

                _currentCueIndex = 0;
                _currentLockLessCue = 0;
            }
        }

        /// <summary>
        /// Inserts a new cue after the current one and makes it current. The new cue starts from
        /// the current scene filter, the current state is stored into it, and renumbering and
        /// reordering follow. Nothing happens while ClearDialog reports busy.
        /// </summary>
        private void TestAction()
        {
            if (!ClearDialog())
            {
                ClearReference();
                var trackingSuspended = false;
                try
                {
                    var newCue = ConnectDeployment(CurrentCue.EditSymbol.Filter);

                    using (_listOperationsLock.Read("CreateNewCueAndInsert"))
                    {
                        // The number comes from the neighbours: inserting after index 2 of four
                        // cues passes the numbers of cues 2 and 3, while inserting after the last
                        // cue passes null as the next number.
                        var prevNum = _cues[_currentLockLessCue].CueNumber;
                        CueNumber nextNum = null;
                        if (_currentLockLessCue < _cues.Count - 1)
                        {
                            nextNum = _cues[_currentLockLessCue + 1].CueNumber;
                        }

                        newCue.CueNumber = new CueNumber(prevNum, nextNum);
                    }

                    // The cue id is taken before the insert, so JoinPane below works with the cue
                    // that was current before the new one.
                    _trackingSuspendedByNewCue = EnableContext();
                    _cueIdBeforeNewCue = CurrentCueId;

                    using (_listOperationsLock.Write("CreateNewCueAndInsert"))
                    {
                        InsertIntoCueList(_currentLockLessCue + 1, newCue);
                        // Both index fields move to the new cue's slot.
                        _currentCueIndex = ++_currentLockLessCue;
                        BatchBuildPartition(ItemsToUpdate.CueList, ItemsToUpdate.UndoFire, ItemsToUpdate.LockedStatus);
                    }

                    trackingSuspended = JoinPane("CueNavigatorNew", FilterSetMode.Store, new Assembly()
                    {
                        CueIdForScene = _cueIdBeforeNewCue,
                        FilterType = TemplateManager.Scene
                    });
                    // Fills the new cue's scene from the current state.
                    Singleton<MenuItemType>.Instance.CloseOutline(newCue.EditSymbol, null);

                    if (DeployTeltanex)
                    {
                        FreeProcess();
                    }

                    using (_listOperationsLock.Write("CreateNewCueAndInsert"))
                    {
                        OrderSymbol(true);
                    }
                }
                finally
                {
                    EditBuilder();
                    // CloneDevice is paired with a JoinPane call that reported suspended tracking.
                    if (trackingSuspended)
                    {
                        CloneDevice();
                    }
                    ViewSymbol();
                }
            }
        }

        /// <summary>
        /// Renumbers from the top: each cue's number is built from the already renumbered previous
        /// cue, and the first from none. Example: with three cues, cue 0 gets CueNumber(null,
        /// null), cue 1 is built from cue 0's new number and cue 2 from cue 1's.
        /// </summary>
        private void FreeProcess()
        {
            using (_listOperationsLock.Write("RenumberAll"))
            {
                for (int i = 0; i < _cues.Count; i++)
                {
                    _cues[i].CueNumber = new CueNumber(i > 0 ? _cues[i - 1].CueNumber : null, null);
                }
            }
            BatchBuildPartition(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueText);
        }

        /// <summary>
        /// Sorts cues by number. List.Sort is not stable, so cues with equal numbers may swap
        /// places. The index fields are not changed here.
        /// </summary>
        private void BuildDirectory()
        {
            using (_listOperationsLock.Write("ReorderAll"))
            {
                _cues.Sort((f1, f2) => f1.CueNumber.CompareTo(f2.CueNumber));
            }

            _cueDataChanged.HideTemplate = true;

            NeedToSave = true;

            BatchBuildPartition(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueText);
        }

        /// <summary>
        /// Decides whether a store must spread to other cues. When group edits are bypassed it
        /// returns false; in all-cues mode it returns the all-cues enable; otherwise the current
        /// cue must be in a group whose flag is on, and at least one cue must pass both
        /// DisableOutline and CloseComponent.
        /// </summary>
        private bool UncheckBuilder()
        {
            using (_listOperationsLock.Read("GroupEditEnabledForCurrentCue"))
            {
                if (SearchClient)
                {
                    return false;
                }

                if (this.SaveMenu)
                {
                    return BatchBuildOptions && !SearchClient;
                }

                //current cue is not in a group
                if (!this._cues[_currentCueIndex].GroupId.InGroup)
                {
                    return false;
                }

                //current cue's group enable is FALSE
                if (!SelectComponent[_cues[_currentCueIndex].GroupId.GroupId])
                {
                    return false;
                }

                return _cues.Where(DisableOutline)
                    .Any(CloseComponent);
            }

        }

        #region store changes to current cue

        /// <summary>
        /// Stores the current state into the current cue, and in group or all-cues editing also
        /// merges the changes into the other enabled cues. It runs under the list write lock, with
        /// OrderSymbol(false) after the finally, and does nothing while ClearDialog reports busy.
        /// </summary>
        private void SearchView()
        {
            if (!ClearDialog())
            {
                ClearReference();
                DisposeConnection();
                using (_listOperationsLock.Write("StoreChangesToCurrentCue"))
                {
                    bool trackingSuspended = false;
                    try
                    {
                        trackingSuspended = JoinPane("StoreChangesToCurrentCue", FilterSetMode.Store, new Assembly()
                        {
                            CueIdForScene = CurrentCueId,
                            FilterType = TemplateManager.Scene
                        });
                        // A simple store happens when no distribution applies, or in press mode
                        // when neither _currentCueEnables nor _autoIncrement is set.
                        if (!UncheckBuilder() || (_groupEditMode == GroupEditMode.PendingChangesFromPress && !_currentCueEnables && !_autoIncrement))
                        {
                            //simple store of current cue
                            Singleton<MenuItemType>.Instance.NavigateTeltanex(_cues[_currentCueIndex].EditSymbol, null);
                            _cueDataChanged.BatchBuildRegistry(CurrentCueId);
                        }
                        else
                        {
                            //here's where we need to store changes to all Cues that are enabled when Cue Navi's toggles are on...
                            _trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: Store to multiple Cues...");

                            //the snapshot of changes we're going to distribute to the other cues...
                            Singleton<MenuItemType>.Instance.DisconnectMenuItem();
                            Snapshot changesSnap = new Snapshot();
                            Singleton<MenuItemType>.Instance.CopyMethod(changesSnap, null);

                            //if we're using press edit changes, remove those from the changes we're about to distribute...
                            var prevSnap = _pendingChangesFromPress;
                            if (_groupEditMode == GroupEditMode.PendingChangesFromPress && prevSnap != null)
                            {
                                if (_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    _trace.TraceEvent(TraceEventType.Verbose, 0, "StoreChangesToCurrentCue: From Press Merge. Changes Snap:");
                                    changesSnap.ShowMementos("c   ");

                                    _trace.TraceEvent(TraceEventType.Verbose, 0, "StoreChangesToCurrentCue: And the changes from when we pressed edit:");
                                    prevSnap.ShowMementos("-   ");
                                }
                                // Leaves only the changes made since editing was enabled. Example:
                                // edits A made before the press and B after give a snapshot
                                // holding A and B; subtracting the press baseline A leaves B to
                                // spread. The empty string is passed only when verbose tracing is
                                // on, otherwise null.
                                changesSnap.Subtract(prevSnap, _trace.Switch.ShouldTrace(TraceEventType.Verbose)? "" : null);
                                if (_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    _trace.TraceEvent(TraceEventType.Verbose, 0, "StoreChangesToCurrentCue: Gives us the resulting changes:");
                                    changesSnap.ShowMementos("=   ");
                                }
                            }

                            //think this is where we will distribute the changesSnap...
                            if(!SearchClient)
                            {
                                // Holds the current cue's group id for the CheckComponent filter
                                // used in the same-group branch.
                                CueManager.ViewFactory newState = new CueManager.ViewFactory { addEditSettings =_cues[_currentCueIndex].GroupId };
                                if (SaveMenu && BatchBuildOptions)
                                {
                                    // One combiner per pass: its secondary filter is switched for
                                    // each target cue, and ForgetFilters releases the filters
                                    // after the loop.
                                    FilterCombiner combiner = new FilterCombiner(floatingSkew);
                                    foreach (Cue cue in _cues.Where(CloneVector))
                                    {
                                        _trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: Merge cue in ALL group (#{0} \"{1}\" ID:{2})",
                                            cue.CueNumber, cue.Name, cue.UniqueId);

                                        combiner.SetSecondaryFilter(cue.EditSymbol.Filter);
                                        Singleton<MenuItemType>.Instance.ListEmulator(cue.EditSymbol, changesSnap, combiner, ResolveEmulator);
                                        _cueDataChanged.BatchBuildRegistry(cue.UniqueId);
                                    }
                                    combiner.ForgetFilters();
                                }
                                else if (_cues[_currentCueIndex].GroupId.InGroup && SelectComponent[_cues[_currentCueIndex].GroupId.GroupId])
                                {
                                    _trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: Current Cue in group and group enabled... check others...");
                                    FilterCombiner combiner = new FilterCombiner(floatingSkew);
                                    foreach (Cue cue in _cues.Where(newState.CheckComponent)
                                        .Where(SaveNetwork))
                                    {
                                        _trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: Merge cue in same group (#{0} \"{1}\" ID:{2})",
                                            cue.CueNumber, cue.Name, cue.UniqueId);

                                        combiner.SetSecondaryFilter(cue.EditSymbol.Filter);
                                        Singleton<MenuItemType>.Instance.ListEmulator(cue.EditSymbol, changesSnap, combiner, ResolveEmulator);
                                        _cueDataChanged.BatchBuildRegistry(cue.UniqueId);
                                    }
                                    combiner.ForgetFilters();
                                }
                            }

                            _trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: Finally merge current cue (#{0} \"{1}\" ID:{2})",
                                    _cues[_currentCueIndex].CueNumber, _cues[_currentCueIndex].Name, _cues[_currentCueIndex].UniqueId);

                            // The current cue gets the spread changes last. With _autoIncrement,
                            // the press baseline is applied to it as well and then dropped, so
                            // only the current cue also keeps the changes made before the press.
                            Singleton<MenuItemType>.Instance.BatchBuildMethod(_cues[_currentCueIndex].EditSymbol, null, changesSnap);
                            if (_autoIncrement && _pendingChangesFromPress != null)
                            {
                                _trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: And auto store all changes prior to Press Merge");
                                Singleton<MenuItemType>.Instance.BatchBuildMethod(_cues[_currentCueIndex].EditSymbol, null, _pendingChangesFromPress);
                                _pendingChangesFromPress = null;
                            }

                            _cueDataChanged.BatchBuildRegistry(CurrentCueId);
                        }

                    }
                    finally
                    {
                        EditBuilder();
                        if (trackingSuspended)
                        {
                            CloneDevice();
                        }
                        ViewSymbol();
                    }

                    OrderSymbol(false);
                }
            }
        }

        /// <summary>
        /// Captures the whole project state into a new snapshot through BatchBuildDockingPane with
        /// lineEnabled, without taking the list lock, and logs the time taken.
        /// </summary>
        public Snapshot StoreProjectSnapshot()
        {
            long startTick = Environment.TickCount;
            _trace.TraceEvent(TraceEventType.Information, 0, "Storing project snapshot...");

            var lockLessUtilVerification = new Snapshot();
            Singleton<MenuItemType>.Instance.BatchBuildDockingPane(lockLessUtilVerification, lineEnabled);

            if (_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                _trace.TraceEvent(TraceEventType.Verbose, 0, "Store project snapshot stores:");
                lockLessUtilVerification.ShowMementos("");


            }

            _trace.TraceEvent(TraceEventType.Information, 0, "Store project snap took {0}ms", Environment.TickCount - startTick);
            return lockLessUtilVerification;
        }

        /// <summary>
        /// Recalls a whole project snapshot as an instant fire at below-normal priority, holding
        /// the list write lock. It blocks until the engine reports it is no longer busy.
        /// </summary>
        private void AttachProject(Snapshot snapshot)
        {
            ClearReference();
            DisposeConnection();
            using (_listOperationsLock.Write("RecallProjectSnapshot"))
            {
                bool trackingSuspended = false;
                try
                {
                    trackingSuspended = JoinPane("RecallProjectSnapshot", FilterSetMode.Recall, new Assembly()
                    {
                        FilterType = TemplateManager.GlobalCrossfade
                    });
                    // ServerOptions is an alias of CueFireStats, so this creates fresh fire
                    // statistics starting now.
                    CueFireStats = new ServerOptions { FireBegin = Environment.TickCount };
                    Singleton<MenuItemType>.Instance.BuildActivator(snapshot, null, FireMode.InstantFire, CueFireStats, null, null, null, null, ThreadPriority.BelowNormal);

                    // Polls the engine's own busy test, not this class's ClearDialog, sleeping 1
                    // ms per pass; there is no timeout, so the lock stays held until it finishes.
                    while (Singleton<MenuItemType>.Instance.ClearDialog())
                    {
                        Thread.Sleep(1);
                    }

                    if (_fireStatsTrace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        CueFireStats.ShowStats();
                    }
                }
                catch (Exception ex)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Problem recalling Project Snapshot {0}", ex);
                    // The error is logged and rethrown; the finally still runs EditBuilder and
                    // CloneDevice.
                    throw;
                }
                finally
                {
                    EditBuilder();
                    if (trackingSuspended)
                    {
                        CloneDevice();
                    }
                }
            }
        }

        #endregion

        #region snapshot fire

        /// <summary>
        /// Fires the cue at index and records a timestamp in CueFireStats at each stage, so
        /// CueFireStats must be set before the call. Output actions run before the recall. When
        /// simple is false the cue is rolled up from startIndex, and the rolled-up snapshot is
        /// fired with the cue's scene as the second argument; otherwise the cue's scene is fired
        /// alone.
        /// </summary>
        private void ResolveNetwork(
            int index,
            int startIndex,
            FireMode mode,
            bool simple,
            string changesString,
            Snapshot overrideSnapshot = null,
            ThreadPriority prio = ThreadPriority.Normal)
        {
            CueFireStats.InitiateFireGetsFire = Environment.TickCount;
            _snapshotFireTrace.TraceEvent(TraceEventType.Information, 0,
                string.Format("Snapshot fire: \"{0}\" Idx:{1} Start Idx:{2} Simple:{3} Recall Mode:{4} ID:{5} Scene Name:\"{6}\"",
                    changesString, index, startIndex, simple, TestXmlFile, _cues[index].CueNumber, _cues[index].EditSymbol.Name));

            _cues[index].RunOutputActions(_floatingExpression,
                                          CueOutputActionFirePoint.BeforeSceneRecall);
            CueFireStats.RollUpStarts = Environment.TickCount;
            Snapshot rolledUp = null;
            if (!simple)
            {
                //do the rolling up if we're not simple
                _trace.TraceEvent(TraceEventType.Information, 0, "InitateSnapshotFire: Rolling up...");

                RebuildQueue(index);

                rolledUp = _cues[index].RolledUpSnapshot;
                CheckActivity(index, startIndex);
            }
            CueFireStats.RollUpEnds = Environment.TickCount;

            // A failed roll-up falls back to a simple fire instead of aborting.
            if (!simple && rolledUp == null)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "InitateSnapshotFire: Rolling up has failed for Cue Index {0}", index);
                simple = true;
            }

            CueFireStats.BeforeCheckFilter = Environment.TickCount;
            // Simple fires use the global crossfade template and rolled-up fires the recall
            // template. Unlike the other JoinPane calls, the result is ignored here, so
            // CloneDevice is not called.
            JoinPane("InitiateFire", FilterSetMode.Recall, new Assembly()
            {
                CueIdForScene = _cues[index].UniqueId,
                FilterType = simple ? TemplateManager.GlobalCrossfade : TemplateManager.Recall
            });
            CueFireStats.AfterCheckFilter = Environment.TickCount;

            CueFireStats.InitiateFireCallsSnapFire = Environment.TickCount;

            // _inFire is cleared before the engine fire is started.
            _inFire = false;
            if (simple)
            {
                Singleton<MenuItemType>.Instance.BuildActivator(_cues[index].EditSymbol, null, mode, CueFireStats, DeployPartition, _cues[index].EditSymbol.CrossfadeFilter,
                    _recallPan, overrideSnapshot, prio);
            }
            else
            {
                Singleton<MenuItemType>.Instance.BuildActivator(_cues[index].RolledUpSnapshot, _cues[index].EditSymbol, mode, CueFireStats, DeployPartition, _cues[index].EditSymbol.CrossfadeFilter,
                    _recallPan, overrideSnapshot, prio);
            }
        }
        #endregion
    }
}
