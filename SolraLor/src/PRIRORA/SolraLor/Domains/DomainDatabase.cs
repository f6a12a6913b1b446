using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A store of domain trees, keyed by address, as a client keeps what it has fetched: hosts at
    /// the top, every other domain under its parent. Not thread-safe; callers lock it.
    /// </summary>
    public sealed class DomainDatabase
    {
        private readonly Dictionary<Address, Domain> m_domains = new Dictionary<Address, Domain>();

        private readonly List<Host> m_hosts = new List<Host>();

        /// <summary>
        /// The hosts held.
        /// </summary>
        public Domain[] SubDomains
        {
            get { return m_hosts.ToArray<Domain>(); }
        }

        /// <summary>
        /// The domain at the address, or null.
        /// </summary>
        public Domain Get(Address address)
        {
            Domain domain;
            return m_domains.TryGetValue(address, out domain) ? domain : null;
        }

        /// <summary>
        /// Adds a domain with the domains under it, in place of what was held at its address. A
        /// domain other than a host needs its parent held; false if it is not.
        /// </summary>
        public bool Add(Domain domain)
        {
            Domain parent = null;
            if (!(domain is Host))
            {
                parent = Get(domain.Address.CreateNester());
                if (parent == null)
                {
                    return false;
                }
            }

            Remove(domain.Address);
            if (parent == null)
            {
                m_hosts.Add((Host)domain);
            }
            else
            {
                parent.AddSubDomain(domain);
            }

            foreach (Domain added in domain.SelfAndDescendants())
            {
                m_domains[added.Address] = added;
            }

            return true;
        }

        /// <summary>
        /// Removes the domain at the address with the domains under it. False if none is held
        /// there.
        /// </summary>
        public bool Remove(Address address)
        {
            Domain domain = Get(address);
            if (domain == null)
            {
                return false;
            }

            foreach (Domain removed in domain.SelfAndDescendants().ToArray())
            {
                m_domains.Remove(removed.Address);
            }

            if (domain.Parent != null)
            {
                domain.Parent.RemoveSubDomain(domain);
            }
            else
            {
                m_hosts.Remove(domain as Host);
            }

            return true;
        }

        /// <summary>
        /// The least qualified address on the way from the host down to <paramref name="address"/>
        /// that is not held: what to fetch so the whole missing chain comes at once. Fully masked
        /// when everything down to the address is held.
        /// </summary>
        public Address GetClosestUnknownAncestor(Address address)
        {
            var chain = new Stack<Address>();
            for (Address current = address; !current.IsFullyMasked; current = current.CreateNester())
            {
                chain.Push(current);
            }

            while (chain.Count > 0)
            {
                Address current = chain.Pop();
                if (!m_domains.ContainsKey(current))
                {
                    return current;
                }
            }

            return Address.FullyMasked;
        }
    }
}
