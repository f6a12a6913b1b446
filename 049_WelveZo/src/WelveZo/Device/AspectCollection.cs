using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
// ReSharper disable RedundantDefaultMemberInitializer
namespace PRIRORA.WelveZo.Device
{
    /// <summary> A transmit batcher. </summary>
    internal sealed class AspectCollection : IDisposable, IBuffersTxComponentStates
    {
        /// <summary> The trace. </summary>
        private static readonly TraceSource trace;

        /// <summary> Name of the egress thread. </summary>
        private const string EgressThreadName = "WelveZo.Device.TxManager.ThreadCallback";

        /// <summary> Queue the tx. </summary>
        private static readonly BlockingCollection<AspectCollection> queue;

        /// <summary> Static constructor. </summary>
        static AspectCollection()
        {
            trace = new SeverityTraceSource("WelveZo.Device.TxManager");

            // One static queue and one worker thread serve every batcher instance, so a slow send
            // holds up all the others.
            queue = new BlockingCollection<AspectCollection>(new ConcurrentQueue<AspectCollection> ());

            // This is a background thread, so it never keeps the process alive.
            var thread = new Thread(ProcessQueue)
            {
                Name = EgressThreadName,
                IsBackground = true
            };

            ThreadManager.Add(thread);
            thread.Start();
        }

        /// <summary> The active buffering brackets. </summary>
        private readonly HashSet<object> brackets = new HashSet<object>();
        /// <summary> The lock for the buffering brackets. </summary>
        private readonly object bracketsLock = new object();

        /// <summary> True to validate the device once the batcher runs empty. </summary>
        private bool autoValidateDevice = true;


        /// <summary> The validation timer lock. </summary>
        private readonly object timerLock = new object();

        /// <summary> Constructor. </summary>
        ///
        /// <param name="session"> The session. </param>
        /// <param name="txManager"> The caller. </param>
        public AspectCollection(ProcessContext session, ITxManagerDelegate txManager)
        {
            PriroraAssert.Assert(session != null);
            PriroraAssert.Assert(txManager != null);

            this.txManager = txManager;
            this.session = session;
            // The subscription is removed in Unsubscribe when disposed.
            this.session.variableHandle += OnSessionChanged;
        }

        /// <summary> Queues a batcher for processing. </summary>
        ///
        /// <param name="batcher"> The batcher. </param>
        private static void Enqueue(AspectCollection batcher)
        {
            PriroraAssert.Assert(batcher != null);

            // Contains and Add are two separate steps, so two concurrent callers can both add the
            // same batcher. The only cost is an extra ProcessBatch pass.
            if (!queue.Contains(batcher))
            {
                queue.Add(batcher);
            }
        }
        

