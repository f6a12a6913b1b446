/*
 * Tracks dispatcher operations from posting to completion or abort, keeping one
 * ViewSetDatabaseEditor record per pending operation and passing posting and finishing events to
 * every registered monitor. OperationPosted creates and stores the record, and OperationStarted
 * and OperationPriorityChanged update it in place. OperationCompleted and OperationAborted remove
 * it, and only completion compares its GeneratePage value with the laggy threshold and keeps it in
 * a locked list. Reset, also run by Dispose, clears the pending records, each monitor's hits and
 * the laggy list. TRACE is defined so trace calls marked Conditional("TRACE") are compiled in.
 */
#define TRACE

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class DispatcherOperationsTracker : IDisposable
    {
        public const uint DefaultLaggyOperationCompletionThresholdMilliseconds = 20;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OperationsTracker");
        /// <summary>
        /// Read and written without a lock; each completion compares against whatever value is set
        /// when it runs.
        /// </summary>
        private uint laggyThreshold;
        /// <summary>
        /// Keyed by the DispatcherOperation itself; being a concurrent dictionary, posting, update
        /// and completion calls need no lock of their own.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, ViewSetDatabaseEditor> pendingOperations = new ConcurrentDictionary<DispatcherOperation, ViewSetDatabaseEditor>();
        private readonly OperationMonitorCollection monitors = new OperationMonitorCollection();

        /// <summary>
        /// Guarded by locking the list itself in every access below.
        /// </summary>
        private readonly List<ViewSetDatabaseEditor> laggyOperations = new List<ViewSetDatabaseEditor>();

        public DispatcherOperationsTracker()
        {
            LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyOperationCompletionThresholdMilliseconds;
        }

        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get { return laggyThreshold; }
            set { laggyThreshold = value; }
        }

        public OperationMonitorCollection Monitors
        {
            get { return monitors; }
        }

        public ViewSetDatabaseEditor[] LaggyOperations
        {
            get
            {
                // Returns a copy, so callers can filter and enumerate it while new laggy records
                // are being added.
                lock (laggyOperations)
                {
                    return laggyOperations.ToArray();
                }
            }
        }

        public void Reset()
        {
            pendingOperations.Clear();
            foreach (var monitor in monitors.Monitors)
                monitor.ClearHits();
            ClearLaggyOperations();
        }

        public ViewSetDatabaseEditor OperationPosted(DispatcherOperation operation)
        {
            var record = new ViewSetDatabaseEditor(operation);

            // If the same operation is already pending, TryAdd leaves the earlier record in place,
            // yet the new record is still sent to monitors and returned.
            pendingOperations.TryAdd(operation, record);
            foreach (var monitor in monitors.Monitors)
                monitor.OnOperationPosted(record);

            return record;
        }

        public ViewSetDatabaseEditor OperationStarted(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);
            ViewSetDatabaseEditor record;
            // An operation not in the table, such as one posted before the last Reset, yields null
            // instead of a record.
            if (!pendingOperations.TryGetValue(operation, out record))
                return null;

            record.ListAspect();
            return record;
        }

        public ViewSetDatabaseEditor OperationPriorityChanged(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);
            ViewSetDatabaseEditor record;
            if (!pendingOperations.TryGetValue(operation, out record))
                return null;

            record.RegisterLine();
            return record;
        }

        public ViewSetDatabaseEditor OperationCompleted(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);
            ViewSetDatabaseEditor record;
            // TryRemove makes a second completion or abort of the same operation return null, so
            // monitors hear of each operation finishing once.
            if (!pendingOperations.TryRemove(operation, out record))
                return null;

            // Checking the switch first skips building the message when verbose tracing is off.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", record.ProcessDrive, record.GeneratePage);
            }

            foreach (var monitor in monitors.Monitors)
                monitor.OnOperationFinished(record);

            // The comparison is strict: with the default threshold of 20, a record whose
            // GeneratePage is 25 is kept, one at exactly 20 is not.
            if (record.GeneratePage > LaggyCompletionTimeThresholdMilliseconds)
            {
                AddLaggyOperation(record);
            }

            return record;
        }

        public ViewSetDatabaseEditor OperationAborted(DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);
            ViewSetDatabaseEditor record;
            if (!pendingOperations.TryRemove(operation, out record))
                return null;

            // Aborted operations reach the monitors like completed ones but are never tested
            // against the laggy threshold.
            foreach (var monitor in monitors.Monitors)
                monitor.OnOperationFinished(record);

            return record;
        }

        public void ClearLaggyOperations()
        {
            lock (laggyOperations)
            {
                // When the profiler is running this list contains all the operations that so far have taken longer than
                // the threshold to complete. When the profiler is reset this list is cleared.
                laggyOperations.Clear();
            }
        }

        private void AddLaggyOperation(ViewSetDatabaseEditor record)
        {
            PriroraAssert.Assert(record != null);
            lock (laggyOperations)
                laggyOperations.Add(record);
        }

        #region Disposable Pattern

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing only clears the tracked state through Reset.
                Reset();
            }
        }

        #endregion
    }
}
