using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;
using System.Xml.Linq;

namespace PRIRORA.NetworkDatabaseLib
{
    public class NetworkDatabase
    {
        /// <summary>
        /// How frequently we perform discovery of local endpoints in ms.
        /// </summary>
        private const int LocalDiscoveryIntervalMs = 7000;

        /// <summary>
        /// How frequently we perform discovery of endpoints in the network in ms.
        /// </summary>
        public const int NetworkDiscoveryIntervalMs = 10000;

        /// <summary>
        /// How long to wait for discovery to pause when resetting.
        /// </summary>
        private const int DiscoveryResetPauseTimeout = 30000;

        /// <summary>
        /// Warn if it took longer than this (to give time to log the warning) to get information.
        /// </summary>
        private const int GetInformationWarnAfter = 10000;

        /// <summary>
        /// A default Lazy uses the public parameterless constructor and is thread-safe, so Instance
        /// builds exactly one database.
        /// </summary>
        private static readonly Lazy<NetworkDatabase> s_lazy = new Lazy<NetworkDatabase>();
        
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkDatabase", SourceLevels.Warning);
        private static readonly SeverityTraceSource s_infoTrace = new SeverityTraceSource("NetworkDatabase(info)", SourceLevels.Information);
        
        /// <summary>
        /// Which component type we are.
        /// </summary>
        private NetworkComponentType m_componentType;
               
        /// <summary>
        /// The machines we know about. Index is the IP address of the machine.
        /// </summary>
        private readonly Dictionary<string, MachineInformation> m_machines = new Dictionary<string, MachineInformation>();

        /// <summary>
        /// Record of what endpoints to get information from and when we want to know about them.
        /// </summary>
        private readonly Dictionary<Uri, AwaitingGetInfo> m_awaitingNetworkGetInfo = new Dictionary<Uri, AwaitingGetInfo>();

        /// <summary>
        /// URIs which have been "injected" into our consciousness by some helpful companion.
        /// </summary>
        private readonly Dictionary<Uri, AwaitingGetInfo> m_injectedUris = new Dictionary<Uri, AwaitingGetInfo>();

        /// <summary>
        /// We cache clients for GetInformation so we don't have to keep recreating them.
        /// </summary>
        private readonly Dictionary<Uri, SimplexManagedClient<IInformationService>> m_clientCache = new Dictionary<Uri, SimplexManagedClient<IInformationService>>();
        
        /// <summary>
        /// Local Information endpoints.
        /// </summary>
        private readonly object m_localInformationLock = new object();

        /// <summary>
        /// Machines that are failing to respond to get info. Index is machine name.
        /// </summary>
        private readonly Dictionary<string, int> m_badNetworkMachines = new Dictionary<string, int>();

        /// <summary>
        /// Manages the single discovery client.
        /// </summary>
        private readonly DiscoveryClientManager m_discoveryClientManager = new DiscoveryClientManager();

        /// <summary>
        /// Our DiscoveryVersion - used to identify how many discovery passes we've been through.
        /// </summary>
        private int m_currentDiscoveryPass = 0;

        /// <summary>
        /// Incremented during local discovery.
        /// </summary>
        private int m_currentLocalDiscoveryPass = 0;

        /// <summary>
        /// Our service manager.
        /// </summary>
        private SingletonManagedService<IInformationService> m_networkInformationService;

        /// <summary>
        /// Pause discovery e.g. when resetting.
        /// </summary>
        private bool m_pauseDiscovery = false;

        /// <summary>
        /// Have we been discoverable.
        /// </summary>
        private bool m_wasMadeDiscoverable = false;

        /// <summary>
        /// Control surface local endpoints which want us to know about them.
        /// </summary>
        private List<string> m_localInformationEndpoints;

        /// <summary>
        /// Is network discovery in progress?
        /// </summary>
        private bool m_networkDiscoveryInProgress = false;

        /// <summary>
        /// Is local discovery in progress?
        /// </summary>
        private bool m_localDiscoveryInProgress = false;

        /// <summary>
        /// Discovery thread.
        /// </summary>
        private Thread m_discoverThread;

        /// <summary>
        /// When the IP Address of the machine we're running on changes,
        /// the action to reset is added to this queue to be actioned ASAP.
        /// NOTE:
        ///    The reason we use an action queue is otherwise a deadlock will happen if the
        ///    database is busy updating the endpoints i.e. getting Information. For this to
        ///    happen the sequence is as follows:
        ///       NetworkChanged         Database Thread
        ///       ---------------        ---------------
        ///       .
        ///       .
        ///       Lock Whilst Sleeping
        ///       .
        ///       .                      Lock NetworkInformation Object
        ///       .                      Try To Lock SimplexManagedClient
        ///       Try To Lock Database
        ///       DEADLOCK.              DEADLOCK
        ///
        /// </summary>
        private readonly PcActionQueue m_ipAddressChangeActionQueue = new PcActionQueue("NetworkDatabase IP Change Action Queue", s_trace, ThreadPriority.Normal);
        
        /// <summary>
        /// Our Information Service.
        /// </summary>
        private InformationService m_informationService;

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkDatabase()
        {
            // Console commands are registered when the singleton is first created, before
            // StartDiscovering is called.
            AddTerminalCommands();
        }


        /// <summary>
        /// For notifying when we first become discoverable, providing
        /// the local endpoint we've become discoverable at.
        /// NOTE:
        ///    We don't provide all possible endpoints which the system considers
        ///    are us, since we don't have an endpoint for localhost - if there
        ///    are multiple network adapters and we publish an endpoint for one which
        ///    isn't the current adapter, then the behaviour will be indeterminant.
        /// </summary>
        public event EventHandler<NowDiscoverableEventArgs> NowDiscoverable;

        /// <summary>
        /// For notifying that discovery has completed.
        /// </summary>
        public event EventHandler<DiscoveryCompleteEventArgs> DiscoveryComplete;

        /// <summary>
        /// Event to notify when subscribers should get information about local endpoints.
        /// </summary>
        public event EventHandler DeliverLocalEndpoints;

        /// <summary>
        /// Raise notification that we've now been made discoverable.
        /// NOTE:
        ///    This is raised from the same thread which opens the InformationService
        ///    endpoint. This means that as soon as it's raised to an action of opening
        ///    other endpoints, those endpoints will actually be opened. Which means that
        ///    our own information endpoint will be public.
        /// </summary>
        /// <param name="localInformationEndpoint"></param>
        private void RaiseNowDiscoverable(string localInformationEndpoint)
        {
            NowDiscoverable?.Invoke(this, new NowDiscoverableEventArgs(localInformationEndpoint));
        }

        /// <summary>
        /// Raise notification that discovery has completed.
        /// </summary>
        private void RaiseDiscoveryComplete(DiscoveryPassType discoveryPassType)
        {
            DiscoveryComplete?.Invoke(this, new DiscoveryCompleteEventArgs(discoveryPassType));
        }

        /// <summary>
        /// Ask subscribers to give us the uri's of any local endpoints.
        /// </summary>
        private void RaiseDeliverLocalEndpoints()
        {
             DeliverLocalEndpoints?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// The one and only network database.
        /// </summary>
        public static NetworkDatabase Instance => s_lazy.Value;

        /// <summary>
        /// Which component type we are.
        /// </summary>
        public NetworkComponentType ComponentType
        {
            get
            {
                // Reading the value before it has been set is logged, but Unknown is still returned
                // rather than throwing.
                if (m_componentType == NetworkComponentType.Unknown)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "ComponentType: Inquired about before it has been set.");
                }

                return m_componentType;
            }

