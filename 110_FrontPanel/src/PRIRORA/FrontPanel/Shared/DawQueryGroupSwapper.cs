/*
 * Keeps the strip function-panel subgroup of each DAW control MIDI port in step with the query
 * action (Sel, Rec or Auto) of the DAW assigned to that port. The constructor subscribes to each
 * port's PortDawAssignment display and creates one action monitor per DAW, each wrapping an enum
 * generic function. A change of assignment arrives in UpdateStub and rewrites portToDawNum. A
 * change of action arrives in UpdateDawQueryAction, which visits every port mapped to that DAW.
 * Both paths end in UpdateDawPortQueryAction, which swaps the chosen group into the parent group
 * of each DAW channel on the port, and only when the action differs from the last one set. A port
 * with no valid DAW falls back to Sel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIConfig;
using PRIRORA.Severity;
using System.Linq;


namespace PRIRORA.FrontPanel.Shared
{
public class DawQueryGroupSwapper
{
    private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DawQueryGroupSwapper");

    /// <summary>
    /// Each value selects one group name given to the constructor: Sel gives selGroupName, Rec
    /// gives recGroupName and Auto gives autoGroupName.
    /// </summary>
    public enum DawQueryAction
    {
        Sel,
        Rec,
        Auto
    }

    #region data
    /// <summary>
    /// Serves both as the starting value of every per-DAW function and as the action for ports with
    /// no valid DAW assignment.
    /// </summary>
    private static readonly DawQueryAction DefaultDawQueryAction = DawQueryAction.Sel;

    /// <summary>
    /// Last action swapped in for each port, and read or written only under lockObject. A port
    /// missing from this map has never been swapped, so its first update always swaps.
    /// </summary>
    private readonly Dictionary<int, DawQueryAction> lastSetDawQueryActions = new Dictionary<int, DawQueryAction>();
    private readonly object lockObject = new object();

    /// <summary>
    /// Seeded with null for every port in the constructor, so the port-indexed reads further down
    /// find a key. A null value means the port has no valid DAW assignment.
    /// </summary>
    private readonly Dictionary<int, int?> portToDawNum = new Dictionary<int, int?>();
    /// <summary>
    /// Keyed by the same PerDawControlMidiPort regulars as the ports. UpdateStub stores only DAW
    /// numbers inside that range's Min and Max before they are used to look up a monitor here.
    /// </summary>
    private readonly Dictionary<int, DawQueryActionChangeMonitor> dawQueryActionChangeMonitors = new Dictionary<int, DawQueryActionChangeMonitor>();

    private readonly string parentGroupName;
    private readonly string swapPoint;
    private readonly string selGroupName;
    private readonly string recGroupName;
    private readonly string autoGroupName;
    #endregion

    public DawQueryGroupSwapper(string dawQueryActionFunctionName, string parentGroupName, string swapPoint, string selGroupName, string recGroupName, string autoGroupName)
    {
        this.parentGroupName = parentGroupName;
        this.swapPoint = swapPoint;
        this.selGroupName = selGroupName;
        this.recGroupName = recGroupName;
        this.autoGroupName = autoGroupName;

        // For each port, an event control is assigned to the port's PortDawAssignment function so
        // that its display changes reach UpdateStub.
        foreach (var port in AssignerRegularity.PerDawControlMidiPort.AllRegulars())
        {
            portToDawNum.Add(port, null);

            // The port is the regular of both the function id and the control, which lets
            // UpdateStub read the port back from the sender's Regular.
            var id = new NetworkFunctionId("PortDawAssignment",AssignerRegularity.PerDawControlMidiPort, port, 0, AssignerFunctionLocation.AudioServer);
            var ac = new EventAssignerControl("DawQueryGroupSwapper.PortAssignmentMonitor", AssignerRegularity.PerDawControlMidiPort, port, 0);
            ac.DisplayChanged += UpdateStub;
            Assigner.TheAssigner.AssignById(ac, id);
        }
        foreach (int dawNum in AssignerRegularity.PerDawControlMidiPort.AllRegulars())
        {
            dawQueryActionChangeMonitors.Add(dawNum, new DawQueryActionChangeMonitor(dawQueryActionFunctionName, dawNum, this));
        }
    }

    /// <summary>
    /// Links one DAW's query-action generic function to the swapper: when the function runs its
    /// hardware update, the swapper is told which DAW changed.
    /// </summary>
    private sealed class DawQueryActionChangeMonitor
    {
        private readonly DawQueryGroupSwapper dawQueryGroupSwapper;
        private readonly int dawNum;
        private readonly EnumGenericFunction<DawQueryAction> function;
        public DawQueryActionChangeMonitor(string dawQueryActionFunctionName, int dawNum, DawQueryGroupSwapper dawQueryGroupSwapper)
        {
            this.dawNum = dawNum;
            this.dawQueryGroupSwapper = dawQueryGroupSwapper;
            function = new DawQueryActionEvent(dawQueryActionFunctionName, dawNum, this, DefaultDawQueryAction);
        }

        /// <summary>
        /// Starts at DefaultDawQueryAction, which is passed through the base constructor, until the
        /// function's value changes.
        /// </summary>
        public DawQueryAction CurrentDawQueryAction
        {
            get { return function.CurrentEnumValue.EnumValue; }
        }

        private void UpdateDawQueryAction()
        {
            dawQueryGroupSwapper.UpdateDawQueryAction(dawNum);
        }

        /// <summary>
        /// The generic function itself, registered per DAW (regular dawNum, index 0) under the
        /// given name with the aliases QAct and DawQueryAction.
        /// </summary>
        private sealed class DawQueryActionEvent : EnumGenericFunction<DawQueryAction>
        {
            private readonly DawQueryActionChangeMonitor parent;

            public DawQueryActionEvent(string dawQueryActionFunctionName, int dawNum, DawQueryActionChangeMonitor parent, DawQueryAction defaultAction)
                :base(EnumValueEventArgs<DawQueryAction>.GetEnumValueEventArgs(defaultAction))
            {
                this.parent = parent;
                SetFunctions(new EnumGenericAssignerFunction<DawQueryAction>(dawQueryActionFunctionName,
                                                                                AssignerRegularity.PerDawControlMidiPort,
                                                                                dawNum,
                                                                                0,
                                                                                new[] { "QAct", "DawQueryAction" },
                                                                                this,
                                                                                DisplayAs.DisplayAsEnum),
                             new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                             new NoGenericGrouping(this)
                );
            }

            /// <summary>
            /// Rather than driving hardware, forwards the change so that the swapper re-evaluates
            /// every port assigned to this DAW.
            /// </summary>
            protected override void UpdateHardware()
            {
                parent.UpdateDawQueryAction();
            }
        }
    }

    #region behaviour

    /// <summary>
    /// Handles a PortDawAssignment display change. The port comes from the sender control and the
    /// DAW number from the real value; a sender that is not an AssignerControl, or a value that is
    /// not real, is traced as an error and ignored.
    /// </summary>
    private void UpdateStub(object sender, ValueEventArgs e)
    {
        var param = e as RealValueEventArgs;
        var source = sender as AssignerControl;
        if (source == null)
        {
            Tracer.TraceEvent(TraceEventType.Error, 0, "HandlePortAssignmentDisplay cannot deduce port number from sender {0}.", sender);
            return;
        }
        var portNumber = source.Regular;
        PriroraAssert.Assert(
            portNumber >= AssignerRegularity.PerDawControlMidiPort.Min() && portNumber <= AssignerRegularity.PerDawControlMidiPort.Max(),
            "HandlePortAssignmentDisplay: invalid portNumber."
        );

        if (param == null)
        {
            Tracer.TraceEvent(TraceEventType.Error, 0, "HandlePortAssignmentDisplay received unsupported value {0}.", e);
            return;
        }
        var dawNum = param.RealValueAsInt;  // Will be invalid if AssignmentInfo is unassigned.
        // An out-of-range value, such as the one sent for an unassigned port, is stored as null,
        // so the port falls back to Sel.
        var validAssignmentInfo = dawNum >= AssignerRegularity.PerDawControlMidiPort.Min() && dawNum <= AssignerRegularity.PerDawControlMidiPort.Max();
        portToDawNum[portNumber] = validAssignmentInfo ? (int?)dawNum : null;

        // Runs even when the DAW number has not changed; the last-set check inside prevents a
        // redundant swap.
        UpdateDawPortQueryAction(portNumber);
    }

    /// <summary>
    /// Several ports may be assigned to one DAW, so every port currently mapped to dawNum is
    /// updated, and ports mapped to other DAWs or to none are left alone.
    /// </summary>
    private void UpdateDawQueryAction(int dawNum)
    {
        PriroraAssert.Assert(
            dawNum >= AssignerRegularity.PerDawControlMidiPort.Min() && dawNum <= AssignerRegularity.PerDawControlMidiPort.Max(),
            "UpdateDawQueryAction given invalid dawNum."
        );
        foreach (var p in AssignerRegularity.PerDawControlMidiPort.AllRegulars())
        {
            var portForDawNum = portToDawNum[p];
            if (portForDawNum.HasValue && portForDawNum.Value == dawNum)
            {
                UpdateDawPortQueryAction(p);
            }
        }
    }

    private void UpdateDawPortQueryAction(int dawMidiPort)
    {
        PriroraAssert.Assert(
            dawMidiPort >= AssignerRegularity.PerDawControlMidiPort.Min() && dawMidiPort <= AssignerRegularity.PerDawControlMidiPort.Max(),
            "UpdateDawPortQueryAction given invalid dawMidiPort."
        );

        // If the dawMidiPort is not assigned to any given DAW then default to Sel.
        DawQueryAction dawQueryAction;
        var dawNum = portToDawNum[dawMidiPort];
        if (!dawNum.HasValue)
        {
            dawQueryAction = DefaultDawQueryAction;
        }
        else
        {
            // The monitor holds the DAW's current action, so a port that has just been assigned
            // picks up that DAW's action at once.
            dawQueryAction = dawQueryActionChangeMonitors[dawNum.Value].CurrentDawQueryAction;
        }

        // Only need to set the GroupSwapper if the DawQueryAction has actually changed from what it is currently set to.
        bool dawQueryActionChanged;
        // The lock covers only the compare-and-record step, and the swap runs outside it. Because
        // the value is recorded before swapping, when two updates bring the same new action only
        // the first one swaps.
        lock (lockObject)
        {
            DawQueryAction d;
            if (!lastSetDawQueryActions.TryGetValue(dawMidiPort, out d) || d != dawQueryAction)
            {
                dawQueryActionChanged = true;
                lastSetDawQueryActions[dawMidiPort] = dawQueryAction;
            }
            else
            {
                dawQueryActionChanged = false;
            }
        }
        if (dawQueryActionChanged)
        {
            // Stays null only for an enum value not handled below, once the assert has returned;
            // the swap loop then skips every channel, though the new action has already been
            // recorded.
            string groupToSwapIn = null;
            switch (dawQueryAction)
            {
                case DawQueryAction.Sel: groupToSwapIn = selGroupName; break;
                case DawQueryAction.Rec: groupToSwapIn = recGroupName; break;
                case DawQueryAction.Auto: groupToSwapIn = autoGroupName; break;
                default: PriroraAssert.Assert(false, "DawQueryGroupSwapper.UpdateDawPortQueryAction: Don't know how to swap for " + dawQueryAction); break;
            }

            int dawChanLo, dawChanHi;
            // The loop treats lo and hi as inclusive. Each DAW channel has its own parent group,
            // identified by the PerDawChan regular dawChan.
            DawPortChanMapping.DawChansForPort(dawMidiPort, out dawChanLo, out dawChanHi);
            var groupManager = Singleton<GroupManager>.Instance;
            for (var dawChan = dawChanLo; dawChan <= dawChanHi; ++dawChan)
            {
                var parentGroupId = new NetworkTypes.FunctionGroupId(parentGroupName, AssignerRegularity.PerDawChan, dawChan, 0);
                var parentGroup = groupManager.FindFunctionGroup(parentGroupId);
                // A missing parent group is asserted for that channel alone; if the assert
                // returns, the remaining channels are still swapped.
                if (parentGroup == null)
                {
                    PriroraAssert.Assert(false, "DawQueryGroupSwapper failed to find parent group " + parentGroupId);
                }
                else if (!string.IsNullOrEmpty(groupToSwapIn))
                {
                    parentGroup.Swap(swapPoint, new NetworkTypes.FunctionGroupId(groupToSwapIn, AssignerRegularity.PerDawChan, dawChan, 0));
                }
            }
        }
    }
    #endregion
}
}
