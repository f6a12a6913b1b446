/*
 * Persists the cue list as a project item and replays a saved preview state when a project loads.
 * Save spins until ClearDialog() returns false, purges default values unless a background save is
 * running, copies two counters under the read lock, and wraps the settings in a CueManagerMemento
 * inside a ProjectItemMemento. Preview loading runs in two steps: PreviewModeStartup recalls the
 * incoming preview project snapshot, then PreviewModeLoadEnd fires the active preview cue against
 * the incoming changes snapshot and waits for the fire. NeedToSave, backed by versionSet, is what
 * UnsavedData reports and ClearUnsavedDataFlag resets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AudioServer;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Routing;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using UtilsLib = PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
namespace PRIRORA.AudioServer.CueAutomation
{
    using System.Xml;

    using PRIRORA.EventManagement;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ProjectLib;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;
    using MenuItemType = global::AudioServer.MenuItemType;

    using Project = PRIRORA.ProjectLib.Project;

    /// <summary>
    /// Manages the operation of the auto mixing and main mix fireing and preview firing on a cue list.
    /// </summary>
    public partial class CueManager : UtilsLib.Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        #region IProjectItem

        string IProjectItem.Name()
        {            
            return "Cue List";
        }

        string IProjectItem.FileName()
        {
            return "CueList";
        }

        /// <summary>
        /// Major version reported to the project; Save copies it into the ProjectItemMemento.
        /// </summary>
        int IProjectItem.DataMajorVersion()
        {
            return 8;
        }

        int IProjectItem.DataMinorVersion()
        {
            // The same constant is passed as the first CueManagerMemento argument in Save, so the
            // wrapper and the inner memento carry the same minor version.
            return CurrentIProjectItemMinorVersion;
        }

        bool IProjectItem.UnsavedData()
        {
            firstOptions.TraceEvent(TraceEventType.Verbose, 0, $"Automation need to save returns {NeedToSave}");
            // Save calls this while building the wrapper, so the memento records the flag as it
            // was before ClearUnsavedDataFlag resets it.
            return NeedToSave;
        }

        void IProjectItem.Save(out ProjectItemMemento memento)
        {
            try
            {
                // TickCount is in milliseconds; each phase below records start and end values so
                // the breakdown at the end can subtract them.
                var startTime = Environment.TickCount;
                firstOptions.TraceEvent(TraceEventType.Information, 0, "Beginning save of " + ((IProjectItem)this).Name() + "...");

                // We can't save until the current fire is complete
                var startTimeBeforeWaitingForDialog = Environment.TickCount;
                // Polls every millisecond with no timeout, unlike WaitForPreviewFire, so the save
                // blocks for as long as ClearDialog() keeps returning true.
                while (this.ClearDialog())
                {
                    Thread.Sleep(1);
                }
                var endTimeWaitingForDialog = Environment.TickCount;

                // Purge defaults from the cue list
                long startPurge = Environment.TickCount;
                // A save requested by background saving skips the purge and leaves the cue list
                // contents unchanged.
                if (!UtilsLib.Singleton<Project>.Instance.Server.Feedback.BackgroundSaveInProgress) // Don't run default purging futzing around in the cue list if this save came from background saving.
                {
                    firstOptions.TraceEvent(TraceEventType.Information, 0, "Beginning purge of all default values");
                    // Runs before the read lock is taken.
                    this.PurgeDefaultValues(false, false);
                }

                long endPurge = Environment.TickCount;

                int uncheck, cleanServer;
                int lockStart, lockEnd;
                var startTimeCueListLock = Environment.TickCount;
                // The read lock is held only to copy Uncheck and CleanServer, so both values come
                // from the same moment; lockStart minus startTimeCueListLock measures the wait for
                // the lock, lockEnd minus lockStart the time held.
                using (this.childFilter.Read("Save"))
                {
                    lockStart = Environment.TickCount;
                    uncheck = this.Uncheck;
                    cleanServer = this.CleanServer;
                    lockEnd = Environment.TickCount;
                }

                long startTimeCueListAndMainMixSnap = Environment.TickCount;
                ProtectFilterValueEventArgs protectFilter = null;
                // The protect filter is stored when the always option is set, or when the optional
                // option is set and nameList asks for it; otherwise null goes into the memento.
                if (Options.Options.AlwaysStoresProtectFilterSettingInShowfile ||
                    (Options.Options.OptionallyStoresProtectFilterSettingInShowfile &&
                     this.nameList.ShowfileStoreProtectFilter))
                {
                    firstOptions.TraceEvent(TraceEventType.Information, 0, "Saving Path Protect Filter");
                    protectFilter = this.nameList.ProcessStore();
                }

                // The typed nulls leave the cue list and both snapshot slots empty in this
                // memento; the rest are current settings plus the scene filter from addressHandle.
                CueManagerMemento wrapperMemento = new CueManagerMemento(CurrentIProjectItemMinorVersion, (List<Cue>)null, uncheck, cleanServer, this.ResolveEmulator, this.SearchClient, this.SaveGroup, this.TestXmlFile, this.GoBypass, this.SkipBypass, this.DisconnectSymbol, this.UncheckContext, this.DisconnectControl, this.CopyEmulator, this.addressHandle.GetSceneFilterValueEventArgs(false, false), (Snapshot)null, this.CrossfadeBypass, this.outputInstance, this.DeployTeltanex, this.BatchBuildIcon, this.TransitionBypass, (Snapshot)null, this.SaveMenu, this.BatchBuildOptions, protectFilter, this.RegisterProcess);
            long endTimeCueListAndMainMixSnap = Environment.TickCount;
            var startTimeWrapper = Environment.TickCount;
            IProjectItem cueManager = this;
            // Wraps the inner memento with the name, file name, versions and unsaved flag from the
            // IProjectItem members above.
            memento = new ProjectItemMemento(wrapperMemento, cueManager.Name(), cueManager.FileName(), cueManager.DataMajorVersion(), cueManager.DataMinorVersion(), cueManager.UnsavedData());
            var endTimeWrapper = Environment.TickCount;
            int endTime = Environment.TickCount;
            // For example, startTime 1000 and endTime 1250 log "took 250 ticks"; the bracketed
            // figure is only the time spent inside the read lock.
            firstOptions.TraceEvent(TraceEventType.Information, 0, $"Saving {((IProjectItem)this).Name()} took {endTime - startTime} ticks ({lockEnd - lockStart} within locks)");
            // The per-phase breakdown goes to the console only when Information tracing is
            // enabled.
            if (firstOptions.Switch.ShouldTrace(TraceEventType.Information))
            {
                Console.WriteLine($"Saving {((IProjectItem)this).Name()} took {endTime - startTime} ticks.");
                Console.WriteLine($"  Waiting for fire took {endTimeWaitingForDialog - startTimeBeforeWaitingForDialog}");
                Console.WriteLine($"  Purge took {endPurge - startPurge}");
                Console.WriteLine($"  Getting cueListLock (read) took {lockStart - startTimeCueListLock}");
                Console.WriteLine($"  Creating memento took {endTimeCueListAndMainMixSnap - startTimeCueListAndMainMixSnap}");
                Console.WriteLine($"  Creating wrapper took {endTimeWrapper - startTimeWrapper}");
            }                
        }
        catch (Exception ex)
        {
                // Logs and rethrows, so the caller still sees the failure.
                firstOptions.TraceEvent(TraceEventType.Error, 0, $"IProjectItem.Save: problem saving {ex}");
                throw;
        }
    }

        void IProjectItem.ClearUnsavedDataFlag()
    {
            // Called after a save has been persisted; the next change sets NeedToSave again.
            NeedToSave = false;          
    }

        private bool NeedToSave
        {
            get => this.versionSet;
            set => this.versionSet = value;
        }

        /// <summary>
        /// Each accessor reads the field, builds the combined or reduced delegate, and swaps it in
        /// only if the field still holds the value read; if another thread changed it in between,
        /// CompareExchange returns the new value and the loop retries with it.
        /// </summary>
        public event EventHandler ProjectClearGpioClearTempBodge
        {
            add
            {
                EventHandler current = this.currentCategory;
                EventHandler previous;
                do
                {
                    previous = current;
                    var combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref this.currentCategory, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = this.currentCategory;
                EventHandler previous;
                do
                {
                    previous = current;
                    var reduced = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref this.currentCategory, reduced, previous);
                }
                while (current != previous);
            }
        }

    /// <summary>
    /// Backed by uriLength.
    /// </summary>
    public Snapshot IncomingProjectSnapshot
    {
        get => this.uriLength;
        set => this.uriLength = value;
    }

    /// <summary>
    /// Backed by firstCancel.
    /// </summary>
    public Snapshot IncomingChangesSnapshot
    {
        get => this.firstCancel;
        set => this.firstCancel = value;
    }

        /// <summary>
        /// First step of a preview load: cleans up the incoming preview project snapshot and
        /// recalls it as the live project; PreviewModeLoadEnd then fires the active cue on top of
        /// it.
        /// </summary>
        private void PreviewModeStartup()
        {
            // Set up for a preview, or just recall it....
            if (this.IncomingPreviewProjectSnapshot != null)
            {
                // The returned count is logged as an error whenever invalid mementos were dropped.
                var purges = this.IncomingPreviewProjectSnapshot.AllPurgeInvalidMementos();
                if (purges > 0)
                {
                    versionEnabled.TraceEvent(TraceEventType.Error, 0, $"Load: Purged {purges} invalid mementos from the Preview Project Snapshot!");
                }
                // Reconnects the remaining mementos before the snapshot is recalled.
                this.IncomingPreviewProjectSnapshot.AllReconnect(false);

                // The full memento dump is written only when Verbose tracing is on.
                if (versionEnabled.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    versionEnabled.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW PROJECT SNAPSHOT:");
                    this.IncomingPreviewProjectSnapshot.ShowMementos("    ");
                    versionEnabled.TraceEvent(TraceEventType.Verbose, 0, "Load: PREVIEW PROJECT SNAPSHOT END.");
                }

                this.RecallPreviewProjectSnapshot(this.IncomingPreviewProjectSnapshot);
            }
            else
            {
                // With no snapshot nothing is recalled, and loading continues with the current
                // state.
                versionEnabled.TraceEvent(TraceEventType.Error, 0, "Load: No preview project Snapshot to recall!");
            }
        }

        private void PreviewModeLoadEnd()
        {
            // Looks up the cue recorded as active in preview mode; null when no cue has that id.
            var cue = this.FindCueByUniqueId(this.PreviewActiveCueId);
            if (cue != null)
            {
                // Get the last preview changes to current preview cue (if any)
                if (this.IncomingPreviewChangesSnapshot != null)
                {
                    var purges = this.IncomingPreviewChangesSnapshot.AllPurgeInvalidMementos();
                    if (purges > 0)
                    {
                        versionEnabled.TraceEvent(TraceEventType.Error, 0, $"Load: Purged {purges} invalid mementos from Preview Changes Snapshot.");
                    }
                    this.IncomingPreviewChangesSnapshot.AllReconnect(false);
                    versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CHANGES AFTER UPGRADE:");
                    this.IncomingPreviewChangesSnapshot.ShowMementos("    ");
                    versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CHANGES AFTER UPGRADE END.");
                }

                versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CURRENT SNAP TO FIRE:");
                cue.EditSymbol.ShowMementos("     ");
                versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CURRENT SNAP TO FIRE END.");

                // Fire it!
                this.CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };
                // Fires the cue's EditSymbol instantly and passes the incoming changes snapshot
                // in, so the fire starts from the cue with the saved preview changes applied.
                UtilsLib.Singleton<MenuItemType>.Instance.BuildActivator(this.addressHeader, cue.EditSymbol, FireMode.InstantFire, this.CueFireStats, DeployPartition, this.addressHeader.CrossfadeFilter, this.colorLength, this.IncomingPreviewChangesSnapshot, ThreadPriority.Normal);
            }
            else
            {
                versionEnabled.TraceEvent(TraceEventType.Error, 0, "Load: Failed to find current cue to fire on project load.");
                StatusBarLib.StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to find current cue to fire on project load.", MsgAssignerArgs.StatusMessageDuration.Long));

                // The stats are reset even when no cue is found, so later reporting always has a
                // fresh start time.
                this.CueFireStats = new CueFireStats() { FireStart = Environment.TickCount };
                
                // The first cue is fired only when nextPropStore holds at least one cue.
                if (this.nextPropStore.Any())
                {
                    var firstCueId = this.nextPropStore[0].UniqueId;
                    // Falls back to the first cue in nextPropStore, fired instantly with a reason
                    // string that names the fallback.
                    this.RequestFireCue(firstCueId, "Preview ReLoad (failed to find cue to fire)", true, FireMode.InstantFire, null, ThreadPriority.Normal);
                }
            }

            // Wait for fire to complete
            this.WaitForPreviewFire();

            // These fields are reset only after the wait, so a fire still running does not see
            // them cleared.
            this.sessionID = null;
            this.generatorInstance = false;
            this.ViewSymbol();

            versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CURRENT SNAP AFTER FIRE:");
            if (cue == null)
            {
                versionEnabled.TraceEvent(TraceEventType.Information, 0, "     ***** There WAS NO CUE *****");
            }
            else
            {
                cue.EditSymbol.ShowMementos("     ");
            }
            versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CURRENT SNAP AFTER FIRE END.");

            versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CHANGES SNAP AFTER FIRE:");
            // EnableContext's result is dumped as the preview changes; null is logged as "No
            // Changes".
            var preview = this.EnableContext();
            if (preview == null)
            {
                versionEnabled.TraceEvent(TraceEventType.Information, 0, "     No Changes");
            }
            else
            {
                preview.ShowMementos("     ");
            }
            versionEnabled.TraceEvent(TraceEventType.Information, 0, "Load: PREVIEW CHANGES SNAP AFTER FIRE END.");
        }

        /// <summary>
        /// Recalls the snapshot as the new project
        /// </summary>
        private void RecallPreviewProjectSnapshot(Snapshot snapshot)
        {
            // ClearReference and DisposeConnection run before the write lock is taken.
            this.ClearReference();

            this.DisposeConnection();

            // The write lock is held for the whole recall and fire, so readers such as Save wait
            // until it finishes.
            using (this.childFilter.Write("RecallProjectSnapshot"))
            {
                var needToRestoreEngineFilterMutes = false;
                try
                {
                    // JoinPane reports whether engine filter mutes must be restored; the finally
                    // block acts on that flag even if the fire throws.
                    needToRestoreEngineFilterMutes = this.JoinPane("RecallPreviewProjectSnapshot", FilterSetMode.Recall, new Assembly { FilterType = TemplateManager.Global });

                    this.CueFireStats = new CueFireStats { FireBegin = Environment.TickCount };
                    // The whole snapshot is fired with no cue and no changes snapshot.
                    UtilsLib.Singleton<MenuItemType>.Instance.BuildActivator(snapshot, null, FireMode.InstantFire, this.CueFireStats, null, null, null, null, ThreadPriority.Normal);

                    // We can't allow the file to change while we are firing!
                    while (UtilsLib.Singleton<MenuItemType>.Instance.ClearDialog())
                    {
                        Thread.Sleep(1);
                    }

                    if (versionEnabled.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        // Stats are shown only with Verbose tracing.
                        this.CueFireStats.ShowStats();
                    }
                }
                catch (Exception ex)
                {
                    // Logged and rethrown; the finally block still runs.
                    managerList.TraceEvent(TraceEventType.Error, 0, "Problem recalling Preview Project Snapshot {0}", ex);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, before the optional mute restore.
                    this.EditBuilder(false);

                    if (needToRestoreEngineFilterMutes)
                    {
                        this.CloneDevice();
                    }
                }
            }
        }

        /// <summary>
        /// Sleeps 10 ms first, then polls every 10 ms until ClearDialog() returns false or
        /// previousQuery milliseconds have passed.
        /// </summary>
        private void WaitForPreviewFire()
        {
            versionEnabled.TraceEvent(TraceEventType.Information, 0, "Waiting for Firing to Stop");
            Thread.Sleep(10);
            var timeStart = Environment.TickCount;
            while (this.ClearDialog())
            {
                // The unchecked subtraction survives TickCount wrapping: a start of int.MaxValue -
                // 5 and a current value of int.MinValue + 4 give 10.
                if (unchecked(Environment.TickCount - timeStart) > previousQuery)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "WaitForPreviewFire: Timed out waiting for Firing to complete.");
                    return;
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Outside preview mode this returns the snapshot stored by loading; in preview mode it
        /// asks handlerPosition for a fresh one built from rootVersion.
        /// </summary>
        private Snapshot GetPreviewChangesSnapshot()
        {
            if (!this.PreviewModeEnabled)
            {
                return this.IncomingPreviewChangesSnapshot;
            }
            return this.handlerPosition.GetChangesSnapshot(this.rootVersion);
        }

        /// <summary>
        /// Same pattern: the stored incoming snapshot outside preview mode, otherwise one built by
        /// outputSet from reasonLength.
        /// </summary>
        private Snapshot GetPreviewProjectSnapshot()
        {
            if (!this.PreviewModeEnabled)
            {
                return this.IncomingPreviewProjectSnapshot;
            }

            return this.outputSet.GetPreviewProjectSnapshot(this.reasonLength);
        }

        #endregion
    }
}
