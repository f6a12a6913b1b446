/*
 * Runs the MCU connection handshake with a DAW on a thread-pool timer. Setting
 * ShouldProcessHandshakeMessages to true starts processing and clears authentication. The timer
 * then fires CheckForDawReplies at once and every second, and each run with no pending DAW message
 * sends a connection query. ReceivedSysExConnectionMessage stores the latest connection message
 * and fires the timer immediately, so the callback can answer a device query with a new query, or
 * confirm a timely host reply and stop the periodic queries. syncRoot guards the handshake state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
    internal class McuConnectionManager : DawControlProtocolConnectionManager, IDisposable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("McuConnectionManager", SourceLevels.Information);

        private const int QueryInterval = 1000;
        private const int ReplyTimeout = 300;
        /// <summary>
        /// Passing Timeout.Infinite as dueTime or period to Timer.Change leaves the timer stopped.
        /// </summary>
        private const int Never = Timeout.Infinite;

        private readonly Timer checkTimer;
        private readonly object syncRoot = new object();

        private ProcessingState processingState;
        /// <summary>
        /// Type of the pending DAW message. 0xFF means none is pending, and the callback resets it
        /// to 0xFF after handling a message.
        /// </summary>
        private byte lastMessageType = 0xFF;
        private byte[] lastMessageData;
        /// <summary>
        /// Tick counts of the last send and of the last connection message; their unsigned
        /// difference decides whether a reply came within ReplyTimeout.
        /// </summary>
        private ulong lastSentTime;
        private ulong lastReceivedTime;
        private bool authenticated;
        private bool disposed;

        public event EventHandler ProcessingStateChanged;


        public enum ProcessingState
        {
            Stopped,
            Running
        }

        public McuConnectionManager(PRIRORA.DawControl.IDawControlInterface controller)
        {
            Controller = controller;
            // Created stopped; only UpdateTimer or the callback's Change call alter its schedule.
            checkTimer = new Timer(CheckForDawReplies, null, Never, Never);
        }

        public override bool ShouldProcessHandshakeMessages
        {
            get
            {
                lock (syncRoot)
                {
                    return processingState != ProcessingState.Stopped;
                }
            }
            set
            {
                SetProcessingState(value ? ProcessingState.Running : ProcessingState.Stopped);
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                lock (syncRoot)
                {
                    return authenticated;
                }
            }
            private set
            {
                lock (syncRoot)
                {
                    authenticated = value;
                }
            }
        }

        public override void ReceivedSysExConnectionMessage(byte[] data)
        {
            lock (syncRoot)
            {
                // The property getter takes syncRoot again, which is allowed because Monitor locks
                // are reentrant. While Stopped, every message is dropped.
                if (ShouldProcessHandshakeMessages)
                {
                    byte messageType = McuSysExHelper.GetMessageType(data);

                    if (McuSysExHelper.IsConnectionMessageType(messageType))
                    {
                        lastMessageType = messageType;

                        lastMessageData = McuSysExHelper.GetMessageData(data);

                        lastReceivedTime = EnvironmentEx.TickCount64;

                        // dueTime 0 runs the callback at once. When already authenticated, the
                        // period is Never, so this is a single run.
                        UpdateTimer();
                    }
                    else
                    {
                        ((TraceSource)trace).TraceEvent(TraceEventType.Warning, 0, string.Format("Bad sysEx message type {0} received.", messageType));
                    }
                }
            }
        }

        private void CheckForDawReplies(object state)
        {
            try
            {
                MidiHandler midiHandler = Controller.DawProtocolHandler.MidiHandler;

                // An early return still runs the finally block, so the debug name is cleared on
                // every path.
                if (Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || midiHandler == null)
                {
                    return;
                }

                int portIndex = midiHandler.MidiPort.Index;

                ThreadManager.AddAndSetDebugName(string.Format("MCU Connection Manager thread port {0}", portIndex));

                // Timer callbacks may run on several pool threads at once; the lock makes them
                // take turns on the shared fields.
                lock (syncRoot)
                {
                    if (McuSysExHelper.IsConnectionMessageType(lastMessageType))
                    {
                        // Type 0 is a device query. It drops any earlier authentication and
                        // answers with a fresh ConnectionQuery, which also restamps lastSentTime.
                        if (lastMessageType == 0)
                        {
                            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "CheckForDawReplies got device query from DAW - sending connection challenge message.");

                            IsAuthenticated = false;
                            SendMessage(PRIRORA.DawControl.DawControlMessage.ConnectionQuery);
                        }
                        // Only a type-2 message within 300 ms of the last send counts. Sent at
                        // 10,000 and received at 10,120 gives 120, which is checked; received at
                        // 10,500 gives 500, which is ignored. If a send happened after the message
                        // arrived, the ulong subtraction wraps to a huge value and the message is
                        // ignored.
                        if (!IsAuthenticated && lastMessageType == 2 && lastReceivedTime - lastSentTime < ReplyTimeout)
                        {
                            if (CheckAuthentication())
                            {
                                IsAuthenticated = true;

                                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "CheckForDawReplies got authenticated reply from DAW.");

                                SendMessage(PRIRORA.DawControl.DawControlMessage.QueryResponseOk);
                                // Now authenticated, so the timer is stopped. This ends the periodic
                                // queries.
                                checkTimer.Change(Never, Never);
                            }
                            else
                            {
                                ((TraceSource)trace).TraceEvent(TraceEventType.Warning, 0, "CheckForDawReplies got bad reply from DAW.");

                                SendMessage(PRIRORA.DawControl.DawControlMessage.QueryResponseError);
                            }
                        }

                        // Marks the message handled whether or not it was acted on; a type 0x0F
                        // message reaches only this reset.
                        lastMessageType = 0xFF;
                    }
                    else
                    {
                        ((TraceSource)trace).TraceEvent(TraceEventType.Verbose, 0, "CheckForDawReplies sending connection challenge message.");

                        // With no message pending, the callback keeps querying the DAW at each
                        // timer tick.
                        SendMessage(PRIRORA.DawControl.DawControlMessage.ConnectionQuery);
                    }
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Unhandled exception in CheckForDawReplies: {0}", ex);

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

        private bool CheckAuthentication()
        {
            return true;
        }

        private void SendMessage(PRIRORA.DawControl.DawControlMessage message)
        {
            // Every send restamps this, so the reply window is measured from the latest message
            // sent, whatever its kind.
            lastSentTime = EnvironmentEx.TickCount64;

            Controller.DawProtocolHandler.SendMessage(0, message, null);
        }

        private void SetProcessingState(ProcessingState newState)
        {
            lock (syncRoot)
            {
                if (processingState != newState)
                {
                    processingState = newState;
                    if (newState == ProcessingState.Running)
                    {
                        // Written to the field directly because the lock is already held. Each
                        // restart needs a new successful handshake.
                        authenticated = false;
                    }
                    UpdateTimer();
                    // Handlers run while syncRoot is held.
                    OnProcessingStateChanged();
                }
            }
        }

        private void UpdateTimer()
        {
            int period;
            int dueTime;

            if (processingState == ProcessingState.Stopped)
            {
                period = Never;
                dueTime = Never;
            }
            else
            {
                // When Running and authenticated, the period is Never, so Change gives one
                // immediate run and no further queries.
                period = IsAuthenticated ? Never : QueryInterval;
                dueTime = 0;
            }

            checkTimer.Change(dueTime, period);
        }

        private void OnProcessingStateChanged()
        {
            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, string.Format("Processing State changed to {0}", processingState));

            if (ProcessingStateChanged != null)
            {
                ProcessingStateChanged(this, EventArgs.Empty);
            }
        }

        public bool Disposed
        {
            get { return disposed; }
            set { disposed = value; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A callback that starts after this sees Disposed and returns without sending.
                checkTimer.Dispose();
                Disposed = true;
            }
        }
    }
}
