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
    using PRIRORA.UtilsLib;

    using TxManagerQueue = System.Collections.Concurrent.BlockingCollection<TxManager>;

    internal sealed class TxManager : IDisposable, IBuffersTxComponentStates
    {

        private static readonly TraceSource trace = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Device.TxManager");
        private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";

        //! A single process queue is used for all this type's instances to 
        //! ensure only one write operation happens on the Dante Hardware Module
        //! at any one time
        private static readonly TxManagerQueue ProcessQueue = new TxManagerQueue(new ConcurrentQueue<TxManager>());

        static TxManager()
        {
            // Process the queue on a persistent thread;
            // we only have one ProcessQueue to handle messages for all instances
            // and persistent threads don't conflict with reset
            var enqueueThread = new Thread(TxManager.ProcessQueues) { Name = TxManager.ThreadName, IsBackground = true };
            // This is a background thread, so it does not keep the process alive. It is registered
            // before starting so that ThreadManager knows about it from the first iteration.
            ThreadManager.Add(enqueueThread);
            enqueueThread.Start();
        }

        private readonly ControlStreamOutlineAttribute _delayManager;
        private readonly ITxManagerDelegate _transmitter;
        private long _outputTime;
        private bool _disposed;

        //! Interval can be overridden via API method
        private static uint _validationIntervalMillisecondsStatic = 2000;

        //! The Timer object used to make validation requests
        private Timer _validationTimer;

        private readonly HashSet<object> _bufferSources = new HashSet<object>();
        private readonly object _bufferSourcesMutex = new object();
        private bool _automaticValidation = true;
        private readonly object _validationTimerMutex = new object();

        //! Create a new instance of the TxManager that sends control messages
        //! through the TxIntf
        public TxManager(ControlStreamOutlineAttribute inDelayManager, ITxManagerDelegate inTransmitter)
        {
            PriroraAssert.Assert(inDelayManager != null);
            PriroraAssert.Assert(inTransmitter != null);

            _transmitter = inTransmitter;
            _delayManager = inDelayManager;
            // Each currentTimer event disables the validation timer and queues this instance.
            // Dispose unsubscribes, so the event source must outlive this object.
            _delayManager.currentTimer += UpdateOutputTimeNow;
        }

        //! Adds this type's instance to the queue processor unless it is already queued
        private static void Enqueue(TxManager inInstance)
        {
            PriroraAssert.Assert(inInstance != null);

            // This check and the Add are not atomic. The shown code only enqueues from the
            // processing thread, the currentTimer handler and the requeue paths, so a duplicate
            // entry just causes an extra DoTransmitQueue pass.
            if (ProcessQueue.Contains(inInstance) == false)
            {
                ProcessQueue.Add(inInstance);
            }
        }

        //! Process the queued instances, letting each transmit in turn
        private static void ProcessQueues()
        {
            ThreadManager.Add(null);

            try
            {
                while (true)
                {
                    // GetConsumingEnumerable blocks until an instance is added, so an idle queue
                    // costs no CPU. The outer loop restarts enumeration if it ever ends.
                    foreach (var delegateInstance in ProcessQueue.GetConsumingEnumerable())
                    {
                        PriroraAssert.Assert(delegateInstance != null);
                        try
                        {
                            delegateInstance.DoTransmitQueue();
                        }
                        catch (Exception ex)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "TxManager.DoTransmitQueue failed with exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Critical, 0, "TxManager.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }

        //! Event handler for when the dynamic state changes.
        //! Stops the validation timer and queues this instance for transmission.
        private void UpdateOutputTimeNow(object inSender, EventArgs inArgs)
        {
            DisableValidationTimer();
            Enqueue(this);
        }

        ///--------------------------------------------------------------------------------
        /// Interval time management
        ///--------------------------------------------------------------------------------

        //! Returns true if a new property packet may be transmitted
        public bool OutputTimeHasPassed
        {
            get { return Stopwatch.GetTimestamp() >= _outputTime; }
        }

        private long CalculateTime(uint inTimeDelayMilliseconds)
        {
            if (inTimeDelayMilliseconds == 0u)
            {
                return 0L;
            }
            // Converts milliseconds to Stopwatch ticks, rounding down. With a Stopwatch.Frequency
            // of 10,000,000 ticks per second, 25 ms gives 250,000 ticks. A zero delay returns 0,
            // so the output time becomes "now".
            return (long)Math.Floor(inTimeDelayMilliseconds / 1000.0 * Stopwatch.Frequency);
        }

        //! Updates the interval
        private void UpdateOutputTime(uint inTimeDelayMilliseconds)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Updating interval time with {0} ms.", inTimeDelayMilliseconds);    

            var ticksOffset = CalculateTime(inTimeDelayMilliseconds);
            _outputTime = Stopwatch.GetTimestamp() + ticksOffset;
        }

        ///--------------------------------------------------------------------------------
        /// Transmission
        ///--------------------------------------------------------------------------------

        //! Attempt to perform update to part of control manager thread
        //! Avoid lock being held for longer than necessary
        private void DoTransmitQueue()
        {
            // A disposed instance may still be in the shared queue. It is dropped here and not
            // requeued.
            if (_disposed)
            {
                return;
            }

            // If the transmitter is busy, a buffer source is active or the previous batch's
            // estimated time has not elapsed, this instance is requeued rather than waited on. The
            // single processing thread therefore keeps cycling through all queued instances.
            if (!_transmitter.ReadyToTransmit() ||
                ((IBuffersTxComponentStates)this).IsBuffering ||
                OutputTimeHasPassed == false)
            {
                DisableValidationTimer();
                Enqueue(this);
                return;   // the device is already busy or not active
            }

            // Takes at most 64 states per pass, so a large backlog is spread over several timed
            // batches.
            Arguments outboundControlMessages = _delayManager.CleanDrive(64);

            if (outboundControlMessages.ParameterStates.Length == 0)
            {
                return; //nothing left to transmit
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Component States to Send.",
                                                outboundControlMessages.ParameterStates.Length);            

            // send Component States
            if (!_transmitter.TransmitArguments(outboundControlMessages))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to send Component States.");
            }
            else
            {
                uint timeDelayMilliseconds = 0;
                foreach (var stateCollection in outboundControlMessages.ParameterStates)
                {
                    var parameterId = stateCollection.ParameterId;
                    // The estimated work cost is the per-parameter cost multiplied by the number
                    // of states in the collection. For example, 3 states at 2 ms each add 6 ms.
                    // The sum over all collections sets how long OutputTimeHasPassed stays false.
                    uint eachDelay = ParameterIdHelpers.CalculateWorkCostInMs(parameterId) * (uint)stateCollection.States.Count();
                    trace.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}(s) ({2} ms).", stateCollection.States.Count(), parameterId, eachDelay);
                    timeDelayMilliseconds += eachDelay;
                }

                UpdateOutputTime(timeDelayMilliseconds);
                
            }

            // The validation timer is only restarted once nothing remains to send. While there is
            // a backlog, the device is never asked for bulk status.
            if (_delayManager.SelectAssistant())
            { //requeue if more states need to be sent
                Enqueue(this);
                return;
            }

            RestartValidationTimer();
        }

        //! Disable the validation timer if it's enabled.
        private void DisableValidationTimer()
        {
            lock (_validationTimerMutex)
            {
                // The timer field is disposed but not set to null. A later call disposes the same
                // Timer again, which Timer allows.
                _validationTimer?.Dispose();
            }
        }

        //! Initiate the periodic request for state by reinitialising the timer object
        private void RestartValidationTimer()
        {
            if (!_automaticValidation)
            {
                return;
            }
            // DisableValidationTimer takes the same mutex again. This is allowed because Monitor
            // locks are reentrant on the same thread.
            lock (_validationTimerMutex)
            {
                // Disable the old timer if it exists
                DisableValidationTimer();

                // This is a one-shot timer: its period is Timeout.Infinite. It fires once after
                // the current static interval, and the interval is read only at creation.
                _validationTimer = new Timer(ValidationTimerCallback, null, _validationIntervalMillisecondsStatic, Timeout.Infinite);
            }
        }

        ///--------------------------------------------------------------------------------
        /// Validation Timer Management
        ///--------------------------------------------------------------------------------

        //! Attempt to initiate a request for configuration state
        private void ValidationTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TxManager.ValidationTimerCallback");

                trace.TraceEvent(TraceEventType.Information, 0,
                                 "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.",
                                  _validationIntervalMillisecondsStatic);

                // if the queue isn't empty, then this call would just block!
                if (!((IBuffersTxComponentStates)this).IsBuffering)
                {
                    _transmitter.TryValidate();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, String.Format("ValidationTimerCallback failed with {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        //! IDispose destructor, disconnect the hooking to change notifications
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            try
            {
                // The finally block marks the instance disposed even if unsubscribing throws, so a
                // second Dispose does nothing.
                if (!_disposed && disposing)
                {
                    _delayManager.currentTimer -= UpdateOutputTimeNow;
                    DisableValidationTimer();
                }
            }
            finally
            {
                _disposed = true;
            }
        }
    
        internal static void SetValidationIntervalMs(uint intervalMs)
        {
            // This value is shared by all instances and affects only timers created after the
            // change.
            _validationIntervalMillisecondsStatic = intervalMs;
        }

        internal static uint GetValidationIntervalMs()
        {
            return _validationIntervalMillisecondsStatic;
        }

        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (_bufferSourcesMutex)
                {
                    return _bufferSources.Count > 0;
                }
            }
        }

        bool IBuffersTxComponentStates.StartBuffering(object inSender)
        {
            lock (_bufferSourcesMutex)
            {
                // Starting a buffer source cancels any pending status request so that it cannot
                // fire mid-buffer.
                DisableValidationTimer();

                return _bufferSources.Add(inSender);
            }
        }

        /// <summary>
        /// Stopping buffering does not requeue or restart the timer. A transmission resumes only on
        /// the next queued pass or currentTimer event.
        /// </summary>
        bool IBuffersTxComponentStates.StopBuffering(object inSender)
        {
            lock (_bufferSourcesMutex)
            {
                if (!_bufferSources.Remove(inSender))
                {
                    return false; // sender wasn't contained on entry
                }
            }

            return true;
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool inValue)
        {
            // Turning this off stops new timers from being created, but a timer that is already
            // pending still fires.
            _automaticValidation = inValue;
        }
    }
}
