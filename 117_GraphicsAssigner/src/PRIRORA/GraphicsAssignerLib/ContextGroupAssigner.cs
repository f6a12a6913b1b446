using System;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// An object which performs the logic for assigning a
    /// set of functions to some number of physical control panels.
    /// 
    /// Automatically assigns functions based on data attached to functions
    /// and state of selection within the console
    /// </summary>
    public class ContextGroupAssigner
    {
        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ContextGroupAssigner");

        /// <summary>
        /// Snapshot of the next function group to assign, passed from the event handlers to the
        /// assign thread under m_lock.
        /// </summary>
        private struct AssignmentTarget
        {
            public string m_groupName;
            public AssignerRegularity m_regularity;
            public int m_regular;
            public int m_index;

            public void CopyFrom(AssignmentTarget other)
            {
                this.m_groupName = other.m_groupName;
                this.m_regularity = other.m_regularity;
                this.m_regular = other.m_regular;
                this.m_index = other.m_index;
            }
        }

        /// <summary>
        /// The maximum number of matrices
        /// </summary>
        private static readonly int MAX_MATRICES =
            Options.Options.HasMatrices
                ? AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix) -
                  AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix) + 1
                : 0;

        private readonly PRIRORA.AssignerGroups.ControlGroup m_pControlGroup;

        /// <summary>
        /// The group name for selected path functions
        /// </summary>
        private readonly string m_SelectedPathFnGroupName;

        /// <summary>
        /// The group name for matrix functions
        /// </summary>
        private readonly string m_MatrixFnGroupName;

        /// <summary>
        /// The regularity of the fixed functiongroup, or zero if dynamic
        /// </summary>
        private readonly AssignerRegularity m_FixedFnGroupRegularity;

        /// <summary>
        /// The regular of the fixed functiongroup, or zero if dynamic
        /// </summary>
        private readonly int m_FixedFnGroupRegular;

        /// <summary>
        /// The index of the fixed functiongroup, or zero if dynamic
        /// </summary>
        private readonly int m_FixedFnGroupIndex;

        private readonly object m_lock = new object();

        /// <summary>
        /// Should we be attached to the selected path
        /// </summary>
        private bool m_Connected;

        /// <summary>
        /// Currently active path
        /// </summary>
        private AssignerRegularity selectedPathRegularity;
        private int selectedPathRegular;

        /// <summary>
        /// Current matrix
        /// </summary>
        private int selectedMatrixNum;

        /// <summary>
        /// Current matrix path
        /// </summary>
        private readonly AssignerRegularity[] m_MatrixCrosspointRegularities = new AssignerRegularity[MAX_MATRICES];
        /// <summary>
        /// These arrays are indexed by matrix number minus one and hold the last crosspoint
        /// reported for each matrix.
        /// </summary>
        private readonly int[] m_MatrixCrosspointRegulars = new int[MAX_MATRICES];
        private readonly int[] m_MatrixCrosspointIndices = new int[MAX_MATRICES];

        private readonly AutoResetEvent m_pAssignSignal = new AutoResetEvent(false);
        private AssignmentTarget m_dNext;

        /// <summary>
        /// Deprecated constructor, which only reports an error
        /// </summary>
        /// <param name="controlGroupKey">The control group to use</param>
        /// <param name="selectedPathFnGroupName">The function group to use for the selected path</param>
        /// <param name="matrixFnGroupName">The function group to use for matrix functions</param>
        public ContextGroupAssigner(string controlGroupKey, string selectedPathFnGroupName, string matrixFnGroupName, 
            AssignerRegularity fixedFnGroupRegularity = AssignerRegularity.NotSet,
            int fixedFnGroupRegular = 0,
            int fixedFnGroupIndex = 0)
        {
            // This constructor leaves the control group unset and starts no thread, so the object
            // never assigns anything.
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Deprecated ContextGroupAssigner constructor used for control group: " + controlGroupKey);
        }

        public ContextGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity, int controlGroupRegular, int controlGroupIndex, string selectedPathFnGroupName, string matrixFnGroupName, 
            AssignerRegularity fixedFnGroupRegularity = AssignerRegularity.NotSet,
            int fixedFnGroupRegular = 0,
            int fixedFnGroupIndex = 0)
        {
            var controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, controlGroupRegular, controlGroupIndex);
            m_pControlGroup = Singleton<GroupManager>.Instance.FindControlGroup(controlGroupId);
            if (m_pControlGroup == null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ContextGroupAssigner: Cannot find control group {0}", controlGroupId);
                // Failing here stops construction before the thread or any listener is created.
                throw new System.ArgumentException("ContextGroupAssigner: Cannot find control group " + controlGroupId);
            }

            m_SelectedPathFnGroupName = selectedPathFnGroupName;
            m_MatrixFnGroupName = matrixFnGroupName;
            
            // The thread only blocks on m_pAssignSignal, so starting it before the remaining
            // fields are set is harmless; nothing signals it until Assign runs.
            Thread thread = new Thread(this.AssignThreadProc);
            thread.IsBackground = true;
            thread.Name = string.Format("ContextGroupAssigner {0} Assign Thread", controlGroupName);
            ThreadManager.Add(thread);
            thread.Start();

            // These must be set before the listeners below are assigned, because a listener can
            // call Assign straight away and Assign reads them.
            m_FixedFnGroupRegularity = fixedFnGroupRegularity;
            m_FixedFnGroupRegular = fixedFnGroupRegular;
            m_FixedFnGroupIndex = fixedFnGroupIndex;

            EventAssignerControl control;
            // With a fixed function group there is no need to follow the selected path or matrix
            // crosspoints.
            if (m_FixedFnGroupRegularity == AssignerRegularity.NotSet)
            {
                // Get notified about control assignments
                control = new AutoEventAssignerControl(controlGroupName + ".SelectedPathListener", AssignerRegularity.PerConsole, 0, 0);
                control.DisplayChanged += new EventHandler<ValueEventArgs>(this.ControlOnDisplayChanged);
                Assigner.TheAssigner.AssignByName(control, "MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0);

                if (Options.Options.HasMatrices)
                {
                    // Get notified about control assignments
                    control = new AutoEventAssignerControl(controlGroupName + ".MatrixBankToScreenListener", AssignerRegularity.PerConsole, 0, 0);
                    control.DisplayChanged += new EventHandler<ValueEventArgs>(this.MatrixBankOnDisplayChanged);
                    Assigner.TheAssigner.AssignByName(control, "MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0);

                    // One listener per matrix, so each matrix keeps its own crosspoint even while
                    // another matrix is selected.
                    for (int matrixNum = AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix); matrixNum <= AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix); matrixNum++)
                    {
                        control = new EventAssignerControl(controlGroupName + ".SelectedMatrixCrosspointListener", AssignerRegularity.PerMatrix, matrixNum, 0);
                        control.DisplayChanged += new EventHandler<ValueEventArgs>(this.MatrixCrosspointOnDisplayChanged);
                        Assigner.TheAssigner.AssignByName(control, "MatrixSelectedCrosspoint", AssignerRegularity.PerMatrix, matrixNum, 0);
                    }
                }
            }            

            // Visibility is watched even with a fixed group, since it still decides between the
            // matrix and selected path group names.
            if (Options.Options.HasMatrices)
            {
                // Get notified about control assignments
                control = new AutoEventAssignerControl(controlGroupName + ".MatrixVisibleListener", AssignerRegularity.PerConsole, 0, 0);
                control.DisplayChanged += new EventHandler<ValueEventArgs>(this.AssociatedWithMatricesOnDisplayChanged);
                Assigner.TheAssigner.AssignByName(control, "Matrix.Visible", AssignerRegularity.PerConsole, 0, 0);
            }

            // Assign now in case we were created after the values got set.
            this.Assign();
        }

        private void ControlOnDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs value = e as RegularityRegularValueEventArgs;
            if (value == null)
            {
                // We can't be watching the control and asking for something we are not interested in.
                return;
            }

            this.selectedPathRegularity = value.Regularity;
            this.selectedPathRegular = value.Regular;

            // Selected path changes only take effect while not following matrices; the stored
            // value is used once visibility turns off.
            if (!m_Connected)
            {
                Assign();
            }
        }

        private void MatrixBankOnDisplayChanged(object sender, ValueEventArgs e)
        {
            MatrixBankValueEventArgs value = e as MatrixBankValueEventArgs;
            if (value == null)
            {
                // We can't be watching the control and asking for something we are not interested in.
                return;
            }

            // Repeating the current matrix does nothing, and an out-of-range number is logged and
            // leaves the selection unchanged.
            if (selectedMatrixNum == value.MatrixNum)
            {
                // Nothing's changed
                return;
            }

            if (value.MatrixNum < 1 || value.MatrixNum > MAX_MATRICES)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Received matrix num {0}", value.MatrixNum);
                return;
            }

            selectedMatrixNum = value.MatrixNum;

            // A matrix change only reassigns while following matrices.
            if (m_Connected)
            {
                Assign();
            }
        }

        private void MatrixCrosspointOnDisplayChanged(object sender, ValueEventArgs e)
        {
            MatrixCrosspointValueEventArgs value = e as MatrixCrosspointValueEventArgs;
            if (value == null)
            {
                // We can't be watching the control and asking for something we are not interested in.
                return;
            }
            
            int matrixNum = value.MatrixNum;

            if (matrixNum < 1 || matrixNum > MAX_MATRICES)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }

            // Matrix numbers are base 1, index is base 0
            int index = matrixNum - 1;
            m_MatrixCrosspointRegularities[index] = value.OutputRegularity;
            m_MatrixCrosspointRegulars[index] = value.OutputRegular;
            m_MatrixCrosspointIndices[index] = value.InputNum;

            // Only the selected matrix triggers a reassign; other matrices are recorded for when
            // they are selected.
            if (selectedMatrixNum == matrixNum && m_Connected)
            {
                Assign();
            }
        }

        private void AssociatedWithMatricesOnDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs value = e as LedValueEventArgs;
            if (value == null)
            {
                // We can't be watching the control and asking for something we are not interested in.
                return;
            }

            bool connected = value.LedStatus == LedStatus.On;

            // Assign only on a visibility change, which switches between the matrix and selected
            // path groups.
            if (m_Connected != connected)
            {
                m_Connected = connected;
                Assign();
            }
        }

        /// <summary>
        /// A function to assign using the currently selected function group for selection/mimic functions
        /// </summary>
        private void Assign()
        {
            // m_dNext is shared with the assign thread, so it is written only under m_lock.
            lock (m_lock)
            {
                if (m_Connected)
                {
                    m_dNext.m_groupName = m_MatrixFnGroupName;
                    if (this.m_FixedFnGroupRegularity == AssignerRegularity.NotSet)
                    {
                        if (selectedMatrixNum < 1 || selectedMatrixNum > MAX_MATRICES)
                        {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Tried to assign using matrix {0}", selectedMatrixNum);
                            // Returning here skips the signal, so the panels keep their previous
                            // assignment.
                            return;
                        }

                        // Matrix numbers are base 1, index is base 0
                        int index = selectedMatrixNum - 1;
                        this.m_dNext.m_regularity = m_MatrixCrosspointRegularities[index];
                        this.m_dNext.m_regular = m_MatrixCrosspointRegulars[index];
                        this.m_dNext.m_index = m_MatrixCrosspointIndices[index];
                    }
                    else
                    {
                        this.m_dNext.m_regularity = m_FixedFnGroupRegularity;
                        this.m_dNext.m_regular = m_FixedFnGroupRegular;
                        this.m_dNext.m_index = m_FixedFnGroupIndex;
                    }
                }
                else
                {
                    m_dNext.m_groupName = m_SelectedPathFnGroupName;

                    if (this.m_FixedFnGroupRegularity == AssignerRegularity.NotSet)
                    {
                        this.m_dNext.m_regularity = selectedPathRegularity;
                        this.m_dNext.m_regular = selectedPathRegular;
                        // Selected path groups are always looked up with index zero.
                        this.m_dNext.m_index = 0;
                    }
                    else
                    {
                        this.m_dNext.m_regularity = m_FixedFnGroupRegularity;
                        this.m_dNext.m_regular = m_FixedFnGroupRegular;
                        this.m_dNext.m_index = m_FixedFnGroupIndex;
                    }

                }
            }

            // Let the Assign thread do stuff.
            m_pAssignSignal.Set();
        }

        /// <summary>
        /// A function to assign
        /// </summary>
        private void AssignThreadProc()
        {
            ThreadManager.Add((string)null);

            AssignmentTarget target = new AssignmentTarget();
            while(m_pAssignSignal.WaitOne())
            {
                try
                {
                    lock (m_lock)
                    {
                        // Copy under the lock, then do the slower group lookup outside it so event
                        // handlers are not held up.
                        target.CopyFrom(m_dNext);
                    }

                    // A None regularity, for example before any path is selected, clears the
                    // panels rather than looking up a group.
                    if (target.m_regularity != AssignerRegularity.NotSet)
                    {
                        // Get the control assigned to this function
                        FunctionGroupId functionGroupId = new FunctionGroupId(target.m_groupName, target.m_regularity,
                                                                            target.m_regular, target.m_index);
                        FunctionGroup fg = Singleton<GroupManager>.Instance.FindFunctionGroup(functionGroupId);

                        if (fg != null)
                        {
                            Singleton<GroupManager>.Instance.Assign(m_pControlGroup, fg);
                        }
                        else
                        {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
                        }
                    }
                    else
                    {
                        Singleton<GroupManager>.Instance.AssignNoFunctions(m_pControlGroup);
                    }
                }
                catch (System.Exception e)
                {
                    // Failures are logged and the loop keeps running, so one bad assignment does
                    // not stop later ones.
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.Message);
                }
            }
        }
    }
}
