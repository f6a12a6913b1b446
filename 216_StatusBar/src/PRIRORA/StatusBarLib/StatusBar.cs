/*
 * Collects status, warning, error and debug messages from anywhere in the process through the
 * static SendMessage calls, traces each one at a matching level, and passes it to the assigner
 * function that Initialise creates. Until that function receives a true boolean input, every
 * message is also kept in a bounded queue. That true input replays the queue to the function and
 * turns queueing off. A lock on syncObjectToken serialises queue writes, replays and listings.
 * Initialise also registers StatusBar console commands that post, replay and list messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.StatusBarLib {
    public class StatusBar : Singleton<StatusBar> {
        /// <summary>
        /// Queue cap: at most 100 messages are held, with the oldest dropped first.
        /// </summary>
        private const int MessageQueueMaxLength = 100;

        private readonly Queue<MsgEventArgs> messageQueue = new Queue<MsgEventArgs>(MessageQueueMaxLength);	   // The message queue
        private readonly Object syncObjectToken = new Object();
        /// <summary>
        /// True until SendQueuedMessages first runs; after that, new messages go only straight to
        /// the function and the queue stops growing.
        /// </summary>
        private bool queueMessages = true;
        /// <summary>
        /// Null until Initialise runs; SendToFunction skips sending while null, but messages are
        /// still queued for a later replay.
        /// </summary>
        private StatusBarAssignerFunction aggregateFunction;

        public StatusBar() {
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("StatusBar", SourceLevels.Information);

        /// <summary>
        /// Regularity and regular are passed straight to the assigner function together with subnet
        /// 0.
        /// </summary>
        public void Initialise(string name, AssignerRegularity regularity, int regular) {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Creating StatusBarAssignerFunction with name \"" + name + "\"");
            aggregateFunction = new StatusBarAssignerFunction(this, name, regularity, regular, 0);
            SetupCommands();
        }

        public static void SendMessage(MsgEventArgs msg) {
            Instance.ProcessMessage(msg);
        }

        public static void SendErrorMessage(ErrorMsgEventArgs emsg) {
            Instance.ProcessMessage(emsg);
        }

        private void SendToFunction(MsgEventArgs msg) {
            if (aggregateFunction != null) {
                aggregateFunction.AllSendMessage(msg);
                Trace.TraceEvent(TraceEventType.Verbose, 0, "StatusBar sending message {0}", msg.Message);
            }
        }

        private void ProcessMessage(MsgEventArgs msg) {
            // Acknowledge messages are exempt from the non-blank check; every other kind must
            // carry visible text.
            if (!(msg is AcknowledgeMsgEventArgs)) {
                PriroraAssert.Assert(!string.IsNullOrEmpty(msg.Message) && !String.IsNullOrWhiteSpace(msg.Message), "Blank message supplied to StatusBar");
            }
            // Debug kinds are traced only in development mode, but they are still queued and sent
            // like any other message.
            if ((!(msg is DebugMsgEventArgs) && !(msg is DebugErrorMsgEventArgs)) || ProcessUtil.IsInDevelopmentMode) {
                TraceEventType tt;
                // The type tests run in this order, so the first match decides the trace level;
                // any other kind traces as Information.
                if (msg is ErrorMsgEventArgs) {
                    tt = TraceEventType.Error;
                } else if (msg is WarningMsgEventArgs) {
                    tt = TraceEventType.Warning;
                } else if (msg is DebugMsgEventArgs)  {
                    tt = TraceEventType.Verbose;
                } else {
                    tt = TraceEventType.Information;
                }

                Trace.TraceEvent(tt, 0, "StatusBar got message {0}", msg.Message);
            }

            if (queueMessages) {
                lock (syncObjectToken) {
                    messageQueue.Enqueue(msg);
                    // Example: with 100 messages held, the 101st Enqueue makes Count 101, so one
                    // pass dequeues the oldest and Count is back to 100.
                    while (messageQueue.Count > MessageQueueMaxLength) {
                        MsgEventArgs discarded = messageQueue.Dequeue();
                        Trace.TraceEvent(TraceEventType.Information, 0, "{0} exceeded, discarding message: {1}", "MessageQueueMaxLength", discarded.Message);
                    }
                }
            }

            // Sending happens after queueing and outside the lock.
            SendToFunction(msg);
        }

        private void SendQueuedMessages() {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "StatusBar sending all queued messages");

            // Holding the lock while iterating stops ProcessMessage from enqueueing mid-loop,
            // which would make the Queue enumerator throw.
            lock (syncObjectToken) {
                foreach (MsgEventArgs m in messageQueue) {
                    SendToFunction(m);
                }
                // The queue contents are kept, so Resend replays the same stored messages again.
                queueMessages = false;
            }
        }

        private void SetupCommands() {
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel("StatusBar", "Status Bar commands");
            // The optional time value is parsed as a StatusMessageDuration enum name.
            level.AddCmd(new Cmd("Error", "<message> [time] Send an error message to the Status Bar", ErrorCommand, new MandatoryArgument("mess", "An error message"), new OptionalArgument("time", "Time to display message for: Persistent, Short, Standard, Long")));
            level.AddCmd(new Cmd("Spam", "Generate some spam status messages", SpamCommand));
            level.AddCmd(new Cmd("Resend", "Resends all the messages in the message queue",  ResendCommand));
            level.AddCmd(new Cmd("ShowQueue", "Display the queued messages", ShowQueueCommand));
        }

        private void ResendCommand() {
            Console.WriteLine("Resending message queue:");
            SendQueuedMessages();
        }

        private void ShowQueueCommand() {
            Console.WriteLine("Displaying message queue:");

            lock (syncObjectToken) {
                foreach (MsgEventArgs m in messageQueue) {
                    Console.WriteLine("Message at " + m.Timestamp.ToLongTimeString() + " is '" + m.Message + "'");
                }
            }
        }

        private void SpamCommand() {
            // Sends exactly MessageQueueMaxLength messages, enough to fill an empty queue to its
            // cap.
            for (int i = 0; i < MessageQueueMaxLength; ++i) {
                SendMessage(new StatusMsgEventArgs(string.Format("Spam message number {0}", i), NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
            }
        }

        private void ErrorCommand(UserArgumentValues uav) {
            string mess;
            uav.GetValueForArgument("mess", out mess);
            // Without a time argument, the ErrorMsgEventArgs single-argument constructor decides
            // the duration.
            if (uav.ArgumentIsPresent("time")) {
                NetworkTypes.MsgAssignerArgs.StatusMessageDuration duration;
                uav.GetEnumValueForArgument("time", out duration);
                SendMessage(new ErrorMsgEventArgs(mess, duration));
            } else {
                SendMessage(new ErrorMsgEventArgs(mess));
            }
        }

        private class StatusBarAssignerFunction : AssignerFunction {
            private readonly StatusBar parent;

            public StatusBarAssignerFunction(StatusBar parent, string nameToken, AssignerRegularity group, int function, int subNet)
                : base(nameToken, group, function, subNet, DisplayAs.DisplayAsStatusBar) {
                this.parent = parent;
            }

            /// <summary>
            /// A true boolean input is the signal to replay queued messages; false and non-boolean
            /// inputs are ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e) {
                var b = e as BoolValueEventArgs;
                if (b != null && b.BoolValue) {
                    parent.SendQueuedMessages();
                }
            }
        }
    }
}
