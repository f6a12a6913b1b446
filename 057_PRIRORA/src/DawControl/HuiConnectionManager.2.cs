namespace DawControl {
    using PRIRORA.DawControl;
    using PRIRORA.MidiUtilsLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using static Options.Options;

    /// <summary>
    /// Does heartbeat handling for HUI via generic heartbeat handling interface.
    /// </summary>
    ///
    /// <remarks>
    /// <para>
    /// A background thread checks every <see cref="PollInterval"/> milliseconds whether an active sense message has been
    /// received from the DAW within <see cref="ConnectionTimeout"/> milliseconds, and sets the connection state accordingly.
    /// </para>
    /// <para>
    /// Depending on the heartbeat mode, active sense messages are either sent to the DAW on each check, or sent in reply to
    /// the active sense messages received from the DAW.
    /// </para>
    /// </remarks>
    internal class HuiConnectionManager : DawControlProtocolConnectionManager, IDisposable {
        #region Constants

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("HuiConnectionManager", SourceLevels.Error);

        /// <summary>
        /// The value sent with each active sense message.
        /// </summary>
        private static readonly DawControlValue ActiveSenseValue = new IntDawControlValue(0);

        /// <summary>
        /// The time in milliseconds within which an active sense message must have been received for the connection to be
        /// considered active.
        /// </summary>
        private const int ConnectionTimeout = 8000;

        /// <summary>
        /// The time in milliseconds that we wait for a first reply when the heartbeat mode is not yet known.
        /// </summary>
        private const int FirstReplyTimeout = 500;

        /// <summary>
        /// The time in milliseconds that we wait for a second reply when the heartbeat mode is not yet known.
        /// </summary>
        private const int SecondReplyTimeout = 4000;

        /// <summary>
        /// The time in milliseconds between checks of the connection.
        /// </summary>
        private const int PollInterval = 250;

        /// <summary>
        /// The heartbeat modes.
        /// </summary>
        public enum HeartbeatMode {
            /// <summary>
            /// We send an active sense message on each check.
            /// </summary>
            Initiate,

            /// <summary>
            /// We reply to the active sense messages received from the DAW.
            /// </summary>
            Respond
        };
        #endregion

        /// <summary>
        /// This is the time that the last active sense message from the DAW was received.
        /// </summary>
        private int lastActiveSenseTime;

        /// <summary>
        /// The current heartbeat mode; null if not known.
        /// </summary>
        private HeartbeatMode? heartbeatMode;

        /// <summary>
        /// The heartbeat mode for the product family; only set on initialisation.
        /// </summary>
        private HeartbeatMode? desiredHeartbeatMode;

        /// <summary>
        /// True if the connection is active.
        /// </summary>
        private bool isActive;

        /// <summary>
        /// The thread that is performing the heartbeat regime.
        /// </summary>
        private readonly Thread heartbeatThread;

        /// <summary>
        /// The MIDI handler.
        /// </summary>
        /// <remarks>
        /// Needed for generating information to the user.
        /// </remarks>
        private MidiHandler midiHandler;

        /// <summary>
        /// Indicates if the instance has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Indicates if the heartbeat is to be processed.
        /// </summary>
        private bool shouldProcessHandshakeMessages = true;

        /// <summary>
        /// Creates the connection manager and its heartbeat thread.
        /// </summary>
        ///
        /// <param name="controller"> The owning controller. </param>
        public HuiConnectionManager( IDawControlInterface controller ) {
            // The desired mode is fixed per product family and copied to the current mode, so the
            // mode-probing branches below only run once the current mode has been cleared to null.
            Controller = controller;
            isActive = false;

            if ( IsBroadcastFamily || IsLiveFamily ) {
                desiredHeartbeatMode = HeartbeatMode.Initiate;
            } else if ( IsControlRoomCoreFamily ) {
                desiredHeartbeatMode = HeartbeatMode.Respond;
            } else {
                // Other families still get a working mode after the assert, so a release build
                // keeps heartbeating in reply mode.
                PriroraAssert.Fail( "HuiConnectionManager: Desired heartbeat mode must be specified for product family" );
                desiredHeartbeatMode = HeartbeatMode.Respond;
            }

            heartbeatMode          = desiredHeartbeatMode;

            // As a background thread it does not keep the process alive at shutdown.
            heartbeatThread = new Thread( CheckerTask ) {
                IsBackground = true
            };

            // The heartbeat thread is registered here, and it registers itself again on the thread
            // at the start of CheckerTask.
            ThreadManager.Add( heartbeatThread );
        }

        /// <summary>
        /// Starts connection handshaking running; sets the connection as inactive and starts the heartbeat thread.
        /// </summary>
        ///
        /// <remarks>
        /// In the HUI and MCU mode there is no real handshaking.
        /// </remarks>
        public override void StartConnectionHandshaking() {
            // The connection is marked offline before the thread starts, so the console shows the
            // DAW as offline until the first active sense arrives. A thread can only be started
            // once, so a second call throws.
            SetConnectionState( false );
            heartbeatThread.Start();
        }

        /// <summary>
        /// Specifies whether the heartbeat is to be processed.
        /// </summary>
        ///
        /// <value> True if processing, false if not. </value>
        public override bool ShouldProcessHandshakeMessages {
            get { return shouldProcessHandshakeMessages; }

            set {
                // After disposal the setter is ignored, so the flag keeps the last value it had
                // before disposal.
                if ( !Disposed ) {
                    shouldProcessHandshakeMessages = value;
                }
            }
        }

        /// <summary>
        /// Converts the internal port number into something appropriate for output to the user.
        /// </summary>
        ///
        /// <value> The port name. </value>
        private string PortName => midiHandler == null ? "?" : midiHandler.MidiPort.Index.ToString( CultureInfo.CurrentCulture );

        /// <summary>
        /// Does the heartbeat processing. This will operate until the instance of <see cref="HuiConnectionManager"/> is disposed.
        /// </summary>
        public void CheckerTask() {
            try {
                ThreadManager.Add();

                // The loop ends only on disposal or application shutdown. Disposal is noticed
                // after the current wait, which can be up to 4750 ms while the mode is being
                // probed.
                while ( !Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown ) {
                    // Get the MIDI handler if we are able to.
                    if ( !TryGetMidiHandler() || !shouldProcessHandshakeMessages ) {
                        // Until a MIDI handler exists, nothing can be sent, so the loop only
                        // waits. Pausing processing also freezes the connection state as it was.
                        Wait( PollInterval );
                        continue;
                    }

                    if ( isActive ) {
                        if ( Log.Switch.ShouldTrace( TraceEventType.Verbose ) ) {
                            Log.TraceEvent( TraceEventType.Verbose, 0, "CheckerTask: Port {0} link currently active", PortName );
                        }

                        // If no active sense arrives for more than 8000 ms, the connection drops.
                        // With 250 ms polling, this is noticed by about 8250 ms.
                        if ( TimeSinceLastActiveSense() > ConnectionTimeout ) {
                            // Too long since we got an active sense message, we need to declare the connection inactive.
                            SetConnectionState( false );

                            // The current mode is cleared only for families without a fixed mode,
                            // so probing starts again on the next connection.
                            if ( desiredHeartbeatMode == null ) {
                                SetMode( null );
                            }
                        } else if ( heartbeatMode == HeartbeatMode.Initiate ) {
                            SendActiveSense();
                        }
                    } else {
                        if ( Log.Switch.ShouldTrace( TraceEventType.Verbose ) ) {
                            Log.TraceEvent( TraceEventType.Verbose, 0, "CheckerTask: Port {0} link currently dead", PortName );
                        }

                        // The comparisons are strict on both sides, so an elapsed time of exactly
                        // 8000 ms changes the state in neither direction.
                        if ( TimeSinceLastActiveSense() < ConnectionTimeout ) {
                            // An active sense message was received recently, so the connection is active.
                            SetConnectionState( true );

                            // While the mode is unknown, a DAW that sends first is answered, and
                            // from then on every received active sense gets a reply.
                            if ( heartbeatMode == null ) {
                                // The mode is unknown, so reply to the DAW's active sense messages from now on.
                                SetMode( HeartbeatMode.Respond );
                                SendActiveSense();
                            } else if ( heartbeatMode == HeartbeatMode.Initiate ) {
                                SendActiveSense();
                            }
                        } else if ( heartbeatMode != HeartbeatMode.Respond ) {
                            SendActiveSense();

                            // Probing: send once, then wait 500 ms. If the DAW answered within
                            // that time, wait 4000 ms more. If no further active sense came during
                            // those 4000 ms, the DAW is only answering, so this side must
                            // initiate.
                            if ( heartbeatMode == null ) {
                                // The mode is unknown, so we wait for a response.
                                Wait( FirstReplyTimeout );

                                // The state is checked just after the 500 ms wait, so only a reply
                                // that arrived during that wait counts.
                                if ( TimeSinceLastActiveSense() < FirstReplyTimeout ) {
                                    Wait( SecondReplyTimeout );

                                    // For example, a DAW that replied at 200 ms and then stayed
                                    // silent shows about 4300 ms elapsed here, so the mode becomes
                                    // Initiate.
                                    if ( TimeSinceLastActiveSense() > SecondReplyTimeout ) {
                                        // Turn the connection on and set the mode.
                                        SetConnectionState( true );
                                        SetMode( HeartbeatMode.Initiate );
                                    } else {
                                        Log.TraceEvent( TraceEventType.Information, 0, "CheckerTask: Active sense message from DAW received after SecondReplyTimeout on port {0}", PortName );
                                    }
                                } else {
                                    Log.TraceEvent( TraceEventType.Information, 0, "CheckerTask: Active sense message from DAW port {0} took too long!", PortName );
                                }
                            }
                        }
                    }

                    Wait( PollInterval );
                }
            } catch ( Exception e ) {
                Log.TraceEvent( TraceEventType.Error, 0, "Unhandled exception in CheckerTask port {0}: {1}", PortName, e );

                if ( ProcessUtil.UnhandledExceptionsTerminateProcess ) {
                    throw;
                }
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Wrapper around sleep.
        /// </summary>
        ///
        /// <remarks>
        /// Used to make calling sleep more concise.
        /// </remarks>
        private void Wait( int milliseconds ) {
            Thread.Sleep( milliseconds );
        }

        /// <summary>
        /// Gets the MIDI handler if it has become available; the heartbeat thread is named when the handler is first obtained.
        /// </summary>
        ///
        /// <returns> True if the MIDI handler is available. </returns>
        private bool TryGetMidiHandler() {
            // Once cached, the handler is never fetched again, so a handler replaced later on the
            // controller is not picked up.
            if ( midiHandler != null ) {
                return true;
            }

            MidiHandler handler = Controller.DawProtocolHandler.MidiHandler;

            // Only the heartbeat thread caches the handler, so the thread name is always set from
            // the thread itself. Calls from other threads return false until then.
            if ( handler != null && Thread.CurrentThread == heartbeatThread ) {
                // The MIDI handler has become available and we are the heartbeat thread.
                midiHandler      = handler;
                heartbeatThread.Name = $"HUI Heartbeat task for port {midiHandler.MidiPort.Index}";
            }

            return midiHandler != null;
        }

        /// <summary>
        /// Sets the active status of the connection based on the passed value.
        /// </summary>
        ///
        /// <param name="active"> true if the connection is active. </param>
        private void SetConnectionState( bool active ) {
            Log.TraceEvent( TraceEventType.Information, 0, $"SetConnectionState called with {active}." );
            isActive = active;
            // The DawOffline LED is lit while the connection is inactive and turned off while it
            // is active.
            Controller.DawProtocolHandler.InvokeActionHandler( DawControlMessage.DawOffline, 0, isActive ? LedDawControlValue.LedOff : LedDawControlValue.LedOn );
        }

        /// <summary>
        /// Sets the heartbeat mode.
        /// </summary>
        ///
        /// <param name="mode"> The new mode for the heartbeat; null if not known. </param>
        private void SetMode( HeartbeatMode? mode ) {
            Log.TraceEvent( TraceEventType.Information, 0, "SetMode called with " + ( mode?.ToDescription() ?? "unknown" ) + ". Old = " + ( heartbeatMode?.ToDescription() ?? "unknown" ) );
            heartbeatMode = mode;
        }

        /// <summary>
        /// The number of milliseconds since the last active sense message was received.
        /// </summary>
        private int TimeSinceLastActiveSense() {
            // Environment.TickCount wraps about every 24.9 days. The unchecked int subtraction
            // still gives the right difference across a wrap.
            int elapsed = CurrentTime() - lastActiveSenseTime;

            // A negative difference is treated as long ago, so the link reads as dead. Before any
            // active sense arrives, the difference is measured from tick 0.
            if ( elapsed < 0 ) {
                elapsed = int.MaxValue; // A bizarre number that means that the DAW is not responding.
            }

            return elapsed;
        }

        private void SendActiveSense() {
            if ( Log.Switch.ShouldTrace( TraceEventType.Verbose ) ) {
                Log.TraceEvent( TraceEventType.Verbose, 0, "Sending active sense message on port " + PortName + "." );
            }

            Controller.DawProtocolHandler.SendMessageToDaw( 0, DawControlMessage.ActiveSensing, ActiveSenseValue );
        }

        /// <summary>
        /// An active sense message has been received from the daw, call this to notify the mcu/hui heartbeat
        /// </summary>
        public override void ReceivedActiveSense() {
            if ( Log.Switch.ShouldTrace( TraceEventType.Verbose ) ) {
                Log.TraceEvent( TraceEventType.Verbose, 0, "Received an active sense message on port " + PortName + "." );
            }

            // This is called on the receiving thread and read by the heartbeat thread, so only the
            // timestamp is written here.
            lastActiveSenseTime = CurrentTime();

            // In reply mode, answer the DAW's active sense message.
            if ( heartbeatMode == HeartbeatMode.Respond ) {
                // In reply mode, every received active sense gets exactly one reply. In Initiate
                // mode, sending is left to the heartbeat thread.
                SendActiveSense();
            }
        }

        /// <summary>
        /// The time in milliseconds.
        /// </summary>
        ///
        /// <returns> An int. </returns>
        private int CurrentTime() {
            return Environment.TickCount;
        }

        public bool Disposed {
            get => disposed;

            set => disposed = value;
        }

        /// <summary>
        /// Call this when you are finished using the connection manager.
        /// </summary>
        public void Dispose() {
            Dispose( true );
        }

        /// <summary>
        /// Marks the instance as disposed, which ends the heartbeat thread.
        /// </summary>
        protected virtual void Dispose( bool disposing ) {
            // Disposal does not stop or join the thread. The thread ends at its next loop check.
            if ( !disposing ) {
                return;
            }

            // The flag is set and never cleared, so once the loop has seen it, the thread cannot
            // be restarted.
            Disposed = true;
        }
    }
}
