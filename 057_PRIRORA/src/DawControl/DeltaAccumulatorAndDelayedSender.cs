using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
    /// <summary>
    /// Sends the first change at once and folds later changes arriving within minimumIntervalMs
    /// into one delayed send of their sum.
    /// </summary>
    internal class DeltaAccumulatorAndDelayedSender : IDisposable
    {
        /// <summary>
        ///     Callback that is called for each channel after delay as a result of behaviour of a call to
        ///     <see cref="DelayedSendIfRequired" />
        /// </summary>
        public delegate void SendAction(int channel, PRIRORA.DawControl.IntDawControlValue value);

        private readonly Timer timer;

        private readonly object syncObject = new object();

        /// <summary>
        /// Null means no delayed send is pending; non-null means the timer is armed and new deltas
        /// must be added to this sum.
        /// </summary>
        private int? accumulatedDelta;

        private int lastSendTickCount;

        private readonly int minimumIntervalMs;

        private readonly SendAction sendAction;

        private readonly int channel;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DeltaAccumulatorAndDelayedSender", SourceLevels.Warning);

        /// <summary>
        ///     Timer is not started by this constructor
        /// </summary>
        public DeltaAccumulatorAndDelayedSender(int channel, int minimumIntervalMs, SendAction sendAction)
        {
            this.channel = channel;
            this.minimumIntervalMs = minimumIntervalMs;
            this.sendAction = sendAction;

            this.timer = new Timer(DelayedSendCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        ///     This method is to be used when a controller only allows an absolute(!) value to be sent, for instance HUI fader and
        ///     some other controls(?).
        ///     If a rapid consecutive change is being requested for a given DAW parameter (e.g. fader), too much bandwidth can be
        ///     used.
        ///     the result of this method makes changes either instantaneous, or just sends the last absolute value after a given
        ///     delay.
        ///     This means that the last change is still registered 100%, but any rapid successive changes are delayed and
        ///     accumulated.
        /// </summary>
        public void DelayedSendIfRequired(PRIRORA.DawControl.DawControlValue value)
        {
            var intValue = value as PRIRORA.DawControl.IntDawControlValue;
            if (intValue != null)
            {
                var sendNow = false;
                lock (syncObject)
                {
                    // Cast to uint so the difference stays correct when Environment.TickCount
                    // wraps past int.MaxValue.
                    var elapsed = (uint)(Environment.TickCount - this.lastSendTickCount);
                    if (this.accumulatedDelta != null)
                    {
                        // While a send is pending, the delta is only added; the timer is not
                        // rearmed, so the pending send time does not move.
                        this.accumulatedDelta += intValue.Value;
                        Log.TraceEvent(TraceEventType.Verbose, "Delayed send required for chan {0}. Adding delta {1} to give accumulated {2}", channel, intValue.Value, this.accumulatedDelta);
                    }
                    else if (elapsed < minimumIntervalMs)
                    {
                        this.accumulatedDelta = intValue.Value;
                        // Example: interval 50 ms and 20 ms since the last send gives a 30 ms
                        // delay.
                        var delay = minimumIntervalMs - elapsed;
                        this.timer.Change(delay, -1);
                        Log.TraceEvent(TraceEventType.Verbose, "Delayed send required for chan {0}. Storing delta {1}", channel, this.accumulatedDelta);
                    }
                    else
                    {
                        sendNow = true;
                        this.lastSendTickCount = Environment.TickCount;
                        Log.TraceEvent(TraceEventType.Verbose, "Delayed send not required for chan {0}, sending {1} inline.", channel, intValue);
                    }
                }

                if (sendNow)
                {
                    // Called outside the lock so a slow or re-entrant callback cannot block other
                    // callers on this channel.
                    this.sendAction(channel, intValue);
                }
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, "DelayedSendIfRequired given invalid value {0} of type {1}", value, value.GetType());
            }
        }

        private void DelayedSendCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DeltaAccumulatorAndDelayedSenderCallback");
                int? delta = null;
                lock (syncObject)
                {
                    if (accumulatedDelta != null)
                    {
                        // A sum of zero is dropped and the send time is not updated, so the next
                        // change can go out at once.
                        if (accumulatedDelta != 0)
                        {
                            delta = accumulatedDelta;
                            lastSendTickCount = Environment.TickCount;
                        }

                        accumulatedDelta = null;
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error,
                            "DelayedSendCallback trigged but there's no delta to send");
                    }
                }

                if (delta != null)
                {
                    Log.TraceEvent(TraceEventType.Verbose, "Delayed send callback for chan {0} sending {1}.", channel, delta.Value);
                    // Called outside the lock, as for inline sends.
                    sendAction(channel, new PRIRORA.DawControl.IntDawControlValue(delta.Value));
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, "Unhandled exception in DelayedSendCallback: {0}", ex);
                // Exceptions are swallowed unless the process is configured to terminate on them,
                // since a throw on a timer thread ends the process.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
        }
    }
}
