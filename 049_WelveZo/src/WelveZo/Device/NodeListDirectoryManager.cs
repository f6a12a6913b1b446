namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     The TxManager thread calls the device to check its state and receives status notifications from the parameter
    ///     manager. Once it receives a notification it sends down the commands to the device and initiates a callback for
    ///     continuation of normal operation. A separate thread is used to maintain the parameter manager thread response.
    /// </summary>
    internal sealed class NodeListDirectoryManager : IDisposable, IBuffersTxComponentStates
    {
        private static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Device.TxManager");

        private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";

        /// <summary>
        /// One queue and one thread serve every instance, so a slow ProcessTx on one device delays
        /// all the others.
        /// </summary>
        private static readonly BlockingCollection<NodeListDirectoryManager> queue = new BlockingCollection<NodeListDirectoryManager>(new ConcurrentQueue<NodeListDirectoryManager>());

        private readonly HashSet<object> bufferingObjects = new HashSet<object>();

        private readonly object bufferingLock = new object();

        private readonly ViewDirectoryManager parameterManager;

        private readonly ITxManagerDelegate txDelegate;

        private bool autoValidate = true;

        private long throttleEndTimestamp;

        /// <summary>
        ///     The object on which we synchronize.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        ///     The timer that will respond when it is time to do maintenance.
        /// </summary>
        private Timer validationTimer;

        /// <summary>
        ///     Have we been disposed?
        /// </summary>
        private bool disposed;

        private static uint autoValidationTimeout = 2000;

        /// <summary>
        ///     Initializes static members of the <see cref="NodeListDirectoryManager" /> class.
        /// </summary>
        static NodeListDirectoryManager()
        {
            Thread thread = new Thread(ProcessQueue);
            {
                thread.Name = ThreadName;
                thread.IsBackground = true;
            }

            ThreadManager.Add(thread);
            thread.Start();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="NodeListDirectoryManager" /> class.
        /// </summary>
        /// <param name="parameterManager">The <strong>TxParameterManager</strong> with which the device has to interact.</param>
        /// <param name="txDelegate">The delegate that allows us access to the remote device.</param>
        public NodeListDirectoryManager(ViewDirectoryManager parameterManager, ITxManagerDelegate txDelegate)
        {
            PriroraAssert.Assert(parameterManager != null);
            PriroraAssert.Assert(txDelegate != null);
            this.txDelegate = txDelegate;
            this.parameterManager = parameterManager;
            this.parameterManager.lastTimer += OnParametersChanged;
        }

        private static void Enqueue(NodeListDirectoryManager manager)
        {
            PriroraAssert.Assert(manager != null);
            // Contains is a linear scan that races with the consumer, so a manager can be queued
            // twice; ProcessTx simply runs again and finds nothing new.
            if (!queue.Contains(manager))
            {
                queue.Add(manager);
            }
        }

        private static void ProcessQueue()
        {
            ThreadManager.Add((string)null);
            try
            {
                while (true)
                {
                    // GetConsumingEnumerable blocks while the queue is empty and never ends unless
                    // adding is completed, so the outer loop only matters if that happens.
                    foreach (NodeListDirectoryManager manager in queue.GetConsumingEnumerable())
                    {
                        PriroraAssert.Assert(manager != null);
                        try
                        {
                            manager.ProcessTx();
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "TxManager.ProcessTx encountered unhandled exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }

        private void OnParametersChanged(object sender, EventArgs e)
        {
            // A pending change means the queue is no longer empty, so any status check that was
            // counting down is cancelled.
            StopValidationTimer();
            Enqueue(this);
        }

        /// <summary>
        ///     Gets a value indicating whether or not the throttle has been clear for the period required.
        /// </summary>
        public bool CleanForm => Stopwatch.GetTimestamp() >= throttleEndTimestamp;

        private long MillisecondsToTicks(uint milliseconds)
        {
            if (milliseconds == 0)
            {
                return 0;
            }

            // Converts to Stopwatch ticks; for example, 250 ms with a 10,000,000 Hz frequency
            // gives 2,500,000 ticks.
            return (long)Math.Floor(milliseconds / 1000d * Stopwatch.Frequency);
        }

        private void UpdateThrottle(uint milliseconds)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", milliseconds);

            long ticks = MillisecondsToTicks(milliseconds);
            // Sends stay held until the device has had time to process what was just sent.
            throttleEndTimestamp = Stopwatch.GetTimestamp() + ticks;
        }

        private void ProcessTx()
        {
            if (disposed)
            {
                return;
            }

            // While the device isn't ready, or is buffering, or the throttle hasn't run out, the
            // manager requeues itself at once, so the shared thread keeps cycling without sleeping
            // until one of these clears.
            if (!txDelegate.ReadyToTransmit())
            {
                StopValidationTimer();
                Enqueue(this);
                return;
            }

            if (((IBuffersTxComponentStates)this).IsBuffering)
            {
                StopValidationTimer();
                Enqueue(this);
                return;
            }
            
            if (!CleanForm)
            {
                StopValidationTimer();
                Enqueue(this);
                return;
            }

            // Takes at most 64 changes per send; anything left over is picked up by the
            // OrderConfig check below.
            Arguments arguments = parameterManager.ProcessEditor(64);

            if (arguments.ParameterStates.Length == 0)
            {
                // Nothing to send: the manager returns without starting the validation timer.
                return;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.", arguments.ParameterStates.Length);

            if (!txDelegate.TransmitArguments(arguments))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
            }
            else
            {
                uint totalCost = 0;
                foreach (ParameterStateCollection collection in arguments.ParameterStates)
                {
                    ParameterId parameterId = collection.ParameterId;
                    // The cost is per state, so 3 states of a 20 ms parameter add 60 ms. Unsigned
                    // arithmetic wraps silently on overflow.
                    uint cost = parameterId.CalculateWorkCostInMs() * (uint)collection.States.Count();
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", collection.States.Count(), parameterId, cost);
                    totalCost += cost;
                }

                UpdateThrottle(totalCost);
            }

            // More changes are still waiting, so the manager goes back in the queue; the status
            // check is only scheduled once everything has gone out.
            if (parameterManager.OrderConfig())
            {
                Enqueue(this);
            }
            else
            {
                StartValidationTimer();
            }
        }

        /// <summary>
        ///     Kills the verification timer if it is running.
        /// </summary>
        private void StopValidationTimer()
        {
            lock (syncObject)
            {
                if (validationTimer == null)
                {
                    return;
                }

                // The field is not set to null after Dispose, so later calls dispose the same
                // timer again, which Timer permits.
                validationTimer.Dispose();
            }
        }

        /// <summary>
        ///     Enables a timer which will query the device for a status report once the tx is empty for a pre-determined interval.
        /// </summary>
        private void StartValidationTimer()
        {
            if (!autoValidate)
            {
                return;
            }

            lock (syncObject)
            {
                // Monitor locks are reentrant, so calling StopValidationTimer while holding
                // syncObject does not deadlock.
                StopValidationTimer();
                // One-shot timer: it fires once after autoValidationTimeout ms and never repeats.
                validationTimer = new Timer(OnValidationTimer, null, autoValidationTimeout, Timeout.Infinite);
            }
        }

        private void OnValidationTimer(object state)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", autoValidationTimeout);

            // While buffering is requested, the status check is dropped rather than postponed.
            if (((IBuffersTxComponentStates)this).IsBuffering)
            {
                return;
            }
            

            txDelegate.TryValidate();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            try
            {
                if (disposed || !disposing)
                {
                    return;
                }

                parameterManager.lastTimer -= OnParametersChanged;
                StopValidationTimer();
            }
            finally
            {
                // Set even when unsubscribing throws, so ProcessTx stops sending regardless.
                disposed = true;
            }
        }

        /// <summary>
        ///     Used to configure the automatic status timeout.
        /// </summary>
        /// <param name="timeout">
        ///     The time in ms between the time the tx queue is emptied and the subsequent request status event.
        /// </param>
        internal static void DisableEditor(uint timeout)
        {
            // Static, so this changes the delay for every instance. Only timers started afterwards
            // use the new value.
            autoValidationTimeout = timeout;
        }

        /// <summary>
        ///     Used to read the automatic status timeout.
        /// </summary>
        /// <returns>The time in ms between the time the tx queue is emptied and the subsequent request status event.</returns>
        internal static uint FreePane()
        {
            return autoValidationTimeout;
        }

        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (bufferingLock)
                {
                    // Buffering stays on while any requester still holds it; each requester is
                    // counted once.
                    return bufferingObjects.Count != 0;
                }
            }
        }

        /// <summary>
        ///     Stops the tx queue delivering commands until it is fully buffered.
        /// </summary>
        /// <param name="requester">The object requesting that the tx queue be buffered.</param>
        /// <returns>
        ///     <strong>TRUE</strong> if the object was not already buffering the queue, <strong>FALSE</strong> otherwise.
        /// </returns>
        bool IBuffersTxComponentStates.StartBuffering(object requester)
        {
            lock (bufferingLock)
            {
                // A status check must not fire while sends are being held.
                StopValidationTimer();
                return bufferingObjects.Add(requester);
            }
        }

        /// <summary>
        ///     Releases the tx queue to deliver commands to the remote device.
        /// </summary>
        /// <param name="requester">The object allowing the queue to be released.</param>
        /// <returns>
        ///     <strong>TRUE</strong> if the object was buffering the queue, <strong>FALSE</strong> otherwise.
        /// </returns>
        bool IBuffersTxComponentStates.StopBuffering(object requester)
        {
            lock (bufferingLock)
            {
                // Releasing never enqueues this manager, so held changes wait until the next
                // parameter change or until the manager's own requeue loop picks them up.
                if (!bufferingObjects.Remove(requester))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Enables or disables the low-priority query status responses.
        /// </summary>
        /// <param name="enabled"><strong>TRUE</strong> if event enabled, <strong>FALSE</strong> otherwise.</param>
        void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled)
        {
            autoValidate = enabled;
        }
    }
}
