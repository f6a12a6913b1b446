/*
 * Describes one entry of an auxiliary selection menu: a display name, a regularity and regular, an
 * index and a tablet connection command, with value equality over all five fields. Equals and
 * GetHashCode use the same fields, so equal items hash alike and work as keys in hash-based
 * collections. Only the display name can change after construction, and changing it changes both
 * equality and hash.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.TabletBridge;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    [DataContract]
    public class AuxSelectionMenuItem : IEquatable<AuxSelectionMenuItem>
    {
        [DataMember]
        private string m_displayName = "";
        [DataMember] 
        private readonly AssignerRegularity m_regularity;
        [DataMember] 
        private readonly int m_regular;
        [DataMember] 
        private readonly int m_index;
        [DataMember] 
        private readonly TabletConnectionCommand m_command;

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing; each
            // step multiplies the running value by 397 and mixes in the next field, and a null
            // display name simply starts the chain at 0.
            unchecked
            {
                var hashCode = m_displayName != null ? m_displayName.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (int) m_regularity;
                hashCode = (hashCode * 397) ^ m_regular;
                hashCode = (hashCode * 397) ^ m_index;
                hashCode = (hashCode * 397) ^ (int) m_command;
                return hashCode;
            }
        }

        public AuxSelectionMenuItem(string displayName, AssignerRegularity regularity, int regular, int index, TabletConnectionCommand cmd)
        {
            m_displayName = displayName;
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
            m_command = cmd;
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set { m_displayName = value; }
        }

        public int Regular
        {
            get { return m_regular; }
        }

        public AssignerRegularity Regularity
        {
            get { return m_regularity; }
        }

        public int Index
        {
            get { return m_index; }
        }

        public TabletConnectionCommand Command
        {
            get { return m_command; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance through this overload.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AuxSelectionMenuItem) obj);
        }

        public bool Equals(AuxSelectionMenuItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(m_displayName, other.m_displayName)
                   && m_regularity == other.m_regularity
                   && m_regular == other.m_regular
                   && m_index == other.m_index
                   && m_command == other.m_command;
        }
    }
}
