/*
 * Queues requests to assign a network function to a network control and applies them on a
 * background worker thread. OpenIcon stores each request in a dictionary keyed by control id,
 * replacing any earlier request for that control, and then signals an auto-reset event. The worker
 * waits on that event, takes the whole dictionary under the lock, and calls
 * Assigner.TheAssigner.AssignById for each entry after releasing the lock. Requests therefore
 * coalesce: if several arrive for one control before the worker takes the batch, only the last one
 * is assigned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerGroups
{
	internal class ActionInfo
	{
		/// <summary>
		/// The thread starts inside the constructor, but field initializers run before the
		/// constructor body, so workAvailable and syncRoot already exist when ProcessAssignments
		/// first runs.
		/// </summary>
		public ActionInfo()
		{
            Thread Value = new Thread(ProcessAssignments);
            Value.IsBackground = true;
            Value.Name = "Grouping Make Assignment";
            Value.Priority = ThreadPriority.Normal;
            PRIRORA.UtilsLib.ThreadManager.Add(Value);
            Value.Start();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GroupContentAssigner");

        public void OpenIcon(NetworkControlId controlId, NetworkFunctionId functionId)
        {
            PendingAssignment assignment = new PendingAssignment(controlId, functionId);
            lock (this.syncRoot)
            {
                // Overwriting the entry keeps only the newest function for a control that is
                // already waiting in the current batch.
                if (this.pending != null && this.pending.ContainsKey(controlId))
                {
                    this.pending[controlId] = assignment;
                }
                else
                {
                    // The worker sets pending to null each time it takes a batch, so the next
                    // request starts a fresh dictionary.
                    if (this.pending == null)
                    {
                        this.pending = new Dictionary<NetworkControlId, PendingAssignment>();
                    }
                    this.pending.Add(controlId, assignment);
                }
            }
            // The signal is raised after the lock is released. Several calls before the worker
            // wakes leave a single signal, but all of their requests are in the same dictionary,
            // so none is lost.
            this.workAvailable.Set();
        }
        private void ProcessAssignments()
        {
            PRIRORA.UtilsLib.ThreadManager.Add();
            while (!PRIRORA.UtilsLib.LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                this.workAvailable.WaitOne();
                Dictionary<NetworkControlId, PendingAssignment> dictionary;
                lock (this.syncRoot)
                {
                    // The batch is swapped out under the lock so that the assignment calls run
                    // without holding it, and new requests go into a new dictionary.
                    dictionary = this.pending;
                    this.pending = null;
                }
                // This can be null: the worker may take a batch before the matching Set call, and
                // the next wake-up then finds nothing pending.
                if (dictionary != null)
                {
                    foreach (KeyValuePair<NetworkControlId, PendingAssignment> keyValuePair in dictionary)
                    {
                        // Each assignment has its own try block, so a failure is logged and the
                        // rest of the batch is still processed.
                        try
                        {
                            NetworkControlId controlId = keyValuePair.Value.ControlId;
                            NetworkFunctionId functionId = keyValuePair.Value.FunctionId;
                            Assigner.TheAssigner.AssignById(controlId, controlId.Location, functionId, functionId.Location);
                        }
                        catch (Exception arg)
                        {
                            ActionInfo.traceSource.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", new object[] {
                            arg
                        });
                        }
                    }
                }
            }
        }
        readonly AutoResetEvent workAvailable = new AutoResetEvent(false);
        readonly object syncRoot = new object();
        Dictionary<NetworkControlId, PendingAssignment> pending;
        class PendingAssignment
        {
            public PendingAssignment(NetworkControlId controlId, NetworkFunctionId functionId) { this.controlId = controlId; this.functionId = functionId; }
            public NetworkControlId ControlId
            {
                get
                {
                    return this.controlId;
                }
            }
            public NetworkFunctionId FunctionId
            {
                get
                {
                    return this.functionId;
                }
            }
            readonly NetworkControlId controlId;
            readonly NetworkFunctionId functionId;
        }
	}
}