            private set => m_componentType = value;
        }
        /// <summary>
        /// The native NetTcpBinding in .NET (4.7.2 at least) crashes when opening the UDP channel used for discovery. This is
        /// because its reply channel is in IReplyChannel shape, and asynchronous and uses an IDuplexSessionChannel. .NET Tries
        /// to find a ReceiveContext for communication on it, even though it's UDP and sessionless - it therefore crashes.
        /// To avoid this, we provide our own WCF custom binding which mimics the native Net Tcp binding, but hacks in
        /// something which stops the reply channel from mis-behaving.
        /// </summary>
        /// <param name="endpoint"></param>
        private static void DisableIReplyChannelShape(ServiceEndpoint endpoint)
        {
            if (endpoint.Binding != null)
            {
                var cb = new CustomBinding(endpoint.Binding);
                // Only UDP-based bindings get the extra element. Any other binding is left exactly
                // as it was, and the endpoint keeps its original binding object.
                if (cb.Elements.Find<UdpTransportBindingElement>() != null)
                {
                    // The new element goes just before the last one because the transport element,
                    // here the UDP transport, has to stay at the bottom of a custom binding's
                    // stack. The shape-blocking element must sit directly above it.
                    cb.Elements.Insert(cb.Elements.Count - 1, new DisableIReplyChannelShapeBindingElement());
                    endpoint.Binding = cb;
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DisableIReplyChannelShape: Binding was null.");
            }
        }
        
        /// <summary>
        /// Called to enable discoverability (if it is a valid request to do so).
        /// </summary>
        public void StartDiscovering(NetworkComponentType componentType)
        {
            // This must come before MakeDiscoverable, because get-info calls pass ComponentType to
            // peers.
            ComponentType = componentType;

            // Provide the ComponentType to the service manager in long and short forms.
            NetworkServiceManager.Instance.SetComponentShortName(NetworkComponentTypeHelper.ShortEnumName(componentType));
            NetworkServiceManager.Instance.SetNetworkComponentType(componentType.ToString());

            // Read in the UndiscoveredXml in the appropriate folder if it exists
            Undiscovered.Instance.LoadUndiscovered();
            
            // Commence listening for discovery announcements
            var announcementService = new AnnouncementService();
            // Goodbye is subscribed but does nothing, so going offline depends only on pass aging
            // and online checks.
            announcementService.OnlineAnnouncementReceived += OnHello;
            announcementService.OfflineAnnouncementReceived += OnGoodbye;

            var host = new ServiceHost(announcementService);
            // This is just for clarity - the AnnouncementService specifies false for UseSynchronisationContext.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().UseSynchronizationContext = false;

            try
            {
                var endpoint = new UdpAnnouncementEndpoint();
                // The binding workaround has to be applied before the endpoint is added and the host
                // opened.
                DisableIReplyChannelShape(endpoint);
                host.AddServiceEndpoint(endpoint);

                // Actually start listening.
                host.Open();
            }
            catch (System.IO.FileNotFoundException e)
            {
                // A runtime without WCF's UDP transport (System.ServiceModel.Channels, as under Mono)
                // hears no announcements; the rest of the start goes on.
                s_trace.TraceEvent(TraceEventType.Error, 0, "StartDiscovering: no UDP transport, announcements are not heard: {0}", e.Message);
            }
        }

        /// <summary>
        /// "Open" us up to the network and present our IInformation service. This method
        /// also commences discovery.
        /// </summary>
        public void MakeDiscoverable()
        {
            // This can run only once because it builds the discovery thread and subscribes
            // handlers that must not be doubled.
            if (m_wasMadeDiscoverable)
            {
                throw new InvalidOperationException("Can only make the App discoverable once!");
            }

            m_wasMadeDiscoverable = true;
            
            m_informationService = new InformationService();

            // We need to know if a service state changes.
            NetworkServiceManager.Instance.ServiceStateChanged += ServiceStateChanged;

            // Create the discovery thread - we'll opem endpoints etc from there.
            m_discoverThread = new Thread(Discover)
            {
                Name = "Network Database Discovery Thread",
                IsBackground = true,
                Priority = ThreadPriority.Lowest,
            };
            // The thread is registered here but only started by StartServicesAndDiscoverThread,
            // possibly later from the host initialisation handler.
            ThreadManager.Add(m_discoverThread);

            // Wait for the host network information to initialise...
            HostNetworkInfo.Instance.HostProviderInitialised += HostProviderHasBeenInitialised;

            // Register for any IP Address Updates, so we can tell people we are who we are.
            string currentIpAddress;
            // Registration can fail while the host provider is not yet initialised.
            // HostProviderHasBeenInitialised then retries and starts the services.
            if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChange, out currentIpAddress))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "HostNetwork registration failed.");
            }
            else
            {
                // On success the deferred handler is unsubscribed, so services start exactly once
                // through this path.
                HostNetworkInfo.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;

                StartServicesAndDiscoverThread();
            }

            // Create a net pipe endpoint for local communications on this machine, we'll open it now.
            // NOTE: We don't announce the existence of this endpoint.
            var ourLocalEndpoint = new SingletonManagedService<IInformationService>(m_informationService, new Binding[] { DefaultBindings.MakeDefaultNetPipeBinding() }, null);
            // The pipe endpoint opens at once, whatever the IP state, so local clients can reach
            // us before any network address exists.
            ourLocalEndpoint.OpenService();

            // Let subscribers know where our local Information has been opened at.
            RaiseNowDiscoverable(ourLocalEndpoint.BaseAddresses.First());
        }

        private void StartServicesAndDiscoverThread()
        {
            // Create a net tcp endpoint for communications from other machines, we won't open it until there is an IP address.
            if (m_networkInformationService == null)
            {
                // The TCP service is created and opened only once. Later calls, such as after an
                // IP change, reuse it.
                m_networkInformationService = new SingletonManagedService<IInformationService>(m_informationService, new Binding[] { DefaultBindings.MakeDefaultTcpBinding() }, null);

                // Don't announce the existence of our service to ourself.
                m_networkInformationService.MakeDiscoverable(false);
                m_networkInformationService.OpenService();
            }

            // Commence discovery.
            if (m_discoverThread.ThreadState != System.Threading.ThreadState.Running)
            {
                m_discoverThread.Start();
            }
        }

        /// <summary>
        /// The IP Address of the machine we are running on has changed - we need to reset our IInformationService
        /// endpoint and notify our neighbours through discoverability.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnIpAddressChange(object sender, IpAddressChangeEventArgs e)
        {
            // We don't want to lock the thread where we're actually resetting until
            // this thread has finished doing what it's doing, so we have a wrapper
            // action which acquires the lock.
            s_trace.TraceEvent(TraceEventType.Warning, 0, $"OnIpAddressChange: IP address changed from [{e.OldIpAddress}] to [{e.NewIpAddress}] so queueing a reset discovery action.");

            // This is processed in a background thread, but we pause discovery ASAP since we now have to reflect
            // the new IP address and kill any open communications.
            m_pauseDiscovery = true;
            // The reset runs on the action queue's own thread, so the notifying thread returns at
            // once. This avoids the lock ordering shown on the queue's field. Pause is raised
            // first so that no new work starts meanwhile.
            m_ipAddressChangeActionQueue.EnqueueTask(ResetDiscoveryFromIpAddressChange);
        }

        private void ResetDiscoveryFromIpAddressChange()
        {
            ResetDiscovery(true);
            // The announcement comes after the reset so that peers learn our new address once our
            // own state has been rebuilt.
            m_networkInformationService.AnnounceOnline();
        }

        /// <summary>
        /// Called to enable commencement of local discovery.
        /// </summary>
        public void StartLocalDiscovery()
        {
            var localDiscoveryThread = new Thread(LocalDiscover)
            {
                Name = "Network Database Local Discovery Thread",
                IsBackground = true,
                Priority = ThreadPriority.Lowest,
            };

            ThreadManager.Add(localDiscoveryThread);

            localDiscoveryThread.Start();
        }

        /// <summary>
        /// Reset the discovery mechanisms after a network state change.
        /// </summary>
        private void ResetDiscovery(bool clearOnlyTcpClients = false)
        {
            s_infoTrace.TraceEvent(TraceEventType.Information, 0, "ResetDiscovery: Resetting discovery...");

            var start = Environment.TickCount;

            try
            {
                // Pause discovery...
                m_pauseDiscovery = true;

                // Wait for it to actually stop...
                while ((m_localDiscoveryInProgress || m_networkDiscoveryInProgress) && Environment.TickCount < start + DiscoveryResetPauseTimeout)
                {
                    // NOTE: We sleep for longer than the network request timeout so that we will be
                    //       sure that network discovery has really finished.
                    Thread.Sleep(1000);
                }

                var pauseTimeTaken = Environment.TickCount - start;
                if (m_localDiscoveryInProgress || m_networkDiscoveryInProgress)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, $"ResetDiscovery: Timed out waiting for discovery to pause after {pauseTimeTaken}mS: " +
                                                                  $"Local discovery: [{(m_localDiscoveryInProgress ? "Running" : "Paused")}] " +
                                                                  $"Network discovery: [{(m_networkDiscoveryInProgress ? "Running" : "Paused")}]");
                }
                else
                {
                    s_infoTrace.TraceEvent(TraceEventType.Information, 0, $"ResetDiscovery: Waiting for discovery to pause took {pauseTimeTaken}mS.");
                }

                var localStart = Environment.TickCount;

                // Each collection is cleared under its own lock, one after another, so a
                // concurrent reader may briefly see some collections cleared and others not.
                lock (m_awaitingNetworkGetInfo)
                {
                    m_awaitingNetworkGetInfo.Clear();
                }

                lock (m_injectedUris)
                {
                    m_injectedUris.Clear();
                }

                lock (m_machines)
                {
                    m_machines.Clear();
                }

                lock (m_badNetworkMachines)
                {
                    m_badNetworkMachines.Clear();
                }

                List<Uri> allUris;
                lock (m_clientCache)
                {
                    // After an IP change only TCP clients are discarded. Named-pipe clients are
                    // local to this machine and keep working.
                    allUris = clearOnlyTcpClients ? m_clientCache.Keys.Where(uri => uri.Scheme == Uri.UriSchemeNetTcp).ToList() : m_clientCache.Keys.ToList();
                }

                // Kill all the clients.
                foreach (var uri in allUris)
                {
                    try
                    {
                        // Abort is used instead of Close so that a dead TCP peer does not hold up
                        // the reset.
                        KillClient(uri, true);
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"ResetDiscovery: Error closing client: {e}");
                    }
                }

                // Clear the discovery client - a fresh one will be created if necessary.
                m_discoveryClientManager.KillDiscoveryClient();

                var localTimeTaken = Environment.TickCount - localStart;
                s_infoTrace.TraceEvent(TraceEventType.Information, 0, $"ResetDiscovery: Clearing data took {localTimeTaken}mS.");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ResetDiscovery: Got exception resetting discovery: {e}");
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Restart discovery...
                m_pauseDiscovery = false;
            }

            var timeTaken = Environment.TickCount - start;
            s_infoTrace.TraceEvent(TraceEventType.Information, 0, $"ResetDiscovery: Resetting discovery took {timeTaken}mS.");
        }

        private void ServiceStateChanged(object sender, EventArgs e)
        {
            if ((m_networkInformationService != null) && m_networkInformationService.ServiceAvailable)
            {
                // Provide an Hello message for the InformationService endpoint.
                m_networkInformationService.AnnounceOnline();
            }
        }

        /// <summary>
        /// Called when we hear a hello announcement.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnHello(object sender, AnnouncementEventArgs args)
        {
            try
            {
                if (EndpointDiscoveryMetadataHelper.ContainsContract(args.EndpointDiscoveryMetadata, typeof(IInformationService)))
                {
                    AddAwaitingGetInfo(args.EndpointDiscoveryMetadata.Address.Uri, "Got Hello");
                }

                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    Console.WriteLine("Got Hello from:");
                    EndpointDiscoveryMetadataHelper.Show(args.EndpointDiscoveryMetadata, "    ");
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"OnHello: Got exception {e}");
            }
        }

        /// <summary>
        /// Called when we hear a goodbye announcement.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnGoodbye(object sender, AnnouncementEventArgs args)
        {
            // We observe a delay process before marking something as offline/timing out so we don't
            // really need to do anything here e.g. using a hard fail on an SMB address might be a bit strong.
        }


        /// <summary>
        /// Find the MachineInformation for an IP address or create one if there is none.
        /// </summary>
        private MachineInformation FindOrCreateMachineInformation(string ipAddress)
        {
            lock (m_machines)
            {
                m_machines.TryGetValue(ipAddress, out var machine);
                if (machine == null)
                {
                    machine = new MachineInformation(ipAddress);
                    m_machines.Add(ipAddress, machine);
                }

                return machine;
            }
        }


        /// <summary>
        /// Get the machine name for an IP address.
        /// </summary>
        /// <param name="ipAddress"></param>
        public string GetMachineName(string ipAddress)
        {
            // An unknown IP falls back to the address itself, and GetUserName below does the same.
            var machineName = ipAddress;
            lock (m_machines)
            {
                if (m_machines.TryGetValue(ipAddress, out var machine))
                {
                    machineName = machine.MachineName;
                }
            }

            return machineName;
        }

        /// <summary>
        /// Get the user for an IP address
        /// </summary>
        /// <param name="ipAddress"></param>
        public string GetUserName(string ipAddress)
        {
            var userName = ipAddress;
            lock (m_machines)
            {
                if (m_machines.TryGetValue(ipAddress, out var machine))
                {
                    userName = machine.UserName;
                }
            }

            return userName;
        }

        /// <summary>
        /// Get the network group for the specified machine.
        /// </summary>
        public string GetNetworkGroup(string ipAddress)
        {
            string networkGroup = null;

            lock (m_machines)
            {
                if (m_machines.TryGetValue(ipAddress, out var machine))
                {
                    networkGroup = machine.NetworkGroup;
                }
            }

            return networkGroup;
        }


        /// <summary>
        /// Returns true if the specified machine is in the same network group as us.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool MachineInSameNetworkGroupAsUs(string ipAddress)
        {
            var networkGroup = GetNetworkGroup(ipAddress);
            // Both groups must be non-empty and our group must be valid; an empty group never
            // matches.
            if (!string.IsNullOrEmpty(networkGroup) && NetworkGroupManager.Instance.NetworkGroupValid() && (networkGroup == NetworkGroupManager.Instance.GetNetworkGroup()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the Network Index for the specified machine.
        /// </summary>
        public int GetNetworkIndex(string ipAddress)
        {
            // An unknown machine reports index 0, while the default for old peers is 1.
            var networkIndex = 0;
            lock (m_machines)
            {
                if (m_machines.TryGetValue(ipAddress, out var machine))
                {
                    networkIndex = machine.NetworkIndex;
                }
            }

            return networkIndex;
        }

        /// <summary>
        /// Add a machine to the database.
        /// </summary>
        /// <param name="machineName"></param>
        private void AddOrUpdateDatabaseInformation(string machineName, string ipAddress, int discoveryVersion, string componentType, List<ServiceInformation> availableServices, string username, string networkGroup, int networkIndex, bool partOfMainControlSurface, string versionInformation, MachineRank machineRank, string updater, bool local, int timeTakenToGetInfo, bool? knowsAboutUs)
        {
            // FindOrCreateMachineInformation locks m_machines again. Monitor locks are re-entrant,
            // so nesting on the same thread is allowed.
            lock (m_machines)
            {
                // Find or add machine info...
                var machine = FindOrCreateMachineInformation(ipAddress);
                machine.MachineName = machineName;
                // A blank user name or group does not overwrite a stored one. A peer that reports
                // nothing for these, such as an older version that returns "", keeps whatever was
                // learned before.
                if (!string.IsNullOrWhiteSpace(username))
                {
                    machine.UserName = username;
                }

                if(!string.IsNullOrWhiteSpace(networkGroup))
                {
                    machine.NetworkGroup = networkGroup;
                }

                machine.NetworkIndex = networkIndex;
                machine.PartOfMainControlSurface = partOfMainControlSurface;
                machine.MachineRank = machineRank;

                // ...then find or create component...
                var component = machine.FindOrCreateComponentInformation(componentType);
                component.DiscoveryVersion = discoveryVersion;
                component.LastContactTicks = Environment.TickCount;
                component.AvailableServices = availableServices;
                component.SoftwareVersion = versionInformation;
                component.LastUpdatedBy = updater;

                if (local)
                {
                    // DiscoveredLocally is never reset to false here, so once a component has been
                    // found locally, the network age-out ignores it from then on.
                    component.DiscoveredLocally = true;
                    component.DiscoveredOnLocalPass = m_currentLocalDiscoveryPass;
                }
                else
                {
                    // A network refresh updates only the network pass number. It leaves the local
                    // pass number untouched, and the reverse also holds.
                    component.DiscoveredOnPass = m_currentDiscoveryPass;
                }

                component.TimeTakenToGetInformation = timeTakenToGetInfo;
                // The maximum only ever grows. It is cleared only when a reset discards the
                // machine entry.
                if (timeTakenToGetInfo > component.MaxTimeTakenToGetInformation)
                {
                    component.MaxTimeTakenToGetInformation = timeTakenToGetInfo;
                }

                component.KnowsAboutUs = knowsAboutUs;

                // ...mark as online...
                component.SetOnline(updater);
            }
        }

        /// <summary>
        /// Get a client for an endpoint - we use the client cache for performance.
        /// 
        /// NOTE: 
        ///    We should lock m_clientCache before this, if this is to be used in a general situation other than
        ///    within GetInformationFromEndpoint.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private SimplexManagedClient<IInformationService> GetClient(Uri address)
        {
            lock (m_clientCache)
            {
                if (m_clientCache.TryGetValue(address, out var client))
                {
                    return client;
                }

                try
                {
                    client = new SimplexManagedClient<IInformationService>(address,
                        false,
                        new Binding[]
                        {
                            new NetTcpBinding(SecurityMode.None)
                            {
                                // Every phase of a get-info call is limited to 4 seconds on both
                                // transports.
                                SendTimeout = TimeSpan.FromSeconds(4),
                                ReceiveTimeout = TimeSpan.FromSeconds(4),
                                OpenTimeout = TimeSpan.FromSeconds(4),
                                CloseTimeout = TimeSpan.FromSeconds(4)
                            },
                            new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                            {
                                SendTimeout = TimeSpan.FromSeconds(4),
                                ReceiveTimeout = TimeSpan.FromSeconds(4),
                                OpenTimeout = TimeSpan.FromSeconds(4),
                                CloseTimeout = TimeSpan.FromSeconds(4)
                            }
                        });
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"GetClient: Error creating client for address {address} was: {e}");
                    return null;
                }

                m_clientCache.Add(address, client);
                return client;
            }
        }

        /// <summary>
        /// Destroy a client - we'll get a new one next time we want one.
        /// </summary>
        /// <param name="address"></param>
        private void KillClient(Uri address, bool force = false)
        {
            lock (m_clientCache)
            {
                if (m_clientCache.TryGetValue(address, out var client))
                {
                    try
                    {
                        lock (client.ClientLock)
                        {
                            if (force)
                            {
                                client.Abort();
                            }
                            else
                            {
                                client.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"KillClient: Error closing client: {e}");
                    }

                    m_clientCache.Remove(address);
                }
            }
        }

        /// <summary>
        /// Called to remove clients which correspond to end points which no longer exist (orphans).
        /// </summary>
        private void PurgeOrphanedClientsForScheme(IEnumerable<Uri> addresses, string scheme)
        {
            ReadOnlyCollection<KeyValuePair<Uri, SimplexManagedClient<IInformationService>>> orphanedClients;
            lock (m_clientCache)
            {
                // Membership is tested against the addresses just found, and only clients of the
                // given scheme are candidates.
                orphanedClients = m_clientCache.Where(c => ((c.Key.Scheme == scheme) && !addresses.Contains(c.Key))).BuildReadOnlyCollection();
            }

            foreach (var orphanedClient in orphanedClients)
            {
                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"PurgeOrphanedClientsForScheme: Remove orphan {scheme} endpoint \"{orphanedClient.Value}\"");
                }

                KillClient(orphanedClient.Key);
            }
        }


        /// <summary>
        /// Get the information for a specified endpoint.
        /// NOTE:
        ///    The difference between DiscoveredLocally being true and local being true
        ///    is that DiscoveredLocally will be set true if the endpoint is discovered
        ///    as being local whether it's right now in local discovery or not.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="reason">Why we are getting information.</param>
        /// <param name="local">Are we using local discovery (pipe) or network on (tcp).</param>
        /// <returns></returns>
        private bool GetInformationFromEndpoint(Uri address, string reason, bool local)
        {
            var start = Environment.TickCount;
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"GetInformationFromEndpoint: Endpoint \"{address}\" reason {reason}");

            var gotInfoOk = false;

                // GetClient returns null when construction throws. That case is only logged below,
                // and the host is not treated as bad.
                var client = GetClient(address);
            try
            {
                if (client != null)
                {
                    // Client usage and recreation is controlled from GetClient so we lock on the client.
                    // This is because the whole of this function is called from within ProcessAwaitingGetInfo which
                    // doesn't lock it currently (to avoid e.g. looking this down endpoint for any extended period of time.)
                    lock (client)
                    {
                        // Get InformationEndPoint version - if nothing is there, we'll get an exception and kill the client.
                        if (client.ConnectedOk)
                        {
                            int versionSoThatWeKnowWhatInformationIsAvailable;
                            int start3 = Environment.TickCount;
                            try
                            {
                                // Lock Client - concurrent access may not be possible for WCF and not threadsafe?
                                lock (client.ClientLock)
                                {
                                    versionSoThatWeKnowWhatInformationIsAvailable = client.Client.InformationVersion();
                                }
                            }
                            catch (Exception e)
                            {
                                s_trace.TraceEvent(TraceEventType.Information,
                                    0,
                                    "GetInformationFromEndpoint: Failed to get version for endpoint with" + $" address {address} " +
                                    $"because {e.Message}");
                                // For every failure kind the client is discarded. For TCP the
                                // whole host is also purged from the awaiting and injected lists
                                // and its failure count is raised. Named-pipe failures only lose
                                // the client.
                                KillClient(address);

                                if (address.Scheme == Uri.UriSchemeNetTcp)
                                {
                                    PurgeBadUriFromAwaiting(address);
                                    PurgeBadUriFromInjectedUris(address);
                                    RegisterBadMachine(address.Host);
                                }

                                return gotInfoOk;
                            }


                            // The remote's information version decides which calls are safe to
                            // make. Below 1, nothing more is asked and the endpoint counts as not
                            // answered, but the client is kept. Each higher version adds calls
                            // cumulatively. For example, a version 6 peer supplies user name,
                            // group, index, control-surface flag and software version, but its
                            // rank stays Unknown and KnowsAboutUs stays null.
                            if (versionSoThatWeKnowWhatInformationIsAvailable >= 1)
                            {
                                try
                                {
                                    // These defaults apply to peers too old to report the value:
                                    // network index 1, not part of the main control surface, empty
                                    // version string and Unknown rank.
                                    int networkIndex = 1;
                                    bool partOfMainControlSurface = false;
                                    var versionInformation = "";
                                    MachineRank machineRank = MachineRank.Unknown;
                                    string ipAddress;
                                    string remoteComponentType;
                                    string machineName;
                                    List<ServiceInformation> availableServices;
                                    string userName;
                                    string networkGroup;
                                    bool? knowsAboutUs;

                                    // NOTE: We lock the whole of this, including when we get the information for performance
                                    //       since we don't want to take community ownership of the client because we have
                                    //       performance issues with it.
                                    // Lock Client - concurrent access may not be possible for WCF and not threadsafe?
                                    lock (client.ClientLock)
                                    {
                                        ipAddress = client.Client.IpAddress();
                                        remoteComponentType = client.Client.ComponentType();
                                        machineName = client.Client.MachineName();
                                        availableServices = client.Client.AvailableServices();
                                        userName = "";
                                        networkGroup = "";
                                        knowsAboutUs = null;
                                        if (versionSoThatWeKnowWhatInformationIsAvailable >= 2)
                                        {
                                            userName = client.Client.UserName();
                                        }

                                        if (versionSoThatWeKnowWhatInformationIsAvailable >= 5)
                                        {
                                            networkGroup = client.Client.NetworkGroup();
                                        }

                                        if (versionSoThatWeKnowWhatInformationIsAvailable >= 6)
                                        {
                                            // We could fail here - we should fail appropriately...
                                            networkIndex = client.Client.NetworkIndex();
                                            partOfMainControlSurface = client.Client.PartOfMainControlSurface();
                                            versionInformation = client.Client.SoftwareVersion();
                                        }

                                        if (versionSoThatWeKnowWhatInformationIsAvailable >= 7)
                                        {
                                            var machineRankStr = client.Client.MachineRank();
                                            // If the rank string does not parse, TryParse leaves
                                            // machineRank at its default. That is only a verbose
                                            // trace, not a failure.
                                            if (!Enum.TryParse(machineRankStr, out machineRank))
                                            {
                                                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"GetInformationFromEndpoint: Unknown machine rank \"{machineRankStr}\" for machine \"{ipAddress}\"");
                                            }
                                        }

                                        if (versionSoThatWeKnowWhatInformationIsAvailable >= 8)
                                        {
                                            // This asks the peer whether it already holds an entry
                                            // for this machine and our component type. The answer
                                            // is stored per component and read back through
                                            // DoTheyKnowAboutUs.
                                            knowsAboutUs = client.Client.KnowsAboutThisMachineAndComponent(HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(), ComponentType.ToString());
                                        }

                                        if (versionSoThatWeKnowWhatInformationIsAvailable >= 9)
                                        {
                                            // Certain discovery types have us inform the machine about our local IInformation so that this machine does not take lots of attempts to be discovered - we use the existing channel.
                                            if ((reason == "From File") || (reason == "Injected") || (reason == "Injected Back"))
                                            {
                                                // NOTE: We currently only have one local endpoint, but might have more in the future.
                                                var localEndpoints = GetAllLocalTcpIInformationEndpoints();
                                                if (localEndpoints != null)
                                                {
                                                    foreach (var localEndpoint in localEndpoints)
                                                    {
                                                        string reasonToPass = "Injected";
                                                        // Each hop advances the reason one step: "From File"
                                                        // becomes "Injected", "Injected" becomes "Injected
                                                        // Back", and "Injected Back" becomes "Injected Back
                                                        // Again". The last value is not in the trigger set,
                                                        // so two machines introducing each other stop after
                                                        // at most three exchanges instead of bouncing
                                                        // forever.
                                                        switch (reason)
                                                        {
                                                            case "From File":
                                                                reasonToPass = "Injected";
                                                                break;

                                                            case "Injected":
                                                                reasonToPass = "Injected Back";
                                                                break;

                                                            case "Injected Back":
                                                                reasonToPass = "Injected Back Again";
                                                                break;
                                                        }

                                                        // The call reuses the already-open client under
                                                        // ClientLock, so the peer learns our TCP endpoint
                                                        // without waiting for its own discovery.
                                                        if (!client.Client.LearnAboutUs(localEndpoint.ToString(), reasonToPass))
                                                        {
                                                            s_trace.TraceEvent(TraceEventType.Warning, 0, $"GetInformationFromEndpoint: Failed to tell machine {ipAddress} about us.");
                                                            // After the first refusal, the remaining local
                                                            // endpoints are not offered to this peer. The
                                                            // information already fetched is still recorded
                                                            // below.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // ..and add to our Machine Database.
                                    AddOrUpdateDatabaseInformation(machineName, ipAddress, versionSoThatWeKnowWhatInformationIsAvailable, remoteComponentType, availableServices, userName, networkGroup, networkIndex, partOfMainControlSurface, versionInformation, machineRank, reason, local, Environment.TickCount - start3, knowsAboutUs);

                                    // We've got information successfully.
                                    gotInfoOk = true;
                                }
                                catch (Exception e)
                                {
                                    s_trace.TraceEvent(TraceEventType.Information,
                                    0,
                                        "GetInformationFromEndpoint: Failed to get information from endpoint with " + $"address {address} because {e.Message}");
                                    KillClient(address);

                                    if (address.Scheme == Uri.UriSchemeNetTcp)
                                    {
                                        PurgeBadUriFromAwaiting(address);
                                        PurgeBadUriFromInjectedUris(address);
                                        RegisterBadMachine(address.Host);
                                    }
                                }
                            }
                            else
                            {
                                // A version below 1 ends the call with false, but the client stays
                                // cached and the host is not counted as bad.
                                return gotInfoOk;
                            }
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Warning,
                                0,
                                "GetInformationFromEndpoint: Failed to use client to communicate with " + $"address {address}.");
                            KillClient(address);

                            if (address.Scheme == Uri.UriSchemeNetTcp)
                            {
                                PurgeBadUriFromAwaiting(address);
                                PurgeBadUriFromInjectedUris(address);
                                RegisterBadMachine(address.Host);
                            }
                        }
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"GetInformationFromEndpoint: Could not make client for {address}");
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"GetInformationFromEndpoint: Unexpected Exception {e}");
            }
        
            var timeTaken = Environment.TickCount - start;
            // Calls slower than GetInformationWarnAfter (10000 ms) are reported whether or not
            // they succeeded. For example, four 4-second timeouts in a row would cross it.
            if (timeTaken > GetInformationWarnAfter)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"GetInformationFromEndpoint: Getting information from {address} took {timeTaken}mS (Got Info OK={gotInfoOk})");
            }

            return gotInfoOk;
        }

        private void RegisterBadMachine(string ipAddress)
        {
            lock (m_badNetworkMachines)
            {
                if (m_badNetworkMachines.ContainsKey(ipAddress))
                {
                    // This counts failures per host for the Bad command. Only a reset clears the
                    // count.
                    m_badNetworkMachines[ipAddress]++;
                }
                else
                {
                    m_badNetworkMachines.Add(ipAddress, 1);
                }
            }
        }

        /// <summary>
        /// Record that an endpoint address needs to be contacted for information.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="reason"></param>
        private void AddAwaitingGetInfo(Uri uri, string reason)
        {
            lock (m_awaitingNetworkGetInfo)
            {
                // A duplicate keeps its original AddTime and reason and only bumps the count, so
                // repeated hellos do not push an endpoint back in the oldest-first order.
                if (m_awaitingNetworkGetInfo.ContainsKey(uri))
                {
                    m_awaitingNetworkGetInfo[uri].BumpGotCount();
                }
                else
                {
                    m_awaitingNetworkGetInfo.Add(uri, new AwaitingGetInfo(uri, reason));
                }
            }
        }

        /// <summary>
        /// Inject an awaiting endpoint into the system.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="reason"></param>
        private void AddOrUpdateInjectedUri(Uri uri, string reason)
        {
            lock (m_injectedUris)
            {
                if (m_injectedUris.ContainsKey(uri))
                {
                    m_injectedUris[uri].BumpGotCount();
                    // Unlike the awaiting list, re-injecting refreshes AddTime, while the original
                    // reason is kept.
                    m_injectedUris[uri].AddTime = Environment.TickCount;
                }
                else
                {
                    m_injectedUris.Add(uri, new AwaitingGetInfo(uri, reason));
                }
            }
        }

        /// <summary>
        /// Purge any remaining bad URIs from the list.
        /// </summary>
        /// <param name="badUri"></param>
        private void PurgeBadUriFromAwaiting(Uri badUri)
        {
            // Only TCP failures purge by host. Every URI on that host is removed, whatever its
            // port or path.
            if(badUri.Scheme == Uri.UriSchemeNetTcp)
            { 
                var badHost = badUri.Host;
                // We empty the wait list completely since we can't trust any timings in the meantime.
                lock (m_awaitingNetworkGetInfo)
                {
                    foreach (var agi in m_awaitingNetworkGetInfo.Values.ToList().Where(agi => (agi.InfoUri.Host == badHost)))
                    {
                        m_awaitingNetworkGetInfo.Remove(agi.InfoUri);
                    }
                }
            }   
        }

        /// <summary>
        /// Purge any "injected" URIs from the list.
        /// </summary>
        /// <param name="badUri"></param>
        private void PurgeBadUriFromInjectedUris(Uri badUri)
        {
            if (badUri.Scheme == Uri.UriSchemeNetTcp)
            {
                var badHost = badUri.Host;
                // Get rid of the injected endpoint.
                lock (m_injectedUris)
                {
                    foreach (var agi in m_injectedUris.Values.ToList().Where(agi => (agi.InfoUri.Host == badHost)))
                    {
                        m_injectedUris.Remove(agi.InfoUri);
                    }
                }
            }
        }

        /// <summary>
        /// Process the list of awaiting URIs.
        /// </summary>
        private void ProcessAwaitingGetInfo()
        {
            List<AwaitingGetInfo> copyOfAwaitingGetInfo = null;

            lock (m_awaitingNetworkGetInfo)
            {
                if (m_awaitingNetworkGetInfo.Count > 0)
                {
                    // The pending list is copied and cleared under the lock, and the network calls
                    // then run on the copy with no lock held. URIs that arrive while a pass is in
                    // progress wait in the dictionary for the next pass and are never lost.
                    copyOfAwaitingGetInfo = m_awaitingNetworkGetInfo.Values.ToList();
                    m_awaitingNetworkGetInfo.Clear();
                }
            }

            if (copyOfAwaitingGetInfo != null)
            {
                // Pause is checked before each endpoint so that a reset can stop the pass between
                // calls. Whatever is still in the copy when pause is seen is dropped, not put
                // back.
                while ((copyOfAwaitingGetInfo.Count > 0) && !m_pauseDiscovery)
                {
                    try
                    {
                        // Prioritise pipe endpoints
                        AwaitingGetInfo oneToProcess = null;
                        // Order of preference: named-pipe endpoints first, then TCP endpoints
                        // whose host is this machine's main or loopback address, then everything
                        // else. Within each group the oldest AddTime goes first.
                        var namedPipes = copyOfAwaitingGetInfo.Where(agi => agi.InfoUri.Scheme == Uri.UriSchemeNetPipe).ToList();
                        if (namedPipes.Any())
                        {
                            var orderedNamedPipes = namedPipes.OrderBy(agi => agi.AddTime);
                            oneToProcess = orderedNamedPipes.FirstOrDefault();
                        }

                        if (oneToProcess == null)
                        {
                            // Get all TCP URIs for this machine.
                            var localTcpUris = copyOfAwaitingGetInfo.Where(agi => (agi.InfoUri.Host == HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress())).ToList();
                            if (localTcpUris.Any())
                            {
                                var orderedLocalTcpUris = localTcpUris.OrderBy(agi => agi.AddTime);
                                oneToProcess = orderedLocalTcpUris.FirstOrDefault();
                            }
                        }

                        if (oneToProcess == null)
                        {
                            // Just process the oldest one which we haven't got info from yet.
                            var ordered = copyOfAwaitingGetInfo.OrderBy(agi => agi.AddTime);
                            oneToProcess = ordered.FirstOrDefault();
                        }

                        if (oneToProcess != null)
                        {
                                
                            // Remove should always succeed because the item came from this same
                            // list. The break guards against spinning forever on an item that
                            // cannot be removed.
                            if (!copyOfAwaitingGetInfo.Remove(oneToProcess))
                            {
                                s_trace.TraceEvent(TraceEventType.Error, 0, "ProcessAwaitingGetInfo: Failed to remove URI to process!");
                                break;
                            }
                            else
                            {
                                // Get the info - remove all other URIs for the same endpoint if it fails.
                                if (!GetInformationFromEndpoint(oneToProcess.InfoUri, oneToProcess.Reason, false) && (oneToProcess.InfoUri.Scheme == Uri.UriSchemeNetTcp))
                                {
                                    // When a TCP endpoint fails, every other queued URI on the
                                    // same host is dropped for this pass.
                                    // GetInformationFromEndpoint has already purged that host from
                                    // the shared awaiting and injected lists, so one dead machine
                                    // costs one timeout per pass, not one per endpoint.
                                    copyOfAwaitingGetInfo.RemoveAll(agi => (agi.InfoUri.Host == oneToProcess.InfoUri.Host));
                                }
                            }
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, "ProcessAwaitingGetInfo: Failed to find URI to process!");
                            // With a non-empty list the oldest-first fallback always yields an
                            // item, so this branch only ends the loop defensively.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"ProcessAwaitingGetInfo: Exception {e}");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Perform actual discovery.
        /// </summary>
        private void DiscoverEndpoints()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "DiscoverEndpoints: Discovering endpoints...");

            // The counter is raised before any endpoint is queried, so everything refreshed in
            // this pass stores the new number and only stale entries compare lower.
            ++m_currentDiscoveryPass;

            FindResponse discoverResult = null;
            try
            {
                // We manage a single discovery client who handle's its own state.
                var discoveryClient = m_discoveryClientManager.GetDiscoveryClient();

                // You get back uri's to where our hello arrived from - so you don't need them with this FindCriteria
                var findCriteria = new FindCriteria(typeof(IInformationService))
                {
                    Duration = TimeSpan.FromSeconds(5),
                };

                discoverResult = discoveryClient.Find(findCriteria);
            }
            catch (TargetInvocationException e)
            {
                try
                {
                    if (e.InnerException?.InnerException != null)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0,
                            "DiscoverEndpoints: Discovery failed with: \"" + e.InnerException.InnerException.Message + "\"");
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"DiscoverEndpoints: Discovery failed with TargetInvocationException: {e}");
                    }
                }
                catch(Exception )
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"DiscoverEndpoints: Discovery failed with TargetInvocationException (failed to summarise): {e}");
                }

                // If there was some issue with the client, kill it in case its the underlying socket or whatever is buggered.
                m_discoveryClientManager.KillDiscoveryClient();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"DiscoverEndpoints: Discovery failed with: {e}");

                // If there was some issue with the client, kill it in case its the underlying socket or whatever is buggered.
                m_discoveryClientManager.KillDiscoveryClient();
            }

            // Orphan TCP clients are only purged when the probe found something. An empty or
            // failed Find leaves all cached TCP clients in place.
            if ((discoverResult != null) && discoverResult.Endpoints.Any() && !m_pauseDiscovery)
            {
                // If there are any clients for "Adverts" which are orphaned we clear them.
                PurgeOrphanedClientsForScheme(discoverResult.Endpoints.Select(endpoint =>
                    endpoint.Address.Uri).ToList(), Uri.UriSchemeNetTcp);

                foreach (var endpoint in discoverResult.Endpoints)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"DiscoverEndpoints: Found IInformationService endpoint {endpoint.Address}");
                    // Only TCP addresses from the probe are queued. Local pipe endpoints arrive
                    // through InformLocalEndpoints instead.
                    if (endpoint.Address.Uri.Scheme == Uri.UriSchemeNetTcp)
                    {
                        AddAwaitingGetInfo(endpoint.Address.Uri, "Discovered");
                    }
                }
            }

            // File entries are re-queued on every pass. Because AddAwaitingGetInfo merges
            // duplicates, an endpoint still queued only has its count bumped.
            var undiscoveredMachines = Undiscovered.Instance.GetUndiscovered();
            foreach (var undiscoveredUri in undiscoveredMachines)
            {
                AddAwaitingGetInfo(undiscoveredUri, "From File");
            }

            lock (m_injectedUris)
            {
                // Injected URIs are re-queued on every pass until a failure on their host purges
                // them or a reset clears them.
                foreach(var injectedUri in m_injectedUris)
                {
                    AddAwaitingGetInfo(injectedUri.Value.InfoUri, injectedUri.Value.Reason);
                }
            }

            if (!m_pauseDiscovery)
            {
                ProcessAwaitingGetInfo();
            }
        }

        /// <summary>
        /// Go through and update the "Online" status of everything we know about after out last
        /// network discovery.
        /// </summary>
        private void UpdateOnlineStatusAfterDiscovery()
        {
            lock (m_machines)
            {
                foreach (var machine in m_machines)
                {
                    foreach (var component in machine.Value.GetComponents())
                    {
                        // A network-found component that was not refreshed in the current pass
                        // goes offline. For example, one last seen on pass 4 goes offline once the
                        // counter reaches 5. Components that were ever found locally are never
                        // aged out here; only the local pass handles them.
                        if (!component.DiscoveredLocally && (component.DiscoveredOnPass < m_currentDiscoveryPass))
                        {
                            component.SetOffline("Not Discovered");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Thread which performs network discovery. Discovery will continue while we are not RootAppQuitting...
        /// </summary>
        private void Discover()
        {
            // Indicate in thread manager statistics that we're alive.
            ThreadManager.Add((string) null);

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // If we're resetting, we shouldn't try to do discovery so that the N/W Resources don't get
                // duplicated.
                if (!m_pauseDiscovery)
                {
                    try
                    {
                        // ResetDiscovery polls this flag to know when a network pass has stopped,
                        // so it has to be cleared in the finally block below.
                        m_networkDiscoveryInProgress = true;

                        var start = Environment.TickCount;

                        DiscoverEndpoints();
                        // Pause is checked again at each stage. A reset that starts mid-pass then
                        // prevents aging against the cleared data and prevents a completion event
                        // for a pass that was cut short.
                        if (!m_pauseDiscovery)
                        {
                            UpdateOnlineStatusAfterDiscovery();

                            if (!m_pauseDiscovery)
                            {
                                RaiseDiscoveryComplete(DiscoveryPassType.Network);
                            }
                        }
                    
                        s_trace.TraceEvent(TraceEventType.Information, 0, $"Discovery: Network discovery took {Environment.TickCount - start}");
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"Discover: Exception during network discovery: {e}");
                    }
                    finally
                    {
                        m_networkDiscoveryInProgress = false;
                    }
                }

                // Sleep until time to perform discovery once more.
                Thread.Sleep(NetworkDiscoveryIntervalMs);
            }
        }

        /// <summary>
        /// Thread which performs local discovery. Discovery will continue while we are not RootAppQuitting...
        /// </summary>
        private void LocalDiscover()
        {
            // Indicate in thread manager statistics that we're alive.
            ThreadManager.Add((string) null);

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // If we're resetting, we shouldn't try to do discovery so that the N/W Resources don't get
                    // duplicated.
                    if (!m_pauseDiscovery)
                    {
                        // Local endpoints are fast (i.e. there's no timeout)
                        // we need to get them as often as possible.
                        RaiseDeliverLocalEndpoints();

                        // Sleep a short while until control surface has a chance to tell us about any new endpoints.
                        Thread.Sleep(LocalDiscoveryIntervalMs);

                        // Local discovery means looking at what control surfaces there are.
                        if (!LifetimeManagement.ApplicationHasBegunShuttingDown && !m_pauseDiscovery)
                        {
                            m_localDiscoveryInProgress = true;


                            // Copy and reset the list of endpoints...
                            List<string> endpoints = null;
                            lock (m_localInformationLock)
                            {
                                if (m_localInformationEndpoints != null)
                                {
                                    if (m_localInformationEndpoints.Count > 0)
                                    {
                                        endpoints = new List<string>(m_localInformationEndpoints);
                                        // The list is consumed on each pass. If subscribers do not
                                        // deliver again within the next interval, the following
                                        // pass finds null, logs an error and ages nothing.
                                        m_localInformationEndpoints = null;
                                    }
                                    else
                                    {
                                        s_trace.TraceEvent(TraceEventType.Error, 0, "LocalDiscovery: Local information endpoint list was empty.");
                                    }
                                }
                                else
                                {
                                    s_trace.TraceEvent(TraceEventType.Error, 0, "LocalDiscovery: Failed to get local information endpoints.");
                                }
                            }

                            if (endpoints != null)
                            {
                                // Purge orphaned endpoints (ones which are not in the local endpoint list from e.g. control surface.)
                                PurgeOrphanedClientsForScheme(endpoints.Select(endpoint => new Uri(endpoint)).ToList(),
                                    Uri.UriSchemeNetPipe);

                                // The local counter only advances when an endpoint list was
                                // actually delivered. A missed delivery therefore ages nothing
                                // out.
                                ++m_currentLocalDiscoveryPass;
                                foreach (var endpoint in endpoints)
                                {
                                    try
                                    {
                                        GetInformationFromEndpoint(new Uri(endpoint), "DiscoveredLocally", true);
                                    }
                                    catch (Exception e)
                                    {
                                        s_trace.TraceEvent(TraceEventType.Error, 0, "LocalDiscovery: Got exception getting information from" + $" endpoint {endpoint}: {e}");
                                    }
                                }

                                UpdateOnlineStatusAfterLocalDiscovery();

                                RaiseDiscoveryComplete(DiscoveryPassType.Local);
                            }

                            m_localDiscoveryInProgress = false;
                        }
                    }
                    else
                    {
                        // Discovery is paused - sleep for a short while.
                        Thread.Sleep(LocalDiscoveryIntervalMs);
                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"LocalDiscovery: Unexpected exception during local discovery: {e}");

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }

                    // There's a possibility that some exception will crop up which we can't ignore.
                    // In this case we don't want to keep coming back for the exception whilst spamming logs.
                    Thread.Sleep(LocalDiscoveryIntervalMs);
                }
                finally
                {
                    // The flag is cleared on every exit path so that ResetDiscovery never waits on
                    // a pass that has already ended.
                    m_localDiscoveryInProgress = false;
                }
            }
        }

        /// <summary>
        /// Go through and update the "Online" status of everything we know about after out last
        /// Local discovery.
        /// </summary>
        private void UpdateOnlineStatusAfterLocalDiscovery()
        {
            lock (m_machines)
            {
                foreach (var machine in m_machines)
                {
                    foreach (var component in machine.Value.GetComponents())
                    {
                        // This mirrors the network rule using the local pass counter. Once a
                        // component has been seen locally, it is only ever aged by local passes.
                        if (component.DiscoveredLocally && (component.DiscoveredOnLocalPass < m_currentLocalDiscoveryPass))
                        {
                            component.SetOffline("Not Discovered Locally");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find out which NetworkComponentType does have a particular endpoint under a given service.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="endpoint"></param>
        public NetworkComponentType? GetNetworkComponentTypeForEndpoint(string serviceType, Uri endpoint)
        {
            lock (m_machines)
            {
                foreach (var machine in m_machines)
                {
                    foreach (var component in machine.Value.GetComponents())
                    {
                        var serviceInformation = component.GetServiceInformationForServiceType(serviceType);
                        if (serviceInformation != null)
                        {
                            foreach (var uri in serviceInformation.GetAllUris())
                            {
                                NetworkComponentType componentType;
                                if ((uri == endpoint) && Enum.TryParse(component.ComponentType, out componentType))
                                {
                                    return componentType;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Informs the network database how to find our local endpoints.
        /// NOTE:
        ///    Local endpoints are for control surfaces on the same machine
        ///    as this process. We are simply informed how to get information
        ///    about them - they are not added to the machine database. The
        ///    purpose of this list is purely for detecting local control surfaces
        ///    which have gone offline (they won't be in the list).
        /// </summary>
        /// <param name="localEndpoints"></param>
        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            lock (m_localInformationLock)
            {
                m_localInformationEndpoints = localEndpoints;
            }
        }
        
        /// <summary>
        /// Return all the machine information structures for services of a specified type.
        /// </summary>
        public IEnumerable<ServiceInformation> GetAllServicesOfTypeForComponent(string serviceType, string componentType)
        {
            var allServices = new List<ServiceInformation>();
            
            lock (m_machines)
            {
                foreach (var machineKeyValuePair in m_machines)
                {
                    var network = machineKeyValuePair.Value.GetServiceOfTypeForComponent(serviceType, componentType);
                    if (network != null)
                    {
                        // Named pipes only work on the same machine, so remote services lose their
                        // pipe endpoints, and a service left with no endpoint is omitted. The
                        // local machine's services are returned with all of their endpoints.
                        if (machineKeyValuePair.Value.IpAddress != HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress())
                        {
                            network.RemoveNamedPipeEndpoints();
                            if (network.HasAtLeastOneEndpoint())
                            {
                                allServices.Add(network);
                            }
                        }
                        else
                        {
                            allServices.Add(network);
                        }
                    }
                }
            }

            return allServices;
        }

        /// <summary>
        /// Return all of the machine information structures for services of a specified type.
        /// </summary>
        public IEnumerable<ServiceInformation> GetAllServicesOfType(string serviceType)
        {
            var allServices = new List<ServiceInformation>();

            lock (m_machines)
            {
                foreach (var machineKeyValuePair in m_machines)
                {
                    var services = machineKeyValuePair.Value.GetAllServicesOfType(serviceType);
                    if (services != null)
                    {
                        if (machineKeyValuePair.Value.IpAddress != HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress())
                        {
                            foreach(var service in services)
                            { 
                                service.RemoveNamedPipeEndpoints();
                                if (service.HasAtLeastOneEndpoint())
                                {
                                    allServices.Add(service);
                                }
                            }
                        }
                        else
                        {
                            allServices.AddRange(services);
                        }
                    }
                }
            }
            return allServices;
        }

        /// <summary>
        /// Return the information for services for a specified component running on a machine.
        /// </summary>
        /// <param name="machineIp"></param>
        /// <param name="serviceType"></param>
        /// <param name="componentType"></param>
        private ServiceInformation FindServiceInformationForComponentOnMachine(string serviceType, string componentType, string machineIp)
        {
            lock (m_machines)
            {
                if (m_machines.TryGetValue(machineIp, out var machine))
                {
                    return machine.GetServiceOfTypeForComponent(serviceType, componentType);
                }
            }
            return null;
        }

        /// <summary>
        /// Return the information for services of a specified type running on a machine.
        /// </summary>
        /// <param name="machineIp"></param>
        /// <param name="serviceType"></param>
        private IEnumerable<ServiceInformation> FindServiceInformationForMachine(string serviceType, string machineIp)
        {
            lock (m_machines)
            {
                if (m_machines.TryGetValue(machineIp, out var machine))
                {
                    return machine.GetAllServicesOfType(serviceType);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all IInformation tcp endpoints for this machine.
        /// NOTE:
        ///    This is used for discovery purposes.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<Uri> GetAllLocalTcpIInformationEndpoints()
        {
            var serviceInformation = FindServiceInformationForMachine(typeof(IInformationService).ToString(),
                                                    HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress());

            if (serviceInformation != null)
            {
                var endpoints = new List<Uri>();
                foreach(var si in serviceInformation)
                { 
                    var uri = si.GetUri(Uri.UriSchemeNetTcp);
                    if (uri != (Uri) null)
                    {
                        endpoints.Add(uri);
                    }
                }

                return endpoints;
            }

            // Null means this machine has no entry yet, which is different from an empty list.
            return null;
        }

        /// <summary>
        /// Return true if we know about the specified machine and component.
        /// </summary>
        /// <param name="machineIp"></param>
        /// <param name="componentType"></param>
        public bool DoWeKnowAboutMachineAndComponent(string machineIp, string componentType)
        {
            var known = false;

            lock (m_machines)
            {
                if (m_machines.TryGetValue(machineIp, out var machine))
                {
                    known = machine.HasComponent(componentType);
                }
            }

            s_trace.TraceEvent(TraceEventType.Verbose, 0, "DoWeKnowAboutMachineAndComponent: Machine:[" + machineIp + "] " +
                                                        $"Component:\"{componentType}\" Returning:{known}");

            return known;
        }

        /// <summary>
        /// Returns true if the machine+component knows about us - or not if the
        /// information is not available.
        /// </summary>
        /// <param name="machineIp"></param>
        /// <param name="componentType"></param>
        public bool? DoTheyKnowAboutUs(string machineIp, string componentType)
        {
            lock (m_machines)
            {
                if (m_machines.TryGetValue(machineIp, out var machine))
                {
                    return machine.DoTheyKnowAboutUs(componentType);
                }
            }

            // An unknown machine gives false rather than null. Null only comes from a known
            // component whose peer could not say.
            return false;
        }

        /// <summary>
        /// Called by an external operative to "inject" an IInformation endpoint we should contact for learning about other stuff.
        /// </summary>
        /// <param name="iinformationUri"></param>
        /// <param name="reason"></param>
        public bool InjectIInformationEndpoint(string iinformationUri, string reason)
        {
            // An unparsable string throws UriFormatException from here. Otherwise the call always
            // returns true.
            AddOrUpdateInjectedUri(new Uri(iinformationUri), reason);
            return true;
        }

        /// <summary>
        /// Mark a component as offline.
        /// </summary>
        /// <param name="machineIp"></param>
        /// <param name="componentType"></param>
        /// <param name="reason"></param>
        private void MarkComponentAsOffline(string machineIp, string componentType, string reason)
        {
            lock (m_machines)
            {
                if (m_machines.TryGetValue(machineIp, out var machine))
                {
                    machine.MarkComponentAsOffline(componentType, reason);
                }
            }
        }

        /// <summary>
        /// Check that something is still online.
        /// </summary>
        /// <returns>Returns true if it is online.</returns>
        private bool CheckOnlineStatus(string machineIp, string componentType)
        {
            var serviceInformation = FindServiceInformationForComponentOnMachine(
                typeof(IInformationService).ToString(),
                componentType, machineIp);

            if (serviceInformation != null)
            {
                if (machineIp != HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress())
                {
                    serviceInformation.RemoveNamedPipeEndpoints();
                }

                // Attempt to get information from it...

                // We would really prefer to be using a Pipe endpoint here since that is already
                // established...
                var uri = serviceInformation.GetUri(Uri.UriSchemeNetPipe);
                // A pipe endpoint is preferred. If it fails, the component is marked offline
                // without trying TCP.
                if (uri != (Uri) null)
                {
                    if (GetInformationFromEndpoint(uri, "Check LOCAL online status", true))
                    {
                        return true;
                    }

                    s_trace.TraceEvent(TraceEventType.Warning, 0, $"CheckOnlineStatus: Marking local component {componentType} on machine {machineIp} as offline.");
                    MarkComponentAsOffline(machineIp, componentType, "Check local online status");
                    return false;
                }
                else
                {
                    // We have to try a TCP endpoint...
                    uri = serviceInformation.GetUri(Uri.UriSchemeNetTcp);
                    if (uri != (Uri) null)
                    {
                        if (GetInformationFromEndpoint(uri, "Check NETWORK online status", false))
                        {
                            return true;
                        }

                        s_trace.TraceEvent(TraceEventType.Warning, 0, $"CheckOnlineStatus: Marking component {componentType} on machine {machineIp} as offline.");
                        MarkComponentAsOffline(machineIp, componentType, "Check online status");
                        return false;
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "CheckOnlineStatus: Found service information but not IInformationService!");
                    }
                }
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, $"CheckOnlineStatus: No information available for component {componentType} on machine {machineIp}");
            return false;
        }

        /// <summary>
        /// Check the online status of an endpoint.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="endpoint"></param>
        public bool EndpointIsOnline(string serviceType, string endpoint)
        {
            var allServicesOfType = GetAllServicesOfType(serviceType);
            
            foreach (var serviceInformation in allServicesOfType)
            {
                foreach (var uri in serviceInformation.GetAllUris())
                {
                    // This only tests whether the URI is currently listed. It does not contact the
                    // endpoint.
                    if (uri.AbsoluteUri == endpoint)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Find an endpoint for the specified criteria.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="scheme"></param>
        /// <param name="componentType"></param>
        /// <param name="machineIp"></param>
        /// <returns></returns>
        public Uri FindEndpoint(string serviceType,
                                string scheme,
                                NetworkComponentType componentType,
                                // If you have an Ip Address print it out as a string.
                                string machineIp)
        {
            // Each lookup first makes a live get-info call. A slow peer can therefore block
            // FindEndpoint for as long as the client timeouts allow.
            CheckOnlineStatus(machineIp, componentType.ToString());

            var serviceInformation = FindServiceInformationForComponentOnMachine(serviceType, componentType.ToString(), machineIp);
            return serviceInformation?.GetUri(scheme);
        }

        /// <summary>
        /// Get all known machines in the same group as us excluding our own machine.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<MachineInformation> GetAllMachinesInOurGroup()
        {
            if (string.IsNullOrWhiteSpace(NetworkGroupManager.Instance.GetNetworkGroup()))
            {
                // Null means we have no group; callers check for it before iterating.
                return null;
            }

            lock (m_machines)
            {
                // The result is a snapshot that excludes this machine and is built under the lock,
                // so callers can iterate it without holding the lock.
                return m_machines.Where(m => ((m.Value.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup()) && (m.Value.IpAddress != HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress()))).Select(m => m.Value).ToList();
            }
        }

        /// <summary>
        /// Find an endpoint for the specified criteria for any machine in our network.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="componentType"></param>
        /// <param name="onlyTheseRanks">Only looks at machines with specified rank.</param>
        /// <param name="onlyThisIndex">Only look at machines with specified index.</param>
        /// <returns></returns>
        public Uri FindGroupedEndpoint(string serviceType, NetworkComponentType componentType, MachineRank[] onlyTheseRanks, int? onlyThisIndex)
        {
            var machinesInGroup = GetAllMachinesInOurGroup();
            if (machinesInGroup != null)
            {
                foreach (var machine in machinesInGroup)
                {
                    // A null rank array or a null index means no filter. The first machine in
                    // dictionary order that has the endpoint wins.
                    if (onlyTheseRanks == null || onlyTheseRanks.Contains(machine.MachineRank))
                    {
                        if (onlyThisIndex == null || onlyThisIndex.Value == machine.NetworkIndex)
                        { 
                            var endpoint = FindEndpoint(serviceType, Uri.UriSchemeNetTcp, componentType, machine.IpAddress);
                            if (endpoint != (Uri) null)
                            {
                                return endpoint;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find all the endpoints in _this_ network grouping for a specified service and component type i.e. TapeShed, Audio.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="componentType"></param>
        /// <returns></returns>
        public IEnumerable<Uri> FindAllGroupedEndpoints(Type serviceType, NetworkComponentType componentType)
        {
            var allEndpoints = new List<Uri>();
            var machinesInGroup = GetAllMachinesInOurGroup();
            if (machinesInGroup != null)
            {
                foreach (var machine in machinesInGroup)
                {
                    var endpoint = FindEndpoint(serviceType.ToString(), Uri.UriSchemeNetTcp, componentType, machine.IpAddress);
                    if (endpoint != (Uri) null)
                    {
                        allEndpoints.Add(endpoint);
                    }
                }
            }

            return allEndpoints;
        }
        
        /// <summary>
        /// Return all the endpoints for a specified type.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="componentType"></param>
        public IEnumerable<Uri> GetAllEndpointsOfTypeForComponent(Type serviceType, NetworkComponentType componentType)
        {
            var servicesOfType = GetAllServicesOfTypeForComponent(serviceType.ToString(), componentType.ToString());
            var endpoints = new List<Uri>();
            foreach (var service in servicesOfType)
            {
                endpoints.AddRange(service.GetAllUris());
            }

            return endpoints;
        }


        /// <summary>
        /// Get a list of endpoints with a specified scheme.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="scheme"></param>
        /// <param name="componentType"></param>
        public List<Uri> GetAllEndpointsOfTypeAndSchemeForComponent(string serviceType, string scheme, NetworkComponentType componentType)
        {
            var servicesOfType = GetAllServicesOfTypeForComponent(serviceType, componentType.ToString());
            var endpoints = new List<Uri>();
            foreach (var service in servicesOfType)
            {
                var endpoint = service.GetUri(scheme);
                if (endpoint != (Uri) null)
                {
                    endpoints.Add(endpoint);
                }
            }

            return endpoints;
        }

        /// <summary>
        /// Find all the machines who have running instances of a particular component in a supplied network group.
        /// </summary>
        /// <param name="componentType">The component to select</param>
        /// <param name="networkGroup">The network group to select</param>
        public IEnumerable<string> FindMachinesProvidingComponentInGivenNetworkGroup(NetworkComponentType componentType, string networkGroup)
        {
            var result = new List<string>();
            lock (m_machines)
            {
                foreach (var machineInformationKeyValuePair in m_machines)
                {
                    if (machineInformationKeyValuePair.Value.NetworkGroup == networkGroup && machineInformationKeyValuePair.Value.HasComponent(componentType.ToString()))
                    {
                        result.Add(machineInformationKeyValuePair.Key);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Add the network database terminal commands/
        /// </summary>
        private void AddTerminalCommands()
        {
            var rootCmdLevel = Interp.Instance.FindOrAddLevel("Network", "Network commands.");

            var dumpDatabaseArgs = new Argument[]
            {
                new SwitchArgument('l', "long", "Show the long service name"),
                new SwitchArgument('j', "just", "Just the basic info - no service info")
            };

            var databaseCmdLevel = new CmdLevel("Database", "Network Database - Find out what's online!");
            databaseCmdLevel.AddCmd(new Cmd("ALl", "Show ALL information on machines and components.", ShowCmd, dumpDatabaseArgs));
            databaseCmdLevel.AddCmd(new Cmd("ONline", "Show just the components which are online.", OnlineCmd, dumpDatabaseArgs));
            databaseCmdLevel.AddCmd(new Cmd("OFFline", "Show just the components which are offline", OfflineCmd, dumpDatabaseArgs));
            databaseCmdLevel.AddCmd(new Cmd("My", "Show just my machine and its components", MyCmd, dumpDatabaseArgs));
            databaseCmdLevel.AddCmd(new Cmd("Group", "Show all machines in my group", GroupCmd, dumpDatabaseArgs));
            databaseCmdLevel.AddCmd(new Cmd("AWaiting", "Show URIs which are awaiting get info", AwaitCmd));
            databaseCmdLevel.AddCmd(new Cmd("Injected", "Show URIs which have been injected", InjectedCmd));
            databaseCmdLevel.AddCmd(new Cmd("Bad", "Show bad machines", BadCmd));
            databaseCmdLevel.AddCmd(new Cmd("Pause", "Pause/restart discovery", PauseCmd));
            databaseCmdLevel.AddCmd(new Cmd("Clients", "List the communication clients we've accumulated here.", ClientsCmd));
            databaseCmdLevel.AddCmd(new Cmd("Reset", "Reset Discovery, purging all info a creating a new Discovery Client.", ResetCmd));

            rootCmdLevel.AddCmd(databaseCmdLevel);
        }

        /// <summary>
        /// Do a complete reset of the discovery state.
        /// </summary>
        private void ResetCmd()
        {
            ResetDiscovery();
        }

        /// <summary>
        /// Get a copy of all the machine database.
        /// </summary>
        private Dictionary<string, MachineInformation> GetCopyOfMachines()
        {
            lock (m_machines)
            {
                // This is a shallow copy. The MachineInformation objects are still shared with the
                // live database.
                return new Dictionary<string, MachineInformation>(m_machines);
            }
        }

        /// <summary>
        /// Command to group by group name.
        /// </summary>
        /// <param name="args"></param>
        private void GroupCmd(UserArgumentValues args)
        {
            if (!NetworkGroupManager.Instance.NetworkGroupValid())
            {
                Console.WriteLine("Not in a Network Group!");
                return;
            }

            Console.WriteLine($"Machines in my Network Group \"{NetworkGroupManager.Instance.GetNetworkGroup()}\"");
            foreach (var kvp in GetCopyOfMachines())
            {
                if (kvp.Value.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup())
                {
                    kvp.Value.Show("  ", true, true,
                        args.ArgumentIsPresent("long"),
                        args.ArgumentIsPresent("just"));
                }
            }
        }

        /// <summary>
        /// Command to show all machines.
        /// </summary>
        /// <param name="args"></param>
        private void ShowCmd(UserArgumentValues args)
        {
            Console.WriteLine("Machines Database:");
            foreach (var kvp in GetCopyOfMachines())
            {
                kvp.Value.Show("  ", true, true,
                    args.ArgumentIsPresent("long"),
                    args.ArgumentIsPresent("just"));
            }
        }

        /// <summary>
        /// Command to show all online machines.
        /// </summary>
        /// <param name="args"></param>
        private void OnlineCmd(UserArgumentValues args)
        {
            Console.WriteLine("Online Machines:");
            foreach (var kvp in GetCopyOfMachines())
            {
                if (kvp.Value.AnyOnlineComponents())
                {
                    kvp.Value.Show("  ", false, true, args.ArgumentIsPresent("long"), args.ArgumentIsPresent("just"));
                }
            }
        }


        /// <summary>
        /// Command to show all offline machines.
        /// </summary>
        /// <param name="args"></param>
        private void OfflineCmd(UserArgumentValues args)
        {
            Console.WriteLine("Offline Machines:");
            foreach (var kvp in GetCopyOfMachines())
            {
                if (kvp.Value.AnyOfflineComponents())
                {
                    kvp.Value.Show("  ", true, false, args.ArgumentIsPresent("long"), args.ArgumentIsPresent("just"));
                }
            }
        }

        /// <summary>
        /// Command to show only this machine.
        /// </summary>
        /// <param name="args"></param>
        private void MyCmd(UserArgumentValues args)
        {
            Console.WriteLine("This Machine:");
            foreach (var kvp in GetCopyOfMachines())
            {
                if (kvp.Value.IpAddress == HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress())
                {
                    kvp.Value.Show("  ", true, true, args.ArgumentIsPresent("long"), args.ArgumentIsPresent("just"));
                }
            }
        }

        /// <summary>
        /// Command to show all URIs which are still awaiting get info.
        /// </summary>
        private void AwaitCmd()
        {
            List<AwaitingGetInfo> agis;

            lock (m_awaitingNetworkGetInfo)
            {
                // Entries are shown oldest first, and WaitingFor is the milliseconds since
                // AddTime.
                agis = m_awaitingNetworkGetInfo.Values.ToList().OrderBy(agi => agi.AddTime).ToList();
            }

            Console.WriteLine("URIs Awaiting Get Info:");
            Console.WriteLine();

            foreach (var agi in agis)
            {
                Console.WriteLine($"    {agi}");
            }
        }

        /// <summary>
        /// Show all the injected uri's..
        /// </summary>
        private void InjectedCmd()
        {
            List<AwaitingGetInfo> agis;

            lock (m_injectedUris)
            {
                agis = m_injectedUris.Values.ToList();
            }

            Console.WriteLine("URIs which have been injected:");
            Console.WriteLine();

            foreach (var agi in agis)
            {
                Console.WriteLine($"    {agi}");
            }
        }

        /// <summary>
        /// Show bad machines.
        /// </summary>
        private void BadCmd()
        {
            lock (m_badNetworkMachines)
            {
                if (m_badNetworkMachines.Count == 0)
                {
                    Console.WriteLine("No machines have failed to respond to get info.");
                    return;
                }

                Console.WriteLine("Bad machines which have failed to respond to get info:");
                foreach (var bm in m_badNetworkMachines)
                {
                    Console.WriteLine($"    Machine \"{bm.Key}\" failed {bm.Value} time{((bm.Value == 1) ? "" : "s")}.");
                }
            }
        }

        /// <summary>
        /// Command to pause or restart discovery.
        /// </summary>
        private void PauseCmd()
        {
            m_pauseDiscovery = !m_pauseDiscovery;
            Console.WriteLine("Discovery is" + (m_pauseDiscovery ? " " : " NOT ") + "paused.");
        }

        /// <summary>
        /// Command to display the client cache.
        /// </summary>
        private void ClientsCmd()
        {
            lock (m_clientCache)
            {
                foreach (var kvp in m_clientCache)
                {
                    Console.WriteLine($"Client {kvp.Value}");
                }
            }
        }

        /// <summary>
        /// Event handler to be called once our host network info object has been initialised...
        /// NOTE: We can't map this for discoverability publications until we've initialised.
        /// </summary>
        private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs e)
        {
            // Register for any IP Address Updates, so we can tell people we are who we are.
            string currentIpAddress;
            if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChange, out currentIpAddress))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "HostProviderHasBeenInitialised: registration failed.");
                return;
            }

            HostNetworkInfo.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;

            StartServicesAndDiscoverThread();

            // Once initialisation completes, the IP-change path runs so that discovery is reset
            // and we announce ourselves on the address now known.
            OnIpAddressChange(sender, e);
        }

        private class AwaitingGetInfo
        {
            public AwaitingGetInfo(Uri uri, string reason)
            {
                InfoUri = uri;
                AddTime = Environment.TickCount;
                Reason = reason;
                // A new entry starts at a count of 1, and each duplicate sighting adds one.
                GotCount = 1;
            }

            public Uri InfoUri { get; }
            public int AddTime { get; set; }
            public string Reason { get; }
            private int GotCount { get; set; }

            public void BumpGotCount()
            {
                ++GotCount;

            }

            public override string ToString()
            {
                // WaitingFor is the milliseconds since the entry was added, or since it was last
                // refreshed for injected URIs.
                return $"Uri:\"{InfoUri}\" WaitingFor:{Environment.TickCount - AddTime} Reason:\"{Reason}\" Count:{GotCount}";
            }
        }

        /// <summary>
        /// This is the component in the custom binding which hacks in the fix to stop the binding from attempting to use ReceiveContext.
        /// </summary>
        private class DisableIReplyChannelShapeBindingElement : BindingElement
        {
            public DisableIReplyChannelShapeBindingElement()
            {
            }

            public override BindingElement Clone()
            {
                // The element holds no state, so the same instance can serve as its own copy.
                return this;
            }

            public override T GetProperty<T>(BindingContext context)
            {
                // The element exposes no properties of its own. Queries are forwarded down the
                // stack to the inner elements.
                return context.GetInnerProperty<T>();
            }

            public override bool CanBuildChannelListener<TChannel>(BindingContext context)
            {
                // Refusing to build a listener for IReplyChannel means the runtime cannot pick the
                // reply shape for this stack and has to use one of the other channel shapes. Every
                // other shape is passed straight through to the inner elements.
                if (typeof(TChannel) == typeof(IReplyChannel))
                {
                    return false;
                }

                return context.CanBuildInnerChannelListener<TChannel>();
            }
        }
    }
}
