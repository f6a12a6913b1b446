using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Assigns a FunctionGroup to a range of ControlGroups based on (one of)
    /// a. the currently selected Path reported by an AutoEventAssignerControl
    /// b. the test mode FunctionGroup while in Test mode
    /// </summary>
    public class TileSelectedPathGroupAssigner
    {
        #region Constructors

        /// <summary>
        /// Creates TileSelectedPathGroupAssigner, also creates an AutoEventAssignerControl
        /// </summary>
        /// <param name="controlGroupName"></param>
        /// <param name="controlGroupRegularity"></param>
        /// <param name="controlGroupMinRegular"></param>
        /// <param name="controlGroupMaxRegular"></param>
        /// <param name="functionGroupName"></param>
        /// <param name="testModeFunctionGroupName"></param>
        /// <param name="testModeFunctionGroupRegularity"></param>
        /// <param name="testModeFunctionGroupRegular"></param>
        /// <param name="selectedPathFunctionId"></param>
        /// <param name="blankFunctionGroupId"></param>
        public TileSelectedPathGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity, int controlGroupMinRegular, int controlGroupMaxRegular,
                                             string functionGroupName, string testModeFunctionGroupName, AssignerRegularity testModeFunctionGroupRegularity, int testModeFunctionGroupRegular,
                                             NetworkFunctionId selectedPathFunctionId, FunctionGroupId blankFunctionGroupId = null)
        {
            // The list holds one entry per regular from min to max inclusive, so min 3 and max 6
            // gives capacity 4; a max below min leaves the list empty and the assigner drives no
            // control groups.
            m_controlGroups = new List<ControlGroup>(Math.Max(0, 1 + controlGroupMaxRegular - controlGroupMinRegular));
            for (int regular = controlGroupMinRegular; regular <= controlGroupMaxRegular; regular++)
            {
                ControlGroupId controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, regular, ControlGroupIndex);
                ControlGroup nextControlGroup = GroupManager.Instance.FindControlGroup(controlGroupId);
                // A missing control group aborts construction before the worker thread starts or
                // the path control is assigned, so a half-built assigner never runs.
                if (nextControlGroup == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                    throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " + controlGroupId);
                }
                m_controlGroups.Add(nextControlGroup);
            }

            m_functionGroupName = functionGroupName;
            m_blankFunctionGroupId = blankFunctionGroupId;

            m_testModeFunctionGroupName = testModeFunctionGroupName;
            m_testModeFunctionGroupRegularity = testModeFunctionGroupRegularity;
            m_testModeFunctionGroupRegular = testModeFunctionGroupRegular;

            // Starts out following the selected path rather than the test mode function group.
            m_inTestMode = false;

            // set to normal cached m_curFunctionGroupName so we can avoid m_lock on ProcessControlChange
            m_curFunctionGroupName = m_functionGroupName;

            // The worker is started before the path control is assigned, so any DisplayChanged
            // raised during AssignById finds a thread already waiting on the handoff event.
            Thread workerThread = new Thread(AssignLoop)
            {
                IsBackground = true,
                Name = $"TileSelectedPathGroupAssigner {controlGroupName} Assign Thread",
            };
            ThreadManager.Add(workerThread);
            workerThread.Start();

            // The selected path arrives through this control's DisplayChanged event; until it
            // reports one, the current regularity stays at its default and the worker assigns the
            // blank group.
            m_autoEventAssignerControl = new AutoEventAssignerControl("Automatic",
                AssignerRegularity.PerAutomatic, 0, 0);

            m_autoEventAssignerControl.DisplayChanged += OnDisplayChanged;
            Assigner.TheAssigner.AssignById(m_autoEventAssignerControl, selectedPathFunctionId);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Puts object into Test mode, and assigns all manually controlled ControlGroups
        /// to a FunctionGroup declared in TheUserXML.  There is NO SPILL so when a ControlGroup
        /// isn't assigned (because its Test mode button isn't pressed) it is assigned to the
        /// Blank group.
        /// </summary>
        /// <param name="inTestMode"></param>
        public void SetTestMode(bool inTestMode)
        {
            // Repeating the current mode returns early, so no assignment is queued for an
            // unchanged state.
            if (m_inTestMode == inTestMode)
                return;

            // This flag is written outside m_lock; OnDisplayChanged reads it under m_lock, so a
            // path update either lands before the test mode values below or is skipped.
            m_inTestMode = inTestMode;

            if (m_inTestMode)
            {
                lock (m_lock)
                {
                    // In test mode the path reported by the control is ignored and a fixed
                    // regularity and regular are used instead.
                    m_curRegular = m_testModeFunctionGroupRegular;
                    m_curRegularity = m_testModeFunctionGroupRegularity;
                    m_curFunctionGroupName = m_testModeFunctionGroupName;
                }
            }
            else
            {
                lock (m_lock)
                {
                    // Leaving test mode restores the last path the control reported, which
                    // OnDisplayChanged kept up to date during test mode.
                    m_curRegular = m_autoEventAssignerControl_curRegular;
                    m_curRegularity = m_autoEventAssignerControl_curRegularity;
                    m_curFunctionGroupName = m_functionGroupName;
                }
            }

            // Queues the new state for the worker thread so the caller never waits on GroupManager
            // assignment.
            AssignWorkerThreadTask();
        }

        #endregion

        #region AutoEventAssignerControl handling

        // called by AutoEventAssignerControl.OnDisplayChanged via event DisplayChanged
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regEventArgs = e as RegularityRegularValueEventArgs;
            if (regEventArgs != null)
            {
                // Only a real change of path queues work; repeated reports of the same path are
                // dropped.
                if (regEventArgs.Regularity != m_autoEventAssignerControl_curRegularity ||
                    regEventArgs.Regular != m_autoEventAssignerControl_curRegular)
                {
                    // The control's latest path is remembered even in test mode so that
                    // SetTestMode can restore it on exit.
                    m_autoEventAssignerControl_curRegularity = regEventArgs.Regularity;
                    m_autoEventAssignerControl_curRegular = regEventArgs.Regular;

                    bool applied;
                    lock (m_lock)
                    {
                        applied = !m_inTestMode;
                        if (applied)
                        {
                            m_curRegularity = m_autoEventAssignerControl_curRegularity;
                            m_curRegular = m_autoEventAssignerControl_curRegular;
                        }
                    }

                    if (applied)
                    {
                        AssignWorkerThreadTask();
                    }
                }
            }
        }

        #endregion

        #region Private helpers

        // called when relevant m_lock protected fields change
        private void AssignWorkerThreadTask()
        {
            // handoff AssignNow task to worker thread
            lock (m_handoffLock)
            {
                // The current state is read here without m_lock, so a concurrent writer can leave
                // a mix of old and new fields in the snapshot until the next handoff.
                m_assignTaskData.m_curRegularity = m_curRegularity;
                m_assignTaskData.m_curRegular = m_curRegular;
                m_assignTaskData.m_curFunctionGroupName = m_curFunctionGroupName;
            }
            // AutoResetEvent collapses several Sets into one wake-up, so rapid changes coalesce
            // and the worker only applies the latest snapshot.
            m_handoffAutoResetEvent.Set();
        }

        // the worker thread task at the heart of TileSelectedPathGroupAssigner
        private void AssignLoop()
        {
            ThreadManager.Add();

            // The worker works on a private copy so that m_handoffLock is never held during
            // GroupManager calls.
            AssignTaskData localCopy = new AssignTaskData();

            // WaitOne without a timeout blocks forever, so the loop never exits; it ends only when
            // the background thread dies with the process.
            while (m_handoffAutoResetEvent.WaitOne())
            {
                try
                {
                    // keep m_handoffLock duration to an absolute minimum as never know how long
                    // AssignNoFunctions and Assign take
                    lock (m_handoffLock)
                    {
                        localCopy.CopyFrom(m_assignTaskData);
                    }

                    FunctionGroupId functionGroupId;
                    // A null regularity means no path is selected, which maps to the blank
                    // function group, or to no functions when no blank group was given.
                    if (localCopy.m_curRegularity != AssignerRegularity.NotSet)
                    {
                        functionGroupId = new FunctionGroupId(localCopy.m_curFunctionGroupName, localCopy.m_curRegularity,
                                                              localCopy.m_curRegular, FunctionGroupIndex);
                    }
                    else
                    {
                        functionGroupId = m_blankFunctionGroupId;
                    }

                    if (functionGroupId == null)
                    {
                        // using old cached m_controlGroups
                        foreach (ControlGroup controlGroup in m_controlGroups)
                            GroupManager.Instance.AssignNoFunctions(controlGroup);

                        // The control groups have been cleared, so the lookup and assignment below
                        // are skipped for this wake-up.
                        continue;
                    }

                    FunctionGroup functionGroup = GroupManager.Instance.FindFunctionGroup(functionGroupId);
                    // When the function group is not found, the control groups keep their previous
                    // assignment and only an error is traced.
                    if (functionGroup != null)
                    {
                        // using old cached m_controlGroups
                        foreach (ControlGroup controlGroup in m_controlGroups)
                            GroupManager.Instance.Assign(controlGroup, functionGroup);
                    }
                    else
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
                }
                catch (Exception ex)
                {
                    // Exceptions are traced and swallowed so that one failed assignment does not
                    // kill the worker thread.
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        #endregion

        #region Private fields and structs

        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileSelectedPathGroupAssigner");

        /// <summary>
        /// Control and function groups are always looked up at index 0.
        /// </summary>
        private const int ControlGroupIndex = 0;
        private const int FunctionGroupIndex = 0;

        private readonly List<ControlGroup> m_controlGroups;

        private readonly string m_functionGroupName; // as set in constructor
        private readonly FunctionGroupId m_blankFunctionGroupId;

        private readonly string m_testModeFunctionGroupName; // as set in constructor
        private readonly AssignerRegularity m_testModeFunctionGroupRegularity;
        private readonly int m_testModeFunctionGroupRegular;

        private AssignerRegularity m_curRegularity;
        private int m_curRegular;
        private string m_curFunctionGroupName;

        /// <summary>
        /// m_curFunctionGroupName is also written under this lock, in SetTestMode.
        /// </summary>
        private readonly object m_lock = new object(); // protects m_curRegularity, m_curRegular

        private AssignerRegularity m_autoEventAssignerControl_curRegularity = AssignerRegularity.NotSet;
        /// <summary>
        /// Starts as a null regularity with regular -1, so the first real path report always
        /// differs and triggers an assignment.
        /// </summary>
        private int m_autoEventAssignerControl_curRegular = -1;
        private readonly AutoEventAssignerControl m_autoEventAssignerControl;

        private bool m_inTestMode;

        // worker thread task
        private readonly AutoResetEvent m_handoffAutoResetEvent = new AutoResetEvent(false);
        private readonly object m_handoffLock = new object();      // protects m_assignTaskData
        private AssignTaskData m_assignTaskData;
        /// <summary>
        /// A struct, so CopyFrom copies the field values and the worker's copy cannot change under
        /// it after the lock is released.
        /// </summary>
        private struct AssignTaskData
        {
            public AssignerRegularity m_curRegularity;
            public int m_curRegular;
            public string m_curFunctionGroupName;

            public void CopyFrom(AssignTaskData other)
            {
                m_curRegularity = other.m_curRegularity;
                m_curRegular = other.m_curRegular;
                m_curFunctionGroupName = other.m_curFunctionGroupName;
            }
        }

        #endregion
    }
}
