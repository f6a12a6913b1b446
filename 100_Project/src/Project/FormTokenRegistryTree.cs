/*
 * Receives work requests from the project service for one project client and sends back the
 * replies. ExecuteWorkRequest runs each request against ProjectClient, at the priority the request
 * asks for when one is given. It then queues the reply on callbackQueue, and the queued reply
 * calls LoadWindow. The local subclass hands replies straight to an in-process ProjectService and
 * subscribes on the first ready-state change. The networked subclass connects through a duplex
 * managed client, subscribes whenever the connection comes up and falls back to local command mode
 * on failure. It reports each connection result through parentVersion. The factory classes create
 * a handler per client component type. The one shown here, for ProcessCtrl, always returns the
 * networked handler.
 */
namespace Project {
    using System;
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.NetworkConnectedClientManagerLib;
    using PRIRORA.NetworkConnectionManagerLib;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using Utils;

    /// <summary>
    /// Base handler for project service callbacks.
    /// </summary>
    public abstract class FormTokenRegistryTree : IProjectServiceCallback {
        /// <summary>
        /// Queue on which replies to work requests are sent.
        /// </summary>
        private readonly ReferenceConverterStubLoader callbackQueue;

        /// <summary>
        /// This delegate is invoked through QuoteSymbol with the connection availability flag. It
        /// may be null, in which case nothing is notified.
        /// </summary>
        public OptionsContextRegistryTree parentVersion;

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProjectServiceCallbackHandler", SourceLevels.Error, true, false);

        private StreamSetRegistryTree projectClient;

        protected FormTokenRegistryTree(StreamSetRegistryTree client) {
            ProjectClient = client;
            // Replies are handed to this queue, which is created at BelowNormal thread priority,
            // instead of being sent from the thread that executed the request.
            callbackQueue = new ReferenceConverterStubLoader("Project Service Callback Q", s_trace, ThreadPriority.BelowNormal);
        }

        protected StreamSetRegistryTree ProjectClient {
            get {
                return projectClient;
            }

            private set {
                projectClient = value;
            }
        }

        public abstract void NavigateSolution();

        public abstract void SplitStore();

        void IProjectServiceCallback.ExecuteWorkRequest(ClientWorkRequest data) {
            ThreadPriority? changedPriority = null;

            // The thread's own priority is saved only when the request carries a priority. This
            // lets the finally block restore exactly the value that was changed.
            if (data.Priority != null) {
                changedPriority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = data.Priority.Value;

                s_trace.TraceEvent(TraceEventType.Verbose, 0, "ExecuteWorkRequest: Change priority to {0} (ARGS {1})", data.Priority.Value, data);
            }

            try {
                // If Execute throws, the finally block still restores the priority. The exception
                // then propagates, so no reply is queued for that request.
                data.Execute(ProjectClient);
            }
            finally {
                if (changedPriority != null) {
                    Thread.CurrentThread.Priority = changedPriority.Value;

                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "ExecuteWorkRequest: Restore priority (ARGS {0})", data);
                }
            }

            // The lambda captures the executed request, so the reply carries any results that
            // Execute put into it.
            callbackQueue.UnregisterEditor(() => LoadWindow(data));
        }

