using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.UIConfig;
using AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// An object that can switch between grid views based upon two switch
    /// masters 
    /// </summary>
    public class SelectionInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="setName">Name of the control group that shows the selected group.</param>
        /// <param name="level">"Level" attribute value of the control group.</param>
        /// <param name="firstSubgroup">"Group" attribute value of the control group.</param>
        /// <param name="lastSubgroup">Last "Group" attribute value of the control group.</param>
        /// <param name="functionId">Id of the master mode assigner function.</param>
        /// <param name="typeNameToModeControlMap">dictionary mapping the type
        /// name ("Name" attribute value in switch control assigner functions)
        /// to the mode control name to be applied in the given view.</param>
        /// <param name="modeControlGroupName">Name of the function group to show
        /// in test mode.</param>
        /// <param name="minVisibility">Visibility of the function group to show
        /// in test mode.</param>
        /// <param name="ign_grp">Group of the function group to show in test mode.</param>
        public SelectionInfo(string setName, AssignerRegularity level, int firstSubgroup, int lastSubgroup,
            NetworkFunctionId functionId, Dictionary<string, string> typeNameToModeControlMap,
            string modeControlGroupName, AssignerRegularity minVisibility, int ign_grp)
        {
            m_initialTypeName = modeControlGroupName;
            m_minVisibility = minVisibility;
            m_initialGroup = ign_grp;
            var layerGroupId = new ControlGroupId(setName, level,
                firstSubgroup, lastSubgroup);
            // The subgroup range goes into a single control group id, so one page serves the whole
            // range.
            m_page = Singleton<GroupSite>.Instance.ExtractProject(layerGroupId);
            if (m_page == null)
            {
                UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                    "Cannot find control group {0}", layerGroupId);
                throw new ArgumentException("TileSwitchedSelectedPathGroupAssigner: Cannot find control group "
                    + layerGroupId);
            }
            // Set up the assign thread
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = $"TileSwitchedSelectedPathGroupAssigner {setName} Assign Thread"
            };
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();
            // Register for the master control response.
            m_mode = new EventAssignerControl("SwitchGroupAssigner" + functionId.Name,
                AssignerRegularity.ManualHandling, 0, 0);
            m_mode.DisplayChanged += OnModeDisplayChanged;
            // Only the master's mode is watched, and its visibility and value pick the group.
            Assigner.TheAssigner.AssignById(m_mode.Id, AssignerControlLocation.IncomingControlMode, functionId,
                functionId.Location);
            // Register for the switch control responses. 
            foreach (KeyValuePair<string, string> entry in typeNameToModeControlMap)
            {
                string typeName = entry.Key;
                string modeControlName = entry.Value;
                // Each switch control is named after its type with a "Control" suffix; the map key
                // is the switch function's own name.
                string controlName = typeName + "Control";
                var control = new EventAssignerControl(controlName,
                    AssignerRegularity.ManualHandling, 0, 0);
                // Keyed by the control object so that OnSwitchDisplayChanged can map the sender
                // back to its mode control name. A duplicate key would throw here, but dictionary
                // keys are unique.
                m_groups.Add(control, modeControlName);
                control.DisplayChanged += OnSwitchDisplayChanged;
                Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.IncomingControlMode,
                    new FunctionId(typeName, AssignerRegularity.OnlyManualControl, 0, 0), AssignerFunctionLocation.IncomingControlMode);
            }
        }
        /// <summary>
        /// Logging of paged group assigner messages.
        /// </summary>
        private static readonly SeverityTraceSource UISliceAssignerTrace = new SeverityTraceSource("TileSwitchedSelectedPathGroupAssigner", true);

        public bool InTestMode { get; set; }

        /// <summary>
        /// Inform this switch control assigner of whether it should be showing
        /// the test mode group.
        /// </summary>
        /// <param name="show">True if the test mode group should be shown.</param>
        public void AttachNode(bool show)
        {
            // Repeat calls with the same value are ignored so they do not wake the thread.
            if (InTestMode == show)
                return;

            InTestMode = show;
            UpdateView();
        }

        /// <summary>
        /// Obtain the latest master mode control information.
        /// </summary>
        private void OnModeDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs values = e as RegularityRegularValueEventArgs;
            if (values != null)
            {
                bool newValues = (values.Regularity != m_masterVis ||
                    values.Regular != m_masterValue);
                if (newValues)
                {
                    // Visibility and value are set together under one lock so that UpdateView
                    // copies a matching pair.
                    lock (m_masterLock)
                    {
                        m_masterVis = values.Regularity;
                        m_masterValue = values.Regular;
                    }
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Called when one of the switches is thrown.
        /// </summary>
        private void OnSwitchDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs values = e as LedValueEventArgs;
            if (values != null)
            {
                // Only a switch turning green selects a type; other LED states are ignored without
                // logging.
                if (values.LedStatus == LedStatus.Green)
                {
                    var control = sender as EventAssignerControl;
                    if (control != null)
                    {
                        string controlName;
                        if (m_groups.TryGetValue(control, out controlName))
                        {
                            lock (m_masterLock)
                            {
                                // The mapped mode control name, not the switch name, becomes the
                                // function group name used by the assign thread.
                                m_typeName = controlName;
                            }
                            UpdateView();
                        }
                        else
                        {
                            UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                                "Received switch control input from unregistered control {0}", control);
                        }
                    }
                    else
                    {
                        UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                            "Received switch control input from unknown control type: {0}", sender.GetType());
                    }
                }
            }
            else
            {
                UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                    "Received unsupported switch control input type: {0}", e.GetType());
            }
        }

        private void UpdateView()
        {
            // A view snapshot is taken under its own lock; the master fields themselves are read
            // here under m_masterLock.
            lock (m_masterLock)
            lock (m_viewLock)
            {
                m_view.testMode = InTestMode;
                m_view.typeName = m_typeName;
                m_view.visibility = m_masterVis;
                m_view.group = m_masterValue;
            }
            m_updateEvent.Set();
        }

        /// <summary>
        /// Thread callback that waits on an event and then goes and tries to update
        /// the group assigner control's options.
        /// </summary>
        private void AssignThread()
        {
            // Reduce schedling issues of this thread
            ToolbarEventArgsServerLayout.UncheckMethod();

            SelectionInfo.ViewState info = new SelectionInfo.ViewState();
            while (m_updateEvent.WaitOne())
            {
                try
                {
                    lock (m_viewLock) info.CopyFrom(m_view);
                    string name;
                    AssignerRegularity level;
                    int group;
                    // Test mode ignores the switches and the master value and shows the fixed
                    // group given to the constructor.
                    if (info.testMode)
                    {
                        name = m_initialTypeName;
                        level = m_minVisibility;
                        group = m_initialGroup;
                    }
                    else
                    {
                        name = info.typeName;
                        level = info.visibility;
                        group = info.group;
                    }

                    // The master's visibility gates the view even in test mode. Until a switch is
                    // thrown the name is null and the page is left as it was; this class never
                    // clears it.
                    if ((name != null) && (info.visibility != AssignerRegularity.Invisible))
                    {
                        var typeId = new FunctionGroupId(name, level, group, 0);
                        Singleton<GroupSite>.Instance.ExtractTreeNode(m_page, typeId);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the loop keeps waiting for the next update.
                    UISliceAssignerTrace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }


        /// <summary>
        /// Snapshot of everything that picks the view; it is copied under m_viewLock so the thread
        /// works on one consistent set.
        /// </summary>
        private struct ViewState
        {
            public bool testMode;

            public string typeName;

            public int group;

            public AssignerRegularity visibility;
            /// <summary>
            /// Copies the values of another instance.
            /// </summary>
            /// <param name="other">Values to copy</param>
            public void CopyFrom(SelectionInfo.ViewState other)
            {
                this.testMode = other.testMode;
                this.typeName = other.typeName;
                this.group = other.group;
                this.visibility = other.visibility;
            }
        }
        /// <summary>
        /// The master mode control.
        /// </summary>
        private readonly EventAssignerControl m_mode;

        /// <summary>
        /// Holds the data for the potential groups.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, string> m_groups = new Dictionary<EventAssignerControl, string>();
        /// <summary>
        /// The PmacGroupAssigner that hosts the allowable grid groups for
        /// the controlled group visible in the appropriate grid 'tab'.
        /// </summary>
        private readonly ServerLayout m_page;
        /// <summary>
        /// Object used to synchronize updates of the master control and switch values.
        /// </summary>
        private readonly object m_masterLock = new object();
        /// <summary>
        /// Object used to synchronise reads and writes of the view values.
        /// </summary>
        private readonly object m_viewLock = new object();
        /// <summary>
        /// Object used to wake up the update thread.
        /// </summary>
        private readonly AutoResetEvent m_updateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Name of the function group shown in test mode.
        /// </summary>
        private readonly string m_initialTypeName;
        /// <summary>
        /// Group of the function group shown in test mode.
        /// </summary>
        private readonly int m_initialGroup;
        /// <summary>
        /// Visibility of the function group shown in test mode.
        /// </summary>
        private readonly AssignerRegularity m_minVisibility;
        /// <summary>
        /// Master 'switched control' assigner function visibility.
        /// </summary>
        private AssignerRegularity m_masterVis;
        /// <summary>
        /// Master 'switched control' assigner function value.
        /// </summary>
        private int m_masterValue;
        /// <summary>
        /// Name of the function group selected by the switches.
        /// </summary>
        private string m_typeName;
        /// <summary>
        /// Variables mirroring current control values.
        /// </summary> 
        private SelectionInfo.ViewState m_view = new SelectionInfo.ViewState();
    } // end of class SelectionInfo
}
