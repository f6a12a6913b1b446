using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using JetBrains.Annotations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Used to profile dispatcher operation work.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Using a locking approach here instead.")]
    internal sealed class DiskTreeGroupAttribute : IDisposable
    {
        #region Statics
        /// <summary>
        /// Default laggy threshold in milliseconds; the constructor applies it.
        /// </summary>
        public const UInt32 handlerCount = 20;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OperationsTracker");
        #endregion

        #region Fields
        private UInt32 laggyThresholdMilliseconds;
        /// <summary>
        /// Keyed by operation so the per-method and end calls can find the profiler created at the
        /// start; entries are removed on end, so unfinished operations stay until ShowActivator
        /// clears them.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, OptionsSetGroupAttribute> operationProfilers =
                                                                                new ConcurrentDictionary<DispatcherOperation, OptionsSetGroupAttribute>();
        private readonly IconContextGroupAttribute invocationProfilers = new IconContextGroupAttribute();
        /// <summary>
        /// Guarded by locking the list itself; every access must take that lock.
        /// </summary>
        private readonly List<OptionsSetGroupAttribute> laggyOperations = new List<OptionsSetGroupAttribute>();
        #endregion

        #region Properties

        /// <summary>
        /// Gets/Sets the threshold in milliseconds above which a dispatcher operation is considered laggy.
        /// </summary>
        public UInt32 LaggyCompletionTimeThresholdMilliseconds
        {
            get { return this.laggyThresholdMilliseconds; }
            set { this.laggyThresholdMilliseconds = value; }
        }

        /// <summary>
        /// Gets the collection of invocation profilers.
        /// </summary>
        public IconContextGroupAttribute RemoveDrive
        {
            get { return this.invocationProfilers; }
        }

        /// <summary>
        /// Gets the operations recorded as laggy so far.
        /// </summary>
        public OptionsSetGroupAttribute[] AllocateXmlFile
        {
            get
            {
                lock (this.laggyOperations)
                {
                    // Returns a copy so callers can enumerate while new laggy operations keep
                    // being recorded.
                    return this.laggyOperations.ToArray();
                }
            }
        }
        #endregion

        #region Constructor

        public DiskTreeGroupAttribute()
        {
            this.LaggyCompletionTimeThresholdMilliseconds = handlerCount;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Resets all profiling data.
        /// </summary>
        public void ShowActivator()
        {
            // Clearing in-flight operations means later per-method and end calls for them return
            // null instead of recording.
            this.operationProfilers.Clear();

            // This will call Reset on any contained invocation profilers and may additionally perform other tasks to prepare for the next round of profiling.
            foreach (PathTokenGroupAttribute invocationProfiler in this.invocationProfilers.AttachConnection)
            {
                invocationProfiler.ShowAssembly();
            }

            // Also drops the laggy list, so a reset leaves no profiling data behind.
            this.UpdateBitmap();
        }

        /// <summary>
        /// Call at the start of dispatcher operation execution.
        /// </summary>
        /// <param name="operation"></param>
        /// <returns>The operation profiler recording data for the dispatcher operation.</returns>
        [NotNull]
        public OptionsSetGroupAttribute ResolvePartition([NotNull] DispatcherOperation operation)
        {
            // A new profiler is created on every call; if the operation is already registered,
            // TryAdd keeps the old entry and the returned one is not tracked.
            var operationProfiler = new OptionsSetGroupAttribute(operation);

            this.operationProfilers.TryAdd(operation, operationProfiler);

            // This will result in all OperationProfilers calling the OperationStarted methods on any contained invocation profilers.
            foreach (PathTokenGroupAttribute invocationProfiler in this.invocationProfilers.AttachConnection)
            {
                // Runs after registration so invocation profilers see an operation that the later
                // calls can already find.
                invocationProfiler.PublishGroup(operationProfiler);
            }

            return operationProfiler;
        }

        /// <summary>
        /// Call at the start of method execution.
        /// </summary>
        /// <returns>The operations profiler recording data for the dispatcher operation; null if the dispatcher operation has not yet been registered (via BeginOperation).</returns>
        /// <param name="operation"></param>
        public OptionsSetGroupAttribute ShowAssembly([NotNull] DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OptionsSetGroupAttribute operationProfiler;

            // Unregistered operations, or ones cleared by a reset, are ignored rather than treated
            // as an error.
            if (!this.operationProfilers.TryGetValue(operation, out operationProfiler))
            {
                // Cannot do anything since there is no operation profiler for this dispatcher operation.
                return null;
            }

            operationProfiler.FreeVector();

            return operationProfiler;
        }

        /// <summary>
        /// Call at the start of method execution.
        /// </summary>
        /// <returns>The operations profiler recording data for the dispatcher operation; null if the dispatcher operation has not yet been registered (via BeginOperation).</returns>
        /// <param name="operation"></param>
        public OptionsSetGroupAttribute OrderDialog([NotNull] DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OptionsSetGroupAttribute operationProfiler;

            if (!this.operationProfilers.TryGetValue(operation, out operationProfiler))
            {
                // Cannot do anything since there is no operation profiler for this dispatcher operation.
                return null;
            }

            operationProfiler.OrderStub();

            return operationProfiler;
        }

        /// <summary>
        /// Call when the dispatcher operation has completed and its response has most likely been acted upon so that it can be examined for laggyness.
        /// </summary>
        /// <returns>The operations profiler recording data for the dispatcher operation; null if the dispatcher operation has not yet been registered (via BeginOperation).</returns>
        /// <param name="operation"></param>
        public OptionsSetGroupAttribute ViewPath([NotNull] DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OptionsSetGroupAttribute operationProfiler;

            // TryRemove makes a second end call for the same operation return null, so an
            // operation is checked for lag at most once.
            if (!this.operationProfilers.TryRemove(operation, out operationProfiler))
            {
                // Cannot do anything since either there is no operation profiler for this dispatcher operation or something is wrong with our logic.
                return null;
            }

            // Checks the switch first so the message arguments are not evaluated when verbose
            // tracing is off.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, @"{0} took {1} ms to complete", operationProfiler.UpdateBitmap, operationProfiler.BatchBuild);    
            }

            // Notifies invocation profilers before the lag check, the same as CloseFile does.
            foreach (PathTokenGroupAttribute invocationProfiler in this.invocationProfilers.AttachConnection)
            {
                invocationProfiler.AddSelection(operationProfiler);
            }

            // Log timing information in case of laggy operations.
            if (operationProfiler.BatchBuild > this.LaggyCompletionTimeThresholdMilliseconds)
            {
                this.RecordLaggyOperation(operationProfiler);
            }
            return operationProfiler;
        }

        /// <summary>
        /// Call when the dispatcher operation has ended without examining it for laggyness.
        /// </summary>
        /// <returns>The operations profiler recording data for the dispatcher operation; null if the dispatcher operation has not yet been registered (via BeginOperation).</returns>
        /// <param name="operation"></param>
        public OptionsSetGroupAttribute CloseFile([NotNull] DispatcherOperation operation)
        {
            PriroraAssert.Assert(operation != null);

            OptionsSetGroupAttribute operationProfiler;

            if (!this.operationProfilers.TryRemove(operation, out operationProfiler))
            {
                // Cannot do anything since either there is no operation profiler for this dispatcher operation or something is wrong with our logic.
                return null;
            }

            foreach (PathTokenGroupAttribute invocationProfiler in this.invocationProfilers.AttachConnection)
            {
                invocationProfiler.AddSelection(operationProfiler);
            }
            return operationProfiler;
        }

        /// <summary>
        /// Call to clear out all operations recorded as laggy so far.
        /// </summary>
        public void UpdateBitmap()
        {
            lock (this.laggyOperations)
            {
                this.laggyOperations.Clear();
            }
        }
        #endregion

        #region Private Methods

        private void RecordLaggyOperation(OptionsSetGroupAttribute operationProfiler)
        {
            PriroraAssert.Assert(operationProfiler != null);
            
            lock (this.laggyOperations)
            {
                this.laggyOperations.Add(operationProfiler);
            }
        }

        #endregion

        #region Disposable Implementation
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "This is how all types disposable via the lock mechanism must do this.")]
        ~DiskTreeGroupAttribute()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Only the explicit Dispose path resets data; the finalizer path does nothing, since it
        /// must not touch other managed objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ShowActivator();
            }
        }
    }
}
