using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Logicals
{
    /// <summary>
    /// Makes and removes logical devices: slots under a "Logicals" sub-host of their owner host,
    /// with one I/O per address set and one component per address, each component standing for
    /// (aliasing) the domain at its address.
    /// </summary>
    public sealed class LogicalDevicesRegistry
    {
        /// <summary>
        /// The sub-host of a host that holds its logical devices; outside the range hosts number
        /// their own sub-hosts in.
        /// </summary>
        public const ushort LogicalsSubHostIndex = 0xFFFE;

        private const string LogicalsSubHostName = "Logicals";

        private readonly object m_lock = new object();

        private readonly DomainsManager m_domains;

        private readonly Func<HostID> m_localHostId;

        private readonly List<Slot> m_logicals = new List<Slot>();

        public LogicalDevicesRegistry(DomainsManager domains, Func<HostID> localHostId)
        {
            m_domains = domains;
            m_localHostId = localHostId;
        }

        /// <summary>
        /// The registry of the node's network manager.
        /// </summary>
        public static LogicalDevicesRegistry Instance
        {
            get { return NetManager.Instance.LogicalDevicesRegistry; }
        }

        public event EventHandler<RegistrationEventArgs<Address>> LogicalDeviceRegistered;

        public event EventHandler<RegistrationEventArgs<Address>> LogicalDeviceDeregistered;

        public Slot[] AllLogicalDeviceDomains
        {
            get
            {
                lock (m_lock)
                {
                    return m_logicals.ToArray();
                }
            }
        }

        /// <summary>
        /// Makes and registers the device's slot; null when the device has no I/O, an address set
        /// is empty, names a domain that is not registered or mixes sources and destinations, or
        /// the owner host is not registered.
        /// </summary>
        public Slot RegisterLogicalDevice(LogicalDevice device)
        {
            OrderedAddressSet[] sets = device.AddressSets;
            if (sets.Length == 0)
            {
                return null;
            }

            var ioDomains = new List<Domain[]>();
            foreach (OrderedAddressSet set in sets)
            {
                Domain[] domains = set.Addresses.Select(m_domains.GetDomain).ToArray();
                if (domains.Length == 0 || domains.Any(domain => domain == null || domain.Address.QualifiedTo < AddressQualification.IO)
                    || domains.Select(domain => domain.Address.IOStyle).Distinct().Count() != 1)
                {
                    return null;
                }

                ioDomains.Add(domains);
            }

            HostID owner = device.Owner.IsSet ? device.Owner : m_localHostId();
            Slot slot;
            lock (m_lock)
            {
                var host = m_domains.GetDomain(new Address(owner)) as Host;
                if (host == null)
                {
                    return null;
                }

                var logicals = m_domains.GetDomain(new Address(owner, LogicalsSubHostIndex)) as SubHost;
                if (logicals == null)
                {
                    logicals = new SubHost(host, LogicalsSubHostIndex, LogicalsSubHostName);
                    if (m_domains.Register(logicals).Count != 0)
                    {
                        return null;
                    }
                }

                ushort slotIndex = 1;
                while (m_domains.GetDomain(new Address(owner, LogicalsSubHostIndex, slotIndex)) != null)
                {
                    slotIndex++;
                }

                slot = new Slot(logicals, slotIndex, device.Name);
                for (int i = 0; i < ioDomains.Count; i++)
                {
                    Domain[] domains = ioDomains[i];
                    IoStyle ioStyle = domains[0].Address.IOStyle;
                    var io = new Io(slot, (ushort)(i + 1), ioStyle, (i + 1).ToString(), domains.Aggregate(Signals.None, (signals, domain) => signals | CarriedSignals(domain)), 1);
                    for (int j = 0; j < domains.Length; j++)
                    {
                        var component = new Component(io, (ushort)(j + 1), (j + 1).ToString(), CarriedSignals(domains[j]), 1);
                        component.UpdateAliasingConfiguration(new AliasingConfiguration(component.Address, domains[j].Address));
                    }
                }

                if (m_domains.Register(slot).Count != 0)
                {
                    logicals.RemoveSubDomain(slot);
                    return null;
                }

                m_logicals.Add(slot);
            }

            LogicalDeviceRegistered?.Invoke(this, new RegistrationEventArgs<Address>(slot.Address));
            return slot;
        }

        /// <summary>
        /// The slot of the registered logical device that holds the address, or null.
        /// </summary>
        public Slot GetLogicalDeviceContainingAddress(Address address)
        {
            lock (m_lock)
            {
                return m_logicals.FirstOrDefault(logical => logical.Address.EqualsOrNests(address));
            }
        }

        /// <summary>
        /// Removes the logical device at the address; false when there is none.
        /// </summary>
        public bool DeregisterLogicalDevice(Address address)
        {
            lock (m_lock)
            {
                Slot slot = m_logicals.FirstOrDefault(logical => logical.Address == address);
                if (slot == null)
                {
                    return false;
                }

                m_logicals.Remove(slot);
                m_domains.Deregister(address);
            }

            LogicalDeviceDeregistered?.Invoke(this, new RegistrationEventArgs<Address>(address));
            return true;
        }

        /// <summary>
        /// Makes a component of a logical device stand for another domain, of the same style;
        /// false when the component is not one of a logical device or the alias does not fit.
        /// </summary>
        public bool ReconfigureLogicalComponentAlias(Component component, Domain alias)
        {
            if (component == null || alias == null || alias.Address.QualifiedTo < AddressQualification.IO
                || alias.Address.IOStyle != component.Address.IOStyle)
            {
                return false;
            }

            lock (m_lock)
            {
                if (!m_logicals.Any(logical => logical.Address.Nests(component.Address)))
                {
                    return false;
                }
            }

            component.UpdateAliasingConfiguration(new AliasingConfiguration(component.Address, alias.Address));
            return true;
        }

        private static Signals CarriedSignals(Domain domain)
        {
            var carrier = domain as ICarriesSignals;
            return carrier == null ? Signals.None : carrier.CarriedSignals;
        }
    }
}
