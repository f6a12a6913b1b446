/*
 * Chooses a function group for a fixed range of control groups, driven by network-function values
 * for the current path, the selected path, an override LED and an optional call-state LED. Each
 * change is stored, and UpdateCallState picks the displayed path by priority and sets the CALL
 * button's LED and output validity. A changed displayed path, an activation change or
 * EnableControl snapshots the target into pendingState and wakes a background thread. That thread
 * looks up a function group with AttachVector and passes it with each control group to
 * DeleteCommand, or calls JoinAction on all of them when no group id applies. Fixed mode replaces
 * the path and group name with preset values.
 */
using System.Linq;
using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

using System.Collections.Generic;

namespace GraphicsAssigner
{
    public class ServerManager
    {
        public static readonly SeverityTraceSource sessionCache = new SeverityTraceSource("TileMultiplePathSelectorGroupAssigner", true);

        /// <summary>
        /// Opened once in the constructor in index order; construction fails if any one cannot be
        /// found.
        /// </summary>
        private readonly List<AssignerGroups.AspectToken> controlGroups;
        /// <summary>
        /// stateLock guards writes of displayedPath and currentGroupName; pendingLock guards
        /// pendingState between QueueAssign and the assign thread.
        /// </summary>
        private readonly object stateLock = new object();
        private readonly object pendingLock = new object();

        private string currentGroupName;

        private readonly AutoEventAssignerControl currentPathControl;
        private RegularityRegularValueEventArgs currentPath;
        private RegularityRegularValueEventArgs selectedPath;
        private RegularityRegularValueEventArgs displayedPath;
        /// <summary>
        /// Preset path used instead of the derived one while EnableControl(true) is in effect,
        /// together with fixedGroupName.
        /// </summary>
        private readonly RegularityRegularValueEventArgs fixedPath;
        private readonly string fixedGroupName;
		private readonly FunctionGroupId defaultFunctionGroup;
        private readonly string defaultGroupName;

        private readonly AutoEventAssignerControl selectedPathControl;
        private readonly AutoEventAssignerControl overrideControl;
        private readonly AutoEventAssignerControl callStateControl;
        private readonly AutoResetEvent assignSignal = new AutoResetEvent(false);

        private bool fixedEnabled;
        private bool isCalling;
        private bool isOverridden;
        /// <summary>
        /// When neither calling nor overridden, true shows the current path and false the selected
        /// path.
        /// </summary>
        private readonly bool followCurrentPath;

        private static readonly LedValueEventArgs CallReadyLed = new LedValueEventArgs(LedStatus.On, LedColourType.Amber);
        private static readonly LedValueEventArgs CallActiveLed = new LedValueEventArgs(LedStatus.On, LedColourType.Red);
        private static readonly LedValueEventArgs LedOff = new LedValueEventArgs(LedStatus.Off, LedColourType.Blue);

        /// <summary>
        /// Latest snapshot requested by QueueAssign; being a struct, the thread reads a copy made
        /// under pendingLock.
        /// </summary>
        private TargetState pendingState;
        private readonly EventTriggerSwitchAssignerFunction callFunction;
        private readonly DirectorySettings activationSettings;

        public ServerManager(string name, AssignerRegularity regularity, int firstGroup, int lastGroup, string defaultGroupName, string fixedGroupName, AssignerRegularity fixedRegularity,
                                int fixedRegular, bool followCurrentPath, NetworkFunctionId currentPathFunction, NetworkFunctionId selectedPathFunction, NetworkFunctionId overrideFunction,
                                FunctionGroupId defaultFunctionGroup = null, NetworkFunctionId callStateFunction = null, DirectorySettings activation = null)
        {
            // Without an activation argument the shared ViewSettings.queryID instance, fixed at
            // Enabled, is used.
            activationSettings = activation ?? ViewSettings.queryID;

            this.controlGroups = new System.Collections.Generic.List<AssignerGroups.AspectToken>(1 + lastGroup - firstGroup);
            for (var index = firstGroup; index <= lastGroup; index++)
            {
                var groupId = new ControlGroupId(name, regularity, index, 0);
                var group = Singleton<AssignerGroups.PackageQueue>.Instance.OpenVector(groupId);
                if (group == null)
                {
                    sessionCache.TraceEvent(TraceEventType.Error, 0,
                            "TileMultiplePathSelectorGroupAssigner: Cannot find control group {0}", groupId);
                    // Groups after the missing one are not opened, and the error is traced before
                    // the throw.
                    throw new System.ArgumentException("TileMultiplePathSelectorGroupAssigner: Cannot find control group " + groupId);
                }
                this.controlGroups.Add(group);
            }
            this.defaultGroupName = defaultGroupName;
            this.defaultFunctionGroup = defaultFunctionGroup;
            this.fixedGroupName = fixedGroupName;
			
			this.fixedPath = new RegularityRegularValueEventArgs(fixedRegularity, fixedRegular);

            this.fixedEnabled = false;
            this.isCalling = false;
            isOverridden = false;
            this.followCurrentPath = followCurrentPath;

            this.currentGroupName = defaultGroupName;

            // Non-null starting values matter: StorePath ignores a null target, and
            // SetDisplayedPath calls Equals on displayedPath.
            this.displayedPath = new RegularityRegularValueEventArgs();
            this.currentPath = new RegularityRegularValueEventArgs();
            this.selectedPath = new RegularityRegularValueEventArgs();

            // The CALL switch calls OnCallPressed; its LED and output validity are driven by
            // UpdateCallState and OnCallStateChanged.
            callFunction = new EventTriggerSwitchAssignerFunction(name + ".CallPath", AssignerRegularity.Regular, 0, 0, new[] { "CALL" }, OnCallPressed);

			var thread = new System.Threading.Thread(AssignThread)
			                	{IsBackground = true, Name = string.Format("TileMultiplePathSelectorGroupAssigner {0} Assign Thread", name)};
			Utils.CommandTableAspectToken.ExitXmlFile( thread);
			thread.Start();
			
            activationSettings.uriHandle += OnActivationChanged;
            
			currentPathControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.See, 0, 0);
			currentPathControl.DisplayChanged += OnCurrentPathChanged;
            Assigner.TheAssigner.AssignById(currentPathControl, currentPathFunction, currentPathFunction.Location);

            selectedPathControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.See, 0, 0);
            selectedPathControl.DisplayChanged += OnSelectedPathChanged;
            Assigner.TheAssigner.AssignById(selectedPathControl, selectedPathFunction, selectedPathFunction.Location);

            overrideControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.See, 0, 0);
			overrideControl.DisplayChanged += OnOverrideChanged;
            Assigner.TheAssigner.AssignById(overrideControl, overrideFunction, overrideFunction.Location);

            // Without a call-state function isCalling stays false, so the calling branch of
            // UpdateCallState never runs.
            if (callStateFunction != null)
            {
                callStateControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.See, 0, 0);
                callStateControl.DisplayChanged += OnCallStateChanged;
                Assigner.TheAssigner.AssignById(callStateControl, callStateFunction, callStateFunction.Location);
            }
        }

        private bool HasSelectedPath()
        {
            if (selectedPath == null)
                return false;
            return selectedPath.Regularity != AssignerRegularity.None;
        }

        private void OnActivationChanged(object sender, EventArgs e)
        {
            QueueAssign();
        }

        /// <summary>
        /// Sends the selected path to the current-path function and lights the CALL LED red if a
        /// call is active, amber otherwise; with no selection the press does nothing.
        /// </summary>
        private void OnCallPressed()
        {
            if (HasSelectedPath())
            {
                currentPathControl.Send(selectedPath);
                callFunction.SendToDisplays(isCalling ? CallActiveLed : CallReadyLed);
            }
        }

        /// <summary>
        /// Repeated calls with the same value do nothing. Enabling installs the fixed path and
        /// group; disabling re-derives the displayed path from the stored values, then restores the
        /// default group name, and both end with a requeue.
        /// </summary>
        public void EnableControl(bool enabled)
        {
            if (fixedEnabled == enabled)
                return;

            fixedEnabled = enabled;
            if (fixedEnabled)
            {
                lock (stateLock)
                {
                    displayedPath = fixedPath;
                    currentGroupName = fixedGroupName;
                }
                QueueAssign();
            }
            else
            {
                lock (stateLock)
                {
                    // UpdateCallState takes stateLock again in SetDisplayedPath; Monitor locks are
                    // reentrant, so this nesting does not block. fixedEnabled is already false
                    // here, so the derived path is applied.
                    UpdateCallState();
                    currentGroupName = defaultGroupName;
                }
                QueueAssign();
            }
        }

        private void StorePath(ValueEventArgs value, ref RegularityRegularValueEventArgs target)
        {
            var path = value as RegularityRegularValueEventArgs;
            if (path == null || target == null)
                return;
            target = path;
        }
        /// <summary>
        /// A null or unchanged path queues nothing, and while fixed mode is on the request is
        /// dropped; EnableControl(false) later recomputes it.
        /// </summary>
        private void SetDisplayedPath(RegularityRegularValueEventArgs path)
        {
            if (path == null)
                return;
            if (displayedPath.Equals(path))
                return;

            if (!fixedEnabled)
            {
                lock (stateLock)
                    displayedPath = path;
                QueueAssign();
            }
        }

        /// <summary>
        /// Priority order: override shows the selected path with NoReturn and leaves the LED alone;
        /// an active call shows the selected path with a red LED; otherwise the LED goes off and
        /// followCurrentPath picks the current or selected path. Outside the override, validity is
        /// NoReturn when a path is selected and ReturnOnSignalChange when none is.
        /// </summary>
        private void UpdateCallState()
        {
            var validity = HasSelectedPath() ? OutputValidity.NoReturn : OutputValidity.ReturnOnSignalChange;
            if (isOverridden)
            {
                callFunction.SetOutputValidity(OutputValidity.NoReturn, true);
                SetDisplayedPath(selectedPath);
                return;
            }
            if (isCalling)
            {
                callFunction.SetOutputValidity(validity, true);
                callFunction.SendToDisplays(CallActiveLed);
                SetDisplayedPath(selectedPath);
                return;
            }
            if (!followCurrentPath)
            {
                callFunction.SetOutputValidity(validity, true);
                callFunction.SendToDisplays(LedOff);
                SetDisplayedPath(selectedPath);
                return;
            }
            callFunction.SetOutputValidity(validity, true);
            callFunction.SendToDisplays(LedOff);
            SetDisplayedPath(currentPath);
        }

        private void OnCurrentPathChanged(object sender, ValueEventArgs value)
        {
            StorePath(value, ref currentPath);
            UpdateCallState();
        }
        private void OnSelectedPathChanged(object sender, ValueEventArgs value)
        {
            StorePath(value, ref selectedPath);
            UpdateCallState();
        }
        /// <summary>
        /// The override is on only while the received LED status is On; non-LED values are ignored.
        /// </summary>
        private void OnOverrideChanged(object sender, ValueEventArgs value)
        {
            var led = value as LedValueEventArgs;
            if (led == null)
                return;
            isOverridden = led.LedStatus == LedStatus.On;
            UpdateCallState();
        }
        private void OnCallStateChanged(object sender, ValueEventArgs value)
        {
            var led = value as LedValueEventArgs;
            if (led == null)
                return;

            // Any status other than Off counts as calling.
            isCalling = (led.LedStatus != LedStatus.Off);
            UpdateCallState();
            // UpdateCallState leaves the LED alone while overridden, so the LED is switched off
            // here explicitly when the call ends.
            if (!isCalling)
                callFunction.SendToDisplays(LedOff);
        }

        /// <summary>
        /// Only the newest snapshot survives: several calls before the thread wakes overwrite
        /// pendingState and the auto-reset event wakes it once. Fixed mode forces the activation to
        /// ActivatorFactory.queryID.
        /// </summary>
        private void QueueAssign()
        {
            lock (pendingLock)
            {
                pendingState.Regularity = displayedPath.Regularity;
                pendingState.Regular = displayedPath.Regular;
                pendingState.GroupName = currentGroupName;
                pendingState.Activation = fixedEnabled ? ActivatorFactory.queryID : activationSettings.EnableState;
            }
            assignSignal.Set();
        }

        private void AssignThread()
        {
			Utils.CommandTableAspectToken.ExitXmlFile();
            TargetState state = default(TargetState);
			
            while (assignSignal.WaitOne())
			{
				try
				{
                    // Copying under the lock gives a consistent snapshot; the work below runs
                    // outside it, so new requests are not blocked.
                    lock (pendingLock)
                        state.CopyFrom(pendingState);

					FunctionGroupId functionGroupId;
					// A path-specific group id is built only when activation equals queryID and a
					// path is set; otherwise defaultFunctionGroup, which may be null, is used.
					if (state.Activation == ActivatorFactory.queryID && state.Regularity != AssignerRegularity.None)
						functionGroupId = new FunctionGroupId(state.GroupName, state.Regularity, state.Regular, 0);
	                else
	                	functionGroupId = this.defaultFunctionGroup;
						
					// No function group id at all: every control group gets JoinAction, and the
					// loop waits for the next signal.
					if (functionGroupId == null)
					{
						foreach (var group in controlGroups.ToList())
							Singleton<AssignerGroups.PackageQueue>.Instance.JoinAction(group);
						continue;
					}
					var functionGroup = Singleton<AssignerGroups.PackageQueue>.Instance.AttachVector(functionGroupId);
					if (functionGroup != null)
					{
						foreach (var group in controlGroups.ToList())
							Singleton<AssignerGroups.PackageQueue>.Instance.DeleteCommand(group, functionGroup);
						continue;
					}
					// Reached only when AttachVector returns null; the control groups are not
					// touched on this pass.
					sessionCache.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
				}
				catch (Exception ex)
				{
					// An error ends only the current pass; the loop keeps waiting for signals.
					sessionCache.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
			}
        }
        struct TargetState
        {
            public AssignerRegularity Regularity;
            public int Regular;
            public string GroupName;
            public ActivatorFactory Activation;

            public void CopyFrom(TargetState other)
            {
                this.Regularity = other.Regularity;
                Regular = other.Regular;
                GroupName = other.GroupName;
                Activation = other.Activation;
            }
        }
    }
}
