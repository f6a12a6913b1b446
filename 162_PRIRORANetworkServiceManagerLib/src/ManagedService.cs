using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Threading;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkServiceManagerLib
{
    /// <summary>
    /// A WCF service that this process offers, listed with the NetworkServiceManager. A subclass
    /// builds the service host in InitService; this base gives it its addresses, opens, closes and
    /// restarts it, and can make it discoverable.
    ///
    /// Addresses: a net.tcp endpoint listens at net.tcp://[main IP address]:[port]/ (the port fixed
    /// for the service in the FixedServicesManager, or a free port chosen once), a net.pipe endpoint
    /// at net.pipe://localhost/[process id]/[service type name].
    /// </summary>
    public abstract class ManagedService
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ManagedService", SourceLevels.Warning);

        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(5);

        private readonly object m_lock = new object();
        private List<Binding> m_bindings;
        private SynchronizationContext m_synchronizationContext;
        private bool m_includeExceptionDetailsInFaults;
        private bool m_discoverable;
        private bool m_announce;
        private int m_automaticPort;

        protected List<AddressAndBinding> m_addressesAndBindings = new List<AddressAndBinding>();
        protected ServiceHost m_serviceHost;
        protected IEndpointBehavior m_optionalEndpointBehavior;

        /// <summary>
        /// Raised when the service host opens, closes or faults.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// The name that identifies the service (console commands, fixed ports).
        /// </summary>
        public abstract string ServiceTypeName { get; }

        /// <summary>
        /// Builds m_serviceHost with its endpoints: CommonPreServiceHostInit first, then the host,
        /// then CommonPostServiceHostInit.
        /// </summary>
        protected abstract void InitService();

        /// <summary>
        /// True from OpenService until CloseService: the service is meant to be open.
        /// </summary>
        public bool ServiceOpen { get; private set; }

        /// <summary>
        /// True while the service host is open, so clients can reach it.
        /// </summary>
        public bool ServiceAvailable
        {
            get
            {
                lock (m_lock)
                {
                    return m_serviceHost != null && m_serviceHost.State == CommunicationState.Opened;
                }
            }
        }

        /// <summary>
        /// The addresses of the endpoints, as last given to the host.
        /// </summary>
        public List<string> BaseAddresses
        {
            get
            {
                lock (m_lock)
                {
                    return m_addressesAndBindings.Select(addressAndBinding => addressAndBinding.Address.ToString()).ToList();
                }
            }
        }

        /// <summary>
        /// Takes the bindings (or, without them, the default binding of each scheme) and lists the
        /// service with the NetworkServiceManager.
        /// </summary>
        protected void CommonConstruct(IEnumerable<string> schemes, IEnumerable<Binding> bindings, SynchronizationContext synchronizationContext)
        {
            m_bindings = bindings != null ? bindings.ToList() : schemes.Select(DefaultBindingForScheme).ToList();
            m_synchronizationContext = synchronizationContext;

            NetworkServiceManager.Instance.AddService(this);
        }

        /// <summary>
        /// Gives every binding its address for this start.
        /// </summary>
        protected void CommonPreServiceHostInit()
        {
            m_addressesAndBindings = m_bindings.Select(binding => new AddressAndBinding(MakeAddress(binding.Scheme), binding)).ToList();
        }

        /// <summary>
        /// Adds the behaviours asked for and follows the host's state.
        /// </summary>
        protected void CommonPostServiceHostInit()
        {
            if (m_includeExceptionDetailsInFaults)
            {
                var debugBehavior = m_serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (debugBehavior == null)
                {
                    debugBehavior = new ServiceDebugBehavior();
                    m_serviceHost.Description.Behaviors.Add(debugBehavior);
                }

                debugBehavior.IncludeExceptionDetailInFaults = true;
            }

            if (m_discoverable)
            {
                var discoveryBehavior = new ServiceDiscoveryBehavior();
                if (m_announce)
                {
                    discoveryBehavior.AnnouncementEndpoints.Add(new UdpAnnouncementEndpoint());
                }

                m_serviceHost.Description.Behaviors.Add(discoveryBehavior);
                try
                {
                    m_serviceHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());
                }
                catch (Exception e)
                {
                    // The service is still offered, only not found by probes (Mono's WCF cannot
                    // add the discovery endpoint).
                    s_trace.TraceEvent(TraceEventType.Error, 0, "{0} cannot be made discoverable: {1}", ServiceTypeName, e.Message);
                    m_serviceHost.Description.Behaviors.Remove(discoveryBehavior);
                }
            }

            m_serviceHost.Opened += OnHostStateChanged;
            m_serviceHost.Closed += OnHostStateChanged;
            m_serviceHost.Faulted += OnHostFaulted;
        }

        /// <summary>
        /// Opens the service. A service that fails to open is logged and stays unavailable until it
        /// is restarted.
        /// </summary>
        public void OpenService()
        {
            lock (m_lock)
            {
                ServiceOpen = true;
                if (m_serviceHost == null)
                {
                    StartHost();
                }
            }
        }

        public void CloseService()
        {
            lock (m_lock)
            {
                ServiceOpen = false;
                StopHost();
            }
        }

        /// <summary>
        /// Closes and reopens an open service, on the addresses of now; a closed service stays closed.
        /// </summary>
        public void RestartService()
        {
            lock (m_lock)
            {
                if (!ServiceOpen)
                {
                    return;
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "RestartService: restarting {0}", ServiceTypeName);
                StopHost();
                StartHost();
            }
        }

        /// <summary>
        /// Faults sent to clients carry the exception details, from the next start on.
        /// </summary>
        public void IncludeExceptionDetailsInFaults()
        {
            lock (m_lock)
            {
                m_includeExceptionDetailsInFaults = true;
            }
        }

        /// <summary>
        /// Adds the behaviour to every endpoint of the service, from the next start on.
        /// </summary>
        public void AddOptionalEndpointBehaviour(IEndpointBehavior optionalEndpointBehavior)
        {
            lock (m_lock)
            {
                m_optionalEndpointBehavior = optionalEndpointBehavior;
            }
        }

        /// <summary>
        /// From the next start on, the service answers discovery probes (UDP); with announce, its
        /// host also announces it when it opens and closes.
        /// </summary>
        public void MakeDiscoverable(bool announce)
        {
            lock (m_lock)
            {
                m_discoverable = true;
                m_announce = announce;
            }
        }

        /// <summary>
        /// Announces the service's endpoints as online (UDP); failures are logged.
        /// </summary>
        public void AnnounceOnline()
        {
            List<ServiceEndpoint> endpoints;
            lock (m_lock)
            {
                if (m_serviceHost == null || m_serviceHost.State != CommunicationState.Opened)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "AnnounceOnline: {0} is not open", ServiceTypeName);
                    return;
                }

                endpoints = m_serviceHost.Description.Endpoints.Where(endpoint => !endpoint.IsSystemEndpoint).ToList();
            }

            try
            {
                using (var announcementClient = new AnnouncementClient(new UdpAnnouncementEndpoint()))
                {
                    foreach (var endpoint in endpoints)
                    {
                        announcementClient.AnnounceOnline(EndpointDiscoveryMetadata.FromServiceEndpoint(endpoint));
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "AnnounceOnline: announcing {0} failed with {1}", ServiceTypeName, e);
            }
        }

        public bool ProvidesTcpIpEndpoint()
        {
            return m_bindings.Any(binding => binding.Scheme == Uri.UriSchemeNetTcp);
        }

        public void Show(string preamble)
        {
            lock (m_lock)
            {
                Console.WriteLine("{0}{1}: {2}", preamble, ServiceTypeName,
                                  ServiceAvailable ? "available" : (ServiceOpen ? "open, not available" : "closed"));

                if (m_serviceHost != null)
                {
                    foreach (var endpoint in m_serviceHost.Description.Endpoints)
                    {
                        endpoint.Show(preamble + "    ");
                    }
                }
            }
        }

        private void StartHost()
        {
            try
            {
                InitService();

                // The host takes the current synchronization context when it opens and calls the
                // service on it: the one given, or none (the calls then run on pool threads).
                var previousContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(m_synchronizationContext);

                try
                {
                    m_serviceHost.Open();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previousContext);
                }

                s_trace.TraceEvent(TraceEventType.Information, 0, "{0} opened at {1}", ServiceTypeName,
                                   string.Join(" ", m_addressesAndBindings.Select(addressAndBinding => addressAndBinding.Address)));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Opening {0} failed with {1}", ServiceTypeName, e);
                // A fixed port stays; a chosen one is chosen afresh at the next start.
                m_automaticPort = 0;
                StopHost();
            }
        }

        private void StopHost()
        {
            var host = m_serviceHost;
            m_serviceHost = null;
            if (host == null)
            {
                return;
            }

            try
            {
                if (host.State == CommunicationState.Opened)
                {
                    host.Close(CloseTimeout);
                }
                else
                {
                    host.Abort();
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Closing {0} failed with {1}", ServiceTypeName, e);
                host.Abort();
            }
        }

        private Uri MakeAddress(string scheme)
        {
            if (scheme == Uri.UriSchemeNetPipe)
            {
                return new Uri($"{Uri.UriSchemeNetPipe}://localhost/{Process.GetCurrentProcess().Id}/{ServiceTypeName}");
            }

            string host = Singleton<NetworkUtils.HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress();
            return new Uri($"{scheme}://{host}:{GetPort()}/");
        }

        private int GetPort()
        {
            int port = Singleton<FixedServicesManager>.Instance.GetFixedPort(NetworkServiceManager.Instance.NetworkComponentName, ServiceTypeName);
            if (port != NetworkServiceManager.AutomaticPort)
            {
                return port;
            }

            if (m_automaticPort == NetworkServiceManager.AutomaticPort)
            {
                var listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();
                m_automaticPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }

            return m_automaticPort;
        }

        private static Binding DefaultBindingForScheme(string scheme)
        {
            if (scheme == Uri.UriSchemeNetTcp)
            {
                return DefaultBindings.MakeDefaultTcpBinding();
            }

            if (scheme == Uri.UriSchemeNetPipe)
            {
                return DefaultBindings.MakeDefaultNetPipeBinding();
            }

            throw new ArgumentException($"No default binding for scheme \"{scheme}\"", nameof(scheme));
        }

        private void OnHostStateChanged(object sender, EventArgs e)
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnHostFaulted(object sender, EventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Error, 0, "{0} faulted", ServiceTypeName);
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
