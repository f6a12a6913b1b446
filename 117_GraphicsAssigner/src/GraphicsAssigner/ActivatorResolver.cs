/*
 * Turns a switch control's regularity and regular value, plus whichever tile control last lit,
 * into a function group and applies it to one pane site on a background thread. The event handlers
 * record their part of the state, and QueueAssign copies that state and the test-mode flag into
 * pendingRequest and signals assignEvent. AssignLoop wakes, copies the snapshot under requestLock,
 * and picks either the queued path or the fixed test path. It then passes the resulting
 * FunctionGroupId to the ToolbarStack singleton. Nothing is applied until a handler or
 * UnregisterProcess calls QueueAssign.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GraphicsAssigner.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ActivatorResolver
    {
        /// <summary>
        /// Snapshot of everything the worker needs for one assignment; as a struct, the worker's
        /// copy stays independent of pendingRequest once CopyFrom returns.
        /// </summary>
        private struct AssignRequest
        {
            public bool TestMode;

            public string FunctionGroupName;

            public int Regular;

            public AssignerRegularity Regularity;

            /// <summary>
            /// Copies all four fields; it is called under requestLock, so the worker never sees
            /// fields taken from two different queued requests.
            /// </summary>
            public void CopyFrom(ActivatorResolver.AssignRequest other)
            {
                this.TestMode = other.TestMode;
                this.FunctionGroupName = other.FunctionGroupName;
                this.Regular = other.Regular;
                this.Regularity = other.Regularity;
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TileSwitchedSelectedPathGroupAssigner", true);

        private readonly EventAssignerControl switchControl;

        private readonly PaneSite paneSite;

        /// <summary>
        /// Maps each tile control created in the constructor to the function group name given as
        /// the value in tileFunctions; lookups go by control instance, so only controls made here
        /// are recognised.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, string> tileControls = new Dictionary<EventAssignerControl, string>();

        /// <summary>
        /// stateLock guards the current* fields written by the handlers, while requestLock guards
        /// pendingRequest, which the worker thread reads.
        /// </summary>
        private readonly object stateLock = new object();

        private readonly object requestLock = new object();

        /// <summary>
        /// Auto-reset: several Set calls before the worker wakes collapse into one wake-up, and the
        /// worker then reads only the latest snapshot, so a burst of changes is applied once and
        /// intermediate states are skipped.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        private AssignerRegularity currentRegularity;

        private int currentRegular;

        private string currentFunctionGroupName;

        /// <summary>
        /// Fixed path used in place of the queued one whenever a request was queued in test mode.
        /// </summary>
        private readonly string testFunctionGroupName;

        private readonly int testRegular;

        private readonly AssignerRegularity testRegularity;

        private ActivatorResolver.AssignRequest pendingRequest;

        private bool inTestMode;

        public bool InTestMode
        {
            get
            {
                return this.inTestMode;
            }
            set
            {
                this.inTestMode = value;
            }
        }

        /// <summary>
        /// Resolves the target pane site first and throws ArgumentException if ToolbarStack returns
        /// none for the group, before any thread or control exists. The worker starts before the
        /// controls are registered, but it blocks on assignEvent until something queues a request.
        /// </summary>
        public ActivatorResolver(string groupName, AssignerRegularity regularity, int regular, int index, NetworkFunctionId networkFunction, Dictionary<string, string> tileFunctions, string testFunctionGroupName, AssignerRegularity testRegularity, int testRegular)
        {
            this.testFunctionGroupName = testFunctionGroupName;
            this.testRegularity = testRegularity;
            this.testRegular = testRegular;
            ControlGroupId groupId = new ControlGroupId(groupName, regularity, regular, index);
            this.paneSite = Singleton<ToolbarStack>.Instance.ProcessQueue(groupId);
            if (this.paneSite == null)
            {
                ActivatorResolver.trace.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", new object[]
				{
					groupId
				});
                throw new ArgumentException("TileSwitchedSelectedPathGroupAssigner: Cannot find control group " + groupId);
            }
            // A background thread does not keep the process alive; its loop never exits on its
            // own.
            Thread thread = new Thread(new ThreadStart(this.AssignLoop));
            thread.IsBackground = true;
            thread.Name = string.Format("TileSwitchedSelectedPathGroupAssigner {0} Assign Thread", groupName);
            Thread thread2 = thread;
            // The thread object goes to ControlProviderPaneSite.DisconnectServer before Start, and
            // AssignLoop calls the parameterless overload again on the thread itself.
            ControlProviderPaneSite.DisconnectServer(thread2);
            thread2.Start();
            // The switch control is named after the network function and bound to it; its
            // DisplayChanged events supply the regularity and regular of the path.
            this.switchControl = new EventAssignerControl("SwitchGroupAssigner" + networkFunction.Name, AssignerRegularity.Switch, 0, 0);
            this.switchControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnSwitchDisplayChanged);
            Assigner.TheAssigner.AssignById(this.switchControl.Id, AssignerControlLocation.Primary, networkFunction, networkFunction.Location);
            // Each tileFunctions key becomes a control named key + "Control", bound to the Tile
            // function of that key. For example, the entry ("Tile1", "GroupA") creates
            // "Tile1Control", and when it lights, the current function group becomes "GroupA".
            foreach (KeyValuePair<string, string> current in tileFunctions)
            {
                string text = current.Key;
                string id = text + "Control";
                EventAssignerControl eventAssignerControl = new EventAssignerControl(id, AssignerRegularity.Switch, 0, 0);
                this.tileControls.Add(eventAssignerControl, current.Value);
                eventAssignerControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnTileDisplayChanged);
                Assigner.TheAssigner.AssignById(eventAssignerControl.Id, AssignerControlLocation.Primary, new FunctionId(text, AssignerRegularity.Tile, 0, 0), AssignerFunctionLocation.Primary);
            }
        }

        /// <summary>
        /// Moves between the fixed test path and the live path, and requests an assignment only
        /// when the mode actually changes, so repeated calls with the same value do nothing.
        /// </summary>
        public void UnregisterProcess(bool testMode)
        {
            if (this.InTestMode == testMode)
            {
                return;
            }
            this.InTestMode = testMode;
            this.QueueAssign();
        }

        private void OnSwitchDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            // Only a RegularityRegularValueEventArgs whose pair differs from the stored one
            // counts; other argument types and repeated values are dropped without tracing.
            if (regularityRegularValueEventArgs != null && (regularityRegularValueEventArgs.Regularity != this.currentRegularity || regularityRegularValueEventArgs.Regular != this.currentRegular))
            {
                lock (this.stateLock)
                {
                    this.currentRegularity = regularityRegularValueEventArgs.Regularity;
                    this.currentRegular = regularityRegularValueEventArgs.Regular;
                }
                this.QueueAssign();
            }
        }

        private void OnTileDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs != null)
            {
                // Off and any other LED state are ignored without tracing; only turning on selects
                // a group.
                if (ledValueEventArgs.LedStatus == LedStatus.On)
                {
                    EventAssignerControl eventAssignerControl = sender as EventAssignerControl;
                    if (eventAssignerControl != null)
                    {
                        string text;
                        // A known tile updates the group name and queues an assignment; a sender
                        // that was not created in the constructor is traced as unregistered.
                        if (this.tileControls.TryGetValue(eventAssignerControl, out text))
                        {
                            lock (this.stateLock)
                            {
                                this.currentFunctionGroupName = text;
                            }
                            this.QueueAssign();
                            return;
                        }
                        ActivatorResolver.trace.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unregistered control {0}", new object[]
						{
							eventAssignerControl
						});
                        return;
                    }
                    else
                    {
                        ActivatorResolver.trace.TraceEvent(TraceEventType.Error, 0, "Received switch control input from unknown control type: {0}", new object[]
						{
							sender.GetType()
						});
                    }
                }
            }
            else
            {
                ActivatorResolver.trace.TraceEvent(TraceEventType.Error, 0, "Received unsupported switch control input type: {0}", new object[]
				{
					e.GetType()
				});
            }
        }

        /// <summary>
        /// Captures the test flag at queue time together with the path, so each request reflects
        /// the mode in force when it was queued rather than when the worker gets to it.
        /// </summary>
        private void QueueAssign()
        {
            lock (this.requestLock)
            {
                this.pendingRequest.TestMode = this.InTestMode;
                this.pendingRequest.FunctionGroupName = this.currentFunctionGroupName;
                this.pendingRequest.Regularity = this.currentRegularity;
                this.pendingRequest.Regular = this.currentRegular;
            }
            this.assignEvent.Set();
        }

        /// <summary>
        /// Worker body: waits for a signal, copies the newest request, and applies it to the pane
        /// site.
        /// </summary>
        private void AssignLoop()
        {
            ControlProviderPaneSite.DisconnectServer();
            ActivatorResolver.AssignRequest other = default(ActivatorResolver.AssignRequest);
            // WaitOne with no timeout only returns true, so this loop runs for the life of the
            // process.
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.requestLock)
                    {
                        other.CopyFrom(this.pendingRequest);
                    }
                    string text;
                    AssignerRegularity assignerRegularity;
                    int location;
                    // In test mode, the three test values from the constructor replace the queued
                    // name, regularity and regular entirely.
                    if (other.TestMode)
                    {
                        text = this.testFunctionGroupName;
                        assignerRegularity = this.testRegularity;
                        location = this.testRegular;
                    }
                    else
                    {
                        text = other.FunctionGroupName;
                        assignerRegularity = other.Regularity;
                        location = other.Regular;
                    }
                    // The Blank check uses the chosen regularity, so in test mode it checks the
                    // test regularity rather than the queued path.
                    if (text != null && assignerRegularity != AssignerRegularity.Blank)
                    {
                        FunctionGroupId functionGroupId = new FunctionGroupId(text, assignerRegularity, location, 0);
                        Singleton<ToolbarStack>.Instance.CopyCommand(this.paneSite, functionGroupId);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is traced and the loop continues, so later requests are still
                    // served.
                    ActivatorResolver.trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
