#region Using Directives

using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace DawControl
{
    /// <summary>
    /// This class handles the connection handshaking between an MCU based Control Surface and a DAW.
    /// It sends connection queries to the DAW and processes the DAW's replies.
    /// </summary>
    internal class McuConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        #region Fields

        private const int PollInterval = 1000;
        private const int ReplyTimeout = 300;

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("McuConnectionManager", SourceLevels.Information);
        private readonly object syncRoot = new object();

        /// <summary>
        /// Timer for periodic polling.
        /// </summary>
        private Timer pollTimer;

        /// <summary>
        /// Current processing state
        /// </summary>
        private ProcessingState processingState;

        /// <summary>
        /// Payload of the last sysEx message received
        /// </summary>
        private byte[] lastPayload;

        /// <summary>
        /// Time of last message sent
        /// </summary>
        private ulong lastSentTicks;

        /// <summary>
        /// Time of last message received
        /// </summary>
        private ulong lastReceivedTicks;

        /// <summary>
        /// True, when authorised
        /// </summary>
        private bool authorised;

        /// <summary>
        /// True until connection handshaking has been started.
        /// </summary>
        private bool handshakingNotStarted;

        /// <summary>
        /// Flags disposal is pending
        /// </summary>
        private bool disposed;

        private byte lastMessageType = 255;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the McuConnectionManager class.
        /// </summary>
        /// <param name="controller">The Control Surface we support.</param>
        public McuConnectionManager(IDawControlInterface controller)
        {
            this.Controller = controller;
            this.handshakingNotStarted = true;
            this.pollTimer = new Timer(this.CheckForDawReplies, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Notify the handler that the MIDI ports are now open and we can send stuff
        /// </summary>
        public override void StartConnectionHandshaking()
        {
            this.handshakingNotStarted = false;
            UpdatePollInterval();
        }

        /// <summary>
        /// Gets or sets a value indicating whether link status events are
        /// accepted, and requests broadcast.
        /// </summary>
        /// <value>
        /// <c>true</c> if link status events are accepted; otherwise, <c>false</c>.
        /// </value>
        public override bool ShouldProcessHandshakeMessages
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.processingState != 0;
                }
            }

            set
            {
                if (!this.Disposed)
                {
                    this.SetProcessingState(value ? ProcessingState.Processing : 0);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the DAW connection has been authorised.
        /// </summary>
        /// <value>True if we are authorised; otherwise, false.</value>
        public bool IsAuthorised
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.authorised;
                }
            }

            private set
            {
                lock (this.syncRoot)
                {
                    this.authorised = value;
                }
            }
        }

        /// <summary>
        /// Convert the incoming sysex connection messages to process changes with no wait.
        /// </summary>
        /// <param name="data">The raw sysEx message.</param>
        public override void ReceivedSysExConnectionMessage(byte[] data)
        {
            lock (this.syncRoot)
            {
                if (this.ShouldProcessHandshakeMessages)
                {
                    byte messageType = McuUtilities.GetMessageType(data);
                    if (McuUtilities.IsConnectionMessage(messageType))
                    {
                        this.lastMessageType = messageType;
                        this.lastPayload = McuUtilities.GetPayload(data);
                        this.lastReceivedTicks = EnvironmentEx.TickCount64;
                        UpdatePollInterval();
                    }
                    else
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "Bad sysEx message type " + messageType + " received.");
                    }
                }
            }
        }

        // Function to send connection messages to DAW.
        //
        private void CheckForDawReplies(object state)
        {
            try
            {
                MidiHandler handler = this.Controller.DawProtocolHandler.MidiHandler;

                if (this.Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || handler == null)
                {
                    // Aborted - no action needed here.
                    return;
                }

                var port = handler.MidiPort.Index;
                ThreadManager.AddAndSetDebugName(string.Format("MCU Connection Manager thread port {0}", port));

                lock (this.syncRoot)
                {
                    if (McuUtilities.IsConnectionMessage(this.lastMessageType))
                    {
                        if (this.lastMessageType == 0)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "CheckForDawReplies got device query from DAW - sending connection challenge message.");
                            this.IsAuthorised = false;
                            this.SendConnectionMessage(DawControlMessage.ConnectionQuery);
                        }

                        if (!this.IsAuthorised && this.lastMessageType == 2 && this.lastReceivedTicks - this.lastSentTicks < ReplyTimeout)
                        {
                            // This is the device response
                            if (this.IsReplyAuthentic())
                            {
                                this.IsAuthorised = true;

                                traceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "CheckForDawReplies got authenticated reply from DAW.");
                                this.SendConnectionMessage(DawControlMessage.QueryResponseOk);
                                this.pollTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                            }
                            else
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Warning,
                                    0,
                                    "CheckForDawReplies got bad reply from DAW.");
                                this.SendConnectionMessage(DawControlMessage.QueryResponseError);
                            }
                        }

                        this.lastMessageType = McuUtilities.DeviceQueryBroadcast;
                    }
                    else
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Verbose,
                            0,
                            "CheckForDawReplies sending connection challenge message.");
                        this.SendConnectionMessage(DawControlMessage.ConnectionQuery);
                    }
                }
            }
            catch (Exception error)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Unhandled exception in CheckForDawReplies: {0}",
                    error);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Rethrow causing console to display - allows failure snapshot to be created for debugging
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private bool IsReplyAuthentic()
        {
            return true;
        }

        private void SendConnectionMessage(DawControlMessage message)
        {
            this.lastSentTicks = EnvironmentEx.TickCount64;
            this.Controller.DawProtocolHandler.SendMessageToDaw(0, message, null);
        }

        /// <summary>
        /// Update our state
        /// </summary>
        /// <param name="state">The new process state</param>
        private void SetProcessingState(ProcessingState state)
        {
            lock (this.syncRoot)
            {
                if (this.processingState != state)
                {
                    this.processingState = state;

                    if (this.processingState == ProcessingState.Processing)
                    {
                        this.IsAuthorised = false;
                    }

                    UpdatePollInterval();
                    OnProcessingStateChanged();
                }
            }
        }

        /// <summary>
        /// Grotty util to set poll interval accoring to our privilages and process state
        /// </summary>
        private void UpdatePollInterval()
        {
            int period;
            int dueTime;

            if (this.handshakingNotStarted || this.processingState == 0)
            {
                // Handshaking not started yet or have stopped - ensure no connection messages are sent
                period = Timeout.Infinite;
                dueTime = Timeout.Infinite;
            }
            else
            {
                // Start the regular DAW discovery and timing check polls.
                period = this.IsAuthorised ? Timeout.Infinite : PollInterval;
                dueTime = 0;
            }

            this.pollTimer?.Change(dueTime, period);
        }

        /// <summary>
        /// Tell the world we've changed state
        /// </summary>
        private void OnProcessingStateChanged()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, $"Processing State changed to {this.processingState}");
            ProcessingStateChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Public events

        /// <summary>
        /// Subscribe to handle changes in our processing state
        /// </summary>
        public event EventHandler ProcessingStateChanged;

        #endregion Public events

        #region IDisposable Members

        /// <summary>
        /// Gets or sets a value indicating whether we are disposed.
        /// </summary>
        /// <value>True if we are disposed; otherwise, false.</value>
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

        /// <summary>
        /// Explicit Dispose method
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Our real dispose that may be called explicitly or implicitly
        /// </summary>
        /// <param name="disposing">
        /// True if explicitly called
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Timer timer = this.pollTimer;
                this.pollTimer = null;
                timer?.Dispose();
                this.Disposed = true;
            }
        }

        #endregion IDisposable Members

        #region MCU Connection Status

        /// <summary>
        /// Connection processing state
        /// </summary>
        public enum ProcessingState
        {
            /// <summary>
            /// Idle, handshake messages are not processed.
            /// </summary>
            Idle,

            /// <summary>
            /// Processing, handshake messages are processed and the DAW is polled.
            /// </summary>
            Processing
        }

        #endregion MCU Connection Status
    }
}
