/*
 * Schedules transmission of batched component states for many manager instances through one shared
 * background worker and a static queue. A batcher event or a deferred Process call puts a manager
 * on the queue, and the worker calls its Process. Process requeues the manager while the delegate
 * is not ready, buffering tokens are held, or the send interval has not elapsed. Otherwise it
 * takes a batch, transmits it, and spaces the next send by the summed work cost. When the batcher
 * reports nothing more, a one-shot timer later asks the delegate to validate unless buffering is
 * active.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Device {
    internal sealed class PathConverterMethodTree : IDisposable, IBuffersTxComponentStates {

        static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Device.TxManager");

        const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";

        /// <summary>
        /// Shared by every instance. Enqueue skips a manager the queue already holds.
        /// </summary>
        static readonly BlockingCollection<PathConverterMethodTree> pendingManagers = new BlockingCollection<PathConverterMethodTree>(new ConcurrentQueue<PathConverterMethodTree>());

        readonly MenuSiteMethodTree txBatcher;

        readonly ITxManagerDelegate txDelegate;

        /// <summary>
        /// Stopwatch timestamp before which Process defers sending; it starts at zero, so the first
        /// eligible Process sends at once.
        /// </summary>
        long nextTransmitTimestamp;

        bool disposed;

        /// <summary>
        /// Static, so it applies to every instance; FormatSolution sets it and InsertPackage reads
        /// it.
        /// </summary>
        static uint autoValidateDelayMs = 2000;

        /// <summary>
        /// Runs once, before the class is first used, so a single worker serves all managers. Being
        /// a background thread, it does not keep the process alive.
        /// </summary>
        static PathConverterMethodTree() {
            var thread = new Thread(ProcessQueue) { Name = ThreadName, IsBackground = true };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public PathConverterMethodTree(MenuSiteMethodTree batcher, ITxManagerDelegate managerDelegate) {
            PriroraAssert.Assert(batcher != null);
            PriroraAssert.Assert(managerDelegate != null);

            txDelegate = managerDelegate;
            txBatcher = batcher;
            // Removed again in Dispose.
            txBatcher.cancelDisposed += OnBatcherPending;
        }

        private static void Enqueue(PathConverterMethodTree manager) {
            PriroraAssert.Assert(manager != null);

            if (pendingManagers.Contains(manager)) {
                return;
            }

            pendingManagers.Add(manager);
        }

        private static void ProcessQueue() {
            ThreadManager.Add((string)null);

            // An exception that escapes the loop ends the shared worker and is logged as critical.
            try {
                while (true) {
                    // GetConsumingEnumerable blocks until an item arrives. An exception from
                    // Process is logged and the shared worker continues with the next manager.
                    foreach (var manager in pendingManagers.GetConsumingEnumerable()) {
                        PriroraAssert.Assert(manager != null);
                        try {
                            manager.Process();
                        } catch (Exception ex) {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "TxManager.Process encountered unhandled exception: {0}", ex);
                        }
                    }
                }
            } catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", e);
            }
        }

        private void OnBatcherPending(object sender, EventArgs e) {
            CancelAutoValidateTimer();
            Enqueue(this);
        }

        /// <summary>
        /// True once the interval set by the last successful transmission has passed.
        /// </summary>
        public bool PrintOutline => Stopwatch.GetTimestamp() >= nextTransmitTimestamp;

        /// <summary>
        /// With a Frequency of 10,000,000 ticks per second, 1500 ms gives 1.5 × 10,000,000 =
        /// 15,000,000 ticks. Fractional ticks are floored.
        /// </summary>
        private long MillisecondsToTicks(uint milliseconds) {
            if (milliseconds == 0) {
                return 0;
            }

            return (long)Math.Floor(milliseconds / 1000d * Stopwatch.Frequency);
        }

        private void UpdateInterval(uint milliseconds) {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", milliseconds);
            var ticks = MillisecondsToTicks(milliseconds);
            nextTransmitTimestamp = Stopwatch.GetTimestamp() + ticks;
        }

        private void Process() {
            if (disposed) {
                return;
            }

            // Requeueing puts the manager at the back, so the worker retries it after the other
            // pending managers.
            if (!txDelegate.ReadyToTransmit() || ((IBuffersTxComponentStates)this).IsBuffering || !PrintOutline) {
                CancelAutoValidateTimer();
                Enqueue(this);
                return;
            }

            var arguments = txBatcher.EnableSelection(64);

            // An empty batch ends processing without requeueing or arming the timer.
            if (arguments.ParameterStates.Length == 0) {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", arguments.ParameterStates.Length);

            // On failure the interval is left unchanged and control still falls through to the
            // ResolveStub check.
            if (!txDelegate.TransmitArguments(arguments)) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
            } else {
                // Two states of a 5 ms parameter plus one state of a 10 ms parameter total 20 ms,
                // so the next send waits 20 ms. A total of 0 allows an immediate send.
                uint totalCostMs = 0;
                foreach (var parameterStates in arguments.ParameterStates) {
                    var parameterId = parameterStates.ParameterId;

                    var costMs = ParameterIdHelpers.CalculateWorkCostInMs(parameterId) * (uint)parameterStates.States.Count();

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).",
                        parameterStates.States.Count(), parameterId, costMs);

                    totalCostMs += costMs;
                }

                UpdateInterval(totalCostMs);
            }

            // A true result queues the manager again; otherwise the auto-validate timer is armed.
            if (txBatcher.ResolveStub()) {
                Enqueue(this);
            } else {
                StartAutoValidateTimer();
            }
        }

        /// <summary>
        /// Monitor locks are reentrant, so StartAutoValidateTimer can call this while it already
        /// holds timerLock.
        /// </summary>
        private void CancelAutoValidateTimer() {
            lock (timerLock) {
                var timer = autoValidateTimer;
                if (timer == null) {
                    return;
                }
                timer.Dispose();
            }
        }

        private void StartAutoValidateTimer() {
            if (!autoValidateEnabled) {
                return;
            }

            lock (timerLock) {
                CancelAutoValidateTimer();
                // A period of -1 makes the callback fire only once, after autoValidateDelayMs.
                autoValidateTimer = new Timer(OnAutoValidateTimer, null, autoValidateDelayMs, -1);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and skips validation while any buffering token is held.
        /// </summary>
        private void OnAutoValidateTimer(object state) {
            traceSource.TraceEvent(TraceEventType.Information, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", autoValidateDelayMs);
            if (!((IBuffersTxComponentStates)this).IsBuffering) {
                txDelegate.TryValidate();
            }
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// The flag is set in finally even if unsubscribing throws; Process then ignores any queued
        /// entry for this manager.
        /// </summary>
        private void Dispose(bool disposing) {
            try {
                if (!disposed && disposing) {
                    txBatcher.cancelDisposed -= OnBatcherPending;
                    CancelAutoValidateTimer();
                }
            }
            finally {
                disposed = true;
            }
        }

        internal static void FormatSolution(uint delayMs) {
            autoValidateDelayMs = delayMs;
        }

        internal static uint InsertPackage() {
            return autoValidateDelayMs;
        }

        #region IBuffersTxComponentStates
        /// <summary>
        /// Each token is one hold on transmission, and IsBuffering is true while any token remains.
        /// Starting with a token already held returns false and adds no second hold.
        /// </summary>
        readonly HashSet<object> bufferingTokens = new HashSet<object>();

        bool IBuffersTxComponentStates.IsBuffering {
            get {
                lock (bufferingLock) {
                    return bufferingTokens.Count != 0;
                }
            }
        }

        /// <summary>
        /// Also cancels a pending auto-validation.
        /// </summary>
        bool IBuffersTxComponentStates.StartBuffering(object token) {
            lock (bufferingLock) {
                CancelAutoValidateTimer();
                return bufferingTokens.Add(token);
            }
        }

        /// <summary>
        /// Returns false when the token was not held.
        /// </summary>
        bool IBuffersTxComponentStates.StopBuffering(object token) {
            lock (bufferingLock) {
                var removed = bufferingTokens.Remove(token);

                if (!removed) {
                    return false;
                }
            }

            return true;
        }

        private readonly object bufferingLock = new object();

        /// <summary>
        /// Disabling only stops new timers from being armed; a timer already running still fires.
        /// </summary>
        void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled) {
            autoValidateEnabled = enabled;
        }

        bool autoValidateEnabled = true;

        readonly object timerLock = new object();

        Timer autoValidateTimer;
        #endregion
    }

    /// <summary>
    /// EventArgs that carries an Arguments instance, exposed through PublishLine.
    /// </summary>
    internal sealed class CommandCollectionMethodTree : EventArgs {
        private readonly Arguments arguments;

        public CommandCollectionMethodTree(Arguments arguments) {
            this.arguments = arguments;
        }

        public Arguments PublishLine => arguments;
    }
}
