using System;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Snapshotting
{
    /// <summary>
    /// Maps the hosts of a snapshot onto the hosts registered now: a host is found by its name
    /// (without regard to case), so it is found again when it comes back under another id. Used
    /// as <c>Singleton&lt;HostsResolver&gt;.Instance</c>.
    /// </summary>
    public sealed class HostsResolver
    {
        private HostsResolver()
        {
        }

        public SnapshottedHost[] ResolveHostsInSnapshot(Snapshot snapshot)
        {
            Host[] registered = NetManager.Instance.Hosts.AllHosts;
            HostID[] hostIds = snapshot.HostIds;
            string[] names = snapshot.HostNames;
            return hostIds.Select((hostId, i) =>
            {
                Host host = registered.FirstOrDefault(candidate => string.Equals(candidate.Name, names[i], StringComparison.OrdinalIgnoreCase));
                return new SnapshottedHost(hostId, names[i], host == null ? HostID.Default : host.Address.HostID);
            }).ToArray();
        }

        /// <summary>
        /// The address with its host's snapshot id replaced by the id the host is registered
        /// under now; fully masked when the host is not registered, unchanged when it is not in
        /// the snapshot.
        /// </summary>
        public Address GetRegisteredAddress(SnapshottedHost[] hosts, Address address)
        {
            if (address.IsFullyMasked)
            {
                return address;
            }

            SnapshottedHost host = hosts.FirstOrDefault(candidate => candidate.SnapshotHostId == address.HostID);
            if (host == null)
            {
                return address;
            }

            return host.IsRegistered ? new Address(host.RegisteredHostId).SuperimposeOn(address) : Address.FullyMasked;
        }

        /// <summary>
        /// The id the snapshot's host is registered under now; unset when it is not registered,
        /// unchanged when it is not in the snapshot.
        /// </summary>
        public HostID GetRegisteredHostId(SnapshottedHost[] hosts, HostID hostId)
        {
            SnapshottedHost host = hosts.FirstOrDefault(candidate => candidate.SnapshotHostId == hostId);
            return host == null ? hostId : host.RegisteredHostId;
        }
    }
}
