#region Using Directives

using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion Using Directives

namespace DawControl
{
    /// <summary>
    /// Ensure that the remote device is responding and that the incoming port is receiving
    /// its messages. A connection is considered live while Active Sense messages keep arriving.
    /// Every poll interval the link state is checked, and an Active Sense message is sent if
    /// in initiator mode. A device in responder mode replies to each Active Sense message it
    /// receives.
    /// </summary>
    internal class HuiHeartbeatHandler : DawControlProtocolConnectionManager, IDisposable
    {
        #region Mode enumeration

        /// <summary>
        /// The current operating mode
        /// </summary>
        public enum HeartbeatMode
        {
            /// <summary>
            /// Initiator, sends Active Sense messages on its own to interrogate the remote
            /// device.
            /// </summary>
            Initiator,

            /// <summary>
            /// Responder, replies to each Active Sense message received from the remote device.
            /// </summary>
            Responder
        }

        #endregion Mode enumeration

        #region Fields

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("HuiConnectionManager", SourceLevels.Error);

        private const int ConnectionTimeout = 8000;
        private const int FirstReplyTimeout = 500;
        private const int SecondReplyTimeout = 4000;
        private const int PollInterval = 250;

        private int lastActiveSenseTicks;
        private HeartbeatMode? currentMode;
        private HeartbeatMode? desiredMode;
        private bool isConnected;
        private readonly Thread checkerThread;

        private static readonly DawControlValue activeSenseValue = new IntDawControlValue(0);

        private MidiHandler midiHandler;
        private bool disposed;
        private bool shouldProcessHandshakeMessages = true;

        #endregion Fields

        /// <summary>
        /// Initializes the new instance of the HuiHeartbeatHandler class that handles
        /// the heartbeat protocol for a HUI Based Control Surface.
        /// </summary>
        /// <param name="controller">Port</param>
        public HuiHeartbeatHandler(IDawControlInterface controller)
        {
            Controller = controller;
            isConnected = false;

            if (Options.Options.IsBroadcastFamily || Options.Options.IsLiveFamily)
            {
                desiredMode = HeartbeatMode.Initiator;
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                desiredMode = HeartbeatMode.Responder;
            }
            else
            {
                PriroraAssert.Fail("HuiConnectionManager: Desired heartbeat mode must be specified for product family");
                desiredMode = HeartbeatMode.Responder;
            }

            currentMode = desiredMode;
            checkerThread = new Thread(CheckerTask) { IsBackground = true };
            ThreadManager.Add(checkerThread);
        }

        /// <summary>
        /// Start processing connection handshaking messages.
        /// </summary>
        public override void StartConnectionHandshaking()
        {
            SetConnectionState(false);
            checkerThread.Start();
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
            get => shouldProcessHandshakeMessages;

            set
            {
                if (!Disposed)
                {
                    shouldProcessHandshakeMessages = value;
                }
            }
        }

