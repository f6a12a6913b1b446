/*
 * Tracks the client proxies connected to the project server, gives them tag names from a data
 * assignment table, and runs queued server commands one at a time on a worker thread. In
 * ProxyClientManager, the proxy collection's added, removed and comms-down events and the
 * assignment table's added and removed events are all wired to private handlers. Those handlers
 * register local proxies, apply or clear tags and raise ProxyClientTagNameChange. All proxy and
 * assignment state is guarded by one lock. ServerCommandQueue hands commands to a single
 * background thread through PendingCommands, and reports command status through
 * CommandStatusChange.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Keeps track of the connected client proxies and the tag assignments applied to them.
    /// </summary>
    internal class ProxyClientManager
    {
        /// <summary>
        /// Guards ConnectedProxies and DataAssignments. Handlers and helpers take it again while
        /// already holding it (for example, IpAddressChanged is called from
        /// OnLocalIpAddressChange), which works because a C# lock is re-entrant on the same thread.
        /// </summary>
        private readonly object syncRoot = new object();

        private static readonly SeverityTraceSource logger = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

        public ProxyClientManager()
        {
            lock (syncRoot)
            {
                // Registers OnLocalIpAddressChange for later address changes and uses the current
                // address to seed the assignment table.
                var localIpAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnLocalIpAddressChange);
                DataAssignments = new DataAssignmentManager(localIpAddress);
                ConnectedProxies = new ProxyClientCollection();
                // These subscriptions are made before any proxy can be added, so every proxy added
                // later goes through the auto-tag and clean-up handlers.
                ConnectedProxies.ProxyClientAdded += OnProxyClientAdded;
                ConnectedProxies.ProxyClientRemoved += OnProxyClientRemoved;
                ConnectedProxies.ProxyClientCommsDown += OnProxyClientCommsDown;
                // Both added and removed assignments go to the same handler, which pushes the
                // event's tag to matching proxies.
                DataAssignments.TagAssignmentAdded += OnTagAssignmentChanged;
                DataAssignments.TagAssignmentRemoved += OnTagAssignmentChanged;
            }
            // Set outside the lock, after the event wiring.
            ClientState = new ClientStateStore();
        }

        private DataAssignmentManager DataAssignments { get; set; }

        private ProxyClientCollection ConnectedProxies { get; set; }

        /// <summary>
        /// Raised with the changed proxy as sender after its TagName is set. It runs while syncRoot
        /// is held.
        /// </summary>
        public event EventHandler ProxyClientTagNameChange;

        /// <summary>
        /// Raised with the lost proxy as sender at the end of ClientIsUnsubscribed, while syncRoot
        /// is held.
        /// </summary>
        public event EventHandler ProxyUnsubscribe;

        /// <summary>
        /// Subscriptions are forwarded to the collection's own event, so outside listeners are
        /// notified by the same raise that reaches OnProxyClientAdded.
        /// </summary>
        public event EventHandler ProxyClientAdded
        {
            add { ConnectedProxies.ProxyClientAdded += value; }
            remove { ConnectedProxies.ProxyClientAdded -= value; }
        }

        public event EventHandler ProxyClientRemoved
        {
            add { ConnectedProxies.ProxyClientRemoved += value; }
            remove { ConnectedProxies.ProxyClientRemoved -= value; }
        }

        /// <summary>
        /// Created once in the constructor and only reassigned privately.
        /// </summary>
        public ClientStateStore ClientState { get; private set; }

        /// <summary>
        /// Gets a value indicating the local IP address for use by modules when connecting.
        /// </summary>
        public string LocalIpAddress => Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();

        /// <summary>
        /// Marks all proxies as no longer in sync with the loaded data and returns copies of them.
        /// </summary>
        public List<ProxyClient> InvalidateLoadedData()
        {
            lock (syncRoot)
            {
                // Sets the flag on the proxies the collection returns, then hands back a clone of
                // each, so callers can read the snapshot outside the lock.
                var proxies = ConnectedProxies.GetSubscribedProxies();
                proxies.ForEach(p => p.InSyncWithLoadedData = false);
                return CloneList(proxies);
            }
        }

        /// <summary>
        /// Returns copies of the proxies whose clients originate data.
        /// </summary>
        /// <returns></returns>
        public List<ProxyClient> GetDataOriginators()
        {
            lock (syncRoot)
            {
                var originators = ConnectedProxies.GetSubscribedProxies().Where(p =>
                    p.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator
                ).ToList();
                return CloneList(originators);
            }
        }

        /// <summary>
        /// Returns the subscribed proxies.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ProxyClient> GetProxyClients()
        {
            lock (syncRoot)
            {
                // Returns the collection's result directly rather than clones, so the lock covers
                // only the call and not later enumeration by the caller.
                return ConnectedProxies.GetSubscribedProxies();
            }
        }

        /// <summary>
        /// Returns true if a client is connected with the local front panel tag.
        /// </summary>
        /// <returns></returns>
        public bool IsLocalFrontPanelConnected()
        {
            lock (syncRoot)
            {
                // Exact, case-sensitive comparison against the literal tag, so a proxy whose tag
                // differs only in case does not count.
                return ConnectedProxies.GetSubscribedProxies().Any(p => p.Details.TagName == "LocalFrontPanel1");
            }
        }

        /// <summary>
        /// Returns true when all proxies on the local IP address are in sync with the loaded data.
        /// </summary>
        /// <returns></returns>
        public bool IsDataLoadFinished()
        {
            lock (syncRoot)
            {
                // All on an empty sequence is true, so with no subscribed proxy on the local
                // address the load counts as finished. IsLocalAddress reads the host's main
                // address again for each proxy.
                return ConnectedProxies.GetSubscribedProxies().Where(IsLocalAddress).
                    All(p => p.InSyncWithLoadedData);
            }
        }

        public ProxyClient FindClientByTag(string tagName)
        {
            lock (syncRoot)
            {
                // tagName must not be null because Equals is called on it. Returns null when no
                // subscribed proxy has that exact tag.
                return ConnectedProxies.GetSubscribedProxies().FirstOrDefault(c => tagName.Equals(c.Details.TagName));
            }
        }

        public ProxyClient FindClient(Guid clientUniqueId)
        {
            lock (syncRoot)
            {
                return ConnectedProxies.FindProxy(clientUniqueId);
            }
        }

        /// <summary>
        /// Called when the client becomes subscribed. Causes a proxy to be built for the client.
        /// </summary>
        internal void AddAppLocalProxyClient(Client client, IProjectServiceCallback callbackChannel)
        {
            lock (syncRoot)
            {
                // The client counts as a local server when its network group equals the group this
                // host belongs to.
                var isLocalServer = client.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
                var clientDetails = new ProxyClientDetails(client.Details, Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), isLocalServer);
                // The proxy carries the host's main IP address and the callback channel, and its
                // work is given below-normal thread priority.
                var newProxy = new LocalProxyClient(clientDetails, client.UniqueId, callbackChannel, System.Threading.ThreadPriority.BelowNormal);

                logger.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", newProxy);
                ConnectedProxies.AddProxy(newProxy);
            }
        }

        internal void AddRemoteProxyClient(RemoteProxyClient remoteClient)
        {
            lock (syncRoot)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", remoteClient);
                ConnectedProxies.AddProxy(remoteClient);
            }
        }

        internal void RemoveClient(IContextChannel callbackChannel)
        {
            lock (syncRoot)
            {
                ConnectedProxies.RemoveClient(callbackChannel);
            }
        }

        /// <summary>
        /// Removes the proxy of the unsubscribed client. When the local front panel GUI client goes,
        /// the tags of the remaining proxies are cleared.
        /// </summary>
        public void ClientIsUnsubscribed(Guid clientUId)
        {
            lock (syncRoot)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", clientUId);

                // An unknown id does nothing and raises no event.
                ProxyClient clientLostProxy = ConnectedProxies.FindProxy(clientUId);
                if (clientLostProxy != null)
                {
                    // Removal comes first, so the later pass over GetAllProxies sees only the
                    // proxies that remain.
                    ConnectedProxies.RemoveProxy(clientUId);

                    // Only the GUI manager on this machine with network index 1 triggers the mass
                    // clear. For example, a GUIManager at index 2, or one from another IP, only
                    // removes its own proxy.
                    if (clientLostProxy.Details.IpAddress == LocalIpAddress &&
                        clientLostProxy.Details.Type == ComponentType.GUIManager &&
                        clientLostProxy.Details.NetworkIndex == 1)
                    {
                        // DevicePorts proxies keep their tags. Every other remaining proxy gets an
                        // empty tag, which UpdateTagAssignment always accepts.
                        var remainingProxies =
                            ConnectedProxies.GetAllProxies().Where(p => p.Details.Type != ComponentType.DevicePorts);

                        foreach (var remainingProxy in remainingProxies)
                        {
                            UpdateTagAssignment(remainingProxy, string.Empty);
                        }
                    }

                    // Raised for every proxy found, whether or not the tags were cleared.
                    CallProxyUnsubscribe(clientLostProxy);
                }
            }
        }

        /// <summary>
        /// Adds the given tag assignment.
        /// </summary>
        public bool AddTag(TagAssignmentData hardwareTag)
        {
            lock (syncRoot)
            {
                logger.TraceEvent(TraceEventType.Information, 0,
                    "AddTag called with IP={0} App={1} Slot={2}",
                    hardwareTag.MachineIpAddr, hardwareTag.AppType, hardwareTag.SlotIndex);

                // Returns the assignment table's result. Any tag change this causes reaches
                // proxies through OnTagAssignmentChanged.
                return DataAssignments.AddTag(hardwareTag);
            }
        }

        /// <summary>
        /// Removes the given tag assignment.
        /// </summary>
        public bool RemoveTag(TagAssignmentData hardwareTag)
        {
            lock (syncRoot)
            {
                logger.TraceEvent(TraceEventType.Information, 0,
                    "RemoveTag called with IP={0} App={1} Slot={2}",
                    hardwareTag.MachineIpAddr, hardwareTag.AppType, hardwareTag.SlotIndex);
                return DataAssignments.RemoveTag(hardwareTag);
            }
        }

        /// <summary>
        /// Writes the state of the proxy and tag assignment lists to the console.
        /// </summary>
        public void ReportState()
        {
            lock (syncRoot)
            {
                Console.WriteLine("Connections:");
                ConnectedProxies.PrintProxies();
                Console.WriteLine("Data assignments:");
                DataAssignments.PrintAssignments();
            }
        }

        /// <summary>
        /// Updates the IP address of the locally launched clients and rebuilds the proxy lookup.
        /// </summary>
        public void IpAddressChanged(string newLocalIpAddress)
        {
            // Logged before taking the lock, so the trace appears even while another thread holds
            // it.
            logger.TraceEvent(TraceEventType.Warning, 0,
                "IpAddressChange called, remaking local client assignments with IP address {0}",
                newLocalIpAddress);

            lock (syncRoot)
            {
                // Only locally launched proxies get the new address. Remote proxies keep the
                // address they reported.
                foreach (var clientProxyLocalOnly in ConnectedProxies.GetAllProxies().OfType<LocalProxyClient>())
                {
                    clientProxyLocalOnly.Details.IpAddress = newLocalIpAddress;
                }
                // Rebuilt after every address is rewritten, so the lookup is made from the new
                // values.
                ConnectedProxies.RebuildClientProxiesLookup();
            }
        }

        #region Private Support Functions

        /// <summary>
        /// Applies a changed tag assignment to the ready proxies of the matching app on the matching machine.
        /// </summary>
        private void OnTagAssignmentChanged(object sender, TagAssignmentEventArgs e)
        {
            lock (syncRoot)
            {
                foreach (var proxy in ConnectedProxies.GetAllProxies())
                {
                    // A proxy is touched only if its comms are ready and both its app type and
                    // machine IP match the assignment. Proxies that are not ready keep their
                    // current tag.
                    if (proxy.CommsReady && proxy.Details.Type == e.Data.AppType && proxy.Details.IpAddress == e.Data.MachineIpAddr)
                    {
                        UpdateTagAssignment(proxy, e.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the tag to the proxy client and notifies of the tag name change.
        /// </summary>
        private void UpdateTagAssignment(ProxyClient prox, string tag)
        {
            lock (syncRoot)
            {
                // An unchanged tag returns early, so no TagNameChange is raised for it.
                if (tag.Equals(prox.Details.TagName))
                {
                    return;
                }

                // Skip the check if the tag is null or empty.
                if (!String.IsNullOrWhiteSpace(tag))
                {
                    // A tag that is not valid for the app of this client is not applied.
                    if (!tag.Contains(prox.Details.Type.ToString()))
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tag, prox.Details.Type);
                        return;
                    }
                }

                // The tag reaches this point if it is null, empty or whitespace (clearing the tag)
                // or if it contains the app type's name. For example, "GUIManager2" is accepted
                // for a GUIManager client, but "DevicePorts1" is rejected and logged.
                prox.Details.TagName = tag;
                CallProxyClientTagNameChange(prox);
            }
        }

        /// <summary>
        /// Notifies that the proxy client has been removed from the collection.
        /// </summary>
        private void OnProxyClientRemoved(object sender, EventArgs e)
        {
            var proxy = sender as ProxyClient;
            if (proxy != null)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxy);
                // Clears the removed proxy's tag, which raises TagNameChange if it had one.
                UpdateTagAssignment(proxy, string.Empty);

                if (proxy.Details.IsLocal)
                {
                    // Only local proxies have an assignment entry. It is keyed by type, IP,
                    // network group and index, matching the entry made in OnProxyClientAdded.
                    DataAssignments.RemoveTag(new TagAssignmentData(proxy.Details.Type, proxy.Details.IpAddress, proxy.Details.NetworkGroup, proxy.Details.NetworkIndex));
                }
            }
        }

        /// <summary>
        /// Notifies that the proxy client has been added to the collection. Start of the auto-tag assignment process.
        /// </summary>
        private void OnProxyClientAdded(object sender, EventArgs e)
        {
            var proxy = sender as ProxyClient;
            if (proxy != null)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxy);
                // A local proxy first registers its own assignment. If the table refuses it, a
                // warning goes to the log and to the status bar, but processing goes on.
                if (proxy.Details.IsLocal &&
                    !DataAssignments.AddTag(new TagAssignmentData(proxy.Details.Type, proxy.Details.IpAddress, proxy.Details.NetworkGroup, proxy.Details.NetworkIndex)))
                {
                    logger.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag local client \"{0}\"", proxy);

                    StatusBar.SendMessage(new WarningMsgEventArgs(String.Format("Could not connect a local network group client from {0}, check the network group configurations", proxy.Details.MachineName), StatusMessageDuration.Long));
                }

                // The auto-tag is looked up for every added proxy, local or not. Only a non-empty
                // result is applied.
                var autoTag = DataAssignments.GetAutoTag(proxy.Details);
                if (autoTag != String.Empty)
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", proxy);

                    UpdateTagAssignment(proxy, autoTag);
                }
            }
        }

        /// <summary>
        /// Raised by the collection when a proxy's comms go down. The proxy is removed at once by
        /// its unique id under the lock.
        /// </summary>
        private void OnProxyClientCommsDown(object sender, EventArgs e)
        {
            var proxy = sender as ProxyClient;
            if (proxy != null)
            {
                logger.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown starting delayed removal of {0}", proxy);
                lock (syncRoot)
                {
                    ConnectedProxies.RemoveProxy(proxy.UniqueId);
                }
            }
        }

        private void CallProxyClientTagNameChange(ProxyClient client)
        {
            try
            {
                logger.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", client);
                // A subscriber exception is logged and swallowed, so callers looping over proxies
                // keep going. Subscribers after the one that threw, in the invocation list, do not
                // run for that call.
                ProxyClientTagNameChange?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }

        private void CallProxyUnsubscribe(ProxyClient client)
        {
            try
            {
                logger.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
                ProxyUnsubscribe?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                logger.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", ex);
            }
        }

        /// <summary>
        /// Builds a new list from each proxy's Clone. Mutating that list does not change the
        /// collection.
        /// </summary>
        private List<ProxyClient> CloneList(IEnumerable<ProxyClient> clients)
        {
            return clients.Select(c => c.Clone()).ToList();
        }

        private void OnLocalIpAddressChange(object sender, IpAddressChangeEventArgs e)
        {
            lock (syncRoot)
            {
                // An event that reports the same old and new address is ignored.
                if (!e.NewIpAddress.Equals(e.OldIpAddress))
                {
                    IpAddressChanged(e.NewIpAddress);
                    // Proxies are updated first, then the assignment lookup is rebuilt for the new
                    // address.
                    DataAssignments.RebuildTagAssignmentLookupForAddressChange(e.NewIpAddress);
                }
            }
        }

        private bool IsLocalAddress(ProxyClient client)
        {
            // Exact string comparison against the host's current main IP address.
            return client.Details.IpAddress.Equals(LocalIpAddress);
        }
        #endregion
    }

    /// <summary>
    /// Runs queued server commands one after another on a background thread.
    /// </summary>
    internal class ServerCommandQueue
    {
        /// <summary>
        /// Guards enqueue and removal of queued commands, so a cancel cannot race an enqueue.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Guards currentCommand between the worker thread and TryCancelCommand. It is separate
        /// from syncRoot, so cancelling a running command never waits on queue operations.
        /// </summary>
        private readonly object threadLock = new object();
        private readonly PendingCommands commandQueue = new PendingCommands();

        private const string RunnerCoroutine = "Project Server Q-Handler";

        private readonly Thread commandRunner;
        /// <summary>
        /// Public delegate field rather than an event. It receives a fresh ServerCommandData when a
        /// command is queued, when a queued command is cancelled and on each status report from the
        /// running command.
        /// </summary>
        public EventHandler<ServerCommandDataEventArgs> CommandStatusChange;

        private ServerCommand currentCommand;
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("CommandQueue", SourceLevels.Error);

        public ServerCommandQueue()
        {
            // A background thread, so it does not keep the process alive at shutdown.
            commandRunner = new Thread(CommandLoop)
            {
                Name = RunnerCoroutine,
                IsBackground = true
            };

            // Start the command runner in a separate thread.
            commandRunner.Start();

            // The same thread is also registered from inside CommandLoop with the argument-less
            // overload.
            ThreadManager.Add(commandRunner);
        }

        /// <summary>
        /// Queues a previously requested command.
        /// </summary>
        public int QueueCommand(ServerCommand fluidReservoir, bool insertAtFrontOfQueue = false)
        {
            try
            {
                lock (syncRoot)
                {
                    var replyData = fluidReservoir.CommandData;

                    // With insertAtFrontOfQueue the command goes ahead of all waiting commands but
                    // does not interrupt the one already running.
                    commandQueue.Enqueue(fluidReservoir, insertAtFrontOfQueue);

                    UpdateClientState(replyData);

                    logger.TraceEvent(TraceEventType.Information, 0, "QueueCommand: queued command {0}", fluidReservoir);
                }
            }
            catch (Exception e)
            {
                logger.TraceEvent(TraceEventType.Error, 0, "QueueCommand: exception {0}", e);
                // Any failure while queuing or notifying is logged and rethrown wrapped, so
                // callers see one exception type. No job id is returned in that case.
                throw new ProjectCommandException("Cannot queue command.", e);
            }

            // The job id is what TryCancelCommand takes later.
            return fluidReservoir.JobId;
        }

        private void UpdateClientState(ServerCommandData inData)
        {
            // Copied to a local first, so a listener removed between the null check and the call
            // cannot cause a null invoke.
            var handler = CommandStatusChange;
            handler?.Invoke(this, new ServerCommandDataEventArgs(new ServerCommandData(inData)));
        }

        /// <summary>
        /// Run the queued commands.
        /// </summary>
        private void CommandLoop()
        {
            ThreadManager.Add();

            logger.TraceEvent(TraceEventType.Information, 0, "CommandRunner start");

            // The shutdown flag is checked only between commands. While the queue is empty the
            // thread stays blocked in WaitDequeue.
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // This blocks until a command is available. It is made current while the queue
                    // is still locked, so TryCancelCommand finds it either queued or running.
                    var command = commandQueue.WaitDequeue(c => { lock (threadLock) { currentCommand = c; } });

                    lock (threadLock)
                    {
                        // Re-assigned under threadLock along with the handler subscription, so
                        // cancel and status routing see the same command.
                        currentCommand = command;
                        currentCommand.CommandStatusHandler += CurrentCommandCommandStatusHandler;
                    }

                    // Runs on this worker thread, so commands never overlap. The next dequeue
                    // waits until this returns or throws.
                    command.RunWork();

                    logger.TraceEvent(TraceEventType.Information, 0, "CommandRunner finished command {0}", command);
                }
                catch (Exception e)
                {
                    // A failing command is logged. Unless the flag says to rethrow, the loop moves
                    // on to the next command.
                    logger.TraceEvent(TraceEventType.Error, 0, "CommandRunner Exception: {0}", e);
                    // Rethrow if the value is true, which causes the process to terminate.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Always unsubscribes and clears, so a finished or failed command stops
                    // reporting status and can no longer be cancelled as running.
                    lock (threadLock)
                    {
                        if (currentCommand != null)
                        {
                            currentCommand.CommandStatusHandler -= CurrentCommandCommandStatusHandler;
                        }
                        currentCommand = null;
                    }
                }
            }
        }

        private void CurrentCommandCommandStatusHandler(object sender, ServerCommandDataEventArgs e)
        {
            UpdateClientState(new ServerCommandData(e.Data));
        }

        /// <summary>
        /// Returns Finished when the job was still queued, the running command's own answer when it
        /// is current, and Rejected when it is neither. For example, job 7 already completed gives
        /// Rejected.
        /// </summary>
        internal CancelRequestState TryCancelCommand(int jobId)
        {
            lock (syncRoot)
            {
                // A job removed here never runs. Its state is set to RemovedFromQueue and
                // listeners are told.
                var queuedCommand = commandQueue.RemoveCommand(jobId);
                if (queuedCommand != null)
                {
                    queuedCommand.CommandData.State = CommandState.RemovedFromQueue;
                    UpdateClientState(queuedCommand.CommandData);
                    return CancelRequestState.Finished;
                }
            }

            // Checked after the queue, which covers a job dequeued between the two checks, because
            // the dequeue callback sets currentCommand while the job leaves the list.
            lock (threadLock)
            {
                if (currentCommand != null && currentCommand.JobId == jobId)
                {
                    return currentCommand.RequestCancel();
                }
            }

            logger.TraceEvent(TraceEventType.Error, 0, "TryCancelCommand: Error, could not find a command with ID {0}", jobId);
            return CancelRequestState.Rejected;
        }

        private class PendingCommands
        {
            private readonly object syncRoot = new object();
            /// <summary>
            /// Auto-reset: a Set with no waiter stays signalled, so an enqueue landing between a
            /// failed TryDequeue and WaitOne still wakes the worker.
            /// </summary>
            private readonly AutoResetEvent reset = new AutoResetEvent(false);
            private readonly List<ServerCommand> fluidReservoirs = new List<ServerCommand>();

            public void Enqueue(ServerCommand fluidReservoir, bool insertAtFront = false)
            {
                string queue = "";
                lock (syncRoot)
                {
                    if (insertAtFront)
                    {
                        // Front insertion means a later urgent command overtakes earlier ones. Two
                        // front insertions run newest first.
                        fluidReservoirs.Insert(0, fluidReservoir);
                    }
                    else
                    {
                        fluidReservoirs.Add(fluidReservoir);
                    }

                    // Builds one "Id:CommandType" line per queued command under the lock. It is
                    // logged after the lock is released.
                    fluidReservoirs.ForEach(fr => queue += fr.CommandData.Id.ToString() + ":" + fr.CommandData.CommandType + "\n");
                }
                logger.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");
                logger.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue queue is: {0}", queue);

                // Wakes at most one waiter, which matches the single worker thread.
                reset.Set();
            }

            public ServerCommand RemoveCommand(int jobId)
            {
                lock (syncRoot)
                {
                    var command = fluidReservoirs.FirstOrDefault(f => f.JobId == jobId);

                    // FirstOrDefault gives null when the id is absent, Remove of null then fails,
                    // and null is returned.
                    return fluidReservoirs.Remove(command) ? command : null;
                }
            }

            public List<ServerCommand> RemoveCommands(Type fluidReservoirType)
            {
                lock (syncRoot)
                {
                    // Matches the exact runtime type only, so subclasses of the given type stay
                    // queued. The removed commands are returned, or an empty list.
                    var matches = fluidReservoirs.Where(fr => fr.GetType() == fluidReservoirType).ToList();
                    if (matches.Any())
                    {
                        fluidReservoirs.RemoveAll(fr => fr.GetType() == fluidReservoirType);
                    }

                    return matches;
                }
            }

            public ServerCommand WaitDequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand command;
                do
                {
                    // Rechecks the list after every wake, so a signal left over from an earlier
                    // enqueue just causes one more check.
                    command = TryDequeue(dequeued);
                    if (command == null)
                    {
                        reset.WaitOne();
                    }
                } while (command == null);

                return command;
            }

            private ServerCommand TryDequeue(Action<ServerCommand> dequeued)
            {
                lock (syncRoot)
                {
                    if (fluidReservoirs.Any())
                    {
                        // Takes from the front, so appended commands run first-in first-out.
                        var command = fluidReservoirs[0];
                        fluidReservoirs.RemoveAt(0);
                        // Called while the list lock is held, so the command is made current
                        // before it can be seen as missing from the queue.
                        dequeued(command);

                        return command;
                    }
                }

                return null;
            }
        }
    }
}