        /// <summary> Process the call queue. </summary>
        private static void ProcessQueue()
        {
            ThreadManager.Add();
            try
            {
                // After the collection completes, this loop would keep re-entering
                // GetConsumingEnumerable. An exception from a batch is logged and the worker
                // goes on with the next batcher.
                while (true)
                {
                    foreach (var batcher in queue.GetConsumingEnumerable())
                    {
                        PriroraAssert.Assert(batcher != null);
                        try
                        {
                            batcher.ProcessBatch();
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "TxManager.ProcessBatch encountered unhandled exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Critical,
                    0 /* technology dependent error code */,
                    "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }

        /// <summary> Handles a change of the session. </summary>
        ///
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The event arguments. </param>
        private void OnSessionChanged(object sender, EventArgs e)
        {
            // A session change cancels idle validation and schedules a send.
            StopTimer();
            Enqueue(this);
        }

        /// <summary> Gets a value indicating whether the transmit interval has elapsed. </summary>
        ///
        /// <value> True if the interval has elapsed, false if not. </value>
        public bool AddEmulator
        {
            // Compares raw Stopwatch timestamps, so the comparison depends on
            // nextTransmitTimestamp being stored in stopwatch ticks.
            get { return Stopwatch.GetTimestamp() >= nextTransmitTimestamp; }
        }

        /// <summary> Calculates the interval. </summary>
        ///
        /// <param name="intervalMs"> The interval in milliseconds. </param>
        ///
        /// <returns> The interval in stopwatch ticks. </returns>
        private long CalculateInterval(uint intervalMs)
        {
            if (intervalMs == 0)
                return 0;
            // Converts milliseconds to stopwatch ticks. For example, 15 ms at 10,000,000 ticks per
            // second gives 150,000 ticks.
            return (long) Math.Floor(intervalMs/1000.0*Stopwatch.Frequency);
        }

        /// <summary> Updates the interval time. </summary>
        ///
        /// <param name="intervalMs"> The interval in milliseconds. </param>
        private void UpdateIntervalTime(uint intervalMs)
        {
            trace.TraceEvent(TraceEventType.Verbose,
                0 /* technology dependent error code */, 
                "Updating interval time with {0} ms.", intervalMs);

            var interval = CalculateInterval(intervalMs);
            nextTransmitTimestamp = Stopwatch.GetTimestamp() + interval;
        }

        /// <summary> Sends the next batch of component states. </summary>
        private void ProcessBatch()
        {
            // A disposed batcher can still be in the queue, and is skipped here.
            if (disposed)
                return;

            // While not ready, buffering or still inside the cost interval, the batcher puts
            // itself back on the queue. The worker then keeps polling until these conditions
            // clear.
            if (!txManager.ReadyToTransmit() || ((IBuffersTxComponentStates)this).IsBuffering ||
                !AddEmulator)
            {
                StopTimer();
                Enqueue(this);
                return;
            }

            // Takes at most 64 items from the session per batch.
            var arguments = session.InsertDomain(64);
            // An empty take neither requeues nor arms the validation timer.
            if (arguments.ParameterStates.Length == 0)
            {
                return;
            }

            trace.TraceEvent(
                TraceEventType.Verbose,
                0 /* technology dependent error code */,
                "{0} Component States to Send.", arguments.ParameterStates.Length); 

            if (!txManager.TransmitArguments(arguments))
            {
                trace.TraceEvent(TraceEventType.Error,
                    0 /* technology dependent error code */,
                    "Failed to send Component States.");
            }
            else
            {
                uint totalCostMs = 0;
                foreach (var parameterState in arguments.ParameterStates)
                {
                    var parameterId = parameterState.ParameterId;
                    // Cost is the per-parameter cost multiplied by the state count. For example, 3
                    // states at 5 ms each give 15 ms, which blocks the next send for that long.
                    var costMs = parameterId.CalculateWorkCostInMs()* (uint) parameterState.States.Count();
                    trace.TraceEvent(TraceEventType.Verbose,
                        0 /* technology dependent error code */, "{0} {1}(s) ({2} ms).",
                        parameterState.States.Count(), parameterId, costMs
                        );

                    // uint addition wraps around silently if the total overflows.
                    totalCostMs += costMs;
                }
                // Only a successful send pushes the next transmit time forward.
                UpdateIntervalTime(totalCostMs);
            }

            // Work still pending means another pass right away. Otherwise the idle validation
            // timer starts.
            if (session.EnableDeployment())
            {
                Enqueue(this);
            }
            else
            {
                StartTimer();
            }
        }

        /// <summary> Stops the timer. </summary>
        private void StopTimer()
        {
            lock (timerLock)
            {
                // The disposed timer stays in the field, but a new one is always created before
                // the timer is used again.
                var currentTimer = timer;
                if (currentTimer != null)
                    currentTimer.Dispose();
            }
        }

        /// <summary> Starts the timer. </summary>
        private void StartTimer()
        {
            if (!autoValidateDevice)
            {
                return;
            }

            lock (timerLock)
            {
                // Re-entering timerLock is allowed, because Monitor locks are reentrant.
                StopTimer();
                // A one-shot timer that fires once after validateDelayMs.
                timer = new Timer(ValidateDevice
                    , null, validateDelayMs, Timeout.Infinite);
            }
        }

        /// <summary> Validate the device. </summary>
        ///
        /// <param name="state"> The state. </param>
        private void ValidateDevice(object state)
        {
            trace.TraceEvent(TraceEventType.Information, 0 /* no category */,
               "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.", validateDelayMs);

            // If buffering started after the timer fired, validation is skipped.
            if (!((IBuffersTxComponentStates)this).IsBuffering)
            {
                txManager.TryValidate();
            }
        }

        #region IBuffersTxComponentStates
        /// <summary> Gets a value indicating whether the buffering. </summary>
        ///
        /// <value> True if buffering, false if not. </value>
        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (bracketsLock)
                {
                    return brackets.Count != 0;
                }
            }
        }

        /// <summary> Starts a buffering. </summary>
        ///
        /// <param name="bracket"> The bracket. </param>
        ///
        /// <returns> True if it succeeds, false if it fails. </returns>
        bool IBuffersTxComponentStates.StartBuffering(object bracket)
        {
            lock (bracketsLock)
            {
                // Starting a buffer cancels any pending idle validation.
                StopTimer();
                // Returns false when the bracket is already active. A bracket counts only once.
                return brackets.Add(bracket);
            }
        }

        /// <summary> Stop buffering. </summary>
        ///
        /// <param name="bracket"> The bracket. </param>
        ///
        /// <returns> True if it succeeds, false if it fails. </returns>
        bool IBuffersTxComponentStates.StopBuffering(object bracket)
        {
            lock (bracketsLock)
            {
                // Removing the last bracket does not requeue the batcher. Sending resumes on the
                // next enqueue.
                if (!brackets.Remove(bracket))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary> Sets the automatic validate device. </summary>
        ///
        /// <param name="autoValidate"> True to AutoValidation. </param>
        void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
        {
            this.autoValidateDevice = autoValidate;
        }
        #endregion
        /// <summary> Gets true if disposed. </summary>
        ///
        /// <value> True if disposed, false if not. </value>
        private bool disposed;
        
        /// <summary> Dispose. </summary>
        public void Dispose()
        {
            StopTimer();
            Unsubscribe(true);
        }

        /// <summary> Unsubscribe. </summary>
        ///
        /// <param name="disposing"> True to unsubscribe from the session. </param>
        private void Unsubscribe(bool disposing )
        {
            try
            {
                if (!disposed && disposing)
                {
                    session.variableHandle -= OnSessionChanged;
                }
            }
            finally
            { 
                // The flag is set even if unsubscribing throws, so Dispose runs only once.
                disposed = true;
            }
        }

        /// <summary> The delay in milliseconds before the device is validated. </summary>
        private static uint validateDelayMs = 2000;

        /// <summary> The session. </summary>
        private readonly ProcessContext session;
        /// <summary> The tx manager. </summary>
        private readonly ITxManagerDelegate txManager;
        /// <summary> The validation timer. </summary>
        private Timer timer;

        /// <summary> The timestamp from which the next transmission is allowed. </summary>
        private long nextTransmitTimestamp;

        /// <summary> Sets the validate dev delay in milliseconds. </summary>
        internal static void GenerateProject(uint delayMs)
        {
            // This value is static, so it changes the delay for every batcher. It only affects
            // timers started afterwards.
            validateDelayMs = delayMs;
        }

        /// <summary> Gets the validate dev delay in milliseconds. </summary>
        ///
        /// <returns> The delay in milliseconds. </returns>
        internal static uint ToggleCommand()
        {
            return validateDelayMs;
        }
    }
}
