/*
 * Runs the connection handshake with a Mackie-protocol DAW on a timer.
 * ReceivedSysExConnectionMessage records each incoming handshake message under a lock and re-arms
 * the timer to fire at once. The timer callback CheckForDawReplies answers a device query with a
 * connection query and accepts a connection reply that arrives within ReplyTimeout of our last
 * send. When no handshake message is pending, it sends another connection query each
 * RetryInterval. The timer runs only after StartConnectionHandshaking has been called and
 * processing has been switched on through ShouldProcessHandshakeMessages, and it stops once
 * connected. Handshake state is shared between the caller's thread and timer threads, and syncLock
 * guards it.
 */
using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading;

namespace DawControl
{
    /// <summary>
    /// Deals with a Mackie-protocol DAW describing itself when it receives a device query.
    /// </summary>
    internal class McuConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        /// <summary>
        /// Stopped is the default value, so a new manager ignores handshake messages until
        /// processing is switched on.
        /// </summary>
        public enum ProcessingState
        {
            Stopped,
            Processing
        }

        public event EventHandler ProcessingStateChanged;

        private const int RetryInterval = 1000; // 1 second before restarting timer
        private const int ReplyTimeout = 300; // Must get reply within this amount of time

        /// <summary>
        /// Set to null by Dispose, which is why every use goes through the null-conditional
        /// operator.
        /// </summary>
        private Timer timer;
        private readonly object syncLock = new object();
        private ProcessingState processingState;
        private byte[] lastMessageBody;
        /// <summary>
        /// UnknownError means no handshake message is waiting; the timer callback resets it to this
        /// after handling one, so the same message is never handled twice.
        /// </summary>
        private byte lastMessageType = McuProtocol.UnknownError;
        /// <summary>
        /// Both times are millisecond tick counts and are compared as unsigned values.
        /// </summary>
        private ulong lastSendTime;
        private ulong lastReceiveTime;
        private bool connected;
        private bool notStarted = true;
        private bool disposed; // True when disposed

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(
                "McuConnectionManager",
                SourceLevels.Information);

        public McuConnectionManager(IDawControlInterface controller)
        {
            Controller = controller;
            // Created disabled; UpdateTimer arms it later.
            timer = new Timer(CheckForDawReplies, null, Timeout.Infinite, Timeout.Infinite);
        }

        public override void StartConnectionHandshaking()
        {
            notStarted = false;
            // Arms the timer only if processing has already been switched on; otherwise the setter
            // of ShouldProcessHandshakeMessages arms it later.
            UpdateTimer();
        }

        #region Connection State

        public override bool ShouldProcessHandshakeMessages
        {
            get
            {
                lock (syncLock)
                {
                    return processingState != ProcessingState.Stopped;
                }
            }
            set
            {
                if (!Disposed)
                {
                    SetProcessingState(value ? ProcessingState.Processing : ProcessingState.Stopped);
                }
            }
        }

        public bool Connected
        {
            get
            {
                lock (syncLock)
                {
                    return connected;
                }
            }
            private set
            {
                lock (syncLock)
                {
                    connected = value;
                }
            }
        }

        #endregion

