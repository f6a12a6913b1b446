/*
 * Keeps a duplex service connection from this process to the assigner service at one server
 * location and carries assignment traffic over it. The constructor builds the connection, hooks
 * its state events and starts two one-shot timers: a keep-alive that fires every two seconds and a
 * tick-offset resynchronisation that fires hourly by default. When the connection comes up,
 * OnConnectionStateHasChanged subscribes, measures the server tick offset and registers the
 * solution on a pool thread; when it drops, the status is reset and client proxies are unassigned.
 * Batched calls go through the nested InputBatcher, whose background thread sends lists of up to
 * 100 elements with BatchInput. Code that calls the service takes the lock on the connection
 * object first and then ClientLock, always in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Works with one server location, fixed at construction. ConnectedAndSubscribed, meaning the
    /// transport is up and the status is Subscribed, gates keep-alives, messages, proxy creation
    /// and batch sends.
    /// </summary>
    public class AssignerClient
    {
        /// <summary>
        /// Used to wait for proxy functions, to register the solution after each connect and to
        /// unassign client proxies on disconnect. It is also handed to the service callback
        /// handler.
        /// </summary>
        readonly Assigner m_assigner;
        /// <summary>
        /// Holds client and server endpoint details, the server status and the client InstanceId.
        /// The InstanceId is -1 while disconnected and is passed with every instance-scoped service
        /// call.
        /// </summary>
        ServiceConnectionInfo m_serverServiceInfo;
        /// <summary>
        /// Its object is also used as the lock for connection state. ClientLock is a second, inner
        /// lock taken around each use of Client.
        /// </summary>
        readonly ConnectedDuplexManagedClient<IAssignerService, IAssignerServiceCallback> m_connection;
        readonly SeverityTraceSource m_traceSource;
        /// <summary>
        /// Created with an Information source level and used for connection, reassignment and
        /// tick-offset milestones.
        /// </summary>
        readonly SeverityTraceSource m_traceSourceForConnectionInformation;
        readonly InputBatcher m_inputBatcher;
        /// <summary>
        /// ConnectionChanged handlers are run as tasks on this queue rather than directly from the
        /// connection state handler.
        /// </summary>
        readonly PcQueue m_connectionChangedQueue;
        /// <summary>
        /// One-shot timer, because the period is InfiniteTimeSpan. TellServerWeAreAlive rearms it
        /// in its finally block, so keep-alive calls never overlap.
        /// </summary>
        readonly Timer m_connectionTimer;
        /// <summary>
        /// Serves as both the first delay and every later rearm delay of the keep-alive timer.
        /// </summary>
        readonly TimeSpan m_timeBetweenReconnects = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Guards m_lastSequenceNumber in CheckSequence, separately from the connection lock.
        /// </summary>
        readonly object m_sequenceNumberMonitor = new object();
        /// <summary>
        /// Reset to 0 on each connect, so the first sequence number expected after a reconnect is
        /// 1.
        /// </summary>
        int m_lastSequenceNumber;
        readonly string m_nameForCommand;

        /// <summary>
        /// The derived name is the lowercased short component type name, an underscore and the
        /// short location name. It is used for the trace sources, the queue and the command level
        /// name.
        /// </summary>
        public AssignerClient( ServerLocation serverLocation, Assigner assigner, ComponentType type, HostNetworkInfo netInfo, NetworkComponentType connectToComponent,
            bool disableInputTimeout )
        {
            var name = type.ShortEnumName().ToLower() + "_" + serverLocation.ShortEnumName();

            m_nameForCommand = "Client_" + name;
            m_traceSource = new SeverityTraceSource("AssignerClient_" + name);
            m_traceSourceForConnectionInformation = new SeverityTraceSource("AssignerClient_" + name + "(info)", SourceLevels.Information);

            // Read when an endpoint connects, to turn off the input timeout for net.tcp endpoints.
            m_disableInputTimeout = disableInputTimeout;

            // Registers UpdateIpAddress so that later address changes are written into
            // ClientDetails. The address returned now seeds the endpoint data.
            var thisHost = netInfo.RegisterAndGetCurrentIpAddress( UpdateIpAddress );

            var endpointData = new EndpointConnectionData( type, ProcessUtil.MachineName )
            {
                EndpointNetworkComponentType = connectToComponent.ToString(),
                EndPointIpAddress = thisHost,
                EndpointUserName = ProcessUtil.MachineName
            };

            // Pairs this machine's endpoint data with the target location. The subscription
            // requests send the ClientDetails held in this object.
            m_serverServiceInfo = new ServiceConnectionInfo( endpointData, serverLocation );
            m_assigner = assigner;

            m_connectionChangedQueue = new PcQueue( "AssignerClient Connection Change notifier " + name, m_traceSource, ThreadPriority.Normal );

            // The InputBatcher constructor starts its sending thread at once and reads
            // m_serverServiceInfo.ServerLocation for the thread name, so m_serverServiceInfo must
            // already be set here.
            m_inputBatcher = new InputBatcher( this, m_traceSource );

            // The callback handler gets both the assigner and this client, so callbacks from the
            // service can reach either one.
            m_connection = new ConnectedDuplexManagedClient<IAssignerService, IAssignerServiceCallback>(
                new AssignerServiceCallbackHandler( m_assigner, this ), connectToComponent, typeof( IAssignerService ).ToString(), true, DefaultBindings.GetLargeMessageServiceBindings() );
            // Gives the connection's client side its own synchronization context, named after the
            // server location.
            m_connection.SynchronizationContextForClient = new AssignerSyncronisationContext( $"WCF client thread for \"{serverLocation}\"" );

            // Installs the protobuf behaviour replacer before StartConnecting, so it is in place
            // before the first connection attempt.
            ReplaceBehaviours();

            // Both handlers are attached before StartConnecting, so no state change from the first
            // attempt is missed.
            m_connection.PrepareForDisconnect += OnPrepareForDisconnect;
            m_connection.ConnectionStateHasChanged += OnConnectionStateHasChanged;

            // Get the server to subscribe to us...
            m_connection.StartConnecting();

            // And wait for that to take effect
            m_connectionTimer = new Timer( TellServerWeAreAlive, null, m_timeBetweenReconnects, Timeout.InfiniteTimeSpan );

            // Starts the hourly tick-offset resynchronisation. This must come after the fields it
            // uses are set, because the timer callback uses m_connection and the trace sources.
            StartResychroniseTimer();
        }

        /// <summary>
        /// Clears the batcher's enabled flag. Add then stops stamping AddTime, and SendBatches
        /// stops discarding stale input and sends lists unchanged.
        /// </summary>
        public void DisableInputtimout()
        {
            m_inputBatcher.DisableInputTimeout();
        }

        /// <summary>
        /// Records the current tick count and re-enables the timeout. Stamping and stale-input
        /// filtering resume only once ACTIVITY_TIMEOUT (60 s) has passed since this call.
        /// </summary>
        public void EnableInputTimoutAfterDelay()
        {
            m_inputBatcher.EnableInputTimeout();
        }

        /// <summary>
        /// Called back when the Surface ID becomes known after subscribing. The ID is re-sent only
        /// while connected, only when a value is present, and only to service version 5 or later.
        /// An unknown version counts as too old.
        /// </summary>
        void SurfaceIdUpdateCallback( object param, SurfaceId? surfaceId )
        {
            m_traceSource.TraceEvent( TraceEventType.Information, (int)EventIds.ClientPart, "SurfaceIdUpdateCallback: Got callback with Surface ID {0}", surfaceId );
            // Holds the connection lock across the check and the request, the same lock
            // OnConnectionStateHasChanged takes, so the connection state cannot be changed by that
            // handler in between.
            lock ( m_connection )
            {
                if ( m_connection.Connected() )
                {
                    if ( !surfaceId.HasValue )
                    {
                        m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "SurfaceIdUpdateCallback: Called back but there is no Surface ID!" );
                        return;
                    }

                    if ( !m_serviceVersion.HasValue || m_serviceVersion < 5 )
                    {
                        m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "SurfaceIdUpdateCallback: Service version too old to update Surface ID" );
                        return;
                    }

                    // Stores the new index and mode in ClientDetails before sending, so any later
                    // subscription request also carries them.
                    m_serverServiceInfo.ClientDetails.Index = surfaceId.Value.ConnectionIndex;
                    m_serverServiceInfo.ClientDetails.ConnectivityMode = surfaceId.Value.ConnectivityMode.ToString();

                    // ReSharper disable once IntroduceOptionalParameters.Local
                    var request = new ClientSubscriptionRequestArgs
                    {
                        Command = ServerConnectionCommand.UpdateSubscriptionOnly,
                        ServerLocationFromClient = m_serverServiceInfo.ServerLocation,
                        ClientDetails = m_serverServiceInfo.ClientDetails
                    };

                    try
                    {
                        ServerSubscriptionReplyArgs reply;
                        lock ( m_connection.ClientLock )
                        {
                            reply = m_connection.Client.UpdateSubscription( request );
                        }

                        // Only the status and the message are taken from this reply.
                        m_serverServiceInfo.ServerStatus = reply.ServerStatus;
                        m_serverServiceInfo.ServerMessage = reply.ServerMessage;
                    }
                    catch ( Exception ex )
                    {
                        // A failed update is only logged. ClientDetails keeps the new index and
                        // mode anyway.
                        m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "SurfaceIdUpdateCallback: Exception: {0}", ex );
                    }
                }
                else
                {
                    m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "SurfaceIdUpdateCallback: Cannot update Surface ID - Not connected." );
                }
            }
        }

        /// <summary>
        /// Calls UpdateSubscription() in ManagedDuplexClient.
        /// </summary>
        void UpdateServerStatus( bool subscribe )
        {
            // Does nothing when not connected. OnPrepareForDisconnect relies on this call running
            // while the transport is still up, so that the Unsubscribe reaches the server.
            lock ( m_connection )
            {
                if ( m_connection.Connected() )
                {
                    // The endpoint address and locality are read from the current connection on
                    // each call.
                    m_serverServiceInfo.ClientDetails.Address = m_connection.CurrentEndpoint;
                    m_serverServiceInfo.ClientDetails.IsLocal = m_connection.LocalUri;

                    if ( subscribe )
                    {
                        // Returns the ID if it is already known. When it is not,
                        // SurfaceIdUpdateCallback is registered to send it later with an
                        // UpdateSubscriptionOnly request.
                        var surfaceId = NetworkConnectionManager.Instance.GetSurfaceIdCallback( SurfaceIdUpdateCallback, this );
                        if ( !surfaceId.HasValue )
                        {
                            m_traceSource.TraceEvent( TraceEventType.Information, (int)EventIds.ClientPart, "UpdateServerStatus: Could not get Surface ID at connection time." );
                        }
                        // When the ID is missing, the index and mode of
                        // SurfaceId.DefaultInternalId are used, so the Subscribe request always
                        // carries values.
                        m_serverServiceInfo.ClientDetails.Index = (surfaceId ?? SurfaceId.DefaultInternalId).ConnectionIndex;
                        m_serverServiceInfo.ClientDetails.ConnectivityMode = (surfaceId ?? SurfaceId.DefaultInternalId).ConnectivityMode.ToString();
                    }

                    // ReSharper disable once IntroduceOptionalParameters.Local
                    var request = new ClientSubscriptionRequestArgs
                    {
                        Command = subscribe ? ServerConnectionCommand.Subscribe : ServerConnectionCommand.Unsubscribe,
                        ServerLocationFromClient = m_serverServiceInfo.ServerLocation,
                        ClientDetails = m_serverServiceInfo.ClientDetails
                    };

                    try
                    {
                        ServerSubscriptionReplyArgs reply;
                        lock ( m_connection.ClientLock )
                        {
                            reply = m_connection.Client.UpdateSubscription( request );
                        }
                        m_traceSource.TraceEvent( TraceEventType.Verbose, (int)EventIds.ClientPart, "UpdateServerStatus: reply was '{0}'", reply );

                        // The server's identity and status are taken from every reply, for
                        // Subscribe and Unsubscribe alike.
                        m_serverServiceInfo.ServerDetails.EndpointMacAddress = reply.ServerMacAddress;
                        m_serverServiceInfo.ServerDetails.EndpointMachineName = reply.ServerMachineName;
                        m_serverServiceInfo.ServerStatus = reply.ServerStatus;
                        // A ClientId of -1 after a Subscribe is logged but still stored, so later
                        // calls pass -1 as the InstanceId.
                        if ( ( reply.ClientId == -1 ) && subscribe )
                        {
                            m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "UpdateServerStatus: Got default ClientId in response to a connection attempt." );
                        }
                        m_serverServiceInfo.ClientDetails.InstanceId = reply.ClientId;
                        m_serverServiceInfo.ServerMessage = reply.ServerMessage;

                        // The service version is fetched only after a Subscribe. If that fails,
                        // m_serviceVersion stays as it was, which is null after any disconnect or
                        // unsubscribe, so ServiceVersion reports 1.
                        if ( subscribe )
                        {
                            try
                            {
                                lock ( m_connection.ClientLock )
                                {
                                    m_serviceVersion = m_connection.Client.AssignerServiceVersion();
                                }
                            }
                            catch ( Exception ex )
                            {
                                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "UpdateServerStatus: Failed to get service version: {0}", ex );
                            }
                        }
                        else
                        {
                            // Clearing the version on Unsubscribe makes SurfaceIdUpdateCallback
                            // refuse further Surface ID updates until the next subscribe.
                            m_serviceVersion = null;
                        }
                    }
                    catch ( Exception ex )
                    {
                        // Errors are swallowed here, so OnConnectionStateHasChanged goes on to
                        // mark the connection Subscribed even if this Subscribe failed.
                        m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "UpdateServerStatus: Get exception: {0}", ex );
                    }
                }
            }
        }

        #region Things to do on timer period
        /// <summary>
        /// Keep-alive callback on a timer thread. It sends the InstanceId only while connected and
        /// subscribed. The finally block always rearms the timer for another two seconds, so a
        /// failure does not stop the keep-alive cycle.
        /// </summary>
        void TellServerWeAreAlive( object param )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TellServerWeAreAlive" );

                m_traceSource.TraceEvent( TraceEventType.Verbose, (int) EventIds.ClientPart, "TellServerWeAreAlive() called" );

                try
                {
                    lock ( m_connection )
                    {
                        // ConnectedAndSubscribed takes the connection lock again. C# monitor locks
                        // are re-entrant, so this nested lock does not block the thread.
                        if ( ConnectedAndSubscribed() )
                        {
                            lock ( m_connection.ClientLock )
                            {
                                m_connection.Client.TellSeverWereAlive( m_serverServiceInfo.ClientDetails.InstanceId );
                            }
                        }
                    }
                }
                catch ( Exception e )
                {
                    m_traceSource.TraceEvent( TraceEventType.Error, (int) EventIds.ClientPart, "TellServerWeAreAlive: Failed with {0}", e );
                }
            }
            finally
            {
                m_connectionTimer.Change( m_timeBetweenReconnects, Timeout.InfiniteTimeSpan );
                ThreadManager.ClearDebugName();
            }
        }
        #endregion

        #region Connection state callbacks

        #region DoConnectionChanged
        /// <summary>
        /// Takes a snapshot of the event data under the connection lock and queues the handler
        /// call. The args are built now, so handlers see the state as it was at this moment, not
        /// when the queue runs the task.
        /// </summary>
        void DoConnectionChanged( ServiceConnectionInfo serverServiceInfo )
        {
            m_traceSource.TraceEvent( TraceEventType.Information, (int)EventIds.ClientPart, "DoConnectionChanged called with {0}", serverServiceInfo.ServerStatus );

            try
            {
                var args = new ConnectionChangedEventArgs();
                lock ( m_connection )
                {
                    args.Address = m_connection.CurrentEndpoint;
                    // Connected reports the subscription status, not the transport alone. After a
                    // drop the status is Disconnected, so this is false.
                    args.Connected = serverServiceInfo.ServerStatus == ServerConnectionStatus.Subscribed;
                    args.EndpointMacAddress = serverServiceInfo.ServerDetails.EndpointMacAddress;
                }
                m_connectionChangedQueue.EnqueueTask( () => ConnectionChangedAction( args ) );
            }
            catch ( Exception e )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "DoConnectionChanged encountered exception: {0}", e );
            }
        }

        /// <summary>
        /// Runs on the queue's thread. Handler exceptions are caught and logged, so one failing
        /// subscriber does not escape into the queue.
        /// </summary>
        void ConnectionChangedAction( ConnectionChangedEventArgs cce )
        {
            try
            {
                ConnectionChanged?.Invoke( this, cce );
            }
            catch ( Exception e )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "ConnectionChangedAction exception during callback: {0}", e );
            }
        }
        #endregion

        #region DoConnectionStageChanged
        /// <summary>
        /// Raised twice around each reassignment: first with ReassignmentInProgress true, then with
        /// false.
        /// </summary>
        public event EventHandler<ClientReassignmentInfoEventArgs> ServiceReassignmentStatusChanged;

        /// <summary>
        /// Invokes handlers synchronously on the calling thread, which is ReassignToService's pool
        /// thread.
        /// </summary>
        void DoConnectionStageChanged( bool local, bool reassigning )
        {
            ServiceReassignmentStatusChanged?.Invoke( this, new ClientReassignmentInfoEventArgs { ConnectedLocally = local, ReassignmentInProgress = reassigning } );
        }

        #endregion

        /// <summary>
        /// Task.Run returns at once, so the state-change handler, which holds the connection lock
        /// when it calls this, does not wait for RegisterSolution.
        /// </summary>
        void ReassignClientBehavioursToService()
        {
            Task.Run( () => ReassignToService() );
        }
        #endregion


        /// <summary>
        /// Block the calling thread until we are connected to the service
        /// </summary>
        /// <param name="timeout">Number of milliseconds to wait for</param>
        /// <returns>true if connected to the service, otherwise false</returns>
        public bool WaitForProxyFunctionsToConnect( int timeout )
        {
            // Delegates to the assigner for this client's server location. The timeout is in
            // milliseconds.
            return m_assigner.WaitForProxyFunctionsToConnect( m_serverServiceInfo.ServerLocation, timeout );
        }

        /// <summary>
        /// Sends Unsubscribe before the connection is closed. Any failure is logged, so
        /// disconnecting goes ahead.
        /// </summary>
        void OnPrepareForDisconnect( object sender, EventArgs e )
        {
            try
            {
                UpdateServerStatus( false );
            }
            catch ( Exception ex )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, "DisconnectThenTryReconnect: Update server status failed with {0}", ex );
            }
        }

        /// <summary>
        /// On connect it sets the input timeout, resets the sequence number, subscribes, measures
        /// the tick offset, marks the status Subscribed and starts reassignment. On disconnect it
        /// resets the status, the InstanceId and the version and unassigns proxies. In both cases
        /// listeners are told after the lock is released.
        /// </summary>
        void OnConnectionStateHasChanged( object sender, ConnectionStateChangedEventArgs e )
        {
            lock ( m_connection )
            {
                m_traceSourceForConnectionInformation.TraceEvent(
                    TraceEventType.Information, (int) EventIds.ClientPart, "AssignerClient: ManagedClient Connection to {0} is now {1}",
                    m_serverServiceInfo.ServerLocation, m_connection.Connected() ? "Connected" : "Disconnected" );

                if ( m_connection.Connected() )
                {
                    // Runs before the try block, so an exception here leaves the handler before
                    // the subscribe.
                    SetInputTimeoutForEndpoint();

                    try
                    {
                        // Reset before the subscribe, so the first sequence number the service
                        // sends afterwards is expected to be 1.
                        m_lastSequenceNumber = 0;
                        UpdateServerStatus( true );

                        // Get the servers idea of how many ticks since boot it has and calculate the tick offset for this client to transmit
                        // ticks in our sense of time
                        GetServerTickOffset();

                        // Set here even when UpdateServerStatus swallowed an error.
                        // GetServerTickOffset also catches its own errors, so this line runs after
                        // both of them either way.
                        m_serverServiceInfo.ServerStatus = ServerConnectionStatus.Subscribed;
                        m_traceSourceForConnectionInformation.TraceEvent(
                            TraceEventType.Information, (int) EventIds.ClientPart, "AssignerClient: now subscribed to {0} AssignerService with Client Id {1}",
                            m_serverServiceInfo.ServerLocation, m_serverServiceInfo.ClientDetails.InstanceId );
                        // Started only after the status is Subscribed, so any
                        // ConnectedAndSubscribed check made during reassignment passes.
                        ReassignClientBehavioursToService();
                    }
                    catch(Exception exp)
                    {
                        m_traceSource.TraceEvent(TraceEventType.Error, (int)EventIds.MinorUnexpectedError, $"OnConnectionStateHasChanged: Reconnecting failed: {exp}" );
                    }
                }
                else
                {
                    m_serverServiceInfo.ServerStatus = ServerConnectionStatus.Disconnected;
                    // -1 marks that no server-assigned InstanceId exists until the next subscribe.
                    m_serverServiceInfo.ClientDetails.InstanceId = -1;

                    m_assigner.UnassignClientProxies( m_serverServiceInfo.ServerLocation );

                    m_serviceVersion = null;
                }
            }
            // Called outside the lock. DoConnectionChanged takes the lock itself to build its
            // snapshot.
            DoConnectionChanged( m_serverServiceInfo );
        }

        #region Connect to IPC client
        /// <summary>
        /// A net.tcp endpoint gets a 1000 ms timeout, or none when part of a multi-FPP system or
        /// when disabled at construction. A named-pipe endpoint gets none. An empty endpoint or any
        /// other scheme keeps the previous setting.
        /// </summary>
        void SetInputTimeoutForEndpoint()
        {
            string currentEndpoint = m_connection.CurrentEndpoint;

            if ( !string.IsNullOrWhiteSpace(currentEndpoint ) )
            {
                var uri = new Uri( currentEndpoint );
                if ( uri.Scheme == "net.tcp" )
                {
                    if ( NetworkGroupManager.Instance.PartOfMultiFppSystem() || m_disableInputTimeout )
                    {
                        m_inputBatcher.SetInputTimeout( null );
                    }
                    else
                    {
                        m_inputBatcher.SetInputTimeout( 1000 );
                    }
                }
                else if ( uri.Scheme == Uri.UriSchemeNetPipe )
                {
                    m_inputBatcher.SetInputTimeout( null );
                }
            }
        }
        #endregion

        // ReSharper disable once UnusedMember.Global
        public void AddTerminalCommands( CmdLevel level )
        {
            // Adds the three commands for this client to the given level. Each handler runs when a
            // user invokes that command.
            level.AddCmd( new Cmd( "Show", "Show information about the connection", DoShow ) );
            // The seconds value is read through the Interp singleton in DoRechnaiseInterval, not
            // declared as an argument here.
            level.AddCmd( new Cmd( "RESyncInterval", "<seconds> Change the client resynchronise interval", DoRechnaiseInterval ) );
            level.AddCmd( new Cmd( "ServerTicks", "<ticks> Add some ticks to the server tick offset", DoAddTicks, new MandatoryArgument( "ticks", "Ticks to add to the server tick offset" ) ) );
        }

        /// <summary>
        /// Shifts the offset the batcher adds when it converts AddTime to server time. For example,
        /// an offset of 500 plus 20 ticks gives 520. The next GetServerTickOffset overwrites it.
        /// </summary>
        void DoAddTicks( UserArgumentValues av )
        {
            av.GetInt32ValueForArgument( "ticks", out var ticks );
            m_serverTickOffset += ticks;
        }

        void DoShow()
        {
            Console.WriteLine( "Information on assigner client:" );
            Show( "  " );
        }

        /// <summary>
        /// Prints the raw version, or "Not Set", next to ServiceVersion. ServiceVersion reports 1
        /// while the raw value is unset.
        /// </summary>
        public void Show( string preamble )
        {
            Console.WriteLine( "{0}Server tick offset {1}", preamble, m_serverTickOffset );
            Console.WriteLine( "{0}Resych after {1}", preamble, m_timeBetweenResyc );
            Console.WriteLine( "{0}Service version {1} (returned service version {2})", preamble, m_serviceVersion?.ToString( CultureInfo.InvariantCulture ) ?? "Not Set", ServiceVersion );
            Console.WriteLine( "{0}Part of multi-FPP console {1}", preamble, NetworkGroupManager.Instance.PartOfMultiFppSystem());
            Console.WriteLine( "{0}Batcher information:", preamble );
            m_inputBatcher.Show( "    " + preamble );
            Console.WriteLine( "{0}Duplex client status:", preamble );
            m_connection.Show( "    " + preamble );
            Console.WriteLine( "{0}Connection information:", preamble );
            m_serverServiceInfo.Show( "    " + preamble );
        }

        /// <summary>
        /// For example, 30 makes the next resync fire 30 s from now, and every later one 30 s after
        /// the previous one finishes.
        /// </summary>
        void DoRechnaiseInterval()
        {
            var seconds = Singleton<Interp>.Instance.GetInt();
            SetResychroniseInterval( TimeSpan.FromSeconds( seconds ) );
        }
        #region Resprochronisation
        /// <summary>
        /// Used both for the first delay and for each rearm of the resync timer.
        /// </summary>
        TimeSpan m_timeBetweenResyc = TimeSpan.FromHours( 1 );

        /// <summary>
        /// One-shot timer. ResychroniseOnTimer rearms it in its finally block.
        /// </summary>
        void StartResychroniseTimer()
        {
            m_resyncTimer = new Timer( ResychroniseOnTimer, null, m_timeBetweenResyc, Timeout.InfiniteTimeSpan );
        }

        /// <summary>
        /// Timer.Change restarts the countdown from now, so a new interval takes effect at once and
        /// does not wait for the pending tick.
        /// </summary>
        void SetResychroniseInterval( TimeSpan ts )
        {
            m_timeBetweenResyc = ts;
            m_resyncTimer.Change( m_timeBetweenResyc, Timeout.InfiniteTimeSpan );
        }

        /// <summary>
        /// Always rearms in finally, so a failed resync does not stop later ones.
        /// </summary>
        void ResychroniseOnTimer( object param )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "ResychroniseOnTimer" );
                GetServerTickOffset();
            }
            catch ( Exception e )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.MinorUnexpectedError, "ResychroniseOnTimer: Exception: {0}", e );
            }
            finally
            {
                m_resyncTimer.Change( m_timeBetweenResyc, Timeout.InfiniteTimeSpan );
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Called from the service when it gets stale input from this client. The request is
        /// skipped while a resync is already running. Otherwise it runs on a pool thread so the
        /// caller returns at once.
        /// </summary>
        public void RequestResynchronise()
        {
            m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.UnexpectedSwError, "Got request to resynchronise from server due to stale input received from us." );
            if ( !m_resychronisationBusy )
            {
                Task.Run( () => DoResychroniseOnRequest() );
            }
        }

        /// <summary>
        /// A single measurement outside the timer cycle. The timed resync keeps its own schedule.
        /// </summary>
        void DoResychroniseOnRequest()
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "ResynchroniseOnRequest" );
                GetServerTickOffset();
            }
            catch ( Exception e )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.MinorUnexpectedError, "ResynchroniseOnRequest: Exception: {0}", e );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        

        /// <summary>
        /// Work out how many client ticks come before the server ticks and save that as a constant
        /// for this object. Later used to calculate batch or pal/pam ticks in client time
        /// </summary>
        void GetServerTickOffset()
        {
            // m_resychronisationBusy makes overlapping calls from the timer, the server request
            // and the connect handler return without measuring.
            if ( m_resychronisationBusy )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int) EventIds.UnexpectedSwError, "GetServerTickOffset: Already resynchronising." );
                return;
            }

            m_resychronisationBusy = true;
            try
            {
                lock ( m_connection )
                {
                    if ( m_connection.Connected() )
                    {
                        lock ( m_connection.ClientLock )
                        {
                            // For a local connection the offset is set to 0 without calling the
                            // service.
                            if ( m_connection.LocalUri )
                            {
                                m_serverTickOffset = 0;
                            }
                            else
                            {
                                // Sends the local TickCount64 and stores the returned value minus
                                // the sent value. For example, sending 1,000,000 and getting
                                // 1,250,000 back gives an offset of 250,000, which SendBatches
                                // adds to local ticks.
                                var theirTimeNow = EnvironmentEx.TickCount64;
                                var serverTimeClientTime = m_connection.Client.GetServerTicks( theirTimeNow );

                                var oldServerTickOffset = m_serverTickOffset;

                                m_serverTickOffset = serverTimeClientTime - theirTimeNow;

                                m_traceSourceForConnectionInformation.TraceEvent( TraceEventType.Information, (int) EventIds.ClientPart,
                                    $"GetServerTickOffset: Old offset:{oldServerTickOffset}" +
                                    $" New offset:{m_serverTickOffset} Changed by:{m_serverTickOffset-oldServerTickOffset}" +
                                    $" Our ticks:{theirTimeNow} server ticks:{serverTimeClientTime}" );
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.ClientPart, $"GetServerTickOffset: Encountered exception {e}" );
                // Any failure resets the offset to 0, so the batcher then stamps elements with
                // plain local ticks.
                m_serverTickOffset = 0;
            }
            finally
            {
                // Once set, the busy flag is cleared on every exit path, including exceptions,
                // so a failed attempt never blocks later resynchronisation.
                m_resychronisationBusy = false;
            }
        }
        #endregion
        #region ReassignClientBehavioursToService helpers
        /// <summary>
        /// Runs on a pool thread. It brackets RegisterSolution with stage events that carry the
        /// same locality value, read once at the start. The inner finally makes sure the "not
        /// reassigning" event is raised even if RegisterSolution throws.
        /// </summary>
        void ReassignToService()
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"ReassignToService for location {m_serverServiceInfo.ServerLocation}");

                var localweAre = m_connection.LocalUri;

                try
                {
                    // Used only for the elapsed-time figure in the trace below.
                    var startTicks = Environment.TickCount;

                    // Tell the client to pause its assigners
                    DoConnectionStageChanged( localweAre, true );

                    m_assigner.RegisterSolution( m_serverServiceInfo.ServerLocation );

                    m_traceSourceForConnectionInformation.TraceEvent( TraceEventType.Information, (int)EventIds.ClientPart,
                        "AssignerClient: now reassigned to {0} AssignerService with Client Id {1} took {2}mS", m_serverServiceInfo.ServerLocation,
                        m_serverServiceInfo.ClientDetails.InstanceId, Environment.TickCount - startTicks );
                }
                finally
                {
                    // Tell the client to continue unpausing its assigners
                    DoConnectionStageChanged( localweAre, false );
                }

            }
            catch(Exception exp)
            {
                m_traceSource.TraceEvent(TraceEventType.Error, (int)EventIds.MinorUnexpectedError, $"ReassignToService: Encountered exception {exp}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        #endregion

        /// <summary>
        /// Registered in the constructor. The new address is stored in ClientDetails and is sent
        /// with the next subscription request.
        /// </summary>
        void UpdateIpAddress( object sender, IpAddressChangeEventArgs e )
        {
            m_serverServiceInfo.ClientDetails.EndPointIpAddress = e.NewIpAddress;
        }

        public string CommandLevelName => m_nameForCommand;

    #region Wcf Batch
        /// <summary>
        /// Is the client connected with service running
        /// </summary>
        /// <returns>true if both are true</returns>
        internal bool ConnectedAndSubscribed()
        {
            lock ( m_connection )
            {
                // Runs under the connection lock, so the transport state and the status are read
                // together.
                return m_connection.Connected() && m_serverServiceInfo.ServerStatus == ServerConnectionStatus.Subscribed;
            }
        }

        void ReplaceBehaviours()
        {
            m_connection.BehaviorReplacer = new ProtoBufBehaviourReplacer();
        }

        #endregion

        #region Wcf unbatched calls

        /// <summary>
        /// Is the client subscribed to the service
        /// </summary>
        /// <returns>true if subscribed</returns>
        public bool Subscribed()
        {
            // Reads the status alone, without checking the transport. OnConnectionStateHasChanged
            // sets it to Disconnected when the transport drops.
            return m_serverServiceInfo.ServerStatus == ServerConnectionStatus.Subscribed;
        }



        public ServerLocation ServerLocationFromClient => m_serverServiceInfo.ServerLocation;
        public string Name => m_serverServiceInfo.ClientDetails.EndpointMachineName;
        public string DiagName => $"{m_serverServiceInfo.ServerDetails.EndpointMachineName}|{m_serverServiceInfo.ServerLocation}";
        /// <summary>
        /// Reports 1 when the version is not known, which is before the first successful fetch and
        /// after a disconnect or unsubscribe.
        /// </summary>
        public int ServiceVersion => m_serviceVersion ?? 1;

        /// <summary>
        /// -1 is ignored. Otherwise a number other than last + 1 is logged and then adopted anyway.
        /// For example, with last at 4, receiving 7 logs one error and sets last to 7, so 8 is then
        /// accepted.
        /// </summary>
        public void CheckSequence( int sequenceNo )
        {
            lock ( m_sequenceNumberMonitor )
            {
                if ( sequenceNo != -1 )
                {
                    if ( sequenceNo != m_lastSequenceNumber + 1 )
                    {
                        m_traceSource.TraceEvent( TraceEventType.Error, (int) EventIds.UnexpectedSwError,
                            "out-of-sequence number: this {0} last {1}", sequenceNo, m_lastSequenceNumber );
                    }
                    m_lastSequenceNumber = sequenceNo;
                }
            }
        }

        /// <summary>
        /// The message is dropped without notice when not connected and subscribed.
        /// </summary>
        public void SendMessage( string mess )
        {
            lock ( m_connection )
            {
                if ( ConnectedAndSubscribed() )
                {
                    lock ( m_connection.ClientLock )
                    {
                        m_connection.Client.SendMessage( mess );
                    }
                }
            }
        }

        /// <summary>
        /// A direct call, not batched. It returns -1 when not connected and subscribed. Service
        /// exceptions are logged and rethrown to the caller.
        /// </summary>
        public int CreateProxyControl( int functionHandle, FunctionId functionId )
        {
            var createdProxyControlHandle = -1;
            try
            {
                lock ( m_connection )
                {
                    if ( ConnectedAndSubscribed() )
                    {
                        lock ( m_connection.ClientLock )
                        {
                            createdProxyControlHandle = m_connection.Client.CreateProxyControl( m_serverServiceInfo.ClientDetails.InstanceId,
                                functionHandle, functionId );
                        }
                    }
                }
            }
            catch ( Exception e )
            {
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.MinorUnexpectedError, "Failed calling CreateProxyControl on server {0} for function {1}", m_serverServiceInfo.ServerDetails.EndpointMachineName, functionId );
                m_traceSource.TraceEvent( TraceEventType.Error, (int)EventIds.MinorUnexpectedError, "Error with client when creating proxy control {0}", e );
                throw;
            }

            return createdProxyControlHandle;
        }

        /// <summary>
        /// The batched form returns no handle. FunctionId is copied, so later changes by the caller
        /// do not reach the queued element.
        /// </summary>
        public void CreateProxyControlBatch(int functionHandle, FunctionId functionId)
        {
            m_inputBatcher.Add( new CreateProxyControlBatchElem( functionHandle, new FunctionId( functionId ) ) );
        }


        /// <summary>
        /// Queued behind any elements added earlier, because the batcher sends lists in the order
        /// they filled.
        /// </summary>
        public void ExpireProxyControlBatch( int controlHandle, int functionHandle, FunctionId functionId )
        {
            m_inputBatcher.Add( new EpireProxyControlBatchElem( controlHandle, functionHandle, new FunctionId(functionId)));
        }

        /// <summary>
        /// Send the value given to the server
        /// </summary>
        /// <param name="controlHandle">A handle for the control this value is for</param>
        /// <param name="value">The value</param>
        public void SendProxyInputBatch( int controlHandle, ValueEventArgs value )
        {
            // Takes a pooled element. The value is cloned, so the caller may reuse its object, and
            // SendBatches frees the element back to the pool after the send attempt.
            var i = SendProxyInputBatchElem.MemoryPool.Get();
            i.ControlHandle = controlHandle;
            i.Value = (ValueEventArgs) value.Clone();
            m_inputBatcher.Add( i );
        }

        public void MakeAssignmentBatch( FunctionId functionId, AssignerFunctionLocation functionLocation, ControlId controlId)
        {
            // Both ids are copied into the element before it is queued.
            m_inputBatcher.Add( new MakeAssignmentBatchElem {FunctionId = new FunctionId(functionId), FunctionLocation=functionLocation, ControlId=new ControlId(controlId)});
        }

        #endregion

        public override string ToString()
        {
            // The doubled braces produce literal braces, for example "{Location-Machine}".
            return $"{{{ServerLocationFromClient}-{m_serverServiceInfo.ClientDetails.EndpointMachineName}}}";
        }

        #region ClientReassignmentInfoEventArgs
        public class ClientReassignmentInfoEventArgs : EventArgs
        {
            public bool ConnectedLocally { get; set; }
            public bool ReassignmentInProgress { get; set; }
        }
        #endregion

        #region ConnectionChangedEventArgs
        public class ConnectionChangedEventArgs : EventArgs
        {
            #region Properties
            public String Address { get; set; }
            public bool Connected { get; set; }
            public String EndpointMacAddress { get; set; }
            #endregion
        }
        #endregion

        /// <summary>
        /// Null until fetched after a Subscribe. It is cleared again on unsubscribe and on
        /// disconnect.
        /// </summary>
        int? m_serviceVersion;
        Timer m_resyncTimer;
        /// <summary>
        /// Set only while GetServerTickOffset runs and cleared in its finally block.
        /// </summary>
        bool m_resychronisationBusy;
        /// <summary>
        /// Server ticks minus local ticks. It is 0 for a local connection, after a failed
        /// measurement or before the first one.
        /// </summary>
        long m_serverTickOffset;

        readonly bool m_disableInputTimeout;

        #region Event used to transmit connection state changes to callsites
        /// <summary>
        /// Raised on m_connectionChangedQueue's thread, with a snapshot of the state at the moment
        /// of the change.
        /// </summary>
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        #endregion

        #region InputBatcher
        /// <summary>
        /// Gathers elements into lists of at most 100 and moves full lists into a queue. A
        /// background thread wakes on m_dataAvailable and sends the full lists in order, then the
        /// current list. Add and the sender share only the two list fields, both under m_listLock.
        /// </summary>
        class InputBatcher
        {
            const int MAX_ITEMS_IN_LIST = 100;
            /// <summary>
            /// Grace period in milliseconds after EnableInputTimeout, during which elements are
            /// neither stamped nor filtered.
            /// </summary>
            const int ACTIVITY_TIMEOUT = 60 * 1000;

            /// <summary>
            /// Null when no partial list is pending. SendBatches takes it and leaves null behind.
            /// </summary>
            List<AssignerBatchElem> m_currentList;

            /// <summary>
            /// SendBatches swaps in a new queue instead of draining this one under the lock.
            /// </summary>
            Queue<List<AssignerBatchElem>> m_fullLists = new Queue<List<AssignerBatchElem>>();

            readonly object m_listLock = new object();
            readonly AssignerClient m_client;

            /// <summary>
            /// An auto-reset event, so several Set calls before the thread wakes give a single
            /// wake-up. That is enough, because each wake-up takes everything pending.
            /// </summary>
            readonly AutoResetEvent m_dataAvailable = new AutoResetEvent( false );

            readonly SeverityTraceSource m_traceSource;
            /// <summary>
            /// Stale-input limit in milliseconds. Null turns off stamping and filtering.
            /// </summary>
            int? m_inputTimeout;
            bool m_inputTimeoutEnabled = true;
            /// <summary>
            /// Starts at 0, so before any EnableInputTimeout call the grace check passes once
            /// Environment.TickCount exceeds 60000.
            /// </summary>
            int m_inputTimeoutEnabledTicks;

            /// <summary>
            /// The sending thread is a background thread at AboveNormal priority, so it does not
            /// keep the process alive at exit.
            /// </summary>
            public InputBatcher( AssignerClient client, SeverityTraceSource traceSource )
            {
                m_client = client;
                m_traceSource = traceSource;

                var thread = new Thread( SendBatches )
                {
                    IsBackground = true, Name = $"Assigner Input Batcher for \"{client.m_serverServiceInfo.ServerLocation}\"", Priority = ThreadPriority.AboveNormal
                };

                thread.Start();

                ThreadManager.Add( thread );
            }



            public void DisableInputTimeout()
            {
                m_inputTimeoutEnabled = false;
            }

            public void EnableInputTimeout()
            {
                m_inputTimeoutEnabledTicks = Environment.TickCount;
                m_inputTimeoutEnabled = true;
            }

            public void SetInputTimeout(int? value)
            {
                m_inputTimeout = value;
            }

            public void Add( AssignerBatchElem param )
            {
                // AddTime is stamped with local ticks only when a timeout is set, enabled and past
                // the grace period. Otherwise it keeps whatever value the element already had.
                if ( m_inputTimeout.HasValue && m_inputTimeoutEnabled )
                {
                    if ( Environment.TickCount > m_inputTimeoutEnabledTicks + ACTIVITY_TIMEOUT )
                    {
                        param.AddTime = (long) EnvironmentEx.TickCount64;
                    }
                }

                lock ( m_listLock )
                {
                    // If we have any data to send
                    if ( m_currentList != null )
                    {
                        // If too many items in list
                        if ( m_currentList.Count >= MAX_ITEMS_IN_LIST )
                        {
                            m_fullLists.Enqueue( m_currentList );
                            m_currentList = null;
                        }
                    }

                    if ( m_currentList == null )
                    {
                        m_currentList = new List<AssignerBatchElem>();
                    }

                    m_currentList.Add( param );
                    m_dataAvailable.Set();
                }
            }

            /// <summary>
            /// Loops until shutdown. Each time it wakes, it takes all pending lists under the lock
            /// and sends them outside it, so Add is not blocked during service calls. The inner
            /// loop handles queued lists first, then the current list, and stops when neither is
            /// left.
            /// </summary>
            void SendBatches()
            {
                ThreadManager.Add();
                while ( !LifetimeManagement.ApplicationIsShuttingDown )
                {
                    try
                    {
                        m_dataAvailable.WaitOne();

                        Queue<List<AssignerBatchElem>> fullLists = null;
                        List<AssignerBatchElem> current;
                        List<AssignerBatchElem> list;

                        lock ( m_listLock )
                        {
                            if ( m_fullLists.Count > 0 )
                            {
                                fullLists = m_fullLists;
                                m_fullLists = new Queue<List<AssignerBatchElem>>();
                            }

                            current = m_currentList;
                            m_currentList = null;
                        }

                        do
                        {
                            if ( fullLists != null && fullLists.Count > 0 )
                            {
                                list = fullLists.Dequeue();
                            }
                            else
                            {
                                list = current;
                                current = null;
                            }

                            if ( list != null )
                            {
                                try
                                {
                                    // The connection lock is held for each list. If the client is
                                    // not connected and subscribed, the list is dropped without
                                    // sending and is then freed below.
                                    lock ( m_client.m_connection )
                                    {
                                        if ( m_client.ConnectedAndSubscribed() )
                                        {
                                            // For example, with a 1000 ms timeout at tick 6200, an
                                            // input added at 5000 expires at 6000 and is
                                            // discarded. One added at 5500 is kept, and its
                                            // AddTime becomes 6200 plus the server tick offset.
                                            if ( m_inputTimeoutEnabled && Environment.TickCount > m_inputTimeoutEnabledTicks + ACTIVITY_TIMEOUT )
                                            {
                                                // Without a timeout the list is sent as it is, with
                                                // no filtering or conversion to server time.
                                                if ( m_inputTimeout.HasValue )
                                                {
                                                    // Only send shortcodes if they won't timeout
                                                    // constructs a new list, which is slow, but it only happens when we're busy.
                                                    var sendList = new List<AssignerBatchElem>();
                                                    foreach ( var elem in list )
                                                    {
                                                        // Only proxy input elements can go stale. Other
                                                        // element types are always kept and restamped.
                                                        if ( elem is SendProxyInputBatchElem && elem.AddTime + m_inputTimeout.Value < (long) EnvironmentEx.TickCount64 )
                                                        {
                                                            var stale = (long) EnvironmentEx.TickCount64 - elem.AddTime;
                                                            m_traceSource.TraceEvent(
                                                                TraceEventType.Error, (int) EventIds.UnexpectedSwError,
                                                                $"Discarding stale element {elem} which has been waiting {TimeSpan.FromMilliseconds( stale ):ss\\.fff} seconds to be sent" );
                                                            if ( elem is PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable memoryPoolable )
                                                                memoryPoolable.Free();
                                                        }
                                                        else
                                                        {
                                                            elem.AddTime = (long) EnvironmentEx.TickCount64 + m_client.m_serverTickOffset;
                                                            sendList.Add( elem );
                                                        }
                                                    }
                                                    list = sendList;
                                                }

                                                // Skips the service call when every element in the
                                                // list was discarded.
                                                if ( list.Count > 0 )
                                                {
                                                    lock ( m_client.m_connection.ClientLock )
                                                    {
                                                        m_client.m_connection.Client.BatchInput( m_client.m_serverServiceInfo.ClientDetails.InstanceId, new AssignerBatchSend( list ) );
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With filtering off or during the grace period,
                                                // elements are sent carrying whatever AddTime they
                                                // already had.
                                                lock ( m_client.m_connection.ClientLock )
                                                {
                                                    m_client.m_connection.Client.BatchInput( m_client.m_serverServiceInfo.ClientDetails.InstanceId, new AssignerBatchSend( list ) );
                                                }
                                            }
                                        }


                                    }
                                }
                                catch ( Exception e2 )
                                {
                                    // A failed send is logged and the batch is not retried.
                                    m_traceSource.TraceEvent( TraceEventType.Error, (int) EventIds.MinorUnexpectedError, "Failed to send batch of {0} items because {1}", list.Count, e2 );
                                }

                                // Pooled elements go back to the pool after every attempt, whether
                                // it succeeded, failed or was skipped.
                                foreach ( var elem in list )
                                {
                                    if ( elem is PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable memoryPoolable )
                                        memoryPoolable.Free();
                                }

                                Thread.Yield();
                            }
                        }
                        while ( list != null );
                    }
                    catch ( Exception e )
                    {
                        // The exception is rethrown, ending this thread, only when
                        // ProcessUtil.UnhandledExceptionsTerminateProcess is set. Otherwise the
                        // loop continues.
                        m_traceSource.TraceEvent( TraceEventType.Error, (int) EventIds.MinorUnexpectedError, "Unhandled exception: {0}", e );
                        if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                            throw;
                    }
                    Thread.Yield();
                }

            }

            public void Show( string preamble )
            {
                // Shows the timeout in milliseconds, or "No input timeout" when it is null.
                Console.WriteLine( "{0}Input timeout {1}", preamble, m_inputTimeout.HasValue ? m_inputTimeout.Value + "ms" : "No input timeout" );
                Console.WriteLine( "{0}Input timeout enabled {1}", preamble, m_inputTimeoutEnabled );
                lock ( m_listLock )
                {
                    Console.WriteLine( "{0}Queue depth {1}", preamble, m_fullLists.Count );
                    Console.WriteLine( "{0}List length {1}", preamble, m_currentList?.Count.ToString() ?? "No list" );
                }
            }
        }
        #endregion
    }
}