        void IProjectServiceCallback.PingClient(string pingId) {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "PingClient for {0} with {1}", ProjectClient, pingId);
        }

        protected abstract void LoadWindow(ClientWorkRequest request);

        protected void QuoteSymbol(bool flag) {
            try {
                // The delegate is copied to a local first. A handler removed between the null
                // check and the call therefore cannot cause a null invocation.
                OptionsContextRegistryTree handler = parentVersion;
                if (handler != null) {
                    handler(flag);
                }
            }
            catch (Exception e) {
                // Exceptions thrown by subscribers are logged and swallowed, so a faulty handler
                // cannot break the connection-state handling that called this.
                s_trace.TraceEvent(TraceEventType.Error, 0, "CallConnectionAvailabilityChanged threw: {0}", e);
            }
        }
    }













    /// <summary>
    /// Project service callback handler for a client local to the server.
    /// </summary>
    class DiskTypeRegistryTree : FormTokenRegistryTree {
        private readonly ProjectService projectService;

        private bool subscribed;

        public DiskTypeRegistryTree(StreamSetRegistryTree clientDetails, ProjectService projectService)
        : base(clientDetails) {
            // Only AudioMixer clients may use this in-process handler. Any other type throws at
            // construction.
            if (clientDetails.Details.Type != ComponentType.AudioMixer) {
                throw new InvalidOperationException("Non-audio server clients should not be local to server");
            }

            this.projectService = projectService;

            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void NavigateSolution() {
            s_trace.TraceEvent(TraceEventType.Error, 0, "DisconnectFromService not implemented for local client");
        }

        public override void SplitStore() {
            s_trace.TraceEvent(TraceEventType.Error, 0, "ConnectToService not implemented for local client");
        }

        /// <summary>
        /// Replies go through the service's explicit IProjectService implementation, with the
        /// client's UniqueId as the key.
        /// </summary>
        protected override void LoadWindow(ClientWorkRequest request) {
            ((IProjectService)projectService).ReturnRequestReply(ProjectClient.UniqueId, request);
        }

        private void OnReadyStateChanged(object obj, EventArgs args) {
            // The flag limits registration with the service to the first ready-state change. Later
            // changes do nothing.
            if (!subscribed) {
                subscribed = true;
                projectService.RebuildOptions(ProjectClient, this);
            }
        }
    }















    /// <summary>
    /// Project service callback handler for a client connected over the network.
    /// </summary>
    public class ComponentStreamRegistryTree : FormTokenRegistryTree {
        private ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback> managedClient;

        /// <summary>
        /// The constant is not read anywhere in this class.
        /// </summary>
        private const int keywordsCount = 1;

        /// <summary>
        /// The managed client is created before either event is hooked, because both handlers use
        /// ManagedClient.
        /// </summary>
        public ComponentStreamRegistryTree(StreamSetRegistryTree clientDetails, NetworkComponentType serverType) : base(clientDetails) {
            ManagedClient = new ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback>(
                this,
                serverType,
                typeof(IProjectService).ToString(),
                true,
                WindowTokenRegistryTree.DetachBookmark());

            ManagedClient.ConnectionStateHasChanged += OnClientConnectionStateChanged;
            // Each ready-state change restarts connecting through SplitStore. The subscription
            // itself happens later, in OnClientConnectionStateChanged.
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void NavigateSolution() {
            // Every method here takes the ManagedClient lock before ManagedClient.ClientLock.
            // Taking them in the other order elsewhere could deadlock against these methods.
            lock (ManagedClient) {
                bool state = ManagedClient.Connected();
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "DisconnectFromService called: currently {0}", state ? "Connected" : "Disconnected");

                // The client unsubscribes only while connected, and only then is it switched to
                // local command mode. Failures in either step are logged at verbose level only.
                if (state) {
                    try {
                        lock (ManagedClient.ClientLock) {
                            ManagedClient.Client.Unsubscribe(ProjectClient.UniqueId);
                        }

                        ((IProjectClient)ProjectClient).NotifyCommandModeChange(CommandMode.Local);
                    }
                    catch (Exception e) {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "DisconnectFromService: exception {0}", e);
                    }
                }
            }

            // StopConnecting runs whether or not the client was connected, and outside the lock.
            ManagedClient.StopConnecting();
        }

        public override void SplitStore() {
            ManagedClient.StartConnecting();
        }

        private void OnReadyStateChanged(object obj, EventArgs args) {
            SplitStore();
        }

        private ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback> ManagedClient {
            get {
                return managedClient;
            }

            set {
                managedClient = value;
            }
        }

        /// <summary>
        /// Subscribes to the project service when connected, otherwise switches the client to local mode.
        /// </summary>
        private void OnClientConnectionStateChanged(object param, ConnectionStateChangedEventArgs evArgs) {
            bool connectionResult;

            lock (ManagedClient) {
                connectionResult = ManagedClient.Connected();

                // A successful connection leads to a subscription. A lost connection switches the
                // client to local command mode.
                if (connectionResult) {
                    s_trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "OnClientConnectionStateChanged with {0} from {1}",
                        ProjectClient.UniqueId,
                        ProjectClient.Details);

                    // subscribe to project service.
                    try {
                        var cltPart = new ClientSubscriptionData();

                        cltPart.AppType = ProjectClient.Details.Type;
                        cltPart.MacAddr = ProjectClient.Details.MacAddress;
                        cltPart.IpAddr = Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();
                        cltPart.MachineName = ProjectClient.Details.MachineName;
                        cltPart.ProcessId = ProjectClient.Details.ProcessId;
                        // The subscription always reports version 1. Its IP address comes from the
                        // host's main address, not from the client details.
                        cltPart.Version = 1;
                        cltPart.NetworkGroup = ProjectClient.Details.NetworkGroup;
                        cltPart.NetworkIndex = ProjectClient.Details.NetworkIndex;

                        ClientSubscriptionData subscription = cltPart;

                        lock (ManagedClient.ClientLock) {
                            ManagedClient.Client.Subscribe(ProjectClient.UniqueId, subscription);
                        }
                    }
                    catch (Exception e) {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "OnClientConnectionStateChanged: exception {0}", e);
                        // A failed subscription is reported as unavailable, even though the
                        // transport says it is connected.
                        connectionResult = false;
                        ((IProjectClient)ProjectClient).NotifyCommandModeChange(CommandMode.Local);
                    }
                }
                else {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionStateChanged: Comms down for Project Client");
                    ((IProjectClient)ProjectClient).NotifyCommandModeChange(CommandMode.Local);
                }
            }

            // Listeners are notified outside the lock, so a handler that calls back into this
            // object cannot block on ManagedClient.
            QuoteSymbol(connectionResult);
        }

        protected override void LoadWindow(ClientWorkRequest request) {
            lock (ManagedClient) {
                // The reply is sent only while connected. Otherwise it is dropped and an error is
                // logged. A send failure also switches the client to local command mode.
                if (ManagedClient.Connected()) {
                    try {
                        lock (ManagedClient.ClientLock) {
                            ManagedClient.Client.ReturnRequestReply(ProjectClient.UniqueId, request);
                        }
                    }
                    catch (Exception e) {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "SendRequestReplyToServer: exception {0}", e);
                        ((IProjectClient)ProjectClient).NotifyCommandModeChange(CommandMode.Local);
                    }
                }
                else {
                    // Project service client is NOT connected, so log an error.
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SendRequestReplyToServer: Comms failure for Project Client");
                }
            } // end lock
        }
    }














    /// <summary>
    /// Base for project service client factories of one component type.
    /// </summary>
    public abstract class ServerSiteRegistryTree {
        private ComponentType clientComponentType;

        /// <summary>
        /// Each factory supplies its own list of strings. Callers cannot tell from this class what
        /// the entries mean.
        /// </summary>
        public abstract System.Collections.Generic.List<string> TestStream { get; }

        public abstract FormTokenRegistryTree DetachBookmark(DockingPaneTokenRegistryTree handle, StreamSetRegistryTree clientDetails);

        public abstract void JoinAspect(StreamSetRegistryTree clientMachine);

        protected ServerSiteRegistryTree(ComponentType type) {
            ClientComponentType = type;
        }

        public ComponentType ClientComponentType {
            get {
                return clientComponentType;
            }

            private set {
                clientComponentType = value;
            }
        }
    }


    public class AspectResolverRegistryTree : ServerSiteRegistryTree {
        public AspectResolverRegistryTree()
        : base(ComponentType.ProcessCtrl) {
        }

        /// <summary>
        /// A new list holding only "Misc" is built on every read, so callers may change it without
        /// affecting later reads.
        /// </summary>
        public override System.Collections.Generic.List<string> TestStream {
            get {
                var list = new System.Collections.Generic.List<string>();
                list.Add("Misc");
                return list;
            }
        }

        /// <summary>
        /// Return comms instance used to talk to the server.
        /// </summary>
        public override FormTokenRegistryTree DetachBookmark(DockingPaneTokenRegistryTree infoView, StreamSetRegistryTree clientInfo) {
            // The infoView argument is not used. Every client gets a networked handler aimed at
            // the server type that MyAudioServerType returns.
            return new ComponentStreamRegistryTree(clientInfo, ConnectionUtilities.MyAudioServerType());
        }

        public override void JoinAspect(StreamSetRegistryTree clientMachine) {
            // No special processing required.
        }
    }
}
