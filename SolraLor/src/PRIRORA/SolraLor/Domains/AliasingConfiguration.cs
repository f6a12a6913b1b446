using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// That the domain at <see cref="Subject"/> stands for the one at <see cref="Alias"/>
    /// (<see cref="Domain.NoAlias"/>: for itself).
    /// </summary>
    [DataContract(Name = "AliasingConfiguration")]
    public sealed class AliasingConfiguration
    {
        [DataMember(Name = "Subject")]
        private Address m_subject;

        [DataMember(Name = "Alias")]
        private Address m_alias;

        public AliasingConfiguration(Address subject, Address alias)
        {
            m_subject = subject;
            m_alias = alias;
        }

        public Address Subject
        {
            get { return m_subject; }
        }

        public Address Alias
        {
            get { return m_alias; }
        }
    }
}
