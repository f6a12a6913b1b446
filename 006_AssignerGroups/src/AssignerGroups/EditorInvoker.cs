/*
 * Queues control-to-function assignments from any thread and applies them on one background worker
 * thread. CopyBuilder stores the newest pair for each control id in a shared dictionary under a
 * lock and then sets an auto-reset event. The worker started by the constructor wakes on that
 * event, takes the whole dictionary and leaves null in its place under the same lock, and then
 * calls Assigner.TheAssigner.AssignById for each entry with no lock held. Requests for one control
 * made before the worker drains the dictionary collapse to the last one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
    internal sealed class EditorInvoker : IDisposable {
        /// <summary>
        /// Read-only pair holding the control id and function id of one pending assignment.
        /// </summary>
        private class PathScope {
            private readonly NetworkControlId lockCache;
            private readonly NetworkFunctionId lastLog;

            public PathScope(NetworkControlId lockCache, NetworkFunctionId lastLog) {
                this.lockCache = lockCache;
                this.lastLog = lastLog;
            }
            public NetworkControlId ControlId {
                get { return this.lockCache; }
            }
            public NetworkFunctionId FunctionId {
                get { return this.lastLog; }
            }
        }

        private static readonly SeverityTraceSource lockCache = new SeverityTraceSource("GroupContentAssigner");
        /// <summary>
        /// Pending assignments keyed by control id, guarded by userDataMap; it is null after each
        /// drain until CopyBuilder creates a new one.
        /// </summary>
        private Dictionary<NetworkControlId, PathScope> parentPath;
        /// <summary>
        /// Because the event auto-resets, several Set calls made before the worker waits give a
        /// single wake, which is enough because each wake drains every pending entry.
        /// </summary>
        private readonly AutoResetEvent lastLog = new AutoResetEvent(false);
        private readonly object userDataMap = new object();

        public EditorInvoker() {
            Thread currentThread = new Thread(this.RegisterTreeNode) {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };

            ThreadManager.Add(currentThread);
            currentThread.Start();
        }


        /// <summary>
        /// Overwrites any pending pair for the same control: calls for control A with F1 and then
        /// F2, made before the worker runs, leave only A with F2 to assign.
        /// </summary>
        public void CopyBuilder(NetworkControlId lockCache, NetworkFunctionId lastLog) {
            PathScope uncommittedEvent = new PathScope(lockCache, lastLog);

            lock (this.userDataMap) {
                if (parentPath != null && parentPath.ContainsKey(lockCache)) {
                    this.parentPath[lockCache] = uncommittedEvent;
                } else {
                    if (this.parentPath == null) {
                        this.parentPath = new Dictionary<NetworkControlId, PathScope>();
                    }
                    this.parentPath.Add(key: lockCache, value: uncommittedEvent);
                }
            }

            // The event is set after the lock is released, so a woken worker does not block on the
            // lock CopyBuilder still holds.
            this.lastLog.Set();
        }


        private void RegisterTreeNode() {
            ThreadManager.Add((string)null);

            // The shutdown flag is checked only after each drain, so the loop ends only once the
            // event has woken it again.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown) {
                this.lastLog.WaitOne();
                Dictionary<NetworkControlId, PathScope> containedControlGroup;

                lock (this.userDataMap) {
                    // Taking the dictionary and nulling the field hands it to the worker alone, so
                    // later requests fill a new dictionary while these assignments run outside the
                    // lock.
                    containedControlGroup = this.parentPath;
                    this.parentPath = null;
                }

                if (containedControlGroup != null) {
                    Dictionary<NetworkControlId, PathScope>.Enumerator enumerator = containedControlGroup.GetEnumerator();
                    while (enumerator.MoveNext()) {
                        KeyValuePair<NetworkControlId, PathScope> kvp = enumerator.Current;

                        try {
                            NetworkControlId controlId = kvp.Value.ControlId;
                            NetworkFunctionId functionId = kvp.Value.FunctionId;

                            Assigner.TheAssigner.AssignById(controlId, controlId.Location, functionId, functionId.Location);
                        } catch (Exception e) {
                            lockCache.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", e);
                            // When the flag is false, the error is only traced and the remaining
                            // entries are still assigned.
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                                throw;
                            }
                        }
                    }
                }
            }
        }

        public void Dispose() {
            this.lastLog?.Dispose();
        }
    }
}