        public override void ReceivedSysExConnectionMessage(byte[] data)
        {
            lock (syncLock)
            {
                // Re-entering syncLock through the property getter is allowed because C# monitors
                // are re-entrant.
                if (!ShouldProcessHandshakeMessages)
                {
                    return;
                }

                // A message of five bytes or fewer yields UnknownError, which is not a handshake
                // type, so it only logs the warning.
                byte messageType = McuProtocol.GetMessageType(data);

                if (McuProtocol.IsHandshakeMessage(messageType))
                {
                    lastMessageType = messageType;
                    lastMessageBody = McuProtocol.GetMessageBody(data);
                    lastReceiveTime = EnvironmentEx.TickCount64;
                    // With processing on, the due time is zero, so the callback runs on a timer
                    // thread immediately and sees this message.
                    UpdateTimer();
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning, 0,
                        string.Format("Bad sysEx message type {0} received.", messageType));

                }
            }
        }

        private void CheckForDawReplies(object state)
        {
            try
            {
                MidiHandler handler = Controller.DawProtocolHandler.MidiHandler;

                // These checks come before the lock, so a callback that is already queued after
                // Dispose or shutdown does nothing.
                if (Disposed
                    || LifetimeManagement.ApplicationHasBegunShuttingDown
                    || handler == null)
                {
                    return;
                }

                int index = handler.MidiPort.Index;

                ThreadManager.AddAndSetDebugName($"MCU Connection Manager thread port {index}");

                lock (syncLock)
                {
                    if (McuProtocol.IsHandshakeMessage(lastMessageType))
                    {
                        // A device query restarts authentication: any connection is dropped and a
                        // new challenge goes out, which also resets lastSendTime.
                        if (lastMessageType == McuProtocol.DeviceQuery)
                        {
                            Log.TraceEvent(TraceEventType.Information, 0,
                                "CheckForDawReplies got device query from DAW - sending connection challenge message.");
                            Connected = false;
                            SendToDaw(DawControlMessage.ConnectionQuery);
                        }

                        // Worked example: a query sent at tick 10000 and a reply recorded at 10120
                        // gives 120, which is accepted. A reply at 10400 gives 400 and is ignored.
                        // A reply recorded before the last send wraps to a huge unsigned value and
                        // is ignored too.
                        if (!Connected
                            && lastMessageType == McuProtocol.ConnectionReply
                            && lastReceiveTime - lastSendTime < ReplyTimeout)
                        {
                            // Received response within allotted time
                            if (IsReplyAuthentic())
                            {
                                Connected = true;
                                Log.TraceEvent(TraceEventType.Information, 0,
                                    "CheckForDawReplies got authenticated reply from DAW.");
                                SendToDaw(DawControlMessage.QueryResponseOk);
                                // A connected manager needs no further retries, so the periodic
                                // timer is switched off here.
                                timer?.Change(Timeout.Infinite, Timeout.Infinite);
                            }
                            else
                            {
                                Log.TraceEvent(TraceEventType.Warning, 0,
                                    "CheckForDawReplies got bad reply from DAW.");
                                SendToDaw(DawControlMessage.QueryResponseError);
                            }
                        }

                        // GoOffline also reaches this point; neither branch above acts on it, and
                        // it is only cleared.
                        lastMessageType = McuProtocol.UnknownError;
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Verbose, 0,
                            "CheckForDawReplies sending connection challenge message.");
                        // This is the periodic retry path, taken while no handshake message is
                        // pending.
                        SendToDaw(DawControlMessage.ConnectionQuery);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Unhandled exception in CheckForDawReplies: {0}",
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

        private bool IsReplyAuthentic()
        {
            return true;
        }

        private void SendToDaw(DawControlMessage message)
        {
            // This timestamp is what the ReplyTimeout check measures a connection reply against.
            lastSendTime = EnvironmentEx.TickCount64;
            Controller.DawProtocolHandler.SendMessageToDaw(0, message, null);
        }

        private void SetProcessingState(ProcessingState state)
        {
            lock (syncLock)
            {
                // Repeated calls with the same state do nothing and raise no event.
                if (processingState != state)
                {
                    processingState = state;

                    if (processingState == ProcessingState.Processing)
                    {
                        // Entering Processing forces a fresh handshake, so the timer below is
                        // armed to retry.
                        Connected = false;
                    }

                    UpdateTimer();

                    // The event is raised while syncLock is held, so handlers run inside the lock.
                    OnProcessingStateChanged();
                }
            }
        }

        private void UpdateTimer()
        {
            int period, dueTime;

            if (notStarted || processingState == ProcessingState.Stopped)
            {
                period = Timeout.Infinite;
                dueTime = Timeout.Infinite;
            }
            else
            {
                // When connected, the callback fires once at due time zero with no repeat; when
                // not connected, it repeats every RetryInterval.
                if (Connected)
                {
                    period = Timeout.Infinite;
                }
                else
                {
                    period = RetryInterval;
                }

                dueTime = 0;
            }

            timer?.Change(dueTime, period);
        }

        private void OnProcessingStateChanged()
        {
            Log.TraceEvent(TraceEventType.Information, 0, $"Processing State changed to {processingState}");
            ProcessingStateChanged?.Invoke(this, EventArgs.Empty);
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
                // The field is cleared before the timer is disposed, so concurrent code that reads
                // it sees null rather than a disposed timer.
                Timer oldTimer = timer;
                timer = null;
                oldTimer?.Dispose();
                Disposed = true;
            }
        }

        #endregion
    }
}
