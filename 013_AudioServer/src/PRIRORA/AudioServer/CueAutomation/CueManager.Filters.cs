/*
 * Keeps track of which store and recall filters the cue manager has applied to the engine, and
 * applies new ones when needed. The applied store value is held in nodeAvailable and the recall
 * value in parentTimer, both under the nextValues lock. OpenActivator picks a filter object by
 * FilterType and applies it through DisconnectDialog. JoinPane stops the background optimiser,
 * takes the nextSession interlock and reapplies only on a mismatch, and CloneDevice releases it.
 * The filter change handlers reset stale values to a Cue-type assembly and set namesPosition, so
 * an apply that is still running is marked invalid. ClearServer is the optimiser thread:
 * childUserData wakes it, and it pre-applies best-guess filters while nothing else holds the
 * interlock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.EventManagement;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        #region RECALL SNAPSHOT FOR OLD PROJECT LOAD

        /// <summary>
        /// Recalls a snapshot for one cue while a project loads. It stops the optimiser, holds a
        /// write transaction on childFilter and applies the Global recall filter. It rolls the cue
        /// up with its filter briefly set to recall what it stores, then puts back the saved
        /// filter, fires, and waits for the engine.
        /// </summary>
        private void UncheckStub(int cueIndex, Snapshot snapshot)
        {
            DisposeConnection();

            using (childFilter.Write("RecallSnapshotForOldProjectLoad"))
            {
                // Stays false unless JoinPane takes the interlock, so the finally block only
                // releases an interlock this call owns. If JoinPane throws, or another requester
                // already holds it, nothing is released here.
                bool filterInUse = false;

                try
                {
                    // A Global-type assembly makes OpenActivator apply colorLength, which has
                    // recall switched off for ProcessingOrder and Inserts, in Recall mode only.
                    filterInUse = JoinPane("RecallProjectSnapshot", FilterSetMode.Recall, new Assembly { FilterType = TemplateManager.Global });

                    // The clone keeps the cue's own settings so they can be written back once the
                    // roll-up is done, because the next line overwrites them.
                    PerSceneFilter savedFilter = (PerSceneFilter)nextPropStore[cueIndex].EditSymbol.Filter.Clone();
                    nextPropStore[cueIndex].EditSymbol.Filter.SetRecallToMatchStore(); // This allows Snapshot soloing which in turns allows roll-up

                    RebuildQueue(cueIndex);

                    // RebuildQueue is expected to leave the rolled-up snapshot on the cue at this
                    // index. A null is only traced here and is not thrown, so the fire below still
                    // runs.
                    var rolledUp = nextPropStore[cueIndex].RolledUpSnapshot;

                    if (rolledUp == null)
                    {
                        firstOptions.TraceEvent(TraceEventType.Error, 0, "RecallSnapshotForOldProjectLoad: Rolling up failed!");
                    }

                    // Writes the cloned settings back through their event args, so the cue's
                    // filter ends up as it was before the roll-up.
                    nextPropStore[cueIndex].EditSymbol.Filter.ConfigureFromSceneFilterValueEventArgs(savedFilter.GetSceneFilterValueEventArgs(false, false));

                    // A fresh stats object for this fire. FireBegin is in Environment.TickCount
                    // milliseconds, the same clock JoinPane uses for its before and after apply
                    // times.
                    CueFireStats = new CueFireStats
                    {
                        FireBegin = Environment.TickCount,
                    };

                    // Fires at once, using colorLength as the filter and the caller's snapshot, on
                    // a thread of below-normal priority.
                    Singleton<global::AudioServer.MenuItemType>.Instance.BuildActivator(rolledUp, nextPropStore[cueIndex].EditSymbol, FireMode.InstantFire, CueFireStats, null, null, colorLength, snapshot, ThreadPriority.BelowNormal);

                    // Polls every millisecond and leaves only when ClearDialog returns false.
                    // Until then the write transaction and the interlock both stay held.
                    while (Singleton<global::AudioServer.MenuItemType>.Instance.ClearDialog())
                    {
                        Thread.Sleep(1);
                    }
                }
                catch (Exception ex)
                {
                    firstOptions.TraceEvent(TraceEventType.Error, 0, $"RecallSnapshotForOldProjectLoad: Problem recalling Snapshot on project load {ex}");
                    // The rethrow keeps the original stack, and the finally block still releases
                    // the interlock.
                    throw;
                }
                finally
                {
                    if (filterInUse)
                    {
                        CloneDevice();
                    }
                }
            }
        }
        #endregion

        #region PARTIAL SNAPSHOTS

        /// <summary>
        /// Takes a partial snapshot of the given sections at the given regularity, then runs a
        /// Downgrade pass for the current minor version. That version is returned through
        /// automationVersion so the caller can later hand it to UpgradeVersionedPartialSnapshot.
        /// </summary>
        public Snapshot TakeNewDowngradedVersionedPartialSnapshot(out int automationVersion, AssignerRegularity regularity, int? regular, params AutoSection[] sections)
        {
            automationVersion = CurrentIProjectItemMinorVersion;

            Snapshot snapshot = Singleton<global::AudioServer.MenuItemType>.Instance.SaveVector(regularity, regular, sections);

            snapshot.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade, CurrentIProjectItemMinorVersion, new List<UpgradeDowngradeMetadata> { new PartialSnapshotUpgradeDowngradeMetadata(sections) });

            return snapshot;
        }

        /// <summary>
        /// Runs the Upgrade pass from the version recorded when the snapshot was taken. The
        /// sections are wrapped in the same PartialSnapshotUpgradeDowngradeMetadata used when
        /// taking it.
        /// </summary>
        public void UpgradeVersionedPartialSnapshot(int automationVersion, Snapshot snap, params AutoSection[] sections)
        {
            snap.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, automationVersion, new List<UpgradeDowngradeMetadata> { new PartialSnapshotUpgradeDowngradeMetadata(sections) });
        }

        public void FirePartialSnapshot(Snapshot snap)
        {
            // Apply the caller's snapshot without adjusting any filters or doing any logging.
            Singleton<global::AudioServer.MenuItemType>.Instance.FreeDevice(snap);
            // ViewSymbol comes after the apply here, as it does in each filter change handler in
            // this file.
            ViewSymbol();
        }

        #endregion

        #region FILTERS

        /// <summary>
        /// Builds the filter graph. addressHandle is the global per-scene filter. nextColor is
        /// either addressHandle itself or a combiner of it with the protect filter nameList.
        /// childAddress, idSet and variableList each use nextColor as primary, and OpenActivator
        /// fills in the secondary of idSet and variableList before applying. The hidden
        /// GlobalFilters lineEnabled, colorLength and parentSession are built last.
        /// </summary>
        private void DisposeTextFile()
        {
            addressHandle = new PerSceneFilter();
            // Display changes lead to a batched rebuild with a delay value (BuildVector). Filter
            // changes lead to an immediate rebuild and mark the project as needing a save
            // (DetachDisk).
            addressHandle.DisplayChanged += BuildVector;
            addressHandle.FilterChanged += DetachDisk;

            // Hide sections unaffected by cues
            CleanEmulator();

            // Every setting starts cleared to false. This is the filter the SceneCrossfade case of
            // OpenActivator applies.
            childVersion = new PerSceneFilter();
            childVersion.ClearAllToFalse();

            // With the protect option, a change to either the global or the protect filter reaches
            // ExtractBitmap through the combiner. Without it, addressHandle fires both DetachDisk
            // and ExtractBitmap on each FilterChanged.
            if (Options.Options.HasAutomationProtectFilter)
            {
                nameList = new global::AudioServer.ContextLoader();
                nextColor = new FilterCombiner(addressHandle, null);
                ((FilterCombiner)nextColor).SetSecondaryFilter(nameList);
                nextColor.FilterChanged += ExtractBitmap;
            }
            else
            {
                nextColor = addressHandle;
                nextColor.FilterChanged += ExtractBitmap;
            }

            // Its secondary stays null in this file. The Scene case for the current cue applies it
            // as it is, and its changes go to ConnectFile.
            childAddress = new FilterCombiner(nextColor, null);
            childAddress.FilterChanged += ConnectFile;

            // Its secondary is set to another cue's filter in the Scene case of OpenActivator, and
            // its changes go to ToggleDialog.
            idSet = new FilterCombiner(nextColor, null);
            idSet.FilterChanged += ToggleDialog;

            // Its secondary is set to the rolled-up filter in the Recall case of OpenActivator,
            // and its changes go to OrderAssembly.
            variableList = new FilterCombiner(nextColor, null);
            variableList.FilterChanged += OrderAssembly;

            lineEnabled = new GlobalFilter(null);

            // Recall is switched off for ProcessingOrder and Inserts, so neither project-load
            // recall nor the Global case restores those sections.
            colorLength = new GlobalFilter(null);
            colorLength.SetSectionRecall(AutoSection.ProcessingOrder, false);
            colorLength.SetSectionRecall(AutoSection.Inserts, false);

            // Has the same two sections switched off, but for store rather than recall.
            parentSession = new GlobalFilter(null);
            parentSession.SetSectionStore(AutoSection.ProcessingOrder, false);
            parentSession.SetSectionStore(AutoSection.Inserts, false);
        }

        /// <summary>
        /// Switches off store and recall on the global filter for sections and regularities that
        /// cues don't drive. ProcessingOrder, Inserts, BusSettings and VcaGrouping are also hidden
        /// from the user, while Labels and Layers stay visible. Each option-gated regularity, and
        /// PathLive, is touched only when its option is present.
        /// </summary>
        private void CleanEmulator()
        {
            addressHandle.HideSectionFromUser(AutoSection.ProcessingOrder);
            addressHandle.SetSectionStore(AutoSection.ProcessingOrder, false);
            addressHandle.SetSectionRecall(AutoSection.ProcessingOrder, false);

            addressHandle.HideSectionFromUser(AutoSection.Inserts);
            addressHandle.SetSectionStore(AutoSection.Inserts, false);
            addressHandle.SetSectionRecall(AutoSection.Inserts, false);

            addressHandle.HideSectionFromUser(AutoSection.BusSettings);
            addressHandle.SetSectionStore(AutoSection.BusSettings, false);
            addressHandle.SetSectionRecall(AutoSection.BusSettings, false);

            addressHandle.SetSectionStore(AutoSection.Labels, false);
            addressHandle.SetSectionRecall(AutoSection.Labels, false);

            addressHandle.SetSectionStore(AutoSection.Layers, false);
            addressHandle.SetSectionRecall(AutoSection.Layers, false);

            addressHandle.SetSectionRecall(AutoSection.VcaGrouping, false);

            addressHandle.HideSectionFromUser(AutoSection.VcaGrouping);
            addressHandle.SetSectionStore(AutoSection.VcaGrouping, false);
            addressHandle.SetSectionRecall(AutoSection.VcaGrouping, false);

            if (Options.Options.HasTonePaths)
            {
                addressHandle.SetRegularityStore(AssignerRegularity.PerToneBus, false);
                addressHandle.SetRegularityRecall(AssignerRegularity.PerToneBus, false);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                addressHandle.SetRegularityStore(AssignerRegularity.PerTalkbackChan, false);
                addressHandle.SetRegularityRecall(AssignerRegularity.PerTalkbackChan, false);
            }

            if (Options.Options.HasIdentPaths)
            {
                addressHandle.SetRegularityStore(AssignerRegularity.PerIdentBus, false);
                addressHandle.SetRegularityRecall(AssignerRegularity.PerIdentBus, false);
            }

            if (Options.Options.HasPathLive)
            {
                addressHandle.HideSectionFromUser(AutoSection.PathLive);
                addressHandle.SetSectionStore(AutoSection.PathLive, false);
                addressHandle.SetSectionRecall(AutoSection.PathLive, false);
            }
        }

        /// <summary>
        /// Runs when the global filter's settings change. It rebuilds the GlobalFilter and
        /// SelectedSceneCrossfadeFilter items with default arguments and marks the project as
        /// needing a save.
        /// </summary>
        private void DetachDisk()
        {
            BatchBuildPartition(new[] { ItemsToUpdate.GlobalFilter, ItemsToUpdate.SelectedSceneCrossfadeFilter });
            NeedToSave = true;
            ViewSymbol();
        }

        /// <summary>
        /// Runs when only the display of the global filter changes. It rebuilds three items with a
        /// 50 delay argument and, unlike DetachDisk, does not set NeedToSave.
        /// </summary>
        private void BuildVector()
        {
            BatchBuildPartition(new HashSet<ItemsToUpdate>{
                ItemsToUpdate.GlobalFilter,
                ItemsToUpdate.GlobalCrossfadeFilter,
                ItemsToUpdate.SelectedSceneCrossfadeFilter
            }, false, 50);
            ViewSymbol();
        }

        /// <summary>
        /// A change to the current cue's combiner makes any applied Scene filter for the current
        /// cue out of date. Such a store or recall value is reset to Cue, so the next
        /// DisconnectImage check fails and the filter is applied again.
        /// </summary>
        private void ConnectFile()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, $"FlagCurrentCueFilterCombinerHasChanged: Store {nodeAvailable.FilterType} Recall {parentTimer.FilterType}");

            // CRITICAL: Block window of time where we are receiving broadcasts from the other thread.

            int currentCueId = CurrentCueId;

            // namesPosition is set here, under the same lock OpenActivator uses, so an apply
            // already under way is marked invalid when it finishes.
            lock (nextValues)
            {
                namesPosition = true;

                if ((nodeAvailable.FilterType == TemplateManager.Scene) && nodeAvailable.CueIdForScene.HasValue && (nodeAvailable.CueIdForScene.Value == currentCueId))
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "FlagCurrentCueFilterCombinerHasChanged: Clears store filter");
                    nodeAvailable = new Assembly { FilterType = TemplateManager.Cue };
                }

                if ((parentTimer.FilterType == TemplateManager.Scene) && parentTimer.CueIdForScene.HasValue && (parentTimer.CueIdForScene.Value == currentCueId))
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "FlagCurrentCueFilterCombinerHasChanged: Clears recall filter");
                    parentTimer = new Assembly { FilterType = TemplateManager.Cue };
                }
            }

            NeedToSave = true;
            ViewSymbol();
        }

        /// <summary>
        /// Does the same as ConnectFile, but for idSet, which holds another cue's filter. It
        /// compares against sessionHandle for store and firstWindow for recall, the ids
        /// OpenActivator recorded. For example, a store applied for cue 17 through idSet records
        /// 17, so a later idSet change resets the store value to Cue.
        /// </summary>
        private void ToggleDialog()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, $"FlagApplyingFilterCombinerHasChanged: Store {nodeAvailable.FilterType} Recall {parentTimer.FilterType}");

            lock (nextValues)
            {
                namesPosition = true;

                if ((nodeAvailable.FilterType == TemplateManager.Scene) && nodeAvailable.CueIdForScene.HasValue && (nodeAvailable.CueIdForScene.Value == sessionHandle))
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "FlagApplyingFilterCombinerHasChanged: Clears store filter.");
                    nodeAvailable = new Assembly { FilterType = TemplateManager.Cue };
                }

                if ((parentTimer.FilterType == TemplateManager.Scene) && parentTimer.CueIdForScene.HasValue && (parentTimer.CueIdForScene.Value == firstWindow))
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "FlagApplyingFilterCombinerHasChanged: Clears recall filter.");
                    parentTimer = new Assembly { FilterType = TemplateManager.Cue };
                }
            }

            NeedToSave = true;
            ViewSymbol();
        }

        /// <summary>
        /// A change to the global or protect filter invalidates only Store-type values, the protect
        /// case that is applied through nextColor. The project is not marked as needing a save
        /// here.
        /// </summary>
        private void ExtractBitmap()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, $"FlagGlobalAndProtectFilterHasChanged: Store {nodeAvailable.FilterType} Recall {parentTimer.FilterType}");

            lock (nextValues)
            {
                namesPosition = true;

                if (nodeAvailable.FilterType == TemplateManager.Store)
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "FlagGlobalAndProtectFilterHasChanged: Clears store filter.");
                    nodeAvailable = new Assembly { FilterType = TemplateManager.Cue };
                }

                if (parentTimer.FilterType == TemplateManager.Store)
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "FlagGlobalAndProtectFilterHasChanged: Clears recall filter.");
                    parentTimer = new Assembly { FilterType = TemplateManager.Cue };
                }
            }

            ViewSymbol();
        }

        /// <summary>
        /// A change to variableList invalidates only Recall-type values, the rolled-up cue filter
        /// case.
        /// </summary>
        private void OrderAssembly()
        {
            lock (nextValues)
            {
                namesPosition = true;

                if (nodeAvailable.FilterType == TemplateManager.Recall)
                {
                    nodeAvailable = new Assembly { FilterType = TemplateManager.Cue };
                }

                if (parentTimer.FilterType == TemplateManager.Recall)
                {
                    parentTimer = new Assembly { FilterType = TemplateManager.Cue };
                }
            }

            ViewSymbol();
        }

        /// <summary>
        /// Returns true when the applied values already match required for the sides that mode asks
        /// about. A side not asked about counts as a match. For example, Store mode with a matching
        /// store and a different recall returns true.
        /// </summary>
        private bool DisconnectImage(FilterSetMode mode, Assembly required)
        {
            bool storeMatches = true;
            bool recallMatches = true;

            lock (nextValues)
            {
                if (mode == FilterSetMode.Both || mode == FilterSetMode.Store)
                {
                    storeMatches = nodeAvailable.CheckComponent(required);
                }

                if (mode == FilterSetMode.Both || mode == FilterSetMode.Recall)
                {
                    recallMatches = parentTimer.CheckComponent(required);
                }
            }

            return storeMatches && recallMatches;
        }

        /// <summary>
        /// Picks the filter object from required.FilterType and applies it through
        /// DisconnectDialog. Afterwards it records required as the applied store or recall value,
        /// but only if the apply succeeded and no change handler set namesPosition in the meantime;
        /// otherwise it records Cue. The result is false on any unknown type, missing cue id or
        /// mismatch.
        /// </summary>
        private bool OpenActivator(string requester, FilterSetMode mode, Assembly required)
        {
            bool applied = false;

            if (cancelDisposed.Switch.ShouldTrace(TraceEventType.Information))
            {
                cancelDisposed.TraceEvent(TraceEventType.Information, 0, "ReapplyFilter: for {0} store is {1} recall is {2} setmode {3} required {4}"
                    , requester, nodeAvailable, parentTimer, mode, required);
            }

            // We clear this out at the start, so that a filter change arriving while we set the filter marks the result as invalid.

            lock (nextValues)
            {
                namesPosition = false;
            }

            // The type-to-filter mapping is: Store to nextColor, GlobalCrossfade to lineEnabled,
            // Global to colorLength, SceneCrossfade to childVersion, Recall to variableList, and
            // Scene to childAddress or idSet.
            if (required.FilterType == TemplateManager.Store)
            {
                // The Protect filter case. Uses the combiner.

                applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(nextColor, mode);
            }
            else if (required.FilterType == TemplateManager.GlobalCrossfade)
            {
                // The Ops hidden filter case.

                applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(lineEnabled, mode);
            }
            else if (required.FilterType == TemplateManager.Global)
            {
                // The Globals hidden filter case.

                applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(colorLength, mode);
            }
            else if (required.FilterType == TemplateManager.SceneCrossfade)
            {
                // The Snapshot filter case.

                applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(childVersion, mode);
            }
            else if (required.FilterType == TemplateManager.Recall)
            {
                // The Cue filter case.

                if (mode == FilterSetMode.Both || mode == FilterSetMode.Store)
                {
                    // This only traces. The apply still goes ahead for the mode that was passed
                    // in.
                    managerList.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: Should not set filter {required.FilterType} for {mode} as it's only valid for Recall.");
                }

                if (required.CueIdForScene.HasValue)
                {
                    PerSceneFilter rolledFilter;
                    int rolledCueId;

                    // The rolled-up filter and its cue id are read together under urlPosition, so
                    // they form a matching pair.
                    lock (urlPosition)
                    {
                        rolledFilter = pathCollection;
                        rolledCueId = activeAddress;
                    }

                    // The rolled-up filter is applied only when it belongs to the requested cue.
                    // For example, a request for cue 12 while the roll-up is for cue 9 traces an
                    // error, leaves applied false, and resets the requested sides to Cue.
                    if (required.CueIdForScene.Value == rolledCueId)
                    {
                        if (rolledFilter != null)
                        {
                            variableList.SetSecondaryFilter(rolledFilter);
                            if (managerList.Switch.ShouldTrace(TraceEventType.Information))
                            {
                                CheckMenu("..Apply rolled Filter:", rolledFilter);
                                CheckMenu("..Through combiner:", variableList);
                            }

                            applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(variableList, mode);
                        }
                        else
                        {
                            managerList.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: cannot apply {required} as there is no rolled up filter");
                        }
                    }
                    else
                    {
                        cancelDisposed.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: cannot apply {required} as have wrong ID for filter");
                    }
                }
                else
                {
                    cancelDisposed.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: cannot apply {required} as there is no cue ID specified");
                }
            }
            else if (required.FilterType == TemplateManager.Scene)
            {
                // The Scene filter case.

                if (!outputCache)
                {
                    if (required.CueIdForScene.HasValue)
                    {
                        if (required.CueIdForScene.Value == CurrentCueId)
                        {
                            applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(childAddress, mode);
                            // childAddress changes are handled by ConnectFile through
                            // CurrentCueId, so the ids that ToggleDialog compares for the sides
                            // that were set are cleared to 0.
                            if (mode == FilterSetMode.Both || mode == FilterSetMode.Store)
                            {
                                sessionHandle = 0;
                            }
                            if (mode == FilterSetMode.Both || mode == FilterSetMode.Recall)
                            {
                                firstWindow = 0;
                            }
                        }
                        else
                        {
                            // A cue that is not current is looked up by its unique id. Its own
                            // filter becomes the secondary of idSet, and its id is recorded before
                            // the apply so ToggleDialog can invalidate the result.
                            Cue cue = FindCueByUniqueId(required.CueIdForScene.Value);

                            if (cue != null)
                            {
                                idSet.SetSecondaryFilter(cue.EditSymbol.Filter);
                                if (mode == FilterSetMode.Both || mode == FilterSetMode.Store)
                                {
                                    sessionHandle = cue.UniqueId;
                                }
                                if (mode == FilterSetMode.Both || mode == FilterSetMode.Recall)
                                {
                                    firstWindow = cue.UniqueId;
                                }
                                applied = Singleton<global::AudioServer.MenuItemType>.Instance.DisconnectDialog(idSet, mode);
                            }
                            else
                            {
                                cancelDisposed.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: cannot apply {required} as cannot find index for this Cue");
                            }
                        }
                    }
                    else
                    {
                        cancelDisposed.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: cannot apply {required} as there is no cue ID specified");
                    }
                }
            }
            else
            {
                cancelDisposed.TraceEvent(TraceEventType.Error, 0, $"ReapplyFilter: does not know what to do for filter type {required.FilterType}");
            }

            lock (nextValues)
            {
                // If a filter change arrived while the filter was being set, the result is no longer valid.

                if (namesPosition)
                {
                    managerList.TraceEvent(TraceEventType.Information, 0, "ReapplyFilter: Invalidate during set.");
                    // Forcing false here means the value below becomes Cue and ViewSymbol is
                    // skipped, so the next check applies the filter again.
                    applied = false;
                }

                if (mode == FilterSetMode.Both || mode == FilterSetMode.Store)
                {
                    // Cue is the value written whenever nothing valid is known to be applied.
                    nodeAvailable = applied ? required : new Assembly { FilterType = TemplateManager.Cue };
                }

                if (mode == FilterSetMode.Both || mode == FilterSetMode.Recall)
                {
                    parentTimer = applied ? required : new Assembly { FilterType = TemplateManager.Cue };
                }
            }

            // Because we allow these to be changed externally and that might be the only change, must trigger in that case
            if (applied)
            {
                ViewSymbol();
            }

            cancelDisposed.TraceEvent(TraceEventType.Information, 0, $"Reapplied store is {nodeAvailable} recall is {parentTimer}");

            return applied;
        }

        /// <summary>
        /// Stops the optimiser thread if a pass is running. Under the lock it sets outputCache and
        /// calls RegisterMenu, then polls rootCategory every 10 ms for up to 4000 ms. Meanwhile
        /// rootSession runs at AboveNormal priority, and the old priority is put back in finally.
        /// It returns false only on a timeout, and true when there is no thread or no pass running.
        /// </summary>
        private bool DisposeConnection()
        {
            if (rootSession == null)
            {
                return true;
            }

            bool stopped = true;
            bool waiting = false;
            ThreadPriority? previousPriority = null;

            try
            {
                previousPriority = rootSession.Priority;
                rootSession.Priority = ThreadPriority.AboveNormal;

                // Setting outputCache and checking rootCategory under one lock means a stop
                // request is made only for a pass that has already started. ClearServer clears
                // outputCache at the start of each pass.
                lock (nextValues)
                {
                    if (rootCategory)
                    {
                        outputCache = true;
                        Singleton<global::AudioServer.MenuItemType>.Instance.RegisterMenu();
                        waiting = true;
                    }
                }

                if (waiting)
                {
                    int start = Environment.TickCount;
                    bool timedOut = false;

                    while (rootCategory && !timedOut)
                    {
                        Thread.Sleep(10);
                        // The elapsed time is taken as a difference, so it stays right when the
                        // counter wraps (about every 24.9 days).
                        timedOut = unchecked(Environment.TickCount - start) > 4000;
                    }

                    if (timedOut)
                    {
                        cancelDisposed.TraceEvent(TraceEventType.Error, 0, "StopOptimiser: timed out waiting for optimising to finish.");
                        stopped = false;
                    }

                    if (cancelDisposed.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        cancelDisposed.TraceEvent(TraceEventType.Information, 0, $"WAITED {Environment.TickCount - start} for the optimiser to stop.");
                    }
                }
            }
            finally
            {
                if (previousPriority.HasValue)
                {
                    rootSession.Priority = previousPriority.Value;
                }
            }

            return stopped;
        }

        /// <summary>
        /// Stops the optimiser, then takes the nextSession interlock if it is free and records the
        /// requester's name. While holding it, the filter is reapplied only when DisconnectImage
        /// reports a mismatch. It returns whether the interlock was taken, not whether the filter
        /// was applied, so a caller that gets true must call CloneDevice later.
        /// </summary>
        private bool JoinPane(string requester, FilterSetMode mode, Assembly required)
        {
            // A timeout is only traced. The interlock attempt goes ahead anyway.
            if (!DisposeConnection())
            {
                cancelDisposed.TraceEvent(TraceEventType.Error, 0, "CheckReapplyAndUseFilter: failed to stop the optimiser.");
            }

            bool acquired = false;

            lock (nextValues)
            {
                if (!nextSession)
                {
                    acquired = true;
                    nextSession = true;
                    timerCollection = requester;
                }
            }

            if (acquired)
            {
                if (CueFireStats != null)
                {
                    CueFireStats.BeforeApplyFilter = Environment.TickCount;
                }

                // Short-circuit: OpenActivator runs only when the current state does not already
                // match. A failed apply is traced, but the interlock is still held and true is
                // returned.
                if (!DisconnectImage(mode, required) && !OpenActivator(requester, mode, required))
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "CheckReapplyAndUseFilter: reapply filter failed.");
                }

                if (CueFireStats != null)
                {
                    CueFireStats.AfterApplyFilter = Environment.TickCount;
                }
            }
            else
            {
                cancelDisposed.TraceEvent(TraceEventType.Error, 0, "CheckReapplyAndUseFilter: {0} failed as filter is already in use by {1}", requester, timerCollection);
            }

            return acquired;
        }

        /// <summary>
        /// Releases the interlock taken by JoinPane or by the optimiser pass, and clears the name
        /// of the requester that held it.
        /// </summary>
        private void CloneDevice()
        {
            // Release the interlock
            lock (nextValues)
            {
                nextSession = false;
                timerCollection = null;
            }
        }

        /// <summary>
        /// The store target the optimiser aims for: a Scene filter for the current cue.
        /// </summary>
        private Assembly ViewOptions()
        {
            return new Assembly { FilterType = TemplateManager.Scene, CueIdForScene = CurrentCueId };
        }

        /// <summary>
        /// Guesses the recall filter: the filter a simple fire applies when LoadQueue allows one,
        /// otherwise the protect filter. If Uncheck equals CleanServer, the cue index and id are looked up again
        /// under a read transaction.
        /// </summary>
        private Assembly CopyPath()
        {
            int index = CleanServer;
            int cueId = BuildBookmark;

            if (Uncheck == CleanServer)
            {
                // Because we misuse the lockable CUE COLLECTION for this check
                // we must take a transaction to avoid corrupting things.
                using (childFilter.Read("BestGuessRecall"))
                {
                    // If no cue is found that is not skipped, the earlier index and id are kept.
                    int? found = NextNonSkippedCueIndex(Uncheck);

                    if (found.HasValue)
                    {
                        index = found.Value;
                        cueId = nextPropStore[found.Value].UniqueId;
                    }
                }
            }

            // GlobalCrossfade is applied through lineEnabled, and Store through the protect
            // combiner nextColor.
            return new Assembly { FilterType = LoadQueue(Uncheck, index) ? TemplateManager.GlobalCrossfade : TemplateManager.Store, CueIdForScene = cueId };
        }

        /// <summary>
        /// Wakes the optimiser only when it is idle, the interlock is free, and neither
        /// nextVariable nor parentUri is set. It also needs the store or the recall to differ from
        /// its best-guess target. Because of the short-circuit, CopyPath is not evaluated when the
        /// store already differs.
        /// </summary>
        private void FormatStub()
        {
            bool canCheck = true;

            lock (nextValues)
            {
                if (rootCategory)
                {
                    canCheck = false;
                }
                else if (nextSession)
                {
                    canCheck = false;
                }
            }

            if (nextVariable || parentUri)
            {
                canCheck = false;
            }

            if (canCheck)
            {
                if (!DisconnectImage(FilterSetMode.Store, ViewOptions()) || !DisconnectImage(FilterSetMode.Recall, CopyPath()))
                {
                    childUserData.Set();
                }
            }
        }

        /// <summary>
        /// The optimiser thread. It registers with ThreadManager and loops until the application
        /// shuts down. Each time childUserData wakes it, and when the same guards as FormatStub
        /// plus ClearDialog and ClearDisk allow, it pre-applies the best-guess recall and then the
        /// store while holding the interlock as "Optimiser".
        /// </summary>
        private void ClearServer()
        {
            ThreadManager.Add((string)null);

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                childUserData.WaitOne();

                if (!nextVariable && !parentUri && !ClearDialog() && !ClearDisk())
                {
                    cancelDisposed.TraceEvent(TraceEventType.Information, 0, "OPTIMISER RUNS");

                    // Both targets are worked out before rootCategory is set, so DisposeConnection
                    // cannot interrupt this part.
                    var store = ViewOptions();
                    var recall = CopyPath();

                    lock (nextValues)
                    {
                        outputCache = false;
                        rootCategory = true;
                    }

                    // If another requester holds the interlock, nothing is applied in this pass,
                    // but the flags below are still cleared.
                    bool acquired = false;

                    lock (nextValues)
                    {
                        if (!nextSession)
                        {
                            nextSession = true;
                            timerCollection = "Optimiser";
                            acquired = true;
                        }
                    }

                    if (acquired)
                    {
                        // outputCache is checked again before each side, so a stop request takes
                        // effect between the recall step and the store step.
                        if (!outputCache && !DisconnectImage(FilterSetMode.Recall, recall))
                        {
                            lock (nextValues)
                            {
                                // propStoreMap and handlerList hold the target being applied while
                                // the attempt runs, and both go back to Cue after the two steps.
                                propStoreMap = recall;
                            }

                            OpenActivator("Optimiser", FilterSetMode.Recall, recall);
                        }

                        if (!outputCache && !DisconnectImage(FilterSetMode.Store, store))
                        {
                            lock (nextValues)
                            {
                                handlerList = store;
                            }

                            OpenActivator("Optimiser", FilterSetMode.Store, store);
                        }

                        lock (nextValues)
                        {
                            handlerList = new Assembly { FilterType = TemplateManager.Cue };
                            propStoreMap = new Assembly { FilterType = TemplateManager.Cue };
                        }

                        CloneDevice();
                    }

                    // rootCategory is cleared only after the interlock has been released, and this
                    // is what ends the wait loop in DisposeConnection.
                    lock (nextValues)
                    {
                        rootCategory = false;
                        outputCache = false;
                    }

                    cancelDisposed.TraceEvent(TraceEventType.Information, 0, "OPTIMISER COMPLETES");
                }
            }
        }

        #endregion
    }
}
