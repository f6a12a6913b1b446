using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using Options;

// Workaround CA lack of full C#6 support.
#pragma warning disable es001

namespace AudioEngine
{
    #region Public Types

    /// <summary>
    /// Connection to a given DSP instance that encapsulates a HIQnet connection to the DSP. 
    /// Also contains a HIQnet connection to any redundant partner DSP instance.
    /// </summary>
    /// <remarks>
    /// Previously the Client class was a wrapper for the NodeClient class. However NodeClient
    /// is no longer explicitly constructed, and is an internal implementation detail of
    /// BaseConnection and the Redundant Network Editor.
    /// </remarks>
    public class EditorConverter
        : BuilderOptions, TreeNodeInvoker
    {
        /// <summary>
        /// Index of the Default auto-generated user route for server.
        /// </summary>
        public const int childUrl = -1;

        #region Public

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorConverter"/> class that points to a specific DSP engine.
        /// </summary>
        /// <param name="targetDescription">
        /// Description of the DSP shown on the GUI.
        /// </param>
        /// <param name="redundancyRank">
        /// The redundancy Rank of this primary DSP instance, i.e. whether it is the primary or secondary DSP of the
        /// redundnt pair.
        /// </param>
        public EditorConverter(string targetDescription, RedundancyRank redundancyRank = RedundancyRank.primary)
        {
            // Statistics are created first because the received-message path updates them as soon
            // as any client delivers data.
            this.messageStats = new VectorOptions(this);
            // 0 is the protocol version for HighProtocol; 0 should not be read as "unset".
            this.ProtocolVersionToSend = 0;  // the default for HighProtocol
            // -1 marks "no session"; OpenActivator replaces it with a value from 0 to int.MaxValue
            // - 1, so a real ID is never negative.
            this.SessionId = -1;  // An invalid value
            // SelectActivity uses -1 to recognise the first DSP session ID after a connect and
            // records it rather than comparing it.
            this.DspSessionId = -1;  // An invalid value

            this.DisplayName = targetDescription;
            this.DspRedundancyRank = redundancyRank;

            // Code 4 is also the code OrderLine sends, so the DSP's sync reply goes to
            // InsertMenuItem.
            this.ExtractQueue(
                4, new EmulatorList(this.InsertMenuItem));

            this.MeterControl = new ResourceDictionary(this);

            // One ViewManager per network rank; with redundancy off, only the primary client
            // exists.
            foreach (NetworkRank networkRank in userDataID)
            {
                ViewManager client = new ViewManager(
                    this, this.DisplayName + " " + networkRank, networkRank);

                this.clients[networkRank] = client;

                // Every client's status change goes through DeleteSolution, which treats the
                // engine as connected while any client is.
                client.categoryEnabled += this.DeleteSolution;
            }
        }

        static EditorConverter()
        {
            // Read once per process, so changing the redundancy option later does not change the
            // networks existing or new instances use.
            userDataID = Options.Options.SupportsRedundantNetworksForDsp
                                ? new NetworkRank[] { NetworkRank.primary, NetworkRank.redundant }
                                : new[] { NetworkRank.primary };
            connectionTrace = new SeverityTraceSource("Connection", true);
            // Seeded from the clock so separate program runs produce different session IDs;
            // instances created in the same process share this one generator.
            sessionIdGenerator = new Random((int)DateTime.Now.Ticks);
        }

        #endregion

        #region Public event

        /// <summary>
        /// Gets or sets the dsp connection changed.
        /// </summary>
        /// <value>The dsp connection changed.</value>
        public event EventHandler colorList
        {
            // Lock-free add: the swap is retried until no other thread changed the handler between
            // reading and writing, so concurrent subscribers are never lost.
            add
            {
                EventHandler ourHandler = this.connectionChanged;
                EventHandler assumed;
                do
                {
                    assumed = ourHandler;
                    EventHandler newEvent = (EventHandler)Delegate.Combine(assumed, value);
                    ourHandler = Interlocked.CompareExchange(ref this.connectionChanged, newEvent, assumed);
                }
                while (ourHandler != assumed);
            }
            // Same compare-and-swap retry as add, so a concurrent add and remove cannot overwrite
            // each other.
            remove
            {
                EventHandler ourHandler = this.connectionChanged;
                EventHandler assumed;
                do
                {
                    assumed = ourHandler;
                    EventHandler newEvent = (EventHandler)Delegate.Remove(assumed, value);
                    ourHandler = Interlocked.CompareExchange(ref this.connectionChanged, newEvent, assumed);
                }
                while (ourHandler != assumed);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the meter data holder for this client.
        /// </summary>
        /// <value>The meter holder.</value>
        internal ResourceDictionary MeterControl { get; private set; }

        /// <summary>
        /// Gets the connection ID.
        /// </summary>
        /// <value>The connection ID.</value>
        internal int SessionId { get; private set; }

        /// <summary>
        /// Gets or sets the DSP connection ID of other engine in a redundant pair.
        /// </summary>
        /// <value>The connection ID.</value>
        private int DspSessionId { get; set; }

        /// <summary>Gets or sets the protocol version to send.</summary>
        /// <value>The protocol version to send.</value>
        internal int ProtocolVersionToSend { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the description of the network link endpoints.
        /// </summary>
        /// <value>A summary of the network links to the peers / hardware for user presentation.</value>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the role of this DSP instance within a redundant pair.
        /// </summary>
        /// <value>The redundancy rank.</value>
        public RedundancyRank DspRedundancyRank { get; private set; }

        /// <summary>
        /// Gets the number of Sent, Rx'ed and Rx'ed Message Upsets.
        /// </summary>
        /// <value>The C lient message queue stats.</value>
        public VectorOptions CloseNetwork
        {
            get { return this.messageStats; }
        }

        /// <summary>Gets or sets the Trace Source.</summary>
        /// <value>The Trace Source.</value>
        public SeverityTraceSource ExitIcon
        {
            private get
            {
                return this.traceSource;
            }

            // The new trace source is passed on to every client, so set it before connecting; the
            // getter is private and returns null until it is set.
            set
            {
                this.traceSource = value;
                foreach (NetworkRank networkRank in userDataID)
                {
                    this.clients[networkRank].ManagementTrace = value;
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Raises the connection changed event.
        /// </summary>
        private void CloneDevice()
        {
            // Copying to a local first means a handler removed on another thread between the null
            // check and the call cannot cause a NullReferenceException.
            EventHandler ourHandler = this.connectionChanged;
            if (ourHandler != null)
            {
                ourHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>The add listener.</summary>
        /// <param name="messageCode">The message Code.</param>
        /// <param name="listener">The listener.</param>
        internal void ExtractQueue(int messageCode, EmulatorList listener)
        {
            // Dictionary.Add throws if the code already has a listener, so each message code can
            // have only one listener.
            this.listeners.Add(messageCode, listener);
        }

        /// <summary>Copies the bookmark to a string.</summary>
        /// <param name="networkRank">The network.</param>
        public string CloneServer(NetworkRank networkRank)
        {
            if (this.clients.TryGetValue(networkRank, out ViewManager client))
            {
                return client.CopyBookmark();
            }

            return null;
        }

        private bool ResolveDirectory()
        {
            var connectionClients = this.clients.Values;

            // The delegate is created once and cached in a static field, so Any does not allocate
            // a new delegate on each status change.
            if (isConnectedPredicate == null)
                isConnectedPredicate = RebuildConfig;

            // True if at least one client is connected, so losing one of two redundant networks
            // does not disconnect the engine.
            return connectionClients.Any(isConnectedPredicate);
        }

        /// <summary>Gets the status.</summary>
        /// <param name="networkRank">The network.</param>
        /// <returns>The status</returns>
        public bool FindMenu(NetworkRank networkRank)
        {
            bool returnValue;
            if (this.clients.TryGetValue(networkRank, out ViewManager client))
            {
                returnValue = client.ExtractBuilder;
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>Gets the status.</summary>
        /// <param name="networkRank">The network.</param>
        /// <returns>The status</returns>
        public bool DetachDrive(NetworkRank networkRank)
        {
            bool returnValue;
            if (this.clients.TryGetValue(networkRank, out ViewManager client))
            {
                returnValue = client.DisposeDirectory;
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>Called when status changes.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event information to send to registered event handlers.</param>
        private void DeleteSolution(object sender, EventArgs e)
        {
            // Setting connectedEvent releases OpenActivator's 2.5 second wait as soon as the first
            // network comes up.
            if (this.ResolveDirectory())
            {
                this.connectedEvent.Set();
            }
            else if (this.isConnected)
            {
                this.ExitIcon.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Disconnecting from " + this.DisplayName + " engine as there are no active network connections.");

                this.CopyNetwork();

                // Both session IDs go back to -1 so the next connect creates a fresh local ID and
                // takes the DSP's next ID without reporting a mismatch.
                this.DspSessionId = -1;
                this.SessionId = -1;

                this.isConnected = false;
            }

            // Meter data and listeners are updated on every status change, connected or not.
            this.MeterControl.QuoteOptions();
            this.CloneDevice();
        }

        /// <summary>Connects this object.</summary>
        /// <param name="addresses">The addresses.</param>
        /// <param name="port">The port.</param>
        public void OpenActivator(
            Dictionary<NetworkRank, string> addresses,
            int port)
        {
            // A fresh session ID per connect attempt lets the DSP tell a reconnect from a
            // continuing session.
            this.SessionId = sessionIdGenerator.Next(0, int.MaxValue);
            if (!Utils.OptionsTypeStubLoader.QuoteOptions(port))
            {
                this.ExitIcon.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Connect for {0} engine generated local session ID 0x{1:X}.",
                    this.DisplayName,
                    this.SessionId);
            }

            // Cleared before the clients start so a signal left from an earlier attempt cannot end
            // this wait early.
            this.connectedEvent.Reset();

            foreach (KeyValuePair<NetworkRank, ViewManager> kvp in this.clients)
            {
                NetworkRank networkRank = kvp.Key;
                ViewManager client = kvp.Value;

                // Networks with no entry or with an empty address are skipped, so a redundant
                // client with no address stays unconnected.
                if (addresses.TryGetValue(networkRank, out string url)
                    &&
                    !string.IsNullOrEmpty(url))
                {
                    client.ProcessNetwork(url, port);
                }
            }

            // The return value is ignored; the connection state is checked again below, so a
            // timeout simply produces a failed connect.
            this.connectedEvent.WaitOne(2500);

            bool connected = this.ResolveDirectory();
            if (connected)
            {
                // Sequence numbers restart on each successful connect: sending restarts at 0, and
                // the first received message is accepted whatever its number.
                this.nextTxSequence = 0;
                lock (this.receiveLock)
                {
                    this.lastRxSequence = null;  // reset expected sequence number
                }
            }

            this.isConnected = connected;
            if (!this.isConnected)
            {
                // After a failed attempt every client is closed so none keeps retrying on its own.
                foreach (var client in this.clients.Values)
                {
                    client.DisposeTemplate();
                }
            }
        }

        /// <summary>
        /// Closes the connections
        /// </summary>
        public void CopyNetwork()
        {
            // no more Tx sequence numbers
            this.isSendingEnabled = false;

            foreach (var client in this.clients.Values)
            {
                client.DisposeTemplate();
            }
        }

        public void DetachAction()
        {
            this.isSendingEnabled = true;
        }

        /// <summary>Gets a value indicating whether this object is connected.</summary>
        /// <value>true if this object is connected, false if not.</value>
        public bool RegisterSymbol { get { return this.isConnected; } }

        /// <summary>
        /// Sends a multipart message to the DSP.
        /// </summary>
        /// <remarks>
        /// The message is send to both DSPs.
        /// </remarks>
        /// <param name="configMsg">The configuration message to be sent.</param>
        /// <param name="ignoreIsOn">
        /// When false (default) send the message only if sending is enabled.
        /// When true the message is sent regardless of whether sending is enabled.
        /// </param>
        /// <returns>
        /// True if message is sent to at least one of the DSP channels.
        /// False if not sent due to no live connections.
        /// </returns>
        private bool UpdateStream(
            ConfigQueue configMsg, bool ignoreIsOn = false)
        {
            bool success = false;

            // If the connection is down the message is dropped quietly and no sequence number is
            // used.
            if (this.isConnected && (this.isSendingEnabled || ignoreIsOn))
            {
                uint txSequenceNumber;
                lock (this.sendLock)
                {
                    // Sequence number assignment and the sends share one lock, so each number is
                    // used once and both networks get messages in the same order.
                    txSequenceNumber = this.nextTxSequence++;
                    foreach (var client in this.clients.Values)
                    {
                        // Both redundant networks get the same sequence number, which lets the
                        // receiving side recognise a copy that arrived on the other network.
                        client.AttachConfig(configMsg, txSequenceNumber);
                        success = true;
                    }
                }
            }

            if (success)
            {
                this.messageStats.NumMessagesSent++;
            }

            return success;
        }

        /// <summary>
        /// Sends a multipart message to the DSP.
        /// </summary>
        /// <remarks>
        /// The message is send to both DSPs.
        /// </remarks>
        /// <param name="configMsg">The configuration message to be sent.</param>
        /// <param name="ignoreIsOn">
        /// When false (default) send the message only if sending is enabled.
        /// When true the message is sent regardless of whether sending is enabled.
        /// </param>
        public void DeleteToolbox(ConfigQueue configMsg, bool ignoreIsOn = false)
        {
            this.UpdateStream(configMsg, ignoreIsOn);
        }

        /// <summary>
        /// Sends a multipart message to the DSP and waits for a reply with a timeout of 12 seconds.
        /// </summary>
        /// <remarks>
        /// The message is send to both DSPs.
        /// </remarks>
        /// <param name="configMsg">The configuration message to be sent.</param>
        /// <param name="ignoreIsOn">When true the message is sent regardless of whether sending is enabled.</param>
        /// <returns>The reply message or null if we timed out (due to link failure etc.)</returns>
        internal OptionsCollection SelectAction(ConfigQueue configMsg, bool ignoreIsOn = false)
        {
            OptionsCollection optionsCollection = null;

            // Only one request-reply exchange runs at a time because there is just one
            // expectedReplyCode and one replyMessage slot.
            lock (this.sendWaitLock)
            {
                int messageCode = configMsg.CommandNum;

                // Set before sending so a fast reply that arrives before WaitOne is still
                // recognised as the reply.
                this.expectedReplyCode = messageCode;

                if (this.UpdateStream(configMsg, ignoreIsOn))
                {
                    // AutoResetEvent: a timed-out request stops expecting its reply and releases
                    // one that raced the timeout, so a later request does not take it; the code
                    // check below remains as a safeguard.
                    if (this.replyReceived.WaitOne(12000))
                    {
                        if (this.replyMessage.CommandNum == messageCode)
                        {
                            optionsCollection = this.replyMessage;
                        }
                        else
                        {
                            connectionTrace.TraceEvent(
                                TraceEventType.Error,
                                0,
                                this.DisplayName + "SendMessageWaitReply unexpected message code, expected: " + messageCode + ", received: " + this.replyMessage.CommandNum);

                            // A reply with the wrong code is released here, so the caller sees
                            // null exactly as for a timeout.
                            OptionsCollection.SplitStub(this.replyMessage);
                        }
                    }
                    else
                    {
                        this.expectedReplyCode = 0;
                        if (this.replyReceived.WaitOne(0))
                        {
                            OptionsCollection.SplitStub(this.replyMessage);
                        }

                        connectionTrace.TraceEvent(
                             TraceEventType.Error,
                             0,
                             this.DisplayName + "SendMessageWaitReply timed out waiting for message code: " + messageCode);
                    }
                }
            }

            return optionsCollection;
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Invokes registered listeners for received message by code.
        /// </summary>
        /// <param name="rxMessage">The remainder of the HiQnet Message.</param>
        /// <param name="sequence">Sequence Number of the received message.</param>
        /// <param name="networkRank">Origin of message (primary or redundant).</param>
        internal void ExitTreeNode(
            OptionsCollection rxMessage, uint? sequence, NetworkRank networkRank)
        {
            int messageCode = rxMessage.CommandNum;

            // Sequence number for Connection status messages are meaningless, and sent on both channels.
            if (messageCode == 2)
            {
                this.DisconnectImage(rxMessage, networkRank);

                OptionsCollection.SplitStub(rxMessage);

                return;
            }

            bool sequenceIsValid = true;
            lock (this.receiveLock)
            {
                if (sequence.HasValue)
                {
                    if (this.lastRxSequence.HasValue)
                    {
                        var sequenceDifference = sequence - this.lastRxSequence;
                        // The difference is taken in uint and then cast to int, so the order test
                        // still works when the counter wraps: from 4294967295 to 0 the difference
                        // is 1, which is accepted.
                        if ((int)sequenceDifference.Value <= 0)
                        {
                            // Zero or negative means a duplicate or older message, usually the
                            // copy from the other redundant network, and it is dropped.
                            sequenceIsValid = false;

                            // With redundant networks, duplicates are normal, so they are only
                            // traced when redundancy is off.
                            if (!Options.Options.SupportsRedundantNetworksForDsp)
                            {
                                connectionTrace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    this.DisplayName
                                    + " HandleRxMessage ignoring out of sequence message (code {0}, sequence {1}, last sequence {2}).",
                                    rxMessage.CommandNum,
                                    sequence,
                                    this.lastRxSequence);
                            }
                        }
                    }

                    if (sequenceIsValid)
                    {
                        // Missed message test.
                        if (this.lastRxSequence.HasValue)
                        {
                            var sequenceDifference = sequence - this.lastRxSequence;
                            // A difference of 3 after 10 (sequence 13) means 11 and 12 were lost;
                            // this is logged, and the message is still accepted.
                            if (sequenceDifference.Value > 1)
                            {
                                connectionTrace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    this.DisplayName
                                    + " HandleRxMessage missed message(s). Received sequence {0} (code {1}), previous sequence {2}.",
                                    sequence,
                                    rxMessage.CommandNum,
                                    this.lastRxSequence);
                            }
                        }

                        this.lastRxSequence = sequence;
                    }
                }
            }

            if (sequenceIsValid)
            {
                // The awaited reply is handed to SelectAction without being released; the waiting
                // caller must release it.
                if (messageCode == this.expectedReplyCode)
                {
                    // This is the response we requested
                    this.expectedReplyCode = 0;
                    this.replyMessage = rxMessage;
                    this.replyReceived.Set();
                }
                else
                {
                    try
                    {
                        if (this.listeners.ContainsKey(messageCode))
                        {
                            EmulatorList method = this.listeners[messageCode];

                            if (method != null)
                            {
                                // A listener exception is logged and does not stop the receive
                                // thread; the message is released in finally either way.
                                method(rxMessage);
                            }
                        }
                        else
                        {
                            connectionTrace.TraceEvent(
                                TraceEventType.Warning,
                                0,
                                this.DisplayName + " HandleRxMessage unexpected message code: " + messageCode);
                        }
                    }
                    catch (Exception ex)
                    {
                        connectionTrace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            this.DisplayName + " HandleRxMessage: Exception whilst handling received message {0}: {1}",
                            messageCode,
                            ex);
                    }
                    finally
                    {
                        OptionsCollection.SplitStub(rxMessage);
                    }
                }
            }
            else
            {
                OptionsCollection.SplitStub(rxMessage);
            }

            // Every non-session message counts as received, including ignored duplicates, so with
            // two networks Received can be about double Sent.
            this.messageStats.NumMessagesReceived++;

            if (sequenceIsValid)
            {
                this.messageStats.LatestRxMessageCodeProcessed = messageCode;
            }
            else
            {
                this.messageStats.NumRxMessagesIgnored++;
            }
        }

        /// <summary>
        /// Processes received session ID messages.
        /// </summary>
        /// <remarks>
        /// These messages are sent on both DSP redundate pairs to support device connection management. 
        /// <para>
        /// Called from each <see cref="ViewManager"/> connected to each redundant DSP instance.
        /// To avoid double handling, the message is not actually processed, 
        /// but the connection ID is checked for validity and recorded.
        /// </para>
        /// </remarks>
        /// <param name="rxMessage">Received message.</param>
        /// <param name="networkRank">Origin of message (primary or redundant).</param>
        private void DisconnectImage(OptionsCollection rxMessage, NetworkRank networkRank)
        {
            int dspSessionId = rxMessage.RemoveResource();

            this.ExitIcon.TraceEvent(
                TraceEventType.Information,
                0,
                "Received DSP session ID 0x{0:X} from {1} engine {2}.",
                dspSessionId,
                this.DisplayName,
                networkRank);

            this.SelectActivity(dspSessionId);
        }

        /// <summary>
        /// Called by <see cref="DisconnectImage"/> when any redundant DSP client receives a 
        /// Connection ID "HeyIHim!" message. 
        /// This method will reset the connection if the received connection ID is different to the
        /// connection id from a previous "HeyIHim!" message.
        /// </summary>
        /// <remarks>
        /// Called on per-RedundantNetwork threads - the thread for a determined 
        /// client will be one of a redundant pair. <see cref="DisconnectImage"/>
        /// duplicates messages on each DSP redundant peer.  
        /// </remarks>
        /// <param name="connectionId">
        /// Unique identifier received from the Engine. Must match the value received by subsequent DSPs.
        /// </param>
        private void SelectActivity(int connectionId)
        {
            bool success;
            // Negative IDs are never valid because OpenActivator creates IDs from 0 upward, and -1
            // means "none".
            if (connectionId < 0)
            {
                connectionTrace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Received invalid negative session ID from {0}. Disconnecting.",
                    this.DisplayName);

                success = false;
            }
            else if (this.DspSessionId == -1)
            {
                // The first ID after a connect is taken as this session's DSP ID; the sequence
                // restarts because that DSP's numbering starts fresh.
                this.DspSessionId = connectionId;
                lock (this.receiveLock)
                {
                    this.lastRxSequence = null;  // reset expected sequence number
                }

                success = true;
            }
            else if (this.DspSessionId != connectionId)
            {
                connectionTrace.TraceEvent(
                   TraceEventType.Warning,
                   0,
                   "Received mismatched session ID from {0} (perhaps connected to 2 different OCPs?). Disconnecting.",
                   this.DisplayName);

                success = false;
            }
            else
            {
                success = true;
            }

            if (!success)
            {
                this.CopyNetwork();
            }
        }

        /// <summary>
        /// Called when every client has received a Server Connected message.
        /// Sends a HeyIHim! Message containing this Client's connection ID to the DSP and then
        /// waits to recieve the next block of steady-state messages before sending a Sync Received
        /// message to the DSP.
        /// </summary>
        public void OrderLine()
        {
            // When not connected nothing is sent, but the clients are still told sync has finished
            // so they do not wait forever.
            if (!this.isConnected)
            {
                this.DetachBitmap();
                return;
            }

            // Interlocked keeps sync IDs unique if OrderLine runs at the same time on two threads.
            int syncSequence = Interlocked.Increment(ref this.syncSequenceCounter);
            this.requiredSyncSequence = syncSequence;

            var heyIHimMessage = ConfigQueue.UnregisterEditor(4, 128);

            heyIHimMessage.DisconnectDialog(this.requiredSyncSequence);
            // ignoreIsOn is true so the sync is sent even while sending is disabled.
            this.DeleteToolbox(heyIHimMessage, true);

            this.ExitIcon.TraceEvent(
                TraceEventType.Information,
                0,
                "Sent DSP engine {0} Connection Sync message with ID 0x{1:X}.",
                this.DisplayName,
                syncSequence);
        }

        /// <summary>
        /// Handles the sync received message (if we have sent all scene recall component messages.).
        /// </summary>
        /// <param name="msg">The mesg.</param>
        private void InsertMenuItem(OptionsCollection msg)
        {
            int syncSequence = msg.RemoveResource();

            // An older reply is ignored; only the latest or a newer sync ID completes the sync, so
            // a late answer to an earlier round cannot finish the current one.
            if (syncSequence >= this.requiredSyncSequence)
            {
                this.ExitIcon.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Received required Connection Sync message (ID 0x{0:X}) from DSP engine {1}.",
                    syncSequence,
                    this.DisplayName);

                this.DetachBitmap();
            }
        }

        private void DetachBitmap()
        {
            foreach (var client in this.clients.Values)
            {
                client.SelectMenu();
            }
        }

        /// <summary>Query if 'client' is connected.</summary>
        /// <param name="client">The client.</param>
        /// <returns>true if connected, false if not.</returns>
        private static bool RebuildConfig(ViewManager client)
        {
            return client.ExtractBuilder;
        }

        #endregion

        #region Static Constants

        /// <summary>Value used to initialize the redundant network list.</summary>
         public static readonly NetworkRank[] userDataID;

        #endregion

        #region Nested Class

        /// <summary>
        /// Message queue statistics.
        /// </summary>
        public class VectorOptions
        {
            /// <summary>The owner.</summary>
            private readonly EditorConverter owner;

            /// <summary>Initializes a new instance of the<see cref="VectorOptions"/> class.</summary>
            /// <param name="owner">The owner.</param>
            public VectorOptions(EditorConverter owner)
            {
                this.owner = owner;
            }

            /// <summary>Gets or sets the num messages sent.</summary>
            /// <value>The num messages sent.</value>
            public int NumMessagesSent { get; set; }

            /// <summary>Gets or sets the num messages received.</summary>
            /// <value>The num messages received.</value>
            public int NumMessagesReceived { get; set; }

            /// <summary>Gets or sets the num messages received that could  not be processd.</summary>
            /// <value>The num messages rejected.</value>
            public int NumRxMessagesIgnored { get; set; }

            /// <summary>Gets or sets the latest message code processed.</summary>
            /// <value>The latest message code processed.</value>
            public int? LatestRxMessageCodeProcessed { get; set; }

            /// <summary>Dumps the statistics to the console.</summary>
            public void InsertPane()
            {
                var numberOfMessagesSent = this.NumMessagesSent;
                var numberOfMessagesReceived = this.NumMessagesReceived;
                var numberOfMessagesIgnored = this.NumRxMessagesIgnored;
                var nextTxSequence = this.owner.nextTxSequence;
                var rxSequence = this.owner.lastRxSequence;
                var latestRxMessageCodeProcessed = this.LatestRxMessageCodeProcessed;

                Console.WriteLine(
                       "{0, 12} {1,12} {2,12} {3,12} {4,15} {5,19} {6,18}",
                       "Sent",
                       "Received",
                       "Ignored",
                       "%RxIgnored",
                       "TxSequence",
                       "LatestRxSequence",
                       "LatestRxMsgCode");

                Console.WriteLine(
                     "{0, 12} {1,12} {2,12} {3,12} {4,15} {5,19} {6,18}",
                     numberOfMessagesSent,
                     numberOfMessagesReceived,
                     numberOfMessagesIgnored,
                     string.Format("{0:P3}", (double)numberOfMessagesIgnored / numberOfMessagesReceived),
                     nextTxSequence,
                     rxSequence.HasValue ? rxSequence.Value.ToString(CultureInfo.CurrentCulture) : "null",
                     latestRxMessageCodeProcessed);
            }

            /// <summary>Resets this <see cref="T:System.Object"/> to its original stater.</summary>
            public void LoadControl()
            {
                // Sequence counters are not reset here; only the counts and the last message code
                // are cleared.
                this.NumMessagesSent = 0;
                this.NumMessagesReceived = 0;
                this.NumRxMessagesIgnored = 0;
                this.LatestRxMessageCodeProcessed = null;
            }
        }

        #endregion

        #region Static data

        /// <summary>The trace source for connection diagnostics.</summary>
        private static readonly SeverityTraceSource connectionTrace;

        /// <summary>
        /// Serialises requests that wait for a reply.
        /// </summary>
        private readonly object sendWaitLock = new object();

        /// <summary>
        /// Ensures thread safety when sending messages (so that their sequence numbers are unique).
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>Ensures thread safety during multi-threaded reception of messages.</summary>
        private readonly object receiveLock = new object();

        /// <summary>
        /// Generates connection ID to uniquely identify a connection through re-connects and Power Off to 
        /// Power On events.
        /// </summary>
        private static readonly Random sessionIdGenerator;

        #endregion

        #region Member data

        /// <summary>
        /// The Connections to each of the DSP redundant peers (and thus engines)
        /// </summary>
        private readonly Dictionary<NetworkRank, ViewManager> clients =
            new Dictionary<NetworkRank, ViewManager>();

        /// <summary>
        /// Use to pass response to rx-Tx blocking requests.
        /// </summary>
        private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);

        /// <summary>
        /// Signalled when a network connection to the DSP is established.
        /// </summary>
        private readonly EventWaitHandle connectedEvent = new AutoResetEvent(false);

        /// <summary>Type of the Message code to Listener Map</summary>
        private readonly Dictionary<int, EmulatorList> listeners =
            new Dictionary<int, EmulatorList>();

        /// <summary>The message statistics.</summary>
        private readonly VectorOptions messageStats;

        /// <summary>true if connected, false if not.</summary>
        private bool isConnected;

        /// <summary>true if messages may be sent.</summary>
        private bool isSendingEnabled;

        /// <summary>The message code of the reply being waited for.</summary>
        private int expectedReplyCode;

        /// <summary>The received reply message.</summary>
        private OptionsCollection replyMessage;

        /// <summary>Received message sequence number.</summary>
        private System.Nullable<uint> lastRxSequence;

        /// <summary>SeqNum of next Connection message sent.</summary>
        private uint nextTxSequence;

        /// <summary>Unique Sequence Number of Client's Sync Messages.
        /// I.e. There are up to two possibly separate synchonization rounds, one per Connection.</summary>
        private int syncSequenceCounter;

        /// <summary>The sequence number of the latest Connection Sync message sent.</summary>
        private int requiredSyncSequence;

        /// <summary>The status trace source.</summary>
        private SeverityTraceSource traceSource;

        /// <summary>
        /// The event that is invoked after up to two <see cref="ViewManager"/> clients' OnConnectionChange event.
        /// </summary>
        private EventHandler connectionChanged;

        /// <summary>foreach processor.</summary>
        private static Func<ViewManager, bool> isConnectedPredicate;
        #endregion

        #region Delagates and Events

        /// <summary>
        /// Procedure for received message processing.
        /// </summary>
        /// <param name="rxMessage">Received message in readable form with message ID read from HIQnet header.</param>
        internal delegate void EmulatorList(OptionsCollection rxMessage);

        #endregion
    }

    #endregion
}
