using System;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Assigns one fixed FunctionGroup to one ControlGroup: the test mode FunctionGroup while in
    /// test mode, otherwise the normal FunctionGroup while assignment is enabled, or no functions
    /// while it is disabled.
    /// </summary>
    public class TileStaticGroupAssigner
    {
        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileStaticGroupAssigner");

        private readonly ControlGroup controlGroup;
        private readonly FunctionGroupId functionGroup;
        private readonly FunctionGroupId testFunctionGroup;
        private readonly IHasGroupAssignmentEnableState groupAssignmentEnabler;

        private readonly object updateLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);

        private bool testMode;
        private UpdateInfo updateInfo;

        public TileStaticGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity, int controlGroupRegular, int controlGroupIndex,
                                       string outputGroupName, AssignerRegularity outputGroupNameRegularity, int outputGroupRegular, int outputGroupIndex,
                                       string testGroupName, AssignerRegularity testGroupNameRegularity, int testGroupRegular, int testGroupIndex,
                                       IHasGroupAssignmentEnableState groupAssignmentEnabler = null)
        {
            // With no enabler supplied, assignment is treated as always enabled.
            this.groupAssignmentEnabler = groupAssignmentEnabler ?? SimpleGroupAssignerEnabler.AlwaysEnabled;

            ControlGroupId controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, controlGroupRegular, controlGroupIndex);
            controlGroup = GroupManager.Instance.FindControlGroup(controlGroupId);
            if (controlGroup == null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("TileStaticGroupAssigner: Cannot find control group " + controlGroupId);
            }
            functionGroup = new FunctionGroupId(outputGroupName, outputGroupNameRegularity, outputGroupRegular, outputGroupIndex);
            testFunctionGroup = new FunctionGroupId(testGroupName, testGroupNameRegularity, testGroupRegular, testGroupIndex);

            var thread = new Thread(AssignThread)
                             {
                                 IsBackground = true,
                                 Name = string.Format("TileStaticGroupAssigner {0} Assign Thread", controlGroupName)
                             };
            ThreadManager.Add(thread);
            thread.Start();

            this.groupAssignmentEnabler.EnableStateChanged += OnEnableStateChanged;

            // The first assignment, out of test mode.
            UpdateAssignment();
        }

        private void OnEnableStateChanged(object sender, EventArgs e)
        {
            UpdateAssignment();
        }

        /// <summary>
        /// Repeated calls with the same value do nothing and trigger no reassignment.
        /// </summary>
        public void SetTestMode(bool inTestMode)
        {
            if (testMode != inTestMode)
            {
                testMode = inTestMode;
                UpdateAssignment();
            }
        }

        private void UpdateAssignment()
        {
            lock (updateLock)
            {
                updateInfo.testMode = testMode;
                // Test mode ignores the enabler so the test group is shown even when assignment is
                // disabled.
                updateInfo.enableState = testMode
                                             ? GroupAssignerEnableState.Enabled
                                             : groupAssignmentEnabler.EnableState;
            }
            updateEvent.Set();
        }

        private void AssignThread()
        {
            ThreadManager.Add((string)null);
            var info = new UpdateInfo();

            while (updateEvent.WaitOne())
            {
                try
                {
                    lock (updateLock)
                    {
                        info.CopyFrom(updateInfo);
                    }

                    if (info.enableState == GroupAssignerEnableState.Enabled)
                    {
                        FunctionGroupId groupId = info.testMode ? testFunctionGroup : functionGroup;
                        FunctionGroup group = GroupManager.Instance.FindFunctionGroup(groupId);
                        if (group != null)
                        {
                            GroupManager.Instance.Assign(controlGroup, group);
                        }
                        else
                        {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", groupId);
                        }
                    }
                    else
                    {
                        GroupManager.Instance.AssignNoFunctions(controlGroup);
                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.Message);
                }
            }
        }

        private struct UpdateInfo
        {
            public bool testMode;
            public GroupAssignerEnableState enableState;

            public void CopyFrom(UpdateInfo other)
            {
                testMode = other.testMode;
                enableState = other.enableState;
            }
        }
    }
}
