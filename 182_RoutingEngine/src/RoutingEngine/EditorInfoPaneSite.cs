namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Provides base class for concrete strategies for IP Sec Dest modules.
    /// </summary>
    internal abstract class EditorInfoPaneSite
    {
        /// <summary>
        /// Holds a reference to the strategy context.
        /// </summary>
        private readonly TeltanexAttributePaneSite context;
        private OptionsContextPaneSite[][] addresses;
        private OptionsContextPaneSite[] flattenedAddresses;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorInfoPaneSite"/> class.
        /// </summary>
        /// <param name="localHost">The local host.</param>
        /// <param name="context">The strategy context.</param>
        protected EditorInfoPaneSite(HostID localHost, TeltanexAttributePaneSite context)
        {
            this.context = context;
            Client = localHost;
        }

        /// <summary>
        /// Gets the strategy context.
        /// </summary>
        public TeltanexAttributePaneSite AttachContext
        {
            get
            {
                return context;
            }
        }

        /// <summary>
        /// Gets the IP domain manager.
        /// </summary>
        protected IManagesDomains CloseConfig
        {
            get
            {
                // Read on each access, so the domain manager is not cached by this class.
                return AttachContext.SelectAction.Domains;
            }
        }

        /// <summary>
        /// Gets the local host.
        /// </summary>
        /// <value>The local host.</value>
        public HostID Client { get; private set; }

        /// <summary>
        /// Gets the addresses grouped by domain/routability.
        /// </summary>
        public OptionsContextPaneSite[][] Addresses
        {
            get
            {
                return addresses;
            }

            protected set
            {
                addresses = value;
            }
        }

        /// <summary>
        /// Gets the flattened list of addresses.
        /// </summary>
        public OptionsContextPaneSite[] FlattenedAddresses
        {
            get
            {
                return flattenedAddresses;
            }

            protected set
            {
                flattenedAddresses = value;
            }
        }

        /// <summary>
        /// Adds the specified addresses to <see cref="Addresses"/> and <see cref="FlattenedAddresses"/>
        /// </summary>
        /// <param name="addressList">The collection of addresses.</param>
        protected void DisableNode(IEnumerable<Address> addressList)
        {
            // Each qualified address gives one group: a valid address expands to one entry per
            // known domain, any other gives a single entry.
            Addresses = ChangeMethod(addressList).ToArray();

            // The flat list keeps only entries whose resolved address is a component, so it can be
            // shorter than the total of all groups.
            FlattenedAddresses = Addresses.SelectMany(Flatten)
                                         .Where(IsComponentAddress)
                                         .ToArray();

            // Logs the group count and the flattened count, which differ whenever an address
            // expands by domain or entries are filtered out.
            AttachContext.dataMap.TraceEvent(TraceEventType.Verbose, 0, "Got {0} routable addresses ({1} flattened)", Addresses.Length, FlattenedAddresses.Length);
        }

        /// <summary>
        /// Creates an address table.
        /// </summary>
        /// <param name="addressList">The collection of addresses.</param>
        /// <returns>A <see cref="T:IEnumerable&lt;IPAddress[]&gt;"/>.</returns>
        protected IEnumerable<OptionsContextPaneSite[]> ChangeMethod(IEnumerable<Address> addressList)
        {
            // Create a relational Address/Route table from our addresses
            return from address in addressList.Where(IsQualified)
                   select address.IsValid
                       ? CloseConfig.AttachDomains.Select(ResolveDomain).ToArray()
                       : new[] { ResolveAddress(address) };
        }

        private OptionsContextPaneSite ResolveAddress(Address address)
        {
            Domain domain = CloseConfig.Redirector.GetRedirectedDomain(address);
            // An address with no redirected domain is recorded as Address.FullyMasked, so every
            // entry has an address to test.
            Address niceDomain = domain != null ? domain.Address : Address.FullyMasked;

            return new OptionsContextPaneSite {
                Address = niceDomain,
                Result = DisconnectServer(address)
            };
        }

        private static IEnumerable<OptionsContextPaneSite> Flatten(OptionsContextPaneSite[] group)
        {
            return group;
        }

        private static bool IsComponentAddress(OptionsContextPaneSite entry)
        {
            return entry.Address.IsComponent;
        }

        private static bool IsQualified(Address address)
        {
            // Only addresses whose QualifiedTo value is below 4 go into the table; all others are
            // dropped before grouping.
            return (int)address.QualifiedTo < 4;
        }

        private OptionsContextPaneSite ResolveDomain(Domain domain)
        {
            return ResolveAddress(domain.Address);
        }


        /// <summary>
        /// Implements a specific strategy for a IP domain address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>Routability for address and TTL.</returns>
        protected abstract SymbolFactoryPaneSite DisconnectServer(Address address);
    }
}
