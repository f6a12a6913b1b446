using PRIRORA.IpMidi.Daw;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading;

namespace IpMidi
{
    internal class HuiHeartbeatConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        public enum ConnectionStatus { None = 0, Connected, DawlessDetected };

        private bool disposed = false;
        public bool Disposed
        {
            get
            {
                return disposed;
            }
            set
            {
                disposed = value;
            }
        }

        private const int HeartbeatTimeoutMs = 8000; // ms to HUI keepalive timeout
        private const int InactiveKeepAliveMs = 500; // ms keepalive when not active (0.5Sec) for HUI
           // Two variables for HUI MIDI handshake:
        private const int HandshakeTimeoutMs = 4000; // ms requirement for bridged (non-local) HUI handshake to resolve
        private const int StatusCycleMs = 200; // ms to update status cycle: essentially how fast we detect Zero-Config connection

        private bool uncheckConnection = true;
        public bool UncheckConnection
        {
            get
            {
                return uncheckConnection;
            }
            set
            {
                uncheckConnection = value;
            }
        }

        // Time stamps are kept as ticks
        private long lastActiveSenseTicks = 0;
        private long lastSentTicks = 0;

        private bool heartbeatEnabled = true;
        private ConnectionStatus connectionStatus = ConnectionStatus.None;

        /// <summary>
        /// One shared zero value is sent with every Active Sensing message.
        /// </summary>
        static readonly DawControlValue ActiveSenseValue = new IntDawControlValue(0);

        public HuiHeartbeatConnectionManager(IDawControlInterface controller)
        {
            Controller = controller;
            UncheckConnection = true;
            // As a background thread, it does not keep the process alive on exit.
            Thread heartbeatThread = new Thread(RunHeartbeat);
            heartbeatThread.IsBackground = true;
            heartbeatThread.Name = "HUI Heartbeat task";
            ThreadManager.Add(heartbeatThread);
            heartbeatThread.Start();
        }

        public void RunHeartbeat()
        {
            ThreadManager.Add();
            // The exit conditions are only checked between passes. In the probing path, one pass
            // can sleep about 500 + 4000 + 200 ms, so stopping can lag by that much.
            while (!Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // If we are unchecking the connection, we don't need to do this at all.
                // This keeps it in 'None' state until the connection is checked again.
                if (heartbeatEnabled&&uncheckConnection)
                {
                    if (connectionStatus != ConnectionStatus.None)
                    {
                        // With no reply for more than 8 s, the status drops to None. The None
                        // branch then moves it back once replies resume.
                        if (ElapsedSinceActiveSense() > HeartbeatTimeoutMs) // If the last Active Sense has timed out
                        {
                            SetStatus(ConnectionStatus.None);
                        }
                        else if (connectionStatus == ConnectionStatus.DawlessDetected || connectionStatus == ConnectionStatus.Connected)
                        {
                            SendActiveSense();
                        }
                    }
                    else
                    {
                        // Any reply in the last 8 s counts as a connection, so the status goes
                        // straight to Connected.
                        if (ElapsedSinceActiveSense() < HeartbeatTimeoutMs)
                        {
                            SendActiveSense();
                            SetStatus(ConnectionStatus.Connected);
                        }
                        else
                        {
                            SendActiveSense();
                            Wait(InactiveKeepAliveMs);
                            // A reply within the 500 ms after the send means the far end answered
                            // this probe. The code then waits 4 s more and checks again.
                            if (ElapsedSinceActiveSense() < InactiveKeepAliveMs)
                            {
                                Wait(HandshakeTimeoutMs);
                                // If no further reply came in those 4 s, the status becomes
                                // DawlessDetected. A later reply within 8 s keeps it there, and
                                // the other branch keeps sending to it.
                                if (ElapsedSinceActiveSense() > HandshakeTimeoutMs)
                                {
                                    SetStatus(ConnectionStatus.DawlessDetected); // Dawless connection detected (or not yet, at least)
                                }
                            }
                        }
                    }
                    // Sleeping at the end of the loop, so the loop begins immediately looking for a connection
                }
                Wait(StatusCycleMs);
            }
        }

        private void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
        private void SetStatus(ConnectionStatus status)
        {
            connectionStatus = status;
        }
        private long ElapsedSinceActiveSense() // milliseconds since the last received Active Sense
        {
            // Ticks are 100 ns, so 10,000 per ms. A difference of 80,000,000 ticks is 8000 ms.
            // Since lastActiveSenseTicks starts at 0, the elapsed time is huge until the first
            // reply, so the loop begins in the probing path.
            return (GetTimeStamp() - lastActiveSenseTicks) / TimeSpan.TicksPerMillisecond;
        }
        // Sends Active Sensing regularly so that pauses can be tracked.
        public void SendActiveSense()
        {
            // Throttles sends to one per StatusCycleMs. A call 200 ms or less after the last send
            // is dropped. That includes the send at the top of each loop pass that follows right
            // after the 200 ms sleep.
            if ((GetTimeStamp() - lastSentTicks) / TimeSpan.TicksPerMillisecond <= StatusCycleMs)
            {
                return;
            }
            lastSentTicks = GetTimeStamp();

            Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, ActiveSenseValue);
        }
        public override void ReceivedActiveSense()
        {
            lastActiveSenseTicks = GetTimeStamp(); // Update the Time Stamp to indicate we are connected on the line, so that we can compare in RunHeartbeat
        }
        // Gets the current time stamp in ticks
        public long GetTimeStamp()
        {
            return ClockBaseTicks + Clock.Elapsed.Ticks;
        }
        private static readonly long ClockBaseTicks = DateTime.UtcNow.Ticks;
        private static readonly Stopwatch Clock = Stopwatch.StartNew();


        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Setting the flag only asks the heartbeat thread to leave its loop on its next check.
        /// Nothing here waits for the thread to end.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disposed = true;
            }
        }
        #endregion
    }
}
