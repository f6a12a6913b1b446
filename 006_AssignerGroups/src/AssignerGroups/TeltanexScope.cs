/*
 * Queues control-to-function assignments and carries them out on a background thread started by
 * the constructor. FormatLine stores each request under the control's HashU64 and signals the
 * worker. The worker swaps out the whole dictionary under pendingLock and then calls AssignById
 * for each entry outside the lock. Requests for the same control made before the worker takes the
 * batch collapse into the last one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class TeltanexScope
    {
        /// <summary>
        /// Null when nothing is pending; FormatLine creates it on demand and the worker takes it
        /// whole.
        /// </summary>
        private Dictionary<UInt64, PendingAssignment> pendingAssignments;

        /// <summary>
        /// An auto-reset event: several Set calls before a wait release only one WaitOne, which is
        /// enough because that pass takes every pending entry.
        /// </summary>
        private readonly AutoResetEvent pendingSignal = new AutoResetEvent(false);

        private readonly object pendingLock = new object();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupContentAssigner");

        public TeltanexScope()
        {
            Thread thread = new Thread(ProcessAssignments)
            {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public void FormatLine(NetworkControlId controlId, NetworkFunctionId functionId)
        {
            PendingAssignment value = new PendingAssignment(controlId, functionId);
            lock (pendingLock)
            {
                // A later request for the same control replaces the earlier one; assigning C to F1
                // and then F2 before processing performs only C to F2.
                if (pendingAssignments != null && pendingAssignments.ContainsKey(controlId.HashU64))
                {
                    pendingAssignments[controlId.HashU64] = value;
                }
                else
                {
                    if (pendingAssignments == null)
                    {
                        pendingAssignments = new Dictionary<UInt64, PendingAssignment>();
                    }
                    pendingAssignments.Add(controlId.HashU64, value);
                }
            }
            this.pendingSignal.Set();
        }

        private void ProcessAssignments()
        {
            ThreadManager.Add();
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                pendingSignal.WaitOne();
                Dictionary<UInt64, PendingAssignment> dictionary;
                lock (pendingLock)
                {
                    dictionary = pendingAssignments;
                    pendingAssignments = null;
                }
                // The dictionary is null when a Set arrives after an earlier swap had already
                // taken the entry it announced.
                if (dictionary == null)
                {
                    continue;
                }
                foreach (KeyValuePair<UInt64, PendingAssignment> item in dictionary)
                {
                    // A try around each entry keeps one failing assignment from stopping the rest
                    // of the batch; the exception is traced as an error.
                    try
                    {
                        NetworkControlId controlId = item.Value.Control;
                        NetworkFunctionId functionId = item.Value.Function;
                        Assigner.TheAssigner.AssignById(controlId, controlId.Location, functionId, functionId.Location);
                    }
                    catch (Exception exception)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", exception.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// An immutable pair of the control and function ids for one queued assignment.
        /// </summary>
        private class PendingAssignment
        {
            private readonly NetworkControlId control;

            private readonly NetworkFunctionId function;

            public PendingAssignment(NetworkControlId control, NetworkFunctionId function)
            {
                this.control = control;
                this.function = function;
            }

            public NetworkControlId Control
            {
                get
                {
                    return control;
                }
            }

            public NetworkFunctionId Function
            {
                get
                {
                    return function;
                }
            }
        }
    }
}
