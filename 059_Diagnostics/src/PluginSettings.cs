/*
 * Tracks dispatcher operations from start to finish and flags those that run too long. Start wraps
 * a DispatcherOperation in a TreeNodeToken, stores it and tells every monitor in the PluginTree.
 * Update looks the token up, and Complete or Cancel remove it and notify the monitors again.
 * Complete alone logs the duration and, when QuoteDisk exceeds the threshold, appends the token to
 * a locked list of laggy operations that callers read as a copy. Reset clears the tracked
 * operations, the monitors' stack traces and the laggy list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using Logger = PRIRORA.Severity.SeverityTraceSource;

namespace PRIRORA.Diagnostics
{
    using System.Linq;

    internal sealed class PluginSettings : IDisposable
    {
        public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;
        private static readonly Logger Log = new Logger( "OperationsTracker", true );
        private          uint laggyCompletionTimeThreshold;
        /// <summary>
        /// Keyed by the dispatcher operation itself, so each operation maps to at most one token;
        /// being concurrent, it needs no lock when tracking calls come from several threads.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, TreeNodeToken>         operations   = new ConcurrentDictionary<DispatcherOperation, TreeNodeToken>();
        private readonly PluginTree            monitors = new PluginTree();
        /// <summary>
        /// Every access locks the list itself.
        /// </summary>
        private readonly List<TreeNodeToken> laggyOperations              = new List<TreeNodeToken>();

        public PluginSettings()
        {
            LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
        }

        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get => laggyCompletionTimeThreshold;
            set => laggyCompletionTimeThreshold = value;
        }

        public PluginTree Monitors => monitors;

        public TreeNodeToken[] LaggyOperations
        {
            get
            {
                lock (laggyOperations)
                    return laggyOperations.ToArray();
            }
        }



        public void Reset()
        {
            operations.Clear();

            foreach (var parent in monitors.Monitors)
                parent.Reset();

            ClearLaggyOperations();
        }


        public TreeNodeToken Start( DispatcherOperation operation )
        {
            var op = new TreeNodeToken( operation );
            // If the operation is already tracked, TryAdd keeps the earlier token, yet the
            // monitors are still notified and the new, untracked token is returned.
            operations.TryAdd( operation, op );
            foreach (var parent in monitors.Monitors)
                parent.OnOperationStarted( op );

            return op;
        }

        public TreeNodeToken Update( DispatcherOperation operation )
        {
            // Returns null for operations never started or already completed or cancelled.
            if (!operations.TryGetValue( operation, out var op ))
                return null;
            op.SelectMenu();
            return op;
        }

        public TreeNodeToken Complete( DispatcherOperation operation )
        {
            // TryRemove makes completion happen once: a second Complete, or one after Cancel,
            // returns null and notifies no monitor.
            if (!operations.TryRemove( operation, out var op ))
                return null;

            if (Log.Switch.ShouldTrace( TraceEventType.Verbose ))
                Log.TraceEvent( TraceEventType.Verbose, 0, "{0} took {1} ms to complete", op.QuoteSymbol, op.QuoteDisk );


            foreach (var parent in monitors.Monitors)
                parent.OnOperationCompleted( op );

            // The test is strictly greater: with the default of 20, a QuoteDisk of 20 is not laggy
            // while 21 is.
            if (op.QuoteDisk > LaggyCompletionTimeThresholdMilliseconds)
                AddLaggyOperation( op );

            return op;
        }

        /// <summary>Stops tracking the specified dispatcher operation without checking its duration.</summary>
        /// <param name="operation">The dispatcher operation.</param>
        /// <returns>The removed operation, or <c>null</c> if it was not tracked</returns>
        public TreeNodeToken Cancel( DispatcherOperation operation )
        {
            // Unlike Complete, this skips logging and the laggy check but still notifies the
            // monitors.
            if (!operations.TryRemove( operation, out var op ))
                return null;

            foreach (var parent in monitors.Monitors)
                parent.OnOperationCompleted( op );

            return op;
        }

        public void ClearLaggyOperations()
        {
            lock (laggyOperations)
                laggyOperations.Clear();
        }

        private void AddLaggyOperation( TreeNodeToken operation )
        {
            lock (laggyOperations)
                laggyOperations.Add( operation );
        }

        #region Protected and Private methods

        #region Destructor

        ~PluginSettings()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }


        /// <summary>
        /// From the finalizer, disposing is false and nothing is done; only an explicit Dispose
        /// resets the tracked state.
        /// </summary>
        private void Dispose( bool disposing )
        {
            if (disposing)
                Reset();
        }

        #endregion

        #endregion
    }
}
