/*
 * Keeps a fixed range of control groups assigned to one function group, chosen from the selection
 * or call value or, when rolled out, from a fixed rolled-out path and system. Selection, call,
 * busy and optional warning controls feed handlers that store the latest value or flag and call
 * UpdateDisplay. UpdateDisplay sets the validity and LED of the CALL switch and, through SetPath,
 * changes pathValue. Path, roll-out and selection-option changes reach RequestAssignment, which
 * stores path, system and enable state under requestLock and signals the worker thread. The worker
 * resolves a FunctionGroupId and copies it to every control group, or hides all of them when no id
 * results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ProcessCollection
    {
        /// <summary>
        /// Static trace source shared by all instances.
        /// </summary>
        public static readonly SeverityTraceSource idInstance = new SeverityTraceSource("TileMultiplePathSelectorGroupAssigner", true);

        /// <summary>
        /// Sub-index 0 is used for every control group id and, below, for every function group id
        /// built from a path.
        /// </summary>
        private const int ControlGroupSubIndex = 0;
        private const int FunctionGroupSubIndex = 0;

        /// <summary>
        /// Shared LED values: a red flash for a call, a yellow flash for a call under warning, and
        /// steady with no colour for off.
        /// </summary>
        private static readonly LedValueEventArgs
            callLed = new LedValueEventArgs(LedStatus.Flash, LedColourType.Red, LedColourType.Nothing),
            warningCallLed = new LedValueEventArgs(LedStatus.Flash, LedColourType.Yellow, LedColourType.Nothing),
            offLed = new LedValueEventArgs(LedStatus.Steady, LedColourType.Nothing, LedColourType.Nothing);

        /// <summary>
        /// Holds the groups in index order, from firstControlGroup to lastControlGroup.
        /// </summary>
        private readonly List<PaneSite> controlGroups;
        private string currentSystem;
        private readonly AutoEventAssignerControl selectionControl;

        /// <summary>
        /// These start as empty instances rather than null, so UpdateValue accepts the first real
        /// value and SetPath can call pathValue.Equals.
        /// </summary>
        private RegularityRegularValueEventArgs selectionValue, callValue, pathValue;
        private readonly RegularityRegularValueEventArgs rolledOutValue;
        private readonly string rolledOutSystem;
        private readonly FunctionGroupId defaultFunctionGroup;
        private readonly string localSystem;

        /// <summary>
        /// Guards writes to pathValue and currentSystem.
        /// </summary>
        private readonly object valueLock = new object();

        private bool isRolledOut;
        private bool isWarning;
        private bool isBusy;

        /// <summary>
        /// When true, and neither busy nor warning is set, the path follows the selection value
        /// instead of the call value.
        /// </summary>
        private readonly bool followSelection;

        private readonly AutoEventAssignerControl callControl;
        private readonly AutoEventAssignerControl busyControl;
        private readonly AutoEventAssignerControl warningControl;

        private readonly AutoResetEvent requestEvent = new AutoResetEvent(false);
        private readonly object requestLock = new object();
        /// <summary>
        /// Written only under requestLock; the worker reads a copy of it under the same lock.
        /// </summary>
        private AssignmentRequest pendingRequest;
        private readonly EventTriggerSwitchAssignerFunction callPathFunction;
        private readonly SelectionOptions selectionOptions;

        public ProcessCollection(string name, AssignerRegularity controlGroupRegularity, int firstControlGroup, int lastControlGroup, string localSystem,
            string rolledOutSystem, AssignerRegularity rolledOutRegularity, int rolledOutRegular, bool followSelection,
            NetworkFunctionId selectionFunction, NetworkFunctionId callFunction, NetworkFunctionId busyFunction,
            FunctionGroupId defaultFunctionGroup = null, NetworkFunctionId warningFunction = null, SelectionOptions selectionOptions = null)
        {
            // A null argument falls back to Builder.childHandler; the userDataAvailable event of
            // the chosen options is subscribed further down.
            this.selectionOptions = selectionOptions ?? Builder.childHandler;
            // Capacity is 1 + last - first, so groups 3 to 6 give 4 entries; if last is below
            // first - 1 the capacity is negative and the List constructor throws
            // ArgumentOutOfRangeException.
            controlGroups = new List<PaneSite>(1 + lastControlGroup - firstControlGroup);
            for (int index = firstControlGroup; index <= lastControlGroup; ++index)
            {
                var controlGroupId = new ControlGroupId(name, controlGroupRegularity, index, ControlGroupSubIndex);
                var controlGroup = Singleton<ToolbarStack>.Instance.ProcessQueue(controlGroupId);
                if (controlGroup == null)
                {
                    idInstance.TraceEvent(TraceEventType.Error, 0, "TileMultiplePathSelectorGroupAssigner: Cannot find control group {0}", controlGroupId);
                    // A missing group stops construction before the worker thread starts or any
                    // control is assigned.
                    throw new ArgumentException("TileMultiplePathSelectorGroupAssigner: Cannot find control group " + controlGroupId);
                }
                controlGroups.Add(controlGroup);
            }
            this.localSystem = localSystem;
            this.defaultFunctionGroup = defaultFunctionGroup;
            this.rolledOutSystem = rolledOutSystem;
            this.rolledOutValue = new RegularityRegularValueEventArgs(rolledOutRegularity, rolledOutRegular);

            isRolledOut = false;
            isWarning = false;
            isBusy = false;
            this.followSelection = followSelection;
            this.currentSystem = localSystem;
            this.pathValue = new RegularityRegularValueEventArgs();
            this.selectionValue = new RegularityRegularValueEventArgs();
            this.callValue = new RegularityRegularValueEventArgs();

            // The switch is labelled "CALL", and a trigger invokes OnCallTriggered.
            callPathFunction = new EventTriggerSwitchAssignerFunction(name + ".CallPath", AssignerRegularity.Switch, 0, 0, new[] { "CALL" },
               OnCallTriggered);

            // The worker starts before any control is wired, so requests raised during assignment
            // already have a consumer.
            var thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("TileMultiplePathSelectorGroupAssigner {0} Assign Thread", name) };
            Utils.ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();

            this.selectionOptions.userDataAvailable += OnSelectionOptionsChanged;

            selectionControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Numeric, 0, 0);
            selectionControl.DisplayChanged += OnSelectionChanged;
            Assigner.TheAssigner.AssignById(selectionControl, selectionFunction, selectionFunction.Location);

            callControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Numeric, 0, 0);
            callControl.DisplayChanged += OnCallValueChanged;
            Assigner.TheAssigner.AssignById(callControl, callFunction, callFunction.Location);

            busyControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Numeric, 0, 0);
            busyControl.DisplayChanged += OnBusyChanged;
            Assigner.TheAssigner.AssignById(busyControl, busyFunction, busyFunction.Location);

            // Without a warning function, warningControl stays null and isWarning stays false.
            if (warningFunction != null)
            {
                warningControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Numeric, 0, 0);
                warningControl.DisplayChanged += OnWarningChanged;
                Assigner.TheAssigner.AssignById(warningControl, warningFunction, warningFunction.Location);
            }
        }

        private bool HasCallValue()
        {
            return callValue != null && callValue.Regularity != AssignerRegularity.None;
        }

        private void OnSelectionOptionsChanged(object sender, EventArgs e)
        {
            RequestAssignment();
        }

        /// <summary>
        /// Sends the stored call value out through the selection control and flashes the switch
        /// LED, yellow under a warning and red otherwise; nothing happens while the call value is
        /// empty or None.
        /// </summary>
        private void OnCallTriggered()
        {
            if (HasCallValue())
            {
                selectionControl.Send(callValue);
                callPathFunction.SendToDisplays(isWarning ? warningCallLed : callLed);
            }
        }

        /// <summary>
        /// Set whether this roll up is out.
        /// </summary>
        public void ExtractPartition(bool childHandler)
        {
            // Returns early when the state is unchanged, so a repeated call queues no extra
            // request.
            if (isRolledOut == childHandler) return;

            isRolledOut = childHandler;
            if (isRolledOut)
            {
                lock (valueLock)
                {
                    // The rolled-out value is written directly, since SetPath ignores every change
                    // while isRolledOut is true.
                    pathValue = rolledOutValue;
                    currentSystem = rolledOutSystem;
                }
                RequestAssignment();
            }
            else
            {
                lock (valueLock)
                {
                    // isRolledOut is already false at this point, so SetPath inside UpdateDisplay
                    // accepts the call or selection path again; the nested lock on valueLock
                    // re-enters because C# locks are reentrant.
                    UpdateDisplay();
                    currentSystem = localSystem;
                }
                // This request runs after currentSystem has returned to localSystem, and it is
                // still queued when SetPath found the path unchanged and made no request.
                RequestAssignment();
            }
        }

        private void UpdateValue(ValueEventArgs args, ref RegularityRegularValueEventArgs value)
        {
            RegularityRegularValueEventArgs newValue = args as RegularityRegularValueEventArgs;
            // Arguments of any other type are ignored, and the current value is kept.
            if (newValue == null || value == null) return;

            value = newValue;
        }

        private void SetPath(RegularityRegularValueEventArgs value)
        {
            if (value == null) return;
            // An unchanged path, as judged by Equals, queues no new assignment.
            if (pathValue.Equals(value)) return;

            // While rolled out, incoming paths are dropped, so the rolled-out value stays in
            // place.
            if (!isRolledOut)
            {
                lock (valueLock)
                {
                    pathValue = value;
                }
                RequestAssignment();
            }
        }

        private void UpdateDisplay()
        {
            // The order of the branches sets priority: busy first, then warning, then a fixed call
            // path, then following the selection. Only the busy branch forces Valid and leaves the
            // LED as it is.
            var validity = HasCallValue() ? OutputValidity.Valid : OutputValidity.Invalid;
            if (isBusy)
            {
                callPathFunction.SetOutputValidity(OutputValidity.Valid, true);
                SetPath(callValue);
            }
            else if (isWarning)
            {
                callPathFunction.SetOutputValidity(validity, true);
                callPathFunction.SendToDisplays(warningCallLed);
                SetPath(callValue);
            }
            else if (!followSelection)
            {
                callPathFunction.SetOutputValidity(validity, true);
                callPathFunction.SendToDisplays(offLed);
                SetPath(callValue);
            }
            else
            {
                callPathFunction.SetOutputValidity(validity, true);
                callPathFunction.SendToDisplays(offLed);
                SetPath(selectionValue);
            }
        }

        private void OnSelectionChanged(object sender, ValueEventArgs e)
        {
            UpdateValue(e, ref selectionValue);
            UpdateDisplay();
        }

        private void OnCallValueChanged(object sender, ValueEventArgs e)
        {
            UpdateValue(e, ref callValue);
            UpdateDisplay();
        }

        private void OnBusyChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs led = e as LedValueEventArgs;
            if (led == null) return;

            // Only a flashing LED counts as busy.
            isBusy = led.LedStatus == LedStatus.Flash;
            UpdateDisplay();
        }

        private void OnWarningChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs led = e as LedValueEventArgs;
            if (led == null) return;

            // Any status other than Steady counts as a warning.
            isWarning = led.LedStatus != LedStatus.Steady;
            UpdateDisplay();

            // The off LED is sent after UpdateDisplay because the busy branch sends no LED, which
            // would otherwise leave the yellow warning showing.
            if (!isWarning)
            {
                callPathFunction.SendToDisplays(offLed);
            }
        }

        private void RequestAssignment()
        {
            lock (requestLock)
            {
                pendingRequest.Regularity = pathValue.Regularity;
                pendingRequest.Regular = pathValue.Regular;
                pendingRequest.SystemName = currentSystem;
                // Rolling out forces ImageAttribute.childHandler; otherwise the enable state comes
                // from the selection options at the time of the request.
                pendingRequest.EnableState = isRolledOut ? ImageAttribute.childHandler : selectionOptions.EnableState;
            }
            requestEvent.Set();
        }

        private void AssignThread()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();

            AssignmentRequest request = new AssignmentRequest();
            while (requestEvent.WaitOne())
            {
                try
                {
                    lock (requestLock) request.CopyFrom(pendingRequest);

                    FunctionGroupId functionGroupId;
                    // The path becomes a function group only when the enable state is
                    // ImageAttribute.childHandler and the regularity is not None; in every other
                    // case defaultFunctionGroup is used, and it may be null.
                    if (request.EnableState == ImageAttribute.childHandler && request.Regularity != AssignerRegularity.None)
                    {
                        functionGroupId = new FunctionGroupId(request.SystemName, request.Regularity, request.Regular, FunctionGroupSubIndex);
                    }
                    else
                    {
                        functionGroupId = defaultFunctionGroup;
                    }

                    // With no id to assign, every control group is hidden and the thread waits for
                    // the next signal.
                    if (functionGroupId == null)
                    {
                        foreach (var controlGroup in controlGroups)
                            Singleton<ToolbarStack>.Instance.HideSelection(controlGroup);
                        continue;
                    }

                    // When UncheckWindow returns null, the control groups keep their previous
                    // assignment and only an error is logged.
                    var functionGroup = Singleton<ToolbarStack>.Instance.UncheckWindow(functionGroupId);
                    if (functionGroup != null)
                    {
                        foreach (var controlGroup in controlGroups)
                            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, functionGroup);
                    }
                    else
                    {
                        idInstance.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so the worker survives a
                    // failed pass.
                    idInstance.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        private struct AssignmentRequest
        {
            public AssignerRegularity Regularity;
            public int Regular;
            public string SystemName;
            public ImageAttribute EnableState;

            public void CopyFrom(AssignmentRequest other)
            {
                Regularity = other.Regularity;
                Regular = other.Regular;
                SystemName = other.SystemName;
                EnableState = other.EnableState;
            }
        }
    }
}
