/*
 * Paces the sending of component states from a PartitionService to an ITxManagerDelegate, using
 * one background thread that drains a static blocking queue shared by every instance. A batcher
 * activeOutput event queues the instance, and Process then takes a batch, sends it and sets the
 * earliest time for the next send from the summed work cost of the sent states. If the delegate is
 * not ready, a buffering token is held or that time has not come, Process queues the instance
 * again. Once SplitPackage returns false, a one-shot timer asks the delegate to validate after a
 * delay unless buffering has begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
namespace PRIRORA.WelveZo.Device {
    internal sealed class ConfigToken : IDisposable, IBuffersTxComponentStates {
        private static readonly System.Diagnostics.TraceSource trace;
        private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";
        /// <summary>
        /// Shared by all instances and backed by a ConcurrentQueue, so instances are processed in
        /// first-in, first-out order by the single consumer thread.
        /// </summary>
        private static readonly System.Collections.Concurrent.BlockingCollection<ConfigToken> queue;
        private readonly PartitionService batcher;
        private readonly PRIRORA.WelveZo.Device.ITxManagerDelegate txDelegate;
        /// <summary>
        /// Stopwatch timestamp before which sends are held back; it starts at 0, so the first
        /// Process call is not delayed.
        /// </summary>
        private long nextTransmitTimestamp;
        private bool disposed;
        /// <summary>
        /// Static, so one delay applies to every instance; it defaults to 2000 ms and is changed
        /// through SortResource.
        /// </summary>
        private static uint autoValidateDelayMs;
        private System.Threading.Timer autoValidateTimer;
        static ConfigToken() {
            trace = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Device.TxManager");
            queue = new System.Collections.Concurrent.BlockingCollection<ConfigToken>(new System.Collections.Concurrent.ConcurrentQueue<ConfigToken>());
            autoValidateDelayMs = 2000;
            // A background thread does not keep the process alive at exit.
            var thread = new Thread(ProcessQueue) {
                Name = ThreadName,
                IsBackground = true
            };
            PRIRORA.UtilsLib.ThreadManager.Add(thread);
            thread.Start();
        }
        /// <summary>
        /// A set, so adding the same token twice counts once; IsBuffering is true while any token
        /// remains.
        /// </summary>
        private readonly HashSet<object> bufferingTokens = new HashSet<object>();
        private readonly object bufferingLock = new object();
        private bool autoValidateDevice = true;
        private readonly object timerLock = new object();
        public ConfigToken(PartitionService batcher, PRIRORA.WelveZo.Device.ITxManagerDelegate txDelegate) {
            PRIRORA.UtilsLib.PriroraAssert.Assert(batcher != null);
            PRIRORA.UtilsLib.PriroraAssert.Assert(txDelegate != null);
            this.txDelegate = txDelegate;
            this.batcher = batcher;
            // Every batcher change queues this instance; Dispose removes this handler.
            this.batcher.activeOutput += OnBatcherChanged;
        }
        private static void Enqueue(ConfigToken manager) {
            PRIRORA.UtilsLib.PriroraAssert.Assert(manager != null);
            // The Contains check keeps repeated events from queuing the same instance more than
            // once while it waits.
            if (!queue.Contains(manager)) {
                queue.Add(manager);
            }
        }
        private static void ProcessQueue() {
            PRIRORA.UtilsLib.ThreadManager.Add();
            try {
                while (true) {
                    // GetConsumingEnumerable blocks until an item arrives; the inner catch logs a
                    // failed Process and keeps the loop running for the next instance.
                    foreach (var manager in queue.GetConsumingEnumerable()) {
                        PRIRORA.UtilsLib.PriroraAssert.Assert(manager != null);
                        try {
                            manager.Process();
                        } catch (Exception ex) {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
                        }
                    }
                }
            } catch (Exception ex) {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }
        private void OnBatcherChanged(object sender, EventArgs e) {
            // New data is pending, so any waiting validation is dropped.
            CancelAutoValidation();
            Enqueue(this);
        }
        public bool AddAspect => System.Diagnostics.Stopwatch.GetTimestamp() >= nextTransmitTimestamp;
        /// <summary>
        /// Converts milliseconds to Stopwatch ticks, rounding down: 250 ms at a Frequency of
        /// 10,000,000 gives 0.25 × 10,000,000 = 2,500,000 ticks.
        /// </summary>
        private long MillisecondsToTicks(uint milliseconds) {
            if (milliseconds == 0u) {
                return 0;
            }
            return (long)System.Math.Floor(milliseconds / 1000d * System.Diagnostics.Stopwatch.Frequency);
        }
        private void UpdateIntervalTime(uint milliseconds) {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", milliseconds);
            var ticks = MillisecondsToTicks(milliseconds);
            // After a send costing 250 ms, AddAspect stays false for 250 ms.
            nextTransmitTimestamp = System.Diagnostics.Stopwatch.GetTimestamp() + ticks;
        }
        private void Process() {
            if (disposed) {
                return;
            }
            if (!txDelegate.ReadyToTransmit() || ((IBuffersTxComponentStates) this).IsBuffering || !AddAspect) {
                CancelAutoValidation();
                // Queuing itself again makes the consumer thread retry these checks on a later
                // pass.
                Enqueue(this);
                return;
            }
            var arguments = batcher.UnregisterActivator(64);
            if (arguments.ParameterStates.Length == 0) {
                // An empty batch ends here without starting the auto-validation timer.
                return;
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} Component States to Send.", arguments.ParameterStates.Length);
            // On a failed send the interval is left unchanged, so the next attempt is not held
            // back.
            if (!txDelegate.TransmitArguments(arguments)) {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to send Component States.");
            } else {
                // Cost is per-state cost times state count, summed: 3 states at 10 ms plus 2
                // states at 10 ms gives 50 ms.
                var totalCostMs = 0u;
                foreach (var collection in arguments.ParameterStates) {
                    var parameterId = collection.ParameterId;
                    var costMs = parameterId.CalculateWorkCostInMs() * (uint) collection.States.Count();
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", collection.States.Count(), parameterId, costMs);
                    totalCostMs += costMs;
                }
                UpdateIntervalTime(totalCostMs);
            }
            // While SplitPackage returns true, the instance queues itself to keep sending;
            // otherwise auto-validation starts.
            if (batcher.SplitPackage()) {
                Enqueue(this);
                return;
            }
            StartAutoValidation();
        }
        private void CancelAutoValidation() {
            lock (timerLock) {
                var timer = autoValidateTimer;
                if (timer == null) {
                    return;
                }
                // Disposing stops the timer from firing; the field still refers to it.
                timer.Dispose();
            }
        }
        private void StartAutoValidation() {
            if (!autoValidateDevice) {
                return;
            }
            lock (timerLock) {
                // Monitor locks are reentrant, so the nested lock on timerLock does not block.
                CancelAutoValidation();
                // A due time of autoValidateDelayMs with an infinite period fires the callback
                // once.
                autoValidateTimer = new System.Threading.Timer(OnAutoValidateTimer, null, autoValidateDelayMs, Timeout.Infinite);
            }
        }
        private void OnAutoValidateTimer(object state) {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", autoValidateDelayMs);
            // Runs on a thread-pool thread, and skips validation if buffering began after the
            // timer started.
            if (!((IBuffersTxComponentStates) this).IsBuffering) {
                txDelegate.TryValidate();
            }
        }
        public void Dispose() {
            Dispose(true);
        }
        private void Dispose(bool disposing) {
            try {
                // The non-short-circuit & evaluates both operands; the finally block marks the
                // instance disposed even if unsubscribing throws, after which Process returns at
                // once.
                if (!disposed & disposing) {
                    batcher.activeOutput -= OnBatcherChanged;
                    CancelAutoValidation();
                }
            } finally {
                disposed = true;
            }
        }
        internal static void SortResource(uint delayMs) {
            // Affects only timers started later, across all instances.
            autoValidateDelayMs = delayMs;
        }
        internal static uint FindServer() {
            return autoValidateDelayMs;
        }
        bool IBuffersTxComponentStates.IsBuffering {
            get {
                lock (bufferingLock) {
                    return bufferingTokens.Count != 0;
                }
            }
        }
        bool IBuffersTxComponentStates.StartBuffering(object token) {
            lock (bufferingLock) {
                // Buffering cancels any waiting validation; the result is false if the token was
                // already held.
                CancelAutoValidation();
                return bufferingTokens.Add(token);
            }
        }
        bool IBuffersTxComponentStates.StopBuffering(object token) {
            lock (bufferingLock) {
                // Returns false for a token that was not held.
                if (!bufferingTokens.Remove(token)) {
                    return false;
                }
            }
            return true;
        }
        void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled) {
            // Affects only later StartAutoValidation calls; a timer already running is left as is.
            autoValidateDevice = enabled;
        }
    }
}
