using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#pragma warning disable CS1591

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Pair of network identifiers, which may be used when comparing.
    /// </summary>
    /// <typeparam name="T0">Type of first item in the pair.</typeparam>
    /// <typeparam name="T1">Type of second item in the pair.</typeparam>
    internal sealed class MemoryInvoker<T0, T1>
    {
        /// <summary>
        /// Get the first item in the pair.
        /// </summary>
        public T0 controlId
        {
            get { return first; }
        }

        /// <summary>
        /// Get the second item in the pair.
        /// </summary>
        public T1 functionId
        {
            get { return second; }
        }

        #region IEquatable (generated)
        [DebuggerHidden]
        public override bool Equals(Object value)
        {
            // Only an instance of the same closed generic type can be equal; null or any other
            // type gives false.
            var oc = value as MemoryInvoker<T0, T1>;
            return oc != null
                && EqualityComparer<T0>.Default.Equals(first, oc.first)
                && EqualityComparer<T1>.Default.Equals(second, oc.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Overflow in the multiply-add is expected and must wrap, even in a checked build.
            unchecked
            {
                var total = 1544339505;

                // Both fields feed the hash in a fixed order, so the pair (a, b) usually hashes
                // differently from (b, a), matching Equals, which is order-sensitive.
                total = (total * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first);
                total = (total * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(second);

                return total;
            }
        }
        #endregion
        #region IFormattable (generated)
        [DebuggerHidden]
        public override String ToString()
        {
            return String.Format(null,
                "{{ controlId = {0}, functionId = {1} }}",
                first, second
            );
        }
        #endregion

        /// <summary>
        /// Construct a pair.
        /// </summary>
        [DebuggerHidden]
        public MemoryInvoker(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;
    }

    /// <summary>
    /// Pair of group identifiers, which may be used when comparing.
    /// </summary>
    /// <typeparam name="T0">Type of first item in the pair.</typeparam>
    /// <typeparam name="T1">Type of second item in the pair.</typeparam>
    internal sealed class ActivatorHelper<T0, T1>
    {
        /// <summary>
        /// Get the first item in the pair.
        /// </summary>
        public T0 containedControlGroup
        {
            get { return first; }
        }

        /// <summary>
        /// Get the second item in the pair.
        /// </summary>
        public T1 containedFunctionGroup
        {
            get { return second; }
        }

        #region IEquatable (generated)
        [DebuggerHidden]
        public override bool Equals(Object value)
        {
            // Only an instance of the same closed generic type can be equal; null or any other
            // type gives false.
            var oc = value as ActivatorHelper<T0, T1>;
            return oc != null
                && EqualityComparer<T0>.Default.Equals(first, oc.first)
                && EqualityComparer<T1>.Default.Equals(second, oc.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
                var total = -784656359;

                // Both fields feed the hash in a fixed order, matching the field-by-field Equals.
                total = (total * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first);
                total = (total * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(second);

                return total;
            }
        }
        #endregion
        #region IFormattable (generated)
        [DebuggerHidden]
        public override String ToString()
        {
            return String.Format(null,
                "{{ containedControlGroup = {0}, containedFunctionGroup = {1} }}",
                first, second
            );
        }
        #endregion

        /// <summary>
        /// Construct a pair.
        /// </summary>
        [DebuggerHidden]
        public ActivatorHelper(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;
    }

    /// <summary>
    /// Queues control to function assignments and performs them on a background thread.
    /// </summary>
    internal sealed class AddinType : IDisposable
    {
        /// <summary>
        /// Construct the queue and start its worker thread.
        /// </summary>
        public AddinType()
        {
            var thread = new Thread(AssignPending)
            {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };

            ThreadManager.Add(thread);
            thread.Start();
        }

        private Dictionary<NetworkControlId, PendingAssignment> pending;
        private readonly AutoResetEvent pendingSignal = new AutoResetEvent(false);
        private readonly object pendingLock = new object();
        private volatile bool disposed;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("GroupContentAssigner");

        /// <summary>
        /// Append the specified control and function ids to the pending assignment list.
        /// </summary>
        public void LoadMenu(NetworkControlId controlId, NetworkFunctionId functionId)
        {
            var entry = new PendingAssignment
            (
                controlId,
                functionId
            );

            lock (pendingLock)
            {
                // A later request for the same control replaces the earlier one, so only the most
                // recent function for each control is applied; requests for different controls
                // accumulate until the worker takes the batch.
                if (pending != null && pending.ContainsKey(controlId))
                {
                    pending[controlId] = entry;
                }
                else
                {
                    if (pending == null)
                    {
                        pending = new Dictionary<NetworkControlId, PendingAssignment>();
                    }

                    pending.Add(controlId, entry);
                }
            }

            // Signalled outside the lock. AutoResetEvent collapses several sets into one wake-up,
            // which is enough because the worker takes the whole dictionary at once.
            pendingSignal.Set();
        }

        private void AssignPending()
        {
            ThreadManager.Add();

            // Shutdown is only checked after a wake-up, so a thread blocked in WaitOne stays there
            // until another signal arrives; it is a background thread and does not keep the
            // process alive.
            while (!disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                pendingSignal.WaitOne();
                Dictionary<NetworkControlId, PendingAssignment> work;

                // Swapping the dictionary out under the lock lets the assignments run without
                // holding it, so LoadMenu callers never wait on AssignById.
                lock (pendingLock)
                {
                    work = pending;
                    pending = null;
                }

                // Null when the signal arrived but an earlier pass already drained the batch that
                // set it.
                if (work != null)
                {
                    foreach (var item in work)
                    {
                        try
                        {
                            var controlId = item.Value.ControlId;
                            var functionId = item.Value.FunctionId;

                            // Each entry is attempted independently; an exception affects only its
                            // own control.
                            Assigner.TheAssigner.AssignById(controlId, controlId.Location, functionId, functionId.Location);
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Assignment failed with {0}", ex);

                            // When unhandled exceptions are configured to end the process, the
                            // failure is rethrown after logging; otherwise the remaining
                            // assignments in the batch still run.
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                throw;
                            }
                        }
                    }
                }
            }

            if (disposed)
            {
                lock (pendingLock)
                {
                    pendingSignal.Dispose();
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Implement the <see cref="IDisposable"/> interface.
        /// </summary>
        public void Dispose()
        {
            // The worker is woken and stops; it releases the event itself once it leaves its loop.
            // Calling LoadMenu after this point may throw ObjectDisposedException.
            lock (pendingLock)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                pendingSignal.Set();
            }
        }

        #endregion

        private class PendingAssignment
        {
            public PendingAssignment(NetworkControlId controlId, NetworkFunctionId functionId)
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

            private readonly NetworkControlId controlId;
            private readonly NetworkFunctionId functionId;
        }
    }

    /// <summary>
    /// Assigner control that swaps function group contents according to the state of an LED.
    /// </summary>
    internal class EmulatorLayout : AssignerControl
    {
        public EmulatorLayout
            (
                string name,
                AssignerRegularity regularity,
                int first,
                int second,
                LedDrivenGroupSwapper swapper
            )
            : base(name, regularity, first, second)
        {
            functionGroupSwapper = new FunctionGroupSwapper();
            ledDrivenGroupSwapper = swapper;
        }

        public bool ReduceOutline
        {
            // Reports false until the first LED state has been recorded.
            get { return ledOn ?? false; }
        }

        public FunctionGroupSwapper FunctionGroupSwapper
        {
            get { return functionGroupSwapper; }
        }

        /// <summary>
        /// Called each time the LED value changes while the output is valid. An LED that is on swaps the function group contents; an LED that is off restores the basic function group.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            var prepare = lastPrepare;

            // LED changes are ignored until a Prepare has been received and while the last one
            // reported invalid output, so an invalid output cannot swap the groups.
            if (prepare != null && prepare.OutputValid == OutputValidity.Valid)
            {
                var ledArgs = e as LedValueEventArgs;

                if (ledArgs != null)
                {
                    SetLedState(ledArgs.LedStatus == LedStatus.On);
                }
            }
        }

        /// <summary>
        /// Remember the prepare state. If the output is not valid, the basic function group is restored.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            lastPrepare = e;

            // An invalid output counts as the LED being off, so the basic group is restored even
            // when no LED event follows.
            if (lastPrepare.OutputValid != OutputValidity.Valid)
            {
                SetLedState(false);
            }
        }

        private void SetLedState(bool on)
        {
            // Acts only on a real change, so repeated on or off reports swap or restore once. The
            // first report always acts because ledOn starts unset, so an initial off still calls
            // HandleLedSwitchOff.
            if (!ledOn.HasValue || ledOn.Value != on)
            {
                // Recorded before the swap or restore runs, so if that call throws, the new state
                // is kept and the same value will not retry it.
                ledOn = on;

                if (on)
                {
                    FunctionGroupSwapper.Swap();
                }
                else
                {
                    RestoreBasicGroup();
                }
            }
        }

        /// <summary>
        /// Let the owning swapper handle the LED being switched off.
        /// </summary>
        private void RestoreBasicGroup()
        {
            // Restoring goes through the swapper passed to the constructor rather than this
            // control's own FunctionGroupSwapper, so that swapper must not be null.
            ledDrivenGroupSwapper.HandleLedSwitchOff();
        }

        #region Private data:

        /// <summary>
        /// Null means no LED state has been seen yet; this differs from false, which is a recorded
        /// off.
        /// </summary>
        private bool? ledOn;
        private readonly FunctionGroupSwapper functionGroupSwapper;
        private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;
        private PrepareEventArgs lastPrepare;

        #endregion Private data:
    }
}
