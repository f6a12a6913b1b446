namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq; //LINQ extension methods for IEnumerable<T>
    using System.Threading;
    using Options;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes.Redundancy;

    //Container class that manages 1 or 2 networks, in a connection to an engine. One instance per engine.

    public class FormSite : ComponentSerializer, RegistrySite
    {
        /// <summary>
        /// Sentinel value for a disposed wrapper, kept negative so it cannot collide with a valid
        /// count or index.
        /// </summary>
        public const int wrapperDisposed = -1;

        //If redundant DSP networks are not supported, then just create 1 single element array, and always use that.
        //Otherwise create a two-element array and client can receive packets from either network.
        public static readonly NetworkRank[] firstName = !Options.SupportsRedundantNetworksForDsp
            ? new NetworkRank[] {NetworkRank.Primary}
            : new[] {NetworkRank.Primary, NetworkRank.Secondary};
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("Connection", true);
        private static readonly Random random = new Random((int)DateTime.Now.Ticks); //Used to generate session IDs
        private bool connected; //Set once the engine is connected over at least one network
        private bool sendingEnabled; //Messages are only sent while this is set, unless the caller forces it
        private int expectedReplyCode; //Command code that SaveAssembly is waiting for
        private PathList reply; //RxMessage sent by engine as a reply to a waiting request
        private readonly object replyLock = new object(); //To control access to RxMessage, to prevent overlapping requests
        private uint txSequence = 0u; //Tx sequence number, wraps after 4 billion messages
        private uint? lastRxSequence; //Did not use -1 to start with so have a separate test
        private int syncMessageId = 0; //ID of the last Connection Sync message sent
        private int expectedSyncId; //Ditto, the reply must carry at least this ID
        private readonly object sendLock = new object(); //To control access to SendMessage, so that sequence numbers are increasing
        private readonly object sequenceLock = new object(); //To control access to lastRxSequence
        private readonly ServerManager statistics;
        private PRIRORA.Severity.FunctionDesignerServerLayout trace;
        //Handlers for incoming messages. Key is code, value is the callback for that code.
        private readonly Dictionary<int, BookmarkCollection> messageHandlers = new Dictionary<int, BookmarkCollection>();
        private readonly AutoResetEvent replyReceived
            = new AutoResetEvent(false); //Used to signal incoming responses
        private EventHandler sessionEnabledHandler; //Event to indicate to client that a previously down network is now up
        private PartitionEditor meterControl;
        private readonly Dictionary<NetworkRank, BookmarkSite> connections
            = new Dictionary<NetworkRank, BookmarkSite>();
        private readonly AutoResetEvent connectedEvent
            = new AutoResetEvent(false);

        public FormSite(string displayName, RedundancyRank dspRedundancyRank = default(RedundancyRank))
        {
            statistics = new ServerManager(this);
            ProtocolVersionToSend = 0;
            SessionId = -1;
            DspSessionId = -1;
            DisplayName = displayName;
            DspRedundancyRank = dspRedundancyRank;

            //Register the handler for Connection Sync replies
            ReplaceDisk(4, HandleConnectionSync);

            MeterControl = new PartitionEditor(this);

            //For each network create a TCP connection
            foreach (var rank in firstName)
            {
                var connection = new BookmarkSite(this, DisplayName + " " + rank, rank);
                connections[rank] = connection;
                connection.handlerDisposed += OnConnectionChanged;
            }
        }

        internal PartitionEditor MeterControl
        {
            get => meterControl;
            private set => meterControl = value;
        }

        internal int SessionId { get; private set; }
        private int DspSessionId { get; set; }
        internal int ProtocolVersionToSend { get; set; }

        public string DisplayName { get; private set; }
        public RedundancyRank DspRedundancyRank { get; private set; }
        
        public ServerManager CloseWindow => statistics;
        public PRIRORA.Severity.FunctionDesignerServerLayout RebuildCondition
        {
            private get => trace;
            set
            {
                trace = value;
                foreach (var rank in firstName)
                {
                    connections[rank].ManagementTrace = value;
                }
            }
        }

        //Event to indicate to client that a previously down network is now up
        public event EventHandler sessionEnabled
        {
            // Lock-free add: retries until no other thread has changed the handler list between
            // the read and the swap.
            add
            {
                for (; ; )
                {
                    var k1 = sessionEnabledHandler;
                    var k2 = (EventHandler)Delegate.Combine(k1, value);
                    var k3 = Interlocked.CompareExchange(ref sessionEnabledHandler, k2, k1);
                    if (k3 == k1)
                    {
                        break;
                    }
                }
            }
            remove
            {
                for (; ; )
                {
                    var k1 = sessionEnabledHandler;
                    var k2 = (EventHandler)Delegate.Remove(k1, value);
                    var k3 = Interlocked.CompareExchange(ref sessionEnabledHandler, k2, k1);
                    if (k3 == k1)
                    {
                        break;
                    }
                }
            }
        }

        private void OnSessionEnabled()
        {
            // The handler is copied to a local first, so a concurrent remove between the null
            // check and the call cannot cause a null call.
            var valueChanged = sessionEnabledHandler;
            if (valueChanged != null)
            {
                valueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dictionary.Add throws if a code is registered twice, so each code has exactly one
        /// handler.
        /// </summary>
        internal void ReplaceDisk(int code, BookmarkCollection handler)
        {
            messageHandlers.Add(code, handler);
        }

        public string InsertEditor(NetworkRank rank)
        {
            return connections.TryGetValue(rank, out var connection) ?
                connection.ExitPlugin() : null;
        }

        //Returns true if connection to any of the two networks is working
        private bool IsAnyNetworkConnected()
        {
            return connections.Values.Any(IsConnected);
        }

        public bool NavigateStream(NetworkRank rank)
        {
            return connections.TryGetValue(rank, out var connection) && connection.NavigateDialog;
        }

        public bool UnregisterAspect(NetworkRank rank)
        {
            return connections.TryGetValue(rank, out var connection) && connection.CopyEmulator;
        }

        //Callback method for when BookmarkSite is connected, sent, or received data
        private void OnConnectionChanged(object sender, EventArgs e)
        {
            // Any one working network counts as connected; the session is dropped only when every
            // network is down.
            if (IsAnyNetworkConnected())
            {
                //Client can stop waiting for a separate thread to Start it
                connectedEvent.Set();
            }
            else if (connected)
            {
                RebuildCondition.GenerateDockingPane(TraceEventType.Information, 1, "Disconnecting from " +
                    DisplayName + " engine as there are no active network connections.");
                // Both session IDs go back to -1 so that the next heartbeat is accepted as a new
                // DSP session.
                ConnectBitmap();
                DspSessionId = -1;
                SessionId = -1;
                connected = false;
            }
            MeterControl.UncheckMethod();
            //Ask client to do whatever it wants to change
            OnSessionEnabled();
        }

        public void ExitComponent(Dictionary<NetworkRank, string> addresses, int port)
        {
            // A new random local session ID for each connect attempt, always zero or above, so it
            // never equals the -1 meaning "none".
            SessionId = random.Next(0, int.MaxValue);

            RebuildCondition.GenerateDockingPane(TraceEventType.Information, 0,
                "Connect for {0} engine generated local session ID 0x{1:X}.", DisplayName, SessionId);

            //Need to reset this here, as it has to be reset before the TCPClient starts connecting, but we can't wait for connection to start receiving requests
            //because then we'd risk racing with the SendMessageWaitReply method that might call Start() but not wait until receive requests is reset before
            //waiting for a message
            connectedEvent.Reset();

            // Ranks with no address or an empty address are left alone, so a single-network setup
            // can run with a redundant array.
            foreach (var entry in connections)
            {
                var rank = entry.Key;
                var connection = entry.Value;
                if (addresses.TryGetValue(rank, out var address) && !string.IsNullOrEmpty(address))
                {
                    //Non blocking call to make sure this is connected
                    connection.UpdateDisk(address, port);
                }
            }

            //Wait for connection to work, note this is just because Connect() doesn't return until it's finished trying the first time
            connectedEvent.WaitOne(2500);

            //Record the fact that we're connected fully connected
            var isConnected = IsAnyNetworkConnected();
            if (isConnected)
            {
                // Sequence state is reset only on a fresh connect, so the first reply from the
                // engine is accepted whatever its number.
                txSequence = 0;
                lock (sequenceLock)
                {
                    lastRxSequence = null;
                }
            }

            connected = isConnected;

            if (connected)
            {
                return;
            }
            //If we're not completely connected then (re)start the networks (non redunadant configs fall through this)
            foreach (var connection in connections.Values)
            {
                //Non-blocking call to async .NET TCPClient.Connect()
                connection.AttachContext();
            }
        }

        public void ConnectBitmap()
        {
            sendingEnabled = false;
            foreach (var connection in connections.Values)
            {
                connection.AttachContext();
            }
        }

        public void OpenQueue()
        {
            sendingEnabled = true;
        }

        public bool FreeNode => connected;

        //Entry point when sending messages to the OCP
        //Everything works on the basis that the engine will reply to any message, and should do so quickly if it notices
        //there is no client connected to a network (e.g. if secondary cable if not plugged in, host will route messages
        //to that private IP address, the engine will receive them, but can't reply)

        //If a message fails to reach the engine, there is nothing we can do about it. Particularly if it was a non-primary engine message it
        //should be backed up by a periodic message from the primary engine (e.g. mute tally, meters). If there is an issue and the engine does not
        //update, then it may restart - see the code where we start the OCP
        private bool SendMessage(ImageHelper message, bool force = false)
        {
            var sent = false;

            // Sending is skipped when not connected, and then the message is not counted as sent.
            if (connected)
            {
                //Only send while sending is enabled, unless the caller forces it
                if (sendingEnabled || force)
                {
                    uint sequence;
                    lock (sendLock)
                    {
                        // Taking the number and sending under sendLock keeps the numbers on the
                        // wire in increasing order, even with several senders.
                        sequence = txSequence++;
                        //Send the message over every network
                        foreach (var connection in connections.Values)
                        {
                            connection.BatchBuildIcon(message, sequence);
                            sent = true; //Flag that we sent the packet
                        }
                    }
                }
            }

            if (sent)
            {
                //Sent (at least) one message so add to the statistics
                statistics.NumMessagesSent += 1;
            }

            return sent;
        }


        public void RemoveResource(ImageHelper message, bool force = false)
        {
            SendMessage(message, force);
        }

        internal PathList SaveAssembly(ImageHelper message, bool force = false)
        {
            lock (replyLock)
            {
                // The lock on replyLock allows only one waiting request at a time, so
                // expectedReplyCode and reply belong to that caller.
                var commandNum = message.CommandNum; //To verify if engine replies were without any delay
                replyReceived.Reset();
                expectedReplyCode = commandNum;
                var sent = SendMessage(message, force);

                if (sent)
                {
                    //Only wait if SendMessage actually sent the message
                    if (replyReceived.WaitOne(12000))
                    {
                        if (reply.CommandNum == commandNum)
                        {
                            return reply;
                        }

                        //See if engine replied really late
                        traceSource.TraceEvent(TraceEventType.Error, 0, DisplayName +
                            "SendMessageWaitReply unexpected message code, expected: " + commandNum +
                            ", received: " + reply.CommandNum);
                        // A reply with the wrong code is released here because no caller will
                        // receive it; only a matching reply passes ownership to the caller.
                        PathList.DeployAspect(reply);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, DisplayName + "SendMessageWaitReply timed out waiting for message code: " + commandNum);
                    }
                }
                expectedReplyCode = 0;
            }
            // Null means not sent, timed out or mismatched; callers must treat all three as
            // failure.
            return null;
        }

        //Incoming messages are processed by ProcessingTask() on client side, separate thread. Usually the packet just gets passed to a callback
        //set up for that message (can see these in the "HandlePriroraCoreMessages" class)
        internal void CheckIcon(PathList rxMessage, uint? sequence, NetworkRank rank)
        {
            var code = rxMessage.CommandNum;

            // Heartbeats skip the sequence check and the statistics, because they carry the
            // session ID that may reset lastRxSequence.
            if (code == 2)
            {
                //DSP engine is sending heartbeat, get session ID
                HandleSessionId(rxMessage, rank);
                PathList.DeployAspect(rxMessage);
                return;
            }

            var accepted = true;
            lock (sequenceLock)
            {
                if (sequence.HasValue)
                {
                    // The difference is taken in uint and cast to int, so the comparison survives
                    // wraparound: with last = 4294967295 and sequence = 0 the difference is 1,
                    // which counts as the next message and not as old.
                    if (lastRxSequence.HasValue && (int)(sequence.Value - lastRxSequence.Value) <= 0)
                    {
                        //Last message received was over network, and this is duplicate or out of date
                        accepted = false;

                        // With redundant networks every message arrives twice, so the duplicates
                        // are expected and are only logged when there is a single network.
                        if (!Options.SupportsRedundantNetworksForDsp)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, DisplayName +
                                " HandleRxMessage ignoring out of sequence message (code {0}, sequence {1}, last sequence {2}).",
                                rxMessage.CommandNum,
                                sequence, lastRxSequence);
                        }
                    }
                    else if (lastRxSequence.HasValue && (int)(sequence.Value - lastRxSequence.Value) > 1)
                    {
                        //Packets have been dropped, sequence numbers aren't contiguous
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            DisplayName + " HandleRxMessage missed message(s). Received sequence {0} (code {1}), previous sequence {2}.",
                            sequence, rxMessage.CommandNum, lastRxSequence);
                    }
                    //No else, initial value is null so whole if fails, so first message is fine

                    if (accepted)
                    {
                        // Only accepted messages move the marker, so a stale copy can never move
                        // it backwards.
                        lastRxSequence = sequence.Value;
                    }
                }
            }

            if (accepted)
            {
                // The reply path keeps the message alive for SaveAssembly to read and release;
                // every other path below releases it here.
                if (code == expectedReplyCode)
                {
                    //This is the reply a waiting request asked for
                    expectedReplyCode = 0;
                    //No need to release the message here, it's done in the SendMessageWaitReply() method that called SendMessage()
                    reply = rxMessage;
                    //Tell that method, which is waiting, that we've received a valid reply
                    replyReceived.Set();
                }
                else
                {
                    // A failing handler is logged and never stops the receive loop, and finally
                    // releases the message either way.
                    try
                    {
                        //Pass the message to the callback registered for its code,
                        //or we don't know about it and we'll just log it
                        if (messageHandlers.ContainsKey(code))
                        {
                            var handler = messageHandlers[code];
                            handler?.Invoke(rxMessage);
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, DisplayName + " HandleRxMessage unexpected message code: " + code);
                        }
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            DisplayName + " HandleRxMessage: Exception whilst handling received message {0}: {1}", code,
                            ex);
                    }
                    finally
                    {
                        PathList.DeployAspect(rxMessage);
                    }
                }
            }
            else
            {
                //Rx message was ignored
                PathList.DeployAspect(rxMessage);
            }

            statistics.NumMessagesReceived += 1;

            if (accepted)
            {
                statistics.LatestRxMessageCodeProcessed = code;
            }
            else
            {
                statistics.NumRxMessagesIgnored += 1;
            }
        }

        private void HandleSessionId(PathList rxMessage, NetworkRank rank)
        {
            var sessionId = rxMessage.IncreaseWindow();
            RebuildCondition.GenerateDockingPane(TraceEventType.Information, 1,
                "Received DSP session ID 0x{0:X} from {1} engine {2}.", sessionId, DisplayName,
                rank);
            CheckSessionId(sessionId);
        }

        private void CheckSessionId(int sessionId)
        {
            bool valid;
            if (sessionId < 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Received invalid negative session ID from {0}. Disconnecting.", DisplayName);
                valid = false;
            }
            else if (DspSessionId == -1)
            {
                DspSessionId = sessionId;
                lock (sequenceLock)
                {
                    lastRxSequence = null;
                }
                valid = true;
            }
            else if (DspSessionId != sessionId)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Received mismatched session ID from {0} (perhaps connected to 2 different OCPs?). Disconnecting.", DisplayName);
                valid = false;
            }
            else
            {
                valid = true;
            }

            if (!valid)
                ConnectBitmap();
        }

        public void DeployWindow()
        {
            // With nothing to sync against, connections are released at once so callers do not
            // wait.
            if (!connected)
            {
                NotifyConnectionsSynced();
                return;
            }

            var localNum = Interlocked.Increment(ref syncMessageId);
            expectedSyncId = localNum;
            var message = ImageHelper.PrintStub(4, 128);
            message.ExitActivator(expectedSyncId);

            // Forced, because the sync must go out even while normal sending is still disabled.
            RemoveResource(message, true);

            RebuildCondition.GenerateDockingPane(TraceEventType.Information, 1,
                "Sent DSP engine {0} Connection Sync message with ID 0x{1:X}.", DisplayName, localNum);
        }

        private void HandleConnectionSync(PathList rxMessage)
        {
            var remoteNum = rxMessage.IncreaseWindow();

            //Accept the expected or a later sync ID (in case some msgs repeat/overlap)
            if (remoteNum < expectedSyncId)
                return;

            RebuildCondition.GenerateDockingPane(TraceEventType.Information, 1,
                "Received required Connection Sync message (ID 0x{0:X}) from DSP engine {1}.", remoteNum, DisplayName);
            NotifyConnectionsSynced();
        }

        private void NotifyConnectionsSynced()
        {
            foreach (var connection in connections.Values)
            {
                connection.EditDrive();
            }
        }

        private static bool IsConnected(BookmarkSite connection) => connection.NavigateDialog;

        internal delegate void BookmarkCollection(PathList rxMessage);

        //Class to track statistics of sending and receiving messages.
        public class ServerManager
        {
            private readonly FormSite owner;
            private int messagesSent;
            private int messagesReceived;
            private int rxMessagesIgnored;
            private int? latestRxMessageCode;

            public ServerManager(FormSite owner) => this.owner = owner;

            public int NumMessagesSent
            {
                get => messagesSent;
                set => messagesSent = value;
            }

            public int NumMessagesReceived
            {
                get => messagesReceived;
                set => messagesReceived = value;
            }

            public int NumRxMessagesIgnored
            {
                get => rxMessagesIgnored;
                set => rxMessagesIgnored = value;
            }

            public int? LatestRxMessageCodeProcessed
            {
                get => latestRxMessageCode;
                set => latestRxMessageCode = value;
            }

            public void DisconnectAspect()
            {
                var numMessagesSent = NumMessagesSent;
                var numMessagesReceived = NumMessagesReceived;
                var numRxMessagesIgnored = NumRxMessagesIgnored;
                // Owner fields are read without their locks, so this is a snapshot for display
                // only.
                var txSequence = owner.txSequence;
                var lastRxSequence = owner.lastRxSequence;
                var latestRxMessageCodeProcessed = LatestRxMessageCodeProcessed;

                Console.WriteLine(
                    "{0, 12} {1,12} {2,12} {3,12} {4,15} {5,19} {6,18}",
                    "Sent", "Received", "Ignored", "%RxIgnored", "TxSequence", "LatestRxSequence",
                    "LatestRxMsgCode");
                Console.WriteLine(
                    "{0, 12} {1,12} {2,12} {3,12} {4,15} {5,19} {6,18}",
                    numMessagesSent, numMessagesReceived, numRxMessagesIgnored,
                    string.Format("{0:P3}", (double)numRxMessagesIgnored / numMessagesReceived), txSequence,
                    lastRxSequence.HasValue ? lastRxSequence.Value.ToString(CultureInfo.CurrentCulture) : "null",
                    latestRxMessageCodeProcessed);
            }

            /// <summary>
            /// Counters only are cleared; the sequence numbers belong to the connection and stay as
            /// they are.
            /// </summary>
            public void QuoteReference()
            {
                NumMessagesSent = 0;
                NumMessagesReceived = 0;
                NumRxMessagesIgnored = 0;
                LatestRxMessageCodeProcessed = null;
            }
        }
    }
}
