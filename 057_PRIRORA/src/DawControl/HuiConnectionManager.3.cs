/*
 * Keeps a heartbeat with a DAW over the HUI protocol. The constructor starts a background thread
 * that runs CheckerTask until Disposed is set or the application begins shutting down. Each pass
 * sends an active-sensing message through SendActiveSense, which throttles sending. It then moves
 * the connection state by comparing the time since ReceivedActiveSense last stamped
 * lastReceivedTime against the reply timeouts, all in milliseconds from GetTimestamp. While
 * ShouldProcessHandshakeMessages is false, the thread keeps running but only sleeps.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
    internal class HuiConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("HuiConnectionManager", SourceLevels.Error);

        /// <summary>
        /// All timeouts are in milliseconds and are compared against differences of GetTimestamp
        /// values converted to milliseconds.
        /// </summary>
        private const int ReplyTimeout = 8000;
        private const int FirstReplyTimeout = 500;
        private const int SecondReplyTimeout = 4000;
        private const int PollInterval = 200;

        /// <summary>
        /// Set by ReceivedActiveSense and starting at 0, so until the first reply
        /// TimeSinceLastReply returns the whole timer reading, which sends the Unknown state into
        /// the probing branch unless that reading is under 8000 ms.
        /// </summary>
        private long lastReceivedTime;
        private long lastSentTime;
        private ConnectionState state = ConnectionState.Unknown;
        private bool disposed;
        private bool shouldProcessHandshakeMessages = true;


        public enum ConnectionState
        {
            Unknown,
            Connected,
            Waiting
        }

        public HuiConnectionManager(PRIRORA.DawControl.IDawControlInterface controller)
        {
            Controller = controller;

            Thread newThread;
            // A background thread does not keep the process alive. Dispose only sets a flag, and
            // the loop sees it at its next check, which can be up to about 4.7 s later (500 + 4000
            // + 200 ms) while inside the probing sleeps.
            newThread = new Thread(CheckerTask) { IsBackground = true, Name = "HUI Heartbeat task" };

            ThreadManager.Add(newThread);
            newThread.Start();
        }

        public override bool ShouldProcessHandshakeMessages
        {
            get { return shouldProcessHandshakeMessages; }
            set { shouldProcessHandshakeMessages = value; }
        }

        public void CheckerTask()
        {
            try
            {
                ThreadManager.Add((string)null);

                while (!Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
                {
                    if (shouldProcessHandshakeMessages)
                    {
                        if (state == ConnectionState.Unknown)
                        {
                            // A reply within the last 8000 ms counts as an existing link, so the
                            // code sends and goes straight to Connected.
                            if (TimeSinceLastReply() < ReplyTimeout)
                            {
                                SendActiveSense();

                                SetState(ConnectionState.Connected);
                            }
                            else
                            {
                                SendActiveSense();

                                Sleep(FirstReplyTimeout);

                                // Taken only if a reply arrived during the 500 ms wait. The code
                                // then waits 4000 ms more and drops to Waiting if no reply came in
                                // that time: a last reply 4100 ms ago gives Waiting, while one 300
                                // ms ago only traces and leaves Unknown, and the next pass then
                                // finds that recent reply and moves to Connected.
                                if (TimeSinceLastReply() < FirstReplyTimeout)
                                {
                                    Sleep(SecondReplyTimeout);

                                    if (TimeSinceLastReply() > SecondReplyTimeout)
                                    {
                                        SetState(ConnectionState.Waiting);
                                    }
                                    else
                                    {
                                        ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "Active sense message from DAW received after SecondReplyTimeout");
                                    }
                                }
                                else
                                {
                                    ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "Active sense message from DAW took too long!");
                                }
                            }
                        }
                        else if (TimeSinceLastReply() > ReplyTimeout)
                        {
                            // Connected or Waiting with no reply for over 8000 ms falls back to
                            // Unknown, which restarts the probe on the next pass.
                            SetState(ConnectionState.Unknown);
                        }
                        else if (state == ConnectionState.Waiting || state == ConnectionState.Connected)
                        {
                            SendActiveSense();
                        }
                    }

                    Sleep(PollInterval);
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Unhandled exception in CheckerTask: {0}", ex);

                // Rethrowing on a background thread ends the process. Otherwise the thread logs
                // and exits, and heartbeats stop for the rest of this object's life.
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

        private void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        private void SetState(ConnectionState newState)
        {
            state = newState;
        }
        private static readonly DawControlValue ActiveSenseValue = new IntDawControlValue(0);

        private long TimeSinceLastReply()
        {
            // Both stamps are in TimeSpan ticks, so dividing by TicksPerMillisecond gives whole
            // milliseconds.
            return (GetTimestamp() - lastReceivedTime) / TimeSpan.TicksPerMillisecond;
        }

        public void SendActiveSense()
        {
            // A call within 200 ms of the previous send sends nothing, so the loop never sends
            // faster than PollInterval.
            if ((GetTimestamp() - lastSentTime) / TimeSpan.TicksPerMillisecond > PollInterval)
            {
                lastSentTime = GetTimestamp();

                Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, ActiveSenseValue);
            }
        }

        public override void ReceivedActiveSense()
        {
            lastReceivedTime = GetTimestamp();
        }

        /// <summary>
        /// Monotonic time in ticks, at millisecond resolution, from the high-resolution timer. A
        /// clock change does not affect elapsed-time comparisons made with this value.
        /// </summary>
        public long GetTimestamp()
        {
            // Stopwatch ticks become whole milliseconds by integer division and are then scaled to
            // TimeSpan ticks. With Frequency 10,000,000 the divisor is 10,000, so a raw
            // 123,456,789 becomes 12,345 ms and then 123,450,000 ticks.
            return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000) * TimeSpan.TicksPerMillisecond;
        }

        public bool Disposed
        {
            get { return disposed; }
            set { disposed = value; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only raises the flag that the checker thread polls; nothing waits for the thread
                // to exit.
                Disposed = true;
            }
        }
    }
}
