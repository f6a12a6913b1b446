using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;
using AssignerGroups;
using PRIRORA.ConnectivityDiscovery;

namespace GraphicsAssigner
{
    /// <summary>
    /// Represents a group of groups, with one group being visible at
    /// a time. The overall group is a PageSet of possible child groups.
    /// A further group id defines an optional group to show by default
    /// at start-up if no master control value has been defined.
    /// One application of this class is to provide a mechanism to instantiate
    /// grids when its size is computed at run-time. The assigner is activated by
    /// a master control indicating the row and column count, and the child groups
    /// represent a matrix of the possible row and column combinations.
    /// </summary>
    public class ConditionDesigner
    {
        /// <summary>
        /// Construct and assign the grid assigner function. 
        /// </summary>
        /// <param name="setName">Name of the control group that shows the selected group.</param>
        /// <param name="level">Top-level hierarchy number.</param>
        /// <param name="firstSubgroup">Subgroup of the control group.</param>
        /// <param name="layerName">Name of the layer of the function groups to show.</param>
        /// <param name="masterId">Id of the master matrix assigner function.</param>
        /// <param name="defaultId">Group Id of the group to show while the master matrix control is invisible.</param>
        /// <param name="minVisibility">Optional fixed parameter to use instead of the master's value.</param>
        public ConditionDesigner(string setName, AssignerRegularity level, int firstSubgroup,
            string layerName, NetworkFunctionId masterId, FunctionGroupId defaultId = null, int? minVisibility = null)
        {
            // Shown while the master is invisible; when null the page is cleared instead.
            m_defaultId = defaultId;
            // When set, this replaces the master's value as the group parameter, while the
            // master's visibility is still used.
            m_defaultTypeLimit = minVisibility;

            var groupId = new ControlGroupId(setName, level, firstSubgroup, 0);
            m_page = Singleton<GroupSite>.Instance.ExtractProject(groupId);
            if (m_page == null)
            {
                UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                    "Cannot find control group {0}", groupId);
                throw new ArgumentException("RegularityRegularGroupAssigner: Cannot find control group "
                    + groupId);
            }
            m_layerName = layerName;
            // Set up the assign thread
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = $"SelectedPathGroupAssigner {setName} Assign Thread"
            };
            // The thread is started before the master is assigned, so it is waiting when the first
            // callbacks arrive.
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();
            // Register for the master control response.
            m_auto = new AutoEventAssignerControl("Automatic",
                AssignerRegularity.AutomaticToAssignerFunction, 0, 0);
            // PrepareChanged is routed to the virtual UpdateDisk so that subclasses can react to
            // mode changes.
            m_auto.PrepareChanged += UpdateDisk;
            m_auto.DisplayChanged += OnMasterDisplayChanged;
            Assigner.TheAssigner.AssignById(m_auto, masterId, masterId.Location);

