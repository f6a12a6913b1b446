/*
 * Loads, clears and shuts down the cue manager's project state, and supplies the serialization
 * helpers used to store that state. Load first waits for ClearDialog to report false and calls
 * ClearReference and DisposeConnection. Then, under the write lock from childFilter, it rebuilds
 * state from a CueManagerMemento in this order: project snapshot, protect filter, global filter,
 * cue list, per-cue repair, scalar settings, crossfade filter, JoinPane, and finally firing the
 * stored current cue. Clear takes the same lock, resets the same areas to defaults and raises
 * currentCategory after releasing it. Both paths time each stage with Environment.TickCount and
 * print a breakdown when Information tracing is enabled.
 */
namespace PRIRORA.AudioServer.CueAutomation {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using AudioEngineLib;
    using GenericFunctionLib;
    using NetworkTypes;
    using ProjectLib;
    using ProtoBuf.Meta;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.AudioServer.ProcessingBlockLib;
    using PRIRORA.AudioServer.Snapshots;
    using PRIRORA.DanteDotNet;
    using PRIRORA.EventManagement;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;
    using Environment = System.Environment;

    public partial class CueManager :
        Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission {
        #region IProjectItem Members

        /// <summary>
        /// Load the project object set.
        /// </summary>
        /// <param name="memento">A memento object containing all of the necessary information to initialise the data.</param>
        void IProjectItem.Load(ProjectItemMemento memento) {
            // firstTicks marks the start of the total load time printed at the end, so that total
            // includes the cue-fire wait and the lock wait as well as the work done inside the
            // lock.
            int firstTicks = Environment.TickCount;
            firstOptions.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of " + ((IProjectItem)this).Name());

            // A null memento returns at once, before nextVariable is set, before the wait loop and
            // before the lock is taken, so the existing cue list, filters and snapshots are left
            // untouched.
            if (memento == null) {
                firstOptions.TraceEvent(TraceEventType.Warning, 0, "Load: No project data for project item " + ((IProjectItem)this).Name());
                return;
            }

            // Each stage timer starts at zero, so any stage that is skipped (for example every
            // stage when the memento is not a CueManagerMemento) reports 0 - 0 = 0 instead of a
            // reading from an uninitialised variable.
            int lastTicks, lockTicks, loadDone;
            int reconnectCuesStart = 0;
            int reconnectCuesEnd = 0;
            int projectSnapshotStart = 0;
            int projectSnapshotEnd = 0;
            int recreateCuesStart = 0;
            int recreateCuesEnd = 0;
            int protectFilterStart = 0;
            int protectFilterEnd = 0;
            int globalFilterStart = 0;
            int globalFilterEnd = 0;
            int fireCurrentStart = 0;
            int fireCurrentEnd = 0;
            int crossfadeFilterStart = 0;
            int crossfadeFilterEnd = 0;
            int useFilterStart = 0;
            int useFilterEnd = 0;
            int updateDisplaysStart, updateDisplaysEnd;

            int startTick = Environment.TickCount;
            int secondTicks = Environment.TickCount;

            // WaitForCueFire to allow optimiser to stop.
            this.nextVariable = true;
            // The loop polls ClearDialog every 100 ms and leaves only when it returns false.
            // nextVariable is already true during this wait and stays true until the finally block
            // below, so the flag covers the wait and all of the locked work.
            int ticks1 = Environment.TickCount;
            while (this.ClearDialog())
            {
                Thread.Sleep(100);
            }

            // ticks2 - ticks1 is printed later as the time spent waiting in the ClearDialog loop.
            int ticks2 = Environment.TickCount;
            this.ClearReference();

            // ClearReference and DisposeConnection run before the write lock is requested. ticks3
            // - ticks2p5 is printed later as the optimiser stop time.
            int ticks2p5 = Environment.TickCount;
            this.DisposeConnection();

            int ticks3 = Environment.TickCount;

            // lockRequestTicks and lockTicks bracket the wait for the write lock; their difference
            // is printed as the lock acquisition time.
            int lockRequestTicks = Environment.TickCount;

            // The object returned by Write is disposed when the using block ends, including when
            // an exception escapes. Every change to cue manager state below is made while this
            // write lock is held.
            using (this.childFilter.Write("Load")) {
                lockTicks = Environment.TickCount;
                // The catch only logs and rethrows. The finally clears nextVariable and calls
                // EditBuilder(false) on success and failure alike, so parameter changes are
                // unlocked even after a failed load.
                try {
                    // The as cast yields null when the memento holds a different type. In that
                    // case the else branch further down reports the failure, but TestSymbol still
                    // runs after it.
                    var protectFilter = memento.Memento as CueManagerMemento;
                    if (protectFilter != null) {
                        // An older minor version is only logged at this point. The data is brought
                        // up to date later by the version checks and the AllUpgradeDowngrade
                        // calls, which use memento.MementoMinorVersion.
                        if (memento.MementoMinorVersion < CueManager.CurrentIProjectItemMinorVersion) {
                            this.childLine.TraceEvent(
                                TraceEventType.Information,
                                0,
                                string.Format(
                                    "Load: Loading automation data with old version number {0}",
                                    memento.MementoMinorVersion));
                        }

                        // These two values are copied before the snapshot and filter stages, so
                        // they are already set when those stages run.
                        this._deployRenumber = protectFilter.BatchBuildDrive;
                        this.TransitionBypass = protectFilter.FreeGroup;

                        #region Deserialize Project Snapshot

                        projectSnapshotStart = Environment.TickCount;

                        // Load the ProjectSnapshot.
                        if (memento.MementoMinorVersion <= 17) {
                            this.IncomingProjectSnapshot = protectFilter.UnregisterEmulator;
                        } // else extracted by itself

                        // When there is no project snapshot, AttachProject is not called. An error
                        // is traced and also shown on the status bar, and the load continues with
                        // the filters and cues.
                        if (this.IncomingProjectSnapshot != null) {
                            // The repair order is: purge invalid mementos, purge duplicates (only
                            // for version 8 or earlier), upgrade from the stored minor version,
                            // reconnect with false, and only then attach. Purging first means the
                            // upgrade sees only valid mementos.
                            int purged = this.IncomingProjectSnapshot.AllPurgeInvalidMementos();
                            if (purged > 0) {
                                this.managerList.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    string.Format("Load: Purged {0} invalid mementos from the Project Snapshot!", purged));
                            }

                            if (memento.MementoMinorVersion <= 8) {
                                int duplicatesPurged = this.IncomingProjectSnapshot.AllPurgeDuplicates();
                                if (duplicatesPurged > 0) {
                                    this.childLine.TraceEvent(
                                        TraceEventType.Information,
                                        0,
                                        string.Format("Load: Purged duplicate {0} mementos from Project Snapshot", duplicatesPurged));
                                }
                            }

                            this.IncomingProjectSnapshot.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, memento.MementoMinorVersion, null);

                            this.IncomingProjectSnapshot.AllReconnect(false);
                            // The ShouldTrace check means ShowMementos runs only at Verbose level,
                            // so a normal load does not pay for dumping the snapshot.
                            if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Verbose)) {
                                this.firstOptions.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Load: PROJECT SNAPSHOT:");
                                IncomingProjectSnapshot.ShowMementos("    ");
                                this.firstOptions.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Load: PROJECT SNAPSHOT END.");
                            }

                            this.AttachProject(this.IncomingProjectSnapshot);
                        } else {
                            this.firstOptions.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Load: No project Snapshot to recall!");

                            StatusBar.SendMessage(new ErrorMsgEventArgs("No Showfile Scene to recall!"));
                        }
                        projectSnapshotEnd = Environment.TickCount;

                        #endregion

                        #region Protect Filter

                        protectFilterStart = Environment.TickCount;

                        // A protect filter is read only when the options store it in the showfile
                        // at all. Files older than version 28 (broadcast family) or 31 (live
                        // family) carry none. For example, a live-family file at version 30 is
                        // skipped, and one at exactly version 31 is loaded with a warning.
                        if (Options.Options.AlwaysStoresProtectFilterSettingInShowfile || Options.Options.OptionallyStoresProtectFilterSettingInShowfile) {
                            if ((Options.Options.IsBroadcastFamily && memento.MementoMinorVersion < 28) ||
                                (Options.Options.IsLiveFamily && memento.MementoMinorVersion < 31)) {
                                this.firstOptions.TraceEvent(TraceEventType.Information, 0, "Load: No Protect Filter to load as old version: {0}", memento.MementoMinorVersion);
                            } else {
                                if (memento.MementoMinorVersion == 31) {
                                    this.firstOptions.TraceEvent(TraceEventType.Warning, "Load: Loading unsupported MementoMinorVersion 31. Partial protects may incorrectly be promoted to full.");
                                }

                                // When CloseProcess is missing, the trace is logged as Error if
                                // the setting is always stored and as Information if it is only
                                // optionally stored, because in the optional case a missing filter
                                // is a valid state.
                                if (protectFilter.CloseProcess != null) {
                                    this.firstOptions.TraceEvent(TraceEventType.Information, 0, "Load: LOAD PROTECT FILTER");
                                    this.nameList.CloseAssembly(protectFilter.CloseProcess);
                                } else {
                                    this.firstOptions.TraceEvent(
                                        ((Options.Options.AlwaysStoresProtectFilterSettingInShowfile) ? TraceEventType.Error : TraceEventType.Information),
                                        0,
                                        "Load: NO PROTECT FILTER TO LOAD");
                                }
                            }
                        }

                        protectFilterEnd = Environment.TickCount;

                        #endregion

                        #region Global Filter

                        globalFilterStart = Environment.TickCount;
                        // usedContainerMediator becomes true only when one of the two stored
                        // filter formats was applied. This keeps the version patches below from
                        // being applied to the defaults produced by Reset.
                        bool usedContainerMediator = false;
                        // The old ExtractVector format is checked first, so when both formats are
                        // present JoinPartition is ignored.
                        if (protectFilter.ExtractVector != null)
                        {
                            this.firstOptions.TraceEvent(TraceEventType.Information, 0, "Load: LOAD OLD GLOBAL FILTER");
                            this.addressHandle.ConfigureFromSnapshotFilterValueEventArgs(
                                    protectFilter.ExtractVector.GetSnapshotFilterValueEventArgs(true, true));
                            usedContainerMediator = true;
                        } else if (protectFilter.JoinPartition != null) {
                            this.firstOptions.TraceEvent(TraceEventType.Information, 0, "Load: LOAD NEW SUPER DUPER FILTER");
                            this.addressHandle.ConfigureFromSceneFilterValueEventArgs(protectFilter.JoinPartition);
                            usedContainerMediator = true;
                        } else {
                            this.firstOptions.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Load: Failed to load global filter settings from project.");

                            // With neither format present, the global filter is reset to defaults
                            // and CleanEmulator is called. The load then carries on rather than
                            // aborting.
                            StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load global filter settings from project."));

                            // Set up the Filter object to default.
                            this.addressHandle.Reset();

                            this.CleanEmulator();
                        }
                        if (usedContainerMediator)
                        {
                            // Patch to upgrade old project files.
                            if (memento.MementoMinorVersion <= 16)
                            {
                                this.addressHandle.CopySettingsAutoSectionToAutoSection(
                                    AutoSection.Dynamics1,
                                    AutoSection.Dynamics2);
                            }

                            if (Options.Options.IsBroadcastFamily && memento.MementoMinorVersion <= 22)
                            {
                                this.addressHandle.CopySettingsAutoSectionToAutoSection(
                                    AutoSection.Dynamics1,
                                    AutoSection.DynamicEq);
                            }

                        }
                        globalFilterEnd = Environment.TickCount;

                        #endregion

                        recreateCuesStart = Environment.TickCount;

                        // ConnectCondition(false) is called before the cue list is rebuilt from
                        // the memento.
                        this.ConnectCondition(false);

                        try {
                            // Files at version 17 or earlier store their cues inside the memento
                            // (UpdateBitmap). Later files get them from
                            // childData.NavigateDockingPane.
                            List<Cue> loadedCueList = (memento.MementoMinorVersion <= 17)
                                                      ? protectFilter.UpdateBitmap()
                                                      : this.childData.NavigateDockingPane();

                            // A null list adds no cues here. The empty-list check after this block
                            // then supplies a default cue.
                            if (loadedCueList != null) {
                                foreach (Cue cue in loadedCueList) {
                                    Cue internalCue = cue;
                                    // A null entry is replaced by a fresh cue from
                                    // ConnectDeployment with a new PerSceneFilter, so it still
                                    // occupies a place in the list. That replacement cue does not
                                    // get the legacy routing, the change-event wiring or the
                                    // EnableView call in this loop.
                                    if (internalCue == null) {
                                        this.firstOptions.TraceEvent(
                                            TraceEventType.Error,
                                            0,
                                            "Load: Incoming Cue was NULL on load.");
                                        internalCue = this.ConnectDeployment(new PerSceneFilter());
                                    } else {
                                        // Set up the routing for legacy cues.
                                        if (memento.MementoMinorVersion < 13) {
                                            // For files older than version 13, routing is
                                            // configured from DisconnectVector and the cue is
                                            // checked by ControlCollection. On an exception the
                                            // error is logged and rethrown only when
                                            // UnhandledExceptionsTerminateProcess is set;
                                            // otherwise the cue is still added with whatever
                                            // routing it has.
                                            try {
                                                internalCue.ConfigureRouting(this.DisconnectVector());

                                                global::AudioServer.ControlCollection.CheckComponent(internalCue);
                                            } catch (Exception exception) {
                                                this.firstOptions.TraceEvent(
                                                    TraceEventType.Error,
                                                    0,
                                                    "Load: Got exception setting up routing for" +
                                                    string.Format(" legacy Cue: {0}", exception));

                                                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                                                    throw;
                                                }
                                            }
                                        }

                                        // Wire up change events on loaded cues.
                                        internalCue.EditSymbol.Filter.FilterChanged += (this.ListDomain);
                                        // Each loaded cue reports its changes to UpdatePlugin,
                                        // while changes to its filter go to ListDomain.
                                        internalCue.CueChanged += this.UpdatePlugin;

                                        // cue and internalCue are the same object in this branch.
                                        // EnableView is called only for version 17 or earlier
                                        // files, using the cue's UniqueId.
                                        if (memento.MementoMinorVersion <= 17) {
                                            this.childData.EnableView(cue.UniqueId);
                                        }
                                    }

                                    // Cues are added in the order they were loaded. Both the
                                    // null-replacement cue and the loaded cues go through
                                    // AddToCueList.
                                    this.AddToCueList(internalCue);
                                }
                            }
                        } catch (Exception exception) {
                            // An exception anywhere in the loop stops further cues from being
                            // added, but cues that were already added stay in place. The exception
                            // is logged twice and is rethrown only when
                            // UnhandledExceptionsTerminateProcess is set.
                            this.firstOptions.TraceEvent(
                                TraceEventType.Error,
                                0,
                                string.Format("Load: Got exception loading Cues from the project: {0}", exception));

                            this.firstOptions.TraceEvent(
                                TraceEventType.Error,
                                0,
                                string.Format("Got exception loading Cues from the project: {0}", exception));

                            if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                                throw;
                            }
                        }

                        // If nextPropStore is still empty here, an error is reported and one
                        // default cue built by ConnectDeployment is added via AddToCueList. The
                        // fallback fire further down reads nextPropStore[0].
                        if (this.nextPropStore.Count == 0) {
                            this.firstOptions.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Load: Failed to load Cues from the project!");

                            StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load Cues from the project!"));

                            var deployment = this.ConnectDeployment(new PerSceneFilter());
                            this.AddToCueList(deployment);
                        }

                        recreateCuesEnd = Environment.TickCount;
                        reconnectCuesStart = Environment.TickCount;

                        // Now purge and fix all of the properties from the cue list.
                        foreach (Cue cue in this.nextPropStore) {
                            int purged = cue.EditSymbol.AllPurgeInvalidMementos();
                            if (purged > 0) {
                                this.managerList.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    string.Format("Load: Purged {0} invalid mementos from Scene {1} \"{2}\"", purged, cue.CueNumber, cue.EditSymbol.Name));
                            }

                            int duplicatesPurged = cue.EditSymbol.AllPurgeDuplicates();
                            if (duplicatesPurged > 0) {
                                this.childLine.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    string.Format("Load: Purged {0} duplicate mementos from Scene {1} \"{2}\"", duplicatesPurged, cue.CueNumber, cue.EditSymbol.Name));
                            }

                            cue.EditSymbol.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, memento.MementoMinorVersion, null);

                            // Do full reconnect.
                            cue.EditSymbol.AllReconnect(true);

                            this.OrderAspect(cue.EditSymbol.Filter, AutoSection.Metering);
                            this.OrderAspect(cue.EditSymbol.Filter, AutoSection.FftOverlay);
                            this.OrderAspect(cue.EditSymbol.Filter, AutoSection.DspStemBusRouting);
                            this.OrderAspect(cue.EditSymbol.Filter, AutoSection.FaderRemote);
                            if (Options.Options.HasPathLive) {
                                this.OrderAspect(cue.EditSymbol.Filter, AutoSection.PathLive);
                            }

                            // Patch to upgrade old project files.
                            if (memento.MementoMinorVersion <= 16) {
                                cue.EditSymbol.Filter.CopySettingsAutoSectionToAutoSection(
                                    AutoSection.Dynamics1,
                                    AutoSection.Dynamics2);
                                cue.EditSymbol.CrossfadeFilter.CopySettingsAutoSectionToAutoSection(
                                    AutoSection.Dynamics1,
                                    AutoSection.Dynamics2);
                            }

                            if (Options.Options.IsBroadcastFamily && memento.MementoMinorVersion <= 22) {
                                cue.EditSymbol.Filter.CopySettingsAutoSectionToAutoSection(
                                    AutoSection.Dynamics1,
                                    AutoSection.DynamicEq);
                                cue.EditSymbol.CrossfadeFilter.CopySettingsAutoSectionToAutoSection(
                                    AutoSection.Dynamics1,
                                    AutoSection.DynamicEq);
                            }
                        }

                        reconnectCuesEnd = Environment.TickCount;

                        // Load the current Scene ID.
                        this.Uncheck = (this.FindCueByIndex(protectFilter.RebuildAspect) != null) ? protectFilter.RebuildAspect : 0;
                        this.CleanServer = (this.FindCueByIndex(protectFilter.EnablePlugin) != null) ? protectFilter.EnablePlugin : 0;

                        // Regrabbing project settings.
                        this.ResolveEmulator = protectFilter.AllocateDrive;
                        this.SearchClient = protectFilter.ExtractTreeNode;
                        this.SaveMenu = protectFilter.QuoteActivator;
                        this.BatchBuildOptions = protectFilter.QuoteSolution;
                        this._sceneEditMode = protectFilter.PrintPlugin;
                        this.TestXmlFile = protectFilter.DisconnectOptions;
                        this.GoBypass = protectFilter.CleanPane;
                        this.SkipBypass = protectFilter.JoinToolbar;
                        this._sendAutoChanges = protectFilter.DeleteOptions;
                        this.CopyEmulator = protectFilter.DetachPlugin;
                        this.UncheckContext = protectFilter.NavigateDomain;
                        this.DisconnectControl = protectFilter.GenerateDrive;

                        // When CloseDeployment is null, the current BatchBuildIcon value is kept
                        // rather than overwritten.
                        if (protectFilter.CloseDeployment != null) {
                            this.BatchBuildIcon = protectFilter.CloseDeployment;
                        }

                        // RegisterProcess is read only from files at version 30 or later. Older
                        // files leave its current value unchanged.
                        if (memento.MementoMinorVersion >= 30) {
                            this.RegisterProcess = protectFilter.BatchBuildContext;
                        }

                        this.CrossfadeBypass = protectFilter.SplitPartition;

                        // A null SortPackage configures the crossfade filter from a new
                        // CrossfadeFilter. The same two version patches as for the global filter
                        // are then applied, and all of this happens before JoinPane uses the
                        // filters.
                        crossfadeFilterStart = Environment.TickCount;

                        // Load the crossfade filter (must be before "Use filter")
                        this.outputInstance.ConfigureFromFilter(protectFilter.SortPackage ?? new CrossfadeFilter());
                        if (memento.MementoMinorVersion <= 16) {
                            this.outputInstance.CopySettingsAutoSectionToAutoSection(
                                AutoSection.Dynamics1,
                                AutoSection.Dynamics2);
                        }

                        if (Options.Options.IsBroadcastFamily && memento.MementoMinorVersion <= 22) {
                            this.outputInstance.CopySettingsAutoSectionToAutoSection(
                                AutoSection.Dynamics1,
                                AutoSection.DynamicEq);
                        }

                        crossfadeFilterEnd = Environment.TickCount;

                        // firstManager is cleared before JoinPane runs.
                        this.firstManager = null;

                        useFilterStart = Environment.TickCount;

                        // JoinPane is asked to apply both filter sets for the scene of
                        // CurrentCueId. CloneDevice is called only when JoinPane returns true.
                        if (this.JoinPane("Project Load", FilterSetMode.Both, new CueManager.Assembly { CueIdForScene = this.CurrentCueId, FilterType = CueManager.TemplateManager.Scene })) {
                            this.CloneDevice();
                        }

                        useFilterEnd = Environment.TickCount;

                        // Load the Changes Outstanding Snapshot.
                        if (memento.MementoMinorVersion <= 17) {
                            // As with the project snapshot, only files at version 17 or earlier
                            // carry the changes snapshot inside the memento.
                            this.IncomingChangesSnapshot = protectFilter.FormatMethod;
                        } // else extracted by itself
                        fireCurrentStart = Environment.TickCount;

                        // Fire the previous current Cue.
                        Cue currentCue = this.FindCueByIndex(this.Uncheck);
                        if (currentCue != null) {
                            // Manage old Changes snapshot.
                            Snapshot memory = null;
                            // memory stays null when there is no changes snapshot, so the cue fire
                            // below then receives no outstanding changes.
                            if (this.IncomingChangesSnapshot != null) {
                                // The changes snapshot goes through the same purge steps as the
                                // project snapshot, including the duplicate purge for version 8 or
                                // earlier only.
                                int purged = this.IncomingChangesSnapshot.AllPurgeInvalidMementos();
                                if (purged > 0) {
                                    this.managerList.TraceEvent(
                                        TraceEventType.Error,
                                        0,
                                        string.Format("Load: Purged {0} invalid mementos from Changes Snapshot.", purged));
                                }

                                if (memento.MementoMinorVersion <= 8) {
                                    int duplicatesPurged = this.IncomingChangesSnapshot.AllPurgeDuplicates();
                                    if (duplicatesPurged > 0) {
                                        this.childLine.TraceEvent(
                                            TraceEventType.Information,
                                            0,
                                            string.Format("Load: Purged {0} duplicate mementos from changes snapshot", duplicatesPurged));
                                    }
                                }

                                if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Verbose)) {
                                    this.firstOptions.TraceEvent(
                                        TraceEventType.Verbose,
                                        0,
                                        "Load: PROJECT CHANGES BEFORE UPGRADE:");
                                    this.IncomingChangesSnapshot.ShowMementos("    ");
                                    this.firstOptions.TraceEvent(
                                        TraceEventType.Verbose,
                                        0,
                                        "Load: PROJECT CHANGES BEFORE UPGRADE END.");
                                }

                                // For version 7 or earlier, the changes are rolled up into a new
                                // Snapshot using colorLength, and the incoming snapshot itself is
                                // not upgraded. For later versions memory is the incoming
                                // snapshot, so the upgrade and reconnect below modify
                                // IncomingChangesSnapshot directly.
                                if (memento.MementoMinorVersion <= 7) {
                                    // Roll everything up so that the Crossfade parts Filters are loaded.
                                    memory = new Snapshot();
                                    memory.RollUp(this.IncomingChangesSnapshot, colorLength, null, false, false);
                                    if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Verbose)) {
                                        this.firstOptions.TraceEvent(
                                            TraceEventType.Verbose,
                                            0,
                                            "Load: PROJECT CHANGES AFTER ROLLUP:");
                                        memory.ShowMementos("    ");
                                        this.firstOptions.TraceEvent(
                                            TraceEventType.Verbose,
                                            0,
                                            "Load: PROJECT CHANGES AFTER ROLLUP END.");
                                    }
                                } else {
                                    memory = this.IncomingChangesSnapshot;
                                }

                                // Upgrade the whole stack.
                                memory.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, memento.MementoMinorVersion, null);

                                // The changes are reconnected with false, as the project snapshot
                                // was, whereas the cues above are reconnected with true.
                                memory.AllReconnect(false);
                                if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Verbose)) {
                                    this.firstOptions.TraceEvent(
                                        TraceEventType.Verbose,
                                        0,
                                        "Load: PROJECT CHANGES AFTER UPGRADE:");
                                    memory.ShowMementos("    ");
                                    this.firstOptions.TraceEvent(
                                        TraceEventType.Verbose,
                                        0,
                                        "Load: PROJECT CHANGES AFTER UPGRADE END.");
                                }
                            }

                            // This verbose dump indexes nextPropStore by Uncheck directly, while
                            // the fire below uses the cue returned by FindCueByIndex.
                            if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Verbose)) {
                                this.firstOptions.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Load: PROJECT CURRENT SNAP TO FIRE:");
                                this.nextPropStore[this.Uncheck].Show(true);
                                this.firstOptions.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Load: PROJECT CURRENT SNAP TO FIRE END.");
                            }

                            // Fire the current instruction and GO.
                            if (memento.MementoMinorVersion <= 1) {
                                // Files at version 1 or earlier fire through UncheckStub with the
                                // stored index. Later files reset CueFireStats to time the fire
                                // and request an InstantFire of the current cue's UniqueId,
                                // passing the prepared changes.
                                this.UncheckStub(this.Uncheck, memory);
                            } else {
                                this.CueFireStats = new CueFireStats { FireStart = Environment.TickCount };
                                this.RequestFireCue(
                                    currentCue.UniqueId,
                                    "Project Load",
                                    true,
                                    FireMode.InstantFire,
                                    memory);
                            }
                        } else {
                            // When no current cue is found, an error is traced and shown on the
                            // status bar. The cue in nextPropStore[0] is then fired with no
                            // changes snapshot.
                            this.firstOptions.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Load: Failed to find current cue to fire on project load.");

                            StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to find current cue to fire on project load."));

                            // Something wrong, let's just fire the first one we can find.
                            this.CueFireStats = new CueFireStats { FireStart = Environment.TickCount };
                            this.RequestFireCue(
                                this.nextPropStore[0].UniqueId,
                                "Project Load (failed to find cue to fire)",
                                true,
                                FireMode.InstantFire,
                                null);
                        }

                        fireCurrentEnd = Environment.TickCount;
                    } else {
                        // This branch runs when the memento does not hold a CueManagerMemento.
                        // Nothing is loaded, but TestSymbol below still runs.
                        this.firstOptions.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Load: Failed to load cue manager project data.");

                        StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load cue manager project data."));
                    }

                    #region UpdateDisplays

                    updateDisplaysStart = Environment.TickCount;

                    // TestSymbol runs on both the successful and the failed-data paths, while the
                    // lock is still held.
                    this.TestSymbol();

                    updateDisplaysEnd = Environment.TickCount;

                    #endregion
                } catch (Exception exception) {
                    // The exception is logged and rethrown unchanged, so the caller sees the
                    // original failure. The finally block runs before it leaves this method.
                    this.firstOptions.TraceEvent(TraceEventType.Error, 0, string.Format("IProjectItem.Load: Problem loading {0}", exception));

                    throw;
                } finally {
                    // Clearing nextVariable here ends the period that started before the
                    // ClearDialog wait, whether the load succeeded or failed.
                    this.nextVariable = false;

                    // Unlock parameter changes
                    this.EditBuilder(false);
                }
                // lastTicks and loadDone are taken together just before the lock is released. They
                // are not set if an exception escapes, but the rethrow means the report below is
                // never reached in that case.
                lastTicks = loadDone = Environment.TickCount;
            } // end lock

            // TickCount differences stay correct across its wraparound, because the subtraction
            // wraps too. "Within locks" counts from lockTicks, while the total also includes the
            // waits made before the lock was taken.
            this.firstOptions.TraceEvent(TraceEventType.Information, 0, string.Format(
                "Load of {0} took {1} ticks ({2} within locks)", ((IProjectItem)this).Name(), (lastTicks - firstTicks),
                (loadDone - lockTicks)));
            // The per-stage breakdown goes to the console only when Information tracing is
            // enabled. Each line is an end-minus-start pair of the stage timers set above.
            if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Information)) {
                Console.WriteLine(string.Format("Loading {0} took {1}", ((IProjectItem)this).Name(), (lastTicks - firstTicks)));
                Console.WriteLine(string.Format("  Wait for Cue Fire which is still happening took {0}", (ticks2 - ticks1)));
                Console.WriteLine(string.Format("  Stop optimiser took {0}", (ticks3 - ticks2p5)));
                Console.WriteLine(string.Format("  Getting lock (write) took {0}", (lockTicks - lockRequestTicks)));
                Console.WriteLine(string.Format("  Deserialization took {0}", (secondTicks - startTick)));
                Console.WriteLine(string.Format("  Project Snapshot took {0}", (projectSnapshotEnd - projectSnapshotStart)));
                Console.WriteLine(string.Format("  Protect filter took {0}", (protectFilterEnd - protectFilterStart)));
                Console.WriteLine(string.Format("  Global filter took {0}", (globalFilterEnd - globalFilterStart)));
                Console.WriteLine(string.Format("  Recreate Cues took {0}", (recreateCuesEnd - recreateCuesStart)));
                Console.WriteLine(string.Format("  Reconnect Cues took {0}", (reconnectCuesEnd - reconnectCuesStart)));
                Console.WriteLine(string.Format("  Crossfade filter took {0}", (crossfadeFilterEnd - crossfadeFilterStart)));
                Console.WriteLine(string.Format("  Use filter took {0}", (useFilterEnd - useFilterStart)));
                Console.WriteLine(string.Format("  Fire current took {0}", (fireCurrentEnd - fireCurrentStart)));
                Console.WriteLine(string.Format("  Update displays took {0}", (updateDisplaysEnd - updateDisplaysStart)));
            }
        }

        /// <summary>
        /// Wait for any outstanding cue fire to finish and, when a Dante monitoring
        /// client exists, for asynchronous device work to settle.
        /// </summary>
        void IProjectItem.WaitForLoadCompletion() {
            // Unlike Load, this loop polls ClearDialog every 1 ms, so it returns very soon after
            // ClearDialog reports false.
            int startTick = Environment.TickCount;

            while (this.ClearDialog()) {
                Thread.Sleep(1);
            }

            int dialogCompleteTicks = Environment.TickCount;

            // If Dante was initialized as part of the project's instructions, we have
            // to allow it time to get to a steady state where asynchronous device states
            // will no longer change.
            if (DanteAPI.ConMonClientExists) {
                // The method sleeps previousQuery milliseconds first, then polls WorkIsAvailable
                // every 100 ms. After more than 30000 ms it stops waiting and logs that fact
                // instead of blocking indefinitely.
                Thread.Sleep(previousQuery);

                Stopwatch daStopWatch = Stopwatch.StartNew();
                while (DanteAPI.ConMonClient.WorkIsAvailable()) {
                    if (daStopWatch.ElapsedMilliseconds > 30000) {
                        managerList.TraceEvent(TraceEventType.Information, 0, string.Format("Gave up waiting for async DAPI work to complete after {0} ms", daStopWatch.ElapsedMilliseconds));
                        break;
                    }

                    Thread.Sleep(100);
                }

                daStopWatch.Stop();
                // The verbose wait time is logged only when the stopwatch recorded at least one
                // millisecond.
                if (daStopWatch.ElapsedMilliseconds > 0) {
                    managerList.TraceEvent(TraceEventType.Verbose, 0, string.Format("Waited {0} ms for async DAPI work to complete", daStopWatch.ElapsedMilliseconds));
                }
            }

            // The reported time covers only the ClearDialog wait; the Dante wait is logged
            // separately above.
            this.childLine.TraceEvent(TraceEventType.Information, 0, string.Format(
                "Wait for load to complete for {0} (Snapshot fire) took {1} ms", ((IProjectItem)this).Name(),
                (dialogCompleteTicks - startTick)));
        }

        void IProjectItem.WaitForSafeShutdownCompletion() {
        }

        /// <summary>
        /// Create a blank project for saving purposes.
        /// </summary>
        void IProjectItem.Clear() {
            // These timers are all assigned inside the try, before the report at the end reads
            // them, so an exception skips the report through the rethrow.
            int getWriteLockTicks, lockTicks, projectSnapshotTicks, filtersTicks, filtersCompleteTicks;
            int cueListTicks, cueListCompleteTicks, sequenceCompleteTicks, displayCompleteTicks;
            int startTick = Environment.TickCount;
            this.firstOptions.TraceEvent(TraceEventType.Information, 0, "IProjectItem.Clear: Clear " + ((IProjectItem)this).Name() + " begins");

            // ClearReference is called before the lock is requested. Unlike Load, Clear does not
            // first wait on ClearDialog.
            this.ClearReference();

            // Lock parameter changes
            this.parentUri = true;
            // parentUri was set to true just before this try, and the finally sets it back to
            // false, so it covers all of the locked work and the currentCategory event.
            try {
                getWriteLockTicks = Environment.TickCount;
                using (this.childFilter.Write("Clear")) {
                    lockTicks = Environment.TickCount;

                    #region Project Snapshot
                    // Attaching a new, empty Snapshot replaces the project snapshot.
                    // projectSnapshotTicks - lockTicks is printed as the time this took.
                    Snapshot snapshot = new Snapshot();
                    this.AttachProject(snapshot);
                    projectSnapshotTicks = Environment.TickCount;
                    #endregion

                    #region Filters

                    filtersTicks = Environment.TickCount;

                    // The global filter is reset and CleanEmulator called, the same pair Load uses
                    // when no global filter is stored. nameList is reset only when lineEnabled is
                    // non-null. The crossfade filter gets the settings of a new CrossfadeFilter.
                    this.addressHandle.Reset();
                    this.CleanEmulator();
                    if (this.lineEnabled != null) {
                        this.nameList.Reset();
                    }

                    this.outputInstance.ConfigureFromFilter(new CrossfadeFilter());

                    #endregion

                    filtersCompleteTicks = Environment.TickCount;

                    #region Cue List
                    // lineInstance is set to AllPendingChanges before QuotePath(true) rebuilds the
                    // cue list.
                    this.lineInstance = CueManager.GroupEditMode.AllPendingChanges;

                    cueListTicks = Environment.TickCount;

                    this.QuotePath(true);
                    cueListCompleteTicks = Environment.TickCount;
                    #endregion

                    #region Additional Parameters
                    // Settings return to type defaults. Among the boolean properties set here,
                    // only DeployTeltanex becomes true. DisconnectControl and BatchBuildIcon get
                    // new arrays of 3 and 9 false values, and ConnectDomain is called partway
                    // through the resets.
                    this.ResolveEmulator = default(MergeType);
                    this.SearchClient = false;
                    this.SaveMenu = false;
                    this.BatchBuildOptions = false;

                    this.ConnectDomain();

                    this.SaveGroup = default(CueManagerMode);
                    this.TestXmlFile = default(AutomationSceneRecallMode);
                    this.GoBypass = false;
                    this.SkipBypass = false;
                    this.DisconnectSymbol = false;
                    this.UncheckContext = false;
                    this.DisconnectControl = new bool[3];
                    this.firstManager = null;
                    this.CrossfadeBypass = false;
                    this.DeployTeltanex = true;
                    this.BatchBuildIcon = new bool[9];
                    this.TransitionBypass = false;
                    this.RegisterProcess = default(CueLockMode);
                    #endregion

                    sequenceCompleteTicks = Environment.TickCount;
                    #region Update Displays
                    // TestSymbol runs last, inside the lock, once every value above has been
                    // reset.
                    this.TestSymbol();
                    displayCompleteTicks = Environment.TickCount;
                    #endregion
                }

                // We are out of the lock to allow handlers to do things like call
                // SafeShutdown and if required commit something else back to our
                // cleared state.
                this.currentCategory?.Invoke(this, EventArgs.Empty);
            } catch (Exception exception) {
                // Failures are logged and rethrown. The finally block still clears parentUri and
                // calls EditBuilder(false), so parameter changes are unlocked even when Clear
                // fails.
                this.firstOptions.TraceEvent(TraceEventType.Error, 0, string.Format("IProjectItem.Clear: Problem clearing {0}", exception));

                throw;
            } finally {
                // Unlock parameter changes
                this.parentUri = false;
                this.EditBuilder(false);
            }

            int endTick = Environment.TickCount;

            // The breakdown lines are printed only at Information trace level. The project
            // snapshot time is measured from lockTicks, because that stage starts as soon as the
            // lock is taken.
            if (this.firstOptions.Switch.ShouldTrace(TraceEventType.Information)) {
                Console.WriteLine(string.Format("Clear of {0} took {1}", ((IProjectItem)this).Name(), (endTick - startTick)));
                Console.WriteLine(string.Format("  Getting lock (write) took {0}", (lockTicks - getWriteLockTicks)));
                Console.WriteLine(string.Format("  Filters took {0}", (filtersCompleteTicks - filtersTicks)));
                Console.WriteLine(string.Format("  Cue List took {0}", (cueListCompleteTicks - cueListTicks)));
                Console.WriteLine(string.Format("  Project Snapshot took {0}", (projectSnapshotTicks - lockTicks)));
                Console.WriteLine(string.Format("  Update display took {0}", (displayCompleteTicks - sequenceCompleteTicks)));
            }
        }

        /// <summary>
        /// Called only once at application exit to allow the item to do ultimate
        /// shutdown work that is not fast like Clear.
        /// </summary>
        void IProjectItem.SafeShutdown() {
        }

        /// <summary>
        /// Registers four memento subtypes on ISnapshotMemento under tags 100 to 103. protobuf-net
        /// identifies a subtype in serialized data by its tag, so changing or reusing a tag would
        /// stop existing data from being read as the same type.
        /// </summary>
        public static void AddSpecialTypesToModel(RuntimeTypeModel model) {
            model[typeof(ISnapshotMemento)].AddSubType(100, typeof(SnapshotStorageGenericStorage.SnapshotGenericStorageMemento));
            model[typeof(ISnapshotMemento)].AddSubType(101, typeof(PathFormatter.PathFormatterMemento));
            model[typeof(ISnapshotMemento)].AddSubType(102, typeof(EffectsRackLib.EffectsRackSlot.EffectsRackSlotMemento));
            model[typeof(ISnapshotMemento)].AddSubType(103, typeof(MultiAudioProcessingBlock.MultiAudioProcessingBlockMemento));
        }

        /// <summary>
        /// Create the class specialised serialisation model as required.
        /// </summary>
        /// <returns>Root of a type tree for this item.</returns>
        private RuntimeTypeModel DisableNode() {
            // Each call builds a new RuntimeTypeModel with CueManagerMemento as subtype 100 of
            // ProjectMemento, plus the snapshot subtypes. Tag 100 appears on both base types,
            // which is allowed because protobuf-net scopes subtype tags to each base type.
            var model = TypeModel.Create();
            model[typeof(ProjectMemento)].AddSubType(100, typeof(CueManagerMemento));
            AddSpecialTypesToModel(model);

            return model;
        }

        private MementoSerializationScheme EditPackage(int version) {
            // Only version 1 maps to DataContractLz4. Every other value falls through to
            // ProtocolBuffers, for example 0, 2 or a negative number.
            switch (version) {
                case 1:
                    return MementoSerializationScheme.DataContractLz4;
            }

            return MementoSerializationScheme.ProtocolBuffers;
        }

        /// <summary>
        /// Does this project data version appear valid for this set of code?
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int dataVersion) {
            // Any version up to and including DataMajorVersion is accepted, including zero and
            // negative values. For example, if DataMajorVersion were 3, versions 3 and 1 would
            // pass and 4 would fail.
            return dataVersion <= ((IProjectItem)this).DataMajorVersion();
        }
        #endregion
    }
}
