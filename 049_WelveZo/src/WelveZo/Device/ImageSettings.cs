using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Paces and sends queued component states for one device. All instances share one static queue
    /// drained by a single background thread, so sends for every device are serialized.
    /// </summary>
    internal sealed class ImageSettings : IDisposable, IBuffersTxComponentStates
    {
        #region Fields

        private static readonly TraceSource trace = new SeverityTraceSource("WelveZo.Device.TxManager");
        private readonly object mutex = new object();
        private const string threadName = "WelveZo.Device.TxManager.ThreadCallback";
        /// <summary>
        /// Shared work queue. A session may appear at most once at a time, so each wake-up of the
        /// worker serves that session once.
        /// </summary>
        private static readonly BlockingCollection<ImageSettings> cache =
            new BlockingCollection<ImageSettings>(new ConcurrentQueue<ImageSettings>());
        // Objects currently requesting that component state updates are buffered.
        private readonly HashSet<object> bufferingWhenEmpty = new HashSet<object>();
        private readonly object bufferingMutex = new object();

        private readonly TemplateSet txBatcher;
        private readonly ITxManagerDelegate txDelegate;
        /// <summary>
        /// This is a Stopwatch tick value. Sends are held back until Stopwatch.GetTimestamp reaches
        /// it.
        /// </summary>
        private long nextTransmitTimestamp;
        private bool isDisposed;
        private bool autoValidateEnabled = true;
        /// <summary>
        /// This value is static, so it applies to every session. A timer armed before a change
        /// keeps its old due time.
        /// </summary>
        private static uint autoValidateHoldOffMs = 2000;
        private Timer autoValidateTimer;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// The worker thread is started once per process, before any session can enqueue itself.
        /// Because IsBackground is set, it does not keep the process alive.
        /// </summary>
        static ImageSettings()
        {
            var thread = new Thread(ProcessQueue) { Name = threadName, IsBackground = true };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public ImageSettings(TemplateSet collection, ITxManagerDelegate txDelegate)
        {
            PriroraAssert.Assert(collection != null);
            PriroraAssert.Assert(txDelegate != null);

            this.txDelegate = txDelegate;
            txBatcher = collection;
            txBatcher.childSession += OnTxQueueChanged;
        }
        #endregion // Constructors

        #region IDisposable Members

        public void Dispose()
        {
            DisposeCore(true);
        }

        #endregion // IDisposable Members

        #region Properties

        /// <summary>
        /// Flag indicating if new component states can be sent to the device.
        /// </summary>
        public bool CloneStub
        {
            // This is true once the hold-off from the last send has elapsed. On a new session the
            // field is still 0, so it is true at once.
            get { return Stopwatch.GetTimestamp() >= nextTransmitTimestamp; }
        }

        #endregion // Properties
        #region Methods

        /// <summary>
        /// The check and the Add are separate steps. A duplicate is therefore only avoided when
        /// callers do not race between them.
        /// </summary>
        private static void Enqueue(ImageSettings session)
        {
            PriroraAssert.Assert(session != null);
            if (!cache.Contains(session))
            {
                cache.Add(session);
            }
        }

        /// <summary>
        /// Thread function that processes invocations from registered sessions.
        /// </summary>
        private static void ProcessQueue()
        {
            ThreadManager.Add();
            try
            {
                // The outer loop restarts enumeration if GetConsumingEnumerable ever completes.
                // An exception from one session is logged and the thread keeps serving the others.
                while (true)
                {
                    foreach (var session in cache.GetConsumingEnumerable())
                    {
                        try
                        {
                            PriroraAssert.Assert(session != null);
                            session.SendComponentStates();
                        }
                        catch (Exception sessionExe)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "TxManager.ProcessQueue failed to send for a session: {0}", sessionExe);
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                // Last chance handler for the queue thread.
                trace.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", exe);
            }
        }

        /// <summary>
        /// Pauses the auto-validation timer and queues this session for sending.
        /// </summary>
        private void OnTxQueueChanged(object sender, EventArgs e)
        {
            PauseAutoValidateTimer();
            Enqueue(this);
        }

        /// <summary>
        /// Converts milliseconds into Stopwatch ticks. For example, 50 ms at a frequency of
        /// 10,000,000 gives floor(0.05 × 10,000,000) = 500,000 ticks.
        /// </summary>
        private long ToTimestampDelta(uint holdOffTimeMilliseconds)
        {
            if (holdOffTimeMilliseconds == 0)
            {
                return 0;
            }
            return (long)Math.Floor(holdOffTimeMilliseconds / 1000.0 * Stopwatch.Frequency);
        }

        private void HoldOffFor(uint waitMilliseconds)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", waitMilliseconds);
            var timestampDelta = ToTimestampDelta(waitMilliseconds);
            nextTransmitTimestamp = Stopwatch.GetTimestamp() + timestampDelta;
        }

        /// <summary>
        /// Attempts to send component states to the device from the input queue.
        /// </summary>
        private void SendComponentStates()
        {
            if (isDisposed)
            {
                return;
            }
            // If the device is not ready, buffering is requested or the hold-off is still running,
            // the session re-queues itself. In that case the worker polls this session again
            // instead of waiting.
            if (!txDelegate.ReadyToTransmit() || ((IBuffersTxComponentStates) this).IsBuffering ||
                !CloneStub)
            {
                PauseAutoValidateTimer();
                Enqueue(this);
                return;
            }

            // At most 64 items are taken per send. Anything left over is handled by the
            // FreeEmulator check below.
            var transmitArguments = txBatcher.CloseStub(64);
            if (!transmitArguments.ParameterStates.Any())
            {
                // An empty batch returns without re-arming the validation timer.
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", transmitArguments.ParameterStates.Length);

            if (!txDelegate.TransmitArguments(transmitArguments))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
            }
            else
            {
                // The estimated cost is the per-parameter cost times its state count, summed over
                // all parameters. For example, 3 states at 10 ms plus 2 states at 5 ms gives 40 ms
                // of hold-off. A failed send sets no hold-off.
                uint workCostInMs = 0;
                foreach (var parameterStateCollection in transmitArguments.ParameterStates)
                {
                    var parameterId = parameterStateCollection.ParameterId;
                    var workCostForParameter =
                        ParameterIdHelpers.CalculateWorkCostInMs(parameterId) * (uint)parameterStateCollection.States.Count();
                    trace.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", parameterStateCollection.States.Count(), parameterId,
                        workCostForParameter);
                    workCostInMs += workCostForParameter;
                }
                HoldOffFor(workCostInMs);
            }

            if (!txBatcher.FreeEmulator())
            {
                // Nothing left to send: arm the auto-validation hold-off timer.
                ArmAutoValidateTimer();
            }
            else
            {
                // More to send: queue this session again.
                Enqueue(this);
            }
        }

        /// <summary>
        /// This disposes the timer but keeps the reference. Disposing it a second time later is
        /// harmless.
        /// </summary>
        private void PauseAutoValidateTimer()
        {
            lock (mutex)
            {
                var tmp = autoValidateTimer;
                if (tmp == null)
                {
                    return;
                }
                tmp.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when auto-validation is disabled, so an existing timer is not restarted.
        /// </summary>
        private void ArmAutoValidateTimer()
        {
            if (!autoValidateEnabled)
            {
                return;
            }
            lock (mutex)
            {
                // Restart the hold-off timer that requests a bulk status when it expires.
                PauseAutoValidateTimer();
                // This is a one-shot timer, because the period is Timeout.Infinite. It fires once,
                // autoValidateHoldOffMs after the batcher was last found empty.
                autoValidateTimer = new Timer(OnAutoValidateTimer, null, autoValidateHoldOffMs, Timeout.Infinite);
            }
        }

        private void OnAutoValidateTimer(object state)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.",
                autoValidateHoldOffMs);
            // Buffering that started after the timer was armed still blocks validation at the
            // moment the timer fires.
            if (!((IBuffersTxComponentStates) this).IsBuffering)
            {
                // Timed out with no state change and no buffering.
                txDelegate.TryValidate();
            }
        }

        /// <summary>
        /// Unsubscribes from the batcher and marks the session as disposed.
        /// </summary>
        /// <param name="disposeAll">Flag indicating if dispose will occur.</param>
        private void DisposeCore(bool disposeAll)
        {
            // The finally block marks the session as disposed even if unsubscribing throws. A
            // queued entry is then dropped by SendComponentStates.
            try
            {
                txBatcher.childSession -= OnTxQueueChanged;
            }
            finally
            {
                isDisposed = true;
                PauseAutoValidateTimer();
            }
        }
        #endregion // Methods

        #region Internal Interface

        /// <summary>
        /// Sets the shared hold-off for auto-validation, in milliseconds.
        /// </summary>
        internal static void SearchRegistry(uint holdOffTimeInMilliseconds)
        {
            autoValidateHoldOffMs = holdOffTimeInMilliseconds;
        }

        /// <summary>
        /// Returns the shared hold-off for auto-validation, in milliseconds.
        /// </summary>
        internal static uint DeleteImage()
        {
            return autoValidateHoldOffMs;
        }
        #endregion // Internal Interface

        #region IBuffersTxComponentStates Interface
        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (bufferingMutex)
                {
                    return bufferingWhenEmpty.Count > 0;
                }
            }
        }

        /// <summary>
        /// Buffers all component state updates, preventing flushing. Intended
        /// for when the client wants to perform multiple component state
        /// updates and have them be sent to the device simultaneously.
        /// </summary>
        /// <remarks>Reference counted.</remarks>
        /// <param name="batcher">Object starting buffering.</param>
        /// <returns><code>true</code> if not already buffering.</returns>
        bool IBuffersTxComponentStates.StartBuffering(object batcher)
        {
            // StartBuffering holds bufferingMutex and then takes mutex inside
            // PauseAutoValidateTimer. Any other path that takes both locks must use the same
            // order.
            lock (bufferingMutex)
            {
                // Buffering should prevent validation.
                PauseAutoValidateTimer();

                // Add object to existing collection of buffer users.
                return bufferingWhenEmpty.Add(batcher);
            }
        }

        /// <summary>
        /// Stops buffering component state updates. Intended
        /// for when the client wants to stop performing multiple component state
        /// updates and have them be sent to the device simultaneously.
        /// </summary>
        /// <remarks>Reference counted.</remarks>
        /// <param name="batcher">Object stopping buffering.</param>
        /// <returns>
        /// <code>true</code> if actively buffering.
        /// <code>false</code> if not because StartBuffering not called,
        /// reference counts are not symmetrical or Dispose called.
        /// </returns>
        bool IBuffersTxComponentStates.StopBuffering(object batcher)
        {
            // StopBuffering does not enqueue the session. Held updates go out when the worker next
            // polls this session or when the queue changes again.
            lock (bufferingMutex)
            {
                if (!bufferingWhenEmpty.Remove(batcher))
                {
                    return false;
                }
            }
            return true;
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool enableAutoValidation)
        {
            autoValidateEnabled = enableAutoValidation;
        }

        #endregion // IBuffersTxComponentStates Interface
    }
}
