/*
 * Keeps an active-sensing heartbeat going with a connected device on a background thread that the
 * constructor starts. ReceivedActiveSense stamps the arrival time of each active sense.
 * HeartbeatLoop wakes about every 200 ms, compares the time since that stamp with the timeouts,
 * moves between Idle, DeviceInstigated and HostInstigated, and sends heartbeats through the
 * controller's protocol handler. The stamp is written by whichever thread delivers active senses
 * and read by the loop thread. The loop ends once Disposed is set or the application begins
 * shutting down.
 */
using System;
using System.Threading;
using PRIRORA.IpMidi.Daw;
using PRIRORA.UtilsLib;

namespace IpMidi
{
    internal class HuiHeartbeat: DawControlProtocolConnectionManager, IDisposable
    {
        #region Constants

        /// <summary>
        /// Idle means no device is believed present. The loop handles the other two states the same
        /// way and records only how the connection was reached.
        /// </summary>
        public enum HeartbeatState : int
        {
            Idle = 0,
            DeviceInstigated = 1,
            HostInstigated = 2
        }

        private const int deviceLostTimeout = 8000; // If 8 seconds pass without an active sense, assume the device has gone.
        /// <summary>
        /// After a probe heartbeat sent while idle, an active sense younger than this counts as a
        /// reply.
        /// </summary>
        private const int responseWait = 500;
        /// <summary>
        /// How long to wait after a reply before checking whether the device has gone quiet again.
        /// </summary>
        private const int instigationWait = 4000;
        private const int checkInterval = 200; // Sleep for 0.2 seconds between checks

        #endregion Constants

        #region Fields

        private static readonly DawControlValue heartbeatValue = new IntDawControlValue(0); // Heart beats always have a zero value

        private bool disposed = false;
        private long lastActiveSenseTime = 0l;
        private long lastHeartbeatSentTime = 0l;
        /// <summary>
        /// Read and written only by the loop thread, through SetState.
        /// </summary>
        private HeartbeatState state = HeartbeatState.Idle;
        private bool heartbeatEnabled = true;
        private bool isRunning = true;

        #endregion Fields

        #region Constructors

        public HuiHeartbeat(IDawControlInterface controller)
        {
            this.Controller = controller;
            this.HeartbeatEnabled = true;

            // A background thread, so it does not keep the process alive on exit.
            Thread d = new Thread(this.HeartbeatLoop) { IsBackground = true, Name = "HUI Heartbeat task" };
            ThreadManager.Add( d );
            d.Start();
        }

        #endregion Constructors

        #region Properties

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

        #endregion Properties

        #region Methods

        public void HeartbeatLoop()
        {
            ThreadManager.Add();

            // Dispose is noticed on the next pass, which can take about 4.7 seconds when a probe
            // is in its waits.
            while ( !this.Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown )
            {
                if ( this.isRunning && this.heartbeatEnabled )
                {
                    // While connected, more than 8 s of silence drops back to Idle; otherwise a
                    // heartbeat goes out on each pass.
                    if ( this.state != HeartbeatState.Idle )
                    {
                        if ( this.TimeSinceLastActiveSense() > HuiHeartbeat.deviceLostTimeout )
                        {
                            this.SetState( HeartbeatState.Idle );
                        }
                        else if ( this.state == HeartbeatState.HostInstigated || this.state == HeartbeatState.DeviceInstigated )
                        {
                            this.SendHeartbeat();
                        }
                    }
                    else if ( this.TimeSinceLastActiveSense() < HuiHeartbeat.deviceLostTimeout )
                    {
                        this.SendHeartbeat();
                        this.SetState( HeartbeatState.DeviceInstigated );
                    }
                    else
                    {
                        this.SendHeartbeat();
                        this.Wait( HuiHeartbeat.responseWait );

                        if ( this.TimeSinceLastActiveSense() < HuiHeartbeat.responseWait )
                        {
                            this.Wait( HuiHeartbeat.instigationWait );

                            if ( this.TimeSinceLastActiveSense() > HuiHeartbeat.instigationWait )
                            {
                                this.SetState( HeartbeatState.HostInstigated );
                            }
                        }
                    }
                }

                this.Wait( HuiHeartbeat.checkInterval );
            }
        }

        private void Wait(int milliseconds)
        {
            Thread.Sleep( milliseconds );
        }

        private void SetState(HeartbeatState newState)
        {
            this.state = newState;
        }

        private long TimeSinceLastActiveSense()
        {
            return ( this.GetCurrentTime() - this.lastActiveSenseTime );
        }

        public void SendHeartbeat()
        {
            // A call within 200 ms of the last send, 200 included, does nothing, so repeated calls
            // cannot flood the device.
            if ( this.GetCurrentTime() - this.lastHeartbeatSentTime <= HuiHeartbeat.checkInterval )
            {
                return;
            }

            this.lastHeartbeatSentTime = this.GetCurrentTime();

            this.Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, HuiHeartbeat.heartbeatValue );
        }

        public override void ReceivedActiveSense()
        {
            // Called from outside the loop whenever an active sense arrives; every timeout in the
            // loop is measured from this value.
            this.lastActiveSenseTime = this.GetCurrentTime();
        }

        public long GetCurrentTime()
        {
            // Milliseconds from local wall-clock time; only differences between two readings are
            // used.
            return ( DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond );
        }

        public void Dispose()
        {
            this.Dispose( true );
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set; the thread ends by leaving its loop on its next check.
            if ( disposing )
            {
                this.Disposed = true;
            }
        }

        #endregion Methods
    }
}
