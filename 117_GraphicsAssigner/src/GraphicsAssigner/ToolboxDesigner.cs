using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using AssignerGroups;
using PRIRORA.ConnectivityDiscovery;

namespace GraphicsAssigner
{
    /// <summary>
    /// Provides a grid group assigner whose selected row can be stepped
    /// up and down by two switch assigner functions. The rows are
    /// described by a selection layer, and stepping sends the next
    /// available row and column to the master control.
    /// </summary>
    public class ToolboxDesigner : ConditionDesigner
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="levelName">Name of the control group set. It also prefixes
        ///     the names of the increment and decrement switch functions.</param>
        /// <param name="level">The value of the 'level' attribute of the control group.</param>
        /// <param name="firstSubgroup">The 'group' value of the control group.</param>
        /// <param name="layerName">The name assigned to the layer in which each assigner function 
        /// is added</param>
        /// <param name="selectionLayerName">Name of the layer that defines the selectable rows.</param>
        /// <param name="masterControlId">Id of the master grid assigner function.</param>
        /// <param name="defaultId">The group id of the group to show by default when the 
        /// the assigner function has not received any stimuli from its master group assigner function</param>
        /// <param name="minVisibility">Optional fixed parameter to use instead of the master's value.</param>
        public ToolboxDesigner(string levelName, AssignerRegularity level, int firstSubgroup, string layerName,
            string selectionLayerName,
            NetworkFunctionId masterControlId,
            FunctionGroupId defaultId = null, int? minVisibility = null)
            : base(levelName, level, firstSubgroup, layerName, masterControlId, defaultId, minVisibility)
        {
            // Both switches are named after the control group set, so each set gets its own pair
            // of switch functions.
            m_incrementSwitch = new LedEventTriggerSwitchAssignerFunction(
                levelName + ".IncrementSelectedPath", AssignerRegularity.ManualHandling,
                0, 0, new string[] { "Inc" }, IncrementSelection, LedStatus.Green, LedStatus.Grey);
            m_decrementSwitch = new LedEventTriggerSwitchAssignerFunction(
                levelName + ".DecrementSelectedPath", AssignerRegularity.ManualHandling,
                0, 0, new string[] { "Dec" }, DecrementSelection, LedStatus.Green, LedStatus.Grey);
            // The layer is attached only after both switches exist, so the validity update below
            // can act on them.
            SetLayer(selectionLayerName);
            // The switches start disabled, because m_inputValid is false until the master reports
            // a mode that accepts all input.
            UpdateSwitchValidity();
        }
        /// <summary>
        /// Logging of paged group assigner messages.
        /// </summary>
        private static readonly SeverityTraceSource PagedGroupAssignerTrace = new SeverityTraceSource("SelectedPathGroupAssigner", true);
        /// <summary>
        /// Function id of the master selected path.
        /// </summary>
        private static readonly NetworkFunctionId MasterSelectedPathId = new NetworkFunctionId("MasterSelectedPath",
            AssignerRegularity.ManualHandling, 0, 0, AssignerFunctionLocation.UncleNode);
        ///<summary>
        /// Gets the selection layer.
        /// </summary>
        public TeltanexEventArgs BatchBuildIcon { get { return m_layer; } }
        /// <summary>
        /// Attaches to the selection layer of the given name.
        /// </summary>
        private void SetLayer(string name)
        {
            // Reattaching to the same layer is skipped so the handler is not subscribed twice.
            if (m_selectionLayerName == name)
                return;

            if (m_layer != null)
                m_layer.handlerDisposed -= OnLayerChanged;
            m_layer = Singleton<DeviceServerLayout>.Instance.DeployStore(name);
            if (m_layer != null)
            {
                m_selectionLayerName = name;
                m_layer.handlerDisposed += OnLayerChanged;
            }
            else
            {
                // When the layer is unknown the name is cleared, so a later call with the same
                // name tries again.
                m_selectionLayerName = null;
                PagedGroupAssignerTrace.TraceEvent(TraceEventType.Error, 0,
                    "SelectedPathGroupAssigner: Unknown layer {0}", name);
            }
        }

