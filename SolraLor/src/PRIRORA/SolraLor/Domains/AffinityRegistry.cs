using System.Collections.Generic;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// The affinities of a <see cref="DomainsManager"/>: a source's domain paired with the
    /// destination's it belongs with (a DSP input with its output, component by component), looked
    /// up from the source address to the destination's domain for auto-routing.
    /// </summary>
    public sealed class AffinityRegistry : IRegistersAffinities
    {
        private readonly DomainsManager m_domains;

        private readonly object m_lock = new object();

        private readonly Dictionary<Address, Address> m_affinities = new Dictionary<Address, Address>();

        public AffinityRegistry(DomainsManager domains)
        {
            m_domains = domains;
        }

        public void Register(Address source, Address destination)
        {
            lock (m_lock)
            {
                m_affinities[source] = destination;
            }
        }

        /// <summary>
        /// The registered domain the address has an affinity with, or null.
        /// </summary>
        public Domain Lookup(Address source)
        {
            Address destination;
            lock (m_lock)
            {
                if (!m_affinities.TryGetValue(source, out destination))
                {
                    return null;
                }
            }

            return m_domains.GetDomain(destination);
        }
    }
}
