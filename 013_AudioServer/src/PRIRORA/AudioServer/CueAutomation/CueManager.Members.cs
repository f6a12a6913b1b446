using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// The cue manager's members its pieces call and no piece holds, written from their callers. The
    /// numbers are those of the other version's copy of this class (068's CueManager.cs): the project
    /// item's minor version, the cue list's limit with its warning, and the wait for a fire to end.
    /// </summary>
    public partial class CueManager
    {
        public const int CurrentIProjectItemMinorVersion = 36;

        private const int caption = 500;

        private const string reasonCache = "The Cue List is full. You must delete some Cues before you can create new ones.";

        private const int previousQuery = 1000;

        /// <summary>
        /// The current (last fired) cue.
        /// </summary>
        public Cue CurrentCue
        {
            get
            {
                using (childFilter.Read(nameof(CurrentCue)))
                {
                    return nextPropStore[Uncheck];
                }
            }
        }

        public int CurrentCueId
        {
            get
            {
                using (childFilter.Read(nameof(CurrentCueId)))
                {
                    return nextPropStore[Uncheck].UniqueId;
                }
            }
        }

        /// <summary>
        /// The selected cue (the navigator's selection, which the cue list edits act on).
        /// </summary>
        private Cue EnableToolbox
        {
            get
            {
                using (childFilter.Read("SelectedCue"))
                {
                    return nextPropStore[CleanServer];
                }
            }
        }

        /// <summary>
        /// Wakes the change thread (the console's "CHECK": "Trigger the check for changes thread"),
        /// which then checks the current cue for pending changes.
        /// </summary>
        private void ViewSymbol()
        {
            changesToCheck.Set();
        }

        private readonly System.Threading.AutoResetEvent changesToCheck = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// The pending changes to the current cue that are not stored to it, or null when there are none.
        /// </summary>
        private Snapshots.Snapshot EnableContext()
        {
            return sessionID;
        }

        /// <summary>
        /// Waits, at most the fire's wait, for a running auto store to end; the change thread runs at
        /// the highest priority meanwhile. A timeout is only traced.
        /// </summary>
        private void ReduceAction()
        {
            System.Threading.ThreadPriority? originalPriority = null;
            try
            {
                if (containerAvailable == null)
                    return;

                originalPriority = containerAvailable.Priority;
                containerAvailable.Priority = System.Threading.ThreadPriority.Highest;
                var startTime = System.Environment.TickCount;
                while (_autoIncrement)
                {
                    if (System.Environment.TickCount - startTime > previousQuery)
                    {
                        _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForAutoStore: Timed out waiting for Auto Store to complete.");
                        return;
                    }
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                if (originalPriority != null)
                    containerAvailable.Priority = originalPriority.Value;
            }
        }

        /// <summary>
        /// The change thread: woken by ViewSymbol, it checks the current cue for pending changes
        /// unless a fire, a project load or clear, a cancelled fire or the exit from preview is under
        /// way (then it wakes itself for a later pass), and sleeps the fire's wait after each pass.
        /// </summary>
        private void CleanPackage()
        {
            try
            {
                while (!LifetimeManagement.ApplicationIsShuttingDown)
                {
                    changesToCheck.WaitOne();
                    if (!ClearDialog() && !dataPosition && !reasonHandle && !generatorInstance)
                    {
                        CheckPendingChanges();
                    }
                    else
                    {
                        changesToCheck.Set();
                    }

                    System.Threading.Thread.Sleep(previousQuery);
                }
            }
            catch (System.Exception ex)
            {
                _trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AutomationCheckForChangesThread exits with error: {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// With auto store on and the current cue editable, pending changes are stored to the cue
        /// (SearchView); otherwise they are kept as the changes snapshot, and in the press mode of group
        /// edit the changes made since the press are told apart.
        /// </summary>
        private void CheckPendingChanges()
        {
            _trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Checking for changes");

            if (DisconnectSymbol && CloneDockingPane(CurrentCue))
            {
                if (!ClearDialog() && !reasonHandle)
                {
                    sessionID = null;
                    if (Singleton<global::AudioServer.MenuItemType>.Instance.RebuildVector(childAddress))
                    {
                        _autoIncrement = true;
                        if (!ClearDialog() && !reasonHandle)
                        {
                            SearchView();
                        }
                        _autoIncrement = false;
                    }
                }
            }
            else
            {
                if (AllocateForm || Singleton<global::AudioServer.MenuItemType>.Instance.RebuildVector(childAddress))
                {
                    var changes = new Snapshots.Snapshot();
                    Singleton<global::AudioServer.MenuItemType>.Instance.CopyMethod(changes, childAddress);
                    sessionID = changes.NumMementos > 0 ? changes : null;
                }
                else
                {
                    sessionID = null;
                }

                if (UncheckBuilder() && _groupEditMode == GroupEditMode.PendingChangesFromPress && sessionID != null)
                {
                    if (_pendingChangesFromPress != null)
                    {
                        var changesFromPress = (Snapshots.Snapshot)sessionID.Clone();
                        changesFromPress.Subtract(_pendingChangesFromPress, null);
                        _currentCueEnables = changesFromPress.NumMementos > 0;
                    }
                }
                else
                {
                    _currentCueEnables = false;
                }
            }

            AllocateForm = sessionID != null && sessionID.NumMementos > 0;
            BatchBuildPartition(ItemsToUpdate.CurrentCueHasChanges);
        }

        /// <summary>
        /// A removed cue's last step, run on a pool thread: its child project item leaves the cue list item.
        /// </summary>
        private class PluginEventArgs
        {
            public CueManager manager;
            public Cue cue;

            public void CheckComponent()
            {
                try
                {
                    manager._cueDataChanged.SearchDeployment(cue.UniqueId);
                }
                catch (System.Exception exception)
                {
                    manager._trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RetireOldCue: {0}", exception);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        /// <summary>
        /// Moves the selection to the next cue that is not skipped (the navigator's Down), on a
        /// thread of its own when asked, waiting for it when asked.
        /// </summary>
        private void RegisterAspect(bool force_in_background, bool wait_further)
        {
            StepSelection(() => SelectNextCue(), force_in_background, wait_further);
        }

        /// <summary>
        /// Moves the selection to the previous cue that is not skipped (the navigator's Up), as
        /// RegisterAspect does.
        /// </summary>
        private void JoinDatabase(bool force_in_background, bool wait_further)
        {
            StepSelection(() => SelectPreviousCue(), force_in_background, wait_further);
        }

        private static void StepSelection(System.Action step, bool force_in_background, bool wait_further)
        {
            if (!force_in_background)
            {
                step();
                return;
            }
            var task = System.Threading.Tasks.Task.Run(step);
            if (wait_further)
            {
                task.Wait();
            }
        }

        /// <summary>
        /// A cue is locked when it may not be edited (the pieces' CloneDockingPane tells when it may).
        /// </summary>
        private bool UpdateEvent(Cue cue)
        {
            return !CloneDockingPane(cue);
        }

        /// <summary>
        /// The cues of one edit group: a cue is in it when its group id is the group's.
        /// </summary>
        private class ViewFactory
        {
            public PRIRORA.NetworkTypes.CueGroupId addEditSettings;

            public bool CheckComponent(Cue cue)
            {
                return cue.GroupId.Equals(addEditSettings);
            }
        }
    }
}
