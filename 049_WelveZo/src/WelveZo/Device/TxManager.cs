/*
 * Paces the transmission of buffered component states per device. One static background thread,
 * shared by all managers, polls a static set of monitored managers. For each manager that is
 * ready, it drains the TxBatcher in chunks of 64 through the delegate, then delays that manager by
 * an estimated work cost. A manager joins the set when its batcher raises StatesBuffered and
 * leaves after a pass finds nothing left, unless new data re-registered it meanwhile. When nothing
 * remains to send, an optional one-shot timer asks the delegate to validate, unless buffering or
 * new data intervened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using Impl = PRIRORA.WelveZo.Implementation;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;

namespace PRIRORA.WelveZo.Device
{
    using PRIRORA.WelveZo.Device;

    /// <summary>
    /// Handles TX flow control.
    /// </summary>
    internal sealed class TxManager : IDisposable, IBuffersTxComponentStates
    {
        #region Object Life-Cycle

        /// <summary>
        /// Runs once, before the type is first used; the thread is a background thread, so it loops
        /// forever without keeping the process alive.
        /// </summary>
        static TxManager()
        {
            traceSource = new SeverityTraceSource("WelveZo.Device.TxManager", SourceLevels.Information);

            Thread processingThread = new Thread(ProcessingThread) { Name = processingThreadName, IsBackground = true };
            ThreadManager.Add(processingThread);
            processingThread.Start();
        }
        public TxManager(TxBatcher batcher, ITxManagerDelegate txDelegate)
        {
            PriroraAssert.Assert(batcher != null);
            PriroraAssert.Assert(txDelegate != null);
            this.txDelegate = txDelegate;
            this.batcher = batcher;
            // Unhooked in Dispose; a new EventHandler with the same target and method compares
            // equal, so that removal matches this one.
            this.batcher.StatesBuffered += new System.EventHandler(HandleStatesBuffered);
        }
        #endregion
        #region Add/Remove devices and Monitoring threads handling
        /// <summary>
        /// Adding a manager wakes the thread; pending auto-validation is cancelled on every
        /// registration, as new data is coming.
        /// </summary>
        private static void StartMonitoring(TxManager manager)
        {
            PriroraAssert.Assert(manager != null);

            lock (monitoredManagersLock)
            {
                // isMonitored keeps a manager from being added twice; re-registering an already
                // monitored manager still cancels validation and signals the thread.
                if (!manager.isMonitored)
                {
                    manager.isMonitored = true;

                    monitoredManagers.Add(manager);
                }

                manager.CancelPendingValidation();

                processingSignal.Set();

                // Clearing isProcessing marks that new data arrived, so when a pass already
                // running for this manager finishes, StopMonitoring leaves it in the set.
                manager.isProcessing = false;
            }
        }

        private static void StopMonitoring(TxManager manager)
        {
            PriroraAssert.Assert(manager != null);

            lock (monitoredManagersLock)
            {
                // Removal requires isProcessing, which the processing thread sets when it picks
                // the manager; if StartMonitoring cleared it mid-pass, the manager stays monitored
                // for the new data.
                if (manager.isMonitored && manager.isProcessing)
                {
                    monitoredManagers.Remove(manager);
                    manager.isMonitored = false;
                }

                manager.isProcessing = false;
            }
        }

        private static bool IsReadyToProcess(TxManager manager)
        {
            // A manager is picked only when the delegate is ready, no requester holds buffering
            // open and the delay from its last transmission has passed.
            return manager.ReadyToTransmit && !((IBuffersTxComponentStates)manager).IsBuffering && manager.IntervalElapsed;
        }

        private static void ProcessingThread()
        {
            ThreadManager.Add((string)null);

            while (true)
            {
                try
                {
                    // No need to trigger device updates immediately-
                    // Device updates are not realtime.
                    processingSignal.WaitOne(100);

                    List<TxManager> monitoredDevices;
                    var devicesToRemove = new List<TxManager>();

                    lock (monitoredManagersLock)
                    {
                        // Selection and marking happen under the lock so StartMonitoring cannot
                        // interleave; transmission then runs outside the lock.
                        monitoredDevices = monitoredManagers.Where(IsReadyToProcess).ToList();

                        monitoredDevices.ForEach(manager => manager.isProcessing = true);
                    }

                    foreach (var txDevice in monitoredDevices)
                    {
                        // True means nothing remains; false means more states are pending, so the
                        // flag is cleared and the thread is woken to try again once the interval
                        // has elapsed.
                        if (txDevice.TransmitBufferedStates())
                        {
                            devicesToRemove.Add(txDevice);
                        }
                        else
                        {
                            txDevice.isProcessing = false;
                            processingSignal.Set();
                        }
                    }

                    lock (monitoredManagersLock)
                    {
                        devicesToRemove.ForEach(manager => StopMonitoring(manager));
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions are traced and swallowed so the thread keeps polling on later
                    // passes.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "TxManager.ProcessingThread encountered unhandled exception: {0}", exception);
                }
            }
        }

        #endregion
        #region IBuffersTxComponentStates
        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (bufferingLock) { return bufferingRequesters.Count != 0; }
            }
        }
        bool IBuffersTxComponentStates.StartBuffering(object requester)
        {
            lock (bufferingLock)
            {
                // Starting a buffering request cancels a pending auto-validation because more data
                // is expected; adding a requester already present returns false.
                CancelPendingValidation();
                return bufferingRequesters.Add(requester);
            }
        }
        bool IBuffersTxComponentStates.StopBuffering(object requester)
        {
            // Returns false when the requester was not registered; removing the last requester
            // does not wake the processing thread, which notices on its next 100 ms poll.
            lock (bufferingLock) { if (!bufferingRequesters.Remove(requester)) return false; }

            return true;
        }

        #endregion
        #region Auto validation
        private void HandleStatesBuffered(object sender, System.EventArgs e)
        {
            StartMonitoring(this);
        }
        void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate) => autoValidateDevice = autoValidate;
        private bool IntervalElapsed
        {
            get { return System.Diagnostics.Stopwatch.GetTimestamp() >= nextTransmitTimestamp; }
        }

        private long MillisecondsToTicks(uint milliseconds)
        {
            if (milliseconds == 0)
                return 0L;

            // Converts to Stopwatch ticks; e.g. 250 ms at a frequency of 10,000,000 ticks per
            // second gives floor(0.25 * 10,000,000) = 2,500,000 ticks.
            return (long)Math.Floor(milliseconds / 1000.0 * System.Diagnostics.Stopwatch.Frequency);
        }

        private void UpdateIntervalTime(uint operationTimeMs)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", operationTimeMs);

            // Compute the interval.
            long interval = MillisecondsToTicks(operationTimeMs);
            // The next transmission is allowed once the Stopwatch timestamp reaches now plus the
            // interval; a zero cost permits the next send immediately.
            nextTransmitTimestamp = (System.Diagnostics.Stopwatch.GetTimestamp() + interval);
        }

        private bool ReadyToTransmit
        {
            get
            {
                return txDelegate?.ReadyToTransmit() ?? false;
            }
        }
        #endregion
        /// <summary>
        /// Returns true if we extracted all Tx data, false otherwise.
        /// </summary>
        private bool TransmitBufferedStates()
        {
            // A disposed manager reports itself done so the thread drops it from the set.
            if (isDisposed) return true;

            var txArgs = batcher.PullStates(64);

            if (txArgs.ParameterStates.Length == 0) return true; // The device emulators gave back nothing to send.

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", txArgs.ParameterStates.Length);

            // On a failed send, the pulled states are not re-buffered and the interval is left
            // unchanged.
            if (!txDelegate.TransmitArguments(txArgs))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
            }
            else
            {
                uint operationTimeMs = 0;
                foreach (var vendorData in txArgs.ParameterStates)
                {
                    var parameterId = vendorData.ParameterId;
                    // The cost is the per-parameter cost times the number of states; e.g. 3 states
                    // at 5 ms each add 15 ms to the delay.
                    uint opTimeMs = PRIRORA.WelveZo.ParameterIdHelpers.CalculateWorkCostInMs(parameterId) * (uint)vendorData.States.Count();

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", vendorData.States.Count(), parameterId, opTimeMs);
                    operationTimeMs += opTimeMs;
                }

                // Delay the next transmission by the estimated work cost.
                UpdateIntervalTime(operationTimeMs);
            }

            // Either more than 64 states were buffered or more arrived, so the manager stays
            // monitored and validation waits.
            if (batcher.HasPendingStates()) return false;

            StartValidationTimer();
            return true; // No data pending.
        }

        private void CancelPendingValidation()
        {
            lock (validationLock) { validationPending = false; }
        }

        private void StartValidationTimer()
        {
            if (autoValidateDevice == false) return;

            lock (validationLock)
            {
                CancelPendingValidation();

                // Reuses the existing timer by rescheduling it as a one-shot; a new timer is
                // created only when none exists or Change fails.
                if (validationTimer == null || !validationTimer.Change(autoValidateTimeoutMs, Timeout.Infinite))
                {
                    validationTimer?.Dispose(); // Not thread safe in that the callback may not have finished.
                    validationTimer = new Timer(ValidationTimerCallback, null, autoValidateTimeoutMs, Timeout.Infinite);
                }

                // The callback acts only while this flag is true, so any later
                // CancelPendingValidation suppresses it.
                validationPending = true;
            }
        }

        /// <summary>
        /// Callback for Auto-Validation timer.
        /// </summary>
        /// <param name="state">unused.</param>
        private void ValidationTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"{nameof(TxManager)}.{nameof(ValidationTimerCallback)}");
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", autoValidateTimeoutMs);

                lock (validationLock)
                {
                    // A cancel since scheduling leaves the flag false, so the callback returns;
                    // clearing the flag here makes each schedule validate at most once.
                    if (!validationPending) return;

                    validationPending = false;
                }

                // The auto-validation timer may trigger while the last packet has left this TxBatcher and we are still waiting for Pro Tools or a PluginEngine to push more data.
                // In this case, it would be better not to auto-validate and let the App send more data right away than asking for validation too early and risk a state reset.
                if (((IBuffersTxComponentStates)this).IsBuffering == false)
                {
                    txDelegate.TryValidate();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ValidationTimerCallback)} failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Dispose() => Dispose(true);
        /// <summary>
        /// Detaches from the batcher and cancels a pending validation; isDisposed is set even if
        /// unhooking throws.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                if (isDisposed == false && disposing)
                {
                    batcher.StatesBuffered -= new System.EventHandler(HandleStatesBuffered);
                    // Cancelling before disposing the timer means a callback that has not yet
                    // checked the flag finds nothing pending.
                    lock (validationLock) { CancelPendingValidation(); validationTimer?.Dispose(); }
                }
            }
            finally
            {
                isDisposed = true;
            }
        }

        /// <summary>
        /// Static, so the timeout applies to every manager; a new value takes effect the next time
        /// a validation timer is scheduled.
        /// </summary>
        internal static void SetAutoValidateTimeout(uint timeoutMs) => autoValidateTimeoutMs = timeoutMs;

        internal static uint GetAutoValidateTimeout() => autoValidateTimeoutMs;
        #region Member fields, constants and static
        private readonly TxBatcher batcher;

        private readonly ITxManagerDelegate txDelegate;

        /// <summary>
        /// Stopwatch timestamp before which this manager may not transmit; it starts at zero, so
        /// the first transmission is not delayed.
        /// </summary>
        private long nextTransmitTimestamp;

        private bool isMonitored = false;
        private bool isProcessing = false;

        private bool isDisposed = false;
        private static readonly TraceSource traceSource;
        private const string processingThreadName = "WelveZo.Device.TxManager.ProcessingThread";
        private static readonly HashSet<TxManager> monitoredManagers = new HashSet<TxManager>();
        private static readonly object monitoredManagersLock = new object();
        /// <summary>
        /// Auto-reset, so each Set wakes the processing thread once; without a Set, the thread
        /// still wakes every 100 ms.
        /// </summary>
        private static readonly System.Threading.AutoResetEvent processingSignal = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// Defaults to 2000 ms of waiting after the batcher empties before validation is requested.
        /// </summary>
        private static uint autoValidateTimeoutMs = 2000;
        private readonly HashSet<object> bufferingRequesters = new HashSet<object>();
        private readonly object bufferingLock = new object();
        private Timer validationTimer;
        private bool autoValidateDevice = true;
        private bool validationPending = false;
        private readonly object validationLock = new object();
        #endregion
    }
}
