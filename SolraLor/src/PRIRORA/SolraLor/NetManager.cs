using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.AllowedDevices;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// This node's view of the network: its domains, hosts, connections, permissions, global tags,
    /// logical devices and snapshots, and the local host, which it registers under the first host
    /// id and the machine's name.
    /// </summary>
    public sealed class NetManager : IManagesNetwork
    {
        private static readonly Lazy<NetManager> s_instance = new Lazy<NetManager>(() => new NetManager(Environment.MachineName));

        private readonly DomainsManager m_domains;

        private readonly HostsManager m_hosts;

        private readonly ConnectionsManager m_connections;

        private readonly PermissionsManager m_permissions;

        private readonly NetSnapshotter m_snapshotter;

        private readonly GlobalTagsRegistry m_globalTagsRegistry;

        private readonly LogicalDevicesRegistry m_logicalDevicesRegistry;

        private readonly AllowedDevicesDatabase m_allowedDevicesDatabase;

        private readonly HostID m_localId;

        private readonly string m_localName;

        private int m_initialSnapshotLoaded;

        internal NetManager(string localName)
        {
            m_domains = new DomainsManager();
            m_hosts = new HostsManager(m_domains);
            m_connections = new ConnectionsManager();
            m_permissions = new PermissionsManager(m_domains);
            m_snapshotter = new NetSnapshotter(m_domains);
            m_globalTagsRegistry = new GlobalTagsRegistry();
            m_logicalDevicesRegistry = new LogicalDevicesRegistry(m_domains, () => m_localId);
            m_allowedDevicesDatabase = new AllowedDevicesDatabase(m_domains);
            m_localName = localName;
            m_localId = m_hosts.AllocateHostId();
            m_domains.LocalHostId = m_localId;
            m_domains.Register(new Host(m_localId, localName));
            m_globalTagsRegistry.TagDeregistered += HandleTagDeregistered;
            m_hosts.HostIDDeallocated += HandleHostIdDeallocated;
        }

        /// <summary>
        /// The node's network manager.
        /// </summary>
        public static NetManager Instance
        {
            get { return s_instance.Value; }
        }

        public HostID LocalId
        {
            get { return m_localId; }
        }

        /// <summary>
        /// The same as <see cref="LocalId"/>; callers name it both ways.
        /// </summary>
        public HostID LocalID
        {
            get { return m_localId; }
        }

        /// <summary>
        /// The local host's name as it was registered.
        /// </summary>
        public string LocalName
        {
            get { return m_localName; }
        }

        public DomainsManager Domains
        {
            get { return m_domains; }
        }

        public HostsManager Hosts
        {
            get { return m_hosts; }
        }

        public ConnectionsManager Connections
        {
            get { return m_connections; }
        }

        public PermissionsManager Permissions
        {
            get { return m_permissions; }
        }

        public NetSnapshotter Snapshotter
        {
            get { return m_snapshotter; }
        }

        public GlobalTagsRegistry GlobalTagsRegistry
        {
            get { return m_globalTagsRegistry; }
        }

        public LogicalDevicesRegistry LogicalDevicesRegistry
        {
            get { return m_logicalDevicesRegistry; }
        }

        /// <summary>
        /// The allowed devices list, which restricts routing while its licensed feature is valid.
        /// </summary>
        public AllowedDevicesDatabase AllowedDevicesDatabase
        {
            get { return m_allowedDevicesDatabase; }
        }

        /// <summary>
        /// The audio sample rate the hosts of the domains share, or
        /// <see cref="SampleRate.NoSampleRate"/> when their rates differ (or a host is not known).
        /// </summary>
        public SampleRate GetCommonAudioSampleRate(Domain[] domains)
        {
            SampleRate[] sampleRates;
            return GetCommonAudioSampleRate(domains, out sampleRates);
        }

        /// <summary>
        /// As <see cref="GetCommonAudioSampleRate(Domain[])"/>; <paramref name="sampleRates"/>
        /// gives the rate of each domain's host, in the order of the domains.
        /// </summary>
        public SampleRate GetCommonAudioSampleRate(Domain[] domains, out SampleRate[] sampleRates)
        {
            SampleRate[] rates = domains.Select(domain =>
            {
                var host = m_domains.GetDomain(new Address(domain.Address.HostID)) as Host;
                return host == null ? SampleRate.NoSampleRate : host.AudioSampleRate;
            }).ToArray();
            sampleRates = rates;
            return rates.Length > 0 && rates.All(rate => rate == rates[0]) ? rates[0] : SampleRate.NoSampleRate;
        }

        /// <summary>
        /// The program's start tells that its components are composed: the initial snapshot (the
        /// hosts registered now) is loaded, once, so that those who follow snapshot loads start
        /// from it. A later signal loads nothing.
        /// </summary>
        public void SignalReadyToLoadInitialSolraLorSnapshot(object app)
        {
            if (System.Threading.Interlocked.Exchange(ref m_initialSnapshotLoaded, 1) != 0)
            {
                return;
            }
            ulong time;
            m_snapshotter.LoadSnapshot(m_snapshotter.GetCurrentSnapshot(out time));
        }

        /// <summary>
        /// A tag that is gone is taken off every domain that carries it.
        /// </summary>
        /// <summary>
        /// The connections to and from a host go with it: its id may be given to the next host (a
        /// device that comes back), which makes its own.
        /// </summary>
        private void HandleHostIdDeallocated(object sender, HostIdAllocationEventArgs e)
        {
            m_connections.Deregister(m_connections.AllConnections
                .Where(connection => connection.TerminalA.HostID == e.HostId || connection.TerminalB.HostID == e.HostId)
                .Select(connection => connection.Id).ToArray());
        }

        private void HandleTagDeregistered(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            foreach (Domain domain in m_domains.GetNestedDomains(Address.FullyMasked)
                .Where(domain => domain.Tags.OfType<GlobalTagReference>().Any(reference => reference.Uid == e.Item.Uid)))
            {
                domain.ReplaceTags(domain.Tags.Where(tag => !(tag is GlobalTagReference && ((GlobalTagReference)tag).Uid == e.Item.Uid)).ToArray());
            }
        }
    }
}
