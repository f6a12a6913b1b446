/*
 * Keeps a heartbeat with the DAW on a background thread and reports whether the link is up. The
 * constructor picks a heartbeat mode from the product family and creates the thread.
 * StartConnectionHandshaking reports the link as down and starts CheckerTask, which every 250 ms
 * compares the time since the last active sense against fixed timeouts. ReceivedActiveSense stamps
 * that arrival time. In FirstReply mode the checker sends an active sense on each poll, and in
 * SecondReply mode ReceivedActiveSense answers each incoming one. Link state goes out as a
 * DawOffline LED value, and Dispose or application shutdown ends the loop.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.UtilsLib;
using Severity = PRIRORA.Severity;

namespace DawControl
{
    /// <summary>
    /// lastHeartBeatTime, currentMode and connectionAlive are shared between the heartbeat thread
    /// and whichever thread calls ReceivedActiveSense.
    /// </summary>
    internal class ConnectionOptionsDriveConverter : DawControlProtocolConnectionManager, IDisposable
    {
        /// <summary>
        /// The trace source defaults to Error, so the Verbose and Information traces below stay
        /// filtered unless its switch level is raised.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log =
            new PRIRORA.Severity.SeverityTraceSource(
                "HuiConnectionManager", SourceLevels.Error);

        /// <summary>
        /// This is the longest gap in ms between received active sense messages before the link is
        /// declared down. It is also the window in which any packet brings a dead link back up.
        /// </summary>
        private const int NoInterMessageFailTimeoutMs = 8000;
        /// <summary>
        /// A probe waits this long after sending an active sense before checking for a reply.
        /// </summary>
        private const int FirstReplyTimeoutMs = 500;
        /// <summary>
        /// This is the second, longer probe wait, used only after a first reply was seen.
        /// </summary>
        private const int SecondReplyTimeoutMs = 4000;
        /// <summary>
        /// This is the delay between loop passes, so in FirstReply mode roughly four active sense
        /// messages a second go out while the link is up.
        /// </summary>
        private const int PollIntervalMs = 250;

        /// <summary>
        /// This value is sent with every outgoing ActiveSensing message.
        /// </summary>
        private static readonly DawControlValue OneDawControlValue =
            new IntDawControlValue(0x00);

        /// <summary>
        /// Holds Environment.TickCount at the last received active sense. It starts at zero, so
        /// until a message arrives the elapsed time equals the raw tick count.
        /// </summary>
        private int lastHeartBeatTime;

        /// <summary>
        /// The checker acts on this mode, and null means no mode is settled, so the checker probes
        /// the DAW. It is assigned only in the constructor and in SetMode.
        /// </summary>
        private HeartbeatMode? currentMode;
        /// <summary>
        /// Holds the family's mode. Only when it is null does a timed-out link clear currentMode
        /// back to null.
        /// </summary>
        private HeartbeatMode? requestedMode;
        private bool connectionAlive;
        /// <summary>
        /// A background thread, so it does not keep the process alive. It is created in the
        /// constructor and started by StartConnectionHandshaking.
        /// </summary>
        private readonly System.Threading.Thread heartbeatTask;

        /// <summary>
        /// The handler is cached the first time it is found on the heartbeat thread.
        /// </summary>
        private MidiHandler midiHandler;

        /// <summary>
        /// Broadcast and Live are checked first and get FirstReply, and ControlRoomCore gets
        /// SecondReply. Any other family asserts and falls back to SecondReply. The thread is
        /// created here but not started.
        /// </summary>
        public ConnectionOptionsDriveConverter(IDawControlInterface dawControlInterface)
        {
            Controller = dawControlInterface;

            this.connectionAlive = false;

            if (Options.Options.IsBroadcastFamily || Options.Options.IsLiveFamily)
            {
                this.requestedMode = HeartbeatMode.FirstReply;
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                this.requestedMode = HeartbeatMode.SecondReply;
            }
            else
            {
                PriroraAssert.Fail(
                    "HuiConnectionManager: Desired heartbeat mode must be specified for product family");
                this.requestedMode = HeartbeatMode.SecondReply;
            }

            // currentMode starts equal to requestedMode, so the checker begins in a settled mode
            // instead of probing.
            this.currentMode = this.requestedMode;

            heartbeatTask = new System.Threading.Thread(new System.Threading.ThreadStart(CheckerTask)) { IsBackground = true };
            ThreadManager.Add(heartbeatTask);
        }

        #region Lifecycle

        /// <summary>
        /// Listeners start from the offline state. Thread.Start throws if this is called a second
        /// time.
        /// </summary>
        public override void StartConnectionHandshaking()
        {
            SetConnectionState(false);
            heartbeatTask.Start();
        }

        #endregion

        public override bool ShouldProcessHandshakeMessages
        {
            get => doneInit;
            // Assignments after disposal are ignored. The checker only works while the value is
            // true.
            set
            {
                if (!this.Disposed)
                {
                    doneInit = value;
                }
            }
        }

        bool doneInit = true;

        /// <summary>
        /// In FirstReply this side sends on every poll while the link is up. In SecondReply it only
        /// answers each active sense it receives.
        /// </summary>
        public enum HeartbeatMode
        {
            FirstReply,
            SecondReply
        }

        /// <summary>
        /// The port number shown in traces, or ? before a MIDI handler is cached.
        /// </summary>
        private string PortIndex =>
            (midiHandler == null) ?
                "?" :
                midiHandler.MidiPort.Index.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Heartbeat task function.
        /// Sends active sense message and sets connection status
        /// </summary>
        public void CheckerTask()
        {
            // An exception ends the loop and is logged with the port. It is rethrown only when
            // ProcessUtil says unhandled exceptions end the process, and the finally block runs
            // either way.
            try
            {
                // Register debug name with thread manager
                ThreadManager.Add();

                // The exit conditions are checked only between passes, so a probe's sleeps can
                // delay exit by about 4750 ms (500 + 4000 + 250).
                while ((!Disposed) && (!LifetimeManagement.ApplicationHasBegunShuttingDown))
                {
                    // Without a handler or with handshaking off, the loop only sleeps and polls
                    // again.
                    if (this.GetMidiHandler() && doneInit)
                    {
                        // Check if there has been anything from the Daw recently.
                        if (this.connectionAlive)
                        {
                            Log.TraceEvent(
                                TraceEventType.Verbose, 0,
                                "CheckerTask: Port {0} link currently active", PortIndex);

                            // Example: a last packet at tick 10000 and now 18500 give 8500 > 8000,
                            // so the link goes down.
                            if (SinceLastDawPacket() > NoInterMessageFailTimeoutMs)
                            {
                                // We haven't heard from the Daw recently.  Therefore, set connection to OFF.
                                this.SetConnectionState(false);

                                if (requestedMode == null)
                                {
                                    this.SetMode(null);
                                }
                            }
                            else
                            {
                                // Only FirstReply sends here. In SecondReply the reply comes from
                                // ReceivedActiveSense, and a null mode sends nothing while alive.
                                switch (currentMode)
                                {
                                    case HeartbeatMode.FirstReply:
                                        this.SendActiveSense();
                                        break;
                                }
                            }
                        }
                        else
                        {
                            Log.TraceEvent(
                                TraceEventType.Verbose, 0,
                                "CheckerTask: Port {0} link currently dead", PortIndex);

                            // A packet that arrived during a probe's sleep also revives the link
                            // here.
                            if (SinceLastDawPacket() < NoInterMessageFailTimeoutMs)
                            {
                                // We have just seen a packet from the Daw so the connection is back ON.
                                this.SetConnectionState(true);

                                // Hearing from the DAW with no mode settled fixes SecondReply, and
                                // one active sense is sent at once.
                                if (currentMode == null)
                                {
                                    this.SetMode(HeartbeatMode.SecondReply);
                                    SendActiveSense();
                                }
                                else
                                {
                                    switch (currentMode)
                                    {
                                        case HeartbeatMode.FirstReply:
                                            this.SendActiveSense();
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // While dead, SecondReply waits silently. FirstReply keeps sending
                                // each poll, and a null mode sends one and runs the timed probe.
                                if (currentMode != HeartbeatMode.SecondReply)
                                {
                                    this.SendActiveSense();

                                    if (currentMode == null)
                                    {
                                        // Give the Daw FirstReplyTimeoutMs in which to reply to our active sense message.
                                        this.Sleep(FirstReplyTimeoutMs);

                                        // A packet stamped during the 500 ms sleep counts as a
                                        // reply to the probe.
                                        if (this.SinceLastDawPacket() < FirstReplyTimeoutMs)
                                        {
                                            // Give the Daw SecondReplyTimeoutMs in which to reply to our active sense message.
                                            this.Sleep(SecondReplyTimeoutMs);

                                            // Silence for the whole 4000 ms wait settles
                                            // FirstReply and marks the link up. A packet during
                                            // the wait leaves the mode null, and the next pass
                                            // sees that recent packet and settles on SecondReply.
                                            if (this.SinceLastDawPacket() > SecondReplyTimeoutMs)
                                            {
                                                this.SetConnectionState(true);
                                                this.SetMode(HeartbeatMode.FirstReply);
                                            }
                                            else
                                            {
                                                Log.TraceEvent(
                                                    TraceEventType.Information, 0,
                                                    "CheckerTask: Active sense message from DAW received after SecondReplyTimeout on port {0}",
                                                    PortIndex);
                                            }
                                        }
                                        else
                                        {
                                            // The mode stays null, so the next dead pass sends
                                            // another probe.
                                            Log.TraceEvent(
                                                TraceEventType.Information, 0,
                                                "CheckerTask: Active sense message from DAW port {0} took too long!",
                                                PortIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    this.Sleep(PollIntervalMs);
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(
                    TraceEventType.Error, 0,
                    $"Unhandled exception in CheckerTask port {PortIndex}: {{0}}", e);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Deregister debug name with thread manager
                ThreadManager.ClearDebugName();
            }
        }

        private void Sleep(int period)
        {
            System.Threading.Thread.Sleep(period);
        }

        /// <summary>
        /// A handler is taken from the protocol handler only on the heartbeat thread, which also
        /// names the thread after the port. Calls from other threads just report what is cached.
        /// </summary>
        private bool GetMidiHandler()
        {
            if (this.midiHandler != null)
            {
                return true;
            }
            else
            {
                var mh = Controller.DawProtocolHandler.MidiHandler;
                if (mh != null && System.Threading.Thread.CurrentThread == heartbeatTask)
                {
                    this.midiHandler = mh;
                    heartbeatTask.Name = string.Format("HUI Heartbeat task for port {0}", this.midiHandler.MidiPort.Index);
                }

                return this.midiHandler != null;
            }
        }

        /// <summary>
        /// The state goes out on channel 0 as a DawOffline LED, LedOff when connected and LedOn
        /// when not. It is sent on every call, even when the state is unchanged.
        /// </summary>
        private void SetConnectionState(bool connected)
        {
            Log.TraceEvent(
                TraceEventType.Information, 0,
                $"SetConnectionState called with {connected}.");

            this.connectionAlive = connected;
            this.Controller.DawProtocolHandler.InvokeActionHandler(
                DawControlMessage.DawOffline, 0,
                this.connectionAlive ? LedDawControlValue.LedOff : LedDawControlValue.LedOn);
        }

        /// <summary>
        /// Sets the heartbeat mode to the requested mode
        /// </summary>
        private void SetMode(HeartbeatMode? mode)
        {
            Log.TraceEvent(
                TraceEventType.Information, 0,
                    $"SetMode called with {mode.ToDescription() ?? "unknown"}. " +
                    $"Old = {this.currentMode.ToDescription() ?? "unknown"}");

            this.currentMode = mode;
        }

        private int SinceLastDawPacket()
        {
            // Elapsed ms since the last received active sense, measured as an int tick difference.
            var diff = CurrentTickCount() - this.lastHeartBeatTime;

            // A negative difference becomes int.MaxValue, so every timeout comparison treats it as
            // long silence.
            if (diff < 0)
            {
                // The subtraction overflowed - return something huge
                diff = int.MaxValue;
            }

            return diff;
        }

        private void SendActiveSense()
        {
            if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Log.TraceEvent(
                    TraceEventType.Verbose, 0,
                    $"Sending active sense message on port {PortIndex}.");
            }

            // The message goes through SendMessageToDaw on channel 0, so a subclass may also turn
            // it into a virtual tally.
            this.Controller.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.ActiveSensing, OneDawControlValue);
        }

        /// <summary>
        /// It runs for each active sense from the DAW, possibly on a thread other than the
        /// checker's. It stamps the time used by every timeout check, and only in SecondReply mode
        /// does it answer at once.
        /// </summary>
        public override void ReceivedActiveSense()
        {
            // If we are here then the upper layer has received a Daw active sense message
            if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Log.TraceEvent(
                    TraceEventType.Verbose, 0,
                    $"Received an active sense message on port {PortIndex}.");
            }

            this.lastHeartBeatTime = CurrentTickCount();

            if (this.currentMode == HeartbeatMode.SecondReply)
            {
                this.SendActiveSense();
            }
        }

        public bool Disposed { get; set; }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// It only sets the flag; the heartbeat thread is not joined and leaves at its next loop
        /// check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Disposed = true;
            }
        }

        /// <summary>
        /// The count is in ms since system start as an int, and it wraps into negative values after
        /// about 24.9 days.
        /// </summary>
        private int CurrentTickCount() => Environment.TickCount;
    }
}
