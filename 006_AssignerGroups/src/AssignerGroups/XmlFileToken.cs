/*
 * Applies control-to-function assignments on a background thread that the constructor starts.
 * BatchBuildMemory records a pending assignment for each control id under a lock and signals the
 * worker. AssignmentLoop wakes, takes and clears the whole pending dictionary under the same lock,
 * then calls AssignById for each entry outside the lock.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Threading;
namespace PRIRORA.AssignerGroups
{
    internal class XmlFileToken
    {
        private readonly AutoResetEvent assignmentSignal = new AutoResetEvent (false);
        private readonly object pendingLock = new object ();

        private Dictionary<NetworkControlId, PendingAssignment> pendingAssignments;

        public XmlFileToken ()
        {
            // IsBackground lets the process exit without waiting for this thread.
            Thread worker = new Thread(AssignmentLoop)
            {
                IsBackground = true,
                Name         = "Grouping Make Assignment",
                Priority     = ThreadPriority.Normal
            };

            ThreadManager.Add (worker);
            worker.Start       ();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource ("GroupContentAssigner");

        public void BatchBuildMemory (NetworkControlId controlId, NetworkFunctionId functionId)
        {
            PendingAssignment newObj = new PendingAssignment (controlId, functionId);

            lock (pendingLock)
            {
                // A newer request for the same control replaces the older one. If (c1, f1) and
                // then (c1, f2) arrive before the worker wakes, only c1 to f2 is assigned.
                if (pendingAssignments != null && pendingAssignments.ContainsKey (controlId))
                    pendingAssignments[controlId] = newObj;
                else
                {
                    if (pendingAssignments == null)
                        pendingAssignments = new Dictionary<NetworkControlId, PendingAssignment> ();
                    pendingAssignments.Add (controlId, newObj);
                }
            }

            // Several Set calls before a wait collapse into one wake. That is enough because the
            // worker takes every pending entry at once.
            assignmentSignal.Set ();
        }

        private void AssignmentLoop ()
        {
            ThreadManager.Add ();
            // The shutdown flag is read only before each wait, so a worker already blocked in
            // WaitOne does not see it until another signal arrives.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                assignmentSignal.WaitOne ();

                Dictionary<NetworkControlId, PendingAssignment> data;
                lock (pendingLock)
                {
                    // Swapping in null lets new requests start a fresh dictionary while this batch
                    // is processed without holding the lock.
                    data        = pendingAssignments;
                    pendingAssignments = null;
                }

                if (data != null)
                    foreach (KeyValuePair<NetworkControlId, PendingAssignment> pair in data)
                    {
                        try
                        {
                            NetworkControlId control = pair.Value.ControlId;
                            NetworkFunctionId func    = pair.Value.FunctionId;
                            Assigner.TheAssigner.AssignById (control, control.Location, func, func.Location);
                        }
                        catch (Exception e)
                        {
                            // A failed assignment is traced, and the loop moves on to the
                            // remaining entries.
                            traceSource.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Assignment failed with {0}", e);
                        }
                    }
            }
        }

        private class PendingAssignment
        {
            private readonly NetworkControlId controlId;
            private readonly NetworkFunctionId functionId;

            public PendingAssignment (NetworkControlId controlId, NetworkFunctionId functionId)
            {
                this.controlId = controlId;
                this.functionId = functionId;
            }

            public NetworkControlId ControlId
            {
                get { return controlId; }
            }

            public NetworkFunctionId FunctionId
            {
                get { return functionId; }
            }
        }
    }
}
