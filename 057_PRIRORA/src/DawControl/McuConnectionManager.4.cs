namespace DawControl {
    using PRIRORA.DawControl;
    using PRIRORA.MidiUtilsLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Deals with the Mackie connection handshaking, i.e. the challenge and response.
    /// </summary>
    ///
    /// <remarks>
    /// A timer repeatedly sends a connection query to the DAW until the connection is established. A device query from the
    /// DAW is answered with a connection query, and a connection reply from the DAW that arrives in time is acknowledged,
    /// which marks the connection as established.
    /// </remarks>
    internal class McuConnectionManager : DawControlProtocolConnectionManager, IDisposable {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("McuConnectionManager", SourceLevels.Information);
        private readonly object syncLock = new object();

        /// <summary>
        /// The numeric values are explicit, so Disabled is the default value of the enum.
        /// </summary>
        public enum ProcessingState : int {
            Disabled = 0,
            Enabled = 1
        }
        /// <summary>
        /// 0xFF is not a handshake type, so this value means no message is waiting.
        /// </summary>
        private byte lastMessageType = 255;  // We use 0xFF as 'Don't know'.

        /// <summary>
        /// The data of the last handshake message received from the DAW.
        /// </summary>
        private byte[] lastMessageData;

        /// <summary>
        /// The time in milliseconds at which we last sent a message to the DAW.
        /// </summary>
        private ulong lastSendTime;

        /// <summary>
        /// The time in milliseconds at which we last received a handshake message from the DAW.
        /// </summary>
        private ulong lastReceiveTime;

        /// <summary>
        /// true if the connection has been established.
        /// </summary>
        private bool connected;

        /// <summary>
        /// The current state of the handshaking.
        /// </summary>
        private ProcessingState processingState = ProcessingState.Disabled;

        /// <summary>
        /// true until the connection handshaking has been started.
        /// </summary>
        private bool handshakingNotStarted;

        /// <summary>
        /// Indicates if the instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The timer that checks for replies from the DAW.
        /// </summary>
        private Timer checkTimer;

        /// <summary>
        /// The period in milliseconds between successive timer runs until the connection is established.
        /// </summary>
        private const int TimerPeriod = 1000;

        /// <summary>
        /// The time in milliseconds within which a reply from the DAW is accepted.
        /// </summary>
        private const int ReplyWindow = 300;

        /// <summary>
        /// Raised when the processing state changes.
        /// </summary>
        public event EventHandler ProcessingStateChanged;

        ///
        /// <summary>
        /// Creates a new instance of <see cref="McuConnectionManager"/>.
        /// </summary>
        ///
        /// <param name="controller"> The owning controller. </param>
        public McuConnectionManager( IDawControlInterface controller ) {
            Controller      = controller;
            handshakingNotStarted = true;

            // The due time and period of Timeout.Infinite hold the timer off until UpdateTimer
            // changes it.
            checkTimer = new Timer( CheckForDawReplies, null, Timeout.Infinite, Timeout.Infinite );
        }

        /// <summary>
        /// Starts the connection handshake.
        /// </summary>
        public override void StartConnectionHandshaking() {
            // The flag must be cleared before UpdateTimer, or the timer stays held off.
            handshakingNotStarted = false;
            UpdateTimer();
        }

        /// <summary>
        /// Gets or sets whether handshake messages from the DAW are processed.
        /// </summary>
        public override bool ShouldProcessHandshakeMessages {
            get {
                lock ( syncLock ) {
                    return processingState != ProcessingState.Disabled;
                }
            }

            set {
                if ( !Disposed ) {
                    SetProcessingState( value ? ProcessingState.Enabled : ProcessingState.Disabled );
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the connection to the DAW has been established. Synchronised.
        /// </summary>
        ///
        /// <value>
        /// true if connected, false if not.
        /// </value>
        public bool IsConnected {
            get {
                lock ( syncLock ) {
                    return connected;
                }
            }

            private set {
                lock ( syncLock ) {
                    connected = value;
                }
            }
        }

        /// <summary>
        /// Handles a SysEx handshake message from the DAW. Valid handshake messages are stored and the timer is triggered to
        /// process them.
        /// </summary>
        ///
        /// <param name="data"> The bytes of the SysEx message. </param>
        public override void ReceivedSysExConnectionMessage( byte[] data ) {
            lock ( syncLock ) {
                // The property takes syncLock again. Monitor locks are re-entrant, so this does
                // not deadlock.
                if ( !ShouldProcessHandshakeMessages ) {
                    return;
                }

                // A message shorter than five bytes gives 255, which is logged as a bad type
                // below.
                byte messageType = MackieSysEx.GetMessageType( data );

                if ( MackieSysEx.IsHandshakeMessageType( messageType ) ) {
                    // Only the latest handshake message is kept, so one not yet processed by the
                    // timer is overwritten.
                    lastMessageType         = messageType;
                    lastMessageData = MackieSysEx.GetPayload( data );
                    lastReceiveTime   = EnvironmentEx.TickCount64;
                    // A due time of 0 makes the check run promptly on a thread-pool thread,
                    // instead of waiting for the next period.
                    UpdateTimer();
                } else {
                    Log.TraceEvent( TraceEventType.Warning, 0, $"Bad sysEx message type {messageType} received." );
                }
            }
        }

        /// <summary>
        /// Checks for replies from the DAW.
        /// </summary>
        ///
        /// <remarks>
        /// The timer ticks regularly until the connection is established, after which it is disabled.
        /// </remarks>
        private void CheckForDawReplies( object state ) {
            try {
                MidiHandler handler = Controller.DawProtocolHandler.MidiHandler;

                if ( Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || handler == null ) {
                    return;
                }

                int port                         = handler.MidiPort.Index;
                ThreadManager.AddAndSetDebugName( $"MCU Connection Manager thread port {port}" );

                lock ( syncLock ) {
                    if ( MackieSysEx.IsHandshakeMessageType( lastMessageType ) ) {
                        // Type 0 is a device query from the DAW, and it is answered with a
                        // connection query.
                        if ( lastMessageType == 0 ) {
                            // The DAW is asking who we are by sending a 'device query'
                            Log.TraceEvent( TraceEventType.Information, 0, "CheckForDawReplies got device query from DAW - sending connection challenge message." );
                            IsConnected = false;
                            SendMessage( DawControlMessage.ConnectionQuery );
                        }

                        // Type 2 is the DAW's connection reply. It is only handled while not yet
                        // connected.
                        if ( !IsConnected && lastMessageType == 2 && lastReceiveTime - lastSendTime < ReplyWindow ) {
                            if ( IsConnectionAccepted() ) {
                                IsConnected = true;
                                Log.TraceEvent( TraceEventType.Information, 0, "CheckForDawReplies got authenticated reply from DAW." );
                                SendMessage( DawControlMessage.QueryResponseOk );
                                // Once connected, the timer is stopped.
                                checkTimer?.Change( Timeout.Infinite, Timeout.Infinite );
                            } else {
                                Log.TraceEvent( TraceEventType.Warning, 0, "CheckForDawReplies got bad reply from DAW." );
                                SendMessage( DawControlMessage.QueryResponseError );
                            }
                        }

                        // The message is marked as consumed, so a tick with no new message sends
                        // the challenge again.
                        lastMessageType = 0xFF;
                    } else {
                        // Send the challenge message again.
                        Log.TraceEvent( TraceEventType.Verbose, 0, "CheckForDawReplies sending connection challenge message." );
                        SendMessage( DawControlMessage.ConnectionQuery );
                    }
                }
            } catch ( Exception e ) {
                Log.TraceEvent( TraceEventType.Error, 0, "Unhandled exception in CheckForDawReplies: {0}", e );

                if ( ProcessUtil.UnhandledExceptionsTerminateProcess ) {
                    throw;
                }
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Determines if the connection should be accepted; always true.
        /// </summary>
        ///
        /// <returns>
        /// true if accepted, false if not.
        /// </returns>
        private bool IsConnectionAccepted() {
            return true;
        }

        /// <summary>
        /// Sends a handshake message to the DAW and records the time it was sent.
        /// </summary>
        ///
        /// <param name="message"> The message to send. </param>
        private void SendMessage( DawControlMessage message ) {
            // The send time is recorded before sending, and handshake messages never carry a
            // value.
            lastSendTime = EnvironmentEx.TickCount64;
            Controller.DawProtocolHandler.SendMessageToDaw( 0, message, null );
        }

        /// <summary>
        /// Sets the handshaking state; enabling it resets the connection.
        /// </summary>
        ///
        /// <param name="state"> The new processing state. </param>
        ///
        /// <seealso cref="StartConnectionHandshaking"/>
        private void SetProcessingState( ProcessingState state ) {
            lock ( syncLock ) {
                if ( processingState != state ) {
                    processingState = state;

                    if ( processingState == ProcessingState.Enabled ) {
                        // Enabling processing resets the connection so the handshake runs again.
                        // Disabling keeps the current connected value.
                        IsConnected = false;
                    }

                    UpdateTimer();
                    // The event is raised while holding syncLock, so handlers must not wait on
                    // another thread that needs this lock.
                    OnProcessingStateChanged();
                }
            }
        }

        /// <summary>
        /// Sets the timer according to the current state. The timer is held back until handshaking has started and while
        /// processing is disabled; otherwise it runs at once, and repeats until the connection is established.
        /// </summary>
        private void UpdateTimer() {
            int period, dueTime;

            if ( handshakingNotStarted || processingState == ProcessingState.Disabled ) {
                period = Timeout.Infinite;
                dueTime = Timeout.Infinite;
            } else {
                period      = IsConnected ? Timeout.Infinite : TimerPeriod;
                dueTime      = 0;
            }

            // The null check is needed because Dispose clears the timer, so calls after disposal
            // do nothing.
            checkTimer?.Change( dueTime, period );
        }

        /// <summary>
        /// Raises the <see cref="ProcessingStateChanged"/> event.
        /// </summary>
        private void OnProcessingStateChanged() {
            Log.TraceEvent( TraceEventType.Information, 0, $"Processing State changed to {processingState}" );
            ProcessingStateChanged?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disposed.
        /// </summary>
        public bool Disposed {
            get => disposed;

            set => disposed = value;
        }

        /// <summary>
        /// Call this when you are finished using the object.
        /// </summary>
        public void Dispose() {
            Dispose( true );
        }

        /// <summary>
        /// Shuts down the timer and marks the instance as disposed.
        /// </summary>
        protected virtual void Dispose( bool disposing ) {
            if ( !disposing ) {
                return;
            }

            // The timer is taken and cleared first, so a concurrent UpdateTimer sees null instead
            // of a disposed timer.
            Timer timer = checkTimer;
            checkTimer = null;

            timer?.Dispose();

            Disposed = true;
        }
    }
}