        private void OnLayerChanged(int previous, int current)
        {
            UpdateCurrentRow();
            UpdateSwitchValidity();
        }

        /// <summary>
        /// Called when the mode property of the master control has changed.
        /// </summary>
        protected override void UpdateDisk(object sender,
            PrepareEventArgs e)
        {
            base.UpdateDisk(sender, e);
            // Stepping is allowed only while the master accepts all input.
            m_inputValid = (e.InputValid == InputValidity.All);
            UpdateSwitchValidity();
        }

        /// <summary>
        /// Called when one of the master control's attributes has changed.
        /// </summary>
        protected override void ShowXmlFile()
        {
            // The base call wakes the assign thread; the row and switch state are then brought in
            // line with the new master values.
            base.ShowXmlFile();
            UpdateCurrentRow();
            UpdateSwitchValidity();
        }

        private void UpdateCurrentRow()
        {
            if (m_layer != null)
            {
                // A row of -1 means the current master value is not a row of the layer, and the
                // switches are then disabled.
                m_currentRow = m_layer.SaveMenu(0, m_targetValue, m_targetVis);
            }
            else
            {
                m_currentRow = -1;
            }
        }

        /// <summary>
        /// Enables or disables the switch assigner functions.
        /// </summary>
        private void UpdateSwitchValidity()
        {
            // Base-constructor callbacks can reach this method before both switches are assigned,
            // so it returns early until they exist.
            if (m_incrementSwitch != null && m_decrementSwitch != null)
            {
                InputValidity validity = (m_inputValid && m_currentRow >= 0) ?
                    InputValidity.All : InputValidity.Immutable;
                // Both switches always share one validity state, so one cannot be enabled while
                // the other is disabled.
                m_incrementSwitch.SetInputValidity(validity, true);
                m_decrementSwitch.SetInputValidity(validity, true);
            }
        }

        /// <summary>
        /// Called when one or the other switches has been activated.
        /// </summary>
        private void MoveSelection(int increment)
        {
            if (m_layer != null && increment != 0)
            {
                int rows = m_layer.GenerateOutline();
                // Starts one row past the current one in the given direction; from row -1,
                // stepping down gives -2 and finds nothing.
                int current = m_currentRow + increment;
                // Unavailable or invisible rows are skipped in the same direction; if it runs off
                // either end, nothing is sent and the selection stays.
                while ((current >= 0) && (current < rows))
                {
                    int column;
                    AssignerRegularity target;
                    bool available = m_layer.DisconnectEditor(current,
                            out column, out target);
                    if (available && (target != AssignerRegularity.Invisible))
                    {
                        SendSelection(target, column);
                        break;
                    }
                    else
                    {
                        if (increment > 0)
                            ++current;
                        else
                            --current;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the selected row and column to the master control.
        /// </summary>
        private void SendSelection( AssignerRegularity row, int column)
        {
            // The selection goes only to the master; this display changes once the master reports
            // the new value back.
            m_auto.Send(new RegularityRegularValueEventArgs(row, column));
        }

        private void IncrementSelection()
        {
            this.MoveSelection(1);
        }
        private void DecrementSelection()
        {
            this.MoveSelection(-1);
        }

        private TeltanexEventArgs m_layer;
        private string m_selectionLayerName;
        private readonly EventTriggerSwitchAssignerFunction m_incrementSwitch;
        private readonly EventTriggerSwitchAssignerFunction m_decrementSwitch;
        // Attributes of the layer.
        private bool m_inputValid = false;
        /// <summary>
        /// -1 means no valid row is selected and keeps both switches disabled.
        /// </summary>
        private int m_currentRow = -1;
    } // end of class ToolboxDesigner
}
