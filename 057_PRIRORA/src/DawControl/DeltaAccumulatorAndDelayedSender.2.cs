using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
    /// <summary>
    ///     This class takes a string of potentially small delta changes and acumulates
    ///     them into a single larger change so we don't have to send lots of small
    ///     changes instead we send much fewer larger ones. If no value has been sent for a
    ///     while it will send immediately so small changes will still be sent quickly.
    /// </summary>
    internal class DeltaAccumulatorAndDelayedSender : IDisposable
    {
        public delegate void SendChannelValueToPRIRORA(int channel, IntDawControlValue value);

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("DeltaAccumulatorAndDelayedSender", SourceLevels.Warning);

        /// <summary>
        ///     We don't want to send data at a rate higher than this
        /// </summary>
        private readonly int minimumTimeBetweenSendingMs;

        private readonly object timerLockObject = new object();

        /// <summary>
        ///     Whenever data is sent, this time is updated to the present
        /// </summary>
        private int lastSentTimeMs;

        /// <summary>
        ///     The value that must be sent
        /// </summary>
        private int? valueToBeSent;


        /// <summary>
        ///     A timer that is set to fire [minimumTimeBetweenSendingMs] after the most recent data was sent.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        ///     The channel to which data being held by this class should be sent.
        /// </summary>
        private readonly int channel;

        /// <summary>
        ///     A method to actually perform the sending.
        /// </summary>
        private readonly SendChannelValueToPRIRORA sendMethod;

        public DeltaAccumulatorAndDelayedSender(
            int channel,
            int minimumTimeBetweenSendingMs,
            SendChannelValueToPRIRORA sendMethod)
        {
            this.channel = channel;
            this.minimumTimeBetweenSendingMs = minimumTimeBetweenSendingMs;
            this.sendMethod = sendMethod;
            timer = new Timer(DelayedSendCallback, null, -1, -1);
        }

        /// <summary>
        ///     Called to send a value to dawcontrol. If the delay required between messages being
        ///     sent has been reached, any messages relating to this channel that are being held, are
        ///     accumulated and sent in a single message. If the delay required hasn't been reached, data is
        ///     held until the delay is reached and then sent. Actually sending the data is handled
        ///     by 'sendMethod'.
        /// </summary>
        /// <param name="value">The data that was received for the channel.</param>
        public void DelayedSendIfRequired(DawControlValue value)
        {
            if (value is IntDawControlValue intValue)
            {
                bool sendInline = false;
                lock (timerLockObject)
                {
                    // Unsigned wraparound keeps the gap right across a TickCount rollover, e.g.
                    // last = int.MaxValue - 5, now = int.MinValue + 4 gives 10 ms. Before the
                    // first send lastSentTimeMs is 0, so the result depends on the current tick
                    // count.
                    uint elapsedSinceLastSentMs = (uint)(Environment.TickCount - lastSentTimeMs);
                    // While a value is held, the timer is already running, so further deltas are
                    // only added; the timer is not restarted and the send time stays fixed.
                    if (valueToBeSent.HasValue)
                    {
                        // This sum can overflow int; under the default unchecked context it wraps
                        // silently.
                        valueToBeSent = valueToBeSent.Value + intValue.Value;
                        TraceSource.TraceEvent(
                            TraceEventType.Verbose,
                            "Delayed send required for chan {0}. Adding delta {1} to give accumulated {2}",
                            channel,
                            intValue.Value,
                            valueToBeSent);
                    }
                    else if (elapsedSinceLastSentMs < minimumTimeBetweenSendingMs)
                    {
                        valueToBeSent = intValue.Value;
                        // Always positive here, because elapsed is below the minimum, e.g. minimum
                        // 50 and elapsed 20 gives 30 ms.
                        long remainingDelay = minimumTimeBetweenSendingMs - elapsedSinceLastSentMs;
                        // One-shot timer: Timeout.Infinite as the period means it fires once per
                        // held value.
                        timer.Change(remainingDelay, Timeout.Infinite);
                        TraceSource.TraceEvent(
                            TraceEventType.Verbose,
                            "Delayed send required for chan {0}. Storing delta {1}",
                            channel,
                            valueToBeSent);
                    }
                    else
                    {
                        sendInline = true;
                        // The send time is stamped inside the lock so a concurrent caller sees it
                        // before deciding to send inline too.
                        lastSentTimeMs = Environment.TickCount;
                        TraceSource.TraceEvent(
                            TraceEventType.Verbose,
                            "Delayed send not required for chan {0}, sending {1} inline.",
                            channel,
                            value);
                    }
                }

                // The send runs outside the lock so a slow or re-entrant sendMethod cannot block
                // other callers or the timer callback.
                if (sendInline)
                {
                    sendMethod(channel, intValue);
                }
            }
            else
            {
                // Non-int values are dropped after tracing. A null value does not match the
                // pattern and reaches this branch, where value.GetType() throws.
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    "DelayedSendIfRequired given invalid value {0} of type {1}",
                    value,
                    value.GetType());
            }
        }

        /// <summary>
        ///     Called by a timer that was started when data arrives too frequently to send an accumulated change.
        /// </summary>
        private void DelayedSendCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DeltaAccumulatorAndDelayedSenderCallback");
                int? toBeSent = null;
                lock (timerLockObject)
                {
                    // A callback with nothing held is only traced as an error; nothing is sent.
                    if (valueToBeSent.HasValue)
                    {
                        // Deltas that cancel to zero are discarded without a send, and
                        // lastSentTimeMs is not updated, so the next delta can go out inline.
                        if (valueToBeSent.Value != 0)
                        {
                            toBeSent = valueToBeSent.Value;
                            lastSentTimeMs = Environment.TickCount;
                        }

                        // Clearing the held value lets the next delta either go inline or start a
                        // new timer.
                        valueToBeSent = null;
                    }
                    else
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Error,
                            "DelayedSendCallback trigged but there's no delta to send");
                    }
                }

                if (toBeSent.HasValue)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Verbose,
                        "Delayed send callback for chan {0} sending {1}.",
                        channel,
                        toBeSent.Value);
                    sendMethod(channel, new IntDawControlValue(toBeSent.Value));
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in DelayedSendCallback: {0}", ex);
                // The exception is only rethrown when the process is set to terminate on unhandled
                // exceptions; otherwise it is traced and swallowed so the timer thread keeps
                // running.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Runs on every exit, including a rethrow, so the debug name set for this callback
                // thread is always cleared.
                ThreadManager.ClearDebugName();
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer stops further callbacks from being scheduled, but a callback
                // already running may still complete, and a value still held is never sent.
                timer.Dispose();
            }
        }
    }
}
