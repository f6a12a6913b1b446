/*
 * Stores edits into cues, captures and recalls whole-DSP project snapshots, fires cues and undoes
 * a fire, and keeps a chain of cumulative rolled-up snapshots and filters on the cue list. A fire
 * starts in FireCue or UndoFire. Each holds the cue-list write lock, chooses a simple or rolled-up
 * recall and calls InitiateSnapshotFire. The snapshot manager later calls FireSnapshotCompletes,
 * which runs the completion output actions and releases the filter. Storing changes invalidates
 * the rolled-up data, and RollerThread rebuilds it through CreateRolledUpSnapshots once a second
 * has passed since the last trigger. The store, recall, fire and undo paths bracket their work
 * with InhibitDisplay/AllowDisplay and StopOptimiser and take m_cueListLock for writing.
 */
namespace PRIRORA.AudioServer.CueAutomation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.AudioServer.Snapshots;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.IOActionManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.ProjectLib.Interfaces;
    using PRIRORA.Utils;
    using PRIRORA.Utils.Prirora.Console.Processing;
    using Env = PRIRORA.Utils.EnvironmentEx;
    using SM = PRIRORA.Utils.Singleton<PRIRORA.AudioServer.Snapshots.SnapshotManager>;

    /// <summary>
    /// Handling of the "Cues" for the DSP's automation.
    /// </summary>
    public partial class CueManager : IDisposable, IProjectItem, IIOActionProvider, IProjectCallback, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Passed unchanged to every RunOutputActions call here, at the FireBegin, FireComplete and
        /// BefAftFireComplete fire points.
        /// </summary>
        private bool[] m_bypassOutputActions;

        /// <summary>
        /// Store the changes into the current Cue.
        /// </summary>
        private void StoreChangesToCurrentCue()
        {
            // Skips everything when Firing() reports true. Otherwise it holds the display and
            // optimiser, takes the write lock, and then does one of two things: it merges the
            // pending changes across a cue group, or it stores the whole state into the current
            // cue.
            if (!Firing())
            {
                InhibitDisplay();
                StopOptimiser();
                using (m_cueListLock.Write("StoreChangesToCurrentCue"))
                {
                    bool filterReapplied = false;
                    try
                    {
                        // Applies the global-and-scene filter of the current cue in Replace mode
                        // for the store. The returned flag records whether the finally block must
                        // call UnuseFilter.
                        filterReapplied = CheckReapplyAndUseFilter(
                            "StoreChangesToCurrentCue",
                            FilterSetMode.Replace,
                            new FilterIdent
                            {
                                CueIdForScene = CurrentCueId,
                                FilterType = FilterType.GlobalAndScene,
                            });

                        // Group storing needs group edit to be on for the current cue. In
                        // PendingChangesFromPress mode it also needs changes from a press or an
                        // auto-store in progress; otherwise the single-cue path runs.
                        if (GroupEditEnabledForCurrentCue() &&
                            (CurrentGroupEditMode != GroupEditMode.PendingChangesFromPress || m_changesFromPress || m_autoStoring))
                        {
                            // Store across the group...
                            s_trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: Store to multiple Cues...");

                            // Must declare this as empty or VPM edits can be stored as well (via Memento Load in SnapshotManager constructor)
                            SM.Instance.AllClearEditMemento();
                            // This snapshot receives only the pending changes, not the full state,
                            // so the same delta can be merged into several cues.
                            Snapshot changesSnap = new Snapshot();
                            SM.Instance.StoreChangesSnapshot(changesSnap, null);

                            Snapshot incomingChangesSnap = m_changesAtGroupEditPressed;
                            // In PendingChangesFromPress mode, the changes captured when group
                            // edit was pressed are subtracted from the delta because they were
                            // merged already. The verbose trace shows the delta, the part removed
                            // and the result.
                            if (CurrentGroupEditMode == GroupEditMode.PendingChangesFromPress && incomingChangesSnap != null)
                            {
                                // Subtract the changes when the edit button WAS pressed, as they've
                                // already been merged...
                                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "StoreChangesToCurrentCue: From Press Merge. Changes Snap:");
                                    changesSnap.ShowMementos("c   ");
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "StoreChangesToCurrentCue: And the changes from when we pressed edit:");
                                    incomingChangesSnap.ShowMementos("-   ");
                                }

                                changesSnap.Subtract(incomingChangesSnap, s_trace.Switch.ShouldTrace(TraceEventType.Verbose) ? "" : null);

                                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "StoreChangesToCurrentCue: Gives us the resulting changes:");
                                    changesSnap.ShowMementos("=   ");
                                }
                            }

                            // GroupEditBypass skips merging into the other cues, but the current
                            // cue is still merged further down.
                            if (!GroupEditBypass)
                            {
                                CueGroupId groupId = m_cueList[CurrentCueIndex].GroupId;
                                // ALL mode is checked first and takes priority over a normal
                                // group: every other unlocked cue is merged, whatever its group.
                                if (GroupEditAll && GroupEditAllEnable)
                                {
                                    // One combiner is reused for every cue. Its primary filter is
                                    // the global filter, and each cue's scene filter is swapped in
                                    // as the secondary before that cue's merge. ForgetFilters
                                    // drops the references after the loop.
                                    FilterCombiner filterCombIfAll = new FilterCombiner(m_globalFilter, null);

                                    // The current cue is excluded by UniqueId because it is merged
                                    // last, after the loop; locked cues are left untouched.
                                    foreach (Cue cue in m_cueList.Where(
                                        cue => cue.UniqueId != m_cueList[CurrentCueIndex].UniqueId && IsCueUnLocked(cue)))
                                    {
                                        s_trace.TraceEvent(
                                            TraceEventType.Information,
                                            0,
                                            "StoreChangesToCurrentCue: Merge cue in ALL group (#{0} \"{1}\" ID:{2})",
                                            cue.CueNumber,
                                            cue.Name,
                                            cue.UniqueId);

                                        filterCombIfAll.SetSecondaryFilter(cue.Scene.Filter);
                                        SM.Instance.MergeChangesWithSnapshot(cue.Scene, changesSnap, filterCombIfAll, MergeType);
                                        // Don't lock it - it is not required or otherwise done by standard store-changes...
                                        m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                                    }

                                    filterCombIfAll.ForgetFilters();
                                }
                                else if (groupId.InGroup && EditGroupEnables[groupId.GroupId])
                                {
                                    // Reached only when the current cue belongs to a group whose
                                    // EditGroupEnables entry is set. Cues outside that group,
                                    // locked cues and the current cue itself are skipped.
                                    s_trace.TraceEvent(
                                        TraceEventType.Information,
                                        0,
                                        "StoreChangesToCurrentCue: Current Cue in group and group enabled... check others...");
                                    FilterCombiner filterCombinerIfSameGroup = new FilterCombiner(m_globalFilter, null);

                                    foreach (Cue cue in m_cueList.Where(cue => cue.GroupId.Equals(groupId)).Where(
                                        cue => cue.UniqueId != m_cueList[CurrentCueIndex].UniqueId && IsCueUnLocked(cue)))
                                    {
                                        s_trace.TraceEvent(
                                            TraceEventType.Information,
                                            0,
                                            "StoreChangesToCurrentCue: Merge cue in same group (#{0} \"{1}\" ID:{2})",
                                            cue.CueNumber,
                                            cue.Name,
                                            cue.UniqueId);
                                        filterCombinerIfSameGroup.SetSecondaryFilter(cue.Scene.Filter);
                                        SM.Instance.MergeChangesWithSnapshot(cue.Scene, changesSnap, filterCombinerIfSameGroup, MergeType);
                                        // Don't lock it - it is not required or otherwise done by standard store-changes...
                                        m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                                    }

                                    filterCombinerIfSameGroup.ForgetFilters();
                                }
                            }

                            s_trace.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "StoreChangesToCurrentCue: Finally merge current cue (#{0} \"{1}\" ID:{2})",
                                m_cueList[CurrentCueIndex].CueNumber,
                                m_cueList[CurrentCueIndex].Name,
                                m_cueList[CurrentCueIndex].UniqueId);
                            // The current cue is merged with no filter, so it receives the full
                            // delta even where the group merges filter parts out.
                            SM.Instance.MergeChanges(m_cueList[CurrentCueIndex].Scene, null, changesSnap);
                            // During an auto-store, the changes captured at press time are also
                            // merged into the current cue, since the subtraction above may have
                            // removed them from the delta. They are then cleared so they are
                            // merged only once.
                            if (m_autoStoring && m_changesAtGroupEditPressed != null)
                            {
                                s_trace.TraceEvent(TraceEventType.Information, 0, "StoreChangesToCurrentCue: And auto store all changes prior to Press Merge");
                                SM.Instance.MergeChanges(m_cueList[CurrentCueIndex].Scene, null, m_changesAtGroupEditPressed);
                                m_changesAtGroupEditPressed = null;
                            }
                            // The current cue is changed, even if not locked. Its abstract parent
                            // (Project item) is always locked so there would be no need to just store this
                            // one. We want to save the changeset for group merging automatically.
                            m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(CurrentCueId);
                        }
                        else
                        {
                            // Store to single Cue...
                            SM.Instance.StoreSnapshot(this.m_cueList[CurrentCueIndex].Scene, null);
                            // On both the group and the single path, the current cue is marked as
                            // needing a save.
                            m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(CurrentCueId);
                        }
                    }
                    finally
                    {
                        // Runs even if a merge throws. The display is released, the filter is
                        // unused only if it was applied above, and a pending-changes check is
                        // always triggered.
                        AllowDisplay(false);
                        if (filterReapplied)
                        {
                            UnuseFilter();
                        }

                        TriggerCheckForPendingChanges();
                    }

                    // A stored change alters the base that later cues roll up from, so every
                    // rolled-up snapshot is dropped and the roller thread is triggered. Passing
                    // false keeps the rolled-up filters. This step is reached only when the store
                    // did not throw.
                    InvalidateRolledUpSnapshots(false);
                }
            }
        }

        /// <summary>
        /// Stores the snapshot of complete state of DSP for storing it as Cue 0. This means all scene types go
        /// and so do the output parameters.
        /// </summary>
        /// <returns>Returns the snapshot of DSP.</returns>
        public Snapshot StoreProjectSnapshot()
        {
            // Takes a full snapshot of the DSP through the project filter and traces the elapsed
            // TickCount milliseconds. Verbose tracing lists every memento stored.
            long startTicks = Environment.TickCount;

            s_trace.TraceEvent(TraceEventType.Information, 0, "Storing project snapshot...");
            Snapshot result = new Snapshot();
            SM.Instance.TakeNewSnapshot(result, m_projectFilter);

            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Store project snapshot stores:");
                result.ShowMementos(string.Empty);
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "Store project snap took {0}ms", Environment.TickCount - startTicks);

            return result;
        }

        /// <summary>
        /// Recalls the snapshot of complete state of DSP - it was stored with StoreProjectSnapshot. This
        /// means all scene types and output parameters are recalled.
        /// </summary>
        /// <param name="snapshot">Snapshot to recall.</param>
        private void RecallProjectSnapshot(Snapshot snapshot)
        {
            // Applies the project filter in CombinedSolo mode and fires the snapshot instantly at
            // below-normal priority, with no completion callback. The method returns only after
            // the snapshot manager stops firing.
            InhibitDisplay();
            StopOptimiser();

            using (m_cueListLock.Write("RecallProjectSnapshot"))
            {
                bool filterReapplied = false;
                try
                {
                    filterReapplied =
                        CheckReapplyAndUseFilter(
                            "RecallProjectSnapshot",
                            FilterSetMode.CombinedSolo,
                            new FilterIdent
                            {
                                FilterType = FilterType.Project,
                            });

                    // A fresh stats object is created so the timings shown afterwards belong to
                    // this recall alone.
                    CueFireStats = new CueFireStats() { FireBegin = Environment.TickCount };
                    SM.Instance.FireAsCurrentSnapshot(
                        snapshot,
                        null,
                        FireMode.InstantFire,
                        CueFireStats,
                        null,
                        null,
                        null,
                        null,
                        ThreadPriority.BelowNormal);

                    // No callback is passed, so this one-millisecond poll is what makes the recall
                    // synchronous. The write lock is held throughout, so any other user of the
                    // cue-list lock waits until the fire has finished.
                    while (SM.Instance.Firing())
                    {
                        Thread.Sleep(1);
                    }

                    if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        CueFireStats.ShowStats();
                    }
                }
                catch (Exception e)
                {
                    // Errors are traced and rethrown; the finally block still releases the display
                    // and, when it was applied, the filter.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Problem recalling Project Snapshot {0}", e);
                    throw;
                }
                finally
                {
                    AllowDisplay(false);
                    if (filterReapplied)
                    {
                        UnuseFilter();
                    }
                }
            }
        }

        /// <summary>
        /// Starts a fire of the cue at cueIndex without waiting for it to finish. It runs the
        /// FireBegin output actions and builds the rolled-up data when a full recall is needed. It
        /// then applies the matching filter and hands the fire to the snapshot manager, with
        /// FireSnapshotCompletes as the callback. startCueIndex is the cue being left and is used
        /// only for the special rolled-up filter. Both callers in this file hold the cue-list write
        /// lock.
        /// </summary>
        private void InitiateSnapshotFire(
            int cueIndex,
            int startCueIndex,
            FireMode fireMode,
            bool simpleFire,
            string reason,
            Snapshot changesSnap = null,
            ThreadPriority priority = ThreadPriority.Normal)
        {
            CueFireStats.InitiateFireGetsFire = Environment.TickCount;

            s_infoTrace.TraceEvent(
                TraceEventType.Information,
                0,
                $"Snapshot fire: \"{reason}\" Idx:{cueIndex} Start Idx:{startCueIndex} Simple:{simpleFire} Recall Mode:{RecallMode} ID:{m_cueList[cueIndex].CueNumber} Scene Name:\"{m_cueList[cueIndex].Scene.Name}\"");

            // FireBegin actions run before any rollup or recall, so they happen even when the
            // rollup below produces nothing.
            m_cueList[cueIndex].RunOutputActions(m_bypassOutputActions, CueOutputActionFirePoint.FireBegin);

            // Roll up the prior scenes into this one ... this makes
            // use of the rolledup filters too.
            Snapshot snapshotToFireBeforeCueSnapshot = null;
            CueFireStats.RollUpStarts = Environment.TickCount;
            // For a full recall, the chain is rolled up as far as this cue, and its rolled-up
            // snapshot becomes the base that is fired before the scene itself.
            if (!simpleFire)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "InitiateSnapshotFire: Rolling up...");

                this.CreateRolledUpSnapshots(cueIndex);
                snapshotToFireBeforeCueSnapshot = m_cueList[cueIndex].RolledUpSnapshot;

                this.CreateSpecialRolledUpFilter(cueIndex, startCueIndex);
            }

            CueFireStats.RollUpEnds = Environment.TickCount;
            // If no rolled-up snapshot exists after rolling up, the fire falls back to a simple
            // recall of the scene alone instead of aborting. The filter choice below follows that
            // fallback.
            if (!simpleFire && snapshotToFireBeforeCueSnapshot == null)
            {
                s_trace.TraceEvent(
                     TraceEventType.Error,
                     0,
                     "InitiateSnapshotFire: Rolling up has failed for Cue Index {0}",
                     cueIndex);
                simpleFire = true;
            }

            // Apply the filter relevant for how we are going to fire...
            CueFireStats.BeforeCheckFilter = Environment.TickCount;
            // Simple fires use the global and scene filters, and full recalls add the rolled-up
            // filter. The filter applied here stays in use until FireSnapshotCompletes calls
            // UnuseFilter.
            CheckReapplyAndUseFilter(
                "InitiateFire",
                FilterSetMode.CombinedSolo,
                new FilterIdent
                {
                    CueIdForScene = m_cueList[cueIndex].UniqueId,
                    FilterType = simpleFire ?
                        FilterType.GlobalAndScene :
                        FilterType.GlobalSceneAndRolledUp,
                });

            CueFireStats.AfterCheckFilter = Environment.TickCount;

            CueFireStats.InitiateFireCallsSnapFire = Environment.TickCount;

            // Perform the tally-based recall
            m_previousFireCancelled = false;

            // m_previousFireCancelled has just been cleared before firing; while it is set,
            // SimpleFireIsOk requires a full recall. A simple fire recalls only the scene, while a
            // full recall passes the rolled-up snapshot first and the scene second. Both pass the
            // scene's crossfade filter, the project first-fire filter and any changes snapshot.
            if (simpleFire)
            {
                SM.Instance.FireAsCurrentSnapshot(
                    m_cueList[cueIndex].Scene,
                    null,
                    fireMode,
                    this.CueFireStats,
                    this.FireSnapshotCompletes,
                    m_cueList[cueIndex].Scene.CrossfadeFilter,
                    m_projectFirstFireFilter,
                    changesSnap,
                    priority);
            }
            else
            {
                SM.Instance.FireAsCurrentSnapshot(
                    m_cueList[cueIndex].RolledUpSnapshot,
                    m_cueList[cueIndex].Scene,
                    fireMode,
                    this.CueFireStats,
                    this.FireSnapshotCompletes,
                    m_cueList[cueIndex].Scene.CrossfadeFilter,
                    m_projectFirstFireFilter,
                    changesSnap,
                    priority);
            }
        }

        /// <summary>
        /// Callback from the snapshot manager when a fire started by InitiateSnapshotFire ends,
        /// whether it finished or was cancelled.
        /// </summary>
        private void FireSnapshotCompletes(bool cancelled)
        {
            CueFireStats.CallbackToCueMan = Environment.TickCount;

            if (s_trace.Switch.ShouldTrace(TraceEventType.Information) || m_showFireStats)
            {
                CueFireStats.ShowStats();
            }

            // Releases the filter applied in InitiateSnapshotFire, in both the cancelled and the
            // finished case.
            UnuseFilter();

            List<ItemsToUpdate> whatToUpdate;
            if (!cancelled)
            {
                Cue cue;
                // Only the read of CurrentCue happens under the read lock; the output actions run
                // after the lock is released.
                using (m_cueListLock.Read("FireSnapshotCompletes"))
                {
                    cue = CurrentCue;
                }

                if (cue != null)
                {
                    // Identify what the prior current cue was based on our m_lastCurrentCueUniqueId value.
                    Cue priorCueObject = m_cueList.FirstOrDefault(cueObj => cueObj.UniqueId == m_lastCurrentCueUniqueId);

                    // The prior cue is found by the unique ID that FireCue stashed, so its
                    // BefAftFireComplete actions run after the new cue's fire completes. If no cue
                    // has that ID, nothing runs.
                    if (priorCueObject != null)
                    {
                        priorCueObject.RunOutputActions(m_bypassOutputActions, CueOutputActionFirePoint.BefAftFireComplete);
                    }

                    cue.RunOutputActions(m_bypassOutputActions, CueOutputActionFirePoint.FireComplete);
                    // The ID is recorded only on a finished fire, so FireCue's next simple-or-full
                    // decision starts from the last cue that actually completed.
                    m_lastSuccessfulCueFiredId = cue.UniqueId;
                }
            }
            else
            {
                s_infoTrace.TraceEvent(TraceEventType.Information, 0, "Snapshot fire was cancelled.");
            }

            whatToUpdate = new List<ItemsToUpdate>
            {
                ItemsToUpdate.CueList,
                ItemsToUpdate.LockedStatus,
            };

            // The selected cue's action panes are refreshed only when the selected cue is the one
            // that just fired.
            if (m_currentCueIndex == m_selectedCueIndex)
            {
                whatToUpdate.Add(ItemsToUpdate.SelectedCueInputActions);
                whatToUpdate.Add(ItemsToUpdate.SelectedCueOutputActions);
            }

            RequestUpdateDisplays(whatToUpdate.ToArray());

            // The firing indicator is cleared in every case, ending the one FireCue sets.
            IndicateFiring(false);

            TriggerCheckForPendingChanges();
        }

        /// <summary>
        /// Decides whether a fire can recall the target scene alone instead of a rolled-up
        /// snapshot. In order: Serial mode and cue 0 always allow it, and a cancelled previous fire
        /// forbids it. Refiring the start cue, or moving to the next non-skipped cue after it,
        /// allows it; any other jump needs a rollup. Example: start 3 with 5 as the next
        /// non-skipped cue, so firing 5 is simple but firing 4 or 7 is not.
        /// </summary>
        private bool SimpleFireIsOk(int startCueIdx, int fireCueIdx)
        {
            if (RecallMode == AutomationSceneRecallMode.Serial)
            {
                return true;
            }

            if (fireCueIdx == 0)
            {
                return true;
            }

            // This check comes after the Serial and cue-0 checks, so those still fire simply after
            // a cancel.
            if (m_previousFireCancelled)
            {
                return false;
            }

            if (fireCueIdx == startCueIdx)
            {
                return true;
            }

            if (NextNonSkippedCueIndex(startCueIdx) == fireCueIdx)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fires the Cue.
        /// </summary>
        /// <param name="cueToFire">The Cue to fire.</param>
        private void FireCue(FireAutoCmd cueToFire)
        {
            // m_preparingToFire stays set for the whole method and is cleared in the finally
            // block. The firing indicator set here is cleared by FireSnapshotCompletes, or below
            // if the cue is not found.
            m_preparingToFire = true;
            IndicateFiring(true);
            InhibitDisplay();

            CueFireStats.StopOptimiserStarts = Environment.TickCount;
            // A failure to stop the optimiser is only traced; the fire still goes ahead.
            if (!StopOptimiser())
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "FireCue: failed to stop the optimiser.");
            }
            CueFireStats.StopOptimiserEnds = Environment.TickCount;

            CueFireStats.WaitForAutoStoreStarts = Environment.TickCount;
            // The optimiser stop and the auto-store wait are timed into CueFireStats, and both
            // happen before the write lock is taken.
            WaitForAutoStore();
            CueFireStats.WaitForAutoStoreEnds = Environment.TickCount;
            try
            {
                using (m_cueListLock.Write("FireCue"))
                {
                    // The cue is looked up by unique ID under the write lock, so a command for a
                    // cue that is no longer in the list ends with an error trace and no fire.
                    int? indexByUniqueId = FindIndexByUniqueId(cueToFire.CueId);
                    if (indexByUniqueId.HasValue)
                    {
                        CueFireStats.FireCueStarts = Environment.TickCount;

                        // Stash away the current Cue, and changes from current Cue, in case we must undo this fire.
                        // Note we can't use m_lastSuccessfulCueFiredId as this will be the next cue if transitioning.
                        m_lastCurrentChangesSnap = GetPendingChangesSnapshot();
                        m_lastCurrentCueUniqueId = m_cueList[CurrentCueIndex].UniqueId;

                        // The start point is the last cue whose fire completed. When none is
                        // known, or that cue is no longer found, the current cue is used instead.
                        int fireStartIndex = FindIndexByUniqueId(m_lastSuccessfulCueFiredId) ?? CurrentCueIndex; // Fall back to the current cue if we don't yet have a last successful uniqueID.

                        // The undo stash above, the start fallback and this decision all read the
                        // old CurrentCueIndex, so they must come before it is reassigned.
                        bool simpleFire = SimpleFireIsOk(fireStartIndex, indexByUniqueId.Value);

                        // We set the CurrentCueIndex to the Cue we are going to fire now...
                        CurrentCueIndex = indexByUniqueId.Value;

                        // Stores zero when the command inhibits auto-transition; otherwise stores
                        // the fire time in TickCount milliseconds.
                        m_lastFireTime = cueToFire.InhibitAutoTransition ? 0 : Environment.TickCount;

                        InitiateSnapshotFire(
                            indexByUniqueId.Value,
                            fireStartIndex,
                            cueToFire.FireMode,
                            simpleFire,
                            cueToFire.Reason,
                            cueToFire.ChangesSnap,
                            cueToFire.Priority);

                        CueFireStats.FireCueEnds = Environment.TickCount;
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "FireCue: could not find index for Cue to fire.");
                        // No fire was started, so no completion callback will clear the firing
                        // indicator; it is cleared here instead.
                        IndicateFiring(false);
                    }
                }

                // While a project is loading or clearing, the undo point is discarded, so UndoFire
                // reports nothing to undo.
                if (m_projectLoadingOrClearing)
                {
                    m_lastCurrentCueUniqueId = 0;
                }

                RequestUpdateDisplays(
                    new[]
                    {
                        ItemsToUpdate.CurrentCueHasChanges,
                        ItemsToUpdate.UndoFire,
                    });
            }
            finally
            {
                m_preparingToFire = false;

                AllowDisplay(false);
            }
        }

        /// <summary>
        /// Invoked when all audio is muted after a cue fire attempt. Get back to the fader, pan, balance etc values
        /// we had before the cue fire.
        /// </summary>
        private void UndoFire()
        {
            // Follows the same guard sequence as FireCue (preparing flag, display, optimiser,
            // auto-store wait, write lock) but does not set the firing indicator.
            m_preparingToFire = true;
            InhibitDisplay();

            if (!StopOptimiser())
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "UndoFire: failed to stop the optimiser.");
            }

            WaitForAutoStore();
            try
            {
                using (m_cueListLock.Write("UndoFire"))
                {
                    // In this file the undo point is set by FireCue and reset to 0 by a project
                    // load or clear, or by a completed undo.
                    if (m_lastCurrentCueUniqueId != 0)
                    {
                        int? index = FindIndexByUniqueId(m_lastCurrentCueUniqueId);
                        if (index.HasValue)
                        {
                            CueFireStats.FireCueStarts = Environment.TickCount;

                            int oldCue = CurrentCueIndex;
                            // Both the current and the selected index move back to the earlier
                            // cue; oldCue keeps the cue being left, as the start index.
                            CurrentCueIndex = index.Value;
                            SelectedCueIndex = index.Value;

                            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Undo Fire: Start index: {0}, Cue to fire {1}, Mementos:", oldCue, SelectedCueIndex);
                                m_cueList[SelectedCueIndex].Scene.ShowMementos("  ");
                                if (m_lastCurrentChangesSnap != null)
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Undo Fire: Changes snap:");
                                    m_lastCurrentChangesSnap.ShowMementos("  ");
                                }
                                else
                                {
                                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Undo Fire: No changes snap.");
                                }
                            }

                            // An undo always uses a full rolled-up recall fired instantly. The
                            // pending changes that FireCue stashed are passed as the changes
                            // snapshot.
                            InitiateSnapshotFire(
                                SelectedCueIndex,
                                oldCue,
                                FireMode.InstantFire,
                                false,
                                "Undo Fire",
                                m_lastCurrentChangesSnap);

                            // The undo point is cleared once the fire has started, so a second
                            // undo only traces that there is nothing to undo.
                            m_lastCurrentChangesSnap = null;
                            m_lastCurrentCueUniqueId = 0;

                            CueFireStats.FireCueEnds = Environment.TickCount;
                        }
                        else
                        {
                            s_trace.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "UndoFire: failed to find index of last-fired cue. ID was {0}",
                                m_lastCurrentCueUniqueId);
                        }
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "UndoFire: nothing to undo.");
                    }
                }

                RequestUpdateDisplays(
                    new[]
                    {
                        ItemsToUpdate.CurrentCueHasChanges,
                        ItemsToUpdate.UndoFire,
                    });
            }
            finally
            {
                m_preparingToFire = false;

                AllowDisplay(false);
            }
        }

        /// <summary>
        /// Verbose-trace helper that prints the header followed by the filter's Recall result for
        /// Gain on MicLine inputs Ch1 to Ch4, all on one console line.
        /// </summary>
        private void ShowFilterExcerpt(string header, GenericFunctionLib.ISnapshotFilter filter)
        {
            Console.Write(header);
            for (int i = (int)Assigner.Input.Channel.Ch1; i <= (int)Assigner.Input.Channel.Ch4; i++)
            {
                Console.Write(" {0}", filter.Recall(i, AssignerRegularity.MicLine, AutoSection.Gain));
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Clears rolled-up snapshots, and also rolled-up filters when filters is true, from
        /// fromIndex to the end of the list, then wakes the roller thread. A missing fromIndex, or
        /// one not below the cue count, clears from 0. With 5 cues, fromIndex 2 clears 2 to 4, and
        /// fromIndex 7 clears 0 to 4.
        /// </summary>
        private void InvalidateRolledUpSnapshots(bool filters, int? fromIndex = null)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "InvalidateRolledUpSnapshots: INVALIDATE Snapshots {0}", filters ? " and Filters" : "");

            using (m_cueListLock.Write("InvalidateRolledUpSnapshots"))
            {
                int fromIndexVal = 0;
                if (fromIndex.HasValue && fromIndex.Value < m_cueList.Count)
                {
                    fromIndexVal = fromIndex.Value;
                }

                // Every entry after fromIndex is cleared as well, because each rolled-up entry is
                // cloned from the one before it and would otherwise keep stale data.
                for (int i = fromIndexVal; i < m_cueList.Count; i++)
                {
                    m_cueList[i].RolledUpSnapshot = null;
                    if (filters)
                    {
                        m_cueList[i].RolledUpFilter = null;
                    }
                }
            }

            // The trigger is sent after the write lock is released.
            TriggerRollerThread();
        }

        private void TriggerRollerThread()
        {
            // Each call moves the deadline: the roller thread waits until 1000 ms after the latest
            // trigger, so triggers in quick succession delay the rollup until they stop.
            m_rollerThreadTriggerTime = Env.TickCount64;
            m_waitForRollupRequired.Set();
        }

        private void RollerThread()
        {
            // Background loop that runs until the application shuts down and is registered with
            // ThreadManager.
            ThreadManager.Add(null);
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    m_waitForRollupRequired.WaitOne();
                    // Polls every 100 ms until a full second has passed since the last trigger.
                    // Example: triggers at 5000 and 5600 ms make it wait until about 6600 ms.
                    while (Env.TickCount64 < m_rollerThreadTriggerTime + 1000)
                    {
                        Thread.Sleep(100);
                    }

                    // No rollup is done while a project is loading or clearing.
                    if (!m_projectLoadingOrClearing)
                    {
                        using (m_cueListLock.Write("RollerThread"))
                        {
                            // The index from FindFirstNonRolledNonSkippedCueIndex is passed as the
                            // target, so rolling stops at that cue. A null result means nothing is
                            // rolled.
                            int? index = FindFirstNonRolledNonSkippedCueIndex();
                            if (index != null)
                            {
                                CreateRolledUpSnapshots(index);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are traced and the loop continues. When the process is set to
                    // terminate on unhandled exceptions, the exception is rethrown instead, which
                    // ends the thread.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the cumulative chain by walking the non-skipped cues from the first. Each cue's
        /// rolled-up filter and snapshot are clones of the previous cue's, with its own scene
        /// rolled on top. Only null entries are built, so after InvalidateRolledUpSnapshots only
        /// the cleared tail is redone. With cueIndexToFire set, rolling stops at that cue; without
        /// it, every non-skipped cue is rolled.
        /// </summary>
        private void CreateRolledUpSnapshots(int? cueIndexToFire = default(int?))
        {
            long startTicks = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "#### Rolling up BEGINS ####");

            // Starting from -1 yields the first non-skipped cue. If there is none, the cue to fire
            // is rolled alone; with no target either, there is nothing to roll and the method
            // returns.
            int? nextNonSkippedCueIndex = NextNonSkippedCueIndex(-1);
            if (nextNonSkippedCueIndex == null)
            {
                if (cueIndexToFire == null)
                {
                    s_trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "No Cue which was not skipped found, and no cueIndexToFire. Aborting CreateRolledUpSnapshot");
                    return;
                }

                nextNonSkippedCueIndex = cueIndexToFire;
            }

            // The first cue has no predecessor, so its filter is a clone of its own scene filter,
            // and its snapshot rolls its scene onto an empty snapshot.
            if (m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter == null)
            {
                m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter = (PerSceneFilter)m_cueList[nextNonSkippedCueIndex.Value].Scene.Filter.Clone();
            }

            if (m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot == null)
            {
                m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot = new Snapshot();
                m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot.RollUp(
                    m_cueList[nextNonSkippedCueIndex.Value].Scene,
                    m_cueList[nextNonSkippedCueIndex.Value].Scene.Filter,
                    null,
                    false,
                    false);
            }

            s_trace.TraceEvent(
                TraceEventType.Information,
                0,
                "  Rolling up - first Cue is {0}",
                nextNonSkippedCueIndex.Value);
            if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Console.WriteLine("Cue Number {0}", m_cueList[nextNonSkippedCueIndex.Value].CueNumber);
                Console.WriteLine("  Scene Mementos:");
                m_cueList[nextNonSkippedCueIndex.Value].Scene.ShowMementos("    ");
                ShowFilterExcerpt("  Scene Filter:", m_cueList[nextNonSkippedCueIndex.Value].Scene.Filter);
                Console.WriteLine("  Rolled-up Mementos:");
                m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot.ShowMementos("    ");
                ShowFilterExcerpt(
                    "  Rolled-up filter:",
                    m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter);
            }

            bool wasFiredToIncomingCueFound = false;
            int previousCueIndex = nextNonSkippedCueIndex.Value;
            // If the first cue is already the target, the loop below does not run.
            if (cueIndexToFire.HasValue && cueIndexToFire.Value == nextNonSkippedCueIndex.Value)
            {
                wasFiredToIncomingCueFound = true;
            }

            nextNonSkippedCueIndex = wasFiredToIncomingCueFound ? null : NextNonSkippedCueIndex(nextNonSkippedCueIndex.Value);

            while (nextNonSkippedCueIndex.HasValue)
            {
                s_trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "  Rolling up for Cue {0} using previous Cue {1}",
                    nextNonSkippedCueIndex.Value,
                    previousCueIndex);
                if (m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter == null)
                {
                    // Cloning the previous rolled-up filter and applying RollUpRecall with this
                    // scene's filter keeps the chain cumulative. The previous entry exists because
                    // it was built or kept in the step before.
                    m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter =
                        (PerSceneFilter)m_cueList[previousCueIndex].RolledUpFilter.Clone();
                    m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter.RollUpRecall(
                        m_cueList[nextNonSkippedCueIndex.Value].Scene.Filter);
                }

                if (m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot == null)
                {
                    m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot = (Snapshot)m_cueList[previousCueIndex].RolledUpSnapshot.Clone();
                    m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot.RollUp(
                        m_cueList[nextNonSkippedCueIndex.Value].Scene,
                        m_cueList[nextNonSkippedCueIndex.Value].Scene.Filter,
                        null,
                        false,
                        false);
                }

                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    Console.WriteLine("Cue Number {0}", m_cueList[nextNonSkippedCueIndex.Value].CueNumber);
                    Console.WriteLine("  Scene Mementos:");
                    m_cueList[nextNonSkippedCueIndex.Value].Scene.ShowMementos("    ");
                    ShowFilterExcerpt(
                        "  Scene Filter:",
                        m_cueList[nextNonSkippedCueIndex.Value].Scene.Filter);
                    Console.WriteLine("  Rolled-up Mementos:");
                    m_cueList[nextNonSkippedCueIndex.Value].RolledUpSnapshot.ShowMementos("    ");
                    ShowFilterExcerpt(
                        "  Rolled-up filter:",
                        m_cueList[nextNonSkippedCueIndex.Value].RolledUpFilter);
                }

                previousCueIndex = nextNonSkippedCueIndex.Value;

                // While going through the rolling up, we must not roll any further than the cue we
                // might be about to actually fire to.
                if (cueIndexToFire.HasValue && cueIndexToFire.Value == nextNonSkippedCueIndex.Value)
                {
                    wasFiredToIncomingCueFound = true;
                }

                nextNonSkippedCueIndex = NextNonSkippedCueIndex(nextNonSkippedCueIndex.Value);

                // If we end up with a nextCueIndex which is greater than a supplied cueIndexToFire,
                // abort the rolling up.
                if (nextNonSkippedCueIndex.HasValue && cueIndexToFire.HasValue && nextNonSkippedCueIndex.Value > cueIndexToFire.Value)
                {
                    nextNonSkippedCueIndex = null;
                }

                // If we were cued to go to a specific Cue, and we didn't roll towards that cue
                // before so far rolling up *before* it, ensure we roll up to it.
                if (cueIndexToFire.HasValue && !nextNonSkippedCueIndex.HasValue && !wasFiredToIncomingCueFound)
                {
                    // Covers a target that NextNonSkippedCueIndex passes over. Example:
                    // non-skipped cues 0, 2 and 4 with target 3. Cues 0 and 2 are rolled, and the
                    // next cue is 4, past 3, so it becomes null. Since 3 was not reached, it is
                    // set to 3 and rolled from 2. Cue 4 then lies past 3 again and the flag is
                    // set, so the loop ends.
                    nextNonSkippedCueIndex = cueIndexToFire;
                }
            }

            // Elapsed time is measured with Stopwatch timestamps and converted to milliseconds.
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "#### Rolling up ENDS after {0}ms", StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - startTicks));
        }
    }
}
