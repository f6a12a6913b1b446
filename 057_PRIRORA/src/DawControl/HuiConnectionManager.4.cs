/*
 * Keeps a HUI link alive from a background heartbeat thread that the constructor starts. The
 * thread loops about every 200 ms until Disposed is set or the application begins shutting down.
 * While started, it sends rate-limited active-sensing messages. It also compares the time since
 * the DAW's last active sense, recorded by ReceivedActiveSense, against fixed thresholds to move
 * between Init, Connected and TimedOut. Every interval is measured with Timestamp.
 */
using System;
using System.Threading;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.DawControl;

namespace DawControl
{
    internal class HuiConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// This stays zero until the first active sense arrives, so SinceLast starts very large and
        /// the heartbeat begins by probing from Init.
        /// </summary>
        private long lastDawSentMessageTimestamp;
        private long lastActiveSenseSentTimestamp;
        private bool started = true;
        /// <summary>
        /// Silence longer than this sends a Connected or TimedOut link back to Init. From Init, a
        /// DAW message within this time moves the link straight to Connected.
        /// </summary>
        private const int ShortDelayMilliseconds = 8000;
        private const int FirstReplyTimeout = 500;
        private const int SecondReplyTimeout = 4000;
        private const int ActiveSensingInterval = 200;
        public enum ConnectivityStates { Init, Connected, TimedOut };
        private ConnectivityStates state;

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("HuiConnectionManager", SourceLevels.Error);

        #endregion

        #region Construction

        static readonly DawControlValue sensingMessageValue = new IntDawControlValue(0);

        public HuiConnectionManager(IDawControlInterface parent)
        {
            Controller = parent;

            var hBeatTask = new Thread(HeartbeatTask) {
                IsBackground = true,
                Name = "HUI Heartbeat task"
            };

            ThreadManager.Add(hBeatTask);
            hBeatTask.Start();
        }

        #endregion

        #region DawControlProtocolConnectionManager

        public override bool ShouldProcessHandshakeMessages { get => started; set => started = value; }

        #endregion

        public void HeartbeatTask()
        {
            try {
                ThreadManager.Add();

                while(!Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown) {

                    if(started) {

                        // Outside Init the state is Connected or TimedOut, and both keep sending
                        // active sensing until the silence limit is passed.
                        if(state != ConnectivityStates.Init) {
                            if(SinceLast() > ShortDelayMilliseconds) {
                                SetState(ConnectivityStates.Init);
                            } else if(state == ConnectivityStates.TimedOut || state == ConnectivityStates.Connected) {
                                SendActiveSensing();
                            }
                        } else if(SinceLast() < ShortDelayMilliseconds) {
                            SendActiveSensing();
                            SetState(ConnectivityStates.Connected);
                        } else {
                            SendActiveSensing();
                            sleepFor(FirstReplyTimeout);
                            if(SinceLast() < FirstReplyTimeout) {
                                sleepFor(SecondReplyTimeout);
                                if(SinceLast() > SecondReplyTimeout) {
                                    SetState(ConnectivityStates.TimedOut);
                                } else {
                                    traceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.General,
                                        "Active sense message from DAW received after SecondReplyTimeout");
                                }
                            } else {
                                traceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.General,
                                    "Active sense message from DAW took too long!");
                            }
                        }
                    }

                    sleepFor(ActiveSensingInterval);
                }
            } catch(Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, (int)TraceEvents.General, "Unhandled exception in CheckerTask: {0}", e);
                if(ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        private void sleepFor(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        private void SetState(ConnectivityStates newState)
        {
            state = newState;
        }

        private long SinceLast()
        {
            // Both timestamps are TimeSpan ticks, so dividing by TicksPerMillisecond yields whole
            // milliseconds.
            return (Timestamp() - lastDawSentMessageTimestamp) / TimeSpan.TicksPerMillisecond;
        }

        public void SendActiveSensing()
        {
            // Sends at most one message per 200 ms, so the extra calls from the probe and from the
            // loop add no traffic.
            if((Timestamp() - lastActiveSenseSentTimestamp) / TimeSpan.TicksPerMillisecond > ActiveSensingInterval) {
                lastActiveSenseSentTimestamp = Timestamp();
                Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, sensingMessageValue);
            }
        }

        /// <summary>
        /// Only stamps the time; any state change happens on the heartbeat thread at its next pass.
        /// </summary>
        public override void ReceivedActiveSense()
        {
            lastDawSentMessageTimestamp = Timestamp();
        }

        /// <summary>
        /// With a Stopwatch frequency of 10 MHz, a raw value of 25000 becomes 25000 / 10000 = 2 ms,
        /// which is returned as 20000 TimeSpan ticks.
        /// </summary>
        public long Timestamp()
        {
            // Monotonic ticks, at millisecond resolution, so a change to the system clock does not
            // shift any interval measured from it.
            return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000) * TimeSpan.TicksPerMillisecond;
        }

        #region Properties

        public bool Disposed { get; set; }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            OnDispose(true);
        }

        /// <summary>
        /// Only sets the flag. The heartbeat thread exits when its loop next checks the flag, which
        /// can come after a sleep of up to 4000 ms.
        /// </summary>
        protected virtual void OnDispose(bool fromUserCall)
        {
            if(fromUserCall) {
                Disposed = true;
            }
        }

        #endregion
    }
}
