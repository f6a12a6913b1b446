using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.UtilsLib;

namespace PRIRORA.Tests.SolraLorRemote
{
    /// <summary>
    /// A net query service as the server side offers it: a service with callbacks that keeps its
    /// subscribers. (Mono's WCF cannot deliver a request-reply call back to a duplex client, so
    /// the tests make the calls back on the callback contract as the client's dispatcher would.)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class QueryService : ServiceWithCallback<INetQueryServiceCallback>, INetQueryService
    {
        private readonly object m_lock = new object();
        private readonly List<Host> m_hosts = new List<Host>();
        private readonly List<GlobalTag> m_tags = new List<GlobalTag>();
        private readonly List<LabelAssociation> m_labels = new List<LabelAssociation>();
        private readonly List<Address> m_fetched = new List<Address>();

        public QueryService()
            : base("QueryService", new TraceSource("QueryService"))
        {
        }

        /// <summary>
        /// The addresses asked for with GetDomainByAddress, in order.
        /// </summary>
        public Address[] Fetched
        {
            get { lock (m_lock) { return m_fetched.ToArray(); } }
        }

        public void Add(Host host)
        {
            lock (m_lock) { m_hosts.Add(host); }
        }

        public void Add(GlobalTag tag)
        {
            lock (m_lock) { m_tags.Add(tag); }
        }

        public void Add(LabelAssociation label)
        {
            lock (m_lock) { m_labels.Add(label); }
        }

        public int NetQueryServiceVersion() => 1;

        public int QueriesDomainsVersion() => 1;

        public DomainSerializationContainer GetDomainByAddress(Address address)
        {
            lock (m_lock)
            {
                m_fetched.Add(address);
                Domain domain = m_hosts.Select(host => host.Get(address)).FirstOrDefault(found => found != null);
                return domain == null ? null : new DomainSerializationContainer(domain);
            }
        }

        public HostID[] GetHostIdsInGroup(string groupName) => new HostID[0];

        public GroupingID GetHostGroupingId(HostID hostId) => default(GroupingID);

        public HostID GetLocalHostId() => HostID.Default;

        public SubHostIdProvider GetSubHostIdProvider(string name) => null;

        public int QueriesTagsVersion() => 1;

        public GlobalTag[] GetGlobalTags()
        {
            lock (m_lock) { return m_tags.ToArray(); }
        }

        public int QueriesLabelAssociationsVersion() => 1;

        public LabelAssociation[] GetLabelAssociations()
        {
            lock (m_lock) { return m_labels.ToArray(); }
        }

        public int QueriesLogicalsVersion() => 1;

        public Address[] GetLogicals(string[] filterTagNames, bool invertFilter, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle) => new Address[0];
    }

    /// <summary>
    /// The query service hosted on the loopback address, and a client of it whose calls back reach
    /// a <see cref="NetQueryServiceCallback"/>.
    /// </summary>
    internal sealed class QueryServiceConnection : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        private readonly ServiceHost m_host;
        private readonly DuplexManagedClient<INetQueryService, INetQueryServiceCallback> m_client;

        public QueryServiceConnection(Action<QueryService> fill = null)
        {
            fill?.Invoke(Service);
            var address = new Uri($"net.tcp://127.0.0.1:{FreePort()}/{typeof(INetQueryService)}");
            m_host = new ServiceHost(Service);
            m_host.AddServiceEndpoint(typeof(INetQueryService), ServiceBindingsBuilder.BuildClientTcpBinding(), address);
            m_host.Open();

            // Calls back are served on the channel's own threads, not posted to the test's context.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                m_client = new DuplexManagedClient<INetQueryService, INetQueryServiceCallback>(Callback, address, null, ServiceBindingsBuilder.BuildClientTcpBinding());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }

            Accessor = new ClientAccessor(m_client);
        }

        public QueryService Service { get; } = new QueryService();

        public NetQueryServiceCallback Callback { get; } = new NetQueryServiceCallback();

        /// <summary>
        /// The callback contract, as the client's dispatcher calls it.
        /// </summary>
        public INetQueryServiceCallback Calls => Callback;

        public IAccessesService<INetQueryService> Accessor { get; }

        /// <summary>
        /// Subscribes for calls back and returns once every handler of the subscription (the
        /// caches' resynchronisation) has run: a handler added last runs last.
        /// </summary>
        public bool Subscribe()
        {
            using (var handled = new ManualResetEventSlim())
            {
                EventHandler onChanged = (sender, e) => handled.Set();
                Callback.SubscriptionStateChanged += onChanged;
                try
                {
                    Accessor.AccessService(service => Callback.SubscribeToService(service));
                    return handled.Wait(Timeout);
                }
                finally
                {
                    Callback.SubscriptionStateChanged -= onChanged;
                }
            }
        }

        public void Unsubscribe() => Accessor.AccessService(service => Callback.UnsubscribeFromService(service));

        public void Dispose()
        {
            // Under Mono a duplex client cannot close cleanly.
            m_client.Abort();
            m_host.Abort();
            Service.Dispose();
            Callback.Dispose();
        }

        public static bool WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > Timeout)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            return true;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private sealed class ClientAccessor : IAccessesService<INetQueryService>
        {
            private readonly DuplexManagedClient<INetQueryService, INetQueryServiceCallback> m_client;

            public ClientAccessor(DuplexManagedClient<INetQueryService, INetQueryServiceCallback> client)
            {
                m_client = client;
            }

            public bool AccessService(Action<INetQueryService> action)
            {
                lock (m_client.ClientLock)
                {
                    if (!m_client.ConnectedOk)
                    {
                        return false;
                    }

                    action(m_client.Client);
                    return true;
                }
            }

            public TResult AccessService<TResult>(Func<INetQueryService, TResult> func)
            {
                lock (m_client.ClientLock)
                {
                    return m_client.ConnectedOk ? func(m_client.Client) : default(TResult);
                }
            }
        }
    }
}
