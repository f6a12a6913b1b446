using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Groups;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// The domains registered with the network, by address and by name, and the groups hosts are
    /// listed in. Tells of domains registered and deregistered and of changes to registered ones.
    /// Thread-safe; events are raised outside its lock.
    /// </summary>
    public sealed class DomainsManager : IManagesDomains
    {
        private readonly object m_lock = new object();

        private readonly Dictionary<Address, Domain> m_domains = new Dictionary<Address, Domain>();

        private readonly IRedirectsDomains m_redirector;

        private readonly AffinityRegistry m_affinityRegistry;

        public DomainsManager()
        {
            m_redirector = new DomainRedirector(this);
            m_affinityRegistry = new AffinityRegistry(this);
        }

        public event EventHandler<RegistrationEventArgs<Address>> DomainRegistered;

        /// <summary>
        /// Raised for each domain about to go (the domains under it before it), while it can still
        /// be looked up.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> DomainToBeDeregistered;

        /// <summary>
        /// Raised for each domain once it is gone, in the same order.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> DomainUnregistered;

        /// <summary>
        /// Raised with a <see cref="NameChangedEventArgs{T}"/>, <see cref="NetworkStatusEventArgs{T}"/>,
        /// <see cref="TagsEventArgs{T}"/> or <see cref="AliasingConfigurationEventArgs"/>.
        /// </summary>
        public event EventHandler<EventArgs> DomainPropertyChanged;

        /// <summary>
        /// Raised with <see cref="DomainPropertyChanged"/> when a domain is renamed.
        /// </summary>
        public event EventHandler<NameChangedEventArgs<Address>> DomainNameChanged;

        /// <summary>
        /// Raised with <see cref="DomainPropertyChanged"/> when a domain goes online or offline.
        /// </summary>
        public event EventHandler<NetworkStatusEventArgs<Address>> DomainNetworkStatusChanged;

        public event EventHandler<DomainGroupingEventArgs> DomainGroupChanged;

        public event EventHandler<LayersEventArgs<Address>> DomainLayersChanged;

        /// <summary>
        /// Raised when parameters are associated with a domain or cleared from it.
        /// </summary>
        public event EventHandler<ParametersEventArgs<Address>> DomainParametersChanged;

        public IRedirectsDomains Redirector
        {
            get { return m_redirector; }
        }

        public AffinityRegistry AffinityRegistry
        {
            get { return m_affinityRegistry; }
        }

        /// <summary>
        /// The host a name starting with <see cref="DomainName.LocalHostName"/> resolves to.
        /// </summary>
        internal HostID LocalHostId { get; set; }

        /// <summary>
        /// The registered hosts.
        /// </summary>
        internal Host[] AllHosts
        {
            get
            {
                lock (m_lock)
                {
                    return m_domains.Values.OfType<Host>().ToArray();
                }
            }
        }

        /// <summary>
        /// Every group by name, each with its hosts by their place in it.
        /// </summary>
        public Dictionary<string, Dictionary<Index, Domain>> AllGroups
        {
            get
            {
                var groups = new Dictionary<string, Dictionary<Index, Domain>>(StringComparer.OrdinalIgnoreCase);
                foreach (Host host in AllHosts.Where(host => host.GroupingID.GroupName != null))
                {
                    Dictionary<Index, Domain> group;
                    if (!groups.TryGetValue(host.GroupingID.GroupName, out group))
                    {
                        groups.Add(host.GroupingID.GroupName, group = new Dictionary<Index, Domain>());
                    }

                    group[host.GroupingID.Index] = host;
                }

                return groups;
            }
        }

        /// <summary>
        /// The registered domain at the address, or null.
        /// </summary>
        public Domain GetDomain(Address address)
        {
            lock (m_lock)
            {
                Domain domain;
                return m_domains.TryGetValue(address, out domain) ? domain : null;
            }
        }

        internal Address GetAliasedBy(Address address)
        {
            lock (m_lock)
            {
                Domain alias = m_domains.Values.FirstOrDefault(domain => domain.Aliasing == address);
                return alias == null ? Domain.NoAlias : alias.Address;
            }
        }

        /// <summary>
        /// Registers each domain with the domains under it that are not yet registered. A domain
        /// is refused when its address is fully masked or taken, or when it is not a host and its
        /// parent is not registered. Returns the refused domains.
        /// </summary>
        public List<Domain> Register(params Domain[] domains)
        {
            var rejected = new List<Domain>();
            var registered = new List<Domain>();
            lock (m_lock)
            {
                foreach (Domain domain in domains)
                {
                    if (!m_domains.ContainsKey(domain.Address))
                    {
                        domain.ReturnToFormerParent();
                    }

                    if (!CanRegister(domain))
                    {
                        rejected.Add(domain);
                        continue;
                    }

                    foreach (Domain added in domain.SelfAndDescendants().Where(added => !m_domains.ContainsKey(added.Address)))
                    {
                        m_domains.Add(added.Address, added);
                        added.Manager = this;
                        registered.Add(added);
                    }
                }
            }

            foreach (Domain domain in registered)
            {
                DomainRegistered?.Invoke(this, new RegistrationEventArgs<Address>(domain.Address));
            }

            return rejected;
        }

        /// <summary>
        /// Puts the host in the place of the registered host at the id (its address and the domains
        /// under it), as the same node: no domain is deregistered or registered.
        /// </summary>
        internal void ReplaceHost(Host host, HostID hostId)
        {
            lock (m_lock)
            {
                Domain former = m_domains[new Address(hostId)];
                host.TakePlaceOf(former);
                m_domains[former.Address] = host;
                host.Manager = this;
            }
        }

        private bool CanRegister(Domain domain)
        {
            if (domain.Address.IsFullyMasked || m_domains.ContainsKey(domain.Address))
            {
                return false;
            }

            if (domain is Host)
            {
                return true;
            }

            Domain parent;
            return domain.Parent != null && m_domains.TryGetValue(domain.Parent.Address, out parent) && parent == domain.Parent;
        }

        /// <summary>
        /// Deregisters the domains at the addresses with every domain under them; returns them, the
        /// domains under each before it. Unknown addresses are passed over.
        /// </summary>
        public IEnumerable<Domain> Deregister(params Address[] addresses)
        {
            var going = new List<Domain>();
            lock (m_lock)
            {
                foreach (Address address in addresses)
                {
                    Domain domain;
                    if (m_domains.TryGetValue(address, out domain))
                    {
                        going.AddRange(domain.SelfAndDescendants().Where(m_domains.ContainsValue).Reverse().Except(going).ToArray());
                    }
                }
            }

            foreach (Domain domain in going)
            {
                DomainToBeDeregistered?.Invoke(this, new RegistrationEventArgs<Address>(domain.Address));
            }

            lock (m_lock)
            {
                foreach (Domain domain in going)
                {
                    m_domains.Remove(domain.Address);
                    domain.Manager = null;
                    if (domain.Parent != null && !going.Contains(domain.Parent))
                    {
                        domain.Parent.RemoveSubDomain(domain);
                    }
                }
            }

            foreach (Domain domain in going)
            {
                DomainUnregistered?.Invoke(this, new RegistrationEventArgs<Address>(domain.Address));
            }

            return going;
        }

        /// <summary>
        /// The registered domains directly under the address (the hosts under the fully masked
        /// address), of the style and carrying the signals asked for. Any or None takes both
        /// styles; no signals take every domain; a domain above the I/O level passes both tests.
        /// </summary>
        public Domain[] GetSubDomains(Address address, IoStyle ioStyle = IoStyle.Any, Signals signals = Signals.None)
        {
            IEnumerable<Domain> subDomains;
            if (address.IsFullyMasked)
            {
                subDomains = AllHosts;
            }
            else
            {
                Domain domain = GetDomain(address);
                subDomains = domain == null ? Enumerable.Empty<Domain>() : domain.SubDomains;
            }

            return subDomains.Where(domain => IsRegistered(domain) && Matches(domain, ioStyle, signals)).ToArray();
        }

        /// <summary>
        /// Every registered domain under the address, depth first, filtered as by
        /// <see cref="GetSubDomains"/>.
        /// </summary>
        public Domain[] GetNestedDomains(Address address, IoStyle ioStyle = IoStyle.Any, Signals signals = Signals.None)
        {
            IEnumerable<Domain> roots;
            if (address.IsFullyMasked)
            {
                roots = AllHosts;
            }
            else
            {
                Domain domain = GetDomain(address);
                roots = domain == null ? Enumerable.Empty<Domain>() : domain.SubDomains;
            }

            return roots.SelectMany(root => root.SelfAndDescendants())
                .Where(domain => IsRegistered(domain) && Matches(domain, ioStyle, signals)).ToArray();
        }

        private bool IsRegistered(Domain domain)
        {
            return GetDomain(domain.Address) == domain;
        }

        private static bool Matches(Domain domain, IoStyle ioStyle, Signals signals)
        {
            bool styleMatches = ioStyle == IoStyle.Any || ioStyle == IoStyle.None
                || domain.Address.QualifiedTo < AddressQualification.IO || domain.Address.IOStyle == ioStyle;
            var carrier = domain as ICarriesSignals;
            bool signalsMatch = signals == Signals.None || carrier == null || (carrier.CarriedSignals & signals) != 0;
            return styleMatches && signalsMatch;
        }

        /// <summary>
        /// The full name of the registered domain at the address; <see cref="DomainName.Blank"/>
        /// when none is.
        /// </summary>
        public DomainName Lookup(Address address)
        {
            Domain domain = GetDomain(address);
            if (domain == null)
            {
                return DomainName.Blank;
            }

            var names = new Stack<string>();
            for (; domain != null; domain = domain.Parent)
            {
                names.Push(domain.Name);
            }

            return new DomainName(string.Join(DomainName.Separator.ToString(), names));
        }

        /// <summary>
        /// The address of the registered domain of the name, or the fully masked address. The
        /// host is named by its name, its id, or <see cref="DomainName.LocalHostName"/>; each
        /// further part names a domain under the one before. Where a source and a destination
        /// share a name, <paramref name="ioStyle"/> chooses (the first found with Any).
        /// </summary>
        public Address Resolve(DomainName name, IoStyle ioStyle = IoStyle.Any)
        {
            string[] parts = name == null ? new string[0] : name.Parts;
            if (parts.Length == 0)
            {
                return Address.FullyMasked;
            }

            Domain current = ResolveHost(parts[0]);
            for (int i = 1; current != null && i < parts.Length; i++)
            {
                string part = parts[i];
                current = GetSubDomains(current.Address, ioStyle)
                    .FirstOrDefault(domain => string.Equals(domain.Name, part, StringComparison.OrdinalIgnoreCase));
            }

            return current == null ? Address.FullyMasked : current.Address;
        }

        public Address Resolve(string name, IoStyle ioStyle = IoStyle.Any)
        {
            return Resolve(new DomainName(name), ioStyle);
        }

        private Host ResolveHost(string name)
        {
            HostID hostId;
            if (string.Equals(name, DomainName.LocalHostName, StringComparison.OrdinalIgnoreCase))
            {
                return GetDomain(new Address(LocalHostId)) as Host;
            }

            Host[] hosts = AllHosts;
            return hosts.FirstOrDefault(host => string.Equals(host.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? (HostID.TryParse(name, out hostId) ? hosts.FirstOrDefault(host => host.Address.HostID == hostId) : null);
        }

        /// <summary>
        /// Lists the host at the address in the group, at the place given or, if that is unset,
        /// at the group's first free place; <see cref="GroupingID.None"/> takes it out of its
        /// group. False when no host is registered there or the place is another host's.
        /// </summary>
        public bool AssignToGroup(Address hostAddress, GroupingID groupingId)
        {
            var host = GetDomain(hostAddress) as Host;
            if (host == null)
            {
                return false;
            }

            lock (m_lock)
            {
                if (groupingId.GroupName != null)
                {
                    Host[] others = m_domains.Values.OfType<Host>()
                        .Where(other => other != host
                            && string.Equals(other.GroupingID.GroupName, groupingId.GroupName, StringComparison.OrdinalIgnoreCase))
                        .ToArray();
                    if (!groupingId.Index.IsSet)
                    {
                        ushort free = 1;
                        while (others.Any(other => other.GroupingID.Index.Value == free))
                        {
                            free++;
                        }

                        groupingId = new GroupingID(groupingId.GroupName, new Index(free));
                    }
                    else if (others.Any(other => other.GroupingID.Index == groupingId.Index))
                    {
                        return false;
                    }
                }

                host.GroupingID = groupingId;
            }

            DomainGroupChanged?.Invoke(this, new DomainGroupingEventArgs(hostAddress, groupingId));
            return true;
        }

        internal void RaiseDomainPropertyChanged(EventArgs e)
        {
            DomainPropertyChanged?.Invoke(this, e);
            var nameChanged = e as NameChangedEventArgs<Address>;
            if (nameChanged != null)
            {
                DomainNameChanged?.Invoke(this, nameChanged);
            }

            var statusChanged = e as NetworkStatusEventArgs<Address>;
            if (statusChanged != null)
            {
                DomainNetworkStatusChanged?.Invoke(this, statusChanged);
            }
        }

        internal void RaiseDomainLayersChanged(LayersEventArgs<Address> e)
        {
            DomainLayersChanged?.Invoke(this, e);
        }

        internal void RaiseDomainParametersChanged(ParametersEventArgs<Address> e)
        {
            DomainParametersChanged?.Invoke(this, e);
        }
    }
}
