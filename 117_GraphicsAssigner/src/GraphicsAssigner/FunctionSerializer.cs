/*
 * Keeps one pane site showing the function group that matches the regularity and regular reported
 * by an Automatic control bound to a network function. OnDisplayChanged stores each new pair in
 * firstOptions and activeCancel and calls the virtual DisconnectBookmark, whose base version
 * copies the pair into pendingRequest and signals a background worker. AssignLoop builds a
 * FunctionGroupId from the fixed group name, falling back to a default group for Blank. It
 * resolves that id through the ToolbarStack singleton and either applies the result to the pane
 * site or hides its selection. Derived classes hook in through IncreasePane and
 * DisconnectBookmark.
 */
using System;
using System.Diagnostics;
using System.Threading;
using GraphicsAssigner.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class FunctionSerializer
    {
        /// <summary>
        /// Snapshot of the pair, copied under requestLock so the worker never mixes two updates.
        /// </summary>
        private struct AssignRequest
        {
            public AssignerRegularity Regularity;

            public int Regular;

            public void CopyFrom(AssignRequest other)
            {
                this.Regularity = other.Regularity;
                this.Regular = other.Regular;
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RegularityRegularGroupAssigner", true);

        private readonly object requestLock = new object();

        private readonly PaneSite paneSite;
        private readonly string functionGroupName;

        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        /// <summary>
        /// Group shown when the regularity is Blank; when it is null, a Blank request hides the
        /// selection.
        /// </summary>
        private readonly FunctionGroupId defaultFunctionGroup;

        private FunctionSerializer.AssignRequest pendingRequest;

        /// <summary>
        /// Last regularity and regular received from idMap, shared with derived classes;
        /// activeCancel starts at -1 so that the first real event registers as a change.
        /// </summary>
        protected AssignerRegularity firstOptions;

        protected int activeCancel = -1;

        protected readonly AutoEventAssignerControl idMap;

        /// <summary>
        /// When set, it replaces the regular from every event in the worker.
        /// </summary>
        private readonly int? fixedRegular;
        public FunctionSerializer(string groupName, AssignerRegularity regularity, int regular, string functionGroupName, NetworkFunctionId networkFunction, FunctionGroupId defaultFunctionGroup = null, int? fixedRegular = null)
        {
            this.defaultFunctionGroup = defaultFunctionGroup;
            this.fixedRegular = fixedRegular;
            ControlGroupId groupId = new ControlGroupId(groupName, regularity, regular, 0);
            this.paneSite = PRIRORA.UtilsLib.Singleton<ToolbarStack>.Instance.ProcessQueue(groupId);
            if (this.paneSite == null)
            {
                FunctionSerializer.trace.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", new object[]
				{
					groupId
				});
                throw new ArgumentException("RegularityRegularGroupAssigner: Cannot find control group " + groupId);
            }
            this.functionGroupName = functionGroupName;
            Thread newThread = new Thread(new ThreadStart(this.AssignLoop));
            newThread.IsBackground = true;
            newThread.Name = string.Format("SelectedPathGroupAssigner {0} Assign Thread", groupName);
            Thread thread = newThread;
            ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();
            // The Automatic control drives both the prepare hook and display changes; it is bound
            // to the network function through the control-object overload of AssignById.
            this.idMap = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            this.idMap.PrepareChanged += new EventHandler<PrepareEventArgs>(this.IncreasePane);
            this.idMap.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnDisplayChanged);
            Assigner.TheAssigner.AssignById(this.idMap, networkFunction, networkFunction.Location);
        }

        /// <summary>
        /// Hook for PrepareChanged, which does nothing in this class; overrides should call it.
        /// </summary>
        protected virtual void IncreasePane(object sender, PrepareEventArgs e)
        {
        }

        /// <summary>
        /// Runs after the pair has been updated; the base version queues an assignment, so
        /// overrides must call it or no assignment happens.
        /// </summary>
        protected virtual void DisconnectBookmark()
        {
            this.QueueAssign();
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            // A change in either value counts; an identical pair is ignored.
            if (regularityRegularValueEventArgs != null && (regularityRegularValueEventArgs.Regularity != this.firstOptions || regularityRegularValueEventArgs.Regular != this.activeCancel))
            {
                this.firstOptions = regularityRegularValueEventArgs.Regularity;
                this.activeCancel = regularityRegularValueEventArgs.Regular;
                this.DisconnectBookmark();
            }
        }

        private void QueueAssign()
        {
            lock (this.requestLock)
            {
                this.pendingRequest.Regularity = this.firstOptions;
                this.pendingRequest.Regular = this.activeCancel;
            }
            this.assignEvent.Set();
        }

        private void AssignLoop()
        {
            ControlProviderPaneSite.DisconnectServer();
            FunctionSerializer.AssignRequest other = default(FunctionSerializer.AssignRequest);
            // WaitOne with no timeout only returns true; the auto-reset event makes several queued
            // requests collapse into one pass that uses the latest pair.
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.requestLock)
                    {
                        other.CopyFrom(this.pendingRequest);
                    }
                    FunctionGroupId functionGroupId;
                    // For example, with fixedRegular 3, an event of (Switch, 7) builds
                    // FunctionGroupId(functionGroupName, Switch, 3, 0); without fixedRegular it
                    // would use 7.
                    if (other.Regularity != AssignerRegularity.Blank)
                    {
                        int num = this.fixedRegular ?? other.Regular;
                        functionGroupId = new FunctionGroupId(this.functionGroupName, other.Regularity, num, 0);
                    }
                    else
                    {
                        functionGroupId = this.defaultFunctionGroup;
                    }
                    ComponentSet componentSet;
                    // An id that ToolbarStack cannot resolve is traced; a null id, from Blank with
                    // no default group, is not.
                    if (functionGroupId != null)
                    {
                        componentSet = Singleton<ToolbarStack>.Instance.UncheckWindow(functionGroupId);
                        if (componentSet == null)
                        {
                            FunctionSerializer.trace.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", new object[]
							{
								functionGroupId
							});
                        }
                    }
                    else
                    {
                        componentSet = null;
                    }
                    // Both failure cases end in HideSelection, so the pane never keeps showing the
                    // previous group after an unresolvable request.
                    if (componentSet != null)
                    {
                        Singleton<ToolbarStack>.Instance.CopyCommand(this.paneSite, componentSet);
                    }
                    else
                    {
                        Singleton<ToolbarStack>.Instance.HideSelection(this.paneSite);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are traced and the loop continues serving later requests.
                    FunctionSerializer.trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
