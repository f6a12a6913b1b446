/*
 * Wraps one native monitoring client handle and turns its callbacks into managed calls. The
 * constructor creates the native client, stores it in the static Instances registry under its
 * pointer and installs the state and subscription callbacks. Every outgoing operation goes through
 * SubmitRequest, which either completes the Request at once on refusal or keeps it in m_requests
 * until ProcessRequestResponse finds it by id, or CancelRequest or a drop out of Connected removes
 * it. Incoming state, event and message callbacks update cached state and the shared per-class
 * body-size limits, then call the protected virtual hooks. Counters updated on those paths feed
 * the periodic report that DiagnosticSummary writes to the shared TraceSource.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;

namespace SolteRen.ConMon {
    public abstract class Client : IDisposable {
        /// <summary>
        /// One registry is shared by every Client, keyed by native client pointer, so a native
        /// pointer can be mapped back to the managed object that owns it.
        /// </summary>
        internal static InstanceRegistry Instances = new InstanceRegistry(IntPtrEqualityComparer.Instance);

        internal int ConnectionCheckWaitTimeMs;
        internal int ConnectionWaitDiagnosticPeriodMs;

        /// <summary>
        /// Creates the native client from the config, registers this object for its callbacks and
        /// applies the config's request limit; the handle stays zero when the library refuses.
        /// </summary>
        protected unsafe Client(ClientConfig config, DapiEnvironment dapiEnvironment) {
            // These are created before the native call, so m_requests and the lock exist even when
            // creation fails and the constructor returns early.
            m_requests = new RequestCollection<Request>();
            m_diagnosticSummaryLock = new object();

            conmon_client* clientPtr = null;
            // The new native pointer is written through clientPtr; a non-zero result means no
            // client was created.
            uint hr = Module1.conmon_client_new_dapi(dapiEnvironment.Dapi, config.GetHandle(), &clientPtr);
            if (hr != 0u) {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed creating client: {0}", new object[] { Module1.ResultToString((Result)hr) });
                // Returning here leaves the handle at IntPtr.Zero, the subscriptions handler null,
                // nothing registered, no callbacks installed and the request limit at 0.
                return;
            }

            m_dapiResourceId = new IntPtr(clientPtr);
            m_subscriptionsHandler = new ClientSubscriptionsHandler(this, m_dapiResourceId);
            // The object is registered before the callbacks are installed, so a callback that
            // arrives after installation finds the Client in the registry.
            Instances.Register(m_dapiResourceId, this);
            Module1.conmon_client_set_connection_state_changed_callback(clientPtr, Module1.OnClientConnectionStateChanged);
            Module1.conmon_client_set_subscriptions_changed_callback(clientPtr, Module1.OnClientSubscriptionsChanged);
            ConfigureRequestLimit(config);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing true, tracked requests are cleared without any response being sent
            // and then the native client is released. With false, only the native client is
            // released and managed objects are left alone.
            if (disposing)
            {
               ReleaseManagedResources();
               return;
            }
            ReleaseNativeClient();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// These are bit values tested one by one in ProcessEvent, so one event can carry several
        /// of them; bits 8, 16 and 32 have no handler here.
        /// </summary>
        private const uint DomainChangingFlag = 1;
        private const uint DomainChangedFlag = 2;
        private const uint DdmConnectionChangedFlag = 4;
        private const uint MaxBodySizeChangedFlag = 64;

        /// <summary>
        /// Both limits are static, so they are shared by every Client, and the last client to
        /// connect or report a size change sets them for all. 1448 holds until the first such
        /// update.
        /// </summary>
        private static uint s_controlMessageMaxBodySize = 1448;
        private static uint s_monitoringMessageMaxBodySize = 1448;
        /// <summary>
        /// Native client pointer, and the key in Instances; it stays IntPtr.Zero when creation
        /// failed and is set back to zero once released.
        /// </summary>
        private IntPtr m_dapiResourceId;
        private ClientState m_connectionState;
        private bool m_socketsChanged;
        private RequestCollection<Request> m_requests;
        private ClientSubscriptionsHandler m_subscriptionsHandler;
        /// <summary>
        /// The limit the library actually granted, which may be lower than the one the config asked
        /// for.
        /// </summary>
        private uint m_activeRequestsLimit;
        /// <summary>
        /// Read by SendControlMessage for each send; changing it affects only later sends.
        /// </summary>
        private uint m_controlMessageTimeoutMs;
        private uint DefaultControlMessageTimeoutMs;
        private static TraceSource s_traceSource;

        private void ReleaseManagedResources() {
            // Taking the same lock as the response and cancel paths keeps the clear from running
            // in the middle of a lookup or removal.
            lock (m_requests) {
                m_requests.Clear();
            }

            ReleaseNativeClient();
        }

        /// <summary>
        /// Keeps DiagnosticSummary looping while true; StopDiagnosticSummary clears it to end the
        /// loop after its current round.
        /// </summary>
        private bool m_runDiagnosticSummary;
        private object m_diagnosticSummaryLock;
        /// <summary>
        /// Each Delta field counts the current 15-second period and each Total the periods before
        /// it; at the end of a period DiagnosticSummary adds the delta into the total and sets the
        /// delta back to zero.
        /// </summary>
        private uint m_diagControlSentDelta;
        private uint m_diagControlSentTotal;
        private uint m_diagControlRecvDelta;
        private uint m_diagControlRecvTotal;
        private uint m_diagMonitorSentDelta;
        private uint m_diagMonitorSentTotal;
        private uint m_diagMonitorRecvDelta;
        private uint m_diagMonitorRecvTotal;
        private uint m_diagControlLatencyDeltaTotal;
        private uint m_diagControlLatencyDeltaMax;
        private uint m_diagControlLatencyTotal;
        private uint m_diagControlLatencyMax;
        private uint m_diagResponseCountDelta;
        private uint m_diagResponseCountTotal;
        private uint m_diagResponseTimeDelta;
        private uint m_diagResponseTimeDeltaMax;
        private uint m_diagResponseTimeTotal;
        private uint m_diagResponseTimeMax;


        public unsafe Result AutoConnect() {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoConnect");
                // Any state other than Disconnected, including one still connecting, counts as
                // success and the library is not called again.
                if (m_connectionState != ClientState.Disconnected) {
                    return Result.AUD_SUCCESS;
                }

                conmon_client* clientPtr = (conmon_client*)m_dapiResourceId;
                // m_connectionState is not changed here; it changes only when the state-changed
                // callback, or Disconnect, calls ProcessConnectionStateChanged.
                uint hr = Module1.conmon_client_auto_connect(clientPtr);
                if (hr != 0u) {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed auto-connecting client: {0}", new object[] { Module1.ResultToString((Result)hr) });
                }

                // Keeps this object reachable until the native call through its handle has
                // returned.
                GC.KeepAlive(this);

            return (Result)hr;
        }

        public unsafe Result Disconnect() {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Disconnect");
                if (m_connectionState == ClientState.Disconnected) {
                    return Result.AUD_SUCCESS;
                }

                conmon_client* clientPtr = (conmon_client*)m_dapiResourceId;
                uint hr = Module1.conmon_client_disconnect(clientPtr);
                if (hr == 0u) {
                    // On success the new native state is read back at once rather than waiting for
                    // a callback, so tracked requests are cancelled before Disconnect returns if
                    // the client was Connected.
                    ProcessConnectionStateChanged();
                }
                else {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed disconnecting client: {0}", new object[] { Module1.ResultToString((Result)hr) });
                }

                GC.KeepAlive(this);

                return (Result)hr;
        }

        public static TraceSource Trace {
            get {
                return s_traceSource;
            }
        }

        public ClientState State {
            get {
                return this.m_connectionState;
            }
        }

        public unsafe Version ServerVersion {
            get {
                dante_version* v = Module1.conmon_client_get_server_version((conmon_client*)m_dapiResourceId);
                GC.KeepAlive(this);
                // A null pointer from the library gives Version.Null instead of an exception.
                return v != null ? new Version(*v) : Version.Null;
            }
        }

        public unsafe string DanteDeviceName {
            get {
                // The string is built from the returned character pointer, so the name is copied
                // into managed memory.
                string danteDevicName = new string(Module1.conmon_client_get_dante_device_name((conmon_client*)m_dapiResourceId));
                GC.KeepAlive(this);
                return danteDevicName;
            }
        }

        public unsafe InstanceId InstanceId {
            get {
                dante_instance_id* instanceId = Module1.conmon_client_get_instance_id((conmon_client*)m_dapiResourceId);
                GC.KeepAlive(this);
                // Unlike ServerVersion, a missing id gives null here, so callers must check.
                return instanceId != null ? new InstanceId(*instanceId) : null;
            }
        }

        public unsafe string DnsDomainName {
            get {
                string dnsDomainName = new string(Module1.conmon_client_get_dns_domain_name((conmon_client*)m_dapiResourceId));
                GC.KeepAlive(this);
                return dnsDomainName;
            }
        }

        public unsafe bool MeteringChannelIsActive {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // Only a value of exactly 1 counts as active; any other non-zero value reads as
                // false.
                bool activeMeteringChannel = Module1.conmon_client_is_metering_channel_active((conmon_client*)m_dapiResourceId) == 1u;
                GC.KeepAlive(this);
                return activeMeteringChannel;
            }
        }

        public FenrovoVendorMessagesHandler FenrovoVendorMessagesHandler {
            get {
                return m_fenrovoVendorMessagesHandler;
            }
            set {
                m_fenrovoVendorMessagesHandler = value;
            }
        }

        public string GetRequestsDiagnosticString() {
            // The text is whatever RequestCollection.ToString gives for the requests being tracked
            // at that moment.
            return m_requests.ToString();
        }

        internal static uint ControlMessageMaxBodySizeBytes {
            get {
                return s_controlMessageMaxBodySize;
            }
        }

        internal static uint MonitoringMessageMaxBodySizeBytes {
            get {
                return s_monitoringMessageMaxBodySize;
            }
        }

        FenrovoVendorMessagesHandler m_fenrovoVendorMessagesHandler;

        internal unsafe void ProcessConnectionStateChanged() {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: Connection State Changed.");

            ClientState prevState = m_connectionState;
            // The state is always read from the library and never taken from the callback, so
            // duplicate or late notifications come to the same value.
            ClientState state = (ClientState)Module1.conmon_client_state((conmon_client*)m_dapiResourceId);
            // An unchanged state returns early, so HandleStateChanged runs only on a real
            // transition.
            if (state == m_connectionState) {
                GC.KeepAlive(this);
                return;
            }

            m_connectionState = state;
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "Connection state changed to {0}.", new object[] { state });
            // The field is updated before the hook runs, so the hook sees the new state in
            // m_connectionState and the old one in its argument.
            HandleStateChanged(prevState);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Completes the tracked request with this native request id and counts its response time.
        /// Responses for ids not tracked are traced and dropped.
        /// </summary>
        internal unsafe void ProcessRequestResponse(void* requestId, uint error) {
            // The lookup, removal and completion happen under one lock, so a response cannot race
            // CancelRequest for the same request and complete it twice.
            lock (m_requests) {
                Request request = m_requests.GetById(requestId);
                if (request == null) {
                    s_traceSource.TraceEvent(TraceEventType.Warning, 0, "RECV: Response for unknown request ({0}).", new object[] { Module1.ResultToString((Result)error) });
                    GC.KeepAlive(this);
                    return;
                }

                m_requests.Remove(request);
                // Age is cast to uint to feed the response-time counters; for example, responses
                // taking 120 and 80 add 200 to m_diagResponseTimeDelta.
                uint responseTime = (uint)request.Age;
                // Locks are always taken in the order m_requests, then m_diagnosticSummaryLock;
                // DiagnosticSummary takes only the second lock.
                lock (m_diagnosticSummaryLock) {
                    ++m_diagResponseCountDelta;
                    m_diagResponseTimeDelta += responseTime;
                    if (responseTime > m_diagResponseTimeDeltaMax) {
                        m_diagResponseTimeDeltaMax = responseTime;
                    }
                }

                // The request is completed while m_requests is still locked, so its completion
                // code runs under that lock.
                request.ProcessResponse(error);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Wraps each changed native subscription and passes them all to the override at once.
        /// </summary>
        internal unsafe void ProcessSubscriptionsChanged(uint numChanges, conmon_client_subscription** changes) {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: Subscriptions Changed ({0}).", new object[] { numChanges });
            // A zero count gives an empty array, which is still passed to both receivers.
            ClientSubscription[] changedSubscriptions = new ClientSubscription[numChanges];
            for (uint i = 0; i < numChanges; ++i) {
                changedSubscriptions[i] = new ClientSubscription(new IntPtr(changes[i]));
            }

            // The subclass override sees the changes first, then the subscriptions handler's
            // change handler if there is one; both get the same array.
            ProcessSubscriptionChanges(changedSubscriptions);
            m_subscriptionsHandler?.ChangeHandler?.ProcessChanges(changedSubscriptions);
            GC.KeepAlive(this);
        }

        internal void ProcessSocketsChanged() {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: Sockets Changed.");
            // The flag is set here; it is not cleared on this path.
            m_socketsChanged = true;
        }

        internal void ProcessNetworksChanged() {
        }

        internal void ProcessDanteDeviceNameChanged() {
        }

        private unsafe void ConfigureRequestLimit(ClientConfig config) {
            // A null config or a client already past Disconnected is only traced, and the previous
            // limit stays in effect.
            if (config == null) {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Null config.");
            }
            else if (m_connectionState != ClientState.Disconnected) {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Request limit can not be reconfigured once client is connected or connecting.");
            }
            else {
                uint limit = config.RequestLimit;
                uint achievedLimit = Module1.conmon_client_set_request_limit((conmon_client*)m_dapiResourceId, limit);
                // The granted limit is stored even when it differs; for example, asking for 64 and
                // getting 32 traces a warning and ActiveRequestsLimit then reads 32.
                m_activeRequestsLimit = achievedLimit;
                if (achievedLimit == limit) {
                    s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Request limit of {0} was successfully configured.", new object[] { limit });
                }
                else {
                    s_traceSource.TraceEvent(TraceEventType.Warning, 0, "Request limit of {0} required but achieved {1}.", new object[] { limit, achievedLimit });
                }

                GC.KeepAlive(this);
            }
        }

        internal void ProcessDnsDomainNameChanged() {
        }

        internal unsafe void ProcessEvent(conmon_client_event* ev) {
            // Each flag is checked on its own, in a fixed order; for example, flags 67 (64 + 2 +
            // 1) run the domain-changing, domain-changed and max-body-size handlers in that order.
            uint evFlags = Module1.conmon_client_event_get_flags(ev);

            if ((evFlags & DomainChangingFlag) != 0u) {
                HandleDomainChangingEvent();
            }

            if ((evFlags & DomainChangedFlag) != 0u) {
                HandleDomainChangedEvent();
            }

            if ((evFlags & DdmConnectionChangedFlag) != 0u) {
                // The connected flag is read from the client when the event arrives and passed on
                // as a bool.
                HandleDdmConnectionChangedEvent(Module1.conmon_client_get_ddm_is_connected((conmon_client*)m_dapiResourceId) != 0u);
            }

            if ((evFlags & MaxBodySizeChangedFlag) != 0u) {
                HandleMaxBodySizeChangedEvent();
            }

            GC.KeepAlive(this);
        }

        protected virtual void ProcessControlMessage(RxMessage message) {
        }

        internal unsafe void ProcessControlMessage(conmon_message_head* head, conmon_message_body_t* body) {
            RxMessage message = new RxMessage(head, body);
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: Control Message ({0}).", new object[] { message.Head.SourceDeviceId });
            lock (m_diagnosticSummaryLock) {
                // The message is counted before the override runs, even if the override then
                // ignores it.
                ++m_diagControlRecvDelta;
            }

            ProcessControlMessage(message);
        }

        protected virtual void ProcessMonitoringMessage(ChannelType channelType, ChannelDirection channelDirection, RxMessage message) {
        }

        /// <summary>
        /// Messages with the Fenrovo vendor id go to metering or to the vendor handler. Other
        /// vendors' messages go to the override only when they carry a channel type, and messages
        /// with ChannelType.None are only logged. Every message is counted, including ignored ones.
        /// </summary>
        internal unsafe void ProcessMonitoringMessage(ushort channelType, ushort channelDirection, conmon_message_head* head, conmon_message_body_t* body) {
            // Both raw values are cast with no range check, so values outside the enums pass
            // through unchanged.
            ChannelType chType = (ChannelType)channelType;
            ChannelDirection chDirection = (ChannelDirection)channelDirection;
            lock (m_diagnosticSummaryLock) {
                // Counted before any routing, so Fenrovo, other-vendor and ChannelType.None
                // messages are all included in the received total.
                ++m_diagMonitorRecvDelta;
            }

            if (Module1.conmon_vendor_id_equals(Module1.conmon_message_head_get_vendor_id(head), Module1.CONMON_VENDOR_ID_FENROVO) != 0u) {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: Monitoring Message ({0}, {1}).", new object[] { chType, chDirection });
                if (chType == ChannelType.Metering) {
                    // Metering messages go only to ProcessMeteringMessage and never reach the
                    // vendor handler or ProcessMonitoringMessage.
                    ProcessMeteringMessage(chDirection, new MeteringRxMessage(head, body));
                }
                else {
                    // When no handler is set, non-metering Fenrovo messages are dropped without
                    // notice.
                    m_fenrovoVendorMessagesHandler?.ProcessMessage(chType, chDirection, head, body);
                }

                GC.KeepAlive(this);
            }
            else if (chType != ChannelType.None) {
                RxMessage msg = new RxMessage(head, body);
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: PRIRORA Monitoring Message ({0}, {1}, {2}).", new object[] { msg.Head.SourceDeviceId, chType, chDirection });
                ProcessMonitoringMessage(chType, (ChannelDirection)channelDirection, msg);
                GC.KeepAlive(this);
            }
            else {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "RECV: PRIRORA Monitoring Message ({0}, {1}).", new object[] { ChannelType.None, chDirection });
                GC.KeepAlive(this);
            }
        }

        protected static void SetTrace(TraceSource traceSource) {
            // The TraceSource is static, so setting it from any subclass changes the tracing of
            // every Client.
            s_traceSource = traceSource;
        }

        protected virtual void HandleDomainChangedEvent() {
        }

        protected uint ActiveRequestsLimit {
            get {
                return this.m_activeRequestsLimit;
            }
        }

        protected unsafe uint PendingRequestCount {
            get {
                // This is the library's own count of outstanding requests, which can differ from
                // RequestCollectionCount, the managed tracking count.
                uint requests = Module1.conmon_client_requests_pending((conmon_client*)m_dapiResourceId);
                GC.KeepAlive(this);
                return requests;
            }
        }

        protected uint RequestCollectionCount {
            get {
                return m_requests.Count;
            }
        }

        protected List<Request> GetRequestCollection() {
            // The returned list comes straight from the collection and is not locked; callers that
            // walk it while responses arrive must lock on their own.
            return m_requests.Requests;
        }

        protected unsafe void CancelRequest(Request request, [MarshalAs(UnmanagedType.U1)]bool isTimeOut) {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "CancelRequest: cancelling {0}.", new object[] { request });
            lock (m_requests) {
                // The library is told to cancel first; the request is then removed and completed
                // under the same lock the response path uses, so it is completed once.
                Module1.conmon_client_request_cancel((conmon_client*)m_dapiResourceId, request.Id);
                m_requests.Remove(request);
                // The caller's flag only picks which code the request completes with:
                // AUD_ERR_TIMEDOUT for a timeout, AUD_ERR_CANCELLED otherwise.
                Result code = isTimeOut ? Result.AUD_ERR_TIMEDOUT : Result.AUD_ERR_CANCELLED;
                request.ProcessResponse(code);
            }

            GC.KeepAlive(this);
        }

        protected unsafe ushort MaxSubscriptions {
            get {
                ushort subscriptions = Module1.conmon_client_max_subscriptions((conmon_client*)m_dapiResourceId);
                GC.KeepAlive(this);
                return subscriptions;
            }
        }

        protected unsafe ushort NumSubscriptions {
            get {
                ushort n = 0;
                conmon_client* pThis = (conmon_client*)m_dapiResourceId;

                // Every slot from 0 to the library's maximum is checked, and occupied slots are
                // counted rather than read from a stored count.
                for (int i = 0, maxS = Module1.conmon_client_max_subscriptions(pThis); i < maxS; ++i) {
                    if (Module1.conmon_client_subscription_at_index(pThis, (ushort)i) != null) {
                        n = (ushort)(n + 1u);
                    }
                }

                GC.KeepAlive(this);
                return n;
            }
        }

        protected unsafe List<ClientSubscription> AllSubscriptions {
            get {
                List<ClientSubscription> subs = new List<ClientSubscription>();
                conmon_client* pThis = (conmon_client*)m_dapiResourceId;

                for (int i = 0, maxS = Module1.conmon_client_max_subscriptions(pThis); i < maxS; ++i) {
                    // Empty slots are skipped, so list positions do not match slot indexes.
                    conmon_client_subscription* pSub = Module1.conmon_client_subscription_at_index(pThis, (ushort)i);
                    if (pSub != null) {
                        IntPtr s = new IntPtr(pSub);
                        subs.Add(new ClientSubscription(s));
                    }
                }

                GC.KeepAlive(this);
                return subs;
            }
        }

        protected ClientSubscription GetSubscription(ChannelType channelType, string deviceName) {
            // The lookup is left to ClientSubscription, which gets the native handle, channel and
            // name.
            return new ClientSubscription(m_dapiResourceId, channelType, deviceName);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool IsGloballySubscribedOnChannel(ChannelType channelType) {
            // Any non-zero value from the library means subscribed.
            bool result = Module1.conmon_client_is_subscribed_global((conmon_client*)m_dapiResourceId, (ushort)channelType) != 0u;
            GC.KeepAlive(this);
            return result;
        }

        protected uint ControlMessageTimeoutMs {
            get {
                return this.m_controlMessageTimeoutMs;
            }
            set {
                this.m_controlMessageTimeoutMs = value;
            }
        }

        /// <summary>
        /// The client's subscriptions, through which subscription requests can also be made; null
        /// when the library refused the client.
        /// </summary>
        protected ClientSubscriptionsHandler SubscriptionsHandler {
            get {
                return m_subscriptionsHandler;
            }
        }

        /// <summary>
        /// Connects the client, as AutoConnect does, and completes the request with the result.
        /// </summary>
        protected void EnableClientAutoConnect(BlankRequest request) {
            // When the client is not Disconnected, AutoConnect returns success without calling the
            // library, so the request completes with success.
            request.ProcessResponse(AutoConnect());
        }

        protected internal unsafe void Subscribe(SubscriptionRequest request) {
            void* id = null;
            // Every submit method passes the shared OnClientRequestResponse callback and gets a
            // request id back through id; SubmitRequest then matches that id against later
            // responses.
            uint hr = Module1.conmon_client_subscribe((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, (ushort)request.Channel, request.DeviceNameChars);
            SubmitRequest(request, hr, id, "Subscribe");
        }

        protected internal unsafe void Unsubscribe(SubscriptionRequest request) {
            void* id = null;
            uint hr = Module1.conmon_client_unsubscribe((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, (ushort)request.Channel, request.DeviceNameChars);
            SubmitRequest(request, hr, id, "Unsubscribe");
        }

        protected internal unsafe void GlobalSubscribe(GlobalSubscriptionRequest request) {
            void* id = null;
            uint hr = Module1.conmon_client_subscribe_global((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, (ushort)request.Channel);
            SubmitRequest(request, hr, id, "GlobalSubscribe");
        }

        protected internal unsafe void GlobalUnsubscribe(GlobalSubscriptionRequest request) {
            void* id = null;
            uint hr = Module1.conmon_client_unsubscribe_global((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, (ushort)request.Channel);
            SubmitRequest(request, hr, id, "GlobalUnsubscribe");
        }

        /// <summary>
        /// Asks for the control messages sent to this client to be passed on (true) or not (false).
        /// </summary>
        protected unsafe void RegisterForControlMessages(ValueRequest<bool> request) {
            void* id = null;
            // The bool is sent as 1 or 0.
            uint hr = Module1.conmon_client_register_control_messages((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, request.Value ? 1u : 0u);
            SubmitRequest(request, hr, id, "RegisterForControlMessages");
        }

        protected unsafe void RegisterForMonitoringMessages(MonitoringMessageRequest request) {
            void* id = null;
            // Channel, direction and the on/off status are all passed in one call; status is sent
            // as 1 or 0.
            uint hr = Module1.conmon_client_register_monitoring_messages((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, (ushort)request.Channel, (ushort)request.Direction, request.Status ? 1u : 0u);
            SubmitRequest(request, hr, id, "RegisterForMonitoringMessages");
        }

        /// <summary>
        /// Sends the request's message to its destination device, waiting for an answer for the
        /// client's control message timeout.
        /// </summary>
        protected unsafe void SendControlMessage(TxMessageRequest request) {
            TxMessage message = request.Message;
            conmon_vendor_id_t vendorId;
            // The vendor id is copied to a stack struct so the native call gets a stable pointer.
            message.VendorId.CopyToUnmanaged(&vendorId);
            byte[] body = message.Payload.Data;
            void* id = null;
            uint hr;
            // The body array stays pinned only for the call; the library gets the length as a
            // ushort, so the body should stay below 65536 bytes.
            fixed (byte* bodyBytes = body) {
                // The timeout in ms is multiplied by 1000 as a uint, so 2000 becomes 2000000; the
                // product fits in a uint only up to 4294967.
                hr = Module1.conmon_client_send_control_message((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, message.DestinationDeviceNameChars, &vendorId, bodyBytes, (ushort)body.Length, m_controlMessageTimeoutMs * 1000u);
            }
            SubmitRequest(request, hr, id, "SendControlMessage");
        }

        protected unsafe void SendMonitoringMessage(TxMessageRequest request, ChannelType channelType) {
            TxMessage message = request.Message;
            conmon_vendor_id_t vendorId;
            message.VendorId.CopyToUnmanaged(&vendorId);
            byte[] body = message.Payload.Data;
            void* id = null;
            uint hr;
            fixed (byte* bodyBytes = body) {
                hr = Module1.conmon_client_send_monitoring_message((conmon_client*)m_dapiResourceId, Module1.OnClientRequestResponse, &id, (ushort)channelType, &vendorId, bodyBytes, (ushort)body.Length);
            }
            SubmitRequest(request, hr, id, "SendMonitoringMessage");
        }

        /// <summary>
        /// Tracks a request the library took until its response arrives; a request it refused is
        /// completed at once with the refusal.
        /// </summary>
        private unsafe void SubmitRequest(Request request, uint hr, void* id, string name) {
            // A refused request is completed at once with the library's code and never enters
            // m_requests, so no response or cancel can reach it.
            if (hr != 0u) {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} failed: {1}", new object[] { name, Module1.ResultToString((Result)hr) });
                request.ProcessResponse(hr);
            }
            else {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SEND: {0} {1}.", new object[] { name, request });
                lock (m_requests) {
                    // The id, start time and entry are set together under the lock
                    // ProcessRequestResponse takes, so a response found there already has its
                    // timestamp for the Age calculation.
                    request.Id = id;
                    request.InitialiseTimestamp();
                    m_requests.Add(request);
                }
            }
            GC.KeepAlive(this);
        }

        protected virtual void ProcessSubscriptionChanges(ClientSubscription[] changedSubscriptions) {
        }

        protected virtual void ProcessMeteringMessage(ChannelDirection channelDirection, MeteringRxMessage message) {
        }

        protected virtual unsafe void HandleStateChanged(ClientState oldState) {
            ClientState connectionState = m_connectionState;

            // When the client reaches Connected, both shared body-size limits and the server
            // version are read again from the library.
            if (connectionState == ClientState.Connected) {
                s_controlMessageMaxBodySize = (uint)Module1.conmon_client_control_message_max_body_size((conmon_client*)m_dapiResourceId);
                s_monitoringMessageMaxBodySize = (uint)Module1.conmon_client_monitoring_message_max_body_size((conmon_client*)m_dapiResourceId);
                Version ver = ServerVersion;
                s_traceSource.TraceInformation("ConMon server v" + ver);
            }

            // Requests are cancelled only when leaving Connected; moving between other states
            // leaves tracked requests in place.
            if (oldState == ClientState.Connected) {
                lock (m_requests) {
                    List<Request> requests = m_requests.All;
                    if (requests.Count > 0) {
                        s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleStateChanged: cancelling {0} requests because client is in state {1}.", new object[] {
                        requests.Count, m_connectionState });
                    }

                    foreach (Request request in requests) {
                        // CancelRequest takes the m_requests lock again, which works because the
                        // lock can be re-entered on the same thread; each request completes with
                        // AUD_ERR_CANCELLED.
                        CancelRequest(request, false);
                    }

                    // After the managed cancels the library's own pending count is checked, and
                    // anything left is traced as an error.
                    if (PendingRequestCount != 0u) {
                        s_traceSource.TraceEvent(TraceEventType.Error, 0, "HandleStateChanged: client still has {0} pending requests", new object[] {
                        PendingRequestCount });
                    }
                }
            }

            GC.KeepAlive(this);
        }
        protected virtual void HandleDomainChangingEvent() {
        }

        protected virtual void HandleDdmConnectionChangedEvent([MarshalAs(UnmanagedType.U1)]bool ddmIsConnected) {
        }

        protected void DiagnosticSummary() {
            // A second call while the loop runs returns at once, so only one caller runs the loop.
            if (m_runDiagnosticSummary) {
                return;
            }

            // The first period starts now, so the first report is written straight away and later
            // ones follow every 15000 ms.
            ulong now = Win32.GetTickCount64();
            uint period = (uint)15000;
            m_runDiagnosticSummary = true;
            while (m_runDiagnosticSummary) {

                ulong nowTime = Win32.GetTickCount64();
                // Until the tick count reaches the next period start, the loop goes round again
                // without sleeping or taking the lock.
                if(nowTime < now)
                    continue;
                // The whole report and the reset happen under the counters' lock, so no counter
                // update falls between reading a value and setting it to zero.
                lock (m_diagnosticSummaryLock) {
                    StringBuilder diag = new StringBuilder();

                    diag.AppendLine();

                    diag.Append("Type      Sent              Recv").AppendLine();

                    {
                        uint dctrlSentDelta = m_diagControlSentDelta;
                        uint diagControlSent = m_diagControlSentTotal + dctrlSentDelta;
                        uint diagControlRecv = m_diagControlRecvTotal + m_diagControlRecvDelta;
                        diag.Append("Ctrl      ").AppendFormat("{0,4}", dctrlSentDelta).Append(" (").AppendFormat("{0,9}", diagControlSent).Append(")").Append("  ")
                                                  .AppendFormat("{0,4}", m_diagControlRecvDelta).Append(" (").AppendFormat("{0,9}", diagControlRecv).Append(")").AppendLine();
                    }
                    {
                        uint diagMonitoringSentDelta = m_diagMonitorSentDelta;
                        uint diagMonitoringSent = m_diagMonitorSentTotal + diagMonitoringSentDelta;
                        uint diagMonitoringRecv = m_diagMonitorRecvTotal + m_diagMonitorRecvDelta;
                        diag.Append("Mon       ").AppendFormat("{0,4}", diagMonitoringSentDelta).Append(" (").AppendFormat("{0,9}", diagMonitoringSent).Append(")").Append("  ")
                                .AppendFormat("{0,4}", m_diagMonitorRecvDelta).Append(" (").AppendFormat("{0,9}", diagMonitoringRecv).Append(")").AppendLine();
                    }

                    uint diagResponseCountDelta = m_diagResponseCountDelta;
                    // A period with no responses reports a mean of 0 instead of dividing by zero;
                    // for example, 3 responses totalling 450 give 150.
                    uint diagResponseTimeMean = (diagResponseCountDelta > 0) ? m_diagResponseTimeDelta / diagResponseCountDelta : 0;
                    uint diagResponseCountTotal = m_diagResponseCountTotal + diagResponseCountDelta;
                    // The response time total is folded in here as the report is built, while the
                    // response count total is folded in with the other counters at the end of the
                    // period.
                    uint diagResponseTimeTotal = m_diagResponseTimeTotal += m_diagResponseTimeDelta;
                    uint diagResponseTimeTotalMean = (diagResponseCountTotal > 0) ? diagResponseTimeTotal / diagResponseCountTotal : 0;
                    uint diagResponseTimeDeltaMax = m_diagResponseTimeDeltaMax;
                    uint diagResponseTimeMax = m_diagResponseTimeMax;
                    // The all-time maximum becomes the larger of the period's maximum and the
                    // previous all-time maximum.
                    uint m = (diagResponseTimeDeltaMax > diagResponseTimeMax) ? diagResponseTimeDeltaMax : diagResponseTimeMax;
                    diag.Append("Response  ").AppendFormat("{0,4}", diagResponseCountDelta).Append(" (").AppendFormat("{0,9}", diagResponseCountTotal).Append(")").AppendLine();

                    diagResponseTimeMax = m_diagResponseTimeMax = m;

                    uint diagControlSentDelta = m_diagControlSentDelta;
                    // Control latency is averaged over control messages sent, in the same way as
                    // response time.
                    uint diagControlLatencyMean = (diagControlSentDelta > 0) ? m_diagControlLatencyDeltaTotal / diagControlSentDelta : 0;
                    uint diagControlSentTotal = m_diagControlSentTotal + diagControlSentDelta;
                    uint diagControlLatencyTotal = m_diagControlLatencyTotal += m_diagControlLatencyDeltaTotal;
                    uint diagControlLatencyTotalMean = (diagControlSentTotal > 0) ? diagControlLatencyTotal / diagControlSentTotal : 0;
                    uint diagControlLatencyDeltaMax = m_diagControlLatencyDeltaMax;
                    uint diagControlLatencyMax = m_diagControlLatencyMax;
                    uint n = (diagControlLatencyDeltaMax > diagControlLatencyMax) ? diagControlLatencyDeltaMax : diagControlLatencyMax;
                    diagControlLatencyMax = m_diagControlLatencyMax = n;


                    diag.AppendLine();
                    diag.Append("Latency/ms  Mean          Max").AppendLine();
                    diag.Append("Send Ctrl   ").AppendFormat("{0,4}", diagControlLatencyMean).Append(" (").AppendFormat("{0,5}", diagControlLatencyTotalMean).Append(")").Append("  ")
                        .AppendFormat("{0,4}", m_diagControlLatencyDeltaMax).Append(" (").AppendFormat("{0,5}", m_diagControlLatencyMax).Append(")").AppendLine();
                    diag.Append("Response    ").AppendFormat("{0,4}", diagResponseTimeMean).Append(" (").AppendFormat("{0,5}", diagResponseTimeTotalMean).Append(")").Append("  ")
                        .AppendFormat("{0,4}", m_diagResponseTimeDeltaMax).Append(" (").AppendFormat("{0,5}", m_diagResponseTimeMax).Append(")").AppendLine();

                    // The report is traced as one Information event covering the current period
                    // and, in brackets, the running totals.
                    s_traceSource.TraceEvent(TraceEventType.Information, 0, diag.ToString());

                    // End of period

                    m_diagControlSentTotal += m_diagControlSentDelta;
                    m_diagControlRecvTotal += m_diagControlRecvDelta;
                    m_diagMonitorSentTotal += m_diagMonitorSentDelta;
                    m_diagMonitorRecvTotal += m_diagMonitorRecvDelta;
                    m_diagResponseCountTotal += m_diagResponseCountDelta;

                    // Only the Delta fields are reset, while totals and all-time maxima carry over
                    // to the next period.
                    m_diagControlSentDelta = 0;
                    m_diagControlRecvDelta = 0;
                    m_diagMonitorSentDelta = 0;
                    m_diagMonitorRecvDelta = 0;
                    m_diagControlLatencyDeltaTotal = 0;
                    m_diagControlLatencyDeltaMax = 0;
                    m_diagResponseCountDelta = 0;
                    m_diagResponseTimeDelta = 0;
                    m_diagResponseTimeDeltaMax = 0;
                }

                // The period start moves on by exactly 15000 ms, so when a round ends late the
                // next reports follow without waiting until the schedule catches up.
                now += period;
            }

            // The flag is cleared again on the way out, so a later call can start a new loop.
            m_runDiagnosticSummary = false;
        }

        protected void StopDiagnosticSummary() {
            // Only the flag is cleared, so the running loop ends at its next check and the caller
            // of this method does not wait for that.
            m_runDiagnosticSummary = false;
        }


        private unsafe void ReleaseNativeClient() {
            // The zero check makes release happen once, so a second Dispose, or one after a failed
            // constructor, does nothing native.
            if (m_dapiResourceId != IntPtr.Zero) {
                conmon_client* pResource = (conmon_client*)m_dapiResourceId;
                    // The native client is deleted before the registry entry is removed and the
                    // handle cleared.
                    Module1.conmon_client_delete(pResource);
                    Instances.Deregister(m_dapiResourceId);
                    m_dapiResourceId = IntPtr.Zero;
            }
            GC.KeepAlive(this);
        }

        private unsafe void HandleMaxBodySizeChangedEvent() {
            // Like the Connected path of HandleStateChanged, this overwrites the static limits
            // that all clients share.
            s_controlMessageMaxBodySize = (uint)Module1.conmon_client_control_message_max_body_size((conmon_client*)m_dapiResourceId);
            s_monitoringMessageMaxBodySize = (uint)Module1.conmon_client_monitoring_message_max_body_size((conmon_client*)m_dapiResourceId);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Each subclass provides its own name.
        /// </summary>
        public abstract string Name { get; }
    }
}
