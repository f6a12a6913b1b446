using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Hosts
{
    /// <summary>
    /// The hosts of the network and their ids. An id is given to one host at a time; when a host
    /// is deregistered its id is given up.
    /// </summary>
    public sealed class HostsManager
    {
        private readonly DomainsManager m_domains;

        private readonly HashSet<HostID> m_allocated = new HashSet<HostID>();

        public HostsManager(DomainsManager domains)
        {
            m_domains = domains;
            m_domains.DomainToBeDeregistered += HandleDomainToBeDeregistered;
        }

        public event EventHandler<HostIdAllocationEventArgs> HostIDDeallocated;

        public Host[] AllHosts
        {
            get { return m_domains.AllHosts; }
        }

        /// <summary>
        /// The registered host of the id, or null.
        /// </summary>
        public Host GetHostById(HostID hostId)
        {
            return m_domains.GetDomain(new Address(hostId)) as Host;
        }

        /// <summary>
        /// The lowest id neither given out nor held by a registered host.
        /// </summary>
        /// <summary>
        /// The id of the registered host that stands for the device, or HostID.Default.
        /// </summary>
        public HostID GetHostId(DeviceID deviceId)
        {
            Host host = AllHosts.FirstOrDefault(candidate => deviceId != null && deviceId.Equals(candidate.DeviceId));
            return host == null ? HostID.Default : host.Address.HostID;
        }

        /// <summary>
        /// Gives the host the device id; false when there is no host.
        /// </summary>
        public bool UpdateDeviceId(Host host, DeviceID deviceId)
        {
            if (host == null)
            {
                return false;
            }

            host.DeviceId = deviceId;
            return true;
        }

        internal HostID AllocateHostId()
        {
            lock (m_allocated)
            {
                uint value = 1;
                while (m_allocated.Contains(new HostID(value)) || GetHostById(new HostID(value)) != null)
                {
                    value++;
                }

                var hostId = new HostID(value);
                m_allocated.Add(hostId);
                return hostId;
            }
        }

        private void HandleDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
        {
            if (!e.Item.IsHostID)
            {
                return;
            }

            lock (m_allocated)
            {
                m_allocated.Remove(e.Item.HostID);
            }

            HostIDDeallocated?.Invoke(this, new HostIdAllocationEventArgs(e.Item.HostID));
        }
    }
}
