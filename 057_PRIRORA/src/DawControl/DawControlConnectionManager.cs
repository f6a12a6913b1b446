/*
 * Runs a DAW connection handshake over SysEx connection messages, driven by a thread-pool timer.
 * ReceivedSysExConnectionMessage stores the incoming message type, payload and arrival time, then
 * fires the timer at once. CheckForDawReplies answers a device query with a connection query,
 * answers a host reply that arrives within 300 ms of the last send, and otherwise resends the
 * query every second. A successful reply marks the connection complete and stops the timer. The
 * receive path and the timer callback share one lock for all of this state.
 */
using System;
using System.Threading;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.DawControl;

namespace DawControl
{
    internal class DawControlConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// 0xFF means no message is pending; IsConnectionMessage is false for it, so a tick with
        /// nothing received resends the query.
        /// </summary>
        private byte challengeId = 0xFF;
        private byte[] challengeData;
        /// <summary>
        /// The window runs from the last send (challengeTimestamp) to the last receipt
        /// (replyTimestamp), in milliseconds. A query sent at 10000 and a reply at 10250 give 250,
        /// which is answered; a reply at 10400 gives 400 and is cleared unanswered.
        /// </summary>
        private const int replyTimeoutMilliseconds = 300;
        private const int backoffMilliseconds = 1000;
        private readonly Timer connectionProcessingTimer;
        private ulong challengeTimestamp;
        private ulong replyTimestamp;
        private bool completedConnection;

        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("McuConnectionManager", SourceLevels.Information);

        #endregion

        #region Construction

