using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Groups
{
    /// <summary>
    /// The group a host is listed in, by name, and its place there. Group names compare without
    /// regard to case. <see cref="None"/> is no group.
    /// </summary>
    [DataContract(Name = "GroupingID")]
    public struct GroupingID : IEquatable<GroupingID>
    {
        public static readonly GroupingID None = default(GroupingID);

        [DataMember(Name = "GroupName")]
        private string m_groupName;

        [DataMember(Name = "Index")]
        private Index m_index;

        /// <summary>
        /// The group of the name, at the first free place in it.
        /// </summary>
        public GroupingID(string groupName)
            : this(groupName, default(Index))
        {
        }

        public GroupingID(string groupName, Index index)
        {
            m_groupName = groupName;
            m_index = index;
        }

        public string GroupName
        {
            get { return m_groupName; }
        }

        public Index Index
        {
            get { return m_index; }
        }

        public bool Equals(GroupingID other)
        {
            return string.Equals(m_groupName, other.m_groupName, StringComparison.OrdinalIgnoreCase) && m_index == other.m_index;
        }

        public override bool Equals(object obj)
        {
            return obj is GroupingID && Equals((GroupingID)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((m_groupName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(m_groupName)) * 397) ^ m_index.GetHashCode();
            }
        }

        public static bool operator ==(GroupingID left, GroupingID right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GroupingID left, GroupingID right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return m_groupName == null ? "(none)" : m_groupName + " " + m_index;
        }
    }
}
