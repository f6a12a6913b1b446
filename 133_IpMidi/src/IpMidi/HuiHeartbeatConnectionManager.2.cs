using System;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkUtilsLib;
using PRIRORA.UtilsLib;

using PRIRORA.MidiIOLib;
using PRIRORA.IpMidi;
using PRIRORA.IpMidi.Daw;


namespace IpMidi
{
    /// <summary>
    /// Keeps the HUI link state by sending active sensing and timing the replies; the state goes
    /// Searching to Connected, or to Lost when replies stop during a recheck.
    /// </summary>
    class HuiHeartbeatConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        public enum ConnectionState
        {
            Searching,
            Connected,
            Lost
        }

        bool disposed;
        static readonly DawControlValue activeSenseValue = new IntDawControlValue(0);

        const int ConnectionTimeoutMs = 8000;

        /// <summary>
        /// Roughly twice as fast as the most frequent message received, which seems to be the transport message in response to any fader action.
        /// </summary>
        const int ReplyTimeoutMs = 500;
        const int RecheckIntervalMs = 4000;
        const int PollIntervalMs = 200;

        long lastHeartbeatReceived;
        long lastHeartbeatSent;
        bool heartbeatEnabled = true;
        bool monitoring = true;
        ConnectionState state;

        public HuiHeartbeatConnectionManager(IDawControlInterface controller)
        {
            // This property must be set before calling HeartbeatLoop.
            this.Controller = controller;

            // The loop runs only while both this flag and monitoring are true, so turning it off
            // stops heartbeats without stopping the thread.
            this.HeartbeatEnabled = true;

            // Start request thread. Ensures we make regular requests even if
            // the reply from DAW has failed for any reason.
            Thread heartBeatThread =
                new Thread(this.HeartbeatLoop) { IsBackground = true, Name = "HUI Heartbeat task" };
            ThreadManager.Add(heartBeatThread);
            heartBeatThread.Start();
        }

        public bool Disposed
        {
            get { return this.disposed; }
            set { this.disposed = value; }
        }
        public bool HeartbeatEnabled
        {
            get { return this.heartbeatEnabled; }
            set { this.heartbeatEnabled = value; }
        }

        public void HeartbeatLoop()
        {
            ThreadManager.Add();
            // The thread checks for disposal at most once per pass; a pass can sleep up to 4.7 s
            // in the searching branch.
            while (!this.Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                if (this.monitoring && this.heartbeatEnabled)
                {
                    if (this.state != ConnectionState.Searching)
                    {
                        // Only silence longer than 8 s returns to searching; Lost still sends
                        // heartbeats so the link can recover.
                        if (this.TimeSinceLastHeartbeat() > ConnectionTimeoutMs)
                        {
                            // It's been more than ConnectionTimeoutMs since we last heard from HUI:
                            // start looking for the connection again
                            this.SetState(ConnectionState.Searching);
                        }
                        else if (this.state == ConnectionState.Lost ||
                                 this.state == ConnectionState.Connected)
                        {
                            this.SendHeartbeat();
                        }
                    }
                    else if (this.TimeSinceLastHeartbeat() < ConnectionTimeoutMs)
                    {
                        // It's been less than ConnectionTimeoutMs since we last heard from HUI
                        // so connection is established:
                        this.SendHeartbeat();
                        this.SetState(ConnectionState.Connected);
                    }
                    else
                    {
                        this.SendHeartbeat();
                        // Wait until timeout during which we expect not to hear from HUI
                        // if we are actually connected
                        this.Wait(ReplyTimeoutMs);
                        // A reply this soon after the probe means the DAW is answering. After a 4
                        // s pause, silence longer than that marks the link Lost.
                        if (this.TimeSinceLastHeartbeat() < ReplyTimeoutMs)
                        {
                            // If still connected give it a decent gap before checking again
                            this.Wait(RecheckIntervalMs);

                            if (this.TimeSinceLastHeartbeat() > RecheckIntervalMs)
                            {
                                // Connection lost!
                                this.SetState(ConnectionState.Lost);
                            }
                        }
                    }
                }
                // Regardless of what should or should not be happening
                // establish a timeout that we should become reliably aware of
                // any change of status or action that should occur within this time
                this.Wait(PollIntervalMs);
                
            }
        }

        void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        void SetState(ConnectionState newState)
        {
            this.state = newState;
        }

        /// <summary>
        /// The time since last receipt of a heartbeat from HUI
        /// </summary>
        /// <returns></returns>
        long TimeSinceLastHeartbeat()
        {
            return this.CurrentTimeMilliseconds() - this.lastHeartbeatReceived;
        }

        /// <summary>
        /// Establish connection or respond if recently received a heartbeat.
        /// </summary>
        public void SendHeartbeat()
        {
            // Rate-limits heartbeats to one per 200 ms, however many branches of the loop call
            // this.
            if ((this.CurrentTimeMilliseconds() - this.lastHeartbeatSent) > PollIntervalMs)
            {
                this.lastHeartbeatSent = this.CurrentTimeMilliseconds();
                this.Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, activeSenseValue);
            }
        }

        public override void ReceivedActiveSense()
        {
            this.lastHeartbeatReceived = this.CurrentTimeMilliseconds();
        }

        public long CurrentTimeMilliseconds()
        {
            // Wall-clock time, so changes to the system clock shift both the timeouts and the
            // heartbeat rate limit.
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposal only raises the flag; the heartbeat thread notices it on its next pass and
            // exits.
            if (disposing)
            {
                this.Disposed = true;
            }
        }
    }
}
