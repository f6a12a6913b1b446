using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// Carries a domain, with the domains under it, across a service call.
    /// </summary>
    [DataContract(Name = "DomainSerializationContainer")]
    public sealed class DomainSerializationContainer
    {
        [DataMember(Name = "Domain")]
        private Domain m_domain;

        public DomainSerializationContainer(Domain domain)
        {
            m_domain = domain;
        }

        public Domain Domain
        {
            get { return m_domain; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (m_domain != null)
            {
                m_domain.RestoreParents();
            }
        }
    }
}