            // Forces one pass at start-up so the default group is shown even if the master never
            // reports.
            SignalUpdate();
        }
        /// <summary>
        /// Logging of paged group assigner messages.
        /// </summary>
        private static readonly SeverityTraceSource UISliceAssignerTrace = new SeverityTraceSource("RegularityRegularGroupAssigner", true);
        #region Event handlers

        /// <summary>
        /// Called when the mode property of the master control has changed.
        /// </summary>
        protected virtual void UpdateDisk(object sender,
            PrepareEventArgs e)
        {
            // Default is to do nothing
        }

        /// <summary>
        /// Called when one of the master control's attributes has changed.
        /// </summary>
        protected virtual void ShowXmlFile()
        {
            // Derived overrides must call this base version, or the assign thread is never woken.
            SignalUpdate();
        }

        /// <summary>
        /// Callback used to obtain the values of the masters visiblity and size.
        /// </summary>
        private void OnMasterDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs values = e as RegularityRegularValueEventArgs;
            if (values != null)
            {
                // Unlike TextFileTable there is no first-call flag; the constructor's SignalUpdate
                // already performs the initial pass.
                bool valuesNew = (values.Regularity != m_targetVis ||
                    values.Regular != m_targetValue);
                if (valuesNew)
                {
                    // New values
                    m_targetVis = values.Regularity;
                    // Both fields are set before ShowXmlFile, because overrides read them through
                    // m_targetVis and m_targetValue.
                    m_targetValue = values.Regular;
                    ShowXmlFile();
                }
            }
        }

        /// <summary>
        /// Both fields are copied under the lock so the thread never sees a mixed visibility and
        /// value; repeated Set calls fold into one wake-up.
        /// </summary>
        private void SignalUpdate()
        {
            lock (m_lock)
            {
                m_v.visibility = m_targetVis;
                m_v.value = m_targetValue;
            }
            // Wake-up assign thread.
            m_updateEvent.Set();
        }

        /// <summary>
        /// Thread callback which waits on an event to recompute the grid group assigner id
        /// and assign
        /// the appropriate group to the group assigner.
        /// </summary>
        private void AssignThread()
        {
            // Reduce the scheduling priority of this thread to normal.
            ToolbarEventArgsServerLayout.UncheckMethod();

            ConditionDesigner.Value latest = new ConditionDesigner.Value();
            while (m_updateEvent.WaitOne())
            {
                try
                {
                    // Atomic update of the latest values
                    lock (m_lock) latest.CopyFrom(m_v);
                    FunctionGroupId id;
                    // The group id is built from the master's visibility and value; with the
                    // master invisible, the default id is used instead.
                    if (latest.visibility != AssignerRegularity.Invisible)
                    {
                        int parameter = m_defaultTypeLimit ?? latest.value;
                        id = new FunctionGroupId(m_layerName, latest.visibility,
                            parameter, 0);
                    }
                    else
                    {
                        id = m_defaultId;
                    }
                    PartitionEventArgs idGroup;
                    if (id != null)
                    {
                        idGroup = Singleton<GroupSite>.Instance.AllocatePlugin(id);
                        if (idGroup == null)
                        {
                            UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                                "Failed to find FunctionGroup {0}", id);
                        }
                    }
                    else
                    {
                        idGroup = null;
                    }
                    if (idGroup != null)
                    {
                        Singleton<GroupSite>.Instance.ExtractTreeNode(m_page, idGroup);
                    }
                    else
                    {
                        // Reached when there is no id or the lookup fails, so the page is cleared
                        // rather than keeping an old group.
                        Singleton<GroupSite>.Instance.AttachMenuItem(m_page);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop continues, so later updates are still
                    // applied.
                    UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
        #endregion Event handlers

        /// <summary>
        /// Master switch.
        /// </summary>
        protected readonly AutoEventAssignerControl m_auto;
        /// <summary>
        /// The PmacGroupAssigner providing the PMAC function.
        /// </summary>
        private readonly ServerLayout m_page;
        /// <summary>
        /// The default grid group to show at start-up until the added
        /// groups think otherwise.
        /// </summary>
        private readonly FunctionGroupId m_defaultId;
        /// <summary>
        /// Optional fixed parameter to use instead of the master's value.
        /// </summary>
        private readonly int? m_defaultTypeLimit;
        /// <summary>
        /// Name of the layer of the function groups to show.
        /// </summary>
        private readonly string m_layerName;
        /// <summary>
        /// Object to use for atomic update of the latest mastered control values.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Event to use to wake up the thread which updates the control screens.
        /// </summary>
        private readonly AutoResetEvent m_updateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Structure holding the values of the master control.
        /// </summary>
        private struct Value
        {
            public AssignerRegularity visibility;
            public int value;
            /// <summary>
            /// Copies the values of another instance.
            /// </summary>
            /// <param name="other">Values to copy</param>
            public void CopyFrom(ConditionDesigner.Value other)
            {
                this.visibility = other.visibility;
                this.value = other.value;
            }
        }
        /// <summary>
        /// The value of the master control.
        /// </summary>
        private ConditionDesigner.Value m_v = new ConditionDesigner.Value();
        /// <summary>
        /// The current value of the master control.TargetVis attribute.
        /// </summary>
        protected AssignerRegularity m_targetVis;
        /// <summary>
        /// The current value of the master control.TargetValue attribute.
        /// </summary> 
        protected int m_targetValue = -1;
    } // end of class ConditionDesigner
}
