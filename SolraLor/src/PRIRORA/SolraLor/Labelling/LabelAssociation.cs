using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Labelling
{
    /// <summary>
    /// That the domain at an address shows the label of an id. Equal when both parts are.
    /// </summary>
    [DataContract(Name = "LabelAssociation")]
    public sealed class LabelAssociation : IEquatable<LabelAssociation>
    {
        [DataMember(Name = "Address")]
        private Address m_address;

        [DataMember(Name = "LabelId")]
        private ushort m_labelId;

        public LabelAssociation(Address address, ushort labelId)
        {
            m_address = address;
            m_labelId = labelId;
        }

        public Address Address
        {
            get { return m_address; }
        }

        public ushort LabelId
        {
            get { return m_labelId; }
        }

        public bool Equals(LabelAssociation other)
        {
            return other != null && m_address == other.m_address && m_labelId == other.m_labelId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LabelAssociation);
        }

        public override int GetHashCode()
        {
            return (m_address.GetHashCode() * 397) ^ m_labelId;
        }

        public override string ToString()
        {
            return m_address + " => " + m_labelId;
        }
    }
}
