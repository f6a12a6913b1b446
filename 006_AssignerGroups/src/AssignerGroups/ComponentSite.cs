/*
 * Queues requests to assign a function to a control and carries them out on a background worker
 * thread, so the caller never waits for the assignment itself. AddSelection stores the request in
 * a dictionary keyed by control, under syncLock, and signals an auto-reset event. The worker loop
 * waits on that event, takes the whole dictionary away under the same lock, and then calls
 * Assigner.TheAssigner.AssignById for each entry outside the lock. Failures are only traced. A
 * newer request for a control replaces an older one that has not been processed yet.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
// ReSharper disable ExceptionNotDocumented

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Performs assignment such that it doesn't lock the GUI.
    /// </summary>
    internal class ComponentSite
    {
        /// <summary>
        /// Immutable pair holding the control and the function to be assigned to it.
        /// </summary>
        private class PendingAssignment
        {
            private readonly NetworkControlId controlId;
            private readonly NetworkFunctionId functionId;

            public PendingAssignment(NetworkControlId controlId, NetworkFunctionId functionId)
            {
                this.controlId = controlId;
                this.functionId = functionId;
            }
            public NetworkControlId ControlId
            {
                get
                {
                    return controlId;
                }
            }

            public NetworkFunctionId FunctionId
            {
                get
                {
                    return functionId;
                }
            }
        }
        /// <summary>
        /// Null while no work is pending. AddSelection creates it when needed, and the worker takes
        /// it over whole, so each batch has its own dictionary.
        /// </summary>
        private Dictionary<NetworkControlId, PendingAssignment> pendingAssignments;
        /// <summary>
        /// One Set wakes one wait. Several AddSelection calls before the worker wakes give a single
        /// wake-up, which is enough because the worker takes every pending entry at once.
        /// </summary>
        private readonly AutoResetEvent workAvailable = new AutoResetEvent(false);
        private readonly object syncLock = new object();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupContentAssigner");

        /// <summary>
        /// The worker is a background thread, so it does not keep the process alive when the
        /// application exits.
        /// </summary>
        public ComponentSite()
        {
            Thread thread = new Thread(AssignmentLoop)
            {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public void AddSelection(NetworkControlId controlId, NetworkFunctionId functionId)
        {
            var node = new PendingAssignment(controlId, functionId);
            lock (syncLock)
            {
                // If control A is queued for F1 and then for F2 before the worker runs, only the A
                // to F2 assignment is made.
                if (pendingAssignments != null && pendingAssignments.ContainsKey(controlId))
                {
                    pendingAssignments[controlId] = node;
                }
                else
                {
                    if (pendingAssignments == null)
                    {
                        pendingAssignments = new Dictionary<NetworkControlId, PendingAssignment>();
                    }
                    pendingAssignments.Add(controlId, node);
                }
            }
            // The event is signalled after the lock is released, so the worker can take the lock
            // at once when it wakes.
            this.workAvailable.Set();
        }

        private void AssignmentLoop()
        {
            ThreadManager.Add();

            // Shutdown is checked only between batches, and a worker blocked in WaitOne stays
            // blocked until the next Set.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                workAvailable.WaitOne();
                Dictionary<NetworkControlId, PendingAssignment> queue;
                lock (syncLock)
                {
                    // After this swap, later AddSelection calls start a new dictionary, so
                    // concurrent adds never touch the one being enumerated below.
                    queue = pendingAssignments;
                    pendingAssignments = null;
                }

                if (queue != null)
                {
                    foreach (var pair in queue)
                    {
                        // Each assignment has its own try block, so one failing assignment does
                        // not stop the rest of the batch.
                        try
                        {
                            NetworkControlId controlId = pair.Value.ControlId;
                            NetworkFunctionId functionId = pair.Value.FunctionId;

                            Assigner.TheAssigner.AssignById(controlId, controlId.Location, functionId
                                                            , functionId.Location); //No way to get feedback
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex);
                        }
                    }
                }
            }
        }
    }
}
