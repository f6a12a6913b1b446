/*
 * Hosts a single-instance WCF service that lets clients connect, disconnect and update their
 * surface IDs. It forwards their batch input and proxy-control requests to an injected assigner,
 * and sends display messages, resync requests and keep-alives back through each client's callback
 * channel. The shared state is two dictionaries keyed by client instance ID: clientConnections,
 * guarded by connectionsLock, and subscribers, locked on itself; in this class, code that holds
 * both takes connectionsLock first. A background checker thread drops clients that have gone quiet
 * or been marked Disconnected or Faulted, channel Faulted and Closed events tear clients down on
 * tasks, and a self-rearming timer sends keep-alives. Setup runs once, after the host network info
 * reports a main IP address, and connection changes are copied and raised through
 * ConnectionChanged from a queue.
 */
namespace PRIRORA.AssignerService
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Cryptography;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using AssignerInterface;
    using PRIRORA.CmdInterp;
    using NetworkTypes;
    using NetworkUtils;
    using NetworkUtils.Platform;
    using Severity;
    using UtilsLib;
    using NetworkAdapters = NetworkUtils.Platform.NetworkAdapters;

    /// <summary>
    /// The assigner service.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        AddressFilterMode = AddressFilterMode.Any,
        ConcurrencyMode = ConcurrencyMode.Single,
        MaxItemsInObjectGraph = int.MaxValue)]
    public class AssignerService : KeepAliveService, IAssignerService
    {
        /// <summary>
        /// Returned unchanged by AssignerServiceVersion, so a client can compare it with the
        /// version it expects.
        /// </summary>
        private const int ServiceVersion = 5;
        /// <summary>
        /// Milliseconds the checker thread sleeps between passes over the client connections.
        /// </summary>
        private const int CheckClientsInterval = 3000;
        /// <summary>
        /// Timeout in milliseconds (two minutes) used by TimeToKeepClientConnection while
        /// clientTimeoutMs is still 0, meaning the Timeout command has not set a value.
        /// </summary>
        private const int ArbitraryTimeToKeepClientConnection = 120000;
        private const string ConnectedMessage = "Now connected to server";
        private const string DisconnectingMessage = "Disconnecting from server";
        private const string UpdateErrorMessage = "Error during update from server";
        /// <summary>
        /// Millisecond limits passed to CheckOperationTime; an operation that takes longer is
        /// logged as a warning, but only in development mode.
        /// </summary>
        private const int QuickOperationThreshold = 20;
        private const int SlowOperationThreshold = 100;

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("AssignerService", SourceLevels.Warning);
        /// <summary>
        /// One shared generator supplies the random server instance ID and every client instance ID
        /// through NextInstanceId.
        /// </summary>
        private static readonly RandomNumberGenerator InstanceIdGenerator = RandomNumberGenerator.Create();

        private readonly ISupportsAssignerService assigner;
        private readonly ComponentType componentType;
        private readonly ServerDiagnostics serverDiagnostics;
        /// <summary>
        /// Set only by TimeoutCmd, in milliseconds; it stays 0 until that command succeeds.
        /// </summary>
        private int clientTimeoutMs;
        /// <summary>
        /// Holds 0 or 1 so Interlocked.Exchange in Initialise can let exactly one caller through,
        /// even if the constructor and the host-provider event both reach it.
        /// </summary>
        private int initialised; // set to 1 by the first call to Initialise
        /// <summary>
        /// Created once by StartKeepAlive as a one-shot timer and re-armed by SendKeepAlive; every
        /// access goes through keepAliveTimerLock.
        /// </summary>
        private Timer keepAliveTimer;
        /// <summary>
        /// Keyed by the client instance ID that ConnectClient generates; an entry stays here until
        /// CheckConnectedClients or HandleChannelDown removes it, even after its subscriber has
        /// gone.
        /// </summary>
        private readonly Dictionary<int, ClientConnectionData> clientConnections = new Dictionary<int, ClientConnectionData>(); // The client connections.
        /// <summary>
        /// Keyed by the same client instance ID as clientConnections; callers lock this dictionary
        /// itself rather than a separate lock object.
        /// </summary>
        private readonly Dictionary<int, AssignerServiceSubscriberInfo> subscribers = new Dictionary<int, AssignerServiceSubscriberInfo>(); // The subscribers.

        private readonly object connectionsLock = new object(); // protects clientConnections
        /// <summary>
        /// Toggled by the Allow console command; while false, the display replies are not sent, and
        /// the synchronous ones log a failure instead.
        /// </summary>
        private bool allowDisplay = true;
        /// <summary>
        /// Runs the Background* reply methods, so a callback to a client happens off the thread
        /// that asked for it.
        /// </summary>
        private readonly PcActionQueue replyQueue = new PcActionQueue("Assigner Service Reply Queue", Log, ThreadPriority.Normal);
        /// <summary>
        /// Runs ConnectionChangedAction, so ConnectionChanged handlers are invoked from the queue
        /// and not inside the locks held where a change is detected.
        /// </summary>
        private readonly PcActionQueue connectionChangeQueue = new PcActionQueue("Assigner Service Connection Change Queue", Log, ThreadPriority.Normal);
        private readonly object keepAliveTimerLock = new object(); // protects keepAliveTimer
        /// <summary>
        /// First keep-alive fires 10 seconds after StartKeepAlive; each later one is scheduled 2
        /// seconds after the previous callback finishes.
        /// </summary>
        private readonly TimeSpan keepAliveInitialPeriod = TimeSpan.FromSeconds(10); // timer initial period
        private readonly TimeSpan keepAlivePeriod = TimeSpan.FromSeconds(2);

        private AssignerService() { }
        #region public interface 

        /// <summary>
        /// Initializes a new instance of the <see cref="AssignerService"/> class.
        /// </summary>
        /// <param name="assigner">
        /// Something that implements the <see cref="ISupportsAssignerService"/> interface and takes the
        ///    service requests..
        /// </param>
        /// <param name="type">
        /// The <see cref="ComponentType"/> type of the service instance represents
        /// (Desktop or CompactCapture, currently).
        /// </param>
        public AssignerService(ISupportsAssignerService assigner, ComponentType type)
        {
            this.assigner = assigner;
            this.componentType = type;
            // The MAC address starts as a fixed string and is only replaced when
            // OnHwSettingsChanged reports a non-empty address; the server instance ID is random
            // and non-negative.
            this.serverDiagnostics = new ServerDiagnostics
            {
                ServerMachineName = ProcessUtil.MachineName,
                ServerInstanceId = NextInstanceId(),
                ServerMacAddress = "00bad0add000",
            };

            // The handler is attached before the IP check so that an initialisation finishing
            // between the check and the subscription is not missed; if the address is already
            // there, the handler is detached and setup runs at once.
            Singleton<HostNetworkInfo>.Instance.HostProviderInitialised += this.OnHostProviderInitialised;
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "HostNetworkInfo not yet initialised.");
            }
            else
            {
                Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= this.OnHostProviderInitialised;
                this.Initialise();
            }
        }

        /// <summary>
        /// The connection changed.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionChanged;

        /// <summary>
        /// Gets a value indicating whether HasSubscribers.
        /// </summary>
        public bool HasSubscribers => this.subscribers.Count > 0;

        /// <summary>
        /// The server instance id.
        /// </summary>
        /// <returns>a value</returns>
        public int ServerInstanceId => this.serverDiagnostics.ServerInstanceId;

        /// <summary>
        /// The all return message.
        /// </summary>
        /// <param name="mess">
        /// The message
        /// </param>
        public void AllReturnMessage(string mess)
        {
            // The outer catch covers the snapshot itself; the inner catch lets one failing
            // subscriber be logged and have its channel aborted while the loop goes on to the
            // rest.
            try
            {
                foreach (var subscriber in this.GetSubscribersSnapshot())
                {
                    try
                    {
                        subscriber.Context.GetCallbackChannel<IAssignerServiceCallback>().ReturnMessage(mess);
                    }
                    catch (Exception exception)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "AllReturnMessage failed when calling {0}.", subscriber);
                        Log.TraceEvent(TraceEventType.Verbose, 0, "Error {0}", exception);
                        subscriber.AbortChannel();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to return message to all subscribers.");
                Log.TraceEvent(TraceEventType.Verbose, 0, "Error {0}", exception);
            }
        }

        /// <summary>
        /// The all batch return new function added.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        public void AllBatchReturnNewFunctionAdded(FunctionId functionId)
        {
            try
            {
                // Skips taking the subscribers lock for a snapshot when nothing would be sent.
                if (!this.HasSubscribers)
                {
                    return;
                }

                foreach (var subscriber in this.GetSubscribersSnapshot())
                {
                    // SendNewFunctionAddedMessage is called on every subscriber with no per-subscriber catch, so
                    // an exception from one subscriber skips the rest.
                    subscriber.SendNewFunctionAddedMessage(functionId);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to send information about a newly added function to all subscribers.");
                Log.TraceEvent(TraceEventType.Verbose, 0, "Error {0}", exception);
            }
        }

        /// <summary>
        /// The batch specific return proxy display.
        /// </summary>
        public void BatchSpecificReturnProxyDisplay(AssignerServiceSubscriberInfo subscriber, int functionHandle, ref ValueEventArgs e)
        {
            // Runs synchronously on the caller's thread because the event args are passed by ref
            // and the subscriber fills them in; a null subscriber and disabled display both end up
            // in the same error log.
            if (this.allowDisplay && subscriber != null)
            {
                subscriber.BatchSpecificReturnProxyDisplay(functionHandle, ref e);
                return;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnProxyDisplay: Failed to find subscriber...");
        }

        /// <summary>
        /// The batch specific return proxy prepare and control handle.
        /// </summary>
        /// <param name="subscriber">
        /// The subscriber.
        /// </param>
        /// <param name="functionHandle">
        /// The function handle.
        /// </param>
        /// <param name="controlHandle">
        /// The control handle.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public void BatchSpecificReturnProxyPrepareAndControlHandle(
            AssignerServiceSubscriberInfo subscriber,
            int functionHandle,
            int controlHandle,
            ref PrepareEventArgs e)
        {
            // Same rules as BatchSpecificReturnProxyDisplay: forwarded only while display is
            // allowed and a subscriber is given, otherwise only logged.
            if (this.allowDisplay && subscriber != null)
            {
                subscriber.BatchSpecificReturnProxyPrepareAndControlHandle(functionHandle, controlHandle, ref e);
                return;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnProxyPrepareAndControlHandle: Failed to find subscriber...");
        }

        /// <summary>
        /// Queues a display message to be returned to a specific subscriber.
        /// </summary>
        /// <param name="subscriber">
        /// The subscriber.
        /// </param>
        /// <param name="functionHandle">
        /// The function Handle.
        /// </param>
        /// <param name="m">
        /// The m.
        /// </param>
        public void BackgroundSpecificReturnProxyDisplayMessage(AssignerServiceSubscriberInfo subscriber, int functionHandle, MsgEventArgs m)
        {
            // The arguments are captured in the closure and the send runs later on replyQueue;
            // allowDisplay is checked when the task runs, not when it is queued.
            this.replyQueue.EnqueueTask(() => this.ReturnProxyDisplayMessage(subscriber, functionHandle, m));
        }

        /// <summary>
        /// Queues an "all display" message to be returned to a specific subscriber.
        /// </summary>
        /// <param name="subscriber">
        /// The subscriber.
        /// </param>
        /// <param name="functionHandle">
        /// The function Handle.
        /// </param>
        /// <param name="m">
        /// The m.
        /// </param>
        public void BackgroundSpecificReturnProxyAllDisplayMessage(AssignerServiceSubscriberInfo subscriber, int functionHandle, MsgEventArgs m)
        {
            this.replyQueue.EnqueueTask(() => this.ReturnProxyAllDisplayMessage(subscriber, functionHandle, m));
        }

        /// <summary>
        /// Queues a request to a specific subscriber to resynchronise.
        /// </summary>
        /// <param name="subscriber">
        /// The subscriber.
        /// </param>
        public void BackgroundSpecificPleaseResynchronise(AssignerServiceSubscriberInfo subscriber)
        {
            // Queued like the display replies, but PleaseResynchronise sends whether or not
            // display is allowed.
            this.replyQueue.EnqueueTask(() => this.PleaseResynchronise(subscriber));
        #endregion public interface
        }

        /// <summary>
        /// Gets the assigner service version.
        /// </summary>
        /// <returns>The version.</returns>
        public int AssignerServiceVersion()
        {
            return ServiceVersion;
        }

        /// <summary>
        /// Writes the service diagnostics to the console.
        /// </summary>
        /// <param name="preamble">
        /// The preamble.
        /// </param>
        public void Show(string preamble)
        {
            // Reads subscribers.Count without taking its lock, so the figure is a momentary value.
            Console.WriteLine("{0}Server (our) InstanceID [{1}]", preamble, this.serverDiagnostics.ServerInstanceId);
            Console.WriteLine("{0}Allow Display [{1}]", preamble, this.allowDisplay);
            Console.WriteLine("{0}Number of subscribers this server has connected [{1}]", preamble, this.subscribers.Count);
            Console.WriteLine("{0}Server data:", preamble);
            this.serverDiagnostics.Show(preamble + "  ");
        }

        void IAssignerService.SendMessage(string message)
        {
            // Every service operation records Environment.TickCount at entry and reports it to
            // CheckOperationTime in its finally block, so slow calls are logged even when they
            // throw.
            var startTicks = Environment.TickCount;
            try
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "SendMessage: AssignerService gets message \"{0}\"", message);
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "SendMessage: failed with {0}", exception);
            }
            finally
            {
                this.CheckOperationTime("SendMessage", startTicks, QuickOperationThreshold);
            }
        }

        int IAssignerService.CreateProxyControl(int clientId, int controlHandle, FunctionId functionId)
        {
            var startTicks = Environment.TickCount;
            try
            {
                // Refreshing the subscriber's LastUpdateTicks here is what keeps an active client
                // from being timed out by CheckConnectedClients.
                if (this.CheckSubscriberExistsAndUpdateTicks(clientId))
                {
                    return this.assigner.CreateProxyControl(clientId, controlHandle, functionId);
                }

                Log.TraceEvent(TraceEventType.Error, 0, "CreateProxyControl: Cannot find subscriber info for client {0}", clientId);
                // -1 tells the client the control was not created, for both an unknown client ID
                // and an exception from the assigner.
                return -1;
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CreateProxyControl: failed with {0}", exception);
                return -1;
            }
            finally
            {
                this.CheckOperationTime("CreateProxyControl", startTicks, QuickOperationThreshold);
            }
        }

        void IAssignerService.BatchInput(int clientId, AssignerBatchSend batch)
        {
            var startTicks = Environment.TickCount;
            try
            {
                // Unknown clients are only logged; the batch is dropped and nothing is reported
                // back over this one-way style call.
                if (this.CheckSubscriberExistsAndUpdateTicks(clientId))
                {
                    this.assigner.HandleBatchInput(clientId, batch);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "BatchInput: Cannot find subscriber info for client {0}", clientId);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "BatchInput: failed with {0}", exception);
            }
            finally
            {
                this.CheckOperationTime("BatchInput", startTicks, QuickOperationThreshold);
            }
        }

        ServerSubscriptionReplyArgs IAssignerService.UpdateSubscription(ClientSubscriptionRequestArgs request)
        {
            var startTicks = Environment.TickCount;
            try
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateSubscription: '{0}'", request);
                // The reply starts with the server's current MAC address and machine name; each
                // command branch below fills in status, message and client ID.
                var reply = new ServerSubscriptionReplyArgs
                {
                    ServerMacAddress = this.serverDiagnostics.ServerMacAddress,
                    ServerMachineName = this.serverDiagnostics.ServerMachineName,
                };

                try
                {
                    // Connect, disconnect and surface-ID updates all run under connectionsLock, so
                    // they cannot interleave with the checker pass or with channel-down handling.
                    lock (this.connectionsLock)
                    {
                        if (request.Command == ServerConnectionCommand.Connect)
                        {
                            // ConnectClient hands back the stored connection data; its InstanceId
                            // becomes the ID the client must send on every later call.
                            var conn = this.ConnectClient(request);
                            reply.ServerStatus = ServerConnectionStatus.ConnectedSuccessfully;
                            reply.ServerMessage = ConnectedMessage;
                            reply.ClientId = conn.InstanceId;
                        }
                        else if (request.Command == ServerConnectionCommand.Disconnect)
                        {
                            // DisconnectClient only marks the connection Faulted; the channel is
                            // closed and the entry removed on the checker's next pass.
                            this.DisconnectClient(request.ClientDetails.InstanceId, "Asked to disconnect by client");
                            reply.ServerStatus = ServerConnectionStatus.Disconnected;
                            reply.ServerMessage = DisconnectingMessage;
                            reply.ClientId = -1;
                        }
                        else if (request.Command == ServerConnectionCommand.UpdateSurfaceId)
                        {
                            var subscriber = this.GetSubscriber(request.ClientDetails.InstanceId);
                            if (subscriber == null)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "UpdateSubscription: Could not find subscriber to update Surface ID.");
                                reply.ServerStatus = ServerConnectionStatus.InvalidOrError;
                                reply.ServerMessage = UpdateErrorMessage;
                            }
                            else
                            {
                                reply.ServerStatus = ServerConnectionStatus.ConnectedSuccessfully;
                                reply.ServerMessage = ConnectedMessage;
                                reply.ClientId = subscriber.ClientInstanceId;
                                // Index and ConnectivityMode are stored even when Index is null;
                                // SurfaceId is rebuilt only when Index has a value, so a null
                                // Index leaves the previous SurfaceId in place.
                                subscriber.ConnectionData.Index = request.ClientDetails.Index;
                                subscriber.ConnectionData.ConnectivityMode = request.ClientDetails.ConnectivityMode;
                                if (subscriber.ConnectionData.Index.HasValue)
                                {
                                    subscriber.SurfaceId = new SurfaceId(subscriber.ConnectionData.ConnectivityMode, subscriber.ConnectionData.Index.Value);
                                }
                                else
                                {
                                    Log.TraceEvent(TraceEventType.Error, 0, "UpdateSubscription: Could not update Surface ID as Index was null.");
                                }
                            }
                        }
                        else
                        {
                            Log.TraceEvent(TraceEventType.Error, 0, "UpdateSubscription: Invalid command {0}", request.Command);
                            reply.ServerStatus = ServerConnectionStatus.InvalidOrError;
                            reply.ServerMessage = "Invalid connection call";
                        }

                        // Appends the quoted machine name to whichever message was chosen, e.g.
                        // "Now connected to server 'HOST1'" for a machine named HOST1; the
                        // exception message set in the catch below does not get it.
                        reply.ServerMessage = reply.ServerMessage + " '" + reply.ServerMachineName + "'";
                    }
                }
                catch (Exception exception)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Exception during UpdateSubscription '{0}'", exception);
                    reply.ServerStatus = ServerConnectionStatus.InvalidOrError;
                    reply.ServerMessage = "Exception during server update: '" + exception.Message + "'";
                }

                return reply;
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "UpdateSubscription: {0}", exception);
            }
            finally
            {
                this.CheckOperationTime("UpdateSubscription", startTicks, SlowOperationThreshold);
            }

            // Reached only when the outer catch has run, so a client gets null rather than a reply
            // object in that case.
            return null;
        }

        long IAssignerService.GetServerTicks(long clientTicks)
        {
            var startTicks = Environment.TickCount;
            // The server's 64-bit tick count is read before the try; the client's ticks are not
            // used in the result and only appear in the log.
            var ourTicks = (long)EnvironmentEx.TickCount64;
            try
            {
                return ourTicks;
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetServerTicks: Exception: {0}", exception);
            }
            finally
            {
                this.CheckOperationTime("GetServerTicks", startTicks, QuickOperationThreshold);
                Log.TraceEvent(TraceEventType.Information, 0, "GetServerTicks: Client ticks:{0} our ticks{1}", clientTicks, ourTicks);
            }

            return 0L;
        }

        void IAssignerService.TellSeverWereAlive(int clientId)
        {
            var startTicks = Environment.TickCount;
            try
            {
                // Only a known client has its contact time refreshed; the session check then just
                // logs when the stored context's session ID differs from this call's.
                if (this.CheckSubscriberExistsAndUpdateTicks(clientId))
                {
                    this.CheckSessionId(clientId);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "TellSeverWereAlive: Cannot find subscriber info for client {0}", clientId);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "TellSeverWereAlive: Exception: {0}", exception);
            }
            finally
            {
                this.CheckOperationTime("TellSeverWereAlive", startTicks, QuickOperationThreshold);
            }
        }

        /// <summary>
        /// Finds the subscriber object with the given subscriberID, or null if there is no match
        /// </summary>
        private AssignerServiceSubscriberInfo GetSubscriber(int subscriberId)
        {
            AssignerServiceSubscriberInfo sub;
            // Locks the dictionary itself, matching every other access to subscribers in this
            // class.
            lock (this.subscribers)
            {
                this.subscribers.TryGetValue(subscriberId, out sub);
            }

            return sub;
        }

        /// <summary>
        /// Gets a snapshot of the current subscriber list.
        /// </summary>
        private IEnumerable<AssignerServiceSubscriberInfo> GetSubscribersSnapshot()
        {
            AssignerServiceSubscriberInfo[] arr;
            lock (this.subscribers)
            {
                // Copying into an array under the lock lets callers loop and make slow remote
                // calls without holding the lock or seeing the dictionary change under them.
                arr = new AssignerServiceSubscriberInfo[this.subscribers.Values.Count];
                this.subscribers.Values.CopyTo(arr, 0);
            }

            return arr;
        }

        private void AddServiceAndAssignerSubscriber(ClientConnectionData conn, ServerLocation serverLocation, string reason)
        {
            Log.TraceEvent(
                TraceEventType.Verbose,
                0,
                "AddServiceAndAssignerSubscriber: called because: \"" + reason + "\" with " + $"{conn} channel session ID {OperationContext.Current.Channel.SessionId}");

            // Must run inside the client's WCF call, since both this and the new subscriber take
            // OperationContext.Current; it stores that context and hooks the channel's Faulted and
            // Closed events the first time.
            this.UpdateClientChannel(conn);
            try
            {
                var newSub = new AssignerServiceSubscriberInfo(OperationContext.Current, conn, serverLocation, this);

                lock (this.subscribers)
                {
                    // The assigner is told about the subscriber while the lock is held, so its
                    // view and the dictionary are updated together.
                    this.assigner.AddSubscriberInstance(newSub);
                    // A subscriber already stored under the same ID is prepared for removal and
                    // then replaced, so at most one subscriber exists per client ID.
                    if (this.subscribers.ContainsKey(newSub.ClientInstanceId))
                    {
                        this.subscribers[newSub.ClientInstanceId].PrepareSubscriberForRemoval();
                        this.subscribers[newSub.ClientInstanceId] = newSub;
                    }
                    else
                    {
                        this.subscribers.Add(newSub.ClientInstanceId, newSub);
                    }

                    Log.TraceEvent(TraceEventType.Information, 0, "AddSubscriber: adding {0}-{1}", newSub.ConnectionData.EndpointType, newSub.ConnectionData.InstanceId);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "AddSubscriber: exception {0}", exception);
                // If the subscriber cannot be created, the connection is marked Disconnected and
                // the exception is passed on, so the connect request gets an error reply and the
                // client checker drops the connection on its next pass.
                conn.ClientStatus = ClientConnectionStatus.Disconnected;
                throw;
            }
        }


        /// <summary>
        /// Finds the subscriber object with the given channel, or null if there is no match. The channel may be changing
        /// so you are given the state that it used to be.
        /// </summary>
        private AssignerServiceSubscriberInfo GetServiceSubscriberWithChannel(IContextChannel channel)
        {
            // Matches by reference equality on the subscriber's context channel; with several
            // matches, the first found in dictionary order is returned.
            Log.TraceEvent(TraceEventType.Verbose, 0, "GetServiceSubscriberWithChannel called with channel {0}", channel.SessionId);
            AssignerServiceSubscriberInfo sub = null;

            lock (this.subscribers)
            {
                foreach (var subscriber in this.subscribers.Values)
                {
                    if (subscriber != null && subscriber.Context.Channel == channel)
                    {
                        Log.TraceEvent(TraceEventType.Verbose, 0, "GetServiceSubscriberWithChannel got: {0}", subscriber);
                        sub = subscriber;
                        break;
                    }
                }
            }

            return sub;
        }

        private void RemoveServiceAndAssignerSubscriberInfo(ClientConnectionData conn, string reason)
        {
            try
            {
                Log.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "RemoveServiceAndAssignerSubscriberInfo called because \"" + reason + "\" connection data " + conn.DiagName());

                // The assigner drops the subscriber before the service does; once the entry is
                // gone, CheckConnectedClients times the client out using the ContactTickCount
                // copied below instead of the subscriber's LastUpdateTicks.
                this.assigner.RemoveSubscriberInstance(conn.InstanceId);
                lock (this.subscribers)
                {
                    if (this.subscribers.ContainsKey(conn.InstanceId))
                    {
                        this.subscribers[conn.InstanceId].PrepareSubscriberForRemoval();

                        // preserve the last contact tick count on the item to be removed
                        conn.ContactTickCount = this.subscribers[conn.InstanceId].LastUpdateTicks;
                        this.subscribers.Remove(conn.InstanceId);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged, so callers go on to close the channel and remove the
                // connection regardless.
                Log.TraceEvent(TraceEventType.Error, 0, "RemoveClientSubscriberInfo exception: {0}", exception.Message);
            }
        }

        private void RemoveConnection(ClientConnectionData conn)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "RemoveConnection: called for {0}", conn.DiagName());
            lock (this.connectionsLock)
            {
                // A missing entry is logged rather than thrown, since the checker and channel-down
                // handling can both try to remove the same connection.
                if (this.clientConnections.ContainsKey(conn.InstanceId))
                {
                    this.clientConnections.Remove(conn.InstanceId);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "RemoveConnection: cannot find connection for client {0}", conn.DiagName());
                }
            }
        }

        private void AddConnection(ClientConnectionData conn)
        {
            lock (this.connectionsLock)
            {
                // Dictionary.Add throws if the instance ID is already a key, so callers must not
                // add an ID that is still present.
                this.clientConnections.Add(conn.InstanceId, conn);
            }
        }

        private void HandleChannelDown(IContextChannel channel)
        {
            // Holding connectionsLock while removing the subscriber and then the connection keeps
            // the checker from working on the same client halfway through.
            lock (this.connectionsLock)
            {
                // The subscriber and the connection are looked up separately because one is
                // matched through its stored context's channel and the other through its own
                // Channel property.
                var s = this.GetServiceSubscriberWithChannel(channel);
                if (s != null)
                {
                    this.RemoveServiceAndAssignerSubscriberInfo(s.ConnectionData, "SubscriberError");
                }

                var conn = this.GetClientDataForChannel(channel);
                if (conn != null)
                {
                    conn.ClientStatus = ClientConnectionStatus.Disconnected;
                    this.CloseChannel(conn);
                    this.RemoveConnection(conn);
                    // The copy passed to listeners shows the Disconnected status set above.
                    this.CallClientConnectionChange(conn);
                }
            }
        }

        private ClientConnectionData GetClientDataForChannel(IContextChannel channel)
        {
            // Reads clientConnections without taking connectionsLock itself, so callers must
            // already hold it, as HandleChannelDown does; with several matches only the first is
            // returned.
            var conns = this.clientConnections.Values.Where(c => c.Channel == channel).ToList();
            Log.TraceEvent(TraceEventType.Verbose, 0, "GetClientDataForChannel : got {0} clientConnection(s)", conns.Count);
            return conns.FirstOrDefault();
        }

        private void ChannelFaulted(object sender, EventArgs e)
        {
            Log.TraceEvent(TraceEventType.Error, 0, "ChannelFaulted event fired for sessionId {0}", ((IContextChannel)sender).SessionId);
            // The teardown runs on a task instead of the WCF thread raising the event; an
            // exception is rethrown only when the process is set to let unhandled exceptions
            // terminate it, otherwise it is just logged.
            Task.Run(
                () =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("AssignerService.ChannelFaulted");
                        this.HandleChannelDown((IContextChannel)sender);
                    }
                    catch (Exception exception)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "ChannelFaulted: Got exception: {0}", exception);
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
        }

        private void ChannelClosed(object sender, EventArgs e)
        {
            Log.TraceEvent(TraceEventType.Error, 0, "ChannelClosed event fired for sessionId {0}", ((IContextChannel)sender).SessionId);
            // Same teardown as ChannelFaulted, so closing and faulting lead to the same removal of
            // subscriber and connection.
            Task.Run(
                () =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("AssignerService.ChannelClosed");
                        this.HandleChannelDown((IContextChannel)sender);
                    }
                    catch (Exception exception)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "ChannelClosed: Got exception: {0}", exception);
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
        }

        private void CloseChannel(ClientConnectionData conn)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "CloseChannel called with connection: {0}", conn.DiagName());
            if (conn.Channel == null)
            {
                return;
            }

            try
            {
                // The handlers are removed first so that closing the channel here does not raise
                // ChannelClosed and start another HandleChannelDown for the same client.
                conn.Channel.Faulted -= this.ChannelFaulted;

                conn.Channel.Closed -= this.ChannelClosed;
                // A faulted WCF channel cannot be closed gracefully, so it is aborted; an already
                // closed one is left as it is.
                if (conn.Channel.State == CommunicationState.Faulted)
                {
                    conn.Channel.Abort();
                }
                else if (conn.Channel.State != CommunicationState.Closed)
                {
                    var channel = conn.Channel;
                    // Closes asynchronously with a 5-second timeout so the caller, which may hold
                    // connectionsLock, does not wait; if EndClose fails, the channel is aborted in
                    // the callback.
                    channel.BeginClose(new TimeSpan(0, 0, 5), _ => { try { channel.EndClose(_); } catch { channel.Abort(); } }, null);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CloseChannel exception {0}", exception);
                // Any failure while unhooking or starting the close falls back to aborting the
                // channel.
                conn.Channel.Abort();
            }
        }

        /// <summary>
        /// Finds the client connection with the given instance ID, or null if there is none.
        /// </summary>
        /// <param name="instanceId">
        /// The instance id.
        /// </param>
        /// <returns>
        /// The client connection data.
        /// </returns>
        private ClientConnectionData GetClientConnection(int instanceId)
        {
            ClientConnectionData conn;
            lock (this.connectionsLock)
            {
                this.clientConnections.TryGetValue(instanceId, out conn);
            }

            return conn;
        }

        private ClientConnectionData AddNewClient(EndpointConnectionData details, int instanceId)
        {
            // The connection data is built from the client's own details, with the
            // server-generated instance ID overriding any ID they carried.
            var conn = new ClientConnectionData(details) { InstanceId = instanceId };

            this.AddConnection(conn);
            Log.TraceEvent(TraceEventType.Verbose, 0, "AddNewClient: Added new client connection '{0}'", details);
            return conn;
        }

        private void CheckSessionId(int instanceId)
        {
            // Only logs; a changed session ID is reported as a warning and the stored context is
            // left as it is.
            var lockResult = this.GetClientConnection(instanceId);
            if (lockResult != null)
            {
                if (lockResult.ExecutionContext == null)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "CheckSessionId: Stored OperationContext is null for client with InstanceID {0}", instanceId);
                }
                else if (lockResult.ExecutionContext.Channel.SessionId != OperationContext.Current.Channel.SessionId)
                {
                    Log.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "CheckSessionId: Session ID has changed for client with Instance ID {0}. Session was {1} now {2}",
                        instanceId,
                        lockResult.ExecutionContext.Channel.SessionId,
                        OperationContext.Current.Channel.SessionId);
                }
            }
            else
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "CheckSessionId: Could not find data for client with InstanceID {0}", instanceId);
            }
        }

        /// <summary>
        /// Ensures the client has an OperationContext stored
        /// </summary>
        private void UpdateClientChannel(ClientConnectionData conn)
        {
            // The context and the event handlers are set only once per connection, so calling this
            // again cannot attach the Faulted and Closed handlers twice.
            if (conn.ExecutionContext == null)
            {
                Log.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "UpdateClientChannel client {0}-{1} status={2}",
                    conn.InstanceId,
                    conn.EndpointType,
                    conn.ClientStatus);

                conn.ExecutionContext = OperationContext.Current;
                conn.Channel.Faulted += this.ChannelFaulted; // event handler for channel faulting
                conn.Channel.Closed += this.ChannelClosed; // event handler for channel closing
            }
        }

        private void StartClientChecker()
        {
            // A background thread does not keep the process alive at exit, and its below-normal
            // priority keeps the periodic checks from competing with service calls.
            var checker = new Thread(this.CheckConnectedClients)
            {
                Name = "Assigner Service Client Checker",
                Priority = ThreadPriority.BelowNormal,
                IsBackground = true,
            };
            ThreadManager.Add(checker);
            checker.Start();
        }

        private void CheckConnectedClients()
        {
            ThreadManager.Add((string)null);

            // The shutdown flag is tested only before each sleep, so after shutdown begins the
            // thread can run at most one more pass.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                Thread.Sleep(CheckClientsInterval);

                // Go through list of clients and remove any that have not made contact for some time
                try
                {
                    lock (this.connectionsLock)
                    {
                        // we need to copy the list here otherwise we have to do a cunning dance to remove the items in a step after iteration
                        foreach (var conn in this.clientConnections.Values.ToList())
                        {
                            Log.TraceEvent(TraceEventType.Verbose, 0, "Checking client {0}", conn);
                            var sub = this.GetSubscriber(conn.InstanceId);

                            // Uses the subscriber's last call time while it exists and the
                            // connection's preserved contact time once it has gone. Example with
                            // the default timeout: last contact at tick 1000 and now 125000 gives
                            // 124000, which is above 120000, so the client is marked Disconnected.
                            var timeSinceLastPoll = sub != null
                                                        ? Environment.TickCount - sub.LastUpdateTicks
                                                        : Environment.TickCount - conn.ContactTickCount;
                            if (timeSinceLastPoll > this.TimeToKeepClientConnection)
                            {
                                conn.ClientStatus = ClientConnectionStatus.Disconnected;
                                Log.TraceEvent(
                                    TraceEventType.Warning,
                                    0,
                                    "client {0} has not made contact for {1} ticks, removing from connections.",
                                    conn.DiagName(),
                                    timeSinceLastPoll);
                            }

                            // Clients marked Faulted by DisconnectClient, or Disconnected here or
                            // elsewhere, are cleaned up on this pass, so removal of the channel
                            // and connection entry happens here rather than in DisconnectClient
                            // itself.
                            if (conn.ClientStatus == ClientConnectionStatus.Disconnected
                                || conn.ClientStatus == ClientConnectionStatus.Faulted)
                            {
                                // found records whether a subscriber was still present; only then
                                // is the change announced, so a client already announced by
                                // DisconnectClient or HandleChannelDown is not announced twice.
                                var found = false;
                                lock (this.subscribers)
                                {
                                    if (this.subscribers.ContainsKey(conn.InstanceId))
                                    {
                                        this.RemoveServiceAndAssignerSubscriberInfo(conn, "CheckConnectedClients");
                                        found = true;
                                    }
                                }

                                this.CloseChannel(conn);
                                this.RemoveConnection(conn);

                                if (found)
                                {
                                    // Only TabletBridge clients also produce a warning status
                                    // message naming the machine that is being disconnected.
                                    if (conn.EndpointType == ComponentType.TabletBridge)
                                    {
                                        this.assigner.SendStatusMessage(new WarningMsgEventArgs("Disconnecting " + conn.EndpointMachineName + " client"));
                                    }

                                    this.CallClientConnectionChange(conn);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The catch is inside the loop, so one failing pass is logged and the thread
                    // goes on to the next pass.
                    Log.TraceEvent(TraceEventType.Error, 0, "CheckConnectedClients: Encountered exception: {0}", exception);
                }
            }
        }

        /// <summary>
        /// The call client connection change.
        /// </summary>
        /// <param name="connection">
        /// The conn.
        /// </param>
        /// <remarks>
        /// If it didn''t copy I think the stuff that listens to that event would need locking, which would likely lead to deadlocks.
        /// </remarks>
        private void CallClientConnectionChange(ClientConnectionData connection)
        {
            try
            {
                // Listeners get a copy made now, so later changes to the live connection data,
                // made under locks they do not hold, cannot change what they see.
                var conn = new ClientConnectionData(connection);
                this.connectionChangeQueue.EnqueueTask(() => this.ConnectionChangedAction(new ConnectionEventArgs(conn)));
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CallClientConnectionChange encountered exception: {0}", exception);
            }
        }

        private void ConnectionChangedAction(ConnectionEventArgs e)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "ConnectionChangedAction with {0}:{1}", e.Connection.DiagName(), (e.Connection as ClientConnectionData)?.ClientStatus.ToString() ?? "Not client connection data!");
            // The null-conditional invoke makes a change with no handlers attached a no-op.
            this.ConnectionChanged?.Invoke(this, e);
        }

        private void ReturnProxyDisplayMessage(AssignerServiceSubscriberInfo subscriber, int functionHandle, MsgEventArgs message)
        {
            try
            {
                if (this.allowDisplay)
                {
                    // Sends the server's instance ID and the location the client gave for this
                    // server, so the client can tell which server the message is from; a failed
                    // send aborts that subscriber's channel.
                    subscriber.Context.GetCallbackChannel<IAssignerServiceCallback>().ReturnProxyDisplayMessage(
                        this.serverDiagnostics.ServerInstanceId,
                        subscriber.ClientsIdeaOfServerLocation,
                        functionHandle,
                        message);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to return message to specific server.");
                Log.TraceEvent(TraceEventType.Verbose, 0, "Error {0}", exception);
                subscriber.AbortChannel();
            }
        }

        private void ReturnProxyAllDisplayMessage(AssignerServiceSubscriberInfo subscriber, int functionHandle, MsgEventArgs message)
        {
            try
            {
                if (this.allowDisplay)
                {
                    subscriber.Context.GetCallbackChannel<IAssignerServiceCallback>().ReturnProxyAllDisplayMessage(
                        this.serverDiagnostics.ServerInstanceId,
                        subscriber.ClientsIdeaOfServerLocation,
                        functionHandle,
                        message);
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to return all message to specific server.");
                Log.TraceEvent(TraceEventType.Verbose, 0, "Error {0}", exception);
                subscriber.AbortChannel();
            }
        }

        private void PleaseResynchronise(AssignerServiceSubscriberInfo subscriber)
        {
            try
            {
                // Not gated by allowDisplay, unlike the two display replies above.
                subscriber.Context.GetCallbackChannel<IAssignerServiceCallback>().PleaseResynchronise(
                    this.serverDiagnostics.ServerInstanceId,
                    subscriber.ClientsIdeaOfServerLocation);
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to as server to please resynchronise.");
                Log.TraceEvent(TraceEventType.Verbose, 0, "Error {0}", exception);
                subscriber.AbortChannel();
            }
        }

        private void Initialise()
        {
            // Exchange returns the old value, so only the first caller sees 0 and carries on;
            // every later caller returns at once.
            if (Interlocked.Exchange(ref this.initialised, 1) != 0)
            {
                return;
            }

            // Order of setup: hook LAN MAC changes, start the client checker, register the console
            // commands, then start the keep-alive timer.
            this.SubscribeToLanAdapter();
            this.StartClientChecker();
            this.DisconnectMemory();
            this.StartKeepAlive();
        }

        private void OnHostProviderInitialised(object sender, IpAddressChangeEventArgs e)
        {
            // If the main IP address is still missing, the handler stays attached and waits for
            // the next event before running setup.
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "HostNetworkInfo not yet initialised.");
                return;
            }

            Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= this.OnHostProviderInitialised;
            this.Initialise();
        }

        private void SubscribeToLanAdapter()
        {
            var lanAdapter = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetworkUtils.Platform.NetAdapterId.Lan);
            // Without a LAN adapter the handler is never attached, so the MAC address keeps its
            // initial fixed string.
            if (lanAdapter != null)
            {
                lanAdapter.HwSettingsChanged += this.OnHwSettingsChanged;
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "No LAN adapter data found for server {0}", this.componentType);
            }
        }

        private void OnHwSettingsChanged(object sender, NetworkUtils.Platform.HwSettingsChangeEventArgs e)
        {
            var macAddress = e.NewHwSettings.MacAddress;
            // A null or empty new MAC marks the address invalid and puts back the same fixed
            // string set in the constructor.
            this.serverDiagnostics.ServerMacAddressValid = !string.IsNullOrEmpty(macAddress);
            this.serverDiagnostics.ServerMacAddress = this.serverDiagnostics.ServerMacAddressValid ? macAddress : "00bad0add000";
        }

        /// <summary>
        /// Registers the diagnostic console commands of the service.
        /// </summary>
        private void DisconnectMemory()
        {
            // Builds a command level with five diagnostic commands and adds it under the
            // "ASSigner" level of the shared interpreter, which is found or created by that call.
            var level = new CmdLevel("SERVice", "Assigner Service diagnostics");
            level.AddCmd(new Cmd("Subscribers", "List all subscribers", this.ListSubscribersCmd));
            level.AddCmd(new Cmd("Allow", "[t/f] Set/show sending of display info on/off", this.AllowDisplayCmd));
            level.AddCmd(new Cmd("COnnections", "List all connections", this.ListConnectionsCmd));
            level.AddCmd(new Cmd("SEndmessage", "<message> Send a diagnostic text message to all clients", this.SendMessageCmd));
            level.AddCmd(
                new Cmd(
                    "Timeout",
                    "<timeout secs> Set clients' timeout period in seconds",
                    this.TimeoutCmd,
                    new Argument[] { new MandatoryArgument("timeoutsec", "Client disconnect timeout in seconds") }));
            Singleton<Interp>.Instance.FindOrAddLevel("ASSigner", null).AddCmd(level);
        }

        private void ListSubscribersCmd()
        {
            Console.WriteLine("Listing all subscribers:");
            foreach (var subscriber in this.GetSubscribersSnapshot())
            {
                Console.WriteLine("{0}", subscriber);
            }
        }

        private void ListConnectionsCmd()
        {
            Console.WriteLine("Client Connections:");
            var connections = this.GetConnectionsSnapshot();
            var index = 0;
            foreach (var conn in connections)
            {
                var sub = this.GetSubscriber(conn.InstanceId);
                // Same elapsed-time rule as CheckConnectedClients, so the Ticks column shows how
                // close each client is to the timeout.
                var ticks = sub != null
                                ? Environment.TickCount - sub.LastUpdateTicks
                                : Environment.TickCount - conn.ContactTickCount;
                Console.WriteLine(
                    "{0}:{1} ID={2} Name={3} Status={4} Ticks={5} Chan={6}",
                    index++,
                    conn.EndpointType,
                    conn.InstanceId,
                    conn.EndpointMachineName,
                    conn.ClientStatus,
                    ticks,
                    conn.Channel == null ? "null" : conn.Channel.State.ToString());
            }
        }

        private void AllowDisplayCmd()
        {
            // With nothing more on the line the command only shows the current setting; otherwise
            // the next token is read as a boolean and stored.
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                this.allowDisplay = Singleton<Interp>.Instance.GetBoolean();
            }

            Console.WriteLine("Allow display is set to {0}", this.allowDisplay);
        }

        private IEnumerable<ClientConnectionData> GetConnectionsSnapshot()
        {
            List<ClientConnectionData> connections;
            lock (this.connectionsLock)
            {
                // The copy is taken under the lock so the listing can iterate without holding
                // connectionsLock.
                connections = this.clientConnections.Values.ToList();
            }

            return connections;
        }

        private void SendMessageCmd()
        {
            // The whole rest of the command line, spaces included, becomes the message sent to
            // every subscriber.
            var message = Singleton<Interp>.Instance.RestOfLine();
            this.AllReturnMessage(message);
        }

        private void TimeoutCmd(UserArgumentValues args)
        {
            int seconds;
            if (args.GetInt32ValueForArgument("timeoutsec", out seconds))
            {
                // Values below 5 seconds are refused and the old timeout stays; e.g. 30 is
                // accepted and stored as 30000 ms.
                if (seconds < 5)
                {
                    Console.WriteLine("Timeout is too short, I'm not setting it to that.");
                    return;
                }

                Console.WriteLine("Setting disconnect timeout to {0} secs)", seconds);
                this.clientTimeoutMs = seconds * 1000;
            }
        }

        private void CheckOperationTime(string operation, int startTicks, int thresholdMs = QuickOperationThreshold)
        {
            // The elapsed time is measured only in development mode. Example: a start of 1000 and
            // a current tick count of 1025 gives 25 ms, above the 20 ms quick threshold, so a
            // warning is logged.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                var elapsed = Environment.TickCount - startTicks;
                if (elapsed > thresholdMs)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "IAssigner service operation \"{0}\" took too long ({1}ms)", operation, elapsed);
                }
            }
        }

        private bool CheckSubscriberExistsAndUpdateTicks(int subscriberId)
        {
            var startTicks = Environment.TickCount;
            var exists = false;
            try
            {
                var sub = this.GetSubscriber(subscriberId);
                if (sub != null)
                {
                    // Writing the current tick count here is what CheckConnectedClients measures
                    // inactivity from.
                    sub.LastUpdateTicks = Environment.TickCount;
                    exists = true;
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "CheckSubscriberExistsAndUpdateTicks: Exception: {0}", exception);
            }
            finally
            {
                this.CheckOperationTime("CheckSubscriberExistsAndUpdateTicks", startTicks, QuickOperationThreshold);
            }

            return exists;
        }

        private static int NextInstanceId()
        {
            var bytes = new byte[4];
            InstanceIdGenerator.GetBytes(bytes);
            // Four random bytes become an int and the AND clears the sign bit, giving a value from
            // 0 to int.MaxValue; e.g. bytes reading as -5 become 2147483643.
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        private ClientConnectionData ConnectClient(ClientSubscriptionRequestArgs request)
        {
            var instanceId = NextInstanceId();
            // A random ID can repeat an existing one; the older client holding it is disconnected
            // first.
            if (this.GetClientConnection(instanceId) != null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ConnectClient: There is already a client with instance ID {0} - removing...", instanceId);
                this.DisconnectClient(instanceId, "Client is connecting with same ID!");
            }

            var conn = this.AddNewClient(request.ClientDetails, instanceId);
            // The connection is stored before the subscriber is added, and it is marked
            // ConnectedOk and announced only if adding the subscriber did not throw.
            this.AddServiceAndAssignerSubscriber(conn, request.ServerLocationFromClient, "ConnectClient");
            conn.ClientStatus = ClientConnectionStatus.ConnectedOk;
            this.CallClientConnectionChange(conn);
            return conn;
        }

        private void DisconnectClient(int instanceId, string reason)
        {
            var conn = this.GetClientConnection(instanceId);
            if (conn != null)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "DisconnectClient: Disconnect client with ID {0} because \"{1}\"", instanceId, reason);
                // The subscriber is removed only if still present, so a repeated disconnect for
                // the same ID does not remove it twice.
                lock (this.subscribers)
                {
                    if (this.subscribers.ContainsKey(conn.InstanceId))
                    {
                        this.RemoveServiceAndAssignerSubscriberInfo(conn, "DisconnectClient");
                    }
                }

                // The status is set to Faulted rather than removing the connection here;
                // CheckConnectedClients closes the channel and removes the entry on its next pass.
                conn.ClientStatus = ClientConnectionStatus.Faulted;
                this.CallClientConnectionChange(conn);
            }
        }

        private void StartKeepAlive()
        {
            Log.TraceEvent(TraceEventType.Information, 0, "StartKeepAlive: Starting keep alive timer for AssignerService.");
            lock (this.keepAliveTimerLock)
            {
                // The period is infinite, making this a one-shot timer; SendKeepAlive re-arms it
                // after each run, so two keep-alive callbacks never overlap.
                this.keepAliveTimer = new Timer(this.SendKeepAlive, null, this.keepAliveInitialPeriod, Timeout.InfiniteTimeSpan);
            }
        }

        private Dictionary<int, ClientConnectionData> GetConnectionsCopy()
        {
            lock (this.connectionsLock)
            {
                // Copies the dictionary under the lock so keep-alives can be sent without holding
                // connectionsLock during remote calls.
                return new Dictionary<int, ClientConnectionData>(this.clientConnections);
            }
        }

        private void SendKeepAlive(object state)
        {
            if (LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                return;
            }

            try
            {
                ThreadManager.AddAndSetDebugName("AssignerService.SendKeepAlive");
                foreach (var connection in this.GetConnectionsCopy())
                {
                    try
                    {
                        Log.TraceEvent(TraceEventType.Verbose, 0, "AssignerService: SendKeepAlive: Sending keep alive.");
                        // A connection without a stored context throws here and is caught below,
                        // which only skips that connection; a callback is used only while it is in
                        // the Opened state.
                        var callback = connection.Value.ExecutionContext.GetCallbackChannel<IAssignerServiceCallback>();
                        if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                        {
                            ((NetworkUtils.Platform.IKeepAlive)callback).OneWayKeepAlive(
                                "Keep alive from IAssignerService (on \"" + Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress() + "\"");
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "[AssignerService: SendKeepAlive: Sending keep alive failed with: " + exception.Message);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, string.Format("[AssignerService: SendKeepAlive: Unexpected exception: {0}", exception));
            }
            finally
            {
                try
                {
                    // Re-arming is skipped once shutdown has begun, which stops the keep-alive
                    // chain; otherwise the next run is set for 2 seconds after this one ends.
                    if (!LifetimeManagement.ApplicationHasBegunShuttingDown)
                    {
                        lock (this.keepAliveTimerLock)
                        {
                            this.keepAliveTimer?.Change(this.keepAlivePeriod, Timeout.InfiniteTimeSpan);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, string.Format("[AssignerService: SendKeepAlive: Exception resetting timer {0}", exception));
                }

                ThreadManager.ClearDebugName();
            }
        }
        #region timer funcs

        /// <summary>
        /// Gets the how long to keep a client with no connection in the list before removal.
        /// </summary>
        private int TimeToKeepClientConnection => this.clientTimeoutMs == 0 ? ArbitraryTimeToKeepClientConnection : this.clientTimeoutMs;
        #endregion
        /// <summary>
        /// Diagnostics for the server.
        /// </summary>
        private class ServerDiagnostics
        {
            /// <summary>
            /// The server MAC address.
            /// </summary>
            public string ServerMacAddress { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether server MAC address valid.
            /// </summary>
            public bool ServerMacAddressValid { get; set; }

            /// <summary>
            /// Gets or sets the server machine name.
            /// </summary>
            public string ServerMachineName { get; set; }

            /// <summary>
            /// Gets or sets the server instance id.
            /// </summary>
            public int ServerInstanceId { get; set; }

            /// <summary>
            /// Writes the server data to the console.
            /// </summary>
            /// <param name="preamble">
            /// The preamble.
            /// </param>
            public void Show(string preamble)
            {
                Console.WriteLine("{0}Server MAC Address {1}", preamble, this.ServerMacAddress);
                Console.WriteLine("{0}Server MAC Address Valid {1}", preamble, this.ServerMacAddressValid);
                Console.WriteLine("{0}Server Machine Name {1}", preamble, this.ServerMachineName);
                Console.WriteLine("{0}Server Instance ID {1}", preamble, this.ServerInstanceId);
            }
        }
    }
}
