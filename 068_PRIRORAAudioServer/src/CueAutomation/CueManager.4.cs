/*
 * The cue-automation worker loop in CueManager, together with the requests that feed it, project
 * load and clear gating, lock-mode tests, disposal and index navigation over m_cueList.
 * RequestFireCue, RequestUndoFire and InputActionRequestFireCue put one pending AutoCmd into
 * m_cueToFire under m_cueToFireLock and signal m_waitForAction. AutomationActionThread wakes on
 * that signal, or after 20 ms, takes the command, stops any snapshot still firing and runs FireCue
 * or UndoFire. The same loop times automatic transitions from m_lastFireTime and fires the next
 * non-skipped cue when the current cue's AutoTransitionTime runs out. The navigation helpers step
 * over skipped and locked cues according to SkipBypass and LockMode, and take m_cueListLock read
 * sections that nest inside callers' write sections on the same thread.
 */
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Filters;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.CmdInterpLib;
using PRIRORA.NetworkTypes.OutputControlLib;
using PRIRORA.NetworkTypes.RoutingLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.LargeFormat.SettingsViewer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows.Forms;

//////////////////////////////////////////////////////////
//
// CueManager
//
//////////////////////////////////////////////////////////
namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : IProjectItem, IProjectCallback, PRIRORA.IOActionManagement.IIOActionProvider, IDisposable, PRIRORA.Utils.Prirora.Console.Processing.IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Builds the filter for a jump from cueStartIndex to cueIndexToFire. It clones the first
        /// non-skipped cue after the start in the direction of travel, folds the filters of the
        /// following non-skipped cues into that clone with RollUpRecall, and finishes with the
        /// destination's filter. The result and the destination's UniqueId are then published
        /// together. cueIndexToFire must be a valid index, and m_cueList is indexed here without
        /// taking m_cueListLock.
        /// </summary>
        private void CreateSpecialRolledUpFilter(int cueIndexToFire, int cueStartIndex)
        {
            // Loop around backwards from the end of the last cue, throught to the beginning of the 
            //  desintnation scene. Creating rolled up scenes for each cue.
            //  Also second part of re-roll, combine with one as it was iff needed.
            // We may pass the destination cue entirely and need to fire the destination instead.
            //  In this case we'll just use that recall, and special AND it with one to compensate for
            //  the reset-to-defaults effect.

            s_trace.TraceEvent(TraceEventType.Information, 0, "### Create rolled up filter starts...");

            // When both indices are equal, the first step already lands past the destination, so
            // only the destination's own filter is cloned and no AND step follows.
            bool forwards = cueIndexToFire >= cueStartIndex;

            PerSceneFilter rolledCuesFilter = null;
            int? cueIndexToScratch = cueStartIndex;            // Next scene to process
            // The start cue itself is never rolled in: scanning begins at the next non-skipped cue
            // in the travel direction, or null when the list ends first.
            cueIndexToScratch = forwards ? NextNonSkippedCueIndex((int)cueIndexToScratch) : PreviousNonSkippedCueIdx((int)cueIndexToScratch);
            // A null index compares false, but the null test that follows still sends it to the
            // destination-only branch. Example: forwards from 4 to 5 with no skips gives 5 >= 5,
            // so only cue 5's filter is used.
            bool processedDesinationCueAlready = forwards ? cueIndexToScratch >= cueIndexToFire : cueIndexToScratch <= cueIndexToFire;
            if (cueIndexToScratch != null && !processedDesinationCueAlready)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "  Rolling up filter - first cue is {0}", (int)cueIndexToScratch);
                // The accumulator is a clone of this cue's filter, so the recalls below are
                // applied to the clone and not to the cue's stored Scene.Filter.
                rolledCuesFilter = (PerSceneFilter)m_cueList[(int)cueIndexToScratch].Scene.Filter.Clone();

                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowFilterExcerpt("  Scene Filter:", m_cueList[(int)cueIndexToScratch].Scene.Filter);
                    ShowFilterExcerpt("  Rolled-up filter:", rolledCuesFilter);
                }

                cueIndexToScratch = forwards ? NextNonSkippedCueIndex((int)cueIndexToScratch) : PreviousNonSkippedCueIdx((int)cueIndexToScratch);
                // Running off the list end straight after the first cue still leaves the
                // destination to be rolled in.
                if (cueIndexToScratch == null)
                {
                    cueIndexToScratch = cueIndexToFire;
                }

                while (cueIndexToScratch != null)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "  Rolling up for Cue {0}", (int)cueIndexToScratch);


                    // Worked trace forwards from 2 to 5 with no skips: the clone starts from cue
                    // 3, this call applies cue 4 and then cue 5, and the loop ends.
                    rolledCuesFilter.RollUpRecall(m_cueList[(int)cueIndexToScratch].Scene.Filter);

                    if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        ShowFilterExcerpt("  Scene Filter:", m_cueList[(int)cueIndexToScratch].Scene.Filter);
                        ShowFilterExcerpt("  Rolled-up filter:", rolledCuesFilter);
                    }

                    // Recording that the destination is done stops the null check below from
                    // queuing it a second time.
                    if (cueIndexToFire == (int)cueIndexToScratch)
                    {
                        processedDesinationCueAlready = true;
                    }

                    cueIndexToScratch = forwards ? NextNonSkippedCueIndex((int)cueIndexToScratch) : PreviousNonSkippedCueIdx((int)cueIndexToScratch);
                    // The walk stops once the next index reaches or crosses the destination; for
                    // backwards travel that means an index at or below cueIndexToFire.
                    if (((forwards && (cueIndexToScratch >= cueIndexToFire)) || (!forwards && (cueIndexToScratch <= cueIndexToFire))))
                    {
                        cueIndexToScratch = null;
                    }

                    // Both ways of ending the walk, reaching the destination or the list end,
                    // arrive here. If the destination has not been applied yet it becomes the
                    // final step; otherwise the loop exits.
                    if ((cueIndexToScratch == null) && !processedDesinationCueAlready)
                    {
                        cueIndexToScratch = cueIndexToFire;
                    }
                }

            }
            else
            {
                // We just need to use rolled dest filter. It's past so we don't care
                s_trace.TraceEvent(TraceEventType.Information, 0, "  Just use the rolled up filter for destination scene {0}.", cueIndexToFire);

                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowFilterExcerpt("  Scene Filter:", m_cueList[(int)cueIndexToFire].Scene.Filter);
                }
                // Used when the first cue after the start is already at or past the destination,
                // or when no non-skipped cue follows. The destination's filter is cloned on its
                // own.
                rolledCuesFilter = (PerSceneFilter)m_cueList[(int)cueIndexToFire].Scene.Filter.Clone();
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "  Finishing....");

            if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowFilterExcerpt("  Rolled-up filter:", rolledCuesFilter);
            }

            // If re-rolling into a cue, we need to AND with the overall rolled scene (which was possibly rerolled), so previous destination parameter state is not reverted.
            if (!forwards)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "  AND with rolled up filter for {0} as backwards", cueIndexToFire);

                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowFilterExcerpt("  To AND with:", m_cueList[(int)cueIndexToFire].RolledUpFilter);
                }

                // Backwards example from 5 to 2 with no skips: cues 4, 3 and 2 are rolled up in
                // that order, and the result is then combined through AndRecall with cue 2's
                // stored RolledUpFilter.
                rolledCuesFilter.AndRecall(m_cueList[(int)cueIndexToFire].RolledUpFilter);

            }

            if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowFilterExcerpt("  Final result:", rolledCuesFilter);
            }


            // The filter and its cue id are replaced together under m_rolledSceneFilterLock, so a
            // reader holding that lock sees a matching pair.
            lock (this.m_rolledSceneFilterLock)
            {
                m_rolledSceneFilter = rolledCuesFilter;
                m_rolledSceneFilterCueId = m_cueList[cueIndexToFire].UniqueId;
            }

            InvalidateGlobalAndRolledSceneFilter();

            s_trace.TraceEvent(TraceEventType.Information, 0, "### Create rolled up filter ends.");
        }


        //----------------------------------------------------------------------------------
        //
        // Main loop of automation worker thread
        //
        //----------------------------------------------------------------------------------
        private void AutomationActionThread() {
            // setup
            ThreadManager.Add(null);

            // lastFiring remembers whether the previous pass saw Firing() true, so that one final
            // display refresh follows the end of a fire. wasTiming does the same for the
            // transition progress display.
            bool lastFiring = false;
            bool wasTiming = false;
            // Each pass runs in this order: transition timing, then at most one queued fire or
            // undo command, then idle optimisation, then the display refresh.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try {

                    // Waits for RequestFireCue or RequestUndoFire to signal, but returns after at
                    // most 20 ms in any case, so timing and progress are polled even when no
                    // command arrives.
                    m_waitForAction.WaitOne(20);



                    // While the list loads or clears, the pass is skipped entirely, so a pending
                    // m_cueToFire stays queued until that finishes.
                    if (m_cueManagerLoading || m_cueManagerClearing)
                    {
                        continue;
                    }



                    // Handle transition time changes
                    if (!TransitionBypass && (m_lastFireTime != 0) && (!m_projectLoadingOrClearing))
                    {

                        // Note the transition time won't get read while we're calculating the appropriate Cue, so can only be
                        // optimistic in choosing one normally with no transition time. 
                        // However, if the transition time does get changed, it'll immediately auto-fire the wrong one, never to take effect.
                        // So avoid that on an irregular basis by re-checking.
                        Timecode transitionTime = null;
                        // A non-zero m_lastFireTime marks a running timed transition. It is reset
                        // to 0 when the time elapses or when the current cue has no transition
                        // time.
                        using (m_cueListLock.Read("AutomationActionThread"))
                        {
                            transitionTime = m_cueList[CurrentCueIndex].AutoTransitionTime;
                        }

                        if (transitionTime != null)
                        {

                            wasTiming = true;

                            // The timecode is converted with the frame rate cached by
                            // CurrentFrameRateValueChanged.
                            long transitionDurationMs = transitionTime.ToMilliseconds(m_currentFrameRate);

                            // Environment.TickCount counts milliseconds. For a 5000 ms transition
                            // fired at tick 100000, this branch is taken from tick 105000 onward.
                            if (Environment.TickCount >= (m_lastFireTime + transitionDurationMs))
                            {

                                Cue nextCue = null;
                                // The write lock covers both choosing the next non-skipped cue and
                                // moving the selection to it. Firing is requested only after the
                                // lock is released.
                                using (this.m_cueListLock.Write("AutomationActionThread"))
                                {

                                    int? nextCueIndex = NextNonSkippedCueIndex(CurrentCueIndex);

                                    // At the last usable cue there is no next index, so nothing
                                    // fires, but the timing is still cleared below and does not
                                    // repeat.
                                    if (nextCueIndex != null)
                                    {
                                        SelectedCueIndex = (int)nextCueIndex;
                                        nextCue = m_cueList[(int)nextCueIndex];
                                    }
                                }

                                if (nextCue != null)
                                {
                                    // A fresh CueFireStats is started before the request, so the
                                    // FireBegin and FireRequested stamps from RequestFireCue land
                                    // in this record.
                                    this.CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };
                                    RequestFireCue(nextCue.UniqueId, "Transition Time");
                                }

                                // With m_lastFireTime at 0, later passes skip the timing block
                                // until something sets it again.
                                m_lastFireTime = 0;
                                m_transitionProgress = 0;
                                RequestUpdateDisplays(ItemsToUpdate.CurrentCueTransitionProgress);
                            }
                            else
                            {
                                // Timing: calculate progress.

                                int lastTransitionPercent = (int)(m_transitionProgress * 100);

                                // Progress is the elapsed fraction. For example, 1234 ms into a
                                // 5000 ms transition gives 0.2468, shown as 24 percent.
                                m_transitionProgress = (double)(Environment.TickCount - m_lastFireTime) / (double)transitionDurationMs;

                                int transitionPercent = (int)(m_transitionProgress * 100);

                                // Displays are asked to update only when the whole percentage
                                // changes, so a transition sends about a hundred progress
                                // refreshes rather than one per 20 ms pass.
                                if (lastTransitionPercent != transitionPercent)
                                {
                                    RequestUpdateDisplays(ItemsToUpdate.CurrentCueTransitionProgress);
                                }
                            }

                        }
                        else
                        {
                            // Time isn't in use. Ensure there's nothing on display.
                            m_lastFireTime = 0;
                            // The current cue has no automatic transition, so the timing is
                            // dropped and the next passes fall into the branches below.
                            m_transitionProgress = 0;
                            RequestUpdateDisplays(ItemsToUpdate.CurrentCueTransitionProgress);

                        }
                    }
                    else if(wasTiming || m_transitionProgress>0)
                    {
                        // Time isn't in use. Ensure there's nothing on display.
                        m_lastFireTime = 0;
                        // Runs once after timing stops or is bypassed. It clears wasTiming and the
                        // progress, so later passes take the quiet branch without more display
                        // requests.
                        m_transitionProgress = 0;
                        wasTiming = false;
                        RequestUpdateDisplays(ItemsToUpdate.CurrentCueTransitionProgress);
                    }
                    else
                    {
                        // There is nothing to show, so the fields are reset without sending a
                        // display request on every 20 ms pass.
                        m_lastFireTime = 0;
                        m_transitionProgress = 0;
                    }

                    if (!m_cueManagerLoading && !m_cueManagerClearing)
                    {
                        AutoCmd cmd;
                        // m_cueToFire is a single slot. The command is taken and the slot emptied
                        // under m_cueToFireLock, so a request made before this point has replaced
                        // any earlier one, and a request made afterwards waits for the next pass.
                        lock (this.m_cueToFireLock)
                        {
                            cmd = m_cueToFire;  // capture 
                            m_cueToFire = null;
                        }
                        if (cmd != null)
                        {
                            this.CueFireStats.AutoThreadGetsFire = Environment.TickCount;
                            // A snapshot still firing from an earlier command is stopped first,
                            // and m_previousFireCancelled records that it was cut short. The
                            // thread then pauses 100 ms before issuing the new command.
                            if (SnapshotManager.Instance.Firing())
                            {
                                m_previousFireCancelled = true;
                                SnapshotManager.Instance.StopFiring();
                                Thread.Sleep(100);
                            }
                            this.CueFireStats.AutoThreadCallsFire = Environment.TickCount;

                            // A command that is neither an undo nor a fire has still been taken
                            // from the slot, so it is dropped.
                            if (cmd is UndoFireAutoCmd)
                            {
                                UndoFire();
                            }
                            else if (cmd is FireAutoCmd)
                            {
                                FireCue(cmd as FireAutoCmd);
                            }
                        }
                    }

                    // Filter optimisation runs only on passes where no fire is indicated or in
                    // progress and the list is neither loading nor clearing.
                    if ((!FiringIndicated()) && (!Firing()) && (!m_cueManagerLoading && !m_cueManagerClearing))
                    {
                        OptimiseFilters();
                    }

                    if (!DisplayInhibited())
                    {
                        // While firing, the progress and status displays are refreshed on every
                        // pass. One more refresh follows the first pass that sees firing stopped,
                        // so the final state is shown.
                        if (Firing())
                        {
                            lastFiring = true;
                            RequestUpdateDisplays(ItemsToUpdate.CurrentCueFireProgress, ItemsToUpdate.FiringStatus);
                        }
                        else if (lastFiring)
                        {
                            lastFiring = false;
                            RequestUpdateDisplays(ItemsToUpdate.CurrentCueFireProgress, ItemsToUpdate.FiringStatus);
                        }
                    }


                }

                catch (Exception ex)
                {
                    // The exception is logged and the loop goes on to its next pass, unless
                    // ProcessUtil.UnhandledExceptionsTerminateProcess is set, in which case it is
                    // rethrown out of the thread.
                    s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("AutomationActionThread: Got exception: {0}", ex));

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selection back onto the cue at CurrentCueIndex. In preview mode it leaves
        /// preview mode instead of selecting anything.
        /// </summary>
        private void SelectCurrentCue()
        {
            if (!PreviewModeEnabled)
            {
                using (m_cueListLock.Write("SelectCurrentCue"))
                {
                    SelectCue(m_cueList[CurrentCueIndex].UniqueId);
                }
            }
            else 
            {
                // There are issues with representing which cue is next/current where in preview mode a particular preview cue, which may have nothing to do with the list within.
                // In this case, dismiss preview mode entirely.
                m_exitViaHomeBtn = true;
                // m_exitViaHomeBtn is already set when SetPreviewMode runs.
                SetPreviewMode(false);
            }
        }



        /// <summary>
        /// Queues a fire of the cue with uniqueId for the automation thread and wakes it, returning
        /// without waiting for the fire. The new command replaces any fire or undo still pending,
        /// so only the last request before the thread picks it up is carried out.
        /// </summary>
        public void RequestFireCue(int uniqueId, string reason, bool inhibitAutoTransition=false, FireMode? fireMode=null, Snapshot changesSnap=null, ThreadPriority priority = ThreadPriority.Normal)
        {

            // FireBegin and FireRequested bracket the queueing in the current CueFireStats. The
            // automation thread later adds AutoThreadGetsFire and AutoThreadCallsFire.
            this.CueFireStats.FireBegin = Environment.TickCount;

            lock (this.m_cueToFireLock)
            {
                FireAutoCmd fireCmd = new FireAutoCmd()
                    {
                        Reason = reason,
                        Priority = priority
                    };

                if (fireMode != null)
                {
                    fireCmd.FireMode = (FireMode)fireMode;
                }
                else
                {
                    // Without an explicit mode, CrossfadeBypass selects FireImmediate; otherwise
                    // the fire crossfades to its destination.
                    fireCmd.FireMode = CrossfadeBypass? FireMode.FireImmediate : FireMode.CrossfadeToDestination;
                }

                fireCmd.CueId = uniqueId;
                fireCmd.InhibitAutoTransition = inhibitAutoTransition;
                fireCmd.ChangesSnap = changesSnap;
                m_cueToFire = fireCmd;
            }
            m_waitForAction.Set();

            this.CueFireStats.FireRequested = Environment.TickCount;
        }

        /// <summary>
        /// Queues an undo in the same single slot, replacing any pending fire request, and wakes
        /// the automation thread, which then calls UndoFire.
        /// </summary>
        private void RequestUndoFire()
        {
            lock (this.m_cueToFireLock)
            {
                m_cueToFire = new UndoFireAutoCmd();
            }
            m_waitForAction.Set();

        }



        /// <summary>
        /// Fires the given cue when inputActionUniqueId matches its trigger time or one of its
        /// configured input actions, selecting the cue before the fire is queued. A trigger-time
        /// match takes precedence and returns at once; otherwise action numbers 0 to 2 are each
        /// checked unless bypassed.
        /// </summary>
        public void InputActionRequestFireCue(int cueUniqueId, int inputActionUniqueId)
        {
            // Input actions that arrive between a project preclear and the following open or load
            // are dropped rather than queued.
            if (m_inhibitInputActionsDuringProjectLoadClear)
            {
                return;
            }

            // CueIsSkipped and FindIndexByUniqueId take m_cueListLock for reading while this write
            // section is held on the same thread, so the lock has to allow that nesting.
            using (m_cueListLock.Write("InputActionRequestFireCue"))
            {
                // CueIsSkipped reports an unknown id as skipped, so an unknown cue returns here
                // without any trace.
                if (!CueIsSkipped(cueUniqueId))
                {
                    int? selectedCueIndex = FindIndexByUniqueId(cueUniqueId);
                    if (selectedCueIndex != null)
                    {
                        Cue cue = m_cueList[(int)selectedCueIndex];
                        // A trigger time counts only when its Uid equals the incoming action id
                        // and BypassTriggerTimes is off.
                        if ((cue.TriggerTime != null) && (cue.TriggerTime.Uid == inputActionUniqueId) && !BypassTriggerTimes)

                        {
                            this.CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };

                            SelectedCueIndex = (int)selectedCueIndex;
                            RequestFireCue(cueUniqueId, "Trigger Time");
                            return;
                        }

                        else
                        {
                            // The loop does not stop at the first match. If several actions match,
                            // each one resets CueFireStats and queues a fire of the same cue, and
                            // the single command slot keeps the last of them.
                            for (int actionNumber = 0;
                                actionNumber < 3;
                                actionNumber++)
                            {
                                if (!BypassInputActions[actionNumber])
                                {
                                    if (cue.InputActions.ActionIsConfigured(actionNumber, inputActionUniqueId))
                                    {
                                        this.CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };

                                        SelectedCueIndex = (int)selectedCueIndex;
                                        RequestFireCue(cueUniqueId, "Input Action");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "InputActionRequestFireCue: failed to find Cue with ID {0}", cueUniqueId);
                    }
                }
            }
        }


        /// <summary>
        /// The write lock keeps SelectedCueIndex and the list stable while the selected cue's
        /// UniqueId is read for the request.
        /// </summary>
        private void FireSelectedCue(string reason)
        {

            using (m_cueListLock.Write("FireSelectedCue"))
            {
                RequestFireCue(m_cueList[SelectedCueIndex].UniqueId, reason );
            }
        }


        /// <summary>
        /// Caches the received timecode frame rate, which the automation thread uses to turn
        /// AutoTransitionTime into milliseconds.
        /// </summary>
        private void CurrentFrameRateValueChanged(Object sender, EventArgs e)
        {
            m_currentFrameRate = m_currentFrameRate = SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate();
        }

        //----------------------------------------------------------------------
        // disable/enable automation when Project opens (or other operation causes client linkup)
        // and close audio state as result

        private void DisableAutomationBeforeProjectClearLoad()
        {
            // m_projectLoadingOrClearing stops transition timing in the automation thread, and
            // m_inhibitInputActionsDuringProjectLoadClear makes InputActionRequestFireCue ignore
            // incoming actions.
            m_projectLoadingOrClearing = true;
            m_checkForUserInput = false;

            m_inhibitInputActionsDuringProjectLoadClear = true;

            // No requests to update displays, while clearing / loading, as the displays could get objects with invalid.
            // Can't depend on the transient hints from Cue Manager load/clear.
            DisableAllDisplays();

            // A snapshot that is still firing is stopped before the project changes.
            if (SnapshotManager.Instance.Firing())
            {
                SnapshotManager.Instance.StopFiring();
            }

        }

        private void EnableAutomationAfterProjectClearLoad()
        {
            // Got a new project

            m_projectLoadingOrClearing = false;

            // The flags are cleared before displays are re-enabled and refreshed, so the refresh,
            // the pending-changes check and the roller trigger all run with automation active
            // again.
            m_checkForUserInput = true;
            m_inhibitInputActionsDuringProjectLoadClear = false;

            EnableAllDisplays();
            UpdateAllDisplays();
            TriggerCheckForPendingChanges();

            TriggerRollerThread();
        }
        //============================================================
        //                     Callback Implementation
        //============================================================

        public void DoCallback(ProxyClientDetails details, CallbackOpType callbackOpType, CommandType serverCommandType)
        {
            // In this state, we don't wish to respond to requests to update display
            // as display configuration and cleanup takes place, and could try to access
            // to resources that arte in mid-change

            // Disable automation before cue manager is cleared.
            if (details.Type == ComponentType.CueAutomation)
            {
                // Only notifications for the CueAutomation component are handled. Close and the
                // two preclear kinds disable automation, while Open, Load and OpenCancelled enable
                // it again, so a cancelled open after a preclear still restores automation. Other
                // operation types change nothing.
                if ((callbackOpType == CallbackOpType.Close) ||
                    (callbackOpType == CallbackOpType.OpenPreclear) ||
                    (callbackOpType == CallbackOpType.LoadPreclear))
                {
                    DisableAutomationBeforeProjectClearLoad();
                }
                if ((callbackOpType == CallbackOpType.Open) ||
                    (callbackOpType == CallbackOpType.Load) ||
                    (callbackOpType == CallbackOpType.OpenCancelled))
                {
                    EnableAutomationAfterProjectClearLoad();
                }
            }
        }

        /// <summary>
        /// The change is logged with the previous LockMode before that value is replaced.
        /// </summary>
        public void SetLockMode(CueLockMode lockMode)
        {
            s_infoTrace.TraceEvent(TraceEventType.Information, 0,
                string.Format("Lock Mode has been changed to {0} from {1}", lockMode, LockMode));
            LockMode = lockMode;
        }
        /// <summary>
        /// In All mode every cue is unlocked, in Editor mode the result follows cue.Locked, and in
        /// Engine mode no cue is unlocked. For any other LockMode value, both this method and
        /// IsCueLocked return false.
        /// </summary>
        private bool IsCueUnLocked(Cue cue)
        {
            return LockMode == CueLockMode.All
                   || (LockMode == CueLockMode.Editor && !cue.Locked);
        }
        /// <summary>
        /// Counterpart of IsCueUnLocked: Engine locks every cue, and Editor defers to cue.Locked.
        /// </summary>
        private bool IsCueLocked(Cue cue)
        {
            return LockMode == CueLockMode.Engine
                   || (LockMode == CueLockMode.Editor && cue.Locked);
        }

        //============================================================
        //                     IDisposable Support
        //============================================================

        public void Dispose()
        {
            // Runs the managed cleanup, then GC.SuppressFinalize removes this object from
            // finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Under the write lock, handlers are detached from the selected-cue filters, and
                // every cue is retired, disposed and then removed from the list.
                using (m_cueListLock.Write("Dispose"))
                {

                    this.m_selectedCueSceneFilter.FilterChanged -= this.SelectedSceneFilterChanged;
                    this.m_selectedCueSceneFilter.DisplayChanged -= this.SelectedSceneFilterDisplayChanged;
                    this.m_seletedCueCrossfadeFilter.FilterChanged -= this.SelectedCueCrossfadeFilterChanged;


                    if (m_cueList != null)
                    {
                        // Dispose each filter, as it it disposes of various automation subscriptions, so preventing
                        // onward action.
                        foreach (Cue c in m_cueList)
                        {
                            // RetireOldCue runs before c.Dispose for each cue.
                            RetireOldCue(c);    // disposes of per-cue filters.

                            // nb each filter has an automation subscription, so ensure it's disposed of.

                            c.Dispose();

                        }

                        this.m_cueList.Clear();
                    }
                }


                // The wait handles are disposed after the list has been cleared, outside the lock.
                m_waitForAction.Dispose();
                m_waitForDisplayUpdateRequired.Dispose();
                m_waitForRollupRequired.Dispose();
                m_waitForOptimisationNeeded.Dispose();
                m_waitForChanges.Dispose();

                // The cue list lock is disposed last, because the cue cleanup above runs inside
                // it.
                m_cueListLock.Dispose();
            }
        }

        //============================================================
        // Automation
        //============================================================

        private int CueListLength()
        {
            // Reads Count without taking m_cueListLock.
            return m_cueList.Count;
        }

        private bool CueIsSkipped(int uniqueId)
        {
            // Defaults to true, so a uniqueId not in the list is reported as skipped. SkipBypass
            // makes every listed cue count as not skipped.
            bool skip = true;

            using (m_cueListLock.Read("CueIsSkipped"))
            {
                Cue cue = FindCueByUniqueId(uniqueId);
                if (cue != null)
                {
                    skip = !SkipBypass && cue.Skip;
                }
            }
            return skip;
        }

        private int? FindFirstNonRolledNonSkippedCueIndex()
        {
            using (m_cueListLock.Read("FindFirstNonRolledCue"))
            {
                for (int cueIndex = 0; cueIndex < m_cueList.Count; cueIndex++)
                {
                    // A cue counts as rolled only when both RolledUpFilter and RolledUpSnapshot
                    // are set. The first cue missing either one and not marked Skip is returned;
                    // Skip is read directly here, so SkipBypass does not apply.
                    if (!(m_cueList[cueIndex].RolledUpFilter != null && m_cueList[cueIndex].RolledUpSnapshot != null))
                    {
                        if (!m_cueList[cueIndex].Skip)
                        {
                            return cueIndex;
                        }
                    }
                }
            }
            return null;
        }

        //
        // NextNonSkippedCueIndex
        //
        private int? NextNonSkippedCueIndex(int idx)
        {
            int? retval = null;

            using (m_cueListLock.Read("NextNonSkippedCueIndex"))
            {
                ++idx;
                // The scan stops at the last index rather than past it, and the test after the
                // loop decides whether that last cue is usable. Example with 5 cues, idx 1, and
                // cues 2 and 3 skipped: the scan visits 2 and 3 and stops at 4, which is returned
                // if not skipped and gives null otherwise. An idx already at the last cue moves to
                // Count and yields null.
                for (; ((idx < (m_cueList.Count - 1)) && (m_cueList[idx].Skip && !SkipBypass)); ++idx)
                {
                }

                if (idx < m_cueList.Count)
                {
                    if (!m_cueList[idx].Skip || SkipBypass)
                    {
                        retval = idx;
                    }
                }
            }
            return retval;
        }

        // Casually returns the index of next cue, including those that skipped and locked.
        private int? NextCueIdx(int idx)
        {

            using (m_cueListLock.Read("NextCueIdx"))
            {
                // Returns idx + 1 whenever it lies inside the list, whatever its Skip or lock
                // state.
                ++idx;

                if (idx < m_cueList.Count)
                {
                    return idx;
                }
            }
            return null;
        }

        private int? NextNonSkippedCueId(int uniqueId)
        {
            int? retval = null;

            using (m_cueListLock.Read("NextNonSkippedCueId"))
            {
                // Translates the id to an index, steps with NextNonSkippedCueIndex and translates
                // back to an id. An unknown id or no following usable cue yields null.
                int? idx = FindIndexByUniqueId(uniqueId);
                if (idx != null)
                {
                    int? findIdx = NextNonSkippedCueIndex((int)idx);
                    if (findIdx != null)
                    {
                        retval = m_cueList[(int)findIdx].UniqueId;
                    }
                }
            }
            return retval;
        }

        // returns next unlocked cue
        private int? NextNonLockedCueIdx(int idx)
        {
            // In Engine mode every cue counts as locked, so there is nothing to find.
            if (LockMode == CueLockMode.Engine)
            {
                // engine lock log is active, get out, nothing to select
                return null;
            }

            int? retval = null;

            using (m_cueListLock.Read("NextNonLockedCueIdx"))
            {
                ++idx;
                // Uses the same bounded scan as NextNonSkippedCueIndex, stepping over cues that
                // IsCueLocked reports. The final IsCueUnLocked test rejects the last cue if it is
                // locked.
                for (; ((idx < (m_cueList.Count - 1)) && IsCueLocked(m_cueList[idx])); ++idx)
                {
                }

                if (idx < m_cueList.Count && IsCueUnLocked(m_cueList[idx]))
                {
                    retval = idx;
                }
            }
            return retval;
        }


        private int? NextNonSkippedOrLockedCueIndex(int idx)
        {
            // Same Engine-mode early exit as NextNonLockedCueIdx.
            if (LockMode == CueLockMode.Engine)
            {
                // engine lock log is active, get out, nothing to select
                return null;
            }

            int? retval = null;

            using (m_cueListLock.Read("NextNonSkippedOrLockedCueIndex"))
            {
                ++idx;
                // Steps over cues that are skipped (unless SkipBypass) or locked. A returned cue
                // must be both unskipped and unlocked.
                for (; ((idx < (m_cueList.Count - 1)) && ((m_cueList[idx].Skip && !SkipBypass) || IsCueLocked(m_cueList[idx]))); ++idx)
                {
                }

                if (idx < m_cueList.Count)
                {
                    if ((!m_cueList[idx].Skip || SkipBypass) && IsCueUnLocked(m_cueList[idx]))
                    {
                        retval = idx;
                    }
                }
            }
            return retval;
        }
        //
        // PreviousNonSkippedCueIdx
        //
        private int? PreviousNonSkippedCueIdx(int idx)
        {
            int? retval = null;

            using (m_cueListLock.Read("PreviousNonSkippedCueIdx"))
            {
                --idx;
                // The backward scan stops at index 0, and the test after it decides whether cue 0
                // is usable; an idx of 0 on entry becomes -1 and returns null. Example: from idx 4
                // with cues 3 and 2 skipped, the scan stops at 1.
                for (; ((idx > 0) && (m_cueList[idx].Skip && !SkipBypass)); --idx)
                {
                }

                if (idx >= 0)
                {
                    if (!m_cueList[idx].Skip || SkipBypass)
                    {
                        retval = idx;
                    }
                }
            }
            return retval;
        }

        // Casually returns the index of the previous cue, including those that skipped and locked.
        private int? PreviousCueIdx(int idx)
        {
            using (m_cueListLock.Read("PreviousCueIdx"))
            {
                // Returns idx - 1 whenever it is not negative, ignoring Skip and locks.
                --idx;

                if (idx >= 0)
                {
                    return idx;
                }
            }
            return null;
        }

        private int? PreviousNonSkippedOrLockedCueIdx(int idx)
        {
            // Same Engine-mode early exit as the other lock-aware finders.
            if (LockMode == CueLockMode.Engine)
            {
                // engine lock log is active, get out, nothing to select
                return null;
            }

            int? retval = null;

            using (m_cueListLock.Read("PreviousNonSkippedOrLockedCueIdx"))
            {
                --idx;
                // Backward counterpart of NextNonSkippedOrLockedCueIndex, with the same stop at
                // index 0 followed by a final usability test.
                for (; ((idx > 0) && ((m_cueList[idx].Skip && !SkipBypass) || IsCueLocked(m_cueList[idx]))); --idx)
                {
                }

                if (idx >= 0)
                {
                    if ((!m_cueList[idx].Skip || SkipBypass) && IsCueUnLocked(m_cueList[idx]))
                    {
                        retval = idx;
                    }
                }
            }
            return retval;
        }

        // returns previous unlocked cue
        private int? PreviousNonLockedCueIdx(int idx)
        {
            // Same Engine-mode early exit as NextNonLockedCueIdx.
            if (LockMode == CueLockMode.Engine)
            {
                // engine lock log is active, get out, nothing to select
                return null;
            }

            int? retval = null;

            using (m_cueListLock.Read("PreviousNonLockedCueIdx"))
            {
                --idx;
                // Backward counterpart of NextNonLockedCueIdx. The final IsCueUnLocked test also
                // covers cue 0.
                for (; ((idx > 0) && IsCueLocked(m_cueList[idx])); --idx)
                {
                }

                if (idx >= 0 && IsCueUnLocked(m_cueList[idx]))
                {
                    retval = idx;
                }
            }
            return retval;

        }

        //=============================================================
        //              Selected Cue Processing
        //=============================================================

        private void SelectNextCue(bool selectSkippedCues=false, bool selectLockedCues=true)
        {

            // The two flags pick one of four finders. With skipped and locked cues both allowed,
            // it takes the plain next cue; with skipped only, the next unlocked cue; with locked
            // only (the default), the next non-skipped cue; with neither, the next non-skipped
            // unlocked cue. A null result, such as at the list end, leaves the selection
            // unchanged.
            using (m_cueListLock.Write("SelectNextCue"))
            {
                int? cueIndex;
                if (selectSkippedCues)
                {
                    if (selectLockedCues)
                    {
                        cueIndex = NextCueIdx(SelectedCueIndex);
                    }
                    else
                    {
                        cueIndex = NextNonLockedCueIdx(SelectedCueIndex);
                    }
                }
                else
                {
                    if (selectLockedCues)
                    {
                        cueIndex = NextNonSkippedCueIndex(SelectedCueIndex);
                    }
                    else
                    {
                        cueIndex = NextNonSkippedOrLockedCueIndex(SelectedCueIndex);
                    }
                }
                if (cueIndex != null)
                {
                    SelectCue(m_cueList[(int)cueIndex].UniqueId);
                }
            }
        }

        private void SelectPreviousCue(bool selectSkippedCues=false, bool selectLockedCues=true)
        {
            // Makes the same four-way choice as SelectNextCue, using the backward finders.
            using (m_cueListLock.Write("SelectPreviousCue"))
            {
                int? cueIndex;
                if (selectSkippedCues)
                {
                    if (selectLockedCues)
                    {
                        cueIndex = PreviousCueIdx(SelectedCueIndex);
                    }
                    else
                    {
                        cueIndex = PreviousNonLockedCueIdx(SelectedCueIndex);
                    }
                }
                else
                {
                    if (selectLockedCues)
                    {
                        cueIndex = PreviousNonSkippedCueIdx(SelectedCueIndex);
                    }
                    else
                    {
                        cueIndex = PreviousNonSkippedOrLockedCueIdx(SelectedCueIndex);
                    }
                }
                if (cueIndex != null)
                {
                    SelectCue(m_cueList[(int)cueIndex].UniqueId);
                }
            }
        }

        //=============================================================
        //              Modification of Internal List
        //=============================================================

        //
        // Insert into Cue List
        //
        public bool InsertIntoCueList(int index, Cue cue)
        {
            using (m_cueListLock.Write("InsertIntoCueList"))
            {
                // The index may equal Count, which appends. Anything outside 0 to Count is
                // reported through the trace and the status bar, and returns false without
                // changing the list.
                if (index < 0 || index > m_cueList.Count)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("InsertIntoCueList: Invalid insert index {0} for list of length {1}", index, m_cueList.Count));
                    StatusBar.SendErrorMessage(new ErrorMsgEventArgs("Failed to insert Cue into list as index is out-of-range.", MsgAssignerArgs.StatusMessageDuration.Long));
                    return false;
                }
                else
                {
                    // Duplicate UniqueIds are refused, because the lookups by id return only the
                    // first match.
                    if (FindCueByUniqueId(cue.UniqueId) != null)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("InsertIntoCueList: List already contains an Cue with UniqueId {0}", cue.UniqueId));
                        StatusBar.SendErrorMessage(new ErrorMsgEventArgs(string.Format("Failed to insert Cue into list as one with the same identity ({0}) is there.", cue.UniqueId), MsgAssignerArgs.StatusMessageDuration.Long));
                        return false;
                    }
                    m_cueList.Insert(index, cue);
                    return true;
                }
            }
        }

        //
        // Add to Cue List
        //
        public void AddToCueList(Cue cue)
        {
            using (m_cueListLock.Write("AddToCueList"))
            {
                // A duplicate id is checked here with PriroraAssert instead of the traced false
                // return that InsertIntoCueList uses.
                PriroraAssert.Assert(FindCueByUniqueId(cue.UniqueId) == null, string.Format("Cue with the same identity ({0}) is already in list.", cue.UniqueId));

                m_cueList.Add(cue);
            }
        }

        //
        // Find the Cue with the specified uniqueId
        //

        public Cue FindCueByUniqueId(int uniqueId)
        {
            using (m_cueListLock.Read("FindCueByUniqueId"))
            {
                // List.Find returns the first cue with this id, or null when none matches.
                return m_cueList.Find(c => c.UniqueId == uniqueId);
            }
        }
        //
        // Find the Cue with the specified identity
        //
        private Cue FindCueByRoutingId(ushort routingId)
        {
            using (m_cueListLock.Read("FindCueByRoutingId"))
            {
                // The same lookup keyed on RoutingId, returning null when no cue has it.
                return m_cueList.Find(c => c.RoutingId == routingId);
            }
        }

        //
        // Find the Cue with the specified list index
        //
        private Cue FindCueByIndex(int index)
        {
            using (m_cueListLock.Read("FindCueByIndex"))
            {
                // An out-of-range index yields null instead of throwing.
                if (index >= 0 && index < m_cueList.Count)
                {
                    return m_cueList[index];
                }
            }
            return null;
        }

        //
        // Find the list index of the Cue with the specified uniqueId
        //
        private int? FindIndexByUniqueId(int uniqueId)
        {
            int? retval = null;
            using (m_cueListLock.Read("FindIndexByUniqueId"))
            {
                // FindIndex gives -1 when the id is absent, which is mapped to null here.
                int index = m_cueList.FindIndex(c => c.UniqueId == uniqueId);
                if (index != -1)
                {
                    retval = index;
                }
            }
            return retval;
        }

        /// <summary>
        /// Moves SelectedCueIndex to the cue with uniqueId, doing nothing if that cue is already
        /// selected. InhibitDisplay and AllowDisplay bracket the change, and the finally block lets
        /// displays run again even if the lookup throws. An unknown id is traced and the selection
        /// stays as it was.
        /// </summary>
        internal void SelectCue(int uniqueId)
        {
            // The SelectedCueId comparison is made before the write lock is taken.
            if (SelectedCueId != uniqueId)
            {
                using (m_cueListLock.Write("SelectCue"))
                {
                    this.InhibitDisplay();

                    try
                    {
                        int? newIndex = FindIndexByUniqueId(uniqueId);
                        if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            s_trace.TraceEvent(TraceEventType.Information, 0,
                                "Select cue index {0}", newIndex);
                        }

                        if (newIndex != null)
                        {
                            SelectedCueIndex = (int)newIndex;                            
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to select.");
                        }

                    }
                    finally
                    {
                        this.AllowDisplay();
                    }
                }
            }
        }


        /// <summary>
        /// Finds the cue through FindCueByUniqueId, whose read lock is already released when Name
        /// is set. A cue-list and selected-text refresh is requested whether or not the cue was
        /// found.
        /// </summary>
        internal void RenameCue(int uniqueId, string newName)
        {
            Cue cue = FindCueByUniqueId(uniqueId);

            if (cue != null)
            {
                cue.Name = newName;
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to rename.");
            }
            RequestUpdateDisplays( ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueText );
        }


    }
}
