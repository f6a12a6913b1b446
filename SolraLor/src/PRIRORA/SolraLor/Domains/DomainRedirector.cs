using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// The redirector of a <see cref="DomainsManager"/>. An address stands for the domain registered
    /// there unless a redirection started for it (a bulk I/O device's component, redirected to the
    /// host domain that carries it): then routing reaches the domain it is redirected to, which
    /// leads back to the original.
    /// </summary>
    internal sealed class DomainRedirector : IRedirectsDomains
    {
        private readonly DomainsManager m_domains;

        private readonly object m_lock = new object();

        private readonly Dictionary<Address, Address> m_redirections = new Dictionary<Address, Address>();

        private readonly Dictionary<Address, Address> m_originals = new Dictionary<Address, Address>();

        public DomainRedirector(DomainsManager domains)
        {
            m_domains = domains;
        }

        public Domain GetRedirectedDomain(Address address)
        {
            return m_domains.GetDomain(Lookup(m_redirections, address));
        }

        public Domain[] GetRedirectedDomains(IEnumerable<Address> addresses)
        {
            return addresses.Select(GetRedirectedDomain).ToArray();
        }

        public Domain GetOriginalDomain(Address address)
        {
            return m_domains.GetDomain(Lookup(m_originals, address));
        }

        public void StartRedirection(IDictionary<Address, Address> redirections)
        {
            lock (m_lock)
            {
                foreach (KeyValuePair<Address, Address> redirection in redirections)
                {
                    m_redirections[redirection.Key] = redirection.Value;
                    m_originals[redirection.Value] = redirection.Key;
                }
            }
        }

        private Address Lookup(Dictionary<Address, Address> map, Address address)
        {
            lock (m_lock)
            {
                Address mapped;
                return map.TryGetValue(address, out mapped) ? mapped : address;
            }
        }
    }
}
