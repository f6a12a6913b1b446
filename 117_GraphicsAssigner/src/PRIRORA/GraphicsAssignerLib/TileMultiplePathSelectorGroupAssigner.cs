/*
 * Assigns one function group to every control group in a regular range, picking the group from a
 * target path (regularity and regular) and a function group name. Path listeners, the fader lock
 * listener and query events store their latest path or flag and call UpdateTargetPath, which
 * chooses one source by priority; SetTargetPath stores it under pathLock and calls
 * UpdateAssignment. UpdateAssignment copies path, name and enable state into a snapshot under
 * updateLock and signals a background thread, which builds a FunctionGroupId and assigns it to all
 * control groups, or uses the blank group or no functions. Test mode pins the target path and name
 * to fixed test values until it is turned off. The constructor looks up every control group and
 * throws before starting the thread or attaching any listener.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// TileMultiplePath selector group assigner class
    /// There are two modes for this class: normal and test
    /// 1. Normal mode: When test mode is off
    /// 2. Test mode: When test mode is on
    /// </summary>
    public class TileMultiplePathSelectorGroupAssigner
    {
        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileMultiplePathSelectorGroupAssigner");

        /// <summary>
        /// pathLock keeps targetPath and currentFunctionGroupName consistent with testMode;
        /// updateLock guards the updateInfo snapshot shared with the assign thread.
        /// </summary>
        private readonly object pathLock = new object();
        private readonly object updateLock = new object();
        /// <summary>
        /// Filled once in the constructor with one entry per regular from min to max inclusive.
        /// </summary>
        private readonly List<ControlGroup> controlGroups;
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);

        private string currentFunctionGroupName;
        private RegularityRegularValueEventArgs selectedPath;
        private RegularityRegularValueEventArgs assignedPath;
        private RegularityRegularValueEventArgs targetPath;
        private RegularityRegularValueEventArgs queriedPath;
        /// <summary>
        /// Fixed path used as the target for as long as test mode is on.
        /// </summary>
        private readonly RegularityRegularValueEventArgs testModePath;
        private readonly string testModeFunctionGroupName;
        /// <summary>
        /// Optional; when null, a disabled or pathless state assigns no functions instead of a
        /// blank group.
        /// </summary>
        private readonly FunctionGroupId blankFunctionGroupId;
        private readonly string normalFunctionGroupName;

        private bool testMode;
        private bool faderLocked;
        private bool hasQueriedPath;
        private bool inAssignMode;
        private readonly bool followMasterSelectedPath;
        /// <summary>
        /// Shared snapshot written by UpdateAssignment and read by AssignThread, both under
        /// updateLock.
        /// </summary>
        private UpdateInfo updateInfo;

        private readonly IHasGroupAssignmentEnableState groupAssignmentEnabler;

        private bool showQueryOnFocusFader;
        private bool queryFromMasterTile;

        public TileMultiplePathSelectorGroupAssigner(
            string controlGroupName,
            AssignerRegularity controlGroupRegularity,
            int controlGroupMinRegular,
            int controlGroupMaxRegular,
            string functionGroupName,
            string testModeFunctionGroupName,
            AssignerRegularity testModeFunctionGroupRegularity,
            int testModeFunctionGroupRegular,
            bool followMasterSelectedPath,
            NetworkFunctionId selectedPathFunctionId,
            NetworkFunctionId assignedPathFunctionId,
            NetworkFunctionId inAssignModeFunctionId,
            FunctionGroupId blankFunctionGroupId = null,
            NetworkFunctionId faderLockStateFunctionId = null,
            IHandlesQueryEvents queryEvents = null,
            IHasGroupAssignmentEnableState groupAssignmentEnabler = null)
        {

            this.groupAssignmentEnabler = groupAssignmentEnabler ?? SimpleGroupAssignerEnabler.AlwaysEnabled;

            // Capacity is the inclusive range size, for example min 1 and max 4 gives 4 groups
            // with regulars 1 to 4; max must be at least min minus one, since List rejects a
            // negative capacity.
            controlGroups = new List<ControlGroup>(1 + controlGroupMaxRegular - controlGroupMinRegular);
            for (int index = controlGroupMinRegular; index <= controlGroupMaxRegular; index++)
            {
                // Each control group shares name and regularity and differs only by its regular.
                var controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, index, 0);
                ControlGroup group = Singleton<GroupManager>.Instance.FindControlGroup(controlGroupId);
                if (group == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TileMultiplePathSelectorGroupAssigner: Cannot find control group {0}", controlGroupId);
                    // Any missing group aborts construction, so no thread or listener exists for a
                    // partly built instance.
                    throw new System.ArgumentException("TileMultiplePathSelectorGroupAssigner: Cannot find control group " + controlGroupId);
                }
                controlGroups.Add(group);
            }

            normalFunctionGroupName = functionGroupName;
            this.blankFunctionGroupId = blankFunctionGroupId;
            this.testModeFunctionGroupName = testModeFunctionGroupName;
            testModePath = new RegularityRegularValueEventArgs(testModeFunctionGroupRegularity, testModeFunctionGroupRegular);
            testMode = false;
            faderLocked = false;
            inAssignMode = false;
            this.followMasterSelectedPath = followMasterSelectedPath;
            currentFunctionGroupName = functionGroupName;
            // A null target path gives AssignerRegularity.NotSet in UpdateAssignment, so the
            // blank group is used until a path arrives.
            targetPath = null;
            // Sources start as default paths rather than null, so they can be chosen as targets
            // before their first event.
            selectedPath = new RegularityRegularValueEventArgs();
            assignedPath = new RegularityRegularValueEventArgs();
            queriedPath = new RegularityRegularValueEventArgs();

            var thread = new Thread(AssignThread)
                             {
                                 IsBackground = true,
                                 Name =
                                     string.Format("TileMultiplePathSelectorGroupAssigner {0} Assign Thread",
                                                   controlGroupName)
                             };
            ThreadManager.Add(thread);
            thread.Start();

            this.groupAssignmentEnabler.EnableStateChanged += OnEnableStateChanged;

            // Each network function gets its own listener control, so each DisplayChanged handler
            // sees only its own function.
            var eventAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            eventAssignerControl.DisplayChanged += OnSelectedPathChanged;
            Assigner.TheAssigner.AssignById(eventAssignerControl, selectedPathFunctionId);

            var autoEventAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl.DisplayChanged += OnAssignedPathChanged;
            Assigner.TheAssigner.AssignById(autoEventAssignerControl, assignedPathFunctionId);

            var autoEventAssignerControl1 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            autoEventAssignerControl1.DisplayChanged += OnInAssignModeChanged;
            Assigner.TheAssigner.AssignById(autoEventAssignerControl1, inAssignModeFunctionId);

            // Without a fader lock function, faderLocked stays false and that branch of
            // UpdateTargetPath is never taken.
            if (faderLockStateFunctionId != null)
            {
                var eventAssignerControl1 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
                eventAssignerControl1.DisplayChanged +=OnFaderLockStateChanged;
                Assigner.TheAssigner.AssignById(eventAssignerControl1, faderLockStateFunctionId);
            }

            // Without query events, hasQueriedPath stays false and the queried path is never
            // chosen.
            if (queryEvents != null)
            {
                queryEvents.OnQueryEvent += OnQuery;
                queryEvents.OnUnQueryEvent += OnUnQuery;

                var autoEventAssignerControl2 = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
                autoEventAssignerControl2.DisplayChanged += OnShowQueryOnFocusFaderChanged;
                Assigner.TheAssigner.AssignByName(autoEventAssignerControl2, "ShowQueryOnFocusFader", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            }
        }

        private void OnShowQueryOnFocusFaderChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null)
                return;

            // Any status other than Off counts as on.
            showQueryOnFocusFader = !(args.LedStatus == LedStatus.Off);
            UpdateTargetPath();
        }

        private void OnEnableStateChanged(object sender, EventArgs e)
        {
            UpdateAssignment();
        }

        /// <summary>
        /// Set test mode on/off
        /// </summary>
        /// <param name="inTestMode"></param>
        public void SetTestMode(bool inTestMode)
        {
            // Repeating the current mode does nothing.
            if (testMode == inTestMode)
                return;

            testMode = inTestMode;
            if (testMode)
            {
                lock (pathLock)
                {
                    // Holding pathLock here stops SetTargetPath on another thread from replacing
                    // the test path, because it checks testMode under the same lock.
                    targetPath = testModePath;
                    currentFunctionGroupName = testModeFunctionGroupName;
                }
            }
            else
            {
                lock (pathLock)
                {
                    currentFunctionGroupName = normalFunctionGroupName;
                    // Recomputes the target from the stored sources, so changes received during
                    // test mode take effect now; re-entering pathLock inside SetTargetPath is
                    // allowed since Monitor locks are reentrant.
                    UpdateTargetPath();
                }
            }

            // Called unconditionally, so the name change is published even when SetTargetPath
            // skipped an unchanged path.
            UpdateAssignment();
        }

        /// <summary>
        /// Replaces the caller's field through ref; args of any other type are traced and the field
        /// keeps its previous path.
        /// </summary>
        private void UpdateTargetRegularityRegular(ValueEventArgs args, ref RegularityRegularValueEventArgs target)
        {
            var path = args as RegularityRegularValueEventArgs;
            if (path == null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateTargetRegularityRegular called with invalid args {0}", args.GetType());
                return;
            }
            target = path;
        }

        private void SetTargetPath(RegularityRegularValueEventArgs path)
        {
            // A path that Equals the current target is ignored, so repeated events queue no work.
            if (targetPath != null && targetPath.Equals(path))
                return;

            bool applied;
            lock (pathLock)
            {
                // In test mode the new path is dropped; the source fields are already updated, so
                // leaving test mode picks up the latest path.
                applied = !testMode;
                if (applied)
                {
                    targetPath = path;
                }
            }

            if (applied)
            {
                UpdateAssignment();
            }
        }

        /// <summary>
        /// Priority is assign mode, then fader lock, then an active query (only when shown on the
        /// focus fader and not from the master tile), then the assigned path when not following the
        /// master, else the selected path. For example, a locked fader with an active query still
        /// targets the assigned path.
        /// </summary>
        private void UpdateTargetPath()
        {
            if (inAssignMode)
            {
                SetTargetPath(assignedPath);
                return;
            }
            if (faderLocked)
            {
                SetTargetPath(assignedPath);
                return;
            }
            if (hasQueriedPath && showQueryOnFocusFader && !queryFromMasterTile)
            {
                SetTargetPath(queriedPath);
                return;
            }
            if (!followMasterSelectedPath)
            {
                SetTargetPath(assignedPath);
                return;
            }
            SetTargetPath(selectedPath);
        }

        private void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            UpdateTargetRegularityRegular(e, ref selectedPath);
            UpdateTargetPath();
        }

        private void OnAssignedPathChanged(object sender, ValueEventArgs e)
        {
            UpdateTargetRegularityRegular(e, ref assignedPath);
            UpdateTargetPath();
        }

        private void OnQuery(OnQueryInfo info)
        {
            queriedPath = new RegularityRegularValueEventArgs(info.QueriedPath.Regularity,
                                                               info.QueriedPath.Regular);
            // A query whose regularity and regular are both zero counts as no query.
            hasQueriedPath = queriedPath.Regularity != 0 || queriedPath.Regular != 0;
            queryFromMasterTile = info.IsQueryFromMasterTile;
            UpdateTargetPath();
        }

        private void OnUnQuery()
        {
            // hasQueriedPath is cleared with it, so the null queriedPath is never chosen by
            // UpdateTargetPath.
            queriedPath = null;
            hasQueriedPath = false;
            queryFromMasterTile = false;
            UpdateTargetPath();
        }

        private void OnInAssignModeChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null)
                return;

            inAssignMode = args.LedStatus == LedStatus.On;

            UpdateTargetPath();
        }

        private void OnFaderLockStateChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null)
                return;

            // Any status other than Off counts as locked.
            faderLocked = !(args.LedStatus == LedStatus.Off);

            UpdateTargetPath();
        }

        private void UpdateAssignment()
        {
            lock (updateLock)
            {

                // A null target becomes NotSet with regular 0, which the assign thread treats as
                // having no path.
                updateInfo.regularity = targetPath != null ? targetPath.Regularity : AssignerRegularity.NotSet;
                updateInfo.regular = targetPath != null ? targetPath.Regular : 0;
                updateInfo.functionGroupName = currentFunctionGroupName;
                // Test mode forces Enabled, so a disabled enabler cannot blank the test group.
                updateInfo.enableState = testMode ? GroupAssignerEnableState.Enabled : groupAssignmentEnabler.EnableState;
            }

            // Several Set calls before the thread wakes collapse into one wake that reads only the
            // latest snapshot.
            updateEvent.Set();
        }

        private void AssignThread()
        {
            ThreadManager.Add((string)null);
            var info = new UpdateInfo();
            // WaitOne without a timeout only returns true, so the loop runs for the life of the
            // process.
            while (updateEvent.WaitOne())
            {
                try
                {
                    lock (updateLock)
                    {
                        // Copying under the lock gives a consistent path, name and state; group
                        // lookups and assignments run outside it.
                        info.CopyFrom(updateInfo);
                    }

                    FunctionGroupId id;
                    // A real group is built only when enabled and a path is set; otherwise the
                    // optional blank group is used.
                    if (info.enableState == GroupAssignerEnableState.Enabled &&
                        info.regularity != AssignerRegularity.NotSet)
                    {
                        id = new FunctionGroupId(info.functionGroupName, info.regularity, info.regular, 0);
                    }
                    else
                    {
                        id = blankFunctionGroupId;
                    }

                    // No blank group configured: every control group is cleared.
                    if (id == null)
                    {
                        foreach (ControlGroup group in controlGroups)
                        {
                            Singleton<GroupManager>.Instance.AssignNoFunctions(group);
                        }
                    }
                    else
                    {
                        FunctionGroup function = Singleton<GroupManager>.Instance.FindFunctionGroup(id);
                        if (function != null)
                        {
                            foreach (ControlGroup group in controlGroups)
                            {
                                Singleton<GroupManager>.Instance.Assign(group, function);
                            }
                        }
                        else
                        {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                               "Failed to find FunctionGroup {0}", id);
                        }

                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.Message);
                }
            }
        }


        /// <summary>
        /// Value type, so the thread's copy is independent of later writes to updateInfo.
        /// </summary>
        private struct UpdateInfo
        {
            public AssignerRegularity regularity;
            public int regular;
            public string functionGroupName;
            public GroupAssignerEnableState enableState;

            public void CopyFrom(UpdateInfo other)
            {
                regularity = other.regularity;
                regular = other.regular;
                functionGroupName = other.functionGroupName;
                enableState = other.enableState;
            }
        }
    }
}
