using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerInterface;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerClientLib
{
    /// <summary>
    /// One assigner's connection to the AssignerService of a server location: subscribes to the
    /// service, batches proxy control work and input to it, and hands its callbacks to the
    /// assigner that owns the client.
    /// </summary>
    public class AssignerClient
    {
        readonly ISupportsAssignerClient m_assigner;
        readonly ServerLocation m_serverLocation;
        readonly EndpointConnectionData m_clientDetails;
        readonly ConnectedDuplexManagedClient<IAssignerService, IAssignerServiceCallback> m_connection;
        readonly SeverityTraceSource m_traceSource;
        readonly InputBatcher m_inputBatcher;
        readonly PcQueue m_connectionChangedQueue;
        readonly Timer m_connectionTimer;
        readonly TimeSpan m_timeBetweenKeepAlives = TimeSpan.FromSeconds(2);
        readonly object m_sequenceNumberMonitor = new object();
        readonly string m_nameForCommand;
        readonly bool m_disableInputTimeout;
        ServerConnectionStatus m_serverStatus = ServerConnectionStatus.Disconnected;
        string m_serverMachineName = "";
        string m_serverMacAddress = "";
        int m_lastSequenceNumber;
        int? m_serviceVersion;
        long m_serverTickOffset;
        int m_resynchronising;

        public AssignerClient(ServerLocation serverLocation, ISupportsAssignerClient assigner, ComponentType type, HostNetworkInfo netInfo,
            NetworkComponentType connectToComponent, bool disableInputTimeout)
        {
            var name = ComponentTypeEx.ShortEnumName(type).ToLower() + "_" + serverLocation;

            m_nameForCommand = "Client_" + name;
            m_traceSource = new SeverityTraceSource("AssignerClient_" + name);
            m_disableInputTimeout = disableInputTimeout;
            m_serverLocation = serverLocation;
            m_assigner = assigner;

            netInfo.RegisterAndGetCurrentIpAddress(UpdateIpAddress, out var thisHost);
            m_clientDetails = new EndpointConnectionData(type, Environment.MachineName)
            {
                EndpointNetworkComponentType = connectToComponent.ToString(),
                EndPointIpAddress = thisHost,
                EndpointUserName = Environment.MachineName
            };

            m_connectionChangedQueue = new PcQueue("AssignerClient Connection Change notifier " + name, m_traceSource, ThreadPriority.Normal);
            m_inputBatcher = new InputBatcher(this, m_traceSource);

            m_connection = new ConnectedDuplexManagedClient<IAssignerService, IAssignerServiceCallback>(
                new CallbackHandler(this), connectToComponent, typeof(IAssignerService).ToString(), true, PRIRORA.NetworkUtils.Platform.DefaultBindings.GetLargeMessageServiceBindings());
            m_connection.SynchronizationContextForClient = new AssignerSyncronisationContext($"WCF client thread for \"{serverLocation}\"");
            m_connection.BehaviorReplacer = new PRIRORA.NetworkUtils.Platform.ProtoBufBehaviourReplacer();

            m_connection.PrepareForDisconnect += OnPrepareForDisconnect;
            m_connection.ConnectionStateHasChanged += OnConnectionStateHasChanged;

            m_connection.StartConnecting();

            m_connectionTimer = new Timer(TellServerWeAreAlive, null, m_timeBetweenKeepAlives, Timeout.InfiniteTimeSpan);
        }

        #region Properties
        public string CommandLevelName => m_nameForCommand;
        public ServerLocation ServerLocationFromClient => m_serverLocation;
        public string Name => m_clientDetails.EndpointMachineName;
        public string DiagName => $"{m_serverMachineName}|{m_serverLocation}";
        /// <summary>
        /// Reports 1 while no version is known: before subscribing, after unsubscribing or after a
        /// failed query.
        /// </summary>
        public int ServiceVersion => m_serviceVersion ?? 1;
        #endregion

        #region Events
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<ClientReassignmentInfoEventArgs> ServiceReassignmentStatusChanged;

        public class ClientReassignmentInfoEventArgs : EventArgs
        {
            public bool ConnectedLocally { get; set; }
            public bool ReassignmentInProgress { get; set; }
        }

        public class ConnectionChangedEventArgs : EventArgs
        {
            public string Address { get; set; }
            public bool Connected { get; set; }
            public string EndpointMacAddress { get; set; }
        }
        #endregion

        public void DisableInputtimout()
        {
            m_inputBatcher.DisableInputTimeout();
        }

        public void EnableInputTimoutAfterDelay()
        {
            m_inputBatcher.EnableInputTimeout();
        }

        /// <summary>
        /// Is the client connected with the service and subscribed to it.
        /// </summary>
        public bool ConnectedAndSubscribed()
        {
            lock (m_connection)
            {
                return m_connection.Connected() && m_serverStatus == ServerConnectionStatus.ConnectedSuccessfully;
            }
        }

        /// <summary>
        /// -1 skips the check. Any other number that does not follow the last one is logged and
        /// still taken as the new last number.
        /// </summary>
        public void CheckSequence(int sequenceNo)
        {
            lock (m_sequenceNumberMonitor)
            {
                if (sequenceNo != -1)
                {
                    if (sequenceNo != m_lastSequenceNumber + 1)
                    {
                        m_traceSource.TraceEvent(TraceEventType.Error, 0, "out-of-sequence number: this {0} last {1}", sequenceNo, m_lastSequenceNumber);
                    }
                    m_lastSequenceNumber = sequenceNo;
                }
            }
        }

        #region Calls to the service
        /// <summary>
        /// Calls the server at once; returns -1 when not connected and subscribed.
        /// </summary>
        public int CreateProxyControl(int functionHandle, FunctionId functionId)
        {
            var createdProxyControlHandle = -1;
            try
            {
                lock (m_connection)
                {
                    if (ConnectedAndSubscribed())
                    {
                        lock (m_connection.ClientLock)
                        {
                            createdProxyControlHandle = m_connection.Client.CreateProxyControl(m_clientDetails.InstanceId, functionHandle, functionId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed calling CreateProxyControl on server {0} for function {1}: {2}", m_serverLocation, functionId, e);
                throw;
            }
            return createdProxyControlHandle;
        }

        public void CreateProxyControlBatch(int functionHandle, FunctionId functionId)
        {
            m_inputBatcher.Add(new CreateProxyControlBatchElem(functionHandle, new FunctionId(functionId)));
        }

        public void ExpireProxyControlBatch(int controlHandle, int functionHandle, FunctionId functionId)
        {
            m_inputBatcher.Add(new EpireProxyControlBatchElem(controlHandle, functionHandle, new FunctionId(functionId)));
        }

        /// <summary>
        /// The value is cloned, so the caller may reuse its args before the batch is sent.
        /// </summary>
        public void SendProxyInputBatch(int controlHandle, ValueEventArgs value)
        {
            var i = SendProxyInputBatchElem.MemoryPool.Get();
            i.ControlHandle = controlHandle;
            i.Value = (ValueEventArgs)value.Clone();
            m_inputBatcher.Add(i);
        }

        public void MakeAssignmentBatch(FunctionId functionId, AssignerFunctionLocation functionLocation, ControlId controlId)
        {
            m_inputBatcher.Add(new MakeAssignmentBatchElem { FunctionId = new FunctionId(functionId), FunctionLocation = functionLocation, ControlId = new ControlId(controlId) });
        }
        #endregion

        #region Connection
        void UpdateIpAddress(object sender, IpAddressChangeEventArgs e)
        {
            m_clientDetails.EndPointIpAddress = e.NewIpAddress;
        }

        /// <summary>
        /// Subscribes to (or unsubscribes from) the service; a subscribe also fetches the service version.
        /// </summary>
        void UpdateServerStatus(bool subscribe)
        {
            lock (m_connection)
            {
                if (!m_connection.Connected())
                {
                    return;
                }
                m_clientDetails.Address = m_connection.CurrentEndpoint;
                m_clientDetails.IsLocal = m_connection.LocalUri;
                var request = new ClientSubscriptionRequestArgs
                {
                    Command = subscribe ? ServerConnectionCommand.Connect : ServerConnectionCommand.Disconnect,
                    ServerLocationFromClient = m_serverLocation,
                    ClientDetails = m_clientDetails
                };

                ServerSubscriptionReplyArgs reply;
                lock (m_connection.ClientLock)
                {
                    reply = m_connection.Client.UpdateSubscription(request);
                }
                m_traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateServerStatus: reply was '{0}'", reply);

                m_serverMacAddress = reply.ServerMacAddress;
                m_serverMachineName = reply.ServerMachineName;
                m_serverStatus = reply.ServerStatus;
                if (reply.ClientId == -1 && subscribe)
                {
                    m_traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateServerStatus: Got default ClientId in response to a connection attempt.");
                }
                m_clientDetails.InstanceId = reply.ClientId;

                if (subscribe)
                {
                    lock (m_connection.ClientLock)
                    {
                        m_serviceVersion = m_connection.Client.AssignerServiceVersion();
                    }
                }
                else
                {
                    m_serviceVersion = null;
                }
            }
        }

        /// <summary>
        /// On connect: reset the sequence, subscribe, set the clock offset, mark subscribed and
        /// have the assigner remake its proxies. On disconnect: forget the subscription and clear
        /// the proxies' handles.
        /// </summary>
        void OnConnectionStateHasChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            lock (m_connection)
            {
                if (m_connection.Connected())
                {
                    SetInputTimeoutForEndpoint();
                    try
                    {
                        m_lastSequenceNumber = 0;
                        UpdateServerStatus(true);
                        GetServerTickOffset();
                        m_serverStatus = ServerConnectionStatus.ConnectedSuccessfully;
                        m_traceSource.TraceEvent(TraceEventType.Information, 0, "AssignerClient: now subscribed to {0} AssignerService with Client Id {1}",
                            m_serverLocation, m_clientDetails.InstanceId);
                        Task.Run(() => ReassignToService());
                    }
                    catch (Exception exp)
                    {
                        m_traceSource.TraceEvent(TraceEventType.Error, 0, "OnConnectionStateHasChanged: Reconnecting failed: {0}", exp);
                    }
                }
                else
                {
                    m_serverStatus = ServerConnectionStatus.Disconnected;
                    m_clientDetails.InstanceId = -1;
                    m_serviceVersion = null;
                    m_assigner.ClearAllProxyFuncControlHandles(m_serverLocation, true);
                }
            }
            DoConnectionChanged();
        }

        void OnPrepareForDisconnect(object sender, EventArgs e)
        {
            try
            {
                UpdateServerStatus(false);
            }
            catch (Exception ex)
            {
                m_traceSource.TraceEvent(TraceEventType.Error, 0, "OnPrepareForDisconnect: Update server status failed with {0}", ex);
            }
        }

        void DoConnectionChanged()
        {
            var args = new ConnectionChangedEventArgs();
            lock (m_connection)
            {
                args.Address = m_connection.CurrentEndpoint;
                args.Connected = m_serverStatus == ServerConnectionStatus.ConnectedSuccessfully;
                args.EndpointMacAddress = m_serverMacAddress;
            }
            m_connectionChangedQueue.Enqueue(() =>
            {
                try
                {
                    ConnectionChanged?.Invoke(this, args);
                }
                catch (Exception e)
                {
                    m_traceSource.TraceEvent(TraceEventType.Error, 0, "ConnectionChanged handler failed: {0}", e);
                }
            });
        }

        /// <summary>
        /// A TCP endpoint gets a 1000 ms input timeout unless the console is part of a multi-FPP
        /// system or the timeout was disabled at construction; a named pipe never times out.
        /// </summary>
        void SetInputTimeoutForEndpoint()
        {
            string currentEndpoint = m_connection.CurrentEndpoint;
            if (!string.IsNullOrWhiteSpace(currentEndpoint))
            {
                var uri = new Uri(currentEndpoint);
                if (uri.Scheme == "net.tcp")
                {
                    m_inputBatcher.SetInputTimeout(NetworkGroupManager.Instance.PartOfMultiFppSystem() || m_disableInputTimeout ? (int?)null : 1000);
                }
                else if (uri.Scheme == Uri.UriSchemeNetPipe)
                {
                    m_inputBatcher.SetInputTimeout(null);
                }
            }
        }

        /// <summary>
        /// One-shot timer, re-armed after each run, so keep-alives never overlap.
        /// </summary>
        void TellServerWeAreAlive(object param)
        {
            try
            {
                lock (m_connection)
                {
                    if (ConnectedAndSubscribed())
                    {
                        lock (m_connection.ClientLock)
                        {
                            m_connection.Client.TellSeverWereAlive(m_clientDetails.InstanceId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_traceSource.TraceEvent(TraceEventType.Error, 0, "TellServerWeAreAlive: Failed with {0}", e);
            }
            finally
            {
                m_connectionTimer?.Change(m_timeBetweenKeepAlives, Timeout.InfiniteTimeSpan);
            }
        }

        void ReassignToService()
        {
            var local = m_connection.LocalUri;
            try
            {
                ThreadManager.AddAndSetDebugName($"ReassignToService for location {m_serverLocation}");
                ServiceReassignmentStatusChanged?.Invoke(this, new ClientReassignmentInfoEventArgs { ConnectedLocally = local, ReassignmentInProgress = true });
                m_assigner.ReassignToService(m_serverLocation);
            }
            catch (Exception exp)
            {
                m_traceSource.TraceEvent(TraceEventType.Error, 0, "ReassignToService: Encountered exception {0}", exp);
            }
            finally
            {
                ServiceReassignmentStatusChanged?.Invoke(this, new ClientReassignmentInfoEventArgs { ConnectedLocally = local, ReassignmentInProgress = false });
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The server asked for it because input from us arrived stale.
        /// </summary>
        void RequestResynchronise()
        {
            m_traceSource.TraceEvent(TraceEventType.Error, 0, "Got request to resynchronise from server due to stale input received from us.");
            Task.Run(() => GetServerTickOffset());
        }

        /// <summary>
        /// Works out how far the server's tick count is ahead of ours; batches carry times in the
        /// server's terms. A local service shares our clock.
        /// </summary>
        void GetServerTickOffset()
        {
            if (Interlocked.Exchange(ref m_resynchronising, 1) == 1)
            {
                return;
            }
            try
            {
                lock (m_connection)
                {
                    if (m_connection.Connected())
                    {
                        lock (m_connection.ClientLock)
                        {
                            if (m_connection.LocalUri)
                            {
                                m_serverTickOffset = 0;
                            }
                            else
                            {
                                var ourTimeNow = (long)EnvironmentEx.TickCount64;
                                m_serverTickOffset = m_connection.Client.GetServerTicks(ourTimeNow) - ourTimeNow;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_traceSource.TraceEvent(TraceEventType.Error, 0, "GetServerTickOffset: Encountered exception {0}", e);
                m_serverTickOffset = 0;
            }
            finally
            {
                Interlocked.Exchange(ref m_resynchronising, 0);
            }
        }
        #endregion

        #region Commands
        public void AddTerminalCommands(CmdLevel level)
        {
            level.AddCmd(new Cmd("Show", "Show information about the connection", DoShow));
        }

        void DoShow()
        {
            Console.WriteLine("Information on assigner client:");
            Console.WriteLine("  Server location {0} status {1} client id {2}", m_serverLocation, m_serverStatus, m_clientDetails.InstanceId);
            Console.WriteLine("  Server tick offset {0}", m_serverTickOffset);
            Console.WriteLine("  Service version {0}", ServiceVersion);
            m_inputBatcher.Show("  ");
            m_connection.Show("  ");
        }
        #endregion

        public override string ToString()
        {
            return $"{{{ServerLocationFromClient}-{m_clientDetails.EndpointMachineName}}}";
        }

        #region CallbackHandler
        /// <summary>
        /// The service's callbacks for this client, handed on to the owning assigner.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = true, ConcurrencyMode = ConcurrencyMode.Single)]
        class CallbackHandler : PRIRORA.NetworkUtils.Platform.KeepAliveService, IAssignerServiceCallback
        {
            const int CallbackVersionNumber = 4;
            readonly AssignerClient m_client;

            public CallbackHandler(AssignerClient client)
            {
                m_client = client;
            }

            public int AssignerServiceCallbackVersion() => CallbackVersionNumber;

            public void ReturnMessage(string mess)
            {
                m_client.m_traceSource.TraceEvent(TraceEventType.Information, 0, "got message \"{0}\"", mess);
            }

            /// <summary>
            /// Display messages are handed to the thread pool so the single-threaded callback
            /// returns at once.
            /// </summary>
            public void ReturnProxyDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e)
            {
                Run("ReturnProxyDisplayMessage", () => m_client.m_assigner.InjectProxyDisplayMessage(clientsIdeaOfServerLocation, functionHandle, e));
            }

            public void ReturnProxyAllDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e)
            {
                Run("ReturnProxyAllDisplayMessage", () => m_client.m_assigner.InjectProxyAllDisplayMessage(clientsIdeaOfServerLocation, functionHandle, e));
            }

            public void ReturnBatch(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch)
            {
                m_client.m_assigner.HandleBatchDisplay(serverInstanceId, clientsIdeaOfServerLocation, batch);
            }

            public void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation)
            {
                m_client.RequestResynchronise();
            }

            void Run(string name, Action action)
            {
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName(name);
                        action();
                    }
                    catch (Exception ex)
                    {
                        m_client.m_traceSource.TraceEvent(TraceEventType.Error, 0, "{0}: {1}", name, ex);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
        }
        #endregion

        #region InputBatcher
        /// <summary>
        /// Collects control input from any thread and sends it to the server in batches of up to
        /// 100 on one background thread. With an input timeout in force, proxy input that waited
        /// longer than the timeout is dropped.
        /// </summary>
        class InputBatcher
        {
            const int MaxItemsInList = 100;
            const int ActivityTimeout = 60 * 1000;

            readonly object m_listLock = new object();
            readonly AssignerClient m_client;
            readonly AutoResetEvent m_dataAvailable = new AutoResetEvent(false);
            readonly SeverityTraceSource m_traceSource;
            List<AssignerBatchElem> m_currentList;
            Queue<List<AssignerBatchElem>> m_fullLists = new Queue<List<AssignerBatchElem>>();
            int? m_inputTimeout;
            bool m_inputTimeoutEnabled = true;
            int m_inputTimeoutEnabledTicks;

            public InputBatcher(AssignerClient client, SeverityTraceSource traceSource)
            {
                m_client = client;
                m_traceSource = traceSource;
                var thread = new Thread(SendBatches)
                {
                    IsBackground = true, Name = $"Assigner Input Batcher for \"{client.m_serverLocation}\"", Priority = ThreadPriority.AboveNormal
                };
                thread.Start();
                ThreadManager.Add(thread);
            }

            public void DisableInputTimeout()
            {
                m_inputTimeoutEnabled = false;
            }

            /// <summary>
            /// Input is judged stale only once ActivityTimeout has passed since this call.
            /// </summary>
            public void EnableInputTimeout()
            {
                m_inputTimeoutEnabledTicks = Environment.TickCount;
                m_inputTimeoutEnabled = true;
            }

            public void SetInputTimeout(int? value)
            {
                m_inputTimeout = value;
            }

            bool Filtering => m_inputTimeout.HasValue && m_inputTimeoutEnabled && unchecked(Environment.TickCount - m_inputTimeoutEnabledTicks) > ActivityTimeout;

            public void Add(AssignerBatchElem param)
            {
                if (Filtering)
                {
                    param.AddTime = (long)EnvironmentEx.TickCount64;
                }
                lock (m_listLock)
                {
                    if (m_currentList != null && m_currentList.Count >= MaxItemsInList)
                    {
                        m_fullLists.Enqueue(m_currentList);
                        m_currentList = null;
                    }
                    if (m_currentList == null)
                    {
                        m_currentList = new List<AssignerBatchElem>();
                    }
                    m_currentList.Add(param);
                    m_dataAvailable.Set();
                }
            }

            void SendBatches()
            {
                while (!LifetimeManagement.ApplicationIsShuttingDown)
                {
                    try
                    {
                        m_dataAvailable.WaitOne();
                        Queue<List<AssignerBatchElem>> fullLists;
                        List<AssignerBatchElem> current;
                        lock (m_listLock)
                        {
                            fullLists = m_fullLists;
                            m_fullLists = new Queue<List<AssignerBatchElem>>();
                            current = m_currentList;
                            m_currentList = null;
                        }
                        // Full lists first, oldest first, then the partial one, so elements reach
                        // the server in the order they were added.
                        if (current != null)
                        {
                            fullLists.Enqueue(current);
                        }
                        while (fullLists.Count > 0)
                        {
                            Send(fullLists.Dequeue());
                        }
                    }
                    catch (Exception e)
                    {
                        m_traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                }
            }

            void Send(List<AssignerBatchElem> list)
            {
                try
                {
                    lock (m_client.m_connection)
                    {
                        if (m_client.ConnectedAndSubscribed())
                        {
                            if (Filtering)
                            {
                                var sendList = new List<AssignerBatchElem>();
                                foreach (var elem in list)
                                {
                                    if (elem is SendProxyInputBatchElem && elem.AddTime + m_inputTimeout.Value < (long)EnvironmentEx.TickCount64)
                                    {
                                        m_traceSource.TraceEvent(TraceEventType.Error, 0, "Discarding stale element {0} which has been waiting {1} ms to be sent",
                                            elem, (long)EnvironmentEx.TickCount64 - elem.AddTime);
                                        (elem as PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable)?.Free();
                                    }
                                    else
                                    {
                                        elem.AddTime = (long)EnvironmentEx.TickCount64 + m_client.m_serverTickOffset;
                                        sendList.Add(elem);
                                    }
                                }
                                list = sendList;
                            }
                            if (list.Count > 0)
                            {
                                lock (m_client.m_connection.ClientLock)
                                {
                                    m_client.m_connection.Client.BatchInput(m_client.m_clientDetails.InstanceId, new AssignerBatchSend(list));
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    m_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to send batch of {0} items because {1}", list.Count, e);
                }
                // Pooled elements are freed whether or not they were sent: input that arrives
                // while disconnected is dropped, not held.
                foreach (var elem in list)
                {
                    (elem as PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable)?.Free();
                }
            }

            public void Show(string preamble)
            {
                Console.WriteLine("{0}Input timeout {1}", preamble, m_inputTimeout.HasValue ? m_inputTimeout.Value + "ms" : "No input timeout");
                Console.WriteLine("{0}Input timeout enabled {1}", preamble, m_inputTimeoutEnabled);
                lock (m_listLock)
                {
                    Console.WriteLine("{0}Queue depth {1}", preamble, m_fullLists.Count);
                    Console.WriteLine("{0}List length {1}", preamble, m_currentList?.Count.ToString() ?? "No list");
                }
            }
        }
        #endregion
    }
}
