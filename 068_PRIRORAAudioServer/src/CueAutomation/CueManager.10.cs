/*
 * Puts the cue list into a preview mode and takes it back out, and saves the cue list's settings
 * as a project item. Entering preview does several things: it forces the DSPs to disconnect,
 * pauses background save and check, and stores the project and pending changes as mementos. It
 * also clones the active cue's scene, remembers the current and selected cue indices and every
 * bypass setting, and then forces those bypasses on. Exiting loads the mementos, recalls the
 * project, restores the current cue and fires its scene over the cloned scene with the saved
 * changes, then restores the bypasses and resumes saving. Exit reads every field that entry
 * writes, so the two must run as a pair. Saving waits for firing to stop, reads both cue indices
 * under the cue list read lock and wraps the settings in a memento.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.ProjectLib;
using PRIRORA.GpiLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.Assigner;
using PRIRORA.IOActionManagement;
using PRIRORA.StatusBarLib;
using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Common;
using PRIRORA.Utils.Prirora.Console.Processing;
using System.Runtime.CompilerServices;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Order matters: the project and changes are captured before anything fires, so they
        /// describe the show as it was before preview. The bypasses are forced on only after their
        /// old values are copied.
        /// </summary>
        private void EnterPreviewMode()
        {
            // The check runs before any state is changed, so a system without preview support
            // touches nothing.
            PriroraAssert.Assert(Options.Options.CueAutomationSupportsPreview, "This system does not support Preview");

            s_previewTrace.TraceEvent(TraceEventType.Information, 0, 
                $"Enter Preview Mode Current - {CurrentCueId} at {m_currentCueIndex}, Selected - {SelectedCueId} at {m_selectedCueIndex}");

           
            // Environment.TickCount is in milliseconds and wraps, but the difference of two
            // readings still gives the elapsed time for spans shorter than about 24.9 days.
            var inttm1 = Environment.TickCount;

            // Every InhibitDisplay here is paired with AllowDisplay in the finally block, so
            // displays are allowed again even when a step in between throws.
            this.InhibitDisplay();
            try
            {
                // disconnect the DSPs if they are connected
                m_previewForcesDspDisconnect = true;
                // The flag is set before the event is raised, so any listener that asks for DSP
                // connection permission in its handler already sees the forced disconnect.
                this.DspConnectionPermittedChanged?.Invoke();

                // suspend background save and check
                ((Server)ProjectHolder.Instance.TheServer).BackgroundCtrl.SuspendBackgroundCheckAndSave(true, "Preview");

                // store current memory size to prove we're using less when we finish
                long startMemorySize = Process.GetCurrentProcess().PrivateMemorySize64;

                // store selected and current cue indices
                m_previewSelectedCueIndex = SelectedCueIndex;
                // Both indices are taken before the selected cue is fired below. ExitPreviewMode
                // restores the current cue from m_previewActiveCueIndex and, on a home-button
                // exit, the selection from the saved selected value.
                m_previewActiveCueIndex = CurrentCueIndex;

                // save project
                m_previewProjectSnapshotProjectItem.Save(out m_previewProjectMemento);

                // save changes
                m_previewChangesSnapshotProjectItem.Save(out m_previewChangesMemento);

                // Clone the Scene of the Active Preview cue as it's not cloned when Firing
                m_previewScene = (Scene)m_cueList[m_previewActiveCueIndex].Scene.Clone();

                m_lastCurrentCueUniqueId = 0;

                // enable transition backpass
                m_previewTransitionBypass = TransitionBypass;
                // Transition, crossfade and trigger-time bypass all follow one pattern: the old
                // value goes into an m_preview field, then the live setting is forced true.
                // ExitPreviewMode writes the saved values back only after the project and changes
                // have been recalled, so those restoring fires still run bypassed.
                TransitionBypass = true;

                // enable crossfade bypass
                m_previewCrossfadeBypass = CrossfadeBypass;
                CrossfadeBypass = true;

                m_previewBypassTriggerTimes = BypassTriggerTimes;
                BypassTriggerTimes = true;

                // bypass all input actions
                m_previewBypassInputActions = new bool[BypassInputActions.Length];
                // The values are copied into a fresh array rather than keeping a reference, so
                // forcing the live array to all-bypassed cannot alter the saved states. On exit,
                // CopyTo writes them back into the live array, which must be at least as long as
                // this copy or CopyTo throws.
                BypassInputActions.CopyTo(m_previewBypassInputActions, 0);
                BypassAllInputActions(true);

                // bypass all output actions
                m_previewBypassOutputActions = new bool[BypassOutputActions.Length];
                BypassOutputActions.CopyTo(m_previewBypassOutputActions, 0);
                BypassAllOutputActions(true);

                // if not recalling the active cue then fire the selected cue
                if (CurrentCueIndex != SelectedCueIndex)
                {
                    s_previewTrace.TraceEvent(TraceEventType.Information, 0, 
                        $"Enter preview: Firing selected cue to become the preview cue.");
                    // A new CueFireStats gives this fire its own start time instead of carrying
                    // over timings from an earlier fire.
                    CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };
                    RequestFireCue(SelectedCueId, "Enter Preview Setting preview as selected cue", true, FireMode.InstantFire);
                }

                // request changes be shown as current changes
                RequestUpdateDisplays(ItemsToUpdate.PreviewMode, ItemsToUpdate.CueList, ItemsToUpdate.UndoFire, ItemsToUpdate.CurrentCueHasChanges);

                // The memory change is reported in decimal megabytes with integer division. For
                // example, a rise of 2,500,000 bytes is logged as 2 MB, and a fall gives a
                // negative number.
                long endMemorySize = Process.GetCurrentProcess().PrivateMemorySize64;

                var inttm2 = Environment.TickCount;

                s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"Memory increase was {(endMemorySize - startMemorySize) / 1000000} MB, enter preview took {inttm2 - inttm1}");
            }
            finally
            {
                AllowDisplay();    
            }

            // Cleared after each entry so the new preview session starts with no home-button exit
            // recorded. ExitPreviewMode checks this flag to decide whether to reselect the
            // original cue.
            m_exitViaHomeBtn = false;
        }

        /// <summary>
        /// Undoes EnterPreviewMode in a fixed order. It loads both mementos, invalidates rolled-up
        /// snapshots, recalls the project, restores the current cue index, and fires that cue's
        /// scene over the cloned preview scene with the saved changes. After that it optionally
        /// reselects the original cue and restores the bypass settings.
        /// </summary>
        private void ExitPreviewMode()
        {
            PriroraAssert.Assert(Options.Options.CueAutomationSupportsPreview, "This system does not support Preview");

            s_previewTrace.TraceEvent(TraceEventType.Information, 0,
                $"Exit Preview Mode Current - {CurrentCueId} at {m_currentCueIndex}, Selected - {SelectedCueId} at {m_selectedCueIndex}");

            var intTimeStart = Environment.TickCount;

            // lets other components know we are exiting preview and we don't
            // want to change the CurrentCueIndex as it looks up the Snapshot
            m_isExitingPreview = true;

            this.InhibitDisplay();
            try
            {
                // store current memory size to prove we're using less when we finish
                long startMemorySize = Process.GetCurrentProcess().PrivateMemorySize64;

                s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"Loading snapshots");
                // load project
                m_previewProjectSnapshotProjectItem.Load(m_previewProjectMemento);

                // load changes
                m_previewChangesSnapshotProjectItem.Load(m_previewChangesMemento);

                var intTimeLoad = Environment.TickCount;

                // Invalidate the Rolled up snapshots as we're about to overwrite them
                using (m_cueListLock.Write("RecallPreview"))
                {
                    // The write lock is held only for the invalidation. It is released before the
                    // project recall, because RecallPreviewProjectSnapshot takes the same write
                    // lock itself.
                    InvalidateRolledUpSnapshots();
                }

                s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"Recall Project");
                // recall project then set current cue from saved value and fire changes
                RecallSavedPreviewProject();

                var intTimeShow = Environment.TickCount;

                // set current to the original cue before we entered Preview.
                CurrentCueIndex = m_previewActiveCueIndex;

                s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"Recall Changes");
                RecallSavedPreviewChanges();

                var intTimeChanges = Environment.TickCount;

                // Only a home-button exit reselects the cue that was selected before preview.
                // Otherwise the selection is left wherever it ended up during preview.
                if (m_exitViaHomeBtn)
                {
                    s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"Exited via Home selecting cue ID {PreviewSelectedCueId}");
                    using (m_cueListLock.Write("ExitPreviewMode"))
                    {
                        SelectCue(PreviewSelectedCueId);
                    }
                }

                s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"After Home Current - {CurrentCueId} at {m_currentCueIndex}, Selected - {SelectedCueId} at {m_selectedCueIndex}");

                // restore transition bypass state
                TransitionBypass = m_previewTransitionBypass;
                CrossfadeBypass = m_previewCrossfadeBypass;
                BypassTriggerTimes = m_previewBypassTriggerTimes;
                // Both arrays are written back with CopyTo into the existing live arrays, so
                // anything holding those arrays sees the restored values.
                m_previewBypassInputActions.CopyTo(BypassInputActions, 0);
                m_previewBypassOutputActions.CopyTo(BypassOutputActions, 0);

                // Cleared again, as on entry, now that the current cue has changed back.
                m_lastCurrentCueUniqueId = 0;
                RequestUpdateDisplays(ItemsToUpdate.PreviewMode, ItemsToUpdate.CueList, ItemsToUpdate.CurrentCueHasChanges, ItemsToUpdate.UndoFire);

                // get rid of memento to save space
                if (!m_previewDiagnosticsEnabled)
                {
                    m_previewChangesMemento = null;
                    m_previewProjectMemento = null;
                }

                long endMemorySize = Process.GetCurrentProcess().PrivateMemorySize64;

                var intTimeEnd = Environment.TickCount;

                // Each phase is the gap between two tick readings. For example, start 1000, load
                // 1040, show 1300 and changes 1800 are logged as Load 40ms, Show 260ms and Changes
                // 500ms. Show includes the invalidation and the project recall.
                s_previewTrace.TraceEvent(TraceEventType.Information, 0,
                    $"Memory decrease was {(endMemorySize - startMemorySize) / 1000000} MB, " +
                    $"and exit took {intTimeEnd - intTimeStart}ms, Load Took {intTimeLoad - intTimeStart}ms, " +
                    $"Show took {intTimeShow - intTimeLoad}ms, Changes took {intTimeChanges - intTimeShow}ms");
            }
            finally
            {
                // Everything here runs even when a recall throws: displays are allowed, background
                // save is resumed, DSP connection is permitted again and the exit flag is cleared.
                AllowDisplay();

                // Restart background save and check
                ((Server)ProjectHolder.Instance.TheServer).BackgroundCtrl.SuspendBackgroundCheckAndSave(false, "Preview");
                m_previewForcesDspDisconnect = false;
                this.DspConnectionPermittedChanged?.Invoke();
                m_isExitingPreview = false;
            }
            m_exitViaHomeBtn = false;
            // The saved indices and the cloned scene are dropped only after
            // RecallSavedPreviewChanges has fired using m_previewScene.
            m_previewSelectedCueIndex = 0;
            m_previewActiveCueIndex = 0;

            m_previewScene = null;
        }

        // We have already grabbed the CueList write lock
        // So don't use the public methods that would try to re-lock it.
        // This means FindCueByInnieUniqueId should not be used.
        private void RecallSavedPreviewProject()
        {
            // recall project and current cue
            if (IncomingPreviewProjectSnapshot != null)
            {
                // Invalid mementos are purged before reconnecting, so AllReconnect works only on
                // what is left. A non-zero count is logged as an error, but the recall still goes
                // ahead.
                int count = IncomingPreviewProjectSnapshot.AllPurgeInvalidMementos();

                if (count > 0)
                {
                    s_previewTrace.TraceEvent(TraceEventType.Error, 0, $"Load: Purged {count} invalid mementos from the Preview Project Snapshot!");
                }

                IncomingPreviewProjectSnapshot.AllReconnect(false);

                // Verbose: Show whole recalled snapshot
                if (s_previewTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW PROJECT SNAPSHOT:");
                    IncomingPreviewProjectSnapshot.ShowMementos("    ");
                    s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW PROJECT SNAPSHOT END.");
                }

                RecallPreviewProjectSnapshot(IncomingPreviewProjectSnapshot);
            }
            else
            {
                // With no project snapshot nothing is recalled, but ExitPreviewMode still goes on
                // to restore the current cue and fire the changes.
                s_previewTrace.TraceEvent(TraceEventType.Error, 0, "Load: No preview project Snapshot to recall!");
            }
        }

        // We have already grabbed the CueList write lock
        // So don't use the public methods that would try to re-lock it.
        // This means FindCueByInnieUniqueId should not be used.
        // Uses m_currentChangesSnap instead of NextSnap/CurrentSnap for changes
        // The Preview Scene is passed directly to SnapshotManager. We don't use CurrentSnap etc
        private void RecallSavedPreviewChanges()
        {
            // Find Recalled Cue in Preview mode
            Cue currentCue = FindCueByUniqueId(PreviewActiveCueId);

            // If the originally active cue no longer exists, the fallback below fires the first
            // cue in the list, when the list holds one.
            if (currentCue != null)
            {
                // A missing changes snapshot is not an error here. The cue is still fired, and the
                // null changes snapshot is passed along to FireAsCurrentSnapshot.
                if (IncomingPreviewChangesSnapshot != null)
                {
                    int count = IncomingPreviewChangesSnapshot.AllPurgeInvalidMementos();

                    if (count > 0)
                    {
                        s_previewTrace.TraceEvent(TraceEventType.Error, 0, $"Load: Purged {count} invalid mementos from Preview Changes Snapshot.");
                    }

                    IncomingPreviewChangesSnapshot.AllReconnect(false);

                    // Verbose: Show whole recalled snapshot
                    if (s_previewTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CHANGES AFTER UPGRADE:");
                        IncomingPreviewChangesSnapshot.ShowMementos("    ");
                        s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CHANGES AFTER UPGRADE END.");
                    }
                }

                // Verbose: Show whole recalled snapshot
                if (s_previewTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CURRENT SNAP TO FIRE:");
                    currentCue.Scene.ShowMementos("     ");
                    s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CURRENT SNAP TO FIRE END.");
                }
				
                // Fire snap to recall armed mementos
                CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };
                // The cloned scene from EnterPreviewMode is passed as the first snapshot, next to
                // the cue's own scene, along with that clone's crossfade filter, the project
                // first-fire filter and the saved changes. FireSnapshotCompletes is given as the
                // completion callback.
                Singleton<SnapshotManager>.Instance.FireAsCurrentSnapshot(m_previewScene, currentCue.Scene,
                                                                          FireMode.InstantFire, CueFireStats, FireSnapshotCompletes,
                                                                          m_previewScene.CrossfadeFilter, m_projectFirstFireFilter,
                                                                          IncomingPreviewChangesSnapshot);
            }
            else
            {
                s_previewTrace.TraceEvent(TraceEventType.Error, 0, "Load: Failed to find current cue to fire on project load.");
                StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to find current cue to fire on project load.", MsgAssignerArgs.StatusMessageDuration.Short));

                CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };
                // With an empty cue list nothing is fired, but the error is still reported and
                // WaitForPreviewFire below still runs.
                if (m_cueList.Count > 0)
                {
                    RequestFireCue(m_cueList[0].UniqueId, "Preview ReLoad (failed to find cue to fire)", true, FireMode.InstantFire);
                }
            }

            //
            // Wait for autostore to finish otherwise the m_onFireCurrentSnapshot will be null in the FireSnap comletes
            // And the lighting for the armed changes will be disappear
            //
            WaitForPreviewFire();

            //
            // Ok to null this out now that current snapshot has been recalled
            //
            m_currentChangesSnap = null;
            // The exit flag is cleared here, earlier than ExitPreviewMode's finally block, so the
            // reselect and bypass restore that follow run with it false.
            m_isExitingPreview = false;

            // The check for pending changes runs only after the fire has settled and the changes
            // snap has been cleared.
            TriggerCheckForPendingChanges();

            // Very Verbose: Show whole recalled snapshot
            if (s_previewTrace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CURRENT SNAP AFTER FIRE:");
                if (currentCue == null)
                {
                    s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "     ***** There WAS NO CUE *****");
                }
                else
                {
                    currentCue.Scene.ShowMementos("     ");
                }

                s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CURRENT SNAP AFTER FIRE END.");

                s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CHANGES SNAP AFTER FIRE:");
                // The pending changes are read after the fire, so this trace shows what the recall
                // left behind.
                Snapshot currentChanges = GetPendingChangesSnapshot();
                if (currentChanges == null)
                {
                    s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "     No Changes");
                }
                else
                {
                    currentChanges.ShowMementos("     ");
                }
                s_previewTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW CHANGES SNAP AFTER FIRE END.");
            }
        }

        // only call from RecallSavedPreviewProject
        private void RecallPreviewProjectSnapshot(Snapshot snapshot)
        {
            // Inhibit display until fire complete
            InhibitDisplay();

            // stop the optimiser because audio paths are going to be recalled
            StopOptimiser();

            // lock out new fires with cueListLock
            // Prevents ExecuteFilterExpiry fired by a firing new project snapshot
            // planting a new filter in the scene while we recall in the middle
            // of a firing cue.
            //
            using (m_cueListLock.Write("RecallProjectSnapshot"))
            {
                // UnuseFilter is called in the finally block only when CheckReapplyAndUseFilter
                // returned true, so a filter that was never applied is not released.
                bool applied = false;
                try
                {
                    applied = CheckReapplyAndUseFilter("RecallPreviewProjectSnapshot",
                                                       FilterSetMode.FilterSetProjectFirstFire,
                                                       new FilterIdent { FilterType = FilterType.ProjectFirstFire });

                    CueFireStats = new CueFireStats() { FireBegin = Environment.TickCount };
                    // The project snapshot is fired with no second snapshot and no completion
                    // callback. The loop below polls the SnapshotManager every millisecond with no
                    // time limit and returns only when it reports it has stopped firing.
                    Singleton<SnapshotManager>.Instance.FireAsCurrentSnapshot(snapshot, null, FireMode.InstantFire, CueFireStats, null);

                    // Wait for Firing to stop 
                    while (Singleton<SnapshotManager>.Instance.Firing())
                    {
                        Thread.Sleep(1);
                    }

                    if (s_previewTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        CueFireStats.ShowStats();
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown. The finally block still allows displays
                    // and releases the filter, and the using block releases the write lock.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Problem recalling Preview Project Snapshot {0}", ex);
                    throw;
                }
                finally
                {
                    // Balances the InhibitDisplay at the top of this method.
                    AllowDisplay();

                    if (applied)
                    {
                        UnuseFilter();
                    }
                }
            }
        }

        /// <summary>
        /// Polls this manager's own Firing state every 10 ms until it is false, after an initial 10
        /// ms pause. The wait ends early once WaitForAutoStoreTimeoutMs has passed since polling
        /// began; the timeout is logged and the method returns without throwing. For example, with
        /// a 2000 ms limit, a fire still running at 2010 ms is abandoned.
        /// </summary>
        private void WaitForPreviewFire()
        {
            s_previewTrace.TraceEvent(TraceEventType.Information, 0, $"Waiting for Firing to Stop");

            // After Firing = true there is a gap before the timer thread starts
            Thread.Sleep(10);

            int beganWaiting = Environment.TickCount;
            while (Firing())
            {
                if (Environment.TickCount - beganWaiting > WaitForAutoStoreTimeoutMs)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "WaitForPreviewFire: Timed out waiting for Firing to complete.");
                    break;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Outside preview, returns the incoming changes snapshot. During preview, rebuilds the
        /// snapshot from the memento saved by EnterPreviewMode.
        /// </summary>
        private Snapshot GetPreviewChangesSnapshot()
        {
            if (!PreviewModeEnabled)
            {
                return IncomingPreviewChangesSnapshot;
            }
            else
            {
                return m_previewChangesSnapshotProjectItem.GetSnapshot(m_previewChangesMemento);
            }
        }

        /// <summary>
        /// Same choice as GetPreviewChangesSnapshot, but for the project snapshot and its memento.
        /// </summary>
        private Snapshot GetPreviewProjectSnapshot()
        {
            if (!PreviewModeEnabled)
            {
                return IncomingPreviewProjectSnapshot;
            }
            else
            {
                return m_previewProjectSnapshotProjectItem.GetSnapshot(m_previewProjectMemento);
            }
        }

        /// <summary>
        /// Reported by UnsavedData and cleared by ClearUnsavedDataFlag. Nothing here sets it to
        /// true.
        /// </summary>
        private bool NeedToSave { get; set; }

        public event EventHandler ProjectClearGpioClearTempBodge;

        /// <summary>
        /// Static, so the one stored action is shared by every CueManager, and each later
        /// registration replaces the previous one.
        /// </summary>
        public static void RegisterLegacyCueRoutingAction(Action<Cue> legacyAction)
        {
            s_legacyRouteActionsToSyncCardAction = legacyAction;
        }

        string IProjectItem.Name() { return "Cue List"; }
        string IProjectItem.FileName() { return "CueList"; }

        /// <summary>
        /// The fixed major version and the current minor version are both written into the wrapper
        /// built in Save.
        /// </summary>
        int IProjectItem.DataMajorVersion() { return 9; }

        int IProjectItem.DataMinorVersion() { return CurrentIProjectItemMinorVersion; }

        bool IProjectItem.UnsavedData()
        {
            s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, $"Automation need to save returns {NeedToSave}");
            return NeedToSave;
        }

        /// <summary>
        /// Waits for firing to finish with no time limit, then purges default values unless a
        /// background save is running. The current and selected indices are read together under the
        /// read lock, so they form one consistent pair. Any exception is logged and rethrown.
        /// </summary>
        void IProjectItem.Save(out ProjectItemMemento itemMemento)
        {
            try
            {
                int ticksBeforeSave = Environment.TickCount;
                s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Beginning save of " + ((IProjectItem)this).Name() + "...");

                int ticksBeforeFire = Environment.TickCount;
                while (Firing())
                {
                    Thread.Sleep(1);
                }
                int ticksBeforePurge = Environment.TickCount;

                long ticksBeforeUpdatePendingChangesDisplay = Environment.TickCount;
                // Default values are purged only during a foreground save; a background save
                // writes the state as it stands.
                if (!ProjectHolder.Instance.TheServer.BackgroundSaveInProgress)
                {
                    s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Beginning purge of all default values");
                    PurgeDefaultValues(false);
                }
                long ticksAfterPurgeDefaults = Environment.TickCount;
                int ticksBeforeLock = Environment.TickCount;

                // Read lock, this might block if a new Cue is being fired at this time.
                int currentCueIndexWhenSaved;
                int selectedCueIndexWhenSaved;
                int ticksAfterLock;
                int ticksBeforeUnlock;
                // The read lock is held only long enough to copy the two indices, which keeps the
                // time spent inside the lock short.
                using (m_cueListLock.Read("Save"))
                {
                    ticksAfterLock = Environment.TickCount;
                    currentCueIndexWhenSaved = CurrentCueIndex;
                    selectedCueIndexWhenSaved = SelectedCueIndex;
                    ticksBeforeUnlock = Environment.TickCount;
                }

                int ticksBefroreCreateMemento = Environment.TickCount;

                ProtectFilterValueEventArgs protectFilterArgs = null;
                // The protect filter is saved when the options say to always store it, or when
                // storing is optional and the filter itself asks to be stored. Otherwise null is
                // saved in its place.
                if (Options.Options.AlwaysStoresProtectFilterSettingInShowfile ||
                    (Options.Options.OptionallyStoresProtectFilterSettingInShowfile &&
                     m_protectFilter.ShowfileStoreProtectFilter))
                {
                    s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Saving Path Protect Filter");
                    protectFilterArgs = m_protectFilter.GetProtectFilterArgs();
                }

                var m = new CueManagerMemento(CurrentIProjectItemMinorVersion,
                                              null,
                                              currentCueIndexWhenSaved,
                                              selectedCueIndexWhenSaved,
                                              MergeType,
                                              GroupEditBypass,
                                              OperationMode,
                                              RecallMode,
                                              GoBypass,
                                              SkipBypass,
                                              AutoStore,
                                              BypassTriggerTimes,
                                              BypassInputActions,
                                              OneShotArmed,
                                              m_globalFilter.GetSceneFilterValueEventArgs(false),
                                              null,
                                              CrossfadeBypass,
                                              m_crossfadeDefaults,
                                              AutoId,
                                              BypassOutputActions,
                                              TransitionBypass,
                                              null,
                                              GroupEditAll,
                                              GroupEditAllEnable,
                                              protectFilterArgs,
                                              LockMode);

                long ticksBeforeCreateMementoIProjectItem = Environment.TickCount;
                // UnsavedData is called while the wrapper is built, so the wrapper records
                // NeedToSave as it was at save time.
                itemMemento = new ProjectItemMemento(m,
                                                     ((IProjectItem)this).Name(),
                                                     ((IProjectItem)this).FileName(),
                                                     ((IProjectItem)this).DataMajorVersion(),
                                                     ((IProjectItem)this).DataMinorVersion(),
                                                     ((IProjectItem)this).UnsavedData());

                long ticksAfterSave = Environment.TickCount;

                s_projectTrace.TraceEvent(TraceEventType.Information, 0,
                                          $"Saving {((IProjectItem)this).Name()} took {ticksAfterSave - ticksBeforeSave} ticks ({ticksBeforeUnlock - ticksAfterLock} within locks)");

                // The breakdown goes to the console only when Information tracing is enabled. Each
                // figure is the difference of two tick readings taken above.
                if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Console.WriteLine($"Saving {((IProjectItem)this).Name()} took {ticksAfterSave - ticksBeforeSave} ticks.");
                    Console.WriteLine($"  Waiting for fire took {ticksBeforePurge - ticksBeforeFire}");
                    Console.WriteLine($"  Purge took {ticksAfterPurgeDefaults - ticksBeforeUpdatePendingChangesDisplay}");
                    Console.WriteLine($"  Getting cueListLock (read) took {ticksAfterLock - ticksBeforeLock}");
                    Console.WriteLine($"  Creating memento took {ticksBeforeCreateMementoIProjectItem - ticksBefroreCreateMemento}");
                    Console.WriteLine($"  Creating wrapper took {ticksAfterSave - ticksBeforeCreateMementoIProjectItem}");
                }
            }
            catch (Exception ex)
            {
                s_projectTrace.TraceEvent(TraceEventType.Error, 0, $"IProjectItem.Save: problem saving {ex}");
                throw;
            }
        }

        /// <summary>
        /// Called once a save has been accepted, so UnsavedData reports false until NeedToSave is
        /// set again.
        /// </summary>
        void IProjectItem.ClearUnsavedDataFlag()
        {
            NeedToSave = false;
        }

        /// <summary>
        /// Read by the preview snapshot getters, which use the Incoming preview snapshots whenever
        /// preview mode is not enabled.
        /// </summary>
        public Snapshot IncomingChangesSnapshot { get; set; }

        public Snapshot IncomingProjectSnapshot { get; set; }
    
    }
}
