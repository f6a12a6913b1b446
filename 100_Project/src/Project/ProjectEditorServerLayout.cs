using System;
using System.Diagnostics;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.ProjectLib;

namespace Project
{
    // Project Service Callback Handler for the [external] ProjectServer client.
    public class ProjectEditorServerLayout : TemplateTableServerLayout
    {
        /// <summary>
        /// Sent in every subscription so the service can tell which layout of
        /// ClientSubscriptionData it receives.
        /// </summary>
        private const int SubscriptionVersion = 1;

        // Constructor creates a TemplateTableServerLayout callback object which is used to communicate with a remote ProjectService on the ProjectServer.
        // The client will therefore call methods on this object instead of e.g. ProjectService.SubscribeForCallbacks().
        public ProjectEditorServerLayout(MenuScopeServerLayout client, PRIRORA.NetworkDatabaseLib.NetworkComponentType componentType)
            : base(client)
        {
            ManagedClient = new ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback>(this, componentType,
                                typeof(IProjectService).ToString(), true, ConditionFactoryServerLayout.SearchPartition());

            ManagedClient.ConnectionStateHasChanged += OnClientConnectionStateChanged;
            ProjectClient.ReadyStateChanged += OnReadyStateChanged;
        }

        public override void QuoteReference()
        {
            // The outer lock on ManagedClient keeps disconnect, reconnect and reply sending from
            // interleaving; ClientLock is then taken around each call on the proxy.
            lock (ManagedClient)
            {
                var connected = ManagedClient.Connected();

                logger.TraceEvent(TraceEventType.Information, 0, "DisconnectFromService called: currently {0}", connected ? "Connected" : "Disconnected");

                // Only bother doing this if we are currently connected; otherwise just make sure the timer is off
                if (connected)
                {
                    try
                    {
                        lock (ManagedClient.ClientLock)
                        {
                            ManagedClient.Client.Unsubscribe(ProjectClient.UniqueId);
                        }
                        // Goes offline only after a successful Unsubscribe; a failure is just
                        // logged.
                        ProjectClient.NotifyCommandModeChange(PRIRORA.NetworkTypes.CommandMode.Offline);
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Information, 0, "DisconnectFromService: exception {0}", ex);
                    }
                }
            }
            // Called outside the lock and even when already disconnected, so reconnect attempts
            // are always stopped.
            ManagedClient.StopConnecting();
        }

        public override void UncheckMethod()
        {
            ManagedClient.StartConnecting();
        }

        // Layout ---------------------------------------------------------------
        private void OnReadyStateChanged(object sender, EventArgs e)
        {
            // Every ready-state change starts connecting again; subscribing itself waits for the
            // connection to come up.
            UncheckMethod();
        }

        private ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback> ManagedClient { get; set; }

        /// <summary>
        /// On each reconnect the client subscribes again with fresh details; on loss it is marked
        /// offline. Listeners hear the new state after the lock is released.
        /// </summary>
        private void OnClientConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            bool nowConnected;
            lock (ManagedClient)
            {
                nowConnected = ManagedClient.Connected();

                // Comms for this client has come up or gone down
                if (nowConnected)
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionStateChanged with {0} from {1}",
                        ProjectClient.UniqueId, ProjectClient.Details);

                    // Comms is back up; if the controller's main ProjectService is ALREADY running
                    // (This will be the case if the server disconnects and then reconnects)
                    // subscribe and tell it that logging has changed on
                    // If it is not, then just wait for it to come back up before subscribing.

                    try
                    {
                        var connData = new ClientSubscriptionData
                        {
                            AppType = ProjectClient.Details.Type,
                            MacAddr = ProjectClient.Details.MacAddress,
                            IpAddr = PRIRORA.UtilsLib.Singleton<PRIRORA.NetworkUtils.HostNetworkInfo>.Instance.GetMainIpAddress(),
                            MachineName = ProjectClient.Details.MachineName,
                            ProcessId = ProjectClient.Details.ProcessId,
                            Version = SubscriptionVersion,
                            NetworkGroup = ProjectClient.Details.NetworkGroup,
                            NetworkIndex = ProjectClient.Details.NetworkIndex,
                        };

                        lock (ManagedClient.ClientLock)
                        {
                            ManagedClient.Client.Subscribe(ProjectClient.UniqueId, connData);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionStateChanged: exception {0}", ex);
                        nowConnected = false;
                    }

                }
                else
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionStateChanged: Comms down for Project Client");
                    ProjectClient.NotifyCommandModeChange(PRIRORA.NetworkTypes.CommandMode.Offline);
                }
            }
            // Runs outside the lock so a listener that calls back into this object cannot deadlock
            // on ManagedClient.
            SortReference(nowConnected);
        }

        protected override void ExitActivator(ClientWorkRequest request)
        {
            lock (ManagedClient)
            {
                // When disconnected the reply is dropped and only logged; it is not queued for
                // later.
                if (ManagedClient.Connected())
                {
                    try
                    {
                        lock (ManagedClient.ClientLock)
                        {
                            ManagedClient.Client.ReturnRequestReply(ProjectClient.UniqueId, request);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.TraceEvent(TraceEventType.Error, 0, "SendRequestReplyToServer: exception {0}", ex);
                        // A failed send marks the client offline, though the connection state
                        // itself is not changed here.
                        ProjectClient.NotifyCommandModeChange(PRIRORA.NetworkTypes.CommandMode.Offline);
                    }
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, 0, "SendRequestReplyToServer: Comms failure for Project Client");
                }
            }
        }
    }
}