        /// <summary>
        /// Gets the MIDI port number
        /// </summary>
        private string PortName => this.midiHandler == null ? "?" : this.midiHandler.MidiPort.Index.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Connection manager: Ensure that the remote device is responding
        /// and that the incoming port is receiving its messages.
        /// </summary>
        public void CheckerTask()
        {
            try
            {
                ThreadManager.Add((string)null);

                while (!this.Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
                {
                    if (TryAcquireMidiHandler() && this.shouldProcessHandshakeMessages)
                    {
                        if (this.isConnected)
                        {
                            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "CheckerTask: Port {0} link currently active",
                                    this.PortName);
                            }

                            if (TicksSinceLastActiveSense() > ConnectionTimeout)
                            {
                                SetConnectionState(false);

                                if (!this.desiredMode.HasValue)
                                {
                                    SetMode(null);
                                }
                            }
                            else
                            {
                                if (this.currentMode == HeartbeatMode.Initiator)
                                {
                                    SendActiveSense();
                                }
                            }
                        }
                        else
                        {
                            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                traceSource.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "CheckerTask: Port {0} link currently dead",
                                    this.PortName);
                            }

                            if (this.TicksSinceLastActiveSense() < ConnectionTimeout)
                            {
                                SetConnectionState(true);

                                if (!this.currentMode.HasValue)
                                {
                                    SetMode(HeartbeatMode.Responder);
                                    SendActiveSense();
                                }
                                else if (this.currentMode == HeartbeatMode.Initiator)
                                {
                                    SendActiveSense();
                                }
                            }
                            else
                            {
                                if (this.currentMode != HeartbeatMode.Responder)
                                {
                                    SendActiveSense();

                                    if (!this.currentMode.HasValue)
                                    {
                                        Sleep(FirstReplyTimeout);

                                        if (this.TicksSinceLastActiveSense() < FirstReplyTimeout)
                                        {
                                            Sleep(SecondReplyTimeout);

                                            if (TicksSinceLastActiveSense() > SecondReplyTimeout)
                                            {
                                                SetConnectionState(true);
                                                SetMode(HeartbeatMode.Initiator);
                                            }
                                            else
                                            {
                                                traceSource.TraceEvent(
                                                    TraceEventType.Information,
                                                    0,
                                                    "CheckerTask: Active sense message from DAW received after SecondReplyTimeout on port {0}",
                                                    this.PortName);
                                            }
                                        }
                                        else
                                        {
                                            traceSource.TraceEvent(
                                                TraceEventType.Information,
                                                0,
                                                "CheckerTask: Active sense message from DAW port {0} took too long!",
                                                this.PortName);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    Sleep(PollInterval);
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Unhandled exception in CheckerTask port {0}: {1}",
                    this.PortName,
                    exception);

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

        /// <summary>
        /// A wrapper around Thread.Sleep just because it's a bit of a pain
        /// to cast every time.
        /// </summary>
        /// <param name="milliseconds">
        /// Sleep time
        /// </param>
        private void Sleep(int milliseconds) => Thread.Sleep(milliseconds);

        /// <summary>
        /// Returns true if we are connected and find that we can now operate (otherwise false).
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool TryAcquireMidiHandler()
        {
            if (this.midiHandler != null)
            {
                return true;
            }

            MidiHandler handler = this.Controller.DawProtocolHandler.MidiHandler;

            if (handler != null && Thread.CurrentThread == this.checkerThread)
            {
                this.midiHandler = handler;
                this.checkerThread.Name = string.Format("HUI Heartbeat task for port {0}", this.midiHandler.MidiPort.Index);
            }

            return this.midiHandler != null;
        }

        private void SetConnectionState(bool connected)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("SetConnectionState called with {0}.", connected));

            this.isConnected = connected;
            this.Controller.DawProtocolHandler.InvokeActionHandler(
                DawControlMessage.DawOffline,
                0,
                this.isConnected ? LedDawControlValue.LedOff : LedDawControlValue.LedOn);
        }

        private void SetMode(HeartbeatMode? mode)
        {
            traceSource.TraceEvent(TraceEventType.Information, 
                0,
                "SetMode called with " + (mode.ToDescription() ?? "unknown") +
                ". Old = " + (this.currentMode.ToDescription() ?? "unknown"));

            this.currentMode = mode;
        }

        private int TicksSinceLastActiveSense()
        {
            int elapsed = GetTickCount() - this.lastActiveSenseTicks;

            if (elapsed < 0)
            {
                // Tick count has wrapped around so ignore this check
                elapsed = int.MaxValue;
            }

            return elapsed;
        }

        private void SendActiveSense()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Sending active sense message on port " + this.PortName + ".");
            }

            this.Controller.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.ActiveSensing, activeSenseValue);
        }

        /// <summary>
        /// Notify that an Active Sense message has been received (called by class which implements
        /// hardware access to the MIDI link)
        /// </summary>
        public override void ReceivedActiveSense()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Received an active sense message on port " + this.PortName + ".");
            }

            this.lastActiveSenseTicks = GetTickCount();

            if (this.currentMode == HeartbeatMode.Responder)
            {
                SendActiveSense();
            }
        }

        /// <summary>
        /// A wrapper around Environment.TickCount.
        /// </summary>
        /// <returns>The tick count.</returns>
        private int GetTickCount() => Environment.TickCount;

        #region IDisposable Members

        /// <summary>
        /// Gets or sets a value indicating whether we are disposed.
        /// </summary>
        /// <value>True if we are disposed; otherwise, false.</value>
        public bool Disposed
        {
            get => disposed;

            set => this.disposed = value;
        }

        /// <summary>
        /// Explicit Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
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
                this.Disposed = true;
            }
        }

        #endregion IDisposable Members
    }
}
