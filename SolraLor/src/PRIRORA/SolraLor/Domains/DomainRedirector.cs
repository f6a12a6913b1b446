using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// The redirector of a <see cref="DomainsManager"/>. No redirection is registered with it, so
    /// every address stands for the domain registered there.
    /// </summary>
    internal sealed class DomainRedirector : IRedirectsDomains
    {
        private readonly DomainsManager m_domains;

        public DomainRedirector(DomainsManager domains)
        {
            m_domains = domains;
        }

        public Domain GetRedirectedDomain(Address address)
        {
            return m_domains.GetDomain(address);
        }

        public Domain[] GetRedirectedDomains(IEnumerable<Address> addresses)
        {
            return addresses.Select(GetRedirectedDomain).ToArray();
        }

        public Domain GetOriginalDomain(Address address)
        {
            return m_domains.GetDomain(address);
        }
    }
}
