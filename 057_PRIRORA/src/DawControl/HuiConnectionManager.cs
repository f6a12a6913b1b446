using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Options;

namespace DawControl
{
    /// <summary>
    /// Deals with a HUI-protocol DAW describing itself periodically.
    /// </summary>
    internal class HuiConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        public enum HeartbeatMode
        {
            AlwaysHeartbeat,
            ReplyToHeartbeat
        }

        #region Constants for HUI protocol

        // Time without an active sense from the DAW before it is considered dead.
        private const int ActiveSenseTimeout = 8000;

        // Time within which the DAW must answer our active sense while the mode is unknown.
        private const int FirstReplyTimeout = 500;

        // Time without a further active sense after which the DAW is taken to be waiting for ours.
        private const int SecondReplyTimeout = 4000;

        // How long to sleep between heartbeat checks.
        private const int CheckInterval = 250;
        #endregion

        // Our background thread that checks for timeouts on DAW becoming alive or active.
        // If DAW doesn't send an active sense message for a while, we switch the DAW
        // from active to inactive; if it starts sending them again we switch it back to active.
        // Depending on the mode we send active senses to it as well.
        private readonly Thread checkerThread;

        // When we last received an active sense message from the daw.
        private int lastActiveSenseTime;

        // The mode we think the daw is in.
        private HeartbeatMode? currentMode;

        // MidiHandler for the daw port we're using. Used for logging port ID.
        private MidiHandler midiHandler;

        // The mode wanted for this product family.
        private HeartbeatMode? desiredMode;

        // If we think the daw is currently active.
        private bool dawActive;

        // Whether to process handshake messages.
        private bool processHandshakeMessages = true;

        // True when disposed
        private bool disposed;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(
                "HuiConnectionManager",
                SourceLevels.Error);

        private static readonly DawControlValue ZeroValue = new IntDawControlValue(0);

        public HuiConnectionManager(IDawControlInterface controller)
        {
            Controller = controller;
            dawActive = false;

            if (Options.Options.IsBroadcastFamily || Options.Options.IsLiveFamily)
            {
                desiredMode = HeartbeatMode.AlwaysHeartbeat;
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                desiredMode = HeartbeatMode.ReplyToHeartbeat;
            }
            else
            {
                PriroraAssert.Fail("HuiConnectionManager: Desired heartbeat mode must be specified for product family");
                desiredMode = HeartbeatMode.ReplyToHeartbeat;
            }

            currentMode = desiredMode;

            checkerThread = new Thread(CheckerTask)
            {
                IsBackground = true
            };

            ThreadManager.Add(checkerThread);
        }

        public override void StartConnectionHandshaking()
        {
            SetConnectionState(false);
            checkerThread.Start();
        }

        public override bool ShouldProcessHandshakeMessages
        {
            get => processHandshakeMessages;
            set
            {
                if (!Disposed)
                {
                    processHandshakeMessages = value;
                }
            }
        }

        #region Heartbeat check thread stuff

