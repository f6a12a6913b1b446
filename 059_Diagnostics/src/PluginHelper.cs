/*
 * Follows each dispatcher operation from posting to completion or cancellation, keyed by its
 * DispatcherOperation. RecordPostedOperation creates the ConnectionSet and shows it to every
 * monitor. CompletePostedOperation and AbortPostedOperation update that entry in place.
 * RecordCompletedOperation and AbortCancelledOperation remove it and report it to monitors as
 * completed, but only RecordCompletedOperation compares its time with the threshold and may add it
 * to the laggy list. Calls for an operation that was never recorded, or was already removed or
 * reset away, return null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Tracks all profiling operations.
    /// </summary>
    /// <remarks>Thread-safe.</remarks>
    internal sealed class PluginHelper : IDisposable
    {
        #region Public Constants

        public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;

        #endregion // Public Constants

        #region Private Fields

        private static readonly SeverityTraceSource _tracer =
            new SeverityTraceSource("OperationsTracker");

        /// <summary>
        /// An entry lives from RecordPostedOperation until RecordCompletedOperation,
        /// AbortCancelledOperation or ResetMonitoring removes it.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, ConnectionSet> _ops =
            new ConcurrentDictionary<DispatcherOperation, ConnectionSet>();

        private readonly FormConverter _monitors = new FormConverter();
        private readonly List<ConnectionSet> _laggyCompletedOps = new List<ConnectionSet>();

        private uint _laggyCompletionTimeThresholdMilliseconds;

        #endregion // Private Fields

        #region Constructors

        public PluginHelper()
        {
            // The threshold starts at 20ms, and ResetMonitoring leaves it as it is.
            LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
        }

        ~PluginHelper()
        {
            // From the finalizer the flag is false, so RegisterProcess touches none of the
            // collections.
            RegisterProcess(false);
        }

        #endregion // Constructors

        #region Public Properties

        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get { return _laggyCompletionTimeThresholdMilliseconds; }
            set { _laggyCompletionTimeThresholdMilliseconds = value; }
        }

        public FormConverter Monitors => _monitors;

        public ConnectionSet[] LaggyCompletedOps
        {
            // A copy is made under the lock, so callers can filter and group it without holding
            // the lock.
            get { lock (_laggyCompletedOps) return _laggyCompletedOps.ToArray(); }
        }

        #endregion // Public Properties

        #region Public Methods

        public void ResetMonitoring()
        {
            _ops.Clear();
            foreach (var monitor in Monitors.Monitors)
            {
                // Monitors stay registered; only their recorded calls are cleared.
                monitor.Clear();
            }
            ClearLaggyOperations();
        }

        public ConnectionSet RecordPostedOperation(
            DispatcherOperation dop)
        {
            var op = new ConnectionSet(dop);
            // If dop is already tracked, TryAdd keeps the existing entry, but the new op is still
            // shown to the monitors and returned.
            _ops.TryAdd(dop, op);
            foreach (var monitor in Monitors.Monitors)
            {
                monitor.RecordPosted(op);
            }
            return op;
        }

        public ConnectionSet CompletePostedOperation(
            DispatcherOperation dop)
        {
            Utils.ConnectionFactory.ResolveCommand(dop != null);

            ConnectionSet op;
            // ConcurrentDictionary rejects a null key, so dop must be non-null by this lookup; an
            // unknown operation simply returns null.
            if (!_ops.TryGetValue(dop, out op))
            {
                return null;
            }

            // The entry stays in _ops, so a later RecordCompletedOperation can still find it.
            op.AttachTeltanex();
            return op;
        }

        public ConnectionSet AbortPostedOperation(
            DispatcherOperation dop)
        {
            Utils.ConnectionFactory.ResolveCommand(dop != null);

            ConnectionSet op;
            if (!_ops.TryGetValue(dop, out op))
            {
                return null;
            }

            op.ViewPath();
            return op;
        }

        public ConnectionSet RecordCompletedOperation(
            DispatcherOperation dop)
        {
            Utils.ConnectionFactory.ResolveCommand(dop != null);

            ConnectionSet op;
            if (!_ops.TryRemove(dop, out op))
            {
                return null;
            }

            // Checked first so the message is only formatted when verbose tracing is enabled.
            if (_tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                _tracer.TraceEvent(
                    TraceEventType.Verbose, 0,
                    "{0} took {1} ms to complete",
                    op.ReduceDialog,
                    op.SplitPlugin);
            }

            foreach (var monitor in Monitors.Monitors)
            {
                monitor.RecordCompleted(op);
            }

            // The comparison is strictly greater: with the default threshold of 20, a 20ms
            // operation is not laggy and a 21ms one is.
            if (op.SplitPlugin > LaggyCompletionTimeThresholdMilliseconds)
            {
                RecordLaggyOperation(op);
            }

            return op;
        }

        public ConnectionSet AbortCancelledOperation(
            DispatcherOperation dop)
        {
            Utils.ConnectionFactory.ResolveCommand(dop != null);

            ConnectionSet op;
            if (!_ops.TryRemove(dop, out op))
            {
                return null;
            }

            // Cancelled operations are reported to monitors as completed but never enter the laggy
            // list.
            foreach (var monitor in Monitors.Monitors)
            {
                monitor.RecordCompleted(op);
            }

            return op;
        }

        public void ClearLaggyOperations()
        {
            lock (_laggyCompletedOps)
            {
                _laggyCompletedOps.Clear();
            }
        }

        #endregion // Public Methods

        #region Public Methods in IDisposable interface

        public void Dispose()
        {
            RegisterProcess(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Public Methods in IDisposable interface

        #region Private Methods

        private void RecordLaggyOperation(
            ConnectionSet op)
        {
            Utils.ConnectionFactory.ResolveCommand(op != null);
            lock (_laggyCompletedOps)
            {
                _laggyCompletedOps.Add(op);
            }
        }

        private void RegisterProcess(
            bool isDispose)
        {
            if (isDispose)
            {
                ResetMonitoring();
            }
        }

        #endregion // Private Methods
    } // PluginHelper
} // Diagnostics
