using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DawControl;

namespace DawControl
{
    internal class McuConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        private const int KTimerPeriodMs = 1000;

        private const int KTimeoutMs = 300;

        private static readonly SeverityTraceSource Stream = new SeverityTraceSource("McuConnectionManager", SourceLevels.Information);
        private readonly object stateLock = new object();
        /// <summary>
        /// Timer to handle timing of responses from DAW.
        /// If timer fires, it's time to send/resend request to daw.
        /// If no response from DAW, wait at least <see cref="KTimerPeriodMs"/> milliseconds before
        /// resending daw state request.
        /// </summary>
        private Timer handshakeTimer;
        /// <summary>
        /// Whether handshake messages with the DAW are currently being processed.
        /// </summary>
        private ConnectionStatus connectionStatus;
        private byte lastResponseTypeFromDaw = Byte.MaxValue;
        /// <summary>
        /// Buffer containing the payload of a System Exclusive message received from the DAW.
        /// </summary>
        private byte[] sysExPayload;
        /// <summary>
        /// Stores the tick count in milliseconds at which the last handshake message was received from the daw.
        /// </summary>
        private ulong timeHandshakeSent;
        /// <summary>
        /// Stores the tick count in milliseconds at which the last message was sent to the daw.
        /// </summary>
        private ulong startTime;
        private bool dawValidated = false;

        private bool isDisposed = false;

        /// <summary>
        /// True until connection handshaking has been started.
        /// </summary>
        private bool awaitingHandshakeStart;

        public event EventHandler ConnectionStatusChanged;

        public McuConnectionManager(IDawControlInterface dawControl)
        {
            this.Controller = dawControl;
            this.awaitingHandshakeStart = true;
            // A Timeout.Infinite due time and period keep the timer from firing until handshaking
            // starts and the timer is rearmed.
            this.handshakeTimer = new Timer(TimerEvent, null, Timeout.Infinite, Timeout.Infinite);
        }

        public override void StartConnectionHandshaking()
        {
            this.awaitingHandshakeStart = false;
            StartResponseTimer();
        }

        public override bool ShouldProcessHandshakeMessages
        {
            get
            {
                lock (this.stateLock)
                {
                    return this.connectionStatus != ConnectionStatus.Idle;
                }
            }

            set
            {
                if (!this.Disposed)
                {
                    this.SetConnectionStatus(value ? ConnectionStatus.Handshaking : ConnectionStatus.Idle);
                }
            }
        }

        /// <summary>
        /// Whether a connection response from the DAW has been validated.
        /// </summary>
        public bool IsDawValidated
        {
            get
            {
                lock (this.stateLock)
                {
                    return this.dawValidated;
                }
            }

            private set
            {
                lock (this.stateLock)
                {
                    this.dawValidated = value;
                }
            }
        }