        private string PortName => midiHandler == null ? "?" : midiHandler.MidiPort.Index.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Thread that checks for timeouts on DAW becoming alive or active.
        /// If DAW doesn't send an active sense message for a while, the DAW is switched from
        /// active to inactive; if it starts sending them again it is switched back to active.
        /// Depending on the mode, active senses are sent to the DAW as well.
        /// </summary>
        public void CheckerTask()
        {
            try
            {
                ThreadManager.Add();

                while (!Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
                {
                    if (EnsureMidiHandler())
                    {
                        if (processHandshakeMessages)
                        {
                            if (dawActive)
                            {
                                if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    Log.TraceEvent(TraceEventType.Verbose, 0,
                                        "CheckerTask: Port {0} link currently active",
                                        PortName);
                                }

                                // Daw is active - check if we should switch it to inactive due to inactivity.
                                if (TimeSinceLastActiveSense() > ActiveSenseTimeout)
                                {
                                    // Not received an active sense in a while - switch to inactive.
                                    SetConnectionState(false);

                                    // Without a desired mode, the mode has to be found out again.
                                    if (!desiredMode.HasValue)
                                    {
                                        SetMode(null);
                                    }
                                }
                                else if (currentMode == HeartbeatMode.AlwaysHeartbeat)
                                {
                                    // Regularly send active sense back to DAW.
                                    // This is only done in the alwaysHeartbeat mode.
                                    SendActiveSense();
                                }
                            }
                            else
                            {
                                if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
                                {
                                    Log.TraceEvent(TraceEventType.Verbose, 0,
                                        "CheckerTask: Port {0} link currently dead",
                                        PortName);
                                }

                                // Daw is inactive. Check if we should switch it to active due to it having
                                // started sending active sense messages at us again.
                                if (TimeSinceLastActiveSense() >= ActiveSenseTimeout)
                                {
                                    // Unless we only reply to the DAW, send it an active sense.
                                    if (currentMode != HeartbeatMode.ReplyToHeartbeat)
                                    {
                                        SendActiveSense();
                                        if (!currentMode.HasValue)
                                        {
                                            // Mode unknown - wait for a reply to our active sense.
                                            Sleep(FirstReplyTimeout);

                                            if (TimeSinceLastActiveSense() < FirstReplyTimeout)
                                            {
                                                Sleep(SecondReplyTimeout);

                                                // If no further active sense follows, the DAW only replies to ours.
                                                if (TimeSinceLastActiveSense() > SecondReplyTimeout)
                                                {
                                                    SetConnectionState(true);
                                                    SetMode(HeartbeatMode.AlwaysHeartbeat);
                                                }
                                                else
                                                {
                                                    Log.TraceEvent(TraceEventType.Information, 0,
                                                        "CheckerTask: Active sense message from DAW received after SecondReplyTimeout on port {0}",
                                                        PortName);
                                                }
                                            }
                                            else
                                            {
                                                // Didn't see an active sense within FirstReplyTimeout of sending ours.
                                                Log.TraceEvent(TraceEventType.Information, 0,
                                                    "CheckerTask: Active sense message from DAW port {0} took too long!",
                                                    PortName);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Switch to active mode.
                                    SetConnectionState(true);

                                    if (!currentMode.HasValue)
                                    {
                                        SetMode(HeartbeatMode.ReplyToHeartbeat);
                                        SendActiveSense();
                                    }
                                    else if (currentMode == HeartbeatMode.AlwaysHeartbeat)
                                    {
                                        SendActiveSense();
                                    }
                                }
                            }
                        }
                    }

                    Sleep(CheckInterval);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    $"Unhandled exception in CheckerTask port {PortName}: {{0}}",
                    exception);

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

        private static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        private bool EnsureMidiHandler()
        {
            if (midiHandler != null)
            {
                return true;
            }

            MidiHandler handler = Controller.DawProtocolHandler.MidiHandler;

            if (handler != null && Equals(Thread.CurrentThread, checkerThread))
            {
                midiHandler = handler;
                checkerThread.Name = $"HUI Heartbeat task for port {midiHandler.MidiPort.Index}";
            }

            return midiHandler != null;
        }

        private void SetConnectionState(bool active)
        {
            // Switch to daw active state.
            Log.TraceEvent(TraceEventType.Information, 0,
                $"SetConnectionState called with {active}.");
            dawActive = active;
            Controller.DawProtocolHandler.InvokeActionHandler(
                DawControlMessage.DawOffline,
                0,
                dawActive ? LedDawControlValue.LedOff : LedDawControlValue.LedOn);
        }

        private void SetMode(HeartbeatMode? mode)
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "SetMode called with " + (mode.ToDescription() ?? "unknown") + ". Old = " +
                (currentMode.ToDescription() ?? "unknown"));
            currentMode = mode;
        }

        private int TimeSinceLastActiveSense()
        {
            int delta = GetTickCount() - lastActiveSenseTime;
            if (delta < 0)
            {
                // If the timespan between now and the last check is negative number, tickcount has wrapped around
                delta = Int32.MaxValue;
            }

            return delta;
        }

        private void SendActiveSense()
        {
            if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "Sending active sense message on port " + PortName + ".");
            }

            Controller.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.ActiveSensing, ZeroValue);
        }

        #endregion

        public override void ReceivedActiveSense()
        {
            if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "Received an active sense message on port " + PortName + ".");
            }

            lastActiveSenseTime = GetTickCount();

            if (currentMode == HeartbeatMode.ReplyToHeartbeat)
            {
                // Send back response
                SendActiveSense();
            }
        }

        private int GetTickCount()
        {
            return Environment.TickCount;
        }

        #region Implementation of IDisposable

        public bool Disposed
        {
            get => disposed;
            set => disposed = value;
        }

        public void Dispose()
        {
            Dispose(true);
        }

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
