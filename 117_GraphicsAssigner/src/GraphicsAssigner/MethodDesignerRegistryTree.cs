/*
 * Assigns a contiguous range of control groups to one function group that is chosen from routing
 * feedback, and does the actual assignment on a background thread. The constructor looks up every
 * control group, starts the assign thread, and hooks the state, auto-route and override controls,
 * an optional enable control and the enable source. Feedback handlers store the new value and call
 * UpdateState. UpdateState picks which feedback drives routing and sets the call switch's validity
 * and LED. SetRouting and PublishDockingPane call QueueUpdate, which copies routing, name and
 * enable state into pendingState under queueLock and signals the thread. The thread then pairs
 * every control group with the resolved function group, or passes each to
 * AllocateToolboxAndTestStream when none resolves.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using Utils;
    using AssignerGroups;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Automatically assigns a range of control groups to a function group.
    /// </summary>
    /// The function group follows the automatic routing feedback or the state feedback,
    /// unless the assigner is managed.
    public class MethodDesignerRegistryTree
    {
        /// <summary>
        /// Shared trace source for control group lookup failures in the constructor and for errors
        /// caught on the assign thread.
        /// </summary>
        public static readonly SeverityTraceSource parentVersion = new ("TileMultiplePathSelectorGroupAssigner", true);

        // Constants used to identify the commands in the GroupAssigner command dictionary...
        private const int RouteCommand = 0;
        private const int FeedbackCommand = 0;

        // State feedback (without latching)
        private static readonly LedValueEventArgs activeLed = new (LedStatus.UiFlashingGreenFast, LedColourType.Green, LedColourType.None);

        // Normal...
        private static readonly LedValueEventArgs enabledLed = new (LedStatus.UiFlashingGreenFast, LedColourType.Amber, LedColourType.None);

        // Dormant or disabled...
        private static readonly LedValueEventArgs offLed = LedValueEventArgs.Off;

        /// <summary>
        /// stateLock guards writes to routing and functionGroupName, and queueLock guards
        /// pendingState between QueueUpdate and AssignThread.
        /// </summary>
        private readonly object stateLock = new ();
        private readonly object queueLock = new ();
        /// <summary>
        /// Auto-reset, so several QueueUpdate calls before the thread wakes collapse into one pass,
        /// which reads the latest pendingState.
        /// </summary>
        private readonly AutoResetEvent stateChanged = new (false);

        /// <summary>
        /// Filled once in the constructor with one entry per index from firstIndex to lastIndex
        /// inclusive; for example, 3 to 6 gives four groups.
        /// </summary>
        private readonly List<RegistryTree> controlGroups;
        /// <summary>
        /// Holds aliasName while managed and localFunctionGroupName otherwise; it is queued as the
        /// function group name.
        /// </summary>
        private string functionGroupName;
        private readonly AutoEventAssignerControl stateControl; // command
        private RegularityRegularValueEventArgs stateFeedback;        // State feedback
        private RegularityRegularValueEventArgs autoRouteFeedback;           // Auto router feedback
        /// <summary>
        /// While managed this is pinned to initialRouting, and otherwise SetRouting replaces it
        /// with the feedback selected by UpdateState.
        /// </summary>
        private RegularityRegularValueEventArgs routing;    // Routing (or desired feedback)
        private readonly RegularityRegularValueEventArgs initialRouting;              // Initial desired feedback
        private readonly string aliasName;// String alias name
        private readonly FunctionGroupId defaultFunctionGroup;
        private readonly string localFunctionGroupName;

        private bool isManaged; // true if managed - see PublishDockingPane
        private bool isEnabled;
        private bool isOverridden;
        /// <summary>
        /// Matters only when neither override nor enable is active: then true routes from
        /// stateFeedback, false from autoRouteFeedback.
        /// </summary>
        private readonly bool followStateFeedback;

        private readonly AutoEventAssignerControl autoRouteControl; // Input state from router info
        private readonly AutoEventAssignerControl overrideControl;
        private readonly AutoEventAssignerControl enableControl;
        /// <summary>
        /// Value snapshot written by QueueUpdate and copied out by AssignThread, both under
        /// queueLock.
        /// </summary>
        private AssignState pendingState;
        private readonly EventTriggerSwitchAssignerFunction callSwitch;
        private readonly DialogInfoRegistryTree enableSource;
        private readonly bool showEnabledState;

        /// <summary>
        /// Initializes a new instance of the MethodDesignerRegistryTree class.
        /// </summary>
        /// Captures the device name and configures the assigner.
        /// <param name="deviceName">The device name.</param>
        /// <exception cref="System.ArgumentException">if the control group assigner is missing.</exception>
        public MethodDesignerRegistryTree(string deviceName, AssignerRegularity deviceType, int firstIndex,
                                                int lastIndex, string functionGroupName, string aliasName, AssignerRegularity initialRegularity, int initialRegular,
                                                bool followStateFeedback, NetworkFunctionId stateFunctionId, NetworkFunctionId autoRouteFunctionId,
                                                NetworkFunctionId overrideFunctionId, FunctionGroupId defaultFunctionGroup = null,
                                                NetworkFunctionId enableFunctionId = null, DialogInfoRegistryTree enableSource = null,
                                                bool showEnabledState = false)
        {
            this.showEnabledState = showEnabledState;
            // A null enableSource falls back to PackageSiteRegistryTree.urlList, so the
            // subscription below always has a target.
            this.enableSource = enableSource ?? PackageSiteRegistryTree.urlList;

            // Find the control group assigners accordingly...
            controlGroups = new List<RegistryTree>(1 + lastIndex - firstIndex);
            // With lastIndex one below firstIndex, the capacity is 0 and no groups are added; a
            // lower lastIndex gives a negative capacity, which List rejects with
            // ArgumentOutOfRangeException.
            for (var index = firstIndex; index <= lastIndex; index++)
            {
                var controlGroupId = new ControlGroupId(deviceName, deviceType, index, 0);
                var controlGroup = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);

                // The first missing group is traced and then ends construction with
                // ArgumentException, before the thread starts or any control is hooked.
                if (controlGroup is null)
                {
                    parentVersion.TraceEvent(TraceEventType.Error,
                                              0,
                                              "TileMultiplePathSelectorGroupAssigner: Cannot find control group {0}",
                                              controlGroupId);
                    throw new ArgumentException("TileMultiplePathSelectorGroupAssigner: Cannot find control group " + controlGroupId);
                }

                controlGroups.Add(controlGroup);
            }

            localFunctionGroupName = functionGroupName;
            this.defaultFunctionGroup = defaultFunctionGroup;
            this.aliasName = aliasName;
            // Built once from the initial regularity and number, and reused as routing every time
            // the assigner becomes managed.
            initialRouting = new RegularityRegularValueEventArgs(initialRegularity, initialRegular);
            isManaged = false;
            isEnabled = false;
            isOverridden = false;
            this.followStateFeedback = followStateFeedback;
            this.functionGroupName = functionGroupName;

            // The three values start as default-constructed objects, so routing.Equals,
            // HasAutoRoute and UpdateFeedback never see null.
            routing = new RegularityRegularValueEventArgs();
            stateFeedback = new RegularityRegularValueEventArgs();
            autoRouteFeedback = new RegularityRegularValueEventArgs();

            // Create the assigner for Switch...
            callSwitch = new EventTriggerSwitchAssignerFunction(deviceName + ".CallPath", AssignerRegularity.ButtonFunction, 0, 0, new[] { "CALL" }, OnCall);
            // Background, so it does not keep the process alive; its first WaitOne blocks until
            // the first QueueUpdate.
            var thread = new Thread(AssignThread)
                          {
                              IsBackground = true,
                              Name = $"TileMultiplePathSelectorGroupAssigner {deviceName} Assign Thread"
                          };
            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            // Any enable-source change only requeues the current state, because QueueUpdate reads
            // EnableState afresh when not managed.
            this.enableSource.childUrl += OnEnableSourceChanged;

            stateControl = new AutoEventAssignerControl(@"Automatic", AssignerRegularity.IsPriority, 0, 0);
            stateControl.DisplayChanged += OnStateChanged;
            // Each control is assigned by its function id at that id's own Location, and its
            // DisplayChanged handler feeds UpdateState.
            Assigner.TheAssigner.AssignById(stateControl, stateFunctionId, stateFunctionId.Location);

            autoRouteControl = new AutoEventAssignerControl(@"Automatic", AssignerRegularity.IsPriority, 0, 0);
            autoRouteControl.DisplayChanged += OnAutoRouteChanged;
            Assigner.TheAssigner.AssignById(autoRouteControl, autoRouteFunctionId, autoRouteFunctionId.Location);
            
            overrideControl = new AutoEventAssignerControl(@"Automatic", AssignerRegularity.IsPriority, 0, 0);
            overrideControl.DisplayChanged += OnOverrideChanged;
            Assigner.TheAssigner.AssignById(overrideControl, overrideFunctionId, overrideFunctionId.Location);

            // Without an enable function, isEnabled stays false, so UpdateState never takes the
            // enabled branch.
            if (enableFunctionId is not null)
            {
                enableControl = new AutoEventAssignerControl(@"Automatic", AssignerRegularity.IsPriority, 0, 0);
                enableControl.DisplayChanged += OnEnableChanged;
                Assigner.TheAssigner.AssignById(enableControl, enableFunctionId, enableFunctionId.Location);
            }
        }

        /// <summary>
        /// Returns true only when auto-route feedback exists and its Regularity is not Inactive.
        /// This decides the call switch validity, Ok or Warning, and whether OnCall acts.
        /// </summary>
        private bool HasAutoRoute()
        {
            if (autoRouteFeedback is null)
            {
                return false;
            }

            // False if inactive or complete
            var output = autoRouteFeedback.Regularity != AssignerRegularity.Inactive;
            return output;
        }

        /// <summary>
        /// Called when the enable state of the source changes.
        /// </summary>
        private void OnEnableSourceChanged(object sender, EventArgs e)
        {
            QueueUpdate();
        }

        /// <summary>
        /// Callback of the CALL switch. With an active auto route, it forwards that feedback to the
        /// state control and lights the switch; otherwise it does nothing.
        /// </summary>
        private void OnCall()
        {
            // If there is an automatic route, just send it straight onto the state assigner...
            if (HasAutoRoute())
            {
                stateControl.Send(autoRouteFeedback);
                callSwitch.SendToDisplays(showEnabledState && isEnabled ? enabledLed : activeLed);
            }
        }

        /// <summary>
        /// Sets whether the assigner is being managed.
        /// </summary>
        /// The private state is only updated if the value is different
        /// to the current state.
        /// <param name="takeControl">true if managed.</param>
        public void PublishDockingPane(bool takeControl)
        {
            // Returns early when the state is unchanged, so repeated calls with the same value do
            // not requeue.
            if (isManaged == takeControl)
            {
                return;
            }

            isManaged = takeControl;

            if (isManaged)
            {
                // When connected, use the initial routing and the alias name...
                lock (stateLock)
                {
                    // Once managed, SetRouting ignores every feedback change, so this value and
                    // the alias stay until control is released.
                    routing = initialRouting;
                    functionGroupName = aliasName;
                }
            }
            else
            {
                // Disconnect...
                lock (stateLock)
                {
                    // isManaged is already false here, so UpdateState's SetRouting accepts the
                    // current feedback. The nested lock on stateLock re-enters, since Monitor
                    // locks are reentrant. The name is restored afterwards, and the QueueUpdate
                    // below sends it.
                    UpdateState();
                    functionGroupName = localFunctionGroupName;
                }
            }

            QueueUpdate();
        }

        /// <summary>
        /// Stores the value only when it is a RegularityRegularValueEventArgs and the current field
        /// is not null; other event types leave the feedback as it was.
        /// </summary>
        private void UpdateFeedback(ValueEventArgs value, ref RegularityRegularValueEventArgs feedback)
        {
            if (value is not RegularityRegularValueEventArgs output || feedback is null)
            {
                return;
            }

            feedback = output;
        }

        /// <summary>
        /// Ignores null, values equal to the current routing, and any change while managed. Only a
        /// real change made while local updates routing and wakes the thread.
        /// </summary>
        private void SetRouting(RegularityRegularValueEventArgs value)
        {
            if (value is null)
            {
                return;
            }

            if (routing.Equals(value))
            {
                return;
            }

            if (!isManaged)
            {
                // Just update the object (subscribe(Feedback) removed when incorrect)
                lock (stateLock)
                {
                    routing = value;
                }

                QueueUpdate();
            }
        }

        /// <summary>
        /// Checks in priority order: override, then enable, then the followStateFeedback choice.
        /// For example, overridden and enabled together take the override branch, which forces
        /// validity Ok and sends no LED.
        /// </summary>
        private void UpdateState()
        {
            var outputValidity = HasAutoRoute() ? OutputValidity.Ok : OutputValidity.Warning;
            if (isOverridden)
            {
                // Override reports Ok even when there is no auto route.
                callSwitch.SetOutputValidity(OutputValidity.Ok, true);
                SetRouting(autoRouteFeedback);
            }
            else if (isEnabled)
            {
                callSwitch.SetOutputValidity(outputValidity, true);
                callSwitch.SendToDisplays(showEnabledState ? enabledLed : offLed);
                SetRouting(autoRouteFeedback);
            }
            else if (!followStateFeedback)
            {
                // Feedbacks
                callSwitch.SetOutputValidity(outputValidity, true);
                callSwitch.SendToDisplays(offLed);
                SetRouting(autoRouteFeedback);
            }
            else
            {
                callSwitch.SetOutputValidity(outputValidity, true);
                callSwitch.SendToDisplays(offLed);
                SetRouting(stateFeedback);
            }
        }

        /// <summary>
        /// UpdateState runs even when the feedback did not change, and SetRouting drops the repeat
        /// because it is equal.
        /// </summary>
        private void OnStateChanged(object sender, ValueEventArgs e)
        {
            UpdateFeedback(e, ref stateFeedback);
            UpdateState();
        }

        private void OnAutoRouteChanged(object sender, ValueEventArgs e)
        {
            UpdateFeedback(e, ref autoRouteFeedback);
            UpdateState();
        }

        private void OnOverrideChanged(object sender, ValueEventArgs e)
        {
            if (e is not LedValueEventArgs output)
            {
                return;
            }

            // Override is on only for UiFlashingGreenFast, and any other LED status clears it.
            isOverridden = output.LedStatus == LedStatus.UiFlashingGreenFast;
            UpdateState();
        }

        private void OnEnableChanged(object sender, ValueEventArgs e)
        {
            if (e is not LedValueEventArgs output)
            {
                return;
            }

            // Any status other than UiNotIllumated counts as enabled.
            isEnabled = output.LedStatus != LedStatus.UiNotIllumated;
            UpdateState();
            // The override branch of UpdateState sends no LED, so this turns the switch off there
            // as well when enable drops with showEnabledState set.
            if (showEnabledState && !isEnabled)
            {
                callSwitch.SendToDisplays(offLed);
            }
        }

        /// <summary>
        /// Updates the calculated values.
        /// </summary>
        private void QueueUpdate()
        {
            // Update the queue and notify the thread to do stuff...
            lock (queueLock)
            {
                // routing and functionGroupName are copied as a pair, so the thread never gets a
                // name from one update and routing from another.
                pendingState.regularity = routing.Regularity;
                pendingState.regular = routing.Regular;
                pendingState.name = functionGroupName;
                // While managed, PartitionInvokerRegistryTree.urlList is queued instead of the
                // enable source's state.
                pendingState.enableState = isManaged ? PartitionInvokerRegistryTree.urlList : enableSource.EnableState;
            }

            // Signalled after queueLock is released, so the woken thread can take the lock at
            // once.
            stateChanged.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();

            AssignState savedState = default;

            // WaitOne with no timeout returns true on each signal, so the loop runs for the life
            // of the process.
            while (stateChanged.WaitOne())
            {
                try
                {
                    // Get the next state...
                    lock (queueLock)
                    {
                        // Copied under the lock so the pass works on a consistent snapshot while
                        // handlers keep writing pendingState.
                        savedState.CopyFrom(pendingState);
                    }

                    // Update the feedbacks of each assigner object...
                    var functionGroupId = savedState.enableState == 0 && savedState.regularity != AssignerRegularity.Inactive
                                          ? new FunctionGroupId(savedState.name, savedState.regularity, savedState.regular, 0)
                                          : defaultFunctionGroup;
                    // A function group id is built from name, regularity and number only when
                    // enableState equals 0 and regularity is not Inactive; otherwise
                    // defaultFunctionGroup is used. When that is also null, each control group
                    // goes to AllocateToolboxAndTestStream.
                    if (functionGroupId is null)
                    {
                        foreach (var control in controlGroups)
                        {
                            Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(control);
                        }
                    }
                    else
                    {
                        // If the lookup returns null, the error is traced and the existing
                        // assignments are left as they were.
                        var functionGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(functionGroupId);
                        if (functionGroup is not null)
                        {
                            foreach (var control in controlGroups)
                            {
                                Singleton<MenuService>.Instance.NavigateDomainAndTestStream(control, functionGroup);
                            }
                        }
                        else
                        {
                            parentVersion.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionGroupId);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are only traced, so the loop survives and the next signal tries
                    // again.
                    parentVersion.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Plain value copy of the queued state, so the thread's local copy is independent of later
        /// writes to pendingState.
        /// </summary>
        private struct AssignState
        {
            /// <summary>
            /// Routing regularity
            /// </summary>
            public AssignerRegularity regularity;

            /// <summary>
            /// Routing regular
            /// </summary>
            public int regular;

            /// <summary>
            /// Function group name
            /// </summary>
            public string name;

            /// <summary>
            /// Local or remote
            /// </summary>
            public PartitionInvokerRegistryTree enableState;

            /// <summary>
            /// Copies the values of another state into this one
            /// </summary>
            public void CopyFrom(AssignState other)
            {
                regularity = other.regularity;
                regular = other.regular;
                name = other.name;
                enableState = other.enableState;
            }
        }
    }

}
