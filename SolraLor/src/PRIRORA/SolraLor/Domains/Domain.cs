using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// One node of the network's tree of domains: a host, a sub-host, a slot, an I/O or a
    /// component. A domain is made under its parent (which lists it among its sub-domains) and
    /// becomes known to the network when registered with the <see cref="DomainsManager"/>, which
    /// then tells of its changes. Travelling whole (with its sub-domains), a domain leaves its
    /// parent behind; the receiver puts it back in place.
    /// </summary>
    [DataContract(Name = "Domain")]
    [KnownType(typeof(Host))]
    [KnownType(typeof(SubHost))]
    [KnownType(typeof(Slot))]
    [KnownType(typeof(Io))]
    [KnownType(typeof(Component))]
    public abstract class Domain : NetEntity, INetDecoratable, INameable, IAddressed
    {
        /// <summary>
        /// The aliasing of a domain that stands for itself.
        /// </summary>
        public static readonly Address NoAlias = Address.FullyMasked;

        [DataMember(Name = "Address")]
        private Address m_address;

        [DataMember(Name = "Name")]
        private string m_name;

        [DataMember(Name = "Aliasing")]
        private Address m_aliasing;

        [DataMember(Name = "Arrangement")]
        private Arrangement m_arrangement;

        [DataMember(Name = "SubDomains")]
        private List<Domain> m_subDomains = new List<Domain>();

        private Domain m_parent;

        /// <summary>
        /// The parent a deregistered domain was taken from; registering it again puts it back there.
        /// </summary>
        private Domain m_formerParent;

        private List<PRIRORA.SolraLor.Parameters.Parameter> m_parameters = new List<PRIRORA.SolraLor.Parameters.Parameter>();

        protected Domain(Domain parent, Address address, string name)
        {
            m_address = address;
            m_name = name;
            m_aliasing = NoAlias;
            NetStatus = NetworkStatus.Online;
            if (parent != null)
            {
                parent.AddSubDomain(this);
            }
        }

        public Address Address
        {
            get { return m_address; }
        }

        /// <summary>
        /// The domain's own name (its part of the full <see cref="DomainName"/>).
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                string oldName = m_name;
                if (!string.Equals(oldName, value, StringComparison.Ordinal))
                {
                    m_name = value;
                    OnPropertyChanged(new NameChangedEventArgs<Address>(m_address, oldName, value));
                    NameChanged?.Invoke(this, new NameChangedEventArgs(oldName, value));
                }
            }
        }

        /// <summary>
        /// Raised on this domain after its name changed.
        /// </summary>
        public event EventHandler<NameChangedEventArgs> NameChanged;

        /// <summary>
        /// The parameters associated with this domain (e.g. a device's gain on its host).
        /// </summary>
        public PRIRORA.SolraLor.Parameters.Parameter[] Parameters
        {
            get
            {
                lock (m_parameters)
                {
                    return m_parameters.ToArray();
                }
            }
        }

        /// <summary>
        /// Associates the parameters with this domain; a parameter already associated stays once.
        /// </summary>
        public void AssociateParameters(params PRIRORA.SolraLor.Parameters.Parameter[] parameters)
        {
            lock (m_parameters)
            {
                foreach (PRIRORA.SolraLor.Parameters.Parameter parameter in parameters.Where(parameter => !m_parameters.Contains(parameter)))
                {
                    m_parameters.Add(parameter);
                    parameter.Domain = this;
                }
            }
            Manager?.RaiseDomainParametersChanged(new ParametersEventArgs<Address>(m_address));
        }

        public void ClearParameters()
        {
            lock (m_parameters)
            {
                m_parameters.ForEach(parameter => parameter.Domain = null);
                m_parameters.Clear();
            }
            Manager?.RaiseDomainParametersChanged(new ParametersEventArgs<Address>(m_address));
        }

        /// <summary>
        /// The address of the domain this one stands for, or <see cref="NoAlias"/>.
        /// </summary>
        public Address Aliasing
        {
            get { return m_aliasing; }
        }

        /// <summary>
        /// The address of the registered domain that stands for this one (whose
        /// <see cref="Aliasing"/> is this domain), or <see cref="NoAlias"/>.
        /// </summary>
        public Address AliasedBy
        {
            get
            {
                DomainsManager manager = Manager;
                return manager == null ? NoAlias : manager.GetAliasedBy(m_address);
            }
        }

        public Arrangement Arrangement
        {
            get { return m_arrangement; }
            protected set { m_arrangement = value; }
        }

        /// <summary>
        /// Whether something is plugged into this domain (an input or output, or a component of one).
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// The number of this domain at its own level of its address (0 for a host).
        /// </summary>
        public ushort Index
        {
            get { return m_address.QualifiedTo > AddressQualification.HostID ? m_address[m_address.QualifiedTo] : (ushort)0; }
        }

        /// <summary>
        /// Raised when this domain takes a new aliasing (<see cref="UpdateAliasingConfiguration"/>).
        /// </summary>
        public event EventHandler<AliasingConfigurationEventArgs> AliasingConfigurationChanged;

        /// <summary>
        /// Raised when this domain's network status changes.
        /// </summary>
        public event EventHandler NetStatusChanged;

        /// <summary>
        /// The domains directly under this one, in their order.
        /// </summary>
        public Domain[] SubDomains
        {
            get
            {
                lock (m_subDomains)
                {
                    return m_subDomains.ToArray();
                }
            }
        }

        internal Domain Parent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Set while the domain is registered.
        /// </summary>
        internal DomainsManager Manager { get; set; }

        /// <summary>
        /// Takes the aliasing of a configuration whose subject is this domain; others are
        /// ignored.
        /// </summary>
        public void UpdateAliasingConfiguration(AliasingConfiguration aliasingConfiguration)
        {
            if (aliasingConfiguration.Subject != m_address || aliasingConfiguration.Alias == m_aliasing)
            {
                return;
            }

            m_aliasing = aliasingConfiguration.Alias;
            var e = new AliasingConfigurationEventArgs(aliasingConfiguration);
            OnPropertyChanged(e);
            AliasingConfigurationChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The references to global tags that this domain and every domain under it carry.
        /// </summary>
        public GlobalTagReference[] ExtractAllGlobalTagReferences()
        {
            return SelfAndDescendants().SelectMany(domain => domain.Tags.OfType<GlobalTagReference>()).ToArray();
        }

        /// <summary>
        /// This domain, then the domains under it, depth first.
        /// </summary>
        internal IEnumerable<Domain> SelfAndDescendants()
        {
            yield return this;
            foreach (Domain subDomain in SubDomains)
            {
                foreach (Domain domain in subDomain.SelfAndDescendants())
                {
                    yield return domain;
                }
            }
        }

        /// <summary>
        /// Puts a domain under this one, in place of one with the same address.
        /// </summary>
        internal void AddSubDomain(Domain subDomain)
        {
            lock (m_subDomains)
            {
                m_subDomains.RemoveAll(domain => domain.m_address == subDomain.m_address);
                m_subDomains.Add(subDomain);
            }

            subDomain.m_parent = this;
        }

        /// <summary>
        /// Takes the place of the domain: its address and the domains under it.
        /// </summary>
        internal void TakePlaceOf(Domain domain)
        {
            m_address = domain.m_address;
            foreach (Domain subDomain in domain.SubDomains)
            {
                AddSubDomain(subDomain);
            }
        }

        internal void RemoveSubDomain(Domain subDomain)
        {
            lock (m_subDomains)
            {
                m_subDomains.Remove(subDomain);
            }

            subDomain.m_formerParent = this;
            subDomain.m_parent = null;
        }

        /// <summary>
        /// Puts a domain taken from its parent back under it (see <see cref="m_formerParent"/>).
        /// </summary>
        internal void ReturnToFormerParent()
        {
            if (m_parent == null && m_formerParent != null)
            {
                m_formerParent.AddSubDomain(this);
            }
        }

        /// <summary>
        /// Puts the sub-domains back under their parents after the tree has travelled.
        /// </summary>
        internal void RestoreParents()
        {
            foreach (Domain subDomain in SubDomains)
            {
                subDomain.m_parent = this;
                subDomain.RestoreParents();
            }
        }

        protected override void OnNetStatusChanged()
        {
            OnPropertyChanged(new NetworkStatusEventArgs<Address>(m_address, NetStatus));
            NetStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnLayersChanged()
        {
            Manager?.RaiseDomainLayersChanged(new LayersEventArgs<Address>(m_address, Layers));
        }

        protected override void OnTagsChanged()
        {
            OnPropertyChanged(new TagsEventArgs<Address>(m_address, Tags));
        }

        private void OnPropertyChanged(EventArgs e)
        {
            Manager?.RaiseDomainPropertyChanged(e);
        }

        public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.Default)
        {
            return ToDecoratedString(NetManager.Instance, flags);
        }

        /// <summary>
        /// The address, followed by the domain's full name when names are asked for.
        /// </summary>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return m_address.ToDecoratedString(netManager, flags);
        }

        public override string ToString()
        {
            return m_name + " [" + m_address + "]";
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            m_subDomains = new List<Domain>();
            m_parameters = new List<PRIRORA.SolraLor.Parameters.Parameter>();
        }
    }
}
