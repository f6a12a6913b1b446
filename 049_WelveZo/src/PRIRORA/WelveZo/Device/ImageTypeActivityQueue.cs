/*
 * Batches queued component states and transmits them from one shared background thread, pacing
 * each manager by the estimated work cost of what it last sent. The batcher's lastNames event adds
 * a manager to a static pending set and signals the thread. The thread takes every pending manager
 * that is ready, not buffering and past its next send time, then sends up to 64 states from each.
 * A manager leaves the set once its batcher reports no more work. After that, a one-shot timer
 * asks the delegate to validate once the idle timeout passes. TxBufferingCoordinator starts
 * buffering on every device when the first global requester becomes active, and stops it when the
 * last one leaves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.WelveZo.Device
{
    using PRIRORA.DanteDotNet.ConMon;
    using Implementation;
    using Implementation.Operations;
    using Severity;
    using UtilsLib;
    using System.ComponentModel.Composition;

    sealed class ImageTypeActivityQueue : IDisposable, IBuffersTxComponentStates
    {
        /// <summary>
        /// Runs once per process, so every instance shares one trace source, one pending set and
        /// lock, one wake-up event, and one background processing thread.
        /// </summary>
        static ImageTypeActivityQueue()
        {
            traceSource = new SeverityTraceSource("WelveZo.Device.TxManager", SourceLevels.Information);
            pendingManagers = new HashSet<ImageTypeActivityQueue>();
            pendingLock = new object();
            workSignal = new AutoResetEvent(false);

            Thread processingThread = new Thread(ProcessingThread) { Name = ProcessingThreadName, IsBackground = true };
            ThreadManager.Add(processingThread);
            processingThread.Start();
        }

        /// <summary>
        /// Sets the validation time-out value in milliseconds.
        /// </summary>
        internal static void ReplacePage(uint timeoutMs)
        {
            // The value is static, so it applies to every manager, and it takes effect the next
            // time ScheduleValidation arms a timer.
            validationTimeoutMs = timeoutMs;
        }

        /// <summary>
        /// Gets the validation time-out value in milliseconds.
        /// </summary>
        internal static uint SplitStub()
        {
            return validationTimeoutMs;
        }

        /// <summary>
        /// Subscribes to the batcher at once, so queued states can schedule this manager before the
        /// caller does anything else; Dispose removes the subscription.
        /// </summary>
        public ImageTypeActivityQueue(FileServiceActivityQueue batcher, ITxManagerDelegate txDelegate)
        {
            PriroraAssert.Assert(batcher != null);
            PriroraAssert.Assert(txDelegate != null);

            this.txDelegate = txDelegate;
            this.batcher = batcher;
            this.batcher.lastNames += OnComponentsQueued;
        }

        /// <summary>
        /// Resetting isProcessing to false matters when the thread is already sending for this
        /// manager: CompleteProcessing then sees false and keeps it pending, so states queued
        /// mid-send are not lost. Any pending validation is cancelled because new work has arrived.
        /// </summary>
        static void Schedule(ImageTypeActivityQueue manager)
        {
            PriroraAssert.Assert(manager != null);

            lock (pendingLock)
            {
                if (!manager.isPending)
                {
                    manager.isPending = true;
                    pendingManagers.Add(manager);
                }
                manager.CancelValidation();
                workSignal.Set();
                manager.isProcessing = false;
            }
        }

        /// <summary>
        /// Removes a manager only if it is pending and still marked processing; if Schedule ran
        /// during the send, the manager stays in the set for another pass.
        /// </summary>
        static void CompleteProcessing(ImageTypeActivityQueue manager)
        {
            PriroraAssert.Assert(manager != null);

            lock (pendingLock)
            {
                if (manager.isPending && manager.isProcessing)
                {
                    pendingManagers.Remove(manager);
                    manager.isPending = false;
                }
                manager.isProcessing = false;
            }
        }

        /// <summary>
        /// Runs under pendingLock for each pending manager; the IsBuffering check also takes
        /// bufferingLock, so that lock is always acquired after pendingLock here.
        /// </summary>
        static bool CanSend(ImageTypeActivityQueue manager)
        {
            return manager.CanTransmit && !((IBuffersTxComponentStates)manager).IsBuffering && manager.IntervalElapsed;
        }

        static void ProcessingThread()
        {
            ThreadManager.Add((string)null);

            while (true)
            {
                try
                {
                    // The 100 ms time-out wakes the loop even without a signal, so managers
                    // waiting for their interval or the end of buffering are rechecked.
                    workSignal.WaitOne(100);

                    List<ImageTypeActivityQueue> tokens;
                    List<ImageTypeActivityQueue> tokens2 = new List<ImageTypeActivityQueue>();

                    var connect = pendingLock;
                    bool connectresult = false;
                    try { Monitor.Enter(connect, ref connectresult);
                        // Marking the selected managers as processing under the lock lets a later
                        // Schedule call clear the mark and keep them pending.
                        tokens = pendingManagers.Where(CanSend).ToList();
                        tokens.ForEach(manager => manager.isProcessing = true);
                    }
                    finally { if (connectresult) Monitor.Exit(connect); }

                    foreach (var fds in tokens)
                    {
                        // A true result means this manager's work is finished for now; false means
                        // more remains, so the mark is cleared and the event is set to run another
                        // pass.
                        if (fds.SendBatch())
                            tokens2.Add(fds);
                        else
                        {
                            fds.isProcessing = false;
                            workSignal.Set();
                        }
                    }

                    connect = pendingLock;
                    connectresult = false;
                    try { Monitor.Enter(connect, ref connectresult);
                        tokens2.ForEach(CompleteProcessing);
                    }
                    finally { if (connectresult) Monitor.Exit(connect); }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so one failing manager does
                    // not stop the thread for all the others.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "TxManager.ProcessingThread encountered unhandled exception: {0}", ex);
                }
            }
        }

        void OnComponentsQueued(object sender, EventArgs e)
        {
            Schedule(this);
        }

        /// <summary>
        /// Compares raw Stopwatch ticks; nextSendTimestamp starts at 0, so a new manager may send
        /// at once.
        /// </summary>
        bool IntervalElapsed
        {
            get
            {
                long hashedPath = Stopwatch.GetTimestamp();
                return hashedPath >= nextSendTimestamp;
            }
        }
		
        long MsToTicks(uint milliseconds)
        {
            if (milliseconds == 0)
                return 0;

            // Converts with Stopwatch.Frequency; for example, 250 ms at a frequency of 10,000,000
            // gives 2,500,000 ticks. Zero short-circuits to no delay.
            return (long)System.Math.Floor(milliseconds / 1000.0 * Stopwatch.Frequency);
        }

        void UpdateInterval(uint workCostInMs)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", workCostInMs);
            
            // The delay is counted from the moment the send finished, not from when it started.
            long pageShiftCount = MsToTicks(workCostInMs);
            nextSendTimestamp = Stopwatch.GetTimestamp() + pageShiftCount;
        }

        bool CanTransmit
        {
            get
            {
                // A null delegate or a false reply both mean not ready.
                return txDelegate?.ReadyToTransmit() ?? false;
            }
        }

        /// <summary>
        /// Returns true when the manager can leave the pending set: when it is disposed, when there
        /// was nothing to send, or when the batcher has nothing further after this batch.
        /// </summary>
        bool SendBatch()
        {
            if (disposed)
                return true;

            // Takes at most 64 parameter states per pass, so one busy manager cannot hold the
            // thread for long.
            Arguments flightBatcher = batcher.RemoveComponent(64);
            if (flightBatcher.ParameterStates.Length == 0)
                return true;

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", flightBatcher.ParameterStates.Length);
            // On a failed send the interval is left unchanged, so the manager can retry on the
            // next pass if the batcher still reports work.
            if (!txDelegate.TransmitArguments(flightBatcher))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
            }
            else
            {
                uint workCostInMs = 0;
                foreach (ParameterStateCollection flight in flightBatcher.ParameterStates)
                {
                    ParameterId id = flight.ParameterId;
                    // Cost is the per-id cost times the number of states; for example, 3 states at
                    // 5 ms each add 15 ms to the delay before the next send.
                    uint batchCost = ParameterIdHelpers.CalculateWorkCostInMs(id) * (uint)flight.States.Count();
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", flight.States.Count(), id, batchCost);
                    workCostInMs += batchCost;
                }
                UpdateInterval(workCostInMs);
            }

            // A true result keeps this manager pending and skips validation, because more work is
            // still expected.
            if (batcher.ResolveEditor())
            {
                return false;
            }

            ScheduleValidation();

            return true;
        }

        private void CancelValidation()
        {
            lock (validationLock)
                validationScheduled = false;
        }
        /// <summary>
        /// Validation is only armed once the batcher is drained, and each call restarts the full
        /// timeout.
        /// </summary>
        private void ScheduleValidation()
        {
            if (!autoValidate)
                return;

            lock (validationLock)
            {
                CancelValidation();
                if (disposed)
                    return;
                // The timer is reused through Change with a period of -1, making it one-shot; if
                // Change fails or no timer exists yet, a fresh one is created. CancelValidation
                // re-enters validationLock, which Monitor allows.
                if (validationTimer == null || !validationTimer.Change((long)validationTimeoutMs, -1))
                {
                    validationTimer?.Dispose();
                    validationTimer = new Timer((state) => { ValidationTimerCallback(state); }, null, (long)validationTimeoutMs, -1);
                }
                validationScheduled = true;
            }
        }
        private void ValidationTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TxManager.ValidationTimerCallback");

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", validationTimeoutMs);
                lock (validationLock)
                {
                    // The flag is rechecked under the lock because a callback already in flight
                    // must do nothing once Schedule, StartBuffering or Dispose has cancelled it.
                    if (!validationScheduled)
                        return;

                    validationScheduled = false;
                }

                // Validation is skipped while buffering, and it is not retried afterwards unless
                // another batch rearms the timer.
                if (!((IBuffersTxComponentStates)this).IsBuffering)
                    txDelegate.TryValidate();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"ValidationTimerCallback failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        private void Dispose(bool disposing)
        {
            try
            {
                // Unsubscribes only on the first dispose; the finally block still marks the
                // manager disposed and releases the timer even if removing the handler throws.
                if (!disposed && disposing)
                    batcher.lastNames -= OnComponentsQueued;
            }
            finally
            {
                // SendBatch returns true for a disposed manager, so the processing thread removes
                // it the next time it is picked.
                disposed = true;
                lock (validationLock)
                {
                    validationScheduled = false;
                    validationTimer?.Dispose();
                    validationTimer = null;
                }
            }
        }

        #region Implementation of IBuffersTxComponentStates

        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                // Buffering lasts while at least one requester id is registered, regardless of how
                // many ids there are.
                lock (bufferingLock)
                    return bufferingRequesters.Count != 0;
            }
        }

        bool IBuffersTxComponentStates.StartBuffering(object cancellationId)
        {
            lock (bufferingLock)
            {
                CancelValidation();
                // Cancels any armed validation; a duplicate id returns false and does not add a
                // second entry.
                return bufferingRequesters.Add(cancellationId);
            }
        }

        bool IBuffersTxComponentStates.StopBuffering(object cancellationId)
        {
            lock (bufferingLock)
            {
                // An unknown id returns false. Sending resumes on the thread's next poll, because
                // buffered managers stay in the pending set.
                if (!bufferingRequesters.Remove(cancellationId))
                    return false;
            }
            return true;
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
        {
            this.autoValidate = autoValidate;
        }

        #endregion

        /// <summary>
        /// The requester ids that currently hold buffering open; they are compared by the set's
        /// default equality.
        /// </summary>
        private readonly HashSet<object> bufferingRequesters = new HashSet<object>();
        private readonly object bufferingLock = new object();
        private static readonly SeverityTraceSource traceSource;
		private readonly FileServiceActivityQueue batcher;
        private bool autoValidate = true;
		private readonly ITxManagerDelegate txDelegate;

        /// <summary>
        /// The Stopwatch timestamp before which CanSend rejects this manager.
        /// </summary>
        private long nextSendTimestamp = 0;
		
        private readonly object validationLock = new object();
        /// <summary>
        /// True while the manager is in pendingManagers; it is only changed under pendingLock.
        /// </summary>
        private bool isPending = false;
		
        /// <summary>
        /// Set by the processing thread before sending; Schedule clears it so that
        /// CompleteProcessing keeps the manager pending.
        /// </summary>
        private bool isProcessing;
		
        private bool disposed;

		private const string ProcessingThreadName = "WelveZo.Device.TxManager.ProcessingThread";

		/// <summary>
        /// Milliseconds of idle time before auto-validation, defaults to 2000 ms.
        /// </summary>
        private static uint validationTimeoutMs = 2000;
        /// <summary>
        /// Holds each manager at most once; it is guarded by pendingLock.
        /// </summary>
        private static readonly HashSet<ImageTypeActivityQueue> pendingManagers;
        private static readonly object pendingLock;
		private static readonly AutoResetEvent workSignal;

        private Timer validationTimer;
        private bool validationScheduled;
    }

    /// <summary>
    /// Starts or stops transmit buffering on all devices while any component
    /// requests global buffering.
    /// </summary>
    [Export(typeof(UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class TxBufferingCoordinator : UtilsLib.Platform.Composition.ServerBootstrapComponent
    {
        #region Constructors

        /// <summary>
        /// Subscribes to every imported requester; the requester's RequestedState is read only when
        /// its event fires.
        /// </summary>
        [ImportingConstructor]
        TxBufferingCoordinator([ImportMany] IEnumerable<TxBuffering.IRequestsGlobalRenraTroTxBuffering> requesters)
        {
            foreach (var buffering in requesters)
            {
                buffering.RequestedStateChanged += OnRequestedStateChanged;
            }
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Requesters that currently want buffering; the set also serves as the lock object for
        /// updates.
        /// </summary>
        private readonly HashSet<TxBuffering.IRequestsGlobalRenraTroTxBuffering> activeRequesters = 
            new HashSet<TxBuffering.IRequestsGlobalRenraTroTxBuffering>();

        #endregion

        #region Private methods

        private Action<RenraTroDevice> GetBufferingAction(bool buffer)
        {
            if (buffer)
            {
                return StartBuffering;
            }
            else
            {
                return StopBuffering;
            }
        }

        private void UpdateBuffering(TxBuffering.IRequestsGlobalRenraTroTxBuffering requester)
        {
            lock (activeRequesters)
            {
                // Devices are only touched on a transition. For example, with requesters A and B:
                // A on starts buffering, B on changes nothing, A off changes nothing, and B off
                // stops it.
                bool wasBuffering = activeRequesters.Count != 0;
                if (requester.RequestedState)
                {
                    // A repeat request in the same state returns before any device is touched.
                    if (!activeRequesters.Add(requester))
                    {
                        //already buffering this component
                        return;
                    }
                }
                else
                {
                    if (!activeRequesters.Remove(requester))
                    {
                        //already not buffering this component
                        return;
                    }
                }

                bool willBuffer = activeRequesters.Count != 0;
                if (wasBuffering == willBuffer)
                {
                    return;
                }

                var action = GetBufferingAction(willBuffer);
                // The coordinator passes itself as the cancellation id, so each device holds
                // exactly one entry for it. The lock stays held while every RenraTroDevice is
                // updated, so transitions are applied one at a time.
                foreach (RenraTroDevice device in DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>())
                {
                    action(device);
                }
            }
        }

        #endregion

        #region Event Handlers

        private void OnRequestedStateChanged(object sender, EventArgs e)
        {
            UpdateBuffering((TxBuffering.IRequestsGlobalRenraTroTxBuffering)sender);
        }

        private void StartBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StartBuffering(this);
        }

        private void StopBuffering(RenraTroDevice device)
        {
            device.TxBuffer.StopBuffering(this);
        }

        #endregion
    }
}
