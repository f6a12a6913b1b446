/*
 * Manages one engine link that runs over one or two network connections. Connect opens each
 * network that has an address, waits briefly for one to come up and resets the message sequence
 * counters; when every network is lost, the session is torn down. Each outgoing message takes one
 * shared sequence number and goes to every network. Each incoming packet is passed to
 * HandleReceivedAudioEngPacket. It drops repeated or older sequence numbers, then either completes
 * a pending SendMessageWaitReply or calls the handler registered for its message code. Session ID
 * messages must match the first ID accepted, and a connection sync round trip keyed by an
 * increasing ID tells the networks when the engine has caught up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using AudioEngine;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// A connection to an engine over one or more networks.
    /// </summary>
    public class Connection : ISendsToConnections, IRxMessageSource
    {
        /// <summary>
        /// The network ranks used; the secondary network is used only where redundant networks are supported
        /// for the DSP.
        /// </summary>
        public static readonly NetworkRank[] SupportedNetworkRanks = Options.Options.SupportsRedundantNetworksForDsp
            ? new[] { NetworkRank.Primary, NetworkRank.Secondary }
            : new[] { NetworkRank.Primary };

        /// <summary>
        /// Shared by all instances and used for error and warning events, while lifecycle
        /// information goes to the per-instance ManagementTrace.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("Connection");
        /// <summary>
        /// One generator, shared by all instances and seeded from the clock, supplies the new local
        /// SessionId for each Connect.
        /// </summary>
        private static readonly Random Rng = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Message codes with special handling on receive: 2 carries the engine's session ID and
        /// skips sequencing and counters, 4 is the connection sync round trip, and 5 is accepted
        /// without a sequence check.
        /// </summary>
        private const int DspSessionIdMessageCode = 2;
        private const int ConnectionSyncMessageCode = 4;
        private const int UnsequencedMessageCode = 5;
        /// <summary>
        /// How long SendMessageWaitReply blocks for a reply, in milliseconds.
        /// </summary>
        private const int ReplyTimeoutMs = 12000;
        
        #region Connection lifecycle management
        /// <summary>
        /// Value of a session ID that has not been assigned.
        /// </summary>
        public const int NoSessionId = -1;

        /// <summary>
        /// Set by Publish and cleared by Disconnect; while it is false, SendToAllNetworks drops
        /// messages unless overridePublished is passed.
        /// </summary>
        private bool _published;

        /// <summary>
        /// Auto-reset: a reply signals it once and the first WaitOne that sees it resets it, so a
        /// signal nobody waited for stays set until SendMessageWaitReply consumes it.
        /// </summary>
        private readonly EventWaitHandle _receivedReplySignal = new AutoResetEvent(false);
        /// <summary>
        /// Set by OnNetworkConnectionChanged whenever any network is up; Connect resets it and then
        /// waits on it.
        /// </summary>
        private readonly AutoResetEvent _networkConnectionWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Held for a whole request, so only one reply code is expected at a time.
        /// </summary>
        private readonly object _waitReplyLock = new object(); //Lock to prevent SendMessage/WaitForReply clashes

        /// <summary>
        /// Also guards _txSequence, so a number is taken and sent on every network as one step.
        /// </summary>
        private readonly object _txMessageCounterLock = new object(); //For accurate message counting
        /// <summary>
        /// Guards _rxSequence, which the receive path, Connect and the session ID handler all
        /// change.
        /// </summary>
        private readonly object _rxMessageCounterLock = new object();

        /// <summary>
        /// One entry per rank in SupportedNetworkRanks, filled in the constructor and not changed
        /// afterwards.
        /// </summary>
        private readonly Dictionary<NetworkRank, NetworkConnection> _networkConnections =
            new Dictionary<NetworkRank, NetworkConnection>();

        /// <summary>
        /// Reply handed from the receive path to SendMessageWaitReply; it is valid only after
        /// _receivedReplySignal has been set.
        /// </summary>
        private ConnectionConverter _lastMessageReceived;
        /// <summary>
        /// Code of the reply SendMessageWaitReply is waiting for, or 0 when no reply is pending; a
        /// received message with this code goes to the waiter instead of to its handler.
        /// </summary>
        private int _lastMessagePublished;

        /// <summary>
        /// Next outgoing sequence number; each Connect that gets a network up resets it to 0.
        /// </summary>
        private uint _txSequence;
        /// <summary>
        /// Last accepted incoming sequence number; null means there is no baseline yet, so the next
        /// sequenced message is accepted whatever its number.
        /// </summary>
        private uint? _rxSequence;

        /// <summary>
        /// Incremented atomically for each sync request; _requiredConnectionSyncId holds the latest
        /// ID the engine must echo.
        /// </summary>
        private int _connectionSyncCounter;
        private int _requiredConnectionSyncId;

        private SeverityTraceSource _managementTrace;

        /// <summary>
        /// Handler for one received message code; the converter is handed to HideTreeNode once the
        /// handler returns, so handlers should not keep it.
        /// </summary>
        internal delegate void ActivatorManager(ConnectionConverter rxMessage);
        /// <summary>
        /// Maps each message code to its handler; the receive path reads it without a lock.
        /// </summary>
        private readonly Dictionary<int, ActivatorManager> _mesageDelegates = new Dictionary<int, ActivatorManager>();

        internal MeterControl MeterControl { get; private set; }
        internal int SessionId { get; private set; }
        /// <summary>
        /// Raised after every network connect or disconnect change, whether or not the overall
        /// connected state moved.
        /// </summary>
        public event EventHandler NetworkConnectionUpChanged;

        private void RaiseNetworkConnectionUpChanged()
        {
            // Copied to a local so an unsubscribe on another thread between the null check and the
            // call cannot leave it null.
            var handler = NetworkConnectionUpChanged;
            if (handler != null) 
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Engine session ID; stays NoSessionId until the first session ID message is accepted, and
        /// returns to it only when every network has dropped.
        /// </summary>
        private int _dspSessionId = NoSessionId;

        int DspSessionId { get { return _dspSessionId; } set { _dspSessionId = value; } }

        internal int ProtocolVersionToSend { get; set; }

        /// <summary>
        /// Both session IDs start unassigned and the sync handler is registered first; then one
        /// NetworkConnection per supported rank is created and subscribed, so its state changes
        /// reach OnNetworkConnectionChanged.
        /// </summary>
        public Connection(string displayName, RedundancyRank redundancyRank = RedundancyRank.Main)
        {
            DiagCounters = new DiagnosticCounters(this);
            ProtocolVersionToSend = 0;
            SessionId = NoSessionId;
            DspSessionId = NoSessionId;

            DisplayName = displayName;
            DspRedundancyRank = redundancyRank;

            AddActivator(ConnectionSyncMessageCode, OnConnectionSyncReceived);
            MeterControl = new MeterControl(this);

            foreach (NetworkRank networkRank in SupportedNetworkRanks)
            {
                var n = new NetworkConnection(this, DisplayName + " " + networkRank, networkRank);
                _networkConnections[networkRank] = n;
                n.ConnectedChanged += OnNetworkConnectionChanged;
            }
        }

        /// <summary>
        /// Uses Dictionary.Add, so registering a second handler for the same code throws
        /// ArgumentException; the constructor already takes code 4.
        /// </summary>
        internal void AddActivator(int msgId, ActivatorManager callback)
        {
            _mesageDelegates.Add(msgId, callback);
        }

        private bool AnyNetworkConnections()
        {
            return _networkConnections.Values.Any(nw => nw.Connected);
        }

        /// <summary>
        /// Returns null for a rank that has no network connection, for example Secondary when
        /// redundant networks are not supported.
        /// </summary>
        public string MyIpAddress(NetworkRank networkRank)
        {
            NetworkConnection networkConnection;
            return (_networkConnections.TryGetValue(networkRank, out networkConnection)) ? networkConnection.MyIpAddress() : null;
        }
        #endregion

        #region Connected Properties
        public bool Published { get { return _published; } }
        #endregion

        #region Connected public read-only properties
        /// <summary>
        /// False for a rank that has no network connection.
        /// </summary>
        public bool NetworkConnectionUp(NetworkRank networkRank)
        {
            NetworkConnection networkConnection;
            return (_networkConnections.TryGetValue(networkRank, out networkConnection)) ? networkConnection.Connected : false;
        }

        /// <summary>
        /// Uses the same lookup as NetworkConnectionUp and is false for a rank without a network
        /// connection.
        /// </summary>
        public bool NetworkConnectionPendingSync(NetworkRank networkRank)
        {
            NetworkConnection networkConnection;
            return (_networkConnections.TryGetValue(networkRank, out networkConnection))
                ? networkConnection.PendingSync : false;
        }

        public string DisplayName { get; private set; }

        public RedundancyRank DspRedundancyRank { get; private set; }

        /// <summary>
        /// The sent count is updated under the transmit lock; the received, ignored and latest-code
        /// values are updated on the receive path.
        /// </summary>
        public class DiagnosticCounters
        {
            private readonly Connection _connection;

            public DiagnosticCounters(Connection connection)
            {
                _connection = connection;
            }

            public int NumMessagesSent { get; set; }
            public int NumMessagesReceived { get; set; }
            public int NumRxMessagesIgnored { get; set; }
            public int? LatestRxMessageCodeProcessed { get; set; }

            /// <summary>
            /// Prints a header row and one value row, reading the sequence numbers straight from
            /// the owning connection. The ignored share is ignored divided by received in percent
            /// format with three decimals, so 5 ignored of 200 received gives 0.025, shown as 2.500
            /// with a percent sign.
            /// </summary>
            public void PrintCounterStatus()
            {
                int sent = NumMessagesSent;
                int received = NumMessagesReceived;
                int ignored = NumRxMessagesIgnored;
                uint txSequence = _connection._txSequence;
                uint? rxSequence = _connection._rxSequence;
                int? latestRxMessageCodeProcessed = LatestRxMessageCodeProcessed;

                Console.WriteLine("{0, 12} {1,12} {2,12} {3,12} {4,15} {5,19} {6,18}", "Sent", "Received", "Ignored", "%RxIgnored", "TxSequence", "LatestRxSequence", "LatestRxMsgCode");
                Console.WriteLine("{0, 12} {1,12} {2,12} {3,12} {4,15} {5,19} {6,18}", sent, received, ignored, string.Format("{0:P3}", (double)ignored / (double)received), txSequence, rxSequence.HasValue ? rxSequence.Value.ToString(CultureInfo.CurrentCulture) : "null", latestRxMessageCodeProcessed);
            }

            /// <summary>
            /// Clears only the counters and leaves the connection's sequence numbers unchanged.
            /// </summary>
            public void ResetCounters()
            {
                NumMessagesSent = 0;
                NumMessagesReceived = 0;
                NumRxMessagesIgnored = 0;
                LatestRxMessageCodeProcessed = null;
            }
        }

        public DiagnosticCounters DiagCounters { get; private set; }

        /// <summary>
        /// Write-only from outside; setting it also passes the trace to every network connection.
        /// </summary>
        public SeverityTraceSource ManagementTrace
        {
            private get { return _managementTrace; }

            set
            {
                _managementTrace = value;
                foreach (NetworkRank networkRank in SupportedNetworkRanks)
                {
                    _networkConnections[networkRank].ManagementTrace = value;
                }
            }
        }

        #endregion

        #region Connected methods and public commands
        /// <summary>
        /// The overall connected state: set only by Connect and cleared when every network drops,
        /// so single networks can go up and down without changing it.
        /// </summary>
        private bool _networkConnectionsAreConnected;

        //This is the event handler for all Networkconnections of this connection
        private void OnNetworkConnectionChanged(object sender, EventArgs e) {
            
            // were there any other network connections that are connected?
            if (AnyNetworkConnections())
            {
                // A network came up while the link was already live and published, such as the
                // second network or one coming back, so MeterControl resends its messages; during
                // Connect this flag is still false, so nothing is resent then.
                if (_networkConnectionsAreConnected && _published)
                {
                    MeterControl.ResendMessages();
                }
                // Releases the wait in Connect; if no Connect is waiting, the signal stays set
                // until the next Connect resets it.
                _networkConnectionWaitHandle.Set();
            }
            else if (_networkConnectionsAreConnected) 
            {
                ManagementTrace.TraceEvent(TraceEventType.Information, 0, "Disconnecting from " + DisplayName + " engine as there are no active network connections.");
                // With the last network gone, every network is closed and both session IDs are
                // forgotten, so the next engine session ID is accepted as new. The link is then
                // marked down, so later changes skip this branch until Connect runs again.
                Disconnect();
                DspSessionId = NoSessionId;
                SessionId = NoSessionId;
                _networkConnectionsAreConnected = false;
            }

            RaiseNetworkConnectionUpChanged();
        }

        /// <summary>
        /// Opens the network connections to the given addresses and waits briefly for one of them to connect.
        /// </summary>
        public void Connect(Dictionary<NetworkRank, string> ipAddrStrings, int reconnectAttemptCount)
        {
            // Each attempt gets a new local session ID from 0 to int.MaxValue - 1, and logging it
            // is skipped for attempts that ExpBackoffThrottler throttles.
            SessionId = Rng.Next(0, int.MaxValue);
            bool loggingLocalSessionId = !ExpBackoffThrottler.ShouldThrottle(reconnectAttemptCount);
            if (loggingLocalSessionId) {
                ManagementTrace.TraceEvent(TraceEventType.Information, 0, "Connect for {0} engine generated local session ID 0x{1:X}.", DisplayName, SessionId);
            }
            // Clears a signal left from an earlier change, so the wait below reacts only to
            // changes after this point.
            _networkConnectionWaitHandle.Reset();

            foreach (KeyValuePair<NetworkRank, NetworkConnection> kvp in _networkConnections)
            {
                NetworkRank networkRank = kvp.Key;
                NetworkConnection networkConnection = kvp.Value;

                string ipAddrString;
                // A rank with no address, or an empty one, is left closed.
                if (ipAddrStrings.TryGetValue(networkRank, out ipAddrString) && !String.IsNullOrEmpty(ipAddrString))
                {
                    networkConnection.OpenConnection(ipAddrString, reconnectAttemptCount);
                }
            }

            _networkConnectionWaitHandle.WaitOne(2500); // Wait for a Connected event from a network connection.
            // The wait can time out, so the real network state is checked rather than the wait
            // result.
            bool connected = AnyNetworkConnections();
            if (connected)
            {
                // Reset before logging in as we may disconnect and re-connect this connection
                // e.g. when connecting to a new master engine
                _txSequence = 0;
                lock (_rxMessageCounterLock)
                {
                    _rxSequence = null;
                }
            }
            // Set only after the sequences are reset; until then OnNetworkConnectionChanged treats
            // changes during the wait as part of connecting.
            _networkConnectionsAreConnected = connected;

            // If no network came up in time, every network is closed, including the ones opened
            // above.
            if (!_networkConnectionsAreConnected)
            {
                foreach (NetworkConnection conn in _networkConnections.Values)
                {
                    conn.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Closes every network and stops publishing. The session IDs and
        /// _networkConnectionsAreConnected are not changed here; OnNetworkConnectionChanged clears
        /// them once no network is connected.
        /// </summary>
        public void Disconnect()
        {
            _published = false;
            foreach (NetworkConnection conn in _networkConnections.Values)
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Allows normal sends; until it is called, only sends with overridePublished go out.
        /// </summary>
        public void Publish()
        {
            _published = true;
        }

        public bool Connected
        {
            get { return _networkConnectionsAreConnected; }
        }

        /// <summary>
        /// Sends nothing and returns false unless the link is connected and either published or
        /// overridden.
        /// </summary>
        bool SendToAllNetworks(TxMessage txMessage, bool overridePublished = false)
        {
            bool sent = false;
            if (_networkConnectionsAreConnected && (_published || overridePublished))
            {
                lock (_txMessageCounterLock)
                {
                    // One number is taken per message and the same number goes on every network,
                    // so a copy can be told from a new message, as HandleReceivedAudioEngPacket
                    // does for incoming copies; with two networks, the third message goes out
                    // twice with sequence 2.
                    uint seq = _txSequence++; // Sequence numbers count sent messages and can be reset
                    foreach (NetworkConnection conn in _networkConnections.Values)
                    {
                        conn.SendMessage(txMessage, seq);
                        sent = true;
                    }
                }
            }
            // Counted once per message, not once per network.
            if (sent)
            {
                lock (_txMessageCounterLock)
                {
                    DiagCounters.NumMessagesSent += 1;
                }
            }
            return sent;
        }

        /// <summary>
        /// The result of SendToAllNetworks is discarded.
        /// </summary>
        public void SendMessage(TxMessage txMessage, bool overridePublished = false)
        {
            SendToAllNetworks(txMessage, overridePublished);
        }

        /// <summary>
        /// Sends a message and waits for the reply with the same message code.
        /// </summary>
        /// <returns>The reply if it was received, otherwise null.</returns>
        internal ConnectionConverter SendMessageWaitReply(TxMessage txMessage, bool overridePublished = false)
        {
            lock (_waitReplyLock)
            {
                var expectedMsgId = (int)txMessage.CommandNum;
                // Set before sending, so a reply that arrives before WaitOne starts is still
                // routed here rather than to a handler.
                _lastMessagePublished = expectedMsgId;

                if (SendToAllNetworks(txMessage, overridePublished))
                {
                    // On success the receive path has already cleared _lastMessagePublished. The
                    // returned converter is not released here, so releasing it falls to the
                    // caller.
                    if (_receivedReplySignal.WaitOne(ReplyTimeoutMs))
                    {
                        if (_lastMessageReceived.CommandNum == expectedMsgId)
                        {
                            // This is the expected event and buffer.
                            return _lastMessageReceived;
                        }
                        
                        Trace.TraceEvent(TraceEventType.Error, 0, DisplayName + "SendMessageWaitReply unexpected message code, expected: " + expectedMsgId + ", received: " +
                                             _lastMessageReceived.CommandNum);
                        ConnectionConverter.HideTreeNode(_lastMessageReceived);
                        return null;
                    }
                    // A timeout falls through to the cleanup below, as does a send that went out
                    // on no network.
                    Trace.TraceEvent(TraceEventType.Error, 0, DisplayName + "SendMessageWaitReply timed out waiting for message code: " + expectedMsgId);
                }
                // No wait is pending any more: a later reply goes to the handlers, and one that
                // raced the timeout is released, so the next request does not take it.
                _lastMessagePublished = 0;
                if (_receivedReplySignal.WaitOne(0))
                {
                    ConnectionConverter.HideTreeNode(_lastMessageReceived);
                }
            }
            return null;
        }

        /// <summary>
        /// Session ID messages are checked and dropped. Every other message is sequence-checked
        /// unless it is unsequenced, then given to a waiting SendMessageWaitReply or to the handler
        /// for its code. Each path hands the converter to HideTreeNode except the hand-off to the
        /// waiter.
        /// </summary>
        internal void HandleReceivedAudioEngPacket(ConnectionConverter converter, uint? txSequence, NetworkRank txNetworkRank)
        {
            var msgCode = (int) converter.CommandNum;

            // Returns before the counters, so session ID messages are never counted as received.
            if (msgCode == DspSessionIdMessageCode) {
                HandleDspSessionIdMessage(converter, txNetworkRank);
                // Free the underlying memory buffer as it has been retrieved for checking only; it is not passed on.
                ConnectionConverter.HideTreeNode(converter);
                return;
            }
            
            bool mustHandle = true;

            if (msgCode != UnsequencedMessageCode)
            {
                lock (_rxMessageCounterLock)
                {
                    // A packet without a sequence number is handled and leaves the baseline
                    // unchanged.
                    if (txSequence != null)
                    {
                        if (_rxSequence != null)
                        {
                            // Unsigned subtraction cast to int gives the signed distance, even
                            // across wrap-around. With last 5, received 7 gives 2 (handled, gap
                            // logged), while a repeated 5 gives 0 and 4 gives -1 (both dropped).
                            // With last 0xFFFFFFFF, received 0 gives 1.
                            int sequenceDiff = (int) (txSequence.Value - _rxSequence.Value);
                            if (sequenceDiff > 0)
                            {
                                if (sequenceDiff > 1)
                                {
                                    Trace.TraceEvent(TraceEventType.Error, 0,
                                                     DisplayName +
                                                     " HandleRxMessage missed message(s). Received sequence {0} (code {1}), previous sequence {2}.",
                                                     txSequence, converter.CommandNum, _rxSequence);
                                }
                            }
                            else
                            {
                                // With redundant networks, a repeat is expected when the same
                                // message comes over both networks, so it is dropped silently;
                                // without them it is also logged as an error.
                                mustHandle = false;
                                if (!Options.Options.SupportsRedundantNetworksForDsp)
                                {
                                    Trace.TraceEvent(TraceEventType.Error, 0,
                                                     DisplayName +
                                                     " HandleRxMessage ignoring out of sequence message (code {0}, sequence {1}, last sequence {2}).",
                                                     converter.CommandNum, txSequence, _rxSequence);
                                }
                            }
                        }
                        if (mustHandle)
                        {
                            // Only accepted messages move the baseline, so a dropped copy cannot
                            // lower it.
                            _rxSequence = txSequence;
                        }
                    }
                }
            }

            if (mustHandle) 
            {
                // Matching the pending reply code wins over any handler registered for the same
                // code.
                if (msgCode == _lastMessagePublished)
                {
                    // Cleared here so only one message is taken as the reply.
                    _lastMessagePublished = 0;
                    _lastMessageReceived = converter;
                    _receivedReplySignal.Set();
                }
                else
                {
                    // A handler exception is logged and does not stop the receive path, and the
                    // converter is released either way.
                    try
                    {
                        if (_mesageDelegates.ContainsKey(msgCode))
                        {
                            ActivatorManager messageDel = _mesageDelegates[msgCode];
                            if (messageDel != null) {
                                messageDel.Invoke(converter);
                            }
                        }
                        else
                        {
                            Trace.TraceEvent(TraceEventType.Warning, 0,
                                             DisplayName + " HandleRxMessage unexpected message code: " + msgCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                                         DisplayName + " HandleRxMessage: Exception whilst handling received message {0}: {1}",
                                         msgCode, ex);
                    }
                    finally
                    {
                        ConnectionConverter.HideTreeNode(converter);
                    }
                }
            }
            else
            {
                ConnectionConverter.HideTreeNode(converter);
            }

            // Updated without a lock, unlike the sequence state.
            DiagCounters.NumMessagesReceived += 1;
            if (mustHandle)
            {
                DiagCounters.LatestRxMessageCodeProcessed = msgCode;
            }
            else
            {
                DiagCounters.NumRxMessagesIgnored += 1;
            }
        }

        private void HandleDspSessionIdMessage(ConnectionConverter converter, NetworkRank txNetworkRank)
        {
            var sessionId = converter.BatchBuildGroup();
            ManagementTrace.TraceEvent(TraceEventType.Information, 0, "Received DSP session ID 0x{0:X} from {1} engine {2}.",
                sessionId, DisplayName, txNetworkRank);
            HandleReceivedDspSessionId(sessionId);
        }

        /// <summary>
        /// The first non-negative ID after the DSP session was cleared is stored, and the incoming
        /// baseline is reset so numbering starts afresh. A repeat of the same ID, for example from
        /// the other network, is accepted, while a negative or different ID disconnects. With 0x10
        /// stored, receiving 0x10 keeps the link and 0x11 disconnects.
        /// </summary>
        private void HandleReceivedDspSessionId(int sessionId)
        {
            bool ok;
            if (sessionId < 0)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Received invalid negative session ID from {0}. Disconnecting.", DisplayName);
                ok = false;
            }
            else if (DspSessionId == NoSessionId)
            {
                DspSessionId = sessionId;

                // Reset sequence number so we can detect when missed messages are processed
                lock (_rxMessageCounterLock)
                {
                    _rxSequence = null;
                }
                ok = true;
            }
            else if (DspSessionId != sessionId)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Received mismatched session ID from {0} (perhaps connected to 2 different OCPs?). Disconnecting.", DisplayName);
                ok = false;
            }
            else
            {
                ok = true;
            }
            if (!ok)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Starts a sync round trip. When not connected, the networks are told at once that sync is
        /// achieved, so nothing waits. Otherwise a new ID is sent with overridePublished, so it
        /// goes out even before Publish.
        /// </summary>
        public void CheckConnectionSyncState()
        {
            if (!_networkConnectionsAreConnected)
            {
                SignalConnectionSyncAchieved();
                return;
            }
            int syncId = Interlocked.Increment(ref _connectionSyncCounter);
            _requiredConnectionSyncId = syncId;
            TxMessage txMessage = TxMessage.Allocate(ConnectionSyncMessageCode, 128);
            txMessage.AddInt(_requiredConnectionSyncId);
            SendMessage(txMessage, true);
            ManagementTrace.TraceEvent(TraceEventType.Information, 0, "Sent DSP engine {0} Connection Sync message with ID 0x{1:X}.", DisplayName, syncId);
        }

        private void OnConnectionSyncReceived(ConnectionConverter rxMessage)
        {
            int syncId = rxMessage.BatchBuildGroup();
            // Using >= accepts the reply to the latest request, or to a later one, while an echo
            // of an older request is ignored: with required ID 3, ID 2 is ignored and 3 signals.
            if (syncId >= _requiredConnectionSyncId)
            {
                ManagementTrace.TraceEvent(TraceEventType.Information, 0, "Received required Connection Sync message (ID 0x{0:X}) from DSP engine {1}.", syncId, DisplayName);
                SignalConnectionSyncAchieved();
            }
        }

        /// <summary>
        /// Tells every network, whether or not it is connected.
        /// </summary>
        private void SignalConnectionSyncAchieved()
        {
            foreach (NetworkConnection conn in _networkConnections.Values)
            {
                conn.HandleConnectionSyncAchieved();
            }
        }
        #endregion
    }
}
