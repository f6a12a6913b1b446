/*
 * Restores the cue manager from a saved project memento and resets it to defaults on Clear, doing
 * both under the cue-list write lock with display updates inhibited until a finally block
 * re-allows them. Load first waits for any cue fire in progress and stops the optimiser. It then
 * recalls the project snapshot, loads the protect, global and crossfade filters, and rebuilds and
 * cleans the cue list. Last, it restores the manager settings, applies the current filter and
 * fires the current cue with any incoming changes snapshot. WaitForLoadCompletion polls until that
 * fire and any outstanding Dante connection-monitor work have finished. The static members collect
 * extra ISnapshotMemento subtypes for the protobuf model; every registration must happen before
 * AddSpecialTypesToModel runs, and the serialization scheme is chosen from the memento's major
 * version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.StatusBarLib;
using PRIRORA.IOActionManagement;
using ProtoBuf.Meta;
using PRIRORA.Routing;
using Key = System.Collections.Generic.KeyValuePair<System.Guid, System.Guid>;
using PRIRORA.AudioServer.Common;
using PRIRORA.IOActionManagement.IOActions.Automation;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.AudioServer.DeviceController;
using PRIRORA.MemoryLeakDetection;
using PRIRORA.AudioServer.Config;
using PRIRORA.GPIO;
using PRIRORA.AudioServer.Automation.Wpf;
using PRIRORA.AudioServer.Automation.Displays;
using Options;
using PRIRORA.AudioServer.TakeList;
using PRIRORA.AudioServer.Automation.VmixBooth.Response;
using SrdToOrgXml;
using PRIRORA.UtilsLib;
using System.Xml.Serialization;
using ProtoBuf;
using PRIRORA.DanteDotNet;


namespace PRIRORA.AudioServer.CueAutomation
{
    ///<summary>Manager project item</summary>  
    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {

        /// <summary>
        /// Every version-dependent branch below tests projectMemento.MementoMinorVersion, the minor
        /// version the data was saved with, so old showfiles are upgraded step by step in one pass.
        /// A null memento returns early, before the loading flag, the display inhibit or the lock
        /// are touched, so nothing needs undoing on that path.
        /// </summary>
        void IProjectItem.Load(ProjectItemMemento projectMemento)
        {
            // Environment.TickCount is in milliseconds, and every phase below takes a start and
            // end stamp from it for the timing report at the end; int subtraction of two stamps
            // still gives the right elapsed time if the counter wraps between them.
            int loadStartTime = Environment.TickCount;
            s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of {0}", this.Name());
            if (projectMemento == null)
            {
                s_projectTrace.TraceEvent(TraceEventType.Warning, 0, "Load: No project data for project item {0}", this.Name());
                return;
            }
            int loadEndTime;
            int inLockStartTime;
            // These phase stamps start at zero so a phase that is skipped, for example when the
            // memento is not a CueManagerMemento, reports 0 in the timing output instead of
            // leaving an unassigned variable.
            int innerLoadEndTime = 0;
            int mConnectAllStartTime = 0;
            int mConnectAllEndTime = 0;
            int mProtectLoadStartTime = 0;
            int mProtectLoadEndTime = 0;
            int mGlobalFilterLoadStartTime = 0;
            int mGlobalFilterLoadEndTime = 0;
            int mReinstateCueListStartTime = 0;
            int mReinstateCueListEndTime = 0;
            int mPurgeInvalidMementosStartTime = 0;
            int mPurgeInvalidMementosEndTime = 0;
            int mCrossfadeLoadStartTime = 0;
            int mCrossfadeLoadEndTime = 0;
            int mUseFilterStartTime = 0;
            int mUseFilterEndTime = 0;
            int mFireCurrentStartTime = 0;
            int mFireCurrentEndTime = 0;
            int uiUpdateStartTime;
            int uiUpdateEndTime;
            int deserializationStartTime = Environment.TickCount;
            int deserializationEndTime = Environment.TickCount;
            // Set before waiting and cleared only in the finally block, so the flag stays true
            // across the whole load, including the wait, the lock acquisition and the final cue
            // fire request.
            m_cueManagerLoading = true;
            int startWaitingForCueFireCompletion = Environment.TickCount;
            // The loop has no timeout: Load blocks, polling every 100 ms, until Firing() returns
            // false, so a fire started before the load cannot overlap the rebuild of the cue list.
            while (Firing())
            {
                Thread.Sleep(100);
            }
            int endWaitingForCueFireCompletion = Environment.TickCount;
            // Paired with AllowDisplay(false) in the finally block below, so display updates stay
            // held back until the load has finished or failed.
            InhibitDisplay();
            int startStopOptimiser = Environment.TickCount;
            StopOptimiser();
            int endStopOptimiser = Environment.TickCount;
            int startGettingLock = Environment.TickCount;
            // Everything from here to the end of the inner try runs while holding the cue-list
            // write lock, so the cue list, filters and settings change as one step as far as
            // readers taking that lock are concerned.
            using (m_cueListLock.Write("Load"))
            {
                inLockStartTime = Environment.TickCount;
                try
                {
                    // A memento of any other type, or a null Memento, skips all restoration and
                    // only reports an error, but the displays are still updated and the flags
                    // still reset.
                    CueManagerMemento cueManagerMemento = projectMemento.Memento as CueManagerMemento;
                    if (cueManagerMemento != null)
                    {
                        // An older minor version is only logged here; the actual conversion is
                        // done later by the AllUpgradeDowngrade calls, which receive the saved
                        // minor version.
                        if (projectMemento.MementoMinorVersion < CurrentIProjectItemMinorVersion)
                        {
                            s_projectInfoTrace.TraceEvent(TraceEventType.Information, 0, "Load: Loading automation data with old version number {0}", projectMemento.MementoMinorVersion);
                        }

                        m_autoId = cueManagerMemento.AutoId;
                        TransitionBypass = cueManagerMemento.TransitionBypass;

                        mConnectAllStartTime = Environment.TickCount;
                        // For minor versions up to 17 the project snapshot is read from the cue
                        // manager memento itself; for later versions IncomingProjectSnapshot keeps
                        // whatever value it already holds when Load starts.
                        if (projectMemento.MementoMinorVersion <= 17)
                        {
                            // Project snapshot was added to projectItems in minor version 18.
                            IncomingProjectSnapshot = cueManagerMemento.ProjectSnapshot;
                        }
                        if (IncomingProjectSnapshot != null)
                        {
                            // Invalid mementos are removed first so that the duplicate purge, the
                            // upgrade and the reconnect only ever see mementos that were
                            // understood; the same order is used for each scene and for the
                            // changes snapshot further down.
                            int numBadlyUnderstood = IncomingProjectSnapshot.AllPurgeInvalidMementos();

                            if (numBadlyUnderstood > 0)
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, "Load: Purged {0} invalid mementos from the Project Snapshot!", numBadlyUnderstood);
                            }
                            if (projectMemento.MementoMinorVersion <= 8)
                            {
                                // Original automation code was nasty - some mementos were being duplicated when saved to the project at around version 3.8, resulting in mementos being duplicated.
                                // This was fixed in around version 3.9.  4.0 implements purging of duplicates on project load as well as preventing deplicates from ever going into the project file.
                                // 4.0 doesn't add any functionality over 3.9 so doesn't rev the minor version number.
                                int duplicatesPurged = IncomingProjectSnapshot.AllPurgeDuplicates(false);
                                if (duplicatesPurged > 0)
                                {
                                    s_projectInfoTrace.TraceEvent(TraceEventType.Information, 0, "Load: Purged duplicate {0} mementos from Project Snapshot", duplicatesPurged);
                                }
                            }
                            // The saved minor version is passed so each memento can upgrade from
                            // the format it was written in; Reconnect runs after the upgrade and
                            // before the recall so the recalled mementos are in the current
                            // format.
                            IncomingProjectSnapshot.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, projectMemento.MementoMinorVersion);
                            IncomingProjectSnapshot.AllReconnect(false);
                            if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT SNAPSHOT:");
                                IncomingProjectSnapshot.ShowMementos("    ");
                                s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT SNAPSHOT END.");
                            }
                            // The project snapshot is recalled before the filters and cues are
                            // loaded, so it is applied with whatever filter state the manager had
                            // when Load was called.
                            RecallProjectSnapshot(IncomingProjectSnapshot);
                        }
                        else
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: No project Snapshot to recall!");
                            StatusBar.SendMessage(new ErrorMsgEventArgs("No Showfile Scene to recall.", MsgAssignerArgs.StatusMessageDuration.Short));
                        }

                        mConnectAllEndTime = Environment.TickCount;
                        mProtectLoadStartTime = Environment.TickCount;

                        // The protect filter is only considered when an option says the showfile
                        // stores it; when neither option is set, m_protectFilter is left exactly
                        // as it was.
                        if (Options.Options.AlwaysStoresProtectFilterSettingInShowfile || Options.Options.OptionallyStoresProtectFilterSettingInShowfile)
                        {
                            // this covers pre-5.6 showfiles where there is no
                            // protect filter present, also where there is no
                            // protect filter because it is a file containing
                            // base version instructions
                            if ((Options.Options.IsBroadcastFamily && projectMemento.MementoMinorVersion < 28)
                            ||  (Options.Options.IsLiveFamily && projectMemento.MementoMinorVersion < 31))
                            {
                                // Broadcast-family showfiles below minor version 28 and
                                // live-family showfiles below 31 carry no protect filter, so only
                                // a message is logged and the filter keeps its current settings.
                                s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Load: No Protect Filter to load as old version: {0}", projectMemento.MementoMinorVersion);
                            }
                            else
                            {
                                // this section gets reached by nasty 5.6 files that have the Protect Filter in them.
                                if (projectMemento.MementoMinorVersion == 31)
                                {
                                    // Minor version 31 still loads the protect filter; the warning
                                    // is the only difference from later versions.
                                    s_projectTrace.TraceEvent(TraceEventType.Warning, "Load: Loading unsupported MementoMinorVersion 31. Partial protects may incorrectly be promoted to full.");
                                }
                                if (cueManagerMemento.ProtectFilerArgs != null)
                                {
                                    s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Load: LOAD PROTECT FILTER");
                                    m_protectFilter.ConfigureFromProtectFilterArgs(cueManagerMemento.ProtectFilerArgs);
                                }
                                else
                                {
                                    // A missing protect filter is traced as an error only when the
                                    // option says it is always stored; when storage is optional
                                    // its absence is normal and is traced as information.
                                    s_projectTrace.TraceEvent(Options.Options.AlwaysStoresProtectFilterSettingInShowfile ? TraceEventType.Error : TraceEventType.Information, 0, "Load: NO PROTECT FILTER TO LOAD");
                                }
                            }
                        }

                        mProtectLoadEndTime = Environment.TickCount;
                        mGlobalFilterLoadStartTime = Environment.TickCount;

                        // The older GlobalFilter form wins when both are present; if neither is
                        // present the global filter is reset and the version conversions below are
                        // skipped, because only loaded settings need converting.
                        bool globalFilterLoaded = false;
                        if (cueManagerMemento.GlobalFilter != null)
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Load: LOAD OLD GLOBAL FILTER");
                            m_globalFilter.ConfigureFromSnapshotFilterValueEventArgs(cueManagerMemento.GlobalFilter.GetSnapshotFilterValueEventArgs(true, true));
                            globalFilterLoaded = true;
                        }
                        else if (cueManagerMemento.GlobalFilterArgs != null)
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Load: LOAD NEW SUPER DUPER FILTER");
                            m_globalFilter.ConfigureFromSceneFilterValueEventArgs(cueManagerMemento.GlobalFilterArgs);
                            globalFilterLoaded = true;
                        }
                        else
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Failed to load global filter settings from project.");
                            StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load global filter settings from project.", MsgAssignerArgs.StatusMessageDuration.Short));
                            m_globalFilter.Reset();
                        }

                        if (globalFilterLoaded)
                        {
                            // For minor versions up to 16 the Dynamic section settings are copied
                            // into dspDynamicKeyer, and for broadcast builds up to 22 also into
                            // dspMixMinusDynamicMixMinus; the same two conversions are repeated
                            // for each scene filter, each crossfade filter and the crossfade
                            // defaults, so a new threshold must be added in all of these places.
                            if (projectMemento.MementoMinorVersion <= 16)
                            {
                                m_globalFilter.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspDynamicKeyer);
                            }
                            if (Options.Options.IsBroadcastFamily && projectMemento.MementoMinorVersion <= 22)
                            {
                                m_globalFilter.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspMixMinusDynamicMixMinus);
                            }
                        }

                        mGlobalFilterLoadEndTime = Environment.TickCount;
                        mReinstateCueListStartTime = Environment.TickCount;

                        // The cue list is reset before any incoming cue is added, so the loaded
                        // cues are appended to whatever ResetCueList(false) leaves.
                        ResetCueList(false);
                        try
                        {
                            // For minor versions up to 17 the cues come from the memento; later
                            // versions read them from the cues parent project item, which holds
                            // them as its children.
                            List<Cue> cues = (projectMemento.MementoMinorVersion <= 17) ? cueManagerMemento.Cues() : m_cuesParentProjectItem.Cues();
                            if (cues != null)
                            {
                                foreach (Cue cuePGM in cues)
                                {
                                    Cue cue = cuePGM;
                                    // A null entry is replaced by a fresh cue instead of being
                                    // dropped, so the cue list keeps one entry per incoming
                                    // element and saved current and selected indexes still point
                                    // at the same positions.
                                    if (cue == null)
                                    {
                                        s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Incoming Cue was NULL on load.");
                                        cue = CreateNewCue(null);
                                    }
                                    else
                                    {
                                        // Cues saved below minor version 13 get a new unique
                                        // routing id and have their route actions converted; a
                                        // failure here is logged and the cue is still added unless
                                        // the process is set to terminate on unhandled exceptions.
                                        if (projectMemento.MementoMinorVersion < 13)
                                        {
                                            try
                                            {
                                                cue.ConfigureRouting(CreateUniqueRoutingId());
                                                s_legacyRouteActionsToSyncCardAction(cue);
                                            }
                                            catch (Exception ex)
                                            {
                                                s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Got exception setting up routing for" +
                                                            " legacy Cue: {0}", ex);
                                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                                    throw;
                                            }
                                        }

                                        // The manager subscribes to each loaded cue's scene filter
                                        // and cue change events, so later edits to that cue reach
                                        // AnySceneFilterChanged and CueChanged.
                                        cue.Scene.Filter.FilterChanged += this.AnySceneFilterChanged;
                                        cue.CueChanged += this.CueChanged;

                                        // Only for minor versions up to 17, whose cues came from
                                        // the memento, is each cue registered with the cues parent
                                        // project item, so later saves can read it back from
                                        // there.
                                        if (projectMemento.MementoMinorVersion <= 17)
                                        {
                                            // project snapshot in 18 handles this.
                                            m_cuesParentProjectItem.AddChildProjectItem(cuePGM.UniqueId);
                                        }
                                    }

                                    AddToCueList(cue);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Got exception loading Cues from the project: {0}", ex);
                            s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Got exception loading Cues from the project: {0}", ex);
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                throw;
                        }

                        // This guarantees the cue list holds at least one cue from here on, which
                        // the fallback fire of m_cueList[0] further down relies on.
                        if (m_cueList.Count == 0)
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Failed to load Cues from the project!");
                            StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load Cues from the project.", MsgAssignerArgs.StatusMessageDuration.Short));

                            Cue defaultCue = CreateNewCue(null);
                            AddToCueList(defaultCue);
                        }

                        mReinstateCueListEndTime = Environment.TickCount;
                        mPurgeInvalidMementosStartTime = Environment.TickCount;
                        // Each scene goes through the same clean-up as the project snapshot,
                        // except that duplicates are always purged, whatever the version, and the
                        // reconnect is called with true instead of false.
                        foreach (Cue cue in m_cueList)
                        {
                            int numBadlyUnderstood = cue.Scene.AllPurgeInvalidMementos();
                            if (numBadlyUnderstood > 0)
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, "Load: Purged {0} invalid mementos from Scene {1} \"{2}\"",
                                                                    numBadlyUnderstood, cue.CueNumber, cue.Scene.Name);
                            }
                            int duplicatesPurged = cue.Scene.AllPurgeDuplicates(false);
                            if (duplicatesPurged > 0)
                            {
                                s_projectInfoTrace.TraceEvent(TraceEventType.Information, 0, "Load: Purged {0} duplicate mementos from Scene {1} \"{2}\"",
                                                                    duplicatesPurged, cue.CueNumber, cue.Scene.Name);
                            }
                            cue.Scene.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, projectMemento.MementoMinorVersion);
                            cue.Scene.AllReconnect(true);
                            // The scene filter gets the manager's default state filter and default
                            // hidden and disabled sections after the upgrade, so these defaults
                            // apply on top of the upgraded filter settings.
                            cue.Scene.Filter.SetDefaultStateFilter(m_sceneFilterDefaults);
                            ConfigureSceneDefaultHiddenAndDisabledSections(cue.Scene.Filter);

                            if (projectMemento.MementoMinorVersion <= 16)
                            {
                                cue.Scene.Filter.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspDynamicKeyer);
                                cue.Scene.CrossfadeFilter.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspDynamicKeyer);
                            }
                            if (Options.Options.IsBroadcastFamily && projectMemento.MementoMinorVersion <= 22)
                            {
                                cue.Scene.Filter.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspMixMinusDynamicMixMinus);
                                cue.Scene.CrossfadeFilter.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspMixMinusDynamicMixMinus);
                            }
                        }

                        mPurgeInvalidMementosEndTime = Environment.TickCount;

                        // A stored index is kept only if FindCueByIndex finds a cue for it; for
                        // example, a stored CurrentCueIndex of 7 for which FindCueByIndex returns
                        // null becomes 0. CurrentCueIndex must be set before the filter step
                        // below, which uses CurrentCueId.
                        CurrentCueIndex = FindCueByIndex(cueManagerMemento.CurrentCueIndex) != null ? cueManagerMemento.CurrentCueIndex : 0;
                        SelectedCueIndex = FindCueByIndex(cueManagerMemento.SelectedCueIndex) != null ? cueManagerMemento.SelectedCueIndex : 0;
                        MergeType = cueManagerMemento.MergeType;
                        GroupEditBypass = cueManagerMemento.GroupEditBypass;
                        GroupEditAll = cueManagerMemento.GroupEditAll;
                        GroupEditAllEnable = cueManagerMemento.GroupEditAllEnable;
                        // Mode and AutoStore are written to their backing fields directly, whereas
                        // Clear assigns them through the OperationMode and AutoStore properties,
                        // so any setter logic for these two runs on Clear but not on Load.
                        m_operationMode = cueManagerMemento.Mode;
                        RecallMode = cueManagerMemento.RecallMode;
                        GoBypass = cueManagerMemento.GoBypass;
                        SkipBypass = cueManagerMemento.SkipBypass;
                        m_autoStore = cueManagerMemento.AutoStore;
                        OneShotArmed = cueManagerMemento.OneShotArmed;
                        BypassTriggerTimes = cueManagerMemento.BypassTriggerTimes;
                        BypassInputActions = cueManagerMemento.BypassInputActions;
                        // A project without output-action bypass flags leaves the current
                        // BypassOutputActions array in place instead of replacing it with null.
                        if (cueManagerMemento.BypassOutputActions != null)
                        {
                            BypassOutputActions = cueManagerMemento.BypassOutputActions;
                        }
                        // LockMode is read only from minor version 30 on; older files leave the
                        // current lock mode unchanged.
                        if (projectMemento.MementoMinorVersion >= 30)
                        {
                            LockMode = cueManagerMemento.LockMode;
                        }
                        CrossfadeBypass = cueManagerMemento.CrossfadeBypass;

                        mCrossfadeLoadStartTime = Environment.TickCount;

                        // A missing CrossfadeDefaults is treated as a default CrossfadeFilter, the
                        // same value Clear uses, so the crossfade defaults are always
                        // reconfigured.
                        m_crossfadeDefaults.ConfigureFromFilter(cueManagerMemento.CrossfadeDefaults ?? new CrossfadeFilter());
                        if (projectMemento.MementoMinorVersion <= 16)
                        {
                            m_crossfadeDefaults.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspDynamicKeyer);
                        }
                        if (Options.Options.IsBroadcastFamily && projectMemento.MementoMinorVersion <= 22)
                        {
                            m_crossfadeDefaults.CopySettingsAutoSectionToAutoSection(AutoSection.Dynamic, AutoSection.dspMixMinusDynamicMixMinus);
                        }

                        mCrossfadeLoadEndTime = Environment.TickCount;
                        // Cleared here and in Clear, so no changes snapshot from before the load
                        // is kept as the last current changes.
                        m_lastCurrentChangesSnap = null;

                        mUseFilterStartTime = Environment.TickCount;

                        // The global and current-scene filters are applied in Replace mode for the
                        // cue selected at CurrentCueIndex; when CheckReapplyAndUseFilter returns
                        // true, UnuseFilter is called straight afterwards.
                        if (CheckReapplyAndUseFilter("Project Load", FilterSetMode.Replace,
                                                new FilterIdent
                                                {
                                                    CueIdForScene = CurrentCueId,
                                                    FilterType = FilterType.GlobalAndScene
                                                }))
                        {
                            UnuseFilter();
                        }

                        mUseFilterEndTime = Environment.TickCount;

                        // IncomingChangesSnapshot fire handling moved here to make sure filter has been recalled in the rest of the project.
                        if (projectMemento.MementoMinorVersion <= 17)
                        {
                            IncomingChangesSnapshot = cueManagerMemento.ChangesSnapshot;
                        }

                        mFireCurrentStartTime = Environment.TickCount;
                        // The cue is looked up again from CurrentCueIndex, which may be 0 after
                        // the fallback above.
                        Cue currentCue = FindCueByIndex(CurrentCueIndex);
                        if (currentCue != null)
                        {
                            // fireSnap stays null when there is no incoming changes snapshot, and
                            // the cue is then fired with a null changes snapshot.
                            Snapshot fireSnap = null;
                            if (IncomingChangesSnapshot != null)
                            {
                                int numBadlyUnderstood = IncomingChangesSnapshot.AllPurgeInvalidMementos();

                                if (numBadlyUnderstood > 0)
                                {
                                    s_trace.TraceEvent(TraceEventType.Error, 0, "Load: Purged {0} invalid mementos from Changes Snapshot.", numBadlyUnderstood);
                                }
                                if (projectMemento.MementoMinorVersion <= 8)
                                {
                                    // Original automation code was nasty - some mementos were being duplicated when 
                                    // saved to the project at around version 3.8, resulting in mementos being duplicated.
                                    // This was fixed in around version 3.9.  4.0 implements purging of duplicates on
                                    // project load as well as preventing deplicates from ever going into the project file.
                                    // 4.0 doesn't add any functionality over 3.9 so doesn't rev the minor version number.
                                    int duplicatesPurged = IncomingChangesSnapshot.AllPurgeDuplicates(false);
                                    if (duplicatesPurged > 0)
                                    {
                                        s_projectInfoTrace.TraceEvent(TraceEventType.Information, 0, "Load: Purged {0} duplicate mementos from changes snapshot", duplicatesPurged);
                                    }
                                }

                                if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CHANGES BEFORE UPGRADE:");
                                    IncomingChangesSnapshot.ShowMementos("    ");
                                    s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CHANGES BEFORE UPGRADE END.");
                                }
                                // Up to minor version 7 the changes are rolled up through
                                // m_projectFirstFireFilter into a new snapshot; later versions use
                                // IncomingChangesSnapshot itself, so the upgrade and reconnect
                                // below then modify that same object.
                                if (projectMemento.MementoMinorVersion <= 7)
                                {
                                    fireSnap = new Snapshot();
                                    fireSnap.RollUp(IncomingChangesSnapshot, m_projectFirstFireFilter, null, false, false);
                                    if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                                    {
                                        s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CHANGES AFTER ROLLUP:");
                                        fireSnap.ShowMementos("    ");
                                        s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CHANGES AFTER ROLLUP END.");
                                    }
                                }
                                else
                                {
                                    fireSnap = IncomingChangesSnapshot;
                                }

                                fireSnap.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, projectMemento.MementoMinorVersion);
                                fireSnap.AllReconnect(false);
                                if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CHANGES AFTER UPGRADE:");
                                    fireSnap.ShowMementos("    ");
                                    s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CHANGES AFTER UPGRADE END.");
                                }
                            }

                            if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CURRENT SNAP TO FIRE:");
                                m_cueList[CurrentCueIndex].Show(true);
                                s_projectTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: PROJECT CURRENT SNAP TO FIRE END.");
                            }
                            // Only minor versions 0 and 1 go through
                            // RecallSnapshotForOldProjectLoad; all later versions request an
                            // instant fire of the current cue together with the prepared changes
                            // snapshot.
                            if (projectMemento.MementoMinorVersion <= 1)
                            {
                                // FIRE Older showfiles used to have the first cue fired on project load but that has throttling issues in Version 2.0.3.
                                RecallSnapshotForOldProjectLoad(CurrentCueIndex, fireSnap);
                            }
                            else
                            {
                                // CueFireStats is replaced just before the request so that
                                // FireStart marks the time the project-load fire was requested.
                                CueFireStats = new CueFireStats
                                {
                                    FireStart = Environment.TickCount
                                };
                                RequestFireCue(currentCue.UniqueId, "Project Load", true, FireMode.InstantFire, fireSnap);
                            }
                        }
                        else
                        {
                            s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Failed to find current cue to fire on project load.");
                            StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to find current Cue to fire on project load.", MsgAssignerArgs.StatusMessageDuration.Short));
                            CueFireStats = new CueFireStats
                            {
                                FireStart = Environment.TickCount
                            };
                            // Safe to index element 0 because the empty-list check above added a
                            // default cue; this fallback fires without any changes snapshot.
                            RequestFireCue(m_cueList[0].UniqueId, "Project Load (failed to find cue to fire)", true, FireMode.InstantFire);
                        }
                        mFireCurrentEndTime = Environment.TickCount;
                    }
                    else
                    {
                        s_projectTrace.TraceEvent(TraceEventType.Error, 0, "Load: Failed to load cue manager project data.");
                        StatusBar.SendMessage(new ErrorMsgEventArgs("Failed to load Cue manager project data.", MsgAssignerArgs.StatusMessageDuration.Short));
                    }

                    // Reached both after a full restore and when the memento was of the wrong
                    // type, so the displays always show the state the load left behind.
                    uiUpdateStartTime = Environment.TickCount;
                    UpdateAllDisplays();
                    uiUpdateEndTime = Environment.TickCount;
                }
                catch (Exception ex)
                {
                    s_projectTrace.TraceEvent(TraceEventType.Error, 0, "IProjectItem.Load: Problem loading {0}", ex);
                    // The exception is logged and rethrown, and the finally block still clears the
                    // loading flag and re-allows the display before it propagates.
                    throw;
                }
                finally
                {
                    m_cueManagerLoading = false;
                    AllowDisplay(false);
                }
                innerLoadEndTime = Environment.TickCount;

                loadEndTime = Environment.TickCount;
            }
            // The total includes the fire wait, the optimiser stop and the lock wait, while the
            // second figure covers only the work done inside the lock.
            s_projectTrace.TraceEvent(TraceEventType.Information, 0, "Load of {0} took {1} ticks ({2} within locks)", this.Name(), loadEndTime - loadStartTime, innerLoadEndTime - inLockStartTime);
            // The per-phase breakdown goes to the console only when the project trace switch is at
            // Information level or more verbose.
            if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                Console.WriteLine(String.Format("Loading {0} took {1}", this.Name(), loadEndTime - loadStartTime));
                Console.WriteLine(String.Format("  Wait for Cue Fire which is still happening took {0}", endWaitingForCueFireCompletion - startWaitingForCueFireCompletion));
                Console.WriteLine(String.Format("  Stop optimiser took {0}", endStopOptimiser - startStopOptimiser));
                Console.WriteLine(String.Format("  Getting lock (write) took {0}", inLockStartTime - startGettingLock));
                Console.WriteLine(String.Format("  Deserialization took {0}", deserializationEndTime - deserializationStartTime));
                Console.WriteLine(String.Format("  Project Snapshot took {0}", mConnectAllEndTime - mConnectAllStartTime));
                Console.WriteLine(String.Format("  Protect filter took {0}", mProtectLoadEndTime - mProtectLoadStartTime));
                Console.WriteLine(String.Format("  Global filter took {0}", mGlobalFilterLoadEndTime - mGlobalFilterLoadStartTime));
                Console.WriteLine(String.Format("  Recreate Cues took {0}", mReinstateCueListEndTime - mReinstateCueListStartTime));
                Console.WriteLine(String.Format("  Reconnect Cues took {0}", mPurgeInvalidMementosEndTime - mPurgeInvalidMementosStartTime));
                Console.WriteLine(String.Format("  Crossfade filter took {0}", mCrossfadeLoadEndTime - mCrossfadeLoadStartTime));
                Console.WriteLine(String.Format("  Use filter took {0}", mUseFilterEndTime - mUseFilterStartTime));
                Console.WriteLine(String.Format("  Fire current took {0}", mFireCurrentEndTime - mFireCurrentStartTime));
                Console.WriteLine(String.Format("  Update displays took {0}", uiUpdateEndTime - uiUpdateStartTime));
            }
        }

        /// <summary>
        /// Two stages: poll every millisecond until no cue fire is running, then, if a Dante
        /// connection-monitor client exists, sleep for WaitForAutoStoreTimeoutMs and poll its
        /// pending work every 100 ms.
        /// </summary>
        void IProjectItem.WaitForLoadCompletion()
        {
            int waitStartTime = Environment.TickCount;
            while (Firing())
            {
                Thread.Sleep(1);
            }
            int waitEndTime = Environment.TickCount;
            // Once firing has finished, wait for any outstanding Dante API work to complete.
            if (DanteAPI.ConMonClientExists)
            {
                Thread.Sleep(WaitForAutoStoreTimeoutMs);

                Stopwatch sw = Stopwatch.StartNew();
                // Waiting for Dante work gives up after 30,000 ms and returns normally, so a
                // client that never drains delays completion by about 30 s at most plus the
                // initial sleep.
                while (DanteAPI.ConMonClient.WorkIsAvailable())
                {
                    if (sw.ElapsedMilliseconds > 30_000)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, $"Gave up waiting for async DAPI work to complete after {sw.ElapsedMilliseconds} ms");
                        break;
                    }
                    Thread.Sleep(100);
                }
                sw.Stop();
                if (sw.ElapsedMilliseconds > 0)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Waited {sw.ElapsedMilliseconds} ms for async DAPI work to complete");
                }
            }
            // The reported time covers only the fire wait; the Dante wait is traced separately
            // above.
            s_projectInfoTrace.TraceEvent(TraceEventType.Information, 0, "Wait for load to complete for {0} (Snapshot fire) took {1} ms",
                                            this.Name(), waitEndTime - waitStartTime);
        }

        /// <summary>Waits for any manager activity that must complete before the system is allowed to shut down</summary>
        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        ///<summary>Clears the cue manager</summary>      
        void IProjectItem.Clear()
        {
            // Mirrors Load: displays are inhibited, the clearing flag is set, all changes happen
            // under the cue-list write lock, and the finally block clears the flag and re-allows
            // the display.
            int start = Environment.TickCount;
            s_projectTrace.TraceEvent(TraceEventType.Information, 0, "IProjectItem.Clear: Clear " + this.Name() + " begins");
            InhibitDisplay();

            // The clearing flag is set before the lock is requested and cleared in finally, so it
            // stays true for the whole clear, including the event raised after the lock is
            // released.
            m_cueManagerClearing = true;
            int beforeLock;
            int startClear;
            int endClear;
            int startFilters;
            int endFilters;
            int startCueList;
            int endCueList;
            int startUpdateDisplay;
            int endUpdateDisplay;
            try
            {
                beforeLock = Environment.TickCount;
                using (m_cueListLock.Write("Clear"))
                {
                    startClear = endClear = Environment.TickCount;

                    // Recalling an empty snapshot is how the project-level automation state is
                    // cleared here; it runs before the filters are reset, so the recall sees the
                    // old filter settings.
                    Snapshot sceneMementos = new Snapshot();
                    RecallProjectSnapshot(sceneMementos);
                    endClear = Environment.TickCount;

                    startFilters = Environment.TickCount;
                    m_globalFilter.Reset();
                    // Checked for null here but used without a check in Load.
                    if (m_protectFilter != null)
                    {
                        // from version 5.6 (MementoMinorVersion >= 28
                        m_protectFilter.Reset();
                    }
                    // The crossfade defaults go back to a default CrossfadeFilter, the same value
                    // Load uses when the project has none.
                    m_crossfadeDefaults.ConfigureFromFilter(new CrossfadeFilter());
                    endFilters = Environment.TickCount;

                    // Set before NewCueList and the property resets below, so they run with group
                    // edit mode at AllPendingChanges.
                    m_currentGroupEditMode = GroupEditMode.AllPendingChanges;

                    startCueList = Environment.TickCount;
                    // The new cue list is created before the remaining settings are reset, so
                    // these resets apply to the fresh list.
                    NewCueList(true);
                    endCueList = Environment.TickCount;

                    MergeType = MergeType.Exclusive;
                    GroupEditBypass = false;
                    GroupEditAll = false;
                    GroupEditAllEnable = false;    // since all items disabled below newer need to explicitly set it to false instead of default
                    // Called after GroupEditAllEnable is set to false, so the edit group enables
                    // are reset with the all-groups enable already off.
                    ResetEditGroupEnables();
                    OperationMode = CueManagerMode.Basic;
                    RecallMode = AutomationSceneRecallMode.ColdStart;
                    GoBypass = false;
                    SkipBypass = false;
                    AutoStore = false;
                    BypassTriggerTimes = false;  // since no snapshots to store as yet, this has to be set false - as opposed to the defaults of being true (below)
                    // Three input-action bypass flags and nine output-action bypass flags, all
                    // cleared; Load takes these arrays from the project as stored.
                    BypassInputActions = new[] { false, false, false };
                    m_lastCurrentChangesSnap = null;
                    CrossfadeBypass = false;
                    AutoId = true;
                    BypassOutputActions = new[] { false, false, false, false, false, false, false, false, false };
                    TransitionBypass = false;
                    // LockMode is reset even though Load only restores it from minor version 30
                    // on, so an older project loaded after a Clear starts with no locking.
                    LockMode = CueLockMode.NoLocking;
                    startUpdateDisplay = Environment.TickCount;
                    UpdateAllDisplays();
                    endUpdateDisplay = Environment.TickCount;
                }

                // Must be called after lock released because it performs
                // table preset recall.
                ProjectClearGpioClearTempBodge?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so the timing report below is skipped,
                // while the finally block still clears the flag and re-allows the display.
                s_projectTrace.TraceEvent(TraceEventType.Error, 0, "IProjectItem.Clear: Problem clearing {0}", ex);
                throw;
            }
            finally
            {
                m_cueManagerClearing = false;
                AllowDisplay(false);
            }

            int end = Environment.TickCount;
            if (s_projectTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                Console.WriteLine(String.Format("Clear of {0} took {1}", this.Name(), end - start));
                Console.WriteLine(String.Format("  Getting lock (write) took {0}", startClear - beforeLock));
                Console.WriteLine(String.Format("  Filters took {0}", endFilters - startFilters));
                Console.WriteLine(String.Format("  Cue List took {0}", endCueList - startCueList));
                Console.WriteLine(String.Format("  Project Snapshot took {0}", endClear - startClear));
                Console.WriteLine(String.Format("  Update display took {0}", endUpdateDisplay - startUpdateDisplay));
            }
        }

        /// <summary>Shuts down the sections of the project item that the process can fall back to</summary>
        void IProjectItem.SafeShutdown()
        {
        }

        /// <summary>
        /// Registers for project serialization so that derived classes in other assemblies can be serialized.
        /// This must be done before any serialization occurs.
        /// </summary>
        public static void RegisterSpecialISnapshotMementoType(SubtypeFieldNumber fieldNumber, System.Type specialType)
        {
            // The first assert rejects registrations after AddSpecialTypesToModel has run, when
            // the model would no longer pick them up; the second rejects a second type for a field
            // number already in use. With assertions off, the indexer below would replace the
            // earlier type.
            PriroraAssert.Assert(!s_specialTypesUsed);  // To early to add more; must be done during load
            PriroraAssert.Assert(!s_specialISnapshotMementoTypes.ContainsKey(fieldNumber));   // Trying to map in more than one type to the same field number
            s_specialISnapshotMementoTypes[fieldNumber] = specialType;
        }

        /// <summary>
        /// Marks the registry as used before reading it, so any later call to
        /// RegisterSpecialISnapshotMementoType fails its first assert. Each registered type becomes
        /// a protobuf subtype of ISnapshotMemento, with the enum value as its field number.
        /// </summary>
        public static void AddSpecialTypesToModel(RuntimeTypeModel model)
        {
            s_specialTypesUsed = true;
            foreach (KeyValuePair<SubtypeFieldNumber, System.Type> pair in s_specialISnapshotMementoTypes)
            {
                model[typeof(ISnapshotMemento)].AddSubType((int)(pair.Key), pair.Value);
            }
        }

        /// <summary>
        /// Each call builds a new model rather than sharing one, registers CueManagerMemento as a
        /// ProjectMemento subtype under field number 100, then adds the special memento types,
        /// which also closes further registration.
        /// </summary>
        private RuntimeTypeModel MakeModel()
        {
            RuntimeTypeModel model = RuntimeTypeModel.Create();
            model[typeof(ProjectMemento)].AddSubType(100, typeof(CueManagerMemento));
            AddSpecialTypesToModel(model);
            return model;
        }

        /// <summary>
        /// Only major version 1 uses the XML serializer; every other value, including 0 and
        /// anything above 1, uses protocol buffers.
        /// </summary>
        private MementoSerializationScheme GetMementoSerializationSchemeFromVersion(int majorVersion)
        {
            if (majorVersion == 1)
            {
                return MementoSerializationScheme.UseXmlSerializer;
            }
            else
            {
                return MementoSerializationScheme.UseProtocolBuffers;
            }
        }
    }
}
