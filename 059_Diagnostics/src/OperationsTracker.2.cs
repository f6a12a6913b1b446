using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Tracks dispatcher operations from post to completion. An operation is only looked up by
    /// later events if OperationPosted saw it first; unknown operations yield null.
    /// </summary>
    internal sealed class OperationsTracker : IDisposable
    {
        // Default threshold (in milliseconds) above which the completion time of an operation is considered "laggy"
        public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;

        // Contains running operations by their DispatcherOperation instance, which is unique
        // for each operation
        private readonly ConcurrentDictionary<DispatcherOperation, OperationDetails> operations =
            new ConcurrentDictionary<DispatcherOperation, OperationDetails>();

        // Contains OperationsMonitors describing operations which should be monitored
        private readonly OperationsMonitorSet monitors = new OperationsMonitorSet();

        /// <summary>
        /// Guarded by locking on the list itself; readers get a copy through LaggyOperations.
        /// </summary>
        private readonly List<OperationDetails> laggyOperations = new List<OperationDetails>();

        private uint laggyCompletionTimeThresholdMilliseconds;

        // TraceSource instance to trace info on completed operations
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OperationsTracker");

        // Construct an instance with the default threshold (in milliseconds) above which the
        // completion time of an operation is considered "laggy"
        public OperationsTracker()
        {
            LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
        }

        // Gets or sets the threshold (in milliseconds) above which the completion time of an operation is considered "laggy"
        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get { return laggyCompletionTimeThresholdMilliseconds; }

            set { laggyCompletionTimeThresholdMilliseconds = value; }
        }

        // Gets the operation monitors for MethodName-based tracking
        public OperationsMonitorSet Monitors
        {
            get { return monitors; }
        }

        // Gets the operations currently marked as being laggy, minding thread-safety
        public OperationDetails[] LaggyOperations
        {
            get
            {
                lock (laggyOperations)
                {
                    return laggyOperations.ToArray();
                }
            }
        }

        // Resets tracking data
        public void Reset()
        {
            // Operations still in flight are forgotten here, so their later Started or Completed
            // events return null and are never reported as laggy.
            operations.Clear();

            // Empty out all monitors
            foreach (var monitor in monitors.Monitors)
            {
                monitor.Reset();
            }

            // Empty out the laggy operations
            ClearLaggyOperations();
        }

        // Starts tracking a new operation
        public OperationDetails OperationPosted(DispatcherOperation operation)
        {
            var operationDetails = new OperationDetails(operation);

            // Track the operation
            operations.TryAdd(operation, operationDetails);

            // Check if this operation is being monitored by any monitors
            foreach (var monitor in monitors.Monitors)
            {
                monitor.Evaluate(operationDetails);
            }

            return operationDetails;
        }

        // Gets details on a particular DispatcherOperation instance, if it's being tracked
        public OperationDetails OperationStarted(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OperationDetails details;

            if (!operations.TryGetValue(operation, out details))
            {
                // Untracked operation
                return null;
            }

            // Set Start time to be able to calculate execution time at the end of the operation
            details.MarkStarted();

            return details;
        }

        // Gets details on a particular DispatcherOperation instance, if it's being tracked
        public OperationDetails OperationPriorityChanged(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OperationDetails details;

            if (!operations.TryGetValue(operation, out details))
            {
                // Untracked operation
                return null;
            }

            details.UpdatePriority();

            return details;
        }

        // Gets details on a particular DispatcherOperation instance, if it's being tracked
        // This instance in the store is removed since the operation is assumed to be complete
        public OperationDetails OperationCompleted(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OperationDetails details;

            // Removing the entry first ensures a completion is handled only once, even if it races
            // with an abort or a Reset.
            if (!operations.TryRemove(operation, out details))
            {
                // Untracked operation
                return null;
            }

            // The operation has finished execution; trace its completion time
            if (((TraceSource)traceSource).Switch.ShouldTrace(TraceEventType.Verbose))
            {
                ((TraceSource)traceSource).TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} took {1} ms to complete",
                    details.MethodName,
                    details.CompletionTimeMilliseconds);
            }

            // Notify all monitors that the operation has ended
            foreach (var monitor in monitors.Monitors)
            {
                monitor.EndEvaluation(details);
            }

            // If the operation is laggy, mark it as such
            if (details.CompletionTimeMilliseconds > LaggyCompletionTimeThresholdMilliseconds)
            {
                RecordLaggyOperation(details);
            }

            return details;
        }

        // Gets details on a particular DispatcherOperation instance, if it's being tracked
        // This instance in the store is removed since the operation has been aborted
        public OperationDetails OperationAborted(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OperationDetails details;

            // Aborted operations notify the monitors but are never recorded as laggy.
            if (!operations.TryRemove(operation, out details))
            {
                // Untracked operation
                return null;
            }

            // Notify all monitors that the operation has ended
            foreach (var monitor in monitors.Monitors)
            {
                monitor.EndEvaluation(details);
            }

            return details;
        }

        // Clears laggy operations
        public void ClearLaggyOperations()
        {
            lock (laggyOperations)
            {
                laggyOperations.Clear();
            }
        }

        // Records an operation as being laggy
        private void RecordLaggyOperation(OperationDetails details)
        {
            PriroraAssert.Assert(details != null);

            lock (laggyOperations)
            {
                laggyOperations.Add(details);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Disposal only clears the tracking data; the monitors themselves stay in the set.
            Reset();
        }
    }
}