        public DawControlConnectionManager(IDawControlInterface parent)
        {
            Controller = parent;
            // A due time and period of Timeout.Infinite keep the timer dormant until UpdateTimer arms
            // it.
            connectionProcessingTimer = new Timer(CheckForDawReplies, null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region DawControlProtocolConnectionManager

        /// <summary>
        /// Guards the pending message, the timestamps, the processing state and the completion
        /// flag. Monitor locks are re-entrant, so the nested locks in
        /// ShouldProcessHandshakeMessages and CompletedConnection do not deadlock when taken while
        /// this lock is already held.
        /// </summary>
        private readonly object connectionInitialisationLock = new object();

        public override bool ShouldProcessHandshakeMessages
        {
            get
            {
                lock(connectionInitialisationLock) {
                    return connectionProcessingState != ConnectionIniitialisationState.ConnectionManagerSuspended;
                }
            }
            set => SetConnectionProcessingState(value ? ConnectionIniitialisationState.ConnectionManagerEnabled : ConnectionIniitialisationState.ConnectionManagerSuspended);
        }

        #endregion

        /// <summary>
        /// Starts suspended, so the timer stays dormant and connection messages are dropped until
        /// processing is enabled.
        /// </summary>
        private ConnectionIniitialisationState connectionProcessingState = ConnectionIniitialisationState.ConnectionManagerSuspended;

        public bool CompletedConnection
        {
            get
            {
                lock(connectionInitialisationLock) {
                    return completedConnection;
                }
            }
            private set
            {
                lock(connectionInitialisationLock) {
                    completedConnection = value;
                }
            }
        }

        /// <summary>
        /// Raised only when processing switches between suspended and enabled, not when
        /// CompletedConnection changes. It is invoked while the lock is held.
        /// </summary>
        public event EventHandler ConnectionStatusChanged;

        #region Receiving message

        /// <summary>
        /// Only records the message; the answer is sent later on the timer thread. Data shorter
        /// than five bytes yields type 0xFF and is logged as a bad type.
        /// </summary>
        public override void ReceivedSysExConnectionMessage(byte[] data)
        {
            lock(connectionInitialisationLock) {
                if(!ShouldProcessHandshakeMessages) {
                    return;
                }

                var messageId = McuSysEx.GetMessageType(data);

                if(!McuSysEx.IsConnectionMessage(messageId)) {
                    traceSource.TraceEvent(TraceEventType.Warning, (int)TraceEvents.General, string.Format("Bad sysEx message type {0} received.", messageId));
                    return;
                }

                challengeId = messageId;
                challengeData = McuSysEx.GetPayload(data);
                replyTimestamp = EnvironmentEx.TickCount64;
                // A due time of 0 runs the callback almost at once. If the connection is already
                // complete the period is infinite, so this becomes a single tick.
                UpdateTimer();
            }
        }

        #endregion

        private void CheckForDawReplies(object state)
        {
            try {
                var connection = Controller.DawProtocolHandler.MidiHandler;

                if(Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || connection == null) {
                    return;
                }

                var connectionIndex = connection.MidiPort.Index;
                ThreadManager.AddAndSetDebugName(String.Format("MCU Connection Manager thread port {0}", connectionIndex));

                lock(connectionInitialisationLock)
                {
                    if(McuSysEx.IsConnectionMessage(challengeId)) {

                        // Respond to a device query
                        if(challengeId == McuSysEx.deviceQuery) {
                            traceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.General, "CheckForDawReplies got device query from DAW - sending connection challenge message.");
                            CompletedConnection = false;
                            // Clearing the flag lets a later host reply complete the handshake
                            // again. The send also stamps challengeTimestamp, which starts the
                            // reply window.
                            SendDirectionChallengeMessage(DawControlMessage.ConnectionQuery);
                        }

                        // Respond to an authentication reply received in time
                        if(!CompletedConnection && challengeId == McuSysEx.hostConnectionReply && replyTimestamp - challengeTimestamp < replyTimeoutMilliseconds) {
                            if(CheckSecondsAnswer()) {
                                CompletedConnection = true;
                                traceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.General, "CheckForDawReplies got authenticated reply from DAW.");
                                SendDirectionChallengeMessage(DawControlMessage.QueryResponseOk);
                                // Stops the timer once CompletedConnection is true, which ends the
                                // periodic resending of the query.
                                connectionProcessingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            } else {
                                traceSource.TraceEvent(TraceEventType.Warning, (int)TraceEvents.General, "CheckForDawReplies got bad reply from DAW.");
                                SendDirectionChallengeMessage(DawControlMessage.QueryResponseError);
                            }
                        }

                        // Clear the received message type
                        challengeId = 0xFF;

                    } else {
                        // No connection message received - send the connection query again
                        traceSource.TraceEvent(TraceEventType.Verbose, (int)TraceEvents.General, "CheckForDawReplies sending connection challenge message.");
                        SendDirectionChallengeMessage(DawControlMessage.ConnectionQuery);
                    }
                }
            } catch(Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, (int)TraceEvents.General, "Unhandled exception in CheckForDawReplies: {0}", e);
                if(ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        private bool CheckSecondsAnswer()
        {
            return true;
        }

        #region Sending messages

        private void SendDirectionChallengeMessage(DawControlMessage msg)
        {
            challengeTimestamp = EnvironmentEx.TickCount64;
            Controller.DawProtocolHandler.SendMessage(0, msg, null);
        }

        #endregion

        /// <summary>
        /// A request for the current state is ignored. A real change rearms or stops the timer and
        /// then raises ConnectionStatusChanged.
        /// </summary>
        void SetConnectionProcessingState(ConnectionIniitialisationState state)
        {
            lock(connectionInitialisationLock) {

                if(connectionProcessingState != state) {
                    connectionProcessingState = state;
                    UpdateTimer();
                    InformAboutConnectionChange();
                }
            }
        }

        /// <summary>
        /// Suspended gives Change(Infinite, Infinite), which stops the timer. Enabled and
        /// incomplete gives Change(0, 1000), a tick now and then one every second. Enabled and
        /// complete gives Change(0, Infinite), one tick now.
        /// </summary>
        void UpdateTimer()
        {
            int dueTime, period;

            // Suspend timer processing
            if(connectionProcessingState == ConnectionIniitialisationState.ConnectionManagerSuspended) {
                dueTime = Timeout.Infinite;
                period = Timeout.Infinite;
            } else {

                // Manager is enabled, place timer back on queue

                period = CompletedConnection ? Timeout.Infinite : backoffMilliseconds;
                dueTime = 0;
            }

            connectionProcessingTimer.Change(dueTime, period);
        }

        void InformAboutConnectionChange()
        {
            traceSource.TraceEvent(TraceEventType.Information, (int)TraceEvents.General, string.Format("Processing State changed to {0}", connectionProcessingState));
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Properties

        public bool Disposed { get; set; }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            OnDispose(true);
        }

        /// <summary>
        /// Only the fromUserCall path disposes the timer and sets Disposed.
        /// </summary>
        protected virtual void OnDispose(bool fromUserCall)
        {
            if(fromUserCall) {
                connectionProcessingTimer.Dispose();
                Disposed = true;
            }
        }

        #endregion

        public enum ConnectionIniitialisationState
        {
            ConnectionManagerSuspended,
            ConnectionManagerEnabled
        }
    }
}
