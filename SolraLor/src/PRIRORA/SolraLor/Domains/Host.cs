using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Groups;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A node of the network: the top of a tree of domains, addressed by its <see cref="HostID"/>.
    /// </summary>
    [DataContract(Name = "Host")]
    public sealed class Host : Domain, Groups.IGroupable, IHasSubDomains
    {
        [DataMember(Name = "GroupingID")]
        private GroupingID m_groupingId = GroupingID.None;

        [DataMember(Name = "AudioSampleRate")]
        private SampleRate m_audioSampleRate;

        public Host(HostID hostId, string name)
            : base(null, new Address(hostId), name)
        {
            Classification = PRIRORA.NetworkTypes.IODevice.Classification.None;
        }

        /// <summary>
        /// The group the host is listed in, and its place there; set through
        /// <see cref="DomainsManager.AssignToGroup"/>.
        /// </summary>
        /// <summary>
        /// A host for a device, not yet given a host id: the network's hosts manager gives it the
        /// next free one.
        /// </summary>
        public Host(string name, DeviceID deviceId, PRIRORA.NetworkTypes.IODevice.Classification classification)
            : base(null, new Address(NetManager.Instance.Hosts.AllocateHostId()), name)
        {
            DeviceId = deviceId;
            Classification = classification;
        }

        /// <summary>
        /// The identity of the device this host stands for, or null.
        /// </summary>
        public DeviceID DeviceId { get; internal set; }

        public PRIRORA.NetworkTypes.IODevice.Classification Classification { get; private set; }

        /// <summary>
        /// Releases the host: its parameters are no longer associated with it and it goes offline.
        /// </summary>
        public void Dispose()
        {
            ClearParameters();
            NetStatus = NetworkStatus.Offline;
        }

        public GroupingID GroupingID
        {
            get { return m_groupingId; }
            internal set { m_groupingId = value; }
        }

        /// <summary>
        /// The rate the host's audio runs at.
        /// </summary>
        public SampleRate AudioSampleRate
        {
            get { return m_audioSampleRate; }
            set { m_audioSampleRate = value; }
        }

        /// <summary>
        /// Puts the host's sub hosts in the order the reordering gives (they are handed to it keyed by
        /// their index, and taken back in the returned dictionary's order).
        /// </summary>
        public void ReOrderSubHosts(Func<Dictionary<int, SubHost>, Dictionary<int, SubHost>> reorder)
        {
            Dictionary<int, SubHost> subHosts = SubDomains.OfType<SubHost>().ToDictionary(subHost => (int)subHost.Index, subHost => subHost);
            foreach (SubHost subHost in reorder(subHosts).Values)
            {
                AddSubDomain(subHost);
            }
        }

        /// <summary>
        /// The domain of this host at the address, or null.
        /// </summary>
        public Domain Get(Address address)
        {
            return address.HostID != Address.HostID
                ? null
                : SelfAndDescendants().FirstOrDefault(domain => domain.Address == address);
        }

        /// <summary>
        /// How the domains under this one are arranged.
        /// </summary>
        public PRIRORA.NetworkTypes.IODevice.Arrangement ArrangementOfSubDomains
        {
            get { return Arrangement; }
        }
    }
}
