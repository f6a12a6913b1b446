/*
 * Runs a background heartbeat for a DAW control link. ReceivedActiveSense stamps the time of each
 * incoming active sensing message. HeartbeatLoop compares the time elapsed since that stamp with
 * fixed timeouts to move between Offline, Online and Stalled. It sends active sensing through the
 * controller's protocol handler, and SendHeartbeat limits how often those sends go out. The loop
 * runs from construction until Dispose sets Disposed or the application begins shutting down.
 */
namespace IpMidi
{
    using System;

    using PRIRORA.IpMidi;
    using PRIRORA.IpMidi.Daw;
    using PRIRORA.UtilsLib;

    internal class HuiHeartbeatConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        /// <summary>
        /// Starts as Offline, the enum's first value, so the first loop pass takes the offline
        /// branch.
        /// </summary>
        private HeartbeatState state;

        /// <summary>
        /// Value 0 is the payload of every outgoing active sensing message.
        /// </summary>
        private static readonly DawControlValue ActiveSensingValue = new IntDawControlValue(0);

        private bool disposed;

        /// <summary>
        /// These timeouts and intervals are in milliseconds, matching GetTimeMilliseconds.
        /// </summary>
        private const int OfflineTimeout = 8000;

        private const int FeedbackWait = 500;

        private const int StallTimeout = 4000;

        private const int HeartbeatInterval = 200;

        // Most recent active sensing received
        private long lastActiveSense;

        // Most recent heartbeat transmission
        private long lastHeartbeat;
        private bool heartbeatEnabled = true;
        private bool active = true;

        /// <summary>
        /// The thread starts before the constructor returns, so Controller is assigned first
        /// because SendHeartbeat reads it from that thread; IsBackground keeps the thread from
        /// holding the process open.
        /// </summary>
        public HuiHeartbeatConnectionManager(IDawControlInterface controller)
        {
            this.Controller = controller;
            this.HeartbeatEnabled = true;
            var heartbeatTask = new System.Threading.Thread(this.HeartbeatLoop) { IsBackground = true, Name = "HUI Heartbeat task" };
            ThreadManager.Add(heartbeatTask);
            heartbeatTask.Start();
        }

        public bool Disposed
        {
            get
            {
                return this.disposed;
            }

            set
            {
                this.disposed = value;
            }
        }

        public bool HeartbeatEnabled
        {
            get
            {
                return this.heartbeatEnabled;
            }

            set
            {
                this.heartbeatEnabled = value;
            }
        }

        public void HeartbeatLoop()
        {
            ThreadManager.Add();
            // Disposed is only checked here, so after Dispose the thread finishes its current pass
            // and sleep before it exits.
            while (!this.Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                if (this.active && this.heartbeatEnabled)
                {
                    if (this.state != HeartbeatState.Offline)
                    {
                        // Until the first ReceivedActiveSense, lastActiveSense is 0 and the
                        // elapsed value is the whole clock value, far above OfflineTimeout.
                        if (this.GetElapsedSinceActiveSense() > OfflineTimeout)
                        {
                            this.SetState(HeartbeatState.Offline);
                        }
                        else if (
                            this.state == HeartbeatState.Stalled
                            || this.state == HeartbeatState.Online)
                        {
                            this.SendHeartbeat();
                        }
                    }
                    else
                    {
                        // An active sense within the last 8000 ms brings the link back Online.
                        if (this.GetElapsedSinceActiveSense() < OfflineTimeout)
                        {
                            this.SendHeartbeat();
                            this.SetState(HeartbeatState.Online);
                        }
                        else
                        {
                            // Sends, waits 500 ms and checks whether an answer arrived in that
                            // window. If one did, it waits a further 4000 ms and marks the link
                            // Stalled when nothing newer has come in.
                            this.SendHeartbeat(); // Daw heartbeat
                            this.Sleep(FeedbackWait);
                            if (this.GetElapsedSinceActiveSense() < FeedbackWait)
                            {
                                this.Sleep(StallTimeout);
                                if (this.GetElapsedSinceActiveSense() > StallTimeout)
                                {
                                    this.SetState(HeartbeatState.Stalled);
                                }
                            }
                        }
                    }
                }

                // This sleep follows every pass, including passes where nothing is done because
                // the loop is inactive or heartbeats are disabled.
                this.Sleep(HeartbeatInterval);
            }
        }

        private void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        private void SetState(HeartbeatState newState)
        {
            this.state = newState;
        }

        private long GetElapsedSinceActiveSense()
        {
            return this.GetTimeMilliseconds() - this.lastActiveSense;
        }

        public void SendHeartbeat()
        {
            // The comparison is strict, so with a last send at 1000 a call at 1200 sends nothing
            // and a call at 1201 sends.
            if (this.GetTimeMilliseconds() - this.lastHeartbeat > HeartbeatInterval)
            {
                this.lastHeartbeat = this.GetTimeMilliseconds();
                this.Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, ActiveSensingValue);
            }
        }

        public override void ReceivedActiveSense()
        {
            this.lastActiveSense = this.GetTimeMilliseconds();
        }

        public long GetTimeMilliseconds()
        {
            // DateTime.Now ticks are 100 ns each, so dividing by TicksPerMillisecond (10,000)
            // gives whole milliseconds; this class only uses differences between such values.
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// This only sets the flag the heartbeat thread polls; the thread is not joined or waited
        /// for here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Disposed = true;
            }
        }

        public enum HeartbeatState
        {
            Offline,
            Online,
            Stalled
        }
    }
}
