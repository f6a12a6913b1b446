using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Querying
{
    /// <summary>
    /// A named group of domains that a routing query lists together, such as the logical devices
    /// of one tag. Its domains are read when the group is read.
    /// </summary>
    public sealed class DomainGroup
    {
        private readonly IEnumerable<Domain> m_domains;

        public DomainGroup(string name, IEnumerable<Domain> domains)
        {
            Name = name;
            m_domains = domains ?? Enumerable.Empty<Domain>();
        }

        public string Name { get; private set; }

        public Domain[] Domains
        {
            get { return m_domains.ToArray(); }
        }
    }
}
