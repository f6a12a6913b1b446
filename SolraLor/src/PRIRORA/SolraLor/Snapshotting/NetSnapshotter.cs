using System;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Snapshotting
{
    /// <summary>
    /// Takes snapshots of the network's hosts, and tells when a snapshot has been loaded.
    /// </summary>
    public sealed class NetSnapshotter
    {
        private readonly DomainsManager m_domains;

        internal NetSnapshotter(DomainsManager domains)
        {
            m_domains = domains;
        }

        /// <summary>
        /// Raised once a snapshot has been loaded.
        /// </summary>
        public event EventHandler<EventArgs> LoadedSnapshot;

        /// <summary>
        /// The registered hosts now; <paramref name="time"/> is when (UTC ticks).
        /// </summary>
        public Snapshot GetCurrentSnapshot(out ulong time)
        {
            time = (ulong)DateTime.UtcNow.Ticks;
            Host[] hosts = m_domains.AllHosts;
            return new Snapshot(hosts.Select(host => host.Address.HostID).ToArray(), hosts.Select(host => host.Name).ToArray());
        }

        /// <summary>
        /// Tells that the snapshot has been loaded; what it holds is mapped onto the hosts by the
        /// <see cref="HostsResolver"/>.
        /// </summary>
        public void LoadSnapshot(Snapshot snapshot)
        {
            LoadedSnapshot?.Invoke(this, EventArgs.Empty);
        }
    }
}