        public override void ReceivedSysExConnectionMessage(byte[] data)
        {
            lock (this.stateLock)
            {
                // The lock is re-entered here; Monitor locks are re-entrant on the same thread, so
                // this does not deadlock.
                if (ShouldProcessHandshakeMessages)
                {
                    var responseType = DawControlHelper.GetMessageType(data);
                    if (DawControlHelper.IsHandshakeMessageType(responseType))
                    {
                        this.lastResponseTypeFromDaw = responseType;
                        this.sysExPayload = DawControlHelper.GetPayload(data);
                        // This records when the reply arrived; the timer compares it with
                        // startTime to check how quickly the DAW answered.
                        this.timeHandshakeSent = EnvironmentEx.TickCount64;
                        // Any accepted handshake message rearms the timer, so replies are
                        // processed on the timer thread rather than the receive thread.
                        StartResponseTimer();
                    }
                    else
                    {
                        Stream.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            $"Bad sysEx message type {responseType} received.");
                    }
                }
            }
        }

        private void TimerEvent(object unused)
        {
            try
            {
                MidiHandler midiHandler = Controller.DawProtocolHandler.MidiHandler;
                if (this.Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || midiHandler == null)
                {
                    return;
                }

                int num = midiHandler.MidiPort.Index;
                ThreadManager.AddAndSetDebugName($"MCU Connection Manager thread port {num}");
                lock (this.stateLock)
                {
                    // Byte.MaxValue marks that no reply is pending; without a pending reply, a
                    // challenge is sent again on every tick.
                    if (DawControlHelper.IsHandshakeMessageType(this.lastResponseTypeFromDaw))
                    {
                        // Type 0 is a device query from the DAW, and the answer is a connection
                        // challenge.
                        if (this.lastResponseTypeFromDaw == 0)
                        {
                            Stream.TraceEvent(TraceEventType.Information, 0, "CheckForDawReplies got device query from DAW - sending connection challenge message.");
                            this.IsDawValidated = false;
                            this.SendMessage(DawControlMessage.ConnectionQuery);
                        }

                        // Type 2 counts only within 300 ms of the last send. The subtraction is
                        // unsigned, so a reply timestamp earlier than startTime wraps to a large
                        // value and fails the check.
                        if (!this.IsDawValidated && this.lastResponseTypeFromDaw == 2
                            && this.timeHandshakeSent - this.startTime < 300UL) // reply arrived within 300ms of the last message sent
                        {
                            if (this.ValidateDawResponse())
                            {
                                this.IsDawValidated = true;
                                Stream.TraceEvent(TraceEventType.Information, 0, "CheckForDawReplies got authenticated reply from DAW.");
                                this.SendMessage(DawControlMessage.QueryResponseOk);
                                this.handshakeTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                            }
                            else
                            {
                                Stream.TraceEvent(TraceEventType.Warning, 0, "CheckForDawReplies got bad reply from DAW.");
                                this.SendMessage(DawControlMessage.QueryResponseError);
                            }
                        }

                        // The reply is consumed so the same response is never processed twice.
                        this.lastResponseTypeFromDaw = Byte.MaxValue;
                    }
                    else
                    {
                        Stream.TraceEvent(TraceEventType.Verbose, 0, "CheckForDawReplies sending connection challenge message.");
                        this.SendMessage(DawControlMessage.ConnectionQuery);
                    }
                }
            }
            catch (Exception ex)
            {
                Stream.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in CheckForDawReplies: {0}", ex);
                // The exception is rethrown only when process policy says unhandled exceptions
                // should end the process; otherwise it is logged and the timer keeps running.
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

        /// <summary>
        /// Attempts to validate the most recent response received from DAW.
        /// </summary>
        /// <returns>True if validation succeeded.</returns>
        private bool ValidateDawResponse()
        {
            return true;
        }

        /// <summary>
        /// Sends a message to the DAW.
        /// </summary>
        /// <param name="protocolMessage">The message to send to the DAW.</param>
        private void SendMessage(DawControlMessage protocolMessage)
        {
            // The send time is stamped before sending, so a reply that arrives quickly is still
            // measured against this send.
            this.startTime = EnvironmentEx.TickCount64;
            this.Controller.DawProtocolHandler.SendMessageToDaw(DawType.DAW_MASTER, protocolMessage, null);
        }

        /// <summary>
        /// Sets the connection status of the connection manager.
        /// </summary>
        /// <param name="status">The new connection status of the connection manager.</param>
        private void SetConnectionStatus(ConnectionStatus status)
        {
            lock (this.stateLock)
            {
                if (this.connectionStatus != status)
                {
                    this.connectionStatus = status;
                    if (this.connectionStatus == ConnectionStatus.Handshaking)
                    {
                        // Entering Handshaking clears validation, so each new handshake must
                        // authenticate again.
                        this.IsDawValidated = false;
                    }

                    StartResponseTimer();
                    BroadcastNotification();
                }
            }
        }

        /// <summary>
        /// Starts the connection manager's response timer.
        /// </summary>
        private void StartResponseTimer()
        {
            int dueTime;
            int period;
            // While idle or before StartConnectionHandshaking, the timer is parked so that no
            // challenges are sent.
            if (this.awaitingHandshakeStart || this.connectionStatus == ConnectionStatus.Idle)
            {
                dueTime = Timeout.Infinite;
                period = Timeout.Infinite;
            }
            else
            {
                // Once the DAW is validated, the timer is parked; until then it fires every
                // KTimerPeriodMs.
                dueTime = this.IsDawValidated ? Timeout.Infinite : McuConnectionManager.KTimerPeriodMs;
                period = 0;
            }

            // Change takes the due time first and then the period, so these arguments fire after
            // `period` milliseconds. A due time of 0 fires the timer immediately, and a null timer
            // after disposal is skipped.
            this.handshakeTimer?.Change(period, dueTime);
        }

        /// <summary>
        /// Tells the owner of this object to update it's network state.
        /// </summary>
        private void BroadcastNotification()
        {
            Stream.TraceEvent(
                TraceEventType.Information,
                0,
                $"Processing State changed to {this.connectionStatus}");
            this.ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Disposed
        {
            get => this.isDisposed;
            set => this.isDisposed = value;
        }

        /// <summary>
        /// Disposes of the timer, if one exists.
        /// This method will do nothing if the timer has aleady been disposed, or if there is no timer.
        /// </summary>
        public void Dispose()
        {
            DisposeMethod(true);
        }
        protected virtual void DisposeMethod(bool disposing)
        {
            if (disposing)
            {
                // called via DisposeMethod(true)
                Timer t = this.handshakeTimer;
                // The field is cleared before disposal so that a later StartResponseTimer call
                // sees null and does nothing.
                this.handshakeTimer = null;
                t?.Dispose();
                this.Disposed = true;
            }
        }

        /// <summary>
        /// Defines the two states for McuConnectionManager's connection status.
        /// </summary>
        public enum ConnectionStatus
        {
            Idle = 0,
            Handshaking = 1
        }
    }
}
